/*
 * Implements the sorcerer's evolution-node combat effects. It registers two custom status effects,
 * runs a per-frame tick for the relic cooldown and skeleton empowerment, and uses Harmony patches
 * to change damage taken, eitr and health costs, projectiles, summon limits, skeleton deaths and
 * skeleton movement speed. Every node check goes through RPClassEvolutionManager.HasSorcererNode
 * with ids such as "relic1", "b2" or "ultA". The relic cooldown, scan timer and spark timestamp
 * are static, so they are per client, and the cooldown only falls while UpdateLocalPlayerTick is
 * called each frame with the frame's delta time. RegisterEvolutionStatusEffects must run first,
 * because shield and ward application skip while their template effects are null. Coven ward
 * reaches remote players through an RPC that every player registers in Awake.
 */
using System;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Splatform;

namespace PelroNix
{
    public static class RPSorcererEvolutionCombat
    {
        /// <summary>
        /// Object names of the custom effects; the hashes below are computed from the same
        /// literals, so renaming one requires renaming the other.
        /// </summary>
        public const string ArcaneShieldEffectName = "SE_RPArcaneShield";
        public const string CovenWardEffectName = "SE_RPCovenWard";

        /// <summary>
        /// Stable hashes used for every SEMan lookup and removal; they must match the names passed
        /// to CreateCustomSE.
        /// </summary>
        public static readonly int ArcaneShieldHash = "SE_RPArcaneShield".GetStableHashCode();
        public static readonly int CovenWardHash = "SE_RPCovenWard".GetStableHashCode();

        /// <summary>
        /// RPC name that the Awake postfix registers on every player and that
        /// ApplyCovenWardFromPurification invokes for players owned by another client.
        /// </summary>
        public const string RpcApplyCovenWard = "CRP_RPC_CovenWard";

        /// <summary>
        /// Template effects handed to SEMan.AddStatusEffect; the returned instance is then adjusted
        /// per use.
        /// </summary>
        private static SE_RPArcaneShield s_arcaneShieldPrefab;
        private static SE_RPCovenWard s_covenWardPrefab;

        /// <summary>
        /// Seconds until the relic may fire again; only UpdateLocalPlayerTick counts it down.
        /// </summary>
        private static float s_relicCooldownRemaining;
        /// <summary>
        /// Countdown to the next skeleton scan, reset to one second after each scan.
        /// </summary>
        private static float s_skeletonScanTimer;
        /// <summary>
        /// Time of the last shield spark burst; starting at -99 lets the very first absorbed hit
        /// spawn one.
        /// </summary>
        private static float s_lastShieldSparkTime = -99f;

        /// <summary>
        /// Reflection handles for fields read by the patches below; each patch returns early if its
        /// lookup yielded null.
        /// </summary>
        private static readonly System.Reflection.FieldInfo s_atkCharField = typeof(Attack).GetField("m_character", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static readonly System.Reflection.FieldInfo s_atkWeaponField = typeof(Attack).GetField("m_weapon", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static readonly System.Reflection.FieldInfo s_spawnOwnerField = typeof(SpawnAbility).GetField("m_owner", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>
        /// Clamped so readers never see a negative value.
        /// </summary>
        public static float RelicCooldownRemaining => Mathf.Max(0f, s_relicCooldownRemaining);
        /// <summary>
        /// Config value with a ten-second floor, or 600 seconds when the entry is missing; a
        /// configured 5 becomes 10.
        /// </summary>
        public static float RelicMaxCooldown => RPClassConfig.SorcererRelicCooldown != null
            ? Mathf.Max(10f, RPClassConfig.SorcererRelicCooldown.Value)
            : 600f;
        /// <summary>
        /// Shield duration with a three-second floor, or 30 seconds without a config entry.
        /// </summary>
        public static float RelicDuration => RPClassConfig.SorcererRelicDuration != null
            ? Mathf.Max(3f, RPClassConfig.SorcererRelicDuration.Value)
            : 30f;

        /// <summary>
        /// The ttl values passed here are only defaults; both apply paths overwrite m_ttl on the
        /// instance they add.
        /// </summary>
        public static void RegisterEvolutionStatusEffects()
        {
            s_arcaneShieldPrefab = CreateCustomSE<SE_RPArcaneShield>(ArcaneShieldEffectName, "$rp_se_arcane_shield", "$rp_se_arcane_shield_desc", RPIcons.GetEvolutionNodeIcon("sorcerer_relic1"), 30f);
            s_covenWardPrefab = CreateCustomSE<SE_RPCovenWard>(CovenWardEffectName, "$rp_se_coven_ward", "$rp_se_coven_ward_desc", RPIcons.GetEvolutionNodeIcon("sorcerer_b2"), 10f);
        }

        /// <summary>
        /// Creates the ScriptableObject, fills its display fields, registers it with Jotunn's
        /// ItemManager and returns the same object, which the apply methods later use as a
        /// template.
        /// </summary>
        private static T CreateCustomSE<T>(string objName, string nameToken, string tooltipToken, Sprite icon, float ttl) where T : StatusEffect
        {
            T se = ScriptableObject.CreateInstance<T>();
            se.name = objName;
            se.m_name = nameToken;
            se.m_tooltip = tooltipToken;
            se.m_icon = icon;
            se.m_hidden = false;
            se.m_ttl = ttl;
            se.m_category = "RPEvolution";
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
            return se;
        }

        /// <summary>
        /// Removes both evolution effects if present; a null player or SEMan does nothing.
        /// </summary>
        public static void OnSorcererTreeReset(Player player)
        {
            if (player != null)
            {
                SEMan sem = player.GetSEMan();
                if (sem != null)
                {
                    if (sem.HaveStatusEffect(ArcaneShieldHash)) sem.RemoveStatusEffect(ArcaneShieldHash, true);
                    if (sem.HaveStatusEffect(CovenWardHash)) sem.RemoveStatusEffect(CovenWardHash, true);
                }
            }
        }

        public static bool HasArcaneShieldActive(Character ch)
        {
            if (ch == null) return false;
            SEMan sem = ch.GetSEMan();
            return sem != null && sem.HaveStatusEffect(ArcaneShieldHash);
        }

        /// <summary>
        /// Remaining seconds of the shield, or zero when it is absent or its remaining time is
        /// negative.
        /// </summary>
        public static float GetActiveArcaneShieldRemaining(Player player)
        {
            if (player == null) return 0f;
            SEMan sem = player.GetSEMan();
            if (sem == null) return 0f;
            StatusEffect se = sem.GetStatusEffect(ArcaneShieldHash);
            return se != null ? Mathf.Max(0f, se.GetRemaningTime()) : 0f;
        }

        /// <summary>
        /// Counts as magic when the given skill, the weapon's own skill type, or a drop prefab name
        /// starting with "Staff" (any case) qualifies; with a null weapon only the skill decides.
        /// </summary>
        public static bool IsMagicOrStaffAttack(ItemDrop.ItemData weapon, Skills.SkillType skill)
        {
            if (SE_RPClass.IsMagicSkill(skill)) return true;
            if (weapon != null)
            {
                if (weapon.m_shared != null && SE_RPClass.IsMagicSkill(weapon.m_shared.m_skillType)) return true;
                string prefab = weapon.m_dropPrefab != null ? weapon.m_dropPrefab.name : "";
                if (!string.IsNullOrEmpty(prefab) && prefab.StartsWith("Staff", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A target without the component is never breached; otherwise the component's IsActive
        /// decides.
        /// </summary>
        public static bool IsTargetElementalBreached(Character target)
        {
            if (target == null) return false;
            var comp = target.GetComponent<SorcererElementalBreachComponent>();
            return comp != null && comp.IsActive;
        }

        /// <summary>
        /// Players are never marked. Re-applying reuses the existing component and moves its expiry
        /// to six seconds from now instead of stacking: hits at t=100 and t=104 leave expiry at
        /// 110.
        /// </summary>
        public static void ApplyElementalBreach(Character target)
        {
            if (target == null || target.IsPlayer()) return;
            var comp = target.GetComponent<SorcererElementalBreachComponent>();
            if (comp == null) comp = target.gameObject.AddComponent<SorcererElementalBreachComponent>();
            comp.ExpireTime = Time.time + 6f;
        }

        /// <summary>
        /// Only living non-player characters whose prefab name contains "skeleton" qualify. Names
        /// starting with "skeleton_friendly" pass at once; others must be tamed and not hostile to
        /// refAlly, so a null refAlly leaves only the name route.
        /// </summary>
        public static bool IsFriendlySummonedSkeleton(Character ch, Character refAlly)
        {
            if (ch == null || ch.IsPlayer() || ch.IsDead()) return false;
            string prefab = Utils.GetPrefabName(ch.gameObject);
            if (string.IsNullOrEmpty(prefab)) return false;
            string norm = prefab.ToLowerInvariant();
            if (!norm.Contains("skeleton")) return false;
            if (norm.StartsWith("skeleton_friendly", StringComparison.Ordinal)) return true;
            if (refAlly != null && !BaseAI.IsEnemy(refAlly, ch) && ch.IsTamed()) return true;
            return false;
        }

        /// <summary>
        /// An existing ward only gets its ttl and timer reset, so repeated heals refresh rather
        /// than stack; otherwise a new instance is added and given the requested duration.
        /// </summary>
        public static void ApplyCovenWardLocal(Player target, float durationSeconds)
        {
            if (target == null || target.IsDead() || s_covenWardPrefab == null) return;
            SEMan sem = target.GetSEMan();
            if (sem == null) return;
            StatusEffect existing = sem.GetStatusEffect(CovenWardHash);
            if (existing != null)
            {
                existing.m_ttl = durationSeconds;
                existing.ResetTime();
                return;
            }
            var inst = sem.AddStatusEffect(s_covenWardPrefab, true, 0, 0f, -1);
            if (inst != null)
            {
                inst.m_ttl = durationSeconds;
                inst.ResetTime();
            }
        }

        /// <summary>
        /// Requires a Player caster with node b2 and a living target. Player targets receive a
        /// ten-second status effect, while any other target only gets a timestamp on its empower
        /// component.
        /// </summary>
        public static void ApplyCovenWardFromPurification(Character caster, Character healedTarget)
        {
            var sp = caster as Player;
            if (sp == null || healedTarget == null || healedTarget.IsDead()) return;
            if (!RPClassEvolutionManager.HasSorcererNode(sp, "b2")) return;

            var playerTarget = healedTarget as Player;
            if (playerTarget != null)
            {
                ZNetView nv = RPPlayerClassManager.GetNetView(playerTarget);
                // When the target's view belongs to another client, the RPC lets that owner apply
                // the effect; a missing or invalid view falls through to local application.
                if (nv != null && nv.IsValid() && !nv.IsOwner())
                {
                    nv.InvokeRPC(RpcApplyCovenWard, 10f);
                    return;
                }
                ApplyCovenWardLocal(playerTarget, 10f);
            }
            else
            {
                var empower = healedTarget.GetComponent<SorcererSkeletonEmpowerComponent>();
                if (empower == null) empower = healedTarget.gameObject.AddComponent<SorcererSkeletonEmpowerComponent>();
                empower.CovenWardUntil = Time.time + 10f;
            }
        }

        /// <summary>
        /// The cooldown falls before the dead and class checks, so it keeps running while the
        /// player is dead or in another class. The skeleton scan runs at most once per second, and
        /// only for a living sorcerer with node ultB.
        /// </summary>
        public static void UpdateLocalPlayerTick(Player local, float dt)
        {
            if (s_relicCooldownRemaining > 0f) s_relicCooldownRemaining = Mathf.Max(0f, s_relicCooldownRemaining - dt);
            if (local == null || local.IsDead()) return;
            if (RPPlayerClassManager.GetPlayerClass(local) != RPClassType.Sorcerer) return;
            if (RPClassEvolutionManager.HasSorcererNode(local, "ultB"))
            {
                s_skeletonScanTimer -= dt;
                if (s_skeletonScanTimer <= 0f)
                {
                    s_skeletonScanTimer = 1.0f;
                    EmpowerNearbySummonedSkeletons(local);
                }
            }
        }

        /// <summary>
        /// Empowers each friendly skeleton within 35 metres of the necromancer: the speed flag is
        /// set on every scan, while max health grows only once per component.
        /// </summary>
        private static void EmpowerNearbySummonedSkeletons(Player necromancer)
        {
            var list = Character.GetAllCharacters();
            for (int i = 0; i < list.Count; i++)
            {
                var ch = list[i];
                if (!IsFriendlySummonedSkeleton(ch, necromancer)) continue;
                if (Vector3.Distance(necromancer.transform.position, ch.transform.position) > 35f) continue;
                var empower = ch.GetComponent<SorcererSkeletonEmpowerComponent>();
                if (empower == null) empower = ch.gameObject.AddComponent<SorcererSkeletonEmpowerComponent>();
                empower.HasSpeedBoost = true;
                ZNetView nv = RPPlayerClassManager.GetNetView(ch);
                // Without the MaxHpBoosted flag, each one-second scan would multiply max health
                // again. Only the view owner changes health: 200 max becomes 300, and current
                // health is filled to 300.
                if (!empower.MaxHpBoosted && nv != null && nv.IsValid() && nv.IsOwner())
                {
                    empower.MaxHpBoosted = true;
                    float boosted = ch.GetMaxHealth() * 1.5f;
                    ch.SetMaxHealth(boosted);
                    ch.SetHealth(boosted);
                }
            }
        }

        /// <summary>
        /// The cooldown is set before the shield is executed, so the full cooldown is spent even if
        /// the shield template is missing. The 0.05 threshold tolerates leftover float remainders.
        /// </summary>
        public static void TryActivateSorcererRelic(Player local)
        {
            if (local == null || local.IsDead()) return;
            if (RPPlayerClassManager.GetPlayerClass(local) != RPClassType.Sorcerer) return;
            if (!RPClassEvolutionManager.HasSorcererNode(local, "relic1")) return;
            if (s_relicCooldownRemaining > 0.05f) return;
            s_relicCooldownRemaining = RelicMaxCooldown;
            ExecuteArcaneShield(local);
        }

        /// <summary>
        /// Clears stagger, grants 100 eitr, applies the shield for RelicDuration, then plays a
        /// burst and a sound. Node relic2 selects the upgraded icon and tooltip and a faster burst
        /// (11.5 instead of 8.5).
        /// </summary>
        private static void ExecuteArcaneShield(Player caster)
        {
            if (caster == null) return;
            RPWarriorEvolutionCombat.ClearCharacterStagger(caster);
            caster.AddEitr(100f);
            bool improved = RPClassEvolutionManager.HasSorcererNode(caster, "relic2");
            SEMan sem = caster.GetSEMan();
            if (sem != null && s_arcaneShieldPrefab != null)
            {
                // The template's icon and tooltip are written first and then copied to the
                // instance, so both match the current relic2 state.
                s_arcaneShieldPrefab.m_icon = RPIcons.GetEvolutionNodeIcon(improved ? "sorcerer_relic2" : "sorcerer_relic1");
                s_arcaneShieldPrefab.m_tooltip = improved ? "$rp_se_arcane_shield_up_desc" : "$rp_se_arcane_shield_desc";
                float dur = RelicDuration;
                var inst = sem.AddStatusEffect(s_arcaneShieldPrefab, true, 0, 0f, -1);
                if (inst != null)
                {
                    inst.m_icon = s_arcaneShieldPrefab.m_icon;
                    inst.m_tooltip = s_arcaneShieldPrefab.m_tooltip;
                    inst.m_ttl = dur;
                    inst.ResetTime();
                }
            }
            SpawnArcaneBurstVfx(caster.GetCenterPoint(), improved ? 11.5f : 8.5f, 56, false);
            PlayArcaneAudio(caster.transform.position);
        }

        /// <summary>
        /// Non-player victims of a sorcerer holding node a3 get elemental breach for six seconds.
        /// </summary>
        public static void OnSorcererMagicDamageDealt(Player sorcerer, Character victim, HitData hit)
        {
            if (sorcerer == null || victim == null || victim.IsPlayer()) return;
            if (RPClassEvolutionManager.HasSorcererNode(sorcerer, "a3"))
            {
                ApplyElementalBreach(victim);
            }
        }

        /// <summary>
        /// Hits each living non-player enemy of the necromancer within 5.2 metres of the skeleton's
        /// centre, excluding the skeleton itself. Each hit deals 35 poison, 35 spirit and 20 blunt
        /// damage with push force 10, is credited to the necromancer and carries no skill.
        /// </summary>
        public static void TriggerNecroticSkeletonDeathBlast(Character deadSkeleton, Player necromancer)
        {
            if (deadSkeleton == null || necromancer == null) return;
            Vector3 blastPos = deadSkeleton.GetCenterPoint();
            SpawnArcaneBurstVfx(blastPos, 9.5f, 44, true);

            var allChars = Character.GetAllCharacters();
            for (int i = 0; i < allChars.Count; i++)
            {
                var target = allChars[i];
                if (target == null || target == necromancer || target == deadSkeleton || target.IsDead() || target.IsPlayer()) continue;
                if (!BaseAI.IsEnemy(necromancer, target)) continue;
                if (Vector3.Distance(blastPos, target.transform.position) > 5.2f) continue;

                HitData blast = new HitData();
                blast.m_damage.m_poison = 35f;
                blast.m_damage.m_spirit = 35f;
                blast.m_damage.m_blunt = 20f;
                blast.m_point = target.GetCenterPoint();
                // Direction from the blast centre to the target, so the push points outward.
                blast.m_dir = (target.transform.position - blastPos).normalized;
                blast.m_pushForce = 10f;
                blast.m_skill = Skills.SkillType.None;
                blast.SetAttacker(necromancer);
                target.Damage(blast);
            }
        }

        /// <summary>
        /// Plays the first candidate sound prefab found in ZNetScene, slightly above the position;
        /// if none is found, nothing plays.
        /// </summary>
        private static void PlayArcaneAudio(Vector3 pos)
        {
            if (ZNetScene.instance == null) return;
            string[] candidates = { "sfx_staff_shield_start", "sfx_dverger_mage_support_start", "sfx_equip_start" };
            for (int i = 0; i < candidates.Length; i++)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(candidates[i]);
                if (prefab != null)
                {
                    UnityEngine.Object.Instantiate(prefab, pos + Vector3.up * 1.1f, Quaternion.identity);
                    return;
                }
            }
        }

        /// <summary>
        /// Builds a one-shot particle system at runtime: one burst of count particles from a 0.4
        /// metre sphere in world space, tinted green for necrotic blasts and cyan otherwise.
        /// </summary>
        public static void SpawnArcaneBurstVfx(Vector3 worldPos, float speed, short count, bool necroticGreen)
        {
            Color col = necroticGreen ? new Color(0.28f, 0.98f, 0.56f, 0.92f) : new Color(0.24f, 0.86f, 1f, 0.92f);
            GameObject go = new GameObject("Ixdatix_SorcererEvolutionVFX");
            go.transform.position = worldPos;
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            ParticleSystemRenderer rend = go.GetComponent<ParticleSystemRenderer>();
            if (rend != null)
            {
                // Tries a second shader name as a fallback; if neither is found the renderer keeps
                // its default material.
                Shader sh = Shader.Find("Particles/Standard Unlit") ?? Shader.Find("Legacy Shaders/Particles/Additive");
                if (sh != null)
                {
                    Material mat = new Material(sh);
                    mat.color = col;
                    rend.material = mat;
                }
            }
            var main = ps.main;
            main.loop = false;
            main.startLifetime = 0.52f;
            main.startSpeed = speed;
            main.startSize = 0.28f;
            main.startColor = col;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var emission = ps.emission;
            // Zero continuous rate, so the single burst is the only emission.
            emission.rateOverTime = 0f;
            emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, count) });
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.4f;
            ps.Play();
            // The 1.4 second lifetime outlasts the 0.52 second particle lifetime, so the burst
            // finishes before the object is removed.
            UnityEngine.Object.Destroy(go, 1.4f);
        }

        // ==============================================================
        // HARMONY PATCHES
        // ==============================================================

        [HarmonyPatch(typeof(Character), "Awake")]
        public static class Patch_Character_Awake_SorcererEvolutionRpcs
        {
            /// <summary>
            /// Registers the coven ward RPC on each valid player view, so that InvokeRPC from
            /// another client reaches ApplyCovenWardLocal with the duration it sent.
            /// </summary>
            public static void Postfix(Character __instance)
            {
                Player p = __instance as Player;
                if (p == null) return;
                ZNetView nv = RPPlayerClassManager.GetNetView(p);
                if (nv == null || !nv.IsValid()) return;

                nv.Register<float>(RpcApplyCovenWard, delegate(long sender, float dur) { ApplyCovenWardLocal(p, dur); });
            }
        }

        [HarmonyPatch(typeof(Character), "ApplyDamage")]
        public static class Patch_Character_ApplyDamage_SorcererArcaneShield
        {
            [HarmonyPriority(Priority.High)]
            public static bool Prefix(Character __instance, HitData hit)
            {
                if (__instance == null || hit == null || __instance != Player.m_localPlayer) return true;
                var local = __instance as Player;
                if (local == null || local.IsDead()) return true;
                float total = hit.GetTotalDamage();
                // Near-zero and extreme hits pass through untouched.
                if (total <= 0.05f || total >= 40000f) return true;
                if (RPPlayerClassManager.GetPlayerClass(local) != RPClassType.Sorcerer) return true;

                if (RPClassEvolutionManager.HasSorcererNode(local, "ultA") && local.GetMaxEitr() > 1f && (local.GetEitr() / local.GetMaxEitr()) >= 0.5f)
                {
                    SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 0.85f);
                }

                if (!HasArcaneShieldActive(local)) return true;

                SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 0.7f);
                float remainingDmg = hit.GetTotalDamage();
                // If the reductions leave almost nothing, the hit is dropped entirely.
                if (remainingDmg <= 0.05f) return false;

                float eitr = local.GetEitr();
                if (eitr > 0.1f)
                {
                    // Example: 50 damage left needs 20 eitr; with 30 eitr, 20 are spent and the
                    // hit is cancelled.
                    float reqEitr = remainingDmg / 2.5f;
                    if (eitr >= reqEitr)
                    {
                        local.UseEitr(reqEitr);
                        // At most one spark per 0.18 seconds, so rapid hits do not flood
                        // particles.
                        if (Time.time - s_lastShieldSparkTime >= 0.18f)
                        {
                            s_lastShieldSparkTime = Time.time;
                            SpawnArcaneBurstVfx(local.GetCenterPoint(), 4.5f, 18, false);
                        }
                        return false;
                    }
                    else
                    {
                        // Example: 50 damage with 8 eitr covers 20; all eitr is spent, the factor
                        // is (50-20)/50 = 0.6, and 30 damage goes through.
                        float covered = eitr * 2.5f;
                        local.UseEitr(eitr);
                        float factor = Mathf.Clamp01((remainingDmg - covered) / remainingDmg);
                        SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, factor);
                        if (Time.time - s_lastShieldSparkTime >= 0.18f)
                        {
                            s_lastShieldSparkTime = Time.time;
                            SpawnArcaneBurstVfx(local.GetCenterPoint(), 4.5f, 14, false);
                        }
                    }
                }
                // Also reached with an empty eitr pool, so the shield then gives only its 30% cut.
                return true;
            }
        }

        [HarmonyPatch(typeof(Attack), "GetAttackEitr", new Type[] { })]
        public static class Patch_Attack_GetAttackEitr_SorcererEvolution
        {
            // Applies only to the local sorcerer's positive eitr costs. An active shield with
            // relic2 halves the cost, and a blood magic weapon with b1 takes off another 20%; both
            // stack, so 40 becomes 20 and then 16.
            public static void Postfix(Attack __instance, ref float __result)
            {
                if (__result <= 0f || __instance == null || s_atkCharField == null) return;
                var caster = s_atkCharField.GetValue(__instance) as Player;
                if (caster == null || caster != Player.m_localPlayer) return;
                if (RPPlayerClassManager.GetPlayerClass(caster) != RPClassType.Sorcerer) return;
                if (HasArcaneShieldActive(caster) && RPClassEvolutionManager.HasSorcererNode(caster, "relic2")) __result = __result * 0.5f;
                var weapon = s_atkWeaponField != null ? s_atkWeaponField.GetValue(__instance) as ItemDrop.ItemData : null;
                if (weapon != null && weapon.m_shared != null && weapon.m_shared.m_skillType == Skills.SkillType.BloodMagic && RPClassEvolutionManager.HasSorcererNode(caster, "b1")) __result = __result * 0.8f;
            }
        }

        [HarmonyPatch(typeof(Attack), "GetAttackHealth")]
        public static class Patch_Attack_GetAttackHealth_SorcererBoneLegion
        {
            /// <summary>
            /// Cuts the local player's positive health costs by 20% with node b1; this postfix
            /// checks the node but not the class.
            /// </summary>
            public static void Postfix(Attack __instance, ref float __result)
            {
                if (__result <= 0f || __instance == null || s_atkCharField == null) return;
                var caster = s_atkCharField.GetValue(__instance) as Player;
                if (caster == null || caster != Player.m_localPlayer) return;
                if (!RPClassEvolutionManager.HasSorcererNode(caster, "b1")) return;
                __result = __result * 0.8f;
            }
        }

        [HarmonyPatch(typeof(Projectile), "Setup")]
        public static class Patch_Projectile_Setup_SorcererEvolution
        {
            /// <summary>
            /// The prefix changes velocity by reference before Setup uses it. The skill comes from
            /// the item, or from the projectile's own m_skill when there is none. Node a1 adds 20%
            /// speed and area of effect. Node a2 multiplies damage by 1.4 and shows a burst in
            /// front when the last attack was a free echo.
            /// </summary>
            public static void Prefix(Projectile __instance, Character owner, ref Vector3 velocity, HitData hitData, ItemDrop.ItemData item)
            {
                var caster = owner as Player;
                if (caster == null || caster != Player.m_localPlayer || __instance == null) return;
                if (RPPlayerClassManager.GetPlayerClass(caster) != RPClassType.Sorcerer) return;
                var skill = (item != null && item.m_shared != null) ? item.m_shared.m_skillType : __instance.m_skill;
                if (!IsMagicOrStaffAttack(item, skill)) return;

                if (RPClassEvolutionManager.HasSorcererNode(caster, "a1"))
                {
                    velocity = velocity * 1.2f;
                    if (__instance.m_aoe > 0f) __instance.m_aoe = __instance.m_aoe * 1.2f;
                }
                if (hitData != null && RPHarmonyPatches.SorcererFreeCastTracker.WasLastAttackFreeEcho && RPClassEvolutionManager.HasSorcererNode(caster, "a2"))
                {
                    SE_RPClass.ScaleCombatDamageOnly(ref hitData.m_damage, 1.4f);
                    SpawnArcaneBurstVfx(caster.GetCenterPoint() + caster.GetLookDir() * 0.8f, 6.5f, 24, false);
                }
            }
        }

        [HarmonyPatch(typeof(SpawnAbility), "Spawn")]
        public static class Patch_SpawnAbility_Spawn_BoneLegion
        {
            /// <summary>
            /// Raises the instance's spawn limit by one for each of b1 and ultB before Spawn reads
            /// it; a zero or negative limit is left alone.
            /// </summary>
            public static void Prefix(SpawnAbility __instance)
            {
                if (__instance == null || __instance.m_maxSpawned <= 0 || s_spawnOwnerField == null) return;
                var owner = s_spawnOwnerField.GetValue(__instance) as Player;
                if (owner == null || RPPlayerClassManager.GetPlayerClass(owner) != RPClassType.Sorcerer) return;
                int extra = 0;
                if (RPClassEvolutionManager.HasSorcererNode(owner, "b1")) extra++;
                if (RPClassEvolutionManager.HasSorcererNode(owner, "ultB")) extra++;
                if (extra > 0) __instance.m_maxSpawned += extra;
            }
        }

        [HarmonyPatch(typeof(Character), "OnDeath")]
        public static class Patch_Character_OnDeath_SorcererSkeletonExplosion
        {
            /// <summary>
            /// Runs for any non-player death on a client whose living local player has node b3. A
            /// friendly skeleton within 32 metres of that player triggers the necrotic blast.
            /// </summary>
            public static void Prefix(Character __instance)
            {
                if (__instance == null || __instance.IsPlayer()) return;
                Player local = Player.m_localPlayer;
                if (local == null || local.IsDead()) return;
                if (!RPClassEvolutionManager.HasSorcererNode(local, "b3")) return;

                if (IsFriendlySummonedSkeleton(__instance, local) && Vector3.Distance(local.transform.position, __instance.transform.position) <= 32f)
                {
                    TriggerNecroticSkeletonDeathBlast(__instance, local);
                }
            }
        }

        [HarmonyPatch(typeof(Character), "GetRunSpeedFactor")]
        public static class Patch_Character_GetRunSpeedFactor_SorcererSkeletons
        {
            /// <summary>
            /// Makes non-player characters whose empower component has the speed flag run 25%
            /// faster; the jog patch below does the same.
            /// </summary>
            public static void Postfix(Character __instance, ref float __result)
            {
                if (__instance == null || __instance.IsPlayer()) return;
                var empower = __instance.GetComponent<SorcererSkeletonEmpowerComponent>();
                if (empower != null && empower.HasSpeedBoost) __result = __result * 1.25f;
            }
        }

        [HarmonyPatch(typeof(Character), "GetJogSpeedFactor")]
        public static class Patch_Character_GetJogSpeedFactor_SorcererSkeletons
        {
            /// <summary>
            /// Mirrors the run speed patch, so boosted skeletons jog 25% faster as well.
            /// </summary>
            public static void Postfix(Character __instance, ref float __result)
            {
                if (__instance == null || __instance.IsPlayer()) return;
                var empower = __instance.GetComponent<SorcererSkeletonEmpowerComponent>();
                if (empower != null && empower.HasSpeedBoost) __result = __result * 1.25f;
            }
        }
    }
}
