/*
 * Adds Knight-class combat effects that depend on which evolution nodes a player has unlocked: a
 * toggled Ultimate Defense relic that roots the caster and taunts nearby enemies, an ally aura
 * while the shield is raised, reflected arrows, parry rewards, a healing nova and a frontal
 * shockwave. RegisterEvolutionStatusEffects must run first, because the two status-effect
 * templates it builds are what the aura and relic code add. After that, UpdateLocalPlayerTick
 * drives the relic cooldown and aura pulses each frame. The BlockAttack patch records parry state
 * and hands successful blocks to OnSuccessfulKnightShieldBlock. The attack-trigger patch spends
 * the stacks those blocks build up. Timers, cooldown and stacks are static fields shared by the
 * whole process, and effects for players owned by other clients are sent through the two RPCs that
 * are registered on every Player.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using PelmeTec;

namespace PelroNix
{
    /// <summary>
    /// Knight evolution mechanics: relic effects, Bulwark auras, Paladin physiology, Shield blocks, and Counter-Bash shockwaves.
    /// </summary>
    public static class RPKnightEvolutionCombat
    {
        /// <summary>
        /// These names and the literals hashed on the two lines below must stay identical, because
        /// effects are looked up by these hashes.
        /// </summary>
        public const string UltimateDefenseEffectName = "SE_RPUltimateDefense";
        public const string KnightBulwarkAuraEffectName = "SE_RPKnightBulwarkAura";

        public static readonly int UltimateDefenseHash = StringExtensionMethods.GetStableHashCode("SE_RPUltimateDefense");
        public static readonly int KnightBulwarkAuraHash = StringExtensionMethods.GetStableHashCode("SE_RPKnightBulwarkAura");

        /// <summary>
        /// The RPC names are registered on each Player's ZNetView in the Awake patch and invoked by
        /// the aura pulse and the nova, so the sending and receiving sides must use the same
        /// string.
        /// </summary>
        public const string RpcApplyBulwarkAura = "CRP_RPC_KnightAura";
        public const string RpcApplyPaladinHeal = "CRP_RPC_PaladinHeal";

        /// <summary>
        /// The cleanse checks this list in order and removes only the first effect present, so the
        /// order of entries decides which debuff goes first.
        /// </summary>
        private static readonly int[] s_elementalDebuffHashes = new int[]
        {
            StringExtensionMethods.GetStableHashCode("Burning"),
            StringExtensionMethods.GetStableHashCode("Poison"),
            StringExtensionMethods.GetStableHashCode("Frost"),
            StringExtensionMethods.GetStableHashCode("Tared"),
            StringExtensionMethods.GetStableHashCode("Cold"),
            StringExtensionMethods.GetStableHashCode("Smoked")
        };

        /// <summary>
        /// These are the templates built by RegisterEvolutionStatusEffects. While they are null,
        /// ApplyBulwarkAuraLocal and ExecuteUltimateDefense skip adding the effect.
        /// </summary>
        private static SE_RPUltimateDefense s_ultDefensePrefab;
        private static SE_RPKnightBulwarkAura s_bulwarkAuraPrefab;

        /// <summary>
        /// The block and attack patches only feed these fields for Player.m_localPlayer, so the
        /// cooldown, spacing timers and stacks describe one local Knight.
        /// </summary>
        private static float s_relicCooldownRemaining = 0f;
        /// <summary>
        /// Starting at -99 makes Time.time minus this value far exceed every spacing check, so the
        /// first block, riposte or nova is never delayed.
        /// </summary>
        private static float s_lastBlockCountTime = -99f;
        private static float s_lastRiposteHealTime = -99f;
        private static float s_lastPaladinNovaTime = -99f;
        /// <summary>
        /// This timer only counts down while the aura conditions hold. It is reset to 0 otherwise,
        /// so the first pulse fires on the same tick the shield goes up.
        /// </summary>
        private static float s_auraPulseTimer = 0f;
        /// <summary>
        /// The block handler caps this at 3, and the attack-trigger patch resets it to 0 when it
        /// releases the shockwave.
        /// </summary>
        private static int s_counterBashStacks = 0;

        /// <summary>
        /// These are reflection lookups done once. When a lookup returns null, the code that needs
        /// it is skipped (the BlockAttack prefix, the attack postfix, and the AI alert and target
        /// calls).
        /// </summary>
        private static readonly MethodInfo s_getCurrentBlockerMethod = typeof(Humanoid).GetMethod(
            "GetCurrentBlocker",
            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        private static readonly FieldInfo s_atkCharField = typeof(Attack).GetField(
            "m_character",
            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>
        /// Exact parameter types are given so that GetMethod picks a single overload.
        /// </summary>
        private static readonly MethodInfo s_aiSetAlertedMethod = typeof(MonsterAI).GetMethod(
            "SetAlerted", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(bool) }, null);

        private static readonly MethodInfo s_aiSetTargetMethod = typeof(MonsterAI).GetMethod(
            "SetTarget", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Character) }, null);

        public static float RelicCooldownRemaining => Mathf.Max(0f, s_relicCooldownRemaining);
        /// <summary>
        /// A missing config entry falls back to 600 s. Otherwise the value is clamped to at least
        /// 10 s, so a setting of 5 gives 10.
        /// </summary>
        public static float RelicMaxCooldown => RPClassConfig.KnightRelicCooldown == null ? 600f : Mathf.Max(10f, RPClassConfig.KnightRelicCooldown.Value);
        /// <summary>
        /// A missing config entry falls back to 30 s, with a floor of 3 s. The 30 s passed at
        /// registration is replaced by this value each time the relic is cast.
        /// </summary>
        public static float RelicDuration => RPClassConfig.KnightRelicDuration == null ? 30f : Mathf.Max(3f, RPClassConfig.KnightRelicDuration.Value);

        public static int CounterBashStacks => s_counterBashStacks;

        /// <summary>
        /// Must run once at startup, before any aura or relic is applied. The 2.2 s aura lifetime
        /// matches the duration sent by each pulse.
        /// </summary>
        public static void RegisterEvolutionStatusEffects()
        {
            s_ultDefensePrefab = CreateCustomSE<SE_RPUltimateDefense>(
                UltimateDefenseEffectName,
                "$rp_se_ult_defense",
                "$rp_se_ult_defense_desc",
                RPIcons.GetEvolutionNodeIcon("knight_relic1"),
                30f);

            s_bulwarkAuraPrefab = CreateCustomSE<SE_RPKnightBulwarkAura>(
                KnightBulwarkAuraEffectName,
                "$rp_se_knight_aura",
                "$rp_se_knight_aura_desc",
                RPIcons.GetEvolutionNodeIcon("knight_a2"),
                2.2f);
        }

        /// <summary>
        /// Builds a status-effect ScriptableObject, registers it through Jotunn's ItemManager and
        /// returns the same instance, which later serves as the template given to
        /// SEMan.AddStatusEffect.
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
            ItemManager.Instance.AddStatusEffect(new Jotunn.Entities.CustomStatusEffect(se, fixReference: false));
            return se;
        }

        /// <summary>
        /// Drops the counter-bash stacks and removes both effects quietly so a tree reset leaves
        /// nothing running. The relic cooldown and spacing timers are kept.
        /// </summary>
        public static void OnKnightTreeReset(Player player)
        {
            s_counterBashStacks = 0;
            if (player != null)
            {
                SEMan seMan = player.GetSEMan();
                if (seMan != null)
                {
                    if (seMan.HaveStatusEffect(UltimateDefenseHash)) seMan.RemoveStatusEffect(UltimateDefenseHash, quiet: true);
                    if (seMan.HaveStatusEffect(KnightBulwarkAuraHash)) seMan.RemoveStatusEffect(KnightBulwarkAuraHash, quiet: true);
                }
            }
        }

        /// <summary>
        /// Used for any Character by the movement and dodge patches and by the armor scaling. A
        /// null character or a missing SEMan counts as inactive.
        /// </summary>
        public static bool HasUltimateDefenseActive(Character ch)
        {
            if (ch == null) return false;
            SEMan seMan = ch.GetSEMan();
            return seMan != null && seMan.HaveStatusEffect(UltimateDefenseHash);
        }

        public static float GetActiveUltimateDefenseRemaining(Player player)
        {
            if (player == null) return 0f;
            SEMan seMan = player.GetSEMan();
            if (seMan == null) return 0f;
            StatusEffect se = seMan.GetStatusEffect(UltimateDefenseHash);
            return se == null ? 0f : Mathf.Max(0f, se.GetRemaningTime());
        }

        /// <summary>
        /// Gives the armor value that scales the nova and shockwave damage. While Ultimate Defense
        /// is active it is cut to a third, so 90 body armor counts as 30.
        /// </summary>
        public static float GetKnightEquipmentArmorForScaling(Player player)
        {
            if (player == null) return 0f;
            float armor = Mathf.Max(0f, player.GetBodyArmor());
            return HasUltimateDefenseActive(player) ? armor / 3f : armor;
        }

        /// <summary>
        /// Called each frame with the frame delta. The cooldown ticks before the dead and class
        /// checks, so the relic keeps recharging even while the player is dead or not a Knight.
        /// </summary>
        public static void UpdateLocalPlayerTick(Player local, float dt)
        {
            if (s_relicCooldownRemaining > 0f) s_relicCooldownRemaining = Mathf.Max(0f, s_relicCooldownRemaining - dt);
            if (local == null || local.IsDead()) return;
            if (RPPlayerClassManager.GetPlayerClass(local) != RPClassType.Knight) return;

            // Each pulse every 0.6 s gives 2.2 s of aura, so allies keep it while the shield stays
            // raised and lose it up to 2.2 s after the last pulse.
            if (RPClassEvolutionManager.HasKnightNode(local, "a2") && SE_RPClass.IsRaisingShield(local))
            {
                s_auraPulseTimer -= dt;
                if (s_auraPulseTimer <= 0f)
                {
                    // Setting the timer back to 0.6 rather than adding to it means a long frame
                    // cannot queue up extra pulses.
                    s_auraPulseTimer = 0.6f;
                    PulseBulwarkAuraToAllies(local);
                }
            }
            else s_auraPulseTimer = 0f;
        }

        /// <summary>
        /// Reaches every living player within 8 m except the Knight, so the Knight never gets its
        /// own aura.
        /// </summary>
        private static void PulseBulwarkAuraToAllies(Player knight)
        {
            List<Player> nearby = new List<Player>();
            Player.GetPlayersInRange(knight.transform.position, 8f, nearby);
            for (int i = 0; i < nearby.Count; i++)
            {
                Player other = nearby[i];
                if (other == null || other == knight || other.IsDead()) continue;
                ZNetView nv = RPPlayerClassManager.GetNetView(other);
                // Players whose view this client does not own get the aura through the RPC handler
                // on their owner. Players it owns, or ones without a valid view, get it applied
                // directly here.
                if (nv != null && nv.IsValid() && !nv.IsOwner()) nv.InvokeRPC(RpcApplyBulwarkAura, 2.2f);
                else ApplyBulwarkAuraLocal(other, 2.2f);
            }
        }

        /// <summary>
        /// Refreshes instead of stacking. An existing aura gets the new lifetime and a restarted
        /// timer, so repeated pulses extend a single effect.
        /// </summary>
        public static void ApplyBulwarkAuraLocal(Player target, float durationSeconds)
        {
            if (target == null || target.IsDead()) return;
            SEMan seMan = target.GetSEMan();
            if (seMan == null) return;
            StatusEffect existing = seMan.GetStatusEffect(KnightBulwarkAuraHash);
            if (existing != null)
            {
                existing.m_ttl = durationSeconds;
                existing.ResetTime();
                return;
            }
            if (s_bulwarkAuraPrefab != null)
            {
                // The lifetime is set on the instance that AddStatusEffect returns, not on the
                // shared template.
                StatusEffect added = seMan.AddStatusEffect(s_bulwarkAuraPrefab, true);
                if (added != null)
                {
                    added.m_ttl = durationSeconds;
                    added.ResetTime();
                }
            }
        }

        /// <summary>
        /// Heals max(2, maxHealth × clamp01(fraction)). With 0.08 and 150 max health that is 12.
        /// With 20 max health, 1.6 is raised to 2. Fractions above 1 are treated as 1.
        /// </summary>
        public static void ApplyPaladinHealLocal(Player target, float healFraction)
        {
            if (target == null || target.IsDead()) return;
            float heal = Mathf.Max(2f, target.GetMaxHealth() * Mathf.Clamp01(healFraction));
            target.Heal(heal, showText: true);
        }

        // ================================================================
        // RELIC 1: BASTION - ULTIMATE DEFENSE
        // ================================================================
        public static void TryActivateOrCancelKnightRelic(Player local)
        {
            // The relic needs a living Knight with node relic1. Otherwise the call does nothing.
            if (local == null || local.IsDead()) return;
            if (RPPlayerClassManager.GetPlayerClass(local) != RPClassType.Knight) return;
            if (!RPClassEvolutionManager.HasKnightNode(local, "relic1")) return;

            // Pressing again while the relic is active ends it early, with a message, and plays
            // the block sound. The cooldown set at activation keeps running and is not refunded.
            if (HasUltimateDefenseActive(local))
            {
                SEMan seMan = local.GetSEMan();
                if (seMan != null) seMan.RemoveStatusEffect(UltimateDefenseHash, quiet: false);
                PlayShieldBlockAudio(local.transform.position);
                return;
            }

            // Any cooldown above 0.05 s blocks activation. The full cooldown is set before the
            // cast, so it counts from activation and overlaps the effect's own duration.
            if (s_relicCooldownRemaining > 0.05f) return;
            s_relicCooldownRemaining = RelicMaxCooldown;
            ExecuteUltimateDefense(local);
        }

        /// <summary>
        /// Clears stagger, restores 100 health and stamina, adds the effect, taunts nearby enemies,
        /// then plays effects and camera shake. With node relic2 the cast is the awakened variant,
        /// which changes the icon, the ring colour and the movement rules.
        /// </summary>
        private static void ExecuteUltimateDefense(Player caster)
        {
            if (caster == null) return;
            RPWarriorEvolutionCombat.ClearCharacterStagger(caster);
            caster.Heal(100f, showText: true);
            caster.AddStamina(100f);

            bool awakened = RPClassEvolutionManager.HasKnightNode(caster, "relic2");
            SEMan seMan = caster.GetSEMan();
            if (seMan != null && s_ultDefensePrefab != null)
            {
                // The icon is written to the shared template and then copied to the new instance,
                // so the template keeps whichever icon the last cast chose.
                s_ultDefensePrefab.m_icon = RPIcons.GetEvolutionNodeIcon(awakened ? "knight_relic2" : "knight_relic1");
                float ttl = RelicDuration;
                StatusEffect added = seMan.AddStatusEffect(s_ultDefensePrefab, true);
                if (added != null)
                {
                    added.m_icon = s_ultDefensePrefab.m_icon;
                    added.m_ttl = ttl;
                    added.ResetTime();
                }
            }

            // Only non-player characters that BaseAI counts as enemies of the caster within 12 m
            // are taunted.
            List<Character> allChars = Character.GetAllCharacters();
            for (int i = 0; i < allChars.Count; i++)
            {
                Character c = allChars[i];
                if (c == null || c == caster || c.IsDead() || c.IsPlayer()) continue;
                if (!BaseAI.IsEnemy(caster, c)) continue;
                float dist = Vector3.Distance(caster.transform.position, c.transform.position);
                if (dist > 12f) continue;

                // An existing taunt component is reused and overwritten, so a second cast
                // retargets the enemy and restarts its 12 s.
                KnightTauntComponent taunt = c.GetComponent<KnightTauntComponent>();
                if (taunt == null) taunt = c.gameObject.AddComponent<KnightTauntComponent>();
                taunt.Taunter = caster;
                taunt.ExpireTime = Time.time + 12f;

                MonsterAI ai = c.GetComponent<MonsterAI>();
                if (ai != null)
                {
                    // Alerting the AI and setting its target right away means the switch does not
                    // have to wait for the UpdateTarget postfix. Each call is skipped if its
                    // reflection lookup failed.
                    if (s_aiSetAlertedMethod != null) s_aiSetAlertedMethod.Invoke(ai, new object[] { true });
                    if (s_aiSetTargetMethod != null) s_aiSetTargetMethod.Invoke(ai, new object[] { caster });
                }
                SpawnShieldSparkVfx(c.GetCenterPoint(), gold: true);
            }

            SpawnBastionActivationVfx(caster.transform.position, awakened);
            if (GameCamera.instance != null) GameCamera.instance.AddShake(caster.transform.position, 5f, 0.75f, false);
        }

        // ================================================================
        // SHIELD BLOCK LIFECYCLE BRIDGE
        // ================================================================
        public static void OnSuccessfulKnightShieldBlock(Player knight, HitData hit, Character attacker, bool wasPerfectParry, bool forcedTowerParry, float incomingDamage)
        {
            // Called from the BlockAttack postfix after a block succeeds. Reflection and stack
            // counting run for any successful block. The effects after the parry check need a
            // timed parry.
            if (knight == null || knight.IsDead()) return;

            // Defensive A1 - Reflection Dome
            Character safeAttacker = attacker != null ? attacker : (hit != null ? hit.GetAttacker() : null);
            // Needs a ranged hit and node a1. The attacker falls back to the one recorded in the
            // hit when none is passed in, and nothing is returned to the Knight itself or a dead
            // attacker.
            if (hit != null && hit.m_ranged && RPClassEvolutionManager.HasKnightNode(knight, "a1"))
            {
                if (safeAttacker != null && safeAttacker != knight && !safeAttacker.IsDead())
                {
                    // Half of the ranged hit's total damage as it came in, before the block cut
                    // it, is sent back as pierce. For example, a 30-damage arrow returns 15, and
                    // results under 0.5 are dropped.
                    float reflectDmg = incomingDamage * 0.5f;
                    if (reflectDmg >= 0.5f)
                    {
                        Vector3 dir = safeAttacker.transform.position - knight.transform.position;
                        // When the attacker stands on the Knight's position, the Knight's forward
                        // direction is used so that Normalize has a nonzero vector.
                        if (dir.sqrMagnitude < 0.001f) dir = knight.transform.forward;
                        dir.Normalize();
                        HitData rHit = new HitData();
                        rHit.m_damage.m_pierce = reflectDmg;
                        rHit.m_point = safeAttacker.GetCenterPoint();
                        rHit.m_dir = dir;
                        rHit.m_skill = Skills.SkillType.None;
                        rHit.m_ranged = true;
                        rHit.SetAttacker(knight);
                        safeAttacker.Damage(rHit);
                        SpawnShieldSparkVfx(safeAttacker.GetCenterPoint(), gold: false);
                    }
                }
            }

            // Blocks counted less than 0.06 s after the previous one are ignored, so one impact
            // that triggers several block calls adds one stack. Stacks stop at 3.
            if (RPClassEvolutionManager.HasKnightNode(knight, "a3") && (Time.time - s_lastBlockCountTime) >= 0.06f)
            {
                s_lastBlockCountTime = Time.time;
                if (s_counterBashStacks < 3) s_counterBashStacks++;
            }

            // Everything below only happens on a parry, meaning a block that fell inside the
            // timed-block window recorded by the prefix.
            if (!wasPerfectParry) return;

            // Extra sound and a gold spark mark parries that were only possible because node ultA
            // raised the shield's timed-block bonus.
            if (forcedTowerParry)
            {
                PlayShieldBlockAudio(knight.GetCenterPoint());
                SpawnShieldSparkVfx(knight.GetCenterPoint() + knight.transform.forward * 0.65f, gold: true);
            }

            // Offensive B1 - Riposte Heal
            if (RPClassEvolutionManager.HasKnightNode(knight, "b1") && (Time.time - s_lastRiposteHealTime) >= 0.85f)
            {
                // At most one riposte every 0.85 s, giving 12 health and 15 stamina.
                s_lastRiposteHealTime = Time.time;
                knight.Heal(12f, showText: true);
                knight.AddStamina(15f);
            }

            // Offensive B3 - Barrier Cleanse
            if (RPClassEvolutionManager.HasKnightNode(knight, "b3"))
            {
                // With node b3, each parry removes at most one elemental debuff.
                CleanseOneElementalDebuff(knight);
                EnemyInjuryManager.HalveActiveInjuryDurations(knight);
            }

            // Paladin Golden Nova
            if (RPClassEvolutionManager.HasKnightNode(knight, "ultB") && (Time.time - s_lastPaladinNovaTime) >= 2.0f)
            {
                // The nova can fire at most once every 2 s, however many parries happen in
                // between.
                s_lastPaladinNovaTime = Time.time;
                ExecutePaladinGoldenNova(knight);
            }
        }

        /// <summary>
        /// Removes the first listed debuff the Knight has, with its removal message, and stops. If
        /// none is present it does nothing.
        /// </summary>
        private static void CleanseOneElementalDebuff(Player knight)
        {
            SEMan seMan = knight != null ? knight.GetSEMan() : null;
            if (seMan == null) return;
            for (int i = 0; i < s_elementalDebuffHashes.Length; i++)
            {
                int h = s_elementalDebuffHashes[i];
                if (seMan.HaveStatusEffect(h))
                {
                    seMan.RemoveStatusEffect(h, quiet: false);
                    return;
                }
            }
        }

        /// <summary>
        /// Heals every living player within 8 m, the Knight included, by 8% of max health. It then
        /// hits enemies within 8 m with dmg = max(6, armor × 0.5) blunt and max(3, armor × 0.25)
        /// spirit. At 60 armor that is 30 blunt and 15 spirit. Under Ultimate Defense, 60 armor
        /// counts as 20, which gives 10 blunt and 5 spirit.
        /// </summary>
        private static void ExecutePaladinGoldenNova(Player knight)
        {
            if (knight == null) return;
            Vector3 pos = knight.transform.position;
            SpawnGoldenPaladinNovaVfx(pos);

            List<Player> nearby = new List<Player>();
            Player.GetPlayersInRange(pos, 8f, nearby);
            for (int i = 0; i < nearby.Count; i++)
            {
                Player ally = nearby[i];
                if (ally == null || ally.IsDead()) continue;
                ZNetView nv = RPPlayerClassManager.GetNetView(ally);
                if (nv != null && nv.IsValid() && !nv.IsOwner()) nv.InvokeRPC(RpcApplyPaladinHeal, 0.08f);
                else ApplyPaladinHealLocal(ally, 0.08f);
            }

            float armor = GetKnightEquipmentArmorForScaling(knight);
            float dmg = Mathf.Max(6f, armor * 0.5f);
            float spirit = Mathf.Max(3f, armor * 0.25f);

            List<Character> allChars = Character.GetAllCharacters();
            for (int i = 0; i < allChars.Count; i++)
            {
                Character c = allChars[i];
                if (c == null || c == knight || c.IsDead() || c.IsPlayer()) continue;
                if (!BaseAI.IsEnemy(knight, c)) continue;

                Vector3 away = c.transform.position - pos;
                // The range test uses full 3D distance, height included, while the push direction
                // below is kept horizontal.
                if (away.magnitude > 8f) continue;

                Vector3 flat = new Vector3(away.x, 0f, away.z);
                // An enemy standing on the Knight is pushed along the Knight's forward direction
                // so that Normalize gets a nonzero vector.
                if (flat.sqrMagnitude < 0.001f) flat = knight.transform.forward;
                flat.Normalize();

                HitData hit = new HitData();
                hit.m_damage.m_blunt = dmg;
                hit.m_damage.m_spirit = spirit;
                hit.m_point = c.GetCenterPoint();
                hit.m_dir = flat;
                hit.m_pushForce = 14f;
                hit.m_staggerMultiplier = 1.35f;
                hit.m_skill = Skills.SkillType.None;
                hit.SetAttacker(knight);
                c.Damage(hit);
            }
        }

        // ================================================================
        // OFFENSIVE A2 - CRUSHING SHIELD
        // ================================================================
        public static void ExecuteCrushingShieldShockwave(Player knight)
        {
            // Hits enemies in front of the Knight along its flattened look direction. A look
            // direction that is nearly vertical falls back to the body's forward vector.
            if (knight == null) return;
            Vector3 facing = knight.GetLookDir();
            facing.y = 0f;
            if (facing.sqrMagnitude < 0.001f) facing = knight.transform.forward;
            facing.Normalize();

            Vector3 origin = knight.transform.position + Vector3.up * 0.35f;
            RPWarriorEvolutionCombat.SpawnGroundFissureVfx(origin, facing, earthquake: false);
            SpawnShieldSparkVfx(origin + facing * 1.4f, gold: false);

            float armor = GetKnightEquipmentArmorForScaling(knight);
            // Damage is max(8, armor × 0.6). At 50 armor that is 30. At 10 armor the floor of 8
            // applies.
            float dmg = Mathf.Max(8f, armor * 0.6f);

            List<Character> allChars = Character.GetAllCharacters();
            for (int i = 0; i < allChars.Count; i++)
            {
                Character c = allChars[i];
                if (c == null || c == knight || c.IsDead() || c.IsPlayer()) continue;
                if (!BaseAI.IsEnemy(knight, c)) continue;

                Vector3 rel = c.transform.position - knight.transform.position;
                float verticalAbs = Mathf.Abs(rel.y);
                rel.y = 0f;
                float distXZ = rel.magnitude;
                // The reach is 4.8 m on the ground plane within a 2.8 m height band, so enemies
                // well above or below are skipped.
                if (distXZ > 4.8f || verticalAbs > 2.8f) continue;
                // Enemies within 1.1 m are hit from any side. Farther ones need a dot product of
                // at least 0.18 with the facing direction, an arc of roughly 80° either side of
                // forward.
                if (distXZ > 1.1f && Vector3.Dot(facing, rel.normalized) < 0.18f) continue;

                HitData hit = new HitData();
                hit.m_damage.m_blunt = dmg;
                hit.m_point = c.GetCenterPoint();
                hit.m_dir = facing;
                hit.m_pushForce = 18f;
                hit.m_staggerMultiplier = 2f;
                hit.m_skill = Skills.SkillType.None;
                hit.SetAttacker(knight);
                c.Damage(hit);

                // Champions are completely immune to the Crushing Shield stagger-lock
                bool isChampion = ChampionSystem.IsChampion(c);
                // The stagger comes after the damage and is skipped for targets that died or are
                // bosses.
                if (!c.IsDead() && !c.IsBoss() && !isChampion)
                {
                    c.Stagger(facing);
                }
            }
        }

        // ================================================================
        // AUDIO & VFX
        // ================================================================
        private static void PlayShieldBlockAudio(Vector3 pos)
        {
            // Tries each sound prefab in turn and spawns only the first one found. With no scene
            // or no match it plays nothing.
            if (ZNetScene.instance == null) return;
            string[] candidates = new string[] { "sfx_metal_shield_blocked", "sfx_sledge_iron_hit", "sfx_sword_hit" };
            for (int i = 0; i < candidates.Length; i++)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(candidates[i]);
                if (prefab != null)
                {
                    UnityEngine.Object.Instantiate(prefab, pos + Vector3.up * 1f, Quaternion.identity);
                    break;
                }
            }
        }

        /// <summary>
        /// Plays the first available impact sound and the hammer hit effect, then a ring of 64
        /// particles at speed 12. The ring is gold for the awakened cast and pale blue otherwise.
        /// </summary>
        public static void SpawnBastionActivationVfx(Vector3 pos, bool awakened)
        {
            if (ZNetScene.instance != null)
            {
                string[] sfx = new string[] { "sfx_sledge_iron_hit", "sfx_metal_shield_blocked" };
                for (int i = 0; i < sfx.Length; i++)
                {
                    GameObject sfxPrefab = ZNetScene.instance.GetPrefab(sfx[i]);
                    if (sfxPrefab != null)
                    {
                        UnityEngine.Object.Instantiate(sfxPrefab, pos + Vector3.up * 1f, Quaternion.identity);
                        break;
                    }
                }
                GameObject vfxPrefab = ZNetScene.instance.GetPrefab("vfx_sledge_iron_hit");
                if (vfxPrefab != null) UnityEngine.Object.Instantiate(vfxPrefab, pos + Vector3.up * 0.15f, Quaternion.identity);
            }
            SpawnExpandingRingParticles(pos + Vector3.up * 0.35f, awakened ? new Color(1f, 0.84f, 0.36f, 0.95f) : new Color(0.72f, 0.88f, 1f, 0.95f), 12f, 64);
        }

        /// <summary>
        /// Reuses the block sound and adds a wider, denser gold ring of 72 particles at speed 13.5,
        /// raised to about chest height.
        /// </summary>
        public static void SpawnGoldenPaladinNovaVfx(Vector3 pos)
        {
            PlayShieldBlockAudio(pos);
            SpawnExpandingRingParticles(pos + Vector3.up * 0.85f, new Color(1f, 0.88f, 0.38f, 0.96f), 13.5f, 72);
        }

        /// <summary>
        /// Plays the game's block effect when it exists, then a small 20-particle ring that is gold
        /// or pale blue.
        /// </summary>
        public static void SpawnShieldSparkVfx(Vector3 pos, bool gold)
        {
            if (ZNetScene.instance != null)
            {
                GameObject vfx = ZNetScene.instance.GetPrefab("vfx_blocked");
                if (vfx != null) UnityEngine.Object.Instantiate(vfx, pos, Quaternion.identity);
            }
            SpawnExpandingRingParticles(pos, gold ? new Color(1f, 0.86f, 0.36f, 0.92f) : new Color(0.76f, 0.9f, 1f, 0.9f), 5.5f, 20);
        }

        /// <summary>
        /// Creates a short-lived object holding one burst of count particles from a 0.45 m circle,
        /// flying outward at speed for 0.55 s. The object is destroyed after 1.4 s, which leaves
        /// time for the last particles to fade.
        /// </summary>
        private static void SpawnExpandingRingParticles(Vector3 worldPos, Color col, float speed, short count)
        {
            GameObject obj = new GameObject("Ixdatix_KnightRingVFX");
            obj.transform.position = worldPos;
            ParticleSystem ps = obj.AddComponent<ParticleSystem>();
            ParticleSystemRenderer psr = obj.GetComponent<ParticleSystemRenderer>();
            if (psr != null)
            {
                // Falls back to the legacy additive shader. If neither shader is found, the
                // renderer keeps its default material and only the start colour applies.
                Shader shader = Shader.Find("Particles/Standard Unlit");
                if (shader == null) shader = Shader.Find("Legacy Shaders/Particles/Additive");
                if (shader != null)
                {
                    Material mat = new Material(shader);
                    mat.color = col;
                    psr.material = mat;
                }
            }

            var main = ps.main;
            main.loop = false;
            main.startLifetime = 0.55f;
            main.startSpeed = speed;
            main.startSize = 0.30f;
            main.startColor = col;
            main.simulationSpace = ParticleSystemSimulationSpace.World;

            var em = ps.emission;
            em.rateOverTime = 0f;
            em.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, count) });

            var sh = ps.shape;
            sh.enabled = true;
            sh.shapeType = ParticleSystemShapeType.Circle;
            sh.radius = 0.45f;
            // Rotating 90° on X lays the emission circle flat, so the ring spreads along the
            // ground.
            sh.rotation = new Vector3(90f, 0f, 0f);

            ps.Play();
            UnityEngine.Object.Destroy(obj, 1.4f);
        }

        // ================================================================
        // NETWORK RPC INITIALIZATIONS & INCOMING DAMAGE / COUNTER-BASH CHECKING
        // ================================================================
        [HarmonyPatch(typeof(Character), "Awake")]
        public static class Patch_Character_Awake_KnightEvolutionRpcs
        {
            /// <summary>
            /// Registers both RPC handlers on every Player with a valid view when it wakes. Each
            /// handler applies to the player that owns this view, and the sender is not checked.
            /// </summary>
            public static void Postfix(Character __instance)
            {
                Player player = __instance as Player;
                if (player == null) return;
                ZNetView nv = RPPlayerClassManager.GetNetView(player);
                if (nv == null || !nv.IsValid()) return;

                nv.Register<float>(RpcApplyBulwarkAura, (long sender, float dur) => { ApplyBulwarkAuraLocal(player, dur); });
                nv.Register<float>(RpcApplyPaladinHeal, (long sender, float frac) => { ApplyPaladinHealLocal(player, frac); });
            }
        }

        [HarmonyPatch(typeof(Player), "SetControls")]
        public static class Patch_Player_SetControls_UltimateDefense
        {
            /// <summary>
            /// While the relic is active, jump and dodge input are dropped. Without relic2 all
            /// movement input is cleared too. With relic2 the player can still walk, at the speed
            /// set by the next patch.
            /// </summary>
            public static void Prefix(Player __instance, ref Vector3 movedir, ref bool jump, ref bool run, ref bool autoRun, ref bool dodge)
            {
                if (__instance == null || !HasUltimateDefenseActive(__instance)) return;
                jump = false; dodge = false;
                if (!RPClassEvolutionManager.HasKnightNode(__instance, "relic2"))
                {
                    movedir = Vector3.zero; run = false; autoRun = false;
                }
            }
        }

        [HarmonyPatch(typeof(SEMan), "ApplyStatusEffectSpeedMods")]
        public static class Patch_SEMan_ApplyStatusEffectSpeedMods_UltimateDefense
        {
            public static void Postfix(Character ___m_character, ref float speed)
            {
                Player player = ___m_character as Player;
                if (player == null || !HasUltimateDefenseActive(player)) return;
                // With relic2 the speed is halved, so 1.0 becomes 0.5. Without it the speed is set
                // to 0, matching the cleared input.
                speed = RPClassEvolutionManager.HasKnightNode(player, "relic2") ? speed * 0.5f : 0f;
            }
        }

        [HarmonyPatch(typeof(Player), "Dodge")]
        public static class Patch_Player_Dodge_UltimateDefense
        {
            /// <summary>
            /// Returning false makes Harmony skip Dodge, so a player with an active relic cannot
            /// dodge by any route.
            /// </summary>
            public static bool Prefix(Player __instance) => !(__instance != null && HasUltimateDefenseActive(__instance));
        }

        [HarmonyPatch(typeof(Character), "Jump")]
        public static class Patch_Character_Jump_UltimateDefense
        {
            /// <summary>
            /// Only players are blocked from jumping, since the check needs the instance to be a
            /// Player.
            /// </summary>
            public static bool Prefix(Character __instance) => !((__instance is Player) && HasUltimateDefenseActive(__instance));
        }

        [HarmonyPatch(typeof(MonsterAI), "UpdateTarget")]
        public static class Patch_MonsterAI_UpdateTarget_KnightTaunt
        {
            /// <summary>
            /// After the game's own target choice, a monster with an active taunt is forced onto
            /// its taunter and told it can see and hear it, as long as the taunter is within 22 m.
            /// Beyond that the game's choice stands.
            /// </summary>
            public static void Postfix(MonsterAI __instance, ref Character ___m_targetCreature, ref bool canHearTarget, ref bool canSeeTarget)
            {
                if (__instance == null) return;
                KnightTauntComponent taunt = __instance.GetComponent<KnightTauntComponent>();
                if (taunt == null || !taunt.IsActive) return;
                if ((taunt.Taunter.transform.position - __instance.transform.position).sqrMagnitude <= 22f * 22f)
                {
                    ___m_targetCreature = taunt.Taunter;
                    canHearTarget = true;
                    canSeeTarget = true;
                }
            }
        }

        /// <summary>
        /// Carries data from the BlockAttack prefix to its postfix and finalizer through Harmony's
        /// __state parameter.
        /// </summary>
        public struct KnightBlockParryState
        {
            /// <summary>
            /// This is the shield whose shared timed-block bonus was changed. It stays null when
            /// nothing was changed, and the finalizer then does nothing.
            /// </summary>
            public ItemDrop.ItemData RestoredShield;
            public float OrigTimedBlockBonus;
            public bool WasParryWindow;
            public bool ForcedTowerParry;
            /// <summary>
            /// The total damage is captured before blocking changes the hit, and it is the amount
            /// the reflection halves.
            /// </summary>
            public float IncomingDamage;
        }

        [HarmonyPatch(typeof(Humanoid), "BlockAttack")]
        public static class Patch_Humanoid_BlockAttack_KnightEvolution
        {
            /// <summary>
            /// Records the incoming damage for every humanoid. The parry work only applies to
            /// living Knights blocking with a shield found through the reflected GetCurrentBlocker.
            /// </summary>
            public static void Prefix(Humanoid __instance, HitData hit, float ___m_blockTimer, out KnightBlockParryState __state)
            {
                __state = default;
                __state.IncomingDamage = hit != null ? hit.GetTotalDamage() : 0f;
                Player player = __instance as Player;
                if (player == null || player.IsDead()) return;
                if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Knight) return;
                if (!SE_RPClass.HasShieldEquipped(player) || s_getCurrentBlockerMethod == null) return;

                ItemDrop.ItemData blocker = s_getCurrentBlockerMethod.Invoke(player, null) as ItemDrop.ItemData;
                if (blocker == null || blocker.m_shared == null) return;
                if (blocker.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield) return;

                // With node ultA, a shield whose timed-block bonus is 1.01 or less gets a bonus of
                // 1.5 for this call so that it can parry. The change is written to the item's
                // shared data, and the finalizer puts the old value back.
                if (blocker.m_shared.m_timedBlockBonus <= 1.01f && RPClassEvolutionManager.HasKnightNode(player, "ultA"))
                {
                    __state.RestoredShield = blocker;
                    __state.OrigTimedBlockBonus = blocker.m_shared.m_timedBlockBonus;
                    __state.ForcedTowerParry = true;
                    blocker.m_shared.m_timedBlockBonus = 1.5f;
                }

                // This check runs after the override, so a forced shield qualifies. A block timer
                // of 0.1 with a 1.5 bonus counts as a parry, while a timer of 0.3 does not.
                if (___m_blockTimer != -1f && ___m_blockTimer >= 0f && ___m_blockTimer < 0.25f && blocker.m_shared.m_timedBlockBonus > 1f)
                {
                    __state.WasParryWindow = true;
                }
            }

            /// <summary>
            /// Only successful blocks by the local player, while a Knight with a shield, reach the
            /// block handler.
            /// </summary>
            public static void Postfix(Humanoid __instance, HitData hit, Character attacker, bool __result, KnightBlockParryState __state)
            {
                if (!__result || __instance == null) return;
                Player player = __instance as Player;
                if (player == null || player != Player.m_localPlayer) return;
                if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Knight) return;
                if (!SE_RPClass.HasShieldEquipped(player)) return;

                OnSuccessfulKnightShieldBlock(player, hit, attacker, __state.WasParryWindow, __state.ForcedTowerParry, __state.IncomingDamage);
            }

            /// <summary>
            /// Harmony runs a finalizer even if BlockAttack or the postfix throws, so the borrowed
            /// timed-block bonus is always restored.
            /// </summary>
            public static void Finalizer(KnightBlockParryState __state)
            {
                if (__state.RestoredShield != null && __state.RestoredShield.m_shared != null)
                {
                    __state.RestoredShield.m_shared.m_timedBlockBonus = __state.OrigTimedBlockBonus;
                }
            }
        }

        [HarmonyPatch(typeof(Attack), "OnAttackTrigger")]
        public static class Patch_Attack_OnAttackTrigger_KnightShockwave
        {
            /// <summary>
            /// Any non-projectile attack trigger by the local Knight with node a3 fires the
            /// shockwave once 3 stacks are held, and resets the stacks to 0. With fewer stacks
            /// nothing happens and the stacks are kept.
            /// </summary>
            public static void Postfix(Attack __instance)
            {
                if (__instance == null || s_atkCharField == null) return;
                if (__instance.m_attackType == Attack.AttackType.Projectile) return;

                // The attacker is read through the reflected m_character field. Non-player
                // attackers cast to null and are ignored.
                Player player = s_atkCharField.GetValue(__instance) as Player;
                if (player == null || player != Player.m_localPlayer) return;
                if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Knight) return;
                if (!RPClassEvolutionManager.HasKnightNode(player, "a3")) return;

                if (s_counterBashStacks >= 3)
                {
                    s_counterBashStacks = 0;
                    ExecuteCrushingShieldShockwave(player);
                }
            }
        }
    }
}
