/*
 * Implements the Hunter class's evolution-tree combat effects. RegisterEvolutionStatusEffects
 * builds the Dead Eye and Wild Hunt Fury status effects, and the other methods use the stored
 * instances when adding those buffs. The relic toggle sets a static cooldown, and
 * UpdateLocalPlayerTick counts it down each frame. Harmony patches run the rest: Projectile.Setup
 * attaches a HunterProjectileComponent with flags to the local hunter's bow, crossbow and spear
 * shots, and Projectile.OnHit reads those flags for piercing, Celestial Volley, spear lightning
 * and spear return. Dodge drops snare traps, and the speed-factor patches apply the
 * HunterEnemySlowComponent slow to non-player characters.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace PelroNix
{
    /// <summary>
    /// All state here is static, so the relic cooldown and the trap timer are process-wide, not per
    /// character. The patches only act for Player.m_localPlayer, which keeps them consistent with
    /// that.
    /// </summary>
    public static class RPHunterEvolutionCombat
    {
        /// <summary>
        /// Used as the ScriptableObject names. The hashes below are built from the same string
        /// literals, not from these constants, so a rename must change both places.
        /// </summary>
        public const string DeadEyeEffectName = "SE_RPDeadEye";
        public const string WildHuntFuryEffectName = "SE_RPWildHuntFury";
        
        /// <summary>
        /// Null until RegisterEvolutionStatusEffects runs. ApplyWildHuntFuryBuff returns early and
        /// ExecuteDeadEye skips adding the buff while they are null.
        /// </summary>
        private static SE_RPDeadEye s_deadEyePrefab;
        private static SE_RPWildHuntFury s_wildHuntPrefab;
        /// <summary>
        /// Seconds left before Dead Eye can be activated again. TryActivateOrCancelHunterRelic sets
        /// it to RelicMaxCooldown, and UpdateLocalPlayerTick lowers it by frame time.
        /// </summary>
        private static float s_relicCooldownRemaining = 0f;

        public static readonly int DeadEyeHash = StringExtensionMethods.GetStableHashCode("SE_RPDeadEye");
        public static readonly int WildHuntFuryHash = StringExtensionMethods.GetStableHashCode("SE_RPWildHuntFury");
        /// <summary>
        /// Hashes of vanilla status effect names, used for lookups on a character's SEMan.
        /// </summary>
        private static readonly int WetEffectHash = StringExtensionMethods.GetStableHashCode("Wet");
        private static readonly int FrostEffectHash = StringExtensionMethods.GetStableHashCode("Frost");
        private static readonly int ColdEffectHash = StringExtensionMethods.GetStableHashCode("Cold");
        private static readonly int TaredEffectHash = StringExtensionMethods.GetStableHashCode("Tared");
        /// <summary>
        /// Starts far in the past so the first dodge passes the cooldown check: Time.time minus -99
        /// is at least 99, above both the 5 s and 10 s cooldowns.
        /// </summary>
        private static float s_lastTrapDropTime = -99f;
        /// <summary>
        /// Reflection handles for fields that are not reached directly. GetField returns null if a
        /// field is absent, so the code below checks each handle it uses before reading it.
        /// </summary>
        private static readonly FieldInfo s_atkCharField = typeof(Attack).GetField("m_character", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_projOwnerField = typeof(Projectile).GetField("m_owner", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_projSpawnItemField = typeof(Projectile).GetField("m_spawnItem", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_projVelField = typeof(Projectile).GetField("m_vel", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_seTimeField = typeof(StatusEffect).GetField("m_time", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// Clamped so callers never see a negative value.
        /// </summary>
        public static float RelicCooldownRemaining => Mathf.Max(0f, s_relicCooldownRemaining);
        /// <summary>
        /// Configured cooldown with a 10 s floor, or 600 s if the config entry is absent. Example:
        /// a configured 4 gives 10, and 900 gives 900.
        /// </summary>
        public static float RelicMaxCooldown => RPClassConfig.HunterRelicCooldown != null ? Mathf.Max(10f, RPClassConfig.HunterRelicCooldown.Value) : 600f;
        /// <summary>
        /// Configured Dead Eye duration with a 3 s floor, or 30 s without a config entry.
        /// ExecuteDeadEye writes this value over the prefab's ttl on each activation.
        /// </summary>
        public static float RelicDuration => RPClassConfig.HunterRelicDuration != null ? Mathf.Max(3f, RPClassConfig.HunterRelicDuration.Value) : 30f;

        /// <summary>
        /// Must run before any Dead Eye or Wild Hunt Fury buff is applied, because both paths need
        /// the stored instances. The 4 s ttl given here matches the value ApplyWildHuntFuryBuff
        /// forces.
        /// </summary>
        public static void RegisterEvolutionStatusEffects()
        {
            s_deadEyePrefab = CreateCustomSE<SE_RPDeadEye>(DeadEyeEffectName, "$rp_se_dead_eye", "$rp_se_dead_eye_desc", RPIcons.GetEvolutionNodeIcon("hunter_relic1"), 30f);
            s_wildHuntPrefab = CreateCustomSE<SE_RPWildHuntFury>(WildHuntFuryEffectName, "$rp_se_wild_hunt", "$rp_se_wild_hunt_desc", RPIcons.GetEvolutionNodeIcon("hunter_ultb"), 4f);
        }

        /// <summary>
        /// Creates a runtime ScriptableObject of the requested status effect type, fills in its
        /// display fields and registers it with Jotunn's ItemManager. The returned object is kept
        /// and passed to AddStatusEffect as the template.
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
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, fixReference: false));
            return se;
        }

        /// <summary>
        /// Removes both evolution buffs with a fade when the tree is reset. The relic cooldown is
        /// not touched, so a reset does not make Dead Eye ready again.
        /// </summary>
        public static void OnHunterTreeReset(Player player)
        {
            if (player != null)
            {
                SEMan seMan = player.GetSEMan();
                if (seMan != null)
                {
                    if (seMan.HaveStatusEffect(DeadEyeHash))
                    {
                        seMan.RemoveStatusEffect(DeadEyeHash, fade: true);
                    }
                    if (seMan.HaveStatusEffect(WildHuntFuryHash))
                    {
                        seMan.RemoveStatusEffect(WildHuntFuryHash, fade: true);
                    }
                }
            }
        }

        /// <summary>
        /// The Dead Eye check used by the relic toggle, ammo refunds and piercing rules.
        /// </summary>
        public static bool HasDeadEyeActive(Character ch)
        {
            if (ch == null) return false;
            SEMan seMan = ch.GetSEMan();
            return seMan != null && seMan.HaveStatusEffect(DeadEyeHash);
        }

        /// <summary>
        /// Gives 0 when there is no player, no SEMan or no active Dead Eye, and clamps the
        /// remaining time at 0.
        /// </summary>
        public static float GetActiveDeadEyeRemaining(Player player)
        {
            if (player == null) return 0f;
            SEMan seMan = player.GetSEMan();
            if (seMan == null) return 0f;
            StatusEffect se = seMan.GetStatusEffect(DeadEyeHash);
            if (se == null) return 0f;
            return Mathf.Max(0f, se.GetRemaningTime());
        }

        /// <summary>
        /// Counts as slowed if the custom slow component is active, or if any of the vanilla Frost,
        /// Cold or Tared effects is present. The component is checked first because it needs no
        /// SEMan.
        /// </summary>
        public static bool IsTargetSlowedOrSnared(Character target)
        {
            if (target == null) return false;
            HunterEnemySlowComponent comp = target.GetComponent<HunterEnemySlowComponent>();
            if (comp != null && comp.IsActive)
            {
                return true;
            }
            SEMan seMan = target.GetSEMan();
            if (seMan != null)
            {
                if (seMan.HaveStatusEffect(FrostEffectHash) || seMan.HaveStatusEffect(ColdEffectHash) || seMan.HaveStatusEffect(TaredEffectHash))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Refreshes rather than stacks. If the buff is present, its ttl is reset to 4 and its
        /// timer restarted, so repeated triggers keep it at 4 s from the latest trigger instead of
        /// adding time. A new instance gets the same treatment in case the template's ttl differs.
        /// </summary>
        public static void ApplyWildHuntFuryBuff(Player hunter)
        {
            if (hunter == null || hunter.IsDead() || s_wildHuntPrefab == null) return;
            SEMan seMan = hunter.GetSEMan();
            if (seMan == null) return;
            StatusEffect existing = seMan.GetStatusEffect(WildHuntFuryHash);
            if (existing != null)
            {
                existing.m_ttl = 4f;
                existing.ResetTime();
            }
            else
            {
                StatusEffect added = seMan.AddStatusEffect(s_wildHuntPrefab, true, 0, 0f, -1);
                if (added != null)
                {
                    added.m_ttl = 4f;
                    added.ResetTime();
                }
            }
        }

        /// <summary>
        /// Expected once per frame with that frame's delta. The cooldown is reduced before the
        /// death and class checks, so it keeps running while the player is dead or playing another
        /// class.
        /// </summary>
        public static void UpdateLocalPlayerTick(Player local, float dt)
        {
            if (s_relicCooldownRemaining > 0f)
            {
                s_relicCooldownRemaining = Mathf.Max(0f, s_relicCooldownRemaining - dt);
            }

            if (local == null || local.IsDead()) return;
            if (RPPlayerClassManager.GetPlayerClass(local) != RPClassType.Hunter) return;

            // Node b3 adds dt to the Wet effect's private elapsed time on top of the game's own
            // update, so Wet runs out about twice as fast. Example: a 120 s Wet ends after about
            // 60 s. Effects with no ttl are skipped.
            if (RPClassEvolutionManager.HasHunterNode(local, "b3") && s_seTimeField != null)
            {
                SEMan seMan = local.GetSEMan();
                if (seMan != null)
                {
                    StatusEffect wetSe = seMan.GetStatusEffect(WetEffectHash);
                    if (wetSe != null && wetSe.m_ttl > 0f)
                    {
                        float elapsed = (float)s_seTimeField.GetValue(wetSe);
                        s_seTimeField.SetValue(wetSe, elapsed + dt);
                    }
                }
            }
        }

        /// <summary>
        /// Acts as a toggle. If Dead Eye is active it is removed at once with no refund, because
        /// the cooldown began when it was activated. Otherwise activation needs the cooldown to be
        /// 0.05 s or less, which allows for float leftovers from subtracting frame times.
        /// </summary>
        public static void TryActivateOrCancelHunterRelic(Player local)
        {
            if (local == null || local.IsDead()) return;
            if (RPPlayerClassManager.GetPlayerClass(local) != RPClassType.Hunter) return;
            if (!RPClassEvolutionManager.HasHunterNode(local, "relic1")) return;

            // If already active, cancel it
            if (HasDeadEyeActive(local))
            {
                SEMan seMan = local.GetSEMan();
                if (seMan != null)
                {
                    seMan.RemoveStatusEffect(DeadEyeHash, fade: false);
                }
                return;
            }

            // Check cooldown
            if (s_relicCooldownRemaining > 0.05f)
            {
                return;
            }

            // Start activation
            s_relicCooldownRemaining = RelicMaxCooldown;
            
            ExecuteDeadEye(local);
        }

        /// <summary>
        /// Clears the caster's stagger, then adds Dead Eye with a duration of RelicDuration. The
        /// relic2 node picks the icon, the tooltip and a faster VFX burst.
        /// </summary>
        private static void ExecuteDeadEye(Player caster)
        {
            if (caster == null) return;
            RPWarriorEvolutionCombat.ClearCharacterStagger(caster);
            
            bool isUpgraded = RPClassEvolutionManager.HasHunterNode(caster, "relic2");
            SEMan seMan = caster.GetSEMan();
            
            if (seMan != null && s_deadEyePrefab != null)
            {
                // Ensure text icon/desc updated based on upgrade
                s_deadEyePrefab.m_icon = RPIcons.GetEvolutionNodeIcon(isUpgraded ? "hunter_relic2" : "hunter_relic1");
                s_deadEyePrefab.m_tooltip = isUpgraded ? "$rp_se_dead_eye_up_desc" : "$rp_se_dead_eye_desc";
                
                float baseDuration = RelicDuration;
                StatusEffect se = seMan.AddStatusEffect(s_deadEyePrefab, true, 0, 0f, -1);
                if (se != null)
                {
                    se.m_icon = s_deadEyePrefab.m_icon;
                    se.m_tooltip = s_deadEyePrefab.m_tooltip;
                    se.m_ttl = baseDuration;
                    se.ResetTime();
                }
            }

            SpawnEmeraldBurstVfx(caster.GetCenterPoint(), speed: isUpgraded ? 10.5f : 8f, count: 44);
            PlayHawkFocusAudio(caster.transform.position);
        }

        /// <summary>
        /// Makes an area burst at an empowered arrow's impact. Each living, non-player enemy of the
        /// hunter whose position is within 4.5 m of the hit point is slowed to 75% speed for 4 s
        /// and takes pierce damage.
        /// </summary>
        public static void TriggerCelestialVolleyAt(Player hunter, Vector3 hitPoint, float baseWepDmg)
        {
            if (hunter == null) return;
            SpawnEmeraldBurstVfx(hitPoint + Vector3.up * 1.4f, speed: 9.5f, count: 48);
            
            // Half the weapon damage with a floor of 8. Example: 40 gives 20, and 12 gives 8.
            float dmgAmount = Mathf.Max(8f, baseWepDmg * 0.5f);
            List<Character> allChars = Character.GetAllCharacters();
            for (int i = 0; i < allChars.Count; i++)
            {
                Character c = allChars[i];
                if (c == null || c == hunter || c.IsDead() || c.IsPlayer()) continue;
                if (!BaseAI.IsEnemy(hunter, c)) continue;
                
                if (Vector3.Distance(hitPoint, c.transform.position) > 4.5f) continue;
                
                // The slow component is added on first need and reused afterwards. The
                // speed-factor patches at the end read it.
                HunterEnemySlowComponent slowComp = c.GetComponent<HunterEnemySlowComponent>();
                if (slowComp == null)
                {
                    slowComp = c.gameObject.AddComponent<HunterEnemySlowComponent>();
                }
                slowComp.ApplySlow(speedMult: 0.75f, duration: 4f);
                
                HitData hit = new HitData();
                hit.m_damage.m_pierce = dmgAmount;
                hit.m_point = c.GetCenterPoint();
                hit.m_dir = Vector3.down;
                hit.m_skill = Skills.SkillType.None;
                hit.m_ranged = true;
                hit.SetAttacker(hunter);
                c.Damage(hit);
            }
        }

        /// <summary>
        /// Hits enemies near the line from the spear's launch point to its impact with lightning
        /// damage and a stagger. If the two points are under 0.2 m apart, a 5 m line along the
        /// hunter's look direction is used instead, which also keeps the division below from using
        /// a near-zero length.
        /// </summary>
        public static void TriggerWildHuntSpearLightningLine(Player hunter, Vector3 start, Vector3 end, float baseWepDmg)
        {
            if (hunter == null) return;
            Vector3 line = end - start;
            float dist = line.magnitude;
            if (dist < 0.2f)
            {
                line = hunter.GetLookDir() * 5f;
                dist = 5f;
            }
            Vector3 dir = line / dist;
            
            SpawnEmeraldBurstVfx(end, speed: 8.5f, count: 36);
            
            // 45% of the weapon damage with a floor of 8. Example: 30 gives 13.5.
            float lightningDmgAmount = Mathf.Max(8f, baseWepDmg * 0.45f);
            List<Character> allChars = Character.GetAllCharacters();
            for (int i = 0; i < allChars.Count; i++)
            {
                Character c = allChars[i];
                if (c == null || c == hunter || c.IsDead() || c.IsPlayer()) continue;
                if (!BaseAI.IsEnemy(hunter, c)) continue;
                
                Vector3 cPos = c.GetCenterPoint();
                // Projects the enemy's center onto the line and clamps it to a segment at least 6
                // m long. Example: a 3 m throw still reaches enemies up to 6 m along the
                // direction. A target is hit if it lies within 2.2 m of that nearest point.
                float projDist = Vector3.Dot(cPos - start, dir);
                projDist = Mathf.Clamp(projDist, 0f, Mathf.Max(6f, dist));
                Vector3 nearestPoint = start + dir * projDist;
                
                if (Vector3.Distance(cPos, nearestPoint) > 2.2f) continue;
                
                HitData hit = new HitData();
                hit.m_damage.m_lightning = lightningDmgAmount;
                hit.m_point = cPos;
                hit.m_dir = dir;
                hit.m_staggerMultiplier = 1.6f;
                hit.m_skill = Skills.SkillType.None;
                hit.SetAttacker(hunter);
                c.Damage(hit);
                // Bosses, champions and targets killed by this hit are not staggered.
                if (!c.IsDead() && !c.IsBoss() && !PelmeTec.ChampionSystem.IsChampion(c))
                {
                    c.Stagger(dir);
                }
            }
        }

        /// <summary>
        /// Puts the spear back in the inventory and equips it only if the right hand is empty, so a
        /// weapon drawn meanwhile is kept. If AddItem fails, the spear is dropped 0.8 m above the
        /// hunter's position when it has a drop prefab.
        /// </summary>
        public static void ReturnThrownSpearToHand(Player hunter, ItemDrop.ItemData spearItem)
        {
            if (hunter == null || spearItem == null) return;
            Inventory inv = hunter.GetInventory();
            if (inv != null && inv.AddItem(spearItem))
            {
                if (!hunter.IsDead())
                {
                    // Re-equip the spear in right hand if nothing else is equipped in right hand
                    ItemDrop.ItemData rightWeapon = RPClassEvolutionManager.GetEquippedRightWeapon(hunter);
                    if (rightWeapon == null)
                    {
                        hunter.EquipItem(spearItem, triggerEquipEffects: false);
                    }
                }
            }
            else
            {
                // Drop at hunter's feet if inventory is full
                if (spearItem.m_dropPrefab != null)
                {
                    ItemDrop.DropItem(spearItem, 1, hunter.transform.position + Vector3.up * 0.8f, Quaternion.identity);
                }
            }
        }

        /// <summary>
        /// Tries the sound prefabs in order and spawns only the first one found, so at most one
        /// sound plays.
        /// </summary>
        private static void PlayHawkFocusAudio(Vector3 pos)
        {
            if (ZNetScene.instance == null) return;
            string[] sfxNames = new string[] { "sfx_bow_fire", "sfx_equip_start" };
            for (int i = 0; i < sfxNames.Length; i++)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(sfxNames[i]);
                if (prefab != null)
                {
                    UnityEngine.Object.Instantiate(prefab, pos + Vector3.up * 1.2f, Quaternion.identity);
                    break;
                }
            }
        }

        /// <summary>
        /// Same first-found-wins lookup as PlayHawkFocusAudio, spawned lower to sit near ground
        /// level.
        /// </summary>
        public static void PlayTrapSnapAudio(Vector3 pos)
        {
            if (ZNetScene.instance == null) return;
            string[] sfxNames = new string[] { "sfx_metal_shield_blocked", "sfx_axe_hit" };
            for (int i = 0; i < sfxNames.Length; i++)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(sfxNames[i]);
                if (prefab != null)
                {
                    UnityEngine.Object.Instantiate(prefab, pos + Vector3.up * 0.4f, Quaternion.identity);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a one-shot particle burst at runtime. It emits only the single burst of count
        /// particles at time 0, because rateOverTime is 0 and looping is off. The object is
        /// destroyed after 1.3 s, after the 0.5 s particle lifetime ends.
        /// </summary>
        public static void SpawnEmeraldBurstVfx(Vector3 worldPos, float speed, short count)
        {
            GameObject go = new GameObject("Ixdatix_HunterEvolutionVFX");
            go.transform.position = worldPos;
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            ParticleSystemRenderer r = go.GetComponent<ParticleSystemRenderer>();
            if (r != null)
            {
                // Falls back to a legacy additive shader. If neither shader is found, the renderer
                // keeps its default material and the green tint comes only from startColor.
                Shader s = Shader.Find("Particles/Standard Unlit");
                if (s == null) s = Shader.Find("Legacy Shaders/Particles/Additive");
                if (s != null)
                {
                    Material mat = new Material(s);
                    mat.color = new Color(0.28f, 0.98f, 0.56f, 0.92f);
                    r.material = mat;
                }
            }
            var main = ps.main;
            main.loop = false;
            main.startLifetime = 0.5f;
            main.startSpeed = speed;
            main.startSize = 0.26f;
            main.startColor = new Color(0.32f, 1f, 0.58f, 0.94f);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            
            var emission = ps.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, count) });
            
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.35f;
            
            ps.Play();
            UnityEngine.Object.Destroy(go, 1.3f);
        }

        // ---- Patches ----

        [HarmonyPatch(typeof(Attack), "UseAmmo")]
        public static class Patch_Attack_UseAmmo_HunterAmmoMastery
        {
            /// <summary>
            /// Runs only when UseAmmo returned true, for the local hunter. During Dead Eye every
            /// shot refunds one ammo. Otherwise node a2 gives a 35% chance of a refund.
            /// </summary>
            public static void Postfix(Attack __instance, bool __result, ItemDrop.ItemData ammoItem)
            {
                if (!__result || __instance == null || ammoItem == null || s_atkCharField == null) return;
                Player player = s_atkCharField.GetValue(__instance) as Player;
                if (player == null || player != Player.m_localPlayer) return;
                if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Hunter) return;

                bool isDeadEye = HasDeadEyeActive(player);
                // a2 is not rolled during Dead Eye, where the refund is already certain.
                bool hasAmmoMastery = !isDeadEye && RPClassEvolutionManager.HasHunterNode(player, "a2");
                bool proc = hasAmmoMastery && UnityEngine.Random.value < 0.35f;
                if (!isDeadEye && !proc) return;

                Inventory inv = player.GetInventory();
                if (inv == null) return;

                // If the consumed stack is still in the inventory, one is added back to it. If it
                // was used up, a one-item clone is added instead.
                if (ammoItem.m_stack > 0 && inv.ContainsItem(ammoItem))
                {
                    ammoItem.m_stack += 1;
                }
                else
                {
                    ItemDrop.ItemData refund = ammoItem.Clone();
                    refund.m_stack = 1;
                    inv.AddItem(refund);
                }
            }
        }

        [HarmonyPatch(typeof(Projectile), "Setup")]
        public static class Patch_Projectile_Setup_HunterEvolution
        {
            /// <summary>
            /// The prefix changes arguments before the original Setup uses them. The velocity
            /// passed by ref is scaled 1.3 for bows and crossbows with a1, and spear hit damage is
            /// scaled 1.3 with b1.
            /// </summary>
            public static void Prefix(Character owner, ref Vector3 velocity, HitData hitData, ItemDrop.ItemData item)
            {
                Player player = owner as Player;
                if (player == null || player != Player.m_localPlayer) return;
                if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Hunter) return;

                // No item means SkillType.None, which matches none of the branches below.
                Skills.SkillType sk = item != null && item.m_shared != null ? item.m_shared.m_skillType : Skills.SkillType.None;
                
                // a1: Velocity multiplier (1.3x projectile flight speed)
                if (sk == Skills.SkillType.Bows || sk == Skills.SkillType.Crossbows)
                {
                    if (RPClassEvolutionManager.HasHunterNode(player, "a1"))
                    {
                        velocity = velocity * 1.3f;
                    }
                }
                
                // b1: Spear damage scaled by 1.3x
                if (sk == Skills.SkillType.Spears && hitData != null)
                {
                    if (RPClassEvolutionManager.HasHunterNode(player, "b1"))
                    {
                        SE_RPClass.ScaleCombatDamageOnly(ref hitData.m_damage, 1.3f);
                    }
                }
            }

            /// <summary>
            /// Runs after Setup has set m_skill and m_damage, then tags eligible projectiles with a
            /// component that OnHit reads. BaseWeaponDamage has a floor of 8 and feeds the volley
            /// and lightning damage.
            /// </summary>
            public static void Postfix(Projectile __instance, Character owner, ItemDrop.ItemData item)
            {
                if (__instance == null) return;
                Player player = owner as Player;
                if (player == null || player != Player.m_localPlayer) return;
                if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Hunter) return;
                if (__instance.m_skill != Skills.SkillType.Bows && __instance.m_skill != Skills.SkillType.Crossbows && __instance.m_skill != Skills.SkillType.Spears) return;

                HunterProjectileComponent comp = __instance.gameObject.GetComponent<HunterProjectileComponent>();
                if (comp == null)
                {
                    comp = __instance.gameObject.AddComponent<HunterProjectileComponent>();
                }
                comp.Owner = player;
                comp.LaunchPos = __instance.transform.position;
                comp.BaseWeaponDamage = Mathf.Max(8f, __instance.m_damage.GetTotalDamage());
                
                // Whether this projectile counts as an empowered combo shot comes from the
                // consecutive-shot tracker, looked up by the projectile's instance ID.
                bool isEmpowered = RPHarmonyPatches.HunterConsecutiveShotTracker.WasProjectileEmpowered(__instance.GetInstanceID());
                comp.IsEmpoweredComboShot = isEmpowered;
                
                // Piercing: with the upgraded Dead Eye active, arrows pierce 1 target.
                // Empowered shots with a2 pierce up to 12 targets.
                int pierces = 0;
                // Max keeps the larger count when both rules apply. Dead Eye with relic2 plus an
                // empowered a2 shot gives 12, not 13.
                if (__instance.m_skill == Skills.SkillType.Bows || __instance.m_skill == Skills.SkillType.Crossbows)
                {
                    if (HasDeadEyeActive(player) && RPClassEvolutionManager.HasHunterNode(player, "relic2"))
                    {
                        pierces = Mathf.Max(pierces, 1);
                    }
                    if (isEmpowered && RPClassEvolutionManager.HasHunterNode(player, "a2"))
                    {
                        pierces = Mathf.Max(pierces, 12);
                    }
                }
                comp.RemainingPierces = pierces;
                
                // ultA: Celestial Volley. If empowered, trigger volley on impact.
                comp.TriggerCelestialVolley = isEmpowered && RPClassEvolutionManager.HasHunterNode(player, "ultA");
                
                // b1: Return thrown spears on impact.
                comp.AutoReturnSpear = __instance.m_skill == Skills.SkillType.Spears && RPClassEvolutionManager.HasHunterNode(player, "b1");
                
                // ultB: Wild Hunt's Verdict. Launch spear lightning.
                comp.TriggerWildHuntLightning = __instance.m_skill == Skills.SkillType.Spears && RPClassEvolutionManager.HasHunterNode(player, "ultB");
            }
        }

        [HarmonyPatch(typeof(Projectile), "OnHit")]
        public static class Patch_Projectile_OnHit_HunterEvolution
        {
            /// <summary>
            /// High priority lets this prefix run before normal-priority prefixes. Returning false
            /// makes Harmony skip the original OnHit, which is how a piercing arrow keeps flying.
            /// </summary>
            [HarmonyPriority(Priority.High)]
            public static bool Prefix(Projectile __instance, Collider collider, Vector3 hitPoint, bool water)
            {
                if (__instance == null) return true;
                HunterProjectileComponent comp = __instance.GetComponent<HunterProjectileComponent>();
                if (comp == null || comp.Owner == null) return true;

                // Handle Piercing Precision pass-throughs
                if (!water && collider != null)
                {
                    GameObject hitObj = Projectile.FindHitObject(collider);
                    Character targetChar = hitObj != null ? hitObj.GetComponent<Character>() : null;
                    // Collisions with the owner fall through to the code below the character
                    // check.
                    if (targetChar != null && targetChar != comp.Owner)
                    {
                        int targetId = targetChar.GetInstanceID();
                        // A target this projectile has already pierced is ignored and the
                        // projectile continues.
                        if (comp.AlreadyHitIds.Contains(targetId))
                        {
                            return false; // Pass through already hit targets
                        }

                        // Check if Celestial Volley is triggered on primary hit impact
                        if (comp.TriggerCelestialVolley)
                        {
                            comp.TriggerCelestialVolley = false;
                            TriggerCelestialVolleyAt(comp.Owner, hitPoint, comp.BaseWeaponDamage);
                        }

                        // Piercing path: record the target, use up one pierce, notify the tracker,
                        // deal damage directly, then stop further collisions with this collider.
                        // When the count reaches 0, the next character hit goes through vanilla
                        // OnHit.
                        if (comp.RemainingPierces > 0)
                        {
                            comp.AlreadyHitIds.Add(targetId);
                            comp.RemainingPierces--;

                            // Notify consecutive shot tracker of fires/hits
                            RPHarmonyPatches.HunterConsecutiveShotTracker.OnProjectileHitCollider(__instance, collider, water);

                            // Deal the projectile's damage ourselves
                            Vector3 vel = s_projVelField != null ? (Vector3)s_projVelField.GetValue(__instance) : __instance.transform.forward * 20f;
                            HitData hit = new HitData();
                            // A copy of the projectile's damage, so each pierced target takes the
                            // full amount.
                            hit.m_damage = __instance.m_damage.Clone();
                            hit.m_point = hitPoint;
                            hit.m_dir = vel.normalized;
                            hit.m_pushForce = __instance.m_attackForce;
                            hit.m_backstabBonus = __instance.m_backstabBonus;
                            hit.m_staggerMultiplier = 1f;
                            hit.m_ranged = true;
                            hit.m_skill = __instance.m_skill;
                            hit.SetAttacker(comp.Owner);
                            
                            targetChar.Damage(hit);
                            SpawnEmeraldBurstVfx(hitPoint, speed: 5f, count: 16);
                            
                            // Ignore collisions between projectile and target collider permanently so we don't hit it again
                            Collider[] colliders = __instance.GetComponentsInChildren<Collider>();
                            if (colliders != null)
                            {
                                for (int i = 0; i < colliders.Length; i++)
                                {
                                    if (colliders[i] != null)
                                    {
                                        Physics.IgnoreCollision(colliders[i], collider, ignore: true);
                                    }
                                }
                            }
                            
                            return false; // Skip standard projectile damage and continue in flight!
                        }
                    }
                }

                // Normal hit
                if (comp.TriggerWildHuntLightning)
                {
                    comp.TriggerWildHuntLightning = false;
                    TriggerWildHuntSpearLightningLine(comp.Owner, comp.LaunchPos, hitPoint, comp.BaseWeaponDamage);
                    ApplyWildHuntFuryBuff(comp.Owner);
                }
                
                // Must happen in this prefix, before the original OnHit runs. Clearing the spawn
                // item and m_respawnItemOnHit stops vanilla from dropping the spear while it is
                // also returned to the inventory.
                if (comp.AutoReturnSpear && s_projSpawnItemField != null)
                {
                    ItemDrop.ItemData spawnItem = s_projSpawnItemField.GetValue(__instance) as ItemDrop.ItemData;
                    if (spawnItem != null)
                    {
                        // Clear spawn item pointer to avoid regular item spawn drop dupe when destroyed
                        s_projSpawnItemField.SetValue(__instance, null);
                        __instance.m_respawnItemOnHit = false;
                        
                        // Return to Hunter's inventory
                        ReturnThrownSpearToHand(comp.Owner, spawnItem);
                    }
                }

                return true; // Allow standard impact processing
            }
        }

        [HarmonyPatch(typeof(Player), "Dodge")]
        public static class Patch_Player_Dodge_HunterSnareTrap
        {
            /// <summary>
            /// Runs after Dodge and acts only if the player is actually in a dodge, for local
            /// hunters with b2. Traps have a 10 s cooldown, or 5 s with ultB, tracked by the static
            /// timestamp.
            /// </summary>
            public static void Postfix(Player __instance)
            {
                if (__instance == null || __instance != Player.m_localPlayer || __instance.IsDead()) return;
                if (!__instance.InDodge()) return;
                if (!RPClassEvolutionManager.HasHunterNode(__instance, "b2")) return;

                bool hasUltB = RPClassEvolutionManager.HasHunterNode(__instance, "ultB");
                float cooldown = hasUltB ? 5f : 10f;
                
                if (Time.time - s_lastTrapDropTime < cooldown) return;
                s_lastTrapDropTime = Time.time;

                // Derived base damage
                float baseDmg = 22f; // default fallback
                ItemDrop.ItemData rightWeapon = RPClassEvolutionManager.GetEquippedRightWeapon(__instance);
                if (rightWeapon != null)
                {
                    baseDmg = Mathf.Max(14f, rightWeapon.GetDamage().GetTotalDamage() * 0.45f);
                }

                // A bare GameObject 0.12 m above the player's feet. HunterSnareTrapZone.Init gives
                // it the owner, the damage and the ultB flag.
                GameObject go = new GameObject("Ixdatix_HunterSnareTrap");
                go.transform.position = __instance.transform.position + Vector3.up * 0.12f;
                HunterSnareTrapZone zone = go.AddComponent<HunterSnareTrapZone>();
                zone.Init(__instance, baseDmg, hasUltB);
                
                SpawnEmeraldBurstVfx(go.transform.position + Vector3.up * 0.2f, speed: 3.5f, count: 18);
            }
        }

        [HarmonyPatch(typeof(Character), "GetJogSpeedFactor")]
        public static class Patch_Character_GetJogSpeedFactor_HunterSnare
        {
            /// <summary>
            /// Multiplies a non-player's jog factor by the slow component's multiplier while it is
            /// active. Example: 0.75 from Celestial Volley turns 1.0 into 0.75.
            /// </summary>
            public static void Postfix(Character __instance, ref float __result)
            {
                if (__instance == null || __instance.IsPlayer()) return;
                HunterEnemySlowComponent slowComp = __instance.GetComponent<HunterEnemySlowComponent>();
                if (slowComp != null && slowComp.IsActive)
                {
                    __result *= slowComp.SpeedMultiplier;
                }
            }
        }

        [HarmonyPatch(typeof(Character), "GetRunSpeedFactor")]
        public static class Patch_Character_GetRunSpeedFactor_HunterSnare
        {
            /// <summary>
            /// Same slow for the run factor, so the slow applies whether the character jogs or
            /// runs.
            /// </summary>
            public static void Postfix(Character __instance, ref float __result)
            {
                if (__instance == null || __instance.IsPlayer()) return;
                HunterEnemySlowComponent slowComp = __instance.GetComponent<HunterEnemySlowComponent>();
                if (slowComp != null && slowComp.IsActive)
                {
                    __result *= slowComp.SpeedMultiplier;
                }
            }
        }
    }
}
