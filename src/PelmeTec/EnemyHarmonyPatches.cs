/*
 * Harmony patches that hook game classes to add champion enemies, cursed dungeon rules, player
 * injuries and a minimap ping readout, with each nested class patching one game method. Some
 * patches share static state: the RPC_Damage prefix clears a block flag, the BlockAttack postfix
 * sets it when a block succeeds in between, and the RPC_Damage postfix reads and clears it before
 * deciding on an injury. Character.Damage records the last player to hit each creature, and
 * Character.OnDeath takes that record to credit the kill. ServerPingTracker is reset at Game.Start
 * and Logout, fed by the ZRpc ping patches and read by the minimap patch every half second.
 * Reflection handles to non-public fields are resolved once, and each patch falls back to the
 * original method when one is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Entities;
using PelroNix;

namespace PelmeTec
{
    /// <summary>
    /// Container for the nested patch classes; Harmony finds them through their HarmonyPatch
    /// attributes.
    /// </summary>
    public static class EnemyHarmonyPatches
    {
        /// <summary>
        /// Adds an EnemyOverhaulConsoleCommand instance through Jotunn's CommandManager.
        /// </summary>
        public static void RegisterConsoleCommands()
        {
            Jotunn.Managers.CommandManager.Instance.AddConsoleCommand(new EnemyOverhaulConsoleCommand());
        }

        /// <summary>
        /// Runs after Game.Start. It first clears the per-session flags of the champion system, the
        /// cursed dungeon system and the ping tracker, then registers both systems' routed RPCs.
        /// </summary>
        [HarmonyPatch(typeof(Game), "Start")]
        public static class Patch_Game_Start
        {
            [HarmonyPostfix]
            public static void Postfix()
            {
                ChampionSystem.ResetSessionFlag();
                CursedDungeonSystem.ResetSessionFlag();
                ServerPingTracker.ResetSession();

                // If ZRoutedRpc.instance is still null at this point, this patch registers no RPCs
                // for the session.
                if (ZRoutedRpc.instance != null)
                {
                    ChampionSystem.RegisterRPCs(ZRoutedRpc.instance);
                    CursedDungeonSystem.RegisterRPCs(ZRoutedRpc.instance);
                }
            }
        }

        /// <summary>
        /// Runs after every Character.Awake. Players get a local RPC handler that clears their
        /// injuries. Creatures whose ZDO carries the champion flag get their champion state
        /// rebuilt.
        /// </summary>
        [HarmonyPatch(typeof(Character), "Awake")]
        public static class Patch_Character_Awake
        {
            [HarmonyPostfix]
            public static void Postfix(Character __instance)
            {
                if (__instance == null) return;

                ZNetView netView = __instance.GetComponent<ZNetView>();
                // Without a valid network view there is no object to register the RPC on and no
                // ZDO to read, so the character is left untouched.
                if (netView == null || !netView.IsValid()) return;

                if (__instance.IsPlayer())
                {
                    // The lambda captures __instance, so the RPC clears the injuries of the player
                    // that owns this view, whoever the sender is.
                    netView.Register("CEO_RPC_CleanseInjuries", (long sender) =>
                    {
                        EnemyInjuryManager.ClearAllInjuries(__instance);
                    });
                    // Players return here, so the champion check below only runs for creatures.
                    return;
                }

                ZDO zdo = netView.GetZDO();
                // The champion flag is read from the ZDO, so the state is rebuilt each time a
                // flagged creature's Awake runs on this peer.
                if (zdo != null && zdo.GetBool("CEO_IsChamp", false))
                {
                    // Champions are set to non-boss on every Awake, before the behaviour component
                    // is checked.
                    __instance.m_boss = false;
                    // The null check keeps a second ChampionBehaviour from being attached when the
                    // component is already present.
                    if (__instance.gameObject.GetComponent<ChampionBehaviour>() == null)
                        __instance.gameObject.AddComponent<ChampionBehaviour>();
                }
            }
        }

        /// <summary>
        /// Drives the cursed dungeon tick for the local player every frame.
        /// </summary>
        [HarmonyPatch(typeof(Player), "Update")]
        public static class Patch_Player_Update
        {
            [HarmonyPostfix]
            public static void Postfix(Player __instance)
            {
                // Remote player objects on this client are skipped, so the dungeon tick advances
                // once per frame, only for the local player.
                if (__instance == null || __instance != Player.m_localPlayer) return;
                CursedDungeonSystem.UpdateLocalPlayerDungeonTick(__instance, Time.deltaTime);
            }
        }

        /// <summary>
        /// Champions use a flat level damage factor of 1.
        /// Only touches attackers flagged as champions.
        /// </summary>
        [HarmonyPatch(typeof(Attack), "GetLevelDamageFactor")]
        public static class Patch_Attack_GetLevelDamageFactor
        {
            /// <summary>
            /// Resolved once when the class is first used. If the field is missing, the prefix
            /// below always defers to the original method.
            /// </summary>
            private static readonly FieldInfo s_atkCharField =
                typeof(Attack).GetField("m_character", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            [HarmonyPrefix]
            public static bool Prefix(Attack __instance, ref float __result)
            {
                if (__instance == null || s_atkCharField == null) return true;

                // An attacker that is not a Humanoid yields null here and keeps the original level
                // factor.
                Humanoid attacker = s_atkCharField.GetValue(__instance) as Humanoid;
                if (attacker != null && !attacker.IsPlayer() && ChampionSystem.IsChampion(attacker))
                {
                    // Setting __result and returning false skips the original method, so a
                    // champion's damage is not scaled by its level.
                    __result = 1f;
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Lowers the local or remote player's body armor while the ArmorSunder injury is active.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetBodyArmor")]
        public static class Patch_Player_GetBodyArmor
        {
            [HarmonyPostfix]
            public static void Postfix(Player __instance, ref float __result)
            {
                // Armor of zero or less is left as it is.
                if (__instance == null || __result <= 0f) return;

                if (EnemyInjuryManager.HasInjury(__instance, InjuryType.ArmorSunder))
                {
                    // The clamp to [0, 0.9] always leaves at least 10% of the armor. With armor 50
                    // and a config of 0.3 the result is 35; a config of 1.5 is clamped to 0.9,
                    // giving 5.
                    float penalty = Mathf.Clamp(EnemyOverhaulConfig.ArmorSunderPenalty.Value, 0f, 0.9f);
                    __result *= (1f - penalty);
                }
            }
        }

        /// <summary>
        /// When the feature is on, a non-Knight player who blocks a champion's frontal hit has the
        /// block broken. The player's stamina is drained, sparks play, the player staggers and the
        /// original method is skipped. The postfix records successful blocks by the local player.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), "BlockAttack")]
        public static class Patch_Humanoid_BlockAttack_Tracker
        {
            /// <summary>
            /// Resolved once. When it is null, no blocker can be read and every call goes to the
            /// original method.
            /// </summary>
            private static readonly MethodInfo s_getCurrentBlockerMethod = 
                typeof(Humanoid).GetMethod("GetCurrentBlocker", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            /// <summary>
            /// Cleared by the RPC_Damage prefix, set here by the postfix and read, then cleared, by
            /// the RPC_Damage postfix. It suppresses injuries for hits the local player blocked.
            /// </summary>
            public static bool CurrentHitWasSuccessfullyBlocked = false;

            [HarmonyPrefix]
            public static bool Prefix(Humanoid __instance, HitData hit, Character attacker, ref bool __result)
            {
                if (__instance == null || hit == null) return true;

                Player player = __instance as Player;
                if (player == null || player.IsDead()) return true;

                // With the config off or the class module inactive, blocking works as in the base
                // game.
                if (!EnemyOverhaulConfig.ChampionOnlyKnightCanBlock.Value || !RPClassesModule.IsActive) 
                    return true;

                // The attacker parameter is preferred. When it is null, the attacker recorded in
                // the hit is used.
                Character champAttacker = attacker != null ? attacker : hit.GetAttacker();
                if (champAttacker == null || champAttacker.IsPlayer() || !ChampionSystem.IsChampion(champAttacker))
                    return true;

                // A positive dot product means the hit travels along the player's facing, which is
                // a hit from behind. For example, m_dir equal to forward gives 1 and returns to
                // the original, while a frontal hit gives about -1 and continues.
                if (Vector3.Dot(hit.m_dir, player.transform.forward) > 0f)
                    return true;

                ItemDrop.ItemData currentBlocker = s_getCurrentBlockerMethod != null 
                    ? s_getCurrentBlockerMethod.Invoke(player, null) as ItemDrop.ItemData 
                    : null;

                // A player with nothing to block with goes through the original logic.
                if (currentBlocker == null) return true;

                RPClassType myClass = RPPlayerClassManager.GetPlayerClass(player);
                // Knights keep normal blocking against champions.
                if (myClass == RPClassType.Knight)
                    return true;

                // Harmony still runs the postfix after a skipped original, but because __result is
                // false below, it leaves this flag unset.
                CurrentHitWasSuccessfullyBlocked = false;

                float currentStamina = player.GetStamina();
                if (currentStamina > 0f)
                {
                    // Asking for one more than the current stamina forces the bar to empty. For
                    // example, with 40 stamina the call uses 41.
                    player.UseStamina(currentStamina + 1f);
                }

                // Only the local client's HUD flashes; remote players' blocks do not touch it.
                if (player == Player.m_localPlayer && Hud.instance != null)
                {
                    Hud.instance.StaminaBarEmptyFlash();
                }

                // Use the blocker's BlockEffect to display sparks safely
                if (currentBlocker.m_shared != null && currentBlocker.m_shared.m_blockEffect != null)
                {
                    // Sparks spawn at the hit point with identity rotation, using the blocker
                    // item's own block effect.
                    currentBlocker.m_shared.m_blockEffect.Create(hit.m_point, Quaternion.identity);
                }

                // The stagger uses the hit direction, so the player is pushed the way the blow
                // travelled.
                player.Stagger(hit.m_dir);

                if (player == Player.m_localPlayer)
                {
                    player.Message(
                        MessageHud.MessageType.Center,
                        EnemyLocalization.Loc("$ceo_champ_guard_shattered")
                    );
                }

                // Returning false skips the original BlockAttack, so the caller receives false and
                // the hit counts as not blocked.
                __result = false;
                return false;
            }

            [HarmonyPostfix]
            public static void Postfix(Humanoid __instance, bool __result)
            {
                if (__instance != null && __instance == Player.m_localPlayer)
                {
                    if (__result == true)
                    {
                        CurrentHitWasSuccessfullyBlocked = true;
                    }
                }
            }
        }

        /// <summary>
        /// The prefix adjusts the incoming hit before the original applies it and stores the local
        /// player's health in __state. The postfix compares that health with the health after the
        /// hit to decide whether to roll an injury.
        /// </summary>
        [HarmonyPatch(typeof(Character), "RPC_Damage")]
        public static class Patch_Character_RPC_Damage
        {
            [HarmonyPrefix]
            public static void Prefix(Character __instance, HitData hit, out float __state)
            {
                // __state is an out parameter, so it is set first, before any early return.
                __state = 0f;
                // Clearing the flag here keeps a block from an earlier hit from suppressing this
                // hit's injury.
                Patch_Humanoid_BlockAttack_Tracker.CurrentHitWasSuccessfullyBlocked = false;
                if (__instance == null || hit == null) return;

                Character attacker = hit.GetAttacker();
                // Only creature attackers are changed. Champion perks take precedence, and the
                // cursed dungeon bonus applies only to non-champions.
                if (attacker != null && !attacker.IsPlayer())
                {
                    if (ChampionSystem.IsChampion(attacker))
                        ChampionSystem.ApplyChampionElementalPerkDamage(attacker, ref hit);
                    else if (CursedDungeonSystem.IsCursedDungeonCreature(attacker))
                    {
                        // Negative config values count as 0. A bonus of 0.25 scales the hit damage
                        // by 1.25.
                        float bonus = Mathf.Max(0f, EnemyOverhaulConfig.CursedDungeonMobDamageBonus.Value);
                        if (bonus > 0f)
                            ChampionSystem.ScaleHitDamage(ref hit.m_damage, 1f + bonus);
                    }
                }

                if (!__instance.IsPlayer() && ChampionSystem.IsChampion(__instance))
                {
                    // Champions taking a hit have their stagger reduced. The clamp keeps at least
                    // 5% of it; with a config of 0.6, the multiplier is scaled by 0.4.
                    float staggerResist = Mathf.Clamp(EnemyOverhaulConfig.ChampionStaggerResistance.Value, 0f, 0.95f);
                    hit.m_staggerMultiplier *= (1f - staggerResist);
                }

                // For anyone else, or a dead local player, __state stays 0, and the postfix treats
                // that as the signal to skip.
                if (__instance == Player.m_localPlayer && !__instance.IsDead())
                {
                    __state = __instance.GetHealth();
                }
            }

            [HarmonyPostfix]
            public static void Postfix(Character __instance, HitData hit, float __state)
            {
                // The finally block clears the shared block flag on every exit path, including
                // early returns and exceptions.
                try
                {
                    if (__instance == null || __instance != Player.m_localPlayer || __state <= 0f || hit == null) return;
                    // Hits taken while dead, dodging or in ghost mode never cause injuries.
                    if (__instance.IsDead() || __instance.InDodge() || __instance.InGhostMode()) return;

                    if (Patch_Humanoid_BlockAttack_Tracker.CurrentHitWasSuccessfullyBlocked)
                    {
                        return;
                    }

                    // Example: health of 100 before and 82 after gives a loss of 18. With a
                    // minimum of 10, an injury roll follows. The minimum never drops below 0.1,
                    // whatever the config says.
                    float lost = __state - __instance.GetHealth();
                    float minLost = Mathf.Max(0.1f, EnemyOverhaulConfig.InjuryMinHealthLost.Value);
                    if (lost < minLost) return;

                    Character attacker = hit.GetAttacker();
                    // Hits with no attacker or a player attacker cause no injuries.
                    if (attacker == null || attacker.IsPlayer()) return;

                    // The cast holds because __instance was checked above to be the local player.
                    EnemyInjuryManager.TryInflictFromEnemyHit((Player)__instance, attacker, hit);
                }
                finally
                {
                    Patch_Humanoid_BlockAttack_Tracker.CurrentHitWasSuccessfullyBlocked = false;
                }
            }
        }

        /// <summary>
        /// Enraged champions move a bit faster than normal foes so the fury is readable in combat.
        /// </summary>
        [HarmonyPatch(typeof(Character), "GetJogSpeedFactor")]
        public static class Patch_Character_GetJogSpeedFactor_ChampionFury
        {
            [HarmonyPostfix]
            public static void Postfix(Character __instance, ref float __result)
            {
                // An enraged champion's jog speed factor is multiplied by 1.25. For example, 1.0
                // becomes 1.25.
                if (__instance == null || __instance.IsPlayer()) return;

                ChampionBehaviour cb = __instance.GetComponent<ChampionBehaviour>();
                if (cb != null && cb.IsEnraged)
                    __result *= 1.25f;
            }
        }

        [HarmonyPatch(typeof(Character), "GetRunSpeedFactor")]
        public static class Patch_Character_GetRunSpeedFactor_ChampionFury
        {
            [HarmonyPostfix]
            public static void Postfix(Character __instance, ref float __result)
            {
                // Same 1.25 multiplier as the jog patch, applied to the run speed factor.
                if (__instance == null || __instance.IsPlayer()) return;

                ChampionBehaviour cb = __instance.GetComponent<ChampionBehaviour>();
                if (cb != null && cb.IsEnraged)
                    __result *= 1.25f;
            }
        }

        /// <summary>
        /// Nudges enraged champion animators up to 1.25x speed so animations match the jog/run boost.
        /// </summary>
        [HarmonyPatch(typeof(CharacterAnimEvent), "CustomFixedUpdate")]
        public static class Patch_CharacterAnimEvent_ChampionFury
        {
            /// <summary>
            /// Both fields are resolved once. If either is missing, the postfix does nothing.
            /// </summary>
            private static readonly FieldInfo s_charField =
                typeof(CharacterAnimEvent).GetField("m_character", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static readonly FieldInfo s_animField =
                typeof(CharacterAnimEvent).GetField("m_animator", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            [HarmonyPostfix]
            public static void Postfix(CharacterAnimEvent __instance)
            {
                if (__instance == null || s_charField == null || s_animField == null) return;

                Character ch = s_charField.GetValue(__instance) as Character;
                if (ch == null || ch.IsPlayer() || ch.IsDead()) return;

                ChampionBehaviour cb = ch.GetComponent<ChampionBehaviour>();
                if (cb == null || !cb.IsEnraged) return;

                Animator anim = s_animField.GetValue(__instance) as Animator;
                // Only speeds strictly between 0.05 and 1.24 are raised to 1.25. A paused animator
                // at 0 and one already at 1.5 are left alone, while 1.0 becomes 1.25. The code
                // runs every fixed update, so a speed reset elsewhere gets raised again.
                if (anim != null && anim.speed > 0.05f && anim.speed < 1.24f)
                    anim.speed = 1.25f;
            }
        }

        /// <summary>
        /// While the local player has EitrBurn, spending eitr also costs health.
        /// </summary>
        [HarmonyPatch(typeof(Player), "UseEitr")]
        public static class Patch_Player_UseEitr
        {
            [HarmonyPostfix]
            public static void Postfix(Player __instance, float v)
            {
                // Spends of 0.05 or less are ignored, as are remote players and dead players.
                if (__instance == null || __instance != Player.m_localPlayer || v <= 0.05f || __instance.IsDead())
                    return;

                if (!EnemyInjuryManager.HasInjury(__instance, InjuryType.EitrBurn))
                    return;

                float perEitr = Mathf.Max(0f, EnemyOverhaulConfig.EitrBurnHealthDamagePerEitr.Value);
                // Example: spending 20 eitr at 0.5 health per eitr burns 10 health. A burn of 0.1
                // or less is skipped.
                float lifeBurn = v * perEitr;
                if (lifeBurn > 0.1f)
                    SE_InjuryBleeding.ApplyNonStaggeringBloodLoss(__instance, lifeBurn, new Color(0.85f, 0.3f, 1f, 1f));
            }
        }

        /// <summary>
        /// Scales incoming healing down for players with Rot. The change happens before the
        /// original method runs, so the reduced amount is what gets applied.
        /// </summary>
        [HarmonyPatch(typeof(Character), "Heal")]
        public static class Patch_Character_Heal
        {
            [HarmonyPrefix]
            public static void Prefix(Character __instance, ref float hp)
            {
                if (__instance == null || hp <= 0f || !__instance.IsPlayer()) return;

                if (EnemyInjuryManager.HasInjury(__instance, InjuryType.Rot))
                {
                    // The clamp to [0, 0.95] keeps at least 5% of the healing. For example, 40 hp
                    // with a 0.5 penalty heals 20.
                    float penalty = Mathf.Clamp(EnemyOverhaulConfig.RotHealingPenalty.Value, 0f, 0.95f);
                    hp *= (1f - penalty);
                }
            }
        }

        /// <summary>
        /// Remembers which player last dealt damage to a monster.
        /// </summary>
        [HarmonyPatch(typeof(Character), "Damage")]
        public static class Patch_Character_Damage_LastPlayerTracker
        {
            /// <summary>
            /// Maps a creature's Unity instance ID to the player who last damaged it. Later player
            /// hits overwrite the entry, and ConsumeLastAttacker removes it.
            /// </summary>
            private static readonly Dictionary<int, Player> s_lastPlayerAttacker = new Dictionary<int, Player>();

            [HarmonyPrefix]
            public static void Prefix(Character __instance, HitData hit)
            {
                // Only creature victims and player attackers are recorded, so a later hit from
                // another creature does not overwrite the stored player.
                if (__instance == null || __instance.IsPlayer() || hit == null) return;
                Player attacker = hit.GetAttacker() as Player;
                if (attacker != null)
                    s_lastPlayerAttacker[__instance.GetInstanceID()] = attacker;
            }

            /// <summary>
            /// Returns the recorded player and deletes the entry, so a second call for the same
            /// victim returns null.
            /// </summary>
            public static Player ConsumeLastAttacker(Character victim)
            {
                if (victim == null) return null;
                int id = victim.GetInstanceID();
                if (s_lastPlayerAttacker.TryGetValue(id, out Player p))
                {
                    s_lastPlayerAttacker.Remove(id);
                    return p;
                }
                return null;
            }
        }

        /// <summary>
        /// Creature death: champion rewards and kill notification for the responsible player.
        /// </summary>
        [HarmonyPatch(typeof(Character), "OnDeath")]
        public static class Patch_Character_OnDeath
        {
            /// <summary>
            /// Runs before a creature's death is processed. Champion deaths grant bonus rewards and
            /// notify the dungeon warden logic. Other deaths credit a player through the kill
            /// notification.
            /// </summary>
            [HarmonyPrefix]
            public static void Prefix(Character __instance)
            {
                if (__instance == null || __instance.IsPlayer()) return;

                ZNetView netView = __instance.GetComponent<ZNetView>();
                // The Unity bool conversion treats a destroyed view like a missing one. Without a
                // usable view, the local peer counts as the owner, so rewards are not skipped.
                bool ownsDeath = !netView || !netView.IsValid() || netView.IsOwner();

                if (ChampionSystem.IsChampion(__instance))
                {
                    if (ownsDeath)
                    {
                        ChampionSystem.SpawnChampionBonusRewards(__instance);
                        CursedDungeonSystem.NotifyDungeonWardenSlain(__instance);
                    }

                    // Champion deaths return here and never reach the general kill notification
                    // below.
                    return;
                }

                if (!ownsDeath)
                    return;

                // When no player hit was recorded, the closest player within 40 units is credited
                // instead.
                Player player = Patch_Character_Damage_LastPlayerTracker.ConsumeLastAttacker(__instance);
                if (player == null)
                    player = Player.GetClosestPlayer(__instance.transform.position, 40f);

                if (player != null)
                    ChampionSystem.NotifyCreatureKilledByPlayer(__instance, player);
            }
        }

        /// <summary>
        /// Intercept portal activations to check cursed state.
        /// </summary>
        [HarmonyPatch(typeof(Teleport), "Interact")]
        public static class Patch_Teleport_Interact
        {
            /// <summary>
            /// Blocks using a sealed cursed exit portal. The player sees a message, and the
            /// interaction reports false without running the original.
            /// </summary>
            [HarmonyPrefix]
            public static bool Prefix(Teleport __instance, Humanoid character, bool hold, ref bool __result)
            {
                // Hold interactions and a missing portal pass straight to the original method.
                if (hold || __instance == null) return true;

                // Interact and trigger entry pass allowSpawnFallback as true, while the hover text
                // check passes false.
                if (CursedDungeonSystem.IsExitTeleportSealed(__instance, allowSpawnFallback: true))
                {
                    if (character != null)
                        character.Message(MessageHud.MessageType.Center, EnemyLocalization.Loc("$ceo_cursed_exit_locked"));
                    __result = false;
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Intercepts teleport trigger entry for the local player.
        /// </summary>
        [HarmonyPatch(typeof(Teleport), "OnTriggerEnter")]
        public static class Patch_Teleport_OnTriggerEnter
        {
            /// <summary>
            /// Time of the last locked message. It limits the message to one every 2 seconds while
            /// the player stays in the trigger.
            /// </summary>
            private static float s_lastMsgTime = 0f;

            [HarmonyPrefix]
            public static bool Prefix(Teleport __instance, Collider collider)
            {
                if (__instance == null || collider == null) return true;
                
                Player player = collider.GetComponent<Player>();
                // Other colliders and remote players go through the original trigger handling.
                if (player == null || player != Player.m_localPlayer) return true;

                if (CursedDungeonSystem.IsExitTeleportSealed(__instance, allowSpawnFallback: true))
                {
                    if (Time.time - s_lastMsgTime > 2.0f)
                    {
                        s_lastMsgTime = Time.time;
                        player.Message(MessageHud.MessageType.Center, EnemyLocalization.Loc("$ceo_cursed_exit_locked"));
                    }
                    // Returning false skips the original OnTriggerEnter for the local player while
                    // the exit is sealed.
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Overrides hover text for sealed cursed exit teleports.
        /// </summary>
        [HarmonyPatch(typeof(Teleport), "GetHoverText")]
        public static class Patch_Teleport_GetHoverText
        {
            [HarmonyPostfix]
            public static void Postfix(Teleport __instance, ref string __result)
            {
                if (__instance == null) return;

                // On a sealed exit, the whole hover text is replaced with the localized notice.
                if (CursedDungeonSystem.IsExitTeleportSealed(__instance, allowSpawnFallback: false))
                    __result = EnemyLocalization.Loc("$ceo_cursed_exit_hover");
            }
        }

        /// <summary>
        /// Enemy HUD: replaces the name label of champions and cursed dungeon creatures.
        /// </summary>
        [HarmonyPatch(typeof(EnemyHud), "UpdateHuds")]
        public static class Patch_EnemyHud_UpdateHuds
        {
            /// <summary>
            /// Resolved once. When missing, the postfix does nothing.
            /// </summary>
            private static readonly FieldInfo s_hudsField =
                typeof(EnemyHud).GetField("m_huds", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            /// <summary>
            /// Resolved lazily from the first HUD entry's runtime type, then reused for every later
            /// entry.
            /// </summary>
            private static FieldInfo s_nameField;

            /// <summary>
            /// Per-creature label cache keyed by instance ID. Each entry is reused for 1.5 seconds
            /// before the champion and cursed checks run again.
            /// </summary>
            private static readonly Dictionary<int, CachedHudLabel> s_labelCache =
                new Dictionary<int, CachedHudLabel>();

            /// <summary>
            /// Cached classification and formatted label for one creature.
            /// </summary>
            private struct CachedHudLabel
            {
                // 0 = none, 1 = champion, 2 = cursed dungeon creature
                public byte Kind;
                /// <summary>
                /// Null when Kind is 0.
                /// </summary>
                public string Formatted;
                /// <summary>
                /// Time.time value after which the entry is rebuilt.
                /// </summary>
                public float ExpireTime;
            }

            /// <summary>
            /// The size check runs at most every 10 seconds. Above 128 entries, the whole cache is
            /// dropped rather than pruned entry by entry.
            /// </summary>
            private static float s_nextPruneTime = 0f;

            [HarmonyPostfix]
            public static void Postfix(EnemyHud __instance)
            {
                if (__instance == null || s_hudsField == null) return;

                // The HUD map is read as a non-generic IDictionary, so its entries can be walked
                // without naming the HUD value type.
                IDictionary huds = s_hudsField.GetValue(__instance) as IDictionary;
                if (huds == null || huds.Count == 0) return;

                float now = Time.time;
                if (now >= s_nextPruneTime)
                {
                    s_nextPruneTime = now + 10f;
                    if (s_labelCache.Count > 128)
                        s_labelCache.Clear();
                }

                foreach (DictionaryEntry entry in huds)
                {
                    Character ch = entry.Key as Character;
                    if (ch == null || ch.IsPlayer()) continue;
                    object hudObj = entry.Value;
                    if (hudObj == null) continue;

                    int id = ch.GetInstanceID();
                    // A missing entry gives a default struct whose fields are all set below.
                    // Example: an entry built at t=10 expires at 11.5, so it is reused at 11.0 and
                    // rebuilt at 11.6.
                    if (!s_labelCache.TryGetValue(id, out CachedHudLabel cached) || now >= cached.ExpireTime)
                    {
                        bool isChamp = ChampionSystem.IsChampion(ch);
                        // Champion status takes precedence, so a champion is never also tagged as
                        // cursed.
                        bool isCursed = !isChamp && CursedDungeonSystem.IsCursedDungeonCreature(ch);
                        cached.ExpireTime = now + 1.5f;

                        if (isChamp)
                        {
                            cached.Kind = 1;
                            cached.Formatted = ChampionSystem.FormatChampionOverheadName(ch);
                        }
                        else if (isCursed)
                        {
                            cached.Kind = 2;
                            // Prefix the hover name with a coloured cursed tag.
                            string inner = ch.GetHoverName();
                            // The result is the coloured tag in brackets, followed by the
                            // creature's hover name.
                            cached.Formatted =
                                $"<color=#D46BFF>[{EnemyLocalization.Loc("$ceo_cursed_mob_tag")}]</color> {inner}";
                        }
                        else
                        {
                            cached.Kind = 0;
                            cached.Formatted = null;
                        }

                        s_labelCache[id] = cached;
                    }

                    // Creatures with Kind 0 keep whatever text the game wrote.
                    if (cached.Kind == 0 || string.IsNullOrEmpty(cached.Formatted))
                        continue;

                    if (s_nameField == null)
                        s_nameField = hudObj.GetType().GetField("m_name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    if (s_nameField == null) continue;

                    TextMeshProUGUI nameLabel = s_nameField.GetValue(hudObj) as TextMeshProUGUI;
                    if (nameLabel == null) continue;

                    // Skip redundant text assignment (layout churn every frame for crowds).
                    if (nameLabel.text == cached.Formatted) continue;

                    // Rich text is needed for the colour tags, and Overflow mode keeps the longer
                    // label from being clipped or wrapped.
                    nameLabel.richText = true;
                    nameLabel.overflowMode = TextOverflowModes.Overflow;
                    nameLabel.text = cached.Formatted;
                }
            }
        }

        // ==========================================
        // CLIENT-TO-SERVER RTT, measured from ZRpc ping traffic.
        // ==========================================

        internal static class ServerPingTracker
        {
            /// <summary>
            /// Realtime at which a ping to the server was noted. Minus one means no ping is
            /// outstanding.
            /// </summary>
            private static float s_pingSentRealtime = -1f;
            /// <summary>
            /// Smoothed round-trip time in ms. A negative value means no sample has been taken yet.
            /// </summary>
            private static float s_smoothedRttMs = -1f;
            /// <summary>
            /// Rounded value returned by GetPingMs once a sample exists.
            /// </summary>
            private static int s_displayPingMs = 0;

            public static void ResetSession()
            {
                s_pingSentRealtime = -1f;
                s_smoothedRttMs = -1f;
                s_displayPingMs = 0;
            }

            /// <summary>
            /// Only a client's connection to the server is measured; a host or any other peer
            /// connection is ignored.
            /// </summary>
            public static void OnSendingPing(ZRpc rpc)
            {
                if (rpc == null || ZNet.instance == null || ZNet.instance.IsServer())
                    return;
                if (rpc != ZNet.instance.GetServerRPC())
                    return;
                // realtimeSinceStartup is used so time scale and pauses do not distort the
                // measurement.
                s_pingSentRealtime = Time.realtimeSinceStartup;
            }

            public static void OnReceivedPingReply(ZRpc rpc)
            {
                // A reply with no outstanding send is ignored.
                if (rpc == null || s_pingSentRealtime <= 0f)
                    return;

                if (ZNet.instance == null || ZNet.instance.IsServer())
                    return;
                if (rpc != ZNet.instance.GetServerRPC())
                    return;

                // Example: sent at 100.00 s and answered at 100.12 s gives 120 ms.
                float elapsedMs = (Time.realtimeSinceStartup - s_pingSentRealtime) * 1000f;
                // The send time is cleared before the range check, so a duplicate reply or a
                // rejected sample waits for the next send.
                s_pingSentRealtime = -1f;

                // Reject timeouts and stray pings
                if (elapsedMs <= 0f || elapsedMs > 9999f)
                    return;

                // The first sample is taken as is, and later ones are blended with weight 0.35.
                // From 100 ms, a 200 ms sample gives 135 ms.
                if (s_smoothedRttMs < 0f)
                    s_smoothedRttMs = elapsedMs;
                else
                    s_smoothedRttMs = Mathf.Lerp(s_smoothedRttMs, elapsedMs, 0.35f);

                // The floor of 1 keeps a measured connection from showing 0, which GetPingMs uses
                // for unknown or server.
                s_displayPingMs = Mathf.Max(1, Mathf.RoundToInt(s_smoothedRttMs));
            }

            /// <summary>
            /// Round-trip time to the server in ms; 0 on the server itself or when unknown.
            /// </summary>
            public static int GetPingMs()
            {
                ZNet net = ZNet.instance;
                if (net == null || net.IsServer())
                    return 0;

                // Before the first measured reply, the value falls back to ZNet's own statistics,
                // and a non-positive ping there also gives 0.
                if (s_smoothedRttMs >= 0f)
                    return s_displayPingMs;

                float localQuality, remoteQuality, outByteSec, inByteSec;
                int ping;
                net.GetNetStats(out localQuality, out remoteQuality, out ping, out outByteSec, out inByteSec);
                if (ping <= 0)
                    return 0;

                return ping;
            }
        }

        /// <summary>
        /// Records the moment a ping is due on the server connection. It adds dt to the current
        /// timer and compares the sum with the static interval before the original method runs.
        /// </summary>
        [HarmonyPatch(typeof(ZRpc), "UpdatePing")]
        public static class Patch_ZRpc_UpdatePing_MeasureStart
        {
            private static readonly FieldInfo s_pingTimerField =
                typeof(ZRpc).GetField("m_pingTimer", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            private static readonly FieldInfo s_pingIntervalField =
                typeof(ZRpc).GetField("m_pingInterval", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

            [HarmonyPrefix]
            public static void Prefix(ZRpc __instance, float dt)
            {
                if (__instance == null || s_pingTimerField == null || s_pingIntervalField == null)
                    return;

                if (ZNet.instance == null || ZNet.instance.IsServer())
                    return;
                if (__instance != ZNet.instance.GetServerRPC())
                    return;

                // Both values are unboxed as float, so the fields must hold floats.
                float timer = (float)s_pingTimerField.GetValue(__instance) + dt;
                float interval = (float)s_pingIntervalField.GetValue(null);
                if (timer > interval)
                    ServerPingTracker.OnSendingPing(__instance);
            }
        }

        /// <summary>
        /// After the original handles an incoming ping on the server connection, a
        /// m_timeSinceLastPing of exactly zero is taken as the reply ending a measurement.
        /// </summary>
        [HarmonyPatch(typeof(ZRpc), "ReceivePing")]
        public static class Patch_ZRpc_ReceivePing_MeasureEnd
        {
            private static readonly FieldInfo s_timeSinceLastPingField =
                typeof(ZRpc).GetField("m_timeSinceLastPing", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            [HarmonyPostfix]
            public static void Postfix(ZRpc __instance)
            {
                if (__instance == null || s_timeSinceLastPingField == null)
                    return;

                if (ZNet.instance == null || ZNet.instance.IsServer())
                    return;
                if (__instance != ZNet.instance.GetServerRPC())
                    return;

                float timeSinceLastPing = (float)s_timeSinceLastPingField.GetValue(__instance);
                if (timeSinceLastPing == 0f)
                    ServerPingTracker.OnReceivedPingReply(__instance);
            }
        }

        [HarmonyPatch(typeof(Game), "Logout")]
        public static class Patch_Game_Logout_ResetPing
        {
            [HarmonyPostfix]
            public static void Postfix()
            {
                // Clears the measurement and smoothed value, so the next session does not start
                // from the old ping.
                ServerPingTracker.ResetSession();
            }
        }

        /// <summary>
        /// Maintains two labels on the small minimap: the champion kill counter and the server
        /// ping. Both are cloned from the biome name label on first use and hidden whenever the
        /// small map is hidden.
        /// </summary>
        [HarmonyPatch(typeof(Minimap), "Update")]
        public static class Patch_Minimap_Update_ChampionCounter
        {
            /// <summary>
            /// The -9999 sentinels force the first text write, because no real value equals them.
            /// </summary>
            private static int s_lastShownRemaining = -9999;
            private static int s_lastShownPing = -9999;
            private static GameObject s_counterObj = null;
            private static TMP_Text s_counterTmp = null;
            /// <summary>
            /// The language is tracked so the counter text is rebuilt when it changes, even if the
            /// count does not.
            /// </summary>
            private static bool s_lastWasRussian = false;

            private static GameObject s_pingObj = null;
            private static TMP_Text s_pingTmp = null;
            /// <summary>
            /// Unscaled time before which the ping text is not refreshed again.
            /// </summary>
            private static float s_nextPingPollTime = 0f;

            [HarmonyPostfix]
            public static void Postfix(Minimap __instance)
            {
                if (__instance == null || Player.m_localPlayer == null)
                    return;

                bool smallMapVisible = __instance.m_smallRoot != null
                                    && __instance.m_smallRoot.activeSelf;

                UpdateChampionCounter(__instance, smallMapVisible);
                UpdateServerPing(__instance, smallMapVisible);
            }

            private static void UpdateChampionCounter(Minimap mm, bool smallMapVisible)
            {
                bool shouldShow = smallMapVisible
                                 && EnemyOverhaulConfig.EnableChampions.Value
                                 && EnemyOverhaulConfig.ShowMinimapChampionCounter.Value;

                if (!shouldShow)
                {
                    // Hiding only deactivates the label; the object is kept and reused when it is
                    // shown again.
                    if (s_counterObj != null && s_counterObj.activeSelf)
                        s_counterObj.SetActive(false);
                    return;
                }

                EnsureMinimapCounterWidget(mm);

                if (s_counterObj == null || s_counterTmp == null)
                    return;

                if (!s_counterObj.activeSelf)
                    s_counterObj.SetActive(true);

                int remainingKills = ChampionSystem.GetRemainingKillsForMinimap();
                bool nowRussian = EnemyLocalization.IsRussian();

                // The text is rebuilt only when the count or the language changes.
                if (remainingKills != s_lastShownRemaining || nowRussian != s_lastWasRussian)
                {
                    s_lastShownRemaining = remainingKills;
                    s_lastWasRussian = nowRussian;

                    // Highlight number in warning colour when <= 3 kills remain.
                    string numberHex = remainingKills <= 3 ? "FF785A" : "FFF8E7";
                    // Example: 2 remaining uses the warning colour FF785A, while 5 uses FFF8E7.
                    string coloredNumber = $"<color=#{numberHex}><b>{remainingKills}</b></color>";

                    // Format via the localized key.
                    s_counterTmp.text =
                        string.Format(EnemyLocalization.Loc("$ceo_minimap_champ_left"), coloredNumber);
                }
            }

            private static void UpdateServerPing(Minimap mm, bool smallMapVisible)
            {
                bool shouldShow = smallMapVisible && EnemyOverhaulConfig.ShowMinimapPing.Value;

                if (!shouldShow)
                {
                    if (s_pingObj != null && s_pingObj.activeSelf)
                        s_pingObj.SetActive(false);
                    return;
                }

                EnsureMinimapPingWidget(mm);

                if (s_pingObj == null || s_pingTmp == null)
                    return;

                if (!s_pingObj.activeSelf)
                    s_pingObj.SetActive(true);

                float now = Time.unscaledTime;

                // The ping is polled at most every 0.5 seconds. While the shown value is still the
                // negative sentinel, the wait is skipped so the first value appears at once.
                if (now < s_nextPingPollTime && s_lastShownPing >= 0)
                    return;
                s_nextPingPollTime = now + 0.5f;

                int pingMs = ReadServerPingMs();

                if (pingMs != s_lastShownPing)
                {
                    s_lastShownPing = pingMs;

                    string colour;
                    // Thresholds: 80 ms or less uses the first colour, 81 to 150 ms the second,
                    // and more than 150 ms the third. For example, 120 ms gets #FFD86B.
                    if (pingMs <= 80)
                        colour = "#8CE884";
                    else if (pingMs <= 150)
                        colour = "#FFD86B";
                    else
                        colour = "#FF785A";

                    s_pingTmp.text = $"ping: <color={colour}><b>{pingMs}</b></color>";
                }
            }

            /// <summary>
            /// Single point where the minimap reads the ping from ServerPingTracker.
            /// </summary>
            private static int ReadServerPingMs()
            {
                return EnemyHarmonyPatches.ServerPingTracker.GetPingMs();
            }

            /// <summary>
            /// Creates the counter label once by cloning the biome name label, so it inherits that
            /// label's font and style. Nothing is created while the biome label is missing.
            /// </summary>
            private static void EnsureMinimapCounterWidget(Minimap mm)
            {
                if (s_counterObj != null) return;

                if (mm.m_biomeNameSmall == null) return;

                // Parent to the small-map image so the counter sits in its bottom-right corner.
                Transform parent = mm.m_mapImageSmall != null ? mm.m_mapImageSmall.transform : mm.m_smallRoot.transform;

                s_counterObj = UnityEngine.Object.Instantiate(mm.m_biomeNameSmall.gameObject, parent);
                s_counterObj.name = "CEO_MinimapChampionCounter";
                s_counterObj.SetActive(true);

                RectTransform rt = s_counterObj.GetComponent<RectTransform>();
                if (rt != null)
                {
                    rt.localRotation = Quaternion.identity;
                    rt.localScale = Vector3.one;
                    // Anchor and pivot at the bottom-right corner, offset 6 units left and 4 units
                    // up, in a 175 by 22 box.
                    rt.anchorMin = new Vector2(1f, 0f);
                    rt.anchorMax = new Vector2(1f, 0f);
                    rt.pivot = new Vector2(1f, 0f);
                    rt.anchoredPosition = new Vector2(-6f, 4f);
                    rt.sizeDelta = new Vector2(175f, 22f);
                }

                s_counterTmp = s_counterObj.GetComponent<TMP_Text>();
                if (s_counterTmp != null)
                {
                    // The font size is the biome label's size if it is above 4, otherwise 16. It
                    // is then scaled by 0.78, rounded and clamped to 11..13.5. For example, 18
                    // gives 14 then 13.5, and 16 gives 12.
                    float baseSize = mm.m_biomeNameSmall.fontSize > 4f
                        ? mm.m_biomeNameSmall.fontSize
                        : 16f;

                    s_counterTmp.enableAutoSizing = false;
                    s_counterTmp.fontSize = Mathf.Clamp(Mathf.Round(baseSize * 0.78f), 11f, 13.5f);
                    s_counterTmp.alignment = TextAlignmentOptions.BottomRight;
                    s_counterTmp.textWrappingMode = TextWrappingModes.NoWrap;
                    s_counterTmp.overflowMode = TextOverflowModes.Overflow;
                    s_counterTmp.richText = true;
                    // With raycastTarget off, the label does not catch pointer events meant for
                    // the map beneath it.
                    s_counterTmp.raycastTarget = false;
                    s_counterTmp.color = new Color(0.92f, 0.9f, 0.85f, 0.95f);
                }

                // Resetting the sentinel makes the next update write text into the new label.
                s_lastShownRemaining = -9999;
            }

            /// <summary>
            /// Clone of the biome-name label, parented to <c>m_mapImageSmall</c> and anchored to its top-left corner.
            /// </summary>
            private static void EnsureMinimapPingWidget(Minimap mm)
            {
                // Created only once; later calls return at once.
                if (s_pingObj != null) return;
                if (mm.m_biomeNameSmall == null) return;

                Transform parent = mm.m_mapImageSmall != null ? mm.m_mapImageSmall.transform : mm.m_smallRoot.transform;

                s_pingObj = UnityEngine.Object.Instantiate(mm.m_biomeNameSmall.gameObject, parent);
                s_pingObj.name = "CEO_MinimapServerPing";
                s_pingObj.SetActive(true);

                RectTransform rt = s_pingObj.GetComponent<RectTransform>();
                if (rt != null)
                {
                    rt.localRotation = Quaternion.identity;
                    rt.localScale = Vector3.one;
                    // Anchor and pivot at the top-left corner, offset 6 units right and 4 units
                    // down, in a 140 by 22 box.
                    rt.anchorMin = new Vector2(0f, 1f);
                    rt.anchorMax = new Vector2(0f, 1f);
                    rt.pivot = new Vector2(0f, 1f);
                    rt.anchoredPosition = new Vector2(6f, -4f);
                    rt.sizeDelta = new Vector2(140f, 22f);
                }

                s_pingTmp = s_pingObj.GetComponent<TMP_Text>();
                if (s_pingTmp != null)
                {
                    float baseSize = mm.m_biomeNameSmall.fontSize > 4f
                        ? mm.m_biomeNameSmall.fontSize
                        : 16f;

                    s_pingTmp.enableAutoSizing = false;
                    // Uses the same size rule as the counter: the biome label's size or 16, scaled
                    // by 0.78, rounded and clamped to 11..13.5.
                    s_pingTmp.fontSize = Mathf.Clamp(Mathf.Round(baseSize * 0.78f), 11f, 13.5f);
                    s_pingTmp.alignment = TextAlignmentOptions.TopLeft;
                    s_pingTmp.textWrappingMode = TextWrappingModes.NoWrap;
                    s_pingTmp.overflowMode = TextOverflowModes.Overflow;
                    s_pingTmp.richText = true;
                    s_pingTmp.raycastTarget = false;
                    s_pingTmp.color = new Color(0.92f, 0.9f, 0.85f, 0.95f);
                }

                // Resetting the sentinel bypasses the half-second wait and writes the first value
                // into the new label.
                s_lastShownPing = -9999;
            }
        }
    }
}
