/*
 * Root of the guest screen configuration. UiConstants starts as an empty instance, so JSON without
 * that section still yields one.
 */
namespace Plugin.App.Models.Config
{
    public class GuestScreenConfig
    {
        public bool PluginEnabled { get; set; }

        public WebViewSettings WebViewSettings { get; set; }

        public AppSettings AppSettings { get; set; }

        public UiConstants UiConstants { get; set; } = new UiConstants();
    }
}
