/*
 * Implements the thief class's evolution-tree combat perks as static helpers plus Harmony patches,
 * with every tree node checked by id through RPClassEvolutionManager.HasThiefNode. Two custom
 * status effects (ultimate evasion and shadow step) must be registered once through
 * RegisterEvolutionStatusEffects before any code here can apply them; until then their prefab
 * fields are null and the apply paths quietly do nothing. Melee hits reported to
 * OnThiefMeleeDamageDealt drive heals, pickpocketing, toxin and bleed stacks, and the plague
 * detonation, and they record hit times that the drop-list patch later reads. The damage,
 * root-motion and dodge patches add evasion, leap distance and a stamina-refunding dodge, and the
 * VFX helpers build short-lived particle bursts at runtime. All cooldown timers are static, so
 * they are shared by everything running in this client process.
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
    /// Full evolution combat behavior for Shadow's Path (Thief).
    /// </summary>
    public static class RPThiefEvolutionCombat
    {
        public const string UltimateEvasionEffectName = "SE_RPUltimateEvasion";
        public const string ShadowStepEffectName = "SE_RPShadowStep";
        public const string ZdoPickpocketedKey = "CRP_ThiefPickpocket";

        /// <summary>
        /// Hashes are computed once from the same strings as the effect-name constants above, so
        /// HaveStatusEffect and RemoveStatusEffect calls match the registered prefabs by name hash.
        /// </summary>
        public static readonly int UltimateEvasionHash = StringExtensionMethods.GetStableHashCode("SE_RPUltimateEvasion");
        public static readonly int ShadowStepHash = StringExtensionMethods.GetStableHashCode("SE_RPShadowStep");
        private static readonly int VanillaPoisonHash = StringExtensionMethods.GetStableHashCode("Poison");

        /// <summary>
        /// Prefabs kept from registration; they are reused for every application and are null until
        /// RegisterEvolutionStatusEffects has run.
        /// </summary>
        private static SE_RPUltimateEvasion s_ultEvasionPrefab;
        private static SE_RPShadowStep s_shadowStepPrefab;

        /// <summary>
        /// Seconds left before the relic can fire again; it starts at 0, so the relic is usable at
        /// once, and only UpdateLocalPlayerTick counts it down.
        /// </summary>
        private static float s_relicCooldownRemaining;
        /// <summary>
        /// Starting these at -99 makes the first "Time.time - last &gt;= cooldown" check pass even
        /// at game start.
        /// </summary>
        private static float s_lastPhantomDodgeTime = -99f;
        private static float s_lastPlagueBlastTime = -99f;
        private static float s_lastEvadeVfxTime = -99f;

        /// <summary>
        /// Maps a victim's Unity instance id to the Time.time of the latest thief melee hit on it;
        /// the drop-list patch reads it and removes the entry when that creature's drops are
        /// generated.
        /// </summary>
        private static readonly Dictionary<int, float> s_recentThiefHitTime = new Dictionary<int, float>();

        /// <summary>
        /// Looked up by reflection so that non-public fields can be read; if a lookup finds nothing
        /// the field is null, and every reader checks for that and treats the feature as off.
        /// </summary>
        private static readonly FieldInfo s_secondaryAttackFlagField = typeof(Humanoid).GetField("m_currentAttackIsSecondary", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_dropCharField = typeof(CharacterDrop).GetField("m_character", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// Clamped at 0 so callers such as UI never see the small negative rounding left by
        /// subtracting frame time.
        /// </summary>
        public static float RelicCooldownRemaining => Mathf.Max(0f, s_relicCooldownRemaining);
        /// <summary>
        /// Config values are floored, so a cooldown under 10 s becomes 10 s and a duration under 3
        /// s becomes 3 s; 600 s and 30 s apply when the config entries are absent.
        /// </summary>
        public static float RelicMaxCooldown => RPClassConfig.ThiefRelicCooldown != null ? Mathf.Max(10f, RPClassConfig.ThiefRelicCooldown.Value) : 600f;
        public static float RelicDuration => RPClassConfig.ThiefRelicDuration != null ? Mathf.Max(3f, RPClassConfig.ThiefRelicDuration.Value) : 30f;

        /// <summary>
        /// Must run before any relic activation or phantom dodge; otherwise the prefab fields stay
        /// null and those features skip the status effect.
        /// </summary>
        public static void RegisterEvolutionStatusEffects()
        {
            s_ultEvasionPrefab = CreateCustomSE<SE_RPUltimateEvasion>(
                UltimateEvasionEffectName,
                "$rp_se_ult_evasion",
                "$rp_se_ult_evasion_desc",
                RPIcons.GetEvolutionNodeIcon("thief_relic1"),
                30f);

            s_shadowStepPrefab = CreateCustomSE<SE_RPShadowStep>(
                ShadowStepEffectName,
                "$rp_se_shadow_step",
                "$rp_se_shadow_step_desc",
                RPIcons.GetEvolutionNodeIcon("thief_a2"),
                3.5f);
        }

        /// <summary>
        /// Builds a ScriptableObject status effect, fills in its display tokens, icon and lifetime,
        /// and registers it with Jotunn's ItemManager so the game's status-effect lookup can find
        /// it by name.
        /// </summary>
        private static T CreateCustomSE<T>(string objName, string nameToken, string tooltipToken, Sprite icon, float ttl) where T : StatusEffect
        {
            T prefab = ScriptableObject.CreateInstance<T>();
            prefab.name = objName;
            prefab.m_name = nameToken;
            prefab.m_tooltip = tooltipToken;
            prefab.m_icon = icon;
            prefab.m_hidden = false;
            prefab.m_ttl = ttl;
            prefab.m_category = "RPEvolution";

            // The returned prefab is the same object given to CustomStatusEffect, so later edits
            // to its icon or tooltip change what new applications copy.
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(prefab, false));
            return prefab;
        }

        /// <summary>
        /// Strips both evolution effects when the thief tree is reset, so a player cannot keep the
        /// buffs after giving up the nodes that grant them.
        /// </summary>
        public static void OnThiefTreeReset(Player player)
        {
            if (player == null) return;
            SEMan se = player.GetSEMan();
            if (se == null) return;

            if (se.HaveStatusEffect(UltimateEvasionHash))
                se.RemoveStatusEffect(UltimateEvasionHash, true);
            if (se.HaveStatusEffect(ShadowStepHash))
                se.RemoveStatusEffect(ShadowStepHash, true);
        }

        public static bool HasUltimateEvasionActive(Character ch)
        {
            if (ch == null) return false;
            SEMan se = ch.GetSEMan();
            return se != null && se.HaveStatusEffect(UltimateEvasionHash);
        }

        /// <summary>
        /// Returns 0 when the player, the SEMan or the effect is missing, and clamps a negative
        /// remaining time to 0.
        /// </summary>
        public static float GetActiveUltimateEvasionRemaining(Player player)
        {
            if (player == null) return 0f;
            SEMan se = player.GetSEMan();
            if (se == null) return 0f;
            StatusEffect eff = se.GetStatusEffect(UltimateEvasionHash);
            return eff != null ? Mathf.Max(0f, eff.GetRemaningTime()) : 0f;
        }

        /// <summary>
        /// Returns a factor from 0 to 1: 1 at night for anyone, 0 in daytime without node ultA, and
        /// for ultA holders 1 when indoors, above y 2500, wet, or in a matching environment, else
        /// 0.5.
        /// </summary>
        public static float GetNightShroudFactor(Character ch)
        {
            // The night test comes before the null and node checks, so at night even a null
            // character gets 1.
            if (EnvMan.IsNight()) return 1.0f;
            Player p = ch as Player;
            if (p == null || !RPClassEvolutionManager.HasThiefNode(p, "ultA")) return 0f;

            // A height over 2500 is treated like being indoors; the pickpocket code uses the same
            // 2500 cut-off to skip biome lookup there.
            if (p.InInterior() || p.transform.position.y > 2500f) return 1.0f;
            if (EnvMan.IsWet()) return 1.0f;

            if (EnvMan.instance != null)
            {
                EnvSetup env = EnvMan.instance.GetCurrentEnvironment();
                if (env != null && !string.IsNullOrEmpty(env.m_name))
                {
                    string n = env.m_name.ToLowerInvariant();
                    // Matches substrings in the lower-cased environment name, so any weather whose
                    // name contains one of these words, for example "ThunderStorm", counts as full
                    // cover.
                    if (n.Contains("mist") || n.Contains("fog") || n.Contains("storm") || n.Contains("thunder") ||
                        n.Contains("rain") || n.Contains("crypt") || n.Contains("cave") || n.Contains("dark") || n.Contains("twilight"))
                    {
                        return 1.0f;
                    }
                }
            }
            return 0.5f; // Day partial mitigation
        }

        /// <summary>
        /// True only when the player is in an attack, the reflected secondary-attack flag is set,
        /// and the right-hand weapon passes the thief knife-or-claw check.
        /// </summary>
        public static bool IsInKnifeOrClawSecondaryAttack(Player player)
        {
            if (player == null || !player.InAttack()) return false;
            // The reflected field must be a bool; if the field was not found the whole test is
            // false rather than throwing.
            bool isSecondary = s_secondaryAttackFlagField != null && (bool)s_secondaryAttackFlagField.GetValue(player);
            if (!isSecondary) return false;
            ItemDrop.ItemData weap = RPClassEvolutionManager.GetEquippedRightWeapon(player);
            return RPClassEvolutionManager.IsThiefKnifeOrClaw(weap);
        }

        /// <summary>
        /// Counts the thief's own neurotoxin or surgical bleed, the game's standard "Poison"
        /// effect, or the bleed tracked by the warrior evolution code.
        /// </summary>
        public static bool IsTargetPoisonedOrBleeding(Character target)
        {
            if (target == null) return false;
            ThiefToxinBleedComponent td = target.GetComponent<ThiefToxinBleedComponent>();
            if (td != null && (td.IsNeurotoxinActive || td.IsSurgicalBleeding)) return true;
            SEMan se = target.GetSEMan();
            if (se != null && se.HaveStatusEffect(VanillaPoisonHash)) return true;
            if (RPWarriorEvolutionCombat.IsTargetBleeding(target)) return true;
            return false;
        }

        /// <summary>
        /// Despite the parameter name, this checks the given character, which is usually an enemy
        /// that attacked the thief, for neurotoxin applied by this component.
        /// </summary>
        public static bool IsEnemyPoisonedByThief(Character attacker)
        {
            if (attacker == null) return false;
            ThiefToxinBleedComponent td = attacker.GetComponent<ThiefToxinBleedComponent>();
            return td != null && td.IsNeurotoxinActive;
        }

        /// <summary>
        /// Only the relic cooldown advances here; the other timers are compared against Time.time
        /// directly, so they need no ticking.
        /// </summary>
        public static void UpdateLocalPlayerTick(Player local, float dt)
        {
            if (s_relicCooldownRemaining > 0f)
                s_relicCooldownRemaining = Mathf.Max(0f, s_relicCooldownRemaining - dt);
        }

        /// <summary>
        /// Gates in order: alive, thief class, node relic1, then cooldown; the cooldown is set
        /// before the effect runs, so a failure inside ExecuteUltimateEvasion still uses up the
        /// charge.
        /// </summary>
        public static void TryActivateThiefRelic(Player local)
        {
            if (local == null || local.IsDead()) return;
            if (RPPlayerClassManager.GetPlayerClass(local) != RPClassType.Thief) return;
            if (!RPClassEvolutionManager.HasThiefNode(local, "relic1")) return;
            // The 0.05 s tolerance lets the relic fire once the countdown is within one short
            // frame of zero.
            if (s_relicCooldownRemaining > 0.05f) return;

            s_relicCooldownRemaining = RelicMaxCooldown;
            ExecuteUltimateEvasion(local);
        }

        /// <summary>
        /// Applies the evasion buff with the relic duration, picks icon and tooltip by whether
        /// relic2 is owned, and plays a larger smoke burst when it is.
        /// </summary>
        private static void ExecuteUltimateEvasion(Player caster)
        {
            if (caster == null) return;
            RPWarriorEvolutionCombat.ClearCharacterStagger(caster);

            bool hasUpg = RPClassEvolutionManager.HasThiefNode(caster, "relic2");

            SEMan se = caster.GetSEMan();
            if (se != null && s_ultEvasionPrefab != null)
            {
                // The shared prefab itself is changed before AddStatusEffect, so the new instance
                // and any later copies carry the matching upgraded or base look.
                s_ultEvasionPrefab.m_icon = RPIcons.GetEvolutionNodeIcon(hasUpg ? "thief_relic2" : "thief_relic1");
                s_ultEvasionPrefab.m_tooltip = hasUpg ? "$rp_se_ult_evasion_up_desc" : "$rp_se_ult_evasion_desc";

                float baseTime = RelicDuration;
                StatusEffect instance = se.AddStatusEffect(s_ultEvasionPrefab, true, 0, 0f, -1);
                if (instance != null)
                {
                    instance.m_icon = s_ultEvasionPrefab.m_icon;
                    instance.m_tooltip = s_ultEvasionPrefab.m_tooltip;
                    // Overrides the 30 s lifetime given at registration with the configured
                    // duration, and ResetTime restarts the countdown from that new length.
                    instance.m_ttl = baseTime;
                    instance.ResetTime();
                }
            }

            // Smoke speed rises from 8.5 to 11 with relic2, giving a visibly wider cloud with the
            // same 48 particles.
            SpawnShadowSmokeVfx(caster.GetCenterPoint(), hasUpg ? 11.0f : 8.5f, 48);
            PlayShadowAudio(caster.transform.position);
        }

        /// <summary>
        /// The shadow step buff lasts only until the next melee hit lands; OnThiefMeleeDamageDealt
        /// calls this on every qualifying hit.
        /// </summary>
        public static void ConsumeShadowStepIfActive(Player attacker)
        {
            if (attacker == null) return;
            SEMan se = attacker.GetSEMan();
            if (se != null && se.HaveStatusEffect(ShadowStepHash))
            {
                se.RemoveStatusEffect(ShadowStepHash, true);
            }
        }

        /// <summary>
        /// Scales the physical components in place by the target's modifiers, so a Resistant slash
        /// becomes 1.5x while a Normal one becomes 1.12x; other damage types are left as they are.
        /// </summary>
        public static void ApplyDarkBrotherhoodResistancePierce(Character target, ref HitData.DamageTypes dmg)
        {
            if (target == null) return;
            HitData.DamageModifiers mods = target.GetDamageModifiers();
            dmg.m_blunt *= GetPierce30Multiplier(mods.m_blunt);
            dmg.m_slash *= GetPierce30Multiplier(mods.m_slash);
            dmg.m_pierce *= GetPierce30Multiplier(mods.m_pierce);
        }

        /// <summary>
        /// Only Resistant and VeryResistant get the large boosts; every other modifier, including
        /// Weak and Immune, gets the flat 1.12x.
        /// </summary>
        private static float GetPierce30Multiplier(HitData.DamageModifier mod)
        {
            if (mod == HitData.DamageModifier.Resistant) return 1.50f;
            if (mod == HitData.DamageModifier.VeryResistant) return 2.00f;
            return 1.12f;
        }

        /// <summary>
        /// Entry point for a thief's melee hit on a non-player; it records the hit, spends shadow
        /// step, runs the backstab perks (a3, b2), then, with a knife or claw only, the toxin perks
        /// (b1, b3, ultB).
        /// </summary>
        public static void OnThiefMeleeDamageDealt(Player thief, Character victim, HitData hit, float dealtTotal, float dealtPhys, bool wasBackstabOrLeap)
        {
            if (thief == null || victim == null || victim.IsPlayer() || thief.IsDead()) return;

            // Stamped before any later return, so every qualifying hit marks the victim for the
            // bonus loot in the drop-list patch.
            s_recentThiefHitTime[victim.GetInstanceID()] = Time.time;
            ConsumeShadowStepIfActive(thief);

            // Heals 15% of damage dealt, so a 40-damage backstab heals 6; heals under 0.2 are
            // skipped.
            if (wasBackstabOrLeap && RPClassEvolutionManager.HasThiefNode(thief, "a3"))
            {
                float healAmt = dealtTotal * 0.15f;
                if (healAmt >= 0.2f)
                    thief.Heal(healAmt, true);
            }

            if (wasBackstabOrLeap && RPClassEvolutionManager.HasThiefNode(thief, "b2"))
            {
                TryPickpocketEliteOrChampion(thief, victim);
            }

            ItemDrop.ItemData weap = RPClassEvolutionManager.GetEquippedRightWeapon(thief);
            bool isKnifeOrClaw = RPClassEvolutionManager.IsThiefKnifeOrClaw(weap);
            // Heals and pickpocketing above apply with any weapon; everything below needs a knife
            // or claw.
            if (!isKnifeOrClaw) return;

            bool hasB1 = RPClassEvolutionManager.HasThiefNode(thief, "b1");
            bool hasB3 = RPClassEvolutionManager.HasThiefNode(thief, "b3");
            bool hasUltB = RPClassEvolutionManager.HasThiefNode(thief, "ultB");

            // Returns before adding a component to the victim when none of the toxin nodes is
            // owned.
            if (!hasB1 && !hasB3 && !hasUltB) return;

            // Read before this hit's toxin is applied, so the first hit on a clean target can
            // never set off the detonation; only a follow-up hit can.
            bool targetWasPoisonedOrBleeding = IsTargetPoisonedOrBleeding(victim);

            ThiefToxinBleedComponent td = victim.GetComponent<ThiefToxinBleedComponent>();
            if (td == null)
                td = victim.gameObject.AddComponent<ThiefToxinBleedComponent>();

            // Physical damage is the base unless it is 0.5 or less, in which case total damage is
            // used with a floor of 2; for example 20 physical gives 6 neurotoxin (30%) and 4 bleed
            // (20%).
            float appliedBaseDmg = dealtPhys > 0.5f ? dealtPhys : Mathf.Max(2f, dealtTotal);
            bool isSecondary = s_secondaryAttackFlagField != null && (bool)s_secondaryAttackFlagField.GetValue(thief);

            // Plague Reaper Detonation (PvE)
            if (hasUltB && isSecondary && targetWasPoisonedOrBleeding && (Time.time - s_lastPlagueBlastTime >= 3.0f))
            {
                // The global 3 s cooldown is shared across all victims, so two poisoned targets
                // hit back to back detonate only once.
                s_lastPlagueBlastTime = Time.time;
                float storedRemaining = td.GetRemainingStoredDamage();
                ExecutePlagueReaperDetonation(thief, victim, weap, storedRemaining, hasB3);
            }

            if (hasB1)
                td.ApplyNeurotoxin(victim, thief, appliedBaseDmg * 0.30f, hasB3);

            if (hasB3)
                td.ApplySurgicalBleed(victim, thief, appliedBaseDmg * 0.20f);
        }

        // -------------------------------------------------------------------------
        // Pickpocket (b2)
        // -------------------------------------------------------------------------

        private static void TryPickpocketEliteOrChampion(Player thief, Character victim)
        {
            // Only champions or creatures of level 2 and above, whose lvl value is at least 1, can
            // be pickpocketed, and each at most once.
            bool isChampion = PelmeTec.ChampionSystem.IsChampion(victim);
            int lvl = Mathf.Max(0, victim.GetLevel() - 1);

            if (!isChampion && lvl < 1) return;

            ThiefToxinBleedComponent td = victim.GetComponent<ThiefToxinBleedComponent>();
            if (td == null)
                td = victim.gameObject.AddComponent<ThiefToxinBleedComponent>();

            // The component flag caches the result locally so the ZDO is read only until the first
            // attempt.
            if (td.Pickpocketed) return;

            ZNetView view = RPPlayerClassManager.GetNetView(victim);
            if (view != null && view.IsValid() && view.GetZDO() != null)
            {
                // A flag already set on the networked ZDO, perhaps by another client's thief,
                // blocks the steal and is copied into the local flag.
                if (view.GetZDO().GetBool(ZdoPickpocketedKey, false))
                {
                    td.Pickpocketed = true;
                    return;
                }

                // Only the ZDO owner writes the shared flag; a non-owner still takes the coins,
                // relying on the local flag alone.
                if (view.IsOwner())
                    view.GetZDO().Set(ZdoPickpocketedKey, true);
            }

            td.Pickpocketed = true;
            int baseCoins = 12;
            // Biome pricing runs only below y 2500; above that, or without a world generator, or
            // in an unlisted biome, the base stays 12.
            if (WorldGenerator.instance != null && victim.transform.position.y < 2500f)
            {
                Heightmap.Biome biome = WorldGenerator.instance.GetBiome(victim.transform.position);
                switch (biome)
                {
                    case Heightmap.Biome.Meadows: baseCoins = 10; break;
                    case Heightmap.Biome.BlackForest: baseCoins = 14; break;
                    case Heightmap.Biome.Swamp: baseCoins = 18; break;
                    case Heightmap.Biome.Mountain: baseCoins = 22; break;
                    case Heightmap.Biome.Plains: baseCoins = 26; break;
                    case Heightmap.Biome.Mistlands: baseCoins = 30; break;
                    case Heightmap.Biome.AshLands:
                    case Heightmap.Biome.DeepNorth: baseCoins = 35; break;
                }
            }

            // Mathf.RoundToInt rounds halves to even: a Mountain champion gives round(22 x 1.6 =
            // 35.2) = 35, while a level-3 Meadows creature gives round(12.5) = 12.
            if (isChampion) baseCoins = Mathf.RoundToInt(baseCoins * 1.60f);
            else if (lvl >= 2) baseCoins = Mathf.RoundToInt(baseCoins * 1.25f);

            GrantOrDropCoins(thief, baseCoins);

            if (Localization.instance != null)
            {
                // The localized template must contain a {0} placeholder that string.Format fills
                // with the coin count.
                string format = Localization.instance.Localize("$rp_msg_pickpocket");
                string msg = string.Format(format, baseCoins);
                thief.Message(MessageHud.MessageType.TopLeft, msg, 0, RPIcons.GetEvolutionNodeIcon("thief_b2"));
            }
        }

        /// <summary>
        /// Puts the whole stack into the inventory if it fits; otherwise it spawns one world drop
        /// holding the full count, so coins are never split between the two.
        /// </summary>
        private static void GrantOrDropCoins(Player thief, int count)
        {
            if (thief == null || count <= 0 || ZNetScene.instance == null) return;
            GameObject coinsPrefab = ZNetScene.instance.GetPrefab("Coins");
            if (coinsPrefab == null) return;

            Inventory inv = thief.GetInventory();
            if (inv != null && inv.CanAddItem(coinsPrefab, count))
            {
                inv.AddItem(coinsPrefab, count);
            }
            else
            {
                // Spawned 1.1 m above and 0.5 m in front of the player so the drop appears where
                // it can be picked up.
                Vector3 dropPos = thief.transform.position + Vector3.up * 1.1f + thief.transform.forward * 0.5f;
                GameObject drop = UnityEngine.Object.Instantiate(coinsPrefab, dropPos, Quaternion.identity);
                ItemDrop id = drop != null ? drop.GetComponent<ItemDrop>() : null;
                if (id != null && id.m_itemData != null)
                {
                    // The instantiated prefab keeps its default stack until this line sets it to
                    // the full count.
                    id.m_itemData.m_stack = count;
                }
            }
        }

        // -------------------------------------------------------------------------
        // Evasion, Leap, Phantom Step and Shadow Step Dodge
        // -------------------------------------------------------------------------

        [HarmonyPatch(typeof(Character), "RPC_Damage")]
        public static class Patch_Character_RPC_Damage_ThiefEvasion
        {
            /// <summary>
            /// Priority 600 is above Harmony's default, so this prefix runs before default-priority
            /// prefixes on RPC_Damage.
            /// </summary>
            [HarmonyPriority(600)]
            public static bool Prefix(Character __instance, HitData hit)
            {
                if (__instance == null || hit == null || !__instance.IsPlayer()) return true;

                Player player = __instance as Player;
                if (player == null || player.IsDead()) return true;

                float totalDamage = hit.GetTotalDamage();
                // Hits of almost zero and very large hits of 40000 or more always go through and
                // cannot be dodged.
                if (totalDamage <= 0.05f || totalDamage >= 40000f) return true;

                Character attacker = hit.GetAttacker();
                // A hit counts as from an enemy when the attacker is another non-player character,
                // or when the hit is typed EnemyHit even without a known attacker.
                bool fromEnemy = (attacker != null && attacker != player && !attacker.IsPlayer()) || hit.m_hitType == HitData.HitType.EnemyHit;
                if (!fromEnemy) return true;

                if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Thief) return true;

                bool ultActive = HasUltimateEvasionActive(player);
                bool hasUltA = RPClassEvolutionManager.HasThiefNode(player, "ultA");
                if (!ultActive && !hasUltA) return true;

                // The two chances multiply: the relic alone leaves a 60% hit chance, ultA alone
                // 88%, and both give 0.6 x 0.88 = 0.528, about a 47% dodge.
                float hitChance = 1f;
                if (ultActive) hitChance *= 0.6f;
                if (hasUltA) hitChance *= 0.88f;

                if (UnityEngine.Random.value > hitChance)
                {
                    // The 0.18 s throttle stops rapid multi-hits from stacking smoke bursts and
                    // text, but every one of those hits is still dodged.
                    if (Time.time - s_lastEvadeVfxTime >= 0.18f)
                    {
                        s_lastEvadeVfxTime = Time.time;
                        SpawnShadowSmokeVfx(player.GetCenterPoint(), 4.5f, 18);
                        if (DamageText.instance != null && Localization.instance != null)
                        {
                            DamageText.instance.ShowText(DamageText.TextType.Bonus, player.GetTopPoint(), Localization.instance.Localize("$rp_msg_evaded"), true);
                        }
                    }
                    // Returning false skips the original RPC_Damage, so the evaded hit does no
                    // damage at all.
                    return false;
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(Character), "AddRootMotion")]
        public static class Patch_Character_AddRootMotion_ThiefLeap
        {
            /// <summary>
            /// Raises horizontal root motion by 35% during a knife or claw secondary attack for
            /// node a1 holders; vertical speed is left as it is, so the leap goes farther but not
            /// higher.
            /// </summary>
            public static void Prefix(Character __instance, ref Vector3 vel)
            {
                Player player = __instance as Player;
                // Limited to the local player because the secondary-attack flag and node checks
                // are meant for the player this client controls.
                if (player == null || player != Player.m_localPlayer) return;
                if (!RPClassEvolutionManager.HasThiefNode(player, "a1")) return;

                if (IsInKnifeOrClawSecondaryAttack(player))
                {
                    vel.x *= 1.35f;
                    vel.z *= 1.35f;
                }
            }
        }

        [HarmonyPatch(typeof(Player), "Dodge")]
        public static class Patch_Player_Dodge_ThiefPhantomDodge
        {
            public static void Postfix(Player __instance)
            {
                // Runs after Dodge and acts only if the dodge really started, which InDodge
                // confirms.
                if (__instance == null || __instance != Player.m_localPlayer || __instance.IsDead()) return;
                if (!__instance.InDodge()) return;

                if (!RPClassEvolutionManager.HasThiefNode(__instance, "a2")) return;

                // A 1.2 s cooldown on the whole perk, including the stamina refund and the buff.
                if (Time.time - s_lastPhantomDodgeTime < 1.2f) return;

                // A qualifying enemy must be within 6.5 m and be alerted, attacking, or have no AI
                // at all; idle unaware creatures do not trigger the perk.
                bool anyCloseEnemy = false;
                List<Character> all = Character.GetAllCharacters();
                for (int i = 0; i < all.Count; i++)
                {
                    Character c = all[i];
                    if (c == null || c == __instance || c.IsDead() || c.IsPlayer()) continue;
                    if (!BaseAI.IsEnemy(__instance, c)) continue;

                    float d = Vector3.Distance(__instance.transform.position, c.transform.position);
                    if (d <= 6.5f)
                    {
                        BaseAI ai = c.GetBaseAI();
                        if (ai == null || ai.IsAlerted() || c.InAttack())
                        {
                            anyCloseEnemy = true;
                            break;
                        }
                    }
                }

                if (!anyCloseEnemy) return;

                // The cooldown stamp comes only after a qualifying enemy is found, so dodges with
                // no threat nearby do not spend it.
                s_lastPhantomDodgeTime = Time.time;
                __instance.AddStamina(15f);

                SEMan se = __instance.GetSEMan();
                if (se != null && s_shadowStepPrefab != null)
                {
                    // An active shadow step is refreshed to a full 3.5 s instead of being added
                    // twice.
                    StatusEffect stepEff = se.GetStatusEffect(ShadowStepHash);
                    if (stepEff != null)
                    {
                        stepEff.m_ttl = 3.5f;
                        stepEff.ResetTime();
                    }
                    else
                    {
                        StatusEffect created = se.AddStatusEffect(s_shadowStepPrefab, true, 0, 0f, -1);
                        if (created != null)
                        {
                            created.m_ttl = 3.5f;
                            created.ResetTime();
                        }
                    }
                }

                SpawnShadowSmokeVfx(__instance.GetCenterPoint(), 5.0f, 20);
            }
        }

        // -------------------------------------------------------------------------
        // Shadow's Path Tier 6/Ultimate VFX & SFX helpers
        // -------------------------------------------------------------------------

        private static void PlayShadowAudio(Vector3 pos)
        {
            // Plays the first of these sound prefabs that exists, so the later names serve only as
            // fallbacks.
            if (ZNetScene.instance == null) return;
            string[] sounds = { "sfx_wraith_hit", "sfx_dodge", "sfx_equip_start" };
            for (int s = 0; s < sounds.Length; s++)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(sounds[s]);
                if (prefab != null)
                {
                    UnityEngine.Object.Instantiate(prefab, pos + Vector3.up * 1.0f, Quaternion.identity);
                    break;
                }
            }
        }

        /// <summary>
        /// Used for the relic, evasion and phantom dodge bursts; speed and count set how big each
        /// cloud is.
        /// </summary>
        public static void SpawnShadowSmokeVfx(Vector3 worldPos, float speed, short count)
        {
            Color col = new Color(0.62f, 0.38f, 0.94f, 0.85f);
            SpawnBurstParticles(worldPos, col, speed, count, 0.5f);
        }

        public static void SpawnVenomSparkVfx(Vector3 worldPos)
        {
            Color col = new Color(0.28f, 0.95f, 0.36f, 0.88f);
            SpawnBurstParticles(worldPos, col, 3.6f, 12, 0.38f);
        }

        /// <summary>
        /// Spawns the first available vanilla effect and sound prefab from each list, then a
        /// particle burst that plays even if none of the prefabs is found.
        /// </summary>
        public static void SpawnPlagueExplosionVfx(Vector3 worldPos)
        {
            // 1. Vanilla toxic slam visual & audio
            if (ZNetScene.instance != null)
            {
                // Tried in order; the loop stops at the first prefab that resolves, so only one
                // visual is spawned.
                string[] vfxNames = { "vfx_blob_attack", "vfx_oozer_attack", "vfx_Poison" };
                GameObject vfx = null;
                for (int v = 0; v < vfxNames.Length; v++)
                {
                    vfx = ZNetScene.instance.GetPrefab(vfxNames[v]);
                    if (vfx != null) break;
                }
                if (vfx != null) UnityEngine.Object.Instantiate(vfx, worldPos, Quaternion.identity);

                string[] sfx = { "sfx_blob_attack", "sfx_oozebomb_explode", "sfx_gdking_rock_destroyed" };
                for (int s = 0; s < sfx.Length; s++)
                {
                    GameObject prefab = ZNetScene.instance.GetPrefab(sfx[s]);
                    if (prefab != null)
                    {
                        UnityEngine.Object.Instantiate(prefab, worldPos, Quaternion.identity);
                        break;
                    }
                }
            }

            // 2. Procedural dense green burst
            Color col = new Color(0.30f, 1.00f, 0.38f, 0.94f);
            SpawnBurstParticles(worldPos, col, 11.5f, 64, 0.58f);
        }

        /// <summary>
        /// Creates a throwaway GameObject with a one-shot particle burst and schedules it for
        /// destruction, so each call leaves nothing behind.
        /// </summary>
        private static void SpawnBurstParticles(Vector3 worldPos, Color col, float speed, short count, float lifetime)
        {
            GameObject flareObj = new GameObject("Ixdatix_ThiefEvolutionVFX");
            flareObj.transform.position = worldPos;

            ParticleSystem ps = flareObj.AddComponent<ParticleSystem>();
            ParticleSystemRenderer rend = flareObj.GetComponent<ParticleSystemRenderer>();
            if (rend != null)
            {
                // Falls back to a legacy additive shader; if neither is found the renderer keeps
                // its default material and only startColor tints the particles.
                Shader sh = Shader.Find("Particles/Standard Unlit");
                if (sh == null) sh = Shader.Find("Legacy Shaders/Particles/Additive");
                if (sh != null)
                {
                    Material mat = new Material(sh);
                    mat.color = col;
                    rend.material = mat;
                }
            }

            // No looping and no continuous emission, so the whole effect is the single burst set
            // below.
            var main = ps.main;
            main.loop = false;
            main.startLifetime = lifetime;
            main.startSpeed = speed;
            main.startSize = 0.28f;
            main.startColor = col;
            main.simulationSpace = ParticleSystemSimulationSpace.World;

            var emission = ps.emission;
            emission.rateOverTime = 0f;
            // Emits all count particles at once at time 0.
            emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, count) });

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.35f;

            ps.Play();
            // Destroyed 0.8 s after the particle lifetime, leaving time for the last particles to
            // fade.
            UnityEngine.Object.Destroy(flareObj, lifetime + 0.8f);
        }

        /// <summary>
        /// Deals one explosion hit to every enemy non-player within 6 m of the victim, the victim
        /// included, then adds splash neurotoxin to each survivor.
        /// </summary>
        private static void ExecutePlagueReaperDetonation(Player thief, Character centerVictim, ItemDrop.ItemData weapon, float storedToxin, bool pierceUndead)
        {
            Vector3 center = centerVictim.GetCenterPoint();
            SpawnPlagueExplosionVfx(center);

            if (GameCamera.instance != null)
                GameCamera.instance.AddShake(center, 5.0f, 0.7f, false);

            // Base damage is the weapon's summed slash, pierce, blunt and generic damage with a
            // floor of 12, or 25 with no weapon; for example 40 gives a 26 + stored-toxin
            // explosion and max(6, 12) = 12 splash.
            float baseDmg = 25f;
            if (weapon != null)
            {
                HitData.DamageTypes d = weapon.GetDamage();
                baseDmg = Mathf.Max(12f, d.m_slash + d.m_pierce + d.m_blunt + d.m_damage);
            }

            float explosionDmg = baseDmg * 0.65f + storedToxin;
            float splashToxin = Mathf.Max(6f, baseDmg * 0.30f);

            List<Character> all = Character.GetAllCharacters();
            for (int i = 0; i < all.Count; i++)
            {
                Character c = all[i];
                if (c == null || c == thief || c.IsDead() || c.IsPlayer()) continue;
                if (!BaseAI.IsEnemy(thief, c)) continue;

                float d = Vector3.Distance(center, c.transform.position);
                if (d > 6.0f) continue;

                HitData hit = new HitData();
                HitData.DamageModifiers mods = c.GetDamageModifiers();
                // With b3, targets that are immune to, ignore or very much resist poison take 50%
                // slash plus 35% generic damage, 85% of the total in all; everyone else takes 40%
                // slash plus 60% poison.
                if (pierceUndead && (mods.m_poison == HitData.DamageModifier.Immune || mods.m_poison == HitData.DamageModifier.Ignore || mods.m_poison == HitData.DamageModifier.VeryResistant))
                {
                    hit.m_damage.m_slash = explosionDmg * 0.5f;
                    hit.m_damage.m_damage = explosionDmg * 0.35f;
                }
                else
                {
                    hit.m_damage.m_slash = explosionDmg * 0.4f;
                    hit.m_damage.m_poison = explosionDmg * 0.6f;
                }

                Vector3 dir = c.transform.position - center;
                dir.y = 0f;
                // A target standing almost at the center would give a zero vector that cannot be
                // normalized, so the thief's facing is used as the push direction instead.
                if (dir.sqrMagnitude < 0.001f) dir = thief.transform.forward;

                hit.m_point = c.GetCenterPoint();
                hit.m_dir = dir.normalized;
                hit.m_pushForce = 10f;
                hit.m_staggerMultiplier = 1.25f;
                hit.m_skill = Skills.SkillType.None;
                hit.SetAttacker(thief);
                // The thief is set as attacker so the game credits these hits to the player.
                c.Damage(hit);

                // The toxin is applied only to targets that survived the explosion.
                if (!c.IsDead())
                {
                    ThiefToxinBleedComponent td = c.GetComponent<ThiefToxinBleedComponent>();
                    if (td == null) td = c.gameObject.AddComponent<ThiefToxinBleedComponent>();
                    td.ApplyNeurotoxin(c, thief, splashToxin, pierceUndead);
                }
            }
        }

        // -------------------------------------------------------------------------
        // GenerateDropList intercept
        // -------------------------------------------------------------------------

        [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
        public static class Patch_CharacterDrop_GenerateDropList_ShadowMarauder
        {
            /// <summary>
            /// After drops are generated, adds 35% more coins and a 20% chance of an extra trophy
            /// when the local player has b2 and either hit the creature within the last 8 s or
            /// stands within 16 m.
            /// </summary>
            public static void Postfix(CharacterDrop __instance, ref List<KeyValuePair<GameObject, int>> __result)
            {
                if (__instance == null || __result == null || s_dropCharField == null) return;

                Player local = Player.m_localPlayer;
                if (local == null || local.IsDead()) return;
                if (!RPClassEvolutionManager.HasThiefNode(local, "b2")) return;

                // The dying character is read by reflection; the patch does nothing when that
                // field could not be found.
                Character victim = s_dropCharField.GetValue(__instance) as Character;
                if (victim == null || victim.IsPlayer()) return;

                int vid = victim.GetInstanceID();
                float lastHit;
                bool wasMarked = s_recentThiefHitTime.TryGetValue(vid, out lastHit) && (Time.time - lastHit <= 8f);
                // Removed whether or not it was fresh, so each creature's mark is used once at
                // most and stale entries for dead creatures are cleared.
                s_recentThiefHitTime.Remove(vid);

                if (!wasMarked && Vector3.Distance(local.transform.position, victim.transform.position) > 16f) return;

                for (int i = 0; i < __result.Count; i++)
                {
                    var entry = __result[i];
                    if (entry.Key != null && entry.Value > 0 && string.Equals(entry.Key.name, "Coins", StringComparison.OrdinalIgnoreCase))
                    {
                        // At least one extra coin per stack: 20 coins gives round(7) = 7 more, and
                        // 1 coin gives max(1, 0) = 1 more.
                        int bonus = Mathf.Max(1, Mathf.RoundToInt(entry.Value * 0.35f));
                        __result[i] = new KeyValuePair<GameObject, int>(entry.Key, entry.Value + bonus);
                    }
                }

                // Takes the first entry in the configured drop table whose prefab name starts with
                // "Trophy", even if the normal roll already dropped it, and bosses are excluded.
                if (!victim.IsBoss() && __instance.m_drops != null && UnityEngine.Random.value < 0.20f)
                {
                    for (int i = 0; i < __instance.m_drops.Count; i++)
                    {
                        CharacterDrop.Drop d = __instance.m_drops[i];
                        if (d != null && d.m_prefab != null && d.m_prefab.name.StartsWith("Trophy", StringComparison.OrdinalIgnoreCase))
                        {
                            __result.Add(new KeyValuePair<GameObject, int>(d.m_prefab, 1));
                            break;
                        }
                    }
                }
            }
        }
    }
}
