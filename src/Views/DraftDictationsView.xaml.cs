/*
 * Builds a pull-to-refresh list of draft dictations in code. It fills the list from
 * DictationsManager when the view loads and again on each DictationsLoaded event. A click outside
 * selection mode refuses dictations being sent, offers to cancel queued ones, and otherwise opens
 * the editor; in selection mode it toggles the item's selection.
 */
using System.ComponentModel;
using AlreBex.Converters;
using AlreBex.Objects;
using AlreBex.Services;

namespace AlreBex.Views;

public partial class DraftDictationsView : ContentView, INotifyPropertyChanged
{
	DictationsPage parent;
	ContentView DraftDictations_View;
	RefreshView DraftRefreshViewControl;
	CollectionView DraftDictationsListView;
	/// <summary>
	/// When true, a pull only clears the spinner; when false, one Refreshing event leaves the
	/// spinner on and resets the flag.
	/// </summary>
	bool manualRefresh = true;

	public DraftDictationsView(DictationsPage parent)
	{
		this.parent = parent;
		InitializeComponent();
		BindingContext = this;
		DictationsManager.DictationsLoaded += LoadItemsSource;
		this.Loaded += OnViewLoaded;
	}

	void InitializeComponent()
	{
		DraftDictations_View = this;

		Resources = new ResourceDictionary
		{
			{ "TimeSpanConverter", new MillisecondsToTimeSpanConverter() },
			{ "InverseBoolConverter", new InverseBooleanConverter() },
			{ "DateTimeToLocalizedDateConverter", new DateTimeToLocalizedDateConverter() },
			{ "PriorityToColorConverter", new PriorityToColorConverter() },
		};

		var emptyView = new Grid
		{
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.Fill
		};
		emptyView.Children.Add(new Label
		{
			Text = "Aucune dictée enregistrée",
			FontSize = 18,
			HorizontalTextAlignment = TextAlignment.Center,
			VerticalTextAlignment = TextAlignment.Center,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center
		});
		emptyView.Children.Add(new Label
		{
			Text = "Cliquez sur le bouton + pour créer une dictée",
			FontSize = 11,
			FontFamily = "OpenSansItalic",
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.End,
			Margin = new Thickness(0, 0, 0, 20)
		});

		DraftDictationsListView = new CollectionView
		{
			SelectionMode = SelectionMode.None,
			Margin = new Thickness(0),
			ItemTemplate = new DataTemplate(new DraftDictationTemplate { root = this }.LoadDataTemplate),
			EmptyView = emptyView
		};

		DraftRefreshViewControl = new RefreshView
		{
			IsRefreshing = false,
			Margin = new Thickness(0),
			Padding = new Thickness(5),
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.Fill,
			Content = DraftDictationsListView
		};
		DraftRefreshViewControl.Refreshing += OnDraftRefresh;

		var layout = new Grid();
		layout.Children.Add(DraftRefreshViewControl);
		Content = layout;
	}

	void LoadItemsSource()
	{
		// Posts to the main thread, so the list is replaced on the UI thread whichever thread
		// raised DictationsLoaded.
		MainThread.BeginInvokeOnMainThread(() =>
		{
			DraftDictationsListView.ItemsSource = DictationsManager.GetDraftDictationCollection();
		});

	}

	public void SetSelectionMode(bool isSelectionMode)
	{
	}

	void OnViewLoaded(object sender, EventArgs e)
	{
		LoadItemsSource();
	}

	void OnDraftRefresh(object sender, EventArgs e)
	{
		if (manualRefresh)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				DraftRefreshViewControl.IsRefreshing = false;
			});
		}
		else manualRefresh = true;
	}


	async void OnDraftDictationClicked(object sender, EventArgs e)
	{
		if (!DictationsManager.IsSelectionMode)
		{
			if (sender is Button b && b.CommandParameter is Dictation selectedDictation)
			{
				if (selectedDictation.SendState == Dictation.SendStates.Sending)
				{
					await parent.DisplayAlert("Erreur", "Le dictée est en cours d'envoi", "OK");
					return;
				}
				if (selectedDictation.SendState == Dictation.SendStates.ToSend)
				{
					bool confirm = await parent.DisplayAlert("Confirmation", "Voulez-vous annuler l'envoi ?", "Oui", "Non");
					if (confirm)
					{
						// Cancelling a queued send reverts the dictation to Draft and saves it.
						selectedDictation.SendState = Dictation.SendStates.Draft;
						await DictationsManager.UpdateDictationAsync(selectedDictation, true);
					}
					return;
				}
				// The parent shows its waiting state until the editor page push completes.
				parent.IsWaiting = true;
				DictationEditorPage d = new (selectedDictation, false, false);
				await Navigation.PushAsync(d);
				parent.IsWaiting = false;
			}
		}
		else if (sender is Button b && 
			b.CommandParameter is Dictation d)
		{
			d.IsSelected = !d.IsSelected;
		}
	}

	void OnDraftDictationPressed(object sender, EventArgs e)
	{

	}

	void OnDraftDictationReleased(object sender, EventArgs e)
	{

	}

	void OnLongPress(object sender)
	{

	}

	private sealed partial class DraftDictationTemplate
	{
		internal DraftDictationsView root;
	}
}
