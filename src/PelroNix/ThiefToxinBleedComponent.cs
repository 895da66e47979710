/*
 * Holds two separate damage-over-time effects from a player attacker, a poison-like neurotoxin and
 * a slash bleed, and deals them once per second from Update. ApplyNeurotoxin and
 * ApplySurgicalBleed set the tick count and per-tick damage. Update counts down each effect's own
 * timer and calls its tick method, which builds a HitData and damages the victim. Both effects
 * share the victim and attacker fields, so either Apply call replaces them for both. If the victim
 * is gone or dead, both counts are cleared.
 */
using UnityEngine;

namespace PelroNix;

public class ThiefToxinBleedComponent : MonoBehaviour
{
	private Character m_victim;

	private Player m_attacker;

	private float m_toxinDmgPerTick;

	private int m_toxinTicksLeft;

	private float m_toxinTimer;

	private bool m_pierceUndeadImmunity;

	private float m_bleedDmgPerTick;

	private int m_bleedTicksLeft;

	private float m_bleedTimer;

	public bool Pickpocketed;

	public bool IsNeurotoxinActive
	{
		get
		{
			if (m_toxinTicksLeft > 0 && m_victim != null)
			{
				return !m_victim.IsDead();
			}
			return false;
		}
	}

	public bool IsSurgicalBleeding
	{
		get
		{
			if (m_bleedTicksLeft > 0 && m_victim != null)
			{
				return !m_victim.IsDead();
			}
			return false;
		}
	}

	/// <summary>
	/// Sums the ticks not yet dealt, e.g. 3 toxin ticks at 2 plus 2 bleed ticks at 1.5 gives 9.
	/// </summary>
	public float GetRemainingStoredDamage()
	{
		float total = 0f;
		if (m_toxinTicksLeft > 0)
		{
			total += (float)m_toxinTicksLeft * m_toxinDmgPerTick;
		}
		if (m_bleedTicksLeft > 0)
		{
			total += (float)m_bleedTicksLeft * m_bleedDmgPerTick;
		}
		return total;
	}

	public void ApplyNeurotoxin(Character victim, Player attacker, float totalPoisonDmg, bool pierceUndead)
	{
		m_victim = victim;
		m_attacker = attacker;
		m_pierceUndeadImmunity = pierceUndead;
		m_toxinTicksLeft = 5;
		// Splits the total over five ticks with a floor of 0.8: a total of 10 gives 2 per tick,
		// while a total of 2 still gives 0.8 per tick, 4 in all.
		m_toxinDmgPerTick = Mathf.Max(0.8f, totalPoisonDmg / 5f);
		// Reapplying refreshes the count but keeps a running timer, so the next tick stays on
		// schedule. A timer near zero or above a second restarts at a full second.
		if (m_toxinTimer <= 0.05f || m_toxinTimer > 1f)
		{
			m_toxinTimer = 1f;
		}
	}

	public void ApplySurgicalBleed(Character victim, Player attacker, float totalBleedDmg)
	{
		m_victim = victim;
		m_attacker = attacker;
		m_bleedTicksLeft = 4;
		// Four ticks with a floor of 0.6, e.g. a total of 2 gives 0.6 per tick.
		m_bleedDmgPerTick = Mathf.Max(0.6f, totalBleedDmg / 4f);
		if (m_bleedTimer <= 0.05f || m_bleedTimer > 1f)
		{
			m_bleedTimer = 1f;
		}
	}

	private void Update()
	{
		// Zeroing both counts makes the stored damage read 0 and stops further ticks.
		if (m_victim == null || m_victim.IsDead())
		{
			m_toxinTicksLeft = 0;
			m_bleedTicksLeft = 0;
			return;
		}
		float dt = Time.deltaTime;
		if (m_toxinTicksLeft > 0)
		{
			m_toxinTimer -= dt;
			// At most one tick per frame, and the timer is reset to 1 instead of carrying over the
			// extra time.
			if (m_toxinTimer <= 0f)
			{
				m_toxinTimer = 1f;
				m_toxinTicksLeft--;
				TickNeurotoxin();
			}
		}
		if (m_bleedTicksLeft > 0)
		{
			m_bleedTimer -= dt;
			if (m_bleedTimer <= 0f)
			{
				m_bleedTimer = 1f;
				m_bleedTicksLeft--;
				TickSurgicalBleed();
			}
		}
	}

	private void TickNeurotoxin()
	{
		if (!(m_victim == null) && !m_victim.IsDead())
		{
			HitData hit = new HitData();
			HitData.DamageModifiers mods = m_victim.GetDamageModifiers();
			// With the pierce flag, a poison-immune, ignoring or very resistant victim takes 60%
			// as generic damage, e.g. 2 per tick becomes 1.2.
			if (m_pierceUndeadImmunity && (mods.m_poison == HitData.DamageModifier.Immune || mods.m_poison == HitData.DamageModifier.Ignore))
			{
				hit.m_damage.m_damage = m_toxinDmgPerTick * 0.6f;
			}
			else if (m_pierceUndeadImmunity && mods.m_poison == HitData.DamageModifier.VeryResistant)
			{
				hit.m_damage.m_damage = m_toxinDmgPerTick * 0.6f;
			}
			else
			{
				hit.m_damage.m_poison = m_toxinDmgPerTick;
			}
			hit.m_point = m_victim.GetCenterPoint();
			hit.m_dir = Vector3.up;
			hit.m_skill = Skills.SkillType.None;
			hit.m_ranged = false;
			if (m_attacker != null)
			{
				hit.SetAttacker(m_attacker);
			}
			RPThiefEvolutionCombat.SpawnVenomSparkVfx(hit.m_point);
			m_victim.Damage(hit);
		}
	}

	private void TickSurgicalBleed()
	{
		if (!(m_victim == null) && !m_victim.IsDead())
		{
			HitData hit = new HitData();
			// Bleed is dealt as slash damage at the full per-tick amount.
			hit.m_damage.m_slash = m_bleedDmgPerTick;
			hit.m_point = m_victim.GetCenterPoint();
			hit.m_dir = Vector3.up;
			hit.m_skill = Skills.SkillType.None;
			hit.m_ranged = false;
			if (m_attacker != null)
			{
				hit.SetAttacker(m_attacker);
			}
			RPWarriorEvolutionCombat.SpawnBloodBurstVfx(hit.m_point);
			m_victim.Damage(hit);
		}
	}
}
