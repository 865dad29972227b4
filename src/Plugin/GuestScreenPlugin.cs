/*
 * Builds the guest screen plug-in in its constructor and tears it down on Dispose. The constructor
 * reads the host terminal id and creates a terminal-service client for it. It then builds the
 * remote configuration service, the loyalty service and the context service on top of that client.
 * A subscription sends the context to every configured app connection whenever it changes. The
 * loyalty service, the context service, that subscription and the second-screen worker all go into
 * one CompositeDisposable, so a single Dispose call releases them together.
 */
namespace Plugin.App
{
    using System;
    using System.Reactive.Disposables;
    using LazyCache;
    using Plugin.App.Services;
    using Plugin.App.Workers;
    using Plugin.App.Wpf.Services;
    using Plugin.Sdk.Models;
    using Resto.Front.Api;
    using Serilog;
    using TerminalService.Sdk.Interfaces;

    [PluginLicenseModuleId(GeneralConstantsService.PluginLicense)]
    public sealed class GuestScreenPlugin : IFrontPlugin
    {
        private readonly CompositeDisposable _resources = new CompositeDisposable();
        private readonly GuestScreenRemoteConfigurationService _configurationService;
        private readonly ContextService _contextService;

        public GuestScreenPlugin()
        {
            var constants = new GeneralConstantsService();
            var logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
            // PluginContext must already be filled by the host before construction, or this line
            // throws. The id it gives keys both the terminal-service client and the
            // configuration's TerminalId.
            var terminalId = PluginContext.Operations.GetHostTerminal().Id;
            var terminalService = new TerminalServiceClient(terminalId, constants.ComponentKey, logger);
            _configurationService = new GuestScreenRemoteConfigurationService(
                terminalService,
                new GeneralTerminalInfo { TerminalId = terminalId, ConfigsDirectory = PluginContext.Integration.GetConfigsDirectoryPath() },
                new CachingService(),
                logger);
            var loyaltyService = new LoyaltyService(terminalService);
            _contextService = new ContextService(
                _configurationService,
                terminalService,
                PluginContext.Notifications,
                terminalService,
                PluginContext.Operations,
                loyaltyService,
                logger);

            _resources.Add(loyaltyService);
            _resources.Add(_contextService);
            // The emitted context value is ignored. Each emission only triggers SendContextToApps,
            // which rereads the configuration and sends the current context.
            _resources.Add(_contextService.ContextChanged.Subscribe(_ => SendContextToApps()));
            _resources.Add(new SecondScreenDisplayWorker(_configurationService, new ViewService(_contextService, _configurationService), logger));
            logger.Information("Плагин гостевого экрана {Version} запущен", constants.ReleaseVersion);
        }

        private void SendContextToApps()
        {
            // The configuration is read on every send rather than captured once, so an edited
            // config applies to the next change without a restart.
            var config = _configurationService.Get();
            // Both switches must be on. If either one is off, nothing is sent and Connections is
            // never read.
            if (!config.PluginEnabled || !config.AppSettings.Enabled)
            {
                return;
            }

            // There is one send per entry, so two entries with the same terminal and component key
            // give two sends.
            foreach (var connection in config.AppSettings.Connections)
            {
                _contextService.SendContext(connection.TerminalId, connection.ComponentKey);
            }
        }

        public void Dispose() => _resources.Dispose();
    }
}
