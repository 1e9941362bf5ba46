/*
 * Serialises named steps: each name gets a one-slot SemaphoreSlim and a Stopwatch, created on
 * first use. StartProcessAsync takes the slot and restarts the timing, and EndProcessAsync logs
 * the elapsed time and frees the slot. WaitForProcessIfIsRunningAsync only waits for a running
 * step to finish without holding it. Every StartProcessAsync needs exactly one EndProcessAsync,
 * because releasing a free slot makes SemaphoreSlim throw SemaphoreFullException.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace AlreBex.Service.Processes;
public static class ProcessProtector
{
    private static readonly ConcurrentDictionary<string, Stopwatch> stopwatches = new();
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> semaphorePool = new();

    private static void CreateIfNotExists(string semaphoreName)
    {
        stopwatches.GetOrAdd(semaphoreName, _ => Stopwatch.StartNew());

        semaphorePool.GetOrAdd(semaphoreName, _ => new SemaphoreSlim(1, 1)); // Max 1 task at once
    }

    // Calculate elapsed time with higher precision (microseconds)
    private static long GetMicrosecondsElapsedTime(string semaphoreName)
    {
        var stopwatch = stopwatches[semaphoreName];
        return (long)stopwatch.Elapsed.TotalMicroseconds;
    }

    /// <summary>
    /// Returns true only when it had to wait.
    /// </summary>
    public static async Task<bool> WaitForProcessIfIsRunningAsync(string semaphoreName)
    {
        CreateIfNotExists(semaphoreName);

        // If no process is running, just return false
        if (semaphorePool[semaphoreName].CurrentCount == 1)
        {
            return false;
        }

        // If a process is running, wait for it to finish
        await semaphorePool[semaphoreName].WaitAsync(); // Wait using the semaphore
        semaphorePool[semaphoreName].Release(); // Immediately release it after waiting

        return true;
    }

    public static async Task StartProcessAsync(string semaphoreName)
    {
        CreateIfNotExists(semaphoreName);

        await semaphorePool[semaphoreName].WaitAsync(); // Wait until we can acquire the semaphore
        // The stopwatch is replaced after the slot is acquired, so the elapsed time covers only
        // the run, not the wait.
        stopwatches[semaphoreName] = Stopwatch.StartNew(); // Start the stopwatch after acquiring access
        Console.WriteLine($"{semaphoreName} Process Started [{DateTime.Now}]");
    }

    public static async Task EndProcessAsync(string semaphoreName)
    {
        CreateIfNotExists(semaphoreName);

        stopwatches[semaphoreName].Stop(); // Stop the timer when the process is completed
        var elapsedTimeMicroseconds = GetMicrosecondsElapsedTime(semaphoreName);
        // D4 pads the value to at least four digits, so 42 microseconds logs as 0042.
        Console.WriteLine($"{semaphoreName} Process Ended [{DateTime.Now}] elapsed time {elapsedTimeMicroseconds:D4} microseconds.");

        // we need the process to wait for 1 second after releasing the semaphore
        // so that another thread waiting for this one have the time to start with a condition we can check.
        // Stopping the stopwatch permits that condition to succeed
        // so this process is safe for those threads.
        // And waiting 1 second will likely ensure us it is done.
        await Task.Delay(1000);
        // The slot stays taken during the one-second delay, so waiters resume at least a second
        // after the step ends.
        semaphorePool[semaphoreName].Release(); // Release the semaphore after the process completes
    }
}
