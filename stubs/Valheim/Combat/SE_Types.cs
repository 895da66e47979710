// Stand-ins for the game's StatusEffect kinds that src/ names: SE_Stats (stat modifiers), SE_Burning, SE_Poison: plain.
using System.Collections.Generic;
using UnityEngine;

public partial class SE_Stats : StatusEffect
{
    public float m_tickInterval;
    public float m_healthPerTickMinHealthPercentage;
    public float m_healthPerTick;
    public float m_healthOverTime;
    public float m_healthOverTimeDuration;
    public float m_staminaOverTime;
    public float m_staminaOverTimeDuration;
    public float m_eitrOverTime;
    public float m_eitrOverTimeDuration;
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;
    public float m_armorAdd;
    public float m_armorMultiplier = 1f;
    public Skills.SkillType m_raiseSkill;
    public float m_raiseSkillModifier;
    public Skills.SkillType m_skillLevel;
    public float m_skillLevelModifier;
    public Skills.SkillType m_skillLevel2;
    public float m_skillLevelModifier2;
    public List<HitData.DamageModPair> m_mods = new List<HitData.DamageModPair>();
    public Skills.SkillType m_modifyAttackSkill;
    public float m_damageModifier = 1f;
    public HitData.DamageTypes m_percentigeDamageModifiers;
    public float m_noiseModifier;
    public float m_stealthModifier;
    public float m_addMaxCarryWeight;
    public float m_speedModifier;
    public float m_swimSpeedModifier;
    public float m_runStaminaDrainModifier;
    public float m_jumpStaminaUseModifier;
    public float m_attackStaminaUseModifier;
    public float m_blockStaminaUseModifier;
    public float m_dodgeStaminaUseModifier;
    public float m_swimStaminaUseModifier;
    public float m_homeItemStaminaUseModifier;
    public float m_sneakStaminaUseModifier;

    private float m_tickTimer;

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (m_character == null)
        {
            return;
        }
        if (m_healthOverTime != 0f && m_healthOverTimeDuration > 0f)
        {
            float perSecond = m_healthOverTime / m_healthOverTimeDuration;
            if (m_time <= m_healthOverTimeDuration)
            {
                if (perSecond > 0f)
                {
                    m_character.Heal(perSecond * dt, false);
                }
                else
                {
                    m_character.UseHealth(-perSecond * dt);
                }
            }
        }
        if (m_tickInterval > 0f && m_healthPerTick != 0f)
        {
            m_tickTimer += dt;
            if (m_tickTimer >= m_tickInterval)
            {
                m_tickTimer = 0f;
                if (m_healthPerTick > 0f)
                {
                    m_character.Heal(m_healthPerTick, true);
                }
                else if (m_character.GetHealthPercentage() >= m_healthPerTickMinHealthPercentage)
                {
                    HitData hit = new HitData();
                    hit.m_damage.m_damage = -m_healthPerTick;
                    hit.m_point = m_character.GetTopPoint();
                    m_character.Damage(hit);
                }
            }
        }
        if (m_staminaOverTime != 0f && m_staminaOverTimeDuration > 0f && m_time <= m_staminaOverTimeDuration)
        {
            m_character.AddStamina(m_staminaOverTime / m_staminaOverTimeDuration * dt);
        }
        if (m_eitrOverTime != 0f && m_eitrOverTimeDuration > 0f && m_time <= m_eitrOverTimeDuration)
        {
            m_character.AddEitr(m_eitrOverTime / m_eitrOverTimeDuration * dt);
        }
    }

    public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
        // Unlike the game, which uses m_swimSpeedModifier instead while the character swims, this
        // stub ignores character and dir and always applies m_speedModifier.
        speed += baseSpeed * m_speedModifier;
    }

    public override void ModifyHealthRegen(ref float regenMultiplier)
    {
        regenMultiplier *= m_healthRegenMultiplier;
    }

    public override void ModifyStaminaRegen(ref float staminaRegen)
    {
        staminaRegen *= m_staminaRegenMultiplier;
    }

    public override void ModifyEitrRegen(ref float eitrRegen)
    {
        eitrRegen *= m_eitrRegenMultiplier;
    }

    public override void ModifyArmorMods(ref float armor)
    {
        armor = (armor + m_armorAdd) * m_armorMultiplier;
    }

    public override void ModifyDamageMods(ref HitData.DamageModifiers modifiers)
    {
        modifiers.Apply(m_mods);
    }

    public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        if (m_modifyAttackSkill == Skills.SkillType.None || (skill != m_modifyAttackSkill && m_modifyAttackSkill != Skills.SkillType.All))
        {
            return;
        }
        hitData.m_damage.Modify(m_damageModifier);
        hitData.m_damage.Modify(m_percentigeDamageModifiers);
    }

    public override void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
        if (m_skillLevel != Skills.SkillType.None && (m_skillLevel == skill || m_skillLevel == Skills.SkillType.All))
        {
            level += m_skillLevelModifier;
        }
        if (m_skillLevel2 != Skills.SkillType.None && (m_skillLevel2 == skill || m_skillLevel2 == Skills.SkillType.All))
        {
            level += m_skillLevelModifier2;
        }
    }

    public override void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
    {
        if (m_raiseSkill != Skills.SkillType.None && (m_raiseSkill == skill || m_raiseSkill == Skills.SkillType.All))
        {
            value += m_raiseSkillModifier;
        }
    }

    public override void ModifyNoise(float baseNoise, ref float noise)
    {
        noise += baseNoise * m_noiseModifier;
    }

    public override void ModifyStealth(float baseStealth, ref float stealth)
    {
        stealth += baseStealth * m_stealthModifier;
    }

    public override void ModifyMaxCarryWeight(float baseLimit, ref float limit)
    {
        limit += m_addMaxCarryWeight;
    }

    public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
    {
        drain += baseDrain * m_runStaminaDrainModifier;
    }

    public override void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse += baseStaminaUse * m_jumpStaminaUseModifier;
    }

    public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse += baseStaminaUse * m_attackStaminaUseModifier;
    }

    public override void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse += baseStaminaUse * m_blockStaminaUseModifier;
    }

    public override void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse += baseStaminaUse * m_dodgeStaminaUseModifier;
    }

    public override void ModifySwimStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse += baseStaminaUse * m_swimStaminaUseModifier;
    }

    public override void ModifySneakStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse += baseStaminaUse * m_sneakStaminaUseModifier;
    }
}

// Damage over time: the stored damage is dealt in even ticks until the effect runs out.
public partial class SE_Burning : StatusEffect
{
    public float m_damageInterval = 1f;
    private float m_timer;
    private float m_totalDamage;
    private HitData.DamageTypes m_damage;

    public bool AddFireDamage(float damage)
    {
        // This stub keeps the larger of the old and new totals and always returns true, whereas
        // the game adds new fire damage to what is left and can refuse a very small amount.
        m_totalDamage = Mathf.Max(m_totalDamage, damage);
        m_damage.m_fire = m_totalDamage / Mathf.Max(1f, m_ttl / m_damageInterval);
        return true;
    }

    public bool AddSpiritDamage(float damage)
    {
        m_totalDamage = Mathf.Max(m_totalDamage, damage);
        m_damage.m_spirit = m_totalDamage / Mathf.Max(1f, m_ttl / m_damageInterval);
        return true;
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        m_timer += dt;
        // This stub tracks no damage left, so the same per-tick damage repeats every interval for
        // as long as the effect lasts.
        if (m_timer >= m_damageInterval && m_character != null)
        {
            m_timer = 0f;
            HitData hit = new HitData();
            hit.m_point = m_character.GetCenterPoint();
            hit.m_damage = m_damage.Clone();
            hit.m_hitType = HitData.HitType.Burning;
            m_character.Damage(hit);
        }
    }
}

public partial class SE_Poison : StatusEffect
{
    public float m_damageInterval = 1f;
    private float m_timer;
    private float m_damageLeft;
    private float m_damagePerHit;

    public void AddDamage(float damage)
    {
        if (damage >= m_damageLeft)
        {
            m_damageLeft = damage;
            float hits = Mathf.Max(1f, m_ttl / m_damageInterval);
            m_damagePerHit = m_damageLeft / hits;
        }
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        m_timer += dt;
        if (m_timer >= m_damageInterval && m_damageLeft > 0f && m_character != null)
        {
            m_timer = 0f;
            float amount = Mathf.Min(m_damagePerHit, m_damageLeft);
            m_damageLeft -= amount;
            HitData hit = new HitData();
            hit.m_point = m_character.GetCenterPoint();
            hit.m_damage.m_damage = amount;
            hit.m_hitType = HitData.HitType.Poisoned;
            m_character.Damage(hit);
        }
    }
}
