/*
 * Attaches a pending enchant to a weapon as the ten-parameter Inventory.AddItem overload creates
 * it. When WeaponAttributesPlugin.m_upgradingEnchant is set and the added item is a weapon, the
 * enchant, boss and level are copied into the item's custom data and the three static fields are
 * cleared. A non-weapon added first leaves them pending for the next weapon.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Jotunn.Extensions;

namespace WeaponAttributesMod
{
    [HarmonyPatch(typeof(Inventory), "AddItem", new Type[] { typeof(string), typeof(int), typeof(int), typeof(int), typeof(long), typeof(string), typeof(Vector2i), typeof(bool), typeof(bool), typeof(bool) })]
    public static class Patch_Inventory_AddItem_10
    {
        public static void Postfix(ItemDrop.ItemData __result)
        {
            if (__result != null && !string.IsNullOrEmpty(WeaponAttributesPlugin.m_upgradingEnchant))
            {
                if (WeaponAttributesPlugin.IsWeapon(__result))
                {
                    // Custom data may not exist yet, so it is created before the enchant keys are
                    // written.
                    if (__result.m_customData == null)
                    {
                        __result.m_customData = new Dictionary<string, string>();
                    }
                    __result.m_customData["WeaponAttributes_Enchant"] = WeaponAttributesPlugin.m_upgradingEnchant;
                    // Boss and level keys are only written when set, so otherwise any existing
                    // values on the item are kept.
                    if (!string.IsNullOrEmpty(WeaponAttributesPlugin.m_upgradingBoss))
                    {
                        __result.m_customData["WeaponAttributes_Boss"] = WeaponAttributesPlugin.m_upgradingBoss;
                    }
                    if (!string.IsNullOrEmpty(WeaponAttributesPlugin.m_upgradingLevel))
                    {
                        __result.m_customData["WeaponAttributes_Level"] = WeaponAttributesPlugin.m_upgradingLevel;
                    }
                    // Clearing all three makes the pending values apply to one weapon only.
                    WeaponAttributesPlugin.m_upgradingEnchant = null;
                    WeaponAttributesPlugin.m_upgradingBoss = null;
                    WeaponAttributesPlugin.m_upgradingLevel = null;
                }
            }
        }
    }
}
