using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace PelmeTec
{
    /// <summary>
    /// Registers the six combat-injury effects and puts them on players: rolled from unblocked
    /// enemy hits, applied by command or by other modules, cleansed and shortened.
    /// </summary>
    public static class EnemyInjuryManager
    {
        private const string RpcCleanseInjuries = "CEO_RPC_CleanseInjuries";

        private static readonly Dictionary<InjuryType, SE_CombatInjuryBase> s_effects = new Dictionary<InjuryType, SE_CombatInjuryBase>();
        private static readonly Dictionary<InjuryType, int> s_hashes = new Dictionary<InjuryType, int>();

        /// <summary>
        /// Repeated calls return at once, so each effect is added to Jotunn only once.
        /// </summary>
        public static void RegisterAll()
        {
            if (s_effects.Count > 0) return;

            Register<SE_InjuryBleeding>(InjuryType.Bleeding, "bleeding");
            Register<SE_InjuryHamstrung>(InjuryType.Hamstrung, "hamstrung");
            Register<SE_InjuryArmorSunder>(InjuryType.ArmorSunder, "armorsunder");
            Register<SE_InjuryWinded>(InjuryType.Winded, "winded");
            Register<SE_InjuryEitrBurn>(InjuryType.EitrBurn, "eitrburn");
            Register<SE_InjuryRot>(InjuryType.Rot, "rot");
        }

        /// <summary>
        /// The effect's name token is "$ceo_se_" + key; its tooltip comes from GetTooltipString.
        /// </summary>
        private static void Register<T>(InjuryType type, string key) where T : SE_CombatInjuryBase
        {
            T se = ScriptableObject.CreateInstance<T>();
            se.name = "SE_CEO_Injury_" + type;
            se.m_name = "$ceo_se_" + key;
            se.m_tooltip = "";
            se.m_hidden = false;
            se.m_category = SE_CombatInjuryBase.InjuryCategoryTag;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, fixReference: false));
            s_effects[type] = se;
            s_hashes[type] = se.name.GetStableHashCode();
        }

        /// <summary>
        /// Rolls an injury for an unblocked enemy hit. The caller has already checked the health
        /// lost against InjuryMinHealthLost. 2-star enemies, bosses and champions use the highest
        /// chance, 1-star and cursed dungeon mobs the middle one, every other enemy the lowest.
        /// </summary>
        public static void TryInflictFromEnemyHit(Player player, Character attacker, HitData hit)
        {
            if (!EnemyOverhaulConfig.EnableInjuries.Value || player == null || attacker == null || hit == null) return;

            int stars = attacker.GetLevel() - 1;
            float chance;
            if (stars >= 2 || attacker.IsBoss() || ChampionSystem.IsChampion(attacker))
                chance = EnemyOverhaulConfig.InjuryChanceTwoStarOrChampion.Value;
            else if (stars >= 1 || CursedDungeonSystem.IsCursedDungeonCreature(attacker))
                chance = EnemyOverhaulConfig.InjuryChanceOneStarOrCursed.Value;
            else
                chance = EnemyOverhaulConfig.InjuryChanceZeroStar.Value;

            if (UnityEngine.Random.value >= chance) return;

            ApplyInjury(player, PickInjuryForHit(hit.m_damage));
        }

        /// <summary>
        /// Each damage type leads to the injury its wound describes: slash to Bleeding, pierce to
        /// Hamstrung, blunt to Armor Sunder or Winded, poison to Rot, and the elements to Eitr
        /// Burn. The pick is weighted by how much of the hit each type made up; a hit with none of
        /// them picks any injury.
        /// </summary>
        private static InjuryType PickInjuryForHit(HitData.DamageTypes damage)
        {
            float elemental = damage.m_fire + damage.m_frost + damage.m_lightning + damage.m_spirit;
            float[] weights =
            {
                damage.m_slash, damage.m_pierce, damage.m_blunt * 0.5f, damage.m_blunt * 0.5f, elemental, damage.m_poison
            };
            InjuryType[] types =
            {
                InjuryType.Bleeding, InjuryType.Hamstrung, InjuryType.ArmorSunder, InjuryType.Winded, InjuryType.EitrBurn, InjuryType.Rot
            };

            float total = 0f;
            for (int i = 0; i < weights.Length; i++) total += Mathf.Max(0f, weights[i]);
            if (total <= 0f) return types[UnityEngine.Random.Range(0, types.Length)];

            float roll = UnityEngine.Random.value * total;
            for (int i = 0; i < weights.Length; i++)
            {
                roll -= Mathf.Max(0f, weights[i]);
                if (roll < 0f) return types[i];
            }
            return types[types.Length - 1];
        }

        public static void ApplyInjury(Player player, InjuryType type)
        {
            ApplyInjuryWithDuration(player, type, 0f);
        }

        /// <summary>
        /// A duration above zero replaces the configured one and, for Bleeding, keeps standing
        /// still from shortening it. Returns false when the injury could not be put on the player.
        /// </summary>
        public static bool ApplyInjuryWithDuration(Player player, InjuryType type, float duration)
        {
            if (player == null || player.IsDead() || !s_effects.TryGetValue(type, out SE_CombatInjuryBase template)) return false;

            SEMan seMan = player.GetSEMan();
            if (seMan == null) return false;

            StatusEffect added = seMan.AddStatusEffect(template, true, 0, 0f);
            if (added == null) return false;

            if (duration > 0f)
            {
                added.m_ttl = duration;
                if (added is SE_InjuryBleeding bleeding) bleeding.m_fixedDuration = true;
            }

            player.Message(MessageHud.MessageType.Center, EnemyLocalization.Loc(template.m_name + "_start"));
            return true;
        }

        public static bool HasInjury(Character character, InjuryType type)
        {
            if (character == null || !s_hashes.TryGetValue(type, out int hash)) return false;
            SEMan seMan = character.GetSEMan();
            return seMan != null && seMan.HaveStatusEffect(hash);
        }

        public static void ClearAllInjuries(Character character)
        {
            SEMan seMan = character != null ? character.GetSEMan() : null;
            if (seMan == null) return;

            foreach (int hash in s_hashes.Values)
            {
                if (seMan.HaveStatusEffect(hash)) seMan.RemoveStatusEffect(hash, quiet: false);
            }
        }

        /// <summary>
        /// Cleanses every character within the radius. Players owned by another peer are cleansed
        /// on their owner through CEO_RPC_CleanseInjuries. Returns the number of players reached.
        /// </summary>
        public static int ClearAllInjuriesInRadius(Vector3 center, float radius)
        {
            float radiusSq = radius * radius;
            int clearedPlayers = 0;
            List<Character> allChars = Character.GetAllCharacters();
            for (int i = 0; i < allChars.Count; i++)
            {
                Character ch = allChars[i];
                if (ch == null || (ch.transform.position - center).sqrMagnitude > radiusSq) continue;

                ZNetView nv = ch.GetComponent<ZNetView>();
                if (ch.IsPlayer() && nv != null && nv.IsValid() && !nv.IsOwner())
                    nv.InvokeRPC(RpcCleanseInjuries);
                else
                    ClearAllInjuries(ch);

                if (ch.IsPlayer()) clearedPlayers++;
            }
            return clearedPlayers;
        }

        /// <summary>
        /// Halves the time left on each active injury; one that is nearly over is removed.
        /// </summary>
        public static void HalveActiveInjuryDurations(Player player)
        {
            SEMan seMan = player != null ? player.GetSEMan() : null;
            if (seMan == null) return;

            foreach (int hash in s_hashes.Values)
            {
                if (seMan.GetStatusEffect(hash) is SE_CombatInjuryBase injury && injury.HalveRemainingDuration())
                    seMan.RemoveStatusEffect(hash, quiet: false);
            }
        }
    }
}
