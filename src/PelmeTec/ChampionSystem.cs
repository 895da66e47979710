/*
 * Turns ordinary hostile creatures into champion variants and runs a server-side hunt counter that
 * spawns one as an ambush after a rolled number of kills. Clients report eligible kills to the
 * server by routed RPC. The server raises a count that is mirrored in a world global key. Once the
 * rolled threshold is reached, the server either spawns the ambush itself or asks the reporting
 * client to do so and waits for its confirmation. Champion state is written to ZDO keys by
 * ImbueAsChampion and read back by the cache, damage, reward and nameplate helpers.
 * ResetSessionFlag clears the static session state so RegisterRPCs can register again.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PelmeTec
{
    public static class ChampionSystem
    {
        /// <summary>
        /// ZDO keys stored on the creature's network object. Any peer that loads the creature reads
        /// its champion state from these keys rather than from local fields.
        /// </summary>
        public const string ZdoIsChampion = "CEO_IsChamp";
        /// <summary>
        /// Set only on bodyguards from SpawnPackBodyguards. IsEligibleHuntSpecies checks it so that
        /// killing a bodyguard never advances the hunt counter.
        /// </summary>
        public const string ZdoIsChampionMinion = "CEO_ChampMinion";
        public const string ZdoIsDungeonWarden = "CEO_IsWarden";
        public const string ZdoWardenDungeonId = "CEO_WardenDungId";
        /// <summary>
        /// Written only for wardens: the creature's position at the moment it was imbued.
        /// </summary>
        public const string ZdoWardenAnchorPos = "CEO_WardenAnchor";
        public const string ZdoChampRusTitle = "CEO_TitleRu";
        public const string ZdoChampEngTitle = "CEO_TitleEn";
        public const string ZdoChampPerk1 = "CEO_Perk1";
        public const string ZdoChampPerk2 = "CEO_Perk2";
        public const string ZdoChampBiome = "CEO_Biome";
        /// <summary>
        /// The computed champion max health. It is kept so the value survives after the creature is
        /// reloaded from the ZDO.
        /// </summary>
        public const string ZdoChampMaxHP = "CEO_MaxHP";
        public const string ZdoChampPackUsed = "CEO_PackUsed";

        /// <summary>
        /// Resolved once through reflection because SetTarget may be non-public. If the lookup
        /// finds nothing, this is null and SpawnAmbushChampionNear skips forcing a target.
        /// </summary>
        private static readonly MethodInfo s_aiSetTargetMethod = typeof(MonsterAI).GetMethod(
            "SetTarget",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
            null,
            new Type[] { typeof(Character) },
            null);

        /// <summary>
        /// Species treated as large. They get one bodyguard instead of two and use the large trophy
        /// count when rewards drop. Matching ignores case.
        /// </summary>
        private static readonly HashSet<string> s_largeSpecies = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Troll", "Bjorn", "Unbjorn", "Abomination", "StoneGolem",
            "Fenring", "Fenring_Cultist", "GoblinBrute", "Lox", "Gjall",
            "SeekerBrute", "DvergerMage", "Morgen", "Asksvin", "FallenValkyrie",
            "Charred_Melee_Dyrnwyn", "BonemawSerpent", "Serpent"
        };

        /// <summary>
        /// Prefabs that never count as hunt kills and are rejected on both the client check and the
        /// server prefab check.
        /// </summary>
        private static readonly HashSet<string> s_excludedSpecies = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Deer", "Hare", "Hen", "Chicken", "Boar_piggy", "Wolf_cub", "Lox_Calf", "Asksvin_hatchling",
            "TrainingDummy", "Haldor", "Hildir", "BogWitch", "Dverger", "WildHuntDeerBoss"
        };

        /// <summary>
        /// Trophy lookup used only when a creature's own CharacterDrop list has no drop whose name
        /// contains "Trophy". Several species share one trophy entry.
        /// </summary>
        private static readonly Dictionary<string, string> s_fallbackTrophyBySpecies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Greydwarf", "TrophyGreydwarf" }, { "Greydwarf_Elite", "TrophyGreydwarfBrute" }, { "Greydwarf_Shaman", "TrophyGreydwarfShaman" },
            { "Troll", "TrophyForestTroll" }, { "Bjorn", "TrophyBjorn" }, { "Unbjorn", "TrophyBjornUndead" }, { "Skeleton", "TrophySkeleton" },
            { "Skeleton_Poison", "TrophySkeletonPoison" }, { "Ghost", "TrophySkeleton" }, { "Draugr", "TrophyDraugr" }, { "Draugr_Ranged", "TrophyDraugr" },
            { "Draugr_Elite", "TrophyDraugrElite" }, { "Blob", "TrophyBlob" }, { "BlobElite", "TrophyBlob" }, { "Wraith", "TrophyWraith" },
            { "Abomination", "TrophyAbomination" }, { "Surtling", "TrophySurtling" }, { "Leech", "TrophyLeech" }, { "Wolf", "TrophyWolf" },
            { "Hatchling", "TrophyHatchling" }, { "Fenring", "TrophyFenring" }, { "Fenring_Cultist", "TrophyCultist" }, { "Ulv", "TrophyUlv" },
            { "StoneGolem", "TrophySGolem" }, { "Goblin", "TrophyGoblin" }, { "GoblinArcher", "TrophyGoblin" }, { "GoblinBrute", "TrophyGoblinBrute" },
            { "GoblinShaman", "TrophyGoblinShaman" }, { "Deathsquito", "TrophyDeathsquito" }, { "Lox", "TrophyLox" }, { "BlobTar", "TrophyGrowth" },
            { "Seeker", "TrophySeeker" }, { "SeekerBrute", "TrophySeekerBrute" }, { "Gjall", "TrophyGjall" }, { "Tick", "TrophyTick" },
            { "Asksvin", "TrophyAsksvin" }, { "Morgen", "TrophyMorgen" }, { "FallenValkyrie", "TrophyFallenValkyrie" }, { "Charred_Melee", "TrophyCharredMelee" },
            { "Charred_Archer", "TrophyCharredArcher" }, { "Charred_Mage", "TrophyCharredMage" }
        };

        /// <summary>
        /// Maps a Unity instance ID to the result of the champion ZDO flag. Only hits with a valid
        /// ZDO are stored, so lookups that fail are retried on the next call.
        /// </summary>
        private static readonly Dictionary<int, bool> s_championCache = new Dictionary<int, bool>();
        /// <summary>
        /// Time.time of the last size check. Every 5 seconds the cache is wiped, but only if it
        /// holds more than 256 entries.
        /// </summary>
        private static float s_championCacheClearTimer = 0f;

        public static void RegisterRPCs(ZRoutedRpc routedRpc)
        {
            // The flag stops a second registration on the same session. ResetSessionFlag clears it
            // so the next session registers again.
            if (routedRpc == null || s_rpcRegistered) return;

            // Handler pairs: kill reports and remaining-count requests run on the server. Ambush
            // spawn requests and remaining-count pushes run on clients. Ambush confirmations
            // return to the server.
            routedRpc.Register<string, Vector3, long>(RPC_ReportKillToServer, OnServerReceivedSpeciesKill);
            routedRpc.Register<string>(RPC_ClientSpawnAmbush, OnClientSpawnAmbushRequested);
            routedRpc.Register<bool>(RPC_ConfirmAmbushResult, OnServerConfirmAmbushResult);
            routedRpc.Register<int>(RPC_SyncRemainingKills, OnClientReceivedRemainingKills);
            routedRpc.Register(RPC_RequestRemainingKills, OnServerReceivedRemainingRequest);
            s_rpcRegistered = true;
        }

        // =====================================================================
        // ОЧИСТКА СЕССИИ
        // =====================================================================
        public static void ResetSessionFlag()
        {
            // Puts every counter back to its -1 "not loaded" sentinel. The next read then reloads
            // the kill count from global keys and rolls a new threshold.
            s_rpcRegistered = false;
            s_serverHuntKills = -1;
            s_serverTargetThreshold = -1;
            s_clientSyncedRemaining = -1;
            s_nextClientSyncReqTime = 0f;
            s_ambushPending = false;
            s_ambushPendingUntil = 0f;

            s_championCache.Clear();
        }

        // -------------------------------------------------------------------------
        // ПУБЛИЧНЫЙ ЮТИЛИТАРНЫЙ КЕШ: Быстрая проверка для ChampionScaleGuard
        // -------------------------------------------------------------------------
        public static bool IsChampion(Character ch)
        {
            // Players are never champions. A cached answer is returned without touching the ZDO,
            // so a flag changed elsewhere stays hidden until InvalidateChampionCache or a cache
            // wipe.
            if (ch == null || ch.IsPlayer()) return false;

            // Cheap pruning: the cache is cleared only once it has grown past 256 entries. Smaller
            // caches keep their entries for the whole session.
            if (Time.time - s_championCacheClearTimer > 5f)
            {
                s_championCacheClearTimer = Time.time;
                if (s_championCache.Count > 256) s_championCache.Clear();
            }

            int instanceId = ch.GetInstanceID();
            if (s_championCache.TryGetValue(instanceId, out bool cached)) return cached;

            ZNetView netView = ch.GetComponent<ZNetView>();
            if (netView == null || !netView.IsValid() || netView.GetZDO() == null) return false;

            bool isChamp = netView.GetZDO().GetBool(ZdoIsChampion, false);
            s_championCache[instanceId] = isChamp;
            return isChamp;
        }

        /// <summary>
        /// Call this after changing a creature's champion flag outside ImbueAsChampion, so
        /// IsChampion rereads the ZDO.
        /// </summary>
        public static void InvalidateChampionCache(Character ch)
        {
            if (ch != null) s_championCache.Remove(ch.GetInstanceID());
        }

        public static bool IsLargeSpecies(string prefabName)
        {
            return !string.IsNullOrEmpty(prefabName) && s_largeSpecies.Contains(prefabName);
        }

        public static bool IsEligibleHuntSpecies(Character victim)
        {
            // Bosses, tamed creatures and players never count. The order makes the cheap Character
            // checks run before any ZDO read.
            if (victim == null || victim.IsPlayer() || victim.IsBoss() || victim.IsTamed()) return false;
            if (IsChampion(victim))
            {
                return false;
            }

            ZNetView netView = victim.GetComponent<ZNetView>();
            if (netView != null && netView.IsValid() && netView.GetZDO() != null && netView.GetZDO().GetBool(ZdoIsChampionMinion, false))
            {
                // Hunt kills reward clean natural hunts; do not reward session-spawned bodyguards.
                return false;
            }

            // Eligibility is decided by prefab name, so every clone of an excluded prefab is
            // rejected no matter its level or state.
            string pName = Utils.GetPrefabName(victim.gameObject);
            if (string.IsNullOrEmpty(pName) || s_excludedSpecies.Contains(pName)) return false;

            // Only creatures with AI qualify, which leaves out static objects that carry a
            // Character component.
            BaseAI ai = victim.GetBaseAI();
            if (ai == null) return false;

            // Creatures in the player or Dverger factions are friendly or neutral here and do not
            // advance the hunt.
            if (victim.m_faction == Character.Faction.Players || victim.m_faction == Character.Faction.Dverger)
            {
                return false;
            }

            return true;
        }

        // =====================================================================
        // ПУБЛИЧНЫЙ ВХОД С КЛИЕНТА
        // =====================================================================
        public static void NotifyCreatureKilledByPlayer(Character victim, Player killer)
        {
            // Entry point for a local player's kill. Eligibility is checked here with the live
            // instance, and only the prefab name, killer position and player ID go to the server.
            if (!EnemyOverhaulConfig.EnableChampions.Value) return;
            if (victim == null || killer == null) return;

            if (!IsEligibleHuntSpecies(victim))
            {
                return;
            }

            string pName = Utils.GetPrefabName(victim.gameObject);
            if (string.IsNullOrEmpty(pName)) return;

            // On a server or listen host the kill is handled in place. senderPeer 0 marks it as
            // local, which ProcessSpeciesKillOnServer uses to pick host-mode spawning.
            if (ZNet.instance != null && ZNet.instance.IsServer())
            {
                ProcessSpeciesKillOnServer(0L, pName, killer.transform.position, killer.GetPlayerID());
                return;
            }

            // Clients forward to the server peer. With no server peer the report is dropped and
            // the kill is lost.
            if (ZRoutedRpc.instance != null && ZNet.instance != null)
            {
                ZNetPeer serverPeer = ZNet.instance.GetServerPeer();
                if (serverPeer != null)
                {
                    ZRoutedRpc.instance.InvokeRoutedRPC(serverPeer.m_uid, RPC_ReportKillToServer, pName, killer.transform.position, killer.GetPlayerID());
                }
            }
        }

        // =====================================================================
        // ХЕНДЛЕРЫ ВХОДЯЩИХ RPC
        // =====================================================================
        private static void OnServerReceivedSpeciesKill(long senderPeer, string prefabName, Vector3 killerPos, long killerPlayerId)
        {
            // The server repeats the eligibility check from the prefab name alone, because the
            // client's instance is not available here.
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
            if (!IsEligibleHuntPrefab(prefabName)) return;
            ProcessSpeciesKillOnServer(senderPeer, prefabName, killerPos, killerPlayerId);
        }

        /// <summary>
        /// Works on the registered prefab, not a live instance. Per-instance state such as taming
        /// or the champion and minion flags cannot be checked here, only on the sending side.
        /// </summary>
        private static bool IsEligibleHuntPrefab(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName) || s_excludedSpecies.Contains(prefabName) || ZNetScene.instance == null) return false;
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
            if (prefab == null || prefab.GetComponent<BaseAI>() == null) return false;
            Character ch = prefab.GetComponent<Character>();
            if (ch == null || ch is Player || ch.m_boss) return false;
            return ch.m_faction != Character.Faction.Players && ch.m_faction != Character.Faction.Dverger;
        }

        private static int RollNextChampionKillThreshold()
        {
            // The lower bound is at least 5 and the upper bound at least the lower. Random.Range
            // with ints excludes the top, so the +1 makes maxTarget reachable. For example, config
            // 3 and 8 gives a roll in 5..8.
            int minTarget = Mathf.Max(5, EnemyOverhaulConfig.HuntChampionMinKills.Value);
            int maxTarget = Mathf.Max(minTarget, EnemyOverhaulConfig.HuntChampionMaxKills.Value);
            return UnityEngine.Random.Range(minTarget, maxTarget + 1);
        }

        public static int GetCurrentTargetThreshold()
        {
            // Lazy roll: the threshold is drawn on first use after a reset and then stays fixed
            // until a successful ambush rerolls it.
            if (s_serverTargetThreshold <= 0)
            {
                s_serverTargetThreshold = RollNextChampionKillThreshold();
            }
            return s_serverTargetThreshold;
        }

        public static void BroadcastRemainingKillsFromServer()
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;

            // Remaining kills is clamped to at least 1, so a count already at or past the
            // threshold still shows 1. For example, threshold 12 and count 11 gives 1. The server
            // also stores its own value so local minimap reads match what clients receive.
            int remainingNow = Mathf.Max(1, GetCurrentTargetThreshold() - GetServerGlobalKillCount());
            s_clientSyncedRemaining = remainingNow;

            if (ZRoutedRpc.instance != null)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RPC_SyncRemainingKills, remainingNow);
            }
        }

        private static void OnClientReceivedRemainingKills(long senderPeer, int remaining)
        {
            // Clients keep the pushed value clamped to at least 1. A positive value stops
            // GetRemainingKillsForMinimap from polling.
            s_clientSyncedRemaining = Mathf.Max(1, remaining);
        }

        private static void OnServerReceivedRemainingRequest(long senderPeer)
        {
            // senderPeer 0 is a local call, and the reply is sent only to a real remote peer.
            if (ZNet.instance == null || !ZNet.instance.IsServer() || ZRoutedRpc.instance == null || senderPeer == 0L) return;

            int remainingNow = Mathf.Max(1, GetCurrentTargetThreshold() - GetServerGlobalKillCount());
            ZRoutedRpc.instance.InvokeRoutedRPC(senderPeer, RPC_SyncRemainingKills, remainingNow);
        }

        // =====================================================================
        // МИНИМАПНЫЙ ЧИП
        // =====================================================================
        public static int GetRemainingKillsForMinimap()
        {
            // The server, or a session with no network, computes the exact value from the
            // authoritative counter and threshold.
            if (ZNet.instance == null || ZNet.instance.IsServer())
            {
                return Mathf.Max(1, GetCurrentTargetThreshold() - GetServerGlobalKillCount());
            }

            if (s_clientSyncedRemaining > 0)
            {
                return s_clientSyncedRemaining;
            }

            // Clients that have no synced value yet ask the server, at most once every 3 seconds.
            if (Time.time >= s_nextClientSyncReqTime && ZRoutedRpc.instance != null)
            {
                s_nextClientSyncReqTime = Time.time + 3f;
                ZNetPeer serverPeer = ZNet.instance.GetServerPeer();
                if (serverPeer != null)
                {
                    ZRoutedRpc.instance.InvokeRoutedRPC(serverPeer.m_uid, RPC_RequestRemainingKills);
                }
            }

            // Until the reply arrives, the client shows an estimate: the midpoint of the
            // configured bounds minus the count it parses from global keys. For example, 10 and 20
            // gives a target of 15.
            int estimatedTarget = (EnemyOverhaulConfig.HuntChampionMinKills.Value + EnemyOverhaulConfig.HuntChampionMaxKills.Value) / 2;
            return Mathf.Max(1, estimatedTarget - GetServerGlobalKillCount());
        }

        private static void ProcessSpeciesKillOnServer(long senderPeer, string prefabName, Vector3 killerPos, long killerPlayerId)
        {
            if (!EnemyOverhaulConfig.EnableChampions.Value || ZoneSystem.instance == null) return;

            // While an ambush request to a client is in flight, every other kill is ignored until
            // the 5-second window ends. This keeps simultaneous kills from triggering a second
            // ambush. After the window, the flag is cleared even if no confirmation arrived.
            if (s_ambushPending && Time.time < s_ambushPendingUntil) return;
            s_ambushPending = false;

            // countToUse is the count after this kill. For example, with 11 stored and a threshold
            // of 12, countToUse is 12, which triggers the ambush.
            int countToUse = GetServerGlobalKillCount() + 1;
            int currentDynamicTarget = GetCurrentTargetThreshold();

            if (countToUse >= currentDynamicTarget)
            {
                // Host mode means a non-dedicated server with a local player reporting its own
                // kill (senderPeer 0). Only then does the server spawn the ambush itself.
                bool isLocalHostMode = (ZNet.instance != null && !ZNet.instance.IsDedicated() && Player.m_localPlayer != null && senderPeer == 0L);

                if (isLocalHostMode)
                {
                    GameObject spawnedClone = SpawnAmbushChampionNear(prefabName, killerPos);
                    if (spawnedClone != null)
                    {
                        // After a successful spawn the counter goes to 0 and is written out right
                        // away, the threshold is rerolled and clients are told the new remaining
                        // count.
                        SetServerGlobalKillCount(0, true);
                        s_serverTargetThreshold = RollNextChampionKillThreshold();
                        BroadcastRemainingKillsFromServer();
                        return;
                    }

                    // On a failed spawn the count is held one below the threshold without writing
                    // it out, so the very next eligible kill tries the ambush again.
                    SetServerGlobalKillCount(currentDynamicTarget - 1, false);
                    BroadcastRemainingKillsFromServer();
                    return;
                }

                // A remote kill parks the counter at threshold-1 and opens the pending window,
                // then asks the reporting client to spawn near its own player.
                // OnServerConfirmAmbushResult settles the counter. If neither branch applies, the
                // count stays as it was.
                if (ZRoutedRpc.instance != null && senderPeer != 0L)
                {
                    s_ambushPending = true;
                    s_ambushPendingUntil = Time.time + 5f;
                    SetServerGlobalKillCount(currentDynamicTarget - 1, false);
                    BroadcastRemainingKillsFromServer();
                    ZRoutedRpc.instance.InvokeRoutedRPC(senderPeer, RPC_ClientSpawnAmbush, prefabName);
                }
            }
            else
            {
                // Below the threshold, the global key is rewritten only on every tenth kill, so a
                // restart can lose up to nine counted kills. For example, countToUse 20 is written
                // out and 21 is not.
                bool persistNow = countToUse % 10 == 0;
                SetServerGlobalKillCount(countToUse, persistNow);
                BroadcastRemainingKillsFromServer();
            }
        }

        /// <summary>
        /// Runs on the client that made the triggering kill. The spawn happens near the local
        /// player's current position, not the position in the report.
        /// </summary>
        private static void OnClientSpawnAmbushRequested(long senderPeer, string prefabName)
        {
            bool spawnedSuccessfully = false;
            try
            {
                Player localPlayer = Player.m_localPlayer;
                // A dead or teleporting player, or a prefab that fails the server-side eligibility
                // test, gives a failed result instead of a spawn.
                if (localPlayer != null && !localPlayer.IsDead() && !localPlayer.IsTeleporting() && IsEligibleHuntPrefab(prefabName))
                {
                    GameObject spawned = SpawnAmbushChampionNear(prefabName, localPlayer.transform.position);
                    spawnedSuccessfully = spawned != null;
                }
            }
            catch (Exception ex)
            {
                if (PelmeTecPlugin.ModLogger != null)
                    PelmeTecPlugin.ModLogger.LogWarning("[EnemyOverhaul] Client ambush spawn error: " + ex.Message);
            }

            // A reply is sent even after an exception, so the server can leave its pending state
            // straight away instead of waiting out the 5-second window.
            if (ZRoutedRpc.instance != null && senderPeer != 0L)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(senderPeer, RPC_ConfirmAmbushResult, spawnedSuccessfully);
            }
        }

        private static void OnServerConfirmAmbushResult(long senderPeer, bool spawned)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;

            // Clears the pending window whatever the outcome, so kills are counted again at once.
            s_ambushPending = false;
            if (spawned)
            {
                SetServerGlobalKillCount(0, true);
                s_serverTargetThreshold = RollNextChampionKillThreshold();
                BroadcastRemainingKillsFromServer();
                if (PelmeTecPlugin.ModLogger != null)
                {
                    PelmeTecPlugin.ModLogger.LogInfo($"[EnemyOverhaul] Confirmed Hunt Champion ambush spawned on client peer {senderPeer}; counter reset to 0.");
                }
            }
            else
            {
                // On failure the count is set to threshold-1, so the next eligible kill from any
                // player retries the ambush.
                SetServerGlobalKillCount(Mathf.Max(0, GetCurrentTargetThreshold() - 1), false);
                BroadcastRemainingKillsFromServer();
            }
        }

        public static int GetServerGlobalKillCount()
        {
            // On the server, a loaded in-memory count takes priority. Clients always reparse
            // global keys, because their in-memory value is not kept in step.
            bool isServerSide = ZNet.instance == null || ZNet.instance.IsServer();
            if (isServerSide && s_serverHuntKills >= 0)
            {
                return s_serverHuntKills;
            }

            // With no ZoneSystem, the cached value is returned, with -1 shown as 0.
            if (ZoneSystem.instance == null)
            {
                return Mathf.Max(0, s_serverHuntKills);
            }

            List<string> keys = ZoneSystem.instance.GetGlobalKeys();
            if (keys == null) return 0;

            int found = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];
                // The count is encoded as the prefix followed by a decimal number. The first key
                // whose suffix parses wins, and a negative parse is clamped to 0. No matching key
                // means 0.
                if (key != null && key.StartsWith(GlobalHuntKillsKeyPrefix, StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(key.Substring(GlobalHuntKillsKeyPrefix.Length), out int parsed))
                {
                    found = Mathf.Max(0, parsed);
                    break;
                }
            }

            // Only the server caches the parsed value. The -1 sentinel is replaced by a real
            // count, and later reads skip the scan.
            if (isServerSide)
            {
                s_serverHuntKills = found;
            }
            return found;
        }

        public static void SetServerGlobalKillCount(int newCount, bool forcePersistToZoneSystem = true)
        {
            // The in-memory count always updates, clamped to at least 0. Writing to global keys is
            // optional and happens only when ZoneSystem exists.
            s_serverHuntKills = Mathf.Max(0, newCount);
            if (!forcePersistToZoneSystem || ZoneSystem.instance == null) return;

            List<string> keys = ZoneSystem.instance.GetGlobalKeys();
            if (keys != null)
            {
                // Matching keys are collected first and removed afterwards, so the key list is not
                // changed while it is being walked. This also clears any stale count keys left
                // from earlier writes.
                List<string> toRemove = null;
                for (int i = 0; i < keys.Count; i++)
                {
                    string key = keys[i];
                    if (key != null && key.StartsWith(GlobalHuntKillsKeyPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        if (toRemove == null) toRemove = new List<string>();
                        toRemove.Add(key);
                    }
                }
                if (toRemove != null)
                {
                    for (int i = 0; i < toRemove.Count; i++)
                    {
                        ZoneSystem.instance.RemoveGlobalKey(toRemove[i]);
                    }
                }
            }

            // A zero count is stored as the absence of any prefix key, and parsing that gives 0
            // back.
            if (s_serverHuntKills > 0)
            {
                ZoneSystem.instance.SetGlobalKey(GlobalHuntKillsKeyPrefix + s_serverHuntKills);
            }
        }

        // =========================================================================
        // СПАВН ЗАСАДЫ НА КРАЮ ЭКРАНА ЗА ДЕСПАВНОМ (20..32 м)
        // =========================================================================
        public static GameObject SpawnAmbushChampionNear(string prefabName, Vector3 targetPos)
        {
            if (ZNetScene.instance == null) return null;
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
            if (prefab == null) return null;

            // A height above 3000 is treated as being inside a dungeon interior, and the spawn
            // point is searched inside the dungeon layout instead of on terrain.
            bool isDungeon = targetPos.y > 3000f;
            Vector3 spawnPos;
            if (isDungeon)
            {
                if (!TryFindDungeonAmbushPoint(targetPos, out spawnPos)) return null;
            }
            else
            {
                // Outdoors the spawn lands on a ring 20 to 32 metres from the target.
                if (!TryFindOutdoorAmbushPoint(targetPos, 20f, 32f, out spawnPos)) return null;
            }

            // The clone faces the target on the horizontal plane. Directions shorter than 0.1 m
            // fall back to identity, so LookRotation never gets a near-zero vector.
            Vector3 lookDir = targetPos - spawnPos;
            lookDir.y = 0f;
            Quaternion spawnRot = lookDir.sqrMagnitude > 0.01f ? Quaternion.LookRotation(lookDir.normalized, Vector3.up) : Quaternion.identity;

            // The biome is chosen from the target position, not the spawn point, and is stored on
            // the champion to drive its element, coins and colour.
            Heightmap.Biome biome = GuessBiomeForPositionAndPrefab(targetPos, prefabName);
            GameObject go = UnityEngine.Object.Instantiate(prefab, spawnPos, spawnRot);
            
            ImbueAsChampion(go, biome, false, string.Empty);

            MonsterAI ai = go.GetComponent<MonsterAI>();
            if (ai != null)
            {
                // The ambusher is set to hunt, alerted, and aimed through the reflected SetTarget
                // at the closest player within 65 m. If no player is in range, it only hunts.
                ai.SetHuntPlayer(true);
                ai.SetPatrolPoint();
                ai.Alert();
                Player closest = Player.GetClosestPlayer(spawnPos, 65f);
                if (closest != null && s_aiSetTargetMethod != null)
                {
                    s_aiSetTargetMethod.Invoke(ai, new object[] { closest });
                }
            }

            if (PelmeTecPlugin.ModLogger != null)
                PelmeTecPlugin.ModLogger.LogInfo($"[EnemyOverhaul] Ambush Champion ({prefabName}) spawned silently at {spawnPos} (dungeon={isDungeon})!");
            return go;
        }

        // =========================================================================
        // ТРАНСФОРМАЦИЯ СУЩЕСТВА В ЧЕМПИОНА(МОНСТРА ИЛИ ЖИВОТНОЕ)
        // =========================================================================
        public static void ImbueAsChampion(GameObject creatureObj, Heightmap.Biome biome, bool isDungeonWarden, string wardenDungeonId)
        {
            // Needs a Character and a valid ZNetView with a ZDO. Otherwise nothing changes and no
            // champion flag is written.
            if (creatureObj == null) return;
            Character ch = creatureObj.GetComponent<Character>();
            ZNetView netView = creatureObj.GetComponent<ZNetView>();
            if (ch == null || netView == null || !netView.IsValid()) return;
            ZDO zdo = netView.GetZDO();
            if (zdo == null) return;

            // The seed starts at 1, so zero is never passed to the title generator. The Russian
            // and English titles come from the same seed and biome.
            int seed = UnityEngine.Random.Range(1, int.MaxValue);
            string ruTitle;
            string enTitle;
            EnemyLocalization.GenerateChampionIdentity(biome, seed, out ruTitle, out enTitle);

            // Every champion gets ElementalInfusion. A second perk appears 55% of the time.
            // Wardens always get RageBooster for it, and others split evenly between RageBooster
            // and BloodlustBonus.
            ChampionPerk perk1 = ChampionPerk.ElementalInfusion;
            ChampionPerk perk2 = ChampionPerk.None;
            if (UnityEngine.Random.value <= 0.55f)
            {
                perk2 = isDungeonWarden ? ChampionPerk.RageBooster : ((UnityEngine.Random.value <= 0.50f) ? ChampionPerk.RageBooster : ChampionPerk.BloodlustBonus);
            }

            // Health is read before SetLevel, so the multiplier scales the creature's base health
            // and not a level-adjusted value.
            float baseHp = ch.m_health;
            ch.SetLevel(4);

            float mult = Mathf.Max(1f, EnemyOverhaulConfig.ChampionHPMultiplier.Value);
            int nearbyPlayerCount = CountNearbyAlivePlayers(creatureObj.transform.position, 65f);
            // Each living player within 65 m past the first adds 25% to the multiplier. For
            // example, config 3 with three players gives 3 × 1.5 = 4.5, so a 800-HP creature gets
            // 3600.
            if (nearbyPlayerCount > 1) mult *= 1f + (nearbyPlayerCount - 1) * 0.25f;

            // The result is rounded to a whole number with a floor of 40, so even tiny creatures
            // get a usable health pool.
            float targetHp = Mathf.Max(40f, Mathf.Round(baseHp * mult));

            ch.SetMaxHealth(targetHp);
            ch.SetHealth(targetHp);
            // Cleared in case the prefab is a boss, so champions are never treated as bosses.
            ch.m_boss = false;

            zdo.Set(ZdoIsChampion, true);
            zdo.Set(ZdoIsDungeonWarden, isDungeonWarden);
            if (!string.IsNullOrEmpty(wardenDungeonId)) zdo.Set(ZdoWardenDungeonId, wardenDungeonId);
            if (isDungeonWarden) zdo.Set(ZdoWardenAnchorPos, creatureObj.transform.position);
            zdo.Set(ZdoChampRusTitle, ruTitle);
            zdo.Set(ZdoChampEngTitle, enTitle);
            zdo.Set(ZdoChampPerk1, (int)perk1);
            zdo.Set(ZdoChampPerk2, (int)perk2);
            zdo.Set(ZdoChampBiome, (int)biome);
            zdo.Set(ZdoChampMaxHP, targetHp);

            // The cache is primed here, so IsChampion answers true at once without a ZDO read.
            s_championCache[ch.GetInstanceID()] = true;

            // The behaviour is added only if missing, so imbuing twice reuses it. RefreshFromZDO
            // runs last, after every key above is written.
            ChampionBehaviour behaviour = creatureObj.GetComponent<ChampionBehaviour>();
            if (behaviour == null) behaviour = creatureObj.AddComponent<ChampionBehaviour>();
            behaviour.RefreshFromZDO();
        }

        // =========================================================================
        // ПАК ТЕЛОХРАНИТЕЛЕЙ: СПАВН СОПРОВОЖДЕНИЯ (1 для крупных, 2 для мелких)
        // =========================================================================
        public static void SpawnPackBodyguards(Character champion)
        {
            if (champion == null || ZNetScene.instance == null) return;
            string prefabName = Utils.GetPrefabName(champion.gameObject);
            // Bodyguards are clones of the champion's own prefab. They get only the minion flag
            // and no champion stats.
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
            if (prefab == null) return;

            // Large species get 1 guard and others get 2. The angle picks -55° for the first guard
            // and +55° for the second, flanking the champion's facing.
            int guardCount = IsLargeSpecies(prefabName) ? 1 : 2;
            Vector3 center = champion.transform.position;

            for (int i = 0; i < guardCount; i++)
            {
                Vector3 offsetDir = Quaternion.Euler(0f, (i == 0 ? -55f : 55f), 0f) * champion.transform.forward;
                // Starting point: 2.8 m out along the flanking direction and 0.35 m up.
                Vector3 spawnPos = center + offsetDir * 2.8f + Vector3.up * 0.35f;

                // A ray cast from 2.5 m above, down over 6 m, puts the guard 0.2 m above the first
                // surface hit. With no hit it keeps the raised start point.
                if (UnityEngine.Physics.Raycast(spawnPos + Vector3.up * 2.5f, Vector3.down, out RaycastHit hit, 6f,
                    LayerMask.GetMask("Default", "static_solid", "terrain", "piece")))
                {
                    spawnPos = hit.point + Vector3.up * 0.2f;
                }

                GameObject guardGo = UnityEngine.Object.Instantiate(prefab, spawnPos, champion.transform.rotation);
                ZNetView gNv = guardGo.GetComponent<ZNetView>();
                if (gNv != null && gNv.IsValid() && gNv.GetZDO() != null)
                {
                    // The minion flag keeps this guard's death from counting as a hunt kill.
                    gNv.GetZDO().Set(ZdoIsChampionMinion, true);
                }

                MonsterAI gAi = guardGo.GetComponent<MonsterAI>();
                if (gAi != null)
                {
                    gAi.SetHuntPlayer(true);
                    gAi.Alert();
                }
            }
        }

        // =========================================================================
        // НАГРАДЫ ЧЕМПИОНА
        // =========================================================================
        public static void SpawnChampionBonusRewards(Character champion)
        {
            if (champion == null || ZNetScene.instance == null) return;
            string prefabName = Utils.GetPrefabName(champion.gameObject);
            bool isLarge = IsLargeSpecies(prefabName);
            Vector3 lootPos = champion.GetCenterPoint() + Vector3.up * 0.35f;

            // The trophy count comes from the large or small config setting, with at least 1.
            int guaranteedTrophyCount = isLarge ? Mathf.Max(1, EnemyOverhaulConfig.LargeChampionTrophyCount.Value) : Mathf.Max(1, EnemyOverhaulConfig.SmallChampionTrophyCount.Value);
            GameObject resolvedTrophy = FindTrophyPrefabForCreature(champion, prefabName);
            if (resolvedTrophy != null) DropItemStack(resolvedTrophy, guaranteedTrophyCount, lootPos);

            // Extra loot repeats the creature's own non-trophy drops (multiplier-1) times. A
            // multiplier of 1 or less adds nothing.
            int extraLootMult = Mathf.Max(0, EnemyOverhaulConfig.ChampionLootMultiplier.Value - 1);
            CharacterDrop cd = champion.GetComponent<CharacterDrop>();
            if (extraLootMult > 0 && cd != null && cd.m_drops != null)
            {
                for (int i = 0; i < cd.m_drops.Count; i++)
                {
                    CharacterDrop.Drop d = cd.m_drops[i];
                    if (d == null || d.m_prefab == null || d.m_prefab.name.IndexOf("Trophy", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                    // Each drop's chance is raised by 35% and capped at 1, then rolled separately.
                    if (UnityEngine.Random.value > Mathf.Clamp01(d.m_chance * 1.35f)) continue;
                    int amountMin = Mathf.Max(1, d.m_amountMin);
                    int amountMax = Mathf.Max(1, d.m_amountMax);
                    // For example, multiplier 3 gives extraMult 2. An amount rolled from 1..3 as 2
                    // then drops 4 items.
                    int extraAmount = UnityEngine.Random.Range(amountMin, amountMax + 1) * extraLootMult;
                    if (extraAmount > 0) DropItemStack(d.m_prefab, extraAmount, lootPos);
                }
            }

            // The stored champion biome wins. The world biome at the corpse is used only without a
            // valid ZDO. BlackForest is the default for both.
            Heightmap.Biome biome = Heightmap.Biome.BlackForest;
            ZNetView netView = champion.GetComponent<ZNetView>();
            if (netView != null && netView.IsValid() && netView.GetZDO() != null)
            {
                biome = (Heightmap.Biome)netView.GetZDO().GetInt(ZdoChampBiome, (int)Heightmap.Biome.BlackForest);
            }
            else if (WorldGenerator.instance != null)
            {
                biome = WorldGenerator.instance.GetBiome(champion.transform.position);
            }

            GameObject coinPrefab = ZNetScene.instance.GetPrefab("Coins");
            if (coinPrefab != null)
            {
                float biomeTierCoinMult = GetBiomeTierCoinMultiplier(biome);
                // Config bounds are scaled by the biome tier, with min at least 1 and max at least
                // min. For example, 20..40 in Mountain (1.85) gives 37..74.
                int minBase = Mathf.Max(1, Mathf.RoundToInt(EnemyOverhaulConfig.ChampionMinCoins.Value * biomeTierCoinMult));
                int maxBase = Mathf.Max(minBase, Mathf.RoundToInt(EnemyOverhaulConfig.ChampionMaxCoins.Value * biomeTierCoinMult));
                int finalCoins = UnityEngine.Random.Range(minBase, maxBase + 1);

                if (PelroNix.RPBeggarEvolutionCombat.HasNearbyBeggarWithNode(champion.transform.position, 35f, "b2"))
                {
                    // A nearby beggar with that node adds 35%, and at least one coin. For example,
                    // 37 becomes 50, and 1 becomes 2 because 1.35 rounds back to 1.
                    finalCoins = Mathf.Max(finalCoins + 1, Mathf.RoundToInt(finalCoins * 1.35f));
                }

                DropItemStack(coinPrefab, finalCoins, lootPos);
            }

            WeaponAttributesMod.SacredIdolsSystem.TryDropChampionBlessedIdol(champion, biome, lootPos);
        }

        private static GameObject FindTrophyPrefabForCreature(Character ch, string speciesPrefab)
        {
            // The first drop whose prefab name contains "Trophy" is preferred. The fallback table
            // is used only when the creature's drop list has none.
            CharacterDrop cd = ch.GetComponent<CharacterDrop>();
            if (cd != null && cd.m_drops != null)
            {
                for (int i = 0; i < cd.m_drops.Count; i++)
                {
                    CharacterDrop.Drop d = cd.m_drops[i];
                    if (d != null && d.m_prefab != null && d.m_prefab.name.IndexOf("Trophy", StringComparison.OrdinalIgnoreCase) >= 0) return d.m_prefab;
                }
            }
            if (!string.IsNullOrEmpty(speciesPrefab) && s_fallbackTrophyBySpecies.TryGetValue(speciesPrefab, out string fallbackName))
                return ZNetScene.instance.GetPrefab(fallbackName);
            return null;
        }

        private static void DropItemStack(GameObject itemPrefab, int totalAmount, Vector3 center)
        {
            if (itemPrefab == null || totalAmount <= 0) return;
            ItemDrop itemDrop = itemPrefab.GetComponent<ItemDrop>();
            // Items without ItemDrop data are split in stacks of 50. Otherwise the item's own max
            // stack is used, with at least 1.
            int maxStack = itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null ? Mathf.Max(1, itemDrop.m_itemData.m_shared.m_maxStackSize) : 50;

            // The total is split into full stacks plus a remainder. For example, 130 coins with a
            // stack size of 50 drops 50, 50 and 30.
            int remaining = totalAmount;
            while (remaining > 0)
            {
                int stackNow = Mathf.Min(remaining, maxStack);
                remaining -= stackNow;
                // Each stack lands within 0.65 m of the centre, 0.25 m up, with a random yaw.
                Vector2 scatter = UnityEngine.Random.insideUnitCircle * 0.65f;
                Vector3 dropPos = center + new Vector3(scatter.x, 0.25f, scatter.y);
                GameObject spawned = UnityEngine.Object.Instantiate(itemPrefab, dropPos, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
                ItemDrop spawnedDrop = spawned.GetComponent<ItemDrop>();
                if (spawnedDrop != null) spawnedDrop.SetStack(stackNow);
                Rigidbody rb = spawned.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    // The upward part of the random impulse is made positive and raised by 1.2, so
                    // every stack pops up before it scatters.
                    Vector3 impulse = UnityEngine.Random.insideUnitSphere;
                    impulse.y = Mathf.Abs(impulse.y) + 1.2f;
                    rb.linearVelocity = impulse * 2.4f;
                }
            }
        }

        /// <summary>
        /// Runs for any hit whose attacker has the champion flag. It does not read the stored perk
        /// keys.
        /// </summary>
        public static void ApplyChampionElementalPerkDamage(Character attacker, ref HitData hit)
        {
            if (attacker == null || hit == null) return;

            ZNetView netView = attacker.GetComponent<ZNetView>();
            if (netView == null || !netView.IsValid() || netView.GetZDO() == null) return;

            ZDO zdo = netView.GetZDO();
            if (!zdo.GetBool(ZdoIsChampion, false)) return;

            Heightmap.Biome champBiome = (Heightmap.Biome)zdo.GetInt(ZdoChampBiome, (int)Heightmap.Biome.BlackForest);
            // All damage types are scaled by the config multiplier, with a floor of 0.5, before
            // the bonus is worked out.
            float scaledDmgMult = Mathf.Max(0.5f, EnemyOverhaulConfig.ChampionDamageMultiplier.Value);
            
            ScaleHitDamage(ref hit.m_damage, scaledDmgMult);

            float totalDmg = hit.GetTotalDamage();
            // The bonus is 15% of the scaled total, with at least 4. For example, 40 slash at ×1.5
            // becomes 60, and in Mountain it adds 9 frost.
            float elementalBonus = Mathf.Max(4f, totalDmg * 0.15f);

            switch (champBiome)
            {
                case Heightmap.Biome.Meadows: hit.m_damage.m_lightning += elementalBonus; break;
                case Heightmap.Biome.Swamp: case Heightmap.Biome.BlackForest: hit.m_damage.m_poison += elementalBonus; break;
                case Heightmap.Biome.Mountain: case Heightmap.Biome.DeepNorth: hit.m_damage.m_frost += elementalBonus; break;
                case Heightmap.Biome.Plains: case Heightmap.Biome.AshLands: hit.m_damage.m_fire += elementalBonus; break;
                // Mistlands splits the bonus evenly between lightning and poison. Unlisted biomes
                // fall back to poison, like BlackForest.
                case Heightmap.Biome.Mistlands:
                    hit.m_damage.m_lightning += elementalBonus * 0.5f;
                    hit.m_damage.m_poison += elementalBonus * 0.5f;
                    break;
                default: hit.m_damage.m_poison += elementalBonus; break;
            }
        }

        /// <summary>
        /// Multiplies only the nine listed damage fields, in place through the ref parameter.
        /// </summary>
        internal static void ScaleHitDamage(ref HitData.DamageTypes dmg, float mult)
        {
            dmg.m_damage *= mult;
            dmg.m_blunt *= mult;
            dmg.m_slash *= mult;
            dmg.m_pierce *= mult;
            dmg.m_fire *= mult;
            dmg.m_frost *= mult;
            dmg.m_lightning *= mult;
            dmg.m_poison *= mult;
            dmg.m_spirit *= mult;
        }

        // =========================================================================
        // ПОИСК ТОЧЕК РЕЙДОВОЙ ЗАСАДЫ И ДАНЖЕЙ-ЯКОРЕЙ
        // =========================================================================
        private static bool TryFindOutdoorAmbushPoint(Vector3 center, float minRadius, float maxRadius, out Vector3 result)
        {
            // Up to 28 random tries over the ring between minRadius and maxRadius. If all fail,
            // the result is Vector3.zero and the call returns false.
            for (int attempt = 0; attempt < 28; attempt++)
            {
                float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                float dist = UnityEngine.Random.Range(minRadius, maxRadius);
                Vector3 candidate = center + new Vector3(Mathf.Cos(angle) * dist, 0f, Mathf.Sin(angle) * dist);

                // Points within 2 m of a player base effect area are skipped.
                if (EffectArea.IsPointInsideArea(candidate, EffectArea.Type.PlayerBase, 2f)) continue;

                if (ZoneSystem.instance != null && ZoneSystem.instance.GetSolidHeight(candidate, out float h, 1000))
                {
                    float wl = ZoneSystem.instance.m_waterLevel;
                    // Ground more than 0.35 m below water level counts as underwater and is
                    // rejected. Accepted points are lifted 0.5 m above the solid height.
                    if (h < wl - 0.35f) continue;
                    result = new Vector3(candidate.x, h + 0.5f, candidate.z);
                    return true;
                }
            }
            result = Vector3.zero;
            return false;
        }

        private static bool TryFindDungeonAmbushPoint(Vector3 playerPos, out Vector3 result)
        {
            result = Vector3.zero;

            // With no owning generator found, the dungeon anchor lookup with its guaranteed floor
            // point is the only option.
            DungeonGenerator gen = CursedDungeonSystem.FindOwningDungeonGeneratorForPoint(playerPos);
            if (gen == null)
            {
                if (CursedDungeonSystem.TryResolveDungeonAt(playerPos, out CursedDungeonSystem.DungeonAnchor anchorFallback)
                    && CursedDungeonSystem.TryFindGuaranteedFloorInsideDungeon(anchorFallback, out result, out _))
                {
                    return true;
                }
                return false;
            }

            int rayMask = LayerMask.GetMask("Default", "static_solid", "piece", "terrain");

            CreatureSpawner[] spawners = gen.GetComponentsInChildren<CreatureSpawner>(true);
            // Vector3.zero marks "no fallback spawner yet". The tracked candidate is the spawner
            // whose horizontal distance is closest to 18 m.
            Vector3 ifNotThatBestSpawner = Vector3.zero;
            float ifNotThatBestDist = float.MaxValue;

            if (spawners != null && spawners.Length > 0)
            {
                for (int s = 0; s < spawners.Length; s++)
                {
                    CreatureSpawner sp = spawners[s];
                    if (sp == null || !sp.gameObject.activeInHierarchy) continue;
                    Vector3 spPos = sp.transform.position;
                    float dist = Vector2.Distance(new Vector2(spPos.x, spPos.z), new Vector2(playerPos.x, playerPos.z));
                    // The first active spawner 10 to 42 m away horizontally wins at once. Its
                    // floor is found by a 4.5 m downward ray, or its own position is used if the
                    // ray misses, lifted 0.18 m.
                    if (dist >= 10f && dist <= 42f)
                    {
                        if (Physics.Raycast(spPos + Vector3.up * 1.1f, Vector3.down, out RaycastHit hit, 4.5f, rayMask))
                        {
                            result = hit.point + Vector3.up * 0.18f;
                        }
                        else
                        {
                            result = spPos + Vector3.up * 0.18f;
                        }
                        return true;
                    }
                    // Spawners at least 4 m away that fall outside the band still compete as the
                    // fallback.
                    if (dist >= 4f && Mathf.Abs(dist - 18f) < ifNotThatBestDist)
                    {
                        ifNotThatBestDist = Mathf.Abs(dist - 18f);
                        ifNotThatBestSpawner = spPos + Vector3.up * 0.25f;
                    }
                }
            }

            Room[] rooms = gen.GetComponentsInChildren<Room>(true);
            if (rooms != null && rooms.Length > 0)
            {
                for (int r = 0; r < rooms.Length; r++)
                {
                    Room room = rooms[r];
                    if (room == null || !room.gameObject.activeInHierarchy) continue;
                    Vector3 rPos = room.transform.position;
                    // End caps and dividers are skipped. A room 7 to 52 m away counts only if a
                    // downward ray finds a floor under it.
                    if (room.m_endCap || room.m_divider) continue;
                    
                    float dist = Vector2.Distance(new Vector2(rPos.x, rPos.z), new Vector2(playerPos.x, playerPos.z));
                    if (dist >= 7f && dist <= 52f)
                    {
                        if (Physics.Raycast(rPos + Vector3.up * 1.2f, Vector3.down, out RaycastHit hitRoom, 4.5f, rayMask))
                        {
                            result = hitRoom.point + Vector3.up * 0.18f;
                            return true;
                        }
                    }
                }
            }

            // With no fallback spawner, the dungeon's deepest floor is tried next. Otherwise the
            // spawner nearest 18 m is used.
            if (ifNotThatBestSpawner == Vector3.zero && CursedDungeonSystem.TryFindDeepestFloorInThisDungeon(gen, out ifNotThatBestSpawner, out _))
            {
                result = ifNotThatBestSpawner;
                return true;
            }

            if (ifNotThatBestSpawner != Vector3.zero)
            {
                result = ifNotThatBestSpawner;
                return true;
            }

            return false;
        }

        private static Heightmap.Biome GuessBiomeForPositionAndPrefab(Vector3 pos, string prefabName)
        {
            // Outdoors the world generator's biome is used when it gives one. Dungeon positions
            // and None fall through to name matching.
            if (pos.y < 3000f && WorldGenerator.instance != null)
            {
                Heightmap.Biome wb = WorldGenerator.instance.GetBiome(pos);
                if (wb != Heightmap.Biome.None) return wb;
            }

            // Substrings are tested in order and the first match wins. For example,
            // "Fenring_Cultist" maps to Mountain. A name with no match, or null, maps to Meadows.
            string n = prefabName?.ToLowerInvariant() ?? "";
            if (n.Contains("draugr") || n.Contains("blob") || n.Contains("wraith") || n.Contains("abomination")) return Heightmap.Biome.Swamp;
            if (n.Contains("wolf") || n.Contains("fenring") || n.Contains("cultist") || n.Contains("ulv") || n.Contains("golem") || n.Contains("hatchling")) return Heightmap.Biome.Mountain;
            if (n.Contains("goblin") || n.Contains("lox") || n.Contains("deathsquito")) return Heightmap.Biome.Plains;
            if (n.Contains("seeker") || n.Contains("gjall") || n.Contains("tick")) return Heightmap.Biome.Mistlands;
            if (n.Contains("charred") || n.Contains("morgen") || n.Contains("asksvin") || n.Contains("valkyrie")) return Heightmap.Biome.AshLands;
            if (n.Contains("skeleton") || n.Contains("greydwarf") || n.Contains("troll") || n.Contains("ghost")) return Heightmap.Biome.BlackForest;
            return Heightmap.Biome.Meadows;
        }

        private static int CountNearbyAlivePlayers(Vector3 pos, float radius)
        {
            List<Player> players = Player.GetAllPlayers();
            // A null player list counts as one player. The result is never below 1, so the health
            // multiplier is never lowered.
            if (players == null) return 1;
            int count = 0;
            float r2 = radius * radius;
            for (int i = 0; i < players.Count; i++)
            {
                Player pl = players[i];
                if (pl != null && !pl.IsDead() && (pl.transform.position - pos).sqrMagnitude <= r2) count++;
            }
            return Mathf.Max(1, count);
        }

        /// <summary>
        /// Coin tiers rise by biome from 0.75 in Meadows to 3.80 in AshLands and DeepNorth. Any
        /// other biome uses 1.
        /// </summary>
        private static float GetBiomeTierCoinMultiplier(Heightmap.Biome biome)
        {
            switch (biome)
            {
                case Heightmap.Biome.Meadows: return 0.75f;
                case Heightmap.Biome.BlackForest: return 1.00f;
                case Heightmap.Biome.Swamp: return 1.45f;
                case Heightmap.Biome.Mountain: return 1.85f;
                case Heightmap.Biome.Plains: return 2.35f;
                case Heightmap.Biome.Mistlands: return 3.00f;
                case Heightmap.Biome.AshLands:
                case Heightmap.Biome.DeepNorth: return 3.80f;
                default: return 1.00f;
            }
        }

        public static Color GetBiomeAccentColor(Heightmap.Biome biome, bool isDungeonWarden)
        {
            // Wardens use a single colour whatever their biome. DeepNorth and unlisted biomes use
            // the default colour.
            if (isDungeonWarden) return new Color(0.84f, 0.24f, 1.00f, 1f); // Dungeon arcane
            switch (biome)
            {
                case Heightmap.Biome.Meadows: return new Color(1.00f, 0.82f, 0.25f, 1f); // Gold/Yellow
                case Heightmap.Biome.BlackForest: return new Color(0.35f, 0.92f, 0.55f, 1f); // Emerald
                case Heightmap.Biome.Swamp: return new Color(0.45f, 0.95f, 0.22f, 1f); // Toxic
                case Heightmap.Biome.Mountain: return new Color(0.30f, 0.78f, 1.00f, 1f); // Ice
                case Heightmap.Biome.Plains: return new Color(1.00f, 0.32f, 0.22f, 1f); // Fire
                case Heightmap.Biome.Mistlands: return new Color(0.76f, 0.35f, 1.00f, 1f); // Arcane
                case Heightmap.Biome.AshLands: return new Color(1.00f, 0.45f, 0.12f, 1f); // Hell Fire
                default: return new Color(1.00f, 0.38f, 0.28f, 1f);
            }
        }

        // =========================================================================
        // ФОРМАТИРОВАНИЕ НАД ЧЕМПИОНОМ ЧЕРЕЗ RichText
        // =========================================================================
        public static string FormatChampionOverheadName(Character ch)
        {
            // Without a valid ZDO, the normal hover name is shown.
            ZNetView netView = ch.GetComponent<ZNetView>();
            if (netView == null || !netView.IsValid() || netView.GetZDO() == null) return ch.GetHoverName();

            ZDO zdo = netView.GetZDO();
            bool isRu = EnemyLocalization.IsRussian();
            // The title stored for the current language is picked. Both were written together by
            // ImbueAsChampion.
            string customTitle = isRu ? zdo.GetString(ZdoChampRusTitle, "") : zdo.GetString(ZdoChampEngTitle, "");
            bool isWarden = zdo.GetBool(ZdoIsDungeonWarden, false);
            Heightmap.Biome biome = (Heightmap.Biome)zdo.GetInt(ZdoChampBiome, (int)Heightmap.Biome.BlackForest);

            // Color converts to Color32 bytes for the hex string. For example, Meadows (1, 0.82,
            // 0.25) becomes FFD140.
            Color32 accentCol = GetBiomeAccentColor(biome, isWarden);
            string accentHex = string.Format("#{0:X2}{1:X2}{2:X2}", accentCol.r, accentCol.g, accentCol.b);

            string tag = EnemyLocalization.Loc(isWarden ? "$ceo_dungeon_warden_tag" : "$ceo_champ_tag");
            string speciesName = Localization.instance != null ? Localization.instance.Localize(ch.m_name) : ch.m_name;

            // The first line is the tag in accent colour. The second is the custom title with the
            // species in brackets, or only the species name when no title is stored.
            if (!string.IsNullOrEmpty(customTitle))
                return string.Format("<size=82%><color={0}>☠ [{1}] ★★★</color></size>\n<color={0}><b>{2}</b></color> <size=88%>({3})</size>", accentHex, tag, customTitle, speciesName);
            return string.Format("<size=82%><color={0}>☠ [{1}] ★★★</color></size>\n<color={0}><b>{2}</b></color>", accentHex, tag, speciesName);
        }

        // =========================================================================
        // МЕТОДЫ РЕГИСТРАЦИИ RPC
        // =========================================================================
        public const string RPC_ReportKillToServer     = "CEO_RPC_ReportKill";
        /// <summary>
        /// RPC names must match on every peer, because registration and invocation look handlers up
        /// by these strings.
        /// </summary>
        public const string RPC_ClientSpawnAmbush      = "CEO_RPC_SpawnAmbush";
        public const string RPC_ConfirmAmbushResult   = "CEO_RPC_AmbushResult";
        public const string RPC_SyncRemainingKills     = "CEO_RPC_SyncRem";
        public const string RPC_RequestRemainingKills  = "CEO_RPC_ReqRem";

        /// <summary>
        /// Followed directly by the decimal count to form the persisted global key.
        /// </summary>
        private const string GlobalHuntKillsKeyPrefix   = "ceo_huntkills_";

        private static bool s_rpcRegistered = false;

        /// <summary>
        /// -1 means not yet loaded, for both the kill count and the threshold. Reads replace it
        /// lazily.
        /// </summary>
        private static int s_serverHuntKills = -1; // -1 = кеш не прогружен
        private static int s_serverTargetThreshold = -1;
        /// <summary>
        /// Last remaining-kills value pushed by the server. While it is -1, clients poll and show
        /// an estimate.
        /// </summary>
        private static int s_clientSyncedRemaining = -1;
        private static float s_nextClientSyncReqTime = 0f;

        // Дедупликация Simultaneous Kills:
        private static bool s_ambushPending = false;
        /// <summary>
        /// End time of the pending window. Kills reported before it are ignored, and
        /// ProcessSpeciesKillOnServer clears the flag once it passes.
        /// </summary>
        private static float s_ambushPendingUntil = 0f;
    }
}
