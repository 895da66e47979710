/*
 * Declares the BepInEx settings for the enemy overhaul in three groups (Hunt Champions, Combat
 * Injuries, Cursed Dungeons) and creates them all in Bind. Every field stays null until Bind runs,
 * so Bind must be called with the plugin's ConfigFile before any code reads a .Value. Most entries
 * carry attributes with IsAdminOnly true. The minimap counter, the ping display and the curse fog
 * instead use IsAdminOnly false, marking them as per-player display options. Chances and penalties
 * are fractions (0.14 means 14%), and durations are in seconds.
 */
using BepInEx.Configuration;

namespace PelmeTec
{
    public static class EnemyOverhaulConfig
    {
        // 1. Hunt Champions
        public static ConfigEntry<bool> EnableChampions;
        /// <summary>
        /// Client-side display toggles, bound with the non-admin attributes, unlike the champion
        /// tuning around them.
        /// </summary>
        public static ConfigEntry<bool> ShowMinimapChampionCounter;
        public static ConfigEntry<bool> ShowMinimapPing;
        /// <summary>
        /// Kill-count window for a champion ambush, 25 to 35 by default. Bind passes no
        /// acceptable-value range, so nothing here keeps Min at or below Max or above zero.
        /// </summary>
        public static ConfigEntry<int> HuntChampionMinKills;
        public static ConfigEntry<int> HuntChampionMaxKills;
        /// <summary>
        /// Defaults relative to a 0-star creature are 3.0 for health, 2.0 for damage and 1.25 for
        /// model scale. The stagger entry is a reduction fraction rather than a multiplier: 0.55
        /// means 55% less stagger taken.
        /// </summary>
        public static ConfigEntry<float> ChampionHPMultiplier;
        public static ConfigEntry<float> ChampionDamageMultiplier;
        public static ConfigEntry<float> ChampionScaleMultiplier;
        public static ConfigEntry<float> ChampionStaggerResistance;
        public static ConfigEntry<bool> ChampionOnlyKnightCanBlock;
        /// <summary>
        /// Integer trophy counts: small-species champions default to 3 guaranteed trophies,
        /// large-species champions to 2.
        /// </summary>
        public static ConfigEntry<int> SmallChampionTrophyCount;
        public static ConfigEntry<int> LargeChampionTrophyCount;
        /// <summary>
        /// Integer factor on regular drops (3 means triple). The coin bounds default to 25 and 65,
        /// before the biome-tier scaling their descriptions mention.
        /// </summary>
        public static ConfigEntry<int> ChampionLootMultiplier;
        public static ConfigEntry<int> ChampionMinCoins;
        public static ConfigEntry<int> ChampionMaxCoins;

        // 2. Combat Injuries
        public static ConfigEntry<bool> EnableInjuries;
        /// <summary>
        /// Threshold in health points, 7.5 by default, that a single unblocked hit must take before
        /// any injury can trigger.
        /// </summary>
        public static ConfigEntry<float> InjuryMinHealthLost;
        /// <summary>
        /// Three chance tiers as fractions from 0 to 1, defaulting to 0.14, 0.32 and 0.48.
        /// Cursed-dungeon mobs share the 1-star tier, and champions share the 2-star tier.
        /// </summary>
        public static ConfigEntry<float> InjuryChanceZeroStar;
        public static ConfigEntry<float> InjuryChanceOneStarOrCursed;
        public static ConfigEntry<float> InjuryChanceTwoStarOrChampion;

        /// <summary>
        /// Each injury has a duration plus one or two strength values. The six groups below
        /// correspond to the six status-effect token sets in EnemyLocalization.
        /// </summary>
        public static ConfigEntry<float> BleedingDuration;
        public static ConfigEntry<float> BleedingBaseDPS;
        /// <summary>
        /// A multiplier, not a fraction: 2.0 doubles each bleed tick while sprinting or rolling, so
        /// the 3.0 default base DPS becomes 6.0 before the max-HP scaling its description mentions.
        /// </summary>
        public static ConfigEntry<float> BleedingSprintMultiplier;

        public static ConfigEntry<float> HamstrungDuration;
        /// <summary>
        /// Fractions of the normal value: 0.25 removes a quarter of movement speed, and 0.30 adds
        /// 30% to the stamina cost of jumps and dodges.
        /// </summary>
        public static ConfigEntry<float> HamstrungSpeedPenalty;
        public static ConfigEntry<float> HamstrungJumpDodgeStaminaPenalty;

        public static ConfigEntry<float> ArmorSunderDuration;
        /// <summary>
        /// 0.30 removes 30% of total armor, so 60 armor drops to 42.
        /// </summary>
        public static ConfigEntry<float> ArmorSunderPenalty;

        public static ConfigEntry<float> WindedDuration;
        /// <summary>
        /// 0.50 halves stamina regeneration for the 12-second default duration.
        /// </summary>
        public static ConfigEntry<float> WindedStaminaRegenPenalty;

        public static ConfigEntry<float> EitrBurnDuration;
        public static ConfigEntry<float> EitrBurnRegenPenalty;
        /// <summary>
        /// Health lost per point of Eitr spent: at 0.50, spending 40 Eitr costs 20 health.
        /// </summary>
        public static ConfigEntry<float> EitrBurnHealthDamagePerEitr;

        public static ConfigEntry<float> RotDuration;
        /// <summary>
        /// 0.50 halves incoming healing, so a 30-point heal restores 15.
        /// </summary>
        public static ConfigEntry<float> RotHealingPenalty;

        // 3. Cursed Dungeons
        public static ConfigEntry<bool> EnableCursedDungeons;
        /// <summary>
        /// Roll chance per generated dungeon as a fraction (0.10 = 10%), then HP and damage bonuses
        /// for regular mobs inside. Both bonuses are fractions added on top, so 0.30 turns 100
        /// health into 130.
        /// </summary>
        public static ConfigEntry<float> CursedDungeonChance;
        public static ConfigEntry<float> CursedDungeonMobHPBonus;
        public static ConfigEntry<float> CursedDungeonMobDamageBonus;
        /// <summary>
        /// Client-side visual toggle, bound with the non-admin attributes.
        /// </summary>
        public static ConfigEntry<bool> CursedDungeonEnableFog;

        /// <summary>
        /// Every Bind call passes null as the acceptable-value argument, so BepInEx applies no
        /// clamping. A chance above 1, a negative duration or a penalty over 1.0 is stored exactly
        /// as written.
        /// </summary>
        public static void Bind(ConfigFile config)
        {
            // The two attribute objects are created once and shared by every entry of their kind.
            // Jotunn reads IsAdminOnly to decide which entries are enforced from the server and
            // changeable only by admins.
            var adminConfig = new ConfigurationManagerAttributes { IsAdminOnly = true };
            var clientConfig = new ConfigurationManagerAttributes { IsAdminOnly = false };

            // 1. Hunt Champions
            EnableChampions = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "EnableChampions", true, new ConfigDescription("Enable the server-wide Hunt Champion ambush system (~every 25-35 slain enemies, spawning the last killed creature).", null, adminConfig));
            // Passes clientConfig, so each player keeps their own value. Only three entries in
            // Bind do this.
            ShowMinimapChampionCounter = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "ShowMinimapChampionCounter", true, new ConfigDescription("Display a small remaining-kills-until-Champion counter in the bottom-right corner of the minimap.", null, clientConfig));
            ShowMinimapPing = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "ShowMinimapPing", true, new ConfigDescription("Display server ping (ping: X ms) in the top-left corner of the minimap.", null, clientConfig));
            // The kill-window keys end in V2 and the multiplier keys in V3, so they differ from
            // the field names. BepInEx matches entries on the section and key strings, and
            // changing either string makes the entry start again from its default.
            HuntChampionMinKills = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "HuntChampionMinKillsV2", 25, new ConfigDescription("Minimum global hostile mob kills across all species before a Named Hunt Champion ambushes (~25-35).", null, adminConfig));
            HuntChampionMaxKills = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "HuntChampionMaxKillsV2", 35, new ConfigDescription("Maximum global hostile mob kills across all species before a Named Hunt Champion is guaranteed to ambush (~25-35).", null, adminConfig));
            ChampionHPMultiplier = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "ChampionHPMultiplierV3", 3.0f, new ConfigDescription("Health multiplier of a Named Champion relative to a 0-star creature (3.0x = exact vanilla 2-star creature HP).", null, adminConfig));
            ChampionDamageMultiplier = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "ChampionDamageMultiplierV3", 2.0f, new ConfigDescription("Base damage multiplier of a Named Champion relative to a 0-star creature (2.0x = exact vanilla 2-star creature damage, plus guaranteed biome elemental damage).", null, adminConfig));
            ChampionScaleMultiplier = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "ChampionScaleMultiplier", 1.25f, new ConfigDescription("Visual model scale multiplier of a Named Champion (1.25 = +25% size).", null, adminConfig));
            // Stored under the key ChampionStaggerDamageReduction, not the field name
            // ChampionStaggerResistance, so search the .cfg file by that key.
            ChampionStaggerResistance = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "ChampionStaggerDamageReduction", 0.55f, new ConfigDescription("Stagger buildup reduction on Named Champions so they cannot be trivially stunlocked (0.55 = -55% stagger taken).", null, adminConfig));
            ChampionOnlyKnightCanBlock = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "ChampionOnlyKnightCanBlock", true, new ConfigDescription("When RP Classes is enabled, only the Knight class can block or parry a Champion's attacks; any other class attempting to block or parry has their stamina completely drained and guard shattered.", null, adminConfig));
            // Stored as SmallChampionGuaranteedTrophies, and the next entry as
            // LargeChampionGuaranteedTrophies, rather than under their field names.
            SmallChampionTrophyCount = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "SmallChampionGuaranteedTrophies", 3, new ConfigDescription("Guaranteed mob trophies dropped by a slain common-species Champion (synergizes with WeaponAttributes enchanting!).", null, adminConfig));
            LargeChampionTrophyCount = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "LargeChampionGuaranteedTrophies", 2, new ConfigDescription("Guaranteed mob trophies dropped by a slain large-species Champion.", null, adminConfig));
            ChampionLootMultiplier = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "ChampionLootMultiplier", 3, new ConfigDescription("Multiplier for regular resource drops from a slain Champion (3 = x3 loot).", null, adminConfig));
            ChampionMinCoins = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "ChampionMinCoins", 25, new ConfigDescription("Minimum bonus Coins dropped by a slain Champion (scales up with biome tier).", null, adminConfig));
            ChampionMaxCoins = config.Bind("05. Enemy Overhaul - 1. Hunt Champions", "ChampionMaxCoins", 65, new ConfigDescription("Maximum base bonus Coins dropped by a slain Champion (scales up with biome tier).", null, adminConfig));

            // 2. Combat Injuries
            EnableInjuries = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "EnableInjuries", true, new ConfigDescription("Enable the 6 tactical combat injury debuffs inflicted by unparried/unblocked enemy hits.", null, adminConfig));
            // Stored as MinHealthDamageForInjury. The three chance entries below are stored as
            // ChanceZeroStar, ChanceOneStarOrCursedMob and ChanceTwoStarBossOrChampion.
            InjuryMinHealthLost = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "MinHealthDamageForInjury", 7.5f, new ConfigDescription("Minimum unblocked health lost from a single hit required to trigger any Combat Injury debuff (default 7.5 HP).", null, adminConfig));
            InjuryChanceZeroStar = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "ChanceZeroStar", 0.14f, new ConfigDescription("Chance (0.14 = 14%) for an unblocked hit from a normal 0-star enemy to inflict an injury.", null, adminConfig));
            InjuryChanceOneStarOrCursed = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "ChanceOneStarOrCursedMob", 0.32f, new ConfigDescription("Chance (0.32 = 32%) for an unblocked hit from a 1-star enemy or Cursed Dungeon enemy to inflict an injury.", null, adminConfig));
            InjuryChanceTwoStarOrChampion = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "ChanceTwoStarBossOrChampion", 0.48f, new ConfigDescription("Chance (0.48 = 48%) for an unblocked hit from a 2-star enemy, Boss, or Named Champion to inflict an injury.", null, adminConfig));

            // The section string is repeated verbatim on every call. A typo in one copy would file
            // that entry under a separate section of the config file.
            BleedingDuration = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "BleedingDuration", 12.0f, new ConfigDescription("Duration in seconds of Laceration / Bleeding (Рваная рана).", null, adminConfig));
            BleedingBaseDPS = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "BleedingBaseDPS", 3.0f, new ConfigDescription("Base bleeding damage per second while standing/walking (scales slightly with player max HP).", null, adminConfig));
            // Stored under the key BleedingSprintRollMultiplier.
            BleedingSprintMultiplier = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "BleedingSprintRollMultiplier", 2.0f, new ConfigDescription("Damage multiplier to Bleeding ticks while sprinting or dodge-rolling (2.0 = x2 bleed damage while running).", null, adminConfig));

            HamstrungDuration = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "HamstrungDuration", 8.0f, new ConfigDescription("Duration in seconds of Pierced Tendon / Hamstrung (Простреленное сухожилие).", null, adminConfig));
            // Stored under the key HamstrungMoveSpeedPenalty.
            HamstrungSpeedPenalty = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "HamstrungMoveSpeedPenalty", 0.25f, new ConfigDescription("Movement speed reduction while Hamstrung (0.25 = -25% speed).", null, adminConfig));
            HamstrungJumpDodgeStaminaPenalty = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "HamstrungJumpDodgeStaminaPenalty", 0.30f, new ConfigDescription("Additional stamina cost for jumping and dodge-rolling while Hamstrung (0.30 = +30% stamina cost).", null, adminConfig));

            ArmorSunderDuration = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "ArmorSunderDuration", 15.0f, new ConfigDescription("Duration in seconds of Sundered Armor (Раскол брони).", null, adminConfig));
            ArmorSunderPenalty = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "ArmorSunderPenalty", 0.30f, new ConfigDescription("Total armor reduction during Sundered Armor (0.30 = -30% total armor).", null, adminConfig));

            WindedDuration = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "WindedDuration", 12.0f, new ConfigDescription("Duration in seconds of Concussion / Winded (Выбитое дыхание).", null, adminConfig));
            WindedStaminaRegenPenalty = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "WindedStaminaRegenPenalty", 0.50f, new ConfigDescription("Stamina regeneration reduction while Winded (0.50 = -50% stamina regen).", null, adminConfig));

            EitrBurnDuration = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "EitrBurnDuration", 10.0f, new ConfigDescription("Duration in seconds of Eitr Burn / Manaburn (Ожог Эйтра).", null, adminConfig));
            EitrBurnRegenPenalty = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "EitrBurnRegenPenalty", 0.40f, new ConfigDescription("Eitr regeneration reduction during Eitr Burn (0.40 = -40% Eitr regen).", null, adminConfig));
            // Stored under the key EitrBurnHealthDamageRatio.
            EitrBurnHealthDamagePerEitr = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "EitrBurnHealthDamageRatio", 0.50f, new ConfigDescription("Pure health damage suffered per point of Eitr spent while afflicted by Eitr Burn (0.50 = 50% of spent Eitr burned from HP).", null, adminConfig));

            RotDuration = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "RotDuration", 15.0f, new ConfigDescription("Duration in seconds of Putrid Rot / Infection (Заражение).", null, adminConfig));
            RotHealingPenalty = config.Bind("05. Enemy Overhaul - 2. Combat Injuries", "RotHealingPenalty", 0.50f, new ConfigDescription("Reduction to all incoming healing (meads, food regen, lifesteal) while afflicted by Rot (0.50 = -50% healing).", null, adminConfig));

            // 3. Cursed Dungeons
            EnableCursedDungeons = config.Bind("05. Enemy Overhaul - 3. Cursed Dungeons", "EnableCursedDungeons", true, new ConfigDescription("Enable Cursed Dungeons that seal the exit until the Dungeon Champion is slain.", null, adminConfig));
            // The two bonus fields below are stored under CursedMobHPBonus and
            // CursedMobDamageBonus.
            CursedDungeonChance = config.Bind("05. Enemy Overhaul - 3. Cursed Dungeons", "CursedDungeonChance", 0.10f, new ConfigDescription("Chance (0.10 = 10%) for any generated dungeon to be permanently Cursed until cleansed.", null, adminConfig));
            CursedDungeonMobHPBonus = config.Bind("05. Enemy Overhaul - 3. Cursed Dungeons", "CursedMobHPBonus", 0.30f, new ConfigDescription("Health bonus granted to regular enemies inside an active Cursed Dungeon (0.30 = +30% HP).", null, adminConfig));
            CursedDungeonMobDamageBonus = config.Bind("05. Enemy Overhaul - 3. Cursed Dungeons", "CursedMobDamageBonus", 0.30f, new ConfigDescription("Damage bonus granted to regular enemies inside an active Cursed Dungeon (0.30 = +30% damage).", null, adminConfig));
            // Fog is a per-client rendering choice (clientConfig), stored under EnableCursedFog.
            // The other cursed-dungeon entries are admin-only.
            CursedDungeonEnableFog = config.Bind("05. Enemy Overhaul - 3. Cursed Dungeons", "EnableCursedFog", true, new ConfigDescription("Render thick colored mystical curse fog inside active Cursed Dungeons.", null, clientConfig));
        }
    }
}
