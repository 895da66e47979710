/*
 * Status effect that multiplies an attack's combat damage by 1.5, only for melee combat skills
 * other than woodcutting and pickaxes, and not for projectile attacks.
 */
namespace PelroNix;

public class SE_RPShadowStep : StatusEffect
{
	public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
	{
		if (skill == Skills.SkillType.WoodCutting || skill == Skills.SkillType.Pickaxes || !SE_RPClass.IsCombatMeleeSkill(skill) || SE_RPClass.IsProjectileAttack(m_character))
		{
			return;
		}
		SE_RPClass.ScaleCombatDamageOnly(ref hitData.m_damage, 1.5f);
	}
}
