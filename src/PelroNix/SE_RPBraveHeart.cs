/*
 * Passive class-skill status effects. Each one never ends on its own, shows no icon text, builds
 * its tooltip from RPClassConfig, and changes stats only through StatusEffect hook overrides that
 * read tuning values from RPClassConfig. SE_RPBraveHeart also keeps an onslaught stack counter in
 * static fields, so one count is shared by every instance rather than kept per character.
 * RegisterMeleeHit adds a stack, GrantFullOnslaughtStacks fills the counter,
 * ClampStacksToCurrentMax trims it after the cap drops, and GetActiveStacks reads it. Expiry is
 * lazy: a lapsed count is zeroed only when one of these methods next runs.
 */
using HarmonyLib;
using UnityEngine;

namespace PelroNix
{
    /// <summary>
    /// Gives a damage bonus while health is at or below a threshold and a flat move speed bonus,
    /// and owns the shared static onslaught stack counter.
    /// </summary>
    public class SE_RPBraveHeart : StatusEffect, IRPPassiveSkillEffect
    {
        /// <summary>
        /// Counts only while Time.time is at or before s_onslaughtExpireTime. After that it is
        /// treated as zero, but it is reset only on the next read or hit.
        /// </summary>
        private static int s_onslaughtStacks = 0;
        /// <summary>
        /// Absolute Time.time after which the stacks count as zero; each accepted hit pushes it
        /// forward.
        /// </summary>
        private static float s_onslaughtExpireTime = 0f;
        /// <summary>
        /// Time of the last hit that was allowed to add a stack, used to throttle RegisterMeleeHit.
        /// </summary>
        private static float s_lastStackGrantTime = 0f;

        /// <summary>
        /// The cap is the config value floored at 1, plus 2 when the player has warrior node "a1".
        /// For example, config 0 gives 1 (3 with "a1"), and config 5 with "a1" gives 7. A null
        /// player skips the node check.
        /// </summary>
        public static int GetEffectiveMaxStacks(Player player)
        {
            int max = Mathf.Max(1, RPClassConfig.WarriorBloodlustMaxStacks.Value);
            if (player != null && RPClassEvolutionManager.HasWarriorNode(player, "a1"))
            {
                max += 2;
            }
            return max;
        }

        /// <summary>
        /// With warrior node "a2", the threshold is raised to at least 0.65, and a higher config
        /// value is kept. For example, 0.4 becomes 0.65, while 0.8 stays 0.8. ModifyAttack compares
        /// it with GetHealthPercentage, so it is a health fraction.
        /// </summary>
        public static float GetEffectiveThreshold(Player player)
        {
            float threshold = RPClassConfig.WarriorBraveHeartHPThreshold.Value;
            if (player != null && RPClassEvolutionManager.HasWarriorNode(player, "a2"))
            {
                return Mathf.Max(threshold, 0.65f);
            }
            return threshold;
        }

        public static void RegisterMeleeHit()
        {
            float now = Time.time;
            // Calls within 0.08 s of the last accepted one are dropped, so a burst of calls adds
            // only one stack.
            if (now - s_lastStackGrantTime < 0.08f)
            {
                return;
            }
            // The stamp is set before the expiry check, so the throttle also applies to the hit
            // that starts a new chain.
            s_lastStackGrantTime = now;

            // A lapsed chain restarts from zero instead of resuming the old count.
            if (now > s_onslaughtExpireTime)
            {
                s_onslaughtStacks = 0;
            }

            // The cap comes from the local player, whatever character produced the hit.
            int max = GetEffectiveMaxStacks(Player.m_localPlayer);
            // The count is clamped at the cap. With a cap of 5, a count of 2 becomes 3, and a
            // count of 5 stays 5.
            s_onslaughtStacks = Mathf.Min(max, s_onslaughtStacks + 1);
            // Each accepted hit renews the window. The duration is floored at 0.5 s, so a config
            // of 0.2 still lasts 0.5 s.
            s_onslaughtExpireTime = now + Mathf.Max(0.5f, RPClassConfig.WarriorBloodlustDuration.Value);
        }

        /// <summary>
        /// Sets the count straight to the cap and opens a fresh window, whatever the previous count
        /// or expiry was.
        /// </summary>
        public static void GrantFullOnslaughtStacks(Player player)
        {
            int max = GetEffectiveMaxStacks(player);
            s_onslaughtStacks = max;
            s_onslaughtExpireTime = Time.time + Mathf.Max(0.5f, RPClassConfig.WarriorBloodlustDuration.Value);
        }

        /// <summary>
        /// Only ever lowers the count and leaves the expiry alone. It is needed when the cap drops,
        /// for example after the config value is lowered, or a count above the new cap would last
        /// until it expires.
        /// </summary>
        public static void ClampStacksToCurrentMax(Player player)
        {
            int max = GetEffectiveMaxStacks(player);
            if (s_onslaughtStacks > max)
            {
                s_onslaughtStacks = max;
            }
        }

        /// <summary>
        /// Zeroes the stored count once its time has passed, so later reads and hits also start
        /// from zero.
        /// </summary>
        public static int GetActiveStacks()
        {
            if (Time.time > s_onslaughtExpireTime)
            {
                s_onslaughtStacks = 0;
            }
            return s_onslaughtStacks;
        }

        /// <summary>
        /// Returning false keeps the effect active indefinitely; it never times out by itself.
        /// </summary>
        public override bool IsDone()
        {
            return false;
        }

        public override string GetIconText()
        {
            return "";
        }

        public override string GetTooltipString()
        {
            return RPClassConfig.BuildBraveHeartTooltip();
        }

        /// <summary>
        /// Woodcutting and pickaxe hits are skipped, so gathering damage is untouched. Example:
        /// with a bonus of 0.2 and a threshold of 0.65, a hit at 50% health has every combat damage
        /// type multiplied by 1.2.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            if (skill == Skills.SkillType.WoodCutting || skill == Skills.SkillType.Pickaxes) return;

            // For a non-player character p is null, so only the config threshold applies.
            Player p = m_character as Player;
            float effectiveThreshold = GetEffectiveThreshold(p);

            if (m_character != null && m_character.GetHealthPercentage() <= effectiveThreshold)
            {
                SE_RPClass.ScaleCombatDamageOnly(ref hitData.m_damage, 1f + RPClassConfig.WarriorBraveHeartDamageBonus.Value);
            }
        }

        /// <summary>
        /// Adds a share of base speed rather than scaling the current speed, so it stacks
        /// additively with other effects; swimming gets half. With a base of 5 and a bonus of 0.1,
        /// that is +0.5 on land and +0.25 in water.
        /// </summary>
        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            float bonus = RPClassConfig.WarriorBraveHeartMoveSpeedBonus.Value;
            // A non-positive bonus returns early, so this effect never slows.
            if (bonus <= 0f) return;

            if (character != null && character.IsSwimming())
            {
                speed += (baseSpeed * bonus * 0.5f);
            }
            else
            {
                speed += (baseSpeed * bonus);
            }
        }
    }

    /// <summary>
    /// Grants flat armor, extra armor while blocking with a shield, and speed while a shield is
    /// equipped.
    /// </summary>
    public class SE_RPUnwavering : StatusEffect, IRPPassiveSkillEffect
    {
        public override bool IsDone()
        {
            return false;
        }

        public override string GetIconText()
        {
            return "";
        }

        public override string GetTooltipString()
        {
            return RPClassConfig.BuildUnwaveringTooltip();
        }

        /// <summary>
        /// The flat bonus is added before the multiplier, so it is scaled too. With 40 armor, a
        /// flat bonus of 10 and a full-armor bonus of 0.5, raising the shield gives (40 + 10) × 1.5
        /// = 75.
        /// </summary>
        public override void ModifyArmorMods(ref float armor)
        {
            armor += RPClassConfig.KnightFlatBaseArmor.Value;
            if (SE_RPClass.IsRaisingShield(m_character))
            {
                armor *= (1f + RPClassConfig.KnightFullArmorBonus.Value);
            }
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            // Requires a shield in the left hand; swimming gets half of the bonus, as in the other
            // speed hooks.
            if (character != null && SE_RPClass.HasShieldEquipped(character))
            {
                float bonus = RPClassConfig.KnightShieldSpeedBonus.Value;
                if (character.IsSwimming())
                {
                    speed += (baseSpeed * bonus * 0.5f);
                }
                else
                {
                    speed += (baseSpeed * bonus);
                }
            }
        }
    }

    /// <summary>
    /// Adds sneak skill, lower stealth and less noise at all times, plus speed, stamina and damage
    /// bonuses scaled by the night shroud factor.
    /// </summary>
    public class SE_RPShadowAscension : StatusEffect, IRPPassiveSkillEffect
    {
        public override bool IsDone()
        {
            return false;
        }

        public override string GetIconText()
        {
            return "";
        }

        public override string GetTooltipString()
        {
            return RPClassConfig.BuildShadowAscensionTooltip();
        }

        /// <summary>
        /// Only the Sneak skill level gets the flat config bonus.
        /// </summary>
        public override void ModifySkillLevel(Skills.SkillType skill, ref float level)
        {
            if (skill == Skills.SkillType.Sneak)
            {
                level += RPClassConfig.ThiefSneakBonus.Value;
            }
        }

        public override void ModifyStealth(float baseStealth, ref float stealth)
        {
            // A fixed 0.15 is subtracted, independent of baseStealth and with no clamp.
            stealth -= 0.15f;
        }

        public override void ModifyNoise(float baseNoise, ref float noise)
        {
            // Removes 20% of the base noise, floored at 0. With a base of 10 and a current value
            // of 10, the result is 8.
            noise = Mathf.Max(0f, noise - (baseNoise * 0.2f));
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            // The character passed to the hook is preferred, and the effect's own character is the
            // fallback when it is null.
            float nightFactor = RPThiefEvolutionCombat.GetNightShroudFactor(character != null ? character : m_character);
            if (nightFactor <= 0f)
            {
                return;
            }
            // The bonus scales with the factor. A config of 0.2 at a factor of 0.5 gives 0.1,
            // which is +0.5 speed on land for a base of 5.
            float bonus = RPClassConfig.ThiefNightMoveSpeedBonus.Value * nightFactor;
            if (bonus <= 0f)
            {
                return;
            }
            if (character != null && character.IsSwimming())
            {
                speed += (baseSpeed * bonus * 0.5f);
            }
            else
            {
                speed += (baseSpeed * bonus);
            }
        }

        /// <summary>
        /// Each stamina hook below follows the same pattern: subtract base × reduction × night
        /// factor, floored at 0. With a base of 10, a reduction of 0.3 and a factor of 1, a cost of
        /// 10 drops to 7.
        /// </summary>
        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
        {
            float nightFactor = RPThiefEvolutionCombat.GetNightShroudFactor(m_character);
            if (nightFactor > 0f)
            {
                drain = Mathf.Max(0f, drain - (baseDrain * RPClassConfig.ThiefNightStaminaReduction.Value * nightFactor));
            }
        }

        /// <summary>
        /// Same night-scaled reduction, applied to jump stamina.
        /// </summary>
        public override void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            float nightFactor = RPThiefEvolutionCombat.GetNightShroudFactor(m_character);
            if (nightFactor > 0f)
            {
                staminaUse = Mathf.Max(0f, staminaUse - (baseStaminaUse * RPClassConfig.ThiefNightStaminaReduction.Value * nightFactor));
            }
        }

        /// <summary>
        /// Same night-scaled reduction, applied to attack stamina.
        /// </summary>
        public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            float nightFactor = RPThiefEvolutionCombat.GetNightShroudFactor(m_character);
            if (nightFactor > 0f)
            {
                staminaUse = Mathf.Max(0f, staminaUse - (baseStaminaUse * RPClassConfig.ThiefNightStaminaReduction.Value * nightFactor));
            }
        }

        /// <summary>
        /// Same night-scaled reduction, applied to dodge stamina.
        /// </summary>
        public override void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            float nightFactor = RPThiefEvolutionCombat.GetNightShroudFactor(m_character);
            if (nightFactor > 0f)
            {
                staminaUse = Mathf.Max(0f, staminaUse - (baseStaminaUse * RPClassConfig.ThiefNightStaminaReduction.Value * nightFactor));
            }
        }

        /// <summary>
        /// Same night-scaled reduction, applied to sneak stamina.
        /// </summary>
        public override void ModifySneakStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            float nightFactor = RPThiefEvolutionCombat.GetNightShroudFactor(m_character);
            if (nightFactor > 0f)
            {
                staminaUse = Mathf.Max(0f, staminaUse - (baseStaminaUse * RPClassConfig.ThiefNightStaminaReduction.Value * nightFactor));
            }
        }

        /// <summary>
        /// Same night-scaled reduction, applied to swim stamina.
        /// </summary>
        public override void ModifySwimStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            float nightFactor = RPThiefEvolutionCombat.GetNightShroudFactor(m_character);
            if (nightFactor > 0f)
            {
                staminaUse = Mathf.Max(0f, staminaUse - (baseStaminaUse * RPClassConfig.ThiefNightStaminaReduction.Value * nightFactor));
            }
        }

        /// <summary>
        /// Same night-scaled reduction, applied to block stamina.
        /// </summary>
        public override void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            float nightFactor = RPThiefEvolutionCombat.GetNightShroudFactor(m_character);
            if (nightFactor > 0f)
            {
                staminaUse = Mathf.Max(0f, staminaUse - (baseStaminaUse * RPClassConfig.ThiefNightStaminaReduction.Value * nightFactor));
            }
        }

        /// <summary>
        /// The night damage multiplier is applied first, then the backstab multiplier is raised,
        /// and each step has its own guard.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            if (skill == Skills.SkillType.WoodCutting || skill == Skills.SkillType.Pickaxes) return;

            float nightFactor = RPThiefEvolutionCombat.GetNightShroudFactor(m_character);
            if (nightFactor > 0f)
            {
                float dmgBonus = RPClassConfig.ThiefNightDamageBonus.Value * nightFactor;
                if (dmgBonus > 0f)
                {
                    SE_RPClass.ScaleCombatDamageOnly(ref hitData.m_damage, 1f + dmgBonus);
                }
            }

            // Only hits that already carry a backstab multiplier above 1 are boosted. For example,
            // 3 with a bonus of 0.5 becomes 4.5.
            if (hitData.m_backstabBonus > 1f)
            {
                hitData.m_backstabBonus *= (1f + RPClassConfig.ThiefStealthBackstabBonus.Value);
            }
        }
    }

    /// <summary>
    /// Grants a flat move speed bonus and a larger backstab multiplier.
    /// </summary>
    public class SE_RPFalconEye : StatusEffect, IRPPassiveSkillEffect
    {
        public override bool IsDone()
        {
            return false;
        }

        public override string GetIconText()
        {
            return "";
        }

        public override string GetTooltipString()
        {
            return RPClassConfig.BuildFalconEyeTooltip();
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            float bonus = RPClassConfig.HunterFalconMoveSpeedBonus.Value;
            if (bonus <= 0f) return;

            if (character != null && character.IsSwimming())
            {
                speed += (baseSpeed * bonus * 0.5f);
            }
            else
            {
                speed += (baseSpeed * bonus);
            }
        }

        /// <summary>
        /// There is no skill filter here; only hits whose backstab multiplier is already above 1
        /// change.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            if (hitData.m_backstabBonus > 1f)
            {
                hitData.m_backstabBonus *= (1f + RPClassConfig.HunterStealthBackstabBonus.Value);
            }
        }
    }

    /// <summary>
    /// Supplies only the tooltip; it overrides no stat hooks.
    /// </summary>
    public class SE_RPArchmage : StatusEffect, IRPPassiveSkillEffect
    {
        public override bool IsDone()
        {
            return false;
        }

        public override string GetIconText()
        {
            return "";
        }

        public override string GetTooltipString()
        {
            return RPClassConfig.BuildArchmageTooltip();
        }
    }

    /// <summary>
    /// Reduces skill experience gains unless the player has beggar node "a3".
    /// </summary>
    public class SE_RPIneptitude : StatusEffect, IRPPassiveSkillEffect
    {
        public override bool IsDone()
        {
            return false;
        }

        public override string GetIconText()
        {
            return "";
        }

        public override string GetTooltipString()
        {
            return RPClassConfig.BuildIneptitudeTooltip();
        }

        /// <summary>
        /// Subtracts the penalty from each raise, floored at 0.05. A raise of 1 with a penalty of
        /// 0.5 gives 0.5, and with a penalty of 2 it gives 0.05. Non-player characters are always
        /// penalized.
        /// </summary>
        public override void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
        {
            Player p = m_character as Player;
            if (p != null && RPClassEvolutionManager.HasBeggarNode(p, "a3"))
            {
                return;
            }
            value = Mathf.Max(0.05f, value - RPClassConfig.BeggarSkillXPPenalty.Value);
        }
    }
}
