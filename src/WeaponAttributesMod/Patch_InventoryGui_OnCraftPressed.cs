/*
 * Takes over the craft button for three kinds of custom recipe (soul cauldron, sacred idol, and
 * the enchant recipes that Patch_InventoryGui_UpdateRecipeList recognizes) and lets the game's own
 * OnCraftPressed run for every other recipe. The selected recipe entry is read through reflection,
 * and its Recipe and ItemData properties are fetched by name. Each branch then checks its own
 * requirements, writes InventoryGui's private craft fields to start a single craft on the selected
 * item, and returns false so Harmony skips the original. The enchant branch repeats the checks
 * done in Patch_InventoryGui_UpdateRecipe's postfix, so the two must change together.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace WeaponAttributesMod
{
    [HarmonyPatch(typeof(InventoryGui), "OnCraftPressed")]
    public static class Patch_InventoryGui_OnCraftPressed
    {
        // Reflection FieldInfos are looked up once at class-load time.
        private static FieldInfo m_selectedRecipeField = typeof(InventoryGui).GetField("m_selectedRecipe", BindingFlags.NonPublic | BindingFlags.Instance);
        private static FieldInfo m_craftRecipeField = typeof(InventoryGui).GetField("m_craftRecipe", BindingFlags.NonPublic | BindingFlags.Instance);
        private static FieldInfo m_craftUpgradeItemField = typeof(InventoryGui).GetField("m_craftUpgradeItem", BindingFlags.NonPublic | BindingFlags.Instance);
        private static FieldInfo m_craftVariantField = typeof(InventoryGui).GetField("m_craftVariant", BindingFlags.NonPublic | BindingFlags.Instance);
        private static FieldInfo m_multiCraftingField = typeof(InventoryGui).GetField("m_multiCrafting", BindingFlags.NonPublic | BindingFlags.Instance);
        private static FieldInfo m_touchMultiCraftingField = typeof(InventoryGui).GetField("m_touchMultiCrafting", BindingFlags.NonPublic | BindingFlags.Instance);
        private static FieldInfo m_craftTimerField = typeof(InventoryGui).GetField("m_craftTimer", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// This is a Harmony prefix: returning true runs the original OnCraftPressed, and false
        /// skips it. Whenever the selection can't be read, the method returns true and the base
        /// game handles the click.
        /// </summary>
        public static bool Prefix(InventoryGui __instance)
        {
            if (m_selectedRecipeField == null) return true;

            // The entry's type is never named here, so its members are reached by reflection. A
            // missing property gives null, and the checks below then hand control back to the base
            // handler.
            object data = m_selectedRecipeField.GetValue(__instance);
            if (data == null) return true;

            PropertyInfo recipeProp = data.GetType().GetProperty("Recipe");
            Recipe recipe = recipeProp != null ? (Recipe)recipeProp.GetValue(data, null) : null;

            if (recipe == null) return true;

            // Soul Cauldron recipe: only checks that the selected item is still in the
            // inventory, then starts the craft.
            if (SoulCauldronGuiHelper.IsCauldronRecipe(recipe))
            {
                // This branch checks no station level and no material cost. The only condition is
                // that the chosen weapon is still in the player's inventory.
                PropertyInfo citemProp = data.GetType().GetProperty("ItemData");
                ItemDrop.ItemData cweapon = citemProp != null ? (ItemDrop.ItemData)citemProp.GetValue(data, null) : null;

                Player localPlayerC = Player.m_localPlayer;
                // With no local player, the click is swallowed (false) rather than passed on to
                // the base handler.
                if (localPlayerC == null) return false;
                if (cweapon == null || !localPlayerC.GetInventory().ContainsItem(cweapon))
                {
                    localPlayerC.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_missingrequirement"));
                    return false;
                }

                // These writes record the recipe and target item, with variant 0, both multi-craft
                // flags off and the timer at 0, so the craft is a single one applied to cweapon.
                if (m_craftRecipeField != null) m_craftRecipeField.SetValue(__instance, recipe);
                if (m_craftUpgradeItemField != null) m_craftUpgradeItemField.SetValue(__instance, cweapon);
                if (m_craftVariantField != null) m_craftVariantField.SetValue(__instance, 0);
                if (m_multiCraftingField != null) m_multiCraftingField.SetValue(__instance, false);
                if (m_touchMultiCraftingField != null) m_touchMultiCraftingField.SetValue(__instance, false);
                if (m_craftTimerField != null) m_craftTimerField.SetValue(__instance, 0f);

                // This is feedback only and is skipped when the prefab is unset. This branch plays
                // no craft-item effects, unlike the two below.
                if (__instance.CraftingVibration != null)
                {
                    UnityEngine.Object.Instantiate<GameObject>(__instance.CraftingVibration);
                }

                return false; // Bypass base GUI validation
            }

            // Sacred Idol recipes: check the selected idol and the recipe requirements
            // for the next quality, then start the craft.
            if (SacredIdolsSystem.IsCustomIdolRecipe(recipe))
            {
                PropertyInfo idlProp = data.GetType().GetProperty("ItemData");
                ItemDrop.ItemData idolWeapon = idlProp != null ? (ItemDrop.ItemData)idlProp.GetValue(data, null) : null;

                Player localPlayerI = Player.m_localPlayer;
                if (localPlayerI == null) return false;
                if (idolWeapon == null || !localPlayerI.GetInventory().ContainsItem(idolWeapon))
                {
                    localPlayerI.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_missingrequirement"));
                    return false;
                }

                // Requirements are checked for the next quality level. For example, an idol at
                // quality 2 is checked against the recipe's quality-3 requirements, for one craft.
                int idolQuality = idolWeapon.m_quality + 1;
                // Either the player's no-cost cheat or the NoCraftCost world key skips the
                // material check, but the idol must still be in the inventory.
                bool hasIdolNoCost = localPlayerI.NoCostCheat() || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost));
                if (!hasIdolNoCost && !localPlayerI.HaveRequirements(recipe, false, idolQuality, 1))
                {
                    localPlayerI.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_missingrequirement"));
                    return false;
                }

                if (m_craftRecipeField != null) m_craftRecipeField.SetValue(__instance, recipe);
                if (m_craftUpgradeItemField != null) m_craftUpgradeItemField.SetValue(__instance, idolWeapon);
                // This branch keeps the idol's own variant, where the other two branches force 0.
                if (m_craftVariantField != null) m_craftVariantField.SetValue(__instance, idolWeapon.m_variant);
                if (m_multiCraftingField != null) m_multiCraftingField.SetValue(__instance, false);
                if (m_touchMultiCraftingField != null) m_touchMultiCraftingField.SetValue(__instance, false);
                if (m_craftTimerField != null) m_craftTimerField.SetValue(__instance, 0f);

                if (__instance.CraftingVibration != null)
                {
                    UnityEngine.Object.Instantiate<GameObject>(__instance.CraftingVibration);
                }

                // The station's craft effects are preferred, and the GUI's default effects are the
                // fallback. Both play at the player's position.
                CraftingStation currentStationI = localPlayerI.GetCurrentCraftingStation();
                if (currentStationI != null && currentStationI.m_craftItemEffects != null)
                {
                    currentStationI.m_craftItemEffects.Create(localPlayerI.transform.position, Quaternion.identity);
                }
                else if (__instance.m_craftItemEffects != null)
                {
                    __instance.m_craftItemEffects.Create(localPlayerI.transform.position, Quaternion.identity);
                }

                return false; // Bypass base GUI validation
            }

            // Unrecognized recipes go to the base game untouched.
            if (!Patch_InventoryGui_UpdateRecipeList.IsOurRecipe(recipe))
            {
                return true;
            }

            PropertyInfo itemProp = data.GetType().GetProperty("ItemData");
            ItemDrop.ItemData selComp = itemProp != null ? (ItemDrop.ItemData)itemProp.GetValue(data, null) : null;

            // Unlike the two branches above, a missing item or missing player here returns true,
            // so the original handler runs.
            if (selComp == null) return true;

            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null) return true;

            // The recipe itself encodes the target level, the boss key and the boss prefab. The
            // boss key also selects which mob trophy is counted.
            int targetLevel = Patch_InventoryGui_UpdateRecipeList.GetTargetLevelFromRecipe(recipe);
            string bossKey = Patch_InventoryGui_UpdateRecipeList.GetBossKeyFromRecipe(recipe);
            string bossPrefab = Patch_InventoryGui_UpdateRecipeList.GetBossPrefabFromRecipe(recipe);
            string mobTrophy = WeaponAttributesPlugin.GetMobTrophyPrefab(bossKey);

            Inventory inventory = localPlayer.GetInventory();
            // If no mob trophy is defined for the boss key, the count is 0, and only the elder
            // bonus below can raise it.
            int trophyCount = !string.IsNullOrEmpty(mobTrophy) ? WeaponAttributesPlugin.CountInventoryItem(inventory, mobTrophy) : 0;

            // Elder enchant: TrophyFrostTroll counts as an extra trophy pool.
            if (string.Equals(bossKey, "elder", StringComparison.OrdinalIgnoreCase))
            {
                // For example, 3 of the elder's mob trophies plus 2 TrophyFrostTroll give
                // trophyCount 5.
                trophyCount += WeaponAttributesPlugin.CountInventoryItem(inventory, "TrophyFrostTroll");
            }

            int attrTrophyCost = WeaponAttributesPlugin.GetMobTrophyCountForLevel(targetLevel);

            bool canCraft = false;
            // At level 1 or below (the first enchant), one boss item and at least one trophy are
            // enough, whatever attrTrophyCost says. Higher levels need attrTrophyCost trophies and
            // no boss item.
            if (targetLevel <= 1)
            {
                bool hasBossItem = !string.IsNullOrEmpty(bossPrefab) && WeaponAttributesPlugin.CountInventoryItem(inventory, bossPrefab) >= 1;
                canCraft = hasBossItem && trophyCount >= 1;
            }
            else
            {
                canCraft = trophyCount >= attrTrophyCost;
            }

            // Required station level is the target level clamped to 1..5. For example, 0 becomes
            // 1, 3 stays 3, and 7 becomes 5. With no current station, the player's level is 0, so
            // the check always fails.
            int forgeLevel = Mathf.Clamp(targetLevel, 1, 5);

            CraftingStation currentStation = localPlayer.GetCurrentCraftingStation();
            int playerStationLevel = currentStation != null ? currentStation.GetLevel(true) : 0;
            // The station check comes first, so when both checks fail the player sees the
            // station-level message.
            if (playerStationLevel < forgeLevel)
            {
                localPlayer.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_toofewstationlevel"));
                return false;
            }

            if (!canCraft)
            {
                localPlayer.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_missingrequirement"));
                return false;
            }

            // This sets up the same single-craft state as the other branches, with variant 0 and
            // the selected weapon as the upgrade item.
            if (m_craftRecipeField != null) m_craftRecipeField.SetValue(__instance, recipe);
            if (m_craftUpgradeItemField != null) m_craftUpgradeItemField.SetValue(__instance, selComp);
            if (m_craftVariantField != null) m_craftVariantField.SetValue(__instance, 0);
            if (m_multiCraftingField != null) m_multiCraftingField.SetValue(__instance, false);
            if (m_touchMultiCraftingField != null) m_touchMultiCraftingField.SetValue(__instance, false);
            if (m_craftTimerField != null) m_craftTimerField.SetValue(__instance, 0f);

            if (__instance.CraftingVibration != null)
            {
                UnityEngine.Object.Instantiate<GameObject>(__instance.CraftingVibration);
            }

            CraftingStation currentStation2 = localPlayer.GetCurrentCraftingStation();
            if (currentStation2 != null && currentStation2.m_craftItemEffects != null)
            {
                currentStation2.m_craftItemEffects.Create(localPlayer.transform.position, Quaternion.identity);
            }
            else if (__instance.m_craftItemEffects != null)
            {
                __instance.m_craftItemEffects.Create(localPlayer.transform.position, Quaternion.identity);
            }

            // Always returns false here, because an enchant recipe was validated and started by
            // this code.
            return false;
        }
    }
}
