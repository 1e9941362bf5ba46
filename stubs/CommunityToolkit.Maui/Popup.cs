// Stand-in for the .NET MAUI Community Toolkit's Popup: shown as a modal page, it completes with
// the value passed to Close.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
            BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

        private TaskCompletionSource<object?>? result;
        private ContentPage? host;

        /// <summary>
        /// In this stub the value is only stored and nothing closes the popup on a tap outside it,
        /// unlike the toolkit, which dismisses it there when this is true.
        /// </summary>
        public bool CanBeDismissedByTappingOutsideOfPopup
        {
            get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
            set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
        }

        internal Task<object?> Open(Page parent)
        {
            result = new TaskCompletionSource<object?>();
            host = new ContentPage { Content = this, BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent };
            _ = parent.Navigation.PushModalAsync(host, false);
            return result.Task;
        }

        public void Close() => Close(null);

        public void Close(object? result)
        {
            var page = host;
            host = null;
            if (page != null && page.Navigation.ModalStack.Contains(page))
            {
                _ = page.Navigation.PopModalAsync(false);
            }
            this.result?.TrySetResult(result);
        }
    }

    public static class PopupExtensions
    {
        public static void ShowPopup(this Page page, Popup popup) => _ = popup.Open(page);

        public static Task<object?> ShowPopupAsync(this Page page, Popup popup) => popup.Open(page);
    }
}
