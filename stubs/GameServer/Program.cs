// Stand-in for the game server. It is not the game: it plays only the server's part towards the
// loader. It loads dinput8.dll from its own folder, calls RomeExtLoader at start and for each game
// event typed on standard input, and prints the rules that the add-ins set.
using System;
using System.Collections.Generic;
using System.IO;
using dice;
using Nexus;

namespace GameServer
{
    internal unsafe static class Program
    {
        private static readonly string[] s_Groups = { "team", "squad", "all", "enemy" };

        private static readonly Dictionary<byte, nint> s_Players = new Dictionary<byte, nint>();

        private static void Main()
        {
            // As in the game's folder: dinput8.dll and extensions lie in the current directory.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            RomeExtLoader.Initialize();
            Console.WriteLine(Rules());

            string line;
            while ((line = Console.ReadLine()) != null) {
                string[] args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (args.Length > 0)
                    Console.WriteLine(Run(args));
            }
        }

        private static string Run(string[] args)
        {
            byte id = 0, targetID = 0;
            float amount = 0;
            int group = -1;

            if (args[0] == "player" && args.Length == 7 && byte.TryParse(args[1], out id)) {
                s_Players[id] = (nint)Records.Player(id, args[2], args[3], args[4], args[5], args[6]);
                return "player " + id + " is " + args[2];
            }
            if (args[0] == "level" && (args.Length == 2 || (args.Length == 3 && args[2] == "sp"))) {
                RomeExtLoader.TriggerLoadingLevel(Records.String(args[1]), args.Length == 3);
                RomeExtLoader.TriggerLevelLoaded();
                return "level " + args[1] + " loaded\n" + Rules();
            }
            if (args[0] == "damage" && args.Length == 5 && byte.TryParse(args[1], out id) && byte.TryParse(args[2], out targetID) && float.TryParse(args[4], out amount)) {
                if (!s_Players.ContainsKey(id) || !s_Players.ContainsKey(targetID))
                    return "no player " + (s_Players.ContainsKey(id) ? targetID : id);
                ServerDamageInfo* info = RomeExtLoader.TriggerSoldierDamage((ServerPlayer*)s_Players[id], (ServerPlayer*)s_Players[targetID], Records.DamageInfo(amount), Records.String(args[3]));
                return "player " + id + " hits player " + targetID + " with " + args[3] + " for " + Records.DamageOf(info);
            }
            if (args[0] == "chat" && args.Length >= 4 && byte.TryParse(args[1], out id) && (group = Array.IndexOf(s_Groups, args[2])) >= 0) {
                if (!s_Players.ContainsKey(id))
                    return "no player " + id;
                string message = string.Join(" ", args, 3, args.Length - 3);
                RomeExtLoader.TriggerChatMessage((ServerPlayer*)s_Players[id], (dice.TextChatGroup)group, Records.String(message));
                return "[" + args[2] + "] player " + id + ": " + message;
            }
            if (args[0] == "reload" && args.Length == 1) {
                RomeExtLoader.LoadScripts();
                return "add-ins reloaded\n" + Rules();
            }
            return "unknown command: " + string.Join(" ", args);
        }

        private static string Rules()
        {
            return "unlimited ammo: " + ServerSettings.UnlimitedAmmoEnabled + "\n"
                + "unlimited mags: " + ServerSettings.UnlimitedMagsEnabled + "\n"
                + "instant spawn: " + ServerSettings.InstantSpawnEnabled + "\n"
                + "vehicles: " + ServerSettings.VehiclesEnabled + "\n"
                + "allowed kits: " + List(ServerSettings.AllowedKits) + "\n"
                + "all weapons disabled: " + ServerSettings.AllWeaponsDisabled + "\n"
                + "allowed weapons: " + List(ServerSettings.AllowedWeapons);
        }

        private static string List(List<string> items)
        {
            return items == null ? "(not set)" : string.Join(", ", items);
        }
    }
}
