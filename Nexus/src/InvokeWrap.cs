/*
 * Defines the managed types handed to extensions: a three-component vector with boxed components,
 * a damage record, a read-only player snapshot, and an abstract base class. The base class has
 * no-op virtual hooks that an extension overrides, and setters that write server-wide options into
 * ServerSettings. RomeExtLoader builds RomeSoldier and DamageInfo values from native memory and
 * passes them to the hooks of each loaded RomeExt.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Nexus {
    /// <summary>
    /// Components are held as System.ValueType, so a float is boxed on assignment and a caller must
    /// cast back, e.g. (float)v.X, to use it; the parameterless constructor sets all three to a
    /// boxed 0.0F.
    /// </summary>
    public class Vector3 {
        private System.ValueType _x;
        private System.ValueType _y;
        private System.ValueType _z;

        public Vector3() {
            _x = 0.0F;
            _y = 0.0F;
            _z = 0.0F;
        }

        public Vector3(System.ValueType X, System.ValueType Y, System.ValueType Z) {
            _x = X;
            _y = Y;
            _z = Z;
        }

        public System.ValueType X {
            get { return _x; }
            set { _x = value; }
        }

        public System.ValueType Y {
            get { return _y; }
            set { _y = value; }
        }

        public System.ValueType Z {
            get { return _z; }
            set { _z = value; }
        }
    }

    /// <summary>
    /// Plain data filled by RomeExtLoader.TriggerSoldierDamage. The same instance is passed to
    /// every extension, so changes made by one extension are seen by the ones after it.
    /// </summary>
    public class DamageInfo {
        public Vector3 Position;
        public Vector3 Direction;
        public Vector3 Origin;
        public System.ValueType Damage;
        public System.ValueType DistributeDamageOverTime;
        public System.ValueType EmpTime;
        public System.ValueType Stamina;
        public System.ValueType Impulse;
        public bool DemolitionDamage;
        public bool IncludeChildren;
        public bool ExplosionDamage;
        public bool ShouldForceDamage;
        public bool IsInsideExplodingVehicle;
        public bool IsBulletDamage;
        public bool IsMeleeDamage;
        public bool IsFirstHit;
    }

    /// <summary>
    /// Only this assembly can build or change one, since the constructor and setters are internal;
    /// extensions get read-only properties. ClientNum returns the connection ID, which ReadSoldier
    /// fills from a single byte, so it stays within 0 to 255.
    /// </summary>
    public class RomeSoldier {
        private string _name;
        private string _clanTag;
        private short _connectionID;
        private string _currentWeapon;
        private string _skillString;
        private string _authKey;

        internal RomeSoldier() {
        }

        internal void SetData(string name, short connectionID, string clanTag, string currentWeapon, string skillString, string authKey) {
            _name = name;
            _connectionID = connectionID;
            _clanTag = clanTag;
            _currentWeapon = currentWeapon;
            _skillString = skillString;
            _authKey = authKey;
        }

        internal void SetName(string name) {
            _name = name;
        }

        internal void SetClanTag(string clanTag) {
            _clanTag = clanTag;
        }

        public string Name {
            get {
                return _name;
            }
        }

        public short ClientNum {
            get {
                return _connectionID;
            }
        }

        public string ClanTag {
            get {
                return _clanTag;
            }
        }

        public string CurrentWeapon {
            get {
                return _currentWeapon;
            }
        }

        public string SkillString {
            get {
                return _skillString;
            }
        }

        public string AuthKey {
            get {
                return _authKey;
            }
        }
    }

    /// <summary>
    /// Every hook does nothing unless overridden, so an extension overrides only the events it
    /// handles.
    /// </summary>
    public abstract class RomeExt {
        /// <summary>
        /// MarshalAs with U1 marshals the flag as a single byte.
        /// </summary>
        public virtual void OnLevelLoading(string name, [MarshalAs(UnmanagedType.U1)] bool is_singleplayer) {}

        public virtual void OnLevelLoaded() {}

        public virtual void OnExtensionLoaded() {}

        public virtual void OnSoldierDamage(RomeSoldier attacker, RomeSoldier target, DamageInfo damage_info, string weapon) {}

        public virtual void OnChatMessage(RomeSoldier player, TextChatGroup group, string message) {}

        public void SetUnlimitedAmmoEnabled([MarshalAs(UnmanagedType.U1)] bool enabled) {
            ServerSettings.UnlimitedAmmoEnabled = enabled;
        }

        public void SetUnlimitedMagsEnabled([MarshalAs(UnmanagedType.U1)] bool enabled) {
            ServerSettings.UnlimitedMagsEnabled = enabled;
        }

        public void SetInstantSpawnEnabled([MarshalAs(UnmanagedType.U1)] bool enabled) {
            ServerSettings.InstantSpawnEnabled = enabled;
        }

        public void SetVehiclesEnabled([MarshalAs(UnmanagedType.U1)] bool enabled) {
            ServerSettings.VehiclesEnabled = enabled;
        }

        public void SetAllowedKits(List<string> kits) {
            ServerSettings.AllowedKits = kits;
        }

        /// <summary>
        /// The disable-all flag and the allowed weapon list are set together in one call.
        /// </summary>
        public void SetWeaponsEnabled([MarshalAs(UnmanagedType.U1)] bool disableAll, List<string> allowedWeapons) {
            ServerSettings.AllWeaponsDisabled = disableAll;
            ServerSettings.AllowedWeapons = allowedWeapons;
        }
    }
}
