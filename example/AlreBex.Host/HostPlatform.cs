// The platform services Android gives a MAUI app, done here on plain .NET: a main thread, the
// preferences (a file), the app's folders, and the device's answers.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Maui.Dispatching;

namespace AlreBex.Host;

/// <summary>
/// The main thread: one thread running queued actions, as Android's looper does.
/// </summary>
public sealed class HostDispatcher : IDispatcher, IDispatcherProvider
{
    /// <summary>
    /// Actions are added from any thread and taken by the one main thread in the order they were
    /// added.
    /// </summary>
    private readonly BlockingCollection<Action> queue = new();
    private readonly Thread thread;

    public HostDispatcher()
    {
        // As a background thread it does not keep the process alive, and the blocking loop it runs
        // has no other exit.
        thread = new Thread(Run) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    private void Run()
    {
        // Set on the main thread itself, so an await inside a dispatched action posts its
        // continuation back here and resumes on the main thread.
        SynchronizationContext.SetSynchronizationContext(new HostSynchronizationContext(this));
        foreach (var action in queue.GetConsumingEnumerable())
        {
            // An exception is caught and written out so that one failing action does not end the
            // loop and stop every later action.
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erreur sur le fil principal : " + ex);
            }
        }
    }

    /// <summary>
    /// True on every thread but the main one, thread-pool threads included.
    /// </summary>
    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        // Always reports success; the action runs later, behind the actions already queued.
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        // The wait runs on the thread pool and only then queues the action, so the action starts
        // after the delay plus whatever is queued ahead of it.
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new HostDispatcherTimer(this);

    /// <summary>
    /// The same dispatcher is returned whatever thread asks.
    /// </summary>
    public IDispatcher? GetForCurrentThread() => this;

    /// <summary>
    /// Runs the function on the main thread and waits for its task.
    /// </summary>
    public Task<T> InvokeAsync<T>(Func<Task<T>> function)
    {
        // The async lambda becomes a fire-and-forget Action; catching inside it is what carries
        // the result or the exception into the returned task, and its awaits resume on the main
        // thread through the context set in Run.
        var result = new TaskCompletionSource<T>();
        Dispatch(async () =>
        {
            try { result.SetResult(await function()); }
            catch (Exception ex) { result.SetException(ex); }
        });
        return result.Task;
    }

    /// <summary>
    /// The action is wrapped as a function with a finished task, so an exception it throws faults
    /// the returned task.
    /// </summary>
    public Task InvokeAsync(Action action) => InvokeAsync<bool>(() => { action(); return Task.FromResult(true); });

    private sealed class HostSynchronizationContext(HostDispatcher dispatcher) : SynchronizationContext
    {
        /// <summary>
        /// Post queues the callback and returns at once.
        /// </summary>
        public override void Post(SendOrPostCallback d, object? state) => dispatcher.Dispatch(() => d(state));

        public override void Send(SendOrPostCallback d, object? state)
        {
            // On the main thread the callback runs directly: queuing it and waiting would block
            // the only thread that could run it. From another thread Wait blocks until it is done,
            // and a failure arrives as an AggregateException.
            if (!dispatcher.IsDispatchRequired) d(state);
            else dispatcher.InvokeAsync(() => d(state)).Wait();
        }

        /// <summary>
        /// Every copy is this same instance, so all posts reach the one dispatcher.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;
    }

    private sealed class HostDispatcherTimer(HostDispatcher dispatcher) : IDispatcherTimer
    {
        /// <summary>
        /// Null while stopped; IsRunning reads it.
        /// </summary>
        private Timer? timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            // The timer fires on the thread pool and only queues the tick, so Tick handlers run on
            // the main thread; the first tick comes after Interval, then every Interval, or only
            // once when not repeating.
            timer = new Timer(_ => dispatcher.Dispatch(() =>
            {
                Tick?.Invoke(this, EventArgs.Empty);
                // A one-shot timer disposes itself after its tick, so IsRunning turns false.
                if (!IsRepeating) Stop();
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}

/// <summary>
/// Preferences kept in a JSON file of the data folder.
/// </summary>
public sealed class FilePreferences(string filePath) : IPreferences
{
    private readonly object gate = new();
    /// <summary>
    /// Read once, when the instance is built: a missing file or a JSON null gives an empty set,
    /// while text that is not valid JSON makes construction throw.
    /// </summary>
    private Dictionary<string, JsonElement> values = File.Exists(filePath)
        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(filePath)) ?? []
        : [];

    /// <summary>
    /// Every member takes the same lock, so reads, changes and file writes never interleave.
    /// </summary>
    public bool ContainsKey(string key, string? sharedName = null) { lock (gate) return values.ContainsKey(Key(key, sharedName)); }

    public void Remove(string key, string? sharedName = null) { lock (gate) { values.Remove(Key(key, sharedName)); Save(); } }

    /// <summary>
    /// The shared name is ignored: every key is removed, whatever shared name it was stored under.
    /// </summary>
    public void Clear(string? sharedName = null) { lock (gate) { values.Clear(); Save(); } }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        lock (gate)
        {
            // Stored as a JsonElement so any serializable type fits; Get turns it back into the
            // type asked for.
            values[Key(key, sharedName)] = JsonSerializer.SerializeToElement(value);
            Save();
        }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (gate)
        {
            if (!values.TryGetValue(Key(key, sharedName), out var value)) return defaultValue;
            // A stored value that cannot become T, or that reads as null, gives the default value
            // instead of throwing.
            try { return value.Deserialize<T>() ?? defaultValue; }
            catch (JsonException) { return defaultValue; }
        }
    }

    /// <summary>
    /// For example key "Theme" under shared name "ui" is stored as "ui:Theme", and as "Theme" with
    /// no shared name.
    /// </summary>
    private static string Key(string key, string? sharedName) => sharedName == null ? key : $"{sharedName}:{key}";

    /// <summary>
    /// Each change rewrites the whole file, and always from inside the lock.
    /// </summary>
    private void Save() => File.WriteAllText(filePath, JsonSerializer.Serialize(values));
}

public sealed class HostFileSystem(string dataFolder) : IFileSystem
{
    /// <summary>
    /// Both folders are created at construction if missing, and the properties hold absolute paths.
    /// </summary>
    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "AppData")).FullName;
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "Cache")).FullName;

    /// <summary>
    /// Package files are read from the application's output folder; File.OpenRead throws before any
    /// task exists when the file is missing.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

public sealed class HostAppInfo : IAppInfo
{
    /// <summary>
    /// Taken from the assembly that holds App; without a version it is 0.0.
    /// </summary>
    private static readonly Version version = typeof(AlreBex.App).Assembly.GetName().Version ?? new Version(0, 0);

    public string PackageName => "com.alrebex.app";
    public string Name => "AlreBex";
    public string VersionString => version.ToString();
    public Version Version => version;
    /// <summary>
    /// For the 0.0 fallback the revision is -1, so the build string reads "-1".
    /// </summary>
    public string BuildString => version.Revision.ToString();
    public void ShowSettingsUI() => Console.WriteLine("Paramètres de l'application demandés");
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

public sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => "Hôte AlreBex";
    public string Manufacturer => "AlreBex";
    public string Name => Environment.MachineName;
    /// <summary>
    /// The host reports itself as a virtual Android 14 phone.
    /// </summary>
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}

public sealed class HostDeviceDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }
    /// <summary>
    /// 1080 by 2400 pixels at density 2.75 gives about 393 by 873 device-independent units.
    /// </summary>
    public DisplayInfo MainDisplayInfo { get; } = new(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    /// <summary>
    /// Empty accessors drop every handler, as the display never changes.
    /// </summary>
    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
}

/// <summary>
/// No motor here: vibrations and haptic clicks are asked for and felt by nobody.
/// </summary>
public sealed class HostVibrator : IHapticFeedback, IVibration
{
    /// <summary>
    /// Reported as supported so callers go ahead; every call does nothing.
    /// </summary>
    public bool IsSupported => true;
    public void Perform(HapticFeedbackType type) { }
    public void Vibrate() { }
    public void Vibrate(TimeSpan duration) { }
    public void Cancel() { }
}

/// <summary>
/// Addresses the app opens are written out and remembered.
/// </summary>
public sealed class HostLauncher : ILauncher
{
    /// <summary>
    /// Every URI or file path opened is kept here in order.
    /// </summary>
    public List<string> Opened { get; } = [];
    /// <summary>
    /// Every URI is reported as openable.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) { Opened.Add(uri.ToString()); Console.WriteLine("Ouverture : " + uri); return Task.FromResult(true); }
    public Task<bool> OpenAsync(OpenFileRequest request) { Opened.Add(request.File.FullPath); return Task.FromResult(true); }
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

/// <summary>
/// Android's sizes (in sp) for the named font sizes the XAML uses.
/// </summary>
#pragma warning disable CS0618
public sealed class HostFontNamedSizeService : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    /// <summary>
    /// The element type and useOldSizes are ignored; a size not listed gets 14.
    /// </summary>
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 14,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Body => 16,
        NamedSize.Header => 14,
        NamedSize.Title => 24,
        NamedSize.Subtitle => 16,
        NamedSize.Caption => 12,
        _ => 14,
    };
}
#pragma warning restore CS0618
