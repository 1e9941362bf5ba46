/*
 * Starts the host on the data folder and optional configuration given as arguments, waits for the
 * app to load, then on the main thread prints the shell menu, the current page, the theme and the
 * active site. It then stays alive until Ctrl+C or process exit and returns 0.
 */
using AlreBex;
using AlreBex.Host;
using AlreBex.Services;

// dotnet run --project example/AlreBex.Host -- DATA_FOLDER [FILE.vpconf]
if (args.Length < 1)
{
    Console.WriteLine("Usage : AlreBex.Host DOSSIER_DE_DONNEES [CONFIGURATION.vpconf]");
    return 1;
}

var host = await AlreBexHost.StartAsync(args[0], args.Length > 1 ? args[1] : null);
// App.IsLoaded is polled every 100 ms.
while (!App.IsLoaded)
{
    await Task.Delay(100);
}
await Task.Delay(500);

// The page and shell are read on the main thread, where the app's UI objects live.
await host.Dispatcher.InvokeAsync(() =>
{
    Console.WriteLine("== Menu ==");
    host.DescribeShell().ForEach(Console.WriteLine);
    var page = host.CurrentPage;
    Console.WriteLine($"== Page : {page?.Title} ==");
    if (page is DictationsPage dictations)
    {
        Console.WriteLine(dictations.FindByName<Button>("Tab0Button").Text);
        Console.WriteLine(dictations.FindByName<Button>("Tab1Button").Text);
    }
    Console.WriteLine($"Thème : {Application.Current?.UserAppTheme}");
    Console.WriteLine($"Site actif : {SitesManager.GetActiveSite()?.Name ?? "aucun"}");
});

var stop = new TaskCompletionSource();
// Cancelling the key press keeps the process from ending at once, so the program reaches its own
// return 0.
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;
return 0;
