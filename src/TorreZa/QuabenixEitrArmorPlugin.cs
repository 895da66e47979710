/*
 * Adds two three-piece armor sets by cloning donor armor prefabs, recoloring their materials,
 * textures and icons, and registering the clones as forge-crafted items with configured armor,
 * eitr regeneration, set bonus and recipe. BindConfigs must run first so that every ConfigEntry
 * field is set, because the registration callback reads their values without null checks. Init
 * then hooks RegisterAllEitrArmors to PrefabManager.OnVanillaPrefabsAvailable, where the donor
 * prefabs can be looked up by name. Registration builds the icons first, then the set status
 * effects that use the hood icons, then the six items that point at those effects. Recolored
 * materials and textures are kept in static caches keyed by source instance ID and mode, and
 * TransformPixelColor holds the single per-pixel color mapping used for materials, textures and
 * icons alike.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;

namespace TorreZa
{
    /// <summary>
    /// Static-only holder: it has no instance members, so there is exactly one set of registration
    /// flags, config entries and recolor caches per process.
    /// </summary>
    public class QuabenixEitrArmorPlugin
    {
        public const string PluginGUID = "com.ixdatix.eitrarmor";
        public const string PluginName = "Ixdatix's Eitr Armor";
        public const string PluginVersion = "1.1.1";

        // Prefab keys
        public const string BFHoodPrefab = "ArmorForestShamanHood";
        /// <summary>
        /// These names become the names of the cloned prefabs; BFHoodPrefab also serves as the
        /// probe in RegisterAllEitrArmors that decides whether the sets already exist.
        /// </summary>
        public const string BFChestPrefab = "ArmorForestShamanChest";
        public const string BFLegsPrefab = "ArmorForestShamanLegs";
        /// <summary>
        /// All three forest pieces get this same m_setName, together with m_setSize 3 and the
        /// shared forest set effect.
        /// </summary>
        public const string BFSetName = "ForestShamanEitrSet";
        /// <summary>
        /// Used as the ScriptableObject name of the set SE_Stats; the on-screen name comes from the
        /// $se_forestshaman_set token instead.
        /// </summary>
        public const string BFSetEffectName = "SE_ForestShamanSet";

        /// <summary>
        /// The mountain keys mirror the forest ones and are used the same way, with MTSetName and
        /// MTSetEffectName for the mountain set.
        /// </summary>
        public const string MTHoodPrefab = "ArmorWolfMageHood";
        public const string MTChestPrefab = "ArmorWolfMageChest";
        public const string MTLegsPrefab = "ArmorWolfMageLegs";
        public const string MTSetName = "WolfRuneMageEitrSet";
        public const string MTSetEffectName = "SE_WolfRuneMageSet";

        /// <summary>
        /// Stays null until Init runs; every log call in this class checks it first, so logging
        /// before Init is silently skipped.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource ModLogger;

        // Configs for Black Forest
        public static ConfigEntry<float> BFArmorBase;
        /// <summary>
        /// Filled by BindConfigs. RegisterAllEitrArmors reads each Value once, while building the
        /// items, and no code in this class reads them again afterwards.
        /// </summary>
        public static ConfigEntry<float> BFArmorPerLevel;
        public static ConfigEntry<float> BFHoodEitrRegen;
        public static ConfigEntry<float> BFChestEitrRegen;
        public static ConfigEntry<float> BFLegsEitrRegen;
        public static ConfigEntry<float> BFSetBonusEitrRegen;
        /// <summary>
        /// Passed through Mathf.Max(1, ...) before it reaches the ItemConfig, so zero or negative
        /// values act as level 1.
        /// </summary>
        public static ConfigEntry<int> BFMinStationLevel;
        /// <summary>
        /// Comma-separated Prefab:Amount:AmountPerLevel strings that ParseAndAddRequirements turns
        /// into crafting requirements.
        /// </summary>
        public static ConfigEntry<string> BFHoodRecipe;
        public static ConfigEntry<string> BFChestRecipe;
        public static ConfigEntry<string> BFLegsRecipe;

        // Configs for Mountain
        public static ConfigEntry<float> MTArmorBase;
        public static ConfigEntry<float> MTArmorPerLevel;
        public static ConfigEntry<float> MTHoodEitrRegen;
        public static ConfigEntry<float> MTChestEitrRegen;
        public static ConfigEntry<float> MTLegsEitrRegen;
        public static ConfigEntry<float> MTSetBonusEitrRegen;
        /// <summary>
        /// Only the mountain chest reads this flag; every other piece is registered with frost
        /// resistance off.
        /// </summary>
        public static ConfigEntry<bool> MTChestFrostResist;
        public static ConfigEntry<int> MTMinStationLevel;
        /// <summary>
        /// The three mountain recipe strings are also rewritten by MigrateLegacyFenrisHairInConfigs
        /// right after binding.
        /// </summary>
        public static ConfigEntry<string> MTHoodRecipe;
        public static ConfigEntry<string> MTChestRecipe;
        public static ConfigEntry<string> MTLegsRecipe;

        /// <summary>
        /// Set once the six items are registered or the forest hood is found to exist already;
        /// Shutdown does not clear it, so later event firings return at once.
        /// </summary>
        private static bool s_registered = false;
        /// <summary>
        /// Guards Init against double subscription; Shutdown clears it so a later Init can
        /// subscribe again.
        /// </summary>
        private static bool s_initialized = false;

        // Recolor Caches
        private static readonly Dictionary<string, Material> s_recoloredMatCache = new Dictionary<string, Material>();
        /// <summary>
        /// Keys join the source instance ID and the mode name, plus "_EM" for emission textures.
        /// Nothing is ever removed, so recolored assets stay alive for the rest of the process.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> s_recoloredTexCache = new Dictionary<string, Texture2D>();

        /// <summary>
        /// TransformPixelColor tests only for BlackForestTrollBlue; every other value takes the
        /// mountain grey branch.
        /// </summary>
        private enum RecolorMode
        {
            BlackForestTrollBlue, // Recolor vanilla green/teal/black to Blue/Azure
            MountainFrostGrey     // Recolor vanilla wolf brown/gold to Grey/Silver
        }

        // Shared SE_Stats instances for our custom sets
        internal static SE_Stats s_bfSetStatusEffect;
        /// <summary>
        /// Created during registration; each instance is shared by all three pieces of its set
        /// through m_setStatusEffect and is also registered with ItemManager as a custom status
        /// effect.
        /// </summary>
        internal static SE_Stats s_mtSetStatusEffect;

        /// <summary>
        /// Binds every setting into two sections, then strips legacy ingredients from the mountain
        /// recipes. Must run before the prefab event fires, since RegisterAllEitrArmors
        /// dereferences these entries with .Value.
        /// </summary>
        public static void BindConfigs(ConfigFile config)
        {
            // One attributes object is reused as the tags argument of every ConfigDescription
            // below, so every entry carries IsAdminOnly = true.
            var syncAlways = new ConfigurationManagerAttributes { IsAdminOnly = true };

            // Black Forest Config
            BFArmorBase = config.Bind("04. Eitr Armor - 1. Black Forest Set", "BaseArmor", 5f, new ConfigDescription("Base armor value at quality level 1 for each piece of the Black Forest Eitr set.", null, syncAlways));
            // According to the descriptions, quality 1 uses BaseArmor and each upgrade adds
            // ArmorPerLevel, so with the defaults and max quality 4 a forest piece goes 5, 7, 9,
            // 11.
            BFArmorPerLevel = config.Bind("04. Eitr Armor - 1. Black Forest Set", "ArmorPerLevel", 2f, new ConfigDescription("Additional armor gained per upgrade level for each piece of the Black Forest Eitr set.", null, syncAlways));
            BFHoodEitrRegen = config.Bind("04. Eitr Armor - 1. Black Forest Set", "HoodEitrRegenBonus", 0.10f, new ConfigDescription("Eitr regeneration bonus on Hood (0.10 = +10%).", null, syncAlways));
            BFChestEitrRegen = config.Bind("04. Eitr Armor - 1. Black Forest Set", "ChestEitrRegenBonus", 0.15f, new ConfigDescription("Eitr regeneration bonus on Robe (0.15 = +15%).", null, syncAlways));
            BFLegsEitrRegen = config.Bind("04. Eitr Armor - 1. Black Forest Set", "LegsEitrRegenBonus", 0.15f, new ConfigDescription("Eitr regeneration bonus on Trousers (0.15 = +15%).", null, syncAlways));
            // Piece bonuses go into each item's m_eitrRegenModifier, while this set bonus becomes
            // an SE_Stats multiplier of 1 + value (1.20 by default); the 60% in the description is
            // 0.10 + 0.15 + 0.15 + 0.20.
            BFSetBonusEitrRegen = config.Bind("04. Eitr Armor - 1. Black Forest Set", "SetBonusEitrRegen", 0.20f, new ConfigDescription("3-piece Set Bonus Eitr regeneration for Black Forest set (0.20 = +20%, bringing full set total to +60%).", null, syncAlways));
            BFMinStationLevel = config.Bind("04. Eitr Armor - 1. Black Forest Set", "MinForgeLevel", 1, new ConfigDescription("Minimum Forge level required to craft the Black Forest set.", null, syncAlways));
            // In "Copper:4:2", 4 Copper is needed to craft and 2 more per upgrade level; the "1:1"
            // on SurtlingCore means 1 to craft and 1 per level.
            BFHoodRecipe = config.Bind("04. Eitr Armor - 1. Black Forest Set", "HoodRecipe", "Copper:4:2,TrollHide:4:2,SurtlingCore:1:1,Thistle:4:2", new ConfigDescription("Crafting recipe for Black Forest Hood (Format: Prefab:Amount:AmountPerLevel).", null, syncAlways));
            BFChestRecipe = config.Bind("04. Eitr Armor - 1. Black Forest Set", "ChestRecipe", "Copper:6:3,TrollHide:6:2,SurtlingCore:2:1,Thistle:6:2", new ConfigDescription("Crafting recipe for Black Forest Robe (Format: Prefab:Amount:AmountPerLevel).", null, syncAlways));
            BFLegsRecipe = config.Bind("04. Eitr Armor - 1. Black Forest Set", "LegsRecipe", "Copper:5:2,TrollHide:5:2,SurtlingCore:1:1,Thistle:4:2", new ConfigDescription("Crafting recipe for Black Forest Trousers (Format: Prefab:Amount:AmountPerLevel).", null, syncAlways));

            // Mountain Config
            MTArmorBase = config.Bind("04. Eitr Armor - 2. Mountain Set", "BaseArmor", 8f, new ConfigDescription("Base armor value at quality level 1 for each piece of the Mountain Eitr set.", null, syncAlways));
            MTArmorPerLevel = config.Bind("04. Eitr Armor - 2. Mountain Set", "ArmorPerLevel", 2f, new ConfigDescription("Additional armor gained per upgrade level for each piece of the Mountain Eitr set.", null, syncAlways));
            MTHoodEitrRegen = config.Bind("04. Eitr Armor - 2. Mountain Set", "HoodEitrRegenBonus", 0.20f, new ConfigDescription("Eitr regeneration bonus on Mountain Hood (0.20 = +20%).", null, syncAlways));
            MTChestEitrRegen = config.Bind("04. Eitr Armor - 2. Mountain Set", "ChestEitrRegenBonus", 0.25f, new ConfigDescription("Eitr regeneration bonus on Mountain Robe (0.25 = +25%).", null, syncAlways));
            MTLegsEitrRegen = config.Bind("04. Eitr Armor - 2. Mountain Set", "LegsEitrRegenBonus", 0.25f, new ConfigDescription("Eitr regeneration bonus on Mountain Trousers (0.25 = +25%).", null, syncAlways));
            MTSetBonusEitrRegen = config.Bind("04. Eitr Armor - 2. Mountain Set", "SetBonusEitrRegen", 0.30f, new ConfigDescription("3-piece Set Bonus Eitr regeneration for Mountain set (0.30 = +30%, bringing full set total to +100%).", null, syncAlways));
            // When true, the mountain chest's damage modifiers hold a single Frost Resistant pair;
            // when false, its list is left empty.
            MTChestFrostResist = config.Bind("04. Eitr Armor - 2. Mountain Set", "ChestGrantsFrostResistance", true, new ConfigDescription("Whether the Mountain Robe grants built-in Frost resistance (prevents Freezing in Mountains).", null, syncAlways));
            // The default of 2 puts the mountain set one forge level above the forest set's
            // default of 1.
            MTMinStationLevel = config.Bind("04. Eitr Armor - 2. Mountain Set", "MinForgeLevel", 2, new ConfigDescription("Minimum Forge level required to craft the Mountain set.", null, syncAlways));
            MTHoodRecipe = config.Bind("04. Eitr Armor - 2. Mountain Set", "HoodRecipe", "Silver:5:2,WolfPelt:4:2,Obsidian:6:2,Crystal:2:1", new ConfigDescription("Crafting recipe for Mountain Hood (Format: Prefab:Amount:AmountPerLevel).", null, syncAlways));
            MTChestRecipe = config.Bind("04. Eitr Armor - 2. Mountain Set", "ChestRecipe", "Silver:8:3,WolfPelt:6:3,Obsidian:6:3,Crystal:4:2", new ConfigDescription("Crafting recipe for Mountain Robe (Format: Prefab:Amount:AmountPerLevel).", null, syncAlways));
            MTLegsRecipe = config.Bind("04. Eitr Armor - 2. Mountain Set", "LegsRecipe", "Silver:6:2,WolfPelt:5:2,Obsidian:6:2,Crystal:2:1", new ConfigDescription("Crafting recipe for Mountain Trousers (Format: Prefab:Amount:AmountPerLevel).", null, syncAlways));

            // Migrate any old prefab IDs in config values
            MigrateLegacyFenrisHairInConfigs(config);
        }

        /// <summary>
        /// Stores the logger, adds translations right away, and defers item creation until
        /// PrefabManager raises OnVanillaPrefabsAvailable, since the donor lookups need those
        /// prefabs. A second call before Shutdown does nothing.
        /// </summary>
        public static void Init(BepInEx.Logging.ManualLogSource logger)
        {
            if (s_initialized) return;
            ModLogger = logger;

            RegisterLocalizations();

            // A method group is used, so Shutdown can remove the same handler with -=.
            PrefabManager.OnVanillaPrefabsAvailable += RegisterAllEitrArmors;
            s_initialized = true;
            if (ModLogger != null) ModLogger.LogInfo("[PathOfTheFallen] EitrArmor module initialized.");
        }

        /// <summary>
        /// Only unsubscribes and clears the init flag. Items, status effects and cached assets that
        /// were already registered are left in place, and s_registered stays true.
        /// </summary>
        public static void Shutdown()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterAllEitrArmors;
            s_initialized = false;
        }

        /// <summary>
        /// Removes every WolfHairBundle or FenrisHair ingredient from the three mountain recipe
        /// strings and saves the file only if something changed. For example,
        /// "Silver:5:2,FenrisHair:3:1,Crystal:2:1" becomes "Silver:5:2,Crystal:2:1".
        /// </summary>
        private static void MigrateLegacyFenrisHairInConfigs(ConfigFile config)
        {
            bool dirty = false;
            ConfigEntry<string>[] entries = { MTHoodRecipe, MTChestRecipe, MTLegsRecipe };
            foreach (var e in entries)
            {
                string val = e.Value;
                if (string.IsNullOrEmpty(val)) continue;
                // Quick substring test first; only strings that mention either name are split and
                // rebuilt, and all others keep their exact text.
                if (val.Contains("WolfHairBundle") || val.Contains("FenrisHair"))
                {
                    string[] parts = val.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var list = new List<string>();
                    for (int i = 0; i < parts.Length; i++)
                    {
                        string t = parts[i].Trim();
                        // The prefix includes the colon and ignores case, so only tokens whose
                        // ingredient name is exactly one of the two are dropped.
                        if (t.StartsWith("WolfHairBundle:", StringComparison.OrdinalIgnoreCase) || t.StartsWith("FenrisHair:", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        list.Add(t);
                    }
                    // Tokens were trimmed, so the rebuilt string has no spaces around commas;
                    // assigning Value updates the entry in memory.
                    e.Value = string.Join(",", list.ToArray());
                    dirty = true;
                }
            }
            // Saved explicitly so the cleaned strings reach the file; untouched configs are not
            // written.
            if (dirty && config != null) config.Save();
        }

        /// <summary>
        /// Adds English and Russian strings for every token the items and set effects use. Keys
        /// match the $-prefixed tokens passed in RegisterAllEitrArmors, without the $.
        /// </summary>
        private static void RegisterLocalizations()
        {
            var local = LocalizationManager.Instance.GetLocalization();
            local.AddTranslation("English", new Dictionary<string, string>
            {
                // Blue Black Forest Set
                { "item_forestshaman_hood", "Forest Eitr-Weave Hood" },
                { "item_forestshaman_hood_desc", "An azure mage hood woven with Black Forest troll hide and surtling essence, accelerating Eitr recovery." },
                { "item_forestshaman_chest", "Forest Eitr-Weave Robe" },
                { "item_forestshaman_chest_desc", "A blue Eitr-woven robe attuned to the ancient woods, pairing seamlessly with troll-hide cloaks." },
                { "item_forestshaman_legs", "Forest Eitr-Weave Trousers" },
                { "item_forestshaman_legs_desc", "Light azure mage trousers threaded with copper and forest runes for swift Eitr flow." },
                { "se_forestshaman_set", "Whisper of the Forest" },

                // Grey Mountain Set
                { "item_wolfmage_hood", "Frost Embla Hood" },
                { "item_wolfmage_hood_desc", "A storm-grey mountain mage hood forged with silver and crystal, focusing arcane power in the cold." },
                { "item_wolfmage_chest", "Frost Embla Robes" },
                { "item_wolfmage_chest_desc", "Silver-grey vestments modeled after Embla's attire, warding off mountain blizzards and surging with Eitr." },
                { "item_wolfmage_legs", "Frost Embla Trousers" },
                { "item_wolfmage_legs_desc", "Insulated grey mage trousers woven with wolf pelts and silver threads." },
                { "se_wolfmage_set", "Mountain Arcane Surge" }
            });

            local.AddTranslation("Russian", new Dictionary<string, string>
            {
                // Blue Black Forest Set
                { "item_forestshaman_hood", "Лесной капюшон эйтра" },
                { "item_forestshaman_hood_desc", "Синий капюшон из плетения эйтра в тонах Чёрного леса, ускоряющий восстановление эйтра." },
                { "item_forestshaman_chest", "Лесное сшитое из эйтра одеяние" },
                { "item_forestshaman_chest_desc", "Синее магическое одеяние из Чёрного леса, идеально сочетающееся с плащом из шкуры тролля." },
                { "item_forestshaman_legs", "Лесные штаны эйтра" },
                { "item_forestshaman_legs_desc", "Лёгкие синие штаны мага, прошитые медной нитью для свободного тока эйтра." },
                { "se_forestshaman_set", "Дыхание Чёрного леса" },

                // Grey Mountain Set
                { "item_wolfmage_hood", "Горный капюшон Эмблы" },
                { "item_wolfmage_hood_desc", "Пепельно-серый капюшон мага с серебряной отделкой, наполняющий разум силой горных вершин." },
                { "item_wolfmage_chest", "Горная одежда Эмблы" },
                { "item_wolfmage_chest_desc", "Серо-серебристое облачение Эмблы, защищающее от горной стужи и отлично сочетающееся с волчьим плащом." },
                { "item_wolfmage_legs", "Горные штаны Эмблы" },
                { "item_wolfmage_legs_desc", "Утеплённая серая юбка-штаны Эмблы, сотканная с серебром и волчьим мехом." },
                { "se_wolfmage_set", "Морозный поток Эмблы" }
            });
        }

        // --- MAIN REGISTRATION ---
        private static void RegisterAllEitrArmors()
        {
            // The handler stays subscribed after success, so this check makes every later firing
            // of the event a no-op.
            if (s_registered) return;
            // A null toggle counts as enabled; only an explicit false skips. s_registered is not
            // set here, so a later firing checks the toggle again.
            if (FinalMod.FinalModulesConfig.EnableEitrArmor != null && !FinalMod.FinalModulesConfig.EnableEitrArmor.Value) return;

            // Already registered / exists
            if (ItemManager.Instance.GetItem(BFHoodPrefab) != null || PrefabManager.Instance.GetPrefab(BFHoodPrefab) != null) { s_registered = true; return; }

            // An exception aborts the remaining steps and leaves s_registered false, so the next
            // firing runs the checks again; items added before the failure remain registered.
            try
            {
                // Source Vanilla prefabs using REAL vanilla Eitr-Weave (Mage) and Embla (Wolf Mage) assets!
                GameObject srcBF_H = PrefabManager.Instance.GetPrefab("HelmetMage");
                GameObject srcBF_C = PrefabManager.Instance.GetPrefab("ArmorMageChest");
                GameObject srcBF_L = PrefabManager.Instance.GetPrefab("ArmorMageLegs");

                // Each mountain piece tries two alternative donor names before falling back to the
                // same mage piece used for the forest set; the first one found is used.
                GameObject srcMT_H = FindFirstValidPrefab("HelmetMage_Ashlands", "HelmetAshlandsMage", "HelmetMage");
                GameObject srcMT_C = FindFirstValidPrefab("ArmorMageChest_Ashlands", "ArmorMageAshlandsChest", "ArmorMageChest");
                GameObject srcMT_L = FindFirstValidPrefab("ArmorMageLegs_Ashlands", "ArmorMageAshlandsLegs", "ArmorMageLegs");

                // All six donors are required. If any is missing, nothing is created and
                // s_registered stays false.
                if (srcBF_H == null || srcBF_C == null || srcBF_L == null || srcMT_H == null || srcMT_C == null || srcMT_L == null)
                {
                    if (ModLogger != null) ModLogger.LogError("Could not find vanilla Eitr-Weave or Embla armor donor prefabs!");
                    return;
                }

                if (ModLogger != null) ModLogger.LogInfo($"[EitrArmor] Vanilla donors resolved -> BlackForest(Blue): [{srcBF_H.name}, {srcBF_C.name}, {srcBF_L.name}] | Mountains(Grey): [{srcMT_H.name}, {srcMT_C.name}, {srcMT_L.name}]");

                // Clone & Recolor ICONS (for perfect UI inventory icons!)
                Sprite bfHoodIcon = CloneAndRecolorItemIcon(srcBF_H, "ArmorForestShamanHood_Icon", RecolorMode.BlackForestTrollBlue);
                Sprite bfChestIcon = CloneAndRecolorItemIcon(srcBF_C, "ArmorForestShamanChest_Icon", RecolorMode.BlackForestTrollBlue);
                Sprite bfLegsIcon = CloneAndRecolorItemIcon(srcBF_L, "ArmorForestShamanLegs_Icon", RecolorMode.BlackForestTrollBlue);

                Sprite mtHoodIcon = CloneAndRecolorItemIcon(srcMT_H, "ArmorWolfMageHood_Icon", RecolorMode.MountainFrostGrey);
                Sprite mtChestIcon = CloneAndRecolorItemIcon(srcMT_C, "ArmorWolfMageChest_Icon", RecolorMode.MountainFrostGrey);
                Sprite mtLegsIcon = CloneAndRecolorItemIcon(srcMT_L, "ArmorWolfMageLegs_Icon", RecolorMode.MountainFrostGrey);

                // --- CREATE & REGISTER SET STATUS EFFECTS ---
                s_bfSetStatusEffect = CreateSetEitrStatusEffect(BFSetEffectName, "$se_forestshaman_set", bfHoodIcon, BFSetBonusEitrRegen.Value);
                s_mtSetStatusEffect = CreateSetEitrStatusEffect(MTSetEffectName, "$se_wolfmage_set", mtHoodIcon, MTSetBonusEitrRegen.Value);

                // The second argument of CustomStatusEffect is false, so Jotunn is not asked to
                // fix references on this effect.
                ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(s_bfSetStatusEffect, false));
                ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(s_mtSetStatusEffect, false));

                // --- CLONE, RECOLOR, & REGISTER SPECIFIC ITEMS ---
                // Black Forest Set (Blue)
                CloneRecolorAndRegisterVanillaArmor(BFHoodPrefab, srcBF_H, RecolorMode.BlackForestTrollBlue,
                    "$item_forestshaman_hood", "$item_forestshaman_hood_desc", bfHoodIcon,
                    BFArmorBase.Value, BFArmorPerLevel.Value, BFHoodEitrRegen.Value, false, BFSetName, s_bfSetStatusEffect,
                    BFMinStationLevel.Value, BFHoodRecipe.Value);

                // Pieces of one set share base armor, per-level armor, station level, set name and
                // set effect; only the tokens, icon, eitr bonus and recipe differ between them.
                CloneRecolorAndRegisterVanillaArmor(BFChestPrefab, srcBF_C, RecolorMode.BlackForestTrollBlue,
                    "$item_forestshaman_chest", "$item_forestshaman_chest_desc", bfChestIcon,
                    BFArmorBase.Value, BFArmorPerLevel.Value, BFChestEitrRegen.Value, false, BFSetName, s_bfSetStatusEffect,
                    BFMinStationLevel.Value, BFChestRecipe.Value);

                CloneRecolorAndRegisterVanillaArmor(BFLegsPrefab, srcBF_L, RecolorMode.BlackForestTrollBlue,
                    "$item_forestshaman_legs", "$item_forestshaman_legs_desc", bfLegsIcon,
                    BFArmorBase.Value, BFArmorPerLevel.Value, BFLegsEitrRegen.Value, false, BFSetName, s_bfSetStatusEffect,
                    BFMinStationLevel.Value, BFLegsRecipe.Value);

                // Mountain Set (Grey)
                CloneRecolorAndRegisterVanillaArmor(MTHoodPrefab, srcMT_H, RecolorMode.MountainFrostGrey,
                    "$item_wolfmage_hood", "$item_wolfmage_hood_desc", mtHoodIcon,
                    MTArmorBase.Value, MTArmorPerLevel.Value, MTHoodEitrRegen.Value, false, MTSetName, s_mtSetStatusEffect,
                    MTMinStationLevel.Value, MTHoodRecipe.Value);

                // This is the only call that passes the frost flag from config; the other five
                // pass false.
                CloneRecolorAndRegisterVanillaArmor(MTChestPrefab, srcMT_C, RecolorMode.MountainFrostGrey,
                    "$item_wolfmage_chest", "$item_wolfmage_chest_desc", mtChestIcon,
                    MTArmorBase.Value, MTArmorPerLevel.Value, MTChestEitrRegen.Value, MTChestFrostResist.Value, MTSetName, s_mtSetStatusEffect,
                    MTMinStationLevel.Value, MTChestRecipe.Value);

                CloneRecolorAndRegisterVanillaArmor(MTLegsPrefab, srcMT_L, RecolorMode.MountainFrostGrey,
                    "$item_wolfmage_legs", "$item_wolfmage_legs_desc", mtLegsIcon,
                    MTArmorBase.Value, MTArmorPerLevel.Value, MTLegsEitrRegen.Value, false, MTSetName, s_mtSetStatusEffect,
                    MTMinStationLevel.Value, MTLegsRecipe.Value);

                // Set only after all six calls return. A piece whose clone came back null has
                // already been logged and skipped without throwing, so it does not stop this flag
                // from being set.
                s_registered = true;
                if (ModLogger != null) ModLogger.LogInfo("Registered Blue Eitr-Weave (Black Forest) & Grey Embla (Mountains) sets cleanly v1.1.1!");
            }
            catch (Exception ex)
            {
                if (ModLogger != null) ModLogger.LogError("Error registering recolored vanilla Eitr armors: " + ex);
            }
        }

        // --- CLONING, RECOLORING & REG LOGIC ---
        private static void CloneRecolorAndRegisterVanillaArmor(string newPrefabName, GameObject donorPrefab, RecolorMode mode,
            string nameToken, string descToken, Sprite icon, float armorBase, float armorPerLvl, float eitrRegenBonus,
            bool grantFrostResist, string setName, StatusEffect setEffect, int minStationLvl, string recipeStr)
        {
            // Clones the donor under the new name, recolors its renderers, overwrites its shared
            // item data, then registers it with a forge recipe. If the clone is null, it logs and
            // returns without registering anything.
            GameObject cloned = PrefabManager.Instance.CreateClonedPrefab(newPrefabName, donorPrefab);
            if (cloned == null)
            {
                if (ModLogger != null) ModLogger.LogWarning("CreateClonedPrefab returned null for " + newPrefabName);
                return;
            }

            // Recolor all shared materials in renderers
            Renderer[] rends = cloned.GetComponentsInChildren<Renderer>(true);
            // GetComponentsInChildren(true) also returns renderers on inactive children. Reading
            // sharedMaterials gives an array copy, so a new array is filled and assigned back in
            // one step.
            for (int r = 0; r < rends.Length; r++)
            {
                Renderer rend = rends[r];
                if (rend == null) continue;
                Material[] mats = rend.sharedMaterials;
                if (mats == null || mats.Length == 0) continue;

                Material[] newMats = new Material[mats.Length];
                for (int m = 0; m < mats.Length; m++)
                {
                    // A null slot stays null, since GetOrCreateRecoloredMaterial returns null for
                    // null input.
                    newMats[m] = GetOrCreateRecoloredMaterial(mats[m], mode);
                }
                rend.sharedMaterials = newMats;
            }

            // Overwrite ItemDrop settings
            ItemDrop id = cloned.GetComponent<ItemDrop>();
            // Without an ItemDrop and shared data, the stats below are skipped, but the clone is
            // still registered with its recipe.
            if (id != null && id.m_itemData != null && id.m_itemData.m_shared != null)
            {
                var shared = id.m_itemData.m_shared;
                shared.m_name = nameToken;
                shared.m_description = descToken;
                // Icons are replaced only when recoloring produced a sprite; otherwise the donor
                // icons remain.
                if (icon != null) shared.m_icons = new Sprite[] { icon };

                // Recolor ArmorMaterial
                if (shared.m_armorMaterial != null)
                {
                    // The item data's armor material is recolored through the same cache and mode,
                    // so it matches the renderers that share that source material.
                    shared.m_armorMaterial = GetOrCreateRecoloredMaterial(shared.m_armorMaterial, mode);
                }

                // Fixed at 4 whatever the donor had; with the forest defaults armor runs 5, 7, 9,
                // 11 across the four qualities.
                shared.m_maxQuality = 4; // Vanilla standard 1-4
                shared.m_armor = armorBase;
                shared.m_armorPerLevel = armorPerLvl;
                shared.m_movementModifier = 0f; // No speed penalty
                // The per-piece bonus is written directly, for example 0.15 for the forest robe.
                shared.m_eitrRegenModifier = eitrRegenBonus;

                // Remove ANY vanilla SE_EitrRegen (to guarantee no standalone bonus or old trailing glow)
                shared.m_equipStatusEffect = null;

                // Clear any vanilla DLC requirements (like Ashlands) so they can be crafted normally!
                shared.m_dlc = "";

                // Frost Resistance
                shared.m_damageModifiers = new List<HitData.DamageModPair>();
                // The list was just replaced, so any donor resistances are dropped; at most one
                // Frost Resistant pair is added.
                if (grantFrostResist)
                {
                    shared.m_damageModifiers.Add(new HitData.DamageModPair
                    {
                        m_type = HitData.DamageType.Frost,
                        m_modifier = HitData.DamageModifier.Resistant
                    });
                }

                // Set properties
                shared.m_setName = setName;
                // Matches the three pieces sharing setName, so the set effect is tied to wearing
                // all three.
                shared.m_setSize = 3;
                shared.m_setStatusEffect = setEffect;
            }

            // Register with client crafting recipe using dynamic config
            ItemConfig config = new ItemConfig();
            config.Name = nameToken;
            config.Description = descToken;
            config.Amount = 1;
            // The same station is used for crafting and repairing.
            config.CraftingStation = CraftingStations.Forge;
            config.RepairStation = CraftingStations.Forge;
            // Clamp so a config value of 0 or below still requires forge level 1.
            config.MinStationLevel = Mathf.Max(1, minStationLvl);
            if (icon != null) config.Icons = new Sprite[] { icon };
            // A null or empty recipe string adds no requirements at all.
            ParseAndAddRequirements(config, recipeStr);

            // False means Jotunn is not asked to fix references on the cloned prefab before
            // AddItem hands it over.
            CustomItem customItem = new CustomItem(cloned, false, config);
            ItemManager.Instance.AddItem(customItem);
        }

        // Recoloring materials & textures
        private static Material GetOrCreateRecoloredMaterial(Material origMat, RecolorMode mode)
        {
            // Null in gives null out, and nothing is cached for it.
            if (origMat == null) return null;

            // A key such as "12345_MountainFrostGrey" means one material shared by several pieces
            // is recolored once per mode. The cached != null test uses Unity's null check, so a
            // destroyed material is rebuilt rather than returned.
            string cacheKey = origMat.GetInstanceID() + "_" + mode.ToString();
            Material cached;
            if (s_recoloredMatCache.TryGetValue(cacheKey, out cached) && cached != null) return cached;

            // The copy constructor takes the shader and properties, so the donor's original
            // material is left unchanged.
            Material newMat = new Material(origMat);
            newMat.name = origMat.name + "_" + mode.ToString();

            // Replace standard textures
            string[] properties = { "_MainTex", "_ChestTex", "_LegsTex", "_EmissionMap" };
            // Only these four texture slots are recolored; any other maps on the shader keep the
            // donor textures. The emission slot goes through the emission branch of the mapping.
            for (int i = 0; i < properties.Length; i++)
            {
                string prop = properties[i];
                if (newMat.HasProperty(prop))
                {
                    Texture origTex = newMat.GetTexture(prop);
                    if (origTex != null)
                    {
                        Texture2D recoloredTex = GetOrCreateRecoloredTexture(origTex, mode, prop == "_EmissionMap");
                        if (recoloredTex != null)
                        {
                            newMat.SetTexture(prop, recoloredTex);
                            // The main texture is also assigned through mainTexture, the property
                            // Unity treats as the shader's main texture.
                            if (prop == "_MainTex")
                            {
                                newMat.mainTexture = recoloredTex;
                            }
                        }
                    }
                }
            }

            // Tint shader albedo color
            if (newMat.HasProperty("_Color"))
            {
                Color origCol = newMat.GetColor("_Color");
                // The tint uses the non-emission mapping. A white tint (h 0, s 0, v 1) in forest
                // mode falls to the slate branch and becomes HSV(0.56, 0.05, 1), a faintly cool
                // white.
                newMat.SetColor("_Color", TransformPixelColor(origCol, mode, false));
            }

            // Tint emissive color
            if (newMat.HasProperty("_EmissionColor"))
            {
                Color origEm = newMat.GetColor("_EmissionColor");
                // Emission colors whose largest channel is at or below 0.01 are left exactly as
                // they were.
                if (origEm.maxColorComponent > 0.01f)
                {
                    newMat.SetColor("_EmissionColor", TransformPixelColor(origEm, mode, true));
                }
            }

            // The material is cached even when some textures could not be recolored and kept the
            // donor versions.
            s_recoloredMatCache[cacheKey] = newMat;
            return newMat;
        }

        // Softly transform pixels to Azure Mage Blue or Storm Mountain Grey!
        private static Texture2D GetOrCreateRecoloredTexture(Texture srcTex, RecolorMode mode, bool isEmission)
        {
            // Null gives null, so the caller keeps the donor texture in that slot.
            if (srcTex == null) return null;
            // The "_EM" suffix keeps the emission variant apart from a normal recolor of the same
            // texture, since the two take different branches of the mapping.
            string cacheKey = srcTex.GetInstanceID() + "_" + mode.ToString() + (isEmission ? "_EM" : "");

            Texture2D cached;
            if (s_recoloredTexCache.TryGetValue(cacheKey, out cached) && cached != null) return cached;

            try
            {
                // Each side is at least 4 pixels; larger sources keep their size, so no resampling
                // happens in the usual case.
                int w = Mathf.Max(4, srcTex.width);
                int h = Mathf.Max(4, srcTex.height);

                FilterMode origFilter = srcTex.filterMode;
                TextureWrapMode origWrap = srcTex.wrapMode;

                // Blit copies the source on the GPU into a temporary target, so the source does
                // not need to be CPU-readable; ReadPixels then reads from whichever render target
                // is active.
                RenderTexture rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
                rt.filterMode = FilterMode.Point;
                Graphics.Blit(srcTex, rt);

                // The previous active target is saved and restored right after ReadPixels, so
                // other rendering is not left pointing at the temporary one.
                RenderTexture prevActive = RenderTexture.active;
                RenderTexture.active = rt;

                // The copy is created with mipmaps and in sRGB (linear false), matching the sRGB
                // read of the render target.
                Texture2D txCopy = new Texture2D(w, h, TextureFormat.RGBA32, true, false);
                txCopy.ReadPixels(new Rect(0, 0, w, h), 0, 0);
                RenderTexture.active = prevActive;
                RenderTexture.ReleaseTemporary(rt);

                Color[] pix = txCopy.GetPixels();
                for (int i = 0; i < pix.Length; i++)
                {
                    Color c = pix[i];
                    // In color textures, pixels with alpha at or below 0.002 keep their color;
                    // emission textures remap every pixel regardless of alpha.
                    if (c.a > 0.002f || isEmission)
                    {
                        pix[i] = TransformPixelColor(c, mode, isEmission);
                    }
                }

                txCopy.name = srcTex.name + "_" + mode.ToString();
                // The donor's filter and wrap modes are copied back onto the new texture.
                txCopy.filterMode = origFilter;
                txCopy.wrapMode = origWrap;
                txCopy.SetPixels(pix);
                // Apply(true, false) uploads the pixels, rebuilds the mipmaps and keeps the
                // texture readable.
                txCopy.Apply(true, false);

                s_recoloredTexCache[cacheKey] = txCopy;
                return txCopy;
            }
            catch (Exception ex)
            {
                // Failures are not cached, so a later request for the same key tries again;
                // returning null makes the material keep the donor texture.
                if (ModLogger != null) ModLogger.LogWarning("Failed to recolor texture " + srcTex.name + ": " + ex.Message);
                return null;
            }
        }

        // Pixel Color Mapping logic
        private static Color TransformPixelColor(Color c, RecolorMode mode, bool isEmission)
        {
            // Works in HSV. Each branch picks a target hue and reshapes saturation and value from
            // the source, and every branch copies the source alpha unchanged.
            float hOld, sOld, vOld;
            Color.RGBToHSV(c, out hOld, out sOld, out vOld);

            if (mode == RecolorMode.BlackForestTrollBlue)
            {
                if (isEmission)
                {
                    // Forest emission keeps value and moves hue to 0.55; a source saturation of
                    // 0.5 becomes 0.5 × 0.85 + 0.15 = 0.575.
                    Color emBlue = Color.HSVToRGB(0.55f, Mathf.Clamp01(sOld * 0.85f + 0.15f), vOld);
                    emBlue.a = c.a;
                    return emBlue;
                }

                // The hue test wraps around 0: hues at or above 0.82, or at or below 0.068,
                // qualify when saturation is above 0.16.
                bool isGreen = (hOld >= 0.82f || hOld <= 0.068f) && sOld > 0.16f;
                // Takes hues just above the isGreen range up to 0.19; because isGreen is tested
                // first, a pixel can only match one of the two.
                bool isGolden = (hOld > 0.068f && hOld <= 0.19f) && sOld > 0.22f && vOld > 0.28f; // Gold straps, buckles, sigils

                if (isGreen)
                {
                    float targetH = 0.555f; // Azure Blue hue center
                    // Example: h 0.02, s 0.5, v 0.4 becomes h 0.555, s 0.34 (0.5 × 0.68, within
                    // 0.18 to 0.62) and v 0.468 (0.4 × 1.12 + 0.02).
                    float newS = Mathf.Clamp(sOld * 0.68f, 0.18f, 0.62f); // Preserve texture contrast
                    float newV = Mathf.Clamp01(vOld * 1.12f + 0.02f);    // Keep highlights/shadows
                    Color blueCol = Color.HSVToRGB(targetH, newS, newV);
                    blueCol.a = c.a;
                    return blueCol;
                }
                else if (isGolden)
                {
                    // Example: h 0.1, s 0.6, v 0.8 becomes h 0.062, s 0.492, v 0.768.
                    Color goldenCol = Color.HSVToRGB(0.062f, Mathf.Clamp01(sOld * 0.82f), Mathf.Clamp01(vOld * 0.96f));
                    goldenCol.a = c.a;
                    return goldenCol;
                }
                else
                {
                    // Black/Dark Brown threads & trim: Desaturate to slate shades
                    float hSlate = 0.56f;
                    // Low-saturation pixels land here. Example: s 0.1, v 0.3 gives s 0.05 (0.035
                    // raised to the 0.05 floor) at h 0.56, with value unchanged.
                    float sDesat = Mathf.Clamp(sOld * 0.35f, 0.05f, 0.28f);
                    Color slate = Color.HSVToRGB(hSlate, sDesat, vOld);
                    slate.a = c.a;
                    return slate;
                }
            }
            else
            {
                // In mountain mode hue is ignored: any pixel with saturation above 0.22 and value
                // above 0.48 counts as orange.
                bool isOrange = sOld > 0.22f && vOld > 0.48f; // Wolf fur, gold trim straps, buckles, embroidery

                if (isEmission)
                {
                    // Mountain emission uses a fixed hue of 0.56 and saturation of 0.28, and keeps
                    // only the source value.
                    Color emCol = Color.HSVToRGB(0.56f, 0.28f, vOld); // Cool muted glow
                    emCol.a = c.a;
                    return emCol;
                }

                // Transform Orange -> Frost Silver/Grey, Brown/Leather -> Storm Grey
                float targetGreyH = 0.58f; // Cool desaturated slate blue
                // Example: an orange pixel with s 0.6, v 0.7 becomes s 0.05, v 0.81; a dark pixel
                // with s 0.5, v 0.3 becomes s 0.06, v 0.332.
                float newGreyS = isOrange ? 0.05f : Mathf.Clamp(sOld * 0.12f, 0.02f, 0.09f);
                float newGreyV = isOrange ? Mathf.Clamp01(vOld * 1.10f + 0.04f) : Mathf.Clamp01(vOld * 1.04f + 0.02f); // Brighten gold trim

                Color greyCol = Color.HSVToRGB(targetGreyH, newGreyS, newGreyV);
                greyCol.a = c.a;
                return greyCol;
            }
        }

        // Icon recoloring
        private static Sprite CloneAndRecolorItemIcon(GameObject donorPrefab, string iconName, RecolorMode mode)
        {
            // Returns null when the donor lacks item data or a first icon, and the caller then
            // keeps the donor's icons; returns the donor sprite itself when it has no texture or
            // recoloring throws.
            ItemDrop donorId = donorPrefab != null ? donorPrefab.GetComponent<ItemDrop>() : null;
            if (donorId == null || donorId.m_itemData == null || donorId.m_itemData.m_shared == null) return null;

            Sprite[] origIcons = donorId.m_itemData.m_shared.m_icons;
            if (origIcons == null || origIcons.Length == 0 || origIcons[0] == null) return null;

            Sprite src = origIcons[0];
            Texture2D srcTex = src.texture;
            if (srcTex == null) return src;

            try
            {
                // The sprite may occupy only part of its texture, so its rect is rounded and
                // clamped to the texture. A rect at x 1020 with width 64 in a 1024-wide texture
                // gives x 1020 and w 4.
                Rect rect = src.textureRect;
                int texW = srcTex.width;
                int texH = srcTex.height;

                int x = Mathf.Clamp(Mathf.RoundToInt(rect.x), 0, texW - 1);
                int y = Mathf.Clamp(Mathf.RoundToInt(rect.y), 0, texH - 1);
                int w = Mathf.Clamp(Mathf.RoundToInt(rect.width), 1, texW - x);
                int h = Mathf.Clamp(Mathf.RoundToInt(rect.height), 1, texH - y);

                // The whole texture is blitted and read back, because the sprite's rect is taken
                // from the readable copy afterwards.
                RenderTexture rt = RenderTexture.GetTemporary(texW, texH, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
                Graphics.Blit(srcTex, rt);

                RenderTexture prev = RenderTexture.active;
                RenderTexture.active = rt;

                Texture2D readable = new Texture2D(texW, texH, TextureFormat.RGBA32, false, false);
                readable.ReadPixels(new Rect(0, 0, texW, texH), 0, 0);
                readable.Apply();

                RenderTexture.active = prev;
                RenderTexture.ReleaseTemporary(rt);

                Color[] pixCopy = readable.GetPixels(x, y, w, h);
                // The full-size readable copy is only needed to extract the sprite's pixels, so it
                // is destroyed immediately.
                UnityEngine.Object.DestroyImmediate(readable);

                for (int i = 0; i < pixCopy.Length; i++)
                {
                    // Icons use an alpha threshold of 0.01, so transparent background pixels keep
                    // their color.
                    if (pixCopy[i].a > 0.01f)
                    {
                        pixCopy[i] = TransformPixelColor(pixCopy[i], mode, false);
                    }
                }

                // The new texture is sized to the sprite rect alone, so the returned sprite covers
                // the whole of it.
                Texture2D subTex = new Texture2D(w, h, TextureFormat.RGBA32, false, false);
                subTex.name = iconName;
                subTex.filterMode = FilterMode.Bilinear;
                subTex.wrapMode = TextureWrapMode.Clamp;
                subTex.SetPixels(pixCopy);
                subTex.Apply();

                // Centered pivot and the donor's pixels-per-unit, so the icon displays at the
                // donor's scale.
                return Sprite.Create(subTex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), src.pixelsPerUnit);
            }
            catch (Exception ex)
            {
                if (ModLogger != null) ModLogger.LogWarning($"Icon recolor fallback for {iconName}: {ex.Message}");
                return src;
            }
        }

        // Resolvers & logic helpers
        private static GameObject FindFirstValidPrefab(params string[] names)
        {
            // Names are tried in order and the first non-null prefab wins; null if none is found.
            for (int i = 0; i < names.Length; i++)
            {
                GameObject prefab = PrefabManager.Instance.GetPrefab(names[i]);
                if (prefab != null) return prefab;
            }
            return null;
        }

        private static SE_Stats CreateSetEitrStatusEffect(string effectName, string displayNameToken, Sprite icon, float bonusRegenFraction)
        {
            // Created at runtime rather than cloned, so only the fields set below differ from
            // SE_Stats defaults.
            SE_Stats statusEffect = ScriptableObject.CreateInstance<SE_Stats>();
            statusEffect.name = effectName;
            statusEffect.m_name = displayNameToken;
            statusEffect.m_icon = icon;
            statusEffect.m_tooltip = "";
            // Negative fractions count as 0, so the multiplier is never below 1; the mountain
            // default of 0.30 gives 1.30.
            statusEffect.m_eitrRegenMultiplier = 1.0f + Mathf.Max(0f, bonusRegenFraction);
            return statusEffect;
        }

        private static void ParseAndAddRequirements(ItemConfig cfg, string recipeStr)
        {
            if (string.IsNullOrEmpty(recipeStr)) return;

            string[] parts = recipeStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                // Each entry is split on ':'. Entries with fewer than two fields, such as a bare
                // "Copper", are skipped.
                string[] kvp = parts[i].Trim().Split(':', StringSplitOptions.None);
                if (kvp.Length >= 2)
                {
                    string resName = kvp[0].Trim();
                    int amt = 1;
                    int amtPerLvl = 0;
                    // TryParse writes 0 on failure, overriding the default of 1, so "Copper:x:2"
                    // gives 0 to craft and 2 per level.
                    int.TryParse(kvp[1].Trim(), out amt);
                    if (kvp.Length >= 3)
                    {
                        // A missing third field keeps per-level at 0; an unparsable one also
                        // yields 0.
                        int.TryParse(kvp[2].Trim(), out amtPerLvl);
                    }

                    if (!string.IsNullOrEmpty(resName))
                    {
                        // Entries where both amounts are zero or less are skipped, so
                        // "Thistle:0:0" adds nothing.
                        if (amt > 0 || amtPerLvl > 0)
                        {
                            // The fourth argument sets the requirement's recover flag to true for
                            // every ingredient.
                            cfg.AddRequirement(new RequirementConfig(resName, amt, amtPerLvl, true));
                        }
                    }
                }
            }
        }
    }
}
