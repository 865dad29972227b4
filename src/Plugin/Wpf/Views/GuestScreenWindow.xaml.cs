/*
 * Hosts the HTML guest page in a browser control and pushes each new context JSON into it through
 * the page's updateContext function. Pushes wait until the page has loaded. Load completion then
 * sends the latest JSON, but earlier values are not queued.
 */
namespace Plugin.App.Wpf.Views
{
    using System.Windows;
    using Plugin.App.Wpf.ViewModels;
    using Plugin.Sdk.Wpf.Services;

    public partial class GuestScreenWindow : Window
    {
        private readonly GuestScreenViewModel _viewModel;
        private bool _pageLoaded;

        public GuestScreenWindow(GuestScreenViewModel viewModel, string htmlTemplate, ResourceService resourceService)
        {
            _viewModel = viewModel;
            Resources.MergedDictionaries.Add(resourceService.Resources);
            InitializeComponent();
            // Setting Left to the primary screen's width places the window just right of the
            // primary monitor. Maximizing on Loaded then fills whichever screen it landed on.
            Left = SystemParameters.PrimaryScreenWidth;
            Loaded += (sender, e) => WindowState = WindowState.Maximized;
            Browser.LoadCompleted += (sender, e) =>
            {
                _pageLoaded = true;
                UpdateContext();
            };
            _viewModel.ContextUpdated += UpdateContext;
            Browser.NavigateToString(htmlTemplate);
        }

        private void UpdateContext()
        {
            // Both conditions are needed: the script must exist in a loaded page, and there must
            // be a context to send.
            if (_pageLoaded && _viewModel.ContextJson != null)
            {
                Browser.InvokeScript("updateContext", _viewModel.ContextJson);
            }
        }
    }
}
