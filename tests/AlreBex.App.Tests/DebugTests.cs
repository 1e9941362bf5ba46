namespace AlreBex.AppTests;
[Collection("app")]
public class DebugTests(HostFixture app)
{
    [Fact]
    public async Task Debug()
    {
        var nav = 0;
        await app.Ui(() => app.Host.Shell.Navigated += (_, _) => nav++);
        await app.Ui(() => app.Host.Shell.CurrentItem = app.Host.Shell.Items[1]);
        await Task.Delay(500);
        var s1 = await app.Ui(() => $"nav={nav} cur={app.Host.Shell.CurrentItem.Title} page={app.Host.Shell.CurrentPage} cp={app.Host.CurrentPage}");
        var t = app.Host.Dispatcher.InvokeAsync(() => app.Host.Shell.GoToAsync("SiteEditorPage").ContinueWith(_ => true));
        await Task.WhenAny(t, Task.Delay(3000));
        var s2 = await app.Ui(() => $"done={t.IsCompleted} nav={nav} cur={app.Host.Shell.CurrentItem.Title} page={app.Host.Shell.CurrentPage} cp={app.Host.CurrentPage}");
        Assert.Fail(s1 + " || " + s2);
    }
}
