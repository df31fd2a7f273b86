using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using dice;
using GameServer;
using Nexus;
using Xunit;

// The loader keeps its add-ins and the server settings in static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nexus.Tests
{
    public unsafe class LoaderTests
    {
        /// <summary>
        /// The tests copy ExampleExtension.dll from this folder, and one test saves a generated
        /// assembly into it for a while.
        /// </summary>
        private static readonly string Extensions = Path.Combine(AppContext.BaseDirectory, "extensions");

        /// <summary>
        /// Holds the last arguments that each handler received, so a test can read back exactly
        /// what the loader passed in.
        /// </summary>
        private class Probe : RomeExt
        {
            public string Level;
            public bool SinglePlayer;
            public bool Loaded;
            public RomeSoldier Attacker;
            public RomeSoldier Target;
            public DamageInfo Damage;
            public string Weapon;
            public RomeSoldier Player;
            public Nexus.TextChatGroup Group;
            public string Message;

            public override void OnLevelLoading(string name, bool is_singleplayer)
            {
                Level = name;
                SinglePlayer = is_singleplayer;
            }

            public override void OnLevelLoaded()
            {
                Loaded = true;
            }

            public override void OnSoldierDamage(RomeSoldier attacker, RomeSoldier target, DamageInfo damage_info, string weapon)
            {
                Attacker = attacker;
                Target = target;
                Damage = damage_info;
                Weapon = weapon;
            }

            public override void OnChatMessage(RomeSoldier player, Nexus.TextChatGroup group, string message)
            {
                Player = player;
                Group = group;
                Message = message;
            }
        }

        /// <summary>
        /// Throws from both level handlers; it is registered ahead of a Probe to show that a
        /// failing add-in does not stop later ones from getting the event.
        /// </summary>
        private class Thrower : RomeExt
        {
            public override void OnLevelLoading(string name, bool is_singleplayer)
            {
                throw new InvalidOperationException();
            }

            public override void OnLevelLoaded()
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Initialize comes first so that the example extension's rules are in place before the
        /// Probe joins the add-ins.
        /// </summary>
        private static Probe Register()
        {
            RomeExtLoader.Initialize();
            Probe probe = new Probe();
            RomeExtLoader.LoadScript(probe);
            return probe;
        }

        /// <summary>
        /// Calls the resolve handler as an assembly-resolve event would, with no sender and only a
        /// name.
        /// </summary>
        private static Assembly Resolve(string name)
        {
            return RomeExtLoader.ResolveAssembly(null, new ResolveEventArgs(name));
        }

        [Fact]
        public void InitializeAppliesTheExampleExtensionRules()
        {
            // Each value starts opposite to what the example extension sets, so every assertion
            // below can only pass if Initialize ran that extension.
            ServerSettings.AllowedKits = ServerSettings.AllowedWeapons = null;
            ServerSettings.InstantSpawnEnabled = false;
            ServerSettings.AllWeaponsDisabled = ServerSettings.VehiclesEnabled = true;

            RomeExtLoader.Initialize();

            Assert.True(ServerSettings.InstantSpawnEnabled);
            Assert.Equal(new[] { "KIT_MEDIC" }, ServerSettings.AllowedKits);
            Assert.False(ServerSettings.AllWeaponsDisabled);
            Assert.Equal(new[] { "DEFIB", "KNV-1" }, ServerSettings.AllowedWeapons);
            Assert.False(ServerSettings.VehiclesEnabled);
        }

        [Fact]
        public void FileThatIsNoAssemblyIsSkippedAndTheScanGoesOn()
        {
            // Junk is written before and after the add-in, so that one is listed ahead of it.
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "a.dll"), "not an assembly");
            File.Copy(Path.Combine(Extensions, "ExampleExtension.dll"), Path.Combine(folder, "ExampleExtension.dll"));
            File.WriteAllText(Path.Combine(folder, "z.dll"), "not an assembly");
            try {
                RomeExtLoader.Initialize();
                // This is reset after Initialize, so only the add-in loaded from the temporary
                // folder can turn it back on.
                ServerSettings.InstantSpawnEnabled = false;

                RomeExtLoader.LoadAssemblies(folder, "*.dll");

                Assert.True(ServerSettings.InstantSpawnEnabled);
            } finally {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LoadScriptsRegistersFreshAddInsBesideTheOldOnes()
        {
            Probe probe = Register();
            // This is reset after the Probe is registered, so true afterwards must come from the
            // add-ins that LoadScripts loads again. probe.Loaded shows that the earlier add-in
            // still gets events.
            ServerSettings.InstantSpawnEnabled = false;

            RomeExtLoader.LoadScripts();
            RomeExtLoader.TriggerLevelLoaded();

            Assert.True(ServerSettings.InstantSpawnEnabled);
            Assert.True(probe.Loaded);
        }

        [Fact]
        public void SettersOfAnyAddInChangeTheSharedSettings()
        {
            Probe probe = Register();
            ServerSettings.UnlimitedAmmoEnabled = ServerSettings.UnlimitedMagsEnabled = false;

            probe.SetUnlimitedAmmoEnabled(true);
            probe.SetUnlimitedMagsEnabled(true);

            Assert.True(ServerSettings.UnlimitedAmmoEnabled);
            Assert.True(ServerSettings.UnlimitedMagsEnabled);
            // AllowedKits still holds the value that the example extension set during Initialize,
            // so the Probe's setters change only their own settings.
            Assert.Equal(new[] { "KIT_MEDIC" }, ServerSettings.AllowedKits);
        }

        [Fact]
        public void ResolveAssemblyAnswersWithTheLoaderALoadedAssemblyOrAnExtension()
        {
            // A new name on each run keeps the saved file from clashing with an assembly that is
            // already loaded or left in the folder.
            AssemblyName name = new AssemblyName("Dependency" + Guid.NewGuid().ToString("N"));
            PersistedAssemblyBuilder dependency = new PersistedAssemblyBuilder(name, typeof(object).Assembly);
            dependency.DefineDynamicModule(name.Name);
            string path = Path.Combine(Extensions, name.Name + ".dll");
            dependency.Save(path);
            try {
                // A request for dinput8 gets the assembly that holds RomeExt.
                Assert.Same(typeof(RomeExt).Assembly, Resolve("dinput8, Version=1.0.0.0"));
                // An assembly that is already loaded comes back as the very same instance.
                Assert.Same(typeof(Assert).Assembly, Resolve(typeof(Assert).Assembly.FullName));
                // An assembly named in the extensions folder is loaded from that file, so its
                // Location is the path it was saved to.
                Assert.Equal(path, Resolve(AssemblyName.GetAssemblyName(path).FullName).Location);
                // A name that is neither loaded nor in the folder gives null.
                Assert.Null(Resolve("Missing, Version=1.0.0.0"));
            } finally {
                File.Delete(path);
            }
        }

        [Fact]
        public void LevelEventsReachTheAddInAfterOneThatThrows()
        {
            RomeExtLoader.Initialize();
            RomeExtLoader.LoadScript(new Thrower());
            Probe probe = new Probe();
            RomeExtLoader.LoadScript(probe);

            // The record string and the single-player flag must reach the Probe unchanged, even
            // though Thrower, registered first, throws on both events.
            RomeExtLoader.TriggerLoadingLevel(Records.String("Harbor_Night"), true);
            RomeExtLoader.TriggerLevelLoaded();

            Assert.Equal("Harbor_Night", probe.Level);
            Assert.True(probe.SinglePlayer);
            Assert.True(probe.Loaded);
        }

        [Fact]
        public void SoldierDamageHandsTheRecordReadToAddIns()
        {
            Probe probe = Register();
            ServerDamageInfo* info = Records.DamageInfo(25);
            // Every other float holds its offset plus one; every other flag is set.
            foreach (int offset in new[] { 0, 4, 8, 16, 20, 24, 32, 36, 40, 60, 64, 68, 72 })
                *(float*)((byte*)info + offset) = offset + 1;
            // Sets the bytes at 76, 78, 80 and 82 and leaves 77, 79, 81 and 83 clear. The eight
            // flags, read in order from offsets 76 to 83, must therefore come out true, false,
            // true, false and so on.
            for (int offset = 76; offset < 84; offset += 2)
                ((byte*)info)[offset] = 1;

            ServerDamageInfo* result = RomeExtLoader.TriggerSoldierDamage(Records.Player(3, "Alice", "ABC", "KNV-1", "s1", "k1"), Records.Player(7, "Bob", "XYZ", "DEFIB", "s2", "k2"), info, Records.String("KNV-1"));

            // The trigger hands back the pointer to the same record it was given.
            Assert.True(result == info);
            DamageInfo damage = probe.Damage;
            Assert.Equal(new object[] { 1f, 5f, 9f, 17f, 21f, 25f, 33f, 37f, 41f, 25f, 61f, 65f, 69f, 73f },
                new object[] { damage.Position.X, damage.Position.Y, damage.Position.Z, damage.Direction.X, damage.Direction.Y, damage.Direction.Z,
                    damage.Origin.X, damage.Origin.Y, damage.Origin.Z, damage.Damage, damage.DistributeDamageOverTime, damage.EmpTime, damage.Stamina, damage.Impulse });
            Assert.Equal(new[] { true, false, true, false, true, false, true, false },
                new[] { damage.DemolitionDamage, damage.IncludeChildren, damage.ExplosionDamage, damage.ShouldForceDamage,
                    damage.IsInsideExplodingVehicle, damage.IsBulletDamage, damage.IsMeleeDamage, damage.IsFirstHit });
            Assert.Equal("KNV-1", probe.Weapon);
            Assert.Equal("Alice", probe.Attacker.Name);
            Assert.Equal("Bob", probe.Target.Name);
        }

        [Fact]
        public void ChatHandsThePlayerGroupAndTextToAddIns()
        {
            Probe probe = Register();

            // Connection ID 200 fits in the record's single byte and must come back as ClientNum
            // 200. The dice Squad value must arrive as the Nexus Squad value.
            RomeExtLoader.TriggerChatMessage(Records.Player(200, "Alice", "ABC", "KNV-1", "s1", "k1"), dice.TextChatGroup.TextChatGroup_Squad, Records.String("hello there"));

            RomeSoldier player = probe.Player;
            Assert.Equal(new object[] { "Alice", (short)200, "ABC", "KNV-1", "s1", "k1" },
                new object[] { player.Name, player.ClientNum, player.ClanTag, player.CurrentWeapon, player.SkillString, player.AuthKey });
            Assert.Equal(Nexus.TextChatGroup.TextChatGroup_Squad, probe.Group);
            Assert.Equal("hello there", probe.Message);
        }
    }
}
