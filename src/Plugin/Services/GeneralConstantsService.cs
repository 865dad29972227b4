/*
 * Provides fixed identity and connection values for the plugin through IGeneralConstantsService:
 * license module id, release version, project and component keys, logging endpoints and messaging
 * settings. Every value is a literal, so changing one requires a rebuild.
 */
namespace Plugin.App.Services
{
    using Plugin.Sdk.Interfaces;

    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        /// <summary>
        /// The public constants back the license and version properties, so code can read them
        /// without an instance.
        /// </summary>
        public const int PluginLicense = 21016318;
        public const string Version = "0.5.2.6";

        public int PluginLicenseModuleId
            => GeneralConstantsService.PluginLicense;

        public string IikoUserPin => "<iiko-user-pin>";

        public string ReleaseVersion => GeneralConstantsService.Version;

        public string SentryDsn => "https://<sentry-key>@sentry.example/50";

        public string ElkUrl => "https://elk.example";

        public string ProjectName => "iiko-braleria-guest-screen";

        public string ReleaseType => "official";

        public string AppMetricaToken => string.Empty;

        public string ComponentKey => "iiko-braleria-guest-screen";

        public string ComponentToken => "<component-token>";

        public bool MqConnection => true;

        public int ConectionInterval => 1;
    }
}
