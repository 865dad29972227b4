/*
 * Keeps the guest-screen window's visibility in line with the configuration, checking on a
 * 10-second worker cycle. Each cycle rereads the config, closes the window when the plugin or the
 * web view is disabled, and opens it through IViewService when it is enabled but not shown.
 * Visibility is judged from the view model's Dispatcher, so a window whose dispatcher has begun
 * shutting down counts as closed and is reopened on the next cycle.
 */
namespace Plugin.App.Workers
{
    using System;
    using Plugin.Sdk.Services;
    using Plugin.Sdk.Attributes;
    using Plugin.Sdk.Interfaces;
    using Plugin.App.Interfaces;
    using Plugin.App.Models.Config;
    using Serilog;
    using Awesome.Worker.Base;
    using Plugin.App.Wpf.ViewModels;

    [Precreation]
    public class SecondScreenDisplayWorker : BaseWorker, IWorker
    {
        private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
        private readonly IViewService _viewService;
        private GuestScreenConfig _config;
        private GuestScreenViewModel _guestScreenVM;

        public SecondScreenDisplayWorker(
            RemoteConfigurationService<GuestScreenConfig> configurationService,
            IViewService viewService,
            ILogger logger)
                : base("SecondScreenDisplayWorker", TimeSpan.FromSeconds(10), logger)
        {
            _configurationService = configurationService;
            _viewService = viewService;

            // Starts the periodic cycle as soon as the worker is constructed.
            Start();
        }

        public override void Elapsed()
        {
            _config = _configurationService.Get();

            if (!_config.PluginEnabled || !_config.WebViewSettings.Enabled)
            {
                if (IsShown())
                {
                    CloseGuestScreen();
                }

                return;
            }

            if (!IsShown())
            {
                Logger.Information("Гостевой экран не отображен. Производится попытка запуска...");
                ShowGuestScreen();
            }
        }

        private void ShowGuestScreen()
        {
            try
            {
                // On failure the error is only logged, and the previous view model stays in place.
                // The next cycle retries while IsShown is false.
                _guestScreenVM = _viewService.ShowGuestScreen();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Гостевой экран выдал ошибку: {ErMsg}.", e.Message);
            }
        }

        private void CloseGuestScreen()
        {
            // Reached only when IsShown is true, so the view model is not null here.
            _guestScreenVM.Close();
            _guestScreenVM = null;
        }

        private bool IsShown() =>
            _guestScreenVM?.Dispatcher != null && !_guestScreenVM.Dispatcher.HasShutdownStarted;
    }
}
