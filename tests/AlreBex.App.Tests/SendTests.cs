/*
 * Tests the sending path of queued dictations against a local ExchangeServer that writes each
 * received message into a folder. QueueAsync stores a ToSend dictation and, if asked, its audio
 * and instruction files. The tests then send it through TrySendAllPendingDictationsAsync, the
 * auto-send loop or TrySendDictationAsync. The results are read from the dictation's SendState and
 * from the message folder, whose body, recipient and zip attachment are opened and compared. The
 * last test calls GenerateDictationXml directly to check the unit and value mapping of the job
 * XML.
 */
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using AlreBex.ExchangeServer;
using AlreBex.Objects;
using AlreBex.Services;
using AlreBex.Services.Data;

namespace AlreBex.AppTests;

[Collection("app")]
public class SendTests(HostFixture app)
{
    /// <summary>
    /// The password the sent archive must open with. A later check shows that any other password
    /// fails.
    /// </summary>
    private const string ZipPassword = "ZIP_PASSWORD_PLACEHOLDER";

    /// <summary>
    /// Points the site at the loopback port. The default password matches the credentials the test
    /// server is started with, so passing another password makes the server refuse the login.
    /// </summary>
    private Site ExchangeSite(int port, string password = "secret") => new()
    {
        Name = "Exchange", ServerGuid = "x", MSEURL = $"http://127.0.0.1:{port}/EWS/Exchange.asmx", MSEDomain = "CLINIQUE",
        MSEEmail = "jdupont@clinique.example", MSELogin = "jdupont", MSEPassword = password, MSEVSLogin = "voix@clinique.example",
    };

    private async Task<Dictation> QueueAsync(Site site, bool withAudio = true, bool withInstruction = false)
    {
        // The durations are in milliseconds: 2600 and 900 show up in the XML as 2 and 0 seconds.
        var dictation = new Dictation
        {
            Site = site, IdentValue = "PAT-42", JobTitle = "Lettre", SendState = Dictation.SendStates.ToSend, DictationDuration = 2600, InstructionDuration = 900,
            JobPriority = Site.JobPriorities.Haute, Author = new LoginUserInfo { LoginName = @"CLINIQUE\jdupont" }, Recipient = new LoginUserInfo { LoginName = "sec-radio" }, Topic = "Courrier",
        };
        await DictationsManager.AddDictationAsync(dictation);
        var tone = Path.Combine(app.DataFolder, "tone.wav");
        // A half-second tone is written once and reused both as the dictation audio and as the
        // instruction audio.
        HostFixture.WriteTone(tone, 0.5);
        if (withAudio) DictationStorageHelper.SaveDictationFile(tone, dictation.UId);
        if (withInstruction) DictationStorageHelper.SaveInstructionFile(tone, dictation.UId);
        return dictation;
    }

    [Fact]
    public async Task Sending_mails_the_password_zip_through_exchange_once_the_server_is_back()
    {
        await DictationsManager.RemoveAllDictationsAsync();
        var port = HostFixture.FreePort();
        var mail = Path.Combine(app.DataFolder, "mail-" + port);
        var dictation = await QueueAsync(ExchangeSite(port));

        // Server down: the dictation stays to send.
        await DictationsManager.TrySendAllPendingDictationsAsync();
        Assert.Equal(Dictation.SendStates.ToSend, dictation.SendState);

        using var server = new ExchangeServer.ExchangeServer(port, mail, "jdupont", "secret");
        server.Start();
        // Only the loop can send once the server is up. The one-hour interval means the test
        // counts on a pass soon after start.
        DictationsManager.StartAutoSendLoop(TimeSpan.FromHours(1));
        await app.WaitUntilAsync(() => dictation.SendState == Dictation.SendStates.Sent);
        // The loop is stopped so it keeps no background sending going into the other tests of the
        // collection.
        DictationsManager.StopAutoSendLoop();

        Assert.NotNull(dictation.SentUTC);
        var message = Assert.Single(Directory.GetDirectories(mail));
        var body = File.ReadAllText(Path.Combine(message, "body.txt"));
        // The mail body is an XML document whose IdentValue carries the dictation's ident.
        Assert.Equal("PAT-42", XDocument.Parse(body).Root!.Element("IdentValue")!.Value);
        // The recipient of the mail is the site's MSEVSLogin address, not the sender's address.
        Assert.Equal("voix@clinique.example", XDocument.Load(Path.Combine(message, "message.xml")).Root!.Element("To")!.Value);
        using var zip = new ZipFile(Path.Combine(message, $"{dictation.UId}.zip")) { Password = ZipPassword };
        // The archive holds exactly the audio and the job XML, both named after the dictation UId.
        Assert.Equal([$"{dictation.UId}.wav", $"{dictation.UId}.xml"], zip.Cast<ZipEntry>().Select(e => e.Name).Order());
        using var wav = new MemoryStream();
        zip.GetInputStream(zip.GetEntry($"{dictation.UId}.wav")).CopyTo(wav);
        // The zipped audio is byte-for-byte the stored dictation file.
        Assert.Equal(File.ReadAllBytes(DictationStorageHelper.GetDictationFilePath(dictation.UId)), wav.ToArray());
        // With a wrong password, reading the first entry throws ZipException, which shows that the
        // entries really are encrypted.
        Assert.Throws<ZipException>(() => { using var locked = new ZipFile(Path.Combine(message, $"{dictation.UId}.zip")) { Password = "autre" }; locked.GetInputStream(0).ReadByte(); });
    }

    [Fact]
    public async Task Refused_credentials_keep_it_to_send_and_a_missing_audio_or_site_makes_it_a_draft()
    {
        await DictationsManager.RemoveAllDictationsAsync();
        var port = HostFixture.FreePort();
        using var server = new ExchangeServer.ExchangeServer(port, Path.Combine(app.DataFolder, "mail-" + port), "jdupont", "secret");
        server.Start();

        var refused = await QueueAsync(ExchangeSite(port, password: "faux"));
        // A refused login counts as a temporary failure, so the dictation stays queued.
        await DictationsManager.TrySendDictationAsync(refused);
        Assert.Equal(Dictation.SendStates.ToSend, refused.SendState);

        var silent = await QueueAsync(ExchangeSite(port), withAudio: false);
        await DictationsManager.TrySendDictationAsync(silent);
        // Without an audio file the dictation cannot be sent, so it falls back to Draft for the
        // user to fix.
        Assert.Equal(Dictation.SendStates.Draft, silent.SendState);

        var siteless = await QueueAsync(ExchangeSite(port));
        // Clearing the site after queueing makes the send find no site, which also turns the
        // dictation back into a draft.
        siteless.Site = null;
        await DictationsManager.TrySendDictationAsync(siteless);
        Assert.Equal(Dictation.SendStates.Draft, siteless.SendState);
        // None of the three attempts delivered a message, not even the two that never reached the
        // server's login.
        Assert.Empty(Directory.GetDirectories(Path.Combine(app.DataFolder, "mail-" + port)));
    }

    [Fact]
    public async Task Dictation_xml_gives_seconds_the_priority_and_the_instruction_only_when_recorded()
    {
        await DictationsManager.RemoveAllDictationsAsync();
        var output = Directory.CreateTempSubdirectory().FullName;
        // Port 1 is never contacted because only the XML is generated here.
        var withInstruction = await QueueAsync(ExchangeSite(1), withInstruction: true);
        var without = await QueueAsync(ExchangeSite(1));
        without.JobPriority = Site.JobPriorities.Normale;

        DictationsManager.GenerateDictationXml(withInstruction, output);
        DictationsManager.GenerateDictationXml(without, output);

        var first = XDocument.Load(Path.Combine(output, $"{withInstruction.UId}.xml")).Root!;
        // 2600 ms is written as "2", so the seconds are truncated, not rounded.
        Assert.Equal("2", first.Element("DictLengthInSec")!.Value);
        // 900 ms truncates to "0" even though an instruction file exists. The file name below, not
        // this length, tells whether an instruction was recorded.
        Assert.Equal("0", first.Element("InstrLengthInSec")!.Value);
        // The priority Haute is written as "High", and Normale as "Normal" further down.
        Assert.Equal("High", first.Element("JobPriority")!.Value);
        Assert.Equal($"{withInstruction.UId}-i.wav", first.Element("InstructionFileName")!.Value);
        // The author login carries a domain and a backslash, and only the part after the backslash
        // is written as the short name.
        Assert.Equal("jdupont", first.Element("AuthorShortName")!.Value);
        Assert.Equal("sec-radio", first.Element("TypistShortName")!.Value);
        var second = XDocument.Load(Path.Combine(output, $"{without.UId}.xml")).Root!;
        Assert.Equal("Normal", second.Element("JobPriority")!.Value);
        // Without an instruction recording the element is still written, but empty.
        Assert.Equal("", second.Element("InstructionFileName")!.Value);
    }
}
