using AlreBex.Service.Communications;

namespace AlreBex.Service.Server
{
    public enum RecorderAuthorisationState
    {
        NotAuthorised,
        Authorised,
    }

    /// <summary>
    /// Counts the recordings received and adds up their lengths (seconds).
    /// </summary>
    public static class AudioRecording
    {
        public const string RECORDING_RIGHT = "Recording";

        public static int RecordsCount;
        public static long dictationDuration;
        public static long instructionDuration;
        // Recordings that hold both a dictation and an instruction
        public static int dictateInstruction;

        /// <summary>
        /// Recording is authorised once a user of the database holds the Recording right.
        /// </summary>
        public static RecorderAuthorisationState State
        {
            get
            {
                using var connection = DataLayer.GetDataLayerMsSql().OpenConnection();
                return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM UserRights WHERE [Right] = ?", RECORDING_RIGHT) > 0
                    ? RecorderAuthorisationState.Authorised
                    : RecorderAuthorisationState.NotAuthorised;
            }
        }

        public static Task HandleRecordTokenAsync(RecordingToken token)
        {
            Interlocked.Increment(ref RecordsCount);
            Interlocked.Add(ref dictationDuration, token.DictationDuration);
            Interlocked.Add(ref instructionDuration, token.InstructionDuration);
            if (token.DictationDuration > 0 && token.InstructionDuration > 0)
            {
                Interlocked.Increment(ref dictateInstruction);
            }
            return Task.CompletedTask;
        }
    }
}
