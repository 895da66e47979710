/*
 * Stores and applies one roleplay class per player. The class is written to the player's custom
 * data as an integer string and mirrored as an int on the player's ZDO. Reading prefers the local
 * player's custom data, then the ZDO, then custom data again. Changing the class clears evolution
 * trees when the class really changes, syncs class and evolution to the ZDO, swaps status effects
 * and recomputes max vitals, in that order. The file also supplies config-driven base stat
 * bonuses, builds the Rebirth Scroll item from a vanilla donor prefab, and defines the admin
 * rpclass console command that drives these calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace PelroNix
{
    /// <summary>
    /// Single-class system for roleplay.
    /// One class per character, persists in vanilla player custom data (and networked via ZDO).
    /// Triggers matching status effects and applies class base stat bonuses.
    /// </summary>
    public static class RPPlayerClassManager
    {
        /// <summary>
        /// Custom data holds the class as its integer value in string form, for example "3", and
        /// removes the key for None.
        /// </summary>
        public const string CustomDataClassKey = "Ixdatix_RPClass";
        /// <summary>
        /// Same key string as the custom data key, but the ZDO stores a plain int.
        /// </summary>
        public const string ZDOClassKey = "Ixdatix_RPClass";
        public const string RebirthScrollPrefabName = "RebirthScroll";

        /// <summary>
        /// Resolved once by reflection; if the lookup fails this is null and GetNetView returns
        /// null, so every ZDO read and write is skipped.
        /// </summary>
        private static readonly FieldInfo s_nviewField =
            typeof(Character).GetField("m_nview", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// Resolved once by reflection; RefreshMaxVitals calls it to make the player recompute
        /// maximum health, stamina and eitr.
        /// </summary>
        private static readonly MethodInfo s_updateFoodMethod =
            typeof(Player).GetMethod("UpdateFood", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// Set once the scroll exists, so later calls return at once; left false on failure so a
        /// later call can retry.
        /// </summary>
        private static bool s_scrollRegistered;

        /// <summary>
        /// Returns None for a null player or when no source holds a defined class value.
        /// </summary>
        public static RPClassType GetPlayerClass(Player player)
        {
            if (player == null) return RPClassType.None;

            // Only the local player's own custom data is trusted first; remote players rely on the
            // ZDO their owner writes.
            if (player == Player.m_localPlayer && player.m_customData != null &&
                player.m_customData.TryGetValue(CustomDataClassKey, out var local) && !string.IsNullOrEmpty(local))
            {
                // Accepts the numeric form written by SetPlayerClass; a number outside the enum
                // falls through to the name parse.
                if (int.TryParse(local, out int v) && Enum.IsDefined(typeof(RPClassType), v))
                    return (RPClassType)v;
                // Also accepts a case-insensitive enum name such as "warrior"; a parse failure is
                // swallowed and the ZDO is tried next.
                try { return (RPClassType)Enum.Parse(typeof(RPClassType), local, true); }
                catch { }
            }

            ZNetView nv = GetNetView(player);
            if (nv != null && nv.IsValid() && nv.GetZDO() != null)
            {
                // A missing key reads as None, so an unset ZDO still yields a defined value and
                // returns None here.
                int z = nv.GetZDO().GetInt(ZDOClassKey, (int)RPClassType.None);
                if (Enum.IsDefined(typeof(RPClassType), z))
                    return (RPClassType)z;
            }

            // Last fallback for when the ZDO is unavailable; only the numeric form is accepted
            // here.
            if (player.m_customData != null &&
                player.m_customData.TryGetValue(CustomDataClassKey, out var saved) &&
                int.TryParse(saved, out int parsed) &&
                Enum.IsDefined(typeof(RPClassType), parsed))
            {
                return (RPClassType)parsed;
            }

            return RPClassType.None;
        }

        /// <summary>
        /// Order matters: the old class is read before anything is written, and effects and vitals
        /// are refreshed only after the new class is stored.
        /// </summary>
        public static void SetPlayerClass(Player player, RPClassType newClass, bool refillVitals, bool showBanner)
        {
            if (player == null) return;

            RPClassType oldClass = GetPlayerClass(player);
            // Trees are cleared only on a real change, so setting the same class again keeps
            // evolution progress.
            if (oldClass != newClass)
                RPClassEvolutionManager.ClearAllClassTreesOnClassChange(player);

            if (player.m_customData != null)
            {
                // Removing the key, rather than storing "0", makes GetPlayerClass fall through to
                // the ZDO and then return None.
                if (newClass == RPClassType.None)
                    player.m_customData.Remove(CustomDataClassKey);
                else
                    player.m_customData[CustomDataClassKey] = ((int)newClass).ToString();
            }

            SyncClassToZDO(player, newClass);
            RPClassEvolutionManager.SyncEvolutionToZDO(player);
            EnsureStatusEffects(player, newClass);
            RefreshMaxVitals(player, refillVitals);

            // No banner for None, and none when localization isn't loaded yet.
            if (showBanner && newClass != RPClassType.None && Localization.instance != null)
            {
                string name = Localization.instance.Localize(RPClassConfig.GetClassToken(newClass));
                string msg = string.Format(Localization.instance.Localize("$msg_rp_class_chosen"), name);
                player.Message(MessageHud.MessageType.Center, msg, 0, RPIcons.GetClassIcon(newClass));
            }
        }

        /// <summary>
        /// Only the owner of the ZDO writes it; on other clients this does nothing.
        /// </summary>
        public static void SyncClassToZDO(Player player, RPClassType cls)
        {
            ZNetView nv = GetNetView(player);
            if (nv != null && nv.IsValid() && nv.IsOwner() && nv.GetZDO() != null)
            {
                // The -1 default means a missing key never matches a class value, so the first
                // sync always writes; later calls write only when the value differs.
                int cur = nv.GetZDO().GetInt(ZDOClassKey, -1);
                if (cur != (int)cls)
                    nv.GetZDO().Set(ZDOClassKey, (int)cls);
            }
        }

        /// <summary>
        /// Removes the main and passive effects of every class other than the active one, then adds
        /// what the active class should have. With None, all six classes' effects are removed and
        /// nothing is added.
        /// </summary>
        public static void EnsureStatusEffects(Player player, RPClassType activeClass)
        {
            if (player == null) return;
            SEMan seman = player.GetSEMan();
            if (seman == null) return;

            RPClassType[] all =
            {
                RPClassType.Warrior,
                RPClassType.Knight,
                RPClassType.Thief,
                RPClassType.Hunter,
                RPClassType.Sorcerer,
                RPClassType.Beggar,
            };

            foreach (RPClassType cls in all)
            {
                if (cls == activeClass) continue;
                int hash = StringExtensionMethods.GetStableHashCode(RPStatusEffectRegistry.GetEffectName(cls));
                if (seman.HaveStatusEffect(hash))
                    seman.RemoveStatusEffect(hash, true);

                int passiveHash = StringExtensionMethods.GetStableHashCode(
                    RPStatusEffectRegistry.GetPassiveEffectName(cls));
                if (seman.HaveStatusEffect(passiveHash))
                    seman.RemoveStatusEffect(passiveHash, true);
            }

            if (activeClass != RPClassType.None)
            {
                int activeHash = StringExtensionMethods.GetStableHashCode(
                    RPStatusEffectRegistry.GetEffectName(activeClass));
                // Adds only when missing, so repeated calls don't stack or restart the effect.
                if (!seman.HaveStatusEffect(activeHash))
                {
                    SE_RPClass se = RPStatusEffectRegistry.GetClassEffect(activeClass);
                    if (se != null)
                        seman.AddStatusEffect(se, false, 0, 0f);
                }

                string passiveName = RPStatusEffectRegistry.GetPassiveEffectName(activeClass);
                if (!string.IsNullOrEmpty(passiveName))
                {
                    int passiveHash = StringExtensionMethods.GetStableHashCode(passiveName);
                    // The Beggar passive works the other way round: it stays on until Beggar node
                    // "a3" is taken. Every other class needs its root passive unlocked.
                    bool shouldUnlock = activeClass == RPClassType.Beggar
                        ? !RPClassEvolutionManager.HasBeggarNode(player, "a3")
                        : RPClassEvolutionManager.IsRootPassiveUnlocked(player, activeClass);

                    if (shouldUnlock)
                    {
                        if (!seman.HaveStatusEffect(passiveHash))
                        {
                            StatusEffect passiveEffect = RPStatusEffectRegistry.GetPassiveEffect(activeClass);
                            if (passiveEffect != null)
                                seman.AddStatusEffect(passiveEffect, false, 0, 0f);
                        }
                    }
                    else if (seman.HaveStatusEffect(passiveHash))
                        seman.RemoveStatusEffect(passiveHash, true);
                }
            }
        }

        /// <summary>
        /// Recomputes maximum vitals and, if asked, fills them.
        /// </summary>
        public static void RefreshMaxVitals(Player player, bool refill)
        {
            if (player == null) return;

            if (s_updateFoodMethod != null)
            {
                // Calls UpdateFood with 0 and true; any exception from the reflective call is
                // swallowed, so a failure leaves the maximums as they were.
                try { s_updateFoodMethod.Invoke(player, new object[] { 0f, true }); }
                catch { }
            }

            if (refill)
            {
                // Health is set to the maximum directly; stamina and eitr are raised by their
                // maximum.
                player.SetHealth(player.GetMaxHealth());
                player.AddStamina(player.GetMaxStamina());
                // Eitr is refilled only for players whose maximum eitr is above zero.
                if (player.GetMaxEitr() > 0f)
                    player.AddEitr(player.GetMaxEitr());
            }
        }

        /// <summary>
        /// All three outputs start at zero, so None or any unlisted value yields no bonus. Each
        /// class fills only its own stats from config.
        /// </summary>
        public static void GetClassBaseStatBonuses(
            RPClassType cls,
            out float bonusHP,
            out float bonusStamina,
            out float bonusEitr)
        {
            bonusHP = 0f;
            bonusStamina = 0f;
            bonusEitr = 0f;

            switch (cls)
            {
                case RPClassType.Warrior:
                    bonusHP = RPClassConfig.WarriorBaseHP.Value;
                    break;
                case RPClassType.Knight:
                    bonusHP = RPClassConfig.KnightBaseHP.Value;
                    bonusStamina = RPClassConfig.KnightBaseStamina.Value;
                    break;
                case RPClassType.Thief:
                    bonusStamina = RPClassConfig.ThiefBaseStamina.Value;
                    break;
                case RPClassType.Hunter:
                    bonusStamina = RPClassConfig.HunterBaseStamina.Value;
                    break;
                case RPClassType.Sorcerer:
                    bonusEitr = RPClassConfig.SorcererBaseEitr.Value;
                    break;
                case RPClassType.Beggar:
                {
                    // The Beggar gets one config value on all three stats: a value of 10 gives +10
                    // health, +10 stamina and +10 eitr.
                    float all = RPClassConfig.BeggarBaseStatsBonus.Value;
                    bonusHP = all;
                    bonusStamina = all;
                    bonusEitr = all;
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the non-public net view field; returns null for a null character or a failed field
        /// lookup.
        /// </summary>
        public static ZNetView GetNetView(Character ch)
        {
            if (ch == null || s_nviewField == null) return null;
            return s_nviewField.GetValue(ch) as ZNetView;
        }

        public static void RegisterRebirthScrollPrefab()
        {
            if (s_scrollRegistered) return;
            // Donor prefabs are tried in order Ruby, AmberPearl, Coins; the clone inherits the
            // donor's model and components.
            GameObject donor = PrefabManager.Instance.GetPrefab("Ruby");
            if (donor == null)
                donor = PrefabManager.Instance.GetPrefab("AmberPearl");
            if (donor == null)
                donor = PrefabManager.Instance.GetPrefab("Coins");
            if (donor == null)
            {
                PelroNixPlugin.ModLogger.LogError(
                    "Could not find vanilla donor prefab for Rebirth Scroll!");
                return;
            }

            // If an item or prefab of that name already exists, it is marked as registered without
            // cloning again.
            if (ItemManager.Instance.GetItem(RebirthScrollPrefabName) != null
                || PrefabManager.Instance.GetPrefab(RebirthScrollPrefabName) != null)
            {
                s_scrollRegistered = true;
                return;
            }

            GameObject clone = PrefabManager.Instance.CreateClonedPrefab(RebirthScrollPrefabName, donor);
            if (clone == null)
            {
                if (PelroNixPlugin.ModLogger != null)
                    PelroNixPlugin.ModLogger.LogWarning("CreateClonedPrefab returned null for RebirthScroll");
                return;
            }

            Sprite scrollIcon = RPIcons.GetRebirthScrollIcon();
            // Each renderer gets its own copy of the material before tinting (1, 0.84, 0.32), so
            // the donor's shared material isn't recoloured.
            foreach (Renderer rr in clone.GetComponentsInChildren<Renderer>(true))
            {
                if (rr == null || rr.sharedMaterial == null) continue;
                var mat = new Material(rr.sharedMaterial);
                if (mat.HasProperty("_Color"))
                    mat.SetColor("_Color", new Color(1f, 0.84f, 0.32f, 1f));
                rr.sharedMaterial = mat;
            }

            ItemDrop drop = clone.GetComponent<ItemDrop>();
            // Turns the donor's item data into a stackable consumable of up to 5, weighing 0.5,
            // with no value, no food stats and no consume effect.
            if (drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null)
            {
                var shared = drop.m_itemData.m_shared;
                shared.m_name = "$item_rp_rebirth_scroll";
                shared.m_description = "$item_rp_rebirth_scroll_desc";
                shared.m_icons = new Sprite[] { scrollIcon };
                shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                shared.m_maxStackSize = 5;
                shared.m_weight = 0.5f;
                shared.m_value = 0;
                shared.m_food = 0f;
                shared.m_foodStamina = 0f;
                shared.m_foodEitr = 0f;
                shared.m_foodBurnTime = 0f;
                shared.m_foodRegen = 0f;
                shared.m_consumeStatusEffect = null;
                shared.m_teleportable = true;
            }

            var config = new ItemConfig
            {
                Name = "$item_rp_rebirth_scroll",
                Description = "$item_rp_rebirth_scroll_desc",
                Icons = new[] { scrollIcon },
                Enabled = false,
            };
            // The Jotunn item config repeats the name, description and icon set on the shared data
            // above.
            ItemManager.Instance.AddItem(new CustomItem(clone, fixReference: false, config));
            s_scrollRegistered = true;
        }

        /// <summary>
        /// Register console commands.
        /// </summary>
        public static void RegisterConsoleCommands()
        {
            CommandManager.Instance.AddConsoleCommand(new RPClassConsoleCommand());
        }
    }

    /// <summary>
    /// Console command: rpclass — manages the RP class for admins.
    /// </summary>
    public class RPClassConsoleCommand : ConsoleCommand
    {
        public override string Name => "rpclass";
        public override string Help =>
            "[ui | reset | set <warrior|knight|thief|hunter|sorcerer|beggar>] - " +
            "Admin command to manage RP Class.";
        public override bool IsCheat => true;

        /// <summary>
        /// Needs a local player and admin rights. It then matches the first argument
        /// case-insensitively, checking each subcommand in turn; no argument opens the selection
        /// UI.
        /// </summary>
        public override void Run(string[] args)
        {
            Player p = Player.m_localPlayer;
            if (p == null)
            {
                Console.instance.Print("No local player in world.");
                return;
            }

            // Allowed for a player Jotunn reports as admin, or when this instance is the server,
            // for example a single-player host.
            bool hasPermission = SynchronizationManager.Instance.PlayerIsAdmin ||
                                 (ZNet.instance != null && ZNet.instance.IsServer());

            if (!hasPermission)
            {
                Console.instance.Print("Only server administrators or singleplayer hosts with devcommands can run rpclass.");
                return;
            }

            if (args == null || args.Length == 0 ||
                string.Equals(args[0], "ui", StringComparison.OrdinalIgnoreCase))
            {
                RPClassSelectionUI.Open(isRespecFromScroll: false, forceAllowCancel: true);
                Console.instance.Print("Opened RP Class selection UI.");
                return;
            }

            if (string.Equals(args[0], "reset", StringComparison.OrdinalIgnoreCase))
            {
                // Setting None clears trees if a class was set and strips all class effects; no
                // refill and no banner.
                RPPlayerClassManager.SetPlayerClass(p, RPClassType.None, refillVitals: false, showBanner: false);
                RPClassSelectionUI.Open(isRespecFromScroll: false, forceAllowCancel: true);
                Console.instance.Print("Player RP class reset. Selection UI opened.");
                return;
            }

            if (string.Equals(args[0], "tree", StringComparison.OrdinalIgnoreCase))
            {
                RPClassTreeUI.Open();
                Console.instance.Print("Opened RP Class Evolution Tree UI.");
                return;
            }

            if (string.Equals(args[0], "resettree", StringComparison.OrdinalIgnoreCase))
            {
                // Only the current class's tree is cleared, but every class's reset hook runs, and
                // effects are re-evaluated last so tree-gated passives drop.
                RPClassType cls = RPPlayerClassManager.GetPlayerClass(p);
                RPClassEvolutionManager.ClearTreeForClass(p, cls);
                RPClassEvolutionManager.SyncEvolutionToZDO(p);
                RPWarriorEvolutionCombat.OnWarriorTreeReset(p);
                RPKnightEvolutionCombat.OnKnightTreeReset(p);
                RPThiefEvolutionCombat.OnThiefTreeReset(p);
                RPHunterEvolutionCombat.OnHunterTreeReset(p);
                RPSorcererEvolutionCombat.OnSorcererTreeReset(p);
                RPBeggarEvolutionCombat.OnBeggarTreeReset(p);
                RPPlayerClassManager.EnsureStatusEffects(p, cls);
                Console.instance.Print("Reset Class Evolution Tree for " + cls + ".");
                return;
            }

            // Negative counts clamp to zero: "points -5" stores 0. The printed value comes back
            // from GetTotalMaxPoints.
            if (string.Equals(args[0], "points", StringComparison.OrdinalIgnoreCase) && args.Length >= 2 &&
                int.TryParse(args[1], out int points))
            {
                RPClassEvolutionManager.SetAdminTotalPointsOverride(
                    p, Mathf.Max(0, points));
                Console.instance.Print("Total Evolution Points set to: " +
                    RPClassEvolutionManager.GetTotalMaxPoints(p));
                return;
            }

            if (string.Equals(args[0], "level", StringComparison.OrdinalIgnoreCase) && args.Length >= 2 &&
                int.TryParse(args[1], out int level))
            {
                // The level is passed as given with XP 0; the printed level is read back
                // afterward.
                RPClassProgressionManager.SetClassLevelAndXp(p, level, 0);
                Console.instance.Print("Class Level set to: " + RPClassProgressionManager.GetClassLevel(p) +
                    " / " + RPClassProgressionManager.MaxClassLevel);
                return;
            }

            if (string.Equals(args[0], "xp", StringComparison.OrdinalIgnoreCase) && args.Length >= 2 &&
                int.TryParse(args[1], out int xp))
            {
                // Negative XP clamps to zero, so "xp -50" grants nothing.
                RPClassProgressionManager.GrantXpLocal(p, Mathf.Max(0, xp));
                Console.instance.Print("Class XP is now: " + RPClassProgressionManager.GetCurrentXp(p) + " / " +
                    RPClassProgressionManager.GetRequiredXpForNextLevel(RPClassProgressionManager.GetClassLevel(p)));
                return;
            }

            if (string.Equals(args[0], "set", StringComparison.OrdinalIgnoreCase) && args.Length >= 2)
            {
                // Unknown names map to None, so "set" can never pick None; "reset" does that.
                RPClassType parsed = ParseClassArg(args[1]);
                if (parsed == RPClassType.None)
                {
                    Console.instance.Print("Unknown class: " + args[1] + ". Valid: warrior, knight, thief, hunter, sorcerer, beggar.");
                    return;
                }
                RPPlayerClassManager.SetPlayerClass(p, parsed, refillVitals: true, showBanner: true);
                Console.instance.Print("RP class set to: " + parsed);
                return;
            }

            // Reached for unknown subcommands and for numeric subcommands with a missing or
            // non-integer argument, such as "level abc".
            Console.instance.Print("Usage: rpclass [ui | tree | resettree | level <0-7> | xp <amount> | points <count> | reset | set <warrior|knight|thief|hunter|sorcerer|beggar>]");
        }

        /// <summary>
        /// Trims and lowercases the argument, then accepts a number 1–6, an English name, an alias
        /// or a Cyrillic name. For example " Mage " becomes "mage" and maps to Sorcerer.
        /// </summary>
        private static RPClassType ParseClassArg(string arg)
        {
            if (string.IsNullOrEmpty(arg)) return RPClassType.None;
            string s = arg.Trim().ToLowerInvariant();
            switch (s)
            {
                case "1":
                case "warrior":
                case "воин": return RPClassType.Warrior;
                case "2":
                case "knight":
                case "рыцарь": return RPClassType.Knight;
                case "3":
                case "thief":
                case "rogue":
                case "вор": return RPClassType.Thief;
                case "4":
                case "hunter":
                case "ranger":
                case "охотник": return RPClassType.Hunter;
                case "5":
                case "sorcerer":
                case "mage":
                case "колдун": return RPClassType.Sorcerer;
                case "6":
                case "beggar":
                case "deprived":
                case "нищий": return RPClassType.Beggar;
                default: return RPClassType.None;
            }
        }
    }
}
