// Stand-in for the game's HitData (damage packet), its damage types and modifiers: plain, only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class HitData
{
    [Flags]
    public enum DamageType
    {
        Blunt = 1,
        Slash = 2,
        Pierce = 4,
        Chop = 8,
        Pickaxe = 16,
        Fire = 32,
        Frost = 64,
        Lightning = 128,
        Poison = 256,
        Spirit = 512
    }

    public enum DamageModifier
    {
        Normal,
        Resistant,
        Weak,
        Immune,
        Ignore,
        VeryResistant,
        VeryWeak,
        SlightlyResistant,
        SlightlyWeak
    }

    public enum HitType
    {
        Undefined,
        EnemyHit,
        PlayerHit,
        Burning = 5,
        Freezing,
        Poisoned,
        Water
    }

    [Serializable]
    public partial struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    [Serializable]
    public partial struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        public DamageTypes Clone()
        {
            return (DamageTypes)MemberwiseClone();
        }

        public bool HaveDamage()
        {
            return m_damage > 0f || m_blunt > 0f || m_slash > 0f || m_pierce > 0f || m_chop > 0f || m_pickaxe > 0f
                || m_fire > 0f || m_frost > 0f || m_lightning > 0f || m_poison > 0f || m_spirit > 0f;
        }

        public float GetTotalPhysicalDamage()
        {
            return m_blunt + m_slash + m_pierce;
        }

        public float GetTotalElementalDamage()
        {
            return m_fire + m_frost + m_lightning;
        }

        public float GetTotalDamage()
        {
            return m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        }

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
            m_chop *= multiplier;
            m_pickaxe *= multiplier;
            m_fire *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
            m_poison *= multiplier;
            m_spirit *= multiplier;
        }

        public void Modify(DamageTypes multipliers)
        {
            m_damage *= 1f + multipliers.m_damage;
            m_blunt *= 1f + multipliers.m_blunt;
            m_slash *= 1f + multipliers.m_slash;
            m_pierce *= 1f + multipliers.m_pierce;
            m_chop *= 1f + multipliers.m_chop;
            m_pickaxe *= 1f + multipliers.m_pickaxe;
            m_fire *= 1f + multipliers.m_fire;
            m_frost *= 1f + multipliers.m_frost;
            m_lightning *= 1f + multipliers.m_lightning;
            m_poison *= 1f + multipliers.m_poison;
            m_spirit *= 1f + multipliers.m_spirit;
        }

        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier;
            m_blunt += other.m_blunt * multiplier;
            m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier;
            m_chop += other.m_chop * multiplier;
            m_pickaxe += other.m_pickaxe * multiplier;
            m_fire += other.m_fire * multiplier;
            m_frost += other.m_frost * multiplier;
            m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier;
            m_spirit += other.m_spirit * multiplier;
        }

        // Spreads an increase over the damage types already present, in proportion to each.
        public void IncreaseEqually(float totalDamageIncrease, bool seperateUtilityDamage = false)
        {
            float total = GetTotalDamage();
            if (total <= 0f)
            {
                return;
            }
            Modify(1f + totalDamageIncrease / total);
        }

        public float GetDamage(DamageType type)
        {
            switch (type)
            {
                case DamageType.Blunt: return m_blunt;
                case DamageType.Slash: return m_slash;
                case DamageType.Pierce: return m_pierce;
                case DamageType.Chop: return m_chop;
                case DamageType.Pickaxe: return m_pickaxe;
                case DamageType.Fire: return m_fire;
                case DamageType.Frost: return m_frost;
                case DamageType.Lightning: return m_lightning;
                case DamageType.Poison: return m_poison;
                case DamageType.Spirit: return m_spirit;
                default: return 0f;
            }
        }

        // Plain armor rule: each damage type is cut by the share that armor takes of the total.
        public void ApplyArmor(float ac)
        {
            if (ac <= 0f)
            {
                return;
            }
            float total = GetTotalPhysicalDamage() + GetTotalElementalDamage() + m_damage;
            if (total <= 0f)
            {
                return;
            }
            float reduced = ApplyArmor(total, ac);
            Modify(reduced / total);
        }

        /// <summary>
        /// Not the game's curve, which gives dmg − ac when ac is under half of dmg and otherwise
        /// scales dmg down by dmg / (4·ac). For dmg 100 and ac 20, the game gives 80 and this stub
        /// gives 100·100/120 ≈ 83.3.
        /// </summary>
        public static float ApplyArmor(float dmg, float ac)
        {
            float result = dmg * dmg / (dmg + ac);
            return Mathf.Max(0f, result);
        }

        public void ApplyModifier(DamageModifiers mods)
        {
            m_blunt = ApplyModifier(m_blunt, mods.m_blunt);
            m_slash = ApplyModifier(m_slash, mods.m_slash);
            m_pierce = ApplyModifier(m_pierce, mods.m_pierce);
            m_chop = ApplyModifier(m_chop, mods.m_chop);
            m_pickaxe = ApplyModifier(m_pickaxe, mods.m_pickaxe);
            m_fire = ApplyModifier(m_fire, mods.m_fire);
            m_frost = ApplyModifier(m_frost, mods.m_frost);
            m_lightning = ApplyModifier(m_lightning, mods.m_lightning);
            m_poison = ApplyModifier(m_poison, mods.m_poison);
            m_spirit = ApplyModifier(m_spirit, mods.m_spirit);
        }

        public static float ApplyModifier(float dmg, DamageModifier mod)
        {
            return dmg * DamageModifiers.GetFactor(mod);
        }

        public override string ToString()
        {
            return "total " + GetTotalDamage();
        }
    }

    [Serializable]
    public partial struct DamageModifiers
    {
        public DamageModifier m_blunt;
        public DamageModifier m_slash;
        public DamageModifier m_pierce;
        public DamageModifier m_chop;
        public DamageModifier m_pickaxe;
        public DamageModifier m_fire;
        public DamageModifier m_frost;
        public DamageModifier m_lightning;
        public DamageModifier m_poison;
        public DamageModifier m_spirit;

        public DamageModifiers Clone()
        {
            return (DamageModifiers)MemberwiseClone();
        }

        public static float GetFactor(DamageModifier mod)
        {
            switch (mod)
            {
                case DamageModifier.Resistant: return 0.5f;
                case DamageModifier.VeryResistant: return 0.25f;
                case DamageModifier.SlightlyResistant: return 0.75f;
                case DamageModifier.Weak: return 1.5f;
                case DamageModifier.VeryWeak: return 2f;
                case DamageModifier.SlightlyWeak: return 1.25f;
                case DamageModifier.Immune:
                case DamageModifier.Ignore:
                    return 0f;
                default: return 1f;
            }
        }

        public void SetModifier(DamageType type, DamageModifier mod)
        {
            switch (type)
            {
                case DamageType.Blunt: m_blunt = mod; break;
                case DamageType.Slash: m_slash = mod; break;
                case DamageType.Pierce: m_pierce = mod; break;
                case DamageType.Chop: m_chop = mod; break;
                case DamageType.Pickaxe: m_pickaxe = mod; break;
                case DamageType.Fire: m_fire = mod; break;
                case DamageType.Frost: m_frost = mod; break;
                case DamageType.Lightning: m_lightning = mod; break;
                case DamageType.Poison: m_poison = mod; break;
                case DamageType.Spirit: m_spirit = mod; break;
            }
        }

        /// <summary>
        /// A later pair always overwrites an earlier one for the same type, whereas the game's
        /// Apply keeps whichever modifier ranks better. Example: Resistant then Weak for Blunt ends
        /// as Weak here.
        /// </summary>
        public void Apply(List<DamageModPair> modifiers)
        {
            if (modifiers == null)
            {
                return;
            }
            foreach (DamageModPair pair in modifiers)
            {
                foreach (DamageType t in new[] { DamageType.Blunt, DamageType.Slash, DamageType.Pierce, DamageType.Chop, DamageType.Pickaxe, DamageType.Fire, DamageType.Frost, DamageType.Lightning, DamageType.Poison, DamageType.Spirit })
                {
                    if ((pair.m_type & t) != 0)
                    {
                        SetModifier(t, pair.m_modifier);
                    }
                }
            }
        }
    }

    public DamageTypes m_damage;
    public bool m_dodgeable;
    public bool m_blockable;
    public bool m_ranged;
    public bool m_ignorePVP;
    public short m_toolTier;
    public float m_pushForce;
    public float m_backstabBonus = 1f;
    public float m_staggerMultiplier = 1f;
    public Vector3 m_point = Vector3.zero;
    public Vector3 m_dir = Vector3.zero;
    public int m_statusEffectHash;
    public ZDOID m_attacker;
    public Skills.SkillType m_skill;
    public float m_skillLevel;
    public float m_skillRaiseAmount = 1f;
    public byte m_itemWorldLevel;
    public float m_healthReturn;
    public HitType m_hitType;
    public Collider m_hitCollider;

    private Character m_attackerCharacter;

    public HitData()
    {
    }

    public HitData Clone()
    {
        HitData copy = (HitData)MemberwiseClone();
        copy.m_damage = m_damage.Clone();
        return copy;
    }

    public float GetTotalDamage()
    {
        return m_damage.GetTotalDamage();
    }

    public void ApplyArmor(float ac)
    {
        m_damage.ApplyArmor(ac);
    }

    public void ApplyModifier(float multiplier)
    {
        m_damage.Modify(multiplier);
    }

    public void ApplyResistance(DamageModifiers modifiers, out DamageModifier significantModifier)
    {
        significantModifier = DamageModifier.Normal;
        float before = m_damage.GetTotalDamage();
        m_damage.ApplyModifier(modifiers);
        float after = m_damage.GetTotalDamage();
        if (after <= 0f && before > 0f)
        {
            significantModifier = DamageModifier.Immune;
        }
        else if (after < before)
        {
            significantModifier = DamageModifier.Resistant;
        }
        else if (after > before)
        {
            significantModifier = DamageModifier.Weak;
        }
    }

    /// <summary>
    /// Drops the attacker's object id by setting m_attacker to None, whereas the game stores the
    /// attacker's ZDOID. So GetAttacker here only returns a Character passed to SetAttacker, never
    /// one found from m_attacker.
    /// </summary>
    public void SetAttacker(Character attacker)
    {
        m_attackerCharacter = attacker;
        m_attacker = ZDOID.None;
    }

    public Character GetAttacker()
    {
        if (m_attackerCharacter == null)
        {
            return null;
        }
        return m_attackerCharacter;
    }

    public override string ToString()
    {
        return "Hit " + m_damage.GetTotalDamage() + " (" + m_hitType + ")";
    }
}
