/*
 * Runs a bleed on one victim as a short series of one-second slash hits, and holds a timed marker
 * for a Sunder state. ApplyBleed sets the victim, the attacker and the damage per tick. Update
 * counts the timer down every frame, and when it runs out it uses up a tick and calls TickBleed,
 * which builds a hit, spawns blood effects and damages the victim. Applying the bleed again resets
 * the count to four instead of stacking. The Sunder component keeps only an expiry time, which
 * callers set and read through IsActive.
 */
using UnityEngine;

namespace PelroNix
{
    /// <summary>
    /// Finite bleed ticks: four direct hits, one per second.
    /// </summary>
    public class WarriorBleedEffectComponent : UnityEngine.MonoBehaviour
    {
        private Character m_victim;
        private Character m_attacker;
        private float m_damagePerTick;
        private int m_ticksRemaining;
        private float m_tickTimer;

        public bool IsBleeding => m_ticksRemaining > 0 && m_victim != null && !m_victim.IsDead();

        public void ApplyBleed(Character victim, Character attacker, float totalBleedDamage)
        {
            m_victim = victim;
            m_attacker = attacker;
            m_ticksRemaining = 4;
            // The total is spread over four ticks with a floor of 0.8. A total of 20 gives 5 per
            // tick, while a total of 2 gives 0.5, which is raised to 0.8, so 3.2 is dealt in all.
            m_damagePerTick = UnityEngine.Mathf.Max(0.8f, totalBleedDamage / 4f);
            // A timer already counting inside the normal range is kept, so a refresh does not push
            // back the next tick; a timer near zero or out of range restarts at one second.
            if (m_tickTimer <= 0.05f || m_tickTimer > 1f)
                m_tickTimer = 1f;
        }

        private void Update()
        {
            // The count is zeroed here so that IsBleeding reads false once the victim is gone or
            // dead.
            if (m_victim == null || m_victim.IsDead() || m_ticksRemaining <= 0)
            {
                m_ticksRemaining = 0;
                return;
            }

            m_tickTimer -= UnityEngine.Time.deltaTime;
            if (m_tickTimer > 0f)
                return;

            // The timer is reset rather than topped up, so leftover time from a long frame is
            // dropped and at most one tick fires per frame.
            m_tickTimer = 1f;
            m_ticksRemaining--;
            TickBleed();
        }

        private void TickBleed()
        {
            if (m_victim == null || m_victim.IsDead())
                return;

            HitData hit = new HitData();
            hit.m_damage.m_slash = m_damagePerTick;
            hit.m_point = m_victim.GetCenterPoint();
            hit.m_dir = UnityEngine.Vector3.up;
            hit.m_skill = Skills.SkillType.None;
            hit.m_ranged = false;
            if (m_attacker != null)
                hit.SetAttacker(m_attacker);

            RPWarriorEvolutionCombat.SpawnBloodBurstVfx(hit.m_point);
            m_victim.Damage(hit);
        }
    }

    public class WarriorValhallaSunderComponent : UnityEngine.MonoBehaviour
    {
        public float ExpireTime;

        /// <summary>
        /// With a default ExpireTime of 0, the component reads as inactive.
        /// </summary>
        public bool IsActive => UnityEngine.Time.time < ExpireTime;
    }
}
