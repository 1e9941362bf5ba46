using Microsoft.AspNetCore.Components;
using AlreBex.Web.Services.Client;

namespace AlreBex.Web.Services.Navigation
{
    public class PageDispatcher(NavigationManager navigationManager)
    {
        public void Redirect(string uri) => navigationManager.NavigateTo(uri);
    }

    /// <summary>
    /// A page's data: loaded from the service, the page is told when it changes.
    /// </summary>
    public abstract class ViewModelBase(NavigationManager navigationManager, ApiClient apiClient)
    {
        public const string EMPTY_ENTRY = " ";

        protected readonly NavigationManager navigationManager = navigationManager;
        protected readonly ApiClient apiClient = apiClient;

        public IReadOnlyList<object> Records { get; private set; } = [];
        public string? ErrorMessage { get; private set; }

        public event Action? Changed;

        public abstract Task LoadRecordsAsync();

        protected void SetRecords<T>(IEnumerable<T> records)
        {
            Records = records.Cast<object>().ToList();
            Changed?.Invoke();
        }

        protected Task HandleHttpExceptionAsync(Exception exception)
        {
            ErrorMessage = exception.Message;
            Console.WriteLine("Service error: " + exception.Message);
            Changed?.Invoke();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A page redrawn when its view models change; it lets go of them when disposed, unless told not to.
    /// </summary>
    public abstract class DisposableComponent : ComponentBase, IDisposable
    {
        private readonly List<ViewModelBase> viewModels = [];

        // Whether the page lets go of its view models when it is disposed (left, or its circuit
        // disconnected); a page whose work goes on after it closes keeps hearing of it.
        public bool DisposeWhenDisconnected { get; set; } = true;

        protected override void OnInitialized()
        {
            foreach (var property in GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                if (property.GetValue(this) is ViewModelBase viewModel)
                {
                    viewModel.Changed += OnViewModelChanged;
                    viewModels.Add(viewModel);
                }
            }
        }

        private void OnViewModelChanged() => _ = InvokeAsync(StateHasChanged);

        public void Dispose()
        {
            if (DisposeWhenDisconnected)
            {
                viewModels.ForEach(v => v.Changed -= OnViewModelChanged);
            }
            GC.SuppressFinalize(this);
        }
    }
}
