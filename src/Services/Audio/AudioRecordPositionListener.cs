/*
 * Adapts Android AudioRecord position callbacks to a C# Action: each periodic notification logs a
 * console line, then runs the supplied action, while marker-reached callbacks do nothing.
 */
#region

using Android.Media;

#endregion

namespace AlreBex.Services.Audio;

public class AudioRecordPositionListener(Action onPeriodicNotification) : Java.Lang.Object, AudioRecord.IOnRecordPositionUpdateListener
{
    private readonly Action onPeriodicNotification = onPeriodicNotification;

    public void OnMarkerReached(AudioRecord recorder)
    {
    }

    public void OnPeriodicNotification(AudioRecord recorder)
    {
        Console.WriteLine("Mise à jour de l’enregistrement...");
        onPeriodicNotification?.Invoke(); // Appelle l'action si elle est définie
    }
}
