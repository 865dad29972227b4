/*
 * Address of one receiving app: a terminal id plus a component key.
 */
namespace Plugin.App.Models.Config
{
    using System;

    public class AppConnection
    {
        public Guid TerminalId { get; set; }

        public string ComponentKey { get; set; }
    }
}
