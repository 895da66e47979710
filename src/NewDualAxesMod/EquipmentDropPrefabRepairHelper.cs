using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace NewDualAxesMod
{
    /// <summary>
    /// Repair pass run after Jotunn's item and piece registration events. Every custom prefab of
    /// the pack is looked up in ObjectDB; a prefab Jotunn knows but ObjectDB lacks is added, its
    /// drop prefab is pointed back at itself, and its recipes are pointed at its current ItemDrop.
    /// </summary>
    public static class EquipmentDropPrefabRepairHelper
    {
        /// <summary>
        /// The pack's own weapons: both dual axes and the five staves. Only their recipes count as
        /// custom weapon recipes.
        /// </summary>
        private static readonly string[] s_customWeaponPrefabs = new string[]
        {
            NewDualAxesPlugin.SwampPrefabName,
            NewDualAxesPlugin.PlainsPrefabName,
            MagicStavesModule.MeadowsStaffPrefab,
            MagicStavesModule.BlackForestStaffPrefab,
            MagicStavesModule.SwampStaffPrefab,
            MagicStavesModule.MountainStaffPrefab,
            MagicStavesModule.PlainsStaffPrefab
        };

        /// <summary>
        /// The other custom items: the three Meadows relic parts and the four Eitr dishes.
        /// </summary>
        private static readonly string[] s_otherCustomPrefabs = new string[]
        {
            MagicStavesModule.PartCrystalPrefab,
            MagicStavesModule.PartHandlePrefab,
            MagicStavesModule.PartBindingPrefab,
            EitrFoodsModule.StuffedNeckPrefab,
            EitrFoodsModule.NecroSoupPrefab,
            EitrFoodsModule.SadAuferPrefab,
            EitrFoodsModule.PlainsTartPrefab
        };

        private static readonly HashSet<string> s_customWeaponNames = new HashSet<string>(s_customWeaponPrefabs);

        /// <summary>
        /// ObjectDB keeps its name lookup in registers built from m_items. After items are added
        /// the registers are rebuilt, so GetItemPrefab finds the new entries.
        /// </summary>
        private static readonly MethodInfo s_updateRegisters = AccessTools.Method(typeof(ObjectDB), "UpdateRegisters");

        public static void EnsureCustomPrefabsReadyInObjectDB(ObjectDB odb)
        {
            if (odb == null || odb.m_items == null) return;

            int addedCount = 0;
            int repairedCount = 0;

            for (int pass = 0; pass < 2; pass++)
            {
                string[] names = (pass == 0) ? s_customWeaponPrefabs : s_otherCustomPrefabs;
                for (int i = 0; i < names.Length; i++)
                {
                    bool added;
                    GameObject prefab = ResolveCustomItemPrefab(odb, names[i], out added);
                    if (prefab == null) continue;
                    if (added) addedCount++;

                    ItemDrop drop = prefab.GetComponent<ItemDrop>();
                    if (drop == null || drop.m_itemData == null) continue;

                    // A clone made from a donor can still drop the donor. The drop prefab must be
                    // the custom prefab itself.
                    if (drop.m_itemData.m_dropPrefab != prefab)
                    {
                        drop.m_itemData.m_dropPrefab = prefab;
                        repairedCount++;
                    }

                    repairedCount += EnsureRecipesForItem(odb, names[i], drop);
                }
            }

            if (addedCount > 0 && s_updateRegisters != null)
            {
                s_updateRegisters.Invoke(odb, null);
            }

            // The food steps that need the items in ObjectDB: the vanilla Eitr values and the
            // serving tray links, then the local player's stacks already in the inventory.
            EitrFoodsModule.EnsureFoodsReadyInObjectDB(odb);
            if (Player.m_localPlayer != null)
            {
                EitrFoodsModule.SyncInventoryVanillaFoodEitr(Player.m_localPlayer.GetInventory());
            }

            if ((addedCount > 0 || repairedCount > 0) && NewDualAxesPlugin.ModLogger != null)
            {
                NewDualAxesPlugin.ModLogger.LogInfo("[NewDualAxes] ObjectDB repair: added " + addedCount + " custom item prefabs, repaired " + repairedCount + " drop prefab/recipe links.");
            }
        }

        /// <summary>
        /// True for the recipes that craft one of the pack's weapons, matched by the crafted item's
        /// prefab name. Parts, foods and every other recipe return false.
        /// </summary>
        public static bool IsCustomModWeaponRecipe(Recipe recipe)
        {
            if (recipe == null || recipe.m_item == null) return false;
            return s_customWeaponNames.Contains(recipe.m_item.name);
        }

        /// <summary>
        /// Returns the prefab ObjectDB holds under this name. When ObjectDB lacks it, the prefab
        /// Jotunn registered (or PrefabManager knows) is added to m_items. null when neither has an
        /// item prefab of that name, e.g. a staff left out because no donor was found.
        /// </summary>
        private static GameObject ResolveCustomItemPrefab(ObjectDB odb, string prefabName, out bool added)
        {
            added = false;
            GameObject inDb = odb.GetItemPrefab(prefabName);
            if (inDb != null) return inDb;

            CustomItem customItem = ItemManager.Instance.GetItem(prefabName);
            GameObject prefab = (customItem != null) ? customItem.ItemPrefab : PrefabManager.Instance.GetPrefab(prefabName);
            if (prefab == null || prefab.GetComponent<ItemDrop>() == null) return null;

            if (!odb.m_items.Contains(prefab))
            {
                odb.m_items.Add(prefab);
                added = true;
            }
            return prefab;
        }

        /// <summary>
        /// Points every ObjectDB recipe that crafts this item by name at its current ItemDrop. An
        /// item with no recipe in ObjectDB gets the one Jotunn built from its ItemConfig, if any
        /// (relic parts have none). Returns how many links were changed.
        /// </summary>
        private static int EnsureRecipesForItem(ObjectDB odb, string prefabName, ItemDrop drop)
        {
            if (odb.m_recipes == null) return 0;

            int changed = 0;
            bool found = false;
            for (int i = 0; i < odb.m_recipes.Count; i++)
            {
                Recipe r = odb.m_recipes[i];
                if (r == null || r.m_item == null || r.m_item.name != prefabName) continue;
                found = true;
                if (r.m_item != drop)
                {
                    r.m_item = drop;
                    changed++;
                }
            }

            if (!found)
            {
                CustomItem customItem = ItemManager.Instance.GetItem(prefabName);
                Recipe recipe = (customItem != null && customItem.Recipe != null) ? customItem.Recipe.Recipe : null;
                if (recipe != null && !odb.m_recipes.Contains(recipe))
                {
                    recipe.m_item = drop;
                    odb.m_recipes.Add(recipe);
                    changed++;
                }
            }
            return changed;
        }
    }
}
