using System.Collections.Generic;

namespace Nexus {
    /// <summary>
    /// Server settings that the add-ins write through RomeExt and the game server reads.
    /// </summary>
    internal static class Module1 {
        // Unlimited ammo
        internal static bool ex;
        // Unlimited magazines
        internal static bool fb;
        // Instant spawn
        internal static bool ev;
        // Vehicles enabled
        internal static bool fg;
        // Allowed kits
        internal static List<string> fk;
        // Every weapon disabled
        internal static bool fd;
        // Allowed weapons
        internal static List<string> fw;
    }
}
