/*
 * Connects the SDK's remote configuration handling to the guest-screen settings. The base class
 * receives the terminal service, terminal info, cache and logger, while this class supplies the
 * file name and the default configuration. Saving null stores the defaults instead, so the saved
 * configuration is never null.
 */
namespace Plugin.App.Services
{
    using System.Collections.Generic;
    using LazyCache;
    using Serilog;
    using TerminalService.Sdk.Interfaces;
    using Plugin.Sdk.Services;
    using Plugin.Sdk.Models;
    using Plugin.App.Models.Config;

    public sealed class GuestScreenRemoteConfigurationService : RemoteConfigurationService<GuestScreenConfig>
    {
        public GuestScreenRemoteConfigurationService(
            ITerminalService terminalService,
            GeneralTerminalInfo generalTerminal,
            IAppCache appCache,
            ILogger logger)
                : base(terminalService, generalTerminal, appCache, logger)
        {
        }

        protected override string ConfigFileName => "guest_screen_config.json";

        public override void Save(GuestScreenConfig config)
        {
            if (config == null)
            {
                config = GetDefaultConfig();
            }

            base.Save(config);
        }

        /// <summary>
        /// Defaults: the plugin is enabled, the web view is disabled with no HTML template, and the
        /// app settings are enabled with a QR expiration of 5, a 400-minute session and no
        /// connections.
        /// </summary>
        protected override GuestScreenConfig GetDefaultConfig() => new GuestScreenConfig
        {
            PluginEnabled = true,
            WebViewSettings = new WebViewSettings
            {
                HtmlTemplate = null,
                Enabled = false
            },
            AppSettings = new AppSettings
            {
                Enabled = true,
                QRCodeExpirationTime = 5,
                Connections = new List<AppConnection>(),
                SessionExpirationTimeMinutes = 400
            }
        };
    }
}
