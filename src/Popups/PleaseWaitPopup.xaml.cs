/*
 * Popup that shows a waiting message given to its constructor.
 */
using CommunityToolkit.Maui.Views;

namespace AlreBex.Popups;

public partial class PleaseWaitPopup : Popup
{
	public PleaseWaitPopup(string message = "Veuillez patienter...")
	{
		InitializeComponent();
		messageLabel.Text = message;
	}
}
