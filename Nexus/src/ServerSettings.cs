using System.Collections.Generic;

namespace Nexus {
    /// <summary>
    /// Server settings that the add-ins write through RomeExt and the game server reads.
    /// </summary>
    internal static class ServerSettings {
        internal static bool UnlimitedAmmoEnabled;
        internal static bool UnlimitedMagsEnabled;
        internal static bool InstantSpawnEnabled;
        internal static bool VehiclesEnabled;
        internal static List<string> AllowedKits;
        internal static bool AllWeaponsDisabled;
        internal static List<string> AllowedWeapons;
    }
}
