using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace PelroNix
{
    /// <summary>
    /// Beggar evolution effects: the Short Rest / Long Rest relic, Iron Stomach food scaling,
    /// Campfire Stew, Feast of Three Essences, Talent Awakening, Treasure Instinct, Fortune's
    /// Favorite, Gold Rush and the two ultimates. SE_RPClass and the Harmony patches ask this
    /// class for the bonuses.
    /// </summary>
    public static class RPBeggarEvolutionCombat
    {
        public const string ShortRestEffectName = "SE_RPShortRest";
        public const string LongRestEffectName = "SE_RPLongRest";

        /// <summary>
        /// These hashes must come from the same strings as the two effect names above.
        /// </summary>
        public static readonly int ShortRestHash = ShortRestEffectName.GetStableHashCode();
        public static readonly int LongRestHash = LongRestEffectName.GetStableHashCode();
        private static readonly int RestedHash = "Rested".GetStableHashCode();

        public const string RpcApplyRest = "CRP_RPC_BeggarRest";

        /// <summary>
        /// Allies within this many metres of the Beggar share the rest.
        /// </summary>
        public const float RestRadius = 12f;
        /// <summary>
        /// The rest marker stays on the HUD this long; the restore itself is instant.
        /// </summary>
        public const float RestMarkerDuration = 30f;

        private static SE_RPCampRest s_shortRestPrefab;
        private static SE_RPCampRest s_longRestPrefab;

        private static float s_relicCooldownRemaining;

        public static float RelicCooldownRemaining => Mathf.Max(0f, s_relicCooldownRemaining);
        /// <summary>
        /// The configured cooldown is never below 10 seconds. Without a config entry it is 600.
        /// </summary>
        public static float RelicMaxCooldown => RPClassConfig.BeggarRelicCooldown != null
            ? Mathf.Max(10f, RPClassConfig.BeggarRelicCooldown.Value)
            : 600f;

        public static void RegisterEvolutionStatusEffects()
        {
            s_shortRestPrefab = CreateCustomSE<SE_RPCampRest>(ShortRestEffectName, "$rp_se_short_rest", "$rp_beg_relic1_desc", RPIcons.GetEvolutionNodeIcon("beggar_relic1"), RestMarkerDuration);
            s_longRestPrefab = CreateCustomSE<SE_RPCampRest>(LongRestEffectName, "$rp_se_long_rest", "$rp_beg_relic2_desc", RPIcons.GetEvolutionNodeIcon("beggar_relic2"), RestMarkerDuration);
        }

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

        public static void OnBeggarTreeReset(Player player)
        {
            if (player == null) return;
            SEMan sem = player.GetSEMan();
            if (sem == null) return;
            if (sem.HaveStatusEffect(ShortRestHash)) sem.RemoveStatusEffect(ShortRestHash, true);
            if (sem.HaveStatusEffect(LongRestHash)) sem.RemoveStatusEffect(LongRestHash, true);
        }

        public static void UpdateLocalPlayerTick(Player local, float dt)
        {
            // The cooldown keeps ticking while the player is dead, absent or has changed class.
            if (s_relicCooldownRemaining > 0f) s_relicCooldownRemaining = Mathf.Max(0f, s_relicCooldownRemaining - dt);
        }

        public static void TryActivateBeggarRelic(Player local)
        {
            if (local == null || local.IsDead()) return;
            if (RPPlayerClassManager.GetPlayerClass(local) != RPClassType.Beggar) return;
            if (!RPClassEvolutionManager.HasBeggarNode(local, "relic1")) return;
            // The small tolerance absorbs float remainder from the countdown.
            if (s_relicCooldownRemaining > 0.05f) return;
            s_relicCooldownRemaining = RelicMaxCooldown;
            ExecuteCampRest(local);
        }

        /// <summary>
        /// Short Rest restores 50% of max health, stamina and Eitr and grants 8 min of Rested;
        /// Long Rest (relic2) restores 100% and grants 20 min. Players owned by another client
        /// get it through an RPC.
        /// </summary>
        private static void ExecuteCampRest(Player caster)
        {
            bool awakened = RPClassEvolutionManager.HasBeggarNode(caster, "relic2");
            float restoreFrac = awakened ? 1f : 0.5f;
            int restedSeconds = awakened ? 1200 : 480;

            List<Player> nearby = new List<Player>();
            Player.GetPlayersInRange(caster.transform.position, RestRadius, nearby);
            if (!nearby.Contains(caster)) nearby.Add(caster);
            for (int i = 0; i < nearby.Count; i++)
            {
                Player other = nearby[i];
                if (other == null || other.IsDead()) continue;
                ZNetView nv = RPPlayerClassManager.GetNetView(other);
                if (other != caster && nv != null && nv.IsValid() && !nv.IsOwner()) nv.InvokeRPC(RpcApplyRest, restedSeconds, restoreFrac);
                else ApplyCampRestLocal(other, restedSeconds, restoreFrac, other != caster);
            }

            RPSorcererEvolutionCombat.SpawnArcaneBurstVfx(caster.GetCenterPoint(), awakened ? 7.5f : 5.5f, (short)(awakened ? 64 : 40), true);
            if (Localization.instance != null)
            {
                caster.Message(MessageHud.MessageType.Center, Localization.instance.Localize(awakened ? "$rp_msg_long_rest_cast" : "$rp_msg_short_rest_cast"), 0, RPIcons.GetEvolutionNodeIcon(awakened ? "beggar_relic2" : "beggar_relic1"));
            }
        }

        public static void ApplyCampRestLocal(Player target, int restedSeconds, float restoreFrac, bool fromAlly)
        {
            if (target == null || target.IsDead()) return;
            target.Heal(target.GetMaxHealth() * restoreFrac, true);
            target.AddStamina(target.GetMaxStamina() * restoreFrac);
            target.AddEitr(target.GetMaxEitr() * restoreFrac);

            SEMan sem = target.GetSEMan();
            if (sem == null) return;
            // Rested is only ever lengthened: a longer Rested already running is kept.
            StatusEffect rested = sem.GetStatusEffect(RestedHash);
            if (rested == null) rested = sem.AddStatusEffect(RestedHash, true, 0, 0f, -1);
            if (rested != null && rested.GetRemaningTime() < restedSeconds)
            {
                rested.m_ttl = restedSeconds;
                rested.ResetTime();
            }

            SE_RPCampRest prefab = restedSeconds >= 1200 ? s_longRestPrefab : s_shortRestPrefab;
            if (prefab != null)
            {
                StatusEffect marker = sem.AddStatusEffect(prefab, true, 0, 0f, -1);
                if (marker != null)
                {
                    marker.m_ttl = RestMarkerDuration;
                    marker.ResetTime();
                }
            }

            if (fromAlly && Localization.instance != null)
            {
                target.Message(MessageHud.MessageType.TopLeft, string.Format(Localization.instance.Localize("$rp_msg_rest_received"), FindNearbyBeggarName(target), restedSeconds / 60), 0, prefab != null ? prefab.m_icon : null);
            }
        }

        /// <summary>
        /// The RPC carries no name, so the giver is taken to be the nearest other Beggar.
        /// </summary>
        private static string FindNearbyBeggarName(Player target)
        {
            List<Player> nearby = new List<Player>();
            Player.GetPlayersInRange(target.transform.position, RestRadius + 4f, nearby);
            for (int i = 0; i < nearby.Count; i++)
            {
                if (nearby[i] != null && nearby[i] != target && RPPlayerClassManager.GetPlayerClass(nearby[i]) == RPClassType.Beggar)
                    return nearby[i].GetHoverName();
            }
            return Localization.instance.Localize("$rp_class_beggar");
        }

        /// <summary>
        /// Iron Stomach: the configured bonus at the root, twice it with Feast of Three Essences
        /// (a2) and three times it with Nameless Chosen (ultA): 15%, 30%, 45% by default.
        /// </summary>
        public static float GetBeggarFoodBonusMultiplier(Player player)
        {
            if (player == null || RPClassConfig.BeggarFoodStatsBonus == null) return 0f;
            float b = Mathf.Max(0f, RPClassConfig.BeggarFoodStatsBonus.Value);
            if (RPClassEvolutionManager.HasBeggarNode(player, "ultA")) return b * 3f;
            if (RPClassEvolutionManager.HasBeggarNode(player, "a2")) return b * 2f;
            return b;
        }

        /// <summary>
        /// Feast of Three Essences (a2): +15% damage while the active foods give health, stamina
        /// and Eitr all above zero.
        /// </summary>
        public static float GetTriFeastDamageBonus(Player player)
        {
            if (!RPClassEvolutionManager.HasBeggarNode(player, "a2")) return 0f;
            var foods = player.GetFoods();
            if (foods == null) return 0f;
            float hp = 0f, st = 0f, ei = 0f;
            for (int i = 0; i < foods.Count; i++)
            {
                if (foods[i] == null) continue;
                hp += foods[i].m_health;
                st += foods[i].m_stamina;
                ei += foods[i].m_eitr;
            }
            return (hp > 0f && st > 0f && ei > 0f) ? 0.15f : 0f;
        }

        public static float GetNamelessChosenDamageBonus(Player player)
        {
            return RPClassEvolutionManager.HasBeggarNode(player, "ultA") ? 0.12f : 0f;
        }

        /// <summary>
        /// Gold Rush (b3): +2% damage per full 100 coins carried, up to +20% at 1,000.
        /// </summary>
        public static float GetGoldRushDamageBonus(Player player)
        {
            return GetGoldRushSteps(player) * 0.02f;
        }

        /// <summary>
        /// Gold Rush (b3): +2 armour per full 100 coins carried, up to +20 at 1,000.
        /// </summary>
        public static float GetGoldRushArmorBonus(Player player)
        {
            return GetGoldRushSteps(player) * 2f;
        }

        private static int GetGoldRushSteps(Player player)
        {
            if (!RPClassEvolutionManager.HasBeggarNode(player, "b3")) return 0;
            Inventory inv = player.GetInventory();
            if (inv == null) return 0;
            // Falls back to the built-in coin token if the Coins prefab cannot be read.
            string coinName = "$item_coins";
            GameObject coinsPrefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("Coins") : null;
            ItemDrop id = coinsPrefab != null ? coinsPrefab.GetComponent<ItemDrop>() : null;
            if (id != null && id.m_itemData != null && id.m_itemData.m_shared != null) coinName = id.m_itemData.m_shared.m_name;
            return Mathf.Min(10, inv.CountItems(coinName, -1, true) / 100);
        }

        /// <summary>
        /// Treasure Instinct (b1): +75 carry weight on top of the class bonus.
        /// </summary>
        public static float GetCarryWeightBonus(Player player)
        {
            return RPClassEvolutionManager.HasBeggarNode(player, "b1") ? 75f : 0f;
        }

        /// <summary>
        /// Treasure Instinct (b1): the durability of each worn item that wears, taken before a
        /// place where the game drains it; null for anyone without the node.
        /// </summary>
        private static List<KeyValuePair<ItemDrop.ItemData, float>> TakeGearDurability(Character character)
        {
            Player player = character as Player;
            if (!RPClassEvolutionManager.HasBeggarNode(player, "b1") || player.GetInventory() == null) return null;
            List<KeyValuePair<ItemDrop.ItemData, float>> worn = new List<KeyValuePair<ItemDrop.ItemData, float>>();
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            {
                if (item != null && item.m_equipped && item.m_shared != null && item.m_shared.m_useDurability)
                    worn.Add(new KeyValuePair<ItemDrop.ItemData, float>(item, item.m_durability));
            }
            return worn;
        }

        /// <summary>
        /// Treasure Instinct (b1): weapon, tool, shield and armour durability loss -35%. Each item
        /// gets back 35% of what it lost since TakeGearDurability, so a swing that drains 1 costs
        /// 0.65.
        /// </summary>
        private static void GiveBackGearDurability(List<KeyValuePair<ItemDrop.ItemData, float>> worn)
        {
            if (worn == null) return;
            for (int i = 0; i < worn.Count; i++)
            {
                float lost = worn[i].Value - worn[i].Key.m_durability;
                if (lost > 0f) worn[i].Key.m_durability += lost * 0.35f;
            }
        }

        /// <summary>
        /// Relic King (ultB): 35% chance that an idol upgrade consumes no idol.
        /// </summary>
        public static bool RollIdolPreservation(Player player)
        {
            if (!RPClassEvolutionManager.HasBeggarNode(player, "ultB")) return false;
            if (Random.value >= 0.35f) return false;
            if (Localization.instance != null)
            {
                player.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$rp_msg_idol_saved"), 0, RPIcons.GetEvolutionNodeIcon("beggar_ultb"));
            }
            return true;
        }

        /// <summary>
        /// True when a living Beggar with the given node stands within radius of pos. Fortune's
        /// Favorite (b2) uses it for champion coin and idol drops.
        /// </summary>
        public static bool HasNearbyBeggarWithNode(Vector3 pos, float radius, string nodeId)
        {
            List<Player> nearby = new List<Player>();
            Player.GetPlayersInRange(pos, radius, nearby);
            for (int i = 0; i < nearby.Count; i++)
            {
                if (nearby[i] != null && !nearby[i].IsDead() && RPClassEvolutionManager.HasBeggarNode(nearby[i], nodeId)) return true;
            }
            return false;
        }

        // ==============================================================
        // HARMONY PATCHES
        // ==============================================================

        [HarmonyPatch(typeof(Character), "Awake")]
        public static class Patch_Character_Awake_BeggarEvolutionRpcs
        {
            public static void Postfix(Character __instance)
            {
                Player p = __instance as Player;
                if (p == null) return;
                ZNetView nv = RPPlayerClassManager.GetNetView(p);
                if (nv == null || !nv.IsValid()) return;
                // Registered on every player object so a rest can reach whichever client owns it.
                nv.Register<int, float>(RpcApplyRest, delegate(long sender, int restedSeconds, float restoreFrac) { ApplyCampRestLocal(p, restedSeconds, restoreFrac, true); });
            }
        }

        [HarmonyPatch(typeof(Character), "ApplyDamage")]
        public static class Patch_Character_ApplyDamage_BeggarNamelessChosen
        {
            /// <summary>
            /// Nameless Chosen (ultA): the local Beggar takes 12% less damage.
            /// </summary>
            public static void Prefix(Character __instance, HitData hit)
            {
                if (hit == null || __instance == null || __instance != Player.m_localPlayer) return;
                if (hit.GetTotalDamage() >= 40000f) return;
                if (RPClassEvolutionManager.HasBeggarNode(__instance as Player, "ultA"))
                    SE_RPClass.ScaleCombatDamageOnly(ref hit.m_damage, 0.88f);
            }
        }

        [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
        public static class Patch_Player_GetTotalFoodValue_BeggarCampfireStew
        {
            /// <summary>
            /// Campfire Stew (a1): active foods keep 100% of their stats. UpdateFood lowers them as
            /// a food runs out and then sums them here, so they are put back to full before the sum.
            /// </summary>
            public static void Prefix(Player __instance)
            {
                if (!RPClassEvolutionManager.HasBeggarNode(__instance, "a1")) return;
                foreach (Player.Food food in __instance.GetFoods())
                {
                    if (food == null || food.m_item == null || food.m_item.m_shared == null) continue;
                    food.m_health = food.m_item.m_shared.m_food;
                    food.m_stamina = food.m_item.m_shared.m_foodStamina;
                    food.m_eitr = food.m_item.m_shared.m_foodEitr;
                }
            }
        }

        [HarmonyPatch(typeof(Player), "ConsumeItem")]
        public static class Patch_Player_ConsumeItem_BeggarCampfireStew
        {
            /// <summary>
            /// Campfire Stew (a1): mead and potion cooldowns -25%. A mead's cooldown is the life of
            /// its effect, since no other effect of its category can be taken while it runs. The
            /// cut is taken from the prefab's time, so a mead taken again is not cut twice.
            /// </summary>
            public static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
            {
                if (!__result || item == null || item.m_shared == null) return;
                StatusEffect prefab = item.m_shared.m_consumeStatusEffect;
                if (prefab == null || string.IsNullOrEmpty(prefab.m_category)) return;
                if (!RPClassEvolutionManager.HasBeggarNode(__instance, "a1")) return;
                StatusEffect active = __instance.GetSEMan().GetStatusEffect(prefab.NameHash());
                if (active != null) active.m_ttl = prefab.m_ttl * 0.75f;
            }
        }

        [HarmonyPatch(typeof(Skills), "OnDeath")]
        public static class Patch_Skills_OnDeath_BeggarTalentAwakening
        {
            /// <summary>
            /// Talent Awakening (a3): skill level loss on death -50%. The death's loss factor is
            /// halved only for this call; the Finalizer puts it back.
            /// </summary>
            public static void Prefix(Skills __instance, Player ___m_player, out float __state)
            {
                __state = __instance.m_DeathLowerFactor;
                if (RPClassEvolutionManager.HasBeggarNode(___m_player, "a3")) __instance.m_DeathLowerFactor = __state * 0.5f;
            }

            public static void Finalizer(Skills __instance, float __state)
            {
                __instance.m_DeathLowerFactor = __state;
            }
        }

        [HarmonyPatch]
        public static class Patch_GearDurability_BeggarTreasureInstinct
        {
            /// <summary>
            /// Treasure Instinct (b1): the places where the game drains durability. A swing wears
            /// the weapon or tool, a block the shield (or the weapon blocking), a hit taken one
            /// armour piece.
            /// </summary>
            public static IEnumerable<MethodBase> TargetMethods()
            {
                yield return AccessTools.Method(typeof(Attack), "Start");
                yield return AccessTools.Method(typeof(Humanoid), "BlockAttack");
                yield return AccessTools.Method(typeof(Player), "DamageArmorDurability");
            }

            /// <summary>
            /// Attack.Start is handed its attacker as the first argument; the other two run on the
            /// character itself.
            /// </summary>
            public static void Prefix(object __instance, object[] __args, out List<KeyValuePair<ItemDrop.ItemData, float>> __state)
            {
                __state = TakeGearDurability(__instance as Character ?? __args[0] as Character);
            }

            public static void Postfix(List<KeyValuePair<ItemDrop.ItemData, float>> __state)
            {
                GiveBackGearDurability(__state);
            }
        }
    }

    /// <summary>
    /// Short Rest / Long Rest marker shown after the Beggar relic. Its restore is instant, so the
    /// effect itself changes nothing.
    /// </summary>
    public class SE_RPCampRest : StatusEffect
    {
    }
}
