/*
 * Passes a recording token to AudioRecording when recording is authorised, then logs the record
 * count and durations. When recording is not authorised, it only logs and captures the denial.
 * Errors are captured by Logger and never reach the caller.
 */
using AlreBex.Processes;
using AlreBex.Service.Communications;
using AlreBex.Service.Server;

namespace AlreBex.Service.Handlers.Ed
{
    public class RecordingCommandHandler : CommandHandler<RecordingToken>
    {
        /// <summary>
        /// Overload for callers without a token: it fetches one with GetInputCommandTokenAsync and
        /// hands it to the handler below.
        /// </summary>
        public async Task HandleAsync()
        {
            await HandleAsync(await GetInputCommandTokenAsync());
        }

        public override async Task HandleAsync(RecordingToken? inputCommand)
        {
            try
            {
                if (AudioRecording.State == RecorderAuthorisationState.Authorised)
                {
                    // A null token skips the hand-off, but the counters are still logged.
                    if (inputCommand is not null)
                    {
                        await AudioRecording.HandleRecordTokenAsync(inputCommand);
                    }


                    // The total is the sum of the dictation and instruction durations, so values
                    // of 12 and 3 log as 15.
                    Console.WriteLine(
                        $" ---+++--- Records:  " +
                        $"{AudioRecording.RecordsCount} " +
                        $"Total sec. {AudioRecording.dictationDuration + AudioRecording.instructionDuration} " +
                        $"Instruction: {AudioRecording.instructionDuration}" +
                        $"Dictation {AudioRecording.dictationDuration} " +
                        $"Aggregated {AudioRecording.dictateInstruction} " +
                        $"\n" +
                        $"");
                }
                else
                {
                    Console.WriteLine($"Authorisation denied.");
                    Logger.CaptureException("Authorisation failed.");
                }
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Error", "Some error happened when handling the record token.");
            }
        }
    }
}
