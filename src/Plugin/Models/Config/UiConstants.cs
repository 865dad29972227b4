/*
 * Greeting settings. GuestScreenContext carries fields with the same names.
 */
namespace Plugin.App.Models.Config
{
    using System.Collections.Generic;

    public class UiConstants
    {
        public string GreetingText { get; set; }

        public List<string> GreetingPromoImages { get; set; }

        public string GreetingLogoImage { get; set; }
    }
}
