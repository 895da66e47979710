/*
 * Adds enchant rows to the inventory crafting GUI's recipe list whenever that list is rebuilt at
 * an enchanting table: first enchants for each unenchanted weapon and unlocked boss in the craft
 * tab, and the next level for each enchanted weapon in the upgrade tab. Postfix sorts inventory
 * weapons by enchant level and builds or reuses cached Recipe objects through
 * GetOrCreateEnchantRecipe. It passes each one to the GUI's own AddRecipeToList by reflection,
 * then restyles the row just added with DecorateLastAddedRecipeRow. Recipe names encode weapon
 * prefab, boss and level, and the Get...FromRecipe helpers parse them back. Soul cauldron and
 * upgrader stations are handed to other systems first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace WeaponAttributesMod
{
    /// <summary>
    /// Harmony applies Postfix after InventoryGui.UpdateRecipeList, so the base list is already
    /// built when enchant rows are appended.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
    public static class Patch_InventoryGui_UpdateRecipeList
    {
        /// <summary>
        /// Every synthetic recipe name starts with this prefix; IsOurRecipe and the parsers below
        /// reject any name without it.
        /// </summary>
        public const string RECIPE_PREFIX = "Recipe_Enchant_";
        /// <summary>
        /// Resolved lazily on the first enchanting-table refresh and reused afterwards; it stays
        /// null if the GUI has no AddRecipeToList, and Postfix then adds nothing.
        /// </summary>
        private static MethodInfo m_addRecipeToListMethod;
        /// <summary>
        /// Cache of synthetic recipes keyed by the name without RECIPE_PREFIX, so repeated list
        /// refreshes reuse one Recipe per weapon prefab, boss and level; nothing in this file
        /// removes entries.
        /// </summary>
        public static Dictionary<string, Recipe> m_weaponEnchantRecipes = new Dictionary<string, Recipe>();

        /// <summary>
        /// Maps a boss key to its localized short label for the level-1 row suffix. Matching
        /// ignores surrounding spaces and case, so " Moder " still matches; an unknown key is
        /// returned unchanged, untrimmed, and null or empty gives an empty string.
        /// </summary>
        public static string GetShortBossLabel(string bossKey)
        {
            if (string.IsNullOrEmpty(bossKey))
            {
                return "";
            }

            switch (bossKey.Trim().ToLower())
            {
                case "eikthyr":
                    return WeaponAttributesLocalization.Loc("$wa_boss_short_eikthyr");
                case "elder":
                    return WeaponAttributesLocalization.Loc("$wa_boss_short_elder");
                case "bonemass":
                    return WeaponAttributesLocalization.Loc("$wa_boss_short_bonemass");
                case "moder":
                    return WeaponAttributesLocalization.Loc("$wa_boss_short_moder");
                case "yagluth":
                    return WeaponAttributesLocalization.Loc("$wa_boss_short_yagluth");
                case "queen":
                    return WeaponAttributesLocalization.Loc("$wa_boss_short_queen");
                case "fader":
                    return WeaponAttributesLocalization.Loc("$wa_boss_short_fader");
                default:
                    return bossKey;
            }
        }

        /// <summary>
        /// Finds the UI row for the recipe that was just added. It first checks the GUI's
        /// available-recipes list by reflection: if that list did not grow past prevAvailCount, it
        /// returns null so an old row is never restyled. Otherwise it reads InterfaceElement from
        /// the last entry. If the field is missing or the entry has no usable GameObject, it falls
        /// back to the last child of m_recipeListRoot.
        /// </summary>
        internal static Transform GetNewlyAddedRowTransform(InventoryGui gui, int prevAvailCount)
        {
            if (gui == null)
            {
                return null;
            }

            // Используем рефлексию для получения m_availableRecipes (elementData)
            if (m_availableRecipesField != null)
            {
                object availRecipesObj = m_availableRecipesField.GetValue(gui);
                IList elementData = availRecipesObj as IList;
                if (elementData != null)
                {
                    // With prevAvailCount of 3 and a count still at 3, AddRecipeToList added
                    // nothing, so there is no new row.
                    if (elementData.Count <= prevAvailCount || elementData.Count == 0)
                    {
                        return null;
                    }

                    object newItemObj = elementData[elementData.Count - 1];
                    if (newItemObj != null)
                    {
                        Type itemType = newItemObj.GetType();
                        PropertyInfo propInfo = itemType.GetProperty("InterfaceElement");
                        if (propInfo != null)
                        {
                            object rowObj = propInfo.GetValue(newItemObj, null);
                            GameObject go = rowObj as GameObject;
                            if (go != null)
                            {
                                return go.transform;
                            }
                        }
                    }
                }
            }

            if (gui.m_recipeListRoot != null && gui.m_recipeListRoot.childCount > 0)
            {
                return gui.m_recipeListRoot.GetChild(gui.m_recipeListRoot.childCount - 1);
            }

            return null;
        }

        /// <summary>
        /// Restyles a freshly added enchant row: tints the name with the boss colour and appends
        /// either a short boss label (first enchant) or the target level, and turns the
        /// QualityLevel text into a badge showing quality plus current enchant level. Rows that
        /// cannot be crafted are greyed out. Does nothing if no new row can be found.
        /// </summary>
        private static void DecorateLastAddedRecipeRow(
            InventoryGui gui,
            int prevAvailCount,
            ItemDrop.ItemData weapon,
            string bossKey,
            int currentEnchantLevel,
            int targetLevel,
            bool canCraft)
        {
            if (gui == null || gui.m_recipeListRoot == null || weapon == null || weapon.m_shared == null)
            {
                return;
            }

            Transform newest = GetNewlyAddedRowTransform(gui, prevAvailCount);
            if (newest == null)
            {
                return;
            }

            string origName = Localization.instance.Localize(weapon.m_shared.m_name);
            // A boss with no configured colour falls back to a fixed default hex so the rich-text
            // tag is never empty.
            string bossColorHex = WeaponAttributesPlugin.GetBossEnchantColor(bossKey, null);
            if (string.IsNullOrEmpty(bossColorHex))
            {
                bossColorHex = "#FFD700";
            }
            // Name text uses enchantHex, which overrides two bosses, while the level badge below
            // keeps bossColorHex.
            string enchantHex = bossColorHex;
            if (string.Equals(bossKey, "elder", StringComparison.OrdinalIgnoreCase))
            {
                enchantHex = "#A8B2A8";
            }
            else if (string.Equals(bossKey, "fader", StringComparison.OrdinalIgnoreCase))
            {
                enchantHex = "#D87A38";
            }
            string labelColorHex = canCraft ? enchantHex : "#787878";
            Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.9f);

            Transform iconTransform = newest.Find("icon");
            RectTransform iconRect = iconTransform as RectTransform;
            // Uncraftable rows hide the item icon by setting its alpha to zero; craftable rows
            // keep the icon untouched.
            if (iconTransform != null && !canCraft)
            {
                Image iconImg = iconTransform.GetComponent<Image>();
                if (iconImg != null)
                {
                    iconImg.color = new Color(1f, 0f, 1f, 0f);
                }
            }

            Transform nameTransform = newest.Find("name");
            if (nameTransform != null)
            {
                TMP_Text nameText = nameTransform.GetComponent<TMP_Text>();
                if (nameText != null)
                {
                    nameText.color = canCraft ? Color.white : disabledColor;

                    // Uncraftable rows grey the base name with both the text colour and a
                    // rich-text colour tag, and the suffix uses the grey labelColorHex.
                    string displayBase = canCraft ? origName : $"<color=#808080>{origName}</color>";
                    // targetLevel 1 is a first enchant, so the row names the boss, e.g. "Sword
                    // [short label]"; targetLevel 3 shows "Sword (+3)" instead.
                    if (targetLevel <= 1)
                    {
                        string shortLabel = GetShortBossLabel(bossKey);
                        nameText.text = $"{displayBase} <color={labelColorHex}>[{shortLabel}]</color>";
                    }
                    else
                    {
                        nameText.text = $"{displayBase} <color={labelColorHex}>(+{targetLevel})</color>";
                    }
                }
            }

            Transform qualityTransform = newest.Find("QualityLevel");
            if (qualityTransform != null)
            {
                TMP_Text qText = qualityTransform.GetComponent<TMP_Text>();
                if (qText != null)
                {
                    // The quality text is forced visible and unwrapped so the combined text such
                    // as "2+1" fits on one line.
                    qText.gameObject.SetActive(true);
                    qText.textWrappingMode = TextWrappingModes.NoWrap;
                    qText.overflowMode = TextOverflowModes.Overflow;
                    if (!canCraft)
                    {
                        qText.color = new Color(0.55f, 0.55f, 0.55f, 0.88f);
                    }

                    if (currentEnchantLevel > 0)
                    {
                        qText.enableAutoSizing = false;
                        // Shrinks the font to 78 percent but not below 11: 24 becomes round(18.72)
                        // = 19, while 12 becomes 9 and is lifted to 11.
                        qText.fontSize = Mathf.Max(11f, Mathf.Round(qText.fontSize * 0.78f));
                        qText.alignment = TextAlignmentOptions.TopRight;

                        RectTransform qualRect = qualityTransform as RectTransform;
                        if (qualRect != null && iconRect != null)
                        {
                            // Icon edges are taken in the row's local space: the icon's local
                            // position plus the right and top of its rect.
                            float iconRight = iconTransform.localPosition.x + iconRect.rect.xMax;
                            float iconTop = iconTransform.localPosition.y + iconRect.rect.yMax;
                            const float qualityBadgeWidth = 34f;
                            const float qualityBadgeHeight = 18f;
                            qualRect.anchorMin = new Vector2(0.5f, 0.5f);
                            qualRect.anchorMax = new Vector2(0.5f, 0.5f);
                            // With a top-right pivot placed one unit right of and two units above
                            // the icon's top-right corner, the 34 by 18 badge hangs over that
                            // corner instead of sitting in its usual slot.
                            qualRect.pivot = new Vector2(1f, 1f);
                            qualRect.sizeDelta = new Vector2(qualityBadgeWidth, qualityBadgeHeight);
                            qualityTransform.localPosition = new Vector3(
                                iconRight + 1f,
                                iconTop + 2f,
                                qualityTransform.localPosition.z);
                        }

                        RectTransform nameRect = nameTransform as RectTransform;
                        if (nameRect != null)
                        {
                            // Moving the name 4 units right and narrowing it by 4 keeps its right
                            // edge fixed while leaving room for the badge.
                            nameRect.anchoredPosition = nameRect.anchoredPosition + new Vector2(4f, 0f);
                            nameRect.sizeDelta = nameRect.sizeDelta - new Vector2(4f, 0f);
                        }

                        string levelColorHex = canCraft ? bossColorHex : "#787878";
                        // Quality 2 with enchant level 1 renders as "2" followed by a
                        // boss-coloured "+1".
                        qText.text = $"{weapon.m_quality}<color={levelColorHex}>+{currentEnchantLevel}</color>";
                    }
                    else
                    {
                        qText.text = weapon.m_quality.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// True only for recipes created by GetOrCreateEnchantRecipe, recognised by the name
        /// prefix.
        /// </summary>
        public static bool IsOurRecipe(Recipe recipe)
        {
            if (recipe == null)
            {
                return false;
            }
            return recipe.name != null && recipe.name.StartsWith(RECIPE_PREFIX);
        }

        /// <summary>
        /// Reads the number after the last "__lvl": "Recipe_Enchant_SwordIron__eikthyr__lvl3" gives
        /// 3. A missing marker, nothing after it, non-numeric text or a foreign recipe all give 1.
        /// </summary>
        public static int GetTargetLevelFromRecipe(Recipe recipe)
        {
            if (recipe == null || string.IsNullOrEmpty(recipe.name) || !recipe.name.StartsWith(RECIPE_PREFIX))
            {
                return 1;
            }

            int lvlIndex = recipe.name.LastIndexOf("__lvl");
            if (lvlIndex >= 0 && lvlIndex + 5 < recipe.name.Length)
            {
                string lvlStr = recipe.name.Substring(lvlIndex + 5);
                if (int.TryParse(lvlStr, out int lvl))
                {
                    return lvl;
                }
            }
            return 1;
        }

        /// <summary>
        /// Returns the second "__" segment of the name mapped through BossNameMap, or lowercased if
        /// unmapped. For "Recipe_Enchant_SwordIron__Foo__lvl2" the segment is "Foo". This relies on
        /// the weapon prefab name containing no "__", since otherwise a different segment lands in
        /// parts[1]. Returns null for foreign recipes or names without a second segment.
        /// </summary>
        public static string GetBossKeyFromRecipe(Recipe recipe)
        {
            if (recipe == null || string.IsNullOrEmpty(recipe.name) || !recipe.name.StartsWith(RECIPE_PREFIX))
            {
                return null;
            }

            string inner = recipe.name.Substring(RECIPE_PREFIX.Length);
            string[] parts = inner.Split(new string[] { "__" }, StringSplitOptions.None);
            if (parts.Length >= 2)
            {
                string bossPart = parts[1];
                if (WeaponAttributesPlugin.BossNameMap.TryGetValue(bossPart, out string bk))
                {
                    return bk;
                }
                return bossPart.ToLower();
            }
            return null;
        }

        /// <summary>
        /// Reads the same second segment, keeps it if it is already a BossEnchantMap key, otherwise
        /// maps it from boss key to trophy prefab, and returns null if neither lookup matches.
        /// </summary>
        public static string GetBossPrefabFromRecipe(Recipe recipe)
        {
            if (recipe == null || string.IsNullOrEmpty(recipe.name) || !recipe.name.StartsWith(RECIPE_PREFIX))
            {
                return null;
            }

            string inner = recipe.name.Substring(RECIPE_PREFIX.Length);
            string[] parts = inner.Split(new string[] { "__" }, StringSplitOptions.None);
            if (parts.Length >= 2)
            {
                string bossPart = parts[1];
                if (WeaponAttributesPlugin.BossEnchantMap.ContainsKey(bossPart))
                {
                    return bossPart;
                }
                if (WeaponAttributesPlugin.BossKeyToTrophyPrefab.TryGetValue(bossPart, out string bp))
                {
                    return bp;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the enchant recipe for one weapon, boss and target level, creating and caching
        /// it on first use. Returns null when the weapon is null, the boss key is empty, or no
        /// prefab with an ItemDrop can be found.
        /// </summary>
        private static Recipe GetOrCreateEnchantRecipe(ItemDrop.ItemData weapon, string bossKey, string bossPrefab, int targetLevel, CraftingStation station)
        {
            if (weapon == null || string.IsNullOrEmpty(bossKey))
            {
                return null;
            }

            // Items without a drop prefab are looked up in ObjectDB by the plugin's prefab name;
            // without ObjectDB the weapon is skipped.
            GameObject weaponPrefab = weapon.m_dropPrefab;
            if (weaponPrefab == null && ObjectDB.instance != null)
            {
                string weaponPrefabName = WeaponAttributesPlugin.GetWeaponPrefabName(weapon);
                if (!string.IsNullOrEmpty(weaponPrefabName))
                {
                    weaponPrefab = ObjectDB.instance.GetItemPrefab(weaponPrefabName);
                }
            }
            if (weaponPrefab == null)
            {
                return null;
            }

            string basePrefabName = weaponPrefab.name;
            // Level-1 recipes use the trophy prefab as the boss part when one is given, and higher
            // levels use the boss key. So "SwordIron" with boss key "elder" at level 2 becomes
            // "SwordIron__elder__lvl2".
            string bossIdentifier = targetLevel <= 1 && !string.IsNullOrEmpty(bossPrefab) ? bossPrefab : bossKey;
            string uniqueId = $"{basePrefabName}__{bossIdentifier}__lvl{targetLevel}";

            if (m_weaponEnchantRecipes.TryGetValue(uniqueId, out Recipe existing) && existing != null)
            {
                // A cached recipe still gets the current station and minimum level, because the
                // station object can differ between refreshes.
                existing.m_craftingStation = station;
                // Level is clamped to the station range 1 to 5: 0 becomes 1 and 7 becomes 5.
                existing.m_minStationLevel = Mathf.Clamp(targetLevel, 1, 5);
                return existing;
            }

            ItemDrop itemDrop = weaponPrefab.GetComponent<ItemDrop>();
            if (itemDrop == null)
            {
                return null;
            }

            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = RECIPE_PREFIX + uniqueId;
            recipe.m_item = itemDrop;
            recipe.m_amount = 1;
            recipe.m_enabled = true;
            recipe.m_craftingStation = station;
            recipe.m_minStationLevel = Mathf.Clamp(targetLevel, 1, 5);
            // The standard requirement list is empty; materials are checked separately in Postfix
            // through HasEnchantMaterialsInInventory.
            recipe.m_resources = new Piece.Requirement[0];

            m_weaponEnchantRecipes[uniqueId] = recipe;
            return recipe;
        }

        /// <summary>
        /// Runs after the GUI rebuilds its recipe list and appends enchant rows when the local
        /// player is at an enchanting table. Without a local player or a current station it returns
        /// at once.
        /// </summary>
        public static void Postfix(InventoryGui __instance, List<Recipe> recipes)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            CraftingStation station = player.GetCurrentCraftingStation();
            if (station == null)
            {
                return;
            }

            if (SoulExtractionSystem.IsSoulCauldronStation(station))
            {
                // The soul cauldron replaces the whole list, so the rows the original method
                // passed in are cleared before the cauldron helper fills it.
                recipes?.Clear();
                SoulCauldronGuiHelper.PopulateCauldronRecipeList(__instance, player, station);
                return;
            }

            // The upgrade tab is forced visible because upgrade-level enchants are listed there.
            if (__instance.m_tabUpgrade != null && !__instance.m_tabUpgrade.gameObject.activeSelf)
            {
                __instance.m_tabUpgrade.gameObject.SetActive(true);
            }

            // Upgrader stations show idol rows from SacredIdolsSystem instead of enchant rows.
            if (station.m_upgrader)
            {
                SacredIdolsSystem.PopulateForgeOfPotentialIdolRows(__instance, player, station);
                return;
            }

            string prefabName = station.name != null ? station.name.ToLower() : "";
            string origName = station.m_name ?? "";
            string locName = !string.IsNullOrEmpty(origName) ? Localization.instance.Localize(origName).ToLower() : "";

            // A station counts as an enchanting table if its prefab name, raw display name token
            // or localized name matches any of these patterns, one of them a localized substring;
            // the checks are lowercased except the exact token compare.
            bool isEnchantingTable = prefabName.Contains("piece_enchanting_table") || 
                                     prefabName.Contains("enchant") || 
                                     origName == "$wa_piece_table" || 
                                     locName.Contains("enchant") || 
                                     locName.Contains("зачарован");

            if (!isEnchantingTable)
            {
                return;
            }

            // The table's custom icon replaces both the station icon and the icon shown in the
            // crafting panel.
            if (CustomEnchantingTable.m_tableIcon != null)
            {
                station.m_icon = CustomEnchantingTable.m_tableIcon;
                if (__instance.m_craftingStationIcon != null)
                {
                    __instance.m_craftingStationIcon.sprite = CustomEnchantingTable.m_tableIcon;
                }
            }

            if (m_addRecipeToListMethod == null)
            {
                m_addRecipeToListMethod = typeof(InventoryGui).GetMethod("AddRecipeToList", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            }

            if (m_addRecipeToListMethod == null)
            {
                return;
            }

            bool inCraft = __instance.InCraftTab();
            bool inUpgrade = __instance.InUpradeTab();

            // Station level gates enchant level: level-1 rows need station level 1, and target
            // level N needs station level N or more.
            int level = station.GetLevel(true);
            Inventory inventory = player.GetInventory();
            List<ItemDrop.ItemData> items = inventory.GetAllItems();

            List<ItemDrop.ItemData> unenchantedWeapons = new List<ItemDrop.ItemData>();
            List<ItemDrop.ItemData> enchantedWeapons = new List<ItemDrop.ItemData>();

            // Weapons at level 0 go to the craft tab, levels 1 to 4 to the upgrade tab, and level
            // 5 or more is already at the cap and is listed nowhere.
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (WeaponAttributesPlugin.IsWeapon(item))
                {
                    int lvl = WeaponAttributesPlugin.GetEnchantLevel(item);
                    if (lvl == 0)
                    {
                        unenchantedWeapons.Add(item);
                    }
                    else if (lvl < 5)
                    {
                        enchantedWeapons.Add(item);
                    }
                }
            }

            bool anyLevelUpAdded = false;

            if (inCraft && unenchantedWeapons.Count > 0)
            {
                List<string> unlockedBossKeys = new List<string>();
                // Only bosses that have a trophy prefab and pass IsBossUnlockedForEnchanting are
                // offered, in OrderedBossKeys order.
                for (int x = 0; x < WeaponAttributesPlugin.OrderedBossKeys.Length; x++)
                {
                    string bk = WeaponAttributesPlugin.OrderedBossKeys[x];
                    if (WeaponAttributesPlugin.BossKeyToTrophyPrefab.TryGetValue(bk, out string p) && WeaponAttributesPlugin.IsBossUnlockedForEnchanting(player, inventory, bk, p))
                    {
                        unlockedBossKeys.Add(bk);
                    }
                }

                // Two passes list all craftable rows first and all uncraftable ones after, so
                // within each group the weapon-then-boss order is kept.
                for (int pass = 0; pass < 2; pass++)
                {
                    bool canCraftPass = pass == 0;

                    for (int wIdx = 0; wIdx < unenchantedWeapons.Count; wIdx++)
                    {
                        ItemDrop.ItemData weapon = unenchantedWeapons[wIdx];
                        for (int bIdx = 0; bIdx < unlockedBossKeys.Count; bIdx++)
                        {
                            string bossKey = unlockedBossKeys[bIdx];
                            if (WeaponAttributesPlugin.BossKeyToTrophyPrefab.TryGetValue(bossKey, out string bossPrefab))
                            {
                                Recipe recipe = GetOrCreateEnchantRecipe(weapon, bossKey, bossPrefab, 1, station);
                                if (recipe != null)
                                {
                                    bool hasMat = WeaponAttributesPlugin.HasEnchantMaterialsInInventory(inventory, bossKey, bossPrefab, 1);
                                    bool canCraft = hasMat && level >= 1;

                                    if (canCraft == canCraftPass)
                                    {
                                        object availRecipesObjLocal = m_availableRecipesField != null ? m_availableRecipesField.GetValue(__instance) : null;
                                        IList availRecipesLocal = availRecipesObjLocal as IList;
                                        // The count is read before AddRecipeToList so
                                        // DecorateLastAddedRecipeRow can tell whether a row was
                                        // really added; -1 means the list could not be read.
                                        int prevAvailCount = availRecipesLocal != null ? availRecipesLocal.Count : -1;

                                        // Arguments are passed by position to the reflected
                                        // AddRecipeToList, so they must stay in the order player,
                                        // recipe, weapon, canCraft.
                                        m_addRecipeToListMethod.Invoke(__instance, new object[] { player, recipe, weapon, canCraft });
                                        DecorateLastAddedRecipeRow(__instance, prevAvailCount, weapon, bossKey, 0, 1, canCraft);
                                        anyLevelUpAdded = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (inUpgrade && enchantedWeapons.Count > 0)
            {
                for (int pass = 0; pass < 2; pass++)
                {
                    bool canCraftPass = pass == 0;

                    for (int wIdx = 0; wIdx < enchantedWeapons.Count; wIdx++)
                    {
                        ItemDrop.ItemData weapon = enchantedWeapons[wIdx];
                        // Weapons whose enchant has no boss key are skipped, since the recipe name
                        // and colours depend on it.
                        string bossKey = WeaponAttributesPlugin.GetEnchantBossKey(weapon);
                        if (string.IsNullOrEmpty(bossKey))
                        {
                            continue;
                        }

                        int curLevel = WeaponAttributesPlugin.GetEnchantLevel(weapon);
                        // A weapon at +2 targets +3; at station level 2 it fails the level check
                        // and appears greyed in the second pass.
                        int targetLevel = curLevel + 1;

                        if (targetLevel <= 5)
                        {
                            Recipe recipe = GetOrCreateEnchantRecipe(weapon, bossKey, null, targetLevel, station);
                            if (recipe != null)
                            {
                                bool hasMat = WeaponAttributesPlugin.HasEnchantMaterialsInInventory(inventory, bossKey, null, targetLevel);
                                bool canCraft = hasMat && level >= targetLevel;

                                if (canCraft == canCraftPass)
                                {
                                    object availRecipesObjLocal = m_availableRecipesField != null ? m_availableRecipesField.GetValue(__instance) : null;
                                    IList availRecipesLocal = availRecipesObjLocal as IList;
                                    int prevAvailCount = availRecipesLocal != null ? availRecipesLocal.Count : -1;

                                    m_addRecipeToListMethod.Invoke(__instance, new object[] { player, recipe, weapon, canCraft });
                                    DecorateLastAddedRecipeRow(__instance, prevAvailCount, weapon, bossKey, curLevel, targetLevel, canCraft);
                                    anyLevelUpAdded = true;
                                }
                            }
                        }
                    }
                }
            }

            // The list root is resized to fit appended rows: the larger of the base size and rows
            // times spacing, e.g. 12 rows at 32 spacing gives 384 against a base of 300.
            if (anyLevelUpAdded && __instance.m_recipeListRoot != null && m_availableRecipesField != null)
            {
                object recipesObj = m_availableRecipesField.GetValue(__instance);
                IList finalRecipes = recipesObj as IList;
                if (finalRecipes != null)
                {
                    float baseSize = m_recipeListBaseSizeField != null ? (float)m_recipeListBaseSizeField.GetValue(__instance) : 0f;
                    float calculatedSize = Mathf.Max(baseSize, finalRecipes.Count * __instance.m_recipeListSpace);
                    __instance.m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, calculatedSize);
                }
            }
        }

        /// <summary>
        /// Looked up once when the class initializes; null if the GUI lacks the field, and every
        /// use above checks for that.
        /// </summary>
        private static FieldInfo m_availableRecipesField = typeof(InventoryGui).GetField("m_availableRecipes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// When this field is missing the base size counts as 0, so the height comes from row count
        /// alone.
        /// </summary>
        private static FieldInfo m_recipeListBaseSizeField = typeof(InventoryGui).GetField("m_recipeListBaseSize", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
    }
}
