/*
 * Finds extension classes in DLLs under an extensions folder beside this assembly, creates one
 * instance of each, and relays native game events to them. Initialize must run first: it creates
 * the list that every Trigger method walks, and it hooks assembly resolution so extension
 * dependencies can be found. Each Trigger method turns native pointers into managed strings,
 * RomeSoldier and DamageInfo objects by reading fixed byte offsets. It then calls the matching
 * hook on each extension in load order, discarding any exception so that one failing extension
 * does not stop the rest.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using dice;

namespace Nexus
{
    internal class RomeExtLoader
    {
        /// <summary>
        /// Null until Initialize runs, so a Trigger call made before that throws
        /// NullReferenceException in its foreach.
        /// </summary>
        private static List<RomeExt> m_Extensions;

        /// <summary>
        /// Scans the same folder as Initialize without clearing m_Extensions, so each extension
        /// type found again gets another instance added.
        /// </summary>
        internal static void LoadScripts()
        {
            LoadAssemblies(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "extensions"), "*.dll");
        }

        internal static void LoadAssemblies(string folder, string filter)
        {
            // A missing folder ends the scan; a file that is not a managed assembly is skipped, and
            // the files after it are still tried.
            try {
                string[] filenames = Directory.GetFiles(folder, filter);
                for (int i = 0; i < filenames.Length; i++) {
                    try {
                        Assembly assembly = Assembly.LoadFile((new FileInfo(filenames[i])).FullName);
                        LoadAssembly(assembly);
                    } catch (Exception) {
                    }
                }
            } catch (Exception) {
            }
        }

        public static void Initialize()
        {
            m_Extensions = new List<RomeExt>();
            // Registered before loading so that references from extension assemblies can be
            // resolved while their types are read.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            LoadAssemblies(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "extensions"), "*.dll");
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            if (args.Name.Contains("dinput8"))
                return Assembly.GetExecutingAssembly();

            // Exact full-name match, so a request for a different version or culture falls through
            // to the folder scan.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                if (assembly.FullName == args.Name)
                    return assembly;
            }

            // The same extensions folder beside this assembly that the add-ins were loaded from; with
            // no such folder there is nothing more to resolve from.
            string folder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "extensions");
            if (!Directory.Exists(folder))
                return null;
            // Unlike LoadAssemblies there is no *.dll filter; a file that is not an assembly makes
            // GetAssemblyName throw and is skipped.
            string[] filenames = Directory.GetFiles(folder);
            for (int i = 0; i < filenames.Length; i++) {
                try {
                    var filepath = (new FileInfo(filenames[i])).FullName;
                    if (AssemblyName.GetAssemblyName(filepath).FullName == args.Name)
                        return Assembly.LoadFile(filepath);
                } catch (Exception) {
                }
            }

            return null;
        }

        public static void LoadAssembly(Assembly assembly)
        {
            // A ReflectionTypeLoadException from GetTypes drops the whole assembly; any other
            // exception reaches the caller.
            try {
                foreach (var type in assembly.GetTypes()) {
                    if (!type.IsPublic || type.IsAbstract)
                        continue;

                    try {
                        // IsSubclassOf also accepts indirect subclasses. Activator.CreateInstance
                        // needs a public parameterless constructor, and a type that fails to
                        // construct is skipped on its own.
                        if (type.IsSubclassOf(typeof(RomeExt))) {
                            LoadScript((RomeExt)Activator.CreateInstance(type));
                        }
                    } catch (Exception) {
                    }
                }
            } catch (ReflectionTypeLoadException) {
            }
        }

        public static void LoadScript(RomeExt script)
        {
            // The extension is added before OnExtensionLoaded runs, so one whose OnExtensionLoaded
            // throws still stays in the list and gets later events.
            m_Extensions.Add(script);
            script.OnExtensionLoaded();
        }

        public unsafe static void TriggerLoadingLevel(sbyte* name, [MarshalAs(UnmanagedType.U1)] bool is_singleplayer)
        {
            // new string(sbyte*) reads the bytes up to the first zero byte.
            var MapName = new string(name);

            foreach (var script in m_Extensions) {
                try {
                    script.OnLevelLoading(MapName, is_singleplayer);
                } catch (Exception) {
                }
            }
        }

        public static void TriggerLevelLoaded()
        {
            foreach (var script in m_Extensions) {
                try {
                    script.OnLevelLoaded();
                } catch (Exception) {
                }
            }
        }

        public unsafe static ServerDamageInfo* TriggerSoldierDamage(ServerPlayer* attacker, ServerPlayer* target, ServerDamageInfo* damage_info, sbyte* weapon)
        {
            RomeSoldier romeAttacker = ReadSoldier(attacker);
            RomeSoldier romeTarget = ReadSoldier(target);

            var WeaponName = new string(weapon);

            // Each field is read at a fixed byte offset from damage_info: floats for the amounts,
            // single bytes for the flags where any nonzero byte is true, and three consecutive
            // floats per vector, e.g. Direction from offsets 16, 20 and 24.
            DamageInfo romeDamageInfo = new DamageInfo();
            romeDamageInfo.Damage = *(float*)((nint)damage_info + 56);
            romeDamageInfo.DemolitionDamage = *(byte*)((nint)damage_info + 76) != 0;
            romeDamageInfo.Direction = new Vector3(*(float*)((nint)damage_info + 16), *(float*)((nint)damage_info + 20), *(float*)((nint)damage_info + 24));
            romeDamageInfo.DistributeDamageOverTime = *(float*)((nint)damage_info + 60);
            romeDamageInfo.EmpTime = *(float*)((nint)damage_info + 64);
            romeDamageInfo.ExplosionDamage = *(byte*)((nint)damage_info + 78) != 0;
            romeDamageInfo.Impulse = *(float*)((nint)damage_info + 72);
            romeDamageInfo.IncludeChildren = *(byte*)((nint)damage_info + 77) != 0;
            romeDamageInfo.IsBulletDamage = *(byte*)((nint)damage_info + 81) != 0;
            romeDamageInfo.IsFirstHit = *(byte*)((nint)damage_info + 83) != 0;
            romeDamageInfo.IsInsideExplodingVehicle = *(byte*)((nint)damage_info + 80) != 0;
            romeDamageInfo.IsMeleeDamage = *(byte*)((nint)damage_info + 82) != 0;
            romeDamageInfo.Origin = new Vector3(*(float*)((nint)damage_info + 32), *(float*)((nint)damage_info + 36), *(float*)((nint)damage_info + 40));
            romeDamageInfo.Position = new Vector3(*(float*)damage_info, *(float*)((nint)damage_info + 4), *(float*)((nint)damage_info + 8));
            romeDamageInfo.ShouldForceDamage = *(byte*)((nint)damage_info + 79) != 0;
            romeDamageInfo.Stamina = *(float*)((nint)damage_info + 68);

            foreach (var script in m_Extensions) {
                try {
                    script.OnSoldierDamage(romeAttacker, romeTarget, romeDamageInfo, WeaponName);
                } catch (Exception) {
                }
            }

            // The native pointer is returned unchanged; values set on the managed DamageInfo are
            // not written back to it.
            return damage_info;
        }

        public unsafe static void TriggerChatMessage(ServerPlayer* player, dice.TextChatGroup group, sbyte* message)
        {
            RomeSoldier romePlayer = ReadSoldier(player);

            var MessageText = new string(message);

            foreach (var script in m_Extensions) {
                try {
                    // The cast maps by numeric value, e.g. 0 becomes TextChatGroup_Team.
                    script.OnChatMessage(romePlayer, (TextChatGroup)group, MessageText);
                } catch (Exception) {
                }
            }
        }

        private unsafe static RomeSoldier ReadSoldier(ServerPlayer* player)
        {
            RomeSoldier romePlayer = new RomeSoldier();
            // Each string is reached through a 32-bit address stored at the given offset and is
            // read up to its zero terminator; the connection ID is the single byte at offset 3116,
            // widened to short.
            romePlayer.SetData(new string((sbyte*)*(int*)((nint)player + 3120)), *(byte*)((nint)player + 3116), new string((sbyte*)*(int*)((nint)player + 3100)), new string((sbyte*)*(int*)((nint)player + 3192)), new string((sbyte*)*(int*)((nint)player + 3220)), new string((sbyte*)*(int*)((nint)player + 3268)));
            return romePlayer;
        }
    }
}
