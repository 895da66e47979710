/*
 * Hooks the game's crafting action to run the mod's own crafting steps and to carry weapon enchant
 * data through ordinary upgrades. Prefix reads the GUI's private selected recipe and upgrade item
 * by reflection. Soul cauldron and mod enchant recipes are handled entirely here, and returning
 * false skips the game's DoCrafting. Custom idol recipes skip it only when the idol handler
 * reports success. For any other craft on a weapon, Prefix stores the weapon's enchant string,
 * boss key and level in plugin static fields, plus a snapshot of inventory items. Postfix then
 * copies these into m_customData of the new item and always clears that shared state.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using ItemData = ItemDrop.ItemData;

namespace WeaponAttributesMod
{
    [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
    public static class Patch_InventoryGui_DoCrafting
    {
        /// <summary>
        /// Resolved once when the class loads. If a name is not found, the handle is null and each
        /// use below falls back to a null recipe or item, or skips the panel refresh.
        /// </summary>
        private static FieldInfo m_craftRecipeField = typeof(InventoryGui).GetField("m_craftRecipe", BindingFlags.Instance | BindingFlags.NonPublic);
        private static FieldInfo m_craftUpgradeItemField = typeof(InventoryGui).GetField("m_craftUpgradeItem", BindingFlags.Instance | BindingFlags.NonPublic);
        private static MethodInfo m_updateCraftingPanelMethod = typeof(InventoryGui).GetMethod("UpdateCraftingPanel", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// Item references present before the original craft ran. Postfix skips any item contained
        /// in this list, so only newly created items can receive the enchant.
        /// </summary>
        private static System.Collections.Generic.List<ItemData> s_itemsBeforeCraft;

        // Prefix: captura los datos ANTES de que DoCrafting consuma el item y destruya su m_customData
        public static bool Prefix(InventoryGui __instance, Player player)
        {
            // Cleared first so values from an earlier craft cannot reach this one. Postfix copies
            // data only when m_upgradingEnchant is non-empty, and it stays null on every path that
            // returns false.
            WeaponAttributesPlugin.m_upgradingEnchant = null;
            WeaponAttributesPlugin.m_upgradingBoss = null;
            WeaponAttributesPlugin.m_upgradingLevel = null;

            Recipe currentRecipe = m_craftRecipeField != null ? (Recipe)m_craftRecipeField.GetValue(__instance) : null;

            // Cauldron recipes: the helper performs the extraction using the selected item, the
            // panel is redrawn, and the game's craft never runs.
            if (currentRecipe != null && SoulCauldronGuiHelper.IsCauldronRecipe(currentRecipe))
            {
                ItemData cauldronItem = m_craftUpgradeItemField != null ? (ItemData)m_craftUpgradeItemField.GetValue(__instance) : null;
                SoulCauldronGuiHelper.ExecuteCauldronExtraction(player, currentRecipe, cauldronItem);

                if (m_updateCraftingPanelMethod != null)
                {
                    m_updateCraftingPanelMethod.Invoke(__instance, new object[] { false });
                }

                return false;
            }

            // If ExecuteCustomIdolCrafting returns false, control falls through to the checks
            // below and possibly to the game's own craft.
            if (currentRecipe != null && SacredIdolsSystem.IsCustomIdolRecipe(currentRecipe))
            {
                ItemData customIdolItem = m_craftUpgradeItemField != null ? (ItemData)m_craftUpgradeItemField.GetValue(__instance) : null;
                if (SacredIdolsSystem.ExecuteCustomIdolCrafting(__instance, player, currentRecipe, customIdolItem, m_updateCraftingPanelMethod))
                {
                    return false;
                }
            }

            // Mod enchant recipes: the recipe encodes a target level, a boss key and a required
            // boss item prefab. Everything is consumed and applied here, and the game's craft is
            // always skipped.
            if (currentRecipe != null && Patch_InventoryGui_UpdateRecipeList.IsOurRecipe(currentRecipe))
            {
                ItemData upgradedSourceItem = m_craftUpgradeItemField != null ? (ItemData)m_craftUpgradeItemField.GetValue(__instance) : null;
                // No item is selected to enchant, so nothing happens and the game's craft is also
                // skipped.
                if (upgradedSourceItem == null)
                {
                    return false;
                }

                int targetLevel = Patch_InventoryGui_UpdateRecipeList.GetTargetLevelFromRecipe(currentRecipe);
                string bossKey = Patch_InventoryGui_UpdateRecipeList.GetBossKeyFromRecipe(currentRecipe);
                string requiredBossPrefab = Patch_InventoryGui_UpdateRecipeList.GetBossPrefabFromRecipe(currentRecipe);
                string trophyPrefab = WeaponAttributesPlugin.GetMobTrophyPrefab(bossKey);

                int currentEnchantLevel = WeaponAttributesPlugin.GetEnchantLevel(upgradedSourceItem);
                // Level 1 or lower is a first enchant and is refused if the item already has any
                // level.
                if (targetLevel <= 1 && currentEnchantLevel > 0)
                {
                    player.Message(MessageHud.MessageType.Center, WeaponAttributesLocalization.Loc("$wa_msg_already_enchanted"));
                    return false;
                }

                // An upgrade must go exactly one step up. For example, target 3 needs current
                // level 2, so an item at level 1 or 3 gets the not-ready message.
                if (targetLevel > 1 && currentEnchantLevel != (targetLevel - 1))
                {
                    player.Message(MessageHud.MessageType.Center, WeaponAttributesLocalization.Loc("$wa_msg_not_ready_level"));
                    return false;
                }

                Inventory inventory = player.GetInventory();
                int requiredTrophies = WeaponAttributesPlugin.GetMobTrophyCountForLevel(targetLevel);

                // First enchant: needs one boss item and at least one trophy. For the "elder" key,
                // TrophyFrostTroll also counts as a trophy.
                if (targetLevel <= 1)
                {
                    ItemData bossKeyItem = null;
                    if (!string.IsNullOrEmpty(requiredBossPrefab))
                        bossKeyItem = WeaponAttributesPlugin.FindInventoryItem(inventory, requiredBossPrefab);

                    // Example: elder with 0 of its own trophy and 2 TrophyFrostTroll gives a count
                    // of 2, so the check passes.
                    int baseTrophyCount = !string.IsNullOrEmpty(trophyPrefab) ? WeaponAttributesPlugin.CountInventoryItem(inventory, trophyPrefab) : 0;
                    if (string.Equals(bossKey, "elder", StringComparison.OrdinalIgnoreCase))
                        baseTrophyCount += WeaponAttributesPlugin.CountInventoryItem(inventory, "TrophyFrostTroll");

                    // An empty requiredBossPrefab leaves bossKeyItem null, so the enchant is
                    // refused.
                    if (bossKeyItem == null || baseTrophyCount < 1)
                    {
                        player.Message(MessageHud.MessageType.Center, WeaponAttributesLocalization.Loc("$wa_msg_missing_enchant_trophies"));
                        return false;
                    }

                    inventory.RemoveItem(bossKeyItem, 1);
                    // The boss's own trophy is taken first. TrophyFrostTroll is taken only for
                    // elder when none of the own trophy remains.
                    if (!string.IsNullOrEmpty(trophyPrefab) && WeaponAttributesPlugin.CountInventoryItem(inventory, trophyPrefab) >= 1)
                    {
                        WeaponAttributesPlugin.RemoveInventoryItem(inventory, trophyPrefab, 1);
                    }
                    else if (string.Equals(bossKey, "elder", StringComparison.OrdinalIgnoreCase))
                    {
                        WeaponAttributesPlugin.RemoveInventoryItem(inventory, "TrophyFrostTroll", 1);
                    }

                    // The attributes come from the boss item itself. If that yields null, the
                    // static map entry for bossKey is used instead.
                    string[] bossAttrs = WeaponAttributesPlugin.GetBossAttributesFromItem(bossKeyItem);
                    if (bossAttrs == null && !string.IsNullOrEmpty(bossKey))
                    {
                        WeaponAttributesPlugin.BossKeyAttributesMap.TryGetValue(bossKey, out bossAttrs);
                    }

                    WeaponAttributesPlugin.SetAttributeEnchant(upgradedSourceItem, bossKey, bossAttrs, 1);
                }
                else
                {
                    // Upgrade: the same trophy counting as above, compared against the per-level
                    // requirement from GetMobTrophyCountForLevel.
                    int totalTrophyCount = !string.IsNullOrEmpty(trophyPrefab) ? WeaponAttributesPlugin.CountInventoryItem(inventory, trophyPrefab) : 0;
                    if (string.Equals(bossKey, "elder", StringComparison.OrdinalIgnoreCase))
                        totalTrophyCount += WeaponAttributesPlugin.CountInventoryItem(inventory, "TrophyFrostTroll");

                    if (totalTrophyCount < requiredTrophies)
                    {
                        player.Message(MessageHud.MessageType.Center, WeaponAttributesLocalization.Loc("$wa_msg_missing_upgrade_trophies"));
                        return false;
                    }

                    // Removal draws on the own trophy first and takes the rest from
                    // TrophyFrostTroll for elder. Example: with 5 needed, 3 own and 4 frost troll,
                    // 3 are removed, then 2. This relies on RemoveInventoryItem returning the
                    // number it removed.
                    int trophiesToRemove = requiredTrophies;
                    if (!string.IsNullOrEmpty(trophyPrefab))
                    {
                        int removedPref = WeaponAttributesPlugin.RemoveInventoryItem(inventory, trophyPrefab, trophiesToRemove);
                        trophiesToRemove -= removedPref;
                    }

                    if (trophiesToRemove > 0 && string.Equals(bossKey, "elder", StringComparison.OrdinalIgnoreCase))
                    {
                        WeaponAttributesPlugin.RemoveInventoryItem(inventory, "TrophyFrostTroll", trophiesToRemove);
                    }

                    // Upgrades take the attributes only from the static map. A missing key leaves
                    // bossAttrs null.
                    string[] bossAttrs = null;
                    WeaponAttributesPlugin.BossKeyAttributesMap.TryGetValue(bossKey, out bossAttrs);

                    WeaponAttributesPlugin.SetAttributeEnchant(upgradedSourceItem, bossKey, bossAttrs, targetLevel);
                }

                CraftingStation station = player.GetCurrentCraftingStation();
                if (station != null && station.m_craftItemDoneEffects != null)
                {
                    station.m_craftItemDoneEffects.Create(player.transform.position, Quaternion.identity);
                }

                // The enchant message formats the localized item name as {0}. The upgrade message
                // also passes targetLevel as {1}.
                string baseName = Localization.instance.Localize(upgradedSourceItem.m_shared.m_name);
                if (targetLevel <= 1)
                {
                    player.Message(MessageHud.MessageType.Center, string.Format(WeaponAttributesLocalization.Loc("$wa_msg_enchanted_ok"), baseName));
                }
                else
                {
                    player.Message(MessageHud.MessageType.Center, string.Format(WeaponAttributesLocalization.Loc("$wa_msg_upgraded_ok"), baseName, targetLevel));
                }

                // Redraws the crafting panel by invoking the private UpdateCraftingPanel with the
                // single argument false, matching the cauldron path.
                if (m_updateCraftingPanelMethod != null)
                {
                    m_updateCraftingPanelMethod.Invoke(__instance, new object[] { false });
                }

                // Because the game's DoCrafting is skipped, it neither creates nor consumes
                // anything for these recipes.
                return false;
            }

            // Ordinary craft or upgrade: when the selected upgrade item is a weapon, its enchant
            // state is captured before the original method runs.
            ItemData upgradeItem = m_craftUpgradeItemField != null ? (ItemData)m_craftUpgradeItemField.GetValue(__instance) : null;
            if (upgradeItem != null && WeaponAttributesPlugin.IsWeapon(upgradeItem))
            {
                WeaponAttributesPlugin.m_upgradingEnchant = WeaponAttributesPlugin.GetAttributeEnchantString(upgradeItem);
                WeaponAttributesPlugin.m_upgradingBoss = WeaponAttributesPlugin.GetEnchantBossKey(upgradeItem);
                // Snapshot of the current inventory references, taken before the original adds the
                // crafted item.
                s_itemsBeforeCraft = new System.Collections.Generic.List<ItemData>(player.GetInventory().GetAllItems());
                int currentLevel = WeaponAttributesPlugin.GetEnchantLevel(upgradeItem);
                // Level is stored only when above 0, so unleveled enchants get no level key later.
                if (currentLevel > 0)
                {
                    WeaponAttributesPlugin.m_upgradingLevel = currentLevel.ToString();
                }
            }

            // Returning true lets the game's DoCrafting run, and Postfix follows it.
            return true;
        }

        public static void Postfix(InventoryGui __instance, Player player)
        {
            // Harmony runs Postfix even when Prefix returned false. Those paths left
            // m_upgradingEnchant null, so only the cleanup at the end runs.
            if (!string.IsNullOrEmpty(WeaponAttributesPlugin.m_upgradingEnchant) && player != null)
            {
                Recipe currentRecipe = m_craftRecipeField != null ? (Recipe)m_craftRecipeField.GetValue(__instance) : null;
                // With no prefix name to match, the first newly added unenchanted item with a
                // drop prefab receives the enchant.
                string wantedPrefab = currentRecipe != null && currentRecipe.m_item != null && currentRecipe.m_item.m_itemData != null && currentRecipe.m_item.m_itemData.m_dropPrefab != null
                    ? currentRecipe.m_item.m_itemData.m_dropPrefab.name
                    : null;

                var inv = player.GetInventory();
                var allItems = inv.GetAllItems();
                for (int i = 0; i < allItems.Count; i++)
                {
                    var item = allItems[i];
                    if (item == null || item.m_dropPrefab == null) continue;
                    // When no snapshot exists, every item passes this check.
                    if (s_itemsBeforeCraft != null && s_itemsBeforeCraft.Contains(item)) continue;
                    // When the recipe's output prefab is known, only items whose drop prefab name
                    // matches it, ignoring case, are considered.
                    if (wantedPrefab != null && !string.Equals(item.m_dropPrefab.name, wantedPrefab, StringComparison.OrdinalIgnoreCase)) continue;

                    // Skip items that already have an enchant
                    if (!string.IsNullOrEmpty(WeaponAttributesPlugin.GetAttributeEnchantString(item))) continue;

                    if (item.m_customData == null)
                        item.m_customData = new System.Collections.Generic.Dictionary<string, string>();

                    item.m_customData["WeaponAttributes_Enchant"] = WeaponAttributesPlugin.m_upgradingEnchant;

                    // Boss and level keys are written only if Prefix captured them. A level-0
                    // source leaves no WeaponAttributes_Level key.
                    if (!string.IsNullOrEmpty(WeaponAttributesPlugin.m_upgradingBoss))
                    {
                        item.m_customData["WeaponAttributes_Boss"] = WeaponAttributesPlugin.m_upgradingBoss;
                    }

                    if (!string.IsNullOrEmpty(WeaponAttributesPlugin.m_upgradingLevel))
                    {
                        item.m_customData["WeaponAttributes_Level"] = WeaponAttributesPlugin.m_upgradingLevel;
                    }

                    break; // copy only to the first crafted item
                }
            }

            // Reset unconditionally so the next DoCrafting call starts with no snapshot and no
            // pending enchant data.
            s_itemsBeforeCraft = null;
            WeaponAttributesPlugin.m_upgradingEnchant = null;
            WeaponAttributesPlugin.m_upgradingBoss = null;
            WeaponAttributesPlugin.m_upgradingLevel = null;
        }
    }
}
