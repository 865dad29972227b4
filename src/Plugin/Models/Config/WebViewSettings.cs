/*
 * HtmlTemplate is the page that GuestScreenWindow loads with NavigateToString.
 */
namespace Plugin.App.Models.Config
{
    public class WebViewSettings
    {
        public string HtmlTemplate { get; set; }

        public bool Enabled { get; set; }
    }
}
