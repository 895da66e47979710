/*
 * Gives a hunter class its combat effects. A dead-eye status raises ranged and thrown damage and
 * slows its player unless that player has the "relic2" hunter node. A fury status speeds movement
 * and lowers dodge stamina cost. HunterProjectileComponent holds per-shot data. A snare zone arms
 * briefly, watches for an enemy nearby, then damages and slows every enemy around it (bleeding
 * them if enabled) and destroys itself. The snare sets its slows through
 * HunterEnemySlowComponent.ApplySlow, so overlapping slows merge and do not stack.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using System.Collections.Generic;
using UnityEngine;
using PelmeTec;

namespace PelroNix
{
    public class SE_RPDeadEye : StatusEffect
    {
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            // Tool skills return first, so chopping and mining are never empowered, even with a
            // bow-like scaling check below.
            if (skill == Skills.SkillType.WoodCutting || skill == Skills.SkillType.Pickaxes) return;
            // Spears count only when this effect's character is making a projectile attack, so
            // spear melee keeps normal damage.
            bool isProj = skill == Skills.SkillType.Spears && PelroNix.SE_RPClass.IsProjectileAttack(this.m_character);
            if (PelroNix.SE_RPClass.IsRangedSkill(skill) || isProj)
            {
                PelroNix.SE_RPClass.ScaleCombatDamageOnly(ref hitData.m_damage, 1.45f); // Empower ranged and thrown damage
            }
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            Player owner = character as Player;
            // Non-players and hunters with the "relic2" node keep full speed; only other players
            // pay the penalty.
            if (owner != null && !RPClassEvolutionManager.HasHunterNode(owner, "relic2"))
            {
                // Swimming applies only a -10% speed penalty, otherwise -20%.
                if (character.IsSwimming())
                {
                    // Mathf.Max keeps speed at zero or above, e.g. base 5 with speed 0.3 gives 0
                    // rather than -0.2.
                    speed = Mathf.Max(0, speed - (baseSpeed * 0.10f)); // Swimming: 0.10f penalty
                }
                else
                {
                    speed = Mathf.Max(0, speed - (baseSpeed * 0.20f)); // Standard: 0.20f penalty
                }
            }
        }
    }

    public class SE_RPWildHuntFury : StatusEffect
    {
        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            // A null character falls through to the standard 20% bonus.
            if (character != null && character.IsSwimming())
            {
                speed += baseSpeed * 0.10f; // Swimming: 0.10f bonus
            }
            else
            {
                speed += baseSpeed * 0.20f; // Standard: 0.20f bonus
            }
        }

        public override void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            // A quarter of the base dodge cost is removed, e.g. base 10 and current 10 give 7.5,
            // never below zero.
            staminaUse = Mathf.Max(0, staminaUse - (baseStaminaUse * 0.25f));
        }
    }

    public class HunterProjectileComponent : MonoBehaviour
    {
        public Player Owner;
        /// <summary>
        /// Instance ids a piercing shot has struck, so it can skip targets it already hit.
        /// </summary>
        public readonly HashSet<int> AlreadyHitIds = new HashSet<int>();
        public int RemainingPierces = 0;
        public Vector3 LaunchPos;
        public bool IsEmpoweredComboShot = false;
        public bool TriggerCelestialVolley = false;
        public bool AutoReturnSpear = false;
        public bool TriggerWildHuntLightning = false;
        public float BaseWeaponDamage = 0f;
    }

    public class HunterEnemySlowComponent : MonoBehaviour
    {
        public float SpeedMultiplier = 1f;
        public float ExpireTime = 0f;
        /// <summary>
        /// A slow counts only until ExpireTime and only if the multiplier is really below normal
        /// speed.
        /// </summary>
        public bool IsActive => Time.time < ExpireTime && SpeedMultiplier < 0.99f;
        public void ApplySlow(float speedMult, float duration)
        {
            float m = Mathf.Clamp(speedMult, 0f, 1f);
            // While active, only an equal or stronger (lower) multiplier replaces the current one:
            // 0.65 then 0 gives 0, but 0 then 0.65 keeps 0. Once expired, any value overwrites.
            if (!IsActive || m <= SpeedMultiplier) SpeedMultiplier = m;
            float end = Time.time + duration;
            // Duration only extends: a 3 s slow with 5 s still left keeps the later end time.
            if (end > ExpireTime) ExpireTime = end;
        }
    }

    public class HunterSnareTrapZone : MonoBehaviour
    {
        public Player Owner;
        public bool InflictBleed;
        public float TrapDamage = 20f;
        private float m_expireTime;
        private float m_armTime;
        private bool m_triggered;

        public void Init(Player owner, float damage, bool inflictBleed)
        {
            Owner = owner;
            // Damage is floored at 6, so a passed 2 becomes 6.
            TrapDamage = Mathf.Max(6f, damage);
            InflictBleed = inflictBleed;
            // The 0.15 s arming delay and 10 s lifetime both count from Init; before Init both are
            // zero, so the trap is destroyed on its first Update.
            m_armTime = Time.time + 0.15f;
            m_expireTime = Time.time + 10f;
        }

        private void Update()
        {
            // Triggered traps are also removed here if the Destroy in TriggerSnare has not yet
            // run.
            if (m_triggered || Time.time >= m_expireTime)
            {
                Destroy(gameObject);
                return;
            }
            // Traps without an owner never fire, since hostility is judged against the owner.
            if (Time.time < m_armTime || Owner == null) return;
            List<Character> chars = Character.GetAllCharacters();
            for (int i = 0; i < chars.Count; i++)
            {
                Character c = chars[i];
                if (c == null || c == Owner || c.IsDead() || c.IsPlayer()) continue;
                if (!BaseAI.IsEnemy(Owner, c)) continue;
                // The first hostile non-player within 2.6 m sets off the trap. The return stops
                // any further check that frame.
                if (Vector3.Distance(transform.position, c.transform.position) <= 2.6f)
                {
                    TriggerSnare(c);
                    return;
                }
            }
        }

        private void TriggerSnare(Character primaryTarget)
        {
            // Set before anything else, so a later Update cannot fire the trap again.
            m_triggered = true;
            Vector3 pos = transform.position;
            RPHunterEvolutionCombat.SpawnEmeraldBurstVfx(pos + Vector3.up * 0.35f, 7.5f, 36);
            RPHunterEvolutionCombat.PlayTrapSnapAudio(pos);
            List<Character> chars = Character.GetAllCharacters();
            for (int i = 0; i < chars.Count; i++)
            {
                Character c = chars[i];
                if (c == null || c == Owner || c.IsDead() || c.IsPlayer()) continue;
                if (!BaseAI.IsEnemy(Owner, c)) continue;
                if (Vector3.Distance(pos, c.transform.position) > 3.2f) continue; // Slightly wider snare radius
                // Bosses and champions slow to 65% speed; others stop fully (0). Both last 3 s.
                bool heavy = c.IsBoss() || ChampionSystem.IsChampion(c);
                HunterEnemySlowComponent slow = c.GetComponent<HunterEnemySlowComponent>();
                if (slow == null) slow = c.gameObject.AddComponent<HunterEnemySlowComponent>();
                slow.ApplySlow(heavy ? 0.65f : 0f, 3f);
                HitData hd = new HitData();
                hd.m_damage.m_pierce = TrapDamage;
                hd.m_point = c.GetCenterPoint();
                hd.m_dir = Vector3.up;
                hd.m_staggerMultiplier = 1.25f;
                hd.m_skill = Skills.SkillType.None;
                if (Owner != null) hd.SetAttacker(Owner);
                c.Damage(hd);
                if (InflictBleed && !c.IsDead() && Owner != null)
                {
                    WarriorBleedEffectComponent bleed = c.GetComponent<WarriorBleedEffectComponent>();
                    if (bleed == null) bleed = c.gameObject.AddComponent<WarriorBleedEffectComponent>();
                    // Bleed uses half the trap damage, e.g. 20 gives 10, and only hits targets
                    // that survived the hit.
                    bleed.ApplyBleed(c, Owner, TrapDamage * 0.50f);
                }
            }
            Destroy(gameObject);
        }
    }
}
