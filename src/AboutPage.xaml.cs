/*
 * Shows the app's About screen. Once the XAML controls are built, the version label gets its text
 * and color from the current deployment channel. Two click handlers pass fixed web addresses to
 * the system launcher and discard the returned result.
 */
using System;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace AlreBex
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            // Must run before the label is touched, since it creates VersionWarningLabel from the
            // XAML.
            InitializeComponent();

            // Set the version and channel
            VersionWarningLabel.Text = App.CurrentDeploymentChannel switch
            {
                App.DeploymentChannels.Release => "v." + AppInfo.VersionString,
                App.DeploymentChannels.Beta => "Version BETA - v." + AppInfo.VersionString + Environment.NewLine + "Attention, cette application est en cours de développement et est à considérer comme une preview, des problèmes peuvent survenir",
                App.DeploymentChannels.Alpha => "Version ALPHA - v." + AppInfo.VersionString + Environment.NewLine + "Attention, cette application est en cours de développement et est à considérer comme une preview, des problèmes peuvent survenir",
                _ => "Inconnu",
            };
            // Beta, Alpha and any unmatched channel (which shows "Inconnu") all get red text,
            // while Release keeps its default color.
            if (App.CurrentDeploymentChannel != App.DeploymentChannels.Release)
            {
                VersionWarningLabel.TextColor = Colors.Red;
            }
        }

        /// <summary>
        /// The web button is clicked on.
        /// </summary>
        /// <param name="sender">The object the action comes from.</param>
        /// <param name="e">The variables of the event.</param>
        private async void OnOpenWebClicked(object sender, EventArgs e)
        {
            _ = await Launcher.OpenAsync("https://publisher.example/");
        }

        /// <summary>
        /// Opens the product manual page the same way the web button opens the site.
        /// </summary>
        private async void OnOpenDocumentationClicked(object sender, EventArgs e)
        {
            _ = await Launcher.OpenAsync("https://publisher.example/support/manuels/alrebex10/Alrebex.html");
        }
    }
}
