/*
 * Adds the empty soul crystal to Hildir's trade list, opens the extraction window when an empty
 * crystal is used instead of consuming it, and renames filled crystals in tooltips and hover text
 * by their boss key and level. SoulCauldronGuiHelper turns the crafting panel into a soul cauldron
 * view in three steps. PopulateCauldronRecipeList builds the rows from cached per-boss, per-level
 * Recipe objects. RenderCauldronSelectedRecipe fills the detail pane for the chosen row.
 * ExecuteCauldronExtraction spends a filled crystal and hands out trophies. The helper methods
 * share the static recipe cache and reflected InventoryGui members, and every patch does nothing
 * while WeaponAttributesPlugin.IsActive is false.
 */
using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;
using Jotunn.Managers;
using UnityEngine;

namespace WeaponAttributesMod
{
    /// <summary>
    /// Runs after the trader builds its stock list and edits that same list in place, so the change
    /// applies only to the list just returned.
    /// </summary>
    [HarmonyPatch(typeof(Trader), "GetAvailableItems", new Type[] { })]
    public static class Patch_Trader_GetAvailableItems_SoulCrystal
    {
        public static void Postfix(Trader __instance, ref List<Trader.TradeItem> __result)
        {
            if (!WeaponAttributesPlugin.IsActive || __instance == null || __result == null) return;
            
            // The trader counts as Hildir if "hildir" appears anywhere in either its m_name or its
            // GameObject name, ignoring case. For example, an object named "Hildir(Clone)" matches
            // even when m_name is empty; the null fallbacks to "" keep IndexOf from throwing.
            string traderName = __instance.m_name ?? "";
            string goName = __instance.gameObject != null ? __instance.gameObject.name : "";
            bool isHildir = traderName.IndexOf("hildir", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            goName.IndexOf("hildir", StringComparison.OrdinalIgnoreCase) >= 0;
            if (!isHildir) return;
            
            // Looks in Jotunn's PrefabManager first and falls back to ObjectDB. If the prefab or
            // its ItemDrop is missing, the stock list is left untouched.
            GameObject crystalPrefab = PrefabManager.Instance.GetPrefab("SoulCrystalEmpty");
            if (crystalPrefab == null && ObjectDB.instance != null) crystalPrefab = ObjectDB.instance.GetItemPrefab("SoulCrystalEmpty");
            if (crystalPrefab == null) return;
            
            ItemDrop itemDrop = crystalPrefab.GetComponent<ItemDrop>();
            if (itemDrop == null) return;
            
            // The configured price is raised to at least 1, so 0 or -5 becomes 1. If the config
            // entry itself is null, the price is 999.
            int desiredPrice = SoulExtractionSystem.SoulCrystalTraderPrice != null ? Mathf.Max(1, SoulExtractionSystem.SoulCrystalTraderPrice.Value) : 999;
            
            // Entries are matched by reference to the crystal's ItemDrop component. If the crystal
            // is already listed, only its price is overwritten and the method returns, so repeated
            // calls never add a second crystal entry.
            for (int i = 0; i < __result.Count; i++)
            {
                if (__result[i] != null && __result[i].m_prefab == itemDrop)
                {
                    __result[i].m_price = desiredPrice;
                    return;
                }
            }
            
            // Builds a fresh entry that sells one crystal at the chosen price. Its display name is
            // a localization token rather than the prefab's own name.
            var tradeItem = new Trader.TradeItem
            {
                m_prefab = itemDrop,
                m_stack = 1,
                m_price = desiredPrice,
                m_requiredGlobalKey = "",
                m_name = "$wa_item_soul_crystal_empty",
                m_tooltip = "",
                m_buyKey = "",
                m_incrementKey = "",
                m_incrementAmount = 1,
                m_buyPlayerEffects = new EffectList()
            };
            
            __result.Add(tradeItem);
        }
    }

    /// <summary>
    /// Prefix on using an item: empty soul crystals are intercepted, and every other item falls
    /// through to the game's normal handling by returning true.
    /// </summary>
    [HarmonyPatch(typeof(Player), "ConsumeItem", new Type[] { typeof(Inventory), typeof(ItemDrop.ItemData), typeof(bool) })]
    public static class Patch_Player_ConsumeItem_SoulCrystal
    {
        public static bool Prefix(Player __instance, Inventory inventory, ItemDrop.ItemData item, ref bool __result)
        {
            if (!WeaponAttributesPlugin.IsActive || __instance == null || item == null) return true;
            
            // Returning false skips the original method, so the empty crystal stays in the
            // inventory and __result reports that nothing was consumed. The extraction window
            // opens only for the local player, while the skip applies to any player.
            if (SoulExtractionSystem.IsEmptySoulCrystal(item))
            {
                if (__instance == Player.m_localPlayer)
                {
                    SoulExtractionUI.OpenForPlayer(__instance);
                }
                
                __result = false;
                return false;
            }
            
            return true;
        }
    }

    /// <summary>
    /// Replaces only the tooltip heading (m_topic) for filled crystals. Item data such as the boss
    /// key and level are read back from the crystal itself.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGrid), "CreateItemTooltip", new Type[] { typeof(ItemDrop.ItemData), typeof(UITooltip) })]
    public static class Patch_InventoryGrid_CreateItemTooltip_SoulCrystal
    {
        public static void Postfix(ItemDrop.ItemData item, UITooltip tooltip)
        {
            if (!WeaponAttributesPlugin.IsActive || item == null || tooltip == null) return;
            
            if (SoulExtractionSystem.IsFilledSoulCrystal(item))
            {
                string bossKey = SoulExtractionSystem.GetFilledCrystalBossKey(item);
                int level = SoulExtractionSystem.GetFilledCrystalLevel(item);
                tooltip.m_topic = SoulExtractionSystem.GetFilledCrystalDisplayName(bossKey, level, true);
            }
        }
    }
    
    /// <summary>
    /// Overrides the world hover name of a dropped filled crystal with the same boss- and
    /// level-specific name used in tooltips.
    /// </summary>
    [HarmonyPatch(typeof(ItemDrop), "GetHoverName", new Type[] { })]
    public static class Patch_ItemDrop_GetHoverName_SoulCrystal
    {
        public static void Postfix(ItemDrop __instance, ref string __result)
        {
            if (!WeaponAttributesPlugin.IsActive || __instance == null || __instance.m_itemData == null) return;
            
            if (SoulExtractionSystem.IsFilledSoulCrystal(__instance.m_itemData))
            {
                string bossKey = SoulExtractionSystem.GetFilledCrystalBossKey(__instance.m_itemData);
                int level = SoulExtractionSystem.GetFilledCrystalLevel(__instance.m_itemData);
                __result = SoulExtractionSystem.GetFilledCrystalDisplayName(bossKey, level, true);
            }
        }
    }

    [HarmonyPatch(typeof(ItemDrop), "GetHoverText", new Type[] { })]
    public static class Patch_ItemDrop_GetHoverText_SoulCrystal
    {
        public static void Postfix(ItemDrop __instance, ref string __result)
        {
            if (!WeaponAttributesPlugin.IsActive || __instance == null || __instance.m_itemData == null) return;
            
            if (SoulExtractionSystem.IsFilledSoulCrystal(__instance.m_itemData))
            {
                // Unlike the hover name, the hover text contains other lines too. Only the
                // localized generic filled-crystal name inside it is swapped for the specific
                // name, and the rest of the text is kept.
                string genericFilledName = Localization.instance.Localize("$wa_item_soul_crystal_filled");
                string bossKey = SoulExtractionSystem.GetFilledCrystalBossKey(__instance.m_itemData);
                int level = SoulExtractionSystem.GetFilledCrystalLevel(__instance.m_itemData);
                string customName = SoulExtractionSystem.GetFilledCrystalDisplayName(bossKey, level, true);
                
                // String.Replace throws on an empty search string, so both the existing text and
                // the generic name must be non-empty before replacing.
                if (!string.IsNullOrEmpty(__result) && !string.IsNullOrEmpty(genericFilledName))
                {
                    __result = __result.Replace(genericFilledName, customName);
                }
            }
        }
    }
    /// <summary>
    /// State and logic for the soul cauldron crafting panel. The crystals are listed as Recipe
    /// objects so the stock InventoryGui row and selection code can draw them.
    /// </summary>
    public static class SoulCauldronGuiHelper
    {
        // Recipe objektok létrehozása / gyorsítótárazása bossonként és szintenként
        private static readonly System.Collections.Generic.Dictionary<string, Recipe> s_cauldronRecipes = new System.Collections.Generic.Dictionary<string, Recipe>();

        /// <summary>
        /// Resolved by reflection on the first PopulateCauldronRecipeList call and reused after
        /// that. While it stays null, no rows can be added.
        /// </summary>
        private static MethodInfo s_addRecipeToListMethod;

        public static bool IsCauldronRecipe(Recipe recipe)
        {
            // Cauldron recipes are recognized only by their name prefix, which
            // GetOrCreateCauldronRecipe writes and ParseCauldronRecipe reads back.
            return recipe != null && recipe.name != null && recipe.name.StartsWith("Recipe_SoulCauldron_");
        }

        public static Recipe GetOrCreateCauldronRecipe(string bossKey, int level, CraftingStation station)
        {
            // The level is clamped to 1–5 before it goes into the key. For example, boss key
            // "eikthyr" with level 7 gives "eikthyr__lvl5", so out-of-range levels share the
            // level-5 recipe.
            string recipeKey = $"{bossKey}__lvl{Mathf.Clamp(level, 1, 5)}";
            if (s_cauldronRecipes.TryGetValue(recipeKey, out Recipe recipe) && recipe != null)
            {
                // A cached recipe is reused, but its station is reassigned on every call so it
                // always points at the station currently in use.
                recipe.m_craftingStation = station;
                return recipe;
            }
            // Here ObjectDB is checked before Jotunn's PrefabManager, the reverse of the trader
            // patch order. If neither yields the filled crystal with an ItemDrop, null is returned
            // and callers skip that row.
            GameObject filledPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab("SoulCrystalFilled") : null;
            if (filledPrefab == null)
            {
                filledPrefab = PrefabManager.Instance.GetPrefab("SoulCrystalFilled");
            }
            if (filledPrefab == null) return null;
            ItemDrop filledDrop = filledPrefab.GetComponent<ItemDrop>();
            if (filledDrop == null) return null;
            // Creates a runtime recipe with no resource requirements that produces one filled
            // crystal at station level 1. Its name embeds the cache key so the boss and level can
            // be parsed back out later.
            recipe = UnityEngine.ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_SoulCauldron_" + recipeKey;
            recipe.m_item = filledDrop;
            recipe.m_amount = 1;
            recipe.m_enabled = true;
            recipe.m_craftingStation = station;
            recipe.m_minStationLevel = 1;
            recipe.m_resources = new Piece.Requirement[0];
            s_cauldronRecipes[recipeKey] = recipe;
            return recipe;
        }

        /// <summary>
        /// Recovers the boss key and level from a recipe name. It falls back to "eikthyr" and level
        /// 1 when the recipe is not a cauldron recipe or the name has no "__lvl" marker after a
        /// non-empty boss part.
        /// </summary>
        public static void ParseCauldronRecipe(Recipe recipe, out string bossKey, out int level)
        {
            bossKey = "eikthyr";
            level = 1;
            if (!IsCauldronRecipe(recipe)) return;
            string suffix = recipe.name.Substring("Recipe_SoulCauldron_".Length);
            // For example, "Recipe_SoulCauldron_eikthyr__lvl3" leaves the suffix "eikthyr__lvl3".
            // The marker is found at index 7, which gives the boss "eikthyr" and the text "3" for
            // level 3. LastIndexOf splits at the final marker, and a level that fails to parse
            // stays 1.
            int lvlIndex = suffix.LastIndexOf("__lvl");
            if (lvlIndex > 0)
            {
                bossKey = suffix.Substring(0, lvlIndex).ToLower();
                if (int.TryParse(suffix.Substring(lvlIndex + 5), out int lv))
                {
                    level = Mathf.Clamp(lv, 1, 5);
                }
            }
        }

        /// <summary>
        /// Non-public InventoryGui fields are looked up once when the type is first used. Either
        /// may be null, and every use checks for that.
        /// </summary>
        private static System.Reflection.FieldInfo s_availableRecipesField = typeof(InventoryGui).GetField("m_availableRecipes", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static System.Reflection.FieldInfo s_recipeListBaseSizeField = typeof(InventoryGui).GetField("m_recipeListBaseSize", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>
        /// Fills the recipe list with cauldron rows: one craftable row per filled crystal carried,
        /// then greyed placeholder rows for each unlocked boss level the player does not hold.
        /// Finally it resizes the scroll area to fit.
        /// </summary>
        public static void PopulateCauldronRecipeList(InventoryGui gui, Player player, CraftingStation station)
        {
            // Switches the station icon to the cauldron icon, hides the upgrade tab and relabels
            // the craft button before any rows are added. These changes happen even if
            // AddRecipeToList cannot be found later.
            if (SoulExtractionSystem.s_soulCauldronIcon != null)
            {
                station.m_icon = SoulExtractionSystem.s_soulCauldronIcon;
                if (gui.m_craftingStationIcon != null) gui.m_craftingStationIcon.sprite = SoulExtractionSystem.s_soulCauldronIcon;
            }
            if (gui.m_tabCraft != null && !gui.InCraftTab())
            {
                gui.m_tabCraft.interactable = false;
                if (gui.m_tabUpgrade != null) gui.m_tabUpgrade.interactable = true;
            }
            if (gui.m_tabUpgrade != null)
            {
                gui.m_tabUpgrade.gameObject.SetActive(false);
            }
            if (gui.m_craftButton != null)
            {
                var buttonText = gui.m_craftButton.GetComponentInChildren<TMPro.TMP_Text>();
                if (buttonText != null) buttonText.text = WeaponAttributesLocalization.Loc("$wa_cauldron_btn_extract");
            }
            if (s_addRecipeToListMethod == null)
            {
                s_addRecipeToListMethod = typeof(InventoryGui).GetMethod("AddRecipeToList", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            }
            if (s_addRecipeToListMethod == null) return;
            Inventory inventory = player.GetInventory();
            List<ItemDrop.ItemData> allItems = inventory.GetAllItems();
            // Records "boss__level" pairs that already have a crystal row so the placeholder pass
            // can skip them. Matching ignores case, so differently cased boss keys count as the
            // same pair.
            HashSet<string> added = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            bool any = false;
            // Each filled crystal gets its own craftable row tied to that exact item, so two
            // crystals of the same boss and level produce two rows sharing one Recipe object.
            for (int i = 0; i < allItems.Count; i++)
            {
                ItemDrop.ItemData d = allItems[i];
                if (!SoulExtractionSystem.IsFilledSoulCrystal(d)) continue;
                string bk = SoulExtractionSystem.GetFilledCrystalBossKey(d);
                int lv = SoulExtractionSystem.GetFilledCrystalLevel(d);
                Recipe cr = GetOrCreateCauldronRecipe(bk, lv, station);
                if (cr == null) continue;
                added.Add($"{bk}__{lv}");
                // The list count is captured before AddRecipeToList so DecorateCauldronRow can
                // locate the row that call just appended. It is -1 when the field cannot be read.
                IList availList = s_availableRecipesField != null ? s_availableRecipesField.GetValue(gui) as IList : null;
                int prevAvailCount = availList != null ? availList.Count : -1;
                s_addRecipeToListMethod.Invoke(gui, new object[] { player, cr, d, true });
                DecorateCauldronRow(gui, prevAvailCount, bk, lv, true);
                any = true;
            }
            // Placeholder pass: bosses are visited in OrderedBossKeys order, skipping any without
            // a trophy mapping or not unlocked for this player. Each remaining boss gets levels
            // 1–5 in order, with no item attached and crafting disabled.
            for (int bi = 0; bi < WeaponAttributesPlugin.OrderedBossKeys.Length; bi++)
            {
                string bk = WeaponAttributesPlugin.OrderedBossKeys[bi];
                if (!WeaponAttributesPlugin.BossKeyToTrophyPrefab.TryGetValue(bk, out string _)) continue;
                if (!WeaponAttributesPlugin.IsBossUnlockedForEnchanting(player, inventory, bk, WeaponAttributesPlugin.BossKeyToTrophyPrefab[bk])) continue;
                for (int lv = 1; lv <= 5; lv++)
                {
                    string k = $"{bk}__{lv}";
                    if (added.Contains(k)) continue;
                    Recipe cr = GetOrCreateCauldronRecipe(bk, lv, station);
                    if (cr == null) continue;
                    IList availList = s_availableRecipesField != null ? s_availableRecipesField.GetValue(gui) as IList : null;
                    int prevAvailCount = availList != null ? availList.Count : -1;
                    s_addRecipeToListMethod.Invoke(gui, new object[] { player, cr, null, false });
                    DecorateCauldronRow(gui, prevAvailCount, bk, lv, false);
                    any = true;
                }
            }
            // The list height is the larger of the base size and rows × row spacing. For example,
            // 12 rows at a spacing of 32 give 384, which is used unless the base size is larger.
            // Nothing is resized when no cauldron row was added.
            if (any && gui.m_recipeListRoot != null && s_availableRecipesField != null)
            {
                IList availListFinal = s_availableRecipesField.GetValue(gui) as IList;
                if (availListFinal != null)
                {
                    float baseSz = s_recipeListBaseSizeField != null ? (float)s_recipeListBaseSizeField.GetValue(gui) : 0f;
                    float rowsHeight = availListFinal.Count * gui.m_recipeListSpace;
                    float listSize = Mathf.Max(baseSz, rowsHeight);
                    gui.m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, listSize);
                }
            }
        }

        /// <summary>
        /// Restyles the row that AddRecipeToList just appended, which it finds from the count taken
        /// before the add. Craftable rows show the full name in white with a boss-coloured Roman
        /// numeral, and placeholders are greyed out.
        /// </summary>
        private static void DecorateCauldronRow(InventoryGui gui, int prevAvailCount, string bossKey, int lv, bool canCraft)
        {
            Transform newRow = Patch_InventoryGui_UpdateRecipeList.GetNewlyAddedRowTransform(gui, prevAvailCount);
            if (newRow == null) return;
            
            Transform itemIcon = newRow.Find("icon");
            if (itemIcon != null)
            {
                if (!canCraft)
                {
                    // Ha nem craftolható (nincs itemben), láthatatlanná tesszük a listaelem ikonját
                    var img = itemIcon.GetComponent<UnityEngine.UI.Image>();
                    // Setting alpha to 0 makes the icon invisible while it keeps its place in the
                    // layout.
                    if (img != null) img.color = new Color(1f, 0f, 1f, 0f);
                }
            }
            
            Transform nameTr = newRow.Find("name");
            if (nameTr != null)
            {
                var tmp = nameTr.GetComponent<TMPro.TMP_Text>();
                if (tmp != null)
                {
                    if (canCraft)
                    {
                        tmp.color = UnityEngine.Color.white;
                        tmp.text = SoulExtractionSystem.GetFilledCrystalDisplayName(bossKey, lv, true);
                    }
                    else
                    {
                        // Placeholders use the name variant built with false, wrapped in a grey
                        // rich-text tag on top of the grey vertex colour.
                        tmp.color = new UnityEngine.Color(0.5f, 0.5f, 0.5f, 0.9f); // Szürke nyers szöveg
                        string rawCustomName = SoulExtractionSystem.GetFilledCrystalDisplayName(bossKey, lv, false);
                        tmp.text = $"<color=#808080>{rawCustomName}</color>";
                    }
                }
            }
            
            // Reuses the quality label to show the level as a Roman numeral. Wrapping is turned
            // off and overflow allowed so the numeral stays on one line in the narrow slot.
            Transform qualityTextTr = newRow.Find("QualityLevel");
            if (qualityTextTr != null)
            {
                var qTmp = qualityTextTr.GetComponent<TMPro.TMP_Text>();
                if (qTmp != null)
                {
                    qTmp.gameObject.SetActive(true);
                    qTmp.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
                    qTmp.overflowMode = TMPro.TextOverflowModes.Overflow;
                    
                    string bossHex = canCraft ? SoulExtractionSystem.GetReadableBossColorHex(bossKey) : "#787878";
                    qTmp.color = canCraft ? UnityEngine.Color.white : new UnityEngine.Color(0.55f, 0.55f, 0.55f, 0.88f);
                    qTmp.text = $"<color={bossHex}>{SoulExtractionSystem.ToRoman(lv)}</color>";
                }
            }
        }

        /// <summary>
        /// Fills the detail pane for the selected row. The boss and level come from the attached
        /// crystal when it is a filled one, and otherwise from the recipe name, which covers the
        /// placeholder rows with no item.
        /// </summary>
        public static void RenderCauldronSelectedRecipe(InventoryGui gui, Player player, Recipe recipe, ItemDrop.ItemData crystalItem)
        {
            string bossKey, customName;
            int level;
            
            if (crystalItem != null && SoulExtractionSystem.IsFilledSoulCrystal(crystalItem))
            {
                bossKey = SoulExtractionSystem.GetFilledCrystalBossKey(crystalItem);
                level = SoulExtractionSystem.GetFilledCrystalLevel(crystalItem);
            }
            else
            {
                ParseCauldronRecipe(recipe, out bossKey, out level);
            }
            customName = SoulExtractionSystem.GetFilledCrystalDisplayName(bossKey, level, true);
            
            if (gui.m_recipeName != null)
            {
                gui.m_recipeName.text = string.Format(WeaponAttributesLocalization.Loc("$wa_cauldron_recipe_title"), customName);
            }
            if (gui.m_minStationLevelIcon != null) gui.m_minStationLevelIcon.gameObject.SetActive(false);
            if (gui.m_itemCraftType != null)
            {
                gui.m_itemCraftType.gameObject.SetActive(true);
                gui.m_itemCraftType.text = WeaponAttributesLocalization.Loc("$wa_cauldron_craft_type");
            }

            // These yield figures mirror the ones ExecuteCauldronExtraction uses, so the
            // description matches what extraction hands out.
            int retMobs = SoulExtractionSystem.GetReturnedMobTrophyCount(level);
            float retProcPct = SoulExtractionSystem.GetBossReturnChancePercent();
            string mobTrophyPrefab = WeaponAttributesPlugin.GetMobTrophyPrefab(bossKey);
            WeaponAttributesPlugin.BossKeyToTrophyPrefab.TryGetValue(bossKey, out string bossGlobalPrefab);
            string mobNm = SoulExtractionSystem.GetLocalizedItemPrefabName(mobTrophyPrefab, mobTrophyPrefab ?? "");
            string bossNm = SoulExtractionSystem.GetLocalizedItemPrefabName(bossGlobalPrefab, Patch_InventoryGui_UpdateRecipeList.GetShortBossLabel(bossKey));
            if (gui.m_recipeDecription != null)
            {
                System.Text.StringBuilder descCauldron = new System.Text.StringBuilder();
                descCauldron.Append(WeaponAttributesLocalization.Loc("$wa_cauldron_desc_intro"));
                descCauldron.Append("\n\n<color=#FFD700>" + WeaponAttributesLocalization.Loc("$wa_cauldron_yield_header") + "</color>\n");
                // The mob return percentage shown falls back to 50 when its config entry is null.
                // It only feeds the text here; the trophy count itself comes from
                // GetReturnedMobTrophyCount.
                descCauldron.Append("• " + string.Format(WeaponAttributesLocalization.Loc("$wa_crystal_tooltip_mob_return"), retMobs, mobNm, Mathf.RoundToInt(SoulExtractionSystem.SoulCauldronMobReturnPercent != null ? SoulExtractionSystem.SoulCauldronMobReturnPercent.Value : 50f)));
                descCauldron.Append("\n• " + string.Format(WeaponAttributesLocalization.Loc("$wa_crystal_tooltip_boss_chance"), bossNm, Mathf.RoundToInt(retProcPct)));
                gui.m_recipeDecription.text = descCauldron.ToString();
            }
            // Checks that the selected crystal is still in the inventory, since it may have been
            // removed after the list was built. This flag drives the requirement icon, the
            // blinking amount and whether the button can be pressed.
            bool hasCrystalItem = crystalItem != null && player.GetInventory().ContainsItem(crystalItem);
            if (gui.m_recipeRequirementList != null && gui.m_recipeRequirementList.Length > 0)
            {
                // Only the first requirement slot is used, set up to show one unit of the recipe
                // output, the filled crystal. All later slots are hidden in the loop below.
                GameObject reqObj = gui.m_recipeRequirementList[0];
                reqObj.SetActive(true);
                Piece.Requirement req = new Piece.Requirement();
                req.m_amount = 1;
                req.m_resItem = recipe.m_item;
                InventoryGui.SetupRequirement(reqObj.transform, req, player, false, 1, 1);
                
                // Ikon elrejtése, ha nincs több kristályod
                Transform iconTr = reqObj.transform.Find("res_icon");
                if (iconTr != null)
                {
                    var img = iconTr.GetComponent<UnityEngine.UI.Image>();
                    if (img != null) img.color = hasCrystalItem ? UnityEngine.Color.white : new Color(1f, 0f, 1f, 0f);
                }
                
                Transform resAmountTr = reqObj.transform.Find("res_amount");
                if (resAmountTr != null)
                {
                    var tmp = resAmountTr.GetComponent<TMPro.TMP_Text>();
                    if (tmp != null)
                    {
                        tmp.text = "1";
                        // When the crystal is missing, the "1" alternates between red and white
                        // with the sign of sin(Time.time × 10), flipping about every 0.31 seconds
                        // whenever the pane is redrawn.
                        tmp.color = hasCrystalItem ? UnityEngine.Color.white : ((Mathf.Sin(Time.time * 10f) > 0) ? UnityEngine.Color.red : UnityEngine.Color.white);
                    }
                }
                Transform resNameTr = reqObj.transform.Find("res_name");
                if (resNameTr != null)
                {
                    var tmp = resNameTr.GetComponent<TMPro.TMP_Text>();
                    if (tmp != null)
                    {
                        tmp.text = SoulExtractionSystem.GetFilledCrystalDisplayName(bossKey, level, false);
                    }
                }
                for (int r = 1; r < gui.m_recipeRequirementList.Length; r++)
                {
                    InventoryGui.HideRequirement(gui.m_recipeRequirementList[r].transform);
                }
            }
            if (gui.m_craftButton != null)
            {
                gui.m_craftButton.interactable = hasCrystalItem;
                var buttonText = gui.m_craftButton.GetComponentInChildren<TMPro.TMP_Text>();
                if (buttonText != null) buttonText.text = WeaponAttributesLocalization.Loc("$wa_cauldron_btn_extract");
                
                // The button tooltip is cleared and hidden when extraction is possible, and shows
                // the game's missing-requirement message otherwise.
                UITooltip btnTip = gui.m_craftButton.GetComponent<UITooltip>();
                if (btnTip != null)
                {
                    if (hasCrystalItem)
                    {
                        btnTip.m_text = "";
                        UITooltip.HideTooltip();
                    }
                    else
                    {
                        btnTip.m_text = Localization.instance.Localize("$msg_missingrequirement");
                    }
                }
            }
        }

        /// <summary>
        /// Consumes one filled crystal and pays out trophies. It prefers the selected crystal when
        /// that is still present and filled, and otherwise takes the first filled crystal in the
        /// inventory whose boss (ignoring case) and level match the recipe.
        /// </summary>
        public static void ExecuteCauldronExtraction(Player player, Recipe recipe, ItemDrop.ItemData selectedCrystal)
        {
            if (player == null) return;
            Inventory inventory = player.GetInventory();
            if (inventory == null) return;
            
            ItemDrop.ItemData targetItem = selectedCrystal;
            ParseCauldronRecipe(recipe, out string bossKey, out int level);
            if (targetItem == null || !inventory.ContainsItem(targetItem) || !SoulExtractionSystem.IsFilledSoulCrystal(targetItem))
            {
                targetItem = null;

                List<ItemDrop.ItemData> allItems = inventory.GetAllItems();
                for (int i = 0; i < allItems.Count; i++)
                {
                    ItemDrop.ItemData d = allItems[i];
                    if (!SoulExtractionSystem.IsFilledSoulCrystal(d)) continue;
                    if (string.Equals(SoulExtractionSystem.GetFilledCrystalBossKey(d), bossKey, StringComparison.OrdinalIgnoreCase) && SoulExtractionSystem.GetFilledCrystalLevel(d) == level)
                    {
                        targetItem = d;
                        break;
                    }
                }
            }

            // With no usable crystal, nothing is removed, no rewards are given and no message is
            // shown.
            if (targetItem == null) return;
            
            // Rewards follow the crystal actually consumed, not the recipe. This matters when the
            // selected crystal is used directly and its boss or level differs from what the recipe
            // name encodes.
            string finalBossKey = SoulExtractionSystem.GetFilledCrystalBossKey(targetItem);
            int finalLevel = SoulExtractionSystem.GetFilledCrystalLevel(targetItem);
            
            // The crystal is removed before any rewards are granted, and the nearest cauldron's
            // stirring is boosted from the player's position.
            inventory.RemoveOneItem(targetItem);
            SoulCauldronLadleAnimator.BoostNearestCauldronStir(player.transform.position);

            int returnedMobTrophies = SoulExtractionSystem.GetReturnedMobTrophyCount(finalLevel);
            string targetMobPrefab = WeaponAttributesPlugin.GetMobTrophyPrefab(finalBossKey);
            // Mob trophies are given only when a mob trophy prefab exists for the boss and the
            // level yields at least one.
            if (!string.IsNullOrEmpty(targetMobPrefab) && returnedMobTrophies > 0)
            {
                SoulExtractionSystem.GiveOrDropItems(player, targetMobPrefab, returnedMobTrophies);
            }

            float returnChance = SoulExtractionSystem.GetBossReturnChancePercent();
            string targetBossPrefab = null;
            WeaponAttributesPlugin.BossKeyToTrophyPrefab.TryGetValue(finalBossKey, out targetBossPrefab);

            // Rolls a float in 0–100 against the percentage, so a chance of 25 succeeds about a
            // quarter of the time and 0 never succeeds. No roll happens when the boss has no
            // trophy prefab.
            bool wonBossTrophy = !string.IsNullOrEmpty(targetBossPrefab) && UnityEngine.Random.Range(0f, 100f) < returnChance;
            if (wonBossTrophy)
            {
                SoulExtractionSystem.GiveOrDropItems(player, targetBossPrefab, 1);
            }

            string mobNm = SoulExtractionSystem.GetLocalizedItemPrefabName(targetMobPrefab, targetMobPrefab ?? "");
            string bossNm = SoulExtractionSystem.GetLocalizedItemPrefabName(targetBossPrefab, Patch_InventoryGui_UpdateRecipeList.GetShortBossLabel(finalBossKey));

            // Shows one centre-screen message, worded for a won boss trophy or for mob trophies
            // only. The mob count is included even when it was 0 and nothing was given.
            if (wonBossTrophy)
            {
                player.Message(MessageHud.MessageType.Center, string.Format(WeaponAttributesLocalization.Loc("$wa_msg_cauldron_won_boss"), bossNm, returnedMobTrophies, mobNm));
            }
            else
            {
                player.Message(MessageHud.MessageType.Center, string.Format(WeaponAttributesLocalization.Loc("$wa_msg_cauldron_mob_only"), returnedMobTrophies, mobNm));
            }
        }
    }
}
