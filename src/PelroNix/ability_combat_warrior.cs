/*
 * Status effects for warrior abilities. Only Battle Horn changes combat numbers: it doubles melee
 * hit damage and cuts armor. The Immortal Rage, Immortal Cooldown and Titan Shell effects add no
 * behavior of their own.
 */
using UnityEngine;

namespace PelroNix
{
    // ------------------------------------------------------------------------
    // Battle Horn — double melee damage, -30% armor
    // ------------------------------------------------------------------------
    public class SE_RPBattleHorn : StatusEffect
    {
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            // Chopping and mining are skipped first, so Battle Horn never doubles tool damage,
            // even if the melee check below would accept those skills.
            if (skill == Skills.SkillType.WoodCutting || skill == Skills.SkillType.Pickaxes)
                return;
            // Non-melee skills, and attacks that SE_RPClass reports as projectiles from this
            // character, pass through unchanged.
            if (!SE_RPClass.IsCombatMeleeSkill(skill) || SE_RPClass.IsProjectileAttack(m_character))
                return;

            // Only the generic, blunt, slash and pierce parts double, so elemental damage stays as
            // it was; for example, 40 slash plus 10 fire becomes 80 slash plus 10 fire.
            hitData.m_damage.m_damage *= 2.0f;
            hitData.m_damage.m_blunt = hitData.m_damage.m_blunt * 2.0f;
            hitData.m_damage.m_slash = hitData.m_damage.m_slash * 2.0f;
            hitData.m_damage.m_pierce = hitData.m_damage.m_pierce * 2.0f;
        }

        /// <summary>
        /// Armor is scaled rather than reduced by a flat amount, so 50 armor becomes 35.
        /// </summary>
        public override void ModifyArmorMods(ref float armor) => armor *= 0.70f; // -30% armor
    }

    // ------------------------------------------------------------------------
    // Immortal
    // ------------------------------------------------------------------------
    public class SE_RPImmortalRage : StatusEffect
    {
    }

    public class SE_RPImmortalCooldown : StatusEffect
    {
    }

    // ------------------------------------------------------------------------
    // Titan Shell
    // ------------------------------------------------------------------------
    public class SE_RPTitanShell : StatusEffect
    {
    }
}
