/*
 * Registers five spell staves and three craftable relic parts, then holds the shared rules and
 * state their spell components use at runtime. RegisterAllStavesAndParts drives setup in a fixed
 * order: assets load first, then the procedural templates and the aura status effect, then the
 * parts, then each staff cloned from a vanilla donor and reshaped by the visual-baking helpers,
 * and finally chest drop injection. Config entries bound by BindConfigs feed both item stats and
 * the per-quality formulas. Static dictionaries keyed by Character store expiry times in
 * Time.time; Mark* methods fill them and the matching Is* queries prune expired entries lazily.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Rendering;
using PelmeTec;

namespace NewDualAxesMod
{
    /// <summary>
    /// All state lives in static fields, so one copy is shared by every caller on this peer for as
    /// long as the plugin assembly is loaded.
    /// </summary>
    public static class MagicStavesModule
    {
        /// <summary>
        /// Prefab names are the lookup keys for PrefabManager and ItemManager and the values
        /// IsMountainRailgun and IsPlainsTotemStaff compare against m_dropPrefab.name, so renaming
        /// one must be matched at every lookup.
        /// </summary>
        public const string PartCrystalPrefab = "PartWindCrystal";
        public const string PartHandlePrefab = "PartCarvedHandle";
        public const string PartBindingPrefab = "PartRunicBinding";
        public const string MeadowsStaffPrefab = "StaffMeadows";
        public const string BlackForestStaffPrefab = "StaffBlackForest";
        public const string SwampStaffPrefab = "StaffSwamp";
        public const string MountainStaffPrefab = "StaffMountain";
        public const string PlainsStaffPrefab = "StaffPlains";

        /// <summary>
        /// Short keys under which spell objects store per-instance values in their network data;
        /// every peer reads the same key string, so a change must land on all sides at once. The
        /// two RPC names must match the names the receiving components register;
        /// ExecutePurificationWave sends RpcPurifyPlayer with the heal amount as its single
        /// argument.
        /// </summary>
        internal const string ZdoKeyDuration = "cwp_dur";
        internal const string ZdoKeyOwnerPid = "cwp_opid";
        internal const string ZdoKeyQuality = "cwp_qual";
        internal const string ZdoKeyBeamStart = "cwp_bstart";
        internal const string ZdoKeyBeamEnd = "cwp_bend";
        internal const string ZdoKeyWaveRadius = "cwp_wrad";
        internal const string RpcPurifyPlayer = "CWP_RPC_PurifyPlayer";
        internal const string RpcTotemDespawn = "CWP_RPC_TotemDespawn";
        /// <summary>
        /// Compared as a full 3-D distance by IsPositionInsideAnyActivePlainsTotem, so height
        /// counts toward the 12 m: a player 10 m away horizontally and 7 m above the totem is
        /// outside, since 100 + 49 = 149 exceeds 144.
        /// </summary>
        public const float PlainsTotemZoneRadius = 12f;
        public const float MeadowsWindFlightRange = 21f;

        /// <summary>
        /// Filled by BindConfigs and null until it runs, which is why the per-quality getters below
        /// test for null and fall back to the same numbers as the bound defaults.
        /// </summary>
        public static ConfigEntry<float> MeadowsChestDropChance;
        public static ConfigEntry<float> MeadowsSlashDamage;
        public static ConfigEntry<float> MeadowsSlashPerLevel;
        public static ConfigEntry<float> MeadowsKnockbackForce;
        public static ConfigEntry<float> MeadowsEitrCost;
        public static ConfigEntry<string> MeadowsUpgradeRecipe;
        public static ConfigEntry<float> BlackForestEitrCost;
        public static ConfigEntry<float> BlackForestCleanseRadius;
        public static ConfigEntry<float> BlackForestBaseHeal;
        public static ConfigEntry<float> BlackForestExtraHealPerLevel;
        public static ConfigEntry<string> BlackForestRecipe;
        public static ConfigEntry<float> SwampEitrCost;
        public static ConfigEntry<float> SwampCloudDuration;
        public static ConfigEntry<float> SwampCloudRadius;
        public static ConfigEntry<float> SwampTickInterval;
        public static ConfigEntry<float> SwampPoisonDamage;
        public static ConfigEntry<float> SwampPoisonPerLevel;
        public static ConfigEntry<float> SwampSpiritDamage;
        public static ConfigEntry<float> SwampSpiritPerLevel;
        public static ConfigEntry<float> SwampEnemySlowPercent;
        public static ConfigEntry<float> SwampEnemySlowPerLevel;
        public static ConfigEntry<float> SwampEnemyMaxSlowPercent;
        public static ConfigEntry<string> SwampStaffRecipe;
        public static ConfigEntry<float> MountainDrawEitrPerSec;
        public static ConfigEntry<float> MountainDrawEitrExtraPerLevel;
        public static ConfigEntry<float> MountainLightningDamage;
        public static ConfigEntry<float> MountainLightningPerLevel;
        public static ConfigEntry<string> MountainStaffRecipe;
        public static ConfigEntry<float> PlainsEitrCost;
        public static ConfigEntry<float> PlainsFlatHealthCost;
        public static ConfigEntry<float> PlainsTotemDuration;
        public static ConfigEntry<float> PlainsTotemExtraDurationPerLevel;
        public static ConfigEntry<float> PlainsBuffLingerSeconds;
        public static ConfigEntry<float> PlainsPurificationHealMultiplier;
        public static ConfigEntry<string> PlainsStaffRecipe;

        /// <summary>
        /// Expiry time in Time.time per afflicted character. s_miasmaSlowPercent holds the slow
        /// percent for the same key; MarkCharacterMiasmaAfflicted writes both, and
        /// IsCharacterMiasmaAfflicted removes both together once the expiry has passed.
        /// </summary>
        internal static readonly Dictionary<Character, float> s_miasmaAfflicted = new Dictionary<Character, float>();
        internal static readonly Dictionary<Character, float> s_miasmaSlowPercent = new Dictionary<Character, float>();
        /// <summary>
        /// Every totem registered through RegisterDeployedTotem; readers here skip null or
        /// no-longer-alive zones rather than treating every entry as live. s_totemsByPlayer groups
        /// the same totems by player ID, and ID 0 is used for any owner that is not a Player.
        /// </summary>
        internal static readonly HashSet<PlainsBloodHarvestTotemZone> s_allActivePlainsTotems = new HashSet<PlainsBloodHarvestTotemZone>();
        internal static readonly Dictionary<long, List<PlainsBloodHarvestTotemZone>> s_totemsByPlayer = new Dictionary<long, List<PlainsBloodHarvestTotemZone>>();
        /// <summary>
        /// Expiry times for the Plains field's enemy slow and player buff; the Mark methods only
        /// ever move an expiry later, never earlier.
        /// </summary>
        internal static readonly Dictionary<Character, float> s_plainsSlowedEnemies = new Dictionary<Character, float>();
        internal static readonly Dictionary<Character, float> s_plainsBuffedPlayers = new Dictionary<Character, float>();
        /// <summary>
        /// Stable name hashes of the eight status effects the Purification wave removes, computed
        /// once when the class is first used; GetStableHashCode yields the same value on every run
        /// and every peer, so SEMan lookups by hash agree everywhere.
        /// </summary>
        private static readonly int[] s_vanillaCleanseDebuffHashes = new int[]
        {
            "Burning".GetStableHashCode(),
            "Poison".GetStableHashCode(),
            "Frost".GetStableHashCode(),
            "Tared".GetStableHashCode(),
            "Lightning".GetStableHashCode(),
            "Spirit".GetStableHashCode(),
            "Smoked".GetStableHashCode(),
            "Wet".GetStableHashCode()
        };

        /// <summary>
        /// Set only after a full successful registration; together with an ItemManager lookup it
        /// lets later calls skip rebuilding and only re-run chest injection.
        /// </summary>
        private static bool s_registered;

        /// <summary>
        /// Meshes, materials and icons loaded once by LoadAllStaffAssets, except s_bfMat and
        /// s_bfIcon, which BuildPurificationStaffMaterialAndIcon produces; the registration helpers
        /// read them when building each prefab.
        /// </summary>
        internal static Mesh s_partCrystalMesh;
        internal static Material s_partCrystalMat;
        internal static Sprite s_partCrystalIcon;
        internal static Mesh s_partHandleMesh;
        internal static Material s_partHandleMat;
        internal static Sprite s_partHandleIcon;
        internal static Mesh s_partBindingMesh;
        internal static Material s_partBindingMat;
        internal static Sprite s_partBindingIcon;
        internal static Mesh s_meadowsMesh;
        internal static Material s_meadowsMat;
        internal static Sprite s_meadowsIcon;
        internal static Mesh s_bfMesh;
        internal static Material s_bfMat;
        internal static Sprite s_bfIcon;
        internal static Mesh s_swampMesh;
        internal static Material s_swampMat;
        internal static Sprite s_swampIcon;
        internal static Mesh s_mountainMesh;
        internal static Material s_mountainMat;
        internal static Sprite s_mountainIcon;
        internal static Mesh s_plainsMesh;
        internal static Material s_plainsMat;
        internal static Sprite s_plainsIcon;
        internal static Mesh s_plainsTotemMesh;
        internal static Material s_plainsTotemMat;
        internal static Sprite s_plainsTotemIcon;

        /// <summary>
        /// Effect assets created on first request by their Get* methods and reused by every later
        /// call, so a caller that edits one changes it for all users.
        /// </summary>
        private static Material s_additiveFxMat;
        private static Texture2D s_softSmokePuffTex;
        private static Material s_softSmokeParticleMat;
        private static Texture2D s_rainStreakTex;
        private static Material s_bloodRainParticleMat;
        private static Texture2D s_windFangTex;
        private static Material s_windFangMat;
        private static Mesh s_crescentBladeMesh;

        /// <summary>
        /// Inactive, scene-persistent parent of every template object, so components on templates
        /// never wake; spawned copies are activated explicitly, as ExecutePurificationWave does
        /// when its clone is inactive.
        /// </summary>
        private static Transform s_templateRoot;
        private static GameObject s_windBladeProjPrefab;
        private static GameObject s_purificationTriggerProjPrefab;
        private static GameObject s_swampMiasmaProjPrefab;
        private static GameObject s_mountainDummyProjPrefab;
        private static GameObject s_plainsTotemProjPrefab;
        internal static GameObject s_purificationWaveNetPrefab;
        internal static GameObject s_swampMiasmaCloudPrefab;
        internal static GameObject s_mountainBeamNetPrefab;
        internal static GameObject s_plainsTotemZonePrefab;
        /// <summary>
        /// Hit effect lists borrowed from vanilla prefabs by EnsureSpellProjectileTemplates; each
        /// stays null if its source prefab or field is missing, so users must null-check.
        /// </summary>
        internal static EffectList s_vanillaFireHitEffects;
        internal static EffectList s_vanillaLightningHitEffects;
        internal static EffectList s_vanillaPoisonBombHitEffects;
        internal static EffectList s_vanillaBloodHitEffects;
        /// <summary>
        /// Template aura status effect and the hash of its asset name; SEMan lookups in this class
        /// use the hash, and a zero value means the template has not been built yet.
        /// </summary>
        internal static StatusEffect s_plainsBuffStatusEffect;
        internal static int s_plainsBuffStatusHash;

        /// <summary>
        /// Binds every staff setting as admin-only. The section string groups each staff's entries
        /// and the key identifies the stored value, so renaming a key makes BepInEx treat it as a
        /// new entry starting from its default. RegisterMagicStaff copies cost, damage and recipe
        /// values at registration time, so edits after that do not reach already registered items,
        /// while the per-quality getters read the live values on every call.
        /// </summary>
        public static void BindConfigs(ConfigFile config)
        {
            ConfigurationManagerAttributes attr = new ConfigurationManagerAttributes { IsAdminOnly = true };

            MeadowsChestDropChance = config.Bind("03. Weapon Pack - 4. Meadows Staff (Whispering Wind)", "MeadowsChestPartChance", 0.55f,
                new ConfigDescription("Chance (0.0 - 1.0) for each abandoned Meadows chest to contain 1-2 Whispering Wind Staff relic parts.", null, attr));
            MeadowsSlashDamage = config.Bind("03. Weapon Pack - 4. Meadows Staff (Whispering Wind)", "SlashDamageV2", 25f,
                new ConfigDescription("Base Wind Blade Slash damage at level 1 (25 Slash).", null, attr));
            MeadowsSlashPerLevel = config.Bind("03. Weapon Pack - 4. Meadows Staff (Whispering Wind)", "SlashDamagePerLevelV2", 15f,
                new ConfigDescription("Extra Slash damage per staff upgrade level (+15 Slash per level via Forge of Potential).", null, attr));
            MeadowsKnockbackForce = config.Bind("03. Weapon Pack - 4. Meadows Staff (Whispering Wind)", "KnockbackForce", 100f,
                new ConfigDescription("Exact Wind Blade knockback force (100).", null, attr));
            MeadowsEitrCost = config.Bind("03. Weapon Pack - 4. Meadows Staff (Whispering Wind)", "EitrCost", 18f,
                new ConfigDescription("Eitr cost per Wind Blade cast.", null, attr));
            // Recipe strings are comma-separated entries of three colon-separated fields, passed
            // unchanged to NewDualAxesPlugin.ParseAndAddRequirements; the Meadows default consumes
            // one of each relic part.
            MeadowsUpgradeRecipe = config.Bind("03. Weapon Pack - 4. Meadows Staff (Whispering Wind)", "RecipeV2", "PartWindCrystal:1:0,PartCarvedHandle:1:0,PartRunicBinding:1:0",
                new ConfigDescription("Workbench assembly recipe (upgrades are performed exclusively at the Forge of Potential).", null, attr));

            BlackForestEitrCost = config.Bind("03. Weapon Pack - 5. Black Forest Staff (Purification)", "EitrCost", 50f,
                new ConfigDescription("Eitr cost per Purification cast (default 50 Eitr, 0% HP cost).", null, attr));
            BlackForestCleanseRadius = config.Bind("03. Weapon Pack - 5. Black Forest Staff (Purification)", "CleanseRadiusMeters", 10f,
                new ConfigDescription("Radius in meters around the caster within which all players have debuffs cleansed and receive healing.", null, attr));
            BlackForestBaseHeal = config.Bind("03. Weapon Pack - 5. Black Forest Staff (Purification)", "BaseHealAmountV2", 30f,
                new ConfigDescription("Health restored at staff quality level 1 (+30 HP).", null, attr));
            // GetPurificationHealForQuality combines these two values as base + extra × (quality −
            // 1), so 30 + 10 × 2 = 50 HP at quality 3.
            BlackForestExtraHealPerLevel = config.Bind("03. Weapon Pack - 5. Black Forest Staff (Purification)", "ExtraHealPerLevelV2", 10f,
                new ConfigDescription("Additional health restored per staff upgrade level (+10 HP/lvl => 30 / 40 / 50 / 60 HP).", null, attr));
            BlackForestRecipe = config.Bind("03. Weapon Pack - 5. Black Forest Staff (Purification)", "Recipe", "Bronze:10:5,SurtlingCore:4:2,AncientSeed:5:2,TrophyGreydwarfShaman:1:0",
                new ConfigDescription("Forge level 1 recipe.", null, attr));

            SwampEitrCost = config.Bind("03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)", "EitrCost", 80f,
                new ConfigDescription("Eitr cost per Spirit Miasma cast.", null, attr));
            SwampCloudDuration = config.Bind("03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)", "CloudDurationSeconds", 8f,
                new ConfigDescription("Duration of the resistance-stripping Spirit Miasma cloud.", null, attr));
            SwampCloudRadius = config.Bind("03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)", "CloudRadiusMeters", 7.2f,
                new ConfigDescription("Radius of the Spirit Miasma cloud in meters.", null, attr));
            SwampTickInterval = config.Bind("03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)", "TickIntervalSecondsV2", 2.0f,
                new ConfigDescription("Interval in seconds between Spirit Miasma cloud pulses (default 2.0s).", null, attr));
            SwampPoisonDamage = config.Bind("03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)", "PoisonDamagePerTickV3", 5f,
                new ConfigDescription("Base Poison DoT damage applied per cloud pulse (5 Poison).", null, attr));
            SwampPoisonPerLevel = config.Bind("03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)", "PoisonDamagePerLevelV3", 0f,
                new ConfigDescription("Additional Poison damage per upgrade level (0 = fixed 5 Poison; upgrades scale enemy slow instead).", null, attr));
            SwampSpiritDamage = config.Bind("03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)", "SpiritDamagePerTickV2", 5f,
                new ConfigDescription("Base Spirit DoT damage applied per cloud pulse (5 Spirit).", null, attr));
            SwampSpiritPerLevel = config.Bind("03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)", "SpiritDamagePerLevelV3", 0f,
                new ConfigDescription("Additional Spirit damage per upgrade level (0 = fixed 5 Spirit; upgrades scale enemy slow instead).", null, attr));
            // These three feed GetSwampSlowPercentForQuality and the miasma bookkeeping, where the
            // maximum is itself clamped to 0–95 before it is used as a cap.
            SwampEnemySlowPercent = config.Bind("03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)", "BaseEnemySlowPercentV2", 10f,
                new ConfigDescription("Base movement speed reduction (%) at staff level 1 inside the Spirit Miasma cloud (default 10%).", null, attr));
            SwampEnemySlowPerLevel = config.Bind("03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)", "ExtraSlowPercentPerLevelV2", 5f,
                new ConfigDescription("Additional movement speed reduction (%) per staff upgrade level (+5%/lvl => 10% / 15% / 20% / 25%).", null, attr));
            SwampEnemyMaxSlowPercent = config.Bind("03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)", "MaxEnemySlowPercentV2", 25f,
                new ConfigDescription("Maximum movement speed reduction (%) from staff upgrades (default 25% cap).", null, attr));
            SwampStaffRecipe = config.Bind("03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)", "Recipe", "Iron:18:8,ElderBark:15:6,Guck:8:4,Chain:2:1,WitheredBone:4:2",
                new ConfigDescription("Forge level 2 recipe.", null, attr));

            MountainDrawEitrPerSec = config.Bind("03. Weapon Pack - 7. Mountain Staff (Thor Tuning Railgun)", "DrawEitrDrainPerSecond", 10f,
                new ConfigDescription("Base continuous Eitr drain per second while charging the Lightning Railgun at level 1.", null, attr));
            MountainDrawEitrExtraPerLevel = config.Bind("03. Weapon Pack - 7. Mountain Staff (Thor Tuning Railgun)", "DrawEitrDrainExtraPerLevel", 2f,
                new ConfigDescription("Additional Eitr drain per second added for each staff upgrade level (+2/s per level => 10, 12, 14, 16...).", null, attr));
            MountainLightningDamage = config.Bind("03. Weapon Pack - 7. Mountain Staff (Thor Tuning Railgun)", "LightningDamage", 150f,
                new ConfigDescription("Piercing Lightning damage at level 1 (3.0s charge).", null, attr));
            // The charge time mentioned in this description comes from
            // GetMountainRequiredChargeSecondsForQuality, not from any setting.
            MountainLightningPerLevel = config.Bind("03. Weapon Pack - 7. Mountain Staff (Thor Tuning Railgun)", "LightningDamagePerLevel", 150f,
                new ConfigDescription("Extra Lightning damage per upgrade level (+150/lvl => 150/300/450/600; +0.5s charge time per level).", null, attr));
            MountainStaffRecipe = config.Bind("03. Weapon Pack - 7. Mountain Staff (Thor Tuning Railgun)", "Recipe", "Silver:20:10,Crystal:8:4,Obsidian:15:6,TrophyWolf:2:1",
                new ConfigDescription("Forge level 3 recipe.", null, attr));

            PlainsEitrCost = config.Bind("03. Weapon Pack - 8. Plains Staff (Blood Harvest)", "EitrCostV2", 75f,
                new ConfigDescription("Fixed Eitr cost per Blood Totem deployment (75 Eitr).", null, attr));
            PlainsFlatHealthCost = config.Bind("03. Weapon Pack - 8. Plains Staff (Blood Harvest)", "FlatHealthCostV2", 50f,
                new ConfigDescription("Fixed flat Health cost per Blood Totem deployment (50 HP).", null, attr));
            PlainsTotemDuration = config.Bind("03. Weapon Pack - 8. Plains Staff (Blood Harvest)", "TotemDurationSecondsV2", 15f,
                new ConfigDescription("Base lifetime of the deployed Blood Totem field in seconds at level 1 (15s).", null, attr));
            PlainsTotemExtraDurationPerLevel = config.Bind("03. Weapon Pack - 8. Plains Staff (Blood Harvest)", "ExtraSecondsPerLevelV2", 15f,
                new ConfigDescription("Additional Blood Totem duration in seconds per upgrade level (+15s/lvl => 15 / 30 / 45 / 60s).", null, attr));
            PlainsBuffLingerSeconds = config.Bind("03. Weapon Pack - 8. Plains Staff (Blood Harvest)", "FieldBuffLingerSeconds", 5f,
                new ConfigDescription("Duration in seconds that the Blood Totem aura persists on players after stepping out of the totem's field (default 5s).", null, attr));
            PlainsPurificationHealMultiplier = config.Bind("03. Weapon Pack - 8. Plains Staff (Blood Harvest)", "PurificationHealMultiplier", 1.5f,
                new ConfigDescription("Healing multiplier applied to Staff of Purification (2nd staff) when cast inside or empowered by the Blood Totem field (default 1.5x).", null, attr));
            PlainsStaffRecipe = config.Bind("03. Weapon Pack - 8. Plains Staff (Blood Harvest)", "RecipeV3", "BlackMetal:25:10,GoblinTotem:1:1,LinenThread:15:6,LoxPelt:4:2",
                new ConfigDescription("Forge level 4 recipe.", null, attr));
        }

        /// <summary>
        /// Returns false while Localization.instance is still null, so callers during early startup
        /// get false instead of an exception.
        /// </summary>
        internal static bool IsRussianLanguageSelected()
        {
            return Localization.instance != null && Localization.instance.GetSelectedLanguage() == "Russian";
        }

        /// <summary>
        /// Adds English and Russian strings for every token the parts, staves, aura status effect
        /// and messages use. Keys are written without the $ that item and status-effect fields put
        /// in front of them, and both language blocks carry the same key set.
        /// </summary>
        public static void RegisterLocalizations()
        {
            CustomLocalization loc = LocalizationManager.Instance.GetLocalization();
            loc.AddTranslation("English", new Dictionary<string, string>
            {
                { "item_part_windcrystal", "Wind Crystal Shard" },
                { "item_part_windcrystal_desc", "A sky-blue quartz shard humming with restless gusts. Found in abandoned Meadows dwellings; one of three parts of the Staff of Whispering Wind." },
                { "item_part_carvedhandle", "Carved Ashwood Handle" },
                { "item_part_carvedhandle_desc", "An ancient ashwood staff grip wrapped in weathered deer leather. Found in abandoned Meadows chests." },
                { "item_part_runicbinding", "Runic Antler Binding" },
                { "item_part_runicbinding_desc", "A braided leather binding set with Eikthyr-carved bone prongs designed to cradle a wind crystal." },
                { "item_staff_meadows", "Staff of Whispering Wind" },
                { "item_staff_meadows_desc", "Assembled from forgotten Meadows relics. Releases piercing crescent blades of compressed wind with powerful knockback (21m range)." },
                { "item_staff_blackforest", "Staff of Purification" },
                { "item_staff_blackforest_desc", "A shamanic Black Forest staff crowned with a living emerald heart. Releases a radiant 10m wave of forest vitality that cleanses all combat injuries and negative status effects on allies and summoned skeletons before restoring health (+30/40/50/60 HP by level; x1.5 stronger inside a Blood Totem field)." },
                { "item_staff_swamp", "Censer of Restless Spirit" },
                { "item_staff_swamp_desc", "A rusted iron censer forged from crypt chains and bog roots. Hurls spirit miasma that detonates into an 8-second cloud pulsing Poison and Spirit DoT ticks every 2 seconds, slowing enemies by 10/15/20/25% by level (max 25%), and stripping ALL enemy damage resistances." },
                { "item_staff_mountain", "Thor's Thunder Tuning Staff" },
                { "item_staff_mountain_desc", "A silver-obsidian tuning fork etched with Thor's knot. Hold to charge and release a piercing hitscan lightning railgun beam through foes, trees, and structures." },
                { "item_staff_mountain_eitrhold", "Eitr drain" },
                { "item_staff_mountain_chargetime", "Charge time" },
                { "item_staff_plains", "Staff of Blood Harvest" },
                { "item_staff_plains_desc", "A Black Metal ritual staff that deploys a Blood Ritual Totem (15/30/45/60s by level, max 1 active totem) summoning a crimson rainstorm. Inside the blood rain, the aura has no timer (and lingers 5s after leaving), enemies move 40% slower, Staff of Purification healing is 1.5x stronger, and players & summoned skeletons gain +10% move speed, +50% HP & Eitr regen, and -30% to all action costs." },
                { "se_plains_bloodfield_name", "Blood Totem Aura" },
                { "se_plains_bloodfield_tooltip", "<color=#D8C8A8><i>Empowered within the crimson rain of the Blood Harvest Totem.</i></color>\n\n• Movement Speed: <color=#80E878>+10%</color>\n• Health Regeneration (Players & Skeletons): <color=#80E878>+50%</color>\n• Eitr Regeneration: <color=#80E878>+50%</color>\n• Stamina, Eitr & Health Action Costs: <color=#80E878>-30%</color>\n• Staff of Purification Healing: <color=#80E878>x1.5</color>\n• <color=#FFD278>Field Debuff</color>: Enemies inside are slowed by <color=#80E878>40%</color>" },
                { "msg_bf_cleansed", "Purified" },
                { "msg_mtn_fizzle", "Charge aborted! Hold until 100% charged" }
            });
            loc.AddTranslation("Russian", new Dictionary<string, string>
            {
                { "item_part_windcrystal", "Осколок Кристалла Ветра" },
                { "item_part_windcrystal_desc", "Небесно-голубой осколок кварца, в котором поёт ветер Лугов. Находится в сундуках заброшенных построек — одна из трёх частей Посоха Шепчущего Ветра." },
                { "item_part_carvedhandle", "Резная Ясеневая Рукоять" },
                { "item_part_carvedhandle_desc", "Древнее древко из ясеня, обмотанное выделанной оленьей кожей. Часть забытого посоха Лугов." },
                { "item_part_runicbinding", "Руническая Перевязь из Рога" },
                { "item_part_runicbinding_desc", "Плетёное крепление с роговыми зубцами и рунами ветра, удерживающее магический кристалл." },
                { "item_staff_meadows", "Посох Шепчущего Ветра" },
                { "item_staff_meadows_desc", "Собранный из древних реликвий Лугов посох магии стихий. Выпускает мощно отбрасывающие пронзающие серпы сжатого ветра на дальность 21 м." },
                { "item_staff_blackforest", "Посох Очищения" },
                { "item_staff_blackforest_desc", "Шаманский посох Чёрного Леса с живым изумрудным кристаллом на магии крови. Выпускает вокруг заклинателя целебную волну радиусом 10 м, снимающую все боевые травмы и негативные эффекты и восстанавливающую здоровье игрокам и призванным скелетам (+30/40/50/60 HP по уровню; в 1,5 раза сильнее в поле Кровавого Тотема)." },
                { "item_staff_swamp", "Кадило Беспокойного Духа" },
                { "item_staff_swamp_desc", "Болотное кадило магии стихий на ржавых цепях. Взрывает духовную миазму, оставляя на 8 секунд широкое облако дыма: накладывает тикающий урон ядом и духом каждые 2 секунды, замедляет бег врагов на 10/15/20/25% по уровню (макс. 25%) и полностью снимает все сопротивления и иммунитеты к урону." },
                { "item_staff_mountain", "Громовой Камертон Тора" },
                { "item_staff_mountain_desc", "Серебряно-обсидиановый рейлган магии стихий со знаком Тора. При полной зарядке выпускает мощный луч молнии навылет сквозь врагов, деревья и постройки." },
                { "item_staff_mountain_eitrhold", "Расход эйтра" },
                { "item_staff_mountain_chargetime", "Время зарядки" },
                { "item_staff_plains", "Посох Кровавой Жатвы" },
                { "item_staff_plains_desc", "Ритуальный посох Равнин на магии крови (75 Эйтра и 50 HP, 15/30/45/60 сек. по уровню, лимит: 1 тотем). Призывает кровавый дождь в области тотема: пока вы внутри круга, бафф действует без таймера (а при выходе длится ещё 5 сек.), враги замедлены на 40%, исцеление Посоха Очищения усилено в 1,5 раза, а игроки и призванные скелеты получают +10% скорости, -30% всех затрат и +50% регенерации HP и эйтра." },
                { "se_plains_bloodfield_name", "Поле Кровавого Тотема" },
                { "se_plains_bloodfield_tooltip", "<color=#D8C8A8><i>Благословение ритуального дождя Посоха Кровавой Жатвы.</i></color>\n\n• Скорость передвижения: <color=#80E878>+10%</color>\n• Восстановление здоровья (игроки и скелеты): <color=#80E878>+50%</color>\n• Восстановление Эйтра: <color=#80E878>+50%</color>\n• Затраты выносливости, Эйтра и здоровья: <color=#80E878>-30%</color>\n• Исцеление Посоха Очищения: <color=#80E878>x1.5</color>\n• <color=#FFD278>Подавление</color>: враги в круге замедлены на <color=#80E878>40%</color>" },
                { "msg_bf_cleansed", "Очищение" },
                { "msg_mtn_fizzle", "Заряд сорвался! Удерживайте до полной зарядки" }
            });
        }

        /// <summary>
        /// Does nothing unless the plugin is active. Order matters: LoadAllStaffAssets must run
        /// before EnsureSpellProjectileTemplates because the aura status effect takes its icon from
        /// s_plainsTotemIcon, and the parts must be registered before InjectMeadowsChestDrops,
        /// which returns early if any part prefab is missing. Any exception is logged and leaves
        /// s_registered false, so a later call walks the full path again.
        /// </summary>
        public static void RegisterAllStavesAndParts()
        {
            if (!NewDualAxesPlugin.IsActive) return;
            try
            {
                // Fast path for repeat calls: registration already succeeded and the Meadows staff
                // is still known to ItemManager, so only the chest drop tables are refreshed.
                if (s_registered && ItemManager.Instance.GetItem(MeadowsStaffPrefab) != null)
                {
                    InjectMeadowsChestDrops();
                    return;
                }

                Shader shader = NewDualAxesPlugin.FindValheimStandardShader();
                LoadAllStaffAssets(shader);
                EnsureSpellProjectileTemplates();

                RegisterRelicPart(PartCrystalPrefab, "$item_part_windcrystal", "$item_part_windcrystal_desc", s_partCrystalMesh, s_partCrystalMat, s_partCrystalIcon, 0.26f, 0.5f);
                RegisterRelicPart(PartHandlePrefab, "$item_part_carvedhandle", "$item_part_carvedhandle_desc", s_partHandleMesh, s_partHandleMat, s_partHandleIcon, 0.58f, 1.0f);
                RegisterRelicPart(PartBindingPrefab, "$item_part_runicbinding", "$item_part_runicbinding_desc", s_partBindingMesh, s_partBindingMat, s_partBindingIcon, 0.22f, 0.5f);

                // The parts are already registered when this lookup fails, so a missing donor
                // leaves the parts in place but registers no staves.
                string donorName = FindStaffDonorName();
                if (string.IsNullOrEmpty(donorName))
                {
                    if (NewDualAxesPlugin.ModLogger != null)
                        NewDualAxesPlugin.ModLogger.LogError("[MagicStaves] Could not find vanilla StaffFireball/StaffIceShards donor prefab!");
                    return;
                }

                // Arguments after the recipe are eitr cost, draw eitr per second, health
                // percentage cost, projectile prefab and speed, then base and per-level slash,
                // lightning, spirit and poison, the railgun flag, max quality, attack force, tool
                // tier, block power and durability. Meadows is the only Workbench staff and the
                // only one built from the relic-part recipe.
                RegisterMagicStaff(MeadowsStaffPrefab, donorName, "$item_staff_meadows", "$item_staff_meadows_desc", s_meadowsIcon, s_meadowsMesh, s_meadowsMat, 2.13f, new Color(0.4f, 0.92f, 1.0f), 1.0f,
                    Skills.SkillType.ElementalMagic, CraftingStations.Workbench, 1, MeadowsUpgradeRecipe.Value, MeadowsEitrCost.Value, 0f, 0f,
                    s_windBladeProjPrefab, 25f, MeadowsSlashDamage.Value, MeadowsSlashPerLevel.Value, 0f, 0f, 0f, 0f, 0f, 0f, false, 4, MeadowsKnockbackForce.Value, 0, 20f, 160f);

                RegisterMagicStaff(BlackForestStaffPrefab, donorName, "$item_staff_blackforest", "$item_staff_blackforest_desc", s_bfIcon, s_bfMesh, s_bfMat, 2.16f, new Color(0.24f, 0.96f, 0.5f), 1.02f,
                    Skills.SkillType.BloodMagic, CraftingStations.Forge, 1, BlackForestRecipe.Value, BlackForestEitrCost.Value, 0f, 0f,
                    s_purificationTriggerProjPrefab, 1f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, false, 4, 0f, 1, 28f, 180f);
                // Runs after RegisterMagicStaff because it finds the staff through ItemManager and
                // edits the registered prefab's attack in place.
                ApplyStaffShieldRadialCastAnimation(BlackForestStaffPrefab);

                RegisterMagicStaff(SwampStaffPrefab, donorName, "$item_staff_swamp", "$item_staff_swamp_desc", s_swampIcon, s_swampMesh, s_swampMat, 2.2f, new Color(0.22f, 1f, 0.58f), 0.9f,
                    Skills.SkillType.ElementalMagic, CraftingStations.Forge, 2, SwampStaffRecipe.Value, SwampEitrCost.Value, 0f, 0f,
                    s_swampMiasmaProjPrefab, 20f, 0f, 0f, 0f, 0f, SwampSpiritDamage.Value, SwampSpiritPerLevel.Value, SwampPoisonDamage.Value, SwampPoisonPerLevel.Value, false, 4, 25f, 2, 34f, 200f);

                // The railgun prefers a lightning staff or crossbow donor and falls back to the
                // general staff donor when none of those prefabs exists.
                string dundrDonor = FindDundrDonorName(donorName);
                // Eitr cost is 0 here and the per-second draw drain is passed instead; the true
                // railgun flag switches RegisterMagicStaff into its bow-draw branch.
                RegisterMagicStaff(MountainStaffPrefab, dundrDonor, "$item_staff_mountain", "$item_staff_mountain_desc", s_mountainIcon, s_mountainMesh, s_mountainMat, 2.28f, new Color(0.35f, 0.8f, 1f), 1.08f,
                    Skills.SkillType.ElementalMagic, CraftingStations.Forge, 3, MountainStaffRecipe.Value, 0f, MountainDrawEitrPerSec.Value, 0f,
                    s_mountainDummyProjPrefab, 60f, 0f, 0f, MountainLightningDamage.Value, MountainLightningPerLevel.Value, 0f, 0f, 0f, 0f, true, 4, 55f, 3, 40f, 220f);

                // The trailing argument is the flat health cost, which also turns on
                // m_attackHealthLowBlockUse for this staff only.
                RegisterMagicStaff(PlainsStaffPrefab, donorName, "$item_staff_plains", "$item_staff_plains_desc", s_plainsIcon, s_plainsMesh, s_plainsMat, 2.26f, new Color(1f, 0.12f, 0.16f), 1.05f,
                    Skills.SkillType.BloodMagic, CraftingStations.Forge, 4, PlainsStaffRecipe.Value, PlainsEitrCost.Value, 0f, 0f,
                    s_plainsTotemProjPrefab, 24f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, false, 4, 25f, 4, 48f, 240f, PlainsFlatHealthCost.Value);

                InjectMeadowsChestDrops();
                // Reached only after every step above succeeded; an early return or an exception
                // leaves the flag false.
                s_registered = true;

                if (NewDualAxesPlugin.ModLogger != null)
                    NewDualAxesPlugin.ModLogger.LogInfo("[MagicStaves] Registered 3 Meadows relic parts + 5 Magic Staves (v1.0.0)!");
            }
            catch (Exception ex)
            {
                if (NewDualAxesPlugin.ModLogger != null)
                    NewDualAxesPlugin.ModLogger.LogError("[MagicStaves] Failed to register staves: " + ex);
            }
        }

        /// <summary>
        /// Returns the first candidate PrefabManager knows, so earlier names win; null when none is
        /// loaded, which aborts staff registration.
        /// </summary>
        private static string FindStaffDonorName()
        {
            string[] candidates = { "StaffFireball", "StaffIceShards", "StaffClusterbomb", "StaffSkeleton" };
            for (int i = 0; i < candidates.Length; i++)
            {
                if (PrefabManager.Instance.GetPrefab(candidates[i]) != null)
                    return candidates[i];
            }
            return null;
        }

        /// <summary>
        /// Same first-match search over lightning and crossbow donors, returning the general staff
        /// donor instead of null when none is found.
        /// </summary>
        private static string FindDundrDonorName(string fallbackStaffDonor)
        {
            string[] candidates = { "StaffLightning", "CrossbowArbalest", "CrossbowRipper" };
            for (int i = 0; i < candidates.Length; i++)
            {
                if (PrefabManager.Instance.GetPrefab(candidates[i]) != null)
                    return candidates[i];
            }
            return fallbackStaffDonor;
        }

        /// <summary>
        /// Guarded by s_meadowsMesh alone: once that mesh is set the whole method is skipped, even
        /// if another asset failed. The arguments after the texture names are a per-material float
        /// and an emission tint, several multiplied above 1 to brighten the glow.
        /// </summary>
        private static void LoadAllStaffAssets(Shader shader)
        {
            if (s_meadowsMesh != null) return;

            s_partCrystalMesh = NewDualAxesPlugin.LoadEmbeddedMesh("Part_WindCrystal.bin.gz", "Part_WindCrystal");
            s_partCrystalIcon = NewDualAxesPlugin.LoadEmbeddedSprite("Part_WindCrystal_Icon.png");
            s_partCrystalMat = NewDualAxesPlugin.BuildValheimMaterial(shader, "Mat_Part_WindCrystal", "Part_WindCrystal_Albedo.png", "Part_WindCrystal_Roughness.png", "Part_WindCrystal_Normal.png", "Part_WindCrystal_Emission.png", 0.25f, new Color(0.55f, 0.95f, 1.0f) * 2.2f);

            s_partHandleMesh = NewDualAxesPlugin.LoadEmbeddedMesh("Part_CarvedHandle.bin.gz", "Part_CarvedHandle");
            s_partHandleIcon = NewDualAxesPlugin.LoadEmbeddedSprite("Part_CarvedHandle_Icon.png");
            s_partHandleMat = NewDualAxesPlugin.BuildValheimMaterial(shader, "Mat_Part_CarvedHandle", "Part_CarvedHandle_Albedo.png", "Part_CarvedHandle_Roughness.png", "Part_CarvedHandle_Normal.png", "Part_CarvedHandle_Emission.png", 0.15f, Color.white);

            s_partBindingMesh = NewDualAxesPlugin.LoadEmbeddedMesh("Part_RunicBinding.bin.gz", "Part_RunicBinding");
            s_partBindingIcon = NewDualAxesPlugin.LoadEmbeddedSprite("Part_RunicBinding_Icon.png");
            s_partBindingMat = NewDualAxesPlugin.BuildValheimMaterial(shader, "Mat_Part_RunicBinding", "Part_RunicBinding_Albedo.png", "Part_RunicBinding_Roughness.png", "Part_RunicBinding_Normal.png", "Part_RunicBinding_Emission.png", 0.2f, new Color(0.45f, 0.9f, 1.0f) * 1.5f);

            s_meadowsMesh = NewDualAxesPlugin.LoadEmbeddedMesh("MeadowsStaff.bin.gz", "MeadowsStaff");
            s_meadowsIcon = NewDualAxesPlugin.LoadEmbeddedSprite("MeadowsStaff_Icon.png");
            s_meadowsMat = NewDualAxesPlugin.BuildValheimMaterial(shader, "Mat_MeadowsStaff", "MeadowsStaff_Albedo.png", "MeadowsStaff_Roughness.png", "MeadowsStaff_Normal.png", "MeadowsStaff_Emission.png", 0.25f, Color.white * 2.0f);

            s_bfMesh = NewDualAxesPlugin.LoadEmbeddedMesh("BlackForestStaff.bin.gz", "BlackForestStaff");
            // The purification staff's textures are recoloured in code, so its material and icon
            // come from a dedicated builder rather than BuildValheimMaterial.
            BuildPurificationStaffMaterialAndIcon(shader, out s_bfMat, out s_bfIcon);

            s_swampMesh = NewDualAxesPlugin.LoadEmbeddedMesh("SwampStaff.bin.gz", "SwampStaff");
            s_swampIcon = NewDualAxesPlugin.LoadEmbeddedSprite("SwampStaff_Icon.png");
            s_swampMat = NewDualAxesPlugin.BuildValheimMaterial(shader, "Mat_SwampStaff", "SwampStaff_Albedo.png", "SwampStaff_Roughness.png", "SwampStaff_Normal.png", "SwampStaff_Emission.png", 0.68f, Color.white * 2.2f);

            s_mountainMesh = NewDualAxesPlugin.LoadEmbeddedMesh("MountainStaff.bin.gz", "MountainStaff");
            s_mountainIcon = NewDualAxesPlugin.LoadEmbeddedSprite("MountainStaff_Icon.png");
            s_mountainMat = NewDualAxesPlugin.BuildValheimMaterial(shader, "Mat_MountainStaff", "MountainStaff_Albedo.png", "MountainStaff_Roughness.png", "MountainStaff_Normal.png", "MountainStaff_Emission.png", 0.85f, Color.white * 2.4f);

            s_plainsMesh = NewDualAxesPlugin.LoadEmbeddedMesh("PlainsStaff.bin.gz", "PlainsStaff");
            s_plainsIcon = NewDualAxesPlugin.LoadEmbeddedSprite("PlainsStaff_Icon.png");
            s_plainsMat = NewDualAxesPlugin.BuildValheimMaterial(shader, "Mat_PlainsStaff", "PlainsStaff_Albedo.png", "PlainsStaff_Roughness.png", "PlainsStaff_Normal.png", "PlainsStaff_Emission.png", 0.8f, Color.white * 2.3f);

            s_plainsTotemMesh = NewDualAxesPlugin.LoadEmbeddedMesh("PlainsHarvestTotem.bin.gz", "PlainsHarvestTotem");
            s_plainsTotemIcon = NewDualAxesPlugin.LoadEmbeddedSprite("PlainsHarvestTotem_Icon.png");
            s_plainsTotemMat = NewDualAxesPlugin.BuildValheimMaterial(shader, "Mat_PlainsHarvestTotem", "PlainsHarvestTotem_Albedo.png", "PlainsHarvestTotem_Roughness.png", "PlainsHarvestTotem_Normal.png", "PlainsHarvestTotem_Emission.png", 0.75f, Color.white * 2.5f);
        }

        /// <summary>
        /// Builds one shared additive particle material on first use. Shaders are tried from the
        /// particle shader down to the game's standard shader, and each property is set only if the
        /// chosen shader has it. SrcAlpha/One blending adds colour over what is behind, ZWrite off
        /// keeps the effect from hiding objects behind it, and queue 3000 draws it with transparent
        /// geometry.
        /// </summary>
        internal static Material GetAdditiveFxMaterial()
        {
            if (s_additiveFxMat != null) return s_additiveFxMat;
            Shader shader = Shader.Find("Particles/Standard Unlit");
            if (shader == null) shader = Shader.Find("Legacy Shaders/Particles/Additive");
            if (shader == null) shader = Shader.Find("Sprites/Default");
            if (shader == null) shader = NewDualAxesPlugin.FindValheimStandardShader();
            s_additiveFxMat = new Material(shader);
            s_additiveFxMat.name = "Mat_MagicStaves_FX";
            if (s_additiveFxMat.HasProperty("_Mode")) s_additiveFxMat.SetFloat("_Mode", 4);
            if (s_additiveFxMat.HasProperty("_SrcBlend")) s_additiveFxMat.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
            if (s_additiveFxMat.HasProperty("_DstBlend")) s_additiveFxMat.SetInt("_DstBlend", (int)BlendMode.One);
            if (s_additiveFxMat.HasProperty("_ZWrite")) s_additiveFxMat.SetInt("_ZWrite", 0);
            s_additiveFxMat.renderQueue = 3000;
            return s_additiveFxMat;
        }

        /// <summary>
        /// Generates a 128×128 noisy smoke puff once and caches it. Pixel coordinates map to u and
        /// v in −1..1, so r is the distance from the centre, and every pixel at r ≥ 1 is fully
        /// transparent white.
        /// </summary>
        internal static Texture2D GetSoftSmokePuffTexture()
        {
            if (s_softSmokePuffTex != null) return s_softSmokePuffTex;
            const int S = 128;
            s_softSmokePuffTex = new Texture2D(S, S, TextureFormat.RGBA32, mipChain: true);
            s_softSmokePuffTex.name = "Tex_MagicStaves_SoftSmokePuff";
            s_softSmokePuffTex.wrapMode = TextureWrapMode.Clamp;
            s_softSmokePuffTex.filterMode = FilterMode.Bilinear;

            Color[] pixels = new Color[S * S];
            float inv = 1f / (S - 1);
            for (int y = 0; y < S; y++)
            {
                float v = y * inv * 2f - 1f;
                for (int x = 0; x < S; x++)
                {
                    float u = x * inv * 2f - 1f;
                    float r = Mathf.Sqrt(u * u + v * v);
                    if (r >= 1f)
                    {
                        pixels[y * S + x] = new Color(1f, 1f, 1f, 0f);
                        continue;
                    }

                    // Three Perlin octaves at rising frequency, each sampled at its own offset so
                    // they read different parts of the noise field, weighted 0.55, 0.30 and 0.15
                    // into blob.
                    float n1 = Mathf.PerlinNoise(u * 2.1f + 4.3f, v * 2.1f + 7.9f);
                    float n2 = Mathf.PerlinNoise(u * 4.4f + 13.7f, v * 4.4f + 2.5f);
                    float n3 = Mathf.PerlinNoise(u * 8.5f + 21.1f, v * 8.5f + 16.4f);
                    float blob = n1 * 0.55f + n2 * 0.30f + n3 * 0.15f;
                    // Moves the apparent radius in or out by up to ±0.13 from noise, scaled by r
                    // so the centre keeps its shape and only the rim turns ragged; rr is clamped
                    // back to 0–1.
                    float boundaryJitter = (blob - 0.5f) * 0.26f * Mathf.Clamp01(r * 1.35f);
                    float rr = Mathf.Clamp01(r + boundaryJitter);

                    // Mathf.SmoothStep(0, 0.96, r) eases from 0 to 0.96 as r goes 0 to 1, so
                    // edgeFade eases from 1 at the centre toward 0.04 at the rim, while
                    // sharedFalloff is a smoothstep of 1 − rr. At the centre r ≈ 0, so rr ≈ 0, d =
                    // 1, both factors are 1, and alpha is Lerp(0.62, 1.22, blob): 0.92 for blob
                    // 0.5.
                    float edgeFade = 1f - Mathf.SmoothStep(0f, 0.96f, r);
                    float d = 1f - rr;
                    float sharedFalloff = d * d * (3f - 2f * d);
                    float alpha = Mathf.Clamp01(sharedFalloff * edgeFade * Mathf.Lerp(0.62f, 1.22f, blob));
                    // Green stays at 1 while red and blue vary with noise between 0.84 and 1, blue
                    // slightly lower, giving a faint green tint.
                    float gray = Mathf.Lerp(0.84f, 1f, blob);
                    pixels[y * S + x] = new Color(gray, 1f, gray * 0.96f, alpha);
                }
            }

            s_softSmokePuffTex.SetPixels(pixels);
            // Generates mipmaps from the written pixels and keeps the texture readable on the CPU.
            s_softSmokePuffTex.Apply(updateMipmaps: true, makeNoLongerReadable: false);
            return s_softSmokePuffTex;
        }

        /// <summary>
        /// Alpha-blended counterpart of the additive material (SrcAlpha/OneMinusSrcAlpha), textured
        /// with the smoke puff. Culling is off so particles show from both sides, soft particles
        /// are switched on only if the shader exposes the toggle, and the keywords leave plain
        /// alpha blending on with alpha test and premultiply off.
        /// </summary>
        internal static Material GetSoftSmokeParticleMaterial()
        {
            if (s_softSmokeParticleMat != null) return s_softSmokeParticleMat;
            Shader shader = Shader.Find("Particles/Standard Unlit");
            if (shader == null) shader = Shader.Find("Legacy Shaders/Particles/Alpha Blended");
            if (shader == null) shader = Shader.Find("Sprites/Default");
            if (shader == null) shader = NewDualAxesPlugin.FindValheimStandardShader();
            s_softSmokeParticleMat = new Material(shader);
            s_softSmokeParticleMat.name = "Mat_MagicStaves_SoftSmoke";
            Texture2D puff = GetSoftSmokePuffTexture();
            s_softSmokeParticleMat.mainTexture = puff;
            if (s_softSmokeParticleMat.HasProperty("_MainTex")) s_softSmokeParticleMat.SetTexture("_MainTex", puff);
            if (s_softSmokeParticleMat.HasProperty("_Mode")) s_softSmokeParticleMat.SetFloat("_Mode", 2);
            if (s_softSmokeParticleMat.HasProperty("_ColorMode")) s_softSmokeParticleMat.SetFloat("_ColorMode", 0);
            if (s_softSmokeParticleMat.HasProperty("_SrcBlend")) s_softSmokeParticleMat.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
            if (s_softSmokeParticleMat.HasProperty("_DstBlend")) s_softSmokeParticleMat.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
            if (s_softSmokeParticleMat.HasProperty("_ZWrite")) s_softSmokeParticleMat.SetInt("_ZWrite", 0);
            if (s_softSmokeParticleMat.HasProperty("_Cull")) s_softSmokeParticleMat.SetInt("_Cull", (int)CullMode.Off);
            if (s_softSmokeParticleMat.HasProperty("_SoftParticlesEnabled"))
            {
                s_softSmokeParticleMat.SetFloat("_SoftParticlesEnabled", 1f);
                s_softSmokeParticleMat.EnableKeyword("_SOFTPARTICLES_ON");
            }
            s_softSmokeParticleMat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            s_softSmokeParticleMat.DisableKeyword("_ALPHATEST_ON");
            s_softSmokeParticleMat.EnableKeyword("_ALPHABLEND_ON");
            s_softSmokeParticleMat.color = Color.white;
            if (s_softSmokeParticleMat.HasProperty("_Color")) s_softSmokeParticleMat.SetColor("_Color", Color.white);
            if (s_softSmokeParticleMat.HasProperty("_TintColor")) s_softSmokeParticleMat.SetColor("_TintColor", new Color(1f, 1f, 1f, 1f));
            s_softSmokeParticleMat.renderQueue = 3000;
            return s_softSmokeParticleMat;
        }

        /// <summary>
        /// Builds a 64×64 round dot once for the blood rain material, with zero alpha at r ≥ 0.96.
        /// Because Mathf.SmoothStep eases between 0.08 and 0.94, fade starts at 0.92 in the centre
        /// and falls with r; alpha is fade squared. At r = 0.5 fade is 0.49, alpha 0.24 and the
        /// grey level 0.91.
        /// </summary>
        internal static Texture2D GetRainStreakTexture()
        {
            if (s_rainStreakTex != null) return s_rainStreakTex;
            const int W = 64;
            const int H = 64;
            s_rainStreakTex = new Texture2D(W, H, TextureFormat.RGBA32, mipChain: true);
            s_rainStreakTex.name = "Tex_MagicStaves_BloodRainStreak";
            s_rainStreakTex.wrapMode = TextureWrapMode.Clamp;
            s_rainStreakTex.filterMode = FilterMode.Bilinear;
            Color[] px = new Color[W * H];
            float inv = 1f / (W - 1);
            for (int y = 0; y < H; y++)
            {
                float v = y * inv * 2f - 1f;
                for (int x = 0; x < W; x++)
                {
                    float u = x * inv * 2f - 1f;
                    float r = Mathf.Sqrt(u * u + v * v);
                    if (r >= 0.96f)
                    {
                        px[y * W + x] = new Color(1f, 1f, 1f, 0f);
                        continue;
                    }
                    float fade = 1f - Mathf.SmoothStep(0.08f, 0.94f, r);
                    float alpha = Mathf.Clamp01(fade * fade);
                    float c = Mathf.Lerp(0.82f, 1f, fade);
                    px[y * W + x] = new Color(c, c, c, alpha);
                }
            }
            s_rainStreakTex.SetPixels(px);
            s_rainStreakTex.Apply(updateMipmaps: true, makeNoLongerReadable: false);
            return s_rainStreakTex;
        }

        /// <summary>
        /// Same alpha-blended setup as the smoke material, but textured with the rain dot and
        /// without the soft-particle toggle; the white tint leaves the texture colours unchanged by
        /// the material.
        /// </summary>
        internal static Material GetBloodRainParticleMaterial()
        {
            if (s_bloodRainParticleMat != null) return s_bloodRainParticleMat;
            Shader shader = Shader.Find("Particles/Standard Unlit");
            if (shader == null) shader = Shader.Find("Legacy Shaders/Particles/Alpha Blended");
            if (shader == null) shader = Shader.Find("Sprites/Default");
            if (shader == null) shader = NewDualAxesPlugin.FindValheimStandardShader();
            s_bloodRainParticleMat = new Material(shader);
            s_bloodRainParticleMat.name = "Mat_MagicStaves_BloodRain";
            Texture2D tex = GetRainStreakTexture();
            s_bloodRainParticleMat.mainTexture = tex;
            if (s_bloodRainParticleMat.HasProperty("_MainTex")) s_bloodRainParticleMat.SetTexture("_MainTex", tex);
            if (s_bloodRainParticleMat.HasProperty("_Mode")) s_bloodRainParticleMat.SetFloat("_Mode", 2);
            if (s_bloodRainParticleMat.HasProperty("_ColorMode")) s_bloodRainParticleMat.SetFloat("_ColorMode", 0);
            if (s_bloodRainParticleMat.HasProperty("_SrcBlend")) s_bloodRainParticleMat.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
            if (s_bloodRainParticleMat.HasProperty("_DstBlend")) s_bloodRainParticleMat.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
            if (s_bloodRainParticleMat.HasProperty("_ZWrite")) s_bloodRainParticleMat.SetInt("_ZWrite", 0);
            if (s_bloodRainParticleMat.HasProperty("_Cull")) s_bloodRainParticleMat.SetInt("_Cull", (int)CullMode.Off);
            s_bloodRainParticleMat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            s_bloodRainParticleMat.DisableKeyword("_ALPHATEST_ON");
            s_bloodRainParticleMat.EnableKeyword("_ALPHABLEND_ON");
            s_bloodRainParticleMat.color = Color.white;
            if (s_bloodRainParticleMat.HasProperty("_Color")) s_bloodRainParticleMat.SetColor("_Color", Color.white);
            if (s_bloodRainParticleMat.HasProperty("_TintColor")) s_bloodRainParticleMat.SetColor("_TintColor", Color.white);
            s_bloodRainParticleMat.renderQueue = 3000;
            return s_bloodRainParticleMat;
        }

        /// <summary>
        /// Builds a 128×64 gradient once, with t running across the texture and vc up it. Each row
        /// first computes its envelope values (edgeEnv, age and upperBright) from Mathf.SmoothStep,
        /// which eases between its first two arguments as its third goes from 0 to 1.
        /// </summary>
        internal static Texture2D GetWindFangGradientTexture()
        {
            if (s_windFangTex != null) return s_windFangTex;
            const int W = 128;
            const int H = 64;
            s_windFangTex = new Texture2D(W, H, TextureFormat.RGBA32, mipChain: true);
            s_windFangTex.name = "Tex_MagicStaves_WindFangArc";
            s_windFangTex.wrapMode = TextureWrapMode.Clamp;
            s_windFangTex.filterMode = FilterMode.Bilinear;

            Color[] pixels = new Color[W * H];
            for (int y = 0; y < H; y++)
            {
                float vc = y / (float)(H - 1);
                float edgeEnv = 1f - Mathf.SmoothStep(0.92f, 1f, vc);
                float age = Mathf.Pow(Mathf.SmoothStep(0f, 0.86f, vc), 1.35f);
                float longInt = age * edgeEnv;
                float upperBright = Mathf.SmoothStep(0.6f, 0.9f, vc) * edgeEnv;

                for (int x = 0; x < W; x++)
                {
                    // Per column, profile = sin(πt) is 0 at both sides and 1 in the middle;
                    // dorsalSpine raises it to the power 0.55 to widen the bright core, so at t =
                    // 0.1 profile is 0.31 and dorsalSpine about 0.52. ripple swings between 0.70
                    // and 1.00 along a diagonal because its phase mixes t and vc.
                    float t = x / (float)(W - 1);
                    float profile = Mathf.Sin(t * Mathf.PI);
                    float dorsalSpine = Mathf.Pow(Mathf.Max(0f, profile), 0.55f);
                    float ripple = 0.85f + 0.15f * Mathf.Sin(t * 28f + vc * 6f);
                    float alpha = Mathf.Clamp01(longInt * dorsalSpine * ripple * 1.15f);

                    Color col = new Color(0.28f, 0.86f, 1.0f, 1f);
                    Color white = new Color(0.92f, 0.99f, 1.0f, 1f);
                    // Colour starts cyan and moves toward near-white by upperBright weighted by a
                    // flatter profile (power 0.35), so whitening is strongest in the middle
                    // columns; alpha is written after the blend so the blend cannot alter it.
                    col = Color.Lerp(col, white, upperBright * Mathf.Pow(Mathf.Max(0f, profile), 0.35f));
                    col.a = alpha;
                    pixels[y * W + x] = col;
                }
            }

            s_windFangTex.SetPixels(pixels);
            s_windFangTex.Apply(updateMipmaps: true, makeNoLongerReadable: false);
            return s_windFangTex;
        }

        /// <summary>
        /// Additive like GetAdditiveFxMaterial, but textured with the fang gradient and with
        /// culling off so a flat blade shows from both faces.
        /// </summary>
        internal static Material GetWindFangMaterial()
        {
            if (s_windFangMat != null) return s_windFangMat;
            Shader shader = Shader.Find("Particles/Standard Unlit");
            if (shader == null) shader = Shader.Find("Legacy Shaders/Particles/Additive");
            if (shader == null) shader = Shader.Find("Sprites/Default");
            if (shader == null) shader = NewDualAxesPlugin.FindValheimStandardShader();
            s_windFangMat = new Material(shader);
            s_windFangMat.name = "Mat_MagicStaves_WindFang";
            Texture2D tex = GetWindFangGradientTexture();
            s_windFangMat.mainTexture = tex;
            if (s_windFangMat.HasProperty("_MainTex")) s_windFangMat.SetTexture("_MainTex", tex);
            if (s_windFangMat.HasProperty("_Mode")) s_windFangMat.SetFloat("_Mode", 4);
            if (s_windFangMat.HasProperty("_ColorMode")) s_windFangMat.SetFloat("_ColorMode", 0);
            if (s_windFangMat.HasProperty("_SrcBlend")) s_windFangMat.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
            if (s_windFangMat.HasProperty("_DstBlend")) s_windFangMat.SetInt("_DstBlend", (int)BlendMode.One);
            if (s_windFangMat.HasProperty("_ZWrite")) s_windFangMat.SetInt("_ZWrite", 0);
            if (s_windFangMat.HasProperty("_Cull")) s_windFangMat.SetInt("_Cull", (int)CullMode.Off);
            s_windFangMat.color = Color.white;
            if (s_windFangMat.HasProperty("_Color")) s_windFangMat.SetColor("_Color", Color.white);
            if (s_windFangMat.HasProperty("_TintColor")) s_windFangMat.SetColor("_TintColor", Color.white);
            s_windFangMat.renderQueue = 3000;
            return s_windFangMat;
        }

        /// <summary>
        /// Builds a 32-segment crescent once and caches it. x sweeps from −1.08 to 1.08 and is used
        /// directly as an angle in radians, so sin(x) and cos(x) place each station on a circular
        /// arc of about ±62°, shifted by −0.82 along z. Depth toward the spine and thickness both
        /// follow sin(πt), so they are zero at the tips and greatest in the middle.
        /// </summary>
        internal static Mesh GetCrescentBladeMesh()
        {
            if (s_crescentBladeMesh != null) return s_crescentBladeMesh;

            const int segments = 32;
            List<Vector3> verts = new List<Vector3>();
            List<Vector3> norms = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> tris = new List<int>();

            float rOuter = 1.22f;
            float halfSpan = 1.08f;

            // Four vertices per station: the rim at radius 1.22, upper and lower ridges at 26% of
            // the depth inward raised or lowered by the half-thickness, and the spine at full
            // depth. At t = 0.5 (x = 0) depth is 0.52 and half-thickness 0.065, so the rim sits at
            // z 0.40, the ridges at z 0.265 with y ±0.065, and the spine at z −0.12.
            for (int j = 0; j <= segments; j++)
            {
                float t = (float)j / (float)segments;
                float x = Mathf.Lerp(-halfSpan, halfSpan, t);
                float dorsal = Mathf.Sin(t * Mathf.PI);

                float spineDepth = 0.52f * Mathf.Pow(Mathf.Max(0f, dorsal), 0.78f);
                float halfThicknessY = 0.065f * Mathf.Pow(Mathf.Max(0f, dorsal), 0.7f);

                float phi = Mathf.Sin(x);
                float yaw = Mathf.Cos(x);

                float bulgeMin = -0.82f;
                float rAnchor = rOuter;
                float rUpper = rOuter - spineDepth * 0.26f;
                float rSpine = rOuter - spineDepth;

                Vector3 vAnchor = new Vector3(phi * rAnchor, 0f, yaw * rAnchor + bulgeMin);
                Vector3 vUpper = new Vector3(phi * rUpper, halfThicknessY, yaw * rUpper + bulgeMin);
                Vector3 vSpine = new Vector3(phi * rSpine, 0f, yaw * rSpine + bulgeMin);
                Vector3 vLower = new Vector3(phi * rUpper, -halfThicknessY, yaw * rUpper + bulgeMin);

                // UV u follows t; v is 1 on the rim, 0.76 on both ridges and 0 on the spine.
                // Normals are fixed, up for the rim, upper ridge and spine and down for the lower
                // ridge, not derived from the surface.
                verts.Add(vAnchor); norms.Add(Vector3.up); uvs.Add(new Vector2(t, 1f));
                verts.Add(vUpper); norms.Add(Vector3.up); uvs.Add(new Vector2(t, 0.76f));
                verts.Add(vSpine); norms.Add(Vector3.up); uvs.Add(new Vector2(t, 0f));
                verts.Add(vLower); norms.Add(Vector3.down); uvs.Add(new Vector2(t, 0.76f));
            }

            // Each segment joins station j to j + 1 with four quads of two triangles each
            // (rim–upper, upper–spine, rim–lower, lower–spine), giving 256 triangles over 132
            // vertices. Index k × 4 + n picks vertex n of station k in the order added above.
            for (int j = 0; j < segments; j++)
            {
                int k0 = j * 4;
                int k1 = (j + 1) * 4;

                tris.Add(k0 + 0); tris.Add(k1 + 0); tris.Add(k1 + 1);
                tris.Add(k0 + 0); tris.Add(k1 + 1); tris.Add(k0 + 1);

                tris.Add(k0 + 1); tris.Add(k1 + 1); tris.Add(k1 + 2);
                tris.Add(k0 + 1); tris.Add(k1 + 2); tris.Add(k0 + 2);

                tris.Add(k0 + 0); tris.Add(k1 + 3); tris.Add(k1 + 0);
                tris.Add(k0 + 0); tris.Add(k0 + 3); tris.Add(k1 + 3);

                tris.Add(k0 + 3); tris.Add(k0 + 2); tris.Add(k1 + 2);
                tris.Add(k0 + 3); tris.Add(k1 + 2); tris.Add(k1 + 3);
            }

            s_crescentBladeMesh = new Mesh();
            s_crescentBladeMesh.name = "WindFangHorizontalArcMesh";
            s_crescentBladeMesh.vertices = verts.ToArray();
            s_crescentBladeMesh.normals = norms.ToArray();
            s_crescentBladeMesh.uv = uvs.ToArray();
            s_crescentBladeMesh.triangles = tris.ToArray();
            // Only bounds are recalculated, so the hand-set up and down normals are kept.
            s_crescentBladeMesh.RecalculateBounds();
            return s_crescentBladeMesh;
        }

        /// <summary>
        /// Creates a template under the inactive root with a non-persistent, non-distant ZNetView.
        /// ZSyncTransform is added only when position or rotation must follow the owner; scale,
        /// body velocity and character-parent sync stay off.
        /// </summary>
        private static GameObject CreateNetworkedSpellPrefab(string prefabName, bool syncPosition, bool syncRotation)
        {
            GameObject go = new GameObject(prefabName);
            go.transform.SetParent(s_templateRoot, false);
            ZNetView zn = go.AddComponent<ZNetView>();
            zn.m_persistent = false;
            zn.m_distant = false;
            zn.m_type = ZDO.ObjectType.Default;
            if (syncPosition || syncRotation)
            {
                ZSyncTransform sync = go.AddComponent<ZSyncTransform>();
                sync.m_syncPosition = syncPosition;
                sync.m_syncRotation = syncRotation;
                sync.m_syncScale = false;
                sync.m_syncBodyVelocity = false;
                sync.m_characterParentSync = false;
            }
            return go;
        }

        /// <summary>
        /// With a valid ZNetView only the owner destroys the object, through ZNetScene; a non-owner
        /// returns without doing anything. Objects without a ZNetView, or with a view that is not
        /// valid, are destroyed locally with Object.Destroy.
        /// </summary>
        internal static void DestroyNetworkedOrLocal(GameObject go)
        {
            if (go == null) return;
            ZNetView zn = go.GetComponent<ZNetView>();
            if (zn != null && zn.IsValid())
            {
                if (zn.IsOwner() && ZNetScene.instance != null)
                    ZNetScene.instance.Destroy(go);
                return;
            }
            UnityEngine.Object.Destroy(go);
        }

        /// <summary>
        /// Network time when ZNet exists, otherwise the local Time.time; the two clocks differ, so
        /// a value from this method should only be compared with other values from it.
        /// </summary>
        internal static double GetWorldTimeSeconds()
        {
            if (ZNet.instance != null)
                return ZNet.instance.GetTimeSeconds();
            return Time.time;
        }

        /// <summary>
        /// Each template and the aura status effect is created only while its field is still null.
        /// Networked templates are registered with PrefabManager so ZNetScene can find them by
        /// name, while the purification, railgun and totem trigger objects are plain local objects
        /// with no ZNetView and are not registered.
        /// </summary>
        private static void EnsureSpellProjectileTemplates()
        {
            if (s_templateRoot == null)
            {
                // The root survives scene loads and is inactive, so templates parented to it never
                // run Awake or Update.
                GameObject root = new GameObject("MagicStaves_ProjectileTemplates");
                UnityEngine.Object.DontDestroyOnLoad(root);
                root.SetActive(false);
                s_templateRoot = root.transform;
            }

            // Fire, lightning and poison effect lists are re-read on every call and overwritten
            // when found; the blood list is searched only while still null.
            GameObject vanillaFire = PrefabManager.Instance.GetPrefab("StaffFireball");
            if (vanillaFire != null)
            {
                ItemDrop id = vanillaFire.GetComponent<ItemDrop>();
                if (id != null && id.m_itemData != null && id.m_itemData.m_shared != null && id.m_itemData.m_shared.m_attack != null)
                {
                    Projectile pj = id.m_itemData.m_shared.m_attack.m_attackProjectile?.GetComponent<Projectile>();
                    if (pj != null)
                        s_vanillaFireHitEffects = pj.m_hitEffects;
                }
            }

            GameObject vanillaAtgeir = PrefabManager.Instance.GetPrefab("AtgeirHimminAfl");
            if (vanillaAtgeir != null)
            {
                ItemDrop id = vanillaAtgeir.GetComponent<ItemDrop>();
                if (id != null && id.m_itemData != null && id.m_itemData.m_shared != null)
                    s_vanillaLightningHitEffects = id.m_itemData.m_shared.m_hitEffect;
            }

            GameObject vanillaPoison = PrefabManager.Instance.GetPrefab("BombOoze");
            if (vanillaPoison != null)
            {
                ItemDrop id = vanillaPoison.GetComponent<ItemDrop>();
                if (id != null && id.m_itemData != null && id.m_itemData.m_shared != null && id.m_itemData.m_shared.m_attack != null)
                {
                    Projectile pj = id.m_itemData.m_shared.m_attack.m_attackProjectile?.GetComponent<Projectile>();
                    if (pj != null)
                        s_vanillaPoisonBombHitEffects = pj.m_hitEffects;
                }
            }

            // Blood effect search takes the first non-empty start or trigger effect among the
            // listed staves, in list order, and failing that the Deer's hit effects.
            if (s_vanillaBloodHitEffects == null)
            {
                string[] probes = { "StaffShield", "StaffSkeleton", "StaffRedTroll" };
                for (int i = 0; i < probes.Length; i++)
                {
                    GameObject probe = PrefabManager.Instance.GetPrefab(probes[i]);
                    if (probe == null) continue;
                    ItemDrop id = probe.GetComponent<ItemDrop>();
                    if (id == null || id.m_itemData == null || id.m_itemData.m_shared == null) continue;

                    if (id.m_itemData.m_shared.m_startEffect != null && id.m_itemData.m_shared.m_startEffect.HasEffects())
                    {
                        s_vanillaBloodHitEffects = id.m_itemData.m_shared.m_startEffect;
                        break;
                    }
                    if (id.m_itemData.m_shared.m_triggerEffect != null && id.m_itemData.m_shared.m_triggerEffect.HasEffects())
                    {
                        s_vanillaBloodHitEffects = id.m_itemData.m_shared.m_triggerEffect;
                        break;
                    }
                }

                if (s_vanillaBloodHitEffects == null)
                {
                    GameObject deer = PrefabManager.Instance.GetPrefab("Deer");
                    Character deerChar = deer?.GetComponent<Character>();
                    if (deerChar != null && deerChar.m_hitEffects != null && deerChar.m_hitEffects.HasEffects())
                        s_vanillaBloodHitEffects = deerChar.m_hitEffects;
                }
            }

            // Wind blade and miasma projectiles move, so they sync position and rotation; the
            // wave, cloud, beam and totem zone templates stay where spawned and sync neither.
            if (s_windBladeProjPrefab == null)
            {
                s_windBladeProjPrefab = CreateNetworkedSpellPrefab("CWP_Proj_MeadowsWindBlade", syncPosition: true, syncRotation: true);
                s_windBladeProjPrefab.AddComponent<WindBladeProjectile>();
                PrefabManager.Instance.AddPrefab(s_windBladeProjPrefab);
            }

            if (s_purificationTriggerProjPrefab == null)
            {
                s_purificationTriggerProjPrefab = new GameObject("Proj_BlackForestPurificationTrigger");
                s_purificationTriggerProjPrefab.transform.SetParent(s_templateRoot, false);
                s_purificationTriggerProjPrefab.AddComponent<PurificationTriggerProjectile>();
            }

            if (s_swampMiasmaProjPrefab == null)
            {
                s_swampMiasmaProjPrefab = CreateNetworkedSpellPrefab("CWP_Proj_SwampMiasma", syncPosition: true, syncRotation: true);
                s_swampMiasmaProjPrefab.AddComponent<SwampMiasmaProjectile>();
                PrefabManager.Instance.AddPrefab(s_swampMiasmaProjPrefab);
            }

            if (s_mountainDummyProjPrefab == null)
            {
                s_mountainDummyProjPrefab = new GameObject("Proj_MountainRailgunTrigger");
                s_mountainDummyProjPrefab.transform.SetParent(s_templateRoot, false);
                s_mountainDummyProjPrefab.AddComponent<MountainRailgunTriggerProjectile>();
            }

            if (s_plainsTotemProjPrefab == null)
            {
                s_plainsTotemProjPrefab = new GameObject("Proj_PlainsHarvestTotem");
                s_plainsTotemProjPrefab.transform.SetParent(s_templateRoot, false);
                s_plainsTotemProjPrefab.AddComponent<PlainsTotemDeployProjectile>();
            }

            if (s_purificationWaveNetPrefab == null)
            {
                s_purificationWaveNetPrefab = CreateNetworkedSpellPrefab("CWP_FX_PurificationWave", syncPosition: false, syncRotation: false);
                s_purificationWaveNetPrefab.AddComponent<PurificationWaveVisual>();
                PrefabManager.Instance.AddPrefab(s_purificationWaveNetPrefab);
            }

            if (s_swampMiasmaCloudPrefab == null)
            {
                s_swampMiasmaCloudPrefab = CreateNetworkedSpellPrefab("CWP_Zone_SwampMiasmaCloud", syncPosition: false, syncRotation: false);
                s_swampMiasmaCloudPrefab.AddComponent<SwampMiasmaCloudZone>();
                PrefabManager.Instance.AddPrefab(s_swampMiasmaCloudPrefab);
            }

            if (s_mountainBeamNetPrefab == null)
            {
                s_mountainBeamNetPrefab = CreateNetworkedSpellPrefab("CWP_FX_MountainRailgunBeam", syncPosition: false, syncRotation: false);
                s_mountainBeamNetPrefab.AddComponent<LightningRailgunBeamVisual>();
                PrefabManager.Instance.AddPrefab(s_mountainBeamNetPrefab);
            }

            if (s_plainsTotemZonePrefab == null)
            {
                s_plainsTotemZonePrefab = CreateNetworkedSpellPrefab("CWP_Zone_PlainsHarvestTotem", syncPosition: false, syncRotation: false);
                s_plainsTotemZonePrefab.AddComponent<PlainsBloodHarvestTotemZone>();
                PrefabManager.Instance.AddPrefab(s_plainsTotemZonePrefab);
            }

            // Builds the aura template once with m_ttl 0 and flat modifiers: +10% move and swim
            // speed, 1.5× health and eitr regen, and −30% on each listed stamina use. Its hash
            // comes from the asset name, not the $ token, and is the hash every SEMan lookup in
            // this class uses.
            if (s_plainsBuffStatusEffect == null)
            {
                SE_PlainsBloodFieldAura seAura = ScriptableObject.CreateInstance<SE_PlainsBloodFieldAura>();
                seAura.name = "SE_PlainsBloodFieldBuff";
                seAura.m_name = "$se_plains_bloodfield_name";
                seAura.m_tooltip = "$se_plains_bloodfield_tooltip";
                // Falls back to the staff icon when the totem icon failed to load.
                seAura.m_icon = s_plainsTotemIcon != null ? s_plainsTotemIcon : s_plainsIcon;
                seAura.m_ttl = 0f;
                seAura.m_speedModifier = 0.10f;
                seAura.m_swimSpeedModifier = 0.10f;
                seAura.m_healthRegenMultiplier = 1.5f;
                seAura.m_eitrRegenMultiplier = 1.5f;
                seAura.m_runStaminaDrainModifier = -0.30f;
                seAura.m_jumpStaminaUseModifier = -0.30f;
                seAura.m_attackStaminaUseModifier = -0.30f;
                seAura.m_blockStaminaUseModifier = -0.30f;
                seAura.m_dodgeStaminaUseModifier = -0.30f;
                seAura.m_swimStaminaUseModifier = -0.30f;
                seAura.m_homeItemStaminaUseModifier = -0.30f;
                seAura.m_sneakStaminaUseModifier = -0.30f;
                s_plainsBuffStatusEffect = seAura;
                s_plainsBuffStatusHash = seAura.name.GetStableHashCode();

                CustomStatusEffect customSe = new CustomStatusEffect(seAura, fixReference: false);
                ItemManager.Instance.AddStatusEffect(customSe);
            }
        }

        /// <summary>
        /// Clones Amber, or Flint when Amber is missing, swaps in the custom mesh scaled to a
        /// target size, and registers the result with ItemManager. If the clone fails nothing is
        /// registered; if the mesh, material or renderer is missing the donor's look stays but
        /// names and stats are still replaced.
        /// </summary>
        private static void RegisterRelicPart(string prefabName, string nameToken, string descToken, Mesh mesh, Material mat, Sprite icon, float targetSizeMeters, float weight)
        {
            string cloneBase = "Amber";
            if (PrefabManager.Instance.GetPrefab(cloneBase) == null) cloneBase = "Flint";

            GameObject part = PrefabManager.Instance.CreateClonedPrefab(prefabName, cloneBase);
            if (part == null) return;

            part.transform.localScale = Vector3.one;
            if (!part.activeSelf) part.SetActive(true);

            MeshFilter mf = part.GetComponentInChildren<MeshFilter>(true);
            MeshRenderer mr = part.GetComponentInChildren<MeshRenderer>(true);
            if (mf != null && mr != null && mesh != null && mat != null)
            {
                // The value GetRelativeScaleMagnitude returns for the filter against the root
                // divides the vertex scale, with a near-zero result treated as 1. Example: target
                // 0.26 m, longest side 2.0 and a relative value of 0.5 give 0.26 / 2.0 / 0.5 =
                // 0.26, so the baked mesh is 0.52 long and the child's ×0.5 brings it to 0.26 m.
                // maxDim is floored at 0.05.
                float relativeScale = NewDualAxesPlugin.GetRelativeScaleMagnitude(mf.transform, part.transform);
                if (relativeScale < 0.00001f) relativeScale = 1f;

                Bounds b = mesh.bounds;
                float maxDim = Mathf.Max(0.05f, Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z)));
                float vertexScale = targetSizeMeters / maxDim / relativeScale;

                Vector3 pivotOffset = -b.center * vertexScale;

                mf.sharedMesh = NewDualAxesPlugin.BakeTransformedMesh(mesh, pivotOffset, Quaternion.identity, vertexScale);
                mr.sharedMaterials = new Material[] { mat };
                mr.enabled = true;
                // The donor's mesh object may be inactive inside the clone, so every object
                // between it and the root is switched on for the new mesh to show.
                EnsureTransformChainActiveUpTo(mf.transform, part.transform);
            }

            NewDualAxesPlugin.FitWorldDropColliders(part);

            ItemDrop drop = part.GetComponent<ItemDrop>();
            if (drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null)
            {
                // Pointing m_dropPrefab at the new prefab makes dropped stacks spawn this part
                // rather than the donor.
                drop.m_itemData.m_dropPrefab = part;
                ItemDrop.ItemData.SharedData s = drop.m_itemData.m_shared;
                s.m_name = nameToken;
                s.m_description = descToken;
                s.m_itemType = ItemDrop.ItemData.ItemType.Material;
                // Stacks of up to 20, zero trade value, and allowed through portals.
                s.m_maxStackSize = 20;
                s.m_weight = weight;
                s.m_value = 0;
                s.m_teleportable = true;
                if (icon != null) s.m_icons = new Sprite[] { icon };
            }

            ItemConfig cfg = new ItemConfig();
            cfg.Name = nameToken;
            cfg.Description = descToken;
            if (icon != null) cfg.Icons = new Sprite[] { icon };

            CustomItem cItem = new CustomItem(part, false, cfg);
            ItemManager.Instance.AddItem(cItem);
        }

        /// <summary>
        /// Clones the donor staff, replaces its visuals, rewrites shared item data and the primary
        /// attack from the arguments, and registers it with a recipe at the given station and
        /// level. Returns without registering if the clone fails; when the clone lacks ItemDrop
        /// data the stat edits are skipped but the item is still registered.
        /// </summary>
        private static void RegisterMagicStaff(string prefabName, string donorName, string nameToken, string descToken, Sprite icon, Mesh mesh, Material mat, float targetLengthMeters, Color glowColor, float glowYOffset,
            Skills.SkillType skillType, string station, int minStationLevel, string recipeStr, float eitrCost, float drawEitrPerSec, float healthPctCost,
            GameObject projectilePrefab, float projectileVel, float slashDmg, float slashPerLvl, float lightningDmg, float lightningPerLvl, float spiritDmg, float spiritPerLvl, float poisonDmg, float poisonPerLvl,
            bool isBowDrawRailgun, int maxQuality, float attackForce, int toolTier, float blockPower, float maxDurability, float flatHealthCost = 0f)
        {
            GameObject staff = PrefabManager.Instance.CreateClonedPrefab(prefabName, donorName);
            if (staff == null) return;

            staff.transform.localScale = Vector3.one;
            if (!staff.activeSelf) staff.SetActive(true);

            ApplyCustomStaffVisuals(staff, mesh, mat, targetLengthMeters, glowColor, glowYOffset);

            ItemDrop id = staff.GetComponent<ItemDrop>();
            if (id != null && id.m_itemData != null && id.m_itemData.m_shared != null)
            {
                id.m_itemData.m_dropPrefab = staff;
                ItemDrop.ItemData.SharedData s = id.m_itemData.m_shared;

                s.m_name = nameToken;
                s.m_description = descToken;
                if (icon != null) s.m_icons = new Sprite[] { icon };

                // Quality is at least 1. Per-level block, deflection and durability bonuses apply
                // only when more than one quality level exists; with maxQuality 4 the Meadows
                // staff blocks 20 plus 2 per level.
                s.m_maxQuality = Mathf.Max(1, maxQuality);
                s.m_weight = 2.0f;
                s.m_toolTier = toolTier;
                s.m_skillType = skillType;
                // m_scaleByQuality 0 keeps the model one size at every quality, and the empty
                // m_dlc clears any DLC requirement the donor carried.
                s.m_scaleByQuality = 0f;
                s.m_dlc = "";

                // Every staff carries a −0.05 eitr regen modifier.
                s.m_eitrRegenModifier = -0.05f;

                // Damage tables hold only slash, lightning, spirit and poison; every other type is
                // zero. Per-level values add once per quality above 1, so the default Meadows
                // blade deals 25 + 15 × 2 = 55 slash at quality 3.
                s.m_damages = new HitData.DamageTypes
                {
                    m_slash = slashDmg,
                    m_lightning = lightningDmg,
                    m_spirit = spiritDmg,
                    m_poison = poisonDmg
                };
                s.m_damagesPerLevel = new HitData.DamageTypes
                {
                    m_slash = slashPerLvl,
                    m_lightning = lightningPerLvl,
                    m_spirit = spiritPerLvl,
                    m_poison = poisonPerLvl
                };
                s.m_blockPower = blockPower;
                s.m_blockPowerPerLevel = (maxQuality > 1) ? 2.0f : 0f;
                s.m_deflectionForce = 20f;
                s.m_deflectionForcePerLevel = (maxQuality > 1) ? 5f : 0f;
                s.m_timedBlockBonus = 2f;

                s.m_attackForce = attackForce;
                s.m_useDurability = true;
                s.m_maxDurability = maxDurability;
                s.m_durabilityPerLevel = (maxQuality > 1) ? 50f : 0f;

                // The donor's on-hit status effect is removed so hits carry no extra effect.
                s.m_attackStatusEffect = null;
                s.m_attackStatusEffectChance = 0f;

                if (s.m_attack != null)
                {
                    // Animation names are read before m_attack is replaced with a clone, so the
                    // railgun branch can still fall back to the donor's originals.
                    string vanillaReloadAnim = s.m_attack.m_reloadAnimation;
                    string vanillaAttackAnim = s.m_attack.m_attackAnimation;

                    s.m_attack = s.m_attack.Clone();
                    Attack a = s.m_attack;

                    // Every staff fires one projectile per cast with no spread and no launch
                    // angle; for the purification, railgun and totem staves that projectile is a
                    // template without a ZNetView.
                    a.m_attackType = Attack.AttackType.Projectile;
                    a.m_attackProjectile = projectilePrefab;
                    a.m_projectileVel = projectileVel;
                    a.m_projectileVelMin = projectileVel;
                    a.m_projectileAccuracy = 0f;
                    a.m_projectileAccuracyMin = 0f;
                    a.m_projectiles = 1;
                    a.m_projectileBursts = 1;
                    a.m_launchAngle = 0f;

                    // Casts cost no stamina; eitr, flat health and health percentage come from the
                    // arguments, and m_attackHealthLowBlockUse is set whenever either health cost
                    // is positive.
                    a.m_attackStamina = 0f;
                    a.m_attackEitr = eitrCost;
                    a.m_attackHealth = flatHealthCost;
                    a.m_attackHealthPercentage = healthPctCost;
                    a.m_attackHealthLowBlockUse = (healthPctCost > 0f || flatHealthCost > 0f);

                    // Reload is disabled for every staff, including its stamina and eitr drain.
                    a.m_requiresReload = false;
                    a.m_reloadTime = 0f;
                    a.m_reloadStaminaDrain = 0f;
                    a.m_reloadEitrDrain = 0f;

                    // Bow-draw mode: crossbow animation state, no ammo, and a draw of at least 3
                    // s, equal to the quality-1 value of
                    // GetMountainRequiredChargeSecondsForQuality. Eitr drains per second while
                    // drawing; the draw animation uses the donor's reload animation name, else
                    // "recharge", and the attack animation becomes "crossbow_fire" only when the
                    // donor had none.
                    if (isBowDrawRailgun)
                    {
                        s.m_ammoType = "";
                        s.m_animationState = ItemDrop.ItemData.AnimationState.Crossbow;

                        if (string.IsNullOrEmpty(vanillaAttackAnim))
                            a.m_attackAnimation = "crossbow_fire";

                        a.m_bowDraw = true;
                        a.m_drawDurationMin = 3f;
                        a.m_drawStaminaDrain = 0f;
                        a.m_drawEitrDrain = drawEitrPerSec;

                        a.m_drawAnimationState = !string.IsNullOrEmpty(vanillaReloadAnim) ? vanillaReloadAnim : "recharge";
                        s.m_projectileToolTip = true;

                        if (NewDualAxesPlugin.ModLogger != null)
                            NewDualAxesPlugin.ModLogger.LogInfo($"[MagicStaves] Mountain Railgun donor='{donorName}', animState={s.m_animationState}, drawAnim='{a.m_drawAnimationState}', attackAnim='{a.m_attackAnimation}', eitrDrain={a.m_drawEitrDrain}/s");
                    }
                    else
                    {
                        // Non-railgun staves clear both bow-draw and draw drain so no donor draw
                        // behaviour survives the clone.
                        a.m_bowDraw = false;
                        a.m_drawEitrDrain = 0f;
                    }
                }
                // A donor with a secondary attack gets an empty Attack in its place; a donor
                // without one keeps null.
                if (s.m_secondaryAttack != null)
                {
                    s.m_secondaryAttack = new Attack();
                }
            }

            // Repair uses the same station as crafting, and one staff is produced per craft.
            ItemConfig cfg = new ItemConfig();
            cfg.Name = nameToken;
            cfg.Description = descToken;
            cfg.Amount = 1;
            cfg.CraftingStation = station;
            cfg.RepairStation = station;
            cfg.MinStationLevel = minStationLevel;

            if (icon != null) cfg.Icons = new Sprite[] { icon };

            // Requirements are parsed from the config string into cfg before the CustomItem is
            // built from it.
            NewDualAxesPlugin.ParseAndAddRequirements(cfg, recipeStr);

            CustomItem cItem = new CustomItem(staff, false, cfg);
            ItemManager.Instance.AddItem(cItem);
        }

        /// <summary>
        /// Walks upward from leaf, activating each inactive object, and stops before stopExclusive;
        /// if stopExclusive is not an ancestor it continues to the hierarchy root.
        /// </summary>
        internal static void EnsureTransformChainActiveUpTo(Transform leaf, Transform stopExclusive)
        {
            for (Transform walk = leaf; walk != null && walk != stopExclusive; walk = walk.parent)
            {
                if (!walk.gameObject.activeSelf)
                    walk.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Turns a cloned donor's world-drop model into the custom staff and rebuilds its hand and
        /// back attach groups; does nothing if the mesh or material is missing. The donor's skin
        /// attach, particles, trails, skinned renderers and extra mesh renderers are switched off,
        /// while its lights are kept but recoloured and dimmed.
        /// </summary>
        private static void ApplyCustomStaffVisuals(GameObject prefab, Mesh staffMesh, Material staffMat, float targetLengthMeters, Color glowColor, float glowYOffset)
        {
            if (staffMesh == null || staffMat == null) return;

            Transform attachRoot = prefab.transform.Find("attach");
            Transform backRoot = prefab.transform.Find("attach_back");
            Transform skinBoltRoot = prefab.transform.Find("attach_skin");
            // Renamed as well as deactivated, so later Find("attach_skin") lookups no longer
            // return it.
            if (skinBoltRoot != null)
            {
                skinBoltRoot.name = "attach_skin_unused";
                skinBoltRoot.gameObject.SetActive(false);
                skinBoltRoot = null;
            }

            ParticleSystem[] ps = prefab.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = 0; i < ps.Length; i++)
            {
                if (ps[i] != null) ps[i].gameObject.SetActive(false);
            }

            TrailRenderer[] trails = prefab.GetComponentsInChildren<TrailRenderer>(true);
            for (int i = 0; i < trails.Length; i++)
            {
                if (trails[i] != null) trails[i].enabled = false;
            }

            SkinnedMeshRenderer[] skinnedRenderers = prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            for (int i = 0; i < skinnedRenderers.Length; i++)
            {
                if (skinnedRenderers[i] != null) skinnedRenderers[i].enabled = false;
            }

            Light[] lights = prefab.GetComponentsInChildren<Light>(true);
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i] != null)
                {
                    lights[i].color = glowColor;
                    lights[i].intensity = 0.75f;
                    lights[i].range = 2.2f;
                }
            }

            // Picks the world model: among filters outside the attach groups that have a
            // MeshRenderer and no "glow", "plane" or "fx" in their name, the one with most
            // vertices wins, and ties keep the first found. Renderers with those names are
            // disabled along the way.
            MeshFilter[] mfs = prefab.GetComponentsInChildren<MeshFilter>(true);
            MeshFilter vanillaMf = null;
            int vanillaVerts = -1;

            for (int i = 0; i < mfs.Length; i++)
            {
                MeshFilter m = mfs[i];
                if (m == null) continue;
                bool inCustomAttach = (attachRoot != null && m.transform.IsChildOf(attachRoot)) || (backRoot != null && m.transform.IsChildOf(backRoot));
                if (inCustomAttach) continue;

                MeshRenderer rend = m.GetComponent<MeshRenderer>();
                if (rend == null) continue;

                int verts = m.sharedMesh != null ? m.sharedMesh.vertexCount : 0;
                string lname = m.name.ToLowerInvariant();
                if (lname.Contains("glow") || lname.Contains("plane") || lname.Contains("fx"))
                {
                    rend.enabled = false;
                    continue;
                }

                if (verts > vanillaVerts)
                {
                    vanillaVerts = verts;
                    vanillaMf = m;
                }
            }

            // Second pass disables every other renderer outside the attach groups so only the
            // chosen filter draws.
            for (int i = 0; i < mfs.Length; i++)
            {
                MeshFilter m = mfs[i];
                if (m == null || m == vanillaMf) continue;
                bool inCustomAttach = (attachRoot != null && m.transform.IsChildOf(attachRoot)) || (backRoot != null && m.transform.IsChildOf(backRoot));
                if (inCustomAttach) continue;

                MeshRenderer rend = m.GetComponent<MeshRenderer>();
                if (rend != null) rend.enabled = false;
            }

            // The root, and below the chosen model, move onto the "item" layer only when that
            // layer exists.
            int itemLayer = LayerMask.NameToLayer("item");
            if (itemLayer >= 0) prefab.layer = itemLayer;

            if (vanillaMf != null)
            {
                MeshRenderer vanillaMr = vanillaMf.GetComponent<MeshRenderer>();
                AlignAndBakeStaffIntoMeshFilter(vanillaMf, vanillaMr, prefab.transform, staffMesh, staffMat, targetLengthMeters, isAttachVisual: false,
                    out Quaternion unusedRot, out Vector3 unusedOffset, out float unusedScale);
                EnsureTransformChainActiveUpTo(vanillaMf.transform, prefab.transform);
                if (itemLayer >= 0) vanillaMf.gameObject.layer = itemLayer;
            }
            else
            {
                // With no donor mesh to reuse, a new child is made, turned 90° about X, and the
                // mesh is scaled by its height (floored at 0.8) and centred; a 2.2 m target and a
                // 1.1 high mesh give scale 2.0.
                GameObject go = new GameObject("CustomStaffWorldVisual");
                go.layer = prefab.layer;
                go.transform.SetParent(prefab.transform, false);
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                go.transform.localScale = Vector3.one;
                MeshFilter nmf = go.AddComponent<MeshFilter>();
                MeshRenderer nmr = go.AddComponent<MeshRenderer>();
                float maxExtent = Mathf.Max(0.8f, staffMesh.bounds.size.y);
                float scale = targetLengthMeters / maxExtent;
                nmf.sharedMesh = NewDualAxesPlugin.BakeTransformedMesh(staffMesh, -staffMesh.bounds.center * scale, Quaternion.identity, scale);
                nmr.sharedMaterials = new Material[] { staffMat };
                nmr.enabled = true;
            }

            // A solid BoxCollider is ensured on the root before FitWorldDropColliders runs over
            // the prefab.
            BoxCollider box = prefab.GetComponent<BoxCollider>();
            if (box == null) box = prefab.AddComponent<BoxCollider>();
            box.isTrigger = false;
            box.enabled = true;

            NewDualAxesPlugin.FitWorldDropColliders(prefab);

            // Missing attach groups are created empty and ReplaceStaffAttachGroup then adds a mesh
            // object to them; both groups are left inactive on the prefab.
            if (attachRoot == null)
            {
                GameObject go = new GameObject("attach");
                go.transform.SetParent(prefab.transform, false);
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
                attachRoot = go.transform;
            }
            ReplaceStaffAttachGroup(attachRoot, prefab.transform, staffMesh, staffMat, targetLengthMeters, glowColor, glowYOffset, isEquippedHand: true, prefabName: prefab.name);
            attachRoot.gameObject.SetActive(false);

            if (backRoot == null)
            {
                GameObject go = new GameObject("attach_back");
                go.transform.SetParent(prefab.transform, false);
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
                backRoot = go.transform;
            }
            ReplaceStaffAttachGroup(backRoot, prefab.transform, staffMesh, staffMat, targetLengthMeters, glowColor, glowYOffset, isEquippedHand: false, prefabName: prefab.name);
            backRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Replaces the largest real mesh inside an attach group with the baked custom staff,
        /// disables every other renderer there, and adds the calibrator and, for the hand group, a
        /// crown light. Filters under 16 vertices count as empty and are disabled along with
        /// "glow", "plane" and "fx" ones.
        /// </summary>
        private static void ReplaceStaffAttachGroup(Transform groupRoot, Transform prefabRoot, Mesh staffMesh, Material staffMat, float targetLengthMeters, Color glowColor, float glowYOffset, bool isEquippedHand, string prefabName)
        {
            MeshFilter[] mfs = groupRoot.GetComponentsInChildren<MeshFilter>(true);
            MeshFilter largestMesh = null;
            int maxVerts = -1;

            for (int i = 0; i < mfs.Length; i++)
            {
                MeshFilter m = mfs[i];
                if (m == null) continue;
                MeshRenderer rend = m.GetComponent<MeshRenderer>();
                if (rend == null) continue;

                string n = m.name.ToLowerInvariant();
                int verts = m.sharedMesh != null ? m.sharedMesh.vertexCount : 0;

                bool isFxOrEmptyGroup = (n.Contains("glow") || n.Contains("plane") || n.Contains("fx") || verts < 16);
                if (isFxOrEmptyGroup)
                {
                    rend.enabled = false;
                    continue;
                }

                if (verts > maxVerts)
                {
                    maxVerts = verts;
                    largestMesh = m;
                }
            }

            for (int i = 0; i < mfs.Length; i++)
            {
                MeshFilter m = mfs[i];
                if (m == null || m == largestMesh) continue;
                MeshRenderer rend = m.GetComponent<MeshRenderer>();
                if (rend != null) rend.enabled = false;
            }

            MeshRenderer mr = null;

            // With nothing reusable a fresh "CustomStaffMesh" child is created; otherwise the
            // chosen object and its parents up to the group are activated.
            if (largestMesh == null)
            {
                GameObject go = new GameObject("CustomStaffMesh");
                go.transform.SetParent(groupRoot, false);
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
                largestMesh = go.AddComponent<MeshFilter>();
                mr = go.AddComponent<MeshRenderer>();
            }
            else
            {
                mr = largestMesh.GetComponent<MeshRenderer>();
                EnsureTransformChainActiveUpTo(largestMesh.transform, groupRoot);
            }

            // In the hand group a direct child is renamed "attachobj" only when no child of that
            // name exists; deeper children are left alone.
            if (isEquippedHand && groupRoot.Find("attachobj") == null && largestMesh != null && largestMesh.transform.parent == groupRoot)
            {
                largestMesh.gameObject.name = "attachobj";
                largestMesh.gameObject.SetActive(true);
            }

            // The returned vector is the crown point in the filter's local space; the out values
            // describe the bake so the swamp chains can rebuild the same placement.
            Vector3 bakedOffset = AlignAndBakeStaffIntoMeshFilter(largestMesh, mr, prefabRoot, staffMesh, staffMat, targetLengthMeters, isAttachVisual: true,
                out Quaternion bakedRot, out Vector3 bakedVertexOffset, out float bakedVertexScale);

            Light censerPointLight = null;
            // Only the swamp censer is split into swinging chain parts; its lantern light, when
            // made, takes the place of the crown glow below.
            if (prefabName == SwampStaffPrefab && staffMesh != null)
            {
                SetupSwampCenserDynamicChains(largestMesh, mr, staffMesh, staffMat, bakedVertexOffset, bakedRot, bakedVertexScale, glowColor, isEquippedHand, out censerPointLight);
            }

            // An existing calibrator is reused and always receives fresh references, so repeated
            // setup of one group does not stack components.
            StaffVisualCalibrator calibrator = groupRoot.gameObject.GetComponent<StaffVisualCalibrator>();
            if (calibrator == null)
            {
                calibrator = groupRoot.gameObject.AddComponent<StaffVisualCalibrator>();
            }
            calibrator.PrefabName = prefabName;
            calibrator.TargetLengthMeters = targetLengthMeters;
            calibrator.IsBackHolster = !isEquippedHand;
            calibrator.TargetRenderer = mr;
            calibrator.TargetFilter = largestMesh;

            // Crown glow is added only for the hand group and only when no censer light exists;
            // the Mountain staff also hands this light and its anchor to the charge visual.
            if (isEquippedHand && censerPointLight == null)
            {
                GameObject glow = new GameObject("CustomStaffCrownGlow");
                glow.transform.SetParent(largestMesh.transform, false);
                glow.transform.localPosition = bakedOffset;
                Light light = glow.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = glowColor;
                light.range = 2.0f;
                light.intensity = 0.65f;
                light.shadows = LightShadows.None;

                if (prefabName == MountainStaffPrefab)
                {
                    MountainRailgunChargeVisual mtnVisual = groupRoot.gameObject.GetComponent<MountainRailgunChargeVisual>();
                    if (mtnVisual == null)
                    {
                        mtnVisual = groupRoot.gameObject.AddComponent<MountainRailgunChargeVisual>();
                    }
                    mtnVisual.CrownAnchor = glow.transform;
                    mtnVisual.CrownLight = light;
                }
            }
        }

        /// <summary>
        /// Fits the custom staff into an existing donor filter by matching the donor mesh's long
        /// axis and placement, then bakes and assigns the result. vertexScale = target ÷ relative
        /// scale ÷ max(0.8, custom height): for 2.13 m, relative scale 1 and height 1.2 it is
        /// 1.775, while a 0.5 high mesh is treated as 0.8 tall. Returns the crown point at 84% of
        /// the custom mesh's top, in the filter's space.
        /// </summary>
        private static Vector3 AlignAndBakeStaffIntoMeshFilter(MeshFilter mf, MeshRenderer mr, Transform referenceRoot, Mesh staffMesh, Material staffMat, float targetLengthMeters, bool isAttachVisual,
            out Quaternion outRot, out Vector3 outLocalOffset, out float outVertexScale)
        {
            float relativeScale = NewDualAxesPlugin.GetRelativeScaleMagnitude(mf.transform, referenceRoot);
            if (relativeScale < 0.000001f) relativeScale = 1f;

            float scale = targetLengthMeters / relativeScale;
            float maxExtent = Mathf.Max(0.8f, staffMesh.bounds.size.y);
            float vertexScale = scale / maxExtent;

            Quaternion bakedRot = Quaternion.identity;
            Vector3 bakedLocalOffset = Vector3.zero;

            Mesh sourceMesh = mf.sharedMesh;
            if (sourceMesh != null)
            {
                // Skipped for a missing or degenerate donor mesh, which leaves the identity
                // rotation and zero offset.
                Bounds meshBounds = sourceMesh.bounds;
                Vector3 meshSize = meshBounds.size;
                if (meshSize.sqrMagnitude > 0.00000001f)
                {
                    int longAxis = NewDualAxesPlugin.GetLongestAxis(meshSize);
                    int secondaryAxis = NewDualAxesPlugin.GetSecondLongestAxis(meshSize, longAxis);

                    Transform parentTransform = mf.transform.parent != null ? mf.transform.parent : referenceRoot;
                    // Both ends of the donor's long axis are moved into the parent's space to
                    // learn which end points away from the parent origin.
                    Matrix4x4 localToParent = parentTransform.worldToLocalMatrix * mf.transform.localToWorldMatrix;

                    Vector3 axisDirection = Vector3.zero;
                    axisDirection[longAxis] = 1f;
                    Vector3 posEnd = localToParent.MultiplyPoint3x4(meshBounds.center + axisDirection * (0.5f * meshSize[longAxis]));
                    Vector3 negEnd = localToParent.MultiplyPoint3x4(meshBounds.center - axisDirection * (0.5f * meshSize[longAxis]));

                    float longAxisSign = 1f;
                    // Attach visuals point up toward the end farther from the parent origin when
                    // the two ends differ measurably; otherwise the sign follows where the donor's
                    // bounds centre lies on the long axis, but only if it is off-centre by more
                    // than 2% of that length.
                    if (isAttachVisual && Mathf.Abs(posEnd.sqrMagnitude - negEnd.sqrMagnitude) > 0.0001f)
                    {
                        longAxisSign = posEnd.sqrMagnitude >= negEnd.sqrMagnitude ? 1f : -1f;
                    }
                    else
                    {
                        Vector3 localCenter = meshBounds.center;
                        if (Mathf.Abs(localCenter[longAxis]) > 0.02f * meshSize[longAxis])
                        {
                            longAxisSign = Mathf.Sign(localCenter[longAxis]);
                        }
                    }

                    Vector3 targetUp = Vector3.zero;
                    targetUp[longAxis] = longAxisSign;

                    Vector3 targetForward = Vector3.zero;
                    targetForward[secondaryAxis] = 1f;

                    // LookRotation with forward on the second-longest axis and up on the signed
                    // long axis maps the custom mesh's +Y, the axis its height is measured on,
                    // onto the donor's long axis.
                    bakedRot = Quaternion.LookRotation(targetForward, targetUp);

                    // Short donor attach meshes, under 1.75 × the relative scale along the long
                    // axis, put a grip point 0.22 units up the unscaled custom mesh at the parent
                    // origin; otherwise the custom mesh centre is placed on the donor's bounds
                    // centre.
                    Vector3 prefabLocalOrigin = localToParent.inverse.MultiplyPoint3x4(Vector3.zero);
                    if (isAttachVisual && meshSize[longAxis] < 1.75f * relativeScale)
                    {
                        Vector3 desiredGripPointLocal = new Vector3(0f, 0.22f, 0f);
                        bakedLocalOffset = prefabLocalOrigin - bakedRot * (desiredGripPointLocal * vertexScale);
                    }
                    else
                    {
                        Vector3 pivotRotated = bakedRot * (staffMesh.bounds.center * vertexScale);
                        bakedLocalOffset = meshBounds.center - pivotRotated;
                    }
                }
            }

            outRot = bakedRot;
            outLocalOffset = bakedLocalOffset;
            outVertexScale = vertexScale;

            // Bounds.Expand(0.5f) grows the box by 0.5 in each dimension, 0.25 per side, which
            // widens the renderer's culling box around the baked mesh.
            Mesh baked = NewDualAxesPlugin.BakeTransformedMesh(staffMesh, bakedLocalOffset, bakedRot, vertexScale);
            Bounds bBox = baked.bounds;
            bBox.Expand(0.5f);
            baked.bounds = bBox;
            mf.sharedMesh = baked;
            mr.sharedMaterials = new Material[] { staffMat };
            // Shadow casting and receiving are switched on for the swapped renderer whatever the
            // donor had.
            mr.shadowCastingMode = ShadowCastingMode.On;
            mr.receiveShadows = true;
            mr.enabled = true;

            Vector3 crownLocalOffset = new Vector3(0f, staffMesh.bounds.max.y * 0.84f, 0f);
            return bakedLocalOffset + bakedRot * (crownLocalOffset * vertexScale);
        }

        /// <summary>
        /// Splits the raw censer mesh into a static body, a six-node upper chain ending in the
        /// lantern, and up to five tail links, each node a child of the previous so rotating one
        /// swings everything below it. Triangles are assigned by centroid in the raw mesh's own
        /// units. If the mesh is too small or the lantern or top link group is under-filled, the
        /// method returns and the single baked mesh stays.
        /// </summary>
        private static void SetupSwampCenserDynamicChains(MeshFilter staffMf, MeshRenderer staffMr, Mesh rawStaffMesh, Material staffMat, Vector3 bakedOffset, Quaternion bakedRot, float bakedScale, Color glowColor, bool addCenserPointLight, out Light censerLight)
        {
            censerLight = null;
            if (staffMf == null || staffMr == null || rawStaffMesh == null || staffMat == null) return;

            Vector3[] verts = rawStaffMesh.vertices;
            Vector3[] norms = rawStaffMesh.normals;
            Vector2[] uvs = rawStaffMesh.uv;
            int[] tris = rawStaffMesh.triangles;
            // Needs at least 100 vertices and 90 indices, that is 30 triangles.
            if (verts == null || tris == null || verts.Length < 100 || tris.Length < 90) return;

            int triCount = tris.Length / 3;
            List<int>[] subIndices = new List<int>[12];
            // Group 0 collects everything no chain claims, so it is sized for the whole mesh; the
            // others start with room for 512 indices.
            for (int i = 0; i < 12; i++) subIndices[i] = new List<int>(i == 0 ? tris.Length : 512);

            for (int tIdx = 0; tIdx < triCount; tIdx++)
            {
                int a = tris[tIdx * 3];
                int b = tris[tIdx * 3 + 1];
                int c = tris[tIdx * 3 + 2];
                Vector3 centroid = (verts[a] + verts[b] + verts[c]) * 0.33333334f;

                int group = 0;
                // On the +x side between y 0.600 and 1.105, bands above 0.962 become groups 1–5 in
                // steps of about 0.028 and the rest group 6; on the −x side near z = 0, between y
                // 0.495 and 0.676, groups 7–11 run top to bottom. A centroid at (0.1, 1.03, 0)
                // lands in group 3, and (0.1, 0.8, 0) in group 6.
                if (centroid.x > 0.042f && centroid.y >= 0.600f && centroid.y < 1.105f)
                {
                    if (centroid.y >= 0.962f)
                    {
                        if (centroid.y >= 1.077f) group = 1;
                        else if (centroid.y >= 1.049f) group = 2;
                        else if (centroid.y >= 1.021f) group = 3;
                        else if (centroid.y >= 0.993f) group = 4;
                        else group = 5;
                    }
                    else
                    {
                        group = 6;
                    }
                }
                else if (centroid.x < -0.042f && centroid.y >= 0.495f && centroid.y < 0.676f && Mathf.Abs(centroid.z) < 0.032f)
                {
                    if (centroid.y >= 0.638f) group = 7;
                    else if (centroid.y >= 0.608f) group = 8;
                    else if (centroid.y >= 0.577f) group = 9;
                    else if (centroid.y >= 0.546f) group = 10;
                    else group = 11;
                }

                List<int> targetInds = subIndices[group];
                targetInds.Add(a);
                targetInds.Add(b);
                targetInds.Add(c);
            }

            // Thresholds count indices: 300 means 100 triangles for the lantern group and 30 means
            // 10 triangles for the top link.
            if (subIndices[6].Count < 300 || subIndices[1].Count < 30) return;

            // Rebuilds the bake's placement as a matrix from the offset, rotation and scale
            // AlignAndBakeStaffIntoMeshFilter returned, so each sub-mesh is placed in the filter's
            // space.
            Matrix4x4 staffToMf = Matrix4x4.TRS(bakedOffset, bakedRot, Vector3.one * bakedScale);

            // The body replaces the filter's mesh, so chain triangles no longer draw as part of
            // it.
            Mesh bodyMesh = BuildSubGroupMesh("SwampStaff_StaticBody", verts, norms, uvs, subIndices[0], staffToMf, Vector3.zero);
            Bounds bodyBounds = bodyMesh.bounds;
            bodyBounds.Expand(0.5f);
            bodyMesh.bounds = bodyBounds;
            staffMf.sharedMesh = bodyMesh;

            // Pivot of each upper node in raw-mesh units; each sits at the top edge of its band,
            // so a node's mesh hangs below its pivot.
            Vector3[] nodeRestCentersLocal = new Vector3[]
            {
                new Vector3(0.135f, 1.106f,  0.000f),
                new Vector3(0.135f, 1.077f, 0.000f),
                new Vector3(0.135f, 1.049f, 0.000f),
                new Vector3(0.135f, 1.021f,  0.000f),
                new Vector3(0.135f,  0.993f, 0.000f),
                new Vector3(0.135f,  0.962f, 0.000f)
            };

            Transform[] upperChainNodes = new Transform[6];
            Transform parentTransform = staffMf.transform;
            Vector3 parentRestLocal = Vector3.zero;

            // A node's local position is its rest point minus its parent's, which holds because
            // every node keeps identity rotation and unit scale; its mesh is built relative to its
            // own rest point so it rotates about that pivot. A band with fewer than 3 indices
            // still gets its node, only without a mesh, so the chain always has six links.
            for (int i = 0; i < 6; i++)
            {
                int groupIdx = i + 1;
                Vector3 restCenterMf = staffToMf.MultiplyPoint3x4(nodeRestCentersLocal[i]);
                Vector3 localPos = (i == 0) ? restCenterMf : (restCenterMf - parentRestLocal);

                GameObject chainNode = new GameObject(i < 5 ? "SwampCenserChainLink_" + (i + 1) : "SwampCenserLantern_Dynamic");
                chainNode.transform.SetParent(parentTransform, false);
                chainNode.transform.localPosition = localPos;
                chainNode.transform.localRotation = Quaternion.identity;
                chainNode.transform.localScale = Vector3.one;

                if (subIndices[groupIdx].Count >= 3)
                {
                    Mesh nodeMesh = BuildSubGroupMesh(chainNode.name + "_Mesh", verts, norms, uvs, subIndices[groupIdx], staffToMf, restCenterMf);
                    Bounds nb = nodeMesh.bounds;
                    nb.Expand(0.35f);
                    nodeMesh.bounds = nb;

                    MeshFilter nodeMf = chainNode.AddComponent<MeshFilter>();
                    nodeMf.sharedMesh = nodeMesh;
                    MeshRenderer nodeMr = chainNode.AddComponent<MeshRenderer>();
                    nodeMr.sharedMaterials = new Material[] { staffMat };
                    nodeMr.shadowCastingMode = ShadowCastingMode.On;
                    nodeMr.receiveShadows = true;
                }

                upperChainNodes[i] = chainNode.transform;
                parentTransform = chainNode.transform;
                parentRestLocal = restCenterMf;
            }

            // The lantern light is parented to the last node and offset from its pivot to the
            // lantern centre, so it swings with the lantern.
            if (addCenserPointLight && upperChainNodes[5] != null)
            {
                Vector3 lanternCenterMf = staffToMf.MultiplyPoint3x4(new Vector3(0.135f, 0.825f, 0.000f));
                Vector3 lanternPivotMf = staffToMf.MultiplyPoint3x4(nodeRestCentersLocal[5]);

                GameObject glow = new GameObject("SwampCenserSwingingGlow");
                glow.transform.SetParent(upperChainNodes[5], false);
                glow.transform.localPosition = lanternCenterMf - lanternPivotMf;
                Light light = glow.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = glowColor;
                light.range = 2.4f;
                light.intensity = 0.78f;
                light.shadows = LightShadows.None;
                censerLight = light;
            }

            Vector3[] tailRestCentersLocal = new Vector3[]
            {
                new Vector3(-0.056f, 0.673f,  -0.004f),
                new Vector3(-0.062f,  0.641f,  -0.005f),
                new Vector3(-0.069f, 0.610f,  -0.005f),
                new Vector3(-0.075f, 0.579f,  -0.005f),
                new Vector3(-0.082f, 0.548f,  -0.006f)
            };

            List<Transform> tailChainNodes = new List<Transform>(5);
            Transform tailParentTransform = staffMf.transform;
            Vector3 tailParentRestLocal = Vector3.zero;

            // Tail links stop at the first empty group, so the tail may have fewer than five nodes
            // but never a gap.
            for (int i = 0; i < 5; i++)
            {
                int groupIdx = 7 + i;
                if (subIndices[groupIdx].Count < 3) break;

                Vector3 restCenterMf = staffToMf.MultiplyPoint3x4(tailRestCentersLocal[i]);
                Vector3 localPos = (i == 0) ? restCenterMf : (restCenterMf - tailParentRestLocal);

                GameObject nodeGo = new GameObject("SwampSkullTailChain_" + (i + 1));
                nodeGo.transform.SetParent(tailParentTransform, false);
                nodeGo.transform.localPosition = localPos;
                nodeGo.transform.localRotation = Quaternion.identity;
                nodeGo.transform.localScale = Vector3.one;

                Mesh nodeMesh = BuildSubGroupMesh(nodeGo.name + "_Mesh", verts, norms, uvs, subIndices[groupIdx], staffToMf, restCenterMf);
                Bounds nb = nodeMesh.bounds;
                nb.Expand(0.25f);
                nodeMesh.bounds = nb;

                MeshFilter nodeMf = nodeGo.AddComponent<MeshFilter>();
                nodeMf.sharedMesh = nodeMesh;
                MeshRenderer nodeMr = nodeGo.AddComponent<MeshRenderer>();
                nodeMr.sharedMaterials = new Material[] { staffMat };
                nodeMr.shadowCastingMode = ShadowCastingMode.On;
                nodeMr.receiveShadows = true;

                tailChainNodes.Add(nodeGo.transform);
                tailParentTransform = nodeGo.transform;
                tailParentRestLocal = restCenterMf;
            }

            // Rest "down" for the simulator is the custom mesh's −Y after the bake rotation, in
            // the filter's space.
            Vector3 restDownDirMf = (bakedRot * Vector3.down).normalized;

            // An existing simulator on the filter is reused and its node arrays replaced.
            SwampCenserChainSimulator sim = staffMf.gameObject.GetComponent<SwampCenserChainSimulator>();
            if (sim == null)
            {
                sim = staffMf.gameObject.AddComponent<SwampCenserChainSimulator>();
            }
            sim.RestDownDirLocal = restDownDirMf;
            sim.UpperChainNodes = upperChainNodes;
            sim.TailChainNodes = tailChainNodes.ToArray();
        }

        /// <summary>
        /// Copies one triangle group into a compact mesh: each source vertex is added once on first
        /// use through remap, moved by customToMf, and made relative to pivotInMf. Indices [5, 7,
        /// 9, 7, 9, 11] give four vertices and triangles [0, 1, 2, 1, 2, 3].
        /// </summary>
        private static Mesh BuildSubGroupMesh(string name, Vector3[] srcVerts, Vector3[] srcNorms, Vector2[] srcUvs, List<int> triIndices, Matrix4x4 customToMf, Vector3 pivotInMf)
        {
            Dictionary<int, int> remap = new Dictionary<int, int>(triIndices.Count / 2 + 8);
            List<Vector3> newVerts = new List<Vector3>(triIndices.Count / 2 + 8);
            List<Vector3> newNorms = new List<Vector3>(triIndices.Count / 2 + 8);
            List<Vector2> newUvs = new List<Vector2>(triIndices.Count / 2 + 8);
            int[] newTris = new int[triIndices.Count];

            // Normals use the inverse-transpose so non-uniform scaling keeps them perpendicular; a
            // negative determinant means a mirror, and swapping two indices per triangle keeps
            // faces pointing outward.
            Matrix4x4 normalMat = customToMf.inverse.transpose;
            bool invertWinding = customToMf.determinant < 0f;

            for (int i = 0; i < triIndices.Count; i++)
            {
                int oldIdx = triIndices[i];
                if (!remap.TryGetValue(oldIdx, out int newIdx))
                {
                    newIdx = newVerts.Count;
                    remap[oldIdx] = newIdx;
                    Vector3 vPos = customToMf.MultiplyPoint3x4(srcVerts[oldIdx]);
                    newVerts.Add(vPos - pivotInMf);
                    newNorms.Add(normalMat.MultiplyVector(srcNorms[oldIdx]).normalized);
                    // A missing or short UV array yields (0, 0) for uncovered vertices instead of
                    // an index error.
                    newUvs.Add((srcUvs != null && oldIdx < srcUvs.Length) ? srcUvs[oldIdx] : Vector2.zero);
                }
                newTris[i] = newIdx;
            }

            if (invertWinding)
            {
                for (int t = 0; t < newTris.Length; t += 3)
                {
                    int c = newTris[t + 1];
                    newTris[t + 1] = newTris[t + 2];
                    newTris[t + 2] = c;
                }
            }

            Mesh m = new Mesh();
            m.name = name;
            m.vertices = newVerts.ToArray();
            m.normals = newNorms.ToArray();
            m.uv = newUvs.ToArray();
            m.triangles = newTris;
            m.RecalculateBounds();
            // Tangents are recalculated after normals and UVs are in place, for normal mapping.
            m.RecalculateTangents();
            return m;
        }

        /// <summary>
        /// Adds the three relic parts to the Meadows treasure chest drop tables, weight 0.75 each,
        /// one per stack, with m_dontScale set. All three part prefabs must exist; a missing chest
        /// prefab or drop table is skipped. AddDropIfMissing compares by prefab reference, so
        /// repeat calls add nothing new, though the count still includes every chest visited.
        /// </summary>
        internal static void InjectMeadowsChestDrops()
        {
            GameObject prefabCrystal = PrefabManager.Instance.GetPrefab(PartCrystalPrefab);
            GameObject prefabHandle = PrefabManager.Instance.GetPrefab(PartHandlePrefab);
            GameObject prefabBinding = PrefabManager.Instance.GetPrefab(PartBindingPrefab);

            if (prefabCrystal == null || prefabHandle == null || prefabBinding == null) return;

            string[] targets = { "TreasureChest_meadows", "TreasureChest_meadows_buried" };
            int modified = 0;
            for (int i = 0; i < targets.Length; i++)
            {
                GameObject container = PrefabManager.Instance.GetPrefab(targets[i]);
                if (container == null) continue;
                Container comp = container.GetComponent<Container>();
                if (comp == null || comp.m_defaultItems == null || comp.m_defaultItems.m_drops == null) continue;

                AddDropIfMissing(comp.m_defaultItems.m_drops, prefabCrystal, 0.75f);
                AddDropIfMissing(comp.m_defaultItems.m_drops, prefabHandle, 0.75f);
                AddDropIfMissing(comp.m_defaultItems.m_drops, prefabBinding, 0.75f);
                modified++;
            }

            if (modified > 0 && NewDualAxesPlugin.ModLogger != null)
                NewDualAxesPlugin.ModLogger.LogInfo($"[MagicStaves] Injected Wind Staff relic parts into {modified} Meadows chest DropTables.");
        }

        /// <summary>
        /// Linear scan by reference; an existing entry keeps its original weight and stack sizes.
        /// </summary>
        private static void AddDropIfMissing(List<DropTable.DropData> drops, GameObject itemPrefab, float weight)
        {
            for (int i = 0; i < drops.Count; i++)
                if (drops[i].m_item == itemPrefab) return;
            DropTable.DropData dd = new DropTable.DropData { m_item = itemPrefab, m_stackMin = 1, m_stackMax = 1, m_weight = weight, m_dontScale = true };
            drops.Add(dd);
        }

        /// <summary>
        /// Either the shared name token or the drop prefab name is enough to identify the staff.
        /// </summary>
        internal static bool IsMountainRailgun(ItemDrop.ItemData weapon)
        {
            if (weapon == null || weapon.m_shared == null) return false;
            if (weapon.m_shared.m_name == "$item_staff_mountain") return true;
            if (weapon.m_dropPrefab != null && weapon.m_dropPrefab.name == MountainStaffPrefab) return true;
            return false;
        }

        internal static bool IsPlainsTotemStaff(ItemDrop.ItemData weapon)
        {
            if (weapon == null || weapon.m_shared == null) return false;
            if (weapon.m_shared.m_name == "$item_staff_plains") return true;
            if (weapon.m_dropPrefab != null && weapon.m_dropPrefab.name == PlainsStaffPrefab) return true;
            return false;
        }

        /// <summary>
        /// Charge time grows 0.5 s per quality and stops at quality 4: 3.0, 3.5, 4.0, 4.5 s.
        /// Quality 7 still needs 4.5 s, and quality 0 or less is treated as 1.
        /// </summary>
        internal static float GetMountainRequiredChargeSecondsForQuality(int quality)
        {
            int q = Mathf.Max(1, quality);
            int qualityIndex = Mathf.Clamp(q, 1, 4);
            return 3.0f + 0.5f * (qualityIndex - 1);
        }

        /// <summary>
        /// A null weapon counts as quality 1.
        /// </summary>
        internal static float GetMountainRequiredChargeSeconds(ItemDrop.ItemData weapon)
        {
            int q = weapon != null ? Mathf.Max(1, weapon.m_quality) : 1;
            return GetMountainRequiredChargeSecondsForQuality(q);
        }

        /// <summary>
        /// Drain per second is base + extra × (quality − 1), never below zero, with no quality cap:
        /// defaults give 10, 12, 14 and 16 at qualities 1–4. Falls back to 10 and 2 before the
        /// configs bind.
        /// </summary>
        internal static float GetMountainDrawEitrPerSecForQuality(int quality)
        {
            int q = Mathf.Max(1, quality);
            float baseEitr = MountainDrawEitrPerSec != null ? MountainDrawEitrPerSec.Value : 10f;
            float extraEitr = MountainDrawEitrExtraPerLevel != null ? MountainDrawEitrExtraPerLevel.Value : 2f;
            return Mathf.Max(0f, baseEitr + extraEitr * (q - 1));
        }

        internal static float GetMountainDrawEitrPerSec(ItemDrop.ItemData weapon)
        {
            int q = weapon != null ? Mathf.Max(1, weapon.m_quality) : 1;
            return GetMountainDrawEitrPerSecForQuality(q);
        }

        /// <summary>
        /// Slow percent is base + perLevel × (quality − 1), clamped to 0..max, where max is itself
        /// clamped to 0..95. With defaults quality 3 gives 20%, and quality 5 would give 30% but is
        /// capped at 25%.
        /// </summary>
        public static float GetSwampSlowPercentForQuality(int quality)
        {
            int q = Mathf.Max(1, quality);
            float baseSlow = SwampEnemySlowPercent != null ? SwampEnemySlowPercent.Value : 10f;
            float perLevel = SwampEnemySlowPerLevel != null ? SwampEnemySlowPerLevel.Value : 5f;
            float maxSlow = SwampEnemyMaxSlowPercent != null ? Mathf.Clamp(SwampEnemyMaxSlowPercent.Value, 0f, 95f) : 25f;
            return Mathf.Clamp(baseSlow + perLevel * (q - 1), 0f, maxSlow);
        }

        /// <summary>
        /// Records or refreshes a miasma mark. While a mark is active its expiry only moves later;
        /// an expired or missing mark is replaced outright. Slow is clamped to the current max, and
        /// while active the larger of old and new is kept, so a weaker cloud cannot lower a
        /// stronger slow. With max 25, an active 15% plus a new 10% stays 15%, and plus a new 20%
        /// becomes 20%.
        /// </summary>
        internal static void MarkCharacterMiasmaAfflicted(Character c, float graceSeconds, float slowPercent)
        {
            if (c == null) return;
            float maxSlow = SwampEnemyMaxSlowPercent != null ? Mathf.Clamp(SwampEnemyMaxSlowPercent.Value, 0f, 95f) : 25f;
            float clamped = Mathf.Clamp(slowPercent, 0f, maxSlow);
            float now = Time.time;
            float nextExpiry = now + graceSeconds;

            bool hadPrevious = s_miasmaAfflicted.TryGetValue(c, out float prevExpiry);
            // An expiry equal to now still counts as active, matching the <= test in
            // IsCharacterMiasmaAfflicted.
            bool wasActive = hadPrevious && now <= prevExpiry;

            if (!wasActive || nextExpiry > prevExpiry)
            {
                s_miasmaAfflicted[c] = nextExpiry;
            }

            if (!wasActive || !s_miasmaSlowPercent.TryGetValue(c, out float existingSlow))
            {
                s_miasmaSlowPercent[c] = clamped;
            }
            else
            {
                s_miasmaSlowPercent[c] = Mathf.Min(maxSlow, Mathf.Max(existingSlow, clamped));
            }
        }

        /// <summary>
        /// Removes both dictionary entries once the mark has expired, so stale characters are
        /// pruned only when queried.
        /// </summary>
        internal static bool IsCharacterMiasmaAfflicted(Character c)
        {
            if (c == null || s_miasmaAfflicted.Count == 0) return false;
            if (s_miasmaAfflicted.TryGetValue(c, out float expiry))
            {
                if (Time.time <= expiry) return true;
                s_miasmaAfflicted.Remove(c);
                s_miasmaSlowPercent.Remove(c);
            }
            return false;
        }

        /// <summary>
        /// Returns the stored slow re-clamped to the current max, in case the setting dropped; a
        /// character with no entry gets the quality-1 slow rather than zero.
        /// </summary>
        internal static float GetCharacterMiasmaSlowPercent(Character c)
        {
            if (c == null) return 0f;
            float maxSlow = SwampEnemyMaxSlowPercent != null ? Mathf.Clamp(SwampEnemyMaxSlowPercent.Value, 0f, 95f) : 25f;
            if (s_miasmaSlowPercent.TryGetValue(c, out float slow))
            {
                return Mathf.Clamp(slow, 0f, maxSlow);
            }
            return GetSwampSlowPercentForQuality(1);
        }

        /// <summary>
        /// A living non-player qualifies only if its prefab name contains "skeleton"; it then
        /// passes by the friendly prefab prefix, by being tamed, or by not being an enemy of
        /// referenceAlly, which defaults to the local player. With no reference at all, only the
        /// first two tests can pass.
        /// </summary>
        internal static bool IsSummonedFriendlySkeleton(Character ch, Character referenceAlly)
        {
            if (ch == null || ch.IsDead()) return false;
            if (ch.IsPlayer()) return false;

            string prefabName = Utils.GetPrefabName(ch.gameObject);
            if (string.IsNullOrEmpty(prefabName)) return false;
            string lower = prefabName.ToLowerInvariant();
            if (!lower.Contains("skeleton")) return false;

            if (lower.StartsWith("skeleton_friendly", StringComparison.Ordinal)) return true;
            if (ch.IsTamed()) return true;

            Character reference = referenceAlly != null ? referenceAlly : Player.m_localPlayer;
            if (reference != null && !BaseAI.IsEnemy(reference, ch))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every resistance level, Immune included, becomes Normal; weaknesses and every other
        /// modifier pass through unchanged.
        /// </summary>
        internal static HitData.DamageModifier StripResistModifier(HitData.DamageModifier mod)
        {
            switch (mod)
            {
                case HitData.DamageModifier.Resistant:
                case HitData.DamageModifier.VeryResistant:
                case HitData.DamageModifier.Immune:
                case HitData.DamageModifier.SlightlyResistant:
                    return HitData.DamageModifier.Normal;
            }
            return mod;
        }

        /// <summary>
        /// Shifts red pixels and emissive areas toward emerald. A pixel counts as red when hue is
        /// at or below 0.048 or at or above 0.900, saturation is at least 0.42 and red exceeds 1.55
        /// × green. Strength is the larger of the scaled emission and, for red pixels, (sat − 0.40)
        /// × 2.5, both clamped to 0–1; strength at or below 0.01 returns the pixel untouched.
        /// </summary>
        private static Color RecolorRubyToShamanEmerald(Color src, float emissionStrength, bool isEmissionTex)
        {
            Color.RGBToHSV(src, out float hue, out float sat, out float val);

            bool isRedHue = (hue <= 0.048f || hue >= 0.900f) && sat >= 0.42f && src.r > (src.g * 1.55f);
            float strength = Mathf.Max(Mathf.Clamp01(emissionStrength * 1.45f), isRedHue ? Mathf.Clamp01((sat - 0.40f) * 2.5f) : 0.0f);
            if (strength <= 0.01f) return src;

            Color emeraldDark = new Color(0.14f, 0.92f, 0.46f, src.a);
            Color emeraldBright = new Color(0.86f, 1.0f, 0.48f, src.a);

            // highlightMix pushes bright pixels toward the lighter green, at most 65% of the way.
            // Pure red (1, 0, 0) with no emission has hue 0 and saturation 1, so strength 1; value
            // 1 gives highlightMix 1, and the albedo becomes the 65% mix of the two greens with
            // alpha kept.
            float highlightMix = Mathf.Clamp01((Mathf.Max(val, emissionStrength) - 0.52f) / 0.42f);
            Color mapped = Color.Lerp(emeraldDark, emeraldBright, highlightMix * 0.65f);

            Color outCol;
            // Emission output is scaled by the brighter of value and emission strength; albedo
            // output by value × 1.12, kept within 0.08–1.
            if (isEmissionTex)
            {
                outCol = mapped * Mathf.Max(val, emissionStrength);
                outCol.a = src.a;
                return Color.Lerp(src, outCol, strength);
            }
            else
            {
                Color albedoGlow = mapped * Mathf.Clamp(val * 1.12f, 0.08f, 1.0f);
                albedoGlow.a = src.a;
                return Color.Lerp(src, albedoGlow, strength);
            }
        }

        /// <summary>
        /// Loads the purification staff textures with point filtering, recolours albedo and
        /// emission pixel by pixel, and builds a standard material and a recoloured icon.
        /// Recolouring runs only when both textures exist with equal dimensions, because the two
        /// pixel arrays are indexed together; otherwise the textures are used as loaded.
        /// </summary>
        private static void BuildPurificationStaffMaterialAndIcon(Shader shader, out Material mat, out Sprite icon)
        {
            mat = new Material(shader);
            mat.name = "Mat_BlackForestPurificationStaff";

            Texture2D albedo = NewDualAxesPlugin.LoadEmbeddedTexture("BlackForestStaff_Albedo.png", false, FilterMode.Point);
            Texture2D roughness = NewDualAxesPlugin.LoadEmbeddedTexture("BlackForestStaff_Roughness.png", true, FilterMode.Point);
            Texture2D normal = NewDualAxesPlugin.LoadEmbeddedNormalMap("BlackForestStaff_Normal.png", FilterMode.Point);
            Texture2D emission = NewDualAxesPlugin.LoadEmbeddedTexture("BlackForestStaff_Emission.png", false, FilterMode.Point);

            if (albedo != null && emission != null && albedo.width == emission.width && albedo.height == emission.height)
            {
                Color[] al = albedo.GetPixels();
                Color[] em = emission.GetPixels();
                for (int i = 0; i < al.Length; i++)
                {
                    // Each pixel's emission strength is its brightest emission channel, so glowing
                    // areas are converted even when they are not red.
                    float strength = Mathf.Max(em[i].r, Mathf.Max(em[i].g, em[i].b));
                    al[i] = RecolorRubyToShamanEmerald(al[i], strength, false);
                    em[i] = RecolorRubyToShamanEmerald(em[i], strength, true);
                }
                albedo.SetPixels(al);
                albedo.Apply();
                emission.SetPixels(em);
                emission.Apply();
            }

            // Built from the albedo after recolouring, with 0.65 as the metallic value also set
            // below.
            Texture2D metallicGloss = NewDualAxesPlugin.BuildMetallicGlossMap(albedo, roughness, 0.65f);

            mat.color = Color.white;
            if (mat.HasProperty("_Color")) mat.SetColor("_Color", Color.white);

            if (albedo != null)
            {
                mat.mainTexture = albedo;
                if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", albedo);
            }

            if (metallicGloss != null && mat.HasProperty("_MetallicGlossMap"))
            {
                mat.SetTexture("_MetallicGlossMap", metallicGloss);
                mat.EnableKeyword("_METALLICGLOSSMAP");
            }

            if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0.65f);
            if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", 0.55f);

            if (normal != null && mat.HasProperty("_BumpMap"))
            {
                mat.SetTexture("_BumpMap", normal);
                if (mat.HasProperty("_BumpScale")) mat.SetFloat("_BumpScale", 1.0f);
                mat.EnableKeyword("_NORMALMAP");
            }

            if (emission != null)
            {
                Color emissionCol = new Color(0.75f, 1.0f, 0.78f, 1.0f) * 2.2f;
                if (mat.HasProperty("_EmissionMap")) mat.SetTexture("_EmissionMap", emission);
                if (mat.HasProperty("_EmissionColor")) mat.SetColor("_EmissionColor", emissionCol);
                if (mat.HasProperty("_EmissiveColor")) mat.SetColor("_EmissiveColor", emissionCol);
                mat.EnableKeyword("_EMISSION");
            }

            // Icon pixels are recoloured with zero emission strength, so only red pixels change,
            // and pixels with alpha at or below 0.01 are skipped. The sprite's pivot is its
            // centre; a missing icon texture yields a null icon.
            Texture2D iconTex = NewDualAxesPlugin.LoadEmbeddedTexture("BlackForestStaff_Icon.png", false, FilterMode.Bilinear);
            if (iconTex != null)
            {
                Color[] colors = iconTex.GetPixels();
                for (int i = 0; i < colors.Length; i++)
                {
                    if (colors[i].a > 0.01f) colors[i] = RecolorRubyToShamanEmerald(colors[i], 0.0f, false);
                }
                iconTex.SetPixels(colors);
                iconTex.Apply();

                icon = Sprite.Create(iconTex, new Rect(0, 0, iconTex.width, iconTex.height), new Vector2(0.5f, 0.5f));
            }
            else
            {
                icon = null;
            }
        }

        /// <summary>
        /// Gives the purification staff the shield staff's cast animation and effects, looking the
        /// prefab up through ItemManager first and PrefabManager second. Chain, random-animation,
        /// looping and charge settings are cleared up front, so they stay cleared when StaffShield
        /// is missing, in which case only the attack animation name "staff_shield" is set.
        /// </summary>
        private static void ApplyStaffShieldRadialCastAnimation(string staffPrefabName)
        {
            CustomItem customItem = ItemManager.Instance.GetItem(staffPrefabName);
            GameObject staffPrefab = (customItem != null) ? customItem.ItemPrefab : PrefabManager.Instance.GetPrefab(staffPrefabName);
            if (staffPrefab == null) return;

            ItemDrop ownDrop = staffPrefab.GetComponent<ItemDrop>();
            if (ownDrop == null || ownDrop.m_itemData == null || ownDrop.m_itemData.m_shared == null || ownDrop.m_itemData.m_shared.m_attack == null) return;

            Attack ownAttack = ownDrop.m_itemData.m_shared.m_attack;
            ownAttack.m_attackChainLevels = 0;
            ownAttack.m_attackRandomAnimations = 0;
            ownAttack.m_loopingAttack = false;
            ownAttack.m_chargeAnimationBool = "";

            GameObject shieldPrefab = PrefabManager.Instance.GetPrefab("StaffShield");
            if (shieldPrefab != null)
            {
                ItemDrop shieldDrop = shieldPrefab.GetComponent<ItemDrop>();
                if (shieldDrop != null && shieldDrop.m_itemData != null && shieldDrop.m_itemData.m_shared != null)
                {
                    ItemDrop.ItemData.SharedData shieldShared = shieldDrop.m_itemData.m_shared;

                    ownDrop.m_itemData.m_shared.m_animationState = shieldShared.m_animationState;

                    if (shieldShared.m_attack != null)
                    {
                        ownAttack.m_attackAnimation = !string.IsNullOrEmpty(shieldShared.m_attack.m_attackAnimation) ? shieldShared.m_attack.m_attackAnimation : "staff_shield";
                        ownAttack.m_attackChainLevels = shieldShared.m_attack.m_attackChainLevels;
                        ownAttack.m_attackRandomAnimations = shieldShared.m_attack.m_attackRandomAnimations;

                        // Speed factors are copied only when positive, keeping the staff's own
                        // otherwise; effects are copied only when non-empty.
                        if (shieldShared.m_attack.m_speedFactor > 0f) ownAttack.m_speedFactor = shieldShared.m_attack.m_speedFactor;
                        if (shieldShared.m_attack.m_speedFactorRotation > 0f) ownAttack.m_speedFactorRotation = shieldShared.m_attack.m_speedFactorRotation;

                        if (shieldShared.m_attack.m_startEffect != null && shieldShared.m_attack.m_startEffect.HasEffects()) ownAttack.m_startEffect = shieldShared.m_attack.m_startEffect;
                        if (shieldShared.m_attack.m_triggerEffect != null && shieldShared.m_attack.m_triggerEffect.HasEffects()) ownAttack.m_triggerEffect = shieldShared.m_attack.m_triggerEffect;
                    }
                    else
                    {
                        ownAttack.m_attackAnimation = "staff_shield";
                    }

                    if (shieldShared.m_startEffect != null && shieldShared.m_startEffect.HasEffects()) ownDrop.m_itemData.m_shared.m_startEffect = shieldShared.m_startEffect;
                    if (shieldShared.m_triggerEffect != null && shieldShared.m_triggerEffect.HasEffects()) ownDrop.m_itemData.m_shared.m_triggerEffect = shieldShared.m_triggerEffect;
                    return;
                }
            }

            ownAttack.m_attackAnimation = "staff_shield";
        }

        /// <summary>
        /// Heal is base + (quality − 1) × extra, never negative: defaults give 30, 40, 50 and 60 at
        /// qualities 1–4, and quality below 1 is treated as 1.
        /// </summary>
        public static float GetPurificationHealForQuality(int qualityLevel)
        {
            int q = Mathf.Max(1, qualityLevel);
            float baseHeal = BlackForestBaseHeal != null ? BlackForestBaseHeal.Value : 30f;
            float extraPerLevel = BlackForestExtraHealPerLevel != null ? BlackForestExtraHealPerLevel.Value : 10f;
            return Mathf.Max(0f, baseHeal + ((q - 1) * extraPerLevel));
        }

        /// <summary>
        /// Tests each live totem by squared 3-D distance against 12²; null or no-longer-alive zones
        /// are skipped.
        /// </summary>
        internal static bool IsPositionInsideAnyActivePlainsTotem(Vector3 pos)
        {
            if (s_allActivePlainsTotems.Count == 0) return false;
            float rSq = PlainsTotemZoneRadius * PlainsTotemZoneRadius;
            foreach (PlainsBloodHarvestTotemZone zone in s_allActivePlainsTotems)
            {
                if (zone != null && zone.IsTotemAlive)
                {
                    Vector3 d = zone.transform.position - pos;
                    if (d.sqrMagnitude <= rSq) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empowered when inside a live totem's radius, still inside the lingering buff window, or
        /// carrying the aura status effect; the hash test avoids looking up hash 0 before the
        /// effect exists.
        /// </summary>
        internal static bool IsPlayerEmpoweredByPlainsTotemForHeal(Character ch)
        {
            if (ch == null) return false;
            if (IsPositionInsideAnyActivePlainsTotem(ch.transform.position)) return true;
            if (IsPlayerPlainsBuffed(ch)) return true;

            SEMan seMan = ch.GetSEMan();
            if (seMan != null && s_plainsBuffStatusHash != 0 && seMan.HaveStatusEffect(s_plainsBuffStatusHash)) return true;

            return false;
        }

        /// <summary>
        /// Does nothing for null or dead targets. Players also lose all injuries when the enemy
        /// overhaul module is active. Each listed debuff present is removed, then the heal applies
        /// if above 0.01. A heal number is shown separately only when the target was already within
        /// 0.1 of max health before the heal.
        /// </summary>
        public static void ApplyPurificationAndHealCharacterLocal(Character target, float healAmount)
        {
            if (target == null || target.IsDead()) return;

            Player p = target as Player;
            if (p != null && EnemyOverhaulModule.IsActive)
            {
                EnemyInjuryManager.ClearAllInjuries(p);
            }

            SEMan seMan = target.GetSEMan();
            if (seMan != null)
            {
                for (int i = 0; i < s_vanillaCleanseDebuffHashes.Length; i++)
                {
                    int hash = s_vanillaCleanseDebuffHashes[i];
                    if (seMan.HaveStatusEffect(hash))
                    {
                        seMan.RemoveStatusEffect(hash, false);
                    }
                }
            }

            if (healAmount > 0.01f)
            {
                float prevHealth = target.GetHealth();
                float maxHealth = target.GetMaxHealth();

                target.Heal(healAmount, true);

                bool hitCap = (prevHealth >= (maxHealth - 0.1f));
                if (hitCap && DamageText.instance != null)
                {
                    DamageText.instance.ShowText(DamageText.TextType.Heal, target.GetTopPoint(), healAmount, true);
                }
            }
        }

        /// <summary>
        /// Player-typed wrapper around the same routine.
        /// </summary>
        public static void ApplyPurificationAndHealLocal(Player target, float healAmount)
        {
            ApplyPurificationAndHealCharacterLocal(target, healAmount);
        }

        /// <summary>
        /// Cast-side handler for the purification staff: heals every living player and friendly
        /// skeleton within the radius of the caster's position. Radius is at least 1 m and the
        /// Plains multiplier at least 1. An empowered caster gives every target the multiplier;
        /// otherwise each target is tested on its own. Quality 3 gives 50 HP, or 75 HP with the
        /// default 1.5×.
        /// </summary>
        internal static void ExecutePurificationWave(Character owner, ItemDrop.ItemData weapon)
        {
            if (owner == null) return;
            int qualityLevel = weapon != null ? Mathf.Max(1, weapon.m_quality) : 1;
            float radius = BlackForestCleanseRadius != null ? Mathf.Max(1f, BlackForestCleanseRadius.Value) : 10f;
            float healAmount = GetPurificationHealForQuality(qualityLevel);
            float plainsMult = PlainsPurificationHealMultiplier != null ? Mathf.Max(1f, PlainsPurificationHealMultiplier.Value) : 1.5f;
            bool castIsEmpowered = IsPlayerEmpoweredByPlainsTotemForHeal(owner);

            Vector3 center = owner.transform.position;
            SpawnImpactBurstLight(center + Vector3.up * 1.0f, new Color(0.25f, 1.0f, 0.55f, 1.0f), 9f, 2.6f, 0.45f);

            // Prefers the wave prefab registered with ZNetScene, whose copy carries a ZNetView,
            // and falls back to the local template if the scene does not know it.
            GameObject wavePrefab = (ZNetScene.instance != null) ? ZNetScene.instance.GetPrefab("CWP_FX_PurificationWave") : null;
            if (wavePrefab == null) wavePrefab = s_purificationWaveNetPrefab;
            if (wavePrefab != null)
            {
                GameObject netGo = UnityEngine.Object.Instantiate(wavePrefab, center + Vector3.up * 0.12f, Quaternion.identity);
                if (!netGo.activeSelf) netGo.SetActive(true);
                PurificationWaveVisual vis = netGo.GetComponent<PurificationWaveVisual>();
                if (vis != null) vis.InitOwner(radius);
            }

            float radiusSq = radius * radius;
            List<Player> players = Player.GetAllPlayers();
            int healedTargetCount = 0;
            if (players != null)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    Player p = players[i];
                    if (p == null || p.IsDead()) continue;
                    Vector3 diff = p.transform.position - center;
                    if (diff.sqrMagnitude <= radiusSq)
                    {
                        bool targetIsEmpowered = castIsEmpowered || IsPlayerEmpoweredByPlainsTotemForHeal(p);
                        float finalHpRestore = targetIsEmpowered ? (healAmount * plainsMult) : healAmount;

                        // The owner check decides where the effect runs: a remote-owned target
                        // receives the amount by RPC, while a locally owned or non-networked
                        // target is handled here.
                        ZNetView targetNv = p.GetComponent<ZNetView>();
                        if (targetNv != null && targetNv.IsValid() && !targetNv.IsOwner())
                        {
                            targetNv.InvokeRPC(RpcPurifyPlayer, finalHpRestore);
                        }
                        else
                        {
                            ApplyPurificationAndHealCharacterLocal(p, finalHpRestore);
                        }

                        // Called for every target in range, whichever path applied the heal.
                        PelroNix.RPSorcererEvolutionCombat.ApplyCovenWardFromPurification(owner, p);

                        healedTargetCount++;
                    }
                }
            }

            List<Character> allChars = Character.GetAllCharacters();
            if (allChars != null)
            {
                for (int j = 0; j < allChars.Count; j++)
                {
                    Character ch = allChars[j];
                    if (!IsSummonedFriendlySkeleton(ch, owner)) continue;
                    Vector3 diff = ch.transform.position - center;
                    if (diff.sqrMagnitude <= radiusSq)
                    {
                        bool targetIsEmpowered = castIsEmpowered || IsPlayerEmpoweredByPlainsTotemForHeal(ch);
                        float finalHpRestore = targetIsEmpowered ? (healAmount * plainsMult) : healAmount;

                        ZNetView targetNv = ch.GetComponent<ZNetView>();
                        if (targetNv != null && targetNv.IsValid() && !targetNv.IsOwner())
                        {
                            targetNv.InvokeRPC(RpcPurifyPlayer, finalHpRestore);
                        }
                        else
                        {
                            ApplyPurificationAndHealCharacterLocal(ch, finalHpRestore);
                        }

                        PelroNix.RPSorcererEvolutionCombat.ApplyCovenWardFromPurification(owner, ch);

                        healedTargetCount++;
                    }
                }
            }

            // Blood Magic gains 1.5 once per cast, only if at least one target was in range; the
            // caster stands at the centre, so a living caster in the player list always counts.
            if (healedTargetCount > 0)
            {
                owner.RaiseSkill(Skills.SkillType.BloodMagic, 1.5f);
            }
        }

        /// <summary>
        /// Estimates damage from sources other than base stats, quality and world level: base plus
        /// per-level damage × (quality − 1) plus the world-level increase is subtracted from
        /// GetDamage per type, with negatives clamped to zero. For the Meadows staff at quality 3
        /// the base slash is 25 + 15 × 2 = 55; if GetDamage reports 70, the bonus slash is 15.
        /// </summary>
        internal static HitData.DamageTypes GetBonusEnchantDamages(ItemDrop.ItemData weapon)
        {
            HitData.DamageTypes bonus = new HitData.DamageTypes();
            if (weapon == null || weapon.m_shared == null) return bonus;

            int q = Mathf.Max(1, weapon.m_quality);
            HitData.DamageTypes total = weapon.GetDamage();

            HitData.DamageTypes baseWithoutUpgrade = weapon.m_shared.m_damages;
            if (q > 1)
            {
                baseWithoutUpgrade.Add(weapon.m_shared.m_damagesPerLevel, q - 1);
            }
            if (weapon.m_worldLevel > 0 && Game.instance != null)
            {
                baseWithoutUpgrade.IncreaseEqually((float)(weapon.m_worldLevel * Game.instance.m_worldLevelGearBaseDamage), true);
            }

            bonus.m_damage = Mathf.Max(0f, total.m_damage - baseWithoutUpgrade.m_damage);
            bonus.m_blunt = Mathf.Max(0f, total.m_blunt - baseWithoutUpgrade.m_blunt);
            bonus.m_slash = Mathf.Max(0f, total.m_slash - baseWithoutUpgrade.m_slash);
            bonus.m_pierce = Mathf.Max(0f, total.m_pierce - baseWithoutUpgrade.m_pierce);
            bonus.m_chop = Mathf.Max(0f, total.m_chop - baseWithoutUpgrade.m_chop);
            bonus.m_pickaxe = Mathf.Max(0f, total.m_pickaxe - baseWithoutUpgrade.m_pickaxe);
            bonus.m_fire = Mathf.Max(0f, total.m_fire - baseWithoutUpgrade.m_fire);
            bonus.m_frost = Mathf.Max(0f, total.m_frost - baseWithoutUpgrade.m_frost);
            bonus.m_lightning = Mathf.Max(0f, total.m_lightning - baseWithoutUpgrade.m_lightning);
            bonus.m_poison = Mathf.Max(0f, total.m_poison - baseWithoutUpgrade.m_poison);
            bonus.m_spirit = Mathf.Max(0f, total.m_spirit - baseWithoutUpgrade.m_spirit);

            return bonus;
        }

        /// <summary>
        /// Enforces one live totem per owner. For a player owner, every other live totem in the
        /// global set with the same ID is despawned; then the per-player list drops dead entries
        /// and is emptied, despawning any survivor, so only the new totem remains. Non-player
        /// owners all share ID 0, skip the global purge, and replace each other through the ID-0
        /// list.
        /// </summary>
        internal static void RegisterDeployedTotem(Character owner, PlainsBloodHarvestTotemZone newTotem)
        {
            if (newTotem == null) return;

            Player ownerPlayer = owner as Player;
            long pid = ownerPlayer != null ? ownerPlayer.GetPlayerID() : 0L;

            if (pid != 0L && s_allActivePlainsTotems.Count > 0)
            {
                List<PlainsBloodHarvestTotemZone> purgeList = null;
                foreach (PlainsBloodHarvestTotemZone zone in s_allActivePlainsTotems)
                {
                    if (zone != null && zone != newTotem && zone.IsTotemAlive && zone.OwnerPlayerId == pid)
                    {
                        if (purgeList == null) purgeList = new List<PlainsBloodHarvestTotemZone>();
                        purgeList.Add(zone);
                    }
                }
                if (purgeList != null)
                {
                    for (int i = 0; i < purgeList.Count; i++)
                    {
                        purgeList[i].DespawnReplaced();
                    }
                }
            }

            if (!s_totemsByPlayer.TryGetValue(pid, out List<PlainsBloodHarvestTotemZone> playerTotems))
            {
                playerTotems = new List<PlainsBloodHarvestTotemZone>();
                s_totemsByPlayer[pid] = playerTotems;
            }

            for (int i = playerTotems.Count - 1; i >= 0; i--)
            {
                if (playerTotems[i] == null || !playerTotems[i].IsTotemAlive) playerTotems.RemoveAt(i);
            }
            // Empties the list, so every earlier entry is removed before the new totem is added
            // and the limit stays at one.
            while (playerTotems.Count >= 1)
            {
                PlainsBloodHarvestTotemZone oldest = playerTotems[0];
                playerTotems.RemoveAt(0);
                if (oldest != null && oldest != newTotem && oldest.IsTotemAlive) oldest.DespawnReplaced();
            }

            playerTotems.Add(newTotem);
            s_allActivePlainsTotems.Add(newTotem);
        }

        /// <summary>
        /// Slow expiry only moves later; a shorter grace cannot shorten an existing slow.
        /// </summary>
        internal static void MarkEnemyPlainsSlowed(Character enemy, float graceSeconds)
        {
            if (enemy == null) return;
            float nextExpiry = Time.time + graceSeconds;
            if (!s_plainsSlowedEnemies.TryGetValue(enemy, out float prevExpiry) || nextExpiry > prevExpiry)
            {
                s_plainsSlowedEnemies[enemy] = nextExpiry;
            }
        }

        /// <summary>
        /// An expired entry is removed when queried, the same lazy pruning as the miasma check.
        /// </summary>
        internal static bool IsEnemyPlainsSlowed(Character enemy)
        {
            if (enemy == null || s_plainsSlowedEnemies.Count == 0) return false;
            if (s_plainsSlowedEnemies.TryGetValue(enemy, out float expiry))
            {
                if (Time.time <= expiry) return true;
                s_plainsSlowedEnemies.Remove(enemy);
            }
            return false;
        }

        /// <summary>
        /// Keeps a player's aura alive while inside the field. Grace is raised to at least the
        /// linger setting, itself at least 0.5 s, so with defaults a 0.5 s refresh still leaves 5 s
        /// after leaving. The status effect is refreshed with m_ttl 0 and a time reset, or added
        /// from the template when absent.
        /// </summary>
        internal static void MarkPlayerPlainsBuffed(Character player, float graceSeconds)
        {
            if (player == null) return;

            float lingerSeconds = PlainsBuffLingerSeconds != null ? Mathf.Max(0.5f, PlainsBuffLingerSeconds.Value) : 5f;
            float effectiveGrace = Mathf.Max(graceSeconds, lingerSeconds);

            float nextExpiry = Time.time + effectiveGrace;
            if (!s_plainsBuffedPlayers.TryGetValue(player, out float prevExpiry) || nextExpiry > prevExpiry)
            {
                s_plainsBuffedPlayers[player] = nextExpiry;
            }

            SEMan seMan = player.GetSEMan();
            if (seMan != null && s_plainsBuffStatusEffect != null)
            {
                StatusEffect existing = seMan.GetStatusEffect(s_plainsBuffStatusHash);
                if (existing != null)
                {
                    existing.m_ttl = 0f;
                    existing.ResetTime();
                }
                else
                {
                    // Both the template and the added instance get m_ttl 0 before the time reset.
                    s_plainsBuffStatusEffect.m_ttl = 0f;
                    StatusEffect added = seMan.AddStatusEffect(s_plainsBuffStatusEffect, true, 0, 0f);
                    if (added != null)
                    {
                        added.m_ttl = 0f;
                        added.ResetTime();
                    }
                }
            }
        }

        /// <summary>
        /// Same lazy pruning: an expired buff entry is removed when queried and false is returned.
        /// </summary>
        internal static bool IsPlayerPlainsBuffed(Character player)
        {
            if (player == null || s_plainsBuffedPlayers.Count == 0) return false;
            if (s_plainsBuffedPlayers.TryGetValue(player, out float expiry))
            {
                if (Time.time <= expiry) return true;
                s_plainsBuffedPlayers.Remove(player);
            }
            return false;
        }

        /// <summary>
        /// Creates a new object and hands colour, range, intensity and duration to
        /// TransientFlashLight.Init; this method keeps no reference to it.
        /// </summary>
        internal static void SpawnImpactBurstLight(Vector3 pos, Color color, float range, float intensity, float duration)
        {
            GameObject flashGo = new GameObject("SpellImpactFlash");
            flashGo.transform.position = pos;
            TransientFlashLight fl = flashGo.AddComponent<TransientFlashLight>();
            fl.Init(color, range, intensity, duration);
        }
    }
}
