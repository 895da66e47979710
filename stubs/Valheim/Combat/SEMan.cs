// Stand-in for the game's SEMan (a character's status-effect manager): plain, only what src/ calls.
using System.Collections.Generic;
using UnityEngine;

public partial class SEMan
{
    public static readonly int s_statusEffectBurning = "Burning".GetStableHashCode();
    public static readonly int s_statusEffectFrost = "Frost".GetStableHashCode();
    public static readonly int s_statusEffectLightning = "Lightning".GetStableHashCode();
    public static readonly int s_statusEffectPoison = "Poison".GetStableHashCode();
    public static readonly int s_statusEffectSpirit = "Spirit".GetStableHashCode();
    public static readonly int s_statusEffectTared = "Tared".GetStableHashCode();

    protected readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    private readonly List<StatusEffect> m_removeStatusEffects = new List<StatusEffect>();
    private Character m_character;
    /// <summary>
    /// This stub keeps the network view but never reads it, so every add and remove happens right
    /// here on whichever peer calls it. In the game, adding an effect to a character this peer does
    /// not own is sent by RPC to the owner, and the call returns null.
    /// </summary>
    private ZNetView m_nview;

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
        m_nview = nview;
    }

    public List<StatusEffect> GetStatusEffects()
    {
        return m_statusEffects;
    }

    public void GetHUDStatusEffects(List<StatusEffect> effects)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            if (se.m_icon != null)
            {
                effects.Add(se);
            }
        }
    }

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short worldLevel = 0)
    {
        if (nameHash == 0)
        {
            return null;
        }
        StatusEffect existing = GetStatusEffect(nameHash);
        if (existing != null)
        {
            if (resetTime)
            {
                existing.ResetTime();
                existing.SetLevel(itemLevel, skillLevel);
                return existing;
            }
            return null;
        }
        StatusEffect prefab = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        if (prefab == null)
        {
            return null;
        }
        return AddStatusEffect(prefab, false, itemLevel, skillLevel);
    }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short worldLevel = 0)
    {
        if (statusEffect == null)
        {
            return null;
        }
        StatusEffect existing = GetStatusEffect(statusEffect.NameHash());
        if (existing != null)
        {
            if (resetTime)
            {
                existing.ResetTime();
                existing.SetLevel(itemLevel, skillLevel);
            }
            return null;
        }
        if (!statusEffect.CanAdd(m_character))
        {
            return null;
        }
        StatusEffect clone = statusEffect.Clone();
        m_statusEffects.Add(clone);
        clone.Setup(m_character);
        clone.SetLevel(itemLevel, skillLevel);
        return clone;
    }

    public bool RemoveStatusEffect(StatusEffect se, bool quiet = false)
    {
        if (se == null)
        {
            return false;
        }
        return RemoveStatusEffect(se.NameHash(), quiet);
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        if (nameHash == 0)
        {
            return false;
        }
        for (int i = 0; i < m_statusEffects.Count; i++)
        {
            StatusEffect se = m_statusEffects[i];
            if (se.NameHash() == nameHash)
            {
                if (quiet)
                {
                    se.m_stopMessage = "";
                }
                se.Stop();
                m_statusEffects.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    public bool RemoveStatusEffect(int nameHash, bool fade, bool quiet = false)
    {
        return RemoveStatusEffect(nameHash, quiet);
    }

    public void RemoveAllStatusEffects(bool quiet = false)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray())
        {
            RemoveStatusEffect(se, quiet);
        }
    }

    public bool HaveStatusEffect(int nameHash)
    {
        return GetStatusEffect(nameHash) != null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        if (nameHash == 0)
        {
            return null;
        }
        foreach (StatusEffect se in m_statusEffects)
        {
            if (se.NameHash() == nameHash)
            {
                return se;
            }
        }
        return null;
    }

    public void Update(float dt)
    {
        m_removeStatusEffects.Clear();
        foreach (StatusEffect se in m_statusEffects.ToArray())
        {
            se.UpdateStatusEffect(dt);
            if (se.IsDone())
            {
                m_removeStatusEffects.Add(se);
            }
        }
        foreach (StatusEffect se in m_removeStatusEffects)
        {
            se.Stop();
            m_statusEffects.Remove(se);
        }
        m_removeStatusEffects.Clear();
    }

    public void OnDamaged(HitData hit, Character attacker)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray())
        {
            se.OnDamaged(hit, attacker);
        }
    }

    public void ApplyStatusEffectSpeedMods(ref float speed, Vector3 dir)
    {
        float baseSpeed = speed;
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifySpeed(baseSpeed, ref speed, m_character, dir);
        }
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyAttack(skill, ref hitData);
        }
    }

    public void ApplyDamageMods(ref HitData.DamageModifiers mods)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyDamageMods(ref mods);
        }
    }

    public void ModifyArmorMods(ref float armor)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyArmorMods(ref armor);
        }
    }

    public void ModifyHealthRegen(ref float regenMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyHealthRegen(ref regenMultiplier);
        }
    }

    public void ModifyStaminaRegen(ref float staminaMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyStaminaRegen(ref staminaMultiplier);
        }
    }

    public void ModifyEitrRegen(ref float eitrMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyEitrRegen(ref eitrMultiplier);
        }
    }

    public void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyRunStaminaDrain(baseDrain, ref drain, dir);
        }
    }

    public void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyJumpStaminaUsage(baseStaminaUse, ref staminaUse);
        }
    }

    public void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyAttackStaminaUsage(baseStaminaUse, ref staminaUse);
        }
    }

    public void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyBlockStaminaUsage(baseStaminaUse, ref staminaUse);
        }
    }

    public void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyDodgeStaminaUsage(baseStaminaUse, ref staminaUse);
        }
    }

    public void ModifySneakStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifySneakStaminaUsage(baseStaminaUse, ref staminaUse);
        }
    }

    public void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifySkillLevel(skill, ref level);
        }
    }

    public void ModifyRaiseSkill(Skills.SkillType skill, ref float multiplier)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyRaiseSkill(skill, ref multiplier);
        }
    }

    public void ModifyStealth(float baseStealth, ref float stealth)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyStealth(baseStealth, ref stealth);
        }
    }

    public void ModifyNoise(float baseNoise, ref float noise)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyNoise(baseNoise, ref noise);
        }
    }

    public void ModifyMaxCarryWeight(float baseLimit, ref float limit)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyMaxCarryWeight(baseLimit, ref limit);
        }
    }
}
