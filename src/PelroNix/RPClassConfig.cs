/*
 * Declares every balance number for the six RP classes as a BepInEx config entry, and turns those
 * numbers into localized, color-coded rich-text tooltips. Bind must run once with the plugin's
 * ConfigFile before anything else touches a field: each entry stays null until then, and every
 * tooltip builder dereferences .Value. The class switches map an RPClassType to localization keys
 * and UI colors, with a fallback for any other enum value. The builders read the live entry values
 * each time they are called. They turn fractions into whole percents through Pct, fill localized
 * templates with string.Format, and write lines through four append helpers that share one
 * bullet-and-color layout.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace PelroNix
{
    /// <summary>
    /// Complete configuration manager for RPClasses custom class balancing.
    /// </summary>
    public static class RPClassConfig
    {
        // --- Global ---
        public static ConfigEntry<int> HildirScrollPrice;
        /// <summary>
        /// This entry and the HUD armor switch below are bound with the non-admin attribute object,
        /// unlike most entries. No tooltip builder in this class reads either of them.
        /// </summary>
        public static ConfigEntry<bool> ShowClassOverheadTag;
        public static ConfigEntry<bool> ShowHudArmorShield;
        /// <summary>
        /// Bound with the admin attribute object. Nothing in this class reads it, so its effect
        /// depends entirely on the code that consults it.
        /// </summary>
        public static ConfigEntry<bool> InvulnerableDuringInitialChoice;

        // --- Class Evolution, Class Tree and Auto Respec ---
        public static ConfigEntry<KeyCode> ClassRelicHotkey;
        /// <summary>
        /// UnityEngine.KeyCode entry. Its default is K, and the relic hotkey above defaults to Z;
        /// both are bound with the client attribute object.
        /// </summary>
        public static ConfigEntry<KeyCode> OpenClassTreeHotkey;
        /// <summary>
        /// The description says DefaultEvolutionPoints is used only when this flag is off. Nothing
        /// in this class enforces that link; it is kept by whatever code reads the two entries.
        /// </summary>
        public static ConfigEntry<bool> EnableClassProgression;
        /// <summary>
        /// The only entry in this class bound with an AcceptableValueRange, so BepInEx clamps it
        /// into 0.1–10. Every other entry accepts any value of its type.
        /// </summary>
        public static ConfigEntry<float> ClassXpMultiplier;
        /// <summary>
        /// Integer point count, default 7. Its key carries a V2 suffix, so the file entry is named
        /// differently from this field.
        /// </summary>
        public static ConfigEntry<int> DefaultEvolutionPoints;
        /// <summary>
        /// Integer coin amount, default 250. Like the Hildir scroll price above, it is not
        /// referenced anywhere else in this class.
        /// </summary>
        public static ConfigEntry<int> TreeRespecCoinCost;

        // --- Class Relics (Active Skills) ---
        public static ConfigEntry<float> WarriorRelicCooldown;
        /// <summary>
        /// Relic cooldowns and durations are plain seconds, such as 600 and 30, not fractions. No
        /// tooltip builder in this class reads any of them.
        /// </summary>
        public static ConfigEntry<float> WarriorRelicDuration;
        /// <summary>
        /// Kept apart from WarriorRelicCooldown, with its own default of 180 seconds, so the two
        /// timers can be tuned separately.
        /// </summary>
        public static ConfigEntry<float> WarriorImmortalCooldown;
        public static ConfigEntry<float> KnightRelicCooldown;
        public static ConfigEntry<float> KnightRelicDuration;
        public static ConfigEntry<float> ThiefRelicCooldown;
        public static ConfigEntry<float> ThiefRelicDuration;
        public static ConfigEntry<float> HunterRelicCooldown;
        public static ConfigEntry<float> HunterRelicDuration;
        public static ConfigEntry<float> SorcererRelicCooldown;
        public static ConfigEntry<float> SorcererRelicDuration;
        /// <summary>
        /// The Beggar relic has only a cooldown entry. Each of the other five classes has both a
        /// cooldown and a duration.
        /// </summary>
        public static ConfigEntry<float> BeggarRelicCooldown;

        // --- Warrior ---
        public static ConfigEntry<float> WarriorBaseHP;
        /// <summary>
        /// Warrior entries mix two units: BaseHP is a flat amount, and the rest are fractions that
        /// Pct shows as whole percents, so 0.20 reads as +20%.
        /// </summary>
        public static ConfigEntry<float> WarriorMeleeDamageBonus;
        public static ConfigEntry<float> WarriorFullHPEnemyDamageBonus;
        public static ConfigEntry<float> WarriorDodgeStaminaReduction;
        public static ConfigEntry<float> WarriorBraveHeartDamageBonus;
        public static ConfigEntry<float> WarriorBraveHeartMoveSpeedBonus;
        /// <summary>
        /// Fraction of max health. The tooltips only display it, as Pct inserted into the low-HP
        /// label template; 0.50 appears as 50.
        /// </summary>
        public static ConfigEntry<float> WarriorBraveHeartHPThreshold;
        /// <summary>
        /// Per-stack attack speed fraction. The tooltips multiply it by WarriorBloodlustMaxStacks
        /// to show the cap: 0.04 × 5 = 0.20, shown as 20.
        /// </summary>
        public static ConfigEntry<float> WarriorBloodlustAttackSpeedPerStack;
        /// <summary>
        /// Per-stack lifesteal fraction. The tooltips show it with two decimals instead of Pct,
        /// because 0.025 × 100 = 2.5 is not a whole percent.
        /// </summary>
        public static ConfigEntry<float> WarriorBloodlustLifestealPerStack;
        /// <summary>
        /// Integer stack cap, shared by the attack-speed and lifesteal maximums that the onslaught
        /// tooltip line shows.
        /// </summary>
        public static ConfigEntry<int>   WarriorBloodlustMaxStacks;
        /// <summary>
        /// Seconds, rounded to a whole number for display, so 5.0 reads as 5.
        /// </summary>
        public static ConfigEntry<float> WarriorBloodlustDuration;
        /// <summary>
        /// Penalties are stored as positive fractions; the tooltip code adds the minus sign. For
        /// example, 0.35 is shown as -35%.
        /// </summary>
        public static ConfigEntry<float> WarriorBlockPowerPenalty;
        public static ConfigEntry<float> WarriorRangedDamagePenalty;
        /// <summary>
        /// Eitr regeneration penalty stored as a positive fraction, shown with a leading minus as
        /// the last Warrior debuff line.
        /// </summary>
        public static ConfigEntry<float> WarriorEitrRegenPenalty;

        // --- Knight ---
        public static ConfigEntry<float> KnightBaseHP;
        /// <summary>
        /// Flat stamina added to the base, shown rounded with a plus sign, as with KnightBaseHP.
        /// </summary>
        public static ConfigEntry<float> KnightBaseStamina;
        public static ConfigEntry<float> KnightShieldBlockBonus;
        /// <summary>
        /// Fraction shown as a percent bonus; its config key is StaggeredEnemyDamageBonus, not the
        /// field name.
        /// </summary>
        public static ConfigEntry<float> KnightParriedEnemyDamageBonus;
        /// <summary>
        /// Flat armor amount, shown through Mathf.RoundToInt and not Pct, so 15 reads as +15.
        /// </summary>
        public static ConfigEntry<float> KnightFlatBaseArmor;
        /// <summary>
        /// Fraction passed into the bulwark template as a whole percent. It is the only value that
        /// line shows.
        /// </summary>
        public static ConfigEntry<float> KnightFullArmorBonus;
        public static ConfigEntry<float> KnightShieldSpeedBonus;
        /// <summary>
        /// Stored positive and shown as -5% in the Knight debuffs. The Unwavering shield speed
        /// bonus above is listed separately as a gain.
        /// </summary>
        public static ConfigEntry<float> KnightMoveSpeedPenalty;
        /// <summary>
        /// An extra stamina cost, so the tooltip shows it in the red debuff color but with a plus
        /// sign, 0.20 as +20%.
        /// </summary>
        public static ConfigEntry<float> KnightDodgeStaminaPenalty;
        /// <summary>
        /// Flat skill points, not a fraction, so 30 is shown as -30 and not as a percent.
        /// </summary>
        public static ConfigEntry<float> KnightSneakPenalty;
        /// <summary>
        /// A value of 1.00 is shown as -100%. Nothing here limits the value, so larger numbers
        /// would show beyond 100.
        /// </summary>
        public static ConfigEntry<float> KnightEitrRegenPenalty;

        // --- Thief ---
        public static ConfigEntry<float> ThiefBaseStamina;
        /// <summary>
        /// Knife bonus fraction. PositionalBackstabBonus below is a separate fraction with its own
        /// tooltip line.
        /// </summary>
        public static ConfigEntry<float> ThiefKnifeDamageBonus;
        public static ConfigEntry<float> ThiefPositionalBackstabBonus;
        public static ConfigEntry<float> ThiefSneakStaminaReduction;
        public static ConfigEntry<float> ThiefDodgeStaminaReduction;
        /// <summary>
        /// Flat Sneak skill bonus, shown rounded. The stealth backstab entry next to it is a
        /// fraction shown as a percent.
        /// </summary>
        public static ConfigEntry<float> ThiefSneakBonus;
        public static ConfigEntry<float> ThiefStealthBackstabBonus;
        /// <summary>
        /// These three night entries (damage, stamina, move speed) are passed together, in that
        /// order, as {0}, {1} and {2} of the night veil template.
        /// </summary>
        public static ConfigEntry<float> ThiefNightDamageBonus;
        public static ConfigEntry<float> ThiefNightStaminaReduction;
        public static ConfigEntry<float> ThiefNightMoveSpeedBonus;
        /// <summary>
        /// Thief penalties are positive fractions shown with a minus sign, like those of the other
        /// classes.
        /// </summary>
        public static ConfigEntry<float> ThiefArmorPenalty;
        public static ConfigEntry<float> ThiefBlockPowerPenalty;
        public static ConfigEntry<float> ThiefRangedDamagePenalty;
        public static ConfigEntry<float> ThiefEitrRegenPenalty;

        // --- Hunter ---
        public static ConfigEntry<float> HunterBaseStamina;
        /// <summary>
        /// Flat stamina bonus; the following Hunter entries, apart from the Sneak bonus and the two
        /// combo values, are fractions.
        /// </summary>
        public static ConfigEntry<float> HunterRangedDamageBonus;
        /// <summary>
        /// Flat Sneak skill bonus, shown rounded, like the Thief and Beggar Sneak entries.
        /// </summary>
        public static ConfigEntry<float> HunterSneakBonus;
        public static ConfigEntry<float> HunterBowDrawStaminaReduction;
        /// <summary>
        /// Its config key is FalconEyeSpeedBonus; only the key string identifies the entry in the
        /// file.
        /// </summary>
        public static ConfigEntry<float> HunterBowCrossbowSpeedBonus;
        public static ConfigEntry<float> HunterFalconMoveSpeedBonus;
        public static ConfigEntry<float> HunterStealthBackstabBonus;
        /// <summary>
        /// Integer hit count. The tooltips show at least 1 through Mathf.Max, but the stored value
        /// itself is not changed.
        /// </summary>
        public static ConfigEntry<int>   HunterComboHitsRequired;
        /// <summary>
        /// A plain multiplier, not a bonus fraction, so it is printed with "0.#" and not through
        /// Pct: 2.0 reads as 2.
        /// </summary>
        public static ConfigEntry<float> HunterComboDamageMultiplier;
        /// <summary>
        /// Penalty fraction for the heavy-melee tooltip line, shown as -25% by default.
        /// </summary>
        public static ConfigEntry<float> HunterHeavyMeleePenalty;
        public static ConfigEntry<float> HunterBlockPowerPenalty;
        public static ConfigEntry<float> HunterEitrRegenPenalty;

        // --- Sorcerer ---
        public static ConfigEntry<float> SorcererBaseEitr;
        /// <summary>
        /// Sorcerer entries mix a flat Eitr amount, fraction bonuses and penalties, an integer cast
        /// count and a flat carry-weight penalty.
        /// </summary>
        public static ConfigEntry<float> SorcererEitrRegenBonus;
        public static ConfigEntry<float> SorcererSkillXPBonus;
        /// <summary>
        /// Fraction added to a hard-coded base of 5 in the tooltips. Negative values are treated as
        /// 0 there.
        /// </summary>
        public static ConfigEntry<float> SorcererGuardianDurationBonus;
        /// <summary>
        /// Fraction taken off a hard-coded base of 20 in the tooltips. It is clamped to 0–0.9
        /// there, so the cooldown shown never drops below 2.
        /// </summary>
        public static ConfigEntry<float> SorcererGuardianCooldownReduction;
        /// <summary>
        /// Integer cast interval. The tooltips show at least 2 through Mathf.Max, so a setting of 0
        /// or 1 is displayed as 2.
        /// </summary>
        public static ConfigEntry<int>   SorcererFreeCastEveryN;
        public static ConfigEntry<float> SorcererPhysicalWeaponPenalty;
        public static ConfigEntry<float> SorcererArmorPenalty;
        public static ConfigEntry<float> SorcererBlockPowerPenalty;
        /// <summary>
        /// Flat weight units, not a fraction: 50 is shown as -50.
        /// </summary>
        public static ConfigEntry<float> SorcererCarryWeightPenalty;
        /// <summary>
        /// Fraction shown as a percent debuff, last in the Sorcerer list, so it is appended without
        /// a trailing newline.
        /// </summary>
        public static ConfigEntry<float> SorcererHeavyArmorEitrPenalty;

        // --- Beggar ---
        public static ConfigEntry<float> BeggarCarryWeightBonus;
        /// <summary>
        /// One value that BuildClassTooltip shows three times, as the HP, stamina and Eitr bonus
        /// lines.
        /// </summary>
        public static ConfigEntry<float> BeggarBaseStatsBonus;
        public static ConfigEntry<float> BeggarAllDamageBonus;
        public static ConfigEntry<float> BeggarMoveSpeedBonus;
        public static ConfigEntry<float> BeggarSneakBonus;
        /// <summary>
        /// Fraction passed as the second argument {1} of the Iron Stomach template, after the food
        /// stats bonus.
        /// </summary>
        public static ConfigEntry<float> BeggarFoodDurationBonus;
        public static ConfigEntry<float> BeggarFoodStatsBonus;
        /// <summary>
        /// Fraction shown as a negative percent. It is the only line in both the Beggar passive
        /// section and the Ineptitude tooltip.
        /// </summary>
        public static ConfigEntry<float> BeggarSkillXPPenalty;

        /// <summary>
        /// Binds and registers all configuration parameters.
        /// </summary>
        public static void Bind(ConfigFile config)
        {
            // One instance of each attribute object is shared by every description below. Only the
            // overhead tag, the HUD armor indicator and both hotkeys get clientAttrs; every other
            // entry gets adminAttrs.
            var adminAttrs = new ConfigurationManagerAttributes { IsAdminOnly = true };
            var clientAttrs = new ConfigurationManagerAttributes { IsAdminOnly = false };

            // --- Global ---
            HildirScrollPrice = config.Bind("01. RP Classes - 0. General", "HildirRebirthScrollPrice", 1000, new ConfigDescription("Price in Coins for the Scroll of Rebirth sold by Hildir.", null, adminAttrs));
            ShowClassOverheadTag = config.Bind("01. RP Classes - 0. General", "ShowClassOverheadTag", true, new ConfigDescription("Show the player's RP class above their nickname in multiplayer.", null, clientAttrs));
            ShowHudArmorShield = config.Bind("01. RP Classes - 0. General", "ShowHudArmorIndicator", true, new ConfigDescription("Show a shield icon with current Armor Class (AC) next to the HUD health/food bars.", null, clientAttrs));
            InvulnerableDuringInitialChoice = config.Bind("01. RP Classes - 0. General", "InvulnerableDuringInitialChoice", true, new ConfigDescription("Protect newly spawned players without a class from taking damage while choosing their class.", null, adminAttrs));

            // --- Class Evolution, Class Tree and Auto Respec ---
            ClassRelicHotkey = config.Bind("01. RP Classes - 0b. Class Evolution", "ClassRelicHotkeyV2", KeyCode.Z, new ConfigDescription("Hotkey to activate your unlocked Class Relic active skill (default: Z).", null, clientAttrs));
            OpenClassTreeHotkey = config.Bind("01. RP Classes - 0b. Class Evolution", "OpenClassTreeHotkey", KeyCode.K, new ConfigDescription("Optional hotkey to open the Class Skill Tree window directly (also accessible via the Class Emblem button in Tab inventory).", null, clientAttrs));
            EnableClassProgression = config.Bind("01. RP Classes - 0b. Class Evolution", "EnableClassProgression", true, new ConfigDescription("If enabled (default), players start at Class Level 0 and earn up to 7 Evolution Points by gaining combat XP and sacrificing biome Elite Trophies.", null, adminAttrs));
            // The AcceptableValueRange makes BepInEx keep this multiplier between 0.1 and 10.
            ClassXpMultiplier = config.Bind("01. RP Classes - 0b. Class Evolution", "ClassXpMultiplier", 1.0f, new ConfigDescription("Global multiplier for Class Evolution XP earned from killing monsters, Champions, and Bosses (default 1.0).", new AcceptableValueRange<float>(0.1f, 10f), adminAttrs));
            DefaultEvolutionPoints = config.Bind("01. RP Classes - 0b. Class Evolution", "DefaultEvolutionPointsV2", 7, new ConfigDescription("Fallback base Evolution Points used ONLY when EnableClassProgression is disabled (default 7).", null, adminAttrs));
            TreeRespecCoinCost = config.Bind("01. RP Classes - 0b. Class Evolution", "TreeRespecCoinCost", 250, new ConfigDescription("Price in Coins to reset invested Class Skill Tree nodes inside the Tree UI.", null, adminAttrs));

            // --- Relics ---
            WarriorRelicCooldown = config.Bind("01. RP Classes - 0b. Class Evolution", "WarriorBerserkerRageCooldown", 600.0f, new ConfigDescription("Cooldown in seconds for the Warrior Class Relic (Berserker Rage, default 600s = 10 min).", null, adminAttrs));
            WarriorRelicDuration = config.Bind("01. RP Classes - 0b. Class Evolution", "WarriorBerserkerRageDuration", 30.0f, new ConfigDescription("Duration in seconds for the Warrior Class Relic (Berserker Rage, default 30s).", null, adminAttrs));
            WarriorImmortalCooldown = config.Bind("01. RP Classes - 0b. Class Evolution", "WarriorImmortalCooldown", 180.0f, new ConfigDescription("Cooldown in seconds for the Immortal Berserker lethal-blow cheat-death trigger.", null, adminAttrs));
            KnightRelicCooldown = config.Bind("01. RP Classes - 0b. Class Evolution", "KnightRelicCooldown", 600.0f, new ConfigDescription("Cooldown in seconds for the Knight Class Relic (Ultimate Defense, default 600s = 10 min).", null, adminAttrs));
            KnightRelicDuration = config.Bind("01. RP Classes - 0b. Class Evolution", "KnightRelicDuration", 30.0f, new ConfigDescription("Duration in seconds for the Knight Class Relic (Ultimate Defense, default 30s).", null, adminAttrs));
            ThiefRelicCooldown = config.Bind("01. RP Classes - 0b. Class Evolution", "ThiefRelicCooldown", 600.0f, new ConfigDescription("Cooldown in seconds for the Thief Class Relic (Ultimate Evasion, default 600s = 10 min).", null, adminAttrs));
            ThiefRelicDuration = config.Bind("01. RP Classes - 0b. Class Evolution", "ThiefRelicDuration", 30.0f, new ConfigDescription("Duration in seconds for the Thief Class Relic (Ultimate Evasion, default 30s).", null, adminAttrs));
            HunterRelicCooldown = config.Bind("01. RP Classes - 0b. Class Evolution", "HunterRelicCooldown", 600.0f, new ConfigDescription("Cooldown in seconds for the Hunter Class Relic (Dead Eye, default 600s = 10 min).", null, adminAttrs));
            HunterRelicDuration = config.Bind("01. RP Classes - 0b. Class Evolution", "HunterRelicDuration", 30.0f, new ConfigDescription("Duration in seconds for the Hunter Class Relic (Dead Eye, default 30s).", null, adminAttrs));
            SorcererRelicCooldown = config.Bind("01. RP Classes - 0b. Class Evolution", "SorcererRelicCooldown", 600.0f, new ConfigDescription("Cooldown in seconds for the Sorcerer Class Relic (Arcane Shield, default 600s = 10 min).", null, adminAttrs));
            SorcererRelicDuration = config.Bind("01. RP Classes - 0b. Class Evolution", "SorcererRelicDuration", 30.0f, new ConfigDescription("Duration in seconds for the Sorcerer Class Relic (Arcane Shield, default 30s).", null, adminAttrs));
            BeggarRelicCooldown = config.Bind("01. RP Classes - 0b. Class Evolution", "BeggarRelicCooldown", 600.0f, new ConfigDescription("Cooldown in seconds for the Beggar Class Relic (Short Rest, default 600s = 10 min).", null, adminAttrs));

            // --- Warrior ---
            WarriorBaseHP = config.Bind("01. RP Classes - 1. Warrior", "BaseHPBonus", 25f, new ConfigDescription("Flat bonus added to base Health (+25).", null, adminAttrs));
            WarriorMeleeDamageBonus = config.Bind("01. RP Classes - 1. Warrior", "MeleeDamageBonus", 0.20f, new ConfigDescription("Damage bonus with all melee weapons including knives (0.20 = +20%).", null, adminAttrs));
            WarriorFullHPEnemyDamageBonus = config.Bind("01. RP Classes - 1. Warrior", "FullHPEnemyDamageBonus", 0.25f, new ConfigDescription("Bonus damage dealt to enemies at full health (0.25 = +25%).", null, adminAttrs));
            WarriorDodgeStaminaReduction = config.Bind("01. RP Classes - 1. Warrior", "DodgeStaminaReduction", 0.15f, new ConfigDescription("Dodge roll stamina cost reduction (0.15 = -15% stamina cost).", null, adminAttrs));
            WarriorBraveHeartDamageBonus = config.Bind("01. RP Classes - 1. Warrior", "BraveHeartLowHPDamageBonus", 0.20f, new ConfigDescription("Damage bonus from passive 'Brave Heart' when HP is below threshold (0.20 = +20%).", null, adminAttrs));
            WarriorBraveHeartMoveSpeedBonus = config.Bind("01. RP Classes - 1. Warrior", "BraveHeartMoveSpeedBonus", 0.05f, new ConfigDescription("Movement speed bonus from passive 'Brave Heart' (0.05 = +5%).", null, adminAttrs));
            WarriorBraveHeartHPThreshold = config.Bind("01. RP Classes - 1. Warrior", "BraveHeartHPThreshold", 0.50f, new ConfigDescription("Health fraction threshold for 'Brave Heart' low-HP damage activation (0.50 = below 50% HP).", null, adminAttrs));
            // The key uses a BraveHeart prefix while the field uses Bloodlust. The key string
            // decides where the value is stored in the file.
            WarriorBloodlustAttackSpeedPerStack = config.Bind("01. RP Classes - 1. Warrior", "BraveHeartBloodlustAttackSpeedPerStack", 0.04f, new ConfigDescription("Melee hit stacking attack speed bonus per stack from 'Brave Heart' (0.04 = +4% attack speed per hit).", null, adminAttrs));
            // With the defaults, 0.025 per stack × 5 stacks gives the 12.5% cap that the
            // description mentions; the tooltips compute the same product.
            WarriorBloodlustLifestealPerStack = config.Bind("01. RP Classes - 1. Warrior", "BraveHeartBloodlustLifestealPerStack", 0.025f, new ConfigDescription("Melee lifesteal fraction per 'Bloody Onslaught' stack (0.025 = +2.5% lifesteal per hit, up to 12.5% at 5 stacks).", null, adminAttrs));
            WarriorBloodlustMaxStacks = config.Bind("01. RP Classes - 1. Warrior", "BraveHeartBloodlustMaxStacks", 5, new ConfigDescription("Maximum stacks for 'Brave Heart' melee onslaught (5 stacks = up to +20% attack speed).", null, adminAttrs));
            WarriorBloodlustDuration = config.Bind("01. RP Classes - 1. Warrior", "BraveHeartBloodlustDuration", 5.0f, new ConfigDescription("Duration in seconds of 'Brave Heart' melee onslaught stacks (5s).", null, adminAttrs));
            WarriorBlockPowerPenalty = config.Bind("01. RP Classes - 1. Warrior", "BlockPowerPenaltyV2", 0.35f, new ConfigDescription("Block power penalty (0.35 = -35%).", null, adminAttrs));
            WarriorRangedDamagePenalty = config.Bind("01. RP Classes - 1. Warrior", "RangedDamagePenalty", 0.25f, new ConfigDescription("Damage penalty with Bows and Crossbows (0.25 = -25%).", null, adminAttrs));
            WarriorEitrRegenPenalty = config.Bind("01. RP Classes - 1. Warrior", "EitrRegenPenaltyV2", 0.50f, new ConfigDescription("Eitr regeneration penalty (0.50 = -50%).", null, adminAttrs));

            // --- Knight ---
            KnightBaseHP = config.Bind("01. RP Classes - 2. Knight", "BaseHPBonus", 50f, new ConfigDescription("Flat bonus added to base Health (+50).", null, adminAttrs));
            KnightBaseStamina = config.Bind("01. RP Classes - 2. Knight", "BaseStaminaBonus", 25f, new ConfigDescription("Flat bonus added to base Stamina (+25).", null, adminAttrs));
            KnightShieldBlockBonus = config.Bind("01. RP Classes - 2. Knight", "ShieldBlockPowerBonus", 0.25f, new ConfigDescription("Shield block power bonus (0.25 = +25% stronger shield blocking).", null, adminAttrs));
            KnightParriedEnemyDamageBonus = config.Bind("01. RP Classes - 2. Knight", "StaggeredEnemyDamageBonus", 0.30f, new ConfigDescription("Bonus damage dealt to parried/staggered enemies (0.30 = +30%).", null, adminAttrs));
            KnightFlatBaseArmor = config.Bind("01. RP Classes - 2. Knight", "UnwaveringFlatBaseArmor", 15f, new ConfigDescription("Flat base armor granted by the passive 'Unwavering' buff (+15 armor).", null, adminAttrs));
            KnightFullArmorBonus = config.Bind("01. RP Classes - 2. Knight", "UnwaveringFullArmorBonus", 0.25f, new ConfigDescription("Total armor bonus from 'Unwavering' while raising a shield / blocking (0.25 = +25%).", null, adminAttrs));
            KnightShieldSpeedBonus = config.Bind("01. RP Classes - 2. Knight", "UnwaveringShieldSpeedBonusV2", 0.10f, new ConfigDescription("Movement speed bonus from 'Unwavering' while holding a shield (0.10 = +10%).", null, adminAttrs));
            KnightMoveSpeedPenalty = config.Bind("01. RP Classes - 2. Knight", "MoveSpeedPenalty", 0.05f, new ConfigDescription("Base movement speed penalty (0.05 = -5%).", null, adminAttrs));
            KnightDodgeStaminaPenalty = config.Bind("01. RP Classes - 2. Knight", "DodgeStaminaPenalty", 0.20f, new ConfigDescription("Additional stamina cost for dodging/rolling only (0.20 = +20%).", null, adminAttrs));
            // Stored as a positive 30. BuildClassTooltip adds the minus sign when it shows the
            // Knight debuff.
            KnightSneakPenalty = config.Bind("01. RP Classes - 2. Knight", "SneakSkillPenalty", 30f, new ConfigDescription("Sneak skill penalty (-30) and increased stealth visibility.", null, adminAttrs));
            // Default 1.00, which the tooltip shows as -100% Eitr regeneration.
            KnightEitrRegenPenalty = config.Bind("01. RP Classes - 2. Knight", "EitrRegenPenalty", 1.00f, new ConfigDescription("Eitr regeneration penalty (1.00 = -100%).", null, adminAttrs));

            // --- Thief ---
            ThiefBaseStamina = config.Bind("01. RP Classes - 3. Thief", "BaseStaminaBonus", 50f, new ConfigDescription("Flat bonus added to base Stamina (+50).", null, adminAttrs));
            ThiefKnifeDamageBonus = config.Bind("01. RP Classes - 3. Thief", "KnifeDamageBonus", 0.25f, new ConfigDescription("Damage bonus with Knives (0.25 = +25%).", null, adminAttrs));
            ThiefPositionalBackstabBonus = config.Bind("01. RP Classes - 3. Thief", "PositionalBackstabBonus", 0.35f, new ConfigDescription("Bonus damage when striking an enemy from behind in combat (0.35 = +35%).", null, adminAttrs));
            ThiefSneakStaminaReduction = config.Bind("01. RP Classes - 3. Thief", "SneakStaminaReduction", 0.25f, new ConfigDescription("Stamina cost reduction while sneaking (0.25 = -25%).", null, adminAttrs));
            ThiefDodgeStaminaReduction = config.Bind("01. RP Classes - 3. Thief", "DodgeStaminaReduction", 0.25f, new ConfigDescription("Stamina cost reduction when dodging/rolling (0.25 = -25%).", null, adminAttrs));
            // Flat skill points, rounded for display. The Hunter and Beggar Sneak entries use the
            // same unit.
            ThiefSneakBonus = config.Bind("01. RP Classes - 3. Thief", "ShadowAscensionSneakBonus", 20f, new ConfigDescription("Bonus to Sneak skill from 'Shadow Ascension' (+20).", null, adminAttrs));
            ThiefStealthBackstabBonus = config.Bind("01. RP Classes - 3. Thief", "ShadowAscensionStealthBackstabBonus", 0.50f, new ConfigDescription("Multiplier bonus to surprise stealth backstab from 'Shadow Ascension' (0.50 = +50%).", null, adminAttrs));
            ThiefNightDamageBonus = config.Bind("01. RP Classes - 3. Thief", "ShadowAscensionNightDamageBonus", 0.25f, new ConfigDescription("All damage bonus at night from 'Shadow Ascension' (0.25 = +25%).", null, adminAttrs));
            ThiefNightStaminaReduction = config.Bind("01. RP Classes - 3. Thief", "NightStalkerStaminaReduction", 0.25f, new ConfigDescription("All stamina usage reduction at night (0.25 = -25% stamina cost).", null, adminAttrs));
            ThiefNightMoveSpeedBonus = config.Bind("01. RP Classes - 3. Thief", "NightStalkerMoveSpeedBonus", 0.10f, new ConfigDescription("Movement speed bonus at night (0.10 = +10%).", null, adminAttrs));
            ThiefArmorPenalty = config.Bind("01. RP Classes - 3. Thief", "ArmorPenalty", 0.15f, new ConfigDescription("Total armor penalty (0.15 = -15%).", null, adminAttrs));
            ThiefBlockPowerPenalty = config.Bind("01. RP Classes - 3. Thief", "BlockPowerPenalty", 0.20f, new ConfigDescription("Shield/weapon block power penalty (0.20 = -20%).", null, adminAttrs));
            ThiefRangedDamagePenalty = config.Bind("01. RP Classes - 3. Thief", "RangedDamagePenalty", 0.10f, new ConfigDescription("Damage penalty with Bows and Crossbows (0.10 = -10%).", null, adminAttrs));
            ThiefEitrRegenPenalty = config.Bind("01. RP Classes - 3. Thief", "EitrRegenPenalty", 0.35f, new ConfigDescription("Eitr regeneration penalty (0.35 = -35%).", null, adminAttrs));

            // --- Hunter ---
            HunterBaseStamina = config.Bind("01. RP Classes - 4. Hunter", "BaseStaminaBonus", 25f, new ConfigDescription("Flat bonus added to base Stamina (+25).", null, adminAttrs));
            HunterRangedDamageBonus = config.Bind("01. RP Classes - 4. Hunter", "RangedDamageBonus", 0.20f, new ConfigDescription("Damage bonus with Bows, Crossbows, and thrown Spears (0.20 = +20%).", null, adminAttrs));
            HunterSneakBonus = config.Bind("01. RP Classes - 4. Hunter", "SneakSkillBonus", 10f, new ConfigDescription("Bonus to Sneak skill (+10).", null, adminAttrs));
            HunterBowDrawStaminaReduction = config.Bind("01. RP Classes - 4. Hunter", "BowDrawStaminaReduction", 0.15f, new ConfigDescription("Stamina drain reduction while drawing a bow (0.15 = -15%).", null, adminAttrs));
            HunterBowCrossbowSpeedBonus = config.Bind("01. RP Classes - 4. Hunter", "FalconEyeSpeedBonus", 0.15f, new ConfigDescription("Faster bow draw and crossbow reload speed from 'Falcon's Swiftness' (0.15 = +15%).", null, adminAttrs));
            HunterFalconMoveSpeedBonus = config.Bind("01. RP Classes - 4. Hunter", "FalconMoveSpeedBonus", 0.05f, new ConfigDescription("Movement speed bonus from 'Falcon's Swiftness' (0.05 = +5%).", null, adminAttrs));
            HunterStealthBackstabBonus = config.Bind("01. RP Classes - 4. Hunter", "FalconStealthBackstabBonus", 0.50f, new ConfigDescription("Sneak attack multiplier bonus from 'Falcon's Swiftness' (0.50 = +50%).", null, adminAttrs));
            // An integer default of 3. The description's "4th shot" is the shot after the required
            // hits; the tooltip label only receives the count itself.
            HunterComboHitsRequired = config.Bind("01. RP Classes - 4. Hunter", "FalconConsecutiveHitsRequired", 3, new ConfigDescription("Consecutive ranged hits required to empower the next shot (3 hits -> 4th shot deals x2 damage).", null, adminAttrs));
            HunterComboDamageMultiplier = config.Bind("01. RP Classes - 4. Hunter", "FalconEmpoweredShotMultiplier", 2.0f, new ConfigDescription("Damage multiplier of the empowered ranged shot after landing consecutive hits (2.0 = x2 damage).", null, adminAttrs));
            HunterHeavyMeleePenalty = config.Bind("01. RP Classes - 4. Hunter", "HeavyMeleeDamagePenaltyV2", 0.25f, new ConfigDescription("Damage penalty with non-knife/non-spear melee weapons (0.25 = -25%).", null, adminAttrs));
            HunterBlockPowerPenalty = config.Bind("01. RP Classes - 4. Hunter", "BlockPowerPenalty", 0.15f, new ConfigDescription("Block power penalty (0.15 = -15%).", null, adminAttrs));
            HunterEitrRegenPenalty = config.Bind("01. RP Classes - 4. Hunter", "EitrRegenPenalty", 0.35f, new ConfigDescription("Eitr regeneration penalty (0.35 = -35%).", null, adminAttrs));

            // --- Sorcerer ---
            SorcererBaseEitr = config.Bind("01. RP Classes - 5. Sorcerer", "BaseEitrBonusV2", 50f, new ConfigDescription("Innate base Eitr pool (+50).", null, adminAttrs));
            SorcererEitrRegenBonus = config.Bind("01. RP Classes - 5. Sorcerer", "EitrRegenBonusV2", 0.25f, new ConfigDescription("Eitr regeneration bonus (0.25 = +25%).", null, adminAttrs));
            SorcererSkillXPBonus = config.Bind("01. RP Classes - 5. Sorcerer", "SkillXPBonus", 0.25f, new ConfigDescription("All skill experience gain bonus (0.25 = +25%).", null, adminAttrs));
            // With the default 0.5, the tooltip computes 5 × (1 + 0.5) = 7.5, matching the minutes
            // given in this description.
            SorcererGuardianDurationBonus = config.Bind("01. RP Classes - 5. Sorcerer", "ArchmageForsakenDurationBonus", 0.5f, new ConfigDescription("Forsaken Power buff duration bonus from 'Archmage' (0.50 = +50% duration -> 7.5 min instead of 5 min).", null, adminAttrs));
            // With the default 0.25, the tooltip computes 20 × (1 − 0.25) = 15. Values above 0.9
            // are displayed as if they were 0.9.
            SorcererGuardianCooldownReduction = config.Bind("01. RP Classes - 5. Sorcerer", "ArchmageForsakenCooldownReduction", 0.25f, new ConfigDescription("Forsaken Power cooldown reduction from 'Archmage' (0.25 = -25% cooldown -> 15 min instead of 20 min).", null, adminAttrs));
            // Integer N. Any value below 2 is shown as 2 in the tooltips.
            SorcererFreeCastEveryN = config.Bind("01. RP Classes - 5. Sorcerer", "ArchmageFreeEitrEveryNCasts", 5, new ConfigDescription("Every Nth magic cast costs 0 Eitr (5 = every 5th cast is free).", null, adminAttrs));
            SorcererPhysicalWeaponPenalty = config.Bind("01. RP Classes - 5. Sorcerer", "PhysicalWeaponDamagePenaltyV2", 0.35f, new ConfigDescription("Damage penalty with non-magic weapons (0.35 = -35%).", null, adminAttrs));
            SorcererArmorPenalty = config.Bind("01. RP Classes - 5. Sorcerer", "ArmorPenaltyV2", 0.30f, new ConfigDescription("Total armor penalty (0.30 = -30%).", null, adminAttrs));
            SorcererBlockPowerPenalty = config.Bind("01. RP Classes - 5. Sorcerer", "BlockPowerPenaltyV2", 0.55f, new ConfigDescription("Block power penalty (0.55 = -55%).", null, adminAttrs));
            SorcererCarryWeightPenalty = config.Bind("01. RP Classes - 5. Sorcerer", "CarryWeightPenaltyV2", 50f, new ConfigDescription("Carry weight penalty (50 = -50 weight).", null, adminAttrs));
            SorcererHeavyArmorEitrPenalty = config.Bind("01. RP Classes - 5. Sorcerer", "HeavyArmorEitrRegenPenalty", 1.0f, new ConfigDescription("Eitr regeneration penalty while wearing any Heavy Armor piece (1.00 = -100%).", null, adminAttrs));

            // --- Beggar ---
            BeggarCarryWeightBonus = config.Bind("01. RP Classes - 6. Beggar", "CarryWeightBonusV2", 100f, new ConfigDescription("Carry weight bonus (+100).", null, adminAttrs));
            // A single flat amount applied to three stats, so changing it changes all three Beggar
            // base-stat lines together.
            BeggarBaseStatsBonus = config.Bind("01. RP Classes - 6. Beggar", "BaseStatsBonus", 10f, new ConfigDescription("Flat bonus added to Base HP, Base Stamina, and Base Eitr (+10 each).", null, adminAttrs));
            BeggarAllDamageBonus = config.Bind("01. RP Classes - 6. Beggar", "AllDamageBonus", 0.05f, new ConfigDescription("All damage dealt bonus (0.05 = +5%).", null, adminAttrs));
            BeggarMoveSpeedBonus = config.Bind("01. RP Classes - 6. Beggar", "MoveSpeedBonus", 0.05f, new ConfigDescription("Movement speed bonus (0.05 = +5%).", null, adminAttrs));
            BeggarSneakBonus = config.Bind("01. RP Classes - 6. Beggar", "SneakSkillBonusV2", 5f, new ConfigDescription("Bonus to Sneak skill (+5).", null, adminAttrs));
            BeggarFoodDurationBonus = config.Bind("01. RP Classes - 6. Beggar", "IronStomachFoodDurationBonus", 0.30f, new ConfigDescription("Food duration bonus for Beggar's 'Iron Stomach' (0.30 = +30% longer food duration).", null, adminAttrs));
            BeggarFoodStatsBonus = config.Bind("01. RP Classes - 6. Beggar", "IronStomachFoodStatsBonus", 0.15f, new ConfigDescription("Bonus Health, Stamina, and Eitr gained from food for Beggar's 'Iron Stomach' (0.15 = +15%).", null, adminAttrs));
            // Fraction shown as -50% by default, in both BuildClassTooltip and
            // BuildIneptitudeTooltip.
            BeggarSkillXPPenalty = config.Bind("01. RP Classes - 6. Beggar", "IneptitudeSkillXPPenaltyV3", 0.50f, new ConfigDescription("Skill experience gain penalty from the passive 'Ineptitude' debuff (0.50 = -50% XP).", null, adminAttrs));
        }

        /// <summary>
        /// Maps a class to its name token. Any enum value other than the six classes gets
        /// "$rp_class_none".
        /// </summary>
        public static string GetClassToken(RPClassType cls)
        {
            return cls switch
            {
                RPClassType.Warrior => "$rp_class_warrior",
                RPClassType.Knight => "$rp_class_knight",
                RPClassType.Thief => "$rp_class_thief",
                RPClassType.Hunter => "$rp_class_hunter",
                RPClassType.Sorcerer => "$rp_class_sorcerer",
                RPClassType.Beggar => "$rp_class_beggar",
                _ => "$rp_class_none"
            };
        }

        /// <summary>
        /// Unlike GetClassToken, any value other than the six classes gets an empty string here
        /// instead of a token.
        /// </summary>
        public static string GetClassRoleToken(RPClassType cls)
        {
            return cls switch
            {
                RPClassType.Warrior => "$rp_role_warrior",
                RPClassType.Knight => "$rp_role_knight",
                RPClassType.Thief => "$rp_role_thief",
                RPClassType.Hunter => "$rp_role_hunter",
                RPClassType.Sorcerer => "$rp_role_sorcerer",
                RPClassType.Beggar => "$rp_role_beggar",
                _ => ""
            };
        }

        /// <summary>
        /// Lore token for a class. BuildClassTooltip passes it through Loc only when includeLore is
        /// true; other values get an empty string, as in GetClassRoleToken.
        /// </summary>
        public static string GetClassLoreToken(RPClassType cls)
        {
            return cls switch
            {
                RPClassType.Warrior => "$rp_lore_warrior",
                RPClassType.Knight => "$rp_lore_knight",
                RPClassType.Thief => "$rp_lore_thief",
                RPClassType.Hunter => "$rp_lore_hunter",
                RPClassType.Sorcerer => "$rp_lore_sorcerer",
                RPClassType.Beggar => "$rp_lore_beggar",
                _ => ""
            };
        }

        /// <summary>
        /// Per-class RGB colors with alpha left at 1; any other value gets white. GetClassHexColor
        /// derives its hex string from this method.
        /// </summary>
        public static Color GetClassColor(RPClassType cls)
        {
            return cls switch
            {
                RPClassType.Warrior => new Color(0.95f, 0.36f, 0.30f),
                RPClassType.Knight => new Color(0.78f, 0.86f, 0.96f),
                RPClassType.Thief => new Color(0.74f, 0.46f, 0.96f),
                RPClassType.Hunter => new Color(0.45f, 0.88f, 0.48f),
                RPClassType.Sorcerer => new Color(0.36f, 0.78f, 1.00f),
                RPClassType.Beggar => new Color(0.84f, 0.68f, 0.44f),
                _ => Color.white
            };
        }

        /// <summary>
        /// Converting to Color32 scales each channel to a 0–255 byte. For the Knight, 0.78, 0.86
        /// and 0.96 become 199, 219 and 245, so the result is "#C7DBF5". Alpha is left out, and the
        /// white fallback gives "#FFFFFF".
        /// </summary>
        public static string GetClassHexColor(RPClassType cls)
        {
            Color32 c = GetClassColor(cls);
            return $"#{c.r:X2}{c.g:X2}{c.b:X2}";
        }

        /// <summary>
        /// Falls back to the raw token when no Localization instance exists yet, so text can be
        /// built early without a null dereference, though it then shows "$rp_..." keys.
        /// </summary>
        private static string Loc(string token)
        {
            // When the fallback applies, string.Format callers receive a token with no
            // placeholders and get it back unchanged, so the label loses its numbers but nothing
            // throws.
            return Localization.instance != null ? Localization.instance.Localize(token) : token;
        }

        /// <summary>
        /// Converts a fraction to a whole percent, for example 0.35 → 35. Callers add their own
        /// sign and "%", so this returns only the magnitude.
        /// </summary>
        private static int Pct(float v) { return Mathf.RoundToInt(v * 100f); }

        /// <summary>
        /// Green value color. Most callers leave newline true; the last line of a section passes
        /// false so that the result has no trailing newline.
        /// </summary>
        private static void AppendGoodLine(System.Text.StringBuilder sb, string label, string val, bool newline = true)
        {
            sb.AppendFormat("• {0}: <color=#80E878>{1}</color>", label, val);
            if (newline) sb.Append('\n');
        }

        /// <summary>
        /// Same layout as AppendGoodLine but with the red value color. Penalties pass their own "-"
        /// or "+" in val.
        /// </summary>
        private static void AppendBadLine(System.Text.StringBuilder sb, string label, string val, bool newline = true)
        {
            sb.AppendFormat("• {0}: <color=#FF6E6E>{1}</color>", label, val);
            if (newline) sb.Append('\n');
        }

        /// <summary>
        /// The label, colon included, is cyan and the value is bold gold. This separates a
        /// passive's signature effect from ordinary stat lines.
        /// </summary>
        private static void AppendSpecialPassiveLine(System.Text.StringBuilder sb, string label, string val, bool newline = true)
        {
            sb.AppendFormat("• <color=#5CE6FF>{0}:</color> <color=#FFE066><b>{1}</b></color>", label, val);
            if (newline) sb.Append('\n');
        }

        /// <summary>
        /// The small-size newline adds a reduced blank line before the header. Only headers after
        /// the first one pass topGap, so a tooltip never starts with empty space.
        /// </summary>
        private static void AppendSectionHeader(System.Text.StringBuilder sb, string colorHex, string text, bool topGap = false)
        {
            if (topGap)
                sb.Append("<size=6>\n</size>");
            sb.AppendFormat("<color={0}><b>{1}:</b></color>\n", colorHex, text);
        }

        /// <summary>
        /// Builds the full tooltip for one class: optional lore, then a green bonus section, a gold
        /// passive section and a red debuff section. The Beggar has no red section; its gold
        /// passive section lists its penalty. Values come from the current config entries each time
        /// the method is called.
        /// </summary>
        public static string BuildClassTooltip(RPClassType cls, bool includeLore)
        {
            var sb = new System.Text.StringBuilder();

            // The lore text is wrapped in italic tan color, followed by two newlines so that a
            // blank line separates it from the first header.
            if (includeLore)
            {
                string lore = Loc(GetClassLoreToken(cls));
                sb.Append("<color=#D8C8A8><i>" + lore + "</i></color>\n\n");
            }

            // Localized once and reused in each class's passive header.
            string passiveTag = Loc("$rp_ui_passive");

            // RPClassType values without a case fall through to the end, so the result is only the
            // lore block, or an empty string when includeLore is false.
            switch (cls)
            {
                case RPClassType.Warrior:
                    AppendSectionHeader(sb, "#80E878", Loc("$rp_ui_bonuses"));
                    AppendGoodLine(sb, Loc("$rp_stat_base_hp"), "+" + Mathf.RoundToInt(WarriorBaseHP.Value));
                    AppendGoodLine(sb, Loc("$rp_stat_melee_dmg"), "+" + Pct(WarriorMeleeDamageBonus.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_full_hp_enemy_dmg"), "+" + Pct(WarriorFullHPEnemyDamageBonus.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_dodge_stam"), "-" + Pct(WarriorDodgeStaminaReduction.Value) + "%");

                    // The passive header combines the localized passive tag, an em dash and the
                    // passive's name in guillemets, for example passive tag — «Brave Heart».
                    AppendSectionHeader(sb, "#FFD278", passiveTag + " — «" + Loc("$rp_se_braveheart") + "»", true);
                    // The label template gets the threshold as a whole percent in {0}, for example
                    // 0.50 → 50, while the value shows the damage bonus.
                    AppendGoodLine(sb, string.Format(Loc("$rp_stat_low_hp_dmg"), Pct(WarriorBraveHeartHPThreshold.Value)), "+" + Pct(WarriorBraveHeartDamageBonus.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_move_speed"), "+" + Pct(WarriorBraveHeartMoveSpeedBonus.Value) + "%");
                    // Lifesteal is scaled by 100 but not rounded: 0.025 becomes 2.5, and with 5
                    // stacks the maximum is 12.5. Both are printed with "0.##".
                    float braveLS = WarriorBloodlustLifestealPerStack.Value * 100f;
                    float maxBraveLS = braveLS * WarriorBloodlustMaxStacks.Value;
                    // Template argument order: {0} attack speed per stack, {1} lifesteal per
                    // stack, {2} duration in seconds, {3} max attack speed (Pct of 0.04×5 = 20),
                    // {4} max lifesteal. Any localized template must use these indices.
                    AppendSpecialPassiveLine(sb, Loc("$rp_stat_warrior_onslaught"), string.Format(Loc("$rp_stat_warrior_onslaught_val"), Pct(WarriorBloodlustAttackSpeedPerStack.Value), braveLS.ToString("0.##"), Mathf.RoundToInt(WarriorBloodlustDuration.Value), Pct(WarriorBloodlustAttackSpeedPerStack.Value * WarriorBloodlustMaxStacks.Value), maxBraveLS.ToString("0.##")));

                    AppendSectionHeader(sb, "#FF6E6E", Loc("$rp_ui_debuffs"), true);
                    AppendBadLine(sb, Loc("$rp_stat_block_power"), "-" + Pct(WarriorBlockPowerPenalty.Value) + "%");
                    AppendBadLine(sb, Loc("$rp_stat_ranged_dmg"), "-" + Pct(WarriorRangedDamagePenalty.Value) + "%");
                    // The last debuff line passes false, so the returned text ends without a
                    // newline. Each class case ends this way.
                    AppendBadLine(sb, Loc("$rp_stat_eitr_regen"), "-" + Pct(WarriorEitrRegenPenalty.Value) + "%", false);
                    break;

                case RPClassType.Knight:
                    AppendSectionHeader(sb, "#80E878", Loc("$rp_ui_bonuses"));
                    // Flat values go through Mathf.RoundToInt instead of Pct, so 50 reads as +50
                    // and not as a percent.
                    AppendGoodLine(sb, Loc("$rp_stat_base_hp"), "+" + Mathf.RoundToInt(KnightBaseHP.Value));
                    AppendGoodLine(sb, Loc("$rp_stat_base_stamina"), "+" + Mathf.RoundToInt(KnightBaseStamina.Value));
                    AppendGoodLine(sb, Loc("$rp_stat_shield_block"), "+" + Pct(KnightShieldBlockBonus.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_parried_dmg"), "+" + Pct(KnightParriedEnemyDamageBonus.Value) + "%");

                    AppendSectionHeader(sb, "#FFD278", passiveTag + " — «" + Loc("$rp_se_unwavering") + "»", true);
                    AppendGoodLine(sb, Loc("$rp_stat_base_armor"), "+" + Mathf.RoundToInt(KnightFlatBaseArmor.Value));
                    AppendGoodLine(sb, Loc("$rp_stat_shield_move_speed"), "+" + Pct(KnightShieldSpeedBonus.Value) + "%");
                    // The bulwark template takes one argument, the full armor bonus as a whole
                    // percent: 0.25 becomes 25.
                    AppendSpecialPassiveLine(sb, Loc("$rp_stat_knight_bulwark"), string.Format(Loc("$rp_stat_knight_bulwark_val"), Pct(KnightFullArmorBonus.Value)));

                    AppendSectionHeader(sb, "#FF6E6E", Loc("$rp_ui_debuffs"), true);
                    AppendBadLine(sb, Loc("$rp_stat_move_speed"), "-" + Pct(KnightMoveSpeedPenalty.Value) + "%");
                    // A bad line with a plus sign, because the penalty is an increase in dodge
                    // stamina cost.
                    AppendBadLine(sb, Loc("$rp_stat_dodge_stam"), "+" + Pct(KnightDodgeStaminaPenalty.Value) + "%");
                    // The Sneak penalty is a flat number, so it shows as "-30" with no percent
                    // sign.
                    AppendBadLine(sb, Loc("$rp_stat_sneak"), "-" + Mathf.RoundToInt(KnightSneakPenalty.Value));
                    AppendBadLine(sb, Loc("$rp_stat_eitr_regen"), "-" + Pct(KnightEitrRegenPenalty.Value) + "%", false);
                    break;

                case RPClassType.Thief:
                    AppendSectionHeader(sb, "#80E878", Loc("$rp_ui_bonuses"));
                    AppendGoodLine(sb, Loc("$rp_stat_base_stamina"), "+" + Mathf.RoundToInt(ThiefBaseStamina.Value));
                    AppendGoodLine(sb, Loc("$rp_stat_knife_dmg"), "+" + Pct(ThiefKnifeDamageBonus.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_back_dmg"), "+" + Pct(ThiefPositionalBackstabBonus.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_sneak_stam"), "-" + Pct(ThiefSneakStaminaReduction.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_dodge_stam"), "-" + Pct(ThiefDodgeStaminaReduction.Value) + "%");

                    AppendSectionHeader(sb, "#FFD278", passiveTag + " — «" + Loc("$rp_se_shadow_ascension") + "»", true);
                    AppendGoodLine(sb, Loc("$rp_stat_sneak"), "+" + Mathf.RoundToInt(ThiefSneakBonus.Value));
                    AppendGoodLine(sb, Loc("$rp_stat_stealth_mult"), "+" + Pct(ThiefStealthBackstabBonus.Value) + "%");
                    // The night veil template receives damage, stamina and move speed percents as
                    // {0}, {1} and {2}; with the defaults these are 25, 25 and 10.
                    AppendSpecialPassiveLine(sb, Loc("$rp_stat_thief_night_veil"), string.Format(Loc("$rp_stat_thief_night_veil_val"), Pct(ThiefNightDamageBonus.Value), Pct(ThiefNightStaminaReduction.Value), Pct(ThiefNightMoveSpeedBonus.Value)));

                    AppendSectionHeader(sb, "#FF6E6E", Loc("$rp_ui_debuffs"), true);
                    AppendBadLine(sb, Loc("$rp_stat_total_armor"), "-" + Pct(ThiefArmorPenalty.Value) + "%");
                    AppendBadLine(sb, Loc("$rp_stat_block_power"), "-" + Pct(ThiefBlockPowerPenalty.Value) + "%");
                    AppendBadLine(sb, Loc("$rp_stat_ranged_dmg"), "-" + Pct(ThiefRangedDamagePenalty.Value) + "%");
                    AppendBadLine(sb, Loc("$rp_stat_eitr_regen"), "-" + Pct(ThiefEitrRegenPenalty.Value) + "%", false);
                    break;

                case RPClassType.Hunter:
                    AppendSectionHeader(sb, "#80E878", Loc("$rp_ui_bonuses"));
                    AppendGoodLine(sb, Loc("$rp_stat_base_stamina"), "+" + Mathf.RoundToInt(HunterBaseStamina.Value));
                    AppendGoodLine(sb, Loc("$rp_stat_ranged_spear_dmg"), "+" + Pct(HunterRangedDamageBonus.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_sneak"), "+" + Mathf.RoundToInt(HunterSneakBonus.Value));
                    AppendGoodLine(sb, Loc("$rp_stat_bow_draw_stam"), "-" + Pct(HunterBowDrawStaminaReduction.Value) + "%");

                    AppendSectionHeader(sb, "#FFD278", passiveTag + " — «" + Loc("$rp_se_falcon_eye") + "»", true);
                    AppendGoodLine(sb, Loc("$rp_stat_ranged_speed"), "+" + Pct(HunterBowCrossbowSpeedBonus.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_move_speed"), "+" + Pct(HunterFalconMoveSpeedBonus.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_stealth_mult"), "+" + Pct(HunterStealthBackstabBonus.Value) + "%");
                    // Clamped to at least 1 for display only. A configured 0 or negative value is
                    // shown as 1 while the entry keeps its stored value.
                    int hits = Mathf.Max(1, HunterComboHitsRequired.Value);
                    // The hit count goes into the label template and the multiplier into the value
                    // template. "0.#" prints 2.0 as "2" and 1.5 as "1.5", using the current
                    // culture's decimal separator.
                    AppendSpecialPassiveLine(sb, string.Format(Loc("$rp_stat_hunter_combo"), hits), string.Format(Loc("$rp_stat_hunter_combo_val"), HunterComboDamageMultiplier.Value.ToString("0.#")));

                    AppendSectionHeader(sb, "#FF6E6E", Loc("$rp_ui_debuffs"), true);
                    AppendBadLine(sb, Loc("$rp_stat_heavy_melee_dmg"), "-" + Pct(HunterHeavyMeleePenalty.Value) + "%");
                    AppendBadLine(sb, Loc("$rp_stat_block_power"), "-" + Pct(HunterBlockPowerPenalty.Value) + "%");
                    AppendBadLine(sb, Loc("$rp_stat_eitr_regen"), "-" + Pct(HunterEitrRegenPenalty.Value) + "%", false);
                    break;

                case RPClassType.Sorcerer:
                    // The base of 5 is hard-coded, and negative bonuses are treated as 0: with
                    // 0.5, the result is 5 × 1.5 = 7.5.
                    float duration = 5.0f * (1f + Mathf.Max(0f, SorcererGuardianDurationBonus.Value));
                    // The reduction is clamped to 0–0.9 before it is applied to the base of 20, so
                    // 0.25 gives 15, and anything above 0.9 gives 2.
                    float cooldown = 20.0f * (1f - Mathf.Clamp(SorcererGuardianCooldownReduction.Value, 0f, 0.9f));
                    // "0.#" keeps at most one decimal, so 7.5 stays "7.5" and 15 prints as "15".
                    string durStr = duration.ToString("0.#");
                    string coolStr = cooldown.ToString("0.#");

                    AppendSectionHeader(sb, "#80E878", Loc("$rp_ui_bonuses"));
                    AppendGoodLine(sb, Loc("$rp_stat_base_eitr"), "+" + Mathf.RoundToInt(SorcererBaseEitr.Value));
                    AppendGoodLine(sb, Loc("$rp_stat_eitr_regen"), "+" + Pct(SorcererEitrRegenBonus.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_skill_xp"), "+" + Pct(SorcererSkillXPBonus.Value) + "%");

                    AppendSectionHeader(sb, "#FFD278", passiveTag + " — «" + Loc("$rp_se_archmage") + "»", true);
                    // The duration template receives the raw bonus percent in {0} and the computed
                    // duration in {1}. The percent uses the unclamped entry value, while the
                    // duration uses the value floored at 0.
                    AppendGoodLine(sb, Loc("$rp_stat_gp_duration"), string.Format(Loc("$rp_stat_gp_duration_val"), Pct(SorcererGuardianDurationBonus.Value), durStr));
                    // As with duration, {0} is Pct of the raw entry, and {1} is the clamped
                    // result, so a reduction of 0.95 would show 95 next to a cooldown of 2.
                    AppendGoodLine(sb, Loc("$rp_stat_gp_cooldown"), string.Format(Loc("$rp_stat_gp_cooldown_val"), Pct(SorcererGuardianCooldownReduction.Value), coolStr));
                    // The cast interval is raised to at least 2 before it is formatted, so a
                    // setting of 0 or 1 still reads "every 2nd cast".
                    AppendSpecialPassiveLine(sb, Loc("$rp_stat_sorcerer_echo"), string.Format(Loc("$rp_stat_sorcerer_echo_val"), Mathf.Max(2, SorcererFreeCastEveryN.Value)));

                    AppendSectionHeader(sb, "#FF6E6E", Loc("$rp_ui_debuffs"), true);
                    AppendBadLine(sb, Loc("$rp_stat_phys_dmg"), "-" + Pct(SorcererPhysicalWeaponPenalty.Value) + "%");
                    AppendBadLine(sb, Loc("$rp_stat_total_armor"), "-" + Pct(SorcererArmorPenalty.Value) + "%");
                    AppendBadLine(sb, Loc("$rp_stat_block_power"), "-" + Pct(SorcererBlockPowerPenalty.Value) + "%");
                    // Flat weight penalty, rounded and shown with a minus sign, for example -50.
                    AppendBadLine(sb, Loc("$rp_stat_carry_weight"), "-" + Mathf.RoundToInt(SorcererCarryWeightPenalty.Value));
                    AppendBadLine(sb, Loc("$rp_stat_heavy_armor_eitr"), "-" + Pct(SorcererHeavyArmorEitrPenalty.Value) + "%", false);
                    break;

                case RPClassType.Beggar:
                    AppendSectionHeader(sb, "#80E878", Loc("$rp_ui_bonuses"));
                    // Flat carry weight bonus rounded to an integer: 100 reads as +100.
                    AppendGoodLine(sb, Loc("$rp_stat_carry_weight"), "+" + Mathf.RoundToInt(BeggarCarryWeightBonus.Value));
                    // These three lines show the same BeggarBaseStatsBonus value under the HP,
                    // stamina and Eitr labels.
                    AppendGoodLine(sb, Loc("$rp_stat_base_hp"), "+" + Mathf.RoundToInt(BeggarBaseStatsBonus.Value));
                    AppendGoodLine(sb, Loc("$rp_stat_base_stamina"), "+" + Mathf.RoundToInt(BeggarBaseStatsBonus.Value));
                    AppendGoodLine(sb, Loc("$rp_stat_base_eitr"), "+" + Mathf.RoundToInt(BeggarBaseStatsBonus.Value));
                    AppendGoodLine(sb, Loc("$rp_stat_all_dmg"), "+" + Pct(BeggarAllDamageBonus.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_move_speed"), "+" + Pct(BeggarMoveSpeedBonus.Value) + "%");
                    AppendGoodLine(sb, Loc("$rp_stat_sneak"), "+" + Mathf.RoundToInt(BeggarSneakBonus.Value));
                    // Argument order is food stats bonus as {0}, then food duration bonus as {1}:
                    // 15 and 30 with the defaults. It sits in the green section, before the
                    // passive header.
                    AppendSpecialPassiveLine(sb, Loc("$rp_stat_beggar_stomach"), string.Format(Loc("$rp_stat_beggar_stomach_val"), Pct(BeggarFoodStatsBonus.Value), Pct(BeggarFoodDurationBonus.Value)));

                    // The Beggar's passive section uses the gold header color but contains only a
                    // penalty line.
                    AppendSectionHeader(sb, "#FFD278", passiveTag + " — «" + Loc("$rp_se_ineptitude") + "»", true);
                    // Last line, with no trailing newline; the Beggar case adds no separate red
                    // debuff section.
                    AppendBadLine(sb, Loc("$rp_stat_skill_xp"), "-" + Pct(BeggarSkillXPPenalty.Value) + "%", false);
                    break;
            }

            // The builder returns a new string on each call; nothing is cached, so config changes
            // show up the next time it is called.
            return sb.ToString();
        }

        /// <summary>
        /// Repeats the Warrior passive lines from BuildClassTooltip under the passive's own lore,
        /// with no section header. The same onslaught template and argument order are used.
        /// </summary>
        public static string BuildBraveHeartTooltip()
        {
            // Same lifesteal math as in BuildClassTooltip: 0.025 × 100 = 2.5 per stack and 2.5 × 5
            // = 12.5 at the cap.
            float stackLS = WarriorBloodlustLifestealPerStack.Value * 100f;
            float maxLS = stackLS * WarriorBloodlustMaxStacks.Value;

            var sb = new System.Text.StringBuilder();
            // Each passive tooltip starts with its lore in italic tan, followed by a blank line,
            // using a dedicated "_lore" token.
            sb.Append("<color=#D8C8A8><i>" + Loc("$rp_se_braveheart_lore") + "</i></color>\n\n");
            AppendGoodLine(sb, string.Format(Loc("$rp_stat_low_hp_dmg"), Pct(WarriorBraveHeartHPThreshold.Value)), "+" + Pct(WarriorBraveHeartDamageBonus.Value) + "%");
            AppendGoodLine(sb, Loc("$rp_stat_move_speed"), "+" + Pct(WarriorBraveHeartMoveSpeedBonus.Value) + "%");
            // The final false leaves no trailing newline, matching the end of each class case in
            // BuildClassTooltip.
            AppendSpecialPassiveLine(sb, Loc("$rp_stat_warrior_onslaught"), string.Format(Loc("$rp_stat_warrior_onslaught_val"), Pct(WarriorBloodlustAttackSpeedPerStack.Value), stackLS.ToString("0.##"), Mathf.RoundToInt(WarriorBloodlustDuration.Value), Pct(WarriorBloodlustAttackSpeedPerStack.Value * WarriorBloodlustMaxStacks.Value), maxLS.ToString("0.##")), false);
            return sb.ToString();
        }

        /// <summary>
        /// Knight passive lines only: flat armor, shield move speed and the bulwark line, with the
        /// same formatting as in the class tooltip.
        /// </summary>
        public static string BuildUnwaveringTooltip()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("<color=#D8C8A8><i>" + Loc("$rp_se_unwavering_lore") + "</i></color>\n\n");
            AppendGoodLine(sb, Loc("$rp_stat_base_armor"), "+" + Mathf.RoundToInt(KnightFlatBaseArmor.Value));
            AppendGoodLine(sb, Loc("$rp_stat_shield_move_speed"), "+" + Pct(KnightShieldSpeedBonus.Value) + "%");
            AppendSpecialPassiveLine(sb, Loc("$rp_stat_knight_bulwark"), string.Format(Loc("$rp_stat_knight_bulwark_val"), Pct(KnightFullArmorBonus.Value)), false);
            return sb.ToString();
        }

        /// <summary>
        /// Thief passive lines only; the night veil template receives the same three percents in
        /// the same order.
        /// </summary>
        public static string BuildShadowAscensionTooltip()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("<color=#D8C8A8><i>" + Loc("$rp_se_shadow_ascension_lore") + "</i></color>\n\n");
            AppendGoodLine(sb, Loc("$rp_stat_sneak"), "+" + Mathf.RoundToInt(ThiefSneakBonus.Value));
            AppendGoodLine(sb, Loc("$rp_stat_stealth_mult"), "+" + Pct(ThiefStealthBackstabBonus.Value) + "%");
            AppendSpecialPassiveLine(sb, Loc("$rp_stat_thief_night_veil"), string.Format(Loc("$rp_stat_thief_night_veil_val"), Pct(ThiefNightDamageBonus.Value), Pct(ThiefNightStaminaReduction.Value), Pct(ThiefNightMoveSpeedBonus.Value)), false);
            return sb.ToString();
        }

        /// <summary>
        /// Hunter passive lines only, including the same display-only clamp of the required hits to
        /// at least 1.
        /// </summary>
        public static string BuildFalconEyeTooltip()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("<color=#D8C8A8><i>" + Loc("$rp_se_falcon_eye_lore") + "</i></color>\n\n");
            AppendGoodLine(sb, Loc("$rp_stat_ranged_speed"), "+" + Pct(HunterBowCrossbowSpeedBonus.Value) + "%");
            AppendGoodLine(sb, Loc("$rp_stat_move_speed"), "+" + Pct(HunterFalconMoveSpeedBonus.Value) + "%");
            AppendGoodLine(sb, Loc("$rp_stat_stealth_mult"), "+" + Pct(HunterStealthBackstabBonus.Value) + "%");
            // Uses the same Mathf.Max(1, …) display clamp as the Hunter case in BuildClassTooltip,
            // so both views agree.
            int hits = Mathf.Max(1, HunterComboHitsRequired.Value);
            AppendSpecialPassiveLine(sb, string.Format(Loc("$rp_stat_hunter_combo"), hits), string.Format(Loc("$rp_stat_hunter_combo_val"), HunterComboDamageMultiplier.Value.ToString("0.#")), false);
            return sb.ToString();
        }

        /// <summary>
        /// Sorcerer passive lines only. The duration and cooldown are computed here again with the
        /// same bases and clamps as in BuildClassTooltip, so the two views show the same numbers.
        /// </summary>
        public static string BuildArchmageTooltip()
        {
            // With the defaults, duration is 5 × 1.5 = 7.5 and cooldown is 20 × 0.75 = 15; the
            // reduction clamp at 0.9 keeps the cooldown at least 2.
            float duration = 5.0f * (1f + Mathf.Max(0f, SorcererGuardianDurationBonus.Value));
            float cooldown = 20.0f * (1f - Mathf.Clamp(SorcererGuardianCooldownReduction.Value, 0f, 0.9f));
            string durStr = duration.ToString("0.#");
            string coolStr = cooldown.ToString("0.#");

            var sb = new System.Text.StringBuilder();
            sb.Append("<color=#D8C8A8><i>" + Loc("$rp_se_archmage_lore") + "</i></color>\n\n");
            AppendGoodLine(sb, Loc("$rp_stat_gp_duration"), string.Format(Loc("$rp_stat_gp_duration_val"), Pct(SorcererGuardianDurationBonus.Value), durStr));
            AppendGoodLine(sb, Loc("$rp_stat_gp_cooldown"), string.Format(Loc("$rp_stat_gp_cooldown_val"), Pct(SorcererGuardianCooldownReduction.Value), coolStr));
            // The cast interval is again raised to at least 2 before formatting, matching the
            // Sorcerer case above.
            AppendSpecialPassiveLine(sb, Loc("$rp_stat_sorcerer_echo"), string.Format(Loc("$rp_stat_sorcerer_echo_val"), Mathf.Max(2, SorcererFreeCastEveryN.Value)), false);
            return sb.ToString();
        }

        /// <summary>
        /// The shortest builder: lore and a single red penalty line with no trailing newline, the
        /// same line that ends the Beggar class tooltip.
        /// </summary>
        public static string BuildIneptitudeTooltip()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("<color=#D8C8A8><i>" + Loc("$rp_se_ineptitude_lore") + "</i></color>\n\n");
            AppendBadLine(sb, Loc("$rp_stat_skill_xp"), "-" + Pct(BeggarSkillXPPenalty.Value) + "%", false);
            return sb.ToString();
        }
    }
}
