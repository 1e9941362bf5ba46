/*
 * UI tests for the dictation screens of the app that HostFixture starts. Each test drives pages
 * through their named controls on the UI dispatcher, then checks the dictations that
 * DictationsManager keeps and their files. CreateDictationAsync makes sure a site is active, opens
 * the dictations list and fills the creation page, then waits until the editor has loaded.
 * RecordAsync and EndAsync work on the editor it returns. The tests share one host through the app
 * collection.
 */
using AlreBex.Objects;
using AlreBex.Popups;
using AlreBex.Services;
using AlreBex.Services.Audio;
using AlreBex.Services.Data;
using AlreBex.Views;

namespace AlreBex.AppTests;

[Collection("app")]
public class DictationTests(HostFixture app)
{
    private async Task<DictationEditorPage> CreateDictationAsync(string ident, string title)
    {
        await app.EnsureSiteAsync();
        var list = await app.ShowFlyoutItemAsync<DictationsPage>(0);
        await app.Click(list, "AddDictationButton");
        var creation = await app.WaitForPageAsync<DictationCreationPage>();
        await app.Ui(() => { creation.FindByName<Entry>("IdentValueEntry").Text = ident; creation.FindByName<Entry>("JobTitleEntry").Text = title; });
        await app.Click(creation, "ValidateButton");
        var editor = await app.WaitForPageAsync<DictationEditorPage>();
        // The editor opens behind a loading overlay. Waiting for the overlay to hide keeps later
        // actions from reaching the page before it has finished loading.
        await app.WaitUntilAsync(() => !editor.FindByName<Grid>("IsLoadingOverlay").IsVisible);
        return editor;
    }

    /// <summary>
    /// What the record button does once the microphone permission is granted (MAUI's permissions
    /// cannot be answered on this host): start, or stop, recording at the slider's position.
    /// </summary>
    private async Task RecordAsync(DictationEditorPage editor, int milliseconds)
    {
        // currentAudioService is the editor's private AudioService, read by reflection. Recording
        // starts at the slider's Value, so moving the slider first sets where the new audio goes.
        var audio = await app.Ui(() => Reflect.Field<AudioService>(editor, "currentAudioService"));
        await app.Ui(() => audio.StartRecording((int)editor.FindByName<Slider>("AudioSlider").Value));
        await Task.Delay(milliseconds);
        await app.Ui(() => audio.StopRecording());
    }

    private async Task<DictationEndingPage> EndAsync(DictationEditorPage editor)
    {
        // The send button is driven with Pressed and Released rather than Clicked, as Press does.
        await app.Press(editor, "NewSendButton");
        return await app.WaitForPageAsync<DictationEndingPage>();
    }

    [Fact]
    public async Task Create_a_dictation_with_a_scanned_ident_for_the_active_site_or_cancel_it()
    {
        // Every stored dictation is removed first, so Assert.Empty and Assert.Single count only
        // what this test makes.
        await DictationsManager.RemoveAllDictationsAsync();
        await app.EnsureSiteAsync();
        var list = await app.ShowFlyoutItemAsync<DictationsPage>(0);

        await app.Click(list, "AddDictationButton");
        var cancelled = await app.WaitForPageAsync<DictationCreationPage>();
        // Leaving the creation page with SaveButton before any ident is given returns to the list
        // and stores nothing.
        await app.Click(cancelled, "SaveButton");
        await app.WaitForPageAsync<DictationsPage>();
        Assert.Empty(DictationsManager.GetDictations());

        await app.Click(list, "AddDictationButton");
        var creation = await app.WaitForPageAsync<DictationCreationPage>();
        // The camera reads this variable on each frame. It is set before the scan starts and
        // cleared once the entry shows the code, so later scans see nothing.
        Environment.SetEnvironmentVariable("ALREBEX_CAMERA_CODE", "PAT-QR-7");
        await app.Click(creation, "ScanButton");
        await app.WaitUntilAsync(() => creation.FindByName<Entry>("IdentValueEntry").Text == "PAT-QR-7");
        Environment.SetEnvironmentVariable("ALREBEX_CAMERA_CODE", null);
        await app.Click(creation, "ValidateButton");
        await app.WaitForPageAsync<DictationEditorPage>();

        // A new dictation takes the active site and that site's default author and recipient
        // logins, and its JSON file is written at once.
        var site = SitesManager.GetActiveSite()!;
        var dictation = Assert.Single(DictationsManager.GetDictations());
        Assert.Equal("PAT-QR-7", dictation.IdentValue);
        Assert.Equal(site.Id, dictation.Site!.Id);
        Assert.Equal(site.DefaultAuthor!.LoginName, dictation.AuthorUserLogon);
        Assert.Equal(site.DefaultRecipient!.LoginName, dictation.RecipientUserLogon);
        Assert.True(File.Exists(DictationStorageHelper.GetJsonFilePath(dictation.UId)));

        // With no active site, the user is sent to the site editor.
        await app.ShowFlyoutItemAsync<DictationsPage>(0);
        // Turning the site off on the UI thread leaves no site active. The finally block makes it
        // active again so later tests still find one.
        await app.Ui(() => site.IsActive = false);
        try
        {
            await app.Click(list, "AddDictationButton");
            await app.WaitForPageAsync<SiteEditorPage>();
            Assert.Contains(app.Host.Alerts, a => a.StartsWith("Attention : Aucun site n'est actif."));
        }
        finally
        {
            await SitesManager.SetActiveSite(site);
        }
    }

    [Fact]
    public async Task Record_insert_play_and_keep_as_draft_from_the_call_after_the_microphone_permission_check()
    {
        await DictationsManager.RemoveAllDictationsAsync();
        var editor = await CreateDictationAsync("PAT-001", "Compte rendu opératoire");

        // Worked numbers: about 1000 ms are recorded, the slider is moved to 500, then 600 ms are
        // recorded there. Inserting gives about 1000 + 600 = 1600, while overwriting would give
        // only 500 + 600 = 1100. The range 1550..3000 accepts the first, with slack for timing,
        // and rejects the second.
        await RecordAsync(editor, 1000);
        // DragCompleted is raised through ISlider so the page handles the move as a finished drag,
        // as when the user lets go.
        await app.Ui(() => { editor.FindByName<Slider>("AudioSlider").Value = 500; ((ISlider)editor.FindByName<Slider>("AudioSlider")).DragCompleted(); });
        await RecordAsync(editor, 600);
        var recorded = await app.Ui(() => Reflect.Field<AudioService>(editor, "currentAudioService").Duration);
        Assert.InRange(recorded, 1550, 3000);

        // The state label is read while the play button is still held, and it must already say
        // that playback is running.
        await app.Ui(() => editor.FindByName<Button>("PlayPauseButton").SendPressed());
        Assert.Equal("Lecture en cours", await app.Ui(() => editor.FindByName<Label>("StateLabel").Text));
        await app.Ui(() => editor.FindByName<Button>("PlayPauseButton").SendReleased());
        // Rewind is held for 300 ms. Afterwards the slider must sit at least 500 ms before the end
        // of the recording.
        await app.Ui(() => editor.FindByName<Button>("RewindButton").SendPressed());
        await Task.Delay(300);
        await app.Ui(() => editor.FindByName<Button>("RewindButton").SendReleased());
        Assert.InRange(await app.Ui(() => editor.FindByName<Slider>("AudioSlider").Value), 0, recorded - 500);
        // Paused, moved, then played again: playback goes on from where it was moved to.
        var audio = await app.Ui(() => Reflect.Field<AudioService>(editor, "currentAudioService"));
        await app.Ui(() => { audio.SetPosition(0); audio.PlayAudio(); });
        await Task.Delay(800);
        await app.Ui(() => { audio.PausePlaying(); audio.SetPosition(100); audio.PlayAudio(); });
        await Task.Delay(300);
        // Worked numbers: play from 0 for 800 ms, pause, move to 100, then play 300 ms more.
        // Resuming from the moved position gives about 100 + 300 = 400, inside 100..700. Resuming
        // from the paused point would give about 1100.
        Assert.InRange(await app.Ui(() => audio.Position), 100, 700);
        await app.Ui(() => audio.StopPlaying());
        // The first press switches the recording to the Instruction audio type, which the
        // assertion reads back from the service.
        await app.Press(editor, "InstDictButton");
        Assert.Equal(AudioService.AudioType.Instruction, await app.Ui(() => Reflect.Field<AudioService>(editor, "currentAudioService").CurrentAudioType));
        await app.Press(editor, "InstDictButton");

        var ending = await EndAsync(editor);
        // Interrupt keeps the dictation as a draft. Its state, its JSON, its WAV length and the
        // outbox tab count are checked next.
        await app.Click(ending, "InterruptButton");
        var list = await app.WaitForPageAsync<DictationsPage>();

        var dictation = Assert.Single(DictationsManager.GetDictations());
        Assert.Equal(Dictation.SendStates.Draft, dictation.SendState);
        // The text match expects the JSON to be written indented, with a space after the colon.
        Assert.Contains("\"IdentValue\": \"PAT-001\"", File.ReadAllText(DictationStorageHelper.GetJsonFilePath(dictation.UId)));
        // The stored WAV must hold exactly the duration the service reported, in milliseconds.
        Assert.Equal(recorded, WavFileHelper.GetDurationFromWav(DictationStorageHelper.GetDictationFilePath(dictation.UId)));
        Assert.Equal("Boîte d'envoi (1)", await app.Ui(() => list.FindByName<Button>("Tab0Button").Text));

        // Opened again from the drafts list, the editor shows the length kept.
        var drafts = await app.Ui(() => (DraftDictationsView)list.FindByName<ContentView>("Tab0Content").Content);
        // The row is made by OpenItem from the list's ItemTemplate rather than taken from the
        // CollectionView.
        await app.Ui(() => OpenItem(drafts, "DraftDictationsListView", dictation));
        var reopened = await app.WaitForPageAsync<DictationEditorPage>();
        // For example, a recorded length of 1600 ms must show as "00:01", and the slider's Maximum
        // must equal the length in milliseconds.
        await app.WaitUntilAsync(() => reopened.FindByName<Label>("AudioDurationLabel").Text == TimeSpan.FromMilliseconds(recorded).ToString(@"mm\:ss") && reopened.FindByName<Slider>("AudioSlider").Maximum == recorded);
    }

    /// <summary>
    /// Taps a list's item as shown through its template.
    /// </summary>
    public static void OpenItem(ContentView view, string listName, Dictation dictation)
    {
        // CreateContent gives a fresh row. Binding it to the dictation and adding it to the first
        // Layout inside the view puts it in the view's visual tree before its first Button is
        // clicked. First throws if the view holds no Layout or the row holds no Button.
        var item = (View)Reflect.Field<CollectionView>(view, listName).ItemTemplate.CreateContent();
        item.BindingContext = dictation;
        view.Content.GetVisualTreeDescendants().OfType<Layout>().First().Add(item);
        item.GetVisualTreeDescendants().OfType<Button>().First().SendClicked();
    }

    [Fact]
    public async Task End_a_dictation_by_sending_abandoning_or_cancelling()
    {
        await DictationsManager.RemoveAllDictationsAsync();
        var editor = await CreateDictationAsync("PAT-002", "Lettre");
        await RecordAsync(editor, 300);

        var ending = await EndAsync(editor);
        await app.Click(ending, "CancelButton");
        // Cancel returns to the very same editor instance, not to a new page.
        Assert.Same(editor, await app.WaitForPageAsync<DictationEditorPage>());

        ending = await EndAsync(editor);
        // The priority box checked here becomes JobPriority Haute on the sent dictation.
        await app.Ui(() => ending.FindByName<CheckBox>("JobPriorityCheckBox").IsChecked = true);
        await app.Click(ending, "SendButton");
        await app.WaitForPageAsync<DictationsPage>();
        var sent = Assert.Single(DictationsManager.GetDictations());
        Assert.Equal(Site.JobPriorities.Haute, sent.JobPriority);
        // The site's Exchange server cannot be reached: the dictation waits to be sent again.
        await app.WaitUntilAsync(() => sent.SendState == Dictation.SendStates.ToSend);

        // Abandoning removes the new dictation entirely, so only PAT-002 is left.
        editor = await CreateDictationAsync("PAT-003", "Abandon");
        ending = await EndAsync(editor);
        await app.Click(ending, "AbandonButton");
        await app.WaitForPageAsync<DictationsPage>();
        Assert.Equal(["PAT-002"], DictationsManager.GetDictations().Select(d => d.IdentValue));
    }
}
