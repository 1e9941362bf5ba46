/*
 * Drives the dictation list pages and the dictation and WAV helpers through the shared app host,
 * then checks store state, page controls and the files left on disk. Each test in the "app"
 * collection shares one host and one dictation store, so every dictation test starts by emptying
 * the store with RemoveAllDictationsAsync and then seeds it through AddAsync. UI work goes through
 * app.Ui, and asynchronous effects are awaited with WaitUntilAsync polling rather than fixed
 * delays. The WAV test builds its inputs with WriteSamples and reads the results back with
 * ReadSamples. Both helpers assume a 44-byte header followed by 16-bit samples.
 */
using AlreBex.Objects;
using AlreBex.Popups;
using AlreBex.Services;
using AlreBex.Services.Audio;
using AlreBex.Services.Data;
using AlreBex.Views;

namespace AlreBex.AppTests;

[Collection("app")]
public class ListTests(HostFixture app)
{
    /// <summary>
    /// Creates a dictation on whatever site is active at call time and stores it through
    /// DictationsManager. The title is derived from the ident, so "Q" gets "Titre Q". Later
    /// assertions read SendState and IsSelected on this same returned object.
    /// </summary>
    private static async Task<Dictation> AddAsync(string ident, Dictation.SendStates state, DateTime created, DateTime? sent = null)
    {
        var dictation = new Dictation { Site = SitesManager.GetActiveSite(), IdentValue = ident, JobTitle = "Titre " + ident, SendState = state, CreatedUTC = created, SentUTC = sent };
        await DictationsManager.AddDictationAsync(dictation);
        return dictation;
    }

    [Fact]
    public async Task Draft_and_sent_lists_open_cancel_copy_and_delete_the_selection()
    {
        // The store is shared by every test of the collection, so leftovers from an earlier test
        // would change the tab counts checked below.
        await DictationsManager.RemoveAllDictationsAsync();
        // AddAsync reads the active site, so a site has to exist before the dictations are built.
        await app.EnsureSiteAsync();
        var queued = await AddAsync("Q", Dictation.SendStates.ToSend, DateTime.Now.AddHours(-3));
        var draft = await AddAsync("D", Dictation.SendStates.Draft, DateTime.Now.AddHours(-2));
        var sent = await AddAsync("S", Dictation.SendStates.Sent, DateTime.Now.AddHours(-1), DateTime.Now);
        var list = await app.ShowFlyoutItemAsync<DictationsPage>(0);
        var drafts = await app.Ui(() => (DraftDictationsView)list.FindByName<ContentView>("Tab0Content").Content);
        var sents = await app.Ui(() => (SentDictationsView)list.FindByName<ContentView>("Tab1Content").Content);
        // The outbox tab counts both the ToSend and the Draft dictation, which gives 2. The sent
        // tab counts only the Sent one, which gives 1.
        await app.WaitUntilAsync(() => list.FindByName<Button>("Tab0Button").Text == "Boîte d'envoi (2)" && list.FindByName<Button>("Tab1Button").Text == "Dictées envoyées (1)");

        // A queued dictation offers to cancel its send.
        await app.Ui(() => DictationTests.OpenItem(drafts, "DraftDictationsListView", queued));
        // Opening a queued item asks to cancel the send, and the host's alert answers yes.
        // Confirming puts the dictation back to Draft, and the alert text is recorded in
        // app.Host.Alerts.
        await app.WaitUntilAsync(() => queued.SendState == Dictation.SendStates.Draft);
        Assert.Contains("Confirmation : Voulez-vous annuler l'envoi ?", app.Host.Alerts);

        // A sent dictation is copied, and the copy edited.
        await app.Ui(() => list.FindByName<Button>("Tab1Button").SendClicked());
        // Tab0Button becoming enabled is the signal that the switch to the sent tab has taken
        // effect.
        await app.WaitUntilAsync(() => list.FindByName<Button>("Tab0Button").IsEnabled);
        await app.Ui(() => DictationTests.OpenItem(sents, "SentDictationsListView", sent));
        await app.WaitForPageAsync<DictationEditorPage>();
        // Opening a sent dictation makes a copy with the same ident but a new UId. Single fails if
        // no copy or more than one copy was made.
        var copy = Assert.Single(DictationsManager.GetDictations(), d => d.IdentValue == "S" && d.UId != sent.UId);
        Assert.Equal("Titre S - Copie", copy.JobTitle);
        Assert.Equal(Dictation.SendStates.Draft, copy.SendState);
        // The editor page replaced the list, so the list page is shown again and its reference
        // refreshed.
        list = await app.ShowFlyoutItemAsync<DictationsPage>(0);

        // Selection mode, select all and delete: only the drafts of the drafts tab go.
        await app.Ui(() => list.FindByName<Button>("Tab0Button").SendClicked());
        // Toolbar item 0 opens DictationOptionsPopup. The popup closes after each choice, so it is
        // reopened before select all and again before delete.
        await app.Ui(() => ((IMenuItemController)list.ToolbarItems[0]).Activate());
        var options = await app.WaitUntilPopupAsync<DictationOptionsPopup>();
        await app.Ui(() => options.Content.GetVisualTreeDescendants().OfType<Button>().First(b => b.Text.StartsWith("Mode sélection")).SendClicked());
        await app.WaitUntilAsync(() => DictationsManager.IsSelectionMode && queued.IsSelectionMode);
        await app.Ui(() => ((IMenuItemController)list.ToolbarItems[0]).Activate());
        options = await app.WaitUntilPopupAsync<DictationOptionsPopup>();
        await app.Ui(() => options.Content.GetVisualTreeDescendants().OfType<Button>().First(b => b.Text.StartsWith("Tout sélectionner")).SendClicked());
        // Select all acts only on the drafts tab: the draft and the queued dictation are selected,
        // and the sent one is not.
        Assert.Equal((true, true, false), (draft.IsSelected, queued.IsSelected, sent.IsSelected));
        await app.Ui(() => ((IMenuItemController)list.ToolbarItems[0]).Activate());
        options = await app.WaitUntilPopupAsync<DictationOptionsPopup>();
        await app.Ui(() => options.Content.GetVisualTreeDescendants().OfType<Button>().First(b => b.Text.StartsWith("Supprimer la sélection")).SendClicked());
        await app.WaitUntilAsync(() => !DictationsManager.IsSelectionMode);

        // Distinct makes this pass whether or not the draft copy of S is still stored, so it
        // proves only that Q and D are gone.
        Assert.Equal(["S"], DictationsManager.GetDictations().Select(d => d.IdentValue).Distinct());
        // Deleting a dictation also removes its storage folder, not just the store entry.
        Assert.False(Directory.Exists(DictationStorageHelper.GetDictationFolder(draft.UId)));
    }

    [Fact]
    public async Task Drafts_are_sorted_by_state_then_newest_and_sent_ones_kept_apart()
    {
        await DictationsManager.RemoveAllDictationsAsync();
        await AddAsync("old draft", Dictation.SendStates.Draft, DateTime.Now.AddDays(-2));
        await AddAsync("new draft", Dictation.SendStates.Draft, DateTime.Now);
        await AddAsync("queued", Dictation.SendStates.ToSend, DateTime.Now.AddDays(-1));
        await AddAsync("sending", Dictation.SendStates.Sending, DateTime.Now.AddDays(-3));
        await AddAsync("sent", Dictation.SendStates.Sent, DateTime.Now.AddDays(-1), DateTime.Now);

        // The draft collection fills asynchronously after the adds, so the order is read only once
        // all four non-sent dictations are in it.
        await app.WaitUntilAsync(() => DictationsManager.GetDraftDictationCollection().Count == 4);

        // State comes before date: the two drafts come first, newest first, then ToSend, then
        // Sending. "sending" is last even though it is the oldest.
        Assert.Equal(["new draft", "old draft", "queued", "sending"], await app.Ui(() => DictationsManager.GetDraftDictationCollection().Select(d => d.IdentValue).ToList()));
        Assert.Equal(["sent"], await app.Ui(() => DictationsManager.GetSentDictationCollection().Select(d => d.IdentValue).ToList()));
    }

    [Fact]
    public async Task Purge_loop_removes_the_sent_dictations_older_than_the_delay()
    {
        await DictationsManager.RemoveAllDictationsAsync();
        // The purge delay is kept as a string preference counted in days.
        Preferences.Set("PurgeDelay", "30");
        // Sent 31 days ago is past the 30-day delay, and sent 29 days ago is within it. The draft,
        // created 40 days ago, must survive, so age alone does not purge a dictation.
        var old = await AddAsync("old", Dictation.SendStates.Sent, DateTime.Now.AddDays(-40), DateTime.Now.AddDays(-31));
        await AddAsync("recent", Dictation.SendStates.Sent, DateTime.Now.AddDays(-40), DateTime.Now.AddDays(-29));
        await AddAsync("draft", Dictation.SendStates.Draft, DateTime.Now.AddDays(-40));
        await app.WaitUntilAsync(() => DictationsManager.GetSentDictationCollection().Count == 2);

        // The interval is one hour, yet the test waits for the removal, so it expects a purge pass
        // soon after the loop starts.
        DictationsManager.StartAutoPurgeLoop(TimeSpan.FromHours(1));

        await app.WaitUntilAsync(() => DictationsManager.GetDictations().Count == 2);
        Assert.Equal(["draft", "recent"], DictationsManager.GetDictations().Select(d => d.IdentValue).Order());
        // The purged dictation's storage folder goes too.
        Assert.False(Directory.Exists(DictationStorageHelper.GetDictationFolder(old.UId)));
    }

    [Fact]
    public void Wav_insertion_deletion_and_length_follow_the_byte_rate()
    {
        // Both files are written into the audio service cache directory because the helpers take
        // bare names such as "base" and resolve them there.
        var folder = AudioServiceConstants.AUDIOSERVICE_CACHE_DIRECTORY;
        Directory.CreateDirectory(folder);
        // 16000 samples at a byte rate of 32000 give 32000 data bytes, which is 1000 ms of the
        // value 1.
        WriteSamples(Path.Combine(folder, "base.wav"), 16000, 1);
        // 8000 samples give 500 ms of the value 2.
        WriteSamples(Path.Combine(folder, "take.wav"), 8000, 2);

        // At 32 bytes per ms, an insertion point of 500 ms is byte 16000, which is sample 8000 of
        // the base file.
        var merged = WavFileHelper.InsertWavFile("base", "take", 500);

        var samples = ReadSamples(merged);
        // 16000 + 8000 = 24000 samples, which is 48000 bytes and therefore 1500 ms at 32000 bytes
        // per second.
        Assert.Equal(24000, samples.Length);
        Assert.Equal(1500, WavFileHelper.GetDurationFromWav(merged));
        // The base samples before the insertion point, then the whole take, then the rest of the
        // base file must appear in that order.
        Assert.All(samples[..8000], s => Assert.Equal(1, s));
        Assert.All(samples[8000..16000], s => Assert.Equal(2, s));
        Assert.All(samples[16000..], s => Assert.Equal(1, s));
        // Offset 40 is the data-size field of the 44-byte header, and it must be rewritten to
        // 48000 for the merged length.
        Assert.Equal(24000 * 2, BitConverter.ToInt32(File.ReadAllBytes(merged), 40));

        // base.wav is still the 1000 ms original here, so InsertWavFile wrote its result
        // elsewhere. Cutting with these arguments leaves 500 ms.
        var cut = WavFileHelper.DeletePartOfFile("base", 750, 250);
        Assert.Equal(500, WavFileHelper.GetDurationFromWav(cut));
        // A range that reaches past the 1000 ms file throws instead of being clipped.
        Assert.Throws<Exception>(() => WavFileHelper.DeletePartOfFile("base", 0, 2000));
        // A missing file reports a duration of 0 rather than throwing.
        Assert.Equal(0, WavFileHelper.GetDurationFromWav(Path.Combine(folder, "absent.wav")));
    }

    private static void WriteSamples(string path, int count, short value)
    {
        using var stream = new FileStream(path, FileMode.Create);
        // The header is given the data size (count * 2), the RIFF size (data size + 36), a 16000
        // sample rate and a 32000 byte rate, which means 16-bit mono.
        WavFileHelper.WriteWaveFileHeader(stream, count * 2, count * 2 + 36, 16000, 32000);
        for (var i = 0; i < count; i++) stream.Write(BitConverter.GetBytes(value));
    }

    private static short[] ReadSamples(string path)
    {
        // Skips the 44-byte header and reads the rest as little-endian 16-bit samples. An odd
        // trailing byte is ignored.
        var bytes = File.ReadAllBytes(path)[44..];
        return Enumerable.Range(0, bytes.Length / 2).Select(i => BitConverter.ToInt16(bytes, i * 2)).ToArray();
    }
}
