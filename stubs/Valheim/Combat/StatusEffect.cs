// Stand-in for the game's StatusEffect (an effect a character carries for a while): plain, only what src/ calls.
using System;
using UnityEngine;

public partial class StatusEffect : ScriptableObject
{

    public string m_name = "";
    public string m_category = "";
    public Sprite m_icon;
    public string m_tooltip = "";
    public string m_startMessage = "";
    public string m_stopMessage = "";
    public MessageHud.MessageType m_startMessageType = MessageHud.MessageType.TopLeft;
    public MessageHud.MessageType m_stopMessageType = MessageHud.MessageType.TopLeft;
    public float m_cooldown;
    public float m_ttl;
    public EffectList m_startEffects = new EffectList();
    public bool m_hidden;

    [NonSerialized]
    public Character m_character;
    [NonSerialized]
    public float m_time;
    [NonSerialized]
    public int m_level;
    [NonSerialized]
    public float m_skillLevel;
    protected int m_nameHash;

    public StatusEffect Clone()
    {
        return (StatusEffect)MemberwiseClone();
    }

    public int NameHash()
    {
        if (m_nameHash == 0)
        {
            m_nameHash = name.GetStableHashCode();
        }
        return m_nameHash;
    }

    public virtual void Setup(Character character)
    {
        m_character = character;
        if (!string.IsNullOrEmpty(m_startMessage) && character != null)
        {
            character.Message(m_startMessageType, m_startMessage, 0, null);
        }
        TriggerStartEffects();
    }

    public virtual void SetLevel(int itemLevel, float skillLevel)
    {
        m_level = itemLevel;
        m_skillLevel = skillLevel;
    }

    public virtual void TriggerStartEffects()
    {
        if (m_character != null && m_startEffects != null)
        {
            // The created instances are thrown away here, so Stop cannot remove them, whereas the
            // game keeps the instances and removes them when the effect ends.
            m_startEffects.Create(m_character.GetCenterPoint(), m_character.transform.rotation, m_character.transform, 1f);
        }
    }

    public virtual bool IsDone()
    {
        return m_ttl > 0f && m_time > m_ttl;
    }

    public virtual void ResetTime()
    {
        m_time = 0f;
    }

    public float GetRemaningTime()
    {
        return m_ttl - m_time;
    }

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public virtual void Stop()
    {
        if (!string.IsNullOrEmpty(m_stopMessage) && m_character != null)
        {
            m_character.Message(m_stopMessageType, m_stopMessage, 0, null);
        }
    }

    public virtual bool CanAdd(Character character)
    {
        return true;
    }

    public virtual string GetTooltipString()
    {
        return m_tooltip;
    }

    public virtual string GetIconText()
    {
        if (m_ttl > 0f)
        {
            return GetTimeString(m_ttl - m_time, false, false);
        }
        return "";
    }

    public static string GetTimeString(float time, bool sufix = false, bool alwaysShowMinutes = false)
    {
        if (time <= 0f)
        {
            return "";
        }
        int total = Mathf.CeilToInt(time);
        int minutes = total / 60;
        int seconds = total % 60;
        if (minutes > 0 || alwaysShowMinutes)
        {
            return minutes + ":" + seconds.ToString("00");
        }
        return seconds + (sufix ? "s" : "");
    }

    public virtual void OnDamaged(HitData hit, Character attacker)
    {
    }

    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
    }

    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
    }

    public virtual void ModifyArmorMods(ref float armor)
    {
    }

    public virtual void ModifyDamageMods(ref HitData.DamageModifiers modifiers)
    {
    }

    public virtual void ModifyHealthRegen(ref float regenMultiplier)
    {
    }

    public virtual void ModifyStaminaRegen(ref float staminaRegen)
    {
    }

    public virtual void ModifyEitrRegen(ref float eitrRegen)
    {
    }

    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
    {
    }

    public virtual void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifySneakStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifySwimStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
    }

    public virtual void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
    {
    }

    public virtual void ModifyStealth(float baseStealth, ref float stealth)
    {
    }

    public virtual void ModifyNoise(float baseNoise, ref float noise)
    {
    }

    public virtual void ModifyMaxCarryWeight(float baseLimit, ref float limit)
    {
    }
}
