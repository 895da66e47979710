/*
 * Defines a six-class evolution tree and tracks, per player, which nodes are unlocked, how many
 * points remain and whether a node may be bought. EnsureDefinitions fills two lookups with eleven
 * node definitions per class. Unlocks live in the player's custom data as one comma-separated
 * string per class, parsed into a shared set that is reused while the player, class and raw string
 * stay the same. Unlocking, respec and class change rewrite that string, drop the cached set and
 * republish the chosen ultimate as an integer on the player's ZDO so other clients can read it.
 * The remaining helpers classify equipped weapons by skill, item type and prefab or shared name.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace PelroNix
{
    /// <summary>
    /// Everything here is static, so the cached unlock set and the definition tables are shared by
    /// every caller. The cache holds one player and one class at a time, and a query for a
    /// different pair replaces it.
    /// </summary>
    public static class RPClassEvolutionManager
    {
        // === ZDO / Custom Data Keys ===
        public const string CustomDataTreeKeyPrefix = "Ixdatix_RPTreeV2_"; // + class name, e.g. Ixdatix_RPTreeV2_Warrior
        /// <summary>
        /// Holds the bonus over the base point count as a decimal string, possibly negative.
        /// GetTotalMaxPoints adds it and SetAdminTotalPointsOverride writes it. There is one key
        /// per player, not per class, so clearing trees leaves it in place.
        /// </summary>
        public const string CustomDataBonusPointsKey = "Ixdatix_RPEvoBonusPts";
        /// <summary>
        /// Written only by the ZDO owner in SyncEvolutionToZDO, and read for non-local players in
        /// GetSyncedUltimateIndex.
        /// </summary>
        public const string ZdoActiveUltimateKey = "Ixdatix_RPEvoUlt"; // 0=none, 1=A, 2=B (synced for remote player visuals)

        // === Canonical node ids ===
        public const string NodeRoot = "root";
        /// <summary>
        /// The same eleven ids are reused in every class tree. Stored strings and RequiredAny lists
        /// compare them ordinally, so case matters: "ultA" and "ulta" are different ids.
        /// </summary>
        public const string NodeA1 = "a1";
        public const string NodeA2 = "a2";
        public const string NodeA3 = "a3";
        public const string NodeUltA = "ultA";
        public const string NodeRelic1 = "relic1";
        public const string NodeRelic2 = "relic2";
        public const string NodeB1 = "b1";
        public const string NodeB2 = "b2";
        public const string NodeB3 = "b3";
        public const string NodeUltB = "ultB";

        /// <summary>
        /// Set at the start of EnsureDefinitions; once true, later calls return without rebuilding
        /// the tables.
        /// </summary>
        private static bool s_defsInitialized;

        // === Client-side fast cache (only used for local player safety) ===
        private static Player s_cachedPlayer;
        /// <summary>
        /// s_cachedPlayer, s_cachedClass and s_cachedRawTreeString together form the key for
        /// s_cachedUnlocked. RefreshLocalCacheIfNeeded reparses only when one of them differs from
        /// the current call, and InvalidateCache resets all four.
        /// </summary>
        private static RPClassType s_cachedClass = RPClassType.None;
        private static string s_cachedRawTreeString = null;
        /// <summary>
        /// Parsed node ids for the cached player and class. Its Count is the spent point total, and
        /// TryUnlockNode adds to it before writing it back to custom data.
        /// </summary>
        private static readonly HashSet<string> s_cachedUnlocked = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Per-class lookup from node id to definition, used by GetNodeDef. Each inner dictionary
        /// is built with an ordinal comparer in AddClassNode.
        /// </summary>
        private static readonly Dictionary<RPClassType, Dictionary<string, RPEvolutionNodeDef>> s_classNodeMaps
            = new Dictionary<RPClassType, Dictionary<string, RPEvolutionNodeDef>>();
        /// <summary>
        /// Per-class definitions in insertion order, which EnsureDefinitions keeps tier by tier:
        /// root, a1, b1, a2, relic1, b2, a3, relic2, b3, ultA, ultB.
        /// </summary>
        private static readonly Dictionary<RPClassType, List<RPEvolutionNodeDef>> s_classNodeLists
            = new Dictionary<RPClassType, List<RPEvolutionNodeDef>>();

        // Cached reflection member used for passive weapon detection on the player's Humanoid.
        private static readonly System.Reflection.FieldInfo s_rightItemField =
            typeof(Humanoid).GetField("m_rightItem", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        /// <summary>
        /// The FieldInfo lookups include both public and non-public instance members, so the fields
        /// resolve whatever their access level. If a name is not found the value is null, and the
        /// getter methods then return null.
        /// </summary>
        private static readonly System.Reflection.FieldInfo s_leftItemField =
            typeof(Humanoid).GetField("m_leftItem", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        /// <summary>
        /// Looked up by name alone. NotifyInventoryChangedSafe inspects its parameter list at call
        /// time and invokes only the shapes it recognises.
        /// </summary>
        private static readonly System.Reflection.MethodInfo s_invChangedMethod =
            typeof(Inventory).GetMethod("Changed", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        // Standard shared backbone (Root -> A1-A3 -> ultA; Root -> Relic1-Relic2; Root -> B1-B3 -> ultB).
        public static readonly string[][] StandardTreeEdges = new string[][]
        {
            new string[] { NodeRoot, NodeA1 },
            new string[] { NodeA1, NodeA2 },
            new string[] { NodeA2, NodeA3 },
            new string[] { NodeA3, NodeUltA },
            new string[] { NodeRoot, NodeRelic1 },
            new string[] { NodeRelic1, NodeRelic2 },
            new string[] { NodeRoot, NodeB1 },
            new string[] { NodeB1, NodeB2 },
            new string[] { NodeB2, NodeB3 },
            new string[] { NodeB3, NodeUltB }
        };

        /// <summary>
        /// Builds the node tables once. Every class gets the same eleven ids, tiers 0 to 4 and
        /// columns 0 to 2, so the tree lays out as three columns: path A on the left, the relic
        /// pair in the middle and path B on the right. Only the tokens and icon keys change from
        /// class to class. GetClassNodes and GetNodeDef call this first, so a direct call is
        /// optional.
        /// </summary>
        public static void EnsureDefinitions()
        {
            if (s_defsInitialized)
            {
                return;
            }
            // Setting the flag before anything else means the Clear calls and the build below run
            // only on the first call; every later call keeps the existing tables.
            s_defsInitialized = true;

            // Clearing ensures the build starts from empty tables, so AddClassNode never meets
            // earlier entries for a class.
            s_classNodeMaps.Clear();
            s_classNodeLists.Clear();

            // ========== WARRIOR ==========
            AddClassNode(RPClassType.Warrior, new RPEvolutionNodeDef
            {
                Id = NodeRoot,
                Tier = 0,
                Column = 1,
                Kind = RPEvolutionNodeKind.Root,
                TitleToken = "$rp_war_root_title",
                SubtitleToken = "$rp_war_root_sub",
                DescToken = "$rp_war_root_desc",
                RequiredAny = null,
                ExclusiveWith = null,
                IconKey = "war_root"
            });

            // Tier 1 holds the first node of each outer path. Both a1 and b1 list only root in
            // RequiredAny, so either path opens as soon as the root is bought.
            AddClassNode(RPClassType.Warrior, new RPEvolutionNodeDef
            {
                Id = NodeA1,
                Tier = 1,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_war_a1_title",
                SubtitleToken = "$rp_war_a1_sub",
                DescToken = "$rp_war_a1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "war_a1"
            });
            AddClassNode(RPClassType.Warrior, new RPEvolutionNodeDef
            {
                Id = NodeB1,
                Tier = 1,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_war_b1_title",
                SubtitleToken = "$rp_war_b1_sub",
                DescToken = "$rp_war_b1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "war_b1"
            });

            AddClassNode(RPClassType.Warrior, new RPEvolutionNodeDef
            {
                Id = NodeA2,
                Tier = 2,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_war_a2_title",
                SubtitleToken = "$rp_war_a2_sub",
                DescToken = "$rp_war_a2_desc",
                RequiredAny = new[] { NodeA1 },
                ExclusiveWith = null,
                IconKey = "war_a2"
            });
            // relic1 sits in the middle column at tier 2 but hangs directly off root, so it needs
            // only the root and no tier 1 node; relic2 then requires relic1.
            AddClassNode(RPClassType.Warrior, new RPEvolutionNodeDef
            {
                Id = NodeRelic1,
                Tier = 2,
                Column = 1,
                Kind = RPEvolutionNodeKind.Relic,
                TitleToken = "$rp_war_relic1_title",
                SubtitleToken = "$rp_war_relic1_sub",
                DescToken = "$rp_war_relic1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "war_relic1"
            });
            AddClassNode(RPClassType.Warrior, new RPEvolutionNodeDef
            {
                Id = NodeB2,
                Tier = 2,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_war_b2_title",
                SubtitleToken = "$rp_war_b2_sub",
                DescToken = "$rp_war_b2_desc",
                RequiredAny = new[] { NodeB1 },
                ExclusiveWith = null,
                IconKey = "war_b2"
            });

            // The A and B chains are strictly linear: a3 needs a2, which needs a1. Reaching ultA
            // therefore costs root, a1, a2, a3 and the ultimate itself, five points in all.
            AddClassNode(RPClassType.Warrior, new RPEvolutionNodeDef
            {
                Id = NodeA3,
                Tier = 3,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_war_a3_title",
                SubtitleToken = "$rp_war_a3_sub",
                DescToken = "$rp_war_a3_desc",
                RequiredAny = new[] { NodeA2 },
                ExclusiveWith = null,
                IconKey = "war_a3"
            });
            AddClassNode(RPClassType.Warrior, new RPEvolutionNodeDef
            {
                Id = NodeRelic2,
                Tier = 3,
                Column = 1,
                Kind = RPEvolutionNodeKind.RelicUpgrade,
                TitleToken = "$rp_war_relic2_title",
                SubtitleToken = "$rp_war_relic2_sub",
                DescToken = "$rp_war_relic2_desc",
                RequiredAny = new[] { NodeRelic1 },
                ExclusiveWith = null,
                IconKey = "war_relic2"
            });
            AddClassNode(RPClassType.Warrior, new RPEvolutionNodeDef
            {
                Id = NodeB3,
                Tier = 3,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_war_b3_title",
                SubtitleToken = "$rp_war_b3_sub",
                DescToken = "$rp_war_b3_desc",
                RequiredAny = new[] { NodeB2 },
                ExclusiveWith = null,
                IconKey = "war_b3"
            });

            // Pick one of the two ultimates; they are exclusive
            AddClassNode(RPClassType.Warrior, new RPEvolutionNodeDef
            {
                Id = NodeUltA,
                Tier = 4,
                Column = 0,
                Kind = RPEvolutionNodeKind.Ultimate,
                TitleToken = "$rp_war_ulta_title",
                SubtitleToken = "$rp_war_ulta_sub",
                DescToken = "$rp_war_ulta_desc",
                RequiredAny = new[] { NodeA3 },
                ExclusiveWith = NodeUltB,
                IconKey = "war_ulta"
            });
            // ExclusiveWith on each ultimate names the other one. CanUnlockNode refuses an
            // ultimate when its partner is unlocked, so through that check a class can hold at
            // most ten of its eleven nodes.
            AddClassNode(RPClassType.Warrior, new RPEvolutionNodeDef
            {
                Id = NodeUltB,
                Tier = 4,
                Column = 2,
                Kind = RPEvolutionNodeKind.Ultimate,
                TitleToken = "$rp_war_ultb_title",
                SubtitleToken = "$rp_war_ultb_sub",
                DescToken = "$rp_war_ultb_desc",
                RequiredAny = new[] { NodeB3 },
                ExclusiveWith = NodeUltA,
                IconKey = "war_ultb"
            });

            // ========== KNIGHT ==========
            AddClassNode(RPClassType.Knight, new RPEvolutionNodeDef
            {
                Id = NodeRoot,
                Tier = 0,
                Column = 1,
                Kind = RPEvolutionNodeKind.Root,
                TitleToken = "$rp_knt_root_title",
                SubtitleToken = "$rp_knt_root_sub",
                DescToken = "$rp_knt_root_desc",
                RequiredAny = null,
                ExclusiveWith = null,
                IconKey = "knight_root"
            });

            // Knight, Thief, Hunter, Sorcerer and Beggar repeat the Warrior layout exactly,
            // including requirements and exclusivity; only the localisation tokens and icon keys
            // differ.
            AddClassNode(RPClassType.Knight, new RPEvolutionNodeDef
            {
                Id = NodeA1,
                Tier = 1,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_knt_a1_title",
                SubtitleToken = "$rp_knt_a1_sub",
                DescToken = "$rp_knt_a1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "knight_a1"
            });
            AddClassNode(RPClassType.Knight, new RPEvolutionNodeDef
            {
                Id = NodeB1,
                Tier = 1,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_knt_b1_title",
                SubtitleToken = "$rp_knt_b1_sub",
                DescToken = "$rp_knt_b1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "knight_b1"
            });

            AddClassNode(RPClassType.Knight, new RPEvolutionNodeDef
            {
                Id = NodeA2,
                Tier = 2,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_knt_a2_title",
                SubtitleToken = "$rp_knt_a2_sub",
                DescToken = "$rp_knt_a2_desc",
                RequiredAny = new[] { NodeA1 },
                ExclusiveWith = null,
                IconKey = "knight_a2"
            });
            AddClassNode(RPClassType.Knight, new RPEvolutionNodeDef
            {
                Id = NodeRelic1,
                Tier = 2,
                Column = 1,
                Kind = RPEvolutionNodeKind.Relic,
                TitleToken = "$rp_knt_relic1_title",
                SubtitleToken = "$rp_knt_relic1_sub",
                DescToken = "$rp_knt_relic1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "knight_relic1"
            });
            AddClassNode(RPClassType.Knight, new RPEvolutionNodeDef
            {
                Id = NodeB2,
                Tier = 2,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_knt_b2_title",
                SubtitleToken = "$rp_knt_b2_sub",
                DescToken = "$rp_knt_b2_desc",
                RequiredAny = new[] { NodeB1 },
                ExclusiveWith = null,
                IconKey = "knight_b2"
            });

            AddClassNode(RPClassType.Knight, new RPEvolutionNodeDef
            {
                Id = NodeA3,
                Tier = 3,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_knt_a3_title",
                SubtitleToken = "$rp_knt_a3_sub",
                DescToken = "$rp_knt_a3_desc",
                RequiredAny = new[] { NodeA2 },
                ExclusiveWith = null,
                IconKey = "knight_a3"
            });
            AddClassNode(RPClassType.Knight, new RPEvolutionNodeDef
            {
                Id = NodeRelic2,
                Tier = 3,
                Column = 1,
                Kind = RPEvolutionNodeKind.RelicUpgrade,
                TitleToken = "$rp_knt_relic2_title",
                SubtitleToken = "$rp_knt_relic2_sub",
                DescToken = "$rp_knt_relic2_desc",
                RequiredAny = new[] { NodeRelic1 },
                ExclusiveWith = null,
                IconKey = "knight_relic2"
            });
            AddClassNode(RPClassType.Knight, new RPEvolutionNodeDef
            {
                Id = NodeB3,
                Tier = 3,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_knt_b3_title",
                SubtitleToken = "$rp_knt_b3_sub",
                DescToken = "$rp_knt_b3_desc",
                RequiredAny = new[] { NodeB2 },
                ExclusiveWith = null,
                IconKey = "knight_b3"
            });

            // The Knight ultimates use the same ultA and ultB ids, so GetSyncedUltimateIndex maps
            // them to 1 and 2 exactly as for Warrior.
            AddClassNode(RPClassType.Knight, new RPEvolutionNodeDef
            {
                Id = NodeUltA,
                Tier = 4,
                Column = 0,
                Kind = RPEvolutionNodeKind.Ultimate,
                TitleToken = "$rp_knt_ulta_title",
                SubtitleToken = "$rp_knt_ulta_sub",
                DescToken = "$rp_knt_ulta_desc",
                RequiredAny = new[] { NodeA3 },
                ExclusiveWith = NodeUltB,
                IconKey = "knight_ulta"
            });
            AddClassNode(RPClassType.Knight, new RPEvolutionNodeDef
            {
                Id = NodeUltB,
                Tier = 4,
                Column = 2,
                Kind = RPEvolutionNodeKind.Ultimate,
                TitleToken = "$rp_knt_ultb_title",
                SubtitleToken = "$rp_knt_ultb_sub",
                DescToken = "$rp_knt_ultb_desc",
                RequiredAny = new[] { NodeB3 },
                ExclusiveWith = NodeUltA,
                IconKey = "knight_ultb"
            });

            // ========== THIEF ==========
            AddClassNode(RPClassType.Thief, new RPEvolutionNodeDef
            {
                Id = NodeRoot,
                Tier = 0,
                Column = 1,
                Kind = RPEvolutionNodeKind.Root,
                TitleToken = "$rp_thf_root_title",
                SubtitleToken = "$rp_thf_root_sub",
                DescToken = "$rp_thf_root_desc",
                RequiredAny = null,
                ExclusiveWith = null,
                IconKey = "thief_root"
            });

            AddClassNode(RPClassType.Thief, new RPEvolutionNodeDef
            {
                Id = NodeA1,
                Tier = 1,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_thf_a1_title",
                SubtitleToken = "$rp_thf_a1_sub",
                DescToken = "$rp_thf_a1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "thief_a1"
            });
            AddClassNode(RPClassType.Thief, new RPEvolutionNodeDef
            {
                Id = NodeB1,
                Tier = 1,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_thf_b1_title",
                SubtitleToken = "$rp_thf_b1_sub",
                DescToken = "$rp_thf_b1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "thief_b1"
            });

            AddClassNode(RPClassType.Thief, new RPEvolutionNodeDef
            {
                Id = NodeA2,
                Tier = 2,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_thf_a2_title",
                SubtitleToken = "$rp_thf_a2_sub",
                DescToken = "$rp_thf_a2_desc",
                RequiredAny = new[] { NodeA1 },
                ExclusiveWith = null,
                IconKey = "thief_a2"
            });
            AddClassNode(RPClassType.Thief, new RPEvolutionNodeDef
            {
                Id = NodeRelic1,
                Tier = 2,
                Column = 1,
                Kind = RPEvolutionNodeKind.Relic,
                TitleToken = "$rp_thf_relic1_title",
                SubtitleToken = "$rp_thf_relic1_sub",
                DescToken = "$rp_thf_relic1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "thief_relic1"
            });
            AddClassNode(RPClassType.Thief, new RPEvolutionNodeDef
            {
                Id = NodeB2,
                Tier = 2,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_thf_b2_title",
                SubtitleToken = "$rp_thf_b2_sub",
                DescToken = "$rp_thf_b2_desc",
                RequiredAny = new[] { NodeB1 },
                ExclusiveWith = null,
                IconKey = "thief_b2"
            });

            AddClassNode(RPClassType.Thief, new RPEvolutionNodeDef
            {
                Id = NodeA3,
                Tier = 3,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_thf_a3_title",
                SubtitleToken = "$rp_thf_a3_sub",
                DescToken = "$rp_thf_a3_desc",
                RequiredAny = new[] { NodeA2 },
                ExclusiveWith = null,
                IconKey = "thief_a3"
            });
            AddClassNode(RPClassType.Thief, new RPEvolutionNodeDef
            {
                Id = NodeRelic2,
                Tier = 3,
                Column = 1,
                Kind = RPEvolutionNodeKind.RelicUpgrade,
                TitleToken = "$rp_thf_relic2_title",
                SubtitleToken = "$rp_thf_relic2_sub",
                DescToken = "$rp_thf_relic2_desc",
                RequiredAny = new[] { NodeRelic1 },
                ExclusiveWith = null,
                IconKey = "thief_relic2"
            });
            AddClassNode(RPClassType.Thief, new RPEvolutionNodeDef
            {
                Id = NodeB3,
                Tier = 3,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_thf_b3_title",
                SubtitleToken = "$rp_thf_b3_sub",
                DescToken = "$rp_thf_b3_desc",
                RequiredAny = new[] { NodeB2 },
                ExclusiveWith = null,
                IconKey = "thief_b3"
            });

            AddClassNode(RPClassType.Thief, new RPEvolutionNodeDef
            {
                Id = NodeUltA,
                Tier = 4,
                Column = 0,
                Kind = RPEvolutionNodeKind.Ultimate,
                TitleToken = "$rp_thf_ulta_title",
                SubtitleToken = "$rp_thf_ulta_sub",
                DescToken = "$rp_thf_ulta_desc",
                RequiredAny = new[] { NodeA3 },
                ExclusiveWith = NodeUltB,
                IconKey = "thief_ulta"
            });
            AddClassNode(RPClassType.Thief, new RPEvolutionNodeDef
            {
                Id = NodeUltB,
                Tier = 4,
                Column = 2,
                Kind = RPEvolutionNodeKind.Ultimate,
                TitleToken = "$rp_thf_ultb_title",
                SubtitleToken = "$rp_thf_ultb_sub",
                DescToken = "$rp_thf_ultb_desc",
                RequiredAny = new[] { NodeB3 },
                ExclusiveWith = NodeUltA,
                IconKey = "thief_ultb"
            });

            // ========== HUNTER ==========
            AddClassNode(RPClassType.Hunter, new RPEvolutionNodeDef
            {
                Id = NodeRoot,
                Tier = 0,
                Column = 1,
                Kind = RPEvolutionNodeKind.Root,
                TitleToken = "$rp_hnt_root_title",
                SubtitleToken = "$rp_hnt_root_sub",
                DescToken = "$rp_hnt_root_desc",
                RequiredAny = null,
                ExclusiveWith = null,
                IconKey = "hunter_root"
            });

            AddClassNode(RPClassType.Hunter, new RPEvolutionNodeDef
            {
                Id = NodeA1,
                Tier = 1,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_hnt_a1_title",
                SubtitleToken = "$rp_hnt_a1_sub",
                DescToken = "$rp_hnt_a1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "hunter_a1"
            });
            AddClassNode(RPClassType.Hunter, new RPEvolutionNodeDef
            {
                Id = NodeB1,
                Tier = 1,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_hnt_b1_title",
                SubtitleToken = "$rp_hnt_b1_sub",
                DescToken = "$rp_hnt_b1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "hunter_b1"
            });

            AddClassNode(RPClassType.Hunter, new RPEvolutionNodeDef
            {
                Id = NodeA2,
                Tier = 2,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_hnt_a2_title",
                SubtitleToken = "$rp_hnt_a2_sub",
                DescToken = "$rp_hnt_a2_desc",
                RequiredAny = new[] { NodeA1 },
                ExclusiveWith = null,
                IconKey = "hunter_a2"
            });
            AddClassNode(RPClassType.Hunter, new RPEvolutionNodeDef
            {
                Id = NodeRelic1,
                Tier = 2,
                Column = 1,
                Kind = RPEvolutionNodeKind.Relic,
                TitleToken = "$rp_hnt_relic1_title",
                SubtitleToken = "$rp_hnt_relic1_sub",
                DescToken = "$rp_hnt_relic1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "hunter_relic1"
            });
            AddClassNode(RPClassType.Hunter, new RPEvolutionNodeDef
            {
                Id = NodeB2,
                Tier = 2,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_hnt_b2_title",
                SubtitleToken = "$rp_hnt_b2_sub",
                DescToken = "$rp_hnt_b2_desc",
                RequiredAny = new[] { NodeB1 },
                ExclusiveWith = null,
                IconKey = "hunter_b2"
            });

            AddClassNode(RPClassType.Hunter, new RPEvolutionNodeDef
            {
                Id = NodeA3,
                Tier = 3,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_hnt_a3_title",
                SubtitleToken = "$rp_hnt_a3_sub",
                DescToken = "$rp_hnt_a3_desc",
                RequiredAny = new[] { NodeA2 },
                ExclusiveWith = null,
                IconKey = "hunter_a3"
            });
            AddClassNode(RPClassType.Hunter, new RPEvolutionNodeDef
            {
                Id = NodeRelic2,
                Tier = 3,
                Column = 1,
                Kind = RPEvolutionNodeKind.RelicUpgrade,
                TitleToken = "$rp_hnt_relic2_title",
                SubtitleToken = "$rp_hnt_relic2_sub",
                DescToken = "$rp_hnt_relic2_desc",
                RequiredAny = new[] { NodeRelic1 },
                ExclusiveWith = null,
                IconKey = "hunter_relic2"
            });
            AddClassNode(RPClassType.Hunter, new RPEvolutionNodeDef
            {
                Id = NodeB3,
                Tier = 3,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_hnt_b3_title",
                SubtitleToken = "$rp_hnt_b3_sub",
                DescToken = "$rp_hnt_b3_desc",
                RequiredAny = new[] { NodeB2 },
                ExclusiveWith = null,
                IconKey = "hunter_b3"
            });

            AddClassNode(RPClassType.Hunter, new RPEvolutionNodeDef
            {
                Id = NodeUltA,
                Tier = 4,
                Column = 0,
                Kind = RPEvolutionNodeKind.Ultimate,
                TitleToken = "$rp_hnt_ulta_title",
                SubtitleToken = "$rp_hnt_ulta_sub",
                DescToken = "$rp_hnt_ulta_desc",
                RequiredAny = new[] { NodeA3 },
                ExclusiveWith = NodeUltB,
                IconKey = "hunter_ulta"
            });
            AddClassNode(RPClassType.Hunter, new RPEvolutionNodeDef
            {
                Id = NodeUltB,
                Tier = 4,
                Column = 2,
                Kind = RPEvolutionNodeKind.Ultimate,
                TitleToken = "$rp_hnt_ultb_title",
                SubtitleToken = "$rp_hnt_ultb_sub",
                DescToken = "$rp_hnt_ultb_desc",
                RequiredAny = new[] { NodeB3 },
                ExclusiveWith = NodeUltA,
                IconKey = "hunter_ultb"
            });

            // ========== SORCERER ==========
            AddClassNode(RPClassType.Sorcerer, new RPEvolutionNodeDef
            {
                Id = NodeRoot,
                Tier = 0,
                Column = 1,
                Kind = RPEvolutionNodeKind.Root,
                TitleToken = "$rp_src_root_title",
                SubtitleToken = "$rp_src_root_sub",
                DescToken = "$rp_src_root_desc",
                RequiredAny = null,
                ExclusiveWith = null,
                IconKey = "sorcerer_root"
            });

            AddClassNode(RPClassType.Sorcerer, new RPEvolutionNodeDef
            {
                Id = NodeA1,
                Tier = 1,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_src_a1_title",
                SubtitleToken = "$rp_src_a1_sub",
                DescToken = "$rp_src_a1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "sorcerer_a1"
            });
            AddClassNode(RPClassType.Sorcerer, new RPEvolutionNodeDef
            {
                Id = NodeB1,
                Tier = 1,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_src_b1_title",
                SubtitleToken = "$rp_src_b1_sub",
                DescToken = "$rp_src_b1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "sorcerer_b1"
            });

            AddClassNode(RPClassType.Sorcerer, new RPEvolutionNodeDef
            {
                Id = NodeA2,
                Tier = 2,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_src_a2_title",
                SubtitleToken = "$rp_src_a2_sub",
                DescToken = "$rp_src_a2_desc",
                RequiredAny = new[] { NodeA1 },
                ExclusiveWith = null,
                IconKey = "sorcerer_a2"
            });
            AddClassNode(RPClassType.Sorcerer, new RPEvolutionNodeDef
            {
                Id = NodeRelic1,
                Tier = 2,
                Column = 1,
                Kind = RPEvolutionNodeKind.Relic,
                TitleToken = "$rp_src_relic1_title",
                SubtitleToken = "$rp_src_relic1_sub",
                DescToken = "$rp_src_relic1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "sorcerer_relic1"
            });
            AddClassNode(RPClassType.Sorcerer, new RPEvolutionNodeDef
            {
                Id = NodeB2,
                Tier = 2,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_src_b2_title",
                SubtitleToken = "$rp_src_b2_sub",
                DescToken = "$rp_src_b2_desc",
                RequiredAny = new[] { NodeB1 },
                ExclusiveWith = null,
                IconKey = "sorcerer_b2"
            });

            AddClassNode(RPClassType.Sorcerer, new RPEvolutionNodeDef
            {
                Id = NodeA3,
                Tier = 3,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_src_a3_title",
                SubtitleToken = "$rp_src_a3_sub",
                DescToken = "$rp_src_a3_desc",
                RequiredAny = new[] { NodeA2 },
                ExclusiveWith = null,
                IconKey = "sorcerer_a3"
            });
            AddClassNode(RPClassType.Sorcerer, new RPEvolutionNodeDef
            {
                Id = NodeRelic2,
                Tier = 3,
                Column = 1,
                Kind = RPEvolutionNodeKind.RelicUpgrade,
                TitleToken = "$rp_src_relic2_title",
                SubtitleToken = "$rp_src_relic2_sub",
                DescToken = "$rp_src_relic2_desc",
                RequiredAny = new[] { NodeRelic1 },
                ExclusiveWith = null,
                IconKey = "sorcerer_relic2"
            });
            AddClassNode(RPClassType.Sorcerer, new RPEvolutionNodeDef
            {
                Id = NodeB3,
                Tier = 3,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_src_b3_title",
                SubtitleToken = "$rp_src_b3_sub",
                DescToken = "$rp_src_b3_desc",
                RequiredAny = new[] { NodeB2 },
                ExclusiveWith = null,
                IconKey = "sorcerer_b3"
            });

            AddClassNode(RPClassType.Sorcerer, new RPEvolutionNodeDef
            {
                Id = NodeUltA,
                Tier = 4,
                Column = 0,
                Kind = RPEvolutionNodeKind.Ultimate,
                TitleToken = "$rp_src_ulta_title",
                SubtitleToken = "$rp_src_ulta_sub",
                DescToken = "$rp_src_ulta_desc",
                RequiredAny = new[] { NodeA3 },
                ExclusiveWith = NodeUltB,
                IconKey = "sorcerer_ulta"
            });
            AddClassNode(RPClassType.Sorcerer, new RPEvolutionNodeDef
            {
                Id = NodeUltB,
                Tier = 4,
                Column = 2,
                Kind = RPEvolutionNodeKind.Ultimate,
                TitleToken = "$rp_src_ultb_title",
                SubtitleToken = "$rp_src_ultb_sub",
                DescToken = "$rp_src_ultb_desc",
                RequiredAny = new[] { NodeB3 },
                ExclusiveWith = NodeUltA,
                IconKey = "sorcerer_ultb"
            });

            // ========== BEGGAR ==========
            AddClassNode(RPClassType.Beggar, new RPEvolutionNodeDef
            {
                Id = NodeRoot,
                Tier = 0,
                Column = 1,
                Kind = RPEvolutionNodeKind.Root,
                TitleToken = "$rp_beg_root_title",
                SubtitleToken = "$rp_beg_root_sub",
                DescToken = "$rp_beg_root_desc",
                RequiredAny = null,
                ExclusiveWith = null,
                IconKey = "beggar_root"
            });

            AddClassNode(RPClassType.Beggar, new RPEvolutionNodeDef
            {
                Id = NodeA1,
                Tier = 1,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_beg_a1_title",
                SubtitleToken = "$rp_beg_a1_sub",
                DescToken = "$rp_beg_a1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "beggar_a1"
            });
            AddClassNode(RPClassType.Beggar, new RPEvolutionNodeDef
            {
                Id = NodeB1,
                Tier = 1,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_beg_b1_title",
                SubtitleToken = "$rp_beg_b1_sub",
                DescToken = "$rp_beg_b1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "beggar_b1"
            });

            AddClassNode(RPClassType.Beggar, new RPEvolutionNodeDef
            {
                Id = NodeA2,
                Tier = 2,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_beg_a2_title",
                SubtitleToken = "$rp_beg_a2_sub",
                DescToken = "$rp_beg_a2_desc",
                RequiredAny = new[] { NodeA1 },
                ExclusiveWith = null,
                IconKey = "beggar_a2"
            });
            AddClassNode(RPClassType.Beggar, new RPEvolutionNodeDef
            {
                Id = NodeRelic1,
                Tier = 2,
                Column = 1,
                Kind = RPEvolutionNodeKind.Relic,
                TitleToken = "$rp_beg_relic1_title",
                SubtitleToken = "$rp_beg_relic1_sub",
                DescToken = "$rp_beg_relic1_desc",
                RequiredAny = new[] { NodeRoot },
                ExclusiveWith = null,
                IconKey = "beggar_relic1"
            });
            AddClassNode(RPClassType.Beggar, new RPEvolutionNodeDef
            {
                Id = NodeB2,
                Tier = 2,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_beg_b2_title",
                SubtitleToken = "$rp_beg_b2_sub",
                DescToken = "$rp_beg_b2_desc",
                RequiredAny = new[] { NodeB1 },
                ExclusiveWith = null,
                IconKey = "beggar_b2"
            });

            AddClassNode(RPClassType.Beggar, new RPEvolutionNodeDef
            {
                Id = NodeA3,
                Tier = 3,
                Column = 0,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_beg_a3_title",
                SubtitleToken = "$rp_beg_a3_sub",
                DescToken = "$rp_beg_a3_desc",
                RequiredAny = new[] { NodeA2 },
                ExclusiveWith = null,
                IconKey = "beggar_a3"
            });
            AddClassNode(RPClassType.Beggar, new RPEvolutionNodeDef
            {
                Id = NodeRelic2,
                Tier = 3,
                Column = 1,
                Kind = RPEvolutionNodeKind.RelicUpgrade,
                TitleToken = "$rp_beg_relic2_title",
                SubtitleToken = "$rp_beg_relic2_sub",
                DescToken = "$rp_beg_relic2_desc",
                RequiredAny = new[] { NodeRelic1 },
                ExclusiveWith = null,
                IconKey = "beggar_relic2"
            });
            AddClassNode(RPClassType.Beggar, new RPEvolutionNodeDef
            {
                Id = NodeB3,
                Tier = 3,
                Column = 2,
                Kind = RPEvolutionNodeKind.Passive,
                TitleToken = "$rp_beg_b3_title",
                SubtitleToken = "$rp_beg_b3_sub",
                DescToken = "$rp_beg_b3_desc",
                RequiredAny = new[] { NodeB2 },
                ExclusiveWith = null,
                IconKey = "beggar_b3"
            });

            AddClassNode(RPClassType.Beggar, new RPEvolutionNodeDef
            {
                Id = NodeUltA,
                Tier = 4,
                Column = 0,
                Kind = RPEvolutionNodeKind.Ultimate,
                TitleToken = "$rp_beg_ulta_title",
                SubtitleToken = "$rp_beg_ulta_sub",
                DescToken = "$rp_beg_ulta_desc",
                RequiredAny = new[] { NodeA3 },
                ExclusiveWith = NodeUltB,
                IconKey = "beggar_ulta"
            });
            AddClassNode(RPClassType.Beggar, new RPEvolutionNodeDef
            {
                Id = NodeUltB,
                Tier = 4,
                Column = 2,
                Kind = RPEvolutionNodeKind.Ultimate,
                TitleToken = "$rp_beg_ultb_title",
                SubtitleToken = "$rp_beg_ultb_sub",
                DescToken = "$rp_beg_ultb_desc",
                RequiredAny = new[] { NodeB3 },
                ExclusiveWith = NodeUltA,
                IconKey = "beggar_ultb"
            });
        }

        /// <summary>
        /// Registers one definition in both tables, creating the per-class dictionary and list on
        /// first use. A repeated id replaces the dictionary entry but is appended to the list
        /// again, so the two tables would then disagree on count.
        /// </summary>
        private static void AddClassNode(RPClassType cls, RPEvolutionNodeDef def)
        {
            if (!s_classNodeMaps.TryGetValue(cls, out var map))
            {
                map = new Dictionary<string, RPEvolutionNodeDef>(StringComparer.Ordinal);
                s_classNodeMaps[cls] = map;
            }

            if (!s_classNodeLists.TryGetValue(cls, out var list))
            {
                list = new List<RPEvolutionNodeDef>();
                s_classNodeLists[cls] = list;
            }

            map[def.Id] = def;
            list.Add(def);
        }

        /// <summary>
        /// Names the six classes explicitly; any other RPClassType value, including None, gives
        /// false.
        /// </summary>
        public static bool IsFullTreeImplementedForClass(RPClassType cls)
        {
            return cls == RPClassType.Warrior
                || cls == RPClassType.Knight
                || cls == RPClassType.Thief
                || cls == RPClassType.Hunter
                || cls == RPClassType.Sorcerer
                || cls == RPClassType.Beggar;
        }

        /// <summary>
        /// Looser than IsFullTreeImplementedForClass: every value except None counts, even one with
        /// no definitions, for which GetClassNodes returns null.
        /// </summary>
        public static bool IsTreeImplementedForClass(RPClassType cls)
        {
            return cls != RPClassType.None;
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, so a caller that adds to or removes
        /// from it changes the tree for everyone. A class with no definitions, including None,
        /// gives null.
        /// </summary>
        public static List<RPEvolutionNodeDef> GetClassNodes(RPClassType cls)
        {
            EnsureDefinitions();
            if (s_classNodeLists.TryGetValue(cls, out var list))
            {
                return list;
            }
            return null;
        }

        /// <summary>
        /// Gives null for None, an empty id, a class with no table, or an id not in that class's
        /// table. The lookup is ordinal, so "ULTA" finds nothing.
        /// </summary>
        public static RPEvolutionNodeDef GetNodeDef(RPClassType cls, string nodeId)
        {
            EnsureDefinitions();
            if (cls == RPClassType.None || string.IsNullOrEmpty(nodeId))
            {
                return null;
            }

            if (s_classNodeMaps.TryGetValue(cls, out var map) && map.TryGetValue(nodeId, out var def))
            {
                return def;
            }
            return null;
        }

        /// <summary>
        /// The key is the prefix plus the enum member name, e.g. Warrior gives
        /// "Ixdatix_RPTreeV2_Warrior". Renaming an enum member moves the key and leaves old saves
        /// unread.
        /// </summary>
        public static string GetCustomDataKeyForClass(RPClassType cls)
        {
            return CustomDataTreeKeyPrefix + cls.ToString();
        }

        /// <summary>
        /// Brings s_cachedUnlocked in line with the stored string for this player and class. A null
        /// player, missing custom data or None empties the cache. Otherwise the raw string is read
        /// on every call and compared with the cached copy, so edits any code makes to custom data
        /// are picked up on the next query without an explicit invalidate.
        /// </summary>
        private static void RefreshLocalCacheIfNeeded(Player player, RPClassType cls)
        {
            // Resetting here also means GetSpentPoints and the Has...Node methods see an empty set
            // for a player without custom data.
            if (player == null || player.m_customData == null || cls == RPClassType.None)
            {
                s_cachedPlayer = null;
                s_cachedClass = RPClassType.None;
                s_cachedRawTreeString = null;
                s_cachedUnlocked.Clear();
                return;
            }

            string key = GetCustomDataKeyForClass(cls);
            string raw = "";
            // TryGetValue sets raw to null when the key is missing. The next check turns that back
            // into an empty string, so a missing key and an empty value compare equal.
            player.m_customData.TryGetValue(key, out raw);
            if (raw == null)
            {
                raw = "";
            }

            // The player comparison is by reference, so a different Player object holding
            // identical data still forces a reparse.
            bool same = s_cachedPlayer == player
                        && s_cachedClass == cls
                        && string.Equals(s_cachedRawTreeString, raw, StringComparison.Ordinal);
            // An unchanged key and string mean the set already matches, so a repeated query costs
            // one dictionary lookup and one string compare.
            if (same)
            {
                return;
            }

            s_cachedPlayer = player;
            s_cachedClass = cls;
            s_cachedRawTreeString = raw;
            // The set is emptied before parsing, so ids from a previous player or class never
            // carry over into the new one.
            s_cachedUnlocked.Clear();

            if (!string.IsNullOrEmpty(raw))
            {
                // Example: " a1, root,,ultA " splits into three pieces after the empty one is
                // dropped; each is trimmed and added, giving {a1, root, ultA}. Repeats such as
                // "a1,a1" collapse to one entry and count as one spent point.
                string[] parts = raw.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length; i++)
                {
                    // Trimming can leave an empty string from a piece made only of spaces, which
                    // RemoveEmptyEntries does not drop; the check below skips it.
                    string p = parts[i].Trim();
                    if (!string.IsNullOrEmpty(p))
                    {
                        s_cachedUnlocked.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// Forces the next query to reparse. It is called after every write to a tree key or the
        /// bonus key, so no stale set outlives the write.
        /// </summary>
        public static void InvalidateCache()
        {
            s_cachedPlayer = null;
            s_cachedClass = RPClassType.None;
            s_cachedRawTreeString = null;
            s_cachedUnlocked.Clear();
        }

        /// <summary>
        /// Thin wrapper over IsNodeUnlocked for the root node, which every other node depends on
        /// directly or through its chain.
        /// </summary>
        public static bool IsRootPassiveUnlocked(Player player, RPClassType cls)
        {
            if (player == null || cls == RPClassType.None)
            {
                return false;
            }

            return IsNodeUnlocked(player, cls, NodeRoot);
        }

        /// <summary>
        /// Answers for a Beggar only: any other current class gives false, even when the stored
        /// data holds the id. For the local player the cache is used. For others, ultA and ultB
        /// come from the synced index and the rest from parsing custom data.
        /// </summary>
        public static bool HasBeggarNode(Player player, string nodeId)
        {
            if (player == null || string.IsNullOrEmpty(nodeId))
            {
                return false;
            }
            // The current class comes from RPPlayerClassManager, so after a class change this
            // returns false before any stored data is looked at.
            if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Beggar)
            {
                return false;
            }

            if (player == Player.m_localPlayer)
            {
                // The cache is keyed on Beggar here, so a following call for another class
                // reparses. The local path never consults the ZDO index.
                RefreshLocalCacheIfNeeded(player, RPClassType.Beggar);
                return s_cachedUnlocked.Contains(nodeId);
            }

            // For a remote player the ultimates are answered from the integer the owning client
            // publishes on the ZDO. Example: index 2 makes ultB true and ultA false.
            if (nodeId == NodeUltA || nodeId == NodeUltB)
            {
                // Index 0 makes both ultimates false. Remote players never fall through to the
                // string scan for these two ids.
                int u = GetSyncedUltimateIndex(player);
                if (nodeId == NodeUltA)
                {
                    return u == 1;
                }
                if (nodeId == NodeUltB)
                {
                    return u == 2;
                }
            }

            // Other node ids fall back to scanning the stored tree string for this class.
            return CheckCustomDataContainsNode(player, RPClassType.Beggar, nodeId);
        }

        /// <summary>
        /// Same steps as HasBeggarNode, with Sorcerer as the class that must be current and whose
        /// key is read.
        /// </summary>
        public static bool HasSorcererNode(Player player, string nodeId)
        {
            if (player == null || string.IsNullOrEmpty(nodeId))
            {
                return false;
            }
            if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Sorcerer)
            {
                return false;
            }

            if (player == Player.m_localPlayer)
            {
                RefreshLocalCacheIfNeeded(player, RPClassType.Sorcerer);
                return s_cachedUnlocked.Contains(nodeId);
            }

            if (nodeId == NodeUltA || nodeId == NodeUltB)
            {
                int u = GetSyncedUltimateIndex(player);
                if (nodeId == NodeUltA)
                {
                    return u == 1;
                }
                if (nodeId == NodeUltB)
                {
                    return u == 2;
                }
            }

            return CheckCustomDataContainsNode(player, RPClassType.Sorcerer, nodeId);
        }

        /// <summary>
        /// Same steps as HasBeggarNode, with Hunter as the required current class and stored key.
        /// </summary>
        public static bool HasHunterNode(Player player, string nodeId)
        {
            if (player == null || string.IsNullOrEmpty(nodeId))
            {
                return false;
            }
            if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Hunter)
            {
                return false;
            }

            if (player == Player.m_localPlayer)
            {
                RefreshLocalCacheIfNeeded(player, RPClassType.Hunter);
                return s_cachedUnlocked.Contains(nodeId);
            }

            if (nodeId == NodeUltA || nodeId == NodeUltB)
            {
                int u = GetSyncedUltimateIndex(player);
                if (nodeId == NodeUltA)
                {
                    return u == 1;
                }
                if (nodeId == NodeUltB)
                {
                    return u == 2;
                }
            }

            return CheckCustomDataContainsNode(player, RPClassType.Hunter, nodeId);
        }

        /// <summary>
        /// Same steps as HasBeggarNode, with Thief as the required current class and stored key.
        /// </summary>
        public static bool HasThiefNode(Player player, string nodeId)
        {
            if (player == null || string.IsNullOrEmpty(nodeId))
            {
                return false;
            }
            if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Thief)
            {
                return false;
            }

            if (player == Player.m_localPlayer)
            {
                RefreshLocalCacheIfNeeded(player, RPClassType.Thief);
                return s_cachedUnlocked.Contains(nodeId);
            }

            if (nodeId == NodeUltA || nodeId == NodeUltB)
            {
                int u = GetSyncedUltimateIndex(player);
                if (nodeId == NodeUltA)
                {
                    return u == 1;
                }
                if (nodeId == NodeUltB)
                {
                    return u == 2;
                }
            }

            return CheckCustomDataContainsNode(player, RPClassType.Thief, nodeId);
        }

        /// <summary>
        /// Same steps as HasBeggarNode, with Knight as the required current class and stored key.
        /// </summary>
        public static bool HasKnightNode(Player player, string nodeId)
        {
            if (player == null || string.IsNullOrEmpty(nodeId))
            {
                return false;
            }
            if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Knight)
            {
                return false;
            }

            if (player == Player.m_localPlayer)
            {
                RefreshLocalCacheIfNeeded(player, RPClassType.Knight);
                return s_cachedUnlocked.Contains(nodeId);
            }

            if (nodeId == NodeUltA || nodeId == NodeUltB)
            {
                int u = GetSyncedUltimateIndex(player);
                if (nodeId == NodeUltA)
                {
                    return u == 1;
                }
                if (nodeId == NodeUltB)
                {
                    return u == 2;
                }
            }

            return CheckCustomDataContainsNode(player, RPClassType.Knight, nodeId);
        }

        /// <summary>
        /// Same steps as HasBeggarNode for Warrior. IsNodeUnlocked calls it for a remote Warrior's
        /// ultimates.
        /// </summary>
        public static bool HasWarriorNode(Player player, string nodeId)
        {
            if (player == null || string.IsNullOrEmpty(nodeId))
            {
                return false;
            }
            if (RPPlayerClassManager.GetPlayerClass(player) != RPClassType.Warrior)
            {
                return false;
            }

            if (player == Player.m_localPlayer)
            {
                RefreshLocalCacheIfNeeded(player, RPClassType.Warrior);
                return s_cachedUnlocked.Contains(nodeId);
            }

            if (nodeId == NodeUltA || nodeId == NodeUltB)
            {
                int u = GetSyncedUltimateIndex(player);
                if (nodeId == NodeUltA)
                {
                    return u == 1;
                }
                if (nodeId == NodeUltB)
                {
                    return u == 2;
                }
            }

            return CheckCustomDataContainsNode(player, RPClassType.Warrior, nodeId);
        }

        /// <summary>
        /// Scans the stored string without touching the cache, which makes it the path used for
        /// players other than the local one. Each piece is trimmed and compared ordinally. Missing
        /// data, a missing key or an empty value give false. Example: stored "a1, root" matches
        /// "root" after trimming, but not "Root".
        /// </summary>
        private static bool CheckCustomDataContainsNode(Player player, RPClassType cls, string nodeId)
        {
            if (player == null || player.m_customData == null)
            {
                return false;
            }

            if (player.m_customData.TryGetValue(GetCustomDataKeyForClass(cls), out string raw)
                && !string.IsNullOrEmpty(raw))
            {
                string[] parts = raw.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length; i++)
                {
                    if (string.Equals(parts[i].Trim(), nodeId, StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// For the local player, the cached set for cls decides, whatever class the player
        /// currently has. For anyone else, ultimates go through the class-specific Has...Node
        /// methods, which also require the player's current class to equal cls and then read the
        /// ZDO index. All other ids are read from custom data, and a class outside the six sends
        /// ultimates there too.
        /// </summary>
        public static bool IsNodeUnlocked(Player player, RPClassType cls, string nodeId)
        {
            if (player == null || cls == RPClassType.None || string.IsNullOrEmpty(nodeId))
            {
                return false;
            }

            // Because the shared cache is refreshed here, alternating local queries for two
            // classes reparse on each call.
            if (player == Player.m_localPlayer)
            {
                RefreshLocalCacheIfNeeded(player, cls);
                return s_cachedUnlocked.Contains(nodeId);
            }

            if (nodeId == NodeUltA || nodeId == NodeUltB)
            {
                if (cls == RPClassType.Warrior)
                {
                    return HasWarriorNode(player, nodeId);
                }
                if (cls == RPClassType.Knight)
                {
                    return HasKnightNode(player, nodeId);
                }
                if (cls == RPClassType.Thief)
                {
                    return HasThiefNode(player, nodeId);
                }
                if (cls == RPClassType.Hunter)
                {
                    return HasHunterNode(player, nodeId);
                }
                if (cls == RPClassType.Sorcerer)
                {
                    return HasSorcererNode(player, nodeId);
                }
                if (cls == RPClassType.Beggar)
                {
                    return HasBeggarNode(player, nodeId);
                }
            }

            return CheckCustomDataContainsNode(player, cls, nodeId);
        }

        /// <summary>
        /// Base points are the class level when progression is enabled; otherwise they are the
        /// configured default clamped at zero, or 7 if that config entry is null. The stored bonus
        /// is then added and the sum clamped at zero. Example: level 5 with bonus "-7" gives max(0,
        /// -2) = 0, while level 5 with bonus "3" gives 8.
        /// </summary>
        public static int GetTotalMaxPoints(Player player)
        {
            int baseMax;
            if (RPClassProgressionManager.IsProgressionEnabled)
            {
                baseMax = RPClassProgressionManager.GetClassLevel(player);
            }
            else
            {
                baseMax = RPClassConfig.DefaultEvolutionPoints != null ? Mathf.Max(0, RPClassConfig.DefaultEvolutionPoints.Value) : 7;
            }

            int bonus = 0;
            if (player != null && player.m_customData != null)
            {
                // A missing, empty or non-numeric bonus string leaves the bonus at zero instead of
                // failing.
                if (player.m_customData.TryGetValue(CustomDataBonusPointsKey, out string bonusStr)
                    && !string.IsNullOrEmpty(bonusStr)
                    && int.TryParse(bonusStr, out int b))
                {
                    bonus = b;
                }
            }

            return Mathf.Max(0, baseMax + bonus);
        }

        /// <summary>
        /// Stores the difference between the wanted total and the current base, not the total
        /// itself, so the bonus follows later changes in the base. Example: base 7 and target 10
        /// store "3"; if the base later becomes 8, the total reads 11. Target 7 removes the key,
        /// and a negative target is treated as 0, storing "-7".
        /// </summary>
        public static void SetAdminTotalPointsOverride(Player player, int targetTotalPoints)
        {
            if (player == null || player.m_customData == null)
            {
                return;
            }

            int baseMax;
            if (RPClassProgressionManager.IsProgressionEnabled)
            {
                baseMax = RPClassProgressionManager.GetClassLevel(player);
            }
            else
            {
                baseMax = RPClassConfig.DefaultEvolutionPoints != null ? Mathf.Max(0, RPClassConfig.DefaultEvolutionPoints.Value) : 7;
            }

            // The base is computed exactly as in GetTotalMaxPoints, so reading right after this
            // write returns the target, clamped at zero.
            int delta = Mathf.Max(0, targetTotalPoints) - baseMax;
            if (delta == 0)
            {
                player.m_customData.Remove(CustomDataBonusPointsKey);
            }
            else
            {
                player.m_customData[CustomDataBonusPointsKey] = delta.ToString();
            }

            // The bonus is read directly from custom data on every call; invalidating here also
            // makes the next tree query reparse.
            InvalidateCache();
        }

        /// <summary>
        /// Every distinct id in the stored string counts as one point, including ids that match no
        /// definition. It refreshes the shared cache for whichever player is passed, so a call for
        /// a remote player replaces the local player's cached set until the next local query
        /// reparses.
        /// </summary>
        public static int GetSpentPoints(Player player, RPClassType cls)
        {
            if (player == null || cls == RPClassType.None)
            {
                return 0;
            }

            RefreshLocalCacheIfNeeded(player, cls);
            return s_cachedUnlocked.Count;
        }

        /// <summary>
        /// Never negative: when stored unlocks exceed the maximum, for example 6 spent against a
        /// maximum of 4, the result is 0 rather than -2.
        /// </summary>
        public static int GetAvailablePoints(Player player, RPClassType cls)
        {
            int maxP = GetTotalMaxPoints(player);
            int spent = GetSpentPoints(player, cls);
            return Mathf.Max(0, maxP - spent);
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure decides the token. An unknown or
        /// already-owned node returns false with an empty token; then an unlocked exclusive partner
        /// gives $rp_tree_locked_excl, no points left gives $rp_tree_locked_nopts, and no satisfied
        /// prerequisite gives $rp_tree_locked_req. Example: a Warrior holding ultA with zero points
        /// who asks for ultB gets the exclusivity token, not the points one.
        /// </summary>
        public static bool CanUnlockNode(Player player, RPClassType cls, string nodeId, out string blockReasonToken)
        {
            // The token starts empty so callers can tell a refusal without a reason (null player,
            // unknown or owned node) from one caused by a tree rule.
            blockReasonToken = "";

            if (player == null || cls == RPClassType.None)
            {
                return false;
            }

            // GetNodeDef calls EnsureDefinitions itself, so this works even on the very first
            // call.
            RPEvolutionNodeDef def = GetNodeDef(cls, nodeId);
            if (def == null)
            {
                return false;
            }

            if (IsNodeUnlocked(player, cls, nodeId))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(def.ExclusiveWith))
            {
                if (IsNodeUnlocked(player, cls, def.ExclusiveWith))
                {
                    blockReasonToken = "$rp_tree_locked_excl";
                    return false;
                }
            }

            int avail = GetAvailablePoints(player, cls);
            if (avail <= 0)
            {
                blockReasonToken = "$rp_tree_locked_nopts";
                return false;
            }

            // RequiredAny means at least one listed node, not all of them. A null or empty list,
            // as on the root, needs nothing, and the loop stops at the first unlocked
            // prerequisite.
            if (def.RequiredAny != null && def.RequiredAny.Length > 0)
            {
                bool anyOk = false;
                for (int i = 0; i < def.RequiredAny.Length; i++)
                {
                    if (IsNodeUnlocked(player, cls, def.RequiredAny[i]))
                    {
                        anyOk = true;
                        break;
                    }
                }

                if (!anyOk)
                {
                    blockReasonToken = "$rp_tree_locked_req";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Performs the purchase once CanUnlockNode passes. The id is added to the cached set and
        /// the whole set is written back, then the ultimate index is republished and status effects
        /// and maximum vitals are refreshed. A top-left message with the node icon is shown when
        /// localisation is available.
        /// </summary>
        public static bool TryUnlockNode(Player player, RPClassType cls, string nodeId)
        {
            string reason;
            if (!CanUnlockNode(player, cls, nodeId, out reason))
            {
                return false;
            }

            if (player.m_customData == null)
            {
                return false;
            }

            // The refresh must come first: SaveUnlockedSetToCustomData writes whatever
            // s_cachedUnlocked holds, so without it the set could belong to a different player or
            // class than the one being saved.
            RefreshLocalCacheIfNeeded(player, cls);
            s_cachedUnlocked.Add(nodeId);
            SaveUnlockedSetToCustomData(player, cls);

            // This runs after the save because SyncEvolutionToZDO looks up ultA and ultB through
            // IsNodeUnlocked, which reparses the string that was just written.
            SyncEvolutionToZDO(player);
            RPPlayerClassManager.EnsureStatusEffects(player, cls);
            RPPlayerClassManager.RefreshMaxVitals(player, false);

            RPEvolutionNodeDef def = GetNodeDef(cls, nodeId);
            if (def != null && Localization.instance != null)
            {
                string title = Localization.instance.Localize(def.TitleToken);
                // The localised template is formatted with the node title as argument 0.
                string msg = string.Format(Localization.instance.Localize("$rp_tree_msg_unlocked"), title);
                player.Message(MessageHud.MessageType.TopLeft, msg, 0, RPIcons.GetEvolutionNodeIcon(def.IconKey));
            }

            return true;
        }

        /// <summary>
        /// Wipes one class tree, optionally for a fee. It refuses when nothing is spent, so an
        /// empty tree never costs coins. Coins are taken before the tree is cleared; a shortage
        /// shows the required amount and stops without changing anything.
        /// </summary>
        public static bool TryRespecTree(Player player, RPClassType cls, bool freeRespec)
        {
            if (player == null || player.m_customData == null || cls == RPClassType.None)
            {
                return false;
            }

            int spent = GetSpentPoints(player, cls);
            if (spent <= 0)
            {
                return false;
            }

            // Example: a configured cost of 500 with freeRespec false charges 500. A negative
            // config value, a null entry or freeRespec true charges 0, which skips the coin branch
            // entirely.
            int cost = freeRespec ? 0 : (RPClassConfig.TreeRespecCoinCost != null ? Mathf.Max(0, RPClassConfig.TreeRespecCoinCost.Value) : 0);
            if (cost > 0)
            {
                Inventory inv = player.GetInventory();
                if (inv == null)
                {
                    return false;
                }

                // The coin item name comes from the Coins prefab when the scene has it, with
                // "$item_coins" as the fallback when the scene or prefab data is unavailable.
                string coinName = "$item_coins";
                GameObject coinsPrefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("Coins") : null;
                if (coinsPrefab != null)
                {
                    ItemDrop coinsDrop = coinsPrefab.GetComponent<ItemDrop>();
                    if (coinsDrop != null && coinsDrop.m_itemData != null && coinsDrop.m_itemData.m_shared != null)
                    {
                        coinName = coinsDrop.m_itemData.m_shared.m_name;
                    }
                }

                // The count is compared before RemoveItem, so no coins are removed unless the full
                // cost is present.
                int have = inv.CountItems(coinName, -1, true);
                if (have < cost)
                {
                    if (Localization.instance != null)
                    {
                        player.Message(MessageHud.MessageType.Center, string.Format(Localization.instance.Localize("$rp_tree_msg_no_coins"), cost), 0, null);
                    }
                    return false;
                }

                inv.RemoveItem(coinName, cost, -1, true);
                // Raises the inventory change notification through reflection after the removal.
                NotifyInventoryChangedSafe(inv);
            }

            // Clearing invalidates the cache, so the following ZDO sync finds neither ultimate and
            // publishes 0. All six reset hooks are called whatever the class, followed by the
            // status effect and vital refresh for cls.
            ClearTreeForClass(player, cls);
            SyncEvolutionToZDO(player);
            RPWarriorEvolutionCombat.OnWarriorTreeReset(player);
            RPKnightEvolutionCombat.OnKnightTreeReset(player);
            RPThiefEvolutionCombat.OnThiefTreeReset(player);
            RPHunterEvolutionCombat.OnHunterTreeReset(player);
            RPSorcererEvolutionCombat.OnSorcererTreeReset(player);
            RPBeggarEvolutionCombat.OnBeggarTreeReset(player);
            RPPlayerClassManager.EnsureStatusEffects(player, cls);
            RPPlayerClassManager.RefreshMaxVitals(player, false);

            if (Localization.instance != null)
            {
                player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$rp_tree_msg_respec_ok"), 0, null);
            }
            return true;
        }

        /// <summary>
        /// Removes the stored tree for all six classes in one pass, so switching class leaves no
        /// points spent anywhere; the bonus points key is not touched. Afterwards the ZDO index is
        /// republished from the now empty data and the six reset hooks run. Unlike TryRespecTree,
        /// it does not refresh status effects or vitals.
        /// </summary>
        public static void ClearAllClassTreesOnClassChange(Player player)
        {
            if (player == null || player.m_customData == null)
            {
                return;
            }

            RPClassType[] all = new[]
            {
                RPClassType.Warrior,
                RPClassType.Knight,
                RPClassType.Thief,
                RPClassType.Hunter,
                RPClassType.Sorcerer,
                RPClassType.Beggar
            };

            for (int i = 0; i < all.Length; i++)
            {
                player.m_customData.Remove(GetCustomDataKeyForClass(all[i]));
            }

            InvalidateCache();
            SyncEvolutionToZDO(player);
            RPWarriorEvolutionCombat.OnWarriorTreeReset(player);
            RPKnightEvolutionCombat.OnKnightTreeReset(player);
            RPThiefEvolutionCombat.OnThiefTreeReset(player);
            RPHunterEvolutionCombat.OnHunterTreeReset(player);
            RPSorcererEvolutionCombat.OnSorcererTreeReset(player);
            RPBeggarEvolutionCombat.OnBeggarTreeReset(player);
        }

        /// <summary>
        /// Removes only the stored string and the cache. It neither touches the ZDO nor calls a
        /// reset hook; TryRespecTree does both itself after calling this.
        /// </summary>
        public static void ClearTreeForClass(Player player, RPClassType cls)
        {
            if (player == null || player.m_customData == null || cls == RPClassType.None)
            {
                return;
            }

            player.m_customData.Remove(GetCustomDataKeyForClass(cls));
            InvalidateCache();
        }

        /// <summary>
        /// Writes s_cachedUnlocked back as one ordinally sorted, comma-joined string, so the same
        /// set always yields the same text. Example: {ultA, root, a1} becomes "a1,root,ultA". An
        /// empty set removes the key instead of storing an empty string, and the final invalidate
        /// makes the next read reparse what was written.
        /// </summary>
        private static void SaveUnlockedSetToCustomData(Player player, RPClassType cls)
        {
            if (player == null || player.m_customData == null)
            {
                return;
            }

            List<string> ids = new List<string>();
            foreach (string id in s_cachedUnlocked)
            {
                if (!string.IsNullOrEmpty(id))
                {
                    ids.Add(id);
                }
            }
            ids.Sort(StringComparer.Ordinal);

            string joined = string.Join(",", ids.ToArray());
            string key = GetCustomDataKeyForClass(cls);

            if (string.IsNullOrEmpty(joined))
            {
                player.m_customData.Remove(key);
            }
            else
            {
                player.m_customData[key] = joined;
            }

            InvalidateCache();
        }

        /// <summary>
        /// Publishes 0, 1 or 2 on the player's ZDO, but only from the owning client with a valid
        /// view; other clients return without writing. ultA is checked before ultB, so data holding
        /// both publishes 1.
        /// </summary>
        public static void SyncEvolutionToZDO(Player player)
        {
            if (player == null)
            {
                return;
            }

            ZNetView nv = RPPlayerClassManager.GetNetView(player);
            if (nv == null || !nv.IsValid() || !nv.IsOwner() || nv.GetZDO() == null)
            {
                return;
            }

            int idx = 0;
            RPClassType cls = RPPlayerClassManager.GetPlayerClass(player);
            // A current class outside the six publishes 0.
            if ((cls == RPClassType.Warrior || cls == RPClassType.Knight || cls == RPClassType.Thief || cls == RPClassType.Hunter || cls == RPClassType.Sorcerer || cls == RPClassType.Beggar) && IsNodeUnlocked(player, cls, NodeUltA))
            {
                idx = 1;
            }
            else if ((cls == RPClassType.Warrior || cls == RPClassType.Knight || cls == RPClassType.Thief || cls == RPClassType.Hunter || cls == RPClassType.Sorcerer || cls == RPClassType.Beggar) && IsNodeUnlocked(player, cls, NodeUltB))
            {
                idx = 2;
            }

            // The -1 default differs from every value this method writes, so the first sync always
            // stores a value, even when it is 0. Later calls write only on change.
            int existing = nv.GetZDO().GetInt(ZdoActiveUltimateKey, -1);
            if (existing != idx)
            {
                nv.GetZDO().Set(ZdoActiveUltimateKey, idx);
            }
        }

        /// <summary>
        /// Chosen Ultimate slot: 0 = none, 1 = path A (ultA), 2 = path B (ultB).
        /// Remote clients read the ZDO value set by the owner; the local player uses the same rules without delay.
        /// </summary>
        public static int GetSyncedUltimateIndex(Player player)
        {
            if (player == null)
            {
                return 0;
            }

            // ultA is checked first, matching SyncEvolutionToZDO, so both present gives 1. A class
            // outside the six gives 0.
            if (player == Player.m_localPlayer)
            {
                RPClassType cls = RPPlayerClassManager.GetPlayerClass(player);
                if ((cls == RPClassType.Warrior || cls == RPClassType.Knight || cls == RPClassType.Thief || cls == RPClassType.Hunter || cls == RPClassType.Sorcerer || cls == RPClassType.Beggar))
                {
                    if (IsNodeUnlocked(player, cls, NodeUltA))
                    {
                        return 1;
                    }
                    if (IsNodeUnlocked(player, cls, NodeUltB))
                    {
                        return 2;
                    }
                }
                return 0;
            }

            ZNetView nv = RPPlayerClassManager.GetNetView(player);
            if (nv != null && nv.IsValid() && nv.GetZDO() != null)
            {
                // A remote player whose ZDO was never written reads the default 0.
                return nv.GetZDO().GetInt(ZdoActiveUltimateKey, 0);
            }

            return 0;
        }

        /// <summary>Short overhead label: ultimate path wins once the player has picked Ultimate A or B.</summary>
        public static string GetOverheadDisplayLabel(Player player, RPClassType cls)
        {
            // The index comes from GetSyncedUltimateIndex, so remote players show the path their
            // owner published. Index 1 maps to the first name in each pair and 2 to the second.
            // Each label is localised when Localization.instance exists; otherwise the English
            // text here is shown.
            if (player != null)
            {
                int u = GetSyncedUltimateIndex(player);
                if (cls == RPClassType.Warrior)
                {
                    if (u == 1)
                    {
                        return Localization.instance != null ? Localization.instance.Localize("$rp_sub_warrior_berserker") : "Berserker";
                    }
                    if (u == 2)
                    {
                        return Localization.instance != null ? Localization.instance.Localize("$rp_sub_warrior_titan") : "Titan";
                    }
                }
                else if (cls == RPClassType.Knight)
                {
                    if (u == 1)
                    {
                        return Localization.instance != null ? Localization.instance.Localize("$rp_sub_knight_colossus") : "Colossus";
                    }
                    if (u == 2)
                    {
                        return Localization.instance != null ? Localization.instance.Localize("$rp_sub_knight_paladin") : "Paladin";
                    }
                }
                else if (cls == RPClassType.Thief)
                {
                    if (u == 1)
                    {
                        return Localization.instance != null ? Localization.instance.Localize("$rp_sub_thief_assassin") : "Assassin";
                    }
                    if (u == 2)
                    {
                        return Localization.instance != null ? Localization.instance.Localize("$rp_sub_thief_plague") : "Plagueblade";
                    }
                }
                else if (cls == RPClassType.Hunter)
                {
                    if (u == 1)
                    {
                        return Localization.instance != null ? Localization.instance.Localize("$rp_sub_hunter_sniper") : "Sniper";
                    }
                    if (u == 2)
                    {
                        return Localization.instance != null ? Localization.instance.Localize("$rp_sub_hunter_wildhunt") : "Huntmaster";
                    }
                }
                else if (cls == RPClassType.Sorcerer)
                {
                    if (u == 1)
                    {
                        return Localization.instance != null ? Localization.instance.Localize("$rp_sub_sorcerer_archon") : "Archon";
                    }
                    if (u == 2)
                    {
                        return Localization.instance != null ? Localization.instance.Localize("$rp_sub_sorcerer_necromancer") : "Necromancer";
                    }
                }
                else if (cls == RPClassType.Beggar)
                {
                    if (u == 1)
                    {
                        return Localization.instance != null ? Localization.instance.Localize("$rp_sub_beggar_chosen") : "Chosen";
                    }
                    if (u == 2)
                    {
                        return Localization.instance != null ? Localization.instance.Localize("$rp_sub_beggar_relicking") : "Relic King";
                    }
                }
            }

            // No chosen ultimate, a null player, or a class without subclass labels falls back to
            // the class token, or to the enum name when localisation is unavailable.
            return Localization.instance != null ? Localization.instance.Localize(RPClassConfig.GetClassToken(cls)) : cls.ToString();
        }

        /// <summary>
        /// Reads the right-hand item through the cached FieldInfo. A null humanoid or an unresolved
        /// field gives null, as does a value that is not an ItemData.
        /// </summary>
        public static ItemDrop.ItemData GetEquippedRightWeapon(Humanoid hum)
        {
            if (hum == null || s_rightItemField == null)
            {
                return null;
            }

            return s_rightItemField.GetValue(hum) as ItemDrop.ItemData;
        }

        /// <summary>
        /// Same pattern as GetEquippedRightWeapon, for the left-hand slot that
        /// QualifiesForWhirlwindBlades checks for a shield.
        /// </summary>
        public static ItemDrop.ItemData GetEquippedLeftItem(Humanoid hum)
        {
            if (hum == null || s_leftItemField == null)
            {
                return null;
            }

            return s_leftItemField.GetValue(hum) as ItemDrop.ItemData;
        }

        /// <summary>True for knives, claw-style fist weapons and dagger-named sidearms.</summary>
        public static bool IsThiefKnifeOrClaw(ItemDrop.ItemData weapon)
        {
            if (weapon == null || weapon.m_shared == null)
            {
                return false;
            }

            if (weapon.m_shared.m_skillType == Skills.SkillType.Knives)
            {
                return true;
            }

            // The Unarmed check also requires the two-handed item type, so a one-handed Unarmed
            // item is not counted here.
            if (weapon.m_shared.m_skillType == Skills.SkillType.Unarmed &&
                weapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon)
            {
                return true;
            }

            // The prefab name tests are a substring fallback in any letter case. A null drop
            // prefab gives an empty name, and the tests are skipped.
            string prefab = weapon.m_dropPrefab != null ? weapon.m_dropPrefab.name : "";
            if (!string.IsNullOrEmpty(prefab))
            {
                if (prefab.IndexOf("Claw", StringComparison.OrdinalIgnoreCase) >= 0
                    || prefab.IndexOf("Knife", StringComparison.OrdinalIgnoreCase) >= 0
                    || prefab.IndexOf("Dagger", StringComparison.OrdinalIgnoreCase) >= 0
                    || prefab.IndexOf("SkollAndHati", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches by prefab name first, then by skill and item type, then by the shared name.
        /// Two-handed Unarmed and two-handed Knives items always count, and any prefab containing
        /// Dual, such as AxeDual, matches. A null weapon or missing shared data gives false.
        /// </summary>
        public static bool IsDualWieldWeapon(ItemDrop.ItemData weapon)
        {
            if (weapon == null || weapon.m_shared == null)
            {
                return false;
            }

            string prefab = weapon.m_dropPrefab != null ? weapon.m_dropPrefab.name : "";
            // The ?? fallback lets the shared-name substring checks run without a separate null
            // check.
            string sharedName = weapon.m_shared.m_name ?? "";

            if (!string.IsNullOrEmpty(prefab))
            {
                if (prefab.IndexOf("AxeDual", StringComparison.OrdinalIgnoreCase) >= 0
                    || prefab.IndexOf("AxeBerzerkr", StringComparison.OrdinalIgnoreCase) >= 0
                    || prefab.IndexOf("SkollAndHati", StringComparison.OrdinalIgnoreCase) >= 0
                    || prefab.IndexOf("FenrirClaw", StringComparison.OrdinalIgnoreCase) >= 0
                    || prefab.IndexOf("Dual", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            if (weapon.m_shared.m_skillType == Skills.SkillType.Unarmed
                && weapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon)
            {
                return true;
            }

            if (weapon.m_shared.m_skillType == Skills.SkillType.Knives
                && weapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(sharedName))
            {
                if (sharedName.IndexOf("berzerkr", StringComparison.OrdinalIgnoreCase) >= 0
                    || sharedName.IndexOf("skollandhati", StringComparison.OrdinalIgnoreCase) >= 0
                    || sharedName.IndexOf("dual", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Whirlwind R3: dedicated dual-wield line, or one-handed melee with no shield equipped.
        /// </summary>
        public static bool QualifiesForWhirlwindBlades(Humanoid hum, ItemDrop.ItemData weapon)
        {
            // A missing weapon is first resolved from the right hand; with nothing there, the
            // result depends only on whether a shield is equipped. A weapon must pass
            // SE_RPClass.IsCombatMeleeSkill before the dual-wield test, so a non-melee item never
            // qualifies.
            if (hum == null)
            {
                return false;
            }

            if (weapon == null)
            {
                weapon = GetEquippedRightWeapon(hum);
            }

            if (weapon == null)
            {
                return !SE_RPClass.HasShieldEquipped(hum);
            }

            if (weapon.m_shared == null)
            {
                return false;
            }

            if (!SE_RPClass.IsCombatMeleeSkill(weapon.m_shared.m_skillType))
            {
                return false;
            }

            // Dual-wield items qualify even with a shield in the left hand, because this return
            // comes before the shield check.
            if (IsDualWieldWeapon(weapon))
            {
                return true;
            }

            // A one-handed weapon qualifies unless the left item is typed Shield; any other
            // left-hand item does not block it. Two-handed weapons that are not dual-wield fall
            // through to false.
            if (weapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon)
            {
                ItemDrop.ItemData leftShield = GetEquippedLeftItem(hum);
                if (leftShield != null && leftShield.m_shared != null &&
                    leftShield.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// True for heavy two-handed melee (swords, axes, clubs, polearms, spears).
        /// Excludes dual-wield / knife lines and unarmed mitts.
        /// </summary>
        public static bool IsHeavyTwoHandedMelee(ItemDrop.ItemData weapon)
        {
            if (weapon == null || weapon.m_shared == null)
            {
                return false;
            }

            // Both two-handed item types count; every other item type returns false before the
            // skill is read.
            ItemDrop.ItemData.ItemType it = weapon.m_shared.m_itemType;
            if (it != ItemDrop.ItemData.ItemType.TwoHandedWeapon && it != ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft)
            {
                return false;
            }

            Skills.SkillType sk = weapon.m_shared.m_skillType;
            switch (sk)
            {
                case Skills.SkillType.Axes:
                case Skills.SkillType.Polearms:
                case Skills.SkillType.Swords:
                case Skills.SkillType.Clubs:
                case Skills.SkillType.Spears:
                    break;
                default:
                    return false;
            }

            // The dual-wield test runs last, so a two-handed Axes item whose prefab or shared name
            // matches IsDualWieldWeapon, for example one containing Berzerkr, is rejected.
            if (IsDualWieldWeapon(weapon))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refracting Smash R4: heavy two-handed club whose secondary attack is missing or unusable.
        /// </summary>
        public static bool IsTwoHandedSledgeWithoutSecondary(ItemDrop.ItemData weapon)
        {
            // Builds on IsHeavyTwoHandedMelee, so the weapon and its shared data are known to be
            // non-null below. Example: a two-handed club whose secondary attack has type None or
            // an empty animation name returns true, while one with a full secondary returns false.
            if (!IsHeavyTwoHandedMelee(weapon))
            {
                return false;
            }

            if (weapon.m_shared.m_skillType != Skills.SkillType.Clubs)
            {
                return false;
            }

            Attack sec = weapon.m_shared.m_secondaryAttack;
            if (sec == null || sec.m_attackType == Attack.AttackType.None ||
                string.IsNullOrEmpty(sec.m_attackAnimation))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calls the inventory Changed method found by reflection. It handles a parameterless form
        /// and a form with two bool parameters, passing false, false. Any other signature does
        /// nothing, and any exception from the call is swallowed, so a coin removal already made
        /// still stands.
        /// </summary>
        private static void NotifyInventoryChangedSafe(Inventory inv)
        {
            if (inv == null || s_invChangedMethod == null)
            {
                return;
            }

            try
            {
                System.Reflection.ParameterInfo[] ps = s_invChangedMethod.GetParameters();
                if (ps.Length == 0)
                {
                    s_invChangedMethod.Invoke(inv, null);
                }
                else if (ps.Length == 2 && ps[0].ParameterType == typeof(bool) && ps[1].ParameterType == typeof(bool))
                {
                    s_invChangedMethod.Invoke(inv, new object[] { false, false });
                }
            }
            catch
            {
            }
        }
    }
}
