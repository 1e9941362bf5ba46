using AlreBex.Objects;
using AlreBex.Services;

namespace AlreBex.AppTests;

[Collection("app")]
public class SiteTests(HostFixture app)
{
    public const string Vpconf = """
        <Catalogue>
          <Configuration><TypeOfDelivery>EXC</TypeOfDelivery><SystemGuid>guid-nord</SystemGuid><ServerName>Clinique Nord</ServerName>
            <CanEditServerName>true</CanEditServerName><CanEditServerProperties>true</CanEditServerProperties><ShowServerProperties>true</ShowServerProperties></Configuration>
          <LoginUserInfos>
            <LoginUserInfo><LoginName>jdupont</LoginName><DisplayName>Jean Dupont</DisplayName><Role>Dictant</Role></LoginUserInfo>
            <LoginUserInfo><LoginName>pmartin</LoginName><DisplayName>Paul Martin</DisplayName><Role>Dictant</Role></LoginUserInfo>
            <LoginUserInfo><LoginName>sec-radio</LoginName><DisplayName>Service Radiologie</DisplayName><Role>Secretaire</Role></LoginUserInfo>
            <LoginUserInfo><LoginName>sec-cardio</LoginName><DisplayName>Service Cardiologie</DisplayName><Role>Secretaire</Role></LoginUserInfo>
            <LoginUserInfo><LoginName>mlefort</LoginName><DisplayName>Marie Lefort</DisplayName><Role>Secretaire</Role></LoginUserInfo>
          </LoginUserInfos>
          <Worktypes><Worktype><Nom>Courrier</Nom></Worktype><Worktype><Nom>Compte rendu</Nom></Worktype></Worktypes>
        </Catalogue>
        """;

    [Fact]
    public async Task Add_a_site_from_the_sites_page_with_an_imported_configuration()
    {
        await app.Ui(() => app.Host.Shell.CurrentItem = app.Host.Shell.Items[1]);
        var sites = await app.WaitForPageAsync<SitesPage>();
        await app.Ui(() => App.IncomingVPConf = Vpconf);
        await app.Click(sites, "AddSiteButton");

        var editor = await app.WaitForPageAsync<SiteEditorPage>();
        await app.WaitUntilAsync(() => editor.FindByName<Entry>("NameEntry").Text == "Clinique Nord");
        await app.Ui(() =>
        {
            editor.FindByName<Entry>("MSEURLEntry").Text = "http://127.0.0.1:1/EWS/Exchange.asmx";
            editor.FindByName<Entry>("MSELoginEntry").Text = "jdupont";
        });
        await app.Click(editor, "NextButton");

        var workflow = await app.WaitForPageAsync<WorkflowEditorPage>();
        await app.WaitUntilAsync(() => workflow.FindByName<Picker>("DestinatairePicker").SelectedItem != null);
        await app.Click(workflow, "SaveButton");

        await app.WaitForPageAsync<SitesPage>();
        var site = Assert.Single(SitesManager.GetSites(), s => s.ServerGuid == "guid-nord");
        Assert.True(site.IsActive);
        Assert.Equal("http://127.0.0.1:1/EWS/Exchange.asmx", site.MSEURL);
        Assert.Equal("sec-cardio", site.DefaultRecipient?.LoginName);
        Assert.Contains(app.Host.DescribeShell(), l => l.Contains("(*) Clinique Nord (jdupont)"));
    }
}
