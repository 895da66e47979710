/*
 * Layers a class system onto the game's player stats, combat damage, status effects, projectiles,
 * block power, eitr costs, trader stock, item use and HUD through Harmony prefix and postfix
 * hooks. Each hook reads the player's class from RPPlayerClassManager and the unlocked evolution
 * nodes from RPClassEvolutionManager, then adjusts the game value in place. Some hooks share
 * static state: the BlockAttack prefix sets a multiplier that GetBlockPower reads, Attack.Start
 * feeds the sorcerer free-cast counter read by GetAttackEitr and the HUD, and projectile Setup,
 * OnHit and destroy events drive the hunter combo tracker. Guardian Power extensions go through a
 * per-player RPC that is registered in Character.Awake and invoked on activation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelroNix
{
    /// <summary>
    /// Holds the nested patch classes plus the Guardian Power helpers and the hunter and sorcerer
    /// trackers that several patches share.
    /// </summary>
    public static class RPHarmonyPatches
    {
        // Sorcerer Guardian Power duration: world RPC so remote PvP targets receive the longer buff.
        internal const string RpcSorcererExtendGuardianPower = "CRP_RPC_ExtendGP";

        /// <summary>Guardian Power effects are named GP_*; otherwise an effect with a cooldown of at least 600s counts as one.</summary>
        internal static bool IsGuardianPowerEffect(StatusEffect se)
        {
            // A null effect is never a Guardian Power, so callers can pass lookup results straight
            // in.
            if (se == null)
            {
                return false;
            }
            string n = se.name;
            // The prefix test ignores case, so "gp_x" also matches; a null or empty name skips it
            // and falls through to the cooldown rule.
            if (!string.IsNullOrEmpty(n) && n.StartsWith("GP_", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // Cooldown fallback: an effect with a 1200 s cooldown counts, one with 300 s does not.
            return se.m_cooldown >= 600f;
        }

        /// <summary>
        /// Sets a player's Guardian Power effect to a given TTL on this client. It is called by the
        /// RPC handler for remote players and directly for players this client owns. A zero hash or
        /// a TTL that is non-positive, NaN or infinite is ignored. An existing effect is changed
        /// only if it passes IsGuardianPowerEffect; a missing effect is added from the ObjectDB
        /// prefab only when that prefab qualifies. So a hash that names any other effect changes
        /// nothing.
        /// </summary>
        internal static void ApplyExtendedGuardianDurationLocal(Player targetPlayer, int gpNameHash, float targetTtlSeconds)
        {
            if (targetPlayer == null || gpNameHash == 0 || targetTtlSeconds <= 0f
                || float.IsNaN(targetTtlSeconds) || float.IsInfinity(targetTtlSeconds))
            {
                return;
            }
            SEMan sem = targetPlayer.GetSEMan();
            if (sem == null)
            {
                return;
            }
            // Looks up the live effect instance by name hash, not the prefab.
            StatusEffect se = sem.GetStatusEffect(gpNameHash);
            if (se != null)
            {
                // An existing effect with this hash that is not a Guardian Power is left as it is.
                if (!IsGuardianPowerEffect(se))
                {
                    return;
                }
            }
            else if (ObjectDB.instance != null)
            {
                // The effect is absent, so it is created from the prefab with its timer reset, and
                // the TTL below is then applied to the new instance.
                StatusEffect prefab = ObjectDB.instance.GetStatusEffect(gpNameHash);
                if (prefab != null && IsGuardianPowerEffect(prefab))
                {
                    se = sem.AddStatusEffect(prefab, resetTime: true, 0, 0f, -1);
                }
            }
            if (se != null)
            {
                // The TTL is written first and ResetTime follows, so the effect runs the whole
                // extended time from now rather than from when it started.
                se.m_ttl = targetTtlSeconds;
                se.ResetTime();
            }
        }

        // 1. Intercepção do cálculo da comida (bônus de HP, Stamina e Eitr por classe)
        [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
        public static class Patch_Player_GetTotalFoodValue
        {
            /// <summary>
            /// Runs after the game has summed the active foods into hp, stamina and eitr. A Beggar
            /// with the root passive gets a share of every active food's base values. For example,
            /// a food with 50 health and a multiplier of 0.2 adds 10 hp. Every class then gets its
            /// flat base bonuses, which are added after the proportional part and so are not scaled
            /// by it.
            /// </summary>
            public static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
            {
                var cls = RPPlayerClassManager.GetPlayerClass(__instance);
                // Classless players keep the game's totals unchanged.
                if (cls == RPClassType.None) return;

                // Beggar Evolution Root: bônus proporcional aos valores das comidas ativas.
                if (cls == RPClassType.Beggar && RPClassEvolutionManager.IsRootPassiveUnlocked(__instance, RPClassType.Beggar))
                {
                    float foodBonus = RPBeggarEvolutionCombat.GetBeggarFoodBonusMultiplier(__instance);
                    if (foodBonus > 0f)
                    {
                        // Null entries in the food list are skipped so one bad slot does not stop
                        // the loop.
                        var foods = __instance.GetFoods();
                        if (foods != null)
                        {
                            for (int i = 0; i < foods.Count; i++)
                            {
                                var food = foods[i];
                                if (food == null) continue;
                                hp += food.m_health * foodBonus;
                                stamina += food.m_stamina * foodBonus;
                                eitr += food.m_eitr * foodBonus;
                            }
                        }
                    }
                }

                // The flat bonuses come from the class table, one value each for hp, stamina and
                // eitr.
                RPPlayerClassManager.GetClassBaseStatBonuses(cls, out float hpB, out float stB, out float eiB);
                hp += hpB;
                stamina += stB;
                eitr += eiB;
            }
        }

        // 1b. Intercepção do cálculo base de HP da comida
        [HarmonyPatch(typeof(Player), "GetBaseFoodHP")]
        public static class Patch_Player_GetBaseFoodHP
        {
            /// <summary>
            /// Adds only the class HP bonus to the base food HP, keeping this value in step with
            /// the HP bonus already added in GetTotalFoodValue; the stamina and eitr outputs are
            /// discarded.
            /// </summary>
            public static void Postfix(Player __instance, ref float __result)
            {
                var cls = RPPlayerClassManager.GetPlayerClass(__instance);
                if (cls == RPClassType.None) return;

                RPPlayerClassManager.GetClassBaseStatBonuses(cls, out float hpB, out _, out _);
                __result += hpB;
            }
        }

        // 1c. Intercepção do consumo da comida para aplicar duração estendida para o Beggar (passivo RAIZ)
        [HarmonyPatch(typeof(Player), "EatFood")]
        public static class Patch_Player_EatFood
        {
            /// <summary>
            /// Runs after EatFood and acts only when eating succeeded. For a Beggar with the root
            /// passive it finds the active food entry for the item just eaten and sets its
            /// remaining time to burn time × (1 + bonus). For example, a burn time of 1800 s with a
            /// bonus of 0.5 becomes 2700 s.
            /// </summary>
            public static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
            {
                // Any missing player, item or shared data stops the patch before the class
                // lookups.
                if (!__result || __instance == null || item == null || item.m_shared == null) return;

                if (RPPlayerClassManager.GetPlayerClass(__instance) != RPClassType.Beggar) return;

                if (!RPClassEvolutionManager.IsRootPassiveUnlocked(__instance, RPClassType.Beggar)) return;

                // A bonus of zero or less leaves the game's timer as it is, so a negative config
                // value can never shorten food.
                float dur = RPClassConfig.BeggarFoodDurationBonus.Value;
                if (dur <= 0f) return;

                var foods = __instance.GetFoods();
                if (foods == null) return;

                for (int i = 0; i < foods.Count; i++)
                {
                    var b = foods[i];
                    // Entries are matched on the shared name token; only the first match is
                    // changed because of the break below.
                    if (b != null && b.m_item != null && b.m_item.m_shared != null && 
                        b.m_item.m_shared.m_name == item.m_shared.m_name)
                    {
                        b.m_time = item.m_shared.m_foodBurnTime * (1f + dur);
                        break;
                    }
                }
            }
        }

        // 2. Atualização contínua de classe e visual do jogador local (sincronização e auto-spawn de UI)
        [HarmonyPatch(typeof(Player), "Update")]
        public static class Patch_Player_Update
        {
            /// <summary>
            /// Seconds since the last ZDO sync. It is static, but only the local player reaches the
            /// code that uses it.
            /// </summary>
            private static float s_syncTimer = 0f;
            /// <summary>
            /// Countdown that holds back class checks after death or a transition.
            /// </summary>
            private static float s_spawnCheckDelay = 0f; // Prevent spawning immediately on the same frame as IsDead() == false

            /// <summary>
            /// Runs each frame for the local player only. It ticks both class UIs and the warrior
            /// combat logic, then either opens class selection for a classless player or, once a
            /// second, pushes class and evolution data to the ZDO and re-applies class status
            /// effects.
            /// </summary>
            public static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer) return;

                // These ticks run before the death and transition check, so they keep running
                // while the player is dead or teleporting.
                RPClassSelectionUI.UpdateTick();
                RPClassTreeUI.UpdateTick();
                RPWarriorEvolutionCombat.UpdateLocalPlayerTick(__instance, Time.deltaTime);

                // Adia a verificação de classe enquanto o personagem está morto ou em transição
                if (__instance.IsDead() || __instance.IsTeleporting() || __instance.InIntro() || __instance.InCutscene())
                {
                    // Every frame spent in one of these states re-arms the delay, so checks resume
                    // 0.65 s after the last such frame.
                    s_spawnCheckDelay = 0.65f; // Reset spawn check cooldown upon death or transition
                    return;
                }

                // Counts the delay down by frame time and skips the class check until it runs out.
                if (s_spawnCheckDelay > 0f)
                {
                    s_spawnCheckDelay -= Time.deltaTime;
                    return;
                }

                var cls = RPPlayerClassManager.GetPlayerClass(__instance);
                if (cls == RPClassType.None)
                {
                    // Skipped while the selection UI is already open or the game menu is shown, so
                    // the UI is not opened twice or over the menu.
                    if (!RPClassSelectionUI.IsOpen && !Menu.IsVisible())
                    {
                        RPClassSelectionUI.Open(false, false);
                    }
                }
                else
                {
                    // Sincronização contínua na propriedade da ZDO caso algo tenha mudado
                    s_syncTimer += Time.deltaTime;
                    // Throttles the sync to about once a second; the timer is reset to zero, so
                    // any overshoot past 1.0 is dropped rather than carried over.
                    if (s_syncTimer >= 1.0f)
                    {
                        s_syncTimer = 0;
                        RPPlayerClassManager.SyncClassToZDO(__instance, cls);
                        RPClassEvolutionManager.SyncEvolutionToZDO(__instance);
                        RPPlayerClassManager.EnsureStatusEffects(__instance, cls);
                    }
                }
            }
        }

        // 2b. Sincronização ao renascer/spawnar
        [HarmonyPatch(typeof(Player), "OnSpawned")]
        public static class Patch_Player_OnSpawned
        {
            /// <summary>
            /// On spawn, the local player's class and evolution are written to the ZDO, class
            /// status effects are ensured and max vitals are recomputed without refilling. A
            /// classless player is skipped here; the Update patch opens selection instead.
            /// </summary>
            public static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer) return;

                var cls = RPPlayerClassManager.GetPlayerClass(__instance);
                if (cls != RPClassType.None)
                {
                    RPPlayerClassManager.SyncClassToZDO(__instance, cls);
                    RPClassEvolutionManager.SyncEvolutionToZDO(__instance);
                    RPPlayerClassManager.EnsureStatusEffects(__instance, cls);
                    RPPlayerClassManager.RefreshMaxVitals(__instance, refill: false);
                }
            }
        }

        // 5. Bloqueio estrito de movimentação e habilidades enquanto a tela de Classe estiver aberta
        [HarmonyPatch(typeof(Player), "TakeInput")]
        public static class Patch_Player_TakeInput
        {
            /// <summary>
            /// While either class UI is open, the original TakeInput is skipped and reported as
            /// false, so the player gets no movement or ability input. This applies to any Player
            /// instance that calls it.
            /// </summary>
            public static bool Prefix(ref bool __result)
            {
                if (RPClassSelectionUI.IsOpen || RPClassTreeUI.IsOpen)
                {
                    __result = false;
                    return false;
                }
                return true;
            }
        }

        // 9. Controle central de invulnerabilidade durante escolha inicial
        [HarmonyPatch(typeof(Character), "RPC_Damage")]
        public static class Patch_Character_RPC_Damage
        {
            /// <summary>
            /// Runs before the central damage RPC and changes the hit in place. The order is:
            /// invulnerability for classless players, reductions by victim state, bonuses by target
            /// state, then attacker-class bonuses. Most steps multiply, so their order only matters
            /// for the thief's poison conversion and the additive parry bonus. It returns false
            /// only to cancel damage for a classless player.
            /// </summary>
            public static bool Prefix(Character __instance, HitData hit)
            {
                if (__instance == null || hit == null) return true;

                // With the config set, a player who has not chosen a class takes no damage at all,
                // because returning false skips the original RPC.
                if (RPClassConfig.InvulnerableDuringInitialChoice.Value && __instance.IsPlayer())
                {
                    var p = __instance as Player;
                    if (p != null && RPPlayerClassManager.GetPlayerClass(p) == RPClassType.None)
                    {
                        return false; // Cancela o dano completamente no RPC central
                    }
                }

                if (__instance.IsPlayer())
                {
                    var victimPlayer = __instance as Player;
                    // These defensive states or the "ultA" node with a raised shield remove
                    // knockback from the hit but leave its damage as it is.
                    if (RPWarriorEvolutionCombat.HasImmortalRageActive(__instance)
                        || RPKnightEvolutionCombat.HasUltimateDefenseActive(__instance)
                        || (victimPlayer != null && RPClassEvolutionManager.HasKnightNode(victimPlayer, "ultA")
                            && SE_RPClass.IsRaisingShield(victimPlayer)))
                        hit.m_pushForce = 0f;

                    // Titan Shell scales the damage by 0.75, so a 100 damage hit becomes 75.
                    if (RPWarriorEvolutionCombat.HasTitanShellActive(__instance))
                        SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 0.75f);

                    // With the "a2" node and a raised shield only the elemental types drop by 15%;
                    // for example 40 fire becomes 34 and physical damage is untouched.
                    if (victimPlayer != null && RPClassEvolutionManager.HasKnightNode(victimPlayer, "a2")
                        && SE_RPClass.IsRaisingShield(victimPlayer))
                    {
                        hit.m_damage.m_fire *= 0.85f;
                        hit.m_damage.m_frost *= 0.85f;
                        hit.m_damage.m_lightning *= 0.85f;
                        hit.m_damage.m_poison *= 0.85f;
                        hit.m_damage.m_spirit *= 0.85f;
                    }
                }
                else
                {
                    // Non-player victims: a sundered target takes 15% more generic and physical
                    // damage, so 100 slash becomes 115.
                    if (RPWarriorEvolutionCombat.IsTargetValhallaSundered(__instance))
                    {
                        hit.m_damage.m_damage *= 1.15f;
                        hit.m_damage.m_blunt *= 1.15f;
                        hit.m_damage.m_slash *= 1.15f;
                        hit.m_damage.m_pierce *= 1.15f;
                    }

                    // An elementally breached target takes 20% more of each elemental type, so 50
                    // frost becomes 60.
                    if (RPSorcererEvolutionCombat.IsTargetElementalBreached(__instance))
                    {
                        hit.m_damage.m_fire *= 1.2f;
                        hit.m_damage.m_frost *= 1.2f;
                        hit.m_damage.m_lightning *= 1.2f;
                        hit.m_damage.m_poison *= 1.2f;
                        hit.m_damage.m_spirit *= 1.2f;
                    }

                    // Characters carrying the skeleton empower component with the ward flag take
                    // 25% less combat damage.
                    var skeletonEmpower = __instance.GetComponent<SorcererSkeletonEmpowerComponent>();
                    if (skeletonEmpower != null && skeletonEmpower.HasCovenWard)
                        SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 0.75f);
                }

                // The attacker can be null for damage without a source, and every later check
                // guards against that.
                Character attacker = hit.GetAttacker();
                // A player hit by a non-player attacker that the thief has poisoned takes 15%
                // less.
                if (__instance.IsPlayer() && attacker != null && !attacker.IsPlayer()
                    && RPThiefEvolutionCombat.IsEnemyPoisonedByThief(attacker))
                    SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 0.85f);

                // Sorcerer b2: esqueletos aliados invocados perto do jogador local causam +30% de dano
                Player owner = Player.m_localPlayer;
                // The "b2" check is made against the local player, not the victim: a friendly
                // summoned skeleton within 35 m of the local player deals 30% more, whoever it
                // hits.
                if (owner != null && attacker != null && !attacker.IsPlayer() && RPClassEvolutionManager.HasSorcererNode(owner, "b2") && RPSorcererEvolutionCombat.IsFriendlySummonedSkeleton(attacker, owner) && Vector3.Distance(owner.transform.position, attacker.transform.position) <= 35f)
                {
                    SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 1.30f);
                }

                // The attacker-class bonuses apply only when the attacker is a player and is not
                // hitting itself.
                var attackerPlayer = attacker as Player;
                if (attackerPlayer != null && __instance != (Character)attackerPlayer)
                {
                    var attackerClass = RPPlayerClassManager.GetPlayerClass(attackerPlayer);

                    // Knight: parry contra inimigos (não jogadores) em stagger — dano extra antes da armadura do alvo.
                    if (attackerClass == RPClassType.Knight && !__instance.IsPlayer() && __instance.IsStaggering())
                    {
                        // Parry bonus: the config value plus 0.15 with "b1"; for example a config
                        // of 0.25 gives a 1.40 multiplier on a staggered non-player.
                        float parryBonus = RPClassConfig.KnightParriedEnemyDamageBonus.Value;
                        if (RPClassEvolutionManager.HasKnightNode(attackerPlayer, "b1"))
                            parryBonus += 0.15f;
                        if (parryBonus > 0f)
                            SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 1f + parryBonus);
                    }

                    // Warrior
                    if (attackerClass == RPClassType.Warrior)
                    {
                        // The health percentage is a 0..1 ratio.
                        float hpRatio = __instance.GetHealthPercentage();
                        bool hasExecutioner = RPClassEvolutionManager.HasWarriorNode(attackerPlayer, "b3");

                        // Full health is taken as 0.999 or more to allow for float rounding; with
                        // "b3" a target at or below 30% also gets the bonus. For example, a target
                        // at 20% with "b3" qualifies and one at 50% does not.
                        if (hpRatio >= 0.999f || (hasExecutioner && hpRatio <= 0.30f))
                        {
                            float fullHpBonus = RPClassConfig.WarriorFullHPEnemyDamageBonus.Value;
                            if (fullHpBonus > 0f)
                                SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 1f + fullHpBonus);
                        }

                        // "b3" against a staggered non-player multiplies by a further 1.35, on top
                        // of any full-health bonus above.
                        if (hasExecutioner && !__instance.IsPlayer() && __instance.IsStaggering())
                            SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 1.35f);

                        // Only melee hits with a heavy two-handed weapon and the "b1" node raise
                        // the stagger multiplier by 25% and add the resistance pierce.
                        if (!hit.m_ranged && RPClassEvolutionManager.HasWarriorNode(attackerPlayer, "b1"))
                        {
                            var weapon = RPClassEvolutionManager.GetEquippedRightWeapon(attackerPlayer);
                            if (RPClassEvolutionManager.IsHeavyTwoHandedMelee(weapon))
                            {
                                hit.m_staggerMultiplier *= 1.25f;
                                ApplyWeightOfSteelPhysicalPierce(__instance, ref hit.m_damage);
                            }
                        }
                    }

                    // Thief
                    if (attackerClass == RPClassType.Thief)
                    {
                        // Worked out once and used both for the backstab bonus and for the "a3"
                        // pierce.
                        bool backstabOrLeap = IsPositionalBackstabOrLeap(__instance, attackerPlayer, hit);

                        if (backstabOrLeap)
                        {
                            float backBonus = RPClassConfig.ThiefPositionalBackstabBonus.Value;
                            if (backBonus > 0f)
                            {
                                SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 1f + backBonus);
                            }

                            // The "a3" resistance pierce applies only on positional hits, after
                            // the backstab multiplier.
                            if (RPClassEvolutionManager.HasThiefNode(attackerPlayer, "a3"))
                                RPThiefEvolutionCombat.ApplyDarkBrotherhoodResistancePierce(__instance, ref hit.m_damage);
                        }

                        if (RPClassEvolutionManager.HasThiefNode(attackerPlayer, "b3"))
                        {
                            // "b3" adds 20% against targets that are poisoned or bleeding.
                            if (RPThiefEvolutionCombat.IsTargetPoisonedOrBleeding(__instance))
                                SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 1.20f);

                            // When the target is immune to poison, ignores it or strongly resists
                            // it, 60% of the poison becomes generic damage and the poison is
                            // zeroed. For example, 50 poison becomes 30 damage. Poison of 0.1 or
                            // less is left alone.
                            if (hit.m_damage.m_poison > 0.1f)
                            {
                                var poisonMods = __instance.GetDamageModifiers(null);
                                if (poisonMods.m_poison == HitData.DamageModifier.Immune
                                    || poisonMods.m_poison == HitData.DamageModifier.Ignore
                                    || poisonMods.m_poison == HitData.DamageModifier.VeryResistant)
                                {
                                    hit.m_damage.m_damage += hit.m_damage.m_poison * 0.6f;
                                    hit.m_damage.m_poison = 0f;
                                }
                            }
                        }
                    }

                    // Hunter
                    if (attackerClass == RPClassType.Hunter)
                    {
                        // The "a1" ranged bonus grows linearly from 4 m to 20 m: at 12 m the scale
                        // is 8/16 = 0.5, giving ×1.125, and from 20 m on it is capped at ×1.25.
                        if (hit.m_ranged && RPClassEvolutionManager.HasHunterNode(attackerPlayer, "a1"))
                        {
                            float dist = Vector3.Distance(attackerPlayer.transform.position, __instance.transform.position);
                            if (dist > 4f)
                            {
                                float scale = Mathf.Clamp01((dist - 4f) / 16f);
                                SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 1f + 0.25f * scale);
                            }
                        }

                        // "b3" adds 30% against targets that are slowed or snared.
                        if (RPClassEvolutionManager.HasHunterNode(attackerPlayer, "b3")
                            && RPHunterEvolutionCombat.IsTargetSlowedOrSnared(__instance))
                            SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 1.30f);
                    }
                }

                // Every other path lets the original RPC run with the adjusted hit.
                return true;
            }

            /// <summary>
            /// Decides whether a hit counts as a backstab or leap. It is public so the damage
            /// postfix uses the same rule. A melee hit with "a1" during a knife or claw secondary
            /// attack always counts. Otherwise the attacker must stand behind the victim; when the
            /// two stand on the same spot, the hit direction is used instead.
            /// </summary>
            public static bool IsPositionalBackstabOrLeap(Character victim, Player attacker, HitData hit)
            {
                if (victim == null || attacker == null || hit == null)
                {
                    return false;
                }

                if (!hit.m_ranged && RPClassEvolutionManager.HasThiefNode(attacker, "a1")
                    && RPThiefEvolutionCombat.IsInKnifeOrClawSecondaryAttack(attacker))
                {
                    return true;
                }

                // Height is removed from both vectors, so standing above or below the victim does
                // not change the result.
                Vector3 forward = victim.transform.forward;
                forward.y = 0f;

                Vector3 toAttacker = attacker.transform.position - victim.transform.position;
                toAttacker.y = 0f;

                if (forward.sqrMagnitude > 0.001f && toAttacker.sqrMagnitude > 0.001f)
                {
                    forward.Normalize();
                    toAttacker.Normalize();
                    // The dot product of the facing and the direction to the attacker falls below
                    // -0.25 when the attacker is more than about 104.5° from the victim's facing,
                    // a rear cone of about 151°.
                    float dot = Vector3.Dot(forward, toAttacker);
                    if (dot < -0.25f)
                    {
                        return true;
                    }
                }
                else if (hit.m_dir.sqrMagnitude > 0.001f && forward.sqrMagnitude > 0.001f)
                {
                    // Fallback for overlapping positions: a hit travelling the same way the victim
                    // faces (dot above 0.25) came from behind.
                    Vector3 hitDir = new Vector3(hit.m_dir.x, 0f, hit.m_dir.z).normalized;
                    float angle = Vector3.Dot(forward.normalized, hitDir);
                    if (angle > 0.25f)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>Weight of Steel: ignora parte da resistência física do alvo (blunt/slash/pierce no mesmo hit).</summary>
            private static void ApplyWeightOfSteelPhysicalPierce(Character target, ref HitData.DamageTypes dmg)
            {
                // A null target leaves the damage unchanged.
                if (target == null)
                {
                    return;
                }

                // Each physical type is scaled by the pierce multiplier for the target's modifier
                // on that type, before the game applies resistance. For example, 100 slash against
                // Resistant becomes 130.
                HitData.DamageModifiers mods = target.GetDamageModifiers();
                dmg.m_blunt *= GetResistancePierceMultiplier(mods.m_blunt);
                dmg.m_slash *= GetResistancePierceMultiplier(mods.m_slash);
                dmg.m_pierce *= GetResistancePierceMultiplier(mods.m_pierce);
            }

            /// <summary>
            /// Resistant gives 1.30, VeryResistant 1.60, and every other modifier, including
            /// normal, weak or immune, gives 1.08.
            /// </summary>
            private static float GetResistancePierceMultiplier(HitData.DamageModifier mod)
            {
                if (mod == HitData.DamageModifier.Resistant)
                {
                    return 1.30f;
                }
                if (mod == HitData.DamageModifier.VeryResistant)
                {
                    return 1.60f;
                }
                return 1.08f;
            }
        }

        // 10. Recuperação de Vida ao desferir golpe corpo a corpo e Bônus de Dano do Sorcerer
        [HarmonyPatch(typeof(Character), "Damage")]
        public static class Patch_Character_Damage_WarriorOnslaught
        {
            /// <summary>
            /// Runs after Character.Damage, and only effects that benefit the local player are
            /// handled: skeleton leech, the sorcerer magic hook and melee on-hit effects for
            /// Warrior, Thief and Hunter. Victims already dead and hits on the local player itself
            /// are skipped.
            /// </summary>
            public static void Postfix(Character __instance, HitData hit)
            {
                if (__instance == null || hit == null || __instance.IsDead())
                {
                    return;
                }

                Player p = Player.m_localPlayer;
                if (p == null || __instance == p || p.IsDead())
                {
                    return;
                }

                Character directAttacker = hit.GetAttacker();
                // With "b3", hits from a friendly skeleton within 32 m of the local player heal
                // 15% of the damage after resistance, capped at the victim's max health. For
                // example, 40 after resistance heals 6.
                if (directAttacker != null && !directAttacker.IsPlayer() && !__instance.IsPlayer()
                    && RPClassEvolutionManager.HasSorcererNode(p, "b3")
                    && RPSorcererEvolutionCombat.IsFriendlySummonedSkeleton(directAttacker, p)
                    && Vector3.Distance(p.transform.position, directAttacker.transform.position) <= 32f)
                {
                    // The hit is cloned so that applying resistance for the estimate does not
                    // change the hit the game keeps using.
                    HitData forLeech = hit.Clone();
                    HitData.DamageModifiers mods = __instance.GetDamageModifiers();
                    HitData.DamageModifier lastMod;
                    forLeech.ApplyResistance(mods, out lastMod);
                    float maxHp = __instance.GetMaxHealth();
                    float dealt = Mathf.Min(maxHp, Mathf.Max(0f, forLeech.GetTotalDamage()));
                    float healAmt = dealt * 0.15f;
                    // Heals under 0.15, which means less than 1 damage dealt, are skipped.
                    if (healAmt >= 0.15f)
                        p.Heal(healAmt, true);
                }

                // A sorcerer's hit on a non-player is passed on only when the weapon and skill
                // count as a magic or staff attack.
                if (directAttacker == p && !__instance.IsPlayer()
                    && RPPlayerClassManager.GetPlayerClass(p) == RPClassType.Sorcerer)
                {
                    var magicWeapon = RPClassEvolutionManager.GetEquippedRightWeapon(p);
                    if (RPSorcererEvolutionCombat.IsMagicOrStaffAttack(magicWeapon, hit.m_skill))
                        RPSorcererEvolutionCombat.OnSorcererMagicDamageDealt(p, __instance, hit);
                }

                // The on-hit effects below need a melee hit by the local player with a melee
                // combat skill.
                if (directAttacker == p && !hit.m_ranged && SE_RPClass.IsCombatMeleeSkill(hit.m_skill))
                {
                    if (RPPlayerClassManager.GetPlayerClass(p) == RPClassType.Warrior
                        && RPClassEvolutionManager.IsRootPassiveUnlocked(p, RPClassType.Warrior))
                    {
                        // The stack count is read after this hit is registered.
                        SE_RPBraveHeart.RegisterMeleeHit();

                        int stacks = SE_RPBraveHeart.GetActiveStacks();
                        // A negative per-stack config is clamped to zero.
                        float lifestealPerStack = Mathf.Max(0f, RPClassConfig.WarriorBloodlustLifestealPerStack.Value);
                        if (!__instance.IsPlayer())
                        {
                            HitData cloned = hit.Clone();
                            HitData.DamageModifiers mods = __instance.GetDamageModifiers();
                            HitData.DamageModifier lastMod;
                            // Resistance is applied to the clone so that lifesteal and kill
                            // tracking use the damage the target actually takes.
                            cloned.ApplyResistance(mods, out lastMod);

                            float totalDealt = Mathf.Max(0f, cloned.GetTotalDamage());
                            float physDealt = Mathf.Max(0f, cloned.m_damage.GetTotalPhysicalDamage());
                            // Totals are capped at the victim's max health (at least 1), so
                            // overkill on weak targets does not inflate healing.
                            float victimMax = Mathf.Max(1f, __instance.GetMaxHealth());
                            if (totalDealt > victimMax) totalDealt = victimMax;
                            if (physDealt > victimMax) physDealt = victimMax;

                            // Example: 4 stacks × 0.02 = 0.08; a bleeding target with "a3" raises
                            // it to 0.12, and Immortal Rage doubles that to 0.24.
                            float effectiveCap = stacks * lifestealPerStack;
                            if (effectiveCap > 0f)
                            {
                                if (RPWarriorEvolutionCombat.IsTargetBleeding(__instance)
                                    && RPClassEvolutionManager.HasWarriorNode(p, "a3"))
                                    effectiveCap *= 1.5f;

                                if (RPWarriorEvolutionCombat.HasImmortalRageActive(p))
                                    effectiveCap *= 2f;
                            }

                            // Berserker Rage with "relic2" adds a flat 0.15 after the multipliers,
                            // so it gives lifesteal even with zero stacks.
                            if (RPWarriorEvolutionCombat.HasBerserkerRageActive(p)
                                && RPClassEvolutionManager.HasWarriorNode(p, "relic2"))
                            {
                                effectiveCap += 0.15f;
                            }

                            if (effectiveCap > 0f)
                            {
                                // Heal = damage dealt × rate; for example 50 × 0.08 = 4 hp, and
                                // heals under 0.05 are skipped.
                                float amountToHeal = totalDealt * effectiveCap;
                                if (amountToHeal >= 0.05f)
                                {
                                    p.Heal(amountToHeal, true);
                                }
                            }

                            // Physical damage is passed when it is above 0.1; otherwise the total
                            // is used, so purely elemental melee hits still count.
                            RPWarriorEvolutionCombat.RegisterMeleeHitForArteriesAndKills(p, __instance,
                                physDealt > 0.1f ? physDealt : totalDealt);
                        }
                    }
                    else if (RPPlayerClassManager.GetPlayerClass(p) == RPClassType.Thief && !__instance.IsPlayer())
                    {
                        // Thief: the same post-resistance figures are computed, and the positional
                        // test reuses the RPC prefix's rule so both sides agree on backstabs.
                        HitData cloned = hit.Clone();
                        HitData.DamageModifiers mods = __instance.GetDamageModifiers();
                        HitData.DamageModifier lastMod;
                        cloned.ApplyResistance(mods, out lastMod);

                        float totalDealt = Mathf.Max(0f, cloned.GetTotalDamage());
                        float physDealt = Mathf.Max(0f, cloned.m_damage.GetTotalPhysicalDamage());
                        float victimMax = Mathf.Max(1f, __instance.GetMaxHealth());
                        if (totalDealt > victimMax) totalDealt = victimMax;
                        if (physDealt > victimMax) physDealt = victimMax;

                        bool positional = Patch_Character_RPC_Damage.IsPositionalBackstabOrLeap(__instance, p, hit);

                        RPThiefEvolutionCombat.OnThiefMeleeDamageDealt(p, __instance, hit, totalDealt, physDealt, positional);
                    }
                    else if (RPPlayerClassManager.GetPlayerClass(p) == RPClassType.Hunter && !__instance.IsPlayer()
                        && hit.m_skill == Skills.SkillType.Spears
                        && RPClassEvolutionManager.HasHunterNode(p, "ultB"))
                    {
                        // Hunter spear hits with "ultB" on non-players refresh the Wild Hunt buff.
                        RPHunterEvolutionCombat.ApplyWildHuntFuryBuff(p);
                    }
                }
            }
        }

        // 12. Speed Bonus para Warrior BraveHeart (multiplicador de velocidade de ataque corpo a corpo)
        [HarmonyPatch(typeof(CharacterAnimEvent), "CustomFixedUpdate")]
        public static class Patch_CharacterAnimEvent_CustomFixedUpdate
        {
            /// <summary>
            /// Private fields are read by reflection once per class load; if the character or
            /// animator field is missing the patch does nothing, and without the pause field the
            /// pause check is skipped.
            /// </summary>
            private static readonly FieldInfo s_charField = typeof(CharacterAnimEvent).GetField("m_character", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static readonly FieldInfo s_animField = typeof(CharacterAnimEvent).GetField("m_animator", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static readonly FieldInfo s_pauseTimerField = typeof(CharacterAnimEvent).GetField("m_pauseTimer", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            /// <summary>
            /// Runs on every CharacterAnimEvent's fixed update but acts only for the local Warrior
            /// with the root passive, during a non-projectile attack, with stacks or a rage active.
            /// It sets the animator speed to 1 + stacks × per-stack, plus 0.25 for Berserker Rage
            /// and 0.35 for Immortal Rage. For example, 3 stacks at 0.05 give 1.15, and both rages
            /// on top give 1.75.
            /// </summary>
            public static void Postfix(CharacterAnimEvent __instance)
            {
                if (__instance == null || s_charField == null || s_animField == null) return;
                Player p = s_charField.GetValue(__instance) as Player;
                if (p == null || p != Player.m_localPlayer) return;

                if (RPPlayerClassManager.GetPlayerClass(p) != RPClassType.Warrior) return;
                if (!RPClassEvolutionManager.IsRootPassiveUnlocked(p, RPClassType.Warrior)) return;

                int stacks = SE_RPBraveHeart.GetActiveStacks();
                bool immortalRage = RPWarriorEvolutionCombat.HasImmortalRageActive(p);
                bool berserkerRage = RPWarriorEvolutionCombat.HasBerserkerRageActive(p);
                if (stacks <= 0 && !immortalRage && !berserkerRage) return;

                // Outside an attack, or during a projectile attack, the game's own animator speed
                // is kept.
                if (!p.InAttack() || SE_RPClass.IsProjectileAttack(p)) return;

                // Ignora frames de pausa temporal de animação da engine
                if (s_pauseTimerField != null)
                {
                    // A positive pause timer marks the engine's hit pause, so the speed is left as
                    // it is for those frames.
                    float pauseTimer = (float)s_pauseTimerField.GetValue(__instance);
                    if (pauseTimer > 0f) return;
                }

                Animator anim = s_animField.GetValue(__instance) as Animator;
                // A speed of 0.05 or less is treated as frozen and not overwritten.
                if (anim != null && anim.speed > 0.05f)
                {
                    float targetSpeed = 1.0f + (stacks * RPClassConfig.WarriorBloodlustAttackSpeedPerStack.Value);
                    if (berserkerRage)
                        targetSpeed += 0.25f;
                    if (immortalRage)
                        targetSpeed += 0.35f;
                    // The speed is written only when it differs by more than 0.005, so the same
                    // value is not written every tick.
                    if (Mathf.Abs(anim.speed - targetSpeed) > 0.005f)
                    {
                        anim.speed = targetSpeed;
                    }
                }
            }
        }

        // 13. Sorcerer + Guardian Power: sincroniza extensão com todos os jogadores próximos (RPC no mundo).
        [HarmonyPatch(typeof(Character), "Awake")]
        public static class Patch_Character_Awake_SorcererGuardianRpc
        {
            /// <summary>
            /// Registers the Guardian Power RPC handler on every player's net view when it wakes.
            /// Non-player characters and views that are not valid yet are skipped. The handler
            /// ignores the sender and applies the received hash and TTL to the player this view
            /// belongs to.
            /// </summary>
            public static void Postfix(Character __instance)
            {
                var p = __instance as Player;
                if (p == null)
                {
                    return;
                }
                ZNetView nv = RPPlayerClassManager.GetNetView(p);
                if (nv == null || !nv.IsValid())
                {
                    return;
                }
                // Um único RPC por jogador: (hash do nome, duração em segundos).
                nv.Register<int, float>(RpcSorcererExtendGuardianPower, delegate (long sender, int gpHash, float ttlSeconds)
                {
                    ApplyExtendedGuardianDurationLocal(p, gpHash, ttlSeconds);
                });
            }
        }

        [HarmonyPatch(typeof(Player), "ActivateGuardianPower")]
        public static class Patch_Player_ActivateGuardianPower_Sorcerer
        {
            /// <summary>
            /// Reflection handle to the player's guardian status-effect prefab, read in the
            /// postfix.
            /// </summary>
            private static readonly FieldInfo s_guardianSeField = typeof(Player).GetField("m_guardianSE",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            /// <summary>
            /// Stores the cooldown from before activation so the postfix can tell whether the power
            /// was actually used; -1 marks a null player.
            /// </summary>
            public static void Prefix(Player __instance, out float __state)
            {
                __state = __instance != null ? __instance.m_guardianPowerCooldown : -1f;
            }

            /// <summary>
            /// O poder guardião faz SEMan.SetStatusEffect(m_guardianSE, false) — o <c>m_ttl</c> no prefab não é
            /// replicado; aplicamos o mesmo TTL extendido em <paramref name="__instance"/> e em jogadores próximos (PvP).
            /// </summary>
            public static void Postfix(Player __instance, float __state)
            {
                if (__instance == null)
                {
                    return;
                }

                // A positive cooldown before the call means the power was still cooling down and
                // did not fire.
                if (__state > 0f)
                {
                    return;
                }

                // A cooldown still at zero after the call means no power was activated.
                if (__instance.m_guardianPowerCooldown <= 0f)
                {
                    return;
                }

                if (RPPlayerClassManager.GetPlayerClass(__instance) != RPClassType.Sorcerer)
                {
                    return;
                }

                if (!RPClassEvolutionManager.IsRootPassiveUnlocked(__instance, RPClassType.Sorcerer))
                {
                    return;
                }

                // The reduction is clamped to 0..0.9 and applied before the duration checks, so it
                // works even with no duration bonus. For example, 1200 s × (1 − 0.25) = 900 s.
                float cdReduct = Mathf.Clamp(RPClassConfig.SorcererGuardianCooldownReduction.Value, 0f, 0.9f);
                if (cdReduct > 0f)
                {
                    __instance.m_guardianPowerCooldown *= (1f - cdReduct);
                }

                float extra = Mathf.Max(0f, RPClassConfig.SorcererGuardianDurationBonus.Value);
                if (extra <= 0f)
                {
                    return;
                }
                if (s_guardianSeField == null)
                {
                    return;
                }
                // The prefab is read from the private field; anything that is not a StatusEffect
                // stops here.
                if (!(s_guardianSeField.GetValue(__instance) is StatusEffect guardianPrefab))
                {
                    return;
                }

                // Effects without a positive prefab TTL are not extended.
                float prefabTtl = guardianPrefab.m_ttl;
                if (prefabTtl <= 0f)
                {
                    return;
                }

                int nameHash = guardianPrefab.NameHash();
                // TTL do prefab multiplicado pelo bônus configurado no .cfg.
                float boosted = prefabTtl * (1f + extra);
                // Example: a prefab TTL of 300 s with a bonus of 0.5 gives 450 s, which is sent to
                // every living player within 10.5 m of the caster.
                var others = new List<Player>();
                Player.GetPlayersInRange(__instance.transform.position, 10.5f, others);

                for (int i = 0; i < others.Count; i++)
                {
                    Player p = others[i];
                    if (p == null || p.IsDead())
                    {
                        continue;
                    }

                    ZNetView o = RPPlayerClassManager.GetNetView(p);
                    // Views owned by another client get the RPC; views this client owns, or
                    // players without a valid view, get the change applied here directly.
                    if (o != null && o.IsValid() && !o.IsOwner())
                    {
                        o.InvokeRPC(RpcSorcererExtendGuardianPower, nameHash, boosted);
                    }
                    else
                    {
                        ApplyExtendedGuardianDurationLocal(p, nameHash, boosted);
                    }
                }
            }
        }

        // 13b. Reforça a extensão do Guardian quando o efeito é (re)adicionado ao Sorcerer
        // (a engine pode regravar o TTL do prefab depois do Postfix em ActivateGuardianPower).
        [HarmonyPatch(typeof(SEMan), "AddStatusEffect", new Type[] { typeof(StatusEffect), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        public static class Patch_SEMan_AddStatusEffect_SorcererGuardianDuration
        {
            // Runs after a status effect is added to a Sorcerer with the root passive. If the
            // added effect is a Guardian Power with a positive TTL, the live instance gets the
            // extended TTL again. The m_character argument is Harmony's access to the SEMan's
            // private field.
            public static void Postfix(SEMan __instance, Character ___m_character, StatusEffect statusEffect, bool resetTime)
            {
                if (__instance == null || statusEffect == null || ___m_character == null)
                {
                    return;
                }

                if (!(___m_character is Player owner) || RPPlayerClassManager.GetPlayerClass(owner) != RPClassType.Sorcerer)
                {
                    return;
                }

                if (!RPClassEvolutionManager.IsRootPassiveUnlocked(owner, RPClassType.Sorcerer))
                {
                    return;
                }

                // Only Guardian Power effects with a positive TTL go on to be extended.
                if (!IsGuardianPowerEffect(statusEffect) || statusEffect.m_ttl <= 0f)
                {
                    return;
                }

                float extra = Mathf.Max(0f, RPClassConfig.SorcererGuardianDurationBonus.Value);
                if (extra <= 0f)
                {
                    return;
                }

                StatusEffect existing = __instance.GetStatusEffect(statusEffect.NameHash());
                if (existing != null)
                {
                    // The TTL is computed from the incoming effect's TTL, not the existing
                    // instance's, so repeated adds do not compound: 300 s with a bonus of 0.5
                    // stays 450 s each time.
                    existing.m_ttl = statusEffect.m_ttl * (1f + extra);
                    if (resetTime)
                    {
                        existing.ResetTime();
                    }
                }
            }
        }

        /// <summary>
        /// Counts consecutive character hits by the local Hunter's ranged projectiles. Reaching the
        /// required count empowers the next fired projectile with a damage multiplier. Misses break
        /// the streak. Projectiles are keyed by Unity instance ID, and the entries are removed when
        /// the projectile's hook is destroyed.
        /// </summary>
        public static class HunterConsecutiveShotTracker
        {
            /// <summary>
            /// IDs of every projectile the tracker accepted when it was fired.
            /// </summary>
            private static readonly HashSet<int> s_trackedProjectiles = new HashSet<int>();
            /// <summary>
            /// Empowered projectiles; their hits do not start a new streak.
            /// </summary>
            private static readonly HashSet<int> s_empoweredProjectiles = new HashSet<int>();
            /// <summary>
            /// Projectiles that already hit a character: each counts once, and destroying one is
            /// not treated as a miss.
            /// </summary>
            private static readonly HashSet<int> s_landedCharacterProjectiles = new HashSet<int>();
            private static int s_consecutiveHits = 0;
            private static bool s_nextShotEmpowered = false;

            public static int ConsecutiveHits => s_consecutiveHits;
            public static bool IsNextShotEmpowered => s_nextShotEmpowered;

            public static bool WasProjectileEmpowered(int projId)
            {
                return s_empoweredProjectiles.Contains(projId);
            }

            /// <summary>
            /// Bows, crossbows and spears count as hunter ranged skills.
            /// </summary>
            public static bool IsRangedHunterProjectile(Skills.SkillType skill)
            {
                switch (skill)
                {
                    case Skills.SkillType.Bows:
                    case Skills.SkillType.Crossbows:
                        return true;
                }

                return skill == Skills.SkillType.Spears;
            }

            /// <summary>
            /// Called from Setup for every projectile, and only the local Hunter's ranged shots
            /// with the root passive are tracked.
            /// </summary>
            public static void OnProjectileFired(Projectile proj, Character owner)
            {
                if (proj == null)
                {
                    return;
                }

                Player player = owner as Player;
                if (player == null || player != Player.m_localPlayer)
                {
                    return;
                }

                if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Hunter)
                {
                    return;
                }

                if (!RPClassEvolutionManager.IsRootPassiveUnlocked(player, RPClassType.Hunter))
                {
                    return;
                }

                if (!IsRangedHunterProjectile(proj.m_skill))
                {
                    return;
                }

                int projId = proj.GetInstanceID();
                s_trackedProjectiles.Add(projId);

                // Firing while empowered uses up the charge: the flag and streak are cleared and
                // the projectile's damage is multiplied by the config value, floored at 1.
                if (s_nextShotEmpowered)
                {
                    s_nextShotEmpowered = false;
                    s_consecutiveHits = 0;
                    s_empoweredProjectiles.Add(projId);

                    float dmgMult = Mathf.Max(1f, RPClassConfig.HunterComboDamageMultiplier.Value);
                    SE_RPClass.ScaleCombatDamageOnly(ref proj.m_damage, dmgMult);
                }
            }

            /// <summary>
            /// Called before the game handles the hit. Hits on characters other than the local
            /// player add to the streak; water, terrain and self hits count as misses unless this
            /// projectile already landed on a character.
            /// </summary>
            public static void OnProjectileHitCollider(Projectile proj, UnityEngine.Collider collider, bool water)
            {
                if (proj == null)
                {
                    return;
                }

                int projId = proj.GetInstanceID();
                if (!s_trackedProjectiles.Contains(projId))
                {
                    return;
                }

                if (!water && collider != null)
                {
                    GameObject hitObj = Projectile.FindHitObject(collider);
                    Character hitChar = hitObj != null ? hitObj.GetComponent<Character>() : null;
                    if (hitChar != null && hitChar != Player.m_localPlayer)
                    {
                        // Add returns false for a repeat hit by the same projectile, so piercing
                        // or bouncing shots count once, and empowered shots never count.
                        if (s_landedCharacterProjectiles.Add(projId) && !s_empoweredProjectiles.Contains(projId))
                        {
                            s_consecutiveHits++;
                            // The required count is taken from config with a floor of 1, and
                            // "ultA" lowers it by one; for example 3 becomes 2.
                            int needed = Mathf.Max(1, RPClassConfig.HunterComboHitsRequired.Value);
                            if (Player.m_localPlayer != null
                                && RPClassEvolutionManager.HasHunterNode(Player.m_localPlayer, "ultA"))
                                needed = Mathf.Max(1, needed - 1);

                            if (s_consecutiveHits >= needed)
                            {
                                s_consecutiveHits = 0;
                                s_nextShotEmpowered = true;
                            }
                        }
                        // Returns after any character hit, even one that did not count, so it is
                        // not treated as a miss below.
                        return;
                    }
                }

                if (!s_landedCharacterProjectiles.Contains(projId))
                {
                    ResetStreak(projId);
                }
            }

            /// <summary>
            /// Called when a hook is destroyed. A tracked projectile that never hit a character
            /// counts as a miss, and its ID is then removed from all three sets; untracked IDs are
            /// ignored.
            /// </summary>
            public static void OnProjectileDestroyedById(int id)
            {
                if (!s_trackedProjectiles.Contains(id))
                {
                    return;
                }

                if (!s_landedCharacterProjectiles.Contains(id))
                {
                    ResetStreak(id);
                }

                s_trackedProjectiles.Remove(id);
                s_empoweredProjectiles.Remove(id);
                s_landedCharacterProjectiles.Remove(id);
            }

            /// <summary>
            /// With "a3" a miss only removes one hit and keeps any pending empowerment. Otherwise
            /// the streak drops to zero and the pending empowerment is lost, unless the missing
            /// projectile was itself the empowered one. For example, 2 hits and then a miss gives 0
            /// without "a3" and 1 with it.
            /// </summary>
            private static void ResetStreak(int id)
            {
                if (Player.m_localPlayer != null
                    && RPClassEvolutionManager.HasHunterNode(Player.m_localPlayer, "a3"))
                {
                    s_consecutiveHits = Mathf.Max(0, s_consecutiveHits - 1);
                    return;
                }

                s_consecutiveHits = 0;
                if (!s_empoweredProjectiles.Contains(id))
                {
                    s_nextShotEmpowered = false;
                }
            }
        }

        /// <summary>
        /// Attached to the local Hunter's projectiles so their destruction reaches the tracker; an
        /// ID of 0 means not yet assigned.
        /// </summary>
        public class TrackedHunterProjectileHook : MonoBehaviour
        {
            public int ProjectileId;

            private void OnDestroy()
            {
                if (ProjectileId != 0)
                {
                    HunterConsecutiveShotTracker.OnProjectileDestroyedById(ProjectileId);
                }
            }
        }

        [HarmonyPatch(typeof(Projectile), "Setup")]
        public static class Patch_Projectile_Setup
        {
            /// <summary>
            /// The hook is attached to projectiles fired by the local Hunter, reusing one already
            /// present, and every projectile is then passed to the tracker, which applies its own
            /// filters. A hook on an untracked projectile is ignored when it is destroyed.
            /// </summary>
            public static void Postfix(Projectile __instance, Character owner)
            {
                if (__instance == null)
                {
                    return;
                }

                Player p = owner as Player;
                if (p != null && p == Player.m_localPlayer && RPPlayerClassManager.GetPlayerClass(p) == RPClassType.Hunter)
                {
                    var hook = __instance.gameObject.GetComponent<TrackedHunterProjectileHook>();
                    if (hook == null)
                    {
                        hook = __instance.gameObject.AddComponent<TrackedHunterProjectileHook>();
                    }
                    hook.ProjectileId = __instance.GetInstanceID();
                }

                HunterConsecutiveShotTracker.OnProjectileFired(__instance, owner);
            }
        }

        [HarmonyPatch(typeof(Projectile), "OnHit")]
        public static class Patch_Projectile_OnHit
        {
            public static void Prefix(Projectile __instance, Collider collider, bool water)
            {
                // Runs as a prefix so the hit is counted before the original OnHit handles the
                // projectile.
                HunterConsecutiveShotTracker.OnProjectileHitCollider(__instance, collider, water);
            }
        }

        // 12a. Reduz consumo de stamina de preparação ao puxar o arco
        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetDrawStaminaDrain")]
        public static class Patch_ItemData_GetDrawStaminaDrain
        {
            /// <summary>
            /// Scales bow draw stamina drain by the local player's class, not by the item's holder.
            /// The multiplier is 1 − reduction with a floor of 0.05, so a reduction of 0.3 gives
            /// 0.7 and a reduction of 1 or more still gives 0.05.
            /// </summary>
            public static void Postfix(ref float __result)
            {
                if (__result <= 0f)
                {
                    return;
                }

                Player player = Player.m_localPlayer;
                if (player == null)
                {
                    return;
                }

                var cls = RPPlayerClassManager.GetPlayerClass(player);
                if (cls == RPClassType.Hunter)
                {
                    float reduct = Mathf.Max(0.05f, 1f - RPClassConfig.HunterBowDrawStaminaReduction.Value);
                    __result *= reduct;
                }
            }
        }

        // 13b. Aceleração base de puxada de arco/besta (tempo m_attackDrawTime)
        [HarmonyPatch(typeof(Player), "UpdateAttackBowDraw")]
        public static class Patch_Player_UpdateAttackBowDraw
        {
            /// <summary>
            /// Reflection handle to the humanoid's draw timer, which UpdateAttackBowDraw advances
            /// each frame.
            /// </summary>
            private static readonly FieldInfo s_drawTimeField =
                typeof(Humanoid).GetField("m_attackDrawTime", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            public static void Prefix(Player __instance, out float __state)
            {
                // -999 marks an unread timer so the postfix skips the frame.
                __state = -999f;
                if (__instance != null && s_drawTimeField != null)
                {
                    __state = (float)s_drawTimeField.GetValue(__instance);
                }
            }

            /// <summary>
            /// Compares the draw timer before and after the original call and adds extra × this
            /// frame's increment. For example, an increment of 0.016 with extra 0.5 adds 0.008, so
            /// drawing runs about 1.5× faster. Increments of zero or less (a reset) or 0.2 or more
            /// (a jump) are left alone.
            /// </summary>
            public static void Postfix(Player __instance, float __state)
            {
                if (__instance == null || s_drawTimeField == null || __state < 0f)
                {
                    return;
                }

                var cls = RPPlayerClassManager.GetPlayerClass(__instance);
                if (cls != RPClassType.Hunter)
                {
                    return;
                }

                // Draw speed bonus: the root passive config value plus 0.5 while Dead Eye is
                // active.
                float extraReload = 0f;
                if (RPClassEvolutionManager.IsRootPassiveUnlocked(__instance, RPClassType.Hunter))
                    extraReload += RPClassConfig.HunterBowCrossbowSpeedBonus.Value;
                if (RPHunterEvolutionCombat.HasDeadEyeActive(__instance))
                    extraReload += 0.5f;
                if (extraReload <= 0f)
                {
                    return;
                }

                float afterDrawTick = (float)s_drawTimeField.GetValue(__instance);
                float incrementThisFrame = afterDrawTick - __state;
                if (incrementThisFrame > 0f && incrementThisFrame < 0.2f)
                {
                    float acceleratedTime = afterDrawTick + (incrementThisFrame * extraReload);
                    s_drawTimeField.SetValue(__instance, acceleratedTime);
                }
            }
        }

        // 14b. Aceleração do recarregamento (reload) enfileirado pela ação QueueReloadAction
        [HarmonyPatch(typeof(Player), "QueueReloadAction")]
        public static class Patch_Player_QueueReloadAction
        {
            /// <summary>
            /// Reflection handle to the player's queued action list.
            /// </summary>
            private static readonly FieldInfo s_actionQueueField =
                typeof(Player).GetField("m_actionQueue", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            /// <summary>
            /// The action element fields are resolved lazily from the runtime type of the first
            /// queued action and then cached.
            /// </summary>
            private static FieldInfo s_durationField;
            private static FieldInfo s_typeField;

            /// <summary>
            /// After a reload is queued, the last queued action is shortened when its type is 2:
            /// duration / (1 + extra). For example, a 2 s reload with extra 0.75 takes about 1.14
            /// s. Here the bonus also includes 0.25 from "a3".
            /// </summary>
            public static void Postfix(Player __instance)
            {
                if (__instance == null || s_actionQueueField == null)
                {
                    return;
                }

                var cls = RPPlayerClassManager.GetPlayerClass(__instance);
                if (cls != RPClassType.Hunter)
                {
                    return;
                }

                float extraReload = 0f;
                if (RPClassEvolutionManager.IsRootPassiveUnlocked(__instance, RPClassType.Hunter))
                    extraReload += RPClassConfig.HunterBowCrossbowSpeedBonus.Value;
                if (RPClassEvolutionManager.HasHunterNode(__instance, "a3"))
                    extraReload += 0.25f;
                if (RPHunterEvolutionCombat.HasDeadEyeActive(__instance))
                    extraReload += 0.5f;
                if (extraReload <= 0f)
                {
                    return;
                }

                var actionQueueObj = s_actionQueueField.GetValue(__instance);
                var actionQueue = actionQueueObj as System.Collections.IList;
                if (actionQueue == null || actionQueue.Count == 0)
                {
                    return;
                }

                // The last element is the action that QueueReloadAction has just appended.
                var actionObj = actionQueue[actionQueue.Count - 1];
                if (actionObj == null)
                {
                    return;
                }

                if (s_durationField == null)
                {
                    Type t = actionObj.GetType();
                    s_durationField = t.GetField("m_duration", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    s_typeField = t.GetField("m_type", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                }

                if (s_durationField != null && s_typeField != null)
                {
                    int typeInt = Convert.ToInt32(s_typeField.GetValue(actionObj));
                    // m_type = 2 is the reload action
                    if (typeInt == 2)
                    {
                        float duration = (float)s_durationField.GetValue(actionObj);
                        // Very short durations of 0.05 or less are left as they are.
                        if (duration > 0.05f)
                        {
                            s_durationField.SetValue(actionObj, duration / (1f + extraReload));
                        }
                    }
                }
            }
        }

        // 11. Bônus e penalizações de potência de block por classe

        // Rastreia o multiplicador de potência de block ativo no momento para barras/escudos diferentes
        [HarmonyPatch(typeof(Humanoid), "BlockAttack")]
        public static class Patch_Humanoid_BlockAttack
        {
            /// <summary>
            /// Multiplier for the humanoid currently inside BlockAttack; GetBlockPower reads it
            /// while InBlockAttack is set.
            /// </summary>
            public static float ActiveBlockMultiplier = 1.0f;
            internal static bool InBlockAttack = false;

            /// <summary>
            /// Reset to 1 at every BlockAttack entry, then set by class. A Knight with a shield
            /// equipped gets 1 + bonus; other classes get 1 − penalty with a floor of 0.1 for
            /// Warrior and Thief and 0.05 for Hunter and Sorcerer. For example, a Warrior penalty
            /// of 0.3 gives 0.7 and 1.2 gives 0.1. Non-player humanoids keep 1.
            /// </summary>
            public static void Prefix(Humanoid __instance)
            {
                ActiveBlockMultiplier = 1.0f; // Reset by instance
                InBlockAttack = true;
                if (!(__instance is Player p)) return;

                var cls = RPPlayerClassManager.GetPlayerClass(p);
                if (cls == RPClassType.Knight)
                {
                    if (SE_RPClass.HasShieldEquipped(p))
                    {
                        ActiveBlockMultiplier = 1.0f + RPClassConfig.KnightShieldBlockBonus.Value;
                    }
                }
                else if (cls == RPClassType.Warrior)
                {
                    ActiveBlockMultiplier = Mathf.Max(0.1f, 1.0f - RPClassConfig.WarriorBlockPowerPenalty.Value);
                }
                else if (cls == RPClassType.Thief)
                {
                    ActiveBlockMultiplier = Mathf.Max(0.1f, 1.0f - RPClassConfig.ThiefBlockPowerPenalty.Value);
                }
                else if (cls == RPClassType.Hunter)
                {
                    ActiveBlockMultiplier = Mathf.Max(0.05f, 1.0f - RPClassConfig.HunterBlockPowerPenalty.Value);
                }
                else if (cls == RPClassType.Sorcerer)
                {
                    ActiveBlockMultiplier = Mathf.Max(0.05f, 1.0f - RPClassConfig.SorcererBlockPowerPenalty.Value);
                }
            }

            /// <summary>
            /// The finalizer runs even if BlockAttack throws, so the flag is cleared and later
            /// GetBlockPower calls, such as for displayed values, take the class path below.
            /// </summary>
            public static void Finalizer()
            {
                ActiveBlockMultiplier = 1.0f;
                InBlockAttack = false;
            }
        }

        // Potência de block por classe (valor exibido e fora de BlockAttack)
        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetBlockPower", new[] { typeof(int), typeof(float) })]
        public static class Patch_ItemData_GetBlockPower
        {
            // Inside BlockAttack, the blocker's multiplier is used. Elsewhere the local player's
            // class scales the item's value: the Knight bonus here depends on the item being a
            // shield, while the prefix checks for an equipped shield.
            public static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                if (Patch_Humanoid_BlockAttack.InBlockAttack)
                {
                    __result *= Patch_Humanoid_BlockAttack.ActiveBlockMultiplier;
                    return;
                }

                Player p = Player.m_localPlayer;
                if (p == null || __instance == null || __instance.m_shared == null) return;

                var cls = RPPlayerClassManager.GetPlayerClass(p);
                bool isShield = (__instance.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield);

                if (cls == RPClassType.Knight && isShield)
                {
                    __result *= (1.0f + RPClassConfig.KnightShieldBlockBonus.Value);
                }
                else if (cls == RPClassType.Warrior)
                {
                    __result *= Mathf.Max(0.1f, 1.0f - RPClassConfig.WarriorBlockPowerPenalty.Value);
                }
                else if (cls == RPClassType.Thief)
                {
                    __result *= Mathf.Max(0.1f, 1.0f - RPClassConfig.ThiefBlockPowerPenalty.Value);
                }
                else if (cls == RPClassType.Hunter)
                {
                    __result *= Mathf.Max(0.05f, 1.0f - RPClassConfig.HunterBlockPowerPenalty.Value);
                }
                else if (cls == RPClassType.Sorcerer)
                {
                    __result *= Mathf.Max(0.05f, 1.0f - RPClassConfig.SorcererBlockPowerPenalty.Value);
                }
            }
        }

        // 13. Sorcerer — Eitr regen adjustment for heavy armor
        [HarmonyPatch(typeof(Player), "GetEquipmentEitrRegenModifier")]
        public static class Patch_Player_GetEquipmentEitrRegenModifier
        {
            /// <summary>
            /// A Sorcerer in heavy armor loses a clamped fraction of eitr regen: 0.4 gives ×0.6,
            /// and 0.999 or more sets it to exactly zero.
            /// </summary>
            public static void Postfix(Player __instance, ref float __result)
            {
                if (__instance == null)
                {
                    return;
                }

                var cls = RPPlayerClassManager.GetPlayerClass(__instance);
                if (cls == RPClassType.Sorcerer && SE_RPClass.IsWearingHeavyArmor(__instance))
                {
                    float reduct = Mathf.Clamp01(RPClassConfig.SorcererHeavyArmorEitrPenalty.Value);
                    if (reduct >= 0.999f)
                    {
                        __result = 0f;
                    }
                    else
                    {
                        __result *= (1f - reduct);
                    }
                }
            }
        }

        /// <summary>
        /// Targets the parameterless GetAttackEitr overload. For the local Sorcerer with the root
        /// passive the cost is zero when this attack is the tracked free one, or when no attack is
        /// running and the next cast is free, so checks before the cast see it as free.
        /// </summary>
        [HarmonyPatch(typeof(Attack), "GetAttackEitr", new Type[] { })]
        public static class Patch_Attack_GetAttackEitr
        {
            private static readonly FieldInfo s_atkCharField = typeof(Attack).GetField("m_character", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            public static void Postfix(Attack __instance, ref float __result)
            {
                if (__result <= 0f || __instance == null || s_atkCharField == null) return;
                Player p = s_atkCharField.GetValue(__instance) as Player;
                if (p == null || p != Player.m_localPlayer) return;

                if (RPPlayerClassManager.GetPlayerClass(p) != RPClassType.Sorcerer) return;
                if (!RPClassEvolutionManager.IsRootPassiveUnlocked(p, RPClassType.Sorcerer)) return;
                if (RPHarmonyPatches.SorcererFreeCastTracker.IsAttackCurrentlyFree(__instance)
                    || (!p.InAttack() && RPHarmonyPatches.SorcererFreeCastTracker.IsNextCastFree))
                    __result = 0f;
            }
        }

        // 15. Tracker de magia livre do Sorcerer a cada N magias (usando o m_attackEitr do prefab capturado no início do ataque)
        public static class SorcererFreeCastTracker
        {
            /// <summary>
            /// Paid casts counted since the last free cast.
            /// </summary>
            private static int s_castsTowardFree = 0;
            /// <summary>
            /// The attack instance marked as free, compared by reference.
            /// </summary>
            private static Attack s_currentFreeAttack = null;
            /// <summary>
            /// Time of the last free cast; -99 keeps the echo flag false at start.
            /// </summary>
            private static float s_lastFreeEchoTime = -99f;

            public static int CastsTowardFree => s_castsTowardFree;

            /// <summary>Último ataque que foi realmente consumido como magia gratuita (Echo Charm).</summary>
            public static bool WasLastAttackFreeEcho => Time.time - s_lastFreeEchoTime <= 0.35f;

            /// <summary>
            /// N comes from config with a floor of 2, and "ultA" lowers it by one (still at least
            /// 2). A cast is free once N − 1 paid casts are counted: with N = 4, three paid casts
            /// make the fourth free; with "ultA", every third cast is free.
            /// </summary>
            public static bool IsNextCastFree
            {
                get
                {
                    int reqN = Mathf.Max(2, RPClassConfig.SorcererFreeCastEveryN.Value);
                    if (Player.m_localPlayer != null
                        && RPClassEvolutionManager.HasSorcererNode(Player.m_localPlayer, "ultA"))
                        reqN = Mathf.Max(2, reqN - 1);
                    return s_castsTowardFree >= (reqN - 1);
                }
            }

            public static bool IsAttackCurrentlyFree(Attack atk)
            {
                return atk != null && atk == s_currentFreeAttack;
            }

            /// <summary>
            /// Fed from the Attack.Start postfix with the cost captured before the attack began.
            /// Attacks that did not start, and attacks whose original cost is 0.01 or less, leave
            /// the counter unchanged.
            /// </summary>
            public static void OnAttackStarted(Attack atk, Humanoid character, bool started, float originalEitrCost)
            {
                if (!started || atk == null) return;
                if (originalEitrCost <= 0.01f) return; // Custo original 0 (espadas comuns), logo não é magia

                Player p = character as Player;
                if (p == null || p != Player.m_localPlayer) return;

                if (RPPlayerClassManager.GetPlayerClass(p) != RPClassType.Sorcerer) return;
                if (!RPClassEvolutionManager.IsRootPassiveUnlocked(p, RPClassType.Sorcerer)) return;

                // A free cast marks this attack, resets the counter and stamps the time; a paid
                // cast clears the marker and adds one.
                if (IsNextCastFree)
                {
                    s_currentFreeAttack = atk;
                    s_castsTowardFree = 0; // Reinicia o contador
                    s_lastFreeEchoTime = Time.time;
                }
                else
                {
                    s_currentFreeAttack = null;
                    s_castsTowardFree++; // Incrementa o contador
                }
            }
        }

        [HarmonyPatch(typeof(Attack), "Start")]
        public static class Patch_Attack_Start
        {
            /// <summary>
            /// Captures the weapon prefab's eitr cost before the attack runs, falling back to the
            /// draw drain when the attack cost is near zero; 0 is kept when any part is missing.
            /// </summary>
            public static void Prefix(Attack __instance, Humanoid character, ItemDrop.ItemData weapon, out float __state)
            {
                __state = 0f;
                if (__instance == null || weapon == null || weapon.m_shared == null || weapon.m_shared.m_attack == null) return;

                // Captura o custo prefab estático da magia (m_attackEitr) antes do jogo zerá-lo na animação
                __state = weapon.m_shared.m_attack.m_attackEitr;
                if (__state <= 0.01f && weapon.m_shared.m_attack.m_drawEitrDrain > 0.01f)
                {
                    __state = weapon.m_shared.m_attack.m_drawEitrDrain;
                }
            }

            public static void Postfix(Attack __instance, Humanoid character, bool __result, float __state)
            {
                // The started flag and captured cost are passed on so the tracker counts only real
                // casts.
                SorcererFreeCastTracker.OnAttackStarted(__instance, character, __result, __state);
            }
        }

        // 16. Adição do item Pergaminho de Renascimento aos estoques do mercador Hildir
        [HarmonyPatch(typeof(Trader), "GetAvailableItems")]
        public static class Patch_Trader_GetAvailableItems
        {
            /// <summary>
            /// Adds the rebirth scroll to the stock of a trader whose m_name or GameObject name
            /// contains the matched text, ignoring case. The prefab is fetched from Jotunn's
            /// PrefabManager by name. An existing entry only has its price refreshed, so no
            /// duplicate is added; otherwise a new entry is appended. The price is at least 1.
            /// </summary>
            public static void Postfix(Trader __instance, ref List<Trader.TradeItem> __result)
            {
                if (__instance == null || __result == null) return;

                // Identificação segura do mercador Hildir por nome no campo m_name ou no nome do GameObject
                bool isHildir = (__instance.m_name != null && __instance.m_name.IndexOf("hildir", StringComparison.OrdinalIgnoreCase) >= 0) ||
                                (__instance.gameObject != null && __instance.gameObject.name.IndexOf("hildir", StringComparison.OrdinalIgnoreCase) >= 0);

                if (!isHildir) return;

                GameObject scrollPrefab = PrefabManager.Instance.GetPrefab("RebirthScroll");
                if (scrollPrefab == null) return;

                ItemDrop itemDrop = scrollPrefab.GetComponent<ItemDrop>();
                if (itemDrop == null) return;

                for (int i = 0; i < __result.Count; i++)
                {
                    if (__result[i] != null && __result[i].m_prefab == itemDrop)
                    {
                        __result[i].m_price = Mathf.Max(1, RPClassConfig.HildirScrollPrice.Value);
                        return;
                    }
                }

                // The new entry sells one scroll under the same localized name token that the
                // ConsumeItem patch checks for.
                Trader.TradeItem newTradeItem = new Trader.TradeItem()
                {
                    m_prefab = itemDrop,
                    m_stack = 1,
                    m_price = Mathf.Max(1, RPClassConfig.HildirScrollPrice.Value),
                    m_requiredGlobalKey = "",
                    m_name = "$item_rp_rebirth_scroll",
                    m_tooltip = "",
                    m_buyKey = "",
                    m_incrementKey = "",
                    m_incrementAmount = 1,
                    m_buyPlayerEffects = new EffectList()
                };

                __result.Add(newTradeItem);
            }
        }

        // 17. Consumo do Pergaminho de Renascimento diretamente do inventário para abrir a UI de Escolha
        [HarmonyPatch(typeof(Player), "ConsumeItem")]
        public static class Patch_Player_ConsumeItem
        {
            /// <summary>
            /// Using an item whose shared name is the rebirth scroll token opens class selection
            /// for the local player. The original ConsumeItem is skipped and reported as false, so
            /// the scroll stays in the inventory. All other items pass through.
            /// </summary>
            public static bool Prefix(Player __instance, Inventory inventory, ItemDrop.ItemData item, ref bool __result)
            {
                if (__instance == null || item == null || item.m_shared == null) return true;

                if (item.m_shared.m_name == "$item_rp_rebirth_scroll")
                {
                    if (__instance == Player.m_localPlayer)
                    {
                        RPClassSelectionUI.Open(true, true); // Consumo intercepta o inventário e abre menu, retornando false (não removido)
                    }
                    __result = false;
                    return false; // Bypass Consume execution
                }

                return true;
            }
        }

        // 18. Overhead Class Tag Patch (above player in world/HUD)
        [HarmonyPatch(typeof(EnemyHud), "UpdateHuds")]
        public static class Patch_EnemyHud_UpdateHuds
        {
            /// <summary>
            /// Reflection handle to the enemy HUD's dictionary of per-character HUD entries.
            /// </summary>
            private static readonly FieldInfo s_hudsField = typeof(EnemyHud).GetField("m_huds", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static FieldInfo s_charField;
            private static FieldInfo s_nameField;

            /// <summary>
            /// When the tag is enabled, each HUD entry keyed by a player with a class gets its name
            /// text rewritten as a coloured class label above the hover name. The element's name
            /// field is resolved once from the first entry's runtime type.
            /// </summary>
            public static void Postfix(EnemyHud __instance)
            {
                if (!RPClassConfig.ShowClassOverheadTag.Value || __instance == null || s_hudsField == null) return;

                var dict = s_hudsField.GetValue(__instance) as System.Collections.IDictionary;
                if (dict == null || dict.Count == 0) return;

                foreach (System.Collections.DictionaryEntry entry in dict)
                {
                    var player = entry.Key as Player;
                    if (player == null || entry.Value == null) continue;

                    var cls = RPPlayerClassManager.GetPlayerClass(player);
                    if (cls == RPClassType.None) continue;

                    if (s_nameField == null)
                    {
                        Type t = entry.Value.GetType();
                        s_charField = t.GetField("m_character", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                        s_nameField = t.GetField("m_name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    }

                    // Without a name field or a TextMeshProUGUI in it, the entry is skipped.
                    if (s_nameField == null) continue;

                    var nameText = s_nameField.GetValue(entry.Value) as TextMeshProUGUI;
                    if (nameText == null) continue;

                    string label = RPClassEvolutionManager.GetOverheadDisplayLabel(player, cls);
                    string colorHex = RPClassConfig.GetClassHexColor(cls);
                    string originalName = player.GetHoverName();

                    // Example result: "<size=82%><color=COLOR>[LABEL]</color></size>", then a line
                    // break and the player's hover name.
                    string modText = $"<size=82%><color={colorHex}>[{label}]</color></size>\n{originalName}";
                    // The text is set only when it differs, so TextMeshPro does not rebuild every
                    // frame.
                    if (nameText.text != modText)
                    {
                        nameText.richText = true;
                        nameText.overflowMode = TextOverflowModes.Overflow;
                        nameText.text = modText;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Hud), "UpdateStatusEffects")]
        public static class Patch_Hud_UpdateStatusEffects
        {
            /// <summary>
            /// Moves status effects that implement IRPPassiveSkillEffect to the front of the HUD
            /// list before the game lays it out. The list is left alone when it has at most one
            /// entry, no passives, or only passives.
            /// </summary>
            public static void Prefix(List<StatusEffect> statusEffects)
            {
                if (statusEffects == null || statusEffects.Count <= 1)
                {
                    return;
                }

                List<StatusEffect> toPinFront = null;
                for (int i = 0; i < statusEffects.Count; i++)
                {
                    if (statusEffects[i] is IRPPassiveSkillEffect)
                    {
                        if (toPinFront == null)
                        {
                            toPinFront = new List<StatusEffect>();
                        }

                        toPinFront.Add(statusEffects[i]);
                    }
                }

                if (toPinFront != null && toPinFront.Count > 0 && toPinFront.Count < statusEffects.Count)
                {
                    // If the passives are already at the front, keep the order; otherwise pin them first.
                    bool allPassive = true;
                    // If the first k entries are passives, where k is the passive count, the order
                    // is already right. For example, [P, P, X] stays as it is and [X, P] becomes
                    // [P, X].
                    for (int i = 0; i < toPinFront.Count; i++)
                    {
                        if (!(statusEffects[i] is IRPPassiveSkillEffect))
                        {
                            allPassive = false;
                            break;
                        }
                    }
                    if (!allPassive)
                    {
                        // The passives are removed and reinserted at index 0 in the order they
                        // were found, so their relative order is kept.
                        statusEffects.RemoveAll((StatusEffect se) => se is IRPPassiveSkillEffect);
                        statusEffects.InsertRange(0, toPinFront);
                    }
                }
            }
        }

        [HarmonyPatch(typeof(TextsDialog), "AddActiveEffects")]
        public static class Patch_TextsDialog_AddActiveEffects
        {
            private static readonly FieldInfo s_textsField = typeof(TextsDialog).GetField("m_texts", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static FieldInfo s_textField;

            /// <summary>
            /// Appends the local player's class section to the first text entry of the dialog. The
            /// header is localized from a token, with a fixed fallback text when no Localization
            /// instance exists; the class name falls back to the enum name.
            /// </summary>
            public static void Postfix(TextsDialog __instance)
            {
                Player p = Player.m_localPlayer;
                if (__instance == null || p == null || s_textsField == null) return;

                var cls = RPPlayerClassManager.GetPlayerClass(p);
                if (cls == RPClassType.None) return;

                var rawList = s_textsField.GetValue(__instance) as System.Collections.IList;
                if (rawList == null || rawList.Count == 0) return;

                var firstTextEntry = rawList[0];
                if (firstTextEntry == null) return;

                if (s_textField == null)
                {
                    // The entry's text field is resolved lazily from the runtime type of the first
                    // entry and cached.
                    s_textField = firstTextEntry.GetType().GetField("m_text", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                }

                if (s_textField == null) return;
                
                var val = s_textField.GetValue(firstTextEntry) as string;
                if (val == null) return;

                string headerColor = "yellow";
                string headerText = Localization.instance != null ? Localization.instance.Localize("$rp_hud_passive_section") : "Пассивные навыки класса";
                string className = Localization.instance != null ? Localization.instance.Localize(RPClassConfig.GetClassToken(cls)) : cls.ToString();
                string classHex = RPClassConfig.GetClassHexColor(cls);
                
                string classSection = $"\n\n<color={headerColor}>{headerText}</color>\n<color={classHex}><b>{className}</b></color>\n{RPClassConfig.BuildClassTooltip(cls, false)}";
                s_textField.SetValue(firstTextEntry, val + classSection);
            }
        }

        [HarmonyPatch(typeof(Hud), "UpdateHealth")]
        public static class Patch_Hud_UpdateHealth
        {
            // Elevação do m_gpRoot (Guardian Power) para ficar acima do escudo de armadura.
            private const float GuardianPowerLiftPixels = 32f;
            /// <summary>
            /// Private Hud fields read by reflection; a field that is not found disables only the
            /// step that uses it.
            /// </summary>
            private static readonly FieldInfo s_healthPanelField = typeof(Hud).GetField("m_healthPanel", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static readonly FieldInfo s_healthBarRootField = typeof(Hud).GetField("m_healthBarRoot", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static readonly FieldInfo s_staminaBarRootField = typeof(Hud).GetField("m_staminaBar2Root", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static readonly FieldInfo s_eitrBarRootField = typeof(Hud).GetField("m_eitrBarRoot", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static readonly FieldInfo s_adrenalineBarRootField = typeof(Hud).GetField("m_adrenalineBarRoot", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static readonly FieldInfo s_foodIconField = typeof(Hud).GetField("m_foodIcon", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static readonly FieldInfo s_healthTextField = typeof(Hud).GetField("m_healthText", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static readonly FieldInfo s_gpRootField = typeof(Hud).GetField("m_gpRoot", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // Barras HUD: cuida efeitos de classe (armadura, stack, Guardian acima das barras com a armadura).
            private static float s_baseColSpacing = 48f;
            /// <summary>
            /// Shared local Y for both widgets, recomputed when the widgets are created.
            /// </summary>
            private static float s_baseY = 20f;
            /// <summary>
            /// Cached last values with sentinels that force the first update to write.
            /// </summary>
            private static int s_lastArmorShown = -9999;
            private static RPClassType s_lastStackClass = RPClassType.None;
            private static int s_lastStackVal = -999;

            // Posição original do m_gpRoot, para restaurar quando o widget é desativado.
            private static RectTransform s_trackedGpRoot;
            /// <summary>
            /// The GP root's anchored position captured when it is first seen, used to undo the
            /// lift.
            /// </summary>
            private static Vector2 s_gpOrigAnchoredPos;

            /// <summary>
            /// The armor and stack widgets are created once by EnsureArmorWidget and reused on
            /// later frames.
            /// </summary>
            private static GameObject s_armorWidgetObj;
            private static RectTransform s_armorWidgetRt;
            private static UnityEngine.UI.Image s_armorShieldImg;
            private static TMP_Text s_armorValueTmp;

            private static GameObject s_stackWidgetObj;
            private static RectTransform s_stackWidgetRt;
            private static UnityEngine.UI.Image s_stackWeaponImg;
            private static TMP_Text s_stackCountTmp;
            
            // Cache flags for dynamic states (Tinting & Animation)
            private static bool s_lastBoosted = false;
            private static bool s_lastUltDef = false;
            /// <summary>
            /// Empowered flag cache shared by the Hunter and Sorcerer branches; the class cache
            /// makes a switch between them rewrite anyway.
            /// </summary>
            private static bool s_lastHunterEmpowered = false;

            /// <summary>
            /// Runs on each HUD health update. With the setting off it hides both widgets and
            /// restores the Guardian Power position. Otherwise it lifts that widget, makes sure the
            /// custom widgets exist, places them beside the visible bars, updates the armor number
            /// and tint, then updates the class stack widget.
            /// </summary>
            public static void Postfix(Hud __instance, Player player)
            {
                if (__instance == null || player == null) return;

                if (!RPClassConfig.ShowHudArmorShield.Value)
                {
                    if (s_armorWidgetObj != null && s_armorWidgetObj.activeSelf)
                    {
                        s_armorWidgetObj.SetActive(false);
                    }

                    if (s_stackWidgetObj != null && s_stackWidgetObj.activeSelf)
                    {
                        s_stackWidgetObj.SetActive(false);
                    }
                    UpdateGuardianPowerVerticalOffset(__instance, lift: false);
                    return;
                }

                UpdateGuardianPowerVerticalOffset(__instance, lift: true);
                EnsureArmorWidget(__instance);
                if (s_armorWidgetObj == null || s_armorValueTmp == null || s_armorWidgetRt == null)
                {
                    return;
                }

                if (!s_armorWidgetObj.activeSelf)
                {
                    s_armorWidgetObj.SetActive(true);
                }

                UpdateShieldPositionBesideBars(__instance);

                var cls = RPPlayerClassManager.GetPlayerClass(player);
                
                // Atualizar valor de armadura total
                int shownArmor = Mathf.RoundToInt(player.GetBodyArmor());
                // Ultimate Defense counts as boosted too; a Knight raising a shield is boosted
                // without it.
                bool ultDef = cls == RPClassType.Knight && RPKnightEvolutionCombat.HasUltimateDefenseActive(player);
                bool shieldBoosted = ultDef || (cls == RPClassType.Knight && SE_RPClass.IsRaisingShield(player));

                // Text and colours are rewritten only when the armor value or either state
                // changes.
                if (shownArmor != s_lastArmorShown || shieldBoosted != s_lastBoosted || ultDef != s_lastUltDef)
                {
                    s_lastArmorShown = shownArmor;
                    s_lastBoosted = shieldBoosted;
                    s_lastUltDef = ultDef;

                    s_armorValueTmp.text = shownArmor.ToString();
                    
                    // Tint order: gold for Ultimate Defense, light blue for a raised shield, white
                    // otherwise.
                    if (ultDef)
                    {
                        s_armorValueTmp.color = new Color(1f, 0.88f, 0.36f, 1f);
                        if (s_armorShieldImg != null)
                        {
                            s_armorShieldImg.color = new Color(1f, 0.92f, 0.56f, 1f);
                        }
                    }
                    else if (shieldBoosted)
                    {
                        s_armorValueTmp.color = new Color(0.65f, 0.92f, 1f, 1f);
                        if (s_armorShieldImg != null)
                        {
                            s_armorShieldImg.color = new Color(0.85f, 0.96f, 1f, 1f);
                        }
                    }
                    else
                    {
                        s_armorValueTmp.color = Color.white;
                        if (s_armorShieldImg != null)
                        {
                            s_armorShieldImg.color = Color.white;
                        }
                    }
                }

                UpdateClassStackWidget(cls);
            }

            /// <summary>
            /// Shows one class-specific counter beside the armor shield: Warrior stacks, Knight
            /// "a3" stacks, Hunter streak, Sorcerer casts or the Thief night phase. It is hidden
            /// when the root passive is locked or no branch applies. s_lastStackClass and
            /// s_lastStackVal keep sprites and text from being rewritten every frame.
            /// </summary>
            private static void UpdateClassStackWidget(RPClassType cls)
            {
                if (s_stackWidgetObj == null || s_stackWeaponImg == null || s_stackCountTmp == null)
                {
                    return;
                }

                Player localP = Player.m_localPlayer;
                if (localP == null || !RPClassEvolutionManager.IsRootPassiveUnlocked(localP, cls))
                {
                    if (s_stackWidgetObj.activeSelf)
                    {
                        s_stackWidgetObj.SetActive(false);
                        // Clearing the class cache makes the next showing rewrite the sprite and
                        // text.
                        s_lastStackClass = RPClassType.None;
                    }
                    return;
                }

                if (cls == RPClassType.Warrior)
                {
                    int stacks = SE_RPBraveHeart.GetActiveStacks();
                    if (!s_stackWidgetObj.activeSelf)
                    {
                        s_stackWidgetObj.SetActive(true);
                    }
                    // At maximum stacks the count turns gold.
                    int maxSt = SE_RPBraveHeart.GetEffectiveMaxStacks(Player.m_localPlayer);
                    if (s_lastStackClass != cls || s_lastStackVal != stacks)
                    {
                        s_lastStackClass = cls;
                        s_lastStackVal = stacks;

                        s_stackWeaponImg.sprite = RPIcons.GetHudWarriorSwordIcon();
                        s_stackWeaponImg.color = stacks > 0
                            ? Color.white
                            : new Color(0.75f, 0.75f, 0.75f, 0.72f);
                        s_stackCountTmp.text = stacks.ToString();
                        s_stackCountTmp.color = stacks >= maxSt
                            ? new Color(1f, 0.84f, 0.35f, 1f)
                            : Color.white;
                    }

                    // Warrior stacks do not pulse, so the scale is reset in case another branch
                    // left it enlarged.
                    s_stackWidgetRt.localScale = Vector3.one;
                }
                else if (cls == RPClassType.Knight && RPClassEvolutionManager.HasKnightNode(localP, "a3"))
                {
                    int stacks = RPKnightEvolutionCombat.CounterBashStacks;
                    // The Knight counter counts as ready at 3 stacks, and then the count turns
                    // gold and the widget pulses.
                    bool ready = stacks >= 3;
                    if (!s_stackWidgetObj.activeSelf)
                    {
                        s_stackWidgetObj.SetActive(true);
                    }
                    if (s_lastStackClass != cls || s_lastStackVal != stacks)
                    {
                        s_lastStackClass = cls;
                        s_lastStackVal = stacks;

                        s_stackWeaponImg.sprite = RPIcons.GetEvolutionNodeIcon("knight_a3");
                        s_stackWeaponImg.color = stacks > 0
                            ? Color.white
                            : new Color(0.75f, 0.75f, 0.75f, 0.72f);
                        s_stackCountTmp.text = stacks.ToString();
                        s_stackCountTmp.color = ready
                            ? new Color(1f, 0.86f, 0.34f, 1f)
                            : Color.white;
                    }

                    if (ready)
                    {
                        // Pulse scale swings between 0.92 and 1.08 at 7 rad/s, about 1.1 cycles
                        // per second.
                        float pulse = 1.00f + (Mathf.Sin(Time.time * 7f) * 0.08f);
                        s_stackWidgetRt.localScale = new Vector3(pulse, pulse, 1f);
                    }
                    else
                    {
                        s_stackWidgetRt.localScale = Vector3.one;
                    }
                }
                else if (cls == RPClassType.Hunter)
                {
                    int stacks = HunterConsecutiveShotTracker.ConsecutiveHits;
                    bool empowered = HunterConsecutiveShotTracker.IsNextShotEmpowered;

                    if (!s_stackWidgetObj.activeSelf)
                    {
                        s_stackWidgetObj.SetActive(true);
                    }

                    if (s_lastStackClass != cls || s_lastStackVal != stacks || s_lastHunterEmpowered != empowered)
                    {
                        s_lastStackClass = cls;
                        s_lastStackVal = stacks;
                        s_lastHunterEmpowered = empowered;

                        s_stackWeaponImg.sprite = RPIcons.GetHudHunterArrowIcon(empowered);
                        s_stackWeaponImg.color = (empowered || stacks > 0)
                            ? Color.white
                            : new Color(0.75f, 0.75f, 0.75f, 0.72f);
                        
                        if (empowered)
                        {
                            // Empowered shows the damage multiplier: 1.5 gives "x1.5" and 2.0
                            // gives "x2".
                            s_stackCountTmp.text = "x" + RPClassConfig.HunterComboDamageMultiplier.Value.ToString("0.#");
                            s_stackCountTmp.color = new Color(1f, 0.86f, 0.32f, 1f);
                        }
                        else
                        {
                            s_stackCountTmp.text = stacks.ToString();
                            s_stackCountTmp.color = Color.white;
                        }
                    }

                    if (empowered)
                    {
                        float pulse = 1.00f + (Mathf.Sin(Time.time * 7f) * 0.08f);
                        s_stackWidgetRt.localScale = new Vector3(pulse, pulse, 1f);
                    }
                    else
                    {
                        s_stackWidgetRt.localScale = Vector3.one;
                    }
                }
                else if (cls == RPClassType.Sorcerer)
                {
                    // Sorcerer: the count is paid casts toward a free one, and "0" is shown when
                    // the next cast is free because it costs nothing.
                    int stacks = SorcererFreeCastTracker.CastsTowardFree;
                    bool empowered = SorcererFreeCastTracker.IsNextCastFree;

                    if (!s_stackWidgetObj.activeSelf)
                    {
                        s_stackWidgetObj.SetActive(true);
                    }

                    if (s_lastStackClass != cls || s_lastStackVal != stacks || s_lastHunterEmpowered != empowered)
                    {
                        s_lastStackClass = cls;
                        s_lastStackVal = stacks;
                        s_lastHunterEmpowered = empowered;

                        s_stackWeaponImg.sprite = RPIcons.GetHudSorcererCastIcon(empowered);
                        s_stackWeaponImg.color = (empowered || stacks > 0)
                            ? Color.white
                            : new Color(0.75f, 0.75f, 0.75f, 0.72f);
                        
                        if (empowered)
                        {
                            s_stackCountTmp.text = "0";
                            s_stackCountTmp.color = new Color(0.45f, 0.94f, 1f, 1f);
                        }
                        else
                        {
                            s_stackCountTmp.text = stacks.ToString();
                            s_stackCountTmp.color = Color.white;
                        }
                    }

                    if (empowered)
                    {
                        float pulse = 1.00f + (Mathf.Sin(Time.time * 7f) * 0.08f);
                        s_stackWidgetRt.localScale = new Vector3(pulse, pulse, 1f);
                    }
                    else
                    {
                        s_stackWidgetRt.localScale = Vector3.one;
                    }
                }
                else if (cls == RPClassType.Thief)
                {
                    // The night shroud factor becomes a phase: 0.99 or more is 2, above 0.01 is 1,
                    // otherwise 0. The phase is stored in the stack cache, and only phase 1 shows
                    // the "50%" label.
                    float shroud = RPThiefEvolutionCombat.GetNightShroudFactor(localP);
                    int phase = shroud >= 0.99f ? 2 : (shroud > 0.01f ? 1 : 0);
                    bool pulse = phase >= 1;

                    if (!s_stackWidgetObj.activeSelf)
                    {
                        s_stackWidgetObj.SetActive(true);
                    }

                    if (s_lastStackClass != cls || s_lastStackVal != phase)
                    {
                        s_lastStackClass = cls;
                        s_lastStackVal = phase;

                        s_stackWeaponImg.sprite = RPIcons.GetHudThiefDayNightIcon(pulse);
                        s_stackWeaponImg.color = phase == 2
                            ? Color.white
                            : (phase == 1
                                ? new Color(0.88f, 0.76f, 1f, 0.94f)
                                : new Color(0.92f, 0.88f, 0.78f, 0.78f));
                        s_stackCountTmp.text = phase == 1 ? "50%" : "";
                        s_stackCountTmp.color = new Color(0.88f, 0.72f, 1f, 1f);
                    }

                    if (phase >= 1)
                    {
                        // Slower and smaller pulse than the other classes: ±4% at 3.5 rad/s.
                        float pulseScale = 1.0f + (Mathf.Sin(Time.time * 3.5f) * 0.04f);
                        s_stackWidgetRt.localScale = new Vector3(pulseScale, pulseScale, 1f);
                    }
                    else
                    {
                        s_stackWidgetRt.localScale = Vector3.one;
                    }
                }
                else
                {
                    if (s_stackWidgetObj.activeSelf)
                    {
                        s_stackWidgetObj.SetActive(false);
                        s_lastStackClass = RPClassType.None;
                    }
                }
            }

            /// <summary>
            /// A bar counts as visible when it is active in the hierarchy, its first CanvasGroup
            /// has alpha above 0.05, and any initialized Animator's "Visible" bool is true. If
            /// reading that bool throws, the bar is treated as visible.
            /// </summary>
            private static bool IsBarCurrentlyVisible(RectTransform barRoot)
            {
                if (barRoot == null || !barRoot.gameObject.activeInHierarchy)
                {
                    return false;
                }

                CanvasGroup cg = barRoot.GetComponentInChildren<CanvasGroup>();
                if (cg != null && cg.alpha <= 0.05f)
                {
                    return false;
                }

                Animator anim = barRoot.GetComponentInChildren<Animator>();
                if (anim != null && anim.isInitialized)
                {
                    try
                    {
                        if (!anim.GetBool("Visible"))
                        {
                            return false;
                        }
                    }
                    catch { }
                }

                return true;
            }

            /// <summary>
            /// Moves the armor widget's X toward the right of the rightmost visible bar plus the
            /// column spacing, with Y fixed. The Lerp factor is deltaTime × 14, about 0.23 per
            /// frame at 60 fps, so it slides instead of jumping. The stack widget follows 42 px to
            /// the right.
            /// </summary>
            private static void UpdateShieldPositionBesideBars(Hud hud)
            {
                RectTransform hp = s_healthBarRootField != null ? s_healthBarRootField.GetValue(hud) as RectTransform : null;
                if (hp == null) return;

                float maxRightX = hp.localPosition.x;

                RectTransform st = s_staminaBarRootField != null ? s_staminaBarRootField.GetValue(hud) as RectTransform : null;
                if (IsBarCurrentlyVisible(st) && st.localPosition.x > maxRightX) maxRightX = st.localPosition.x;

                RectTransform et = s_eitrBarRootField != null ? s_eitrBarRootField.GetValue(hud) as RectTransform : null;
                if (IsBarCurrentlyVisible(et) && et.localPosition.x > maxRightX) maxRightX = et.localPosition.x;

                RectTransform ad = s_adrenalineBarRootField != null ? s_adrenalineBarRootField.GetValue(hud) as RectTransform : null;
                if (IsBarCurrentlyVisible(ad) && ad.localPosition.x > maxRightX) maxRightX = ad.localPosition.x;

                float targetX = maxRightX + s_baseColSpacing;
                Vector3 cur = s_armorWidgetRt.localPosition;
                cur.x = Mathf.Lerp(cur.x, targetX, Time.deltaTime * 14f);
                cur.y = s_baseY;
                s_armorWidgetRt.localPosition = cur;

                if (s_stackWidgetRt != null)
                {
                    s_stackWidgetRt.localPosition = new Vector3(cur.x + 42f, s_baseY, 0f);
                }
            }

            /// <summary>
            /// Eleva o <c>m_gpRoot</c> (Guardian Power) pelo <c>anchoredPosition</c> quando o widget de armadura está ativo;
            /// restaura a posição original caso contrário.
            /// </summary>
            private static void UpdateGuardianPowerVerticalOffset(Hud hud, bool lift)
            {
                if (hud == null || s_gpRootField == null)
                {
                    return;
                }

                if (!(s_gpRootField.GetValue(hud) is RectTransform gp) || gp == null)
                {
                    return;
                }

                // A different RectTransform from the Hud means its original position is captured
                // again before any lift.
                if (s_trackedGpRoot != gp)
                {
                    s_trackedGpRoot = gp;
                    s_gpOrigAnchoredPos = gp.anchoredPosition;
                }

                Vector2 want = lift
                    ? new Vector2(s_gpOrigAnchoredPos.x, s_gpOrigAnchoredPos.y + GuardianPowerLiftPixels)
                    : s_gpOrigAnchoredPos;
                // It is written only when off by more than 0.1 px, so the same value is not set
                // every frame.
                if ((gp.anchoredPosition - want).sqrMagnitude > 0.01f)
                {
                    gp.anchoredPosition = want;
                }
            }

            /// <summary>
            /// Builds both widgets once under the health bar root's parent, or under the health
            /// panel. Creation needs the health panel and the health text, because the text is
            /// cloned for the labels; without them it is tried again next frame.
            /// </summary>
            private static void EnsureArmorWidget(Hud hud)
            {
                if (s_armorWidgetObj != null)
                {
                    return;
                }

                RectTransform panel = s_healthPanelField != null ? s_healthPanelField.GetValue(hud) as RectTransform : null;
                RectTransform hpRoot = s_healthBarRootField != null ? s_healthBarRootField.GetValue(hud) as RectTransform : null;
                Image foodIcon = s_foodIconField != null ? s_foodIconField.GetValue(hud) as Image : null;
                TMP_Text sourceText = s_healthTextField != null ? s_healthTextField.GetValue(hud) as TMP_Text : null;

                if (panel == null || sourceText == null)
                {
                    return;
                }

                Transform parent = hpRoot != null ? hpRoot.parent : panel;

                s_armorWidgetObj = new GameObject("Ixdatix_HudArmorShield", typeof(RectTransform), typeof(Image));
                s_armorWidgetObj.transform.SetParent(parent, false);
                s_armorWidgetRt = s_armorWidgetObj.GetComponent<RectTransform>();
                s_armorShieldImg = s_armorWidgetObj.GetComponent<Image>();
                s_armorShieldImg.sprite = RPIcons.GetHudArmorShieldIcon();
                s_armorShieldImg.preserveAspect = true;
                s_armorShieldImg.raycastTarget = false;

                if (hpRoot != null && foodIcon != null)
                {
                    // The spacing is the distance between the health root and the food icon,
                    // replaced by 48 when under 38; Y is the food icon's world position converted
                    // into the parent's space.
                    s_baseColSpacing = Mathf.Abs(hpRoot.localPosition.x - foodIcon.transform.localPosition.x);
                    if (s_baseColSpacing < 38f) s_baseColSpacing = 48f;

                    s_baseY = parent.InverseTransformPoint(foodIcon.transform.position).y;
                    s_armorWidgetRt.localPosition = new Vector3(hpRoot.localPosition.x + s_baseColSpacing, s_baseY, 0f);
                }
                else if (hpRoot != null)
                {
                    // Without a food icon the widget sits 22 units below the health root. With
                    // neither, it keeps its default position and s_baseY keeps its previous value.
                    s_baseColSpacing = 48f;
                    s_baseY = hpRoot.localPosition.y - 22f;
                    s_armorWidgetRt.localPosition = new Vector3(hpRoot.localPosition.x + s_baseColSpacing, s_baseY, 0f);
                }
                s_armorWidgetRt.sizeDelta = new Vector2(38f, 40f);

                // The health text is cloned so the armor number uses the same font and material;
                // its anchors stretch to the widget with 12 px of extra width on each side.
                GameObject textObj = UnityEngine.Object.Instantiate(sourceText.gameObject, s_armorWidgetObj.transform);
                textObj.name = "ArmorValueText";
                RectTransform txtRt = textObj.GetComponent<RectTransform>();
                txtRt.localRotation = Quaternion.identity;
                txtRt.localScale = Vector3.one;
                txtRt.anchorMin = Vector2.zero;
                txtRt.anchorMax = Vector2.one;
                txtRt.pivot = new Vector2(0.5f, 0.5f);
                txtRt.offsetMin = new Vector2(-12f, -1f);
                txtRt.offsetMax = new Vector2(12f, 3f);

                s_armorValueTmp = textObj.GetComponent<TMP_Text>();
                if (s_armorValueTmp != null)
                {
                    s_armorValueTmp.alignment = TextAlignmentOptions.Center;
                    s_armorValueTmp.enableAutoSizing = false;
                    s_armorValueTmp.fontSize = Mathf.Max(13f, sourceText.fontSize * 0.84f);
                    s_armorValueTmp.raycastTarget = false;
                    s_armorValueTmp.text = "0";
                }

                s_stackWidgetObj = new GameObject("Ixdatix_HudClassStackWeapon", typeof(RectTransform), typeof(Image));
                s_stackWidgetObj.transform.SetParent(parent, false);
                s_stackWidgetRt = s_stackWidgetObj.GetComponent<RectTransform>();
                s_stackWidgetRt.localPosition = s_armorWidgetRt.localPosition + new Vector3(42f, 0f, 0f);
                s_stackWidgetRt.sizeDelta = new Vector2(38f, 40f);

                s_stackWeaponImg = s_stackWidgetObj.GetComponent<Image>();
                s_stackWeaponImg.sprite = RPIcons.GetHudWarriorSwordIcon();
                s_stackWeaponImg.preserveAspect = true;
                s_stackWeaponImg.raycastTarget = false;

                // The stack count is a second clone, anchored to the widget's bottom-right corner
                // and pushed 6 px out and down.
                GameObject stackTxtObj = UnityEngine.Object.Instantiate(sourceText.gameObject, s_stackWidgetObj.transform);
                stackTxtObj.name = "StackCountCornerText";
                RectTransform stackTxtRt = stackTxtObj.GetComponent<RectTransform>();
                stackTxtRt.localRotation = Quaternion.identity;
                stackTxtRt.localScale = Vector3.one;
                stackTxtRt.anchorMin = new Vector2(1f, 0f);
                stackTxtRt.anchorMax = new Vector2(1f, 0f);
                stackTxtRt.pivot = new Vector2(1f, 0f);
                stackTxtRt.anchoredPosition = new Vector2(6f, -6f);
                stackTxtRt.sizeDelta = new Vector2(40f, 22f);

                s_stackCountTmp = stackTxtObj.GetComponent<TMP_Text>();
                if (s_stackCountTmp != null)
                {
                    s_stackCountTmp.alignment = TextAlignmentOptions.BottomRight;
                    s_stackCountTmp.enableAutoSizing = false;
                    s_stackCountTmp.fontSize = Mathf.Max(12f, sourceText.fontSize * 0.76f);
                    s_stackCountTmp.raycastTarget = false;
                    s_stackCountTmp.text = "0";
                }

                // The stack widget starts hidden and the caches are reset so the next Postfix
                // writes every value.
                s_stackWidgetObj.SetActive(false);
                s_lastArmorShown = -9999;
                s_lastStackClass = RPClassType.None;
            }
        }
    }
}
