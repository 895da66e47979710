/*
 * Two sorcerer status effects. The arcane shield raises damage for magic or staff attacks by 1.35
 * once the player holds sorcerer node "relic2", and never for woodcutting or pickaxe hits. The
 * coven ward adds a flat 25 armor.
 */
using UnityEngine;

namespace PelroNix
{
    public class SE_RPArcaneShield : StatusEffect
    {
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            // Tool skills return early, so chopping and mining are never scaled.
            if (skill == Skills.SkillType.WoodCutting || skill == Skills.SkillType.Pickaxes)
                return;

            Player p = m_character as Player;
            if (p != null && RPClassEvolutionManager.HasSorcererNode(p, "relic2"))
            {
                var weapon = RPClassEvolutionManager.GetEquippedRightWeapon(p);
                // Scales through ScaleCombatDamageOnly by a factor of 1.35, so 100 damage in a
                // scaled part becomes 135.
                if (RPSorcererEvolutionCombat.IsMagicOrStaffAttack(weapon, skill))
                    SE_RPClass.ScaleCombatDamageOnly(ref hitData.m_damage, 1.35f);
            }
        }
    }

    public class SE_RPCovenWard : StatusEffect
    {
        public override void ModifyArmorMods(ref float armor)
        {
            // A flat +25 on each call, whatever the base armor: 40 becomes 65.
            armor += 25f;
        }
    }
}
