/*
 * Defines six combat injury status effects on a shared base class. Each effect's Setup sets its
 * lifetime m_ttl from a config value, floored at 2 seconds, before calling base Setup. The effects
 * change the carrier through the StatusEffect modifier hooks the game calls. Hamstrung slows
 * movement and raises jump and dodge stamina cost, Winded and EitrBurn scale regeneration, and
 * Bleeding subtracts health on a timer. The ArmorSunder and Rot hooks are left empty. The base
 * class adds HalveRemainingDuration so any injury can be shortened, and the tooltips turn config
 * fractions into rounded percentages in localized strings.
 */
using System;
using UnityEngine;

namespace PelmeTec
{
    public abstract class SE_CombatInjuryBase : StatusEffect, ICombatInjuryEffect
    {
        public const string InjuryCategoryTag = "IxdatixCombatInjury";
        public abstract InjuryType Type { get; }

        /// <summary>
        /// Returns true, without touching m_ttl, when 0.75 s or less remains, leaving removal to
        /// the caller. It returns false when there is no positive lifetime, or after halving.
        /// Example: ttl 20 and time 8 leave 12 s, so ttl becomes 8 + 6 = 14.
        /// </summary>
        public bool HalveRemainingDuration()
        {
            if (m_ttl <= 0f)
            {
                return false;
            }

            // Clamped so a time past the ttl counts as nothing left rather than a negative amount.
            float remaining = Mathf.Max(0f, m_ttl - m_time);
            if (remaining <= 0.75f)
            {
                return true;
            }

            m_ttl = m_time + remaining * 0.5f;
            return false;
        }
    }

    public class SE_InjuryBleeding : SE_CombatInjuryBase
    {
        /// <summary>
        /// Countdown in seconds to the next blood-loss tick.
        /// </summary>
        private float m_tickTimer;
        /// <summary>
        /// When true, standing still no longer speeds up expiry; Setup resets it to false, so it
        /// must be set after Setup.
        /// </summary>
        public bool m_fixedDuration;

        public override InjuryType Type => InjuryType.Bleeding;

        public override void Setup(Character character)
        {
            m_fixedDuration = false;
            m_ttl = Mathf.Max(2f, EnemyOverhaulConfig.BleedingDuration.Value);
            base.Setup(character);
            // The first tick comes 0.75 s after Setup; later ticks reset the timer to 1 s.
            m_tickTimer = 0.75f;
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            if (m_character == null || m_character.IsDead())
            {
                return;
            }

            bool isMoving = m_character.IsRunning() || m_character.InDodge();
            // Standing still adds an extra 0.55 × dt to elapsed time, so the bleed ends about 1.55
            // times as fast; a 10 s bleed lasts about 6.5 s if the carrier never runs or dodges.
            if (!isMoving && !m_fixedDuration)
            {
                m_time += dt * 0.55f;
            }

            m_tickTimer -= dt;
            if (m_tickTimer <= 0f)
            {
                m_tickTimer = 1f;
                // The timer is already reset, so the cadence holds, but a Player carrier takes
                // damage only on its own client; other clients' copies return here. Non-player
                // carriers always pass.
                Player hostPlayer = m_character as Player;
                if (hostPlayer != null && hostPlayer != Player.m_localPlayer)
                {
                    return;
                }

                float baseDps = Mathf.Max(0.5f, EnemyOverhaulConfig.BleedingBaseDPS.Value);
                // Example: base 2 and 200 max health give 2 + 2.4 = 4.4 per tick, and a sprint
                // multiplier of 2 makes it 8.8; the multiplier is floored at 1, so moving never
                // lowers the damage.
                float dps = baseDps + m_character.GetMaxHealth() * 0.012f;
                if (isMoving)
                {
                    dps *= Mathf.Max(1f, EnemyOverhaulConfig.BleedingSprintMultiplier.Value);
                }

                ApplyNonStaggeringBloodLoss(m_character, dps, new Color(0.95f, 0.18f, 0.22f, 1f));
            }
        }

        public override string GetTooltipString()
        {
            return EnemyLocalization.Loc("$ceo_se_bleeding_tip");
        }

        /// <summary>
        /// Lowers health with SetHealth, so there is no hit reaction or stagger. Amounts of 0.05 or
        /// less are ignored. Only a tick that would leave 0.5 HP or less goes through a real Damage
        /// call, with stagger and push at zero, so the death takes the normal damage path. Example:
        /// amount 4.4 at 5 HP sets health to 0.6, but at 4.8 HP it deals 5.4 as a hit.
        /// </summary>
        internal static void ApplyNonStaggeringBloodLoss(Character target, float amount, Color popupColor)
        {
            if (target == null || target.IsDead() || amount <= 0.05f)
            {
                return;
            }

            float currentHp = target.GetHealth();
            if (currentHp <= amount + 0.5f)
            {
                HitData lethalBleed = new HitData();
                lethalBleed.m_damage.m_damage = amount + 1f;
                lethalBleed.m_point = target.GetCenterPoint();
                lethalBleed.m_staggerMultiplier = 0f;
                lethalBleed.m_pushForce = 0f;
                lethalBleed.m_hitType = HitData.HitType.EnemyHit;
                target.Damage(lethalBleed);
                return;
            }

            target.SetHealth(currentHp - amount);

            // The floating number appears only on the SetHealth path, because the lethal path has
            // already returned.
            if (DamageText.instance != null)
            {
                DamageText.instance.ShowText(DamageText.TextType.Normal, target.GetTopPoint(), amount, true);
            }
        }
    }

    public class SE_InjuryHamstrung : SE_CombatInjuryBase
    {
        public override InjuryType Type => InjuryType.Hamstrung;

        public override void Setup(Character character)
        {
            m_ttl = Mathf.Max(2f, EnemyOverhaulConfig.HamstrungDuration.Value);
            base.Setup(character);
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            float penalty = Mathf.Clamp(EnemyOverhaulConfig.HamstrungSpeedPenalty.Value, 0f, 0.85f);
            // The penalty comes off base speed rather than current speed, and the result is
            // floored at 0.5. Example: base 5 with penalty 0.3 gives 5 − 1.5 = 3.5.
            speed = Mathf.Max(0.5f, speed - (baseSpeed * penalty));
        }

        public override void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            // Adds a fraction of the base cost, with negative config treated as zero; base 10 with
            // 0.5 costs 15. Dodge uses the same setting below.
            staminaUse += baseStaminaUse * Mathf.Max(0f, EnemyOverhaulConfig.HamstrungJumpDodgeStaminaPenalty.Value);
        }

        public override void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            staminaUse += baseStaminaUse * Mathf.Max(0f, EnemyOverhaulConfig.HamstrungJumpDodgeStaminaPenalty.Value);
        }

        public override string GetTooltipString()
        {
            // Fractions become whole percentages, e.g. 0.3 shows as 30.
            int movePenalty = Mathf.RoundToInt(EnemyOverhaulConfig.HamstrungSpeedPenalty.Value * 100f);
            int jumpPenalty = Mathf.RoundToInt(EnemyOverhaulConfig.HamstrungJumpDodgeStaminaPenalty.Value * 100f);
            return string.Format(EnemyLocalization.Loc("$ceo_se_hamstrung_tip"), movePenalty, jumpPenalty);
        }
    }

    public class SE_InjuryArmorSunder : SE_CombatInjuryBase
    {
        public override InjuryType Type => InjuryType.ArmorSunder;

        public override void Setup(Character character)
        {
            m_ttl = Mathf.Max(2f, EnemyOverhaulConfig.ArmorSunderDuration.Value);
            base.Setup(character);
        }

        public override void ModifyArmorMods(ref float armor)
        {
            // The cut (capped at 0.9, so at least 10% of armour remains) is applied once, by the
            // Player.GetBodyArmor postfix; the game calls this hook inside GetBodyArmor too, so
            // cutting here as well would apply the penalty twice.
        }

        public override string GetTooltipString()
        {
            int penalty = Mathf.RoundToInt(EnemyOverhaulConfig.ArmorSunderPenalty.Value * 100f);
            return string.Format(EnemyLocalization.Loc("$ceo_se_armorsunder_tip"), penalty);
        }
    }

    public class SE_InjuryWinded : SE_CombatInjuryBase
    {
        public override InjuryType Type => InjuryType.Winded;

        public override void Setup(Character character)
        {
            m_ttl = Mathf.Max(2f, EnemyOverhaulConfig.WindedDuration.Value);
            base.Setup(character);
        }

        public override void ModifyStaminaRegen(ref float staminaRegen)
        {
            // Capped at 0.95, so at least 5% of stamina regen remains; a penalty of 0.4 leaves
            // regen at 60%.
            float penaltyMult = Mathf.Clamp(EnemyOverhaulConfig.WindedStaminaRegenPenalty.Value, 0f, 0.95f);
            staminaRegen *= (1f - penaltyMult);
        }

        public override string GetTooltipString()
        {
            int penalty = Mathf.RoundToInt(EnemyOverhaulConfig.WindedStaminaRegenPenalty.Value * 100f);
            return string.Format(EnemyLocalization.Loc("$ceo_se_winded_tip"), penalty);
        }
    }

    public class SE_InjuryEitrBurn : SE_CombatInjuryBase
    {
        public override InjuryType Type => InjuryType.EitrBurn;

        public override void Setup(Character character)
        {
            m_ttl = Mathf.Max(2f, EnemyOverhaulConfig.EitrBurnDuration.Value);
            base.Setup(character);
        }

        public override void ModifyEitrRegen(ref float eitrRegen)
        {
            // Same cap as Winded: 0.95 at most, so a penalty of 0.5 halves eitr regen.
            float penaltyMult = Mathf.Clamp(EnemyOverhaulConfig.EitrBurnRegenPenalty.Value, 0f, 0.95f);
            eitrRegen *= (1f - penaltyMult);
        }

        public override string GetTooltipString()
        {
            int regenPenalty = Mathf.RoundToInt(EnemyOverhaulConfig.EitrBurnRegenPenalty.Value * 100f);
            int dmgBonus = Mathf.RoundToInt(EnemyOverhaulConfig.EitrBurnHealthDamagePerEitr.Value * 100f);
            return string.Format(EnemyLocalization.Loc("$ceo_se_eitrburn_tip"), regenPenalty, dmgBonus);
        }
    }

    public class SE_InjuryRot : SE_CombatInjuryBase
    {
        public override InjuryType Type => InjuryType.Rot;

        public override void Setup(Character character)
        {
            m_ttl = Mathf.Max(2f, EnemyOverhaulConfig.RotDuration.Value);
            base.Setup(character);
        }

        public override void ModifyHealthRegen(ref float regenMultiplier)
        {
            // The cut (capped at 0.95, so at least 5% of healing remains) is applied once, by the
            // Character.Heal prefix; regen heals through Heal too, so cutting here as well would
            // apply the penalty twice.
        }

        public override string GetTooltipString()
        {
            int penalty = Mathf.RoundToInt(EnemyOverhaulConfig.RotHealingPenalty.Value * 100f);
            return string.Format(EnemyLocalization.Loc("$ceo_se_rot_tip"), penalty);
        }
    }
}
