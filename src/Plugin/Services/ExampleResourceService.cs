/*
 * Provides the plugin's resources through the SDK ResourceService, loading them at construction,
 * with the dark theme turned off.
 */
namespace Plugin.App.Services
{
    using Plugin.App.Models.Config;
    using Plugin.Sdk.Services;
    using Plugin.Sdk.Wpf.Services;

    public class ExampleResourceService : ResourceService
    {
        public ExampleResourceService(RemoteConfigurationService<GuestScreenConfig> config)
        {
            Load();
        }

        protected override bool IsDarkTheme => false;
    }
}
