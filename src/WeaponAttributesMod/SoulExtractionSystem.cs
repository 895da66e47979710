/*
 * Adds soul crystals and a soul extraction cauldron to the game, and supplies the math, tooltips,
 * item hand-out and side effects that the extraction flow uses. Init hooks two Jotunn prefab
 * events. The empty and filled crystal items are cloned from a gemstone template, and the cauldron
 * piece is cloned from a vanilla cauldron. Shutdown unhooks them and clears the registration
 * state. A filled crystal records its boss key and level as strings in the item's custom data.
 * Every reader normalizes these values and falls back to "eikthyr" and level 1. Trophy-return
 * amounts come from the per-tier mob trophy counts and the admin config percentages, and a class
 * node can raise both figures to a floor.
 */
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WeaponAttributesMod
{
    /// <summary>
    /// All state is static and shared. Shutdown resets the two registration flags and the cauldron
    /// prefab reference so a later Init can register again, but the loaded icons are kept.
    /// </summary>
    public static class SoulExtractionSystem
    {
        // ====================================================================
        // PREFABS & ASSETS
        // ====================================================================

        public const string EmptyCrystalPrefab = "SoulCrystalEmpty";
        public const string FilledCrystalPrefab = "SoulCrystalFilled";
        /// <summary>
        /// IsSoulCauldronStation lowercases the station object's name and tests whether it contains
        /// this string, so instance names with a suffix such as "(Clone)" still match.
        /// </summary>
        public const string SoulCauldronPrefab = "piece_soul_cauldron";

        // Data key stored inside filled crystal custom data
        public const string DATA_BOSS_KEY = "SoulCrystal_Boss";
        /// <summary>
        /// The level is stored as a string. GetFilledCrystalLevel parses it and clamps it to 1..5,
        /// and anything unparseable reads as 1.
        /// </summary>
        public const string DATA_LEVEL_KEY = "SoulCrystal_Level";

        public const string CAULDRON_RECIPE_PREFIX = "Recipe_SoulCauldron_";

        // ====================================================================
        // CONFIG
        // ====================================================================

        public static ConfigEntry<int> SoulCrystalTraderPrice;
        /// <summary>
        /// This stays null until BindConfigs runs. GetReturnedMobTrophyCount then uses 50 and
        /// clamps any configured value to 0..100.
        /// </summary>
        public static ConfigEntry<float> SoulCauldronMobReturnPercent;
        /// <summary>
        /// This stays null until BindConfigs runs. GetBossReturnChancePercent then uses 25 and
        /// clamps any configured value to 0..100.
        /// </summary>
        public static ConfigEntry<float> SoulCauldronBossReturnChance;

        // ====================================================================
        // ICON & VISUAL HELPERS
        // ====================================================================

        internal static Sprite s_emptyCrystalIcon;
        /// <summary>
        /// The icons load lazily from embedded resources the first time registration runs. Shutdown
        /// does not clear them, so later registrations reuse them.
        /// </summary>
        internal static Sprite s_filledCrystalIcon;
        internal static Sprite s_soulCauldronIcon;
        internal static GameObject s_soulCauldronPrefabObj;
        /// <summary>
        /// RegisterSoulCrystalItems skips only when this flag is set and the empty crystal prefab
        /// still exists. If the prefab is gone, the items are rebuilt.
        /// </summary>
        private static bool s_itemsRegistered;
        private static bool s_cauldronRegistered;

        // ====================================================================
        // CONFIG BINDING
        // ====================================================================

        public static void BindConfigs(ConfigFile config)
        {
            // One attribute instance is shared by all three entries, which marks each of them as
            // admin-only.
            var adminAttr = new ConfigurationManagerAttributes { IsAdminOnly = true };

            SoulCrystalTraderPrice = config.Bind(
                "02. Weapon Attributes",
                "SoulCrystalTraderPrice",
                999,
                new ConfigDescription("Price in Coins for the Empty Soul Crystal sold exclusively by Hildir (default 999).", null, adminAttr));

            SoulCauldronMobReturnPercent = config.Bind(
                "02. Weapon Attributes",
                "SoulCauldronMobReturnPercent",
                50f,
                new ConfigDescription("Percentage (0-100%) of total invested mob trophies returned when breaking a filled Soul Crystal in the Soul Extraction Cauldron (default 50% => 1 / 3 / 8 / 16 / 26 across Levels I..V).", null, adminAttr));

            SoulCauldronBossReturnChance = config.Bind(
                "02. Weapon Attributes",
                "SoulCauldronBossReturnChance",
                25f,
                new ConfigDescription("Percentage chance (0-100%) to recover the Boss Trophy when breaking a filled Soul Crystal in the Soul Extraction Cauldron (default 25%).", null, adminAttr));
        }

        // ====================================================================
        // INIT & HOOKS
        // ====================================================================

        public static void Init()
        {
            // Register items and cauldron prefab right after vanilla prefabs load
            PrefabManager.OnVanillaPrefabsAvailable += RegisterSoulCrystalItems;
            // The items wait for vanilla prefabs because they are cloned from vanilla gem prefabs.
            // The cauldron hooks the later registration event. Both handlers guard against running
            // twice.
            PrefabManager.OnPrefabsRegistered += RegisterSoulCauldronPiece;
        }

        /// <summary>
        /// Call this to undo Init. It removes both handlers, destroys the extraction UI and resets
        /// the flags, so the next event that fires will register everything again.
        /// </summary>
        public static void Shutdown()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterSoulCrystalItems;
            PrefabManager.OnPrefabsRegistered -= RegisterSoulCauldronPiece;

            // Cleanup UI
            SoulExtractionUI.DestroyUI();

            s_itemsRegistered = false;
            s_cauldronRegistered = false;
            s_soulCauldronPrefabObj = null;
        }

        // ====================================================================
        // HELPERS & PROGRESSION MATH
        // ====================================================================

        public static string ToRoman(int level)
        {
            // Out-of-range levels are clamped first, so 0 gives "I" and 9 gives "V". The default
            // branch is never reached.
            switch (Mathf.Clamp(level, 1, 5))
            {
                case 1: return "I";
                case 2: return "II";
                case 3: return "III";
                case 4: return "IV";
                case 5: return "V";
                default: return "I";
            }
        }

        /// <summary>
        /// Sums the per-tier mob trophy counts from tier 1 up to the clamped level. For example,
        /// level 3 returns count(1) + count(2) + count(3), and level 0 is treated as level 1.
        /// </summary>
        public static int GetTotalInvestedMobTrophies(int level)
        {
            int clampedLevel = Mathf.Clamp(level, 1, 5);
            int total = 0;
            for (int tier = 1; tier <= clampedLevel; tier++)
            {
                total += WeaponAttributesPlugin.GetMobTrophyCountForLevel(tier);
            }
            return total;
        }

        public static int GetReturnedMobTrophyCount(int level, Player player = null)
        {
            // The config percentage is clamped to 0..100 and turned into a fraction. With no
            // config bound, the fraction is 0.5.
            float chancePercent = SoulCauldronMobReturnPercent != null ? Mathf.Clamp(SoulCauldronMobReturnPercent.Value, 0f, 100f) : 50f;
            float fraction = chancePercent * 0.01f;

            Player checkPlayer = player ?? Player.m_localPlayer;
            // The beggar node "b2" only raises the fraction to 0.75 and never lowers a higher
            // configured value. A checked player of null falls back to the local player.
            if (PelroNix.RPClassEvolutionManager.HasBeggarNode(checkPlayer, "b2"))
            {
                fraction = Mathf.Max(fraction, 0.75f); // At least 75% return
            }

            // Zero trophies come back only when the final fraction is zero. Any positive fraction
            // yields at least one trophy because of the floor below.
            if (fraction <= 0f) return 0;

            float returned = GetTotalInvestedMobTrophies(level) * fraction;
            // Rounds half up, then applies a minimum of 1. For example, 7 invested at 50% gives
            // 3.5, and floor(4.0) returns 4. One invested at 10% gives 0.1, which rounds to 0 and
            // is then raised to 1.
            return Mathf.Max(1, Mathf.FloorToInt(returned + 0.5f));
        }

        public static float GetBossReturnChancePercent(Player player = null)
        {
            // Same clamping and null fallback as the mob percentage. Node "b2" lifts the boss
            // chance to at least 50%.
            float chance = SoulCauldronBossReturnChance != null ? Mathf.Clamp(SoulCauldronBossReturnChance.Value, 0f, 100f) : 25f;
            Player checkPlayer = player ?? Player.m_localPlayer;
            if (PelroNix.RPClassEvolutionManager.HasBeggarNode(checkPlayer, "b2"))
            {
                chance = Mathf.Max(chance, 50f); // Ensures 50% Boss Trophy Chance for Brave Beggars
            }
            return chance;
        }

        /// <summary>
        /// Matches the drop prefab name first, then the shared name token, both case-insensitively.
        /// An item whose drop prefab reference is missing is still recognized.
        /// </summary>
        public static bool IsEmptySoulCrystal(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            if (item.m_dropPrefab != null && string.Equals(item.m_dropPrefab.name, EmptyCrystalPrefab, StringComparison.OrdinalIgnoreCase))
                return true;

            return string.Equals(item.m_shared.m_name, "$wa_item_soul_crystal_empty", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same two-step check as IsEmptySoulCrystal, using the filled crystal's prefab name and
        /// name token.
        /// </summary>
        public static bool IsFilledSoulCrystal(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            if (item.m_dropPrefab != null && string.Equals(item.m_dropPrefab.name, FilledCrystalPrefab, StringComparison.OrdinalIgnoreCase))
                return true;

            return string.Equals(item.m_shared.m_name, "$wa_item_soul_crystal_filled", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a trimmed, lowercase key, so it matches the lowercase case labels used by the
        /// title, color and debuff switches. A missing or empty entry gives "eikthyr".
        /// </summary>
        public static string GetFilledCrystalBossKey(ItemDrop.ItemData item)
        {
            if (item == null || item.m_customData == null) return "eikthyr";
            if (item.m_customData.TryGetValue(DATA_BOSS_KEY, out var key) && !string.IsNullOrEmpty(key))
            {
                return key.Trim().ToLower();
            }
            return "eikthyr";
        }

        public static int GetFilledCrystalLevel(ItemDrop.ItemData item)
        {
            if (item == null || item.m_customData == null) return 1;
            if (item.m_customData.TryGetValue(DATA_LEVEL_KEY, out var levelStr) && int.TryParse(levelStr, out int level))
            {
                return Mathf.Clamp(level, 1, 5);
            }
            return 1;
        }

        /// <summary>
        /// An explicit enchant boss key wins. Otherwise the check order decides. Fire with spirit
        /// gives "fader", and poison with lightning gives "queen"; both are tested before the
        /// single-element checks. For example, "Fire Frost" gives "moder" because frost is tested
        /// before fire. Strings that match nothing give "eikthyr".
        /// </summary>
        public static string InferBossKeyFromWeapon(ItemDrop.ItemData weapon)
        {
            string key = WeaponAttributesPlugin.GetEnchantBossKey(weapon);
            if (!string.IsNullOrEmpty(key))
            {
                return key.Trim().ToLower();
            }

            // Check attribute/enchant strings for dual combos
            string enchantStr = WeaponAttributesPlugin.GetAttributeEnchantString(weapon);
            if (!string.IsNullOrEmpty(enchantStr))
            {
                string lower = enchantStr.ToLower();
                if (lower.Contains("fire") && lower.Contains("spirit")) return "fader";
                if (lower.Contains("poison") && lower.Contains("lightning")) return "queen";
                if (lower.Contains("lightning")) return "eikthyr";
                if (lower.Contains("physical")) return "elder";
                if (lower.Contains("poison")) return "bonemass";
                if (lower.Contains("frost")) return "moder";
                if (lower.Contains("fire")) return "yagluth";
            }

            return "eikthyr";
        }

        /// <summary>
        /// A null key and any unrecognized key both resolve to the eikthyr title.
        /// GetFilledCrystalDisplayName passes the returned template to string.Format with the Roman
        /// numeral as its only argument.
        /// </summary>
        public static string GetSoulTitleTemplate(string bossKey)
        {
            string key = bossKey != null ? bossKey.Trim().ToLower() : "eikthyr";
            switch (key)
            {
                case "eikthyr": return WeaponAttributesLocalization.Loc("$wa_soul_title_eikthyr");
                case "elder": return WeaponAttributesLocalization.Loc("$wa_soul_title_elder");
                case "bonemass": return WeaponAttributesLocalization.Loc("$wa_soul_title_bonemass");
                case "moder": return WeaponAttributesLocalization.Loc("$wa_soul_title_moder");
                case "yagluth": return WeaponAttributesLocalization.Loc("$wa_soul_title_yagluth");
                case "queen": return WeaponAttributesLocalization.Loc("$wa_soul_title_queen");
                case "fader": return WeaponAttributesLocalization.Loc("$wa_soul_title_fader");
                default: return WeaponAttributesLocalization.Loc("$wa_soul_title_eikthyr");
            }
        }

        // Helper to get a brighter readable color hex for tooltips/UI
        public static string GetReadableBossColorHex(string bossKey)
        {
            // The plugin color is looked up first and gold is the fallback. Elder and fader then
            // return fixed lighter colors no matter what the lookup produced.
            string colorHex = WeaponAttributesPlugin.GetBossEnchantColor(bossKey, null);
            if (string.IsNullOrEmpty(colorHex)) colorHex = "#FFD700";

            // Force brighter tones for dark metal colors
            if (string.Equals(bossKey, "elder", StringComparison.OrdinalIgnoreCase))
            {
                return "#B0BEB0"; // Silvery Stone (Elder)
            }
            if (string.Equals(bossKey, "fader", StringComparison.OrdinalIgnoreCase))
            {
                return "#E2843C"; // Bronze Brass (Fader)
            }

            return colorHex;
        }

        /// <summary>
        /// For example, ("moder", 3, true) formats the moder title with "III" and wraps it in a
        /// color tag using the moder color. With withRichColor false, only the plain title is
        /// returned.
        /// </summary>
        public static string GetFilledCrystalDisplayName(string bossKey, int level, bool withRichColor)
        {
            string roman = ToRoman(level);
            string baseName = string.Format(GetSoulTitleTemplate(bossKey), roman);
            if (!withRichColor) return baseName;

            string colorHex = GetReadableBossColorHex(bossKey);
            return $"<color={colorHex}>{baseName}</color>";
        }

        /// <summary>Vanilla/custom item display name when a prefab uses a loc token (e.g. $item_mushroom).</summary>
        public static string GetLocalizedItemPrefabName(string prefabName, string fallback)
        {
            // Needs ObjectDB to be loaded. It returns the localized shared name of the prefab's
            // item. A missing prefab, a missing ItemDrop or an empty name token returns the
            // fallback unchanged.
            if (!string.IsNullOrEmpty(prefabName) && ObjectDB.instance != null)
            {
                var prefab = ObjectDB.instance.GetItemPrefab(prefabName);
                var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null && !string.IsNullOrEmpty(drop.m_itemData.m_shared.m_name))
                {
                    return Localization.instance.Localize(drop.m_itemData.m_shared.m_name);
                }
            }

            return fallback;
        }

        /// <summary>
        /// Builds text that starts with a blank line, meant to be appended under an existing
        /// tooltip. No player is passed, so the node floors are checked against the local player.
        /// </summary>
        public static string BuildFilledCrystalTooltipAppendix(ItemDrop.ItemData item)
        {
            string bossKey = GetFilledCrystalBossKey(item);
            int level = GetFilledCrystalLevel(item);
            int recoveredMobCount = GetReturnedMobTrophyCount(level);
            float bossReturnChance = GetBossReturnChancePercent();

            string mobTrophyPrefab = WeaponAttributesPlugin.GetMobTrophyPrefab(bossKey);
            // If the boss key has no trophy mapping, bossTrophyPrefab stays null. The lookup below
            // then falls back to the short boss label.
            WeaponAttributesPlugin.BossKeyToTrophyPrefab.TryGetValue(bossKey, out string bossTrophyPrefab);

            // A null mob trophy prefab gives an empty display name.
            string mobTrophyDisplay = GetLocalizedItemPrefabName(mobTrophyPrefab, mobTrophyPrefab ?? "");
            string bossTrophyDisplay = GetLocalizedItemPrefabName(bossTrophyPrefab, Patch_InventoryGui_UpdateRecipeList.GetShortBossLabel(bossKey));

            string fillName = GetFilledCrystalDisplayName(bossKey, level, true);

            var sb = new System.Text.StringBuilder();
            sb.Append("\n\n");
            sb.Append(string.Format(WeaponAttributesLocalization.Loc("$wa_crystal_tooltip_sealed"), fillName));
            sb.Append("\n");
            // The count argument already includes the node floor, while the percent argument is
            // the configured value rounded, or 50 when unbound.
            sb.Append(string.Format(WeaponAttributesLocalization.Loc("$wa_crystal_tooltip_mob_return"),
                recoveredMobCount, mobTrophyDisplay, Mathf.RoundToInt(SoulCauldronMobReturnPercent != null ? SoulCauldronMobReturnPercent.Value : 50f)));
            sb.Append("\n");
            sb.Append(string.Format(WeaponAttributesLocalization.Loc("$wa_crystal_tooltip_boss_chance"),
                bossTrophyDisplay, Mathf.RoundToInt(bossReturnChance)));

            return sb.ToString();
        }

        /// <summary>
        /// A station counts as the cauldron if its lowercased object name contains the prefab name,
        /// or if its name token equals the cauldron token exactly.
        /// </summary>
        public static bool IsSoulCauldronStation(CraftingStation station)
        {
            if (station == null) return false;
            string cleanName = station.name != null ? station.name.ToLowerInvariant() : "";
            string loc = station.m_name ?? "";
            return cleanName.Contains(SoulCauldronPrefab) || loc == "$wa_piece_soul_cauldron";
        }

        // ====================================================================
        // ITEM REGISTRATION
        // ====================================================================

        private static void RegisterSoulCrystalItems()
        {
            // When the plugin is inactive, this returns without setting the flag, so a later
            // firing of the event can still register the items.
            if (!WeaponAttributesPlugin.IsActive) return;

            try
            {
                if (s_itemsRegistered && PrefabManager.Instance.GetPrefab(EmptyCrystalPrefab) != null) return;

                // Gemstone base prefabs to clone from
                string[] templates = { "Ruby", "AmberPearl", "Crystal", "Amber" };
                string templatePrefab = null;
                for (int i = 0; i < templates.Length; i++)
                {
                    if (PrefabManager.Instance.GetPrefab(templates[i]) != null)
                    {
                        templatePrefab = templates[i];
                        break;
                    }
                }

                if (string.IsNullOrEmpty(templatePrefab))
                {
                    return;
                }

                // Load crystal icons
                if (s_emptyCrystalIcon == null) s_emptyCrystalIcon = CustomEnchantingTable.LoadEmbeddedSprite("SoulCrystalEmptyIcon.png");
                if (s_filledCrystalIcon == null) s_filledCrystalIcon = CustomEnchantingTable.LoadEmbeddedSprite("SoulCrystalFilledIcon.png");

                // Shader.Find can return null. ReplaceWorldDropMesh then takes the shader from the
                // template's first renderer that has a material.
                Shader baseShader = Shader.Find("Standard");

                // 1. Empty Soul Crystal
                if (PrefabManager.Instance.GetPrefab(EmptyCrystalPrefab) == null)
                {
                    var emptyObj = PrefabManager.Instance.CreateClonedPrefab(EmptyCrystalPrefab, templatePrefab);
                    if (emptyObj != null)
                    {
                        ReplaceWorldDropMesh(emptyObj, "SoulCrystalEmptyMesh.bin.gz", baseShader, false);
                        var itemDrop = emptyObj.GetComponent<ItemDrop>();
                        if (itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null)
                        {
                            var shared = itemDrop.m_itemData.m_shared;
                            shared.m_name = "$wa_item_soul_crystal_empty";
                            shared.m_description = "$wa_item_soul_crystal_empty_desc";
                            if (s_emptyCrystalIcon != null) shared.m_icons = new Sprite[] { s_emptyCrystalIcon };
                            // The type is Consumable, but every food value and the consume effect
                            // are cleared, so it restores nothing. It stacks to 10.
                            shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                            shared.m_maxStackSize = 10;
                            shared.m_weight = 0.5f;
                            shared.m_value = 0;
                            shared.m_food = 0f;
                            shared.m_foodStamina = 0f;
                            shared.m_foodEitr = 0f;
                            shared.m_foodBurnTime = 0f;
                            shared.m_foodRegen = 0f;
                            shared.m_consumeStatusEffect = null;
                            shared.m_teleportable = true;
                        }

                        var itemConfig = new ItemConfig
                        {
                            Name = "$wa_item_soul_crystal_empty",
                            Description = "$wa_item_soul_crystal_empty_desc",
                            Enabled = false
                        };
                        if (s_emptyCrystalIcon != null) itemConfig.Icons = new Sprite[] { s_emptyCrystalIcon };

                        ItemManager.Instance.AddItem(new CustomItem(emptyObj, false, itemConfig));
                    }
                }

                // 2. Filled Soul Crystal
                if (PrefabManager.Instance.GetPrefab(FilledCrystalPrefab) == null)
                {
                    var filledObj = PrefabManager.Instance.CreateClonedPrefab(FilledCrystalPrefab, templatePrefab);
                    if (filledObj != null)
                    {
                        ReplaceWorldDropMesh(filledObj, "SoulCrystalFilledMesh.bin.gz", baseShader, true);
                        var itemDrop = filledObj.GetComponent<ItemDrop>();
                        if (itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null)
                        {
                            var shared = itemDrop.m_itemData.m_shared;
                            shared.m_name = "$wa_item_soul_crystal_filled";
                            shared.m_description = "$wa_item_soul_crystal_filled_desc";
                            if (s_filledCrystalIcon != null) shared.m_icons = new Sprite[] { s_filledCrystalIcon };
                            // The maximum stack is 1, so each filled crystal keeps its own boss
                            // and level entries in its item's custom data.
                            shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
                            shared.m_maxStackSize = 1;
                            shared.m_weight = 0.5f;
                            shared.m_value = 0;
                            shared.m_teleportable = true;
                        }

                        var itemConfig = new ItemConfig
                        {
                            Name = "$wa_item_soul_crystal_filled",
                            Description = "$wa_item_soul_crystal_filled_desc",
                            Enabled = false
                        };
                        if (s_filledCrystalIcon != null) itemConfig.Icons = new Sprite[] { s_filledCrystalIcon };

                        ItemManager.Instance.AddItem(new CustomItem(filledObj, false, itemConfig));
                    }
                }

                s_itemsRegistered = true;
            }
            catch (Exception ex)
            {
                Debug.LogError("[WeaponAttributes] Failed registering Soul Crystal items: " + ex);
            }
        }

        /// <summary>
        /// Hides every renderer on the cloned template and clears its meshes, then builds the
        /// crystal model under a new child. The renderers are disabled and not removed, so the
        /// template's components stay in place.
        /// </summary>
        private static void ReplaceWorldDropMesh(GameObject itemObj, string meshResName, Shader baseShader, bool addSoulLight)
        {
            if (itemObj == null) return;

            Shader shader = baseShader;
            foreach (var renderer in itemObj.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer == null) continue;
                // When no shader was passed in, the first renderer that has a material supplies
                // one, and later renderers do not replace it.
                if (shader == null && renderer.sharedMaterial != null) shader = renderer.sharedMaterial.shader;
                renderer.enabled = false;
                var mf = renderer.GetComponent<MeshFilter>();
                if (mf != null) mf.sharedMesh = null;
            }

            // The new root sits at the identity local transform on the item's layer, so the loaded
            // mesh aligns with the original drop's pivot.
            var modelRoot = new GameObject("SoulCrystalModel");
            modelRoot.layer = itemObj.layer;
            modelRoot.transform.SetParent(itemObj.transform, false);
            modelRoot.transform.localPosition = Vector3.zero;
            modelRoot.transform.localRotation = Quaternion.identity;
            modelRoot.transform.localScale = Vector3.one;

            CustomEnchantingTable.LoadEmbeddedMeshIntoRoot(modelRoot, meshResName, shader, itemObj.layer);

            // Only the filled crystal gets the purple point light, placed 0.2 units above the
            // model root.
            if (addSoulLight)
            {
                var lightHolder = new GameObject("SoulCrystalGlow");
                lightHolder.transform.SetParent(modelRoot.transform, false);
                lightHolder.transform.localPosition = new Vector3(0f, 0.2f, 0f);
                var pl = lightHolder.AddComponent<Light>();
                pl.type = LightType.Point;
                pl.color = new Color(0.72f, 0.24f, 1f, 1f);
                pl.range = 2.4f;
                pl.intensity = 1.15f;
            }
        }

        // ====================================================================
        // CAULDRON PIECE REGISTRATION
        // ====================================================================

        public static void RegisterSoulCauldronPiece()
        {
            if (!WeaponAttributesPlugin.IsActive) return;
            // Registration is skipped only when the flag is set and the prefab reference survives.
            // Shutdown clears both.
            if (s_cauldronRegistered && s_soulCauldronPrefabObj != null) return;

            try
            {
                // Clone a standard cauldron or artisan station piece
                var cauldronObj = PrefabManager.Instance.CreateClonedPrefab(SoulCauldronPrefab, "piece_cauldron");
                // Falls back to the artisan station when the cauldron clone fails. If both fail,
                // it returns without setting the flag.
                if (cauldronObj == null)
                {
                    cauldronObj = PrefabManager.Instance.CreateClonedPrefab(SoulCauldronPrefab, "piece_artisanstation");
                }

                if (cauldronObj == null)
                {
                    return;
                }

                // Uses the Standard shader when available, otherwise the shader of the clone's
                // first renderer. This may end up null.
                Shader baseShader = Shader.Find("Standard");
                if (baseShader == null)
                {
                    var baseRend = cauldronObj.GetComponentInChildren<Renderer>(true);
                    baseShader = baseRend != null && baseRend.sharedMaterial != null ? baseRend.sharedMaterial.shader : null;
                }

                // Prefers the named "piece" layer, then the workbench prefab's layer, then layer
                // 10.
                int pieceLayer = LayerMask.NameToLayer("piece");
                if (pieceLayer < 0)
                {
                    var wb = PrefabManager.Instance.GetPrefab("piece_workbench");
                    pieceLayer = wb != null ? wb.layer : 10;
                }
                cauldronObj.layer = pieceLayer;

                // Disables every solid collider from the template. Trigger colliders and colliders
                // that sit on an EffectArea stay enabled.
                foreach (var col in cauldronObj.GetComponentsInChildren<Collider>(true))
                {
                    if (col == null) continue;
                    if (col.isTrigger || col.GetComponent<EffectArea>() != null) continue;
                    col.enabled = false;
                }

                // Remove ghost preview
                var ghostChild = cauldronObj.transform.Find("_GhostOnly");
                if (ghostChild != null) UnityEngine.Object.DestroyImmediate(ghostChild.gameObject);

                // Strip and hide vanilla cauldron visual meshes and effects
                foreach (var rend in cauldronObj.GetComponentsInChildren<Renderer>(true))
                {
                    // Only child renderers are hidden and have their meshes cleared. A renderer on
                    // the root object itself is left alone.
                    if (rend != null && rend.gameObject != cauldronObj)
                    {
                        rend.enabled = false;
                        var mf = rend.GetComponent<MeshFilter>();
                        if (mf != null) mf.sharedMesh = null;
                    }
                }
                foreach (var ps in cauldronObj.GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (ps != null && ps.gameObject != cauldronObj)
                    {
                        // Deactivates every child object that carries a particle system.
                        ps.gameObject.SetActive(false);
                    }
                }

                // Load icon
                if (s_soulCauldronIcon == null) s_soulCauldronIcon = CustomEnchantingTable.LoadEmbeddedSprite("SoulCauldronIcon.png");

                // Configure CraftingStation component
                var station = cauldronObj.GetComponent<CraftingStation>();
                // The cauldron needs neither a roof nor a fire to craft.
                if (station != null)
                {
                    station.m_name = "$wa_piece_soul_cauldron";
                    station.m_discoverRange = 4f;
                    station.m_rangeBuild = 10f;
                    station.m_useDistance = 2.6f;
                    station.m_craftRequireRoof = false;
                    station.m_craftRequireFire = false;
                    if (s_soulCauldronIcon != null) station.m_icon = s_soulCauldronIcon;
                }

                // Configure Piece component
                var piece = cauldronObj.GetComponent<Piece>();
                if (piece != null)
                {
                    piece.m_randomInitBuildRotation = false;
                    if (s_soulCauldronIcon != null) piece.m_icon = s_soulCauldronIcon;
                }

                // Holder model for vertical cube collider and cauldron mesh
                var modelRoot = new GameObject("SoulExtractionCauldronModel");
                modelRoot.layer = pieceLayer;
                modelRoot.transform.SetParent(cauldronObj.transform, false);
                modelRoot.transform.localPosition = Vector3.zero;
                modelRoot.transform.localRotation = Quaternion.identity;
                modelRoot.transform.localScale = Vector3.one;

                var boxCol = modelRoot.AddComponent<BoxCollider>();
                boxCol.center = new Vector3(0f, 0.54f, 0f);
                boxCol.size = new Vector3(1.18f, 1.08f, 1.18f);
                boxCol.isTrigger = false;
                boxCol.enabled = true;

                // Add a second vertical cube collider directly to the main cauldronObj root instance
                var mainCol = cauldronObj.GetComponent<BoxCollider>();
                if (mainCol == null) mainCol = cauldronObj.AddComponent<BoxCollider>();
                mainCol.center = new Vector3(0f, 0.54f, 0f);
                mainCol.size = new Vector3(1.18f, 1.08f, 1.18f);
                mainCol.isTrigger = false;
                mainCol.enabled = true;

                // All three wear states point at the same model root, so the piece looks the same
                // at every damage level.
                var wearNTear = cauldronObj.GetComponent<WearNTear>();
                if (wearNTear != null)
                {
                    wearNTear.m_new = modelRoot;
                    wearNTear.m_worn = modelRoot;
                    wearNTear.m_broken = modelRoot;
                }

                // Core Glow Light
                var glowObj = new GameObject("SoulBrewGlowLight");
                glowObj.transform.SetParent(modelRoot.transform, false);
                glowObj.transform.localPosition = new Vector3(0f, 1.05f, 0f);
                var glowLight = glowObj.AddComponent<Light>();
                glowLight.type = LightType.Point;
                glowLight.color = new Color(0.58f, 0.22f, 0.96f, 1f); // Soft purple glow
                glowLight.range = 3.5f;
                glowLight.intensity = 0.8f;

                // Core Heat/Ember Glow Light
                var heatObj = new GameObject("HearthEmberLight");
                heatObj.transform.SetParent(modelRoot.transform, false);
                heatObj.transform.localPosition = new Vector3(0f, 0.18f, 0f);
                var heatLight = heatObj.AddComponent<Light>();
                heatLight.type = LightType.Point;
                heatLight.color = new Color(1f, 0.36f, 0.12f, 1f); // Red/orange ember heat
                heatLight.range = 2.0f;
                heatLight.intensity = 0.5f;

                // Load the bundled chunk + ladle mesh
                CustomEnchantingTable.LoadEmbeddedMeshIntoRoot(modelRoot, "SoulCauldronMesh.bin.gz", baseShader, pieceLayer);

                // Register as CustomPiece with Hammer table category
                var pieceConfig = new PieceConfig
                {
                    PieceTable = "Hammer",
                    Category = "Crafting",
                    CraftingStation = "piece_workbench",
                    Name = "$wa_piece_soul_cauldron",
                    Description = "$wa_piece_soul_cauldron_desc"
                };
                if (s_soulCauldronIcon != null) pieceConfig.Icon = s_soulCauldronIcon;

                // Cost: 10 Tin, 5 Copper, 3 Surtling Cores, 10 Bone Fragments
                pieceConfig.AddRequirement(new RequirementConfig("Tin", 10, 0, true));
                pieceConfig.AddRequirement(new RequirementConfig("Copper", 5, 0, true));
                pieceConfig.AddRequirement(new RequirementConfig("SurtlingCore", 3, 0, true));
                pieceConfig.AddRequirement(new RequirementConfig("BoneFragments", 10, 0, true));

                // The prefab reference and flag are set only after AddPiece returns. An exception
                // leaves them unset and is logged.
                PieceManager.Instance.AddPiece(new CustomPiece(cauldronObj, false, pieceConfig));
                s_soulCauldronPrefabObj = cauldronObj;
                s_cauldronRegistered = true;

                Debug.Log("[WeaponAttributes] Registered piece_soul_cauldron with animated stirring ladle!");
            }
            catch (Exception ex)
            {
                Debug.LogError("[WeaponAttributes] Failed registering piece_soul_cauldron: " + ex);
            }
        }

        // ====================================================================
        // FILLED CRYSTAL CREATION & INVENTORY
        // ====================================================================

        public static void GiveFilledSoulCrystal(Player player, string bossKey, int level)
        {
            // Does nothing without a player or a loaded ObjectDB. The prefab is looked up in
            // ObjectDB first, then in Jotunn's PrefabManager.
            if (player == null || ObjectDB.instance == null) return;

            var prefab = ObjectDB.instance.GetItemPrefab(FilledCrystalPrefab);
            if (prefab == null) prefab = PrefabManager.Instance.GetPrefab(FilledCrystalPrefab);
            if (prefab == null) return;

            var drop = prefab.GetComponent<ItemDrop>();
            if (drop == null || drop.m_itemData == null) return;

            // Works on a clone of the prefab's item data with a stack of 1. It then writes the
            // boss key and level in the same normalized, clamped form that the readers expect.
            var clonedItem = drop.m_itemData.Clone();
            clonedItem.m_dropPrefab = prefab;
            clonedItem.m_stack = 1;

            if (clonedItem.m_customData == null) clonedItem.m_customData = new Dictionary<string, string>();
            clonedItem.m_customData[DATA_BOSS_KEY] = string.IsNullOrEmpty(bossKey) ? "eikthyr" : bossKey.Trim().ToLower();
            clonedItem.m_customData[DATA_LEVEL_KEY] = Mathf.Clamp(level, 1, 5).ToString();

            var inventory = player.GetInventory();
            // When there is no inventory or it refuses the item, the crystal is dropped 1.05 units
            // in front of the player and 0.85 units up.
            if (inventory == null || !inventory.AddItem(clonedItem))
            {
                var dropPos = player.transform.position + player.transform.forward * 1.05f + Vector3.up * 0.85f;
                ItemDrop.DropItem(clonedItem, 1, dropPos, Quaternion.identity);
            }
        }

        /// <summary>
        /// Adds one unit at a time and counts every unit that cannot be added. The remainder is
        /// dropped in front of the player in stacks of the prefab's max stack size, or 20 when that
        /// size is 1 or less. For example, 45 unplaced units with a max stack of 20 drop as 20, 20
        /// and 5.
        /// </summary>
        public static void GiveOrDropItems(Player player, string prefabName, int totalAmount)
        {
            if (player == null || string.IsNullOrEmpty(prefabName) || totalAmount <= 0 || ObjectDB.instance == null) return;

            var prefab = ObjectDB.instance.GetItemPrefab(prefabName);
            if (prefab == null) return;

            var drop = prefab.GetComponent<ItemDrop>();
            if (drop == null || drop.m_itemData == null) return;

            var inventory = player.GetInventory();
            int remaining = 0;

            for (int i = 0; i < totalAmount; i++)
            {
                if (inventory == null || !inventory.CanAddItem(prefab, 1) || !inventory.AddItem(prefab, 1))
                {
                    remaining++;
                }
            }

            // Drop remaining items in stacks at the player's position
            if (remaining > 0)
            {
                var dropPos = player.transform.position + player.transform.forward * 1.15f + Vector3.up * 0.85f;
                int maxStack = drop.m_itemData.m_shared != null && drop.m_itemData.m_shared.m_maxStackSize > 1 ? drop.m_itemData.m_shared.m_maxStackSize : 20;
                while (remaining > 0)
                {
                    int toDrop = Mathf.Min(remaining, maxStack);
                    var clone = drop.m_itemData.Clone();
                    clone.m_dropPrefab = prefab;
                    clone.m_stack = toDrop;
                    ItemDrop.DropItem(clone, toDrop, dropPos, Quaternion.identity);
                    remaining -= toDrop;
                }
            }
        }

        // ====================================================================
        // CATEGORY-AGNOSTIC VANILLA BREAK VFX
        // ====================================================================
        private static EffectList s_cachedUpgraderBreakEffects = null;

        public static void PlayForgeOfPotentialBreakEffect(Player player, ItemDrop.ItemData brokenWeapon)
        {
            if (player == null) return;

            // Lazily cache a crafting station's fail / break effects, preferring an upgrader station
            if (s_cachedUpgraderBreakEffects == null || !s_cachedUpgraderBreakEffects.HasEffects())
            {
                if (ZNetScene.instance != null && ZNetScene.instance.m_prefabs != null)
                {
                    var prefabs = ZNetScene.instance.m_prefabs;
                    EffectList firstFoundFailEffects = null;

                    for (int i = 0; i < prefabs.Count; i++)
                    {
                        var prefab = prefabs[i];
                        if (prefab == null) continue;

                        var station = prefab.GetComponent<CraftingStation>();
                        if (station == null) continue;

                        if (station.m_craftItemDoneFailEffects != null && station.m_craftItemDoneFailEffects.HasEffects())
                        {
                            if (station.m_upgrader)
                            {
                                s_cachedUpgraderBreakEffects = station.m_craftItemDoneFailEffects;
                                break; // Found an upgrader station's break VFX
                            }
                            else if (firstFoundFailEffects == null)
                            {
                                firstFoundFailEffects = station.m_craftItemDoneFailEffects;
                            }
                        }
                    }

                    if (s_cachedUpgraderBreakEffects == null && firstFoundFailEffects != null)
                    {
                        s_cachedUpgraderBreakEffects = firstFoundFailEffects;
                    }
                }
            }

            // The center point is used only by the weapon destroy-effect fallback. The cached
            // station effect plays at the player's feet.
            Vector3 centerPos = player.GetCenterPoint();

            // Priority 1: Play the cached crafting station fail VFX
            if (s_cachedUpgraderBreakEffects != null && s_cachedUpgraderBreakEffects.HasEffects())
            {
                // Once the station effect plays, the weapon's own destroy effect is skipped.
                s_cachedUpgraderBreakEffects.Create(player.transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
                return;
            }

            // Priority 2: Fallback to the broken weapon's own destroy effect
            if (brokenWeapon != null && brokenWeapon.m_shared != null && brokenWeapon.m_shared.m_destroyEffect != null && brokenWeapon.m_shared.m_destroyEffect.HasEffects())
            {
                brokenWeapon.m_shared.m_destroyEffect.Create(centerPos, Quaternion.identity, null, 1f, -1, default(ZDOID));
            }
        }

        // ====================================================================
        // DISENCHANTING PROCESS BOSS STATUS DEBUFF
        // ====================================================================

        public static void ApplySoulExtractionDebuff(Player player, string bossKey, float durationSeconds)
        {
            // Dead players, or players without a status manager, get nothing.
            if (player == null || player.IsDead()) return;
            var seman = player.GetSEMan();
            if (seman == null) return;

            // The duration is floored at 0.5 seconds. A missing boss key is treated as eikthyr.
            float duration = Mathf.Max(0.5f, durationSeconds);
            string key = !string.IsNullOrEmpty(bossKey) ? bossKey.Trim().ToLowerInvariant() : "eikthyr";

            // Safe debuff damage cap (always leaves player at least 2 health so they remain conscious and alive)
            float maxDotDamage = Mathf.Min(4.5f, Mathf.Max(0f, player.GetHealth() - 2f));

            // Queen gets poison damage plus lightning with no damage. Fader splits the budget
            // evenly between fire burn and spirit burn. Moder and the default case apply their
            // effect with no damage.
            switch (key)
            {
                case "eikthyr":
                    ApplyTimedStatusHash(seman, SEMan.s_statusEffectLightning, duration, maxDotDamage);
                    break;
                case "elder":
                    // Elder tries a timed bleeding injury first and applies a tared slow only when
                    // the injury call reports failure.
                    bool injuryApplied = PelmeTec.EnemyInjuryManager.ApplyInjuryWithDuration(player, PelmeTec.InjuryType.Bleeding, duration);
                    if (!injuryApplied)
                    {
                        ApplyTimedStatusHash(seman, SEMan.s_statusEffectTared, duration, 0f); // Fallback slow
                    }
                    break;
                case "bonemass":
                    ApplyTimedStatusHash(seman, SEMan.s_statusEffectPoison, duration, maxDotDamage);
                    break;
                case "moder":
                    ApplyTimedStatusHash(seman, SEMan.s_statusEffectFrost, duration, 0f); // Freeze stun
                    break;
                case "yagluth":
                    ApplyTimedStatusHash(seman, SEMan.s_statusEffectBurning, duration, maxDotDamage);
                    break;
                case "queen":
                    ApplyTimedStatusHash(seman, SEMan.s_statusEffectPoison, duration, maxDotDamage);
                    ApplyTimedStatusHash(seman, SEMan.s_statusEffectLightning, duration, 0f);
                    break;
                case "fader":
                    ApplyTimedStatusHash(seman, SEMan.s_statusEffectBurning, duration, maxDotDamage * 0.5f);
                    ApplyTimedStatusHash(seman, SEMan.s_statusEffectSpirit, duration, maxDotDamage * 0.5f, true);
                    break;
                default:
                    ApplyTimedStatusHash(seman, SEMan.s_statusEffectLightning, duration, 0f);
                    break;
            }
        }

        /// <summary>
        /// Reuses the active effect with this hash, or adds one, then sets its time-to-live and
        /// resets its timer. Burning and poison also receive the damage total, but only when it is
        /// above 0.25. A hash of 0 does nothing.
        /// </summary>
        private static void ApplyTimedStatusHash(SEMan seman, int hash, float duration, float totalDotDamage, bool isSpiritBurn = false)
        {
            if (seman == null || hash == 0) return;

            var existing = seman.GetStatusEffect(hash);
            if (existing == null)
            {
                existing = seman.AddStatusEffect(hash, true, 0, 0f, -1);
            }

            if (existing == null) return;

            if (existing is SE_Burning burnEffect)
            {
                // The time-to-live is set both before and after the damage is added. Whatever the
                // Add call changes, the final value is the requested duration.
                existing.m_ttl = duration; // Override default burn ticks
                float safeDot = Mathf.Max(0f, totalDotDamage);
                if (safeDot > 0.25f)
                {
                    if (isSpiritBurn) burnEffect.AddSpiritDamage(safeDot);
                    else burnEffect.AddFireDamage(safeDot);
                }
                existing.m_ttl = duration;
                existing.ResetTime();
            }
            else if (existing is SE_Poison poisonEffect)
            {
                // Negative totals are clamped to 0, so with a budget of 0.25 or less the poison
                // only gets its timer refreshed.
                float safeDot = Mathf.Max(0f, totalDotDamage);
                if (safeDot > 0.25f)
                {
                    poisonEffect.AddDamage(safeDot);
                }
                existing.m_ttl = duration;
                existing.ResetTime();
            }
            else
            {
                existing.m_ttl = duration;
                existing.ResetTime();
            }
        }
    }
}
