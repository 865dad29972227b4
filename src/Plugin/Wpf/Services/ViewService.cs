/*
 * Opens the guest screen window on a dedicated STA thread that then runs its own WPF dispatcher
 * loop. The caller is blocked until the window exists. The thread builds the view model and window
 * and reports either the view model or the exception through a TaskCompletionSource. It then stays
 * in Dispatcher.Run until that dispatcher is shut down.
 */
namespace Plugin.App.Wpf.Services
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Plugin.App.Interfaces;
    using Plugin.App.Models.Config;
    using Plugin.App.Services;
    using Plugin.App.Wpf.ViewModels;
    using Plugin.App.Wpf.Views;
    using Plugin.Sdk.Services;

    public class ViewService : IViewService
    {
        private readonly IContextService _contextService;
        private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;

        public ViewService(IContextService contextService, RemoteConfigurationService<GuestScreenConfig> configurationService)
        {
            _contextService = contextService;
            _configurationService = configurationService;
        }

        public GuestScreenViewModel ShowGuestScreen()
        {
            var shown = new TaskCompletionSource<GuestScreenViewModel>();
            var thread = new Thread(() =>
            {
                try
                {
                    shown.SetResult(CreateGuestScreen());
                }
                catch (Exception e)
                {
                    shown.SetException(e);
                    return;
                }

                // Dispatcher.Run processes this thread's messages until its dispatcher shuts down,
                // for example through GuestScreenViewModel.Close. After a failure this call is
                // skipped and the thread ends.
                Dispatcher.Run();
            });
            // WPF windows can only be created on an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            // As a background thread, it does not keep the process alive on exit.
            thread.IsBackground = true;
            thread.Start();
            // Result blocks until SetResult or SetException runs. A failure surfaces here as an
            // AggregateException wrapping the original exception.
            return shown.Task.Result;
        }

        private GuestScreenViewModel CreateGuestScreen()
        {
            var resourceService = new ExampleResourceService(_configurationService);
            // On this new thread, CurrentDispatcher creates that thread's own dispatcher, which
            // the view model then uses to marshal updates.
            var viewModel = new GuestScreenViewModel(_contextService, Dispatcher.CurrentDispatcher);
            // Show does not block. The window belongs to this thread and lives as long as its
            // dispatcher loop runs.
            new GuestScreenWindow(viewModel, _configurationService.Get().WebViewSettings.HtmlTemplate, resourceService).Show();
            return viewModel;
        }
    }
}
