using ICSharpCode.SharpZipLib.Zip;
using AlreBex.Services;

namespace AlreBex.Helpers;

/// <summary>
/// The colours of Colors.xaml used from code.
/// </summary>
public static class ColorsHelper
{
    public static Color Primary => AppResourceManager.GetColor("Primary");
    public static Color Red => AppResourceManager.GetColor("Red");
    public static Color DarkRed => AppResourceManager.GetColor("DarkRed");
    public static Color Green => AppResourceManager.GetColor("Green");
    public static Color Yellow => AppResourceManager.GetColor("Yellow");
    public static Color LightTextPrimaryColor => AppResourceManager.GetColor("LightTextPrimaryColor");
    public static Color DarkTextPrimaryColor => AppResourceManager.GetColor("DarkTextPrimaryColor");
}

/// <summary>
/// Turns an element round and round until stopped.
/// </summary>
public class AnimationHelper(VisualElement element) : IDisposable
{
    private bool rotating;

    public void StartRotation()
    {
        if (rotating) return;
        rotating = true;
        new Animation(v => element.Rotation = v, 0, 360).Commit(element, nameof(AnimationHelper), length: 1000, repeat: () => rotating);
    }

    public void StopRotation()
    {
        rotating = false;
        element.AbortAnimation(nameof(AnimationHelper));
        element.Rotation = 0;
    }

    public void Dispose() => StopRotation();
}

/// <summary>
/// Runs its action once on the main thread when the interval has passed, unless stopped first.
/// </summary>
public class StoppableTimer(TimeSpan interval, Action action)
{
    private CancellationTokenSource? cancellation;

    public void Start()
    {
        cancellation = new CancellationTokenSource();
        var token = cancellation.Token;
        Task.Delay(interval, token).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(action), token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
    }

    public void Stop() => cancellation?.Cancel();
}

public static class ZipHelper
{
    /// <summary>
    /// Zips the files (by name, without folders) under the password; a path whose file does not
    /// exist is left out.
    /// </summary>
    public static void CreateProtectedZip(string zipPath, IEnumerable<string> files, string password)
    {
        using var zip = new ZipOutputStream(File.Create(zipPath)) { Password = password };
        foreach (var file in files.Where(File.Exists))
        {
            zip.PutNextEntry(new ZipEntry(Path.GetFileName(file)) { DateTime = File.GetLastWriteTime(file), Size = new FileInfo(file).Length });
            using (var input = File.OpenRead(file))
            {
                input.CopyTo(zip);
            }
            zip.CloseEntry();
        }
    }
}
