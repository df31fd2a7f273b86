using Nexus;
using System.Collections.Generic;

namespace ExampleExtension
{
    /// <summary>
    /// Extension that applies a medic-only, vehicle-free ruleset when loaded; it keeps no state, so
    /// each call below takes effect directly on the server.
    /// </summary>
    public class ExampleExtension : RomeExt
    {
        public override void OnExtensionLoaded()
        {
            // ---- Spawn & kit policies ----

            // Ensure instant spawns are active
            SetInstantSpawnEnabled(true);

            // Only allow the medic kit
            List<string> allowedKits = new List<string>();
            allowedKits.Add("KIT_MEDIC");
            SetAllowedKits(allowedKits);

            // ---- Weapon & vehicle allow-list on this server instance ----

            // Allow ONLY DEFIB and KNV-1 on this instance
            bool disableAll = false;
            List<string> allowedWeapons = new List<string>();
            // The list must name the defibrillator, since it is the medic's core tool and the kit
            // restriction alone does not enable it.
            allowedWeapons.Add("DEFIB");
            allowedWeapons.Add("KNV-1");
            SetWeaponsEnabled(disableAll, allowedWeapons);

            // Disable vehicles on this instance
            SetVehiclesEnabled(false);
        }

        /// <summary>
        /// Left empty, so the load-time settings stay unchanged across level changes.
        /// </summary>
        public override void OnLevelLoading(string name, bool is_singleplayer)
        {
        }

        public override void OnLevelLoaded()
        {
        }
    }
}
