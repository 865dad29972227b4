/*
 * Settings for sending context to apps. The plug-in sends only when Enabled is on, once to each
 * entry in Connections.
 */
namespace Plugin.App.Models.Config
{
    using System.Collections.Generic;

    public class AppSettings
    {
        public bool Enabled { get; set; }

        public int QRCodeExpirationTime { get; set; }

        public List<AppConnection> Connections { get; set; }

        public int SessionExpirationTimeMinutes { get; set; }
    }
}
