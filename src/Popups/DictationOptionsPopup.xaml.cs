/*
 * Popup over the dictations page for selection actions: entering selection mode, selecting all,
 * sharing, deleting and cancelling. The constructor shows one of two button groups according to
 * the shared DictationsManager selection flag. Each handler works through the static manager and
 * the parent page, then closes itself.
 */
using CommunityToolkit.Maui.Views;
using AlreBex.Services;

namespace AlreBex.Popups;
public partial class DictationOptionsPopup : Popup
{
    /// <summary>
    /// Kept to read the current tab, show alerts and switch selection mode.
    /// </summary>
    DictationsPage parent;

	public DictationOptionsPopup(DictationsPage dictationsPage)
	{
        parent = dictationsPage;
        InitializeComponent();
        // Read once at construction, so the visible group does not follow later changes while the
        // popup is open.
        if (DictationsManager.IsSelectionMode)
        {
            VSLSelectionOff.IsVisible = false;
            VSLSelectionOn.IsVisible = true;
        }
        else
        {
            VSLSelectionOff.IsVisible = true;
            VSLSelectionOn.IsVisible = false;
        }
    }

    private void OnSelectAllClicked(object sender, EventArgs e)
    {
        // Sélectionnez toutes les dictées
        Objects.Dictation.SendStates? sendState = null;
        // The tab name maps to a send state; any other tab leaves null, which is passed through
        // unchanged.
        switch (parent.CurrentTab)
        {
            case "Drafts":
                sendState = Objects.Dictation.SendStates.Draft;
                break;
            case "Sent":
                sendState = Objects.Dictation.SendStates.Sent;
                break;
            default:
                break;
        }
        DictationsManager.SelectAllDictations(sendState);
        Close();
    }

    private async void OnShareClicked(object sender, EventArgs e)
    {
        var selectedDictations = DictationsManager.GetDictations().Where(d => d.IsSelected).ToList();
        // Clears every selection and leaves selection mode before closing.
        DictationsManager.UnSelectAllDictations();
        await parent.SetSelectionMode(false);
        Close();
    }

    private async void OnDeleteClicked(object sender, EventArgs e)
    {
        bool isConfirmed = await parent.DisplayAlert("Confirmation", "Voulez-vous vraiment supprimer définitivement les dictées sélectionnées ?", "Oui", "Non");
        if (isConfirmed)
        {
            Objects.Dictation.SendStates? sendState = null;
            switch (parent.CurrentTab)
            {
                case "Drafts":
                    sendState = Objects.Dictation.SendStates.Draft;
                    break;
                case "Sent":
                    sendState = Objects.Dictation.SendStates.Sent;
                    break;
                default:
                    break;
            }
            // An unrecognised tab returns before Close, so the popup stays open after the error
            // alert.
            if (!sendState.HasValue)
            {
                await parent.DisplayAlert("Erreur", "Impossible de supprimer les dictées sélectionnées", "OK");
                return;
            }
            // Only selected dictations in this tab's state are removed, e.g. selected Sent items
            // survive a delete from Drafts, though the next line unselects them too.
            var dictationsToDelete = DictationsManager.GetDictations().Where(d => d.IsSelected && d.SendState == sendState.Value).ToList();
            DictationsManager.RemoveDictations(dictationsToDelete);
            DictationsManager.UnSelectAllDictations();
            await parent.SetSelectionMode(false);
        }
        Close();
    }

    private async void OnCancelClicked(object sender, EventArgs e)
    {
        // Leaves selection mode first, then clears all selections.
        await parent.SetSelectionMode(false);
        await DictationsManager.UnSelectAllDictationsAsync();
        Close();
    }

    private async void OnSelectionModeClicked(object sender, EventArgs e)
    {
        await parent.SetSelectionMode(true);
        Close();
    }
}
