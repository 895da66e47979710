/*
 * Runs an admin-only console command for testing the enemy overhaul features from inside a world.
 * Run first requires a local player and then admin or server status. It then dispatches on the
 * first argument to one of several features: the cursed dungeon map, champion spawning, injuries,
 * cursing or cleansing a dungeon, dungeon status, or the global kill counter. Each branch calls
 * static methods on CursedDungeonSystem, ChampionSystem or EnemyInjuryManager, prints the result
 * with an "[EnemyOverhaul]" prefix and returns, so one call runs at most one subcommand. Input
 * that matches no branch falls through to a usage line at the end.
 */
using System;
using UnityEngine;
using Jotunn.Entities;
using Jotunn.Managers;

namespace PelmeTec
{
    public class EnemyOverhaulConsoleCommand : ConsoleCommand
    {
        public override string Name => "enemyoverhaul";

        public override string Help => "[champion [prefab] | injury <bleed|hamstring|sunder|winded|eitrburn|rot|all|clear> | cursedungeon | kills [prefab]] - Admin testing commands.";

        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            // The local player is both the target of injuries and the position used to spawn
            // champions and find the nearest dungeon; in the main menu there is none, so nothing
            // can run.
            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null)
            {
                Console.instance.Print("Enter a world first.");
                return;
            }

            // Either the synchronized admin flag or being the server grants access; ZNet.instance
            // is null-checked before IsServer is called on it.
            bool hasPermission = SynchronizationManager.Instance.PlayerIsAdmin || (ZNet.instance != null && ZNet.instance.IsServer());
            if (!hasPermission)
            {
                Console.instance.Print("Only server administrators or singleplayer hosts can run enemyoverhaul.");
                return;
            }

            if (args == null || args.Length == 0)
            {
                Console.instance.Print("Usage: enemyoverhaul [map [clear] | champion [prefab] | injury <bleed|hamstring|sunder|winded|eitrburn|rot|all|clear> | cursedungeon | uncurse | kills [prefab]]");
                return;
            }

            // Only the subcommand is trimmed and lowered, so "Champion" or " MAP" match; later
            // arguments are compared separately in each branch.
            string subCommand = args[0].Trim().ToLowerInvariant();

            if (subCommand == "map" || subCommand == "showcursed" || subCommand == "cursedmap" || subCommand == "pins")
            {
                // Any of clear, hide or off as the second argument, in any case, removes the pins;
                // any other word, or no second argument, shows them.
                bool clearPins = args.Length >= 2 && (args[1].Equals("clear", StringComparison.OrdinalIgnoreCase) ||
                                                      args[1].Equals("hide", StringComparison.OrdinalIgnoreCase) ||
                                                      args[1].Equals("off", StringComparison.OrdinalIgnoreCase));
                CursedDungeonSystem.ToggleOrShowAllCursedDungeonsOnMap(clearPins, out string mapMessage);
                Console.instance.Print("[EnemyOverhaul] " + mapMessage);
                return;
            }

            if (subCommand == "champion" || subCommand == "champ")
            {
                // With no prefab given, Greydwarf_Elite is used; a given name is passed through
                // unchanged, not lowered.
                string prefabName = args.Length >= 2 && !string.IsNullOrEmpty(args[1]) ? args[1] : "Greydwarf_Elite";
                GameObject spawned = ChampionSystem.SpawnAmbushChampionNear(prefabName, localPlayer.transform.position);
                // A null return means the spawn did not happen, and the message points at the
                // prefab name or a nearby PlayerBase as causes.
                if (spawned != null)
                {
                    Console.instance.Print($"[EnemyOverhaul] Ambush Champion ({prefabName}) spawned nearby and is stalking you!");
                }
                else
                {
                    Console.instance.Print($"[EnemyOverhaul] Could not spawn '{prefabName}' (check prefab name or move away from PlayerBase).");
                }
                return;
            }

            // "injury" with no second argument does not enter this branch and ends at the final
            // usage line.
            if (subCommand == "injury" && args.Length >= 2)
            {
                string injuryArg = args[1].Trim().ToLowerInvariant();
                switch (injuryArg)
                {
                    case "clear":
                    case "cleanse":
                        // Cleanses everyone within 15 m of the player, not only the player; the
                        // returned count is printed as the number of players cleansed.
                        int cleared = EnemyInjuryManager.ClearAllInjuriesInRadius(localPlayer.transform.position, 15f);
                        Console.instance.Print($"[EnemyOverhaul] Cleansed all Combat Injuries in 15m radius (players cleansed: {cleared}).");
                        break;
                    case "all":
                        // The six injuries are applied one after another, all to the local player.
                        EnemyInjuryManager.ApplyInjury(localPlayer, InjuryType.Bleeding);
                        EnemyInjuryManager.ApplyInjury(localPlayer, InjuryType.Hamstrung);
                        EnemyInjuryManager.ApplyInjury(localPlayer, InjuryType.ArmorSunder);
                        EnemyInjuryManager.ApplyInjury(localPlayer, InjuryType.Winded);
                        EnemyInjuryManager.ApplyInjury(localPlayer, InjuryType.EitrBurn);
                        EnemyInjuryManager.ApplyInjury(localPlayer, InjuryType.Rot);
                        Console.instance.Print("[EnemyOverhaul] Applied all 6 Combat Injuries!");
                        break;
                    case "bleed":
                    case "bleeding":
                        EnemyInjuryManager.ApplyInjury(localPlayer, InjuryType.Bleeding);
                        Console.instance.Print("[EnemyOverhaul] Applied Bleeding (Рваная рана).");
                        break;
                    case "hamstring":
                    case "hamstrung":
                        EnemyInjuryManager.ApplyInjury(localPlayer, InjuryType.Hamstrung);
                        Console.instance.Print("[EnemyOverhaul] Applied Hamstrung (Простреленное сухожилие).");
                        break;
                    case "sunder":
                    case "armorsunder":
                        EnemyInjuryManager.ApplyInjury(localPlayer, InjuryType.ArmorSunder);
                        Console.instance.Print("[EnemyOverhaul] Applied Armor Sunder (Раскол брони).");
                        break;
                    case "winded":
                        EnemyInjuryManager.ApplyInjury(localPlayer, InjuryType.Winded);
                        Console.instance.Print("[EnemyOverhaul] Applied Winded (Выбитое дыхание).");
                        break;
                    case "eitrburn":
                    case "manaburn":
                        EnemyInjuryManager.ApplyInjury(localPlayer, InjuryType.EitrBurn);
                        Console.instance.Print("[EnemyOverhaul] Applied Eitr Burn (Ожог Эйтра).");
                        break;
                    case "rot":
                        EnemyInjuryManager.ApplyInjury(localPlayer, InjuryType.Rot);
                        Console.instance.Print("[EnemyOverhaul] Applied Putrid Rot (Заражение).");
                        break;
                    default:
                        Console.instance.Print("Unknown injury. Valid: bleed, hamstring, sunder, winded, eitrburn, rot, all, clear");
                        break;
                }
                return;
            }

            if (subCommand == "cursedungeon" || subCommand == "curse")
            {
                // The dungeon system reports success or the reason for failure through the out
                // message, which is printed unchanged.
                CursedDungeonSystem.ForceCurseNearestDungeonForTesting(localPlayer.transform.position, out string curseMessage);
                Console.instance.Print("[EnemyOverhaul] " + curseMessage);
                return;
            }

            if (subCommand == "uncurse" || subCommand == "cleanse" || subCommand == "unseal")
            {
                CursedDungeonSystem.ForceCleanseNearestDungeonForAdmin(localPlayer.transform.position, out string cleanseMessage);
                Console.instance.Print("[EnemyOverhaul] " + cleanseMessage);
                return;
            }

            if (subCommand == "debugdungeon" || subCommand == "status")
            {
                // Reports on the dungeon found from the player's current position.
                Console.instance.Print("[EnemyOverhaul] " + CursedDungeonSystem.GetCurrentDungeonDebugInfo(localPlayer.transform.position));
                return;
            }

            if (subCommand == "kills")
            {
                // A numeric second argument sets the counter; a missing or non-numeric one only
                // shows it. For example, "enemyoverhaul kills 5" sets 5 and prints "5 /
                // threshold".
                if (args.Length >= 2 && int.TryParse(args[1], out int newCount))
                {
                    ChampionSystem.SetServerGlobalKillCount(newCount, true);
                    // Called after the set so the remaining-kill figure sent out reflects the new
                    // count.
                    ChampionSystem.BroadcastRemainingKillsFromServer();
                    Console.instance.Print($"[EnemyOverhaul] Set global Hunt Champion kill counter to: {newCount} / {ChampionSystem.GetCurrentTargetThreshold()}");
                }
                else
                {
                    int currentKills = ChampionSystem.GetServerGlobalKillCount();
                    int threshold = ChampionSystem.GetCurrentTargetThreshold();
                    // Also prints the configured minimum and maximum kills that bound the
                    // threshold.
                    Console.instance.Print($"[EnemyOverhaul] Global Hunt Champion kill counter: {currentKills} / {threshold} (window {EnemyOverhaulConfig.HuntChampionMinKills.Value}..{EnemyOverhaulConfig.HuntChampionMaxKills.Value})");
                }
                return;
            }

            Console.instance.Print("Usage: enemyoverhaul [champion [prefab] | injury <bleed|hamstring|sunder|winded|eitrburn|rot|all|clear> | cursedungeon | kills [prefab]]");
        }
    }
}
