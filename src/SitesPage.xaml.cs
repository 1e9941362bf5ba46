using System;
using System.Runtime.CompilerServices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using AlreBex.Objects;
using AlreBex.Services;

namespace AlreBex
{
    public partial class SitesPage : ContentPage
    {
        /// <summary>
        /// Starts true, and nothing in this page ever sets it false, so OnRefresh always stops the
        /// spinner right away.
        /// </summary>
        private bool manualRefresh =true;
        public SitesPage()
        {
            InitializeComponent();
            LoadSites();
            // The page subscribes here and never unsubscribes, so LoadSites keeps running on every
            // stored-site change for as long as SitesManager holds it.
            SitesManager.SitesUpdated += LoadSites; // Écouter la mise à jour
            
        }




        private async void LoadSites()
        {
            try
            {
                // On utilise BeginInvokeOnMainThread pour que l'appel soit asynchrone sur le thread UI
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // IMPORTANT : On vide d'abord la source pour forcer une mise à jour complète
                    SitesListView.ItemsSource = null;
                    // Clearing ItemsSource to null first makes the CollectionView rebind even when
                    // GetSites returns the same collection instance.
                    SitesListView.ItemsSource = SitesManager.GetSites();
                    
                });
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while queuing reach this catch; errors inside the queued
                // lambda happen later on the UI thread and are not caught here.
                await DisplayAlert("Erreur", "Impossible de charger les sites", "OK");
            }
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            if (manualRefresh)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    RefreshViewControl.IsRefreshing = false; // 🔹 On arrête le spinner
                });
            }
            manualRefresh = true; // 🔹 On remet le flag pour le prochain cycle        
        }

        private async void OnAddSiteClicked(object sender, EventArgs e)
        {
            
            await Shell.Current.GoToAsync(nameof(SiteEditorPage));
        }

        private async void OnSiteClicked(object sender, EventArgs e)
        {
            if (sender is Button button && button.CommandParameter is Site selectedSite)
            {
                // Editing an existing site pushes a new page with the site passed in, whereas
                // adding a site goes through a Shell route with no argument.
                await Navigation.PushAsync(new SiteEditorPage(selectedSite));
            }
        }

    }
}
