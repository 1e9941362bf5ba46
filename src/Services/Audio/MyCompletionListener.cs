/*
 * Bridges MediaPlayer's completion callback to a C# Action; a null action is skipped.
 */
#region

using Android.Media;

#endregion

namespace AlreBex.Services.Audio;

public class MyCompletionListener(Action onComplete) : Java.Lang.Object, MediaPlayer.IOnCompletionListener
{
    private readonly Action onComplete = onComplete;

    public void OnCompletion(MediaPlayer mp) => onComplete?.Invoke();
}
