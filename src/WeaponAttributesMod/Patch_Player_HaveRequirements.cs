/*
 * Harmony prefix that replaces Player.HaveRequirements for two kinds of recipe and leaves every
 * other recipe to the original method. Returning false skips the original, and __result becomes
 * the answer. Cauldron recipes always pass. Mob-soul recipes are checked against the local
 * player's current crafting station level and the inventory counts of the soul ingredient and
 * trophies.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace WeaponAttributesMod
{
    /// <summary>
    /// Soul Cauldron and mob-soul-grind recipes use their own requirement checks instead of
    /// the vanilla ones (station level, soul ingredient and trophy items).
    /// </summary>
    [HarmonyPatch(typeof(Player), "HaveRequirements", new Type[] { typeof(Recipe), typeof(bool), typeof(int), typeof(int) })]
    public static class Patch_Player_HaveRequirements
    {
        public static bool Prefix(Recipe recipe, bool discover, int qualityLevel, int amount, ref bool __result)
        {
            // This runs before the ownership test, so a cauldron recipe passes unconditionally.
            if (SoulCauldronGuiHelper.IsCauldronRecipe(recipe))
            {
                __result = true;
                return false;
            }

            // Returning true lets the original requirement check run.
            if (!Patch_InventoryGui_UpdateRecipeList.IsOurRecipe(recipe))
                return true;

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                __result = false;
                return false;
            }

            int targetLevel = Patch_InventoryGui_UpdateRecipeList.GetTargetLevelFromRecipe(recipe);
            string key = Patch_InventoryGui_UpdateRecipeList.GetBossKeyFromRecipe(recipe);
            if (string.IsNullOrEmpty(key))
            {
                __result = false;
                return false;
            }

            CraftingStation station = player.GetCurrentCraftingStation();
            // With no station in use the level counts as 0, so any recipe with a target level of 1
            // or more fails.
            int currentStationLevel = station != null ? station.GetLevel(true) : 0;
            if (currentStationLevel < targetLevel)
            {
                __result = false;
                return false;
            }

            Inventory inv = player.GetInventory();

            // Level 1 requires the matching mob's soul ingredient plus one trophy.
            if (targetLevel <= 1)
            {
                string resourcePrefab = Patch_InventoryGui_UpdateRecipeList.GetBossPrefabFromRecipe(recipe);
                // Level 0 or 1 needs at least one of the recipe's resource item and at least one
                // trophy.
                if (string.IsNullOrEmpty(resourcePrefab) || WeaponAttributesPlugin.CountInventoryItem(inv, resourcePrefab) < 1)
                {
                    __result = false;
                    return false;
                }

                string trophyPrefab = WeaponAttributesPlugin.GetMobTrophyPrefab(key);
                int trophyCount = WeaponAttributesPlugin.CountInventoryItem(inv, trophyPrefab);

                // Elder also accepts TrophyFrostTroll.
                if (string.Equals(key, "elder", StringComparison.OrdinalIgnoreCase))
                    trophyCount += WeaponAttributesPlugin.CountInventoryItem(inv, "TrophyFrostTroll");

                // Example: for the elder key, 0 elder trophies plus 1 TrophyFrostTroll gives a
                // count of 1, which passes.
                __result = trophyCount >= 1;
                return false;
            }

            // Higher disenchant levels still require the existing mob trophy cost.
            {
                // The required count comes from the target level, and the resource item is not
                // checked on this path.
                int trophyCount = WeaponAttributesPlugin.GetMobTrophyCountForLevel(targetLevel);
                string trophyPrefab = WeaponAttributesPlugin.GetMobTrophyPrefab(key);
                int owned = WeaponAttributesPlugin.CountInventoryItem(inv, trophyPrefab);

                if (string.Equals(key, "elder", StringComparison.OrdinalIgnoreCase))
                    owned += WeaponAttributesPlugin.CountInventoryItem(inv, "TrophyFrostTroll");

                __result = owned >= trophyCount;
                return false;
            }
        }
    }
}
