/*
 * When a container fills its default loot, this Harmony postfix may add one staff part to chests
 * whose object name contains "treasurechest_meadows". It skips a chest that already holds any of
 * the three parts. Otherwise it rolls against the configured drop chance, picks one of three part
 * prefabs at random, and adds one of it. Any exception is swallowed, so the chest keeps the loot
 * it already has.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace NewDualAxesMod
{
    [HarmonyPatch(typeof(Container), "AddDefaultItems")]
    public static class Container_AddDefaultItems_MeadowsParts_Patch
    {
        private static void Postfix(Container __instance)
        {
            try
            {
                if (__instance == null || __instance.GetInventory() == null)
                    return;

                string prefabName = __instance.name != null ? __instance.name.ToLowerInvariant() : "";
                if (!prefabName.Contains("treasurechest_meadows"))
                    return;

                Inventory inv = __instance.GetInventory();
                List<ItemDrop.ItemData> items = inv.GetAllItems();
                for (int i = 0; i < items.Count; i++)
                {
                    string itemName = items[i].m_shared != null ? items[i].m_shared.m_name : "";
                    // If a part is already in the chest, nothing more is added by this patch.
                    if (itemName == "$item_part_windcrystal" || itemName == "$item_part_carvedhandle" || itemName == "$item_part_runicbinding")
                        return;
                }

                float chance = MagicStavesModule.MeadowsChestDropChance != null ? MagicStavesModule.MeadowsChestDropChance.Value : 0.55f;
                // Random.value is in 0..1, so a chance of 0.55 adds a part on about 55% of rolls.
                // The fallback of 0.55 is used when the config entry is null.
                if (Random.value > chance)
                    return;

                if (ObjectDB.instance == null)
                    return;

                string[] candidates = new string[] {
                    "PartWindCrystal", "PartCarvedHandle", "PartRunicBinding"
                };

                string partPrefab = candidates[Random.Range(0, candidates.Length)];
                GameObject prefab = ObjectDB.instance.GetItemPrefab(partPrefab);

                if (prefab != null)
                    inv.AddItem(prefab, 1);
            }
            catch
            {
            }
        }
    }
}
