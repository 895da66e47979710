// Stand-in for the game's Skills (a character's skill levels): plain, only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Skills : MonoBehaviour
{
    /// <summary>
    /// Only some of the game's skill types are listed here; others, such as Swim, are absent.
    /// </summary>
    public enum SkillType
    {
        None = 0,
        Swords = 1,
        Knives = 2,
        Clubs = 3,
        Polearms = 4,
        Spears = 5,
        Blocking = 6,
        Axes = 7,
        Bows = 8,
        ElementalMagic = 9,
        BloodMagic = 10,
        Unarmed = 11,
        Pickaxes = 12,
        WoodCutting = 13,
        Crossbows = 14,
        Jump = 100,
        Sneak = 101,
        Run = 102,
        Crafting = 107,
        All = 999
    }

    [Serializable]
    public partial class Skill
    {
        public SkillType m_type;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillType type)
        {
            m_type = type;
        }
    }

    public float m_DeathLowerFactor = 0.25f;
    public Player m_player;
    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public virtual void Awake()
    {
        m_player = GetComponent<Player>();
    }

    public Skill GetSkill(SkillType skillType)
    {
        Skill skill;
        if (!m_skillData.TryGetValue(skillType, out skill))
        {
            skill = new Skill(skillType);
            m_skillData[skillType] = skill;
        }
        return skill;
    }

    public float GetSkillLevel(SkillType skillType)
    {
        if (skillType == SkillType.None)
        {
            return 0f;
        }
        float level = GetSkill(skillType).m_level;
        if (m_player != null)
        {
            m_player.GetSEMan().ModifySkillLevel(skillType, ref level);
        }
        return level;
    }

    public float GetSkillFactor(SkillType skillType)
    {
        return Mathf.Clamp01(GetSkillLevel(skillType) / 100f);
    }

    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (skillType == SkillType.None)
        {
            return;
        }
        if (m_player != null)
        {
            m_player.GetSEMan().ModifyRaiseSkill(skillType, ref factor);
        }
        Skill skill = GetSkill(skillType);
        skill.m_accumulator += factor;
        while (skill.m_level < 100f && skill.m_accumulator >= GetNextLevelRequirement(skill.m_level))
        {
            skill.m_accumulator -= GetNextLevelRequirement(skill.m_level);
            skill.m_level += 1f;
        }
    }

    private static float GetNextLevelRequirement(float level)
    {
        return Mathf.Pow(Mathf.Floor(level + 1f), 1.5f) * 0.5f + 0.5f;
    }

    public void OnDeath()
    {
        foreach (Skill skill in m_skillData.Values)
        {
            skill.m_level -= skill.m_level * m_DeathLowerFactor;
            skill.m_accumulator = 0f;
        }
    }
}
