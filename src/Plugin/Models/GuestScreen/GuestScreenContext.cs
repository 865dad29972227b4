/*
 * Snapshot that GuestScreenViewModel serializes to JSON for the page's updateContext script. It
 * holds the screen name, the open-order flag, the order and the greeting content.
 */
namespace Plugin.App.Models.GuestScreen
{
    using System;
    using System.Collections.Generic;

    public class GuestScreenContext
    {
        public Guid TerminalId { get; set; }

        public string CurrentIikoScreen { get; set; }

        public bool OrderOpened { get; set; }

        public Order Order { get; set; }

        public string GreetingText { get; set; }

        public List<string> GreetingPromoImages { get; set; }

        public string GreetingLogoImage { get; set; }
    }
}
