/*
 * Harmony postfix on Player.HaveRequirementItems for discover checks on recipes the helper flags
 * as custom mod weapons. If the original check failed, the recipe still counts as discovered once
 * the player knows every material it needs, with upgrader resources excluded.
 */
using HarmonyLib;
using UnityEngine;

namespace NewDualAxesMod
{
    [HarmonyPatch(typeof(Player), "HaveRequirementItems")]
    public static class Player_HaveRequirementItems_IgnoreUpgraderOnDiscover_Patch
    {
        private static void Postfix(Player __instance, Recipe piece, bool discover, ref bool __result)
        {
            // Only a failed discover check is revisited; a result that is already true is left as
            // is.
            if (!discover || __result || __instance == null || !EquipmentDropPrefabRepairHelper.IsCustomModWeaponRecipe(piece))
            {
                return;
            }

            if (piece.m_resources == null)
            {
                return;
            }

            for (int i = 0; i < piece.m_resources.Length; i++)
            {
                Piece.Requirement req = piece.m_resources[i];
                // Upgrader-only, null, zero-amount or incomplete entries never block discovery.
                if (req == null || req.m_upgraderResource || req.m_resItem == null || req.m_amount <= 0 || req.m_resItem.m_itemData == null || req.m_resItem.m_itemData.m_shared == null)
                {
                    continue;
                }

                if (!__instance.IsKnownMaterial(req.m_resItem.m_itemData.m_shared.m_name))
                {
                    return;
                }
            }

            __result = true;
        }
    }
}
