/*
 * Works out which dungeon interior a world position belongs to, decides whether that dungeon is
 * cursed, keeps its exit portals sealed while a warden champion lives, buffs the mobs inside, and
 * shows local fog, banners and sounds. TryResolveDungeonAt builds a DungeonAnchor whose id is
 * derived from a zone ("dg_z_x_y") and caches it. GetOrInitDungeonCurseState reads and writes the
 * curse state in the anchor's ZDO, using either a per-type quota built from world location
 * instances or a seeded hash roll. UpdateLocalPlayerDungeonTick drives the client loop on a timer,
 * and NotifyDungeonWardenSlain sets a global key and broadcasts an RPC that marks the dungeon
 * cleansed on each peer. RegisterRPCs must run before broadcasts can be received, and
 * ResetSessionFlag must run between sessions so no cached anchor, warden or quota carries over.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace PelmeTec
{
    public static class CursedDungeonSystem
    {
        /// <summary>
        /// Default read value for ZdoDungeonState: no curse decision has been stored in the ZDO
        /// yet.
        /// </summary>
        public const int StateUnrolled = -1;
        public const int StateNormal = 0;
        public const int StateCursedActive = 1;
        /// <summary>
        /// Cleansed ends a curse. Every path below returns it before the quota is consulted, and
        /// only ForceCurseNearestDungeonForTesting moves a dungeon back to active.
        /// </summary>
        public const int StateCursedCleansed = 2;

        /// <summary>
        /// The dungeon-level keys below are stored on the ZDO of the anchor's net view, as found by
        /// GetAnchorNetView, so every peer that loads that object sees the same curse data.
        /// </summary>
        public const string ZdoDungeonState = "CEO_CurseState";
        public const string ZdoDungeonRuleVersion = "CEO_CurseVer";
        public const string ZdoDungeonAdminForced = "CEO_AdminCurse";
        /// <summary>
        /// A stored state is trusted only when the stored rule version equals this value. Raising
        /// it makes owners re-derive every dungeon's state on the next lookup.
        /// </summary>
        public const int CurrentCurseRuleVersion = 3;
        /// <summary>
        /// Set to true after a warden is spawned or promoted, and reset to false by the force-curse
        /// command.
        /// </summary>
        public const string ZdoDungeonWardenSpawned = "CEO_WardenSpawned";
        public const string ZdoDungeonBiome = "CEO_DungBiome";

        /// <summary>
        /// The two mob keys mark a creature whose HP bonus has been applied and store its boosted
        /// max HP, so the bonus is applied once and can be restored later.
        /// </summary>
        public const string ZdoCursedMobApplied = "CEO_CursedMob";
        public const string ZdoCursedMobMaxHP = "CEO_CursedMobHP";
        /// <summary>
        /// Registered in RegisterRPCs and invoked with the cleansed dungeon id and the position of
        /// the event.
        /// </summary>
        public const string RPC_DungeonCleansed = "CEO_RPC_DungeonCleansed";

        /// <summary>
        /// Full key is this prefix plus the anchor UniqueId, for example "ceo_cleansed_dg_z_3_-7".
        /// A set key marks the dungeon cleansed for the whole world.
        /// </summary>
        private const string GlobalKeyCleansedPrefix = "ceo_cleansed_";

        /// <summary>
        /// Describes one resolved dungeon interior. Any of the component references may be null
        /// except InteriorRoot, and the whole struct is rebuilt on each resolve.
        /// </summary>
        public struct DungeonAnchor
        {
            public Location ParentLocation;
            public DungeonGenerator Generator;
            public Transform InteriorRoot;
            public Teleport InteriorExitPortal;
            /// <summary>
            /// Despite the name, TryResolveDungeonAt fills this with the interior exit portal
            /// position when one is found, and otherwise with the generator or root position. Every
            /// radius check in this class is centred here.
            /// </summary>
            public Vector3 EntranceInteriorPos;
            /// <summary>
            /// Zone-based id shared by the quota, the global cleansed key and the warden ZDO tag.
            /// All three must use the same format for them to line up.
            /// </summary>
            public string UniqueId;

            /// <summary>
            /// Needs only a root and an id, so a valid anchor can still lack a generator, a
            /// location or a portal.
            /// </summary>
            public bool IsValid =>
                InteriorRoot != null &&
                !string.IsNullOrEmpty(UniqueId);
        }

        /// <summary>
        /// One quota entry: the dungeon id, its seeded hash and the zone coordinates that break
        /// hash ties during sorting.
        /// </summary>
        private struct DungeonSortCandidate
        {
            public string UniqueId;
            public uint SortHash;
            public int ZoneX;
            public int ZoneY;
        }

        // Cached reflection for DungeonGenerator and Room fields
        private static readonly System.Reflection.FieldInfo s_dgNviewField = typeof(DungeonGenerator).GetField("m_nview", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        /// <summary>
        /// Holds null if the field is absent, and the loaded-room fallback in
        /// TryFindGuaranteedFloorInsideDungeon is then skipped.
        /// </summary>
        private static readonly System.Reflection.FieldInfo s_dgLoadedRoomsField = typeof(DungeonGenerator).GetField("m_loadedRooms", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static System.Reflection.FieldInfo s_roomEndCapField = typeof(Room).GetField("m_endCap", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static System.Reflection.FieldInfo s_roomEntranceField = typeof(Room).GetField("m_entrance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static System.Reflection.FieldInfo s_roomDividerField = typeof(Room).GetField("m_divider", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>
        /// Id of the dungeon whose entry banner has already been shown. It is cleared on death, on
        /// leaving the interior and by force-curse, which also restarts the exit-seal grace period
        /// in IsExitTeleportSealed.
        /// </summary>
        private static string s_currentAnnouncedDungeonId = string.Empty;
        private static Heightmap.Biome s_lastFogBiome = Heightmap.Biome.None;
        private static Heightmap.Biome s_cachedAnchorBiome = Heightmap.Biome.None;

        /// <summary>
        /// Instance ids of mobs already handled in the current dungeon, so non-lair scans skip
        /// them. The set is cleared whenever the resolved anchor id changes.
        /// </summary>
        private static readonly HashSet<int> s_processedDungeonMobIds = new HashSet<int>();
        /// <summary>
        /// Instance id to cursed-flag lookup used by IsCursedDungeonCreature. It is filled both
        /// there and when the HP bonus is applied.
        /// </summary>
        private static readonly Dictionary<int, bool> s_cursedMobFlagCache = new Dictionary<int, bool>();

        // Per-dungeon-type curse quota cache
        private static readonly HashSet<string> s_worldQuotaCursedIds = new HashSet<string>();
        /// <summary>
        /// Together with s_worldQuotaBuiltChance and s_worldQuotaSeed, this forms the cache key for
        /// the quota set. The value -1 forces a rebuild on the next call.
        /// </summary>
        private static int s_worldQuotaBuiltLocationCount = -1;
        private static float s_worldQuotaBuiltChance = -1f;

        /// <summary>
        /// Pins placed by the admin map reveal, kept so that the next call can remove them before
        /// placing new ones.
        /// </summary>
        private static readonly List<Minimap.PinData> s_adminRevealedPins = new List<Minimap.PinData>();

        /// <summary>
        /// These room-data reflection members are resolved lazily from the runtime type of the
        /// first loaded-room element.
        /// </summary>
        private static System.Reflection.FieldInfo s_rpdRoomDataField;
        private static System.Reflection.FieldInfo s_rpdPosField;
        private static System.Reflection.FieldInfo s_rpdRotField;
        private static System.Reflection.PropertyInfo s_roomDataRoomInPrefabProp;
        private static Texture2D s_softSmokeTex;
        private static Material s_softParticleMat;
        private static GameObject s_localCurseFogRoot;
        private static ParticleSystem s_localCurseFogPs;
        private static Light s_localCurseAmbientLight;
        /// <summary>
        /// Last fog on/off state that was applied. It lets SetLocalCurseFogActive skip its work
        /// when nothing has changed.
        /// </summary>
        private static bool s_lastFogActiveState;
        /// <summary>
        /// Counts down by frame time. The heavier dungeon checks run each time it reaches zero,
        /// which is about every 0.65 s.
        /// </summary>
        private static float s_checkTimer;
        /// <summary>
        /// Decremented by a fixed 0.65 per check tick rather than by real time. It gates warden and
        /// mob maintenance.
        /// </summary>
        private static float s_wardenCheckTimer;
        private static bool s_rpcRegistered;
        /// <summary>
        /// Last resolved anchor. It feeds the fast path in TryResolveDungeonAt and the lair and
        /// biome caches that are tied to its UniqueId.
        /// </summary>
        private static DungeonAnchor s_cachedAnchor;
        private static Character s_cachedLiveWarden;
        /// <summary>
        /// The three hover fields cache one portal's sealed result for 0.5 s, so hover checks do
        /// not resolve the dungeon every frame.
        /// </summary>
        private static int s_hoverCachedPortalId;
        private static float s_hoverCachedUntil;
        private static bool s_hoverCachedSealed;
        private static int s_worldQuotaSeed;
        private static System.Reflection.PropertyInfo s_softRefNameProp;
        private static System.Reflection.FieldInfo s_softRefNameField;
        /// <summary>
        /// Set once the soft-reference name members have been looked up, so reflection is not
        /// retried even when both lookups returned null.
        /// </summary>
        private static bool s_softRefMemberResolved;
        /// <summary>
        /// Time of the latest entry banner. Exits stay sealed for 4 s after it.
        /// </summary>
        private static float s_dungeonEntryTime;

        /// <summary>
        /// The flag prevents the handler from being registered twice on one session's router.
        /// ResetSessionFlag clears it so that the next session's router gets the handler.
        /// </summary>
        public static void RegisterRPCs(ZRoutedRpc routedRpc)
        {
            if (routedRpc == null || s_rpcRegistered) return;
            routedRpc.Register<string, Vector3>(RPC_DungeonCleansed, OnRPC_DungeonCleansed);
            s_rpcRegistered = true;
        }

        /// <summary>
        /// Clears every per-session cache and destroys the fog object. Without this call, a stale
        /// anchor, warden reference or quota set from the previous world would be reused, because
        /// all of them live in static fields.
        /// </summary>
        public static void ResetSessionFlag()
        {
            s_rpcRegistered = false;
            s_currentAnnouncedDungeonId = string.Empty;
            s_cachedAnchor = default;
            s_cachedAnchorBiome = Heightmap.Biome.None;
            s_cachedSingleLairComputed = false;
            s_cachedLiveWarden = null;
            s_processedDungeonMobIds.Clear();
            s_cursedMobFlagCache.Clear();
            s_hoverCachedPortalId = 0;
            s_hoverCachedUntil = 0f;
            s_lastFogActiveState = false;

            s_lastFogBiome = Heightmap.Biome.None;
            s_worldQuotaCursedIds.Clear();
            // A count of -1 never matches a real instance count, so the next quota request
            // rebuilds the set even if the seed and chance are unchanged.
            s_worldQuotaBuiltLocationCount = -1;
            s_worldQuotaBuiltChance = -1f;
            DestroyLocalCurseFog();
        }

        /// <summary>
        /// Only positions at y &gt;= 3000 count as interior. The method first tries the cached
        /// anchor, then gathers a generator, a location and an exit portal through a chain of
        /// fallbacks, builds a zone-based UniqueId and returns true whenever some interior root was
        /// found. When the resolved id differs from the cached one, it also resets the per-dungeon
        /// caches.
        /// </summary>
        public static bool TryResolveDungeonAt(Vector3 worldPos, out DungeonAnchor anchor)
        {
            anchor = default;
            if (worldPos.y < 3000f)
                return false;

            // Cache hit when the point lies within 65 m vertically and 120 m horizontally of the
            // cached portal position. For example, a point 100 m east and 50 m up gives dy 50 <=
            // 65 and 100^2 = 10000 <= 14400, so it hits. The 120 m radius is wider than the 115 m
            // used by IsPointInDungeon.
            if (s_cachedAnchor.IsValid)
            {
                float dx = worldPos.x - s_cachedAnchor.EntranceInteriorPos.x;
                float dz = worldPos.z - s_cachedAnchor.EntranceInteriorPos.z;
                float dy = Mathf.Abs(worldPos.y - s_cachedAnchor.EntranceInteriorPos.y);
                if (dy <= 65f && (dx * dx + dz * dz) <= (120f * 120f))
                {
                    anchor = s_cachedAnchor;
                    return true;
                }
            }

            // Scans every teleport in the scene, which is why the cache above matters. Only
            // interior teleports within 65 m vertically are considered.
            Teleport[] interiorTeleports = UnityEngine.Object.FindObjectsByType<Teleport>(FindObjectsSortMode.None);
            Teleport nearbyEntranceTeleport = null;
            // The nearest-distance threshold starts at 135^2, so only teleports within 135 m can
            // be chosen.
            float nearestTeleportDist = 135f * 135f;

            if (interiorTeleports != null)
            {
                for (int i = 0; i < interiorTeleports.Length; i++)
                {
                    Teleport tp = interiorTeleports[i];
                    if (tp == null || tp.transform.position.y < 3000f)
                        continue;
                    if (Mathf.Abs(tp.transform.position.y - worldPos.y) > 65f)
                        continue;

                    float d = (tp.transform.position - worldPos).sqrMagnitude;
                    if (d < nearestTeleportDist)
                    {
                        nearestTeleportDist = d;
                        nearbyEntranceTeleport = tp;
                    }
                }
            }

            Location foundLoc = null;
            DungeonGenerator foundGen = null;

            // Probes a 4 m sphere on all layers, triggers included. The first collider whose
            // parents hold an interior generator, or a location with an interior, supplies that
            // piece.
            Collider[] hits = Physics.OverlapSphere(worldPos, 4.0f, ~0, QueryTriggerInteraction.Collide);
            if (hits != null)
            {
                for (int k = 0; k < hits.Length; k++)
                {
                    Collider c = hits[k];
                    if (c == null)
                        continue;

                    if (foundGen == null)
                    {
                        var dg = c.GetComponentInParent<DungeonGenerator>();
                        if (dg != null && dg.transform.position.y >= 3000f)
                            foundGen = dg;
                    }

                    if (foundLoc == null)
                    {
                        var loc = c.GetComponentInParent<Location>();
                        if (loc != null && loc.m_hasInterior)
                            foundLoc = loc;
                    }
                }
            }

            // When nothing was touched, the location and generator are taken from the parents of
            // the nearest interior teleport.
            if (foundLoc == null && nearbyEntranceTeleport != null)
            {
                foundLoc = nearbyEntranceTeleport.GetComponentInParent<Location>();
            }

            if (foundGen == null && nearbyEntranceTeleport != null)
            {
                foundGen = nearbyEntranceTeleport.GetComponentInParent<DungeonGenerator>();
            }

            // Next, the location's own generator is used, but only if it sits at interior height.
            if (foundGen == null && foundLoc != null && foundLoc.m_generator != null && foundLoc.m_generator.transform.position.y >= 3000f)
            {
                foundGen = foundLoc.m_generator;
            }

            // Otherwise, the first interior-height generator among the location's children
            // (inactive ones included) is used.
            if (foundGen == null && foundLoc != null)
            {
                DungeonGenerator[] childGens = foundLoc.GetComponentsInChildren<DungeonGenerator>(true);
                if (childGens != null)
                {
                    for (int i = 0; i < childGens.Length; i++)
                    {
                        if (childGens[i] != null && childGens[i].transform.position.y >= 3000f)
                        {
                            foundGen = childGens[i];
                            break;
                        }
                    }
                }
            }

            if (foundLoc == null && foundGen != null)
            {
                foundLoc = foundGen.GetComponentInParent<Location>();
            }

            // Last resort: a scene-wide search. A generator in the same zone as the search centre
            // ends the loop at once, even if an earlier one was closer. Failing that, the nearest
            // generator within 70 m horizontally is kept.
            if (foundGen == null)
            {
                Vector3 searchCenter = foundLoc != null ? foundLoc.transform.position : worldPos;
                // Without ZoneSystem the zone stays at its default, and the same-zone test below
                // is skipped entirely, leaving only the distance rule.
                Vector2s zone = ZoneSystem.instance != null ? ZoneSystem.GetZone(searchCenter) : new Vector2s();

                DungeonGenerator[] allGens = UnityEngine.Object.FindObjectsByType<DungeonGenerator>(FindObjectsSortMode.None);
                float nearestGenDist = 70f * 70f;
                if (allGens != null)
                {
                    for (int i = 0; i < allGens.Length; i++)
                    {
                        var dg = allGens[i];
                        if (dg == null || dg.transform.position.y < 3000f) continue;

                        if (ZoneSystem.instance != null && ZoneSystem.GetZone(dg.transform.position) == zone)
                        {
                            foundGen = dg;
                            break;
                        }

                        float dx = dg.transform.position.x - searchCenter.x;
                        float dz = dg.transform.position.z - searchCenter.z;
                        float dist = dx * dx + dz * dz;
                        if (dist < nearestGenDist)
                        {
                            nearestGenDist = dist;
                            foundGen = dg;
                        }
                    }
                }
            }

            if (foundLoc == null && foundGen != null)
            {
                foundLoc = foundGen.GetComponentInParent<Location>();
                if (foundLoc == null)
                {
                    // If the generator has no Location parent, the location registered for that
                    // zone is used instead.
                    foundLoc = Location.GetZoneLocation(foundGen.transform.position);
                }
            }

            // Root priority: the generator transform, then the location's first child at interior
            // height, then the location itself, then the scene root of the nearby teleport. With
            // none of these, resolution fails.
            Transform interiorRootTransform = null;
            if (foundGen != null)
                interiorRootTransform = foundGen.transform;
            else if (foundLoc != null)
            {
                for (int i = 0; i < foundLoc.transform.childCount; i++)
                {
                    Transform child = foundLoc.transform.GetChild(i);
                    if (child != null && child.position.y >= 3000f)
                    {
                        interiorRootTransform = child;
                        break;
                    }
                }
                if (interiorRootTransform == null)
                    interiorRootTransform = foundLoc.transform;
            }
            else if (nearbyEntranceTeleport != null)
                interiorRootTransform = nearbyEntranceTeleport.transform.root;

            if (interiorRootTransform == null)
                return false;

            // The nearest teleport is only a default. The first interior-height teleport under the
            // location, or under the generator when there is no location, replaces it.
            Teleport exitPort = nearbyEntranceTeleport;
            if (foundLoc != null)
            {
                Teleport[] childTps = foundLoc.GetComponentsInChildren<Teleport>(true);
                if (childTps != null)
                {
                    for (int i = 0; i < childTps.Length; i++)
                    {
                        if (childTps[i] != null && childTps[i].transform.position.y >= 3000f)
                        {
                            exitPort = childTps[i];
                            break;
                        }
                    }
                }
            }
            else if (foundGen != null)
            {
                Teleport[] childTps = foundGen.GetComponentsInChildren<Teleport>(true);
                if (childTps != null)
                {
                    for (int i = 0; i < childTps.Length; i++)
                    {
                        if (childTps[i] != null && childTps[i].transform.position.y >= 3000f)
                        {
                            exitPort = childTps[i];
                            break;
                        }
                    }
                }
            }

            Vector3 entranceInteriorPos = foundGen != null ? foundGen.transform.position :
                                          (exitPort != null ? exitPort.transform.position : interiorRootTransform.position);

            // The portal position, when known, becomes EntranceInteriorPos, so the distance checks
            // are centred on the exit rather than on the generator.
            Vector3 portAnchorPos = exitPort != null ? exitPort.transform.position : entranceInteriorPos;

            anchor = new DungeonAnchor
            {
                ParentLocation = foundLoc,
                Generator = foundGen,
                InteriorRoot = interiorRootTransform,
                InteriorExitPortal = exitPort,
                EntranceInteriorPos = portAnchorPos,
                UniqueId = ""
            };

            // The id comes from the zone of the location's position when a location is known. This
            // matches the zone keys used to build the quota set and the map pins, so a resolved
            // dungeon finds its own quota entry.
            if (ZoneSystem.instance != null)
            {
                Vector3 zoneCenterPos = foundLoc != null ? foundLoc.transform.position : entranceInteriorPos;
                Vector2s wZone = ZoneSystem.GetZone(zoneCenterPos);
                anchor.UniqueId = $"dg_z_{wZone.x}_{wZone.y}";
            }
            else
            {
                // Coordinate-based id used when ZoneSystem is missing, for example (101.6, 5003.2,
                // -40.4) gives "dg_102_5003_-40". Such ids never appear in the quota set.
                anchor.UniqueId = $"dg_{Mathf.RoundToInt(entranceInteriorPos.x)}_{Mathf.RoundToInt(entranceInteriorPos.y)}_{Mathf.RoundToInt(entranceInteriorPos.z)}";
            }

            // A new id starts a new dungeon: the biome is re-guessed, and the lair flag, warden
            // reference and processed-mob set are dropped. The same id only refreshes the stored
            // components.
            if (!s_cachedAnchor.IsValid || s_cachedAnchor.UniqueId != anchor.UniqueId)
            {
                s_cachedAnchor = anchor;
                s_cachedAnchorBiome = GuessBiomeFromAnchor(anchor);
                s_cachedSingleLairComputed = false;
                s_cachedLiveWarden = null;
                s_processedDungeonMobIds.Clear();
            }
            else
            {
                s_cachedAnchor = anchor;
            }
            return true;
        }

        /// <summary>
        /// A cylinder test around EntranceInteriorPos: within 65 m vertically and 115 m
        /// horizontally. It does not look at geometry, so anything in that cylinder counts as
        /// inside.
        /// </summary>
        public static bool IsPointInDungeon(Vector3 point, DungeonAnchor anchor)
        {
            if (!anchor.IsValid || point.y < 3000f)
                return false;

            if (Mathf.Abs(point.y - anchor.EntranceInteriorPos.y) > 65f)
                return false;

            float dx = point.x - anchor.EntranceInteriorPos.x;
            float dz = point.z - anchor.EntranceInteriorPos.z;
            return dx * dx + dz * dz <= (115f * 115f);
        }

        public static DungeonGenerator FindOwningDungeonGeneratorForPoint(Vector3 pos)
        {
            if (TryResolveDungeonAt(pos, out DungeonAnchor anchor))
                return anchor.Generator;
            return null;
        }

        public static DungeonGenerator FindNearestDungeonGenerator(Vector3 pos, float maxDist = 95f)
        {
            return FindOwningDungeonGeneratorForPoint(pos);
        }

        /// <summary>
        /// Prefers the generator's own ZNetView, then its reflected m_nview field, then a ZNetView
        /// on the location or its parents. Returns null when none is valid, and callers then fall
        /// back to state that is computed rather than stored.
        /// </summary>
        public static ZNetView GetAnchorNetView(DungeonAnchor anchor)
        {
            if (anchor.Generator != null)
            {
                ZNetView nv = anchor.Generator.GetComponent<ZNetView>();
                if (nv == null && s_dgNviewField != null)
                    nv = s_dgNviewField.GetValue(anchor.Generator) as ZNetView;
                if (nv != null && nv.IsValid())
                    return nv;
            }
            if (anchor.ParentLocation != null)
            {
                ZNetView nv = anchor.ParentLocation.GetComponentInParent<ZNetView>();
                if (nv != null && nv.IsValid())
                    return nv;
            }
            return null;
        }

        public static bool IsDungeonCleansedGlobally(string dungeonId)
        {
            if (string.IsNullOrEmpty(dungeonId) || ZoneSystem.instance == null)
                return false;
            return ZoneSystem.instance.GetGlobalKey(GlobalKeyCleansedPrefix + dungeonId);
        }

        /// <summary>
        /// Joins the lowercase names of the generator, location and root, then tests substrings.
        /// Any name containing one of these tokens is excluded from cursing.
        /// </summary>
        private static bool IsExcludedTrollOrBearCaveAnchor(DungeonAnchor anchor)
        {
            string name = "";
            if (anchor.Generator != null) name += anchor.Generator.gameObject.name.ToLowerInvariant() + " ";
            if (anchor.ParentLocation != null) name += anchor.ParentLocation.gameObject.name.ToLowerInvariant() + " ";
            if (anchor.InteriorRoot != null) name += anchor.InteriorRoot.name.ToLowerInvariant();
            return name.Contains("trollcave") || name.Contains("bearcave") || name.Contains("bjorn") || name.Contains("forestcave");
        }

        /// <summary>
        /// Decides the curse state in a fixed order. With the feature disabled, the result is
        /// normal. Excluded caves are normal unless admin-forced, and their owner demotes a stale
        /// curse and removes its warden. A cleansed global key wins next. Admin-forced dungeons are
        /// active unless cleansed. A peer without location instances returns the stored ZDO state
        /// when it is current. Otherwise the quota decides, and only the ZDO owner writes the
        /// result.
        /// </summary>
        public static int GetOrInitDungeonCurseState(DungeonAnchor anchor)
        {
            if (!anchor.IsValid || !EnemyOverhaulConfig.EnableCursedDungeons.Value)
                return StateNormal;

            ZNetView nv = GetAnchorNetView(anchor);

            // Admin-forced is read first because it overrides both the cave exclusion and the
            // quota.
            bool isForced = nv != null && nv.IsValid() && nv.GetZDO() != null && nv.GetZDO().GetBool(ZdoDungeonAdminForced, false);

            if (!isForced && IsExcludedTrollOrBearCaveAnchor(anchor))
            {
                if (nv != null && nv.IsValid() && nv.IsOwner() && nv.GetZDO() != null)
                {
                    var zdo = nv.GetZDO();
                    // Only an active curse is demoted. Unrolled and cleansed values are left as
                    // they are.
                    if (zdo.GetInt(ZdoDungeonState, StateUnrolled) == StateCursedActive)
                    {
                        zdo.Set(ZdoDungeonState, StateNormal);
                        zdo.Set(ZdoDungeonRuleVersion, CurrentCurseRuleVersion);

                        if (ZNetScene.instance != null)
                        {
                            Character warden = FindLiveWardenInDungeon(anchor);
                            if (warden != null)
                            {
                                ZNetView wNet = warden.GetComponent<ZNetView>();
                                // The warden is destroyed only by the peer that owns it, but the
                                // cached reference is dropped on every peer.
                                if (wNet != null && wNet.IsValid() && wNet.IsOwner())
                                    ZNetScene.instance.Destroy(warden.gameObject);
                                s_cachedLiveWarden = null;
                            }
                        }
                    }
                }
                return StateNormal;
            }

            // The global key is checked before the ZDO, so a cleansed dungeon reports cleansed
            // even while its ZDO is unloaded or stale. The owner then writes cleansed back into
            // the ZDO.
            if (IsDungeonCleansedGlobally(anchor.UniqueId))
            {
                if (nv != null && nv.IsValid() && nv.IsOwner() && nv.GetZDO() != null && nv.GetZDO().GetInt(ZdoDungeonState, StateUnrolled) != StateCursedCleansed)
                {
                    nv.GetZDO().Set(ZdoDungeonState, StateCursedCleansed);
                    nv.GetZDO().Set(ZdoDungeonRuleVersion, CurrentCurseRuleVersion);
                }
                return StateCursedCleansed;
            }

            if (nv != null && nv.IsValid() && nv.GetZDO() != null)
            {
                var zdo = nv.GetZDO();

                if (isForced)
                {
                    // A forced dungeon with no stored state defaults to active.
                    int forcedState = zdo.GetInt(ZdoDungeonState, StateCursedActive);
                    return forcedState == StateCursedCleansed ? StateCursedCleansed : StateCursedActive;
                }

                int ruleVer = zdo.GetInt(ZdoDungeonRuleVersion, 0);
                int currentState = zdo.GetInt(ZdoDungeonState, StateUnrolled);

                // True on a peer that has world location instances and can therefore build the
                // quota. Other peers rely on the state already stored in the ZDO.
                bool isLiveWorld = ZoneSystem.instance != null && ZoneSystem.instance.m_locationInstances != null && ZoneSystem.instance.m_locationInstances.Count > 0;
                if (currentState != StateUnrolled && ruleVer == CurrentCurseRuleVersion && !isLiveWorld)
                {
                    return currentState;
                }

                bool isExactCursed = IsDungeonInExactTypeQuota(anchor.UniqueId);
                int expectedState = isExactCursed ? StateCursedActive : StateNormal;

                // A stored cleansed state overrides whatever the quota says.
                if (currentState == StateCursedCleansed) return StateCursedCleansed;

                // A stored state that differs from the quota, or carries an old rule version, is
                // rewritten by the owner together with the current version and the guessed biome.
                if (currentState != expectedState || ruleVer != CurrentCurseRuleVersion)
                {
                    if (nv.IsOwner())
                    {
                        zdo.Set(ZdoDungeonState, expectedState);
                        zdo.Set(ZdoDungeonRuleVersion, CurrentCurseRuleVersion);
                        zdo.Set(ZdoDungeonBiome, (int)GuessBiomeFromAnchor(anchor));

                        // When the quota no longer curses a dungeon that was active, its live
                        // warden is removed so that it stops sealing the exit.
                        if (expectedState == StateNormal && currentState == StateCursedActive && ZNetScene.instance != null)
                        {
                            Character warden = FindLiveWardenInDungeon(anchor);
                            if (warden != null)
                            {
                                ZNetView wNet = warden.GetComponent<ZNetView>();
                                if (wNet != null && wNet.IsValid() && wNet.IsOwner())
                                    ZNetScene.instance.Destroy(warden.gameObject);
                                s_cachedLiveWarden = null;
                            }
                        }
                    }
                }

                // With location instances, the quota result is returned even when this peer is not
                // the owner and could not write it. Otherwise, the stored state is returned unless
                // it is unset or has an old version.
                if (isLiveWorld)
                    return expectedState;
                else
                    return (currentState == StateUnrolled || ruleVer != CurrentCurseRuleVersion) ? expectedState : currentState;
            }

            // With no ZDO at all, nothing is stored and the result is recomputed on each call.
            return IsDungeonInExactTypeQuota(anchor.UniqueId) ? StateCursedActive : StateNormal;
        }

        /// <summary>
        /// Deterministic 32-bit hash of the world seed and the id. The seed is mixed with a
        /// constant, each character is XORed in and multiplied, and then shift-multiply rounds
        /// spread the bits. The unchecked block lets the multiplications wrap. The same seed and id
        /// give the same hash on every peer, and an empty id hashes the seed alone.
        /// </summary>
        private static uint ComputeUnsignedDungeonHash(int worldSeed, string uniqueId)
        {
            unchecked
            {
                uint hash = (uint)worldSeed ^ 0x9E3779B9u;
                if (!string.IsNullOrEmpty(uniqueId))
                {
                    for (int i = 0; i < uniqueId.Length; i++)
                    {
                        hash ^= uniqueId[i];
                        hash *= 16777619u;
                    }
                }
                // avalanche
                hash ^= hash >> 16;
                hash *= 0x85EBCA6Bu;
                hash ^= hash >> 13;
                hash *= 0xC2B2AE35u;
                hash ^= hash >> 16;
                return hash;
            }
        }

        /// <summary>
        /// Maps a location prefab name to a quota group. Hildir locations, troll caves, bear caves,
        /// "bjorn" and forest caves, and unknown names all return null, so they never enter the
        /// quota and never get a map pin. "sunkencrypt" does not start with "crypt", so the two
        /// groups stay apart.
        /// </summary>
        private static string GetCanonicalDungeonTypeGroup(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return null;
            string name = prefabName.ToLowerInvariant();

            if (name.StartsWith("hildir_")) return null;
            if (name.Contains("trollcave") || name.Contains("bearcave") || name.Contains("bjorn") || name.Contains("forestcave")) return null;

            if (name.StartsWith("crypt")) return "BurialChamber";
            if (name.StartsWith("sunkencrypt")) return "SunkenCrypt";
            if (name.StartsWith("mountaincave")) return "FrostCave";
            if (name.StartsWith("mistlands_dvergrtown")) return "InfestedMine";
            if (name.StartsWith("morgencave")) return "MorgenCave";
            if (name.StartsWith("charredtomb")) return "CharredTomb";

            return null;
        }

        /// <summary>
        /// Reads the soft reference's name through reflection: a "name" or "Name" property first,
        /// then an "m_name" field. The members are resolved once, from the first reference type
        /// seen. Any exception, or a null or empty value, yields "".
        /// </summary>
        private static string GetLocationSoftRefName(ZoneSystem.ZoneLocation loc)
        {
            if (loc == null || !loc.m_prefab.IsValid) return "";
            try
            {
                object softRef = loc.m_prefab;
                if (!s_softRefMemberResolved)
                {
                    Type t = softRef.GetType();
                    s_softRefNameProp = t.GetProperty("name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (s_softRefNameProp == null)
                        s_softRefNameProp = t.GetProperty("Name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    s_softRefNameField = t.GetField("m_name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    s_softRefMemberResolved = true;
                }
                if (s_softRefNameProp != null)
                {
                    string val = s_softRefNameProp.GetValue(softRef, null) as string;
                    if (!string.IsNullOrEmpty(val))
                        return val;
                }
                if (s_softRefNameField != null)
                {
                    string val = s_softRefNameField.GetValue(softRef) as string;
                    if (!string.IsNullOrEmpty(val))
                        return val;
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Rebuilds the set of cursed ids only when the location count, the chance or the seed has
        /// changed. Dungeons are grouped by type, each group is sorted by seeded hash, and the
        /// first quota entries are taken. For example, 23 crypts at chance 0.1 give RoundToInt(2.3)
        /// = 2 cursed crypts.
        /// </summary>
        private static void EnsureWorldPerTypeCurseQuotaBuilt()
        {
            if (ZoneSystem.instance == null || ZoneSystem.instance.m_locationInstances == null)
                return;

            var instances = ZoneSystem.instance.m_locationInstances;
            if (instances.Count == 0)
                return;

            float chance = Mathf.Clamp01(EnemyOverhaulConfig.CursedDungeonChance.Value);
            // Falls back to seed 1337 when WorldGenerator is missing. RollDeterministicCurseById
            // uses the same fallback, so both paths hash alike.
            int seed = WorldGenerator.instance != null ? WorldGenerator.instance.GetSeed() : 1337;

            if (s_worldQuotaBuiltLocationCount == instances.Count && Mathf.Abs(s_worldQuotaBuiltChance - chance) < 0.0001f && s_worldQuotaSeed == seed)
                return;

            // The set is cleared and the cache key recorded before the chance check, so a chance
            // of 0 leaves an empty set that is not rebuilt until the inputs change.
            s_worldQuotaCursedIds.Clear();
            s_worldQuotaBuiltLocationCount = instances.Count;
            s_worldQuotaBuiltChance = chance;
            s_worldQuotaSeed = seed;

            if (chance <= 0f)
                return;

            var byType = new Dictionary<string, List<DungeonSortCandidate>>(StringComparer.Ordinal);

            foreach (var kvp in instances)
            {
                var loc = kvp.Value;
                if (loc.m_location == null)
                    continue;

                string prefabName = loc.m_location.m_prefabName;
                if (string.IsNullOrEmpty(prefabName) && loc.m_location.m_prefab.IsValid)
                    prefabName = GetLocationSoftRefName(loc.m_location);

                string typeGroup = GetCanonicalDungeonTypeGroup(prefabName);
                if (typeGroup == null)
                    continue;

                // The id is built from the zone key of the location instance, the same format
                // TryResolveDungeonAt produces when it knows the location.
                Vector2s wZone = kvp.Key;
                string uniqueId = $"dg_z_{wZone.x}_{wZone.y}";

                if (!byType.TryGetValue(typeGroup, out var list))
                {
                    list = new List<DungeonSortCandidate>(64);
                    byType[typeGroup] = list;
                }

                list.Add(new DungeonSortCandidate
                {
                    UniqueId = uniqueId,
                    SortHash = ComputeUnsignedDungeonHash(seed, uniqueId),
                    ZoneX = wZone.x,
                    ZoneY = wZone.y
                });
            }

            foreach (var kvp in byType)
            {
                var list = kvp.Value;
                int total = list.Count;
                if (total == 0)
                    continue;

                // Sorting by hash, with zone coordinates breaking ties, gives the same order on
                // every run regardless of dictionary enumeration order.
                list.Sort((a, b) =>
                {
                    int cmp = a.SortHash.CompareTo(b.SortHash);
                    if (cmp != 0) return cmp;
                    cmp = a.ZoneX.CompareTo(b.ZoneX);
                    if (cmp != 0) return cmp;
                    return a.ZoneY.CompareTo(b.ZoneY);
                });

                int quota = chance >= 1.0f
                    ? total
                    : Mathf.RoundToInt(total * chance);

                // A group of five or more gets at least one cursed dungeon. For example, 6
                // dungeons at chance 0.05 give RoundToInt(0.3) = 0, raised to 1. Four dungeons at
                // 0.1 stay at 0.
                if (quota == 0 && chance > 0f && total >= 5)
                    quota = 1;

                quota = Mathf.Clamp(quota, 0, total);

                for (int i = 0; i < quota; i++)
                    s_worldQuotaCursedIds.Add(list[i].UniqueId);
            }
        }

        /// <summary>
        /// Chance &lt;= 0 means never cursed and chance &gt;= 1 means always cursed, for any id.
        /// Otherwise, peers with location instances use the quota set, and any id that is not in
        /// that zone-key form is uncursed there. Peers without instances fall back to the hash
        /// roll.
        /// </summary>
        public static bool IsDungeonInExactTypeQuota(string uniqueId)
        {
            if (string.IsNullOrEmpty(uniqueId))
                return false;

            float chance = Mathf.Clamp01(EnemyOverhaulConfig.CursedDungeonChance.Value);

            if (chance <= 0f) return false;
            if (chance >= 1.0f) return true;

            if (ZoneSystem.instance != null && ZoneSystem.instance.m_locationInstances != null && ZoneSystem.instance.m_locationInstances.Count > 0)
            {
                EnsureWorldPerTypeCurseQuotaBuilt();
                return s_worldQuotaCursedIds.Contains(uniqueId);
            }

            return RollDeterministicCurseById(uniqueId);
        }

        /// <summary>
        /// Normalises the seeded hash to the range [0, 1] and curses the dungeon when the value is
        /// below the chance. At chance 0.1, hashes below about 429,496,730 are cursed. The result
        /// depends only on the seed and the id.
        /// </summary>
        public static bool RollDeterministicCurseById(string uniqueId)
        {
            float chance = Mathf.Clamp01(EnemyOverhaulConfig.CursedDungeonChance.Value);
            if (chance <= 0f) return false;
            if (chance >= 1.0f) return true;

            int worldSeed = WorldGenerator.instance != null ? WorldGenerator.instance.GetSeed() : 1337;
            uint combinedHash = ComputeUnsignedDungeonHash(worldSeed, uniqueId);
            double normalized = combinedHash / 4294967295.0;
            return normalized < chance;
        }

        /// <summary>
        /// The lair result cache is tied to the current cached anchor's UniqueId.
        /// TryResolveDungeonAt and the leave-dungeon path clear the computed flag.
        /// </summary>
        private static bool s_cachedIsSingleLair;
        private static bool s_cachedSingleLairComputed;

        /// <summary>
        /// The result is stored only when the queried anchor is the cached one. Lookups for any
        /// other anchor are recomputed each time.
        /// </summary>
        public static bool IsSingleBossLairDungeon(DungeonAnchor anchor)
        {
            if (s_cachedAnchor.IsValid && s_cachedAnchor.UniqueId == anchor.UniqueId && s_cachedSingleLairComputed)
                return s_cachedIsSingleLair;

            bool result = ComputeIsSingleBossLairDungeon(anchor);

            if (s_cachedAnchor.IsValid && s_cachedAnchor.UniqueId == anchor.UniqueId)
            {
                s_cachedIsSingleLair = result;
                s_cachedSingleLairComputed = true;
            }
            return result;
        }

        /// <summary>
        /// Treated as a single-boss lair: any name containing "trollcave", or a location name
        /// containing "morgencave". A generator with at least two rooms is not a lair. Without a
        /// generator, exactly one creature spawner under the container makes it a lair. Everything
        /// else is not a lair.
        /// </summary>
        private static bool ComputeIsSingleBossLairDungeon(DungeonAnchor anchor)
        {
            string name = anchor.Generator != null ? anchor.Generator.gameObject.name.ToLowerInvariant() : "";
            string locName = anchor.ParentLocation != null ? anchor.ParentLocation.gameObject.name.ToLowerInvariant() : "";
            string rootName = anchor.InteriorRoot != null ? anchor.InteriorRoot.name.ToLowerInvariant() : "";

            if (name.Contains("trollcave") || locName.Contains("trollcave") || rootName.Contains("trollcave") ||
                locName.Contains("morgencave"))
            {
                return true;
            }

            if (anchor.Generator != null)
            {
                Room[] rooms = anchor.Generator.GetComponentsInChildren<Room>(true);
                if (rooms != null && rooms.Length >= 2)
                {
                    return false;
                }
            }

            Transform container = anchor.ParentLocation != null ? anchor.ParentLocation.transform : anchor.InteriorRoot;
            // The spawner count is only consulted when there is no generator. A generator with
            // zero or one room falls through to false.
            if (container != null && anchor.Generator == null)
            {
                CreatureSpawner[] spawners = container.GetComponentsInChildren<CreatureSpawner>(true);
                int count = spawners != null ? spawners.Length : 0;
                if (count == 1) return true;
            }

            return false;
        }

        /// <summary>
        /// Reuses the cached warden while it is alive, inside the cylinder and still tagged with
        /// this dungeon id. Otherwise it returns the first live non-player at interior height whose
        /// ZDO marks it as this dungeon's warden, and caches it.
        /// </summary>
        public static Character FindLiveWardenInDungeon(DungeonAnchor anchor)
        {
            if (!anchor.IsValid) return null;

            if (s_cachedLiveWarden != null && !s_cachedLiveWarden.IsDead() && IsPointInDungeon(s_cachedLiveWarden.transform.position, anchor))
            {
                ZNetView nv = s_cachedLiveWarden.GetComponent<ZNetView>();
                if (nv != null && nv.IsValid() && nv.GetZDO() != null && nv.GetZDO().GetString("CEO_WardenDungId", "") == anchor.UniqueId)
                    return s_cachedLiveWarden;
            }

            List<Character> allChars = Character.GetAllCharacters();
            if (allChars == null) return null;
            for (int i = 0; i < allChars.Count; i++)
            {
                Character c = allChars[i];
                if (c == null || c.IsPlayer() || c.IsDead() || c.transform.position.y < 3000f)
                    continue;

                ZNetView nv = c.GetComponent<ZNetView>();
                if (nv == null || !nv.IsValid() || nv.GetZDO() == null) continue;
                var zdo = nv.GetZDO();

                if (!zdo.GetBool("CEO_IsWarden", false) || zdo.GetString("CEO_WardenDungId", "") != anchor.UniqueId)
                    continue;

                // A warden that has wandered out of the cylinder is moved back by its owner to a
                // floor point found inside. A non-owner, or an owner that cannot find a floor
                // point, skips that character.
                if (!IsPointInDungeon(c.transform.position, anchor))
                {
                    if (!nv.IsOwner() || !TryFindGuaranteedFloorInsideDungeon(anchor, out Vector3 homePos, out _))
                        continue;

                    // Zeroing the velocity stops leftover momentum. The position is written to
                    // both the transform and the ZDO so that other peers see the move, and the
                    // stored warden anchor is updated to match.
                    var rb = c.GetComponent<Rigidbody>();
                    if (rb != null) rb.linearVelocity = Vector3.zero;
                    c.transform.position = homePos;
                    zdo.SetPosition(homePos);
                    zdo.Set("CEO_WardenAnchor", homePos);
                }
                s_cachedLiveWarden = c;
                return c;
            }
            return null;
        }

        /// <summary>
        /// Returns true when this exit portal must be blocked. With allowSpawnFallback false, used
        /// for hover checks, only the curse state counts, cached per portal for 0.5 s. Otherwise
        /// the portal is sealed while a warden lives, during the first 4 s after the entry banner
        /// or before the banner for this dungeon, and while the generator has no rooms. After that
        /// the method tries to spawn a warden and seals only if one now exists.
        /// </summary>
        public static bool IsExitTeleportSealed(Teleport tp, bool allowSpawnFallback = true)
        {
            if (tp == null || !EnemyOverhaulConfig.EnableCursedDungeons.Value)
                return false;

            if (tp.transform.position.y < 3000f)
                return false;

            if (tp.m_targetPoint != null && tp.m_targetPoint.transform.position.y > 3000f)
                return false; // Interior entrance portal – always open!

            if (!allowSpawnFallback)
            {
                int portalId = tp.GetInstanceID();
                if (portalId == s_hoverCachedPortalId && Time.time < s_hoverCachedUntil)
                    return s_hoverCachedSealed;

                // The hover path never spawns or looks for a warden, so it reports sealed for any
                // active curse.
                bool cursed = TryResolveDungeonAt(tp.transform.position, out DungeonAnchor hAnchor) && GetOrInitDungeonCurseState(hAnchor) == StateCursedActive;
                s_hoverCachedPortalId = portalId;
                s_hoverCachedUntil = Time.time + 0.5f;
                s_hoverCachedSealed = cursed;
                return cursed;
            }

            if (!TryResolveDungeonAt(tp.transform.position, out DungeonAnchor anchor))
                return false;

            int state = GetOrInitDungeonCurseState(anchor);
            if (state != StateCursedActive)
                return false;

            Character currentWarden = FindLiveWardenInDungeon(anchor);
            if (currentWarden != null)
                return true;

            // Keeps the exit sealed until this dungeon's banner has been shown and 4 s have
            // passed, giving the tick loop time to spawn the warden before the exit opens.
            if (s_currentAnnouncedDungeonId != anchor.UniqueId || (Time.time - s_dungeonEntryTime) < 4.0f)
                return true;

            if (anchor.Generator != null)
            {
                Room[] rooms = anchor.Generator.GetComponentsInChildren<Room>(true);
                if (rooms == null || rooms.Length == 0)
                    return true;
            }

            // Passing true lets the spawn go ahead without the room check that the tick-driven
            // call applies.
            EnsureWardenAndBuffedMobsInDungeon(anchor, true);

            currentWarden = FindLiveWardenInDungeon(anchor);
            return currentWarden != null;
        }

        /// <summary>
        /// Runs each frame for the local player. The fog follows the player every frame, and
        /// leaving the interior clears the per-dungeon caches. The heavier work runs about every
        /// 0.65 s: resolve, curse state, a one-time banner and sound per dungeon id, fog, and
        /// warden upkeep.
        /// </summary>
        public static void UpdateLocalPlayerDungeonTick(Player localPlayer, float dt)
        {
            if (localPlayer == null || localPlayer.IsDead())
            {
                // Clearing the announced id on death makes a later return show the banner and
                // restart the exit grace period.
                if (localPlayer != null && localPlayer.IsDead())
                    s_currentAnnouncedDungeonId = string.Empty;
                SetLocalCurseFogActive(false, Heightmap.Biome.BlackForest);
                return;
            }

            if (s_localCurseFogRoot != null && s_localCurseFogRoot.activeSelf)
            {
                // Moved before the timer check so the fog tracks the player smoothly rather than
                // in 0.65 s steps.
                s_localCurseFogRoot.transform.position = localPlayer.transform.position + Vector3.up * 1.1f;
            }

            if (localPlayer.transform.position.y < 3000f)
            {
                // The caches are cleared once on leaving. Later frames outside find them empty and
                // only keep the fog off.
                if (!string.IsNullOrEmpty(s_currentAnnouncedDungeonId) || s_cachedAnchor.IsValid)
                {
                    s_currentAnnouncedDungeonId = string.Empty;
                    s_cachedAnchor = default;
                    s_cachedSingleLairComputed = false;
                    s_cachedLiveWarden = null;
                    s_processedDungeonMobIds.Clear();
                    s_hoverCachedUntil = 0f;
                }
                SetLocalCurseFogActive(false, Heightmap.Biome.BlackForest);
                return;
            }

            s_checkTimer -= dt;
            if (s_checkTimer > 0f)
                return;

            s_checkTimer = 0.65f;

            if (!EnemyOverhaulConfig.EnableCursedDungeons.Value)
            {
                SetLocalCurseFogActive(false, Heightmap.Biome.BlackForest);
                return;
            }

            if (!TryResolveDungeonAt(localPlayer.transform.position, out DungeonAnchor anchor))
            {
                SetLocalCurseFogActive(false, Heightmap.Biome.BlackForest);
                return;
            }

            int curState = GetOrInitDungeonCurseState(anchor);
            if (curState != StateCursedActive)
            {
                SetLocalCurseFogActive(false, Heightmap.Biome.BlackForest);
                return;
            }

            // Uses the biome cached for this anchor when available, so GuessBiomeFromAnchor is not
            // repeated every tick.
            Heightmap.Biome dungeonBiome = s_cachedAnchor.IsValid && s_cachedAnchor.UniqueId == anchor.UniqueId && s_cachedAnchorBiome != Heightmap.Biome.None
                ? s_cachedAnchorBiome
                : GuessBiomeFromAnchor(anchor);

            if (s_currentAnnouncedDungeonId != anchor.UniqueId)
            {
                s_currentAnnouncedDungeonId = anchor.UniqueId;
                s_dungeonEntryTime = Time.time;
                if (MessageHud.instance != null)
                    MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, EnemyLocalization.Loc("$ceo_cursed_enter_banner"), 0, null, false, true);
                
                PlayOminousCurseAudio(localPlayer.transform.position, false);
                // The first warden upkeep runs on the second check tick after entry: 1.3 - 0.65 =
                // 0.65 > 0, then 0.65 - 0.65 = 0 <= 0, which is about 0.65 s later.
                s_wardenCheckTimer = 1.3f;
            }

            SetLocalCurseFogActive(EnemyOverhaulConfig.CursedDungeonEnableFog.Value, dungeonBiome);

            s_wardenCheckTimer -= 0.65f;
            if (s_wardenCheckTimer <= 0f)
            {
                // With a reset value of 3.0 and steps of 0.65, the value goes 2.35, 1.7, 1.05,
                // 0.4, -0.25, so upkeep repeats on every fifth check tick, about every 3.25 s.
                s_wardenCheckTimer = 3.0f;
                EnsureWardenAndBuffedMobsInDungeon(anchor, false);
            }
        }

        /// <summary>
        /// Owners first remove troll wardens from mountain dungeons. Each non-champion mob inside
        /// is then handled. In lair dungeons one mob is kept as a warden candidate and the other
        /// owned mobs are removed. Elsewhere each mob gets its HP bonus once. Lair spawners are
        /// disabled afterwards, and if no warden exists, the candidate is promoted or a new warden
        /// is spawned.
        /// </summary>
        private static void EnsureWardenAndBuffedMobsInDungeon(DungeonAnchor anchor, bool forceImmediateNearPlayerIfEmpty)
        {
            if (!anchor.IsValid) return;

            Heightmap.Biome biome = s_cachedAnchor.IsValid && s_cachedAnchor.UniqueId == anchor.UniqueId && s_cachedAnchorBiome != Heightmap.Biome.None
                ? s_cachedAnchorBiome
                : GuessBiomeFromAnchor(anchor);

            bool isSingleLairDungeon = IsSingleBossLairDungeon(anchor);
            List<Character> allChars = Character.GetAllCharacters();

            Character currentWarden = FindLiveWardenInDungeon(anchor);

            if (currentWarden != null && biome == Heightmap.Biome.Mountain)
            {
                string prefab = Utils.GetPrefabName(currentWarden.gameObject);
                if (!string.IsNullOrEmpty(prefab) && prefab.StartsWith("Troll", StringComparison.OrdinalIgnoreCase))
                {
                    ZNetView wNet = currentWarden.GetComponent<ZNetView>();
                    if (wNet != null && wNet.IsValid() && wNet.IsOwner() && ZNetScene.instance != null)
                    {
                        ZNetScene.instance.Destroy(currentWarden.gameObject);
                        currentWarden = null;
                        s_cachedLiveWarden = null;
                    }
                }
            }

            Character soleMonsterCandidate = null;
            if (allChars != null)
            {
                for (int i = allChars.Count - 1; i >= 0; i--)
                {
                    Character character = allChars[i];
                    if (character == null || character.IsPlayer() || character.IsDead() || character.IsTamed() || character.transform.position.y < 3000f)
                        continue;

                    int curId = character.GetInstanceID();
                    // Lair dungeons bypass the processed-mob skip, so every mob is rechecked on
                    // each pass and new arrivals are culled.
                    if (!isSingleLairDungeon && s_processedDungeonMobIds.Contains(curId))
                        continue;

                    if (!IsPointInDungeon(character.transform.position, anchor))
                        continue;

                    ZNetView nv = character.GetComponent<ZNetView>();
                    if (nv == null || !nv.IsValid() || nv.GetZDO() == null) continue;

                    var zdo = nv.GetZDO();
                    // Champions are left untouched and marked processed so later non-lair scans
                    // skip them.
                    if (zdo.GetBool("CEO_IsChamp", false))
                    {
                        s_processedDungeonMobIds.Add(curId);
                        continue;
                    }

                    if (isSingleLairDungeon)
                    {
                        string prefabName = Utils.GetPrefabName(character.gameObject);
                        // The candidate must be owned locally so that the champion changes made by
                        // promotion stick, and it must not be a troll or bear prefab. At most one
                        // candidate is taken per pass.
                        if (currentWarden == null && soleMonsterCandidate == null && nv.IsOwner() && !IsTrollOrBearCreaturePrefab(prefabName))
                        {
                            soleMonsterCandidate = character;
                        }
                        else if (nv.IsOwner() && !zdo.GetBool("CEO_ChampMinion", false))
                        {
                            if (ZNetScene.instance != null) ZNetScene.instance.Destroy(character.gameObject);
                            else UnityEngine.Object.Destroy(character.gameObject);
                        }
                        continue;
                    }

                    if (!zdo.GetBool(ZdoCursedMobApplied, false) && nv.IsOwner())
                    {
                        // Negative config values are clamped to 0. For example, a bonus of 0.5 on
                        // 200 max HP gives Round(300) = 300, and health is refilled to that value.
                        // The ZDO stores both the applied flag and the new maximum.
                        float bonusPct = Mathf.Max(0f, EnemyOverhaulConfig.CursedDungeonMobHPBonus.Value);
                        float newMax = Mathf.Round(character.GetMaxHealth() * (1.0f + bonusPct));
                        character.SetMaxHealth(newMax);
                        character.SetHealth(newMax);
                        zdo.Set(ZdoCursedMobApplied, true);
                        zdo.Set(ZdoCursedMobMaxHP, newMax);
                        s_cursedMobFlagCache[curId] = true;
                        s_processedDungeonMobIds.Add(curId);
                    }
                    else if (zdo.GetBool(ZdoCursedMobApplied, false))
                    {
                        if (nv.IsOwner())
                        {
                            float savedMax = zdo.GetFloat(ZdoCursedMobMaxHP, 0f);
                            if (savedMax > 1.0f && Mathf.Abs(character.GetMaxHealth() - savedMax) > 1.0f)
                                character.SetMaxHealth(savedMax);
                        }
                        s_cursedMobFlagCache[curId] = true;
                        s_processedDungeonMobIds.Add(curId);
                    }
                }
            }

            // Every creature spawner in a lair dungeon is disabled with a zero respawn time, so no
            // new mobs appear next to the warden.
            if (isSingleLairDungeon)
            {
                Transform container = anchor.ParentLocation != null ? anchor.ParentLocation.transform : anchor.InteriorRoot;
                if (container != null)
                {
                    CreatureSpawner[] spawners = container.GetComponentsInChildren<CreatureSpawner>(true);
                    if (spawners != null)
                    {
                        for (int i = 0; i < spawners.Length; i++)
                        {
                            if (spawners[i] != null)
                            {
                                spawners[i].m_respawnTimeMinuts = 0f;
                                spawners[i].enabled = false;
                            }
                        }
                    }
                }
            }

            if (currentWarden != null)
                return;

            // Promotion turns the existing mob into the warden, tagged with this dungeon id,
            // instead of spawning a new one.
            if (isSingleLairDungeon && soleMonsterCandidate != null)
            {
                ChampionSystem.ImbueAsChampion(soleMonsterCandidate.gameObject, biome, true, anchor.UniqueId);
                MonsterAI ai = soleMonsterCandidate.GetComponent<MonsterAI>();
                if (ai != null) ai.SetPatrolPoint();

                ZNetView anchorNet = GetAnchorNetView(anchor);
                if (anchorNet != null && anchorNet.IsValid() && anchorNet.IsOwner() && anchorNet.GetZDO() != null)
                {
                    anchorNet.GetZDO().Set(ZdoDungeonWardenSpawned, true);
                }

                if (PelmeTecPlugin.ModLogger != null)
                    PelmeTecPlugin.ModLogger.LogInfo($"[EnemyOverhaul] Promoted lone cave monster ({soleMonsterCandidate.name}) into sole Cursed Dungeon Warden for {anchor.UniqueId}!");
                return;
            }

            // The tick-driven call waits until the generator has rooms, because the floor search
            // relies on them. The forced call goes ahead anyway.
            if (!forceImmediateNearPlayerIfEmpty && anchor.Generator != null)
            {
                Room[] rooms = anchor.Generator.GetComponentsInChildren<Room>(true);
                if (rooms == null || rooms.Length == 0)
                    return;
            }

            ZNetView netView = GetAnchorNetView(anchor);
            // Spawning is allowed when there is no valid anchor net view, when this peer owns it,
            // or on the server. This keeps two peers from both spawning for one owned dungeon.
            bool canSpawnHere = netView == null || !netView.IsValid() || netView.IsOwner() || (ZNet.instance != null && ZNet.instance.IsServer());
            if (!canSpawnHere) return;

            if (SpawnDungeonWardenInside(anchor, biome) && netView != null && netView.IsValid() && netView.IsOwner() && netView.GetZDO() != null)
            {
                netView.GetZDO().Set(ZdoDungeonWardenSpawned, true);
            }
        }

        /// <summary>
        /// A collider counts as dungeon geometry when it lies under the generator, the location or
        /// the interior root.
        /// </summary>
        private static bool IsColliderPartOfDungeon(Collider col, DungeonAnchor anchor)
        {
            if (col == null) return false;
            Transform t = col.transform;
            if (anchor.Generator != null && t.IsChildOf(anchor.Generator.transform)) return true;
            if (anchor.ParentLocation != null && t.IsChildOf(anchor.ParentLocation.transform)) return true;
            if (anchor.InteriorRoot != null && t.IsChildOf(anchor.InteriorRoot)) return true;
            return false;
        }

        /// <summary>
        /// Casts 4.5 m down from 1.15 m above the candidate and keeps the nearest upward-facing
        /// dungeon surface that is not a character (normal.y &gt;= 0.45, slopes up to about 63
        /// degrees). It then casts 24 m up from 0.4 m above that floor for dungeon geometry,
        /// ignoring characters, containers and pickables. It fails unless a ceiling exists at least
        /// 1.35 m up the ray. On success it returns the floor point raised by 0.15 m.
        /// </summary>
        private static bool IsValidInteriorRoomFloor(Vector3 candidate, DungeonAnchor anchor, out Vector3 floorHitPoint)
        {
            floorHitPoint = Vector3.zero;
            RaycastHit[] downHits = Physics.RaycastAll(candidate + Vector3.up * 1.15f, Vector3.down, 4.5f, ~0, QueryTriggerInteraction.Ignore);
            if (downHits == null || downHits.Length == 0)
                return false;

            bool foundFloor = false;
            RaycastHit nearestFloorHit = default;
            float nearestFloorDist = float.MaxValue;

            for (int i = 0; i < downHits.Length; i++)
            {
                RaycastHit h = downHits[i];
                if (h.collider == null) continue;
                if (h.collider.GetComponentInParent<Character>() != null) continue;
                if (h.normal.y < 0.45f) continue;

                if (!IsColliderPartOfDungeon(h.collider, anchor)) continue;

                if (h.distance < nearestFloorDist)
                {
                    nearestFloorDist = h.distance;
                    nearestFloorHit = h;
                    foundFloor = true;
                }
            }

            if (!foundFloor)
                return false;

            RaycastHit[] upHits = Physics.RaycastAll(nearestFloorHit.point + Vector3.up * 0.4f, Vector3.up, 24.0f, ~0, QueryTriggerInteraction.Ignore);
            bool hasInteriorCeiling = false;
            float nearestCeilingDist = float.MaxValue;

            if (upHits != null)
            {
                for (int i = 0; i < upHits.Length; i++)
                {
                    RaycastHit h = upHits[i];
                    if (h.collider == null) continue;
                    if (h.collider.GetComponentInParent<Character>() != null) continue;
                    if (h.collider.GetComponentInParent<Container>() != null) continue;
                    if (h.collider.GetComponentInParent<Pickable>() != null) continue;

                    if (!IsColliderPartOfDungeon(h.collider, anchor)) continue;

                    if (h.distance < nearestCeilingDist)
                    {
                        nearestCeilingDist = h.distance;
                        hasInteriorCeiling = true;
                    }
                }
            }

            if (!hasInteriorCeiling || nearestCeilingDist < 1.35f)
                return false;

            floorHitPoint = nearestFloorHit.point + Vector3.up * 0.15f;
            return true;
        }

        /// <summary>
        /// Looks for the valid floor point farthest from EntranceInteriorPos but at least 12 m away
        /// (2.5 m in lairs). Each source is tried only if the previous ones found nothing: active
        /// rooms, interior spawners, reflected loaded-room data, containers, and finally a spot
        /// ahead of the local player. Vector3.zero serves as the not-found marker.
        /// </summary>
        public static bool TryFindGuaranteedFloorInsideDungeon(DungeonAnchor anchor, out Vector3 deepestPos, out string chosenPrefabName)
        {
            deepestPos = Vector3.zero;
            chosenPrefabName = null;
            if (!anchor.IsValid) return false;

            Vector3 center = anchor.EntranceInteriorPos;
            bool isSingleLair = IsSingleBossLairDungeon(anchor);

            float minDistSq = isSingleLair ? (2.5f * 2.5f) : (12.0f * 12.0f);

            float bestDistSq = -1f;

            if (anchor.Generator != null)
            {
                Room[] rooms = anchor.Generator.GetComponentsInChildren<Room>(true);
                if (rooms != null && rooms.Length > 0)
                {
                    for (int i = 0; i < rooms.Length; i++)
                    {
                        Room r = rooms[i];
                        // Entrance, end-cap and divider rooms and inactive rooms are skipped, so
                        // wardens land in ordinary rooms.
                        if (r == null || r.m_entrance || r.m_endCap || r.m_divider || !r.gameObject.activeInHierarchy)
                            continue;

                        float candDist = (r.transform.position - center).sqrMagnitude;
                        if (candDist < minDistSq)
                            continue;

                        // The room centre and points 2 m along each horizontal axis are tried in
                        // turn. Only the first offset with a valid floor counts for each room.
                        Vector3[] nudges = new[]
                        {
                            Vector3.zero,
                            r.transform.forward * 2.0f,
                            -r.transform.forward * 2.0f,
                            r.transform.right * 2.0f,
                            -r.transform.right * 2.0f
                        };

                        for (int k = 0; k < nudges.Length; k++)
                        {
                            if (IsValidInteriorRoomFloor(r.transform.position + nudges[k], anchor, out Vector3 hitFloor))
                            {
                                float dSq = (hitFloor - center).sqrMagnitude;
                                if (dSq >= minDistSq && dSq > bestDistSq)
                                {
                                    bestDistSq = dSq;
                                    deepestPos = hitFloor;
                                }
                                break;
                            }
                        }
                    }
                }
            }

            if (deepestPos == Vector3.zero)
            {
                // The spawner scan covers the whole scene but keeps only interior spawners within
                // 115 m. IsValidInteriorRoomFloor further requires the surface to belong to this
                // anchor.
                CreatureSpawner[] spawners = UnityEngine.Object.FindObjectsByType<CreatureSpawner>(FindObjectsSortMode.None);
                if (spawners != null)
                {
                    for (int i = 0; i < spawners.Length; i++)
                    {
                        CreatureSpawner sp = spawners[i];
                        if (sp == null || sp.transform.position.y < 3000f || !sp.gameObject.activeInHierarchy)
                            continue;

                        float candDist = (sp.transform.position - center).sqrMagnitude;
                        if (candDist < minDistSq || candDist > (115.0f * 115.0f))
                            continue;

                        if (IsValidInteriorRoomFloor(sp.transform.position, anchor, out Vector3 hitFloor))
                        {
                            float dSq = (hitFloor - center).sqrMagnitude;
                            if (dSq >= minDistSq && dSq > bestDistSq)
                            {
                                bestDistSq = dSq;
                                deepestPos = hitFloor;
                                // When a spawner supplies the floor, its creature prefab name is
                                // returned as well. The warden picker may reuse it.
                                if (sp.m_creaturePrefab != null)
                                    chosenPrefabName = sp.m_creaturePrefab.name;
                            }
                        }
                    }
                }
            }

            if (deepestPos == Vector3.zero && anchor.Generator != null && s_dgLoadedRoomsField != null)
            {
                var loadedArray = s_dgLoadedRoomsField.GetValue(anchor.Generator) as System.Array;
                if (loadedArray != null && loadedArray.Length > 0)
                {
                    for (int i = 0; i < loadedArray.Length; i++)
                    {
                        var roomData = loadedArray.GetValue(i);
                        if (roomData == null) continue;

                        // Field lookups are done once, from the first element's runtime type. If
                        // the position field cannot be found, the whole fallback stops.
                        if (s_rpdPosField == null)
                        {
                            Type t = roomData.GetType();
                            s_rpdRoomDataField = t.GetField("m_roomData", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                            s_rpdPosField = t.GetField("m_position", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                            s_rpdRotField = t.GetField("m_rotation", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        }
                        if (s_rpdPosField == null) break;

                        if (s_rpdRoomDataField != null)
                        {
                            var actualRoomData = s_rpdRoomDataField.GetValue(roomData);
                            if (actualRoomData != null)
                            {
                                if (s_roomDataRoomInPrefabProp == null)
                                {
                                    s_roomDataRoomInPrefabProp = actualRoomData.GetType().GetProperty("RoomInPrefab", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                                }

                                if (s_roomDataRoomInPrefabProp != null)
                                {
                                    Room prefabRoom = s_roomDataRoomInPrefabProp.GetValue(actualRoomData, null) as Room;
                                    // Structural rooms are skipped here too, judged from the
                                    // prefab room that the room data points to.
                                    if (prefabRoom != null && (prefabRoom.m_endCap || prefabRoom.m_divider || prefabRoom.m_entrance))
                                        continue;
                                }
                            }
                        }

                        Vector3 pos = (Vector3)s_rpdPosField.GetValue(roomData);
                        float dSq = (pos - center).sqrMagnitude;

                        // The distance test runs on the room position before any raycast, so rooms
                        // that could not improve the best result cost no raycasts.
                        if (dSq >= minDistSq && dSq > bestDistSq)
                        {
                            if (IsValidInteriorRoomFloor(pos, anchor, out Vector3 hitFloor))
                            {
                                bestDistSq = dSq;
                                deepestPos = hitFloor;
                            }
                        }
                    }
                }
            }

            if (deepestPos == Vector3.zero)
            {
                Container[] containers = UnityEngine.Object.FindObjectsByType<Container>(FindObjectsSortMode.None);
                if (containers != null)
                {
                    for (int i = 0; i < containers.Length; i++)
                    {
                        Container cont = containers[i];
                        if (cont == null || cont.transform.position.y < 3000f)
                            continue;

                        float candDist = (cont.transform.position - center).sqrMagnitude;
                        if (candDist > (115.0f * 115.0f))
                            continue;

                        // Each container is tried at a point 2.2 m toward the centre on the
                        // horizontal plane first, then at its own position.
                        Vector3 toCenter = center - cont.transform.position;
                        toCenter.y = 0;
                        Vector3 interiorForward = toCenter.sqrMagnitude > 0.1f ? toCenter.normalized * 2.2f : Vector3.zero;

                        if (IsValidInteriorRoomFloor(cont.transform.position + interiorForward, anchor, out Vector3 hitFloor) ||
                            IsValidInteriorRoomFloor(cont.transform.position, anchor, out hitFloor))
                        {
                            float dSq = (hitFloor - center).sqrMagnitude;
                            if (dSq >= minDistSq && dSq > bestDistSq)
                            {
                                bestDistSq = dSq;
                                deepestPos = hitFloor;
                            }
                        }
                    }
                }
            }

            // Last resort, used only when there is no generator and the local player is inside. It
            // tries a point 8 m ahead of the player, and otherwise returns a point 5 m ahead
            // without any floor check. This path always returns true.
            if (deepestPos == Vector3.zero && anchor.Generator == null && Player.m_localPlayer != null && Player.m_localPlayer.transform.position.y > 3000f)
            {
                Vector3 pPos = Player.m_localPlayer.transform.position;
                if (IsValidInteriorRoomFloor(pPos + Player.m_localPlayer.transform.forward * 8f, anchor, out Vector3 fallbackHit))
                {
                    deepestPos = fallbackHit;
                    return true;
                }
                deepestPos = pPos + Player.m_localPlayer.transform.forward * 5f + Vector3.up * 0.15f;
                return true;
            }

            return deepestPos != Vector3.zero;
        }

        /// <summary>
        /// Resolves the anchor from the generator's own position, then runs the same search. A
        /// generator below y 3000 fails the resolve.
        /// </summary>
        public static bool TryFindDeepestFloorInThisDungeon(DungeonGenerator dg, out Vector3 deepestPos, out string chosenPrefabName)
        {
            deepestPos = Vector3.zero;
            chosenPrefabName = null;
            if (dg == null) return false;
            if (!TryResolveDungeonAt(dg.transform.position, out DungeonAnchor anchor))
                return false;
            return TryFindGuaranteedFloorInsideDungeon(anchor, out deepestPos, out chosenPrefabName);
        }

        /// <summary>
        /// Finds a floor point, then picks a prefab by biome. If that prefab is not registered, the
        /// spawner's creature is tried and then "Skeleton". The chosen prefab is instantiated, made
        /// a champion with this dungeon's id, cached as the live warden and given a patrol point.
        /// It returns false when no floor or prefab is available.
        /// </summary>
        private static bool SpawnDungeonWardenInside(DungeonAnchor anchor, Heightmap.Biome biome)
        {
            if (ZNetScene.instance == null) return false;

            if (!TryFindGuaranteedFloorInsideDungeon(anchor, out Vector3 finalPos, out string spawnerSample))
                return false;

            string wardenPrefab = PickEliteWardenPrefabForAnchor(anchor, biome, spawnerSample);

            GameObject prefabObj = ZNetScene.instance.GetPrefab(wardenPrefab);
            if (prefabObj == null && !string.IsNullOrEmpty(spawnerSample))
                prefabObj = ZNetScene.instance.GetPrefab(spawnerSample);
            if (prefabObj == null)
                prefabObj = ZNetScene.instance.GetPrefab("Skeleton");

            if (prefabObj == null)
                return false;

            GameObject warden = UnityEngine.Object.Instantiate(prefabObj, finalPos, Quaternion.identity);
            ChampionSystem.ImbueAsChampion(warden, biome, true, anchor.UniqueId);

            s_cachedLiveWarden = warden.GetComponent<Character>();

            MonsterAI ai = warden.GetComponent<MonsterAI>();
            if (ai != null) ai.SetPatrolPoint();

            if (PelmeTecPlugin.ModLogger != null)
            {
                float dToEntrance = Vector3.Distance(finalPos, anchor.EntranceInteriorPos);
                PelmeTecPlugin.ModLogger.LogInfo(
                    $"[EnemyOverhaul] Spawned Cursed Dungeon Warden ({prefabObj.name}) strictly inside {anchor.UniqueId} at {finalPos} ({dToEntrance:F1}m from entrance, DG={(anchor.Generator != null ? anchor.Generator.name : "none")})!");
            }
            return true;
        }

        /// <summary>
        /// A substring match, so any name containing "troll", "bjorn" or "bear" counts.
        /// </summary>
        private static bool IsTrollOrBearCreaturePrefab(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return false;
            string lower = prefabName.ToLowerInvariant();
            return lower.Contains("troll") || lower.Contains("bjorn") || lower.Contains("bear");
        }

        /// <summary>
        /// Case order in a C# switch does not matter, so default covers every biome not listed.
        /// That default reuses the spawner's creature unless it is empty or a troll or bear, and
        /// uses "Skeleton" in those cases. Mountain uses "Fenring_Cultist" only when that prefab is
        /// registered.
        /// </summary>
        private static string PickEliteWardenPrefabForAnchor(DungeonAnchor anchor, Heightmap.Biome biome, string spawnerSample)
        {
            switch (biome)
            {
                case Heightmap.Biome.Swamp:     return "Draugr_Elite";
                case Heightmap.Biome.Mountain:  return ZNetScene.instance != null && ZNetScene.instance.GetPrefab("Fenring_Cultist") != null ? "Fenring_Cultist" : "Fenring";
                default:
                    if (string.IsNullOrEmpty(spawnerSample) || IsTrollOrBearCreaturePrefab(spawnerSample))
                        return "Skeleton";
                    return spawnerSample;
                case Heightmap.Biome.Mistlands: return "SeekerBrute";
                case Heightmap.Biome.AshLands:  return "Morgen";
                case Heightmap.Biome.BlackForest: return "Skeleton_Poison";
            }
        }

        /// <summary>
        /// Keyword groups are tested in order, and the first match wins. For example, a name
        /// containing both "mist" and "ash" is Mistlands. Names with "dg_cave" take the location
        /// biome, then the world biome at the portal's x and z, then Mountain. Anything else uses
        /// the same lookups with BlackForest as the final default.
        /// </summary>
        private static Heightmap.Biome GuessBiomeFromAnchor(DungeonAnchor anchor)
        {
            string name = "";
            if (anchor.Generator != null) name += anchor.Generator.gameObject.name.ToLowerInvariant() + " ";
            if (anchor.ParentLocation != null) name += anchor.ParentLocation.gameObject.name.ToLowerInvariant() + " ";
            if (anchor.InteriorRoot != null) name += anchor.InteriorRoot.name.ToLowerInvariant();

            if (name.Contains("sunkencrypt") || name.Contains("swamp")) return Heightmap.Biome.Swamp;
            if (name.Contains("mountaincave") || name.Contains("hildir_cave") || name.Contains("frost")) return Heightmap.Biome.Mountain;
            if (name.Contains("dvergr") || name.Contains("mist") || name.Contains("infested")) return Heightmap.Biome.Mistlands;
            if (name.Contains("ash") || name.Contains("morgen") || name.Contains("charred") || name.Contains("tomb")) return Heightmap.Biome.AshLands;
            if (name.Contains("forestcrypt") || name.Contains("hildir_crypt") || name.Contains("trollcave")) return Heightmap.Biome.BlackForest;
            if (name.Contains("dg_cave"))
            {
                if (anchor.ParentLocation != null && anchor.ParentLocation.m_biome != Heightmap.Biome.None) return anchor.ParentLocation.m_biome;
                if (WorldGenerator.instance != null)
                {
                    Heightmap.Biome wb = WorldGenerator.instance.GetBiome(new Vector3(anchor.EntranceInteriorPos.x, 0f, anchor.EntranceInteriorPos.z));
                    if (wb != Heightmap.Biome.None) return wb;
                }
                return Heightmap.Biome.Mountain;
            }
            if (anchor.ParentLocation != null && anchor.ParentLocation.m_biome != Heightmap.Biome.None) return anchor.ParentLocation.m_biome;
            if (WorldGenerator.instance != null)
            {
                var wb = WorldGenerator.instance.GetBiome(new Vector3(anchor.EntranceInteriorPos.x, 0f, anchor.EntranceInteriorPos.z));
                if (wb != Heightmap.Biome.None) return wb;
            }
            return Heightmap.Biome.BlackForest;
        }

        /// <summary>
        /// Answers from the cache when possible. Before a new entry is added, a cache holding more
        /// than 256 entries is cleared entirely. Characters without a usable ZDO return false and
        /// are not cached.
        /// </summary>
        public static bool IsCursedDungeonCreature(Character ch)
        {
            if (ch == null || ch.IsPlayer()) return false;
            int id = ch.GetInstanceID();
            if (s_cursedMobFlagCache.TryGetValue(id, out bool cached)) return cached;
            if (s_cursedMobFlagCache.Count > 256) s_cursedMobFlagCache.Clear();
            ZNetView nv = ch.GetComponent<ZNetView>();
            if (nv == null || !nv.IsValid() || nv.GetZDO() == null) return false;
            bool val = nv.GetZDO().GetBool(ZdoCursedMobApplied, false);
            s_cursedMobFlagCache[id] = val;
            return val;
        }

        /// <summary>
        /// Acts only on characters whose ZDO marks them as wardens. It sets the global cleansed key
        /// for the warden's dungeon id, claims the anchor view and writes cleansed into it, then
        /// broadcasts the RPC. Without a router, the handler is called locally.
        /// </summary>
        public static void NotifyDungeonWardenSlain(Character warden)
        {
            if (warden == null) return;
            ZNetView nv = warden.GetComponent<ZNetView>();
            if (nv == null || !nv.IsValid() || nv.GetZDO() == null) return;
            var zdo = nv.GetZDO();
            if (!zdo.GetBool("CEO_IsWarden", false)) return;

            s_cachedLiveWarden = null;
            s_hoverCachedUntil = 0f;

            string uniqueId = zdo.GetString("CEO_WardenDungId", "");
            Vector3 deathPos = warden.transform.position;

            if (!string.IsNullOrEmpty(uniqueId) && ZoneSystem.instance != null)
            {
                // The global key persists with the world, so GetOrInitDungeonCurseState reports
                // cleansed even where the anchor ZDO was never updated.
                ZoneSystem.instance.SetGlobalKey(GlobalKeyCleansedPrefix + uniqueId);
            }

            if (TryResolveDungeonAt(deathPos, out DungeonAnchor anchor))
            {
                ZNetView anchorNet = GetAnchorNetView(anchor);
                if (anchorNet != null && anchorNet.IsValid() && anchorNet.GetZDO() != null)
                {
                    // Ownership is claimed so that this peer's write to the anchor ZDO is
                    // accepted.
                    anchorNet.ClaimOwnership();
                    anchorNet.GetZDO().Set(ZdoDungeonState, StateCursedCleansed);
                }
            }

            if (ZRoutedRpc.instance != null)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(0L, RPC_DungeonCleansed, uniqueId, deathPos);
            }
            else
            {
                OnRPC_DungeonCleansed(0L, uniqueId, deathPos);
            }
        }

        /// <summary>
        /// Clears the warden and hover caches, and the anchor owner writes cleansed. A local player
        /// inside the same dungeon, or within 115 m of the given position, gets the cleansed banner
        /// and sound, and the fog is turned off.
        /// </summary>
        private static void OnRPC_DungeonCleansed(long sender, string dungeonId, Vector3 deathPos)
        {
            s_hoverCachedUntil = 0f;
            s_cachedLiveWarden = null;

            if (TryResolveDungeonAt(deathPos, out DungeonAnchor anchor))
            {
                ZNetView nv = GetAnchorNetView(anchor);
                if (nv != null && nv.IsValid() && nv.IsOwner() && nv.GetZDO() != null)
                    nv.GetZDO().Set(ZdoDungeonState, StateCursedCleansed);
            }

            Player localPlayer = Player.m_localPlayer;
            if (localPlayer != null && localPlayer.transform.position.y > 3000f)
            {
                bool isNearby = (TryResolveDungeonAt(localPlayer.transform.position, out DungeonAnchor pAnchor) && pAnchor.UniqueId == dungeonId) ||
                                ((localPlayer.transform.position - deathPos).sqrMagnitude <= (115f * 115f));

                if (isNearby)
                {
                    if (MessageHud.instance != null)
                        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, EnemyLocalization.Loc("$ceo_cursed_cleansed_banner"), 0, null, false, true);
                    
                    PlayOminousCurseAudio(localPlayer.transform.position, true);
                    SetLocalCurseFogActive(false, Heightmap.Biome.BlackForest);
                }
            }
        }

        /// <summary>
        /// Removes the cleansed key, claims the anchor view and stores active, the current rule
        /// version and the admin-forced flag. The flag makes GetOrInitDungeonCurseState ignore both
        /// the cave exclusion and the quota. Clearing the announced id re-shows the banner and
        /// restarts the exit grace period, and a warden is spawned at once.
        /// </summary>
        public static void ForceCurseNearestDungeonForTesting(Vector3 playerPos, out string statusMsg)
        {
            if (!TryResolveDungeonAt(playerPos, out DungeonAnchor anchor))
            {
                statusMsg = "Enter a dungeon first (y > 3000m) to force-curse it!";
                return;
            }

            if (ZoneSystem.instance != null)
                ZoneSystem.instance.RemoveGlobalKey(GlobalKeyCleansedPrefix + anchor.UniqueId);

            ZNetView nv = GetAnchorNetView(anchor);
            if (nv != null && nv.IsValid() && nv.GetZDO() != null)
            {
                nv.ClaimOwnership();
                nv.GetZDO().Set(ZdoDungeonState, StateCursedActive);
                nv.GetZDO().Set(ZdoDungeonRuleVersion, CurrentCurseRuleVersion);
                nv.GetZDO().Set(ZdoDungeonAdminForced, true);
                nv.GetZDO().Set(ZdoDungeonWardenSpawned, false);
                nv.GetZDO().Set(ZdoDungeonBiome, (int)GuessBiomeFromAnchor(anchor));
            }

            s_currentAnnouncedDungeonId = string.Empty;
            s_hoverCachedUntil = 0f;
            s_cachedLiveWarden = null;
            s_processedDungeonMobIds.Clear();

            EnsureWardenAndBuffedMobsInDungeon(anchor, true);

            statusMsg = $"Current dungeon ({anchor.UniqueId}) is now CURSED & SEALED! Warden Champion spawned inside!";
        }

        /// <summary>
        /// Sets the cleansed key, clears the admin-forced flag and stores cleansed. The broadcast
        /// uses the player's position in place of a death position, so nearby players get the
        /// cleansed banner.
        /// </summary>
        public static void ForceCleanseNearestDungeonForAdmin(Vector3 playerPos, out string statusMsg)
        {
            if (!TryResolveDungeonAt(playerPos, out DungeonAnchor anchor))
            {
                statusMsg = "You are not inside a dungeon (y < 3000m).";
                return;
            }

            if (ZoneSystem.instance != null)
                ZoneSystem.instance.SetGlobalKey(GlobalKeyCleansedPrefix + anchor.UniqueId);

            ZNetView nv = GetAnchorNetView(anchor);
            if (nv != null && nv.IsValid() && nv.GetZDO() != null)
            {
                nv.ClaimOwnership();
                nv.GetZDO().Set(ZdoDungeonAdminForced, false);
                nv.GetZDO().Set(ZdoDungeonRuleVersion, CurrentCurseRuleVersion);
                nv.GetZDO().Set(ZdoDungeonState, StateCursedCleansed);
            }

            if (ZRoutedRpc.instance != null)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(0L, RPC_DungeonCleansed, anchor.UniqueId, playerPos);
            }
            else
            {
                OnRPC_DungeonCleansed(0L, anchor.UniqueId, playerPos);
            }

            statusMsg = $"Unsealed & cleansed current dungeon ({anchor.UniqueId})!";
        }

        private static bool IsEnterableDungeonLocationPrefab(string prefabName)
        {
            return GetCanonicalDungeonTypeGroup(prefabName) != null;
        }

        /// <summary>
        /// Builds the pin label from prefix checks, returning the Russian text when
        /// EnemyLocalization reports Russian. Unmatched names get a generic label.
        /// </summary>
        private static string GetReadableDungeonShortLabel(string prefabName)
        {
            string lower = prefabName != null ? prefabName.ToLowerInvariant() : "";
            bool isRu = EnemyLocalization.IsRussian();

            if (lower.StartsWith("trollcave")) return isRu ? "Прокл. Пещера тролля" : "Cursed Troll Cave";
            if (lower.StartsWith("crypt") || lower.StartsWith("hildir_crypt")) return isRu ? "Прокл. Курган" : "Cursed Burial Chamber";
            if (lower.StartsWith("sunkencrypt")) return isRu ? "Прокл. Склеп" : "Cursed Sunken Crypt";
            if (lower.StartsWith("mountaincave") || lower.StartsWith("hildir_cave")) return isRu ? "Прокл. Морозная пещера" : "Cursed Frost Cave";
            if (lower.Contains("dvergrtown")) return isRu ? "Прокл. Заражённая шахта" : "Cursed Infested Mine";
            if (lower.StartsWith("morgencave")) return isRu ? "Прокл. Пещера Моргена" : "Cursed Morgen Cave";
            if (lower.StartsWith("charredtomb")) return isRu ? "Прокл. Гробница" : "Cursed Tomb";

            return isRu ? "Проклятый данж" : "Cursed Dungeon";
        }

        /// <summary>
        /// Removes every pin from the previous reveal first, and clearOnly stops there and returns
        /// 0. Otherwise it rebuilds the quota and pins each enterable dungeon that is in the quota
        /// and not yet cleansed. It tracks the nearest pinned one by XZ distance from the local
        /// player, or from the origin when there is no player, and returns the pin count.
        /// </summary>
        public static int ToggleOrShowAllCursedDungeonsOnMap(bool clearOnly, out string statusMsg)
        {
            if (Minimap.instance == null || ZoneSystem.instance == null)
            {
                statusMsg = "Minimap or ZoneSystem is not ready.";
                return 0;
            }

            int removed = 0;
            for (int i = s_adminRevealedPins.Count - 1; i >= 0; i--)
            {
                var pin = s_adminRevealedPins[i];
                if (pin != null)
                {
                    Minimap.instance.RemovePin(pin);
                    removed++;
                }
            }
            s_adminRevealedPins.Clear();

            if (clearOnly)
            {
                statusMsg = $"Cleared {removed} Cursed Dungeon map pins.";
                return 0;
            }

            var instances = ZoneSystem.instance.m_locationInstances;
            if (instances == null || instances.Count == 0)
            {
                statusMsg = "No world locations generated yet (run on host/singleplayer).";
                return 0;
            }

            EnsureWorldPerTypeCurseQuotaBuilt();

            int revealedCursed = 0;
            int totalDungeons = 0;
            int cursedAlreadyCleansed = 0;
            Vector3 playerPos = Player.m_localPlayer != null ? Player.m_localPlayer.transform.position : Vector3.zero;
            float nearestCursedMapDist = float.MaxValue;
            Vector3 nearestCursedPos = Vector3.zero;
            string nearestCursedName = "";

            foreach (var kvp in instances)
            {
                var loc = kvp.Value;
                if (loc.m_location == null)
                    continue;

                string prefabName = loc.m_location.m_prefabName;
                if (string.IsNullOrEmpty(prefabName) && loc.m_location.m_prefab.IsValid)
                    prefabName = GetLocationSoftRefName(loc.m_location);

                if (IsEnterableDungeonLocationPrefab(prefabName))
                {
                    totalDungeons++;

                    Vector2s wZone = kvp.Key;
                    string uniqueId = $"dg_z_{wZone.x}_{wZone.y}";

                    // At chance >= 1 this is true for every id, so every enterable dungeon is
                    // pinned unless it is already cleansed.
                    if (IsDungeonInExactTypeQuota(uniqueId))
                    {
                        if (IsDungeonCleansedGlobally(uniqueId))
                        {
                            cursedAlreadyCleansed++;
                            continue;
                        }

                        string label = GetReadableDungeonShortLabel(prefabName);
                        var pin = Minimap.instance.AddPin(loc.m_position, Minimap.PinType.Icon2, label, false, false, 0L, default(Splatform.PlatformUserID));
                        if (pin != null) s_adminRevealedPins.Add(pin);
                        revealedCursed++;

                        float d = Utils.DistanceXZ(playerPos, loc.m_position);
                        if (d < nearestCursedMapDist)
                        {
                            nearestCursedMapDist = d;
                            nearestCursedPos = loc.m_position;
                            nearestCursedName = label;
                        }
                    }
                }
            }

            if (revealedCursed > 0)
                statusMsg = $"Marked {revealedCursed} active Cursed Dungeons out of {totalDungeons} total world dungeons (~10% per dungeon type; Cleansed: {cursedAlreadyCleansed}). Nearest: {nearestCursedName} at ({nearestCursedPos.x:F0}, {nearestCursedPos.z:F0}) — {nearestCursedMapDist:F0}m away!";
            else
                statusMsg = "0 active Cursed Dungeons found (check CursedDungeonChance in config or run on server host).";

            return revealedCursed;
        }

        public static string GetCurrentDungeonDebugInfo(Vector3 playerPos)
        {
            if (!TryResolveDungeonAt(playerPos, out DungeonAnchor anchor))
                return $"No DungeonAnchor found near {playerPos}";

            int state = GetOrInitDungeonCurseState(anchor);
            Character c = FindLiveWardenInDungeon(anchor);
            string cStr = c != null ? $"{c.name} at {c.transform.position} ({Vector3.Distance(playerPos, c.transform.position):F1}m away, HP {c.GetHealth():F0}/{c.GetMaxHealth():F0})" : "NONE";
            // InteriorRoot is non-null here because the resolve above returned a valid anchor.
            return $"DungeonId={anchor.UniqueId}, Root={anchor.InteriorRoot.name}, CurseState={state}, LiveWarden={cStr}";
        }

        /// <summary>
        /// Spawns a one-shot effect prefab at the position, falling back to "sfx_thunder" when the
        /// preferred effect is not registered.
        /// </summary>
        private static void PlayOminousCurseAudio(Vector3 pos, bool cleansed)
        {
            if (ZNetScene.instance == null) return;
            string targetSfx = cleansed ? "sfx_offering" : "sfx_wraith_hit";
            var prefab = ZNetScene.instance.GetPrefab(targetSfx);
            if (prefab == null)
                prefab = ZNetScene.instance.GetPrefab("sfx_thunder");
            if (prefab != null)
            {
                UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
            }
        }

        /// <summary>
        /// Turning the fog off stops emission, so existing particles fade out, and disables the
        /// light, but the object is kept for reuse. Turning it on does nothing when it is already
        /// active for the same biome. Otherwise it builds the object on first use and retints the
        /// light and particles for the biome.
        /// </summary>
        private static void SetLocalCurseFogActive(bool active, Heightmap.Biome biome)
        {
            if (!active)
            {
                // Returns early so the off calls made on most ticks cost nothing once the fog is
                // already off.
                if (!s_lastFogActiveState) return;
                s_lastFogActiveState = false;
                s_lastFogBiome = Heightmap.Biome.None;

                if (s_localCurseFogPs != null && s_localCurseFogPs.isPlaying)
                    s_localCurseFogPs.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                if (s_localCurseAmbientLight != null)
                    s_localCurseAmbientLight.enabled = false;
                return;
            }

            if (s_lastFogActiveState && s_lastFogBiome == biome && s_localCurseFogRoot != null && s_localCurseFogRoot.activeSelf)
                return;

            s_lastFogActiveState = true;
            s_lastFogBiome = biome;

            if (s_localCurseFogRoot == null)
                BuildLocalCurseFogObject();

            Color baseFog = GetCurseFogColor(biome);

            if (s_localCurseAmbientLight != null)
            {
                s_localCurseAmbientLight.enabled = true;
                // The light colour is halfway between the biome tint and a fixed purple.
                s_localCurseAmbientLight.color = Color.Lerp(baseFog, new Color(0.75f, 0.22f, 0.95f, 1f), 0.5f);
            }

            if (s_localCurseFogPs != null)
            {
                var main = s_localCurseFogPs.main;
                // Each particle starts with a random colour between the biome tint at alpha 0.22
                // and a darker variant at alpha 0.34.
                main.startColor = new ParticleSystem.MinMaxGradient(
                    new Color(baseFog.r, baseFog.g, baseFog.b, 0.22f),
                    new Color(baseFog.r * 0.7f, baseFog.g * 0.5f, baseFog.b, 0.34f));

                // The root exists at this point because it was built above if it was missing.
                if (!s_localCurseFogRoot.activeSelf) s_localCurseFogRoot.SetActive(true);
                if (!s_localCurseFogPs.isPlaying) s_localCurseFogPs.Play(true);
            }
        }

        private static Color GetCurseFogColor(Heightmap.Biome biome)
        {
            switch (biome)
            {
                case Heightmap.Biome.Swamp: return new Color(0.35f, 0.78f, 0.42f, 1f);
                case Heightmap.Biome.Mountain: return new Color(0.42f, 0.55f, 0.96f, 1f);
                case Heightmap.Biome.Mistlands: return new Color(0.72f, 0.25f, 0.96f, 1f);
                case Heightmap.Biome.AshLands: return new Color(0.92f, 0.25f, 0.32f, 1f);
                default: return new Color(0.68f, 0.22f, 0.88f, 1f);
            }
        }

        /// <summary>
        /// Creates one persistent object (DontDestroyOnLoad) holding a 22 m point light, a
        /// world-space box of fog puffs and a child system of small wisps. World-space simulation
        /// leaves particles where they were emitted while the root follows the player. Because the
        /// object survives scene loads, ResetSessionFlag must destroy it.
        /// </summary>
        private static void BuildLocalCurseFogObject()
        {
            s_localCurseFogRoot = new GameObject("CEO_CursedDungeonMysticFog");
            UnityEngine.Object.DontDestroyOnLoad(s_localCurseFogRoot);

            s_localCurseAmbientLight = s_localCurseFogRoot.AddComponent<Light>();
            s_localCurseAmbientLight.type = LightType.Point;
            s_localCurseAmbientLight.range = 22.0f;
            s_localCurseAmbientLight.intensity = 1.15f;
            s_localCurseAmbientLight.shadows = LightShadows.None;

            s_localCurseFogPs = s_localCurseFogRoot.AddComponent<ParticleSystem>();
            var main = s_localCurseFogPs.main;
            main.loop = true;
            main.prewarm = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(4.5f, 7.5f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.18f, 0.55f);
            main.startSize = new ParticleSystem.MinMaxCurve(4.2f, 8.5f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, 6.2831855f);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 160;

            var emission = s_localCurseFogPs.emission;
            emission.rateOverTime = 26f;

            var shape = s_localCurseFogPs.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(22f, 3.6f, 22f);

            var colOverLife = s_localCurseFogPs.colorOverLifetime;
            colOverLife.enabled = true;
            Gradient grad = new Gradient();
            // Alpha fades in to 0.85 by a quarter of each particle's life, holds until three
            // quarters, then fades out.
            grad.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.85f, 0.25f), new GradientAlphaKey(0.85f, 0.75f), new GradientAlphaKey(0f, 1f) }
            );
            colOverLife.color = new ParticleSystem.MinMaxGradient(grad);

            var rend = s_localCurseFogRoot.GetComponent<ParticleSystemRenderer>();
            if (rend != null)
            {
                rend.sharedMaterial = GetSharedSoftParticleMaterial();
                rend.renderMode = ParticleSystemRenderMode.Billboard;
            }

            GameObject wisps = new GameObject("CEO_CurseWisps");
            wisps.transform.SetParent(s_localCurseFogRoot.transform, false);
            var wispsPs = wisps.AddComponent<ParticleSystem>();
            var wMain = wispsPs.main;
            wMain.loop = true;
            wMain.startLifetime = new ParticleSystem.MinMaxCurve(2.5f, 4.5f);
            wMain.startSpeed = new ParticleSystem.MinMaxCurve(0.25f, 0.7f);
            wMain.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.18f);
            wMain.startColor = new Color(0.92f, 0.4f, 1f, 0.85f);
            wMain.simulationSpace = ParticleSystemSimulationSpace.World;
            // The negative gravity modifier makes the wisps drift slowly upward.
            wMain.gravityModifier = -0.06f;
            wMain.maxParticles = 60;

            var wEmission = wispsPs.emission;
            wEmission.rateOverTime = 12f;

            var wShape = wispsPs.shape;
            wShape.shapeType = ParticleSystemShapeType.Box;
            wShape.scale = new Vector3(18f, 3.5f, 18f);

            var wRend = wisps.GetComponent<ParticleSystemRenderer>();
            if (wRend != null) wRend.sharedMaterial = GetSharedSoftParticleMaterial();
        }

        /// <summary>
        /// Nulls all three references so the next activation rebuilds the object. Callers reset
        /// s_lastFogActiveState themselves.
        /// </summary>
        private static void DestroyLocalCurseFog()
        {
            if (s_localCurseFogRoot != null)
            {
                UnityEngine.Object.Destroy(s_localCurseFogRoot);
                s_localCurseFogRoot = null;
                s_localCurseFogPs = null;
                s_localCurseAmbientLight = null;
            }
        }

        /// <summary>
        /// Built once and shared by both fog systems. The texture is a 64x64 white puff whose alpha
        /// falls off radially with a smoothstep. For example, a pixel at distance 15.75 gives dist
        /// 0.5 and alpha 0.5 * 0.5 * (3 - 1) = 0.5, and pixels at 31.5 or more from the centre are
        /// fully transparent.
        /// </summary>
        public static Material GetSharedSoftParticleMaterial()
        {
            if (s_softParticleMat != null) return s_softParticleMat;

            if (s_softSmokeTex == null)
            {
                s_softSmokeTex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                s_softSmokeTex.name = "CEO_SoftMistPuff";
                s_softSmokeTex.wrapMode = TextureWrapMode.Clamp;
                Vector2 center = new Vector2(31.5f, 31.5f);
                for (int y = 0; y < 64; y++)
                {
                    for (int x = 0; x < 64; x++)
                    {
                        Vector2 p = new Vector2(x, y);
                        float dist = Vector2.Distance(p, center) / 31.5f;
                        float alpha = Mathf.Clamp01(1f - dist);
                        alpha = alpha * alpha * (3f - 2f * alpha);
                        s_softSmokeTex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                    }
                }
                s_softSmokeTex.Apply();
            }

            // Tries three shaders in turn. The blend and depth properties below are set only where
            // the chosen shader has them, and queue 3000 places the material among transparent
            // geometry.
            Shader s = Shader.Find("Particles/Standard Unlit");
            if (s == null) s = Shader.Find("Legacy Shaders/Particles/Alpha Blended");
            if (s == null) s = Shader.Find("Sprites/Default");

            s_softParticleMat = new Material(s);
            s_softParticleMat.mainTexture = s_softSmokeTex;
            if (s_softParticleMat.HasProperty("_Mode")) s_softParticleMat.SetFloat("_Mode", 2f);
            if (s_softParticleMat.HasProperty("_SrcBlend")) s_softParticleMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            if (s_softParticleMat.HasProperty("_DstBlend")) s_softParticleMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            if (s_softParticleMat.HasProperty("_ZWrite")) s_softParticleMat.SetInt("_ZWrite", 0);
            s_softParticleMat.renderQueue = 3000;
            s_softParticleMat.EnableKeyword("_ALPHABLEND_ON");

            return s_softParticleMat;
        }
    }
}
