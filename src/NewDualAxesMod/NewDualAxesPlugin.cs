/*
 * Builds two dual-wielded axe items by cloning a vanilla dual-axe prefab, swapping its meshes and
 * materials for custom ones loaded from embedded gzip and image resources, and registering the
 * clones with Jotunn using stats and recipes from config. Init adds the translations and
 * subscribes RegisterCustomDualAxes, along with the staves and foods modules, to the
 * vanilla-prefab event. When that event fires, assets are loaded once, the donor's skinned mesh is
 * measured to find how each axe sits in its hand, and the result goes into static fields. Only
 * after that is RegisterDualAxeWeapon called for each axe, because BuildHandToMeshMatrix and
 * BuildDualSkinnedMesh read those fields. BindConfigs must run before registration, since damage,
 * scale and recipe values are read from the config entries it creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace NewDualAxesMod
{
    /// <summary>
    /// The class is not static, but almost all of its state is; the one private instance exists so
    /// that Init can add instance handlers and Shutdown can remove the same delegates.
    /// </summary>
    public class NewDualAxesPlugin
    {
        public const string PluginGUID = "com.ixdatix.weaponpack";
        public const string PluginName = "Ixdatix's Weapon Pack";
        public const string PluginVersion = "1.0.2";

        /// <summary>
        /// These names are both the cloned prefab names and the key RegisterCustomDualAxes looks up
        /// to tell whether the Swamp item is already in the item manager.
        /// </summary>
        public const string SwampPrefabName = "AxeDualSwamp";
        public const string PlainsPrefabName = "AxeDualPlains";
        
        /// <summary>
        /// Null until Init runs, which is why every log call in the class checks it first.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource ModLogger;

        // --- Swamp Dual Axes Configurations ---
        public static ConfigEntry<float> SwampSlashDamage;
        public static ConfigEntry<float> SwampSlashPerLevel;
        public static ConfigEntry<float> SwampPoisonDamage;
        public static ConfigEntry<float> SwampPoisonPerLevel;
        public static ConfigEntry<float> SwampChopDamage;
        public static ConfigEntry<float> SwampChopPerLevel;
        public static ConfigEntry<int> SwampMinStationLevel;
        /// <summary>
        /// Parsed by ParseAndAddRequirements as comma-separated Prefab:Amount:AmountPerLevel
        /// entries; for example Iron:25:12 means 25 iron for the first craft and 12 more for each
        /// upgrade.
        /// </summary>
        public static ConfigEntry<string> SwampRecipeConfig;
        /// <summary>
        /// Multiplies a fixed base length of 0.76 m for Swamp and 0.87 m for Plains;
        /// RegisterCustomDualAxes clamps the multiplier into 0.25..3.0 before using it.
        /// </summary>
        public static ConfigEntry<float> SwampVisualScale;

        // --- Plains Dual Axes Configurations ---
        public static ConfigEntry<float> PlainsSlashDamage;
        public static ConfigEntry<float> PlainsSlashPerLevel;
        public static ConfigEntry<float> PlainsChopDamage;
        public static ConfigEntry<float> PlainsChopPerLevel;
        public static ConfigEntry<int> PlainsMinStationLevel;
        public static ConfigEntry<string> PlainsRecipeConfig;
        public static ConfigEntry<float> PlainsVisualScale;

        // --- Grip Fine-Tuning Configurations ---
        public static ConfigEntry<Vector3> GripPositionOffset;
        /// <summary>
        /// Applied on top of the measured or fallback grip in BuildHandToMeshMatrix. For the left
        /// hand the X position and the Y and Z rotation components are negated, so one setting
        /// mirrors across both hands.
        /// </summary>
        public static ConfigEntry<Vector3> GripRotationOffset;

        /// <summary>
        /// The single object whose methods are subscribed as handlers; because it never changes,
        /// Shutdown removes exactly the delegates Init added.
        /// </summary>
        private static readonly NewDualAxesPlugin s_instance = new NewDualAxesPlugin();
        /// <summary>
        /// Makes repeated Init calls before Shutdown do nothing; Shutdown clears it so Init can
        /// subscribe again.
        /// </summary>
        private static bool s_initialized = false;
        /// <summary>
        /// Together with an item-manager lookup, stops RegisterCustomDualAxes from cloning the axes
        /// a second time when the vanilla-prefab event fires again.
        /// </summary>
        private bool m_itemsRegistered = false;

        /// <summary>
        /// Loaded by EnsureAssetsLoaded and kept for the rest of the process; each axe has a right
        /// and a left mesh, a material for each, and one icon.
        /// </summary>
        private static Mesh s_swampRightMesh;
        private static Mesh s_swampLeftMesh;
        private static Material s_swampRightMat;
        private static Material s_swampLeftMat;
        private static Sprite s_swampIcon;

        private static Mesh s_plainsRightMesh;
        private static Mesh s_plainsLeftMesh;
        private static Material s_plainsRightMat;
        private static Material s_plainsLeftMat;
        private static Sprite s_plainsIcon;

        /// <summary>
        /// Donor skin bone indices for each hand, written by CacheVanillaDualAxePoseFromDonor. A
        /// value of -1 means unknown, and BuildDualSkinnedMesh then selects bones again from the
        /// skin it is given.
        /// </summary>
        internal static int s_cachedRightBoneIdx = -1;
        internal static int s_cachedLeftBoneIdx = -1;
        /// <summary>
        /// Axe rotation and grip point in each hand bone's rotation frame, with the grip in meters
        /// from the bone origin; BuildHandToMeshMatrix reads them only while
        /// s_cachedVanillaPoseValid is true.
        /// </summary>
        internal static Quaternion s_cachedRightRotInBone = Quaternion.identity;
        internal static Quaternion s_cachedLeftRotInBone = Quaternion.identity;
        internal static Vector3 s_cachedRightGripInBone = Vector3.zero;
        internal static Vector3 s_cachedLeftGripInBone = Vector3.zero;
        /// <summary>
        /// Fraction of the donor axe length that lies below the bone origin along the shaft; 0.33
        /// stays in place until a measurement succeeds.
        /// </summary>
        internal static float s_cachedRightPommelRatio = 0.33f;
        internal static float s_cachedLeftPommelRatio = 0.33f;
        /// <summary>
        /// True only when both hands' poses were extracted. It is reset to false at the start of
        /// each caching pass, so a pass where only one hand succeeded leaves it false.
        /// </summary>
        internal static bool s_cachedVanillaPoseValid = false;

        /// <summary>
        /// A missing master toggle counts as enabled, so the pack runs even when the shared module
        /// config has not bound that entry.
        /// </summary>
        public static bool IsActive
        {
            get { return FinalMod.FinalModulesConfig.EnableWeaponPack == null || FinalMod.FinalModulesConfig.EnableWeaponPack.Value; }
        }

        /// <summary>
        /// Binds every pack setting into the given config file, then lets the staves and foods
        /// modules bind theirs. Gameplay numbers carry the admin-only attributes, while visual
        /// scale and grip tuning carry the client attributes so each player can set their own.
        /// </summary>
        public static void BindConfigs(ConfigFile config)
        {
            var adminOnly = new ConfigurationManagerAttributes { IsAdminOnly = true };
            var clientAttr = new ConfigurationManagerAttributes { IsAdminOnly = false };

            // Swamp Dual Axes Configs
            SwampSlashDamage = config.Bind("03. Weapon Pack - 1. Swamp Dual Axes", "SlashDamage", 65f, new ConfigDescription("Base Slash damage at quality level 1.", null, adminOnly));
            SwampSlashPerLevel = config.Bind("03. Weapon Pack - 1. Swamp Dual Axes", "SlashDamagePerLevel", 6f, new ConfigDescription("Additional Slash damage per upgrade level.", null, adminOnly));
            SwampPoisonDamage = config.Bind("03. Weapon Pack - 1. Swamp Dual Axes", "PoisonDamage", 15f, new ConfigDescription("Base Poison damage at quality level 1.", null, adminOnly));
            SwampPoisonPerLevel = config.Bind("03. Weapon Pack - 1. Swamp Dual Axes", "PoisonDamagePerLevel", 5f, new ConfigDescription("Additional Poison damage per upgrade level.", null, adminOnly));
            SwampChopDamage = config.Bind("03. Weapon Pack - 1. Swamp Dual Axes", "ChopDamage", 50f, new ConfigDescription("Base tree Chop damage at quality level 1.", null, adminOnly));
            SwampChopPerLevel = config.Bind("03. Weapon Pack - 1. Swamp Dual Axes", "ChopDamagePerLevel", 3f, new ConfigDescription("Additional Chop damage per upgrade level.", null, adminOnly));
            // Passed straight to ItemConfig.MinStationLevel for the Forge; Plains defaults to 4
            // and Swamp to 2.
            SwampMinStationLevel = config.Bind("03. Weapon Pack - 1. Swamp Dual Axes", "MinForgeLevel", 2, new ConfigDescription("Minimum Forge level required to craft.", null, adminOnly));
            SwampRecipeConfig = config.Bind("03. Weapon Pack - 1. Swamp Dual Axes", "Recipe", "Iron:25:12,ElderBark:12:6,Root:2:1,Guck:6:3", new ConfigDescription("Crafting requirements in format Prefab:Amount:AmountPerLevel separated by commas.", null, adminOnly));
            SwampVisualScale = config.Bind("03. Weapon Pack - 1. Swamp Dual Axes", "VisualScale", 1.0f, new ConfigDescription("Visual 3D model scale multiplier (1.0 = authentic ~0.76m axe length).", null, clientAttr));

            // Plains Dual Axes Configs
            PlainsSlashDamage = config.Bind("03. Weapon Pack - 2. Plains Dual Axes", "SlashDamage", 115f, new ConfigDescription("Base Slash damage at quality level 1.", null, adminOnly));
            PlainsSlashPerLevel = config.Bind("03. Weapon Pack - 2. Plains Dual Axes", "SlashDamagePerLevel", 6f, new ConfigDescription("Additional Slash damage per upgrade level.", null, adminOnly));
            PlainsChopDamage = config.Bind("03. Weapon Pack - 2. Plains Dual Axes", "ChopDamage", 70f, new ConfigDescription("Base tree Chop damage at quality level 1.", null, adminOnly));
            PlainsChopPerLevel = config.Bind("03. Weapon Pack - 2. Plains Dual Axes", "ChopDamagePerLevel", 3f, new ConfigDescription("Additional Chop damage per upgrade level.", null, adminOnly));
            PlainsMinStationLevel = config.Bind("03. Weapon Pack - 2. Plains Dual Axes", "MinForgeLevel", 4, new ConfigDescription("Minimum Forge level required to craft.", null, adminOnly));
            PlainsRecipeConfig = config.Bind("03. Weapon Pack - 2. Plains Dual Axes", "Recipe", "BlackMetal:30:15,FineWood:10:5,LinenThread:15:8,LoxPelt:4:2", new ConfigDescription("Crafting requirements in format Prefab:Amount:AmountPerLevel separated by commas.", null, adminOnly));
            PlainsVisualScale = config.Bind("03. Weapon Pack - 2. Plains Dual Axes", "VisualScale", 1.0f, new ConfigDescription("Visual 3D model scale multiplier (1.0 = authentic ~0.87m axe length).", null, clientAttr));

            // Grip Fine-Tuning Configs
            GripPositionOffset = config.Bind("03. Weapon Pack - 3. Grip Fine-Tuning", "GripPositionOffsetMeters", Vector3.zero, new ConfigDescription("Optional fine-tuning offset in meters (X=side, Y=along handle, Z=blade forward) relative to auto-matched vanilla grip.", null, clientAttr));
            GripRotationOffset = config.Bind("03. Weapon Pack - 3. Grip Fine-Tuning", "GripRotationOffsetDegrees", Vector3.zero, new ConfigDescription("Optional fine-tuning Euler rotation offset in degrees relative to auto-matched vanilla grip.", null, clientAttr));

            // The staves and foods modules write to the same config file, so their sections appear
            // next to the weapon pack's.
            MagicStavesModule.BindConfigs(config);
            EitrFoodsModule.BindConfigs(config);
        }

        /// <summary>
        /// Translations are added immediately, while prefab building waits for
        /// OnVanillaPrefabsAvailable because cloning needs the vanilla donor prefabs to exist.
        /// </summary>
        public static void Init(BepInEx.Logging.ManualLogSource logger)
        {
            if (s_initialized) return;
            ModLogger = logger;

            s_instance.RegisterLocalizations();
            MagicStavesModule.RegisterLocalizations();
            EitrFoodsModule.RegisterLocalizations();

            // A multicast event calls its handlers in subscription order, so the axes are
            // registered before the staves and foods.
            PrefabManager.OnVanillaPrefabsAvailable += s_instance.RegisterCustomDualAxes;
            PrefabManager.OnVanillaPrefabsAvailable += MagicStavesModule.RegisterAllStavesAndParts;
            PrefabManager.OnVanillaPrefabsAvailable += EitrFoodsModule.RegisterAllEitrFoods;

            // Repair hooks run at the end of item and piece registration
            ItemManager.OnItemsRegistered += s_instance.OnJotunnItemsRegistered;
            // The same handler is attached to three events, so the repair helper may run several
            // times during one load.
            ItemManager.OnItemsRegisteredFejd += s_instance.OnJotunnItemsRegistered;
            PieceManager.OnPiecesRegistered += s_instance.OnJotunnItemsRegistered;

            s_initialized = true;
            if (ModLogger != null) ModLogger.LogInfo("[PathOfTheFallen] WeaponPack module initialized.");
        }

        /// <summary>
        /// Removes the same delegates Init added and clears s_initialized; loaded assets and the
        /// cached pose data stay in place.
        /// </summary>
        public static void Shutdown()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= s_instance.RegisterCustomDualAxes;
            PrefabManager.OnVanillaPrefabsAvailable -= MagicStavesModule.RegisterAllStavesAndParts;
            PrefabManager.OnVanillaPrefabsAvailable -= EitrFoodsModule.RegisterAllEitrFoods;

            ItemManager.OnItemsRegistered -= s_instance.OnJotunnItemsRegistered;
            ItemManager.OnItemsRegisteredFejd -= s_instance.OnJotunnItemsRegistered;
            PieceManager.OnPiecesRegistered -= s_instance.OnJotunnItemsRegistered;

            s_initialized = false;
        }

        /// <summary>
        /// Repair pass run after Jotunn registers items and pieces.
        /// Makes sure the custom equipment prefabs are ready in the ObjectDB.
        /// </summary>
        private void OnJotunnItemsRegistered()
        {
            // The repair is skipped when the pack is disabled and when no ObjectDB exists yet.
            if (!IsActive) return;

            if (ObjectDB.instance != null)
            {
                EquipmentDropPrefabRepairHelper.EnsureCustomPrefabsReadyInObjectDB(ObjectDB.instance);
            }
        }

        private void RegisterLocalizations()
        {
            // Keys carry no leading $, while RegisterDualAxeWeapon passes $-prefixed tokens such
            // as $item_axedual_swamp, which the game resolves against these keys.
            var loc = LocalizationManager.Instance.GetLocalization();
            string lang = "English";
            loc.AddTranslation(lang, new Dictionary<string, string> 
            { 
                { "item_axedual_swamp", "Bogroot Twin Axes" },
                { "item_axedual_swamp_desc", "An asymmetric pair of Swamp war-axes: a rune-etched forged iron blade for the off-hand and a cursed Draugr axe bound in living bog roots dripping with toxic guck." },
                { "item_axedual_plains", "Berserker's Fang Axes" },
                { "item_axedual_plains_desc", "Brutal Fuling Berserker twin war-axes forged from dark emerald Black Metal, armed with armor-splitting back-spikes and studded with predator fangs." }
            });

            // The Russian table uses the same four keys, so both languages cover both items.
            string langRu = "Russian";
            loc.AddTranslation(langRu, new Dictionary<string, string> 
            { 
                { "item_axedual_swamp", "Корнерубы Топей" },
                { "item_axedual_swamp_desc", "Асимметричная пара болотных топоров: кованая железная секира со скандинавскими рунами для левой руки и проклятое лезвие драугров на живом корневище, сочащееся ядовитой слизью." },
                { "item_axedual_plains", "Клыкастые Топоры Берсерка" },
                { "item_axedual_plains_desc", "Свирепые парные топоры берсерка фулингов из тёмно-изумрудного чёрного металла с пробивными шипами-клевцами на обухе и ошейником из хищных клыков." }
            });
        }

        /// <summary>
        /// Runs each time OnVanillaPrefabsAvailable fires. The order matters: assets are loaded, a
        /// donor is chosen, its hand pose is cached into static fields, and only then are the two
        /// items cloned, because each skinned mesh is built from those fields. Any exception,
        /// including one thrown while decompressing a mesh, is caught and logged, and
        /// m_itemsRegistered stays false.
        /// </summary>
        private void RegisterCustomDualAxes()
        {
            if (!IsActive) return;

            try
            {
                // Both checks are needed: the flag alone would skip registration after the item
                // manager lost the item, and the lookup alone has nothing to say on the first run.
                if (m_itemsRegistered && ItemManager.Instance.GetItem(SwampPrefabName) != null) return;

                // The shader is taken from a vanilla weapon's material so the custom materials
                // shade like vanilla items; EnsureAssetsLoaded uses it only for asset sets it
                // still has to build.
                Shader valheimShader = FindValheimStandardShader();
                EnsureAssetsLoaded(valheimShader);

                // AxeBerzerkr is the preferred donor and AxeEarly the fallback; if neither exists,
                // registration stops with an error.
                string donorName = "AxeBerzerkr";
                if (PrefabManager.Instance.GetPrefab(donorName) == null) donorName = "AxeEarly";

                GameObject donor = PrefabManager.Instance.GetPrefab(donorName);
                if (donor == null)
                {
                    if (ModLogger != null) ModLogger.LogError("Could not find vanilla dual axe donor prefab (AxeBerzerkr / AxeEarly)!");
                    return;
                }

                // The donor is measured once and the result is shared by both axes, which clone
                // the same donor.
                CacheVanillaDualAxePoseFromDonor(donor);

                // Length in meters is the base length times the clamped scale. Swamp at scale 1.0
                // gives 0.76 m, scale 5.0 clamps to 3.0 and gives 2.28 m, and scale 0.1 clamps to
                // 0.25 and gives 0.19 m.
                float swampLen = 0.76f * Mathf.Clamp(SwampVisualScale.Value, 0.25f, 3.0f);
                float plainsLen = 0.87f * Mathf.Clamp(PlainsVisualScale.Value, 0.25f, 3.0f);

                // Clone the donor and override its settings at creation time
                RegisterDualAxeWeapon(
                    SwampPrefabName, donorName, "$item_axedual_swamp", "$item_axedual_swamp_desc",
                    s_swampIcon, s_swampRightMesh, s_swampRightMat, s_swampLeftMesh, s_swampLeftMat,
                    swampLen, true, SwampMinStationLevel.Value, SwampRecipeConfig.Value,
                    SwampSlashDamage.Value, SwampSlashPerLevel.Value, SwampPoisonDamage.Value, SwampPoisonPerLevel.Value,
                    SwampChopDamage.Value, SwampChopPerLevel.Value,
                    2, 28f, 20f, 35f, 175f, 12f, 24f);

                // The Plains call passes zero poison damage and zero poison per level, no glow
                // light, tool tier 4, and larger values for the last six arguments. In order these
                // are blockPower, deflectionForce, attackForce, maxDurability, attackStamina and
                // secondaryStamina.
                RegisterDualAxeWeapon(
                    PlainsPrefabName, donorName, "$item_axedual_plains", "$item_axedual_plains_desc",
                    s_plainsIcon, s_plainsRightMesh, s_plainsRightMat, s_plainsLeftMesh, s_plainsLeftMat,
                    plainsLen, false, PlainsMinStationLevel.Value, PlainsRecipeConfig.Value,
                    PlainsSlashDamage.Value, PlainsSlashPerLevel.Value, 0f, 0f,
                    PlainsChopDamage.Value, PlainsChopPerLevel.Value,
                    4, 42f, 30f, 45f, 200f, 14f, 28f);

                // Set only after both registration calls return without throwing.
                m_itemsRegistered = true;
                if (ModLogger != null) ModLogger.LogInfo("Registered custom dual axes cleanly: AxeDualSwamp and AxeDualPlains");
            }
            catch (Exception e)
            {
                if (ModLogger != null) ModLogger.LogError("Failed to register custom dual axes: " + e);
            }
        }

        /// <summary>
        /// Finds the donor's main skinned body under attach_skin, picks its two hand bones, bakes
        /// the posed mesh, and extracts a rotation, grip point and pommel ratio for each hand into
        /// the static cache. Every early return leaves s_cachedVanillaPoseValid false, which sends
        /// BuildHandToMeshMatrix to the skeleton-based fallback.
        /// </summary>
        private void CacheVanillaDualAxePoseFromDonor(GameObject donorPrefab)
        {
            s_cachedVanillaPoseValid = false;
            Transform attachSkin = donorPrefab.transform.Find("attach_skin");
            if (attachSkin == null) return;

            // Inactive children are included. The first renderer with at least 32 vertices whose
            // name lacks "glow" becomes the body, which passes over small emissive stripe meshes.
            SkinnedMeshRenderer[] donorSmrs = attachSkin.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            SkinnedMeshRenderer donorBodySmr = null;
            for (int i = 0; i < donorSmrs.Length; i++)
            {
                if (donorSmrs[i] != null && donorSmrs[i].sharedMesh != null && donorSmrs[i].sharedMesh.vertexCount >= 32 && !donorSmrs[i].name.ToLowerInvariant().Contains("glow"))
                {
                    donorBodySmr = donorSmrs[i];
                    break;
                }
            }

            if (donorBodySmr == null) return;

            Mesh donorMesh = donorBodySmr.sharedMesh;
            Transform[] bones = donorBodySmr.bones;
            Matrix4x4[] bindposes = donorMesh.bindposes;

            // Bone selection needs both the bones and the bindposes; if either is missing, nothing
            // is cached.
            if (bones == null || bindposes == null || bones.Length == 0 || bindposes.Length == 0) return;

            // The weights are read once and reused for bone selection and for clustering both
            // hands' vertices.
            BoneWeight[] allWeightsCached = ExtractBoneWeightsReliable(donorMesh);

            SelectWeaponBoneIndices(bones, bindposes, allWeightsCached, out int rightIdx, out int leftIdx);
            s_cachedRightBoneIdx = rightIdx;
            s_cachedLeftBoneIdx = leftIdx;

            // ===================================================================================
            // BAKE THE POSED SKINNED MESH TO EXTRACT THE EXACT AXE ORIENTATION & GRIP GEOMETRY
            // ===================================================================================
            Mesh bakedMesh = new Mesh();
            Vector3[] bakedVerts = null;
            int[] bakedTris = null;
            try
            {
                // BakeMesh snapshots the skinned vertices in their current pose relative to the
                // renderer transform; passing true includes that transform's scale.
                donorBodySmr.BakeMesh(bakedMesh, true);
                bakedVerts = bakedMesh.vertices;
                bakedTris = bakedMesh.triangles;
            }
            catch (Exception e)
            {
                if (ModLogger != null) ModLogger.LogWarning("[NewDualAxes] BakeMesh on donor failed: " + e.Message);
            }
            finally
            {
                // Mesh.vertices and Mesh.triangles return copies, so the temporary mesh can be
                // destroyed as soon as they are read.
                UnityEngine.Object.Destroy(bakedMesh);
            }

            // Fewer than 24 baked vertices counts as too little geometry to split into two axes.
            if (bakedVerts == null || bakedVerts.Length < 24)
            {
                if (ModLogger != null) ModLogger.LogWarning("[NewDualAxes] BakeMesh returned insufficient vertices (" + (bakedVerts == null ? 0 : bakedVerts.Length) + ")");
                return;
            }

            // The two calls swap their bone arguments, so each one clusters its own bone's
            // vertices and uses the other bone to divide space.
            bool rightOk = ExtractSingleHandPoseFromBaked(donorBodySmr, bones, rightIdx, leftIdx, bakedVerts, bakedTris, allWeightsCached, out s_cachedRightRotInBone, out s_cachedRightGripInBone, out s_cachedRightPommelRatio, "Right");
            bool leftOk = ExtractSingleHandPoseFromBaked(donorBodySmr, bones, leftIdx, rightIdx, bakedVerts, bakedTris, allWeightsCached, out s_cachedLeftRotInBone, out s_cachedLeftGripInBone, out s_cachedLeftPommelRatio, "Left");

            s_cachedVanillaPoseValid = rightOk && leftOk;
        }

        /// <summary>
        /// Isolates the vertices of one axe, expresses them relative to the hand bone, and fits a
        /// shaft and blade frame to them. Returns false, with identity rotation, zero grip and a
        /// 0.33 ratio in the outputs, when the bone index is invalid or fewer than 12 vertices can
        /// be isolated.
        /// </summary>
        private bool ExtractSingleHandPoseFromBaked(
            SkinnedMeshRenderer smr,
            Transform[] bones,
            int boneIdx,
            int otherBoneIdx,
            Vector3[] bakedVerts,
            int[] bakedTris,
            BoneWeight[] weights,
            out Quaternion rotInBone,
            out Vector3 gripInBoneMeters,
            out float pommelRatio,
            string sideLabel)
        {
            rotInBone = Quaternion.identity;
            gripInBoneMeters = Vector3.zero;
            pommelRatio = 0.33f;

            if (boneIdx < 0 || boneIdx >= bones.Length || bones[boneIdx] == null) return false;

            Transform bone = bones[boneIdx];
            Transform otherBone = (otherBoneIdx >= 0 && otherBoneIdx < bones.Length) ? bones[otherBoneIdx] : null;

            Mesh localMesh = new Mesh();
            Vector3[] localVerts = null;
            try
            {
                // A second, unscaled bake is attempted; if it throws, the failure is ignored and
                // the scaled bake is used instead.
                smr.BakeMesh(localMesh, false);
                localVerts = localMesh.vertices;
            }
            catch { }
            finally
            {
                UnityEngine.Object.Destroy(localMesh);
            }

            // The unscaled bake is used only when it has exactly as many vertices as the scaled
            // bake, since weights are indexed by vertex. It is paired with a position-and-rotation
            // matrix without scale; otherwise the scaled bake is paired with the renderer's full
            // local-to-world matrix.
            Vector3[] meshVerts = (localVerts != null && localVerts.Length == bakedVerts.Length) ? localVerts : bakedVerts;
            Matrix4x4 l2w = (localVerts != null && localVerts.Length == bakedVerts.Length)
                ? Matrix4x4.TRS(smr.transform.position, smr.transform.rotation, Vector3.one)
                : smr.transform.localToWorldMatrix;

            // Each point stored below is a world offset from the bone origin rotated into the
            // bone's frame, so units stay in meters while the axes follow the bone.
            List<Vector3> clusterLocal = new List<Vector3>(meshVerts.Length / 2);
            Quaternion invBoneRot = Quaternion.Inverse(bone.rotation);
            Vector3 boneWorldPos = bone.position;

            // =====================================================================================
            // MULTI-PASS CLUSTER ISOLATION
            // =====================================================================================
            // Pass 1: Bone weight assignment. Keep the vertices whose combined weight on this hand
            // bone is at least 0.45.
            if (weights != null && weights.Length == meshVerts.Length)
            {
                for (int vi = 0; vi < meshVerts.Length; vi++)
                {
                    BoneWeight bw = weights[vi];
                    float w = 0f;
                    if (bw.boneIndex0 == boneIdx) w += bw.weight0;
                    if (bw.boneIndex1 == boneIdx) w += bw.weight1;
                    if (bw.boneIndex2 == boneIdx) w += bw.weight2;
                    if (bw.boneIndex3 == boneIdx) w += bw.weight3;

                    // The weight is summed over the four slots: a vertex with 0.3 and 0.2 on this
                    // bone totals 0.5 and is kept, while one with only 0.4 is dropped. The weights
                    // must line up with the mesh vertices, which the length check above ensures.
                    if (w >= 0.45f)
                    {
                        Vector3 worldV = l2w.MultiplyPoint3x4(meshVerts[vi]);
                        clusterLocal.Add(invBoneRot * (worldV - boneWorldPos));
                    }
                }
            }

            // Pass 2: If Pass 1 returned insufficient cluster count, fall back to spatial isolation
            if (clusterLocal.Count < 12)
            {
                // Points from a pass that found too few are discarded, so the fallback starts from
                // an empty set.
                clusterLocal.Clear();

                // Pass 2b: Verify otherBone distance for localized bone spatial culling
                if (otherBone != null && Vector3.Distance(bone.position, otherBone.position) > 0.02f)
                {
                    // Used only when the two bones are more than 2 cm apart. Each vertex goes to
                    // whichever bone it is nearer, and ties go to this bone.
                    Vector3 otherW = otherBone.position;
                    for (int i = 0; i < meshVerts.Length; i++)
                    {
                        Vector3 worldV = l2w.MultiplyPoint3x4(meshVerts[i]);
                        Vector3 localV = worldV - boneWorldPos;
                        if (localV.sqrMagnitude <= (worldV - otherW).sqrMagnitude)
                        {
                            clusterLocal.Add(invBoneRot * (worldV - boneWorldPos));
                        }
                    }
                }
                else if (bakedTris != null && bakedTris.Length >= 12)
                {
                    // When the bones coincide or the other bone is missing, the mesh is split by
                    // connectivity: the right hand takes the largest connected piece and the left
                    // the second largest.
                    bool[] mask = SplitConnectedComponentMask(meshVerts, bakedTris, sideLabel == "Right");
                    for (int i = 0; i < meshVerts.Length; i++)
                    {
                        // A null mask means no usable second piece was found, so every vertex is
                        // kept.
                        if (mask == null || mask[i])
                        {
                            Vector3 worldV = l2w.MultiplyPoint3x4(meshVerts[i]);
                            clusterLocal.Add(invBoneRot * (worldV - boneWorldPos));
                        }
                    }
                }
            }

            // Twelve points is the minimum used throughout for a fit; below it this hand's pose is
            // reported as failed.
            if (clusterLocal.Count < 12)
            {
                if (ModLogger != null) ModLogger.LogWarning("[NewDualAxes] Could not isolate " + sideLabel + " axe cluster from BakeMesh (pts=" + clusterLocal.Count + ")");
                return false;
            }

            Vector3[] pts = clusterLocal.ToArray();

            // ===================================================================================
            // EXACT 3D PRINCIPAL AXIS FRAME WITH 100% DONOR LENGTH PROJECTION
            // ===================================================================================
            Vector3 shaftDir;
            Vector3 bladeDir;
            Vector3 gripPointMeters;
            float donorLenMeters;
            ComputeExact3DAxeFrame(pts, bone, out shaftDir, out bladeDir, out gripPointMeters, out donorLenMeters, out pommelRatio);

            // LookRotation maps local +Z onto the blade direction and local +Y onto the shaft,
            // matching how custom meshes are laid out elsewhere: handle along +Y, blade along +Z.
            rotInBone = Quaternion.LookRotation(bladeDir, shaftDir);
            gripInBoneMeters = gripPointMeters;

            if (ModLogger != null)
            {
                ModLogger.LogInfo(string.Format("[NewDualAxes] Extracted EXACT vanilla {0} hand pose from '{1}' ({2} pts): donorLen={3:F3}m, shaftDir={4}, bladeDir={5}, gripMeters={6}, pommelRatio={7:F2}",
                    sideLabel, bone.name, pts.Length, donorLenMeters, shaftDir.ToString("F3"), bladeDir.ToString("F3"), gripPointMeters.ToString("F3"), pommelRatio));
            }

            return true;
        }

        /// <summary>
        /// Mathematically extracts the exact 3D weapon shaft direction, bladed chop direction, and hand center
        /// using full 3-eigenvector principal axis analysis and asymmetric volume-based handedness resolving.
        /// </summary>
        private static void ComputeExact3DAxeFrame(
            Vector3[] pts,
            Transform handBone,
            out Vector3 shaftDir,
            out Vector3 bladeDir,
            out Vector3 gripPointMeters,
            out float donorLenMeters,
            out float pommelRatio)
        {
            // 1. Center points
            Vector3 centroid = Vector3.zero;
            // All points are in the hand bone's frame; the centroid is used only to center the
            // covariance sums.
            for (int i = 0; i < pts.Length; i++) centroid += pts[i];
            centroid /= pts.Length;

            // 2. Compute 3x3 covariance matrix
            float cov00 = 0f, cov01 = 0f, cov02 = 0f, cov11 = 0f, cov12 = 0f, cov22 = 0f;
            // The sums are not divided by the point count; power iteration uses only the
            // direction, so the overall scale does not matter.
            for (int i = 0; i < pts.Length; i++)
            {
                Vector3 d = pts[i] - centroid;
                cov00 += d.x * d.x;
                cov01 += d.x * d.y;
                cov02 += d.x * d.z;
                cov11 += d.y * d.y;
                cov12 += d.y * d.z;
                cov22 += d.z * d.z;
            }

            // 3. Find longest local spatial variance as initial shaft guess
            Vector3 minV = pts[0];
            Vector3 maxV = pts[0];
            for (int i = 1; i < pts.Length; i++)
            {
                minV = Vector3.Min(minV, pts[i]);
                maxV = Vector3.Max(maxV, pts[i]);
            }
            // The longest side of the bounding box seeds the iteration so it does not start
            // perpendicular to the shaft; on ties GetLongestAxis picks x, then y.
            Vector3 ext3d = maxV - minV;
            int longAxis = GetLongestAxis(ext3d);

            // Power iteration: multiplying repeatedly by the covariance converges toward its
            // largest-eigenvalue eigenvector, the direction of greatest spread, which runs along
            // the handle. A step whose product is near zero keeps the previous vector.
            Vector3 v = Vector3.zero;
            v[longAxis] = 1f;

            // 4. Power iteration to find the dominant 3D shaft eigenvector (24 steps)
            for (int iter = 0; iter < 24; iter++)
            {
                Vector3 next = new Vector3(
                    cov00 * v.x + cov01 * v.y + cov02 * v.z,
                    cov01 * v.x + cov11 * v.y + cov12 * v.z,
                    cov02 * v.x + cov12 * v.y + cov22 * v.z);
                if (next.sqrMagnitude > 1e-12f) v = next.normalized;
            }
            shaftDir = v.normalized;

            // 5. Symmetrical extent projection along exact 3D axis
            float projMin = float.MaxValue;
            float projMax = float.MinValue;
            // Projections are measured from the bone origin, not the centroid, so projMin is
            // usually negative when the bone sits partway along the axe.
            for (int i = 0; i < pts.Length; i++)
            {
                float along = Vector3.Dot(pts[i], shaftDir);
                if (along < projMin) projMin = along;
                if (along > projMax) projMax = along;
            }
            // For projections of −0.20 and 0.56 the length is 0.76 m and the midpoint 0.18. The 5
            // cm floor keeps later divisions by the length away from zero.
            donorLenMeters = Mathf.Max(0.05f, projMax - projMin);
            float midAlong = 0.5f * (projMin + projMax);

            // 6. Symmetric asymmetric-volume pommel/blade resolution
            float volHigh = 0f;
            float volLow = 0f;
            // Whatever their names suggest, volHigh holds the largest squared distance from the
            // shaft line among points below the midpoint, and volLow the largest among points
            // above it. The shaft line passes through the bone origin.
            for (int i = 0; i < pts.Length; i++)
            {
                float along = Vector3.Dot(pts[i], shaftDir);
                Vector3 perp = pts[i] - shaftDir * along;
                float mag2 = perp.sqrMagnitude;
                if (along < midAlong)
                {
                    if (mag2 > volHigh) volHigh = mag2;
                }
                else
                {
                    if (mag2 > volLow) volLow = mag2;
                }
            }

            // Pommel is ALWAYS the narrower side!
            if (volHigh > volLow * 1.15f)
            {
                // The lower half is more than 15% wider, so the shaft is reversed and the range
                // mirrored. This puts the wider head at the positive end and the narrower end at
                // projMin; for example −0.20..0.56 becomes −0.56..0.20.
                shaftDir = -shaftDir;
                float tmp = projMin;
                projMin = -projMax;
                projMax = -tmp;
            }
            else if (Mathf.Abs(volLow - volHigh) <= volLow * 0.15f)
            {
                // Dual-wedge symmetry fallback: measure maximum transverse radius reach
                if (Mathf.Abs(projMin) > Mathf.Abs(projMax))
                {
                    // When the halves differ by no more than 15% they cannot be told apart, so the
                    // end farther from the bone goes to the positive side; for example −0.50..0.26
                    // becomes −0.26..0.50.
                    shaftDir = -shaftDir;
                    float tmp = projMin;
                    projMin = -projMax;
                    projMax = -tmp;
                }
            }

            // 7. Ultra-precise orthogonal spine axis via 2nd eigenvector iteration
            float midSlice = projMin + 0.08f * donorLenMeters;
            // The handle slice runs from 8% to 48% of the length above projMin. The mean
            // perpendicular offset of its points, spineOrigin, locates the handle's center line
            // relative to the shaft line through the bone. With a length of 0.76 starting at
            // −0.20, the slice is −0.139..0.165.
            float axStart = projMin + 0.48f * donorLenMeters;
            Vector3 spineOrigin = Vector3.zero;
            int originCount = 0;
            for (int i = 0; i < pts.Length; i++)
            {
                float along = Vector3.Dot(pts[i], shaftDir);
                if (along >= midSlice && along <= axStart)
                {
                    spineOrigin += pts[i] - shaftDir * along;
                    originCount++;
                }
            }
            if (originCount > 0) spineOrigin /= originCount;

            // Points beyond 58% of the length (0.241 in the same example) are taken as the head.
            // Their perpendicular offsets from the handle line fill a second covariance whose main
            // direction is the blade's reach.
            float sliceStart = projMin + 0.58f * donorLenMeters;
            float b00 = 0f, b01 = 0f, b02 = 0f, b11 = 0f, b12 = 0f, b22 = 0f;
            Vector3 bMean = Vector3.zero;
            int bladeCount = 0;
            for (int i = 0; i < pts.Length; i++)
            {
                float along = Vector3.Dot(pts[i], shaftDir);
                if (along >= sliceStart)
                {
                    Vector3 perp = pts[i] - shaftDir * along - spineOrigin;
                    b00 += perp.x * perp.x;
                    b01 += perp.x * perp.y;
                    b02 += perp.x * perp.z;
                    b11 += perp.y * perp.y;
                    b12 += perp.y * perp.z;
                    b22 += perp.z * perp.z;
                    bMean += perp;
                    bladeCount++;
                }
            }

            // The seed is perpendicular to the shaft. The reference axis switches from right to up
            // when the shaft lies close to x, so the cross product cannot vanish.
            Vector3 defaultSpine = (Mathf.Abs(shaftDir.x) < 0.8f) ? Vector3.Cross(shaftDir, Vector3.right) : Vector3.Cross(shaftDir, Vector3.up);
            Vector3 w = defaultSpine.normalized;
            // The same power iteration, kept in the plane normal to the shaft: the shaft component
            // is removed after each multiply so w stays perpendicular to it.
            for (int iter = 0; iter < 20; iter++)
            {
                Vector3 next = new Vector3(
                    b00 * w.x + b01 * w.y + b02 * w.z,
                    b01 * w.x + b11 * w.y + b12 * w.z,
                    b02 * w.x + b12 * w.y + b22 * w.z);
                next -= shaftDir * Vector3.Dot(next, shaftDir);
                if (next.sqrMagnitude > 1e-12f) w = next.normalized;
            }

            // orthoSpine is the handle offset, not w; it is the default reference for choosing the
            // blade's sign below.
            Vector3 orthoSpine = spineOrigin;

            // 9. Bias towards inner/elbow side of the hand
            Vector3 axeSpineOrigin = orthoSpine;
            // When finger bones are found, their average offset replaces the reference, so the
            // blade's sign is chosen to face the finger side of the hand.
            if (handBone != null && handBone.childCount > 0)
            {
                Quaternion handBoneInvRot = Quaternion.Inverse(handBone.rotation);
                Vector3 avgFingerLocalOffset = Vector3.zero;
                int fingerCountFound = 0;

                for (int c = 0; c < handBone.childCount; c++)
                {
                    Transform child = handBone.GetChild(c);
                    if (child == null) continue;
                    string dlower = child.name.ToLowerInvariant();
                    if (dlower.Contains("index") || dlower.Contains("middle") || dlower.Contains("ring") || dlower.Contains("pinky"))
                    {
                        avgFingerLocalOffset += handBoneInvRot * (child.position - handBone.position);
                        fingerCountFound++;
                    }
                }

                if (fingerCountFound > 0 && avgFingerLocalOffset.sqrMagnitude > 1e-06f)
                {
                    axeSpineOrigin = avgFingerLocalOffset / fingerCountFound;
                }
            }

            // An eigenvector has no set sign, so w is flipped to agree with the reference's
            // component perpendicular to the shaft. If that component is too small, the sign is
            // left as the iteration produced it.
            if (axeSpineOrigin.sqrMagnitude > 1e-06f)
            {
                Vector3 perpToShaft = axeSpineOrigin - shaftDir * Vector3.Dot(axeSpineOrigin, shaftDir);
                if (perpToShaft.sqrMagnitude > 1e-06f)
                {
                    if (Vector3.Dot(w, perpToShaft) < 0f) w = -w;
                }
            }
            else
            {
                // With no usable reference, the sign is chosen so that w points toward the side
                // where head points reach farther from the handle line.
                float maxFwd = 0f;
                float maxBack = 0f;
                for (int i = 0; i < pts.Length; i++)
                {
                    float along = Vector3.Dot(pts[i], shaftDir);
                    if (along >= sliceStart)
                    {
                        Vector3 perp = pts[i] - shaftDir * along - orthoSpine;
                        float proj = Vector3.Dot(perp, w);
                        if (proj > maxFwd) maxFwd = proj;
                        if (-proj > maxBack) maxBack = -proj;
                    }
                }
                if (maxBack > maxFwd) w = -w;
            }

            bladeDir = w.normalized;

            // 10. Dynamically project exact palm contact point
            pommelRatio = Mathf.Clamp(-projMin / donorLenMeters, 0.05f, 0.65f);
            // pommelRatio, set on the line above, is the share of the length below the bone: −0.20
            // over 0.76 gives 0.26, clamped to 0.05..0.65. palmAlongProj stays at 0, the bone
            // origin, when no finger bones are found.
            float palmAlongProj = 0f;
            if (handBone != null && handBone.childCount > 0)
            {
                Quaternion handBoneInvRot = Quaternion.Inverse(handBone.rotation);
                Vector3 palmAccum = Vector3.zero;
                int palmCount = 0;
                for (int c = 0; c < handBone.childCount; c++)
                {
                    Transform child = handBone.GetChild(c);
                    if (child == null) continue;
                    string dlower = child.name.ToLowerInvariant();
                    if (dlower.Contains("index") || dlower.Contains("middle") || dlower.Contains("ring") || dlower.Contains("pinky") || dlower.Contains("little"))
                    {
                        palmAccum += handBoneInvRot * (child.position - handBone.position);
                        palmCount++;
                    }
                }
                if (palmCount > 0)
                {
                    Vector3 localAvgFingerPos = palmAccum / palmCount;
                    palmAlongProj = Vector3.Dot(localAvgFingerPos, shaftDir);
                }
            }

            // The grip is kept at least 12% of the length above the pommel end and 35% below the
            // head end. With −0.20..0.56 and a length of 0.76 the window is −0.109..0.294, so a
            // palm at 0.35 is pulled back to 0.294.
            float safeGripAlong = Mathf.Clamp(palmAlongProj, projMin + 0.12f * donorLenMeters, projMax - 0.35f * donorLenMeters);
            // The grip lies on the handle center line, starting at spineOrigin and moved along the
            // shaft.
            gripPointMeters = spineOrigin + shaftDir * safeGripAlong;
        }

        /// <summary>
        /// Partitions mesh triangles into two disconnected target labels (left or right half), ensuring
        /// strict support for connected single-mesh geometry or completely separate left/right skinned meshes.
        /// Uses Union-Find for connected components and coordinates-based welding for split meshes.
        /// </summary>
        private static bool[] SplitConnectedComponentMask(Vector3[] verts, int[] tris, bool pickFirst)
        {
            // Returns a per-vertex mask of the largest connected piece when pickFirst is true and
            // the second largest otherwise. Returns null when there are fewer than two pieces or
            // the second has fewer than 12 vertices. Vertices at the same quantized position are
            // joined first, so seams split for UVs or normals do not break a piece in two.
            int n = verts.Length;
            int[] parent = new int[n];
            for (int i = 0; i < n; i++) parent[i] = i;

            Dictionary<long, int> weldMap = new Dictionary<long, int>(n);
            for (int i = 0; i < n; i++)
            {
                Vector3 v = verts[i];
                // Positions are rounded to a 0.5 mm grid (2000 steps per unit) and hashed with
                // three large multipliers; the first vertex stored at a key is the one later
                // vertices join.
                long qx = (long)Mathf.RoundToInt(v.x * 2000f);
                long qy = (long)Mathf.RoundToInt(v.y * 2000f);
                long qz = (long)Mathf.RoundToInt(v.z * 2000f);
                long key = (qx * 73856093L) ^ (qy * 19349663L) ^ (qz * 83492791L);

                if (weldMap.TryGetValue(key, out int existing))
                {
                    UnionSet(parent, i, existing);
                }
                else
                {
                    weldMap[key] = i;
                }
            }

            // Each triangle joins its three corners; the bounds check skips a trailing partial
            // triangle.
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                UnionSet(parent, tris[i], tris[i + 1]);
                UnionSet(parent, tris[i + 1], tris[i + 2]);
            }

            // FindSet is called for every vertex, which also flattens paths before the mask pass.
            Dictionary<int, int> setCounts = new Dictionary<int, int>();
            for (int i = 0; i < n; i++)
            {
                int root = FindSet(parent, i);
                setCounts.TryGetValue(root, out int c);
                setCounts[root] = c + 1;
            }

            int rootA = -1;
            int rootB = -1;
            int countA = 0;
            int countB = 0;
            // The two largest sizes are tracked in one pass, and a new maximum demotes the old one
            // to second place. A tie with the leader goes to second place, and a tie with second
            // place keeps the earlier entry, so dictionary order decides between equal sizes.
            foreach (var kvp in setCounts)
            {
                if (kvp.Value > countA)
                {
                    rootB = rootA;
                    countB = countA;
                    rootA = kvp.Key;
                    countA = kvp.Value;
                }
                else if (kvp.Value > countB)
                {
                    rootB = kvp.Key;
                    countB = kvp.Value;
                }
            }

            if (rootA < 0 || rootB < 0 || countB < 12) return null;

            // The choice is by size, not by position: the larger piece always goes to the caller
            // that passes true.
            int targetRoot = pickFirst ? rootA : rootB;
            bool[] mask = new bool[n];
            for (int i = 0; i < n; i++)
            {
                mask[i] = FindSet(parent, i) == targetRoot;
            }
            return mask;
        }

        /// <summary>
        /// Root lookup with path halving: each visited node is pointed at its grandparent, which
        /// flattens the tree over repeated calls. It modifies p.
        /// </summary>
        private static int FindSet(int[] p, int x)
        {
            while (p[x] != x) { p[x] = p[p[x]]; x = p[x]; }
            return x;
        }

        /// <summary>
        /// Links a's root under b's root. No rank or size is kept, so the shape of the tree depends
        /// on call order.
        /// </summary>
        private static void UnionSet(int[] p, int a, int b)
        {
            int ra = FindSet(p, a);
            int rb = FindSet(p, b);
            if (ra != rb) p[ra] = rb;
        }

        /// <summary>
        /// Clones the donor, swaps its visuals, overwrites the item's shared data, and registers it
        /// with a Forge recipe. The stat arguments are set as absolute values on the clone. Weight,
        /// max quality, timed-block bonus, and the per-level increments for block power, deflection
        /// and durability are fixed here and are the same for both axes.
        /// </summary>
        private void RegisterDualAxeWeapon(
            string prefabName, string donorPrefabName,
            string nameToken, string descToken, Sprite icon,
            Mesh rightMesh, Material rightMat, Mesh leftMesh, Material leftMat,
            float targetWorldLengthMeters, bool addPoisonGlowLight, int minStationLevel, string recipeString,
            float slashDmg, float slashPerLvl,
            float poisonDmg, float poisonPerLvl,
            float chopDmg, float chopPerLvl,
            int toolTier, float blockPower, float deflectionForce, float attackForce,
            float maxDurability, float attackStamina, float secondaryStamina)
        {
            // A null clone is only logged, and the item is then simply absent.
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(prefabName, donorPrefabName);
            if (prefab == null)
            {
                if (ModLogger != null) ModLogger.LogError("CreateClonedPrefab returned null for " + prefabName);
                return;
            }

            // The scale is reset to 1 so the length fitting below is not multiplied by any donor
            // scale, and an inactive clone is activated.
            prefab.transform.localScale = Vector3.one;
            if (!prefab.activeSelf) prefab.SetActive(true);

            // Meshes, materials and colliders are replaced on the clone before its item data is
            // edited.
            ApplyCustomDualAxeVisuals(prefab, rightMesh, rightMat, leftMesh, leftMat, targetWorldLengthMeters, addPoisonGlowLight);

            ItemDrop dropComponent = prefab.GetComponent<ItemDrop>();
            if (dropComponent != null && dropComponent.m_itemData != null && dropComponent.m_itemData.m_shared != null)
            {
                // The drop prefab points at the clone itself, so a dropped item spawns this item
                // and not the donor.
                dropComponent.m_itemData.m_dropPrefab = prefab;
                var shared = dropComponent.m_itemData.m_shared;

                shared.m_name = nameToken;
                shared.m_description = descToken;
                if (icon != null) shared.m_icons = new Sprite[] { icon };

                // Max quality 4 allows three upgrades past level 1. Each upgrade adds the
                // per-level damage, so Swamp slash at quality 4 is 65 + 3 × 6 = 83 with the
                // default config.
                shared.m_maxQuality = 4;
                shared.m_weight = 2.5f;
                shared.m_toolTier = toolTier;
                shared.m_skillType = Skills.SkillType.Axes;
                // A value of zero keeps the item's model size independent of its quality.
                shared.m_scaleByQuality = 0f;

                // New damage structs replace the donor's completely, so any damage type not listed
                // here becomes zero; the Plains call passes zero poison.
                shared.m_damages = new HitData.DamageTypes
                {
                    m_slash = slashDmg,
                    m_poison = poisonDmg,
                    m_chop = chopDmg
                };
                shared.m_damagesPerLevel = new HitData.DamageTypes
                {
                    m_slash = slashPerLvl,
                    m_poison = poisonPerLvl,
                    m_chop = chopPerLvl
                };

                shared.m_blockPower = blockPower;
                shared.m_blockPowerPerLevel = 2f;
                shared.m_deflectionForce = deflectionForce;
                shared.m_deflectionForcePerLevel = 5f;
                shared.m_timedBlockBonus = 2f;
                shared.m_attackForce = attackForce;

                shared.m_useDurability = true;
                shared.m_maxDurability = maxDurability;
                shared.m_durabilityPerLevel = 50f;
                shared.m_dlc = "";

                // Any status effect from the donor's attacks is removed.
                shared.m_attackStatusEffect = null;
                shared.m_attackStatusEffectChance = 0f;

                // Each attack is cloned before its stamina cost is set, so the edit goes to a
                // separate Attack object from the one the shared data held before.
                if (shared.m_attack != null)
                {
                    shared.m_attack = shared.m_attack.Clone();
                    shared.m_attack.m_attackStamina = attackStamina;
                }
                if (shared.m_secondaryAttack != null)
                {
                    shared.m_secondaryAttack = shared.m_secondaryAttack.Clone();
                    shared.m_secondaryAttack.m_attackStamina = secondaryStamina;
                }
            }

            // One item is crafted and repaired at the Forge; the minimum station level comes from
            // config.
            ItemConfig cfg = new ItemConfig();
            cfg.Name = nameToken;
            cfg.Description = descToken;
            cfg.Amount = 1;
            cfg.CraftingStation = CraftingStations.Forge;
            cfg.RepairStation = CraftingStations.Forge;
            cfg.MinStationLevel = minStationLevel;
            if (icon != null) cfg.Icons = new Sprite[] { icon };

            ParseAndAddRequirements(cfg, recipeString);

            // Passing false tells Jotunn not to fix mock references on this prefab, which is
            // cloned from a real vanilla prefab.
            CustomItem customItem = new CustomItem(prefab, false, cfg);
            ItemManager.Instance.AddItem(customItem);
        }

        /// <summary>
        /// Parses comma-separated Name:Amount[:PerLevel] entries into requirements. int.TryParse
        /// writes 0 on failure, so the default of 1 is lost: "Iron:abc:5" yields amount 0 with 5
        /// per level and is kept, "Iron:abc" yields 0 and 0 and is dropped, and "Iron" alone is
        /// skipped because it has one field. Empty entries from doubled commas are removed before
        /// parsing.
        /// </summary>
        internal static void ParseAndAddRequirements(ItemConfig cfg, string recipeStr)
        {
            if (string.IsNullOrEmpty(recipeStr)) return;
            string[] parts = recipeStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                string[] sub = part.Trim().Split(':');
                if (sub.Length >= 2)
                {
                    string reqName = sub[0].Trim();
                    int reqAmount = 1;
                    int reqPerLevel = 0;
                    int.TryParse(sub[1].Trim(), out reqAmount);
                    if (sub.Length >= 3) int.TryParse(sub[2].Trim(), out reqPerLevel);

                    if (!string.IsNullOrEmpty(reqName) && (reqAmount > 0 || reqPerLevel > 0))
                    {
                        cfg.AddRequirement(new RequirementConfig(reqName, reqAmount, reqPerLevel, true));
                    }
                }
            }
        }

        /// <summary>
        /// Replaces meshes in the three places the donor keeps them: loose world-drop meshes, the
        /// attach and attach_back groups, and the attach_skin skinned body. In each static group
        /// the first eligible mesh gets the right-hand axe and every later one the left-hand axe,
        /// while the skinned body gets both axes merged into one mesh. The skin root also gets a
        /// DualAxeSkinScaler holding the same meshes, materials, length and glow flag.
        /// </summary>
        private void ApplyCustomDualAxeVisuals(GameObject prefab, Mesh rightMesh, Material rightMat, Mesh leftMesh, Material leftMat, float targetWorldLengthMeters, bool addPoisonGlowLight)
        {
            Transform attRoot = prefab.transform.Find("attach");
            Transform backRoot = prefab.transform.Find("attach_back");
            Transform skinRoot = prefab.transform.Find("attach_skin");

            MeshFilter[] filters = prefab.GetComponentsInChildren<MeshFilter>(true);
            int staticSlot = 0;
            for (int i = 0; i < filters.Length; i++)
            {
                MeshFilter mf = filters[i];
                if (mf == null) continue;
                if (attRoot != null && mf.transform.IsChildOf(attRoot)) continue;
                if (backRoot != null && mf.transform.IsChildOf(backRoot)) continue;
                if (skinRoot != null && mf.transform.IsChildOf(skinRoot)) continue;

                MeshRenderer mr = mf.GetComponent<MeshRenderer>();
                if (mr == null) continue;

                string lname = mf.name.ToLowerInvariant();
                // Glow meshes are hidden; meshes under 24 vertices are left untouched and do not
                // use up a slot.
                if (lname.Contains("glow") || (mf.sharedMesh != null && mf.sharedMesh.vertexCount < 24))
                {
                    // Hide the redundant yellow sword-stripe emissive mesh!
                    if (lname.Contains("glow")) mr.enabled = false;
                    continue;
                }

                Mesh assignedMesh = (staticSlot == 0) ? rightMesh : leftMesh;
                Material assignedMat = (staticSlot == 0) ? rightMat : leftMat;
                ReplaceStaticMeshFilterNormalized(mf, mr, prefab.transform, assignedMesh, assignedMat, targetWorldLengthMeters);
                staticSlot++;
            }

            // Runs after the world-drop meshes are replaced, because it measures their new bounds.
            FitWorldDropColliders(prefab);

            if (attRoot != null)
            {
                ReplaceStaticAttachGroup(attRoot, rightMesh, rightMat, leftMesh, leftMat, targetWorldLengthMeters, addPoisonGlowLight);
            }
            // The back-carried group gets the same axes but no glow light.
            if (backRoot != null)
            {
                ReplaceStaticAttachGroup(backRoot, rightMesh, rightMat, leftMesh, leftMat, targetWorldLengthMeters, false);
            }

            if (skinRoot != null)
            {
                SkinnedMeshRenderer[] smrs = skinRoot.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                bool firstBodySmr = false;
                for (int s = 0; s < smrs.Length; s++)
                {
                    SkinnedMeshRenderer smr = smrs[s];
                    if (smr == null || smr.sharedMesh == null) continue;
                    string lname = smr.name.ToLowerInvariant();

                    // Only the first body-sized skinned mesh is rebuilt; small ones, glow-named
                    // ones and any later body meshes are disabled, so at most one renderer draws
                    // both axes.
                    if (smr.sharedMesh.vertexCount < 32 || lname.Contains("glow") || firstBodySmr)
                    {
                        // Hide YellowStripe and SwordStripe glow highlight meshes completely!
                        smr.enabled = false;
                    }
                    else
                    {
                        BuildDualSkinnedMesh(smr, rightMesh, rightMat, leftMesh, leftMat, targetWorldLengthMeters, prefab.name);
                        firstBodySmr = true;
                    }
                }

                // An existing scaler is reused, so a repeated call updates it instead of adding
                // another component.
                DualAxeSkinScaler scaler = skinRoot.gameObject.GetComponent<DualAxeSkinScaler>();
                if (scaler == null) scaler = skinRoot.gameObject.AddComponent<DualAxeSkinScaler>();
                scaler.PrefabName = prefab.name;
                scaler.TargetWorldLength = targetWorldLengthMeters;
                scaler.RightMesh = rightMesh;
                scaler.RightMat = rightMat;
                scaler.LeftMesh = leftMesh;
                scaler.LeftMat = leftMat;
                scaler.AddPoisonGlow = addPoisonGlowLight;
            }
        }

        /// <summary>
        /// The same replacement as the world-drop pass, limited to one attachment root. Glow meshes
        /// are hidden, trail meshes and meshes under 28 vertices are skipped, the first remaining
        /// mesh is right-handed and the rest left-handed. When requested, the glow light goes only
        /// on the right-hand slot.
        /// </summary>
        private void ReplaceStaticAttachGroup(Transform rootObj, Mesh rightMesh, Material rightMat, Mesh leftMesh, Material leftMat, float targetWorldLengthMeters, bool addPoisonGlowLight)
        {
            MeshFilter[] filters = rootObj.GetComponentsInChildren<MeshFilter>(true);
            int slotIndex = 0;
            for (int i = 0; i < filters.Length; i++)
            {
                MeshFilter mf = filters[i];
                if (mf == null) continue;
                MeshRenderer mr = mf.GetComponent<MeshRenderer>();
                if (mr == null) continue;

                string lname = mf.name.ToLowerInvariant();
                // Hide glow emissive meshes and skip trail meshes
                if (lname.Contains("glow") || lname.Contains("trail"))
                {
                    if (lname.Contains("glow")) mr.enabled = false;
                    continue;
                }

                if (mf.sharedMesh != null && mf.sharedMesh.vertexCount < 28) continue;

                Mesh assignedMesh = (slotIndex == 0) ? rightMesh : leftMesh;
                Material assignedMat = (slotIndex == 0) ? rightMat : leftMat;

                ReplaceStaticMeshFilterNormalized(mf, mr, rootObj, assignedMesh, assignedMat, targetWorldLengthMeters);

                // The light's offset is divided by the mesh transform's scale relative to the
                // group root, so it sits at the same distance in root units whatever the mesh's
                // own scale.
                if (slotIndex == 0 && addPoisonGlowLight)
                {
                    AttachSubtleSwampGlow(mf.transform, GetRelativeScaleMagnitude(mf.transform, rootObj));
                }
                slotIndex++;
            }
        }

        /// <summary>
        /// Re-bakes the custom mesh into the vanilla mesh's local space so it takes the vanilla
        /// orientation, center and target length. The custom mesh is treated as handle along +Y and
        /// blade along +Z. The vanilla bounds' longest axis becomes the handle and the second
        /// longest the blade, each signed by which side of zero the bounds center lies on.
        /// </summary>
        private void ReplaceStaticMeshFilterNormalized(MeshFilter mf, MeshRenderer mr, Transform referenceRoot, Mesh customMesh, Material customMat, float targetWorldLengthMeters)
        {
            float relScale = GetRelativeScaleMagnitude(mf.transform, referenceRoot);
            if (relScale < 0.000001f) relScale = 1f;

            Mesh vanillaMesh = mf.sharedMesh;
            Quaternion rot = Quaternion.identity;
            Vector3 posOffset = Vector3.zero;
            // The target length in the filter's local units: 0.76 m under a transform scaled 0.5
            // relative to the root needs 1.52 local units.
            float localMeshScale = targetWorldLengthMeters / relScale;

            if (vanillaMesh != null && vanillaMesh.bounds.size.sqrMagnitude > 0.00000001f)
            {
                Bounds vb = vanillaMesh.bounds;
                Vector3 s = vb.size;
                int vLong = GetLongestAxis(s);
                int vShort = GetSecondLongestAxis(s, vLong);
                bool containsTipPositive = vb.center[vLong] >= 0f;
                bool bladePositive = vb.center[vShort] >= 0f;

                Vector3 vHandleSide = Vector3.zero;
                vHandleSide[vLong] = containsTipPositive ? 1f : -1f;
                Vector3 vBladeSide = Vector3.zero;
                vBladeSide[vShort] = bladePositive ? 1f : -1f;

                // Forward is the blade side and up the handle side, so custom +Z and +Y map onto
                // them; they are different coordinate axes, so they are never parallel.
                rot = Quaternion.LookRotation(vBladeSide, vHandleSide);

                // The offset is chosen so the rotated and scaled custom bounds center lands on the
                // vanilla bounds center, matching the TRS in BakeTransformedMesh, which scales and
                // rotates before it translates.
                Bounds cb = customMesh.bounds;
                float cAnchorLen = Mathf.Max(0.4f, cb.size.y);
                float cHandleNormScale = localMeshScale / cAnchorLen;
                Vector3 rotated = rot * (cb.center * cHandleNormScale);
                posOffset = vb.center - rotated;
            }

            // Custom height is floored at 0.4 units. A 1.9-unit mesh with a local length of 0.76
            // is scaled by 0.4, while a 0.2-unit mesh is scaled as if it were 0.4 tall and comes
            // out at half the target.
            float anchorLen = Mathf.Max(0.4f, customMesh.bounds.size.y);
            float scale = localMeshScale / anchorLen;

            // A new mesh is assigned to this filter; the vanilla mesh asset itself is left
            // unmodified.
            mf.sharedMesh = BakeTransformedMesh(customMesh, posOffset, rot, scale);
            mr.sharedMaterials = new Material[] { customMat };
        }

        /// <summary>
        /// Resizes the root BoxCollider to fit the enabled world-drop meshes so the dropped item's
        /// physics matches its new size. The eight corners of each mesh's local bounds are carried
        /// into prefab space and merged into one box. Meshes under the attach roots and disabled
        /// renderers do not count, and nothing changes when no mesh qualifies.
        /// </summary>
        internal static void FitWorldDropColliders(GameObject prefab)
        {
            Transform att = prefab.transform.Find("attach");
            Transform back = prefab.transform.Find("attach_back");
            Transform skin = prefab.transform.Find("attach_skin");

            Bounds worldBounds = new Bounds(Vector3.zero, Vector3.zero);
            bool hasBounds = false;

            MeshFilter[] filters = prefab.GetComponentsInChildren<MeshFilter>(true);
            Matrix4x4 w2l = prefab.transform.worldToLocalMatrix;

            for (int i = 0; i < filters.Length; i++)
            {
                MeshFilter mf = filters[i];
                if (mf == null || mf.sharedMesh == null) continue;
                if (att != null && mf.transform.IsChildOf(att)) continue;
                if (back != null && mf.transform.IsChildOf(back)) continue;
                if (skin != null && mf.transform.IsChildOf(skin)) continue;

                MeshRenderer mr = mf.GetComponent<MeshRenderer>();
                if (mr != null && mr.enabled)
                {
                    Matrix4x4 localToPrefab = w2l * mf.transform.localToWorldMatrix;
                    Bounds lb = mf.sharedMesh.bounds;
                    Vector3 c = lb.center;
                    Vector3 e = lb.extents;

                    // All eight corners are transformed, so a rotated mesh still gets an enclosing
                    // box in prefab space.
                    for (int ix = -1; ix <= 1; ix += 2)
                    for (int iy = -1; iy <= 1; iy += 2)
                    for (int iz = -1; iz <= 1; iz += 2)
                    {
                        Vector3 vPrefabLocal = localToPrefab.MultiplyPoint3x4(c + new Vector3(ix * e.x, iy * e.y, iz * e.z));
                        if (!hasBounds)
                        {
                            worldBounds = new Bounds(vPrefabLocal, Vector3.zero);
                            hasBounds = true;
                        }
                        else
                        {
                            worldBounds.Encapsulate(vPrefabLocal);
                        }
                    }
                }
            }

            if (!hasBounds) return;

            BoxCollider[] colliders = prefab.GetComponentsInChildren<BoxCollider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                BoxCollider col = colliders[i];
                if (col == null) continue;
                if (att != null && col.transform.IsChildOf(att)) continue;
                if (back != null && col.transform.IsChildOf(back)) continue;
                if (skin != null && col.transform.IsChildOf(skin)) continue;

                // Only box colliders on the prefab root are resized, with each side at least 0.16
                // so a thin axe does not get a nearly flat collider.
                if (col.transform == prefab.transform)
                {
                    col.center = worldBounds.center;
                    col.size = new Vector3(
                        Mathf.Max(0.16f, worldBounds.size.x),
                        Mathf.Max(0.16f, worldBounds.size.y),
                        Mathf.Max(0.16f, worldBounds.size.z));
                }
            }
        }

        /// <summary>
        /// Turns the donor's attach_skin renderer into one skinned mesh holding both custom axes,
        /// with each vertex bound fully to its hand bone. The bindposes are reused unchanged, so
        /// bone indices stay aligned with smr.bones.
        /// </summary>
        internal static void BuildDualSkinnedMesh(
            SkinnedMeshRenderer smr,
            Mesh rightSrc, Material rightMat,
            Mesh leftSrc, Material leftMat,
            float targetWorldLengthMeters, string label)
        {
            Mesh src = smr.sharedMesh;
            if (src == null) return;

            Matrix4x4[] bindposes = src.bindposes;
            Transform[] bones = smr.bones;

            if (bindposes == null || bindposes.Length == 0 || bones == null || bones.Length == 0)
            {
                if (ModLogger != null) ModLogger.LogWarning("attach_skin SkinnedMeshRenderer had no bones/bindposes on " + label);
                return;
            }

            // Bone indices cached from the donor pose pass are reused only when both fit this
            // renderer's bone array; otherwise the bones are selected again from this mesh's
            // weights.
            int rightHandIdx = s_cachedRightBoneIdx;
            int leftHandIdx = s_cachedLeftBoneIdx;

            if (rightHandIdx < 0 || leftHandIdx < 0 || rightHandIdx >= bones.Length || leftHandIdx >= bones.Length)
            {
                BoneWeight[] allWeights = ExtractBoneWeightsReliable(src);
                SelectWeaponBoneIndices(bones, bindposes, allWeights, out rightHandIdx, out leftHandIdx);
            }

            float rightScale = GetBoneWorldScale(bones, rightHandIdx);
            float leftScale = GetBoneWorldScale(bones, leftHandIdx);

            // Clamping keeps the bindpose lookup in range even if an index exceeds the bindpose
            // count.
            Matrix4x4 handToRightMesh = BuildHandToMeshMatrix(
                bindposes[Mathf.Clamp(rightHandIdx, 0, bindposes.Length - 1)],
                rightScale, rightSrc, targetWorldLengthMeters, true,
                (rightHandIdx >= 0 && rightHandIdx < bones.Length) ? bones[rightHandIdx] : null);

            Matrix4x4 handToLeftMesh = BuildHandToMeshMatrix(
                bindposes[Mathf.Clamp(leftHandIdx, 0, bindposes.Length - 1)],
                leftScale, leftSrc, targetWorldLengthMeters, false,
                (leftHandIdx >= 0 && leftHandIdx < bones.Length) ? bones[leftHandIdx] : null);

            Mesh assembled = AssembleDualSkinnedMesh(
                label + "_DualSkinnedMesh", rightSrc, handToRightMesh, rightHandIdx, leftSrc, handToLeftMesh, leftHandIdx, bindposes);

            // The material order matches the submesh order from AssembleDualSkinnedMesh: submesh 0
            // is the right axe and submesh 1 the left axe.
            smr.sharedMesh = assembled;
            smr.sharedMaterials = new Material[] { rightMat, leftMat };
        }

        /// <summary>
        /// Returns a matrix from custom-mesh space into the skinned mesh's rest space. Unity skins
        /// a vertex with bone.localToWorld × bindpose, so the bindpose.inverse here cancels that
        /// term and the axe ends up at bone × meshInBonePose. It is therefore placed, rotated and
        /// scaled in the hand bone's frame whatever the rest pose was.
        /// </summary>
        internal static Matrix4x4 BuildHandToMeshMatrix(
            Matrix4x4 bindpose,
            float boneWorldScale,
            Mesh customMesh,
            float targetWorldLengthMeters,
            bool isRightHand,
            Transform boneTransform)
        {
            if (boneWorldScale < 0.00001f) boneWorldScale = 1f;

            float anchorLen = Mathf.Max(0.4f, customMesh.bounds.size.y);
            float invBoneScale = 1f / boneWorldScale;
            // The scale from custom units to bone-local units: a target of 0.76 m over a 1.9-unit
            // mesh gives 0.4, and under a bone with world scale 0.01 that becomes 40.
            float localMeshScale = (targetWorldLengthMeters / anchorLen) * invBoneScale;

            Quaternion baseRotInBone;
            Vector3 baseGripInBone;

            // The measured donor pose is used when both hands succeeded; otherwise a pose is built
            // from this hand's finger bones.
            if (s_cachedVanillaPoseValid)
            {
                baseRotInBone = isRightHand ? s_cachedRightRotInBone : s_cachedLeftRotInBone;
                baseGripInBone = isRightHand ? s_cachedRightGripInBone : s_cachedLeftGripInBone;
            }
            else
            {
                ComputeSkeletonHandGripFallback(
                    boneTransform, boneWorldScale, isRightHand,
                    out baseRotInBone, out baseGripInBone);
            }

            // APPLY GRIP FINE-TUNING OFFSETS
            Vector3 userPosMeters = (GripPositionOffset != null) ? GripPositionOffset.Value : Vector3.zero;
            Vector3 userRotDegrees = (GripRotationOffset != null) ? GripRotationOffset.Value : Vector3.zero;

            if (userRotDegrees.sqrMagnitude > 0.000001f)
            {
                // Rotation offsets apply in the axe's own frame because they are multiplied on the
                // right. For the left hand Y and Z are negated, so a 10° Y twist on the right
                // becomes −10° on the left.
                Vector3 mirroredRot = isRightHand ? userRotDegrees : new Vector3(userRotDegrees.x, -userRotDegrees.y, -userRotDegrees.z);
                baseRotInBone = baseRotInBone * Quaternion.Euler(mirroredRot);
            }
            // Position offsets are rotated by the final axe rotation, so they are in the axe's
            // frame too; X is negated for the left hand.
            if (userPosMeters.sqrMagnitude > 0.00000001f)
            {
                Vector3 mirroredPos = isRightHand ? userPosMeters : new Vector3(-userPosMeters.x, userPosMeters.y, userPosMeters.z);
                baseGripInBone = baseGripInBone + baseRotInBone * mirroredPos;
            }

            // Grip values are meters in the bone's rotation frame; dividing by the bone scale
            // turns them into bone-local units for the TRS, so 0.085 m under scale 0.01 becomes
            // 8.5.
            Vector3 gripOffsetBoneLocal = baseGripInBone * invBoneScale;
            Matrix4x4 meshInBonePose = Matrix4x4.TRS(gripOffsetBoneLocal, baseRotInBone, Vector3.one * localMeshScale);

            return bindpose.inverse * meshInBonePose;
        }

        /// <summary>
        /// Builds an axe rotation and grip from the hand's finger children when the donor pose
        /// could not be measured: forward runs along the middle finger and up runs across the
        /// knuckles from pinky to index. It needs a middle finger plus an index or a pinky;
        /// otherwise it returns a fixed rotation and a grip 8.5 cm along bone +Y.
        /// </summary>
        internal static void ComputeSkeletonHandGripFallback(
            Transform handBone,
            float boneWorldScale,
            bool isRightHand,
            out Quaternion rotInBone,
            out Vector3 gripInBoneMeters)
        {
            if (handBone != null && handBone.childCount > 0)
            {
                Transform indexChild = null;
                Transform middleChild = null;
                Transform pinkyChild = null;

                // If several children match the same finger name, the last one wins; "little" is
                // accepted as a pinky name.
                for (int i = 0; i < handBone.childCount; i++)
                {
                    Transform child = handBone.GetChild(i);
                    if (child == null) continue;
                    string lk = child.name.ToLowerInvariant();
                    if (lk.Contains("index")) indexChild = child;
                    else if (lk.Contains("middle")) middleChild = child;
                    else if (lk.Contains("pinky") || lk.Contains("little")) pinkyChild = child;
                }

                if (middleChild != null && (indexChild != null || pinkyChild != null))
                {
                    Quaternion invHandRot = Quaternion.Inverse(handBone.rotation);
                    Vector3 middleLocalOffset = invHandRot * (middleChild.position - handBone.position);

                    Vector3 wrapAcross;
                    if (indexChild != null && pinkyChild != null)
                    {
                        // With both index and pinky present, the across-the-hand direction is
                        // measured; with only one of them, a fixed ±Z per hand is used.
                        Vector3 wrapDir = invHandRot * (indexChild.position - pinkyChild.position);
                        wrapAcross = wrapDir.normalized;
                    }
                    else
                    {
                        wrapAcross = isRightHand ? Vector3.forward : Vector3.back;
                    }

                    Vector3 normMiddleDir = middleLocalOffset.normalized;
                    // The middle-finger component is removed so the up vector is perpendicular to
                    // forward.
                    Vector3 normWrap = (wrapAcross - normMiddleDir * Vector3.Dot(wrapAcross, normMiddleDir)).normalized;
                    Vector3 normOut = normWrap;
                    Vector3 normForward = normMiddleDir;

                    rotInBone = Quaternion.LookRotation(normForward, normOut);

                    // The cross product order is swapped for the left hand, so the sideways nudge
                    // points to the mirrored side.
                    Vector3 cross = isRightHand ? Vector3.Cross(normForward, normOut) : Vector3.Cross(normOut, normForward);
                    Vector3 normCross = cross.normalized;

                    // The grip sits 85% of the way toward the middle finger's base, pushed 2.5 cm
                    // sideways.
                    gripInBoneMeters = middleLocalOffset * 0.85f + normCross * 0.025f;
                    return;
                }
            }

            rotInBone = Quaternion.Euler(0f, 90f, -90f);
            gripInBoneMeters = new Vector3(0f, 0.085f, 0f);
        }

        /// <summary>
        /// Compiles a single combined skinned mesh with separate submeshes for each hand,
        /// baking each weapon's local orientation directly into the rest-pose vertex coordinates.
        /// </summary>
        internal static Mesh AssembleDualSkinnedMesh(
            string meshName,
            Mesh rightSrc,
            Matrix4x4 rightToMesh,
            int rightBoneIdx,
            Mesh leftSrc,
            Matrix4x4 leftToMesh,
            int leftBoneIdx,
            Matrix4x4[] bindposes)
        {
            // Each source mesh must have normals and UVs with one entry per vertex, since they are
            // indexed by vertex. Right-hand vertices take indices 0..rV−1 and left-hand vertices
            // follow, so left triangle indices are shifted by that offset.
            Vector3[] rV = rightSrc.vertices;
            Vector3[] rN = rightSrc.normals;
            Vector2[] rU = rightSrc.uv;
            int[] rT = rightSrc.triangles;

            Vector3[] lV = leftSrc.vertices;
            Vector3[] lN = leftSrc.normals;
            Vector2[] lU = leftSrc.uv;
            int[] lT = leftSrc.triangles;

            int totalVerts = rV.Length + lV.Length;
            Vector3[] vertices = new Vector3[totalVerts];
            Vector3[] normals = new Vector3[totalVerts];
            Vector2[] uvs = new Vector2[totalVerts];
            BoneWeight[] boneWeights = new BoneWeight[totalVerts];

            // A negative determinant means the transform mirrors geometry; swapping two indices in
            // each triangle then keeps faces pointing outward.
            bool rightFlip = rightToMesh.determinant < 0f;
            bool leftFlip = leftToMesh.determinant < 0f;

            // Normals use the inverse transpose so they stay perpendicular to surfaces under
            // non-uniform scale, and each one is renormalized.
            Matrix4x4 rightNormalMat = rightToMesh.inverse.transpose;
            Matrix4x4 leftNormalMat = leftToMesh.inverse.transpose;

            for (int i = 0; i < rV.Length; i++)
            {
                vertices[i] = rightToMesh.MultiplyPoint3x4(rV[i]);
                normals[i] = rightNormalMat.MultiplyVector(rN[i]).normalized;
                uvs[i] = rU[i];
                // A single bone at full weight makes each axe move rigidly with its hand.
                boneWeights[i] = new BoneWeight { boneIndex0 = rightBoneIdx, weight0 = 1f };
            }

            int offset = rV.Length;
            for (int i = 0; i < lV.Length; i++)
            {
                int di = offset + i;
                vertices[di] = leftToMesh.MultiplyPoint3x4(lV[i]);
                normals[di] = leftNormalMat.MultiplyVector(lN[i]).normalized;
                uvs[di] = lU[i];
                boneWeights[di] = new BoneWeight { boneIndex0 = leftBoneIdx, weight0 = 1f };
            }

            int[] rightTris = new int[rT.Length];
            for (int i = 0; i < rT.Length; i += 3)
            {
                rightTris[i] = rT[i];
                rightTris[i + 1] = rightFlip ? rT[i + 2] : rT[i + 1];
                rightTris[i + 2] = rightFlip ? rT[i + 1] : rT[i + 2];
            }

            int[] leftTris = new int[lT.Length];
            for (int i = 0; i < lT.Length; i += 3)
            {
                leftTris[i] = offset + lT[i];
                leftTris[i + 1] = offset + (leftFlip ? lT[i + 2] : lT[i + 1]);
                leftTris[i + 2] = offset + (leftFlip ? lT[i + 1] : lT[i + 2]);
            }

            Mesh combined = new Mesh();
            combined.name = meshName;
            // 32-bit indices are needed above 65000 vertices, since 16-bit indices stop at 65535.
            if (totalVerts > 65000) combined.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            combined.vertices = vertices;
            combined.normals = normals;
            combined.uv = uvs;
            combined.boneWeights = boneWeights;
            combined.bindposes = bindposes;
            combined.subMeshCount = 2;
            combined.SetTriangles(rightTris, 0);
            combined.SetTriangles(leftTris, 1);
            combined.RecalculateBounds();
            combined.RecalculateTangents();

            return combined;
        }

        /// <summary>
        /// Averages the absolute lossy scale components, so (0.01, 0.01, −0.01) gives 0.01. Returns
        /// 1 for a missing bone, a bad index or a near-zero scale, so callers can divide by the
        /// result.
        /// </summary>
        internal static float GetBoneWorldScale(Transform[] bones, int idx)
        {
            if (bones != null && idx >= 0 && idx < bones.Length && bones[idx] != null)
            {
                Vector3 ls = bones[idx].lossyScale;
                float avg = (Mathf.Abs(ls.x) + Mathf.Abs(ls.y) + Mathf.Abs(ls.z)) / 3f;
                if (avg > 0.00001f) return avg;
            }
            return 1f;
        }

        /// <summary>
        /// Picks the two weapon-carrying bones. The first choice is the two bones with the most
        /// total vertex weight, each needing more than 1.0, with the side decided by name. The
        /// fallback is name scoring among bones that are not limbs or fingers, and sides still
        /// missing after that default to index 0 or 1.
        /// </summary>
        internal static void SelectWeaponBoneIndices(Transform[] bones, Matrix4x4[] bindposes, BoneWeight[] weights, out int rightIdx, out int leftIdx)
        {
            int bCount = Mathf.Min(bones.Length, bindposes.Length);
            rightIdx = -1;
            leftIdx = -1;

            // Weight sums cover only bones present in both arrays, and at least two are needed.
            if (weights != null && weights.Length > 0 && bCount >= 2)
            {
                float[] accumulated = new float[bCount];
                for (int i = 0; i < weights.Length; i++)
                {
                    BoneWeight bw = weights[i];
                    if (bw.boneIndex0 >= 0 && bw.boneIndex0 < bCount) accumulated[bw.boneIndex0] += bw.weight0;
                    if (bw.boneIndex1 >= 0 && bw.boneIndex1 < bCount) accumulated[bw.boneIndex1] += bw.weight1;
                    if (bw.boneIndex2 >= 0 && bw.boneIndex2 < bCount) accumulated[bw.boneIndex2] += bw.weight2;
                    if (bw.boneIndex3 >= 0 && bw.boneIndex3 < bCount) accumulated[bw.boneIndex3] += bw.weight3;
                }

                int maxIdx = -1, secondIdx = -1;
                // Starting both thresholds at 1.0 means a bone must carry more weight than one
                // fully weighted vertex to qualify.
                float maxWeight = 1.0f, secondWeight = 1.0f;

                for (int i = 0; i < bCount; i++)
                {
                    if (accumulated[i] > maxWeight)
                    {
                        secondIdx = maxIdx;
                        secondWeight = maxWeight;
                        maxIdx = i;
                        maxWeight = accumulated[i];
                    }
                    else if (accumulated[i] > secondWeight)
                    {
                        secondIdx = i;
                        secondWeight = accumulated[i];
                    }
                }

                if (maxIdx >= 0 && secondIdx >= 0)
                {
                    string bName = bones[maxIdx] != null ? bones[maxIdx].name.ToLowerInvariant() : "";
                    string oName = bones[secondIdx] != null ? bones[secondIdx].name.ToLowerInvariant() : "";
                    bool bLeft = bName.Contains("left") || bName.Contains("l_hand") || bName.Contains("hand_l") || bName.EndsWith(".l") || bName.EndsWith("_l");
                    bool oRight = oName.Contains("right") || oName.Contains("r_hand") || oName.Contains("hand_r") || oName.EndsWith(".r") || oName.EndsWith("_r");

                    // The heavier bone is taken as right unless its name reads as left or the
                    // runner-up's reads as right. For example, totals of 300 on a bone named
                    // "hand_l" and 280 on "hand_r" make the first the left bone and the second the
                    // right bone.
                    if (bLeft || oRight) { leftIdx = maxIdx; rightIdx = secondIdx; }
                    else { rightIdx = maxIdx; leftIdx = secondIdx; }
                    return;
                }
            }

            int bestRightScore = -1, bestLeftScore = -1;
            for (int i = 0; i < bCount; i++)
            {
                if (bones[i] == null) continue;
                string bl = bones[i].name.ToLowerInvariant();
                // Limb and finger bones are excluded by substring, so any name containing, for
                // example, "arm" or "ring" is skipped even if it also mentions a hand.
                if (bl.Contains("index") || bl.Contains("thumb") || bl.Contains("middle") || bl.Contains("ring") || bl.Contains("pinky") || bl.Contains("finger") || bl.Contains("toe") || bl.Contains("foot") || bl.Contains("leg") || bl.Contains("upleg") || bl.Contains("shoulder") || bl.Contains("forearm") || bl.Contains("arm")) continue;

                // Scores add up: a bone named "weapon_attach_r" scores 180, "righthand" 90 and
                // "hand.r" 50. Bones that score 0 or have no side marker are not chosen.
                int sc = 0;
                if (bl.Contains("attach")) sc += 100;
                if (bl.Contains("weapon")) sc += 80;
                if (bl == "righthand" || bl == "lefthand" || bl == "mixamorig:righthand" || bl == "mixamorig:lefthand") sc += 90;
                else if (bl.Contains("hand")) sc += 50;

                if (sc == 0) continue;

                bool r = bl.Contains("right") || bl.Contains("r_hand") || bl.Contains("hand_r") || bl.EndsWith(".r") || bl.EndsWith("_r");
                bool l = bl.Contains("left") || bl.Contains("l_hand") || bl.Contains("hand_l") || bl.EndsWith(".l") || bl.EndsWith("_l");

                // bestRightScore and bestLeftScore hold the best score seen so far, not a bone
                // index. A later bone on the same side replaces an earlier one only if it scores
                // strictly higher.
                if (r && sc > bestRightScore) { bestRightScore = sc; rightIdx = i; }
                else if (l && sc > bestLeftScore) { bestLeftScore = sc; leftIdx = i; }
            }

            // Right falls back to index 0. Left falls back to 1 when right is 0 and a second bone
            // exists, and to 0 otherwise, so both can end up as 0.
            if (rightIdx < 0) rightIdx = 0;
            if (leftIdx < 0) leftIdx = (bCount > 1 && rightIdx == 0) ? 1 : 0;
        }

        /// <summary>
        /// Returns index 0, 1 or 2 of the largest component; ties prefer x, then y, so (1, 1, 0.5)
        /// gives 0.
        /// </summary>
        internal static int GetLongestAxis(Vector3 v)
        {
            if (v.x >= v.y && v.x >= v.z) return 0;
            if (v.y >= v.x && v.y >= v.z) return 1;
            return 2;
        }

        /// <summary>
        /// Returns the larger of the two remaining components, so (0.1, 0.8, 0.3) with 1 excluded
        /// gives 2; ties keep the lower index.
        /// </summary>
        internal static int GetSecondLongestAxis(Vector3 v, int excludeAxis)
        {
            int s = (excludeAxis == 1) ? 2 : 1;
            float maxV = -1f;
            for (int i = 0; i < 3; i++)
            {
                if (i != excludeAxis && v[i] > maxV)
                {
                    maxV = v[i];
                    s = i;
                }
            }
            return s;
        }

        /// <summary>
        /// Reads per-vertex weights in three ways and returns the first that works. These are the
        /// list API when it returns one entry per vertex, then the per-vertex weight arrays
        /// compacted to four slots, then the legacy boneWeights property if the mesh is readable.
        /// Returns null for a null mesh or when all three fail.
        /// </summary>
        internal static BoneWeight[] ExtractBoneWeightsReliable(Mesh mesh)
        {
            if (mesh == null) return null;

            try
            {
                List<BoneWeight> list = new List<BoneWeight>(mesh.vertexCount);
                mesh.GetBoneWeights(list);
                if (list.Count == mesh.vertexCount && list.Count > 0) return list.ToArray();
            }
            catch { }

            try
            {
                // Here the weights are stored in one flat array with a count per vertex; weightIdx
                // walks the flat array so each vertex reads its own run.
                var bonesPerVertex = mesh.GetBonesPerVertex();
                var allWeights = mesh.GetAllBoneWeights();
                if (bonesPerVertex.IsCreated && allWeights.IsCreated && bonesPerVertex.Length > 0)
                {
                    BoneWeight[] result = new BoneWeight[bonesPerVertex.Length];
                    int weightIdx = 0;
                    for (int v = 0; v < bonesPerVertex.Length; v++)
                    {
                        int count = bonesPerVertex[v];
                        BoneWeight w = new BoneWeight();
                        if (count > 0 && weightIdx < allWeights.Length)
                        {
                            w.boneIndex0 = allWeights[weightIdx].boneIndex;
                            w.weight0 = allWeights[weightIdx].weight;
                            weightIdx++;
                        }
                        if (count > 1 && weightIdx < allWeights.Length)
                        {
                            w.boneIndex1 = allWeights[weightIdx].boneIndex;
                            w.weight1 = allWeights[weightIdx].weight;
                            weightIdx++;
                        }
                        if (count > 2 && weightIdx < allWeights.Length)
                        {
                            w.boneIndex2 = allWeights[weightIdx].boneIndex;
                            w.weight2 = allWeights[weightIdx].weight;
                            weightIdx++;
                        }
                        if (count > 3 && weightIdx < allWeights.Length)
                        {
                            w.boneIndex3 = allWeights[weightIdx].boneIndex;
                            w.weight3 = allWeights[weightIdx].weight;
                            weightIdx++;
                        }
                        // Weights beyond the fourth are dropped, but weightIdx must still move
                        // past them or every later vertex would read the wrong entries.
                        for (int e = 4; e < count && weightIdx < allWeights.Length; e++, weightIdx++) { }
                        result[v] = w;
                    }
                    return result;
                }
            }
            catch { }

            if (mesh.isReadable) return mesh.boneWeights;
            return null;
        }

        /// <summary>
        /// Averages the lengths of the three basis columns of the child-to-root matrix, so a child
        /// scaled 0.5 under an unscaled root gives 0.5 and rotation has no effect. Returns 1 when
        /// either transform is null.
        /// </summary>
        internal static float GetRelativeScaleMagnitude(Transform child, Transform root)
        {
            if (child == null || root == null) return 1f;
            Matrix4x4 relM = root.worldToLocalMatrix * child.localToWorldMatrix;
            float sxVal = new Vector3(relM.m00, relM.m10, relM.m20).magnitude;
            float syVal = new Vector3(relM.m01, relM.m11, relM.m21).magnitude;
            float szVal = new Vector3(relM.m02, relM.m12, relM.m22).magnitude;
            return (sxVal + syVal + szVal) / 3f;
        }

        /// <summary>
        /// Bakes the offset, rotation and uniform scale into a new mesh's vertices and normals,
        /// copies the UVs, and recalculates bounds and tangents; the source mesh is not modified.
        /// </summary>
        internal static Mesh BakeTransformedMesh(Mesh src, Vector3 offset, Quaternion rot, float scale)
        {
            Mesh bakedMesh = new Mesh();
            bakedMesh.name = src.name + "_Baked";

            Matrix4x4 matrix = Matrix4x4.TRS(offset, rot, Vector3.one * scale);
            Matrix4x4 normalMatrix = matrix.inverse.transpose;
            // Only a negative scale makes the determinant negative and calls for reversed winding;
            // a positive scale leaves the winding as it is.
            bool flipWinding = matrix.determinant < 0f;

            Vector3[] vVertices = src.vertices;
            Vector3[] vNormals = src.normals;
            int[] vTris = src.triangles;

            Vector3[] transVerts = new Vector3[vVertices.Length];
            Vector3[] transNormals = new Vector3[vNormals.Length];
            int[] transTris = new int[vTris.Length];

            for (int i = 0; i < vVertices.Length; i++)
            {
                transVerts[i] = matrix.MultiplyPoint3x4(vVertices[i]);
                transNormals[i] = normalMatrix.MultiplyVector(vNormals[i]).normalized;
            }

            for (int i = 0; i < vTris.Length; i += 3)
            {
                transTris[i] = vTris[i];
                transTris[i + 1] = flipWinding ? vTris[i + 2] : vTris[i + 1];
                transTris[i + 2] = flipWinding ? vTris[i + 1] : vTris[i + 2];
            }

            if (vVertices.Length > 65000) bakedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            bakedMesh.vertices = transVerts;
            bakedMesh.normals = transNormals;
            bakedMesh.uv = src.uv;
            bakedMesh.triangles = transTris;
            bakedMesh.RecalculateBounds();
            bakedMesh.RecalculateTangents();
            return bakedMesh;
        }

        /// <summary>
        /// Adds a dim green point light as a child of the given mesh transform. If a child named
        /// SwampGuckGlow already exists, nothing is added, so repeated visual passes do not stack
        /// lights.
        /// </summary>
        internal static void AttachSubtleSwampGlow(Transform parent, float parentRelScale)
        {
            if (parent == null) return;
            if (parent.Find("SwampGuckGlow") != null) return;
            if (parentRelScale < 0.00001f) parentRelScale = 1f;

            GameObject lightObj = new GameObject("SwampGuckGlow");
            lightObj.transform.SetParent(parent, false);
            // The 0.30 and 0.06 offsets are divided by the parent's relative scale so they keep
            // that size in the group root's units; a parent at scale 0.5 gets 0.60 and 0.12
            // locally.
            lightObj.transform.localPosition = new Vector3(0f, 0.30f / parentRelScale, 0.06f / parentRelScale);

            Light l = lightObj.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = new Color(0.28f, 0.95f, 0.32f, 1.0f);
            l.range = 1.5f;
            l.intensity = 0.5f;
            l.shadows = LightShadows.None;
        }

        /// <summary>
        /// Takes the shader from the first of four vanilla weapon prefabs that has a renderer with
        /// a material, so custom materials match vanilla shading. Otherwise it falls back to
        /// lookups by shader name, which can return null.
        /// </summary>
        internal static Shader FindValheimStandardShader()
        {
            string[] candidates = { "AxeIron", "AxeBlackMetal", "SwordIron", "MaceIron" };
            for (int i = 0; i < candidates.Length; i++)
            {
                GameObject vanillaObj = PrefabManager.Instance.GetPrefab(candidates[i]);
                if (vanillaObj != null)
                {
                    MeshRenderer sampleMr = vanillaObj.GetComponentInChildren<MeshRenderer>(true);
                    if (sampleMr != null && sampleMr.sharedMaterial != null && sampleMr.sharedMaterial.shader != null)
                    {
                        return sampleMr.sharedMaterial.shader;
                    }
                }
            }
            Shader s = Shader.Find("Custom/Piece");
            if (s == null) s = Shader.Find("Standard");
            return s;
        }

        /// <summary>
        /// Each axe's set is loaded only while its right mesh is null, so a failed mesh load is
        /// tried again on the next registration, and that set's other assets are rebuilt then too.
        /// </summary>
        private void EnsureAssetsLoaded(Shader valShader)
        {
            if (s_swampRightMesh == null)
            {
                s_swampRightMesh = LoadEmbeddedMesh("SwampAxe_Right.bin.gz", "SwampAxe_Right");
                s_swampLeftMesh = LoadEmbeddedMesh("SwampAxe_Left.bin.gz", "SwampAxe_Left");
                s_swampIcon = LoadEmbeddedSprite("SwampDualAxes_Icon.png");
                // Only the Swamp right axe gets an emission map, with a green tint multiplied by
                // 1.8 so its channels exceed 1.0. The other three pass null and black, which
                // BuildValheimMaterial turns into zero emission.
                s_swampRightMat = BuildValheimMaterial(valShader, "Mat_SwampAxe_Right", "SwampAxe_Right_Albedo.png", "SwampAxe_Right_Roughness.png", "SwampAxe_Right_Normal.png", "SwampAxe_Right_Emission.png", 0.55f, new Color(0.45f, 1.0f, 0.35f, 1f) * 1.8f);
                s_swampLeftMat = BuildValheimMaterial(valShader, "Mat_SwampAxe_Left", "SwampAxe_Left_Albedo.png", "SwampAxe_Left_Roughness.png", "SwampAxe_Left_Normal.png", null, 0.72f, Color.black);
            }

            if (s_plainsRightMesh == null)
            {
                s_plainsRightMesh = LoadEmbeddedMesh("PlainsAxe_Right.bin.gz", "PlainsAxe_Right");
                s_plainsLeftMesh = LoadEmbeddedMesh("PlainsAxe_Left.bin.gz", "PlainsAxe_Left");
                s_plainsIcon = LoadEmbeddedSprite("PlainsDualAxes_Icon.png");
                s_plainsRightMat = BuildValheimMaterial(valShader, "Mat_PlainsAxe_Right", "PlainsAxe_Right_Albedo.png", "PlainsAxe_Right_Roughness.png", "PlainsAxe_Right_Normal.png", null, 0.78f, Color.black);
                s_plainsLeftMat = BuildValheimMaterial(valShader, "Mat_PlainsAxe_Left", "PlainsAxe_Left_Albedo.png", "PlainsAxe_Left_Roughness.png", "PlainsAxe_Left_Normal.png", null, 0.78f, Color.black);
            }
        }

        /// <summary>
        /// Builds a material on the given shader from embedded textures, setting each property only
        /// if the shader has it, so a shader missing some slots still takes the rest. Metallic and
        /// smoothness come from a map derived from the roughness texture.
        /// </summary>
        internal static Material BuildValheimMaterial(
            Shader shader,
            string matName,
            string albedoRes,
            string roughnessRes,
            string normalRes,
            string emissionRes,
            float baseMetallic,
            Color emissionColor)
        {
            Material mat = new Material(shader);
            mat.name = matName;

            // All maps use point filtering; roughness and normal textures load as linear data,
            // while albedo and emission load as sRGB.
            Texture2D albedo = LoadEmbeddedTexture(albedoRes, false, FilterMode.Point);
            Texture2D rough = LoadEmbeddedTexture(roughnessRes, true, FilterMode.Point);
            Texture2D normal = LoadEmbeddedNormalMap(normalRes, FilterMode.Point);
            Texture2D emission = !string.IsNullOrEmpty(emissionRes) ? LoadEmbeddedTexture(emissionRes, false, FilterMode.Point) : null;
            // Returns null when the roughness texture is missing, in which case the map and its
            // keyword are skipped.
            Texture2D mgMap = BuildMetallicGlossMap(albedo, rough, baseMetallic);

            mat.color = Color.white;
            if (mat.HasProperty("_Color")) mat.SetColor("_Color", Color.white);

            if (albedo != null)
            {
                mat.mainTexture = albedo;
                if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", albedo);
            }

            if (mgMap != null && mat.HasProperty("_MetallicGlossMap"))
            {
                mat.SetTexture("_MetallicGlossMap", mgMap);
                mat.EnableKeyword("_METALLICGLOSSMAP");
            }

            if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", baseMetallic);
            if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", 0.55f);

            if (normal != null && mat.HasProperty("_BumpMap"))
            {
                mat.SetTexture("_BumpMap", normal);
                if (mat.HasProperty("_BumpScale")) mat.SetFloat("_BumpScale", 1.0f);
                mat.EnableKeyword("_NORMALMAP");
            }

            // The emission keyword switches on the shader variant that reads the emission map and
            // color.
            if (emission != null)
            {
                if (mat.HasProperty("_EmissionMap")) mat.SetTexture("_EmissionMap", emission);
                if (mat.HasProperty("_EmissionColor")) mat.SetColor("_EmissionColor", emissionColor);
                if (mat.HasProperty("_EmissiveColor")) mat.SetColor("_EmissiveColor", emissionColor);
                mat.EnableKeyword("_EMISSION");
            }
            else
            {
                if (mat.HasProperty("_EmissionColor")) mat.SetColor("_EmissionColor", Color.black);
            }

            return mat;
        }

        /// <summary>
        /// Turns roughness into a metallic-smoothness map. Smoothness, stored in alpha, is 1 −
        /// roughness, and metal ramps from the full metalPeak at roughness 0.37 or below down to
        /// zero at 0.62. For example, roughness 0.5 gives 0.48 × metalPeak. Only the red channel of
        /// the roughness texture is read.
        /// </summary>
        internal static Texture2D BuildMetallicGlossMap(Texture2D albedo, Texture2D rough, float metalPeak)
        {
            if (rough == null) return null;
            int w = rough.width;
            int h = rough.height;
            Color[] rPixels = rough.GetPixels();
            // Albedo is consulted only when its size matches the roughness texture pixel for
            // pixel.
            Color[] aPixels = (albedo != null && albedo.width == w && albedo.height == h) ? albedo.GetPixels() : null;

            Color[] mgPixels = new Color[rPixels.Length];
            for (int i = 0; i < rPixels.Length; i++)
            {
                float roughV = Mathf.Clamp01(rPixels[i].r);
                float gloss = Mathf.Clamp01(1.0f - roughV);

                float blackness = Mathf.Clamp01((0.62f - roughV) / 0.25f);
                float metal = metalPeak * blackness;

                // Pure copper-tan handle wood mask (suppress metallic glint on wood grains, leather, sinew bindings)
                if (aPixels != null)
                {
                    Color ac = aPixels[i];
                    // Warm, bright albedo pixels, with red above 0.35, green above 0.30 and red
                    // exceeding blue by more than 0.12, keep only 15% of their metal value.
                    if (ac.r > 0.35f && ac.g > 0.30f && (ac.r - ac.b) > 0.12f)
                    {
                        metal = metal * 0.15f;
                    }
                }

                mgPixels[i] = new Color(metal, metal, metal, gloss);
            }

            // Stored linear and point-filtered like the other maps, with smoothness in alpha as
            // the standard metallic workflow reads it.
            Texture2D mg = new Texture2D(w, h, TextureFormat.RGBA32, false, true);
            mg.filterMode = FilterMode.Point;
            mg.wrapMode = TextureWrapMode.Clamp;
            mg.SetPixels(mgPixels);
            mg.Apply();
            return mg;
        }

        /// <summary>
        /// Loads the normal map as linear data and forces every pixel's alpha to 1.
        /// </summary>
        internal static Texture2D LoadEmbeddedNormalMap(string resName, FilterMode filter)
        {
            Texture2D tex = LoadEmbeddedTexture(resName, true, filter);
            if (tex == null) return null;
            Color[] pixels = tex.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                pixels[i] = new Color(c.r, c.g, c.b, 1.0f);
            }
            tex.SetPixels(pixels);
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Decodes an embedded image into a new texture. Returns null when the resource is missing
        /// or decoding fails, and logs any exception as a warning.
        /// </summary>
        internal static Texture2D LoadEmbeddedTexture(string resName, bool linear, FilterMode filter)
        {
            try
            {
                byte[] bytes = ReadEmbeddedBytes(resName);
                if (bytes == null) return null;
                // The 2×2 size is only a starting size; LoadImage resizes the texture to fit the
                // image.
                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false, linear);
                if (ImageConversion.LoadImage(tex, bytes))
                {
                    tex.name = resName;
                    tex.filterMode = filter;
                    tex.wrapMode = TextureWrapMode.Clamp;
                    return tex;
                }
            }
            catch (Exception e)
            {
                if (ModLogger != null) ModLogger.LogWarning("Failed to load texture " + resName + ": " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// The sprite covers the whole texture with a centered pivot, and uses bilinear filtering
        /// unlike the point-filtered material maps.
        /// </summary>
        internal static Sprite LoadEmbeddedSprite(string resName)
        {
            Texture2D tex = LoadEmbeddedTexture(resName, false, FilterMode.Bilinear);
            if (tex == null) return null;
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Reads a gzip-compressed mesh laid out as two little-endian uint32 counts (vertices, then
        /// triangle indices), followed by positions as 3 floats each, normals as 3 floats each, UVs
        /// as 2 floats each, and the indices as uint32. Errors in the stream are not caught here
        /// and propagate to RegisterCustomDualAxes.
        /// </summary>
        internal static Mesh LoadEmbeddedMesh(string resName, string meshName)
        {
            byte[] bytes = ReadEmbeddedBytes(resName);
            if (bytes == null)
            {
                if (ModLogger != null) ModLogger.LogError("Missing embedded mesh resource: " + resName);
                return null;
            }

            // The whole stream is decompressed into memory first, 16 KB at a time.
            using (MemoryStream ms = new MemoryStream(bytes))
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Decompress))
            using (MemoryStream decompressed = new MemoryStream())
            {
                byte[] buf = new byte[16384];
                int rd;
                while ((rd = gz.Read(buf, 0, buf.Length)) > 0) decompressed.Write(buf, 0, rd);
                decompressed.Position = 0;

                using (BinaryReader br = new BinaryReader(decompressed))
                {
                    uint vertCount = br.ReadUInt32();
                    uint triIdxCount = br.ReadUInt32();

                    Vector3[] verts = new Vector3[(int)vertCount];
                    Vector3[] normals = new Vector3[(int)vertCount];
                    Vector2[] uvs = new Vector2[(int)vertCount];
                    int[] tris = new int[(int)triIdxCount];

                    for (int i = 0; i < (int)vertCount; i++) verts[i] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                    for (int i = 0; i < (int)vertCount; i++) normals[i] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                    for (int i = 0; i < (int)vertCount; i++) uvs[i] = new Vector2(br.ReadSingle(), br.ReadSingle());
                    for (int i = 0; i < (int)triIdxCount; i++) tris[i] = (int)br.ReadUInt32();

                    Mesh m = new Mesh();
                    m.name = meshName;
                    // 32-bit indices are switched on above 65000 vertices, before the arrays are
                    // assigned.
                    if (vertCount > 65000u) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                    m.vertices = verts;
                    m.normals = normals;
                    m.uv = uvs;
                    m.triangles = tris;
                    m.RecalculateBounds();
                    m.RecalculateTangents();
                    return m;
                }
            }
        }

        /// <summary>
        /// Returns the named manifest resource of this assembly as bytes, or null when no such
        /// resource exists.
        /// </summary>
        internal static byte[] ReadEmbeddedBytes(string resName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            using (Stream s = asm.GetManifestResourceStream(resName))
            {
                if (s == null) return null;
                byte[] data = new byte[s.Length];
                int read = 0;
                // Read can return fewer bytes than requested, so the loop continues until the
                // buffer is full or the stream ends.
                while (read < data.Length)
                {
                    int r = s.Read(data, read, data.Length - read);
                    if (r <= 0) break;
                    read += r;
                }
                return data;
            }
        }
    }
}
