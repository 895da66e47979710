/*
 * Implements the Warrior class's evolution-tree combat effects in a Valheim mod built on Jotunn
 * and Harmony: four custom status effects, a relic hotkey, death prevention, hyperarmor, stamina
 * and speed changes, and a heavy-weapon ground shockwave. RegisterEvolutionStatusEffects has to
 * run first, because the apply methods skip their work while the prefab fields are still null.
 * UpdateLocalPlayerTick counts down the relic cooldown, ticks the other classes' evolution code
 * and polls the tree and relic hotkeys. The relic key leads to each class's own relic; the
 * Warrior's relic starts the battle horn locally and sends it to nearby allies through an RPC. The
 * nested Harmony patches hook Character, Attack, SEMan and Player methods to apply node effects,
 * and they share this class's static cooldown, counter and flag fields.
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
    /// All state here is static, so a game client holds one copy of it, shared by every Player
    /// object passed to these methods.
    /// </summary>
    public static class RPWarriorEvolutionCombat
    {
        /// <summary>
        /// These strings become the ScriptableObject names of the registered effects, and the
        /// hashes below are derived from them.
        /// </summary>
        public const string BattleHornEffectName = "SE_RPBattleHorn";
        public const string ImmortalRageEffectName = "SE_RPImmortalRage";
        public const string ImmortalCooldownEffectName = "SE_RPImmortalCooldown";
        public const string TitanShellEffectName = "SE_RPTitanShell";

        /// <summary>
        /// GetStableHashCode returns the same int for the same string on every client. SEMan keys
        /// its status effects by that value, so HaveStatusEffect and GetStatusEffect find the
        /// registered effects by these hashes.
        /// </summary>
        public static readonly int BattleHornHash = BattleHornEffectName.GetStableHashCode();
        public static readonly int ImmortalRageHash = ImmortalRageEffectName.GetStableHashCode();
        public static readonly int ImmortalCooldownHash = ImmortalCooldownEffectName.GetStableHashCode();
        public static readonly int TitanShellHash = TitanShellEffectName.GetStableHashCode();

        /// <summary>
        /// RPC name that the Character.Awake patch registers on every player's ZNetView. Its only
        /// payload is a float duration in seconds.
        /// </summary>
        public const string RpcApplyBattleHorn = "CRP_RPC_BattleHorn";

        /// <summary>
        /// ZDO key that stores the network time, in seconds as a float, until which a character
        /// stays sundered. A value of 0 means it was never set.
        /// </summary>
        public const string ZdoValhallaSunderUntil = "CRP_ValhallaSunder";

        /// <summary>
        /// Template instances created by RegisterEvolutionStatusEffects and passed to
        /// AddStatusEffect. They stay null until registration has run.
        /// </summary>
        private static SE_RPBattleHorn s_battleHornPrefab;
        private static SE_RPImmortalRage s_immortalRagePrefab;
        private static SE_RPImmortalCooldown s_immortalCooldownPrefab;
        private static SE_RPTitanShell s_titanShellPrefab;

        /// <summary>
        /// Seconds until the Warrior relic can fire again. It lives only in this static field and
        /// only goes down in UpdateLocalPlayerTick.
        /// </summary>
        private static float s_relicCooldownRemaining;
        /// <summary>
        /// Counts distinct swings for the a3 node, not hits. A hit within 0.08 s of the last
        /// counted one belongs to the same swing, so a cleave that strikes three enemies at once
        /// adds 1.
        /// </summary>
        private static int s_arterySwingCounter;
        private static float s_lastArteryCountTime;

        /// <summary>
        /// Set by the ApplyDamage prefix for very large hits and cleared by its finalizer. While it
        /// is true, the SetHealth and CheckDeath patches let the local player die.
        /// </summary>
        private static bool s_bypassImmortalForIntentionalSuicide;

        /// <summary>
        /// Starts at -99 so the first sledge fissure passes the 1.8 s gate even when Time.time is
        /// still near 0 at startup.
        /// </summary>
        private static float s_lastSledgeFissureTime = -99f;

        /// <summary>
        /// Maps a victim's Unity instance ID to the Time.time of the last Warrior melee hit on it.
        /// The entry is removed when that character dies.
        /// </summary>
        private static readonly Dictionary<int, float> s_recentWarriorHitTime = new Dictionary<int, float>();

        /// <summary>
        /// Private game fields reached through reflection. Any of them is null if the field is not
        /// found, and every use checks for null before reading or writing.
        /// </summary>
        private static readonly FieldInfo s_secondaryAttackFlagField = typeof(Humanoid).GetField("m_currentAttackIsSecondary", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_staggerTimerField = typeof(Character).GetField("m_staggerTimer", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_staggerDamageField = typeof(Character).GetField("m_staggerDamage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_atkCharField = typeof(Attack).GetField("m_character", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_atkWeaponField = typeof(Attack).GetField("m_weapon", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// Clamped so a small negative leftover is reported as 0.
        /// </summary>
        public static float RelicCooldownRemaining => Mathf.Max(0f, s_relicCooldownRemaining);

        /// <summary>
        /// Config floors: the cooldown is at least 10 s and the duration at least 3 s. A config
        /// value of 4 gives a 10 s cooldown. The 600 s and 30 s defaults apply only when the config
        /// entries are not bound.
        /// </summary>
        public static float RelicMaxCooldown =>
            RPClassConfig.WarriorRelicCooldown != null
                ? Mathf.Max(10f, RPClassConfig.WarriorRelicCooldown.Value)
                : 600f;

        public static float RelicDuration =>
            RPClassConfig.WarriorRelicDuration != null
                ? Mathf.Max(3f, RPClassConfig.WarriorRelicDuration.Value)
                : 30f;

        /// <summary>
        /// Berserker rage is the battle horn status effect, so this only checks for BattleHornHash.
        /// </summary>
        public static bool HasBerserkerRageActive(Character ch)
        {
            if (ch == null)
            {
                return false;
            }

            var sem = ch.GetSEMan();
            return sem != null && sem.HaveStatusEffect(BattleHornHash);
        }

        /// <summary>
        /// Returns the horn's remaining seconds, clamped at 0, or 0 when the player, SEMan or
        /// effect is missing.
        /// </summary>
        public static float GetActiveBerserkerRageRemaining(Player player)
        {
            if (player == null)
            {
                return 0f;
            }

            var sem = player.GetSEMan();
            if (sem == null)
            {
                return 0f;
            }

            StatusEffect se = sem.GetStatusEffect(BattleHornHash);
            return se != null ? Mathf.Max(0f, se.GetRemaningTime()) : 0f;
        }

        /// <summary>
        /// The TTL passed here is only a default. Each apply method below sets m_ttl on the added
        /// instance and calls ResetTime.
        /// </summary>
        public static void RegisterEvolutionStatusEffects()
        {
            s_battleHornPrefab = CreateCustomSE<SE_RPBattleHorn>(
                BattleHornEffectName,
                "$rp_se_battle_horn",
                "$rp_se_battle_horn_desc",
                RPIcons.GetEvolutionNodeIcon("war_relic1"),
                30f);

            s_immortalRagePrefab = CreateCustomSE<SE_RPImmortalRage>(
                ImmortalRageEffectName,
                "$rp_se_immortal_rage",
                "$rp_se_immortal_rage_desc",
                RPIcons.GetEvolutionNodeIcon("war_ulta"),
                4f);

            s_immortalCooldownPrefab = CreateCustomSE<SE_RPImmortalCooldown>(
                ImmortalCooldownEffectName,
                "$rp_se_immortal_cd",
                "$rp_se_immortal_cd_desc",
                RPIcons.GetEvolutionNodeIcon("war_immortal_cd"),
                180f);

            s_titanShellPrefab = CreateCustomSE<SE_RPTitanShell>(
                TitanShellEffectName,
                "$rp_se_titan_shell",
                "$rp_se_titan_shell_desc",
                RPIcons.GetEvolutionNodeIcon("war_ultb"),
                3f);
        }

        /// <summary>
        /// Builds a ScriptableObject of type T, fills in its display fields and registers it with
        /// Jotunn's ItemManager. It returns that same instance, which this class then keeps as its
        /// template.
        /// </summary>
        private static T CreateCustomSE<T>(string objName, string nameToken, string tooltipToken, Sprite icon, float ttl)
            where T : StatusEffect
        {
            var se = ScriptableObject.CreateInstance<T>();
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
        /// Clamps Brave Heart stacks to the new maximum and removes the horn and Titan Shell
        /// effects after a tree reset. The immortal rage and immortal cooldown effects are left in
        /// place.
        /// </summary>
        public static void OnWarriorTreeReset(Player player)
        {
            SE_RPBraveHeart.ClampStacksToCurrentMax(player);
            if (player != null)
            {
                var sem = player.GetSEMan();
                if (sem != null)
                {
                    if (sem.HaveStatusEffect(BattleHornHash))
                    {
                        sem.RemoveStatusEffect(BattleHornHash, true);
                    }

                    if (sem.HaveStatusEffect(TitanShellHash))
                    {
                        sem.RemoveStatusEffect(TitanShellHash, true);
                    }
                }
            }
        }

        public static bool HasImmortalRageActive(Character ch)
        {
            if (ch == null)
            {
                return false;
            }

            var sem = ch.GetSEMan();
            return sem != null && sem.HaveStatusEffect(ImmortalRageHash);
        }

        public static bool HasTitanShellActive(Character ch)
        {
            if (ch == null)
            {
                return false;
            }

            var sem = ch.GetSEMan();
            return sem != null && sem.HaveStatusEffect(TitanShellHash);
        }

        public static bool IsTargetBleeding(Character target)
        {
            if (target == null)
            {
                return false;
            }

            // A character counts as bleeding only while it carries a WarriorBleedEffectComponent
            // that reports IsBleeding.
            var bleed = target.GetComponent<WarriorBleedEffectComponent>();
            return bleed != null && bleed.IsBleeding;
        }

        /// <summary>
        /// Checks two sources. The local component covers the client that landed the fissure, and
        /// the ZDO timestamp covers other clients. Example: with a stored 1005 and a network time
        /// of 1000, the result is true; with a stored 0, the 0.01 floor makes it false.
        /// </summary>
        public static bool IsTargetValhallaSundered(Character target)
        {
            if (target == null)
            {
                return false;
            }

            var sundr = target.GetComponent<WarriorValhallaSunderComponent>();
            if (sundr != null && sundr.IsActive)
            {
                return true;
            }

            var nv = RPPlayerClassManager.GetNetView(target);
            if (nv != null && nv.IsValid() && nv.GetZDO() != null && ZNet.instance != null)
            {
                double until = nv.GetZDO().GetFloat(ZdoValhallaSunderUntil, 0f);
                if (until > 0.01 && ZNet.instance.GetTimeSeconds() < until)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Used by both hyperarmor patches. It is true only mid-attack with node b2 and a heavy
        /// two-handed melee weapon, and then only for a secondary attack or for a sledge that has
        /// no secondary attack.
        /// </summary>
        public static bool IsInHeavySunderingSwing(Player player)
        {
            if (player == null || !player.InAttack())
            {
                return false;
            }

            if (!RPClassEvolutionManager.HasWarriorNode(player, "b2"))
            {
                return false;
            }

            ItemDrop.ItemData weapon = RPClassEvolutionManager.GetEquippedRightWeapon(player);
            if (!RPClassEvolutionManager.IsHeavyTwoHandedMelee(weapon))
            {
                return false;
            }

            // The flag is read from the player object on each call. The cast assumes the reflected
            // field holds a bool.
            bool secondary = s_secondaryAttackFlagField != null && (bool)s_secondaryAttackFlagField.GetValue(player);
            if (secondary)
            {
                return true;
            }

            if (RPClassEvolutionManager.IsTwoHandedSledgeWithoutSecondary(weapon))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false whenever the player is dead or in a scripted state, or when a class UI,
        /// console, text box, menu, chat, store or map has input. This keeps hotkeys from firing
        /// while the player is typing or in a menu.
        /// </summary>
        public static bool IsGameplayInputFreeForHotkey(Player local)
        {
            if (local == null || local.IsDead() || local.InCutscene() || local.IsTeleporting() || local.InIntro())
            {
                return false;
            }

            if (RPClassSelectionUI.IsOpen || RPClassTreeUI.IsOpen)
            {
                return false;
            }

            if (Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible())
            {
                return false;
            }

            if (Chat.instance != null && Chat.instance.HasFocus())
            {
                return false;
            }

            if (StoreGui.IsVisible() || Minimap.IsOpen())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The relic cooldown and the other classes' ticks run before the null check, so they
        /// advance even without a local player. Only the hotkey handling needs one.
        /// </summary>
        public static void UpdateLocalPlayerTick(Player local, float dt)
        {
            if (s_relicCooldownRemaining > 0f)
            {
                s_relicCooldownRemaining = Mathf.Max(0f, s_relicCooldownRemaining - dt);
            }

            RPKnightEvolutionCombat.UpdateLocalPlayerTick(local, dt);
            RPThiefEvolutionCombat.UpdateLocalPlayerTick(local, dt);
            RPHunterEvolutionCombat.UpdateLocalPlayerTick(local, dt);
            RPSorcererEvolutionCombat.UpdateLocalPlayerTick(local, dt);
            RPBeggarEvolutionCombat.UpdateLocalPlayerTick(local, dt);

            if (local == null)
            {
                return;
            }

            // K and Z are the defaults when the config entries are not bound. Setting either key
            // to None turns it off.
            KeyCode treeKey = RPClassConfig.OpenClassTreeHotkey != null ? RPClassConfig.OpenClassTreeHotkey.Value : KeyCode.K;
            if (treeKey != KeyCode.None && Input.GetKeyDown(treeKey))
            {
                // A press while the tree UI is open only closes it and returns, so the same frame
                // never also reaches the relic key.
                if (RPClassTreeUI.IsOpen)
                {
                    RPClassTreeUI.Close();
                    return;
                }

                if (IsGameplayInputFreeForHotkey(local) && !InventoryGui.IsVisible())
                {
                    RPClassTreeUI.Open();
                    return;
                }
            }

            KeyCode relicKey = RPClassConfig.ClassRelicHotkey != null ? RPClassConfig.ClassRelicHotkey.Value : KeyCode.Z;
            if (relicKey != KeyCode.None && Input.GetKeyDown(relicKey))
            {
                // Holding Alt or Ctrl blocks the relic, so key chords that include the relic key
                // do not trigger it.
                bool modifier = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) ||
                                Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                if (!modifier && IsGameplayInputFreeForHotkey(local) && !InventoryGui.IsVisible())
                {
                    TryActivateClassRelic(local);
                }
            }
        }

        /// <summary>
        /// Hands off to the relic handler of the player's class. The Warrior path needs node
        /// relic1. A press while the horn is active cancels the horn and returns without refunding
        /// or touching the cooldown.
        /// </summary>
        public static void TryActivateClassRelic(Player local)
        {
            if (local == null)
            {
                return;
            }

            RPClassType cls = RPPlayerClassManager.GetPlayerClass(local);
            if (cls == RPClassType.Knight)
            {
                RPKnightEvolutionCombat.TryActivateOrCancelKnightRelic(local);
                return;
            }

            if (cls == RPClassType.Thief)
            {
                RPThiefEvolutionCombat.TryActivateThiefRelic(local);
                return;
            }

            if (cls == RPClassType.Hunter)
            {
                RPHunterEvolutionCombat.TryActivateOrCancelHunterRelic(local);
                return;
            }

            if (cls == RPClassType.Sorcerer)
            {
                RPSorcererEvolutionCombat.TryActivateSorcererRelic(local);
                return;
            }

            if (cls == RPClassType.Beggar)
            {
                RPBeggarEvolutionCombat.TryActivateBeggarRelic(local);
                return;
            }

            if (cls != RPClassType.Warrior)
            {
                return;
            }

            if (!RPClassEvolutionManager.HasWarriorNode(local, "relic1"))
            {
                return;
            }

            if (HasBerserkerRageActive(local))
            {
                var sem = local.GetSEMan();
                if (sem != null)
                {
                    sem.RemoveStatusEffect(BattleHornHash, false);
                }

                return;
            }

            // The 0.05 s tolerance treats a nearly finished countdown as ready, so a float
            // remainder does not block the press.
            if (s_relicCooldownRemaining > 0.05f)
            {
                return;
            }

            // The cooldown is committed before the effect runs. ExecuteWarriorBerserkerRage may
            // skip the status effect, for example when the prefab is null, but the cooldown is
            // still spent.
            s_relicCooldownRemaining = RelicMaxCooldown;
            ExecuteWarriorBerserkerRage(local);
        }

        /// <summary>
        /// Clears the caster's stagger, grants full Onslaught stacks, then plays the wave VFX and a
        /// camera shake. The effects are stronger when relic2 is owned. Finally it applies the horn
        /// to the caster for RelicDuration and sends it to allies.
        /// </summary>
        private static void ExecuteWarriorBerserkerRage(Player caster)
        {
            if (caster == null)
            {
                return;
            }

            ClearCharacterStagger(caster);
            SE_RPBraveHeart.GrantFullOnslaughtStacks(caster);

            bool upgraded = RPClassEvolutionManager.HasWarriorNode(caster, "relic2");
            SpawnWarHornWaveVfx(caster.transform.position, upgraded);
            if (GameCamera.instance != null)
            {
                GameCamera.instance.AddShake(caster.transform.position, 5.5f, 0.8f, false);
            }

            var sem = caster.GetSEMan();
            if (sem != null && s_battleHornPrefab != null)
            {
                // The template's icon and tooltip are switched on each cast to match relic1 or
                // relic2. They are then copied onto the added instance so that instance shows the
                // current variant.
                s_battleHornPrefab.m_icon = RPIcons.GetEvolutionNodeIcon(upgraded ? "war_relic2" : "war_relic1");
                s_battleHornPrefab.m_tooltip = upgraded ? "$rp_se_battle_horn_up_desc" : "$rp_se_battle_horn_desc";

                float dur = RelicDuration;
                StatusEffect applied = sem.AddStatusEffect(s_battleHornPrefab, true, 0, 0f, -1);
                if (applied != null)
                {
                    applied.m_icon = s_battleHornPrefab.m_icon;
                    applied.m_tooltip = s_battleHornPrefab.m_tooltip;
                    // ResetTime restarts the countdown, so the new m_ttl is counted from now
                    // rather than from when the effect was added.
                    applied.m_ttl = dur;
                    applied.ResetTime();
                }
            }

            // The horn is heard by allies within 10 m: each gets the stance on its owner's client.
            var allies = new List<Player>();
            Player.GetPlayersInRange(caster.transform.position, 10f, allies);
            foreach (var ally in allies)
            {
                // The caster is skipped because it already has the horn. The duration sent is the
                // caster's own RelicDuration, so allies receive the caster's configured value, not
                // their own.
                var allyNv = ally != caster ? RPPlayerClassManager.GetNetView(ally) : null;
                if (allyNv != null && allyNv.IsValid())
                {
                    allyNv.InvokeRPC(RpcApplyBattleHorn, RelicDuration);
                }
            }
        }

        /// <summary>
        /// A target that already has the horn gets its timer reset to the new duration rather than
        /// a second copy. Null or dead targets are ignored.
        /// </summary>
        public static void ApplyBattleHornBuffLocal(Player target, float durationSeconds)
        {
            if (target == null || target.IsDead())
            {
                return;
            }

            var sem = target.GetSEMan();
            if (sem == null)
            {
                return;
            }

            var existing = sem.GetStatusEffect(BattleHornHash);
            if (existing != null)
            {
                existing.m_ttl = durationSeconds;
                existing.ResetTime();
                return;
            }

            if (s_battleHornPrefab != null)
            {
                var se = sem.AddStatusEffect(s_battleHornPrefab, true, 0, 0f, -1);
                if (se != null)
                {
                    se.m_ttl = durationSeconds;
                    se.ResetTime();
                }
            }
        }

        /// <summary>
        /// Called by the SetHealth patch at the moment a lethal hit is prevented. It adds a 4 s
        /// immortal rage and an immortal cooldown effect, whose length is the config value with a
        /// 15 s floor, or 180 s when unbound. While that cooldown effect exists, the patch will not
        /// proc again.
        /// </summary>
        public static void TriggerImmortalBerserkerProc(Player player)
        {
            if (player == null)
            {
                return;
            }

            var sem = player.GetSEMan();
            if (sem == null)
            {
                return;
            }

            ClearCharacterStagger(player);
            SE_RPBraveHeart.GrantFullOnslaughtStacks(player);

            if (s_immortalRagePrefab != null)
            {
                var rage = sem.AddStatusEffect(s_immortalRagePrefab, true, 0, 0f, -1);
                if (rage != null)
                {
                    rage.m_ttl = 4f;
                    rage.ResetTime();
                }
            }

            float cd = RPClassConfig.WarriorImmortalCooldown != null
                ? Mathf.Max(15f, RPClassConfig.WarriorImmortalCooldown.Value)
                : 180f;
            if (s_immortalCooldownPrefab != null)
            {
                var cooldown = sem.AddStatusEffect(s_immortalCooldownPrefab, true, 0, 0f, -1);
                if (cooldown != null)
                {
                    cooldown.m_ttl = cd;
                    cooldown.ResetTime();
                }
            }

            SpawnWarHornWaveVfx(player.transform.position, true);
            if (GameCamera.instance != null)
            {
                GameCamera.instance.AddShake(player.transform.position, 8f, 1.4f, false);
            }

            if (Localization.instance != null)
            {
                player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$rp_msg_immortal_proc"), 0, RPIcons.GetEvolutionNodeIcon("war_ulta"), false);
            }
        }

        /// <summary>
        /// Titan Shell always lasts 3 s. Each qualifying swing resets the timer, so repeated swings
        /// keep it up.
        /// </summary>
        public static void ApplyTitanShellLocal(Player player)
        {
            if (player == null || player.IsDead())
            {
                return;
            }

            var sem = player.GetSEMan();
            if (sem == null || s_titanShellPrefab == null)
            {
                return;
            }

            var existing = sem.GetStatusEffect(TitanShellHash);
            if (existing != null)
            {
                existing.m_ttl = 3f;
                existing.ResetTime();
                return;
            }

            var applied = sem.AddStatusEffect(s_titanShellPrefab, true, 0, 0f, -1);
            if (applied != null)
            {
                applied.m_ttl = 3f;
                applied.ResetTime();
            }
        }

        /// <summary>
        /// Records the hit time for non-player victims. With node a3, every fourth counted swing
        /// bleeds the current victim. The counter is shared across victims, so swings on different
        /// enemies add up.
        /// </summary>
        public static void RegisterMeleeHitForArteriesAndKills(Player attacker, Character victim, float postResPhysicalDealt)
        {
            if (attacker == null || victim == null || victim.IsPlayer())
            {
                return;
            }

            s_recentWarriorHitTime[victim.GetInstanceID()] = Time.time;

            if (!RPClassEvolutionManager.HasWarriorNode(attacker, "a3"))
            {
                return;
            }

            float t = Time.time;
            // Example: hits at 10.00 and 10.05 count once, and a hit at 10.10 counts again.
            if (t - s_lastArteryCountTime >= 0.08f)
            {
                s_lastArteryCountTime = t;
                s_arterySwingCounter++;
            }

            if (s_arterySwingCounter >= 4)
            {
                s_arterySwingCounter = 0;
                // The burst is 30% of the post-resistance physical damage, with a 3.2 floor.
                // Dealing 20 gives 6; dealing 5 gives 1.5, which is raised to 3.2.
                float burst = Mathf.Max(3.2f, postResPhysicalDealt * 0.30f);
                var bleed = victim.GetComponent<WarriorBleedEffectComponent>();
                if (bleed == null)
                {
                    bleed = victim.gameObject.AddComponent<WarriorBleedEffectComponent>();
                }

                bleed.ApplyBleed(victim, attacker, burst);
                SpawnBloodBurstVfx(victim.GetCenterPoint());
            }
        }

        public static void NotifyCharacterDied(Character deadChar)
        {
            if (deadChar == null)
            {
                return;
            }

            s_recentWarriorHitTime.Remove(deadChar.GetInstanceID());
        }

        /// <summary>
        /// Hyperarmor from the relic needs both an active horn and node relic2.
        /// </summary>
        public static bool HasAwakenedBerserkerRageHyperarmor(Player p)
        {
            return p != null && HasBerserkerRageActive(p) && RPClassEvolutionManager.HasWarriorNode(p, "relic2");
        }

        /// <summary>
        /// Zeroes both the stagger timer and the accumulated stagger damage through reflection.
        /// Either step is skipped if its field was not found.
        /// </summary>
        public static void ClearCharacterStagger(Character ch)
        {
            if (ch == null)
            {
                return;
            }

            if (s_staggerTimerField != null)
            {
                s_staggerTimerField.SetValue(ch, 0f);
            }

            if (s_staggerDamageField != null)
            {
                s_staggerDamageField.SetValue(ch, 0f);
            }
        }

        /// <summary>
        /// Shows the fissure visuals before the b2 check, so a caller without b2 still gets the
        /// effect and shake but no damage. Each damaged enemy takes half the weapon's combat damage
        /// and is sundered for 8 s.
        /// </summary>
        public static void ExecuteSunderingShockwave(Player attacker, ItemDrop.ItemData weapon, bool triggerTitanEarthquake)
        {
            if (attacker == null || weapon == null)
            {
                return;
            }

            Vector3 dir = attacker.GetLookDir();
            // The look direction is flattened to the ground plane. When looking almost straight up
            // or down, the player's forward vector is used instead.
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.001f)
            {
                dir = attacker.transform.forward;
            }

            dir.Normalize();

            Vector3 origin = attacker.transform.position + Vector3.up * 0.25f;

            SpawnGroundFissureVfx(origin, dir, triggerTitanEarthquake);
            if (triggerTitanEarthquake && GameCamera.instance != null)
            {
                GameCamera.instance.AddShake(attacker.transform.position, 6f, 0.9f, false);
            }

            if (!RPClassEvolutionManager.HasWarriorNode(attacker, "b2"))
            {
                return;
            }

            HitData.DamageTypes full = weapon.GetDamage();
            SE_RPClass.ScaleCombatDamageOnly(ref full, 0.5f);
            // Chop and pickaxe damage are zeroed so only combat damage types reach the targets.
            full.m_chop = 0f;
            full.m_pickaxe = 0f;

            var chars = Character.GetAllCharacters();
            foreach (var c in chars)
            {
                if (c == null || c == attacker || c.IsDead())
                {
                    continue;
                }

                if (!BaseAI.IsEnemy(attacker, c))
                {
                    continue;
                }

                // The hit area is within 4.8 m horizontally and 2.8 m vertically. Beyond 0.8 m,
                // the target must also lie inside a forward cone where the dot product is at least
                // 0.25, which is about 75.5 degrees either side. Example: an enemy 3 m away and 80
                // degrees off the look direction is skipped, while one 0.5 m behind the player is
                // hit.
                Vector3 rel = c.transform.position - attacker.transform.position;
                float verticalDelta = Mathf.Abs(rel.y);
                rel.y = 0f;
                float planarD = rel.magnitude;
                if (planarD > 4.8f || verticalDelta > 2.8f)
                {
                    continue;
                }

                if (planarD > 0.8f && Vector3.Dot(dir, rel.normalized) < 0.25f)
                {
                    continue;
                }

                HitData h = new HitData();
                // Each target's HitData gets its own copy of the damage values rather than sharing
                // one across the loop.
                h.m_damage = full.Clone();
                h.m_point = c.GetCenterPoint();
                h.m_dir = dir;
                h.m_pushForce = 12f;
                h.m_staggerMultiplier = 1.25f;
                h.m_skill = Skills.SkillType.None;
                h.SetAttacker(attacker);
                c.Damage(h);

                // The fissure sunders the armour of each enemy it hits for 8 s (+15% physical
                // damage taken), kept locally and in the ZDO for the other clients.
                var sunder = c.GetComponent<WarriorValhallaSunderComponent>();
                if (sunder == null)
                {
                    sunder = c.gameObject.AddComponent<WarriorValhallaSunderComponent>();
                }
                // The local expiry uses Time.time, while the ZDO stores network time, so other
                // clients compare it against their own ZNet time.
                sunder.ExpireTime = Time.time + 8f;
                var cnv = RPPlayerClassManager.GetNetView(c);
                if (cnv != null && cnv.IsValid() && cnv.GetZDO() != null && ZNet.instance != null)
                {
                    cnv.GetZDO().Set(ZdoValhallaSunderUntil, (float)(ZNet.instance.GetTimeSeconds() + 8.0));
                }
            }
        }

        /// <summary>
        /// Plays the first of the three sound prefabs that exists, then builds a one-shot particle
        /// ring that destroys itself after 1.5 s. If neither shader is found, the renderer keeps
        /// its default material.
        /// </summary>
        public static void SpawnWarHornWaveVfx(Vector3 pos, bool awakened)
        {
            if (ZNetScene.instance != null)
            {
                string[] hornOnly = new string[] { "sfx_gdking_scream", "sfx_bonemass_alert", "sfx_sledge_iron_hit" };
                for (int i = 0; i < hornOnly.Length; i++)
                {
                    GameObject hPrefab = ZNetScene.instance.GetPrefab(hornOnly[i]);
                    if (hPrefab != null)
                    {
                        UnityEngine.Object.Instantiate(hPrefab, pos + Vector3.up * 1.2f, Quaternion.identity);
                        break;
                    }
                }
            }

            GameObject rootHornVfx = new GameObject("Ixdatix_WarHornWaveVFX");
            rootHornVfx.transform.position = pos + Vector3.up * 0.35f;
            ParticleSystem ps = rootHornVfx.AddComponent<ParticleSystem>();
            ParticleSystemRenderer r = rootHornVfx.GetComponent<ParticleSystemRenderer>();
            if (r != null)
            {
                Shader shader = Shader.Find("Particles/Standard Unlit");
                if (shader == null)
                {
                    shader = Shader.Find("Legacy Shaders/Particles/Additive");
                }

                if (shader != null)
                {
                    Material mat = new Material(shader);
                    mat.color = awakened ? new Color(1f, 0.38f, 0.22f, 0.9f) : new Color(0.95f, 0.22f, 0.18f, 0.85f);
                    r.material = mat;
                }
            }

            var main = ps.main;
            main.loop = false;
            main.startLifetime = 0.65f;
            // The awakened variant is faster, larger and denser: speed 14 instead of 11, size 0.38
            // instead of 0.28, and a burst of 72 particles instead of 48.
            main.startSpeed = awakened ? 14f : 11f;
            main.startSize = awakened ? 0.38f : 0.28f;
            main.startColor = awakened ? new Color(1f, 0.55f, 0.2f, 0.95f) : new Color(0.95f, 0.24f, 0.2f, 0.9f);
            main.simulationSpace = ParticleSystemSimulationSpace.World;

            var emission = ps.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, awakened ? (short)72 : (short)48) });

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.5f;
            // A 90 degree X rotation lays the emission circle flat, so the burst spreads outward
            // along the ground.
            shape.rotation = new Vector3(90f, 0f, 0f);

            ps.Play();
            UnityEngine.Object.Destroy(rootHornVfx, 1.5f);
        }

        /// <summary>
        /// Places the sledge hit VFX, falling back to the plain sledge variant, 1.8 m ahead of the
        /// player. An earthquake adds a second one at 3.8 m, and an impact sound plays at 1.8 m.
        /// </summary>
        public static void SpawnGroundFissureVfx(Vector3 origin, Vector3 forward, bool earthquake)
        {
            if (ZNetScene.instance != null)
            {
                GameObject hitVfxPrefab = ZNetScene.instance.GetPrefab("vfx_sledge_iron_hit");
                if (hitVfxPrefab == null)
                {
                    hitVfxPrefab = ZNetScene.instance.GetPrefab("vfx_sledge_hit");
                }

                if (hitVfxPrefab != null)
                {
                    UnityEngine.Object.Instantiate(hitVfxPrefab, origin + forward * 1.8f, Quaternion.LookRotation(forward));
                    if (earthquake)
                    {
                        UnityEngine.Object.Instantiate(hitVfxPrefab, origin + forward * 3.8f, Quaternion.LookRotation(forward));
                    }
                }

                GameObject impact = ZNetScene.instance.GetPrefab("sfx_sledge_iron_hit");
                if (impact != null)
                {
                    UnityEngine.Object.Instantiate(impact, origin + forward * 1.8f, Quaternion.identity);
                }
            }
        }

        /// <summary>
        /// Spawns the game's blood hit VFX at the given point. Nothing spawns when ZNetScene or the
        /// prefab is missing.
        /// </summary>
        public static void SpawnBloodBurstVfx(Vector3 pos)
        {
            if (ZNetScene.instance != null)
            {
                GameObject blood = ZNetScene.instance.GetPrefab("vfx_BloodHit");
                if (blood != null)
                {
                    UnityEngine.Object.Instantiate(blood, pos, Quaternion.identity);
                }
            }
        }

        [HarmonyPatch(typeof(Character), "Awake")]
        public static class Patch_Character_Awake_WarriorRelicRpc
        {
            /// <summary>
            /// Registers the battle horn RPC on each player's view at Awake. The handler applies
            /// the buff to the captured player p, the one that owns this view. Non-players and
            /// invalid views are skipped.
            /// </summary>
            public static void Postfix(Character __instance)
            {
                Player p = __instance as Player;
                if (p == null)
                {
                    return;
                }

                var nv = RPPlayerClassManager.GetNetView(p);
                if (nv == null || !nv.IsValid())
                {
                    return;
                }

                nv.Register<float>(RpcApplyBattleHorn, (sender, dur) =>
                {
                    RPWarriorEvolutionCombat.ApplyBattleHornBuffLocal(p, dur);
                });
            }
        }

        [HarmonyPatch(typeof(Attack), "GetAttackStamina", new Type[0])]
        public static class Patch_Attack_GetAttackStamina_WarriorWhirlwind
        {
            /// <summary>
            /// With node a1, a non-projectile attack with a weapon that qualifies for Whirlwind
            /// Blades costs 15% less stamina. A cost of 20 becomes 17. Attacks that cost nothing
            /// are left alone.
            /// </summary>
            public static void Postfix(Attack __instance, ref float __result)
            {
                if (__result <= 0f || __instance == null || s_atkCharField == null)
                {
                    return;
                }

                Player p = s_atkCharField.GetValue(__instance) as Player;
                if (p == null || !RPClassEvolutionManager.HasWarriorNode(p, "a1"))
                {
                    return;
                }

                if (__instance.m_attackType == Attack.AttackType.Projectile)
                {
                    return;
                }

                ItemDrop.ItemData wpn = s_atkWeaponField != null ? s_atkWeaponField.GetValue(__instance) as ItemDrop.ItemData : null;
                if (RPClassEvolutionManager.QualifiesForWhirlwindBlades(p, wpn))
                {
                    __result *= 0.85f;
                }
            }
        }

        [HarmonyPatch(typeof(SEMan), "ApplyStatusEffectSpeedMods")]
        public static class Patch_SEMan_ApplyStatusEffectSpeedMods_WarriorUnstoppable
        {
            /// <summary>
            /// Records the speed before any status-effect modifiers, so the postfix can measure its
            /// bonus from that base value.
            /// </summary>
            public static void Prefix(float speed, out float __state)
            {
                __state = speed;
            }

            /// <summary>
            /// While health is at or below the Brave Heart threshold with node a2, speed is raised
            /// to at least the boosted base value; swimming gets half the bonus. Example with base
            /// 1 and a bonus of 0.2: a slow that cut speed to 0.7 is lifted to 1.2, and a higher
            /// 1.3 from other effects is kept. Encumbered players get nothing.
            /// </summary>
            public static void Postfix(Character ___m_character, ref float speed, float __state)
            {
                Player p = ___m_character as Player;
                if (p == null || p.IsEncumbered())
                {
                    return;
                }

                if (__state <= 0f)
                {
                    return;
                }

                if (!RPClassEvolutionManager.HasWarriorNode(p, "a2"))
                {
                    return;
                }

                float thresh = SE_RPBraveHeart.GetEffectiveThreshold(p);
                if (p.GetHealthPercentage() <= thresh)
                {
                    float add = Mathf.Max(0f, RPClassConfig.WarriorBraveHeartMoveSpeedBonus.Value);
                    float boosted = p.IsSwimming() ? __state * (1f + add * 0.5f) : __state * (1f + add);
                    if (speed < boosted)
                    {
                        speed = boosted;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Character), "ApplyDamage")]
        public static class Patch_Character_ApplyDamage_SuicideDetect
        {
            /// <summary>
            /// A hit of 40000 or more on the local player is treated as an intentional kill, and
            /// the immortality patches stand aside for it.
            /// </summary>
            public static void Prefix(Character __instance, HitData hit)
            {
                if (__instance == Player.m_localPlayer && hit != null)
                {
                    if (hit.GetTotalDamage() >= 40000f)
                    {
                        s_bypassImmortalForIntentionalSuicide = true;
                    }
                }
            }

            /// <summary>
            /// A Harmony finalizer runs even when ApplyDamage throws, so the bypass flag never
            /// stays set past this call.
            /// </summary>
            public static void Finalizer(Character __instance)
            {
                if (__instance == Player.m_localPlayer)
                {
                    s_bypassImmortalForIntentionalSuicide = false;
                }
            }
        }

        [HarmonyPatch(typeof(Character), "SetHealth")]
        public static class Patch_Character_SetHealth_ImmortalBerserker
        {
            /// <summary>
            /// Acts only when the local Warrior's health would drop to 0 or below. During rage it
            /// clamps health to 1. Otherwise, with node ultA and no cooldown effect, it clamps
            /// health to 1 and starts the proc. The rage check comes first so a second lethal hit
            /// during rage does not reset the cooldown.
            /// </summary>
            public static void Prefix(Character __instance, ref float health)
            {
                if (health > 0f || s_bypassImmortalForIntentionalSuicide)
                {
                    return;
                }

                Player p = __instance as Player;
                if (p == null || p != Player.m_localPlayer)
                {
                    return;
                }

                if (RPPlayerClassManager.GetPlayerClass(p) != RPClassType.Warrior)
                {
                    return;
                }

                if (HasImmortalRageActive(p))
                {
                    health = 1f;
                    return;
                }

                if (RPClassEvolutionManager.HasWarriorNode(p, "ultA"))
                {
                    var sem = p.GetSEMan();
                    if (sem != null && !sem.HaveStatusEffect(ImmortalCooldownHash))
                    {
                        health = 1f;
                        TriggerImmortalBerserkerProc(p);
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Character), "CheckDeath")]
        public static class Patch_Character_CheckDeath_ImmortalBerserker
        {
            /// <summary>
            /// While immortal rage is active on the local player, the original CheckDeath is
            /// skipped and health is topped up to 1, so no source of damage can finish the player.
            /// </summary>
            public static bool Prefix(Character __instance)
            {
                if (s_bypassImmortalForIntentionalSuicide)
                {
                    return true;
                }

                Player p = __instance as Player;
                if (p != null && p == Player.m_localPlayer && HasImmortalRageActive(p))
                {
                    if (p.GetHealth() < 1f)
                    {
                        p.SetHealth(1f);
                    }

                    return false;
                }

                return true;
            }
        }

        [HarmonyPatch(typeof(Character), "Stagger")]
        public static class Patch_Character_Stagger_WarriorHyperarmor
        {
            /// <summary>
            /// Blocks stagger for a player in immortal rage, in a heavy sundering swing, or under
            /// the awakened horn.
            /// </summary>
            public static bool Prefix(Character __instance)
            {
                Player p = __instance as Player;
                if (p == null)
                {
                    return true;
                }

                if (HasImmortalRageActive(p) || IsInHeavySunderingSwing(p) || HasAwakenedBerserkerRageHyperarmor(p))
                {
                    return false;
                }

                return true;
            }
        }

        [HarmonyPatch(typeof(Character), "AddStaggerDamage")]
        public static class Patch_Character_AddStaggerDamage_WarriorHyperarmor
        {
            /// <summary>
            /// Uses the same three conditions as the Stagger patch, so stagger damage is not added
            /// while the player cannot be staggered.
            /// </summary>
            public static bool Prefix(Character __instance)
            {
                Player p = __instance as Player;
                if (p == null)
                {
                    return true;
                }

                if (HasImmortalRageActive(p) || IsInHeavySunderingSwing(p) || HasAwakenedBerserkerRageHyperarmor(p))
                {
                    return false;
                }

                return true;
            }
        }

        [HarmonyPatch(typeof(Attack), "OnAttackTrigger")]
        public static class Patch_Attack_OnAttackTrigger_WarriorTitan
        {
            /// <summary>
            /// Runs when the local Warrior's attack triggers with node b2 or ultB and a heavy
            /// two-handed melee weapon. Secondary attacks always qualify. A primary swing of a
            /// sledge without a secondary attack qualifies at most once per 1.8 s. ultB adds Titan
            /// Shell and the earthquake variant of the shockwave.
            /// </summary>
            public static void Postfix(Attack __instance)
            {
                if (__instance == null || s_atkCharField == null)
                {
                    return;
                }

                Player p = s_atkCharField.GetValue(__instance) as Player;
                if (p == null || p != Player.m_localPlayer)
                {
                    return;
                }

                if (RPPlayerClassManager.GetPlayerClass(p) != RPClassType.Warrior)
                {
                    return;
                }

                bool hasB2 = RPClassEvolutionManager.HasWarriorNode(p, "b2");
                bool hasULTB = RPClassEvolutionManager.HasWarriorNode(p, "ultB");
                if (!hasB2 && !hasULTB)
                {
                    return;
                }

                ItemDrop.ItemData wpn = s_atkWeaponField != null ? s_atkWeaponField.GetValue(__instance) as ItemDrop.ItemData : null;
                if (!RPClassEvolutionManager.IsHeavyTwoHandedMelee(wpn))
                {
                    return;
                }

                bool secondary = s_secondaryAttackFlagField != null && (bool)s_secondaryAttackFlagField.GetValue(p);
                bool pureSledge = !secondary && RPClassEvolutionManager.IsTwoHandedSledgeWithoutSecondary(wpn);
                if (!secondary && !pureSledge)
                {
                    return;
                }

                if (pureSledge)
                {
                    // Example: fissures at 5.0 s and 6.0 s would be 1.0 s apart, so the second is
                    // dropped; the next one allowed is at 6.8 s or later.
                    if (Time.time - s_lastSledgeFissureTime < 1.8f)
                    {
                        return;
                    }

                    s_lastSledgeFissureTime = Time.time;
                }

                if (hasULTB)
                {
                    RPWarriorEvolutionCombat.ApplyTitanShellLocal(p);
                }

                RPWarriorEvolutionCombat.ExecuteSunderingShockwave(p, wpn, hasULTB);
            }
        }

        [HarmonyPatch(typeof(Player), "GetEquipmentMovementModifier")]
        public static class Patch_Player_GetEquipmentMovementModifier_Titan
        {
            /// <summary>
            /// With node ultB, the movement penalty of a heavy two-handed weapon is cancelled by
            /// subtracting its negative modifier. A -0.05 modifier raises the result by 0.05, and
            /// non-negative modifiers are left alone.
            /// </summary>
            public static void Postfix(Player __instance, ref float __result)
            {
                if (__instance == null)
                {
                    return;
                }

                if (!RPClassEvolutionManager.HasWarriorNode(__instance, "ultB"))
                {
                    return;
                }

                ItemDrop.ItemData wpn = RPClassEvolutionManager.GetEquippedRightWeapon(__instance);
                if (RPClassEvolutionManager.IsHeavyTwoHandedMelee(wpn) && wpn.m_shared != null && wpn.m_shared.m_movementModifier < 0f)
                {
                    __result -= wpn.m_shared.m_movementModifier;
                }
            }
        }

        [HarmonyPatch(typeof(Character), "OnDeath")]
        public static class Patch_Character_OnDeath_WarriorValhalla
        {
            /// <summary>
            /// Runs before the original OnDeath and drops the dead character's entry from the
            /// recent-hit table.
            /// </summary>
            public static void Prefix(Character __instance)
            {
                NotifyCharacterDied(__instance);
            }
        }
    }
}
