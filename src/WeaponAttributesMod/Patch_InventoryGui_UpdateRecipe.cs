/*
 * Rewrites the selected-recipe panel after InventoryGui.UpdateRecipe has drawn it. Cauldron and
 * idol recipes are passed to their own helpers. Enchant recipes get a custom name, station-level
 * indicator, craft-type label, description with a per-attribute damage preview, requirement rows
 * for the boss item and trophies, and the craft button's state and tooltip. The canCraft and
 * station-level logic repeats the OnCraftPressed prefix, so an enabled button matches what a click
 * will accept. Inventory counts are recomputed on every call.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WeaponAttributesMod
{
    [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe", new Type[] { typeof(Player), typeof(float) })]
    public static class Patch_InventoryGui_UpdateRecipe
    {
        // FieldInfos are looked up once, since UpdateRecipe runs every frame.
        private static FieldInfo m_selectedRecipeField = typeof(InventoryGui).GetField("m_selectedRecipe", BindingFlags.NonPublic | BindingFlags.Instance);
        // When this field can't be resolved, the station-level text falls back to white once the
        // requirement is met.
        private static FieldInfo m_minStationLevelBasecolorField = typeof(InventoryGui).GetField("m_minStationLevelBasecolor", BindingFlags.NonPublic | BindingFlags.Instance);

        public static void Postfix(InventoryGui __instance, Player player, float dt)
        {
            // With no selection or player, the panel is left exactly as the game drew it.
            if (m_selectedRecipeField == null || player == null) return;

            object data = m_selectedRecipeField.GetValue(__instance);
            if (data == null) return;

            PropertyInfo recipeProp = data.GetType().GetProperty("Recipe");
            Recipe recipe = recipeProp != null ? (Recipe)recipeProp.GetValue(data, null) : null;

            // Soul Cauldron recipe: rendered by its own helper.
            if (recipe != null && SoulCauldronGuiHelper.IsCauldronRecipe(recipe))
            {
                PropertyInfo cauldronItemProp = data.GetType().GetProperty("ItemData");
                ItemDrop.ItemData cauldronWeapon = cauldronItemProp != null ? (ItemDrop.ItemData)cauldronItemProp.GetValue(data, null) : null;
                SoulCauldronGuiHelper.RenderCauldronSelectedRecipe(__instance, player, recipe, cauldronWeapon);
                return;
            }

            // Sacred Idol recipe: handled before IsOurRecipe so it is not treated
            // as a weapon enchant upgrade.
            if (recipe != null && SacredIdolsSystem.IsCustomIdolRecipe(recipe))
            {
                SacredIdolsSystem.AppendSelectedRecipeDescription(__instance, recipe);
                return;
            }

            if (recipe != null && Patch_InventoryGui_UpdateRecipeList.IsOurRecipe(recipe))
            {
                PropertyInfo itemProp = data.GetType().GetProperty("ItemData");
                // selComp may be null. Only the name and description block requires it; the
                // requirement rows and the button are still updated.
                ItemDrop.ItemData selComp = itemProp != null ? (ItemDrop.ItemData)itemProp.GetValue(data, null) : null;

                int targetLevel = Patch_InventoryGui_UpdateRecipeList.GetTargetLevelFromRecipe(recipe);
                string bossKey = Patch_InventoryGui_UpdateRecipeList.GetBossKeyFromRecipe(recipe);
                string bossPrefab = Patch_InventoryGui_UpdateRecipeList.GetBossPrefabFromRecipe(recipe);
                string mobTrophy = WeaponAttributesPlugin.GetMobTrophyPrefab(bossKey);

                Inventory inventory = player.GetInventory();
                // The boss item found in the inventory feeds canCraft, the attribute list and the
                // display name.
                ItemDrop.ItemData bossItem = null;
                if (!string.IsNullOrEmpty(bossPrefab))
                {
                    bossItem = WeaponAttributesPlugin.FindInventoryItem(inventory, bossPrefab);
                }

                // Without a resolvable trophy prefab, no trophy row is drawn, but trophyCount
                // still decides canCraft.
                GameObject trophyPrefab = !string.IsNullOrEmpty(mobTrophy) ? ObjectDB.instance.GetItemPrefab(mobTrophy) : null;
                ItemDrop trophyDrop = trophyPrefab != null ? trophyPrefab.GetComponent<ItemDrop>() : null;
                int trophyCount = !string.IsNullOrEmpty(mobTrophy) ? WeaponAttributesPlugin.CountInventoryItem(inventory, mobTrophy) : 0;

                // Elder enchant: TrophyFrostTroll counts as an extra trophy pool.
                if (string.Equals(bossKey, "elder", StringComparison.OrdinalIgnoreCase))
                {
                    trophyCount += WeaponAttributesPlugin.CountInventoryItem(inventory, "TrophyFrostTroll");
                }

                // Trophy cost for the target level.
                int attrTrophyCost = WeaponAttributesPlugin.GetMobTrophyCountForLevel(targetLevel);

                bool canCraft = false;
                // This is the same rule as in the OnCraftPressed prefix: a boss item plus one
                // trophy at level 1 or below, and attrTrophyCost trophies above that.
                if (targetLevel <= 1)
                {
                    canCraft = bossItem != null && trophyCount >= 1;
                }
                else
                {
                    canCraft = trophyCount >= attrTrophyCost;
                }

                int forgeLevel = Mathf.Clamp(targetLevel, 1, 5);

                CraftingStation station = player.GetCurrentCraftingStation();
                int playerStationLevel = station != null ? station.GetLevel(true) : 0;
                // The same clamp is used as in the prefix. For example, target level 7 needs a
                // level-5 station.
                bool meetsStationReq = playerStationLevel >= forgeLevel;

                // Attributes stored on the carried boss item take priority. If there is none, the
                // static map for the boss key is used, and TryGetValue leaves attributes null when
                // the key is absent.
                string[] attributes = null;
                if (bossItem != null)
                {
                    attributes = WeaponAttributesPlugin.GetBossAttributesFromItem(bossItem);
                }
                if (attributes == null && !string.IsNullOrEmpty(bossKey))
                {
                    WeaponAttributesPlugin.BossKeyAttributesMap.TryGetValue(bossKey, out attributes);
                }

                if (selComp != null)
                {
                    string wName = Localization.instance.Localize(selComp.m_shared.m_name);
                    // The boss label starts as the short label for the key, is replaced by the
                    // carried item's localized name, and otherwise by the prefab's name when it
                    // can be found.
                    string bName = Patch_InventoryGui_UpdateRecipeList.GetShortBossLabel(bossKey);
                    if (bossItem != null && bossItem.m_shared != null)
                    {
                        bName = Localization.instance.Localize(bossItem.m_shared.m_name);
                    }
                    else if (!string.IsNullOrEmpty(bossPrefab) && ObjectDB.instance != null)
                    {
                        GameObject bPrefab = ObjectDB.instance.GetItemPrefab(bossPrefab);
                        ItemDrop bDrop = bPrefab != null ? bPrefab.GetComponent<ItemDrop>() : null;
                        if (bDrop != null && bDrop.m_itemData != null && bDrop.m_itemData.m_shared != null)
                        {
                            bName = Localization.instance.Localize(bDrop.m_itemData.m_shared.m_name);
                        }
                    }

                    if (targetLevel <= 1)
                    {
                        // For an enchant, the format gets the weapon and boss names. For an
                        // upgrade, it gets the weapon name and the numeric target level.
                        __instance.m_recipeName.text = string.Format(WeaponAttributesLocalization.Loc("$wa_recipe_enchant"), wName, bName);
                    }
                    else
                    {
                        __instance.m_recipeName.text = string.Format(WeaponAttributesLocalization.Loc("$wa_recipe_upgrade"), wName, targetLevel);
                    }

                    if (__instance.m_minStationLevelText != null)
                    {
                        __instance.m_minStationLevelText.text = forgeLevel.ToString();
                        if (!meetsStationReq)
                        {
                            // Blinks while the station is too low. Sin(Time.time * 10) changes
                            // sign every π/10 ≈ 0.31 s, switching red and magenta.
                            __instance.m_minStationLevelText.color = Mathf.Sin(Time.time * 10f) > 0f ? Color.red : Color.magenta;
                        }
                        else if (m_minStationLevelBasecolorField != null)
                        {
                            // The base colour is restored explicitly, since otherwise the label
                            // would keep whatever blink colour was last set after the requirement
                            // becomes met.
                            __instance.m_minStationLevelText.color = (Color)m_minStationLevelBasecolorField.GetValue(__instance);
                        }
                        else
                        {
                            __instance.m_minStationLevelText.color = Color.white;
                        }
                    }
                    if (__instance.m_minStationLevelIcon != null)
                    {
                        __instance.m_minStationLevelIcon.gameObject.SetActive(true);
                    }

                    if (__instance.m_itemCraftType != null)
                    {
                        __instance.m_itemCraftType.gameObject.SetActive(true);
                        __instance.m_itemCraftType.text = targetLevel <= 1 ? WeaponAttributesLocalization.Loc("$wa_craft_type_base") : string.Format(WeaponAttributesLocalization.Loc("$wa_craft_type_lvl"), targetLevel);
                    }

                    // The tooltip uses the weapon's current quality, not the target level.
                    int lQuality = selComp.m_quality;
                    string baseDesc = ItemDrop.ItemData.GetTooltip(selComp, lQuality, true, (float)Game.m_worldLevel);
                    string locBaseDesc = Localization.instance.Localize(baseDesc);

                    if (attributes != null && attributes.Length > 0)
                    {
                        // This equals forgeLevel. For example, target 0 previews as multiplier 1.
                        int qualityMultiplier = Mathf.Clamp(targetLevel, 1, 5);
                        // One damage value is computed for the whole attribute set, so every
                        // attribute line below shows the same +value. The suffix only depends on
                        // whether the weapon is a pure or hybrid summon staff.
                        float previewDmgPerAttr = WeaponAttributesPlugin.GetEnchantDamagePerAttribute(selComp, attributes, qualityMultiplier, lQuality);
                        string dmgStr = WeaponAttributesPlugin.FormatEnchantValue(previewDmgPerAttr);

                        string uDescSuffix = "";
                        if (WeaponAttributesPlugin.IsPureSummonStaff(selComp))
                        {
                            uDescSuffix = WeaponAttributesLocalization.Loc("$wa_summon_suffix");
                        }
                        else if (WeaponAttributesPlugin.IsHybridSummonStaff(selComp))
                        {
                            uDescSuffix = WeaponAttributesLocalization.Loc("$wa_roots_suffix");
                        }

                        System.Text.StringBuilder sbDesc = new System.Text.StringBuilder();
                        sbDesc.Append("\n<color=yellow>");
                        sbDesc.Append(string.Format(WeaponAttributesLocalization.Loc("$wa_preview_header"), qualityMultiplier));
                        sbDesc.Append("</color>");
                        for (int pi = 0; pi < attributes.Length; pi++)
                        {
                            string attrName = WeaponAttributesPlugin.GetAttributeNameLocalized(attributes[pi]);
                            sbDesc.Append($"\n  {attrName}{uDescSuffix}: <color=#00FFFF>+{dmgStr}</color>");
                        }
                        // The preview is appended after the localized tooltip text, which replaces
                        // the game's description.
                        __instance.m_recipeDecription.text = locBaseDesc + "\n" + sbDesc.ToString();
                    }
                    else
                    {
                        __instance.m_recipeDecription.text = locBaseDesc;
                    }
                }

                if (__instance.m_recipeRequirementList != null && __instance.m_recipeRequirementList.Length > 0)
                {
                    // reqIndex points at the next free row. For example, with 4 rows at level 1
                    // with a trophy, rows 0 and 1 are used and rows 2 and 3 are hidden. At level
                    // 3, row 0 is the trophy and rows 1–3 are hidden.
                    int reqIndex = 0;
                    if (targetLevel <= 1)
                    {
                        GameObject bossRow = __instance.m_recipeRequirementList[reqIndex++];
                        bossRow.SetActive(true);
                        
                        // The boss item needs exactly one. Its icon comes from the carried item's
                        // drop prefab, or from the named prefab when none is carried.
                        Piece.Requirement bossReq = new Piece.Requirement();
                        bossReq.m_amount = 1;
                        if (bossItem != null && bossItem.m_dropPrefab != null)
                        {
                            bossReq.m_resItem = bossItem.m_dropPrefab.GetComponent<ItemDrop>();
                        }
                        else if (!string.IsNullOrEmpty(bossPrefab))
                        {
                            GameObject prefab = ObjectDB.instance.GetItemPrefab(bossPrefab);
                            if (prefab != null)
                            {
                                bossReq.m_resItem = prefab.GetComponent<ItemDrop>();
                            }
                        }
                        InventoryGui.SetupRequirement(bossRow.transform, bossReq, player, false, 1, 1);
                    }

                    // At level 1 or below, row 0 is already taken, so the trophy row needs at
                    // least two rows in the list.
                    if (trophyDrop != null && reqIndex < __instance.m_recipeRequirementList.Length)
                    {
                        GameObject trophyRow = __instance.m_recipeRequirementList[reqIndex++];
                        trophyRow.SetActive(true);

                        Piece.Requirement trophyReq = new Piece.Requirement();
                        // Per-level and one-ingredient extras are zeroed so the amount is just
                        // attrTrophyCost. The res_amount text is then overwritten with that number
                        // whatever SetupRequirement wrote.
                        trophyReq.m_amount = attrTrophyCost;
                        trophyReq.m_amountPerLevel = 0;
                        trophyReq.m_extraAmountOnlyOneIngredient = 0;
                        trophyReq.m_resItem = trophyDrop;
                        InventoryGui.SetupRequirement(trophyRow.transform, trophyReq, player, false, 1, 1);

                        Transform amtTrans = trophyRow.transform.Find("res_amount");
                        if (amtTrans != null)
                        {
                            TMPro.TMP_Text amtText = amtTrans.GetComponent<TMPro.TMP_Text>();
                            if (amtText != null)
                            {
                                amtText.text = attrTrophyCost.ToString();
                            }
                        }
                    }

                    // Every row left unused is hidden, so rows the game drew for the base recipe
                    // don't stay visible.
                    for (int i = reqIndex; i < __instance.m_recipeRequirementList.Length; i++)
                    {
                        InventoryGui.HideRequirement(__instance.m_recipeRequirementList[i].transform);
                    }
                }

                if (__instance.m_craftButton != null)
                {
                    // The button is only enabled when both the ingredient check and the station
                    // check pass, which matches the prefix's two checks.
                    bool btnInteractable = canCraft && meetsStationReq;
                    __instance.m_craftButton.interactable = btnInteractable;
                    TMPro.TMP_Text btnText = __instance.m_craftButton.GetComponentInChildren<TMPro.TMP_Text>();
                    if (btnText != null)
                    {
                        if (targetLevel <= 1)
                        {
                            // The first enchant uses the game's Craft label; higher levels use
                            // Upgrade.
                            btnText.text = Localization.instance.Localize("$inventory_craftbutton");
                        }
                        else
                        {
                            btnText.text = Localization.instance.Localize("$inventory_upgradebutton");
                        }
                    }

                    UITooltip tooltip = __instance.m_craftButton.GetComponent<UITooltip>();
                    if (tooltip != null)
                    {
                        // When the craft is possible, the tooltip is cleared and hidden. Otherwise
                        // the station message takes priority over missing requirements, in the
                        // same order as the prefix.
                        if (btnInteractable)
                        {
                            tooltip.m_text = "";
                            UITooltip.HideTooltip();
                        }
                        else
                        {
                            if (!meetsStationReq)
                            {
                                tooltip.m_text = Localization.instance.Localize("$msg_toofewstationlevel");
                            }
                            else
                            {
                                tooltip.m_text = Localization.instance.Localize("$msg_missingrequirement");
                            }
                        }
                    }
                }

            }
        }
    }
}
