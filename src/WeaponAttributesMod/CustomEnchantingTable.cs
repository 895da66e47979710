/*
 * Builds and registers, through Jotunn's PrefabManager and PieceManager, a Hammer-built crafting
 * table and four station extensions that bind to it. Each piece is cloned from a stock station
 * prefab, its stock solid colliders and renderers are switched off, and a replacement model is
 * assembled from a GZip-compressed binary mesh resource embedded in the assembly, with one
 * generated material per mesh part and animator components attached to parts matched by name.
 * RegisterCustomTable is the entry point: it finishes and registers the table first, then
 * registers the extensions, passing them the table's CraftingStation and the shader and layer it
 * picked. The static prefab field records a successful registration so later calls return early.
 */
using System;
using System.Linq;
using System.Text;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jotunn.Utils;
using System.Reflection;
using System.IO;
using System.IO.Compression;
using System.Reflection.Emit;
using System.Linq.Expressions;
using Jotunn.Extensions;
using BepInEx.Configuration;

namespace WeaponAttributesMod
{
    /// <summary>
    /// Static registrar whose only state is the two public static fields below, so the icon and the
    /// registration record are shared by every caller.
    /// </summary>
    public static class CustomEnchantingTable
    {
        /// <summary>
        /// Set to the cloned table prefab only after PieceManager.AddPiece has returned; while it
        /// is non-null, RegisterCustomTable returns at once, so the table is registered at most
        /// once.
        /// </summary>
        public static GameObject m_enchantingTablePrefab = null;
        /// <summary>
        /// Holds the table sprite when the embedded PNG loaded; it stays null if the resource is
        /// missing or fails to decode, and nothing in this class resets it.
        /// </summary>
        public static Sprite m_tableIcon = null;

        /// <summary>
        /// Clones a base station, hides its stock visuals, renames and re-icons it, attaches the
        /// custom model, registers it as a Hammer piece, then registers the extensions. Any
        /// exception is caught and logged, so a failure leaves the game without the table instead
        /// of propagating; m_enchantingTablePrefab then stays null and a later call runs the whole
        /// sequence again.
        /// </summary>
        public static void RegisterCustomTable()
        {
            try
            {
                // Both checks come before any cloning: with the plugin inactive nothing is
                // created, and once a table has been registered repeated calls do nothing.
                if (!WeaponAttributesPlugin.IsActive) return;
                if (m_enchantingTablePrefab != null) return;


                // Clone from ArtisanTable (uses "Hammer" piece table naturally)
                GameObject prefab = PrefabManager.Instance.CreateClonedPrefab("piece_enchanting_table", "piece_artisanstation");
                // The artisan station is the preferred base; the workbench is cloned only when
                // that first clone comes back null.
                if (prefab == null)
                {
                    prefab = PrefabManager.Instance.CreateClonedPrefab("piece_enchanting_table", "piece_workbench");
                }

                // With neither base available the method returns before touching any static field.
                if (prefab == null)
                {
                    Debug.LogWarning("[WeaponAttributes] Could not clone base table for piece_enchanting_table");
                    return;
                }

                // The fallback shader is read here, before the loop further down disables the
                // stock renderers and clears their meshes. It comes from the first Renderer found,
                // inactive ones included, and stays null if there is none or it has no shared
                // material. This one shader is passed to every generated material, for the table
                // and for all four extensions.
                Shader cachedBaseShader = Shader.Find("Standard");
                if (cachedBaseShader == null)
                {
                    var r = prefab.GetComponentInChildren<Renderer>(true);
                    cachedBaseShader = r != null && r.sharedMaterial != null ? r.sharedMaterial.shader : null;
                }

                // Layer choice starts with the named piece layer, or the prefab's own layer when
                // NameToLayer returns -1 for an unknown name, and the collider loop may then
                // override it.
                int pieceLayerTarget = LayerMask.NameToLayer("piece");
                if (pieceLayerTarget < 0) pieceLayerTarget = prefab.layer;
                var allColliders = prefab.GetComponentsInChildren<Collider>(true);
                foreach (var col in allColliders)
                {
                    // Only solid colliders are affected: triggers and colliders on a GameObject
                    // that also has an EffectArea keep working. Each matching collider is disabled
                    // and its layer recorded, so when several match, the last one in hierarchy
                    // order decides the layer given to every new model part.
                    if (col != null && !col.isTrigger && col.GetComponent<EffectArea>() == null)
                    {
                        pieceLayerTarget = col.gameObject.layer;
                        col.enabled = false;
                    }
                }

                // 🔥 MAKE BASE ARTISAN TABLE 100% INVISIBLE WITHOUT NULL CRASHES 🔥
                var ghostPart = prefab.transform.Find("_GhostOnly");
                // DestroyImmediate removes the child now rather than at the end of the frame, so
                // the renderer pass below no longer finds its renderers.
                if (ghostPart != null) UnityEngine.Object.DestroyImmediate(ghostPart.gameObject);

                // This pass must run before BuildCustomBlenderModel: the new parts are also
                // children of the prefab, and running it afterwards would hide them and clear
                // their meshes too.
                foreach (var r in prefab.GetComponentsInChildren<Renderer>(true))
                {
                    // A renderer on the prefab root itself is left as it is; only renderers on
                    // child objects are hidden.
                    if (r == null || r.gameObject == prefab) continue;

                    // Disabling the renderer internally makes all emission layers (like the glowing fire torch) stop drawing instantly
                    r.enabled = false;

                    // Besides the renderer being disabled, its MeshFilter loses its shared mesh,
                    // so the clone no longer references the stock geometry; the extensions later
                    // only disable their renderers and keep the meshes.
                    var mf = r.GetComponent<MeshFilter>();
                    if (mf != null)
                    {
                        // Strip references to bypass Assertion_sharedMesh assets
                        mf.sharedMesh = null;
                    }
                }

                // Load the table's UI icon from the embedded resources
                Sprite tableIcon = LoadEmbeddedSprite("BossSoulTableIcon.png");
                // The icon is optional: without it the CraftingStation and Piece keep the icons
                // copied from the base, and config.Icon is left unset.
                if (tableIcon != null)
                {
                    m_tableIcon = tableIcon;
                }

                // The station's m_name uses the same localization token as the piece name, and
                // this component is the one every extension is later bound to.
                CraftingStation cs = prefab.GetComponent<CraftingStation>();
                if (cs != null)
                {
                    cs.m_name = "$wa_piece_table";
                    // Build range 10 and use distance 2.8 are plain distances written onto the
                    // clone and apply whichever base was cloned.
                    cs.m_rangeBuild = 10.0f;
                    cs.m_useDistance = 2.8f;
                    if (tableIcon != null) cs.m_icon = tableIcon;
                }

                Piece pieceComp = prefab.GetComponent<Piece>();
                if (pieceComp != null)
                {
                    // Random initial rotation is turned off so the table always starts from the
                    // same orientation when placed.
                    pieceComp.m_randomInitBuildRotation = false;
                    if (tableIcon != null) pieceComp.m_icon = tableIcon;
                }

                // Build custom Blender-converted 3D mesh model hierarchy
                BuildCustomBlenderModel(prefab, cachedBaseShader, pieceLayerTarget);

                // Configure Custom Workbench Build Menu Piece via Jotunn
                var config = new PieceConfig();
                config.PieceTable = "Hammer"; // Hardcoded game key string for native Piece Table
                // Placed in the Hammer's Crafting category; the name and description are
                // localization tokens, not display text.
                config.Category = "Crafting";
                config.Name = "$wa_piece_table";
                config.Description = "$wa_piece_table_desc";
                if (tableIcon != null) config.Icon = tableIcon;

                // Requirements: 8 Round Logs, 10 Tin, 4 Surtling Core, 4 Stone
                config.AddRequirement(new RequirementConfig("RoundLog", 8, 0, true));
                // Each RequirementConfig takes item name, amount, amount per level and the recover
                // flag; here amount per level is 0 and recover is true for every ingredient.
                config.AddRequirement(new RequirementConfig("Tin", 10, 0, true));
                config.AddRequirement(new RequirementConfig("SurtlingCore", 4, 0, true));
                config.AddRequirement(new RequirementConfig("Stone", 4, 0, true));


                // The piece is added to PieceManager before the static field is set, so if
                // AddPiece throws, the guard at the top stays open.
                CustomPiece customPiece = new CustomPiece(prefab, false, config);
                PieceManager.Instance.AddPiece(customPiece);
                m_enchantingTablePrefab = prefab;

                Debug.Log("[WeaponAttributes] Successfully registered piece_enchanting_table with custom 3D model via Jotunn!");

                // Extensions are registered only when the cloned base had a CraftingStation,
                // because each one binds to that component; a base without it yields a table with
                // no extensions.
                if (cs != null)
                {
                    RegisterStationExtensions(cs, cachedBaseShader, pieceLayerTarget);
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged and swallowed; objects already created, such
                // as the clone, are not removed.
                Debug.LogError("[WeaponAttributes] Exception in RegisterCustomTable: " + ex.ToString());
            }
        }

        /// <summary>
        /// Registers the four boss extensions in a fixed order, each with its own prefab name,
        /// localization tokens, embedded mesh and icon resources, light tint, light position,
        /// collider size and four requirements. All four bind to the same station and reuse the
        /// table's shader and layer.
        /// </summary>
        private static void RegisterStationExtensions(CraftingStation targetStation, Shader baseShader, int pieceLayer)
        {
            // Each call is independent: RegisterSingleExtension catches its own exceptions, so a
            // failed extension is logged and the next one is still attempted.
            RegisterSingleExtension(
                "piece_enchant_ext_elder",
                "$wa_ext_elder",
                "$wa_ext_elder_desc",
                "Ext1_ElderMesh.bin.gz",
                "Ext1_ElderIcon.png",
                targetStation,
                baseShader,
                pieceLayer,
                new Color(0.18f, 0.95f, 0.52f, 1f), // Emerald Elder light tint
                new Vector3(0f, 1.05f, 0f),
                new Vector3(0.95f, 1.35f, 0.95f),
                new RequirementConfig("Bronze", 6, 0, true),
                new RequirementConfig("AncientSeed", 3, 0, true),
                new RequirementConfig("GreydwarfEye", 10, 0, true),
                new RequirementConfig("Wood", 10, 0, true)
            );

            RegisterSingleExtension(
                "piece_enchant_ext_bonemass",
                "$wa_ext_bonemass",
                "$wa_ext_bonemass_desc",
                "Ext2_BonemassMesh.bin.gz",
                "Ext2_BonemassIcon.png",
                targetStation,
                baseShader,
                pieceLayer,
                new Color(0.42f, 1.0f, 0.12f, 1f), // Bonemass poison light tint
                new Vector3(0f, 0.95f, 0f),
                new Vector3(1.05f, 1.15f, 1.05f),
                new RequirementConfig("Iron", 10, 0, true),
                new RequirementConfig("ElderBark", 10, 0, true),
                new RequirementConfig("Ooze", 10, 0, true),
                new RequirementConfig("BoneFragments", 10, 0, true)
            );

            RegisterSingleExtension(
                "piece_enchant_ext_moder",
                "$wa_ext_moder",
                "$wa_ext_moder_desc",
                "Ext3_ModerMesh.bin.gz",
                "Ext3_ModerIcon.png",
                targetStation,
                baseShader,
                pieceLayer,
                new Color(0.22f, 0.85f, 1.0f, 1f), // Moder frost light tint
                new Vector3(0f, 0.95f, 0f),
                new Vector3(1.05f, 1.25f, 1.05f),
                new RequirementConfig("Silver", 10, 0, true),
                new RequirementConfig("Crystal", 8, 0, true),
                new RequirementConfig("FreezeGland", 4, 0, true),
                new RequirementConfig("Obsidian", 10, 0, true)
            );

            // This is the only prefab name that matches the check inside RegisterSingleExtension,
            // so the Yagluth extension alone also receives the cloned fire effect and the light
            // flicker.
            RegisterSingleExtension(
                "piece_enchant_ext_yagluth",
                "$wa_ext_yagluth",
                "$wa_ext_yagluth_desc",
                "Ext4_YagluthMesh.bin.gz",
                "Ext4_YagluthIcon.png",
                targetStation,
                baseShader,
                pieceLayer,
                new Color(0.95f, 0.18f, 0.62f, 1f), // Yagluth flame light tint
                new Vector3(0f, 0.95f, 0f),
                new Vector3(1.15f, 1.15f, 1.15f),
                new RequirementConfig("BlackMetal", 10, 0, true),
                new RequirementConfig("GoblinTotem", 2, 0, true),
                new RequirementConfig("Tar", 10, 0, true),
                new RequirementConfig("SurtlingCore", 5, 0, true)
            );
        }

        /// <summary>
        /// Builds one extension piece: clone a stock extension, turn off its stock solid colliders
        /// and renderers, bind a StationExtension to targetStation, add a model root with box
        /// colliders and a tinted point light, fill it from the embedded mesh, and register it as a
        /// Hammer piece tied to the enchanting table. A null or empty reqs adds no requirements.
        /// </summary>
        private static void RegisterSingleExtension(
            string prefabName,
            string displayName,
            string description,
            string meshResName,
            string iconResName,
            CraftingStation targetStation,
            Shader baseShader,
            int pieceLayer,
            Color lightColor,
            Vector3 lightLocalPos,
            Vector3 colliderSize,
            params RequirementConfig[] reqs)
        {
            try
            {
                // The workbench extension is tried first and the forge extension only if that
                // returns null; if both fail the extension is skipped with a warning.
                GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(prefabName, "piece_workbench_ext1");
                if (prefab == null)
                {
                    prefab = PrefabManager.Instance.CreateClonedPrefab(prefabName, "forge_ext1");
                }

                if (prefab == null)
                {
                    Debug.LogWarning("[WeaponAttributes] Could not clone base extension prefab for " + prefabName);
                    return;
                }

                // Disable any base game mesh colliders so we have total placement control
                var allColliders = prefab.GetComponentsInChildren<Collider>(true);
                foreach (var col in allColliders)
                {
                    // Same filter as for the table: solid colliders without an EffectArea are
                    // disabled and triggers stay; no layer is read here because the caller passes
                    // one in.
                    if (col != null && !col.isTrigger && col.GetComponent<EffectArea>() == null)
                    {
                        col.enabled = false;
                    }
                }

                // Hide base game mesh renderers
                foreach (var r in prefab.GetComponentsInChildren<Renderer>(true))
                {
                    // Stock renderers below the root are disabled but their meshes are kept; this
                    // runs before the model root is added, so the new parts are not affected.
                    if (r != null && r.gameObject != prefab)
                    {
                        r.enabled = false;
                    }
                }

                // Configure StationExtension directly as an optimized bonus component!
                StationExtension ext = prefab.GetComponent<StationExtension>();
                // The first StationExtension already on the clone is reused; one is added only
                // when the clone has none.
                if (ext == null)
                {
                    ext = prefab.AddComponent<StationExtension>();
                }
                // Binds to the CraftingStation on the table prefab, the same object that was
                // handed to PieceManager.
                ext.m_craftingStation = targetStation;
                ext.m_maxStationDistance = 6.0f; // Safe range so mods allow it to snap to Enchanting Table

                Piece pieceComp = prefab.GetComponent<Piece>();
                if (pieceComp != null)
                {
                    pieceComp.m_randomInitBuildRotation = false;
                }

                // Set up visual container with magic light glow
                GameObject modelRoot = new GameObject(prefabName + "_Model");
                // The model root takes the caller's layer and an identity local transform, so
                // coordinates in the mesh resource map directly to prefab-local space.
                modelRoot.layer = pieceLayer;

                modelRoot.transform.SetParent(prefab.transform, false);
                modelRoot.transform.localPosition = Vector3.zero;
                modelRoot.transform.localRotation = Quaternion.identity;
                modelRoot.transform.localScale = Vector3.one;

                // Child collider container stays on the model root so native build highlight shows the custom mesh box
                BoxCollider modelCol = modelRoot.AddComponent<BoxCollider>();
                // Centring the box at half its height puts its bottom at the model root's origin;
                // for the Elder size of 1.35 the centre is 0.675 and the box spans y 0 to 1.35.
                modelCol.center = new Vector3(0f, colliderSize.y * 0.5f, 0f);
                modelCol.size = colliderSize;

                // Add top-level clickable/highlight collider on prefab root of exactly the same dimensions
                BoxCollider rootCol = prefab.GetComponent<BoxCollider>();
                // The root box gets the same centre and size as the model-root box; an existing
                // BoxCollider on the clone is reused and re-enabled, which matters because the
                // collider pass above may just have disabled it.
                if (rootCol == null)
                {
                    rootCol = prefab.AddComponent<BoxCollider>();
                }
                rootCol.center = new Vector3(0f, colliderSize.y * 0.5f, 0f);
                rootCol.size = colliderSize;
                rootCol.enabled = true;



                // All three wear states point at the same model root, so the extension looks the
                // same at any health; otherwise these fields keep whatever objects the clone
                // carried.
                WearNTear wnt = prefab.GetComponent<WearNTear>();
                if (wnt != null)
                {
                    wnt.m_new = modelRoot;
                    wnt.m_worn = modelRoot;
                    wnt.m_broken = modelRoot;
                }

                // Add high-light pulsing core light
                GameObject lightGo = new GameObject("ExtMagicLight");
                lightGo.transform.SetParent(modelRoot.transform, false);
                lightGo.transform.localPosition = lightLocalPos;

                // A point light with range 4.2 and intensity 1.45, tinted by lightColor and placed
                // at lightLocalPos inside the model root; on the Yagluth extension this same light
                // is later driven by a flicker component.
                Light mainLight = lightGo.AddComponent<Light>();
                mainLight.type = LightType.Point;
                mainLight.color = lightColor;
                mainLight.range = 4.2f;
                mainLight.intensity = 1.45f;

                // Load actual embedded Blender sub-assembly mesh!
                LoadEmbeddedMeshIntoRoot(modelRoot, meshResName, baseShader, pieceLayer);

                // Yagluth: parent a clone of a real animated Valheim fire prefab so the
                // flames and sparks use Valheim's own particles/animations
                if (prefabName == "piece_enchant_ext_yagluth")
                {
                    // Runs after the mesh parts are loaded; the fire clone is added as a further
                    // child of the same model root.
                    AttachAnimatedValheimFireToYagluth(modelRoot, mainLight);
                }

                // Load PNG Thumbnail Icon from assembly resources
                Sprite extIcon = LoadEmbeddedSprite(iconResName);

                // Register custom workbench station extension piece
                var extConfig = new PieceConfig();
                extConfig.PieceTable = "Hammer";
                extConfig.Category = "Crafting";
                // This string must equal the prefab name given to the table's CreateClonedPrefab
                // call; it is what ties each extension's placement to the enchanting table.
                extConfig.CraftingStation = "piece_enchanting_table"; // Restrict build placement to Boss Enchanting Table
                extConfig.Name = displayName;
                extConfig.Description = description;
                if (extIcon != null)
                {
                    extConfig.Icon = extIcon;
                }

                if (reqs != null)
                {
                    foreach (var r in reqs)
                    {
                        extConfig.AddRequirement(r);
                    }
                }

                // Registration comes last, after the clone is fully configured, so PieceManager
                // receives the finished prefab.
                CustomPiece customExtPiece = new CustomPiece(prefab, false, extConfig);
                PieceManager.Instance.AddPiece(customExtPiece);

                Debug.Log("[WeaponAttributes] Registered station extension: " + prefabName);
            }
            catch (Exception ex)
            {
                // Only this extension is abandoned on failure; the clone made before the exception
                // is left as it is.
                Debug.LogError("[WeaponAttributes] Failed to register extension " + prefabName + ": " + ex);
            }
        }

        /// <summary>
        /// Gives the Yagluth extension live fire: adds a flicker component to the magic light,
        /// finds the first available stock fire prefab from a list, clones its flame subtree under
        /// the model root, forces it active, hides non-flame meshes and tints the remaining
        /// renderers purple and pink. If no fire prefab is found only the flicker is added.
        /// Exceptions are logged as warnings.
        /// </summary>
        private static void AttachAnimatedValheimFireToYagluth(GameObject modelRoot, Light magicLight)
        {
            try
            {
                // 1. Shared procedural flame flicker engine for the core point light
                if (magicLight != null)
                {
                    // The flicker is attached before the fire search, so the light still animates
                    // even when no fire prefab is found; it receives the light explicitly through
                    // m_light.
                    YagluthFireLightFlicker mainFlicker = magicLight.gameObject.AddComponent<YagluthFireLightFlicker>();
                    mainFlicker.m_light = magicLight;
                }

                // 2. Grab the native Valheim repair flame prefabs for bright, visible actual fires
                string[] extensionTorchNames = { "piece_groundtorch_wood", "piece_groundtorch", "fire_pit", "hearth", "bonfire" };
                GameObject nativeFirePrefab = null;
                // Names are tried in array order and the first prefab PrefabManager returns ends
                // the search.
                for (int i = 0; i < extensionTorchNames.Length; i++)
                {
                    nativeFirePrefab = PrefabManager.Instance.GetPrefab(extensionTorchNames[i]);
                    if (nativeFirePrefab != null) break;
                }

                if (nativeFirePrefab != null)
                {
                    Transform sourceFireRoot = null;
                    foreach (Transform t in nativeFirePrefab.GetComponentsInChildren<Transform>(true))
                    {
                        if (t == null) continue;
                        string n = t.name.ToLowerInvariant();
                        // The first transform, in GetComponentsInChildren order and including the
                        // root and inactive children, whose lowercase name equals one of these
                        // four is taken as the flame subtree.
                        if (n == "_enabled" || n == "_enabled_high" || n == "fire" || n == "flames")
                        {
                            sourceFireRoot = t;
                            break;
                        }
                    }

                    // With no matching child the whole fire prefab is cloned, which is why the
                    // renderer pass below hides base meshes such as sticks and stones.
                    if (sourceFireRoot == null)
                    {
                        sourceFireRoot = nativeFirePrefab.transform;
                    }

                    // Clone the actual live fire emitters (they loop beautifully in Valheim's particle engine)
                    GameObject animatedFireClone = UnityEngine.Object.Instantiate(sourceFireRoot.gameObject);
                    // Parenting with worldPositionStays false makes the local position, rotation
                    // and scale set next relative to the model root.
                    animatedFireClone.name = "YagluthRealAnimatedFireFX";
                    animatedFireClone.transform.SetParent(modelRoot.transform, false);

                    // Position flames inside the brazier bowl of the extension model
                    animatedFireClone.transform.localPosition = new Vector3(0f, 0.5f, 0f);
                    animatedFireClone.transform.localRotation = Quaternion.identity;
                    // The fire sits 0.5 above the model root's origin and is scaled below one,
                    // slightly taller than wide (0.78 against 0.75).
                    animatedFireClone.transform.localScale = new Vector3(0.75f, 0.78f, 0.75f);

                    // Force the clone visible in case the base fire prefab has it disabled by default
                    animatedFireClone.SetActive(true);
                    // Every descendant, inactive ones included, is switched on, since the source
                    // subtree may contain inactive children.
                    foreach (Transform t in animatedFireClone.GetComponentsInChildren<Transform>(true))
                    {
                        if (t != null) t.gameObject.SetActive(true);
                    }

                    // 3. Mutate flame colors to a dark purple / pink tint
                    Color darkMagenta = new Color(0.72f, 0.14f, 0.88f, 1f);
                    // darkMagenta goes to _Color and, scaled by 2.2, to _EmissionColor; neonPink
                    // goes to _TintColor; each is written only where the material's shader has
                    // that property.
                    Color neonPink = new Color(0.88f, 0.12f, 0.48f, 1f);

                    foreach (var r in animatedFireClone.GetComponentsInChildren<Renderer>(true))
                    {
                        if (r == null) continue;

                        // Keep actual fire particle renderers / meshes; disable primitive base shapes (sticks, etc.)
                        if (!(r is ParticleSystemRenderer) &&
                            !(r is MeshRenderer && (r.name.ToLowerInvariant().Contains("flame") || r.name.ToLowerInvariant().Contains("fire") || r.name.ToLowerInvariant().Contains("glow"))))
                        {
                            // If it is a base wood stick or stone, disable it
                            if (r is MeshRenderer)
                            {
                                // A MeshRenderer is disabled and skipped unless its name contains
                                // flame, fire or glow; ParticleSystemRenderers and any other
                                // renderer type fall through to the tinting below.
                                r.enabled = false;
                                continue;
                            }
                        }

                        // Reading materials gives this renderer its own material instances, so the
                        // tint does not alter the stock fire prefab's shared materials; the array
                        // is assigned back afterwards.
                        Material[] mats = r.materials;
                        if (mats != null)
                        {
                            foreach (var m in mats)
                            {
                                if (m == null) continue;
                                if (m.HasProperty("_Color")) m.SetColor("_Color", darkMagenta);
                                if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", neonPink);
                                if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", darkMagenta * 2.2f);
                            }
                            r.materials = mats;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Only ex.Message is logged here, while the other handlers in this class log the
                // whole exception.
                Debug.LogWarning("[WeaponAttributes] AttachAnimatedValheimFireToYagluth warning: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads an assembly manifest resource by exact name and turns it into a sprite. Returns
        /// null when the resource is absent, when LoadImage cannot decode the bytes, or when an
        /// exception is thrown, which is also logged.
        /// </summary>
        internal static Sprite LoadEmbeddedSprite(string resName)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                using (Stream stream = assembly.GetManifestResourceStream(resName))
                {
                    if (stream == null) return null;
                    // The whole resource is read into memory before decoding.
                    byte[] data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    // 128 x 128 is only a starting size: a successful LoadImage resizes the
                    // texture to the image's own dimensions.
                    Texture2D tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
                    if (ImageConversion.LoadImage(tex, data))
                    {
                        // The sprite covers the whole decoded texture, reading tex.width and
                        // tex.height after LoadImage, with its pivot at the centre (0.5, 0.5).
                        return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[WeaponAttributes] Failed to load icon " + resName + ": " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Creates a material for one mesh part: matName selects base colour, metallic, glossiness
        /// and optional emission, then a 64 x 64 texture is painted with that colour and a pattern,
        /// and _Color is set to white so the texture alone carries the colour. Names not listed
        /// keep the defaults: base (0.25, 0.2, 0.16), metallic 0, glossiness 0.25, no emission. The
        /// material is named after matName.
        /// </summary>
        internal static Material CreatePBRMaterial(Shader shader, string matName)
        {
            Material m = new Material(shader);
            m.name = matName;

            // High-quality triplanar/voronoi material configurations per type
            Color baseCol = new Color(0.25f, 0.2f, 0.16f, 1f);
            float metallic = 0.0f;
            float glossiness = 0.25f;
            Color emissionColor = Color.black;
            bool hasEmission = false;

            switch (matName)
            {
                case "SoulBrewSurface":
                    baseCol = new Color(0.36f, 0.08f, 0.78f, 1f);
                    // Emission colours are a tint times a factor; here (0.42, 0.10, 0.86) x 0.88
                    // gives about (0.370, 0.088, 0.757), and alpha also becomes 0.88 because
                    // Unity's Color times float scales all four channels.
                    metallic = 0.12f; glossiness = 0.74f; emissionColor = new Color(0.42f, 0.10f, 0.86f, 1f) * 0.88f; hasEmission = true;
                    break;
                case "SoulBrewBubbles":
                    baseCol = new Color(0.18f, 0.86f, 0.88f, 1f);
                    metallic = 0.06f; glossiness = 0.80f; emissionColor = new Color(0.16f, 0.88f, 0.90f, 1f) * 0.92f; hasEmission = true;
                    break;
                case "SoulLadle_Wood":
                    baseCol = new Color(0.24f, 0.14f, 0.08f, 1f);
                    metallic = 0.05f; glossiness = 0.34f;
                    break;
                case "SoulLadle_Iron":
                    baseCol = new Color(0.20f, 0.22f, 0.28f, 1f);
                    metallic = 0.90f; glossiness = 0.70f;
                    break;
                case "SoulLadle_Bronze":
                    baseCol = new Color(0.68f, 0.44f, 0.16f, 1f);
                    metallic = 0.90f; glossiness = 0.74f;
                    break;
                case "SoulLadle_Rune":
                    baseCol = new Color(0.22f, 0.84f, 0.96f, 1f);
                    metallic = 0.12f; glossiness = 0.78f; emissionColor = new Color(0.2f, 0.84f, 0.96f, 1f) * 1.05f; hasEmission = true;
                    break;
                case "EmptyQuartzCrystal":
                    baseCol = new Color(0.26f, 0.33f, 0.42f, 1f);
                    metallic = 0.35f; glossiness = 0.84f;
                    break;
                case "DarkYggdrasilWood":
                    baseCol = new Color(0.22f, 0.15f, 0.11f, 1f);
                    metallic = 0.05f; glossiness = 0.22f;
                    break;
                case "CarvedDarkStone":
                    baseCol = new Color(0.28f, 0.29f, 0.34f, 1f);
                    metallic = 0.10f; glossiness = 0.30f;
                    break;
                case "ForgedBlackIron":
                    baseCol = new Color(0.24f, 0.25f, 0.29f, 1f);
                    metallic = 0.85f; glossiness = 0.62f;
                    break;
                case "PolishedSteelEdge":
                    baseCol = new Color(0.68f, 0.72f, 0.78f, 1f);
                    metallic = 0.92f; glossiness = 0.80f;
                    break;
                case "AgedBoneSkull":
                    baseCol = new Color(0.76f, 0.68f, 0.54f, 1f);
                    metallic = 0.02f; glossiness = 0.35f;
                    break;
                case "DarkHorn":
                    baseCol = new Color(0.18f, 0.14f, 0.11f, 1f);
                    metallic = 0.08f; glossiness = 0.45f;
                    break;
                case "GlowingSoulCrystal":
                    baseCol = new Color(0.72f, 0.22f, 0.98f, 1f);
                    metallic = 0.20f; glossiness = 0.84f; emissionColor = new Color(0.75f, 0.18f, 1.0f, 1f) * 1.35f; hasEmission = true;
                    break;
                case "GlowingArcaneRune":
                    baseCol = new Color(0.86f, 0.32f, 0.98f, 1f);
                    metallic = 0.10f; glossiness = 0.75f; emissionColor = new Color(0.84f, 0.22f, 0.98f, 1f) * 1.65f; hasEmission = true;
                    break;
                case "ArcaneEmberCoal":
                    baseCol = new Color(0.32f, 0.10f, 0.44f, 1f);
                    metallic = 0.05f; glossiness = 0.18f; emissionColor = new Color(0.56f, 0.10f, 0.84f, 1f) * 0.78f; hasEmission = true;
                    break;
                case "PurpleLeatherWrap":
                    baseCol = new Color(0.32f, 0.14f, 0.38f, 1f);
                    metallic = 0.05f; glossiness = 0.30f;
                    break;
                case "AncientBronze":
                    baseCol = new Color(0.55f, 0.36f, 0.16f, 1f);
                    metallic = 0.88f; glossiness = 0.68f;
                    break;
                case "GlowingEmeraldLeaf":
                    baseCol = new Color(0.15f, 0.88f, 0.48f, 1f);
                    metallic = 0.10f; glossiness = 0.75f; emissionColor = new Color(0.12f, 0.92f, 0.50f, 1f) * 2.2f; hasEmission = true;
                    break;
                case "GlowingToxicAcid":
                    baseCol = new Color(0.38f, 0.95f, 0.08f, 1f);
                    metallic = 0.05f; glossiness = 0.85f; emissionColor = new Color(0.40f, 1.0f, 0.08f, 1f) * 2.6f; hasEmission = true;
                    break;
                case "ShiningSilver":
                    baseCol = new Color(0.76f, 0.82f, 0.90f, 1f);
                    metallic = 0.92f; glossiness = 0.80f;
                    break;
                case "GlowingFrostCrystal":
                    baseCol = new Color(0.18f, 0.82f, 1.0f, 1f);
                    metallic = 0.20f; glossiness = 0.88f; emissionColor = new Color(0.18f, 0.85f, 1.0f, 1f) * 2.2f; hasEmission = true;
                    break;
                case "GreenBlackMetal":
                    baseCol = new Color(0.12f, 0.20f, 0.15f, 1f);
                    metallic = 0.88f; glossiness = 0.72f;
                    break;
                case "YagluthGold":
                    baseCol = new Color(0.82f, 0.62f, 0.20f, 1f);
                    metallic = 0.90f; glossiness = 0.75f;
                    break;
                case "GlowingEternalFlame":
                    baseCol = new Color(0.92f, 0.15f, 0.58f, 1f);
                    metallic = 0.05f; glossiness = 0.80f; emissionColor = new Color(0.95f, 0.18f, 0.62f, 1f) * 2.8f; hasEmission = true;
                    break;
                case "MossyForestPatch":
                    baseCol = new Color(0.20f, 0.34f, 0.14f, 1f);
                    metallic = 0.02f; glossiness = 0.18f;
                    break;
                case "GlowingElderRune":
                    baseCol = new Color(0.15f, 0.96f, 0.58f, 1f);
                    metallic = 0.05f; glossiness = 0.85f; emissionColor = new Color(0.12f, 1.0f, 0.58f, 1f) * 2.8f; hasEmission = true;
                    break;
                case "DeepIndigoLeaf":
                    baseCol = new Color(0.24f, 0.18f, 0.46f, 1f);
                    metallic = 0.12f; glossiness = 0.62f; emissionColor = new Color(0.28f, 0.18f, 0.56f, 1f) * 0.7f; hasEmission = true;
                    break;
                case "ElderOrbCoreInner":
                    baseCol = new Color(0.22f, 0.96f, 0.64f, 1f);
                    metallic = 0.05f; glossiness = 0.92f; emissionColor = new Color(0.18f, 0.98f, 0.62f, 1f) * 2.1f; hasEmission = true;
                    break;
                case "ElderOrbVortexGreen":
                    baseCol = new Color(0.10f, 0.96f, 0.55f, 1f);
                    metallic = 0.08f; glossiness = 0.90f; emissionColor = new Color(0.08f, 1.0f, 0.56f, 1f) * 2.8f; hasEmission = true;
                    break;
                case "ElderOrbVortexPurple":
                    baseCol = new Color(0.52f, 0.16f, 0.92f, 1f);
                    metallic = 0.08f; glossiness = 0.88f; emissionColor = new Color(0.56f, 0.18f, 0.95f, 1f) * 2.2f; hasEmission = true;
                    break;
                case "SkullEyeCavity":
                    baseCol = new Color(0.03f, 0.03f, 0.03f, 1f);
                    metallic = 0.0f; glossiness = 0.05f;
                    break;
                case "GlowingAcidRune":
                    baseCol = new Color(0.42f, 0.88f, 0.14f, 1f);
                    metallic = 0.08f; glossiness = 0.80f; emissionColor = new Color(0.38f, 0.92f, 0.12f, 1f) * 2.0f; hasEmission = true;
                    break;
                case "BonemassAcidSurface":
                    baseCol = new Color(0.28f, 0.88f, 0.04f, 1f);
                    metallic = 0.05f; glossiness = 0.90f; emissionColor = new Color(0.30f, 0.92f, 0.05f, 1f) * 2.1f; hasEmission = true;
                    break;
                case "BonemassBubblesA":
                    baseCol = new Color(0.42f, 0.96f, 0.10f, 1f);
                    metallic = 0.05f; glossiness = 0.92f; emissionColor = new Color(0.40f, 0.98f, 0.12f, 1f) * 2.5f; hasEmission = true;
                    break;
                case "BonemassBubblesB":
                    baseCol = new Color(0.50f, 0.98f, 0.16f, 1f);
                    metallic = 0.05f; glossiness = 0.92f; emissionColor = new Color(0.48f, 1.0f, 0.18f, 1f) * 2.7f; hasEmission = true;
                    break;
                case "BonemassRisingDroplets":
                    baseCol = new Color(0.62f, 1.0f, 0.25f, 1f);
                    metallic = 0.0f; glossiness = 0.95f; emissionColor = new Color(0.58f, 1.0f, 0.24f, 1f) * 3.4f; hasEmission = true;
                    break;
                case "GlowingIceRune":
                    baseCol = new Color(0.18f, 0.88f, 1.0f, 1f);
                    metallic = 0.08f; glossiness = 0.85f; emissionColor = new Color(0.15f, 0.90f, 1.0f, 1f) * 2.5f; hasEmission = true;
                    break;
                case "ModerCrystalCyan":
                    baseCol = new Color(0.12f, 0.82f, 1.0f, 1f);
                    metallic = 0.22f; glossiness = 0.94f; emissionColor = new Color(0.10f, 0.85f, 1.0f, 1f) * 2.1f; hasEmission = true;
                    break;
                case "ModerCrystalAzure":
                    baseCol = new Color(0.12f, 0.45f, 0.96f, 1f);
                    metallic = 0.22f; glossiness = 0.94f; emissionColor = new Color(0.12f, 0.48f, 1.0f, 1f) * 1.9f; hasEmission = true;
                    break;
                case "ModerCrystalViolet":
                    baseCol = new Color(0.54f, 0.18f, 0.96f, 1f);
                    metallic = 0.22f; glossiness = 0.94f; emissionColor = new Color(0.56f, 0.20f, 1.0f, 1f) * 1.9f; hasEmission = true;
                    break;
                case "YagluthPinkStone":
                    baseCol = new Color(0.35f, 0.25f, 0.27f, 1f);
                    metallic = 0.06f; glossiness = 0.22f;
                    break;
                case "DarkCarvedRune":
                    baseCol = new Color(0.04f, 0.04f, 0.05f, 1f);
                    metallic = 0.10f; glossiness = 0.12f;
                    break;
                case "YagluthCharcoal":
                    baseCol = new Color(0.08f, 0.05f, 0.07f, 1f);
                    metallic = 0.04f; glossiness = 0.08f;
                    break;
                case "YagluthLavaBed":
                    baseCol = new Color(1.0f, 0.42f, 0.08f, 1f);
                    metallic = 0.0f; glossiness = 0.0f; emissionColor = new Color(1.0f, 0.36f, 0.05f, 1f) * 2.2f; hasEmission = true;
                    break;
                case "GlowingFireRune":
                    baseCol = new Color(1.0f, 0.48f, 0.26f, 1f);
                    metallic = 0.0f; glossiness = 0.0f; emissionColor = new Color(1.0f, 0.40f, 0.22f, 1f) * 2.1f; hasEmission = true;
                    break;
                case "YagluthFlameCore":
                    baseCol = new Color(0.95f, 0.28f, 0.46f, 1f);
                    metallic = 0.0f; glossiness = 0.0f; emissionColor = new Color(1.0f, 0.35f, 0.48f, 1f) * 2.3f; hasEmission = true;
                    break;
                case "YagluthFlameMid":
                    baseCol = new Color(0.58f, 0.12f, 0.72f, 1f);
                    metallic = 0.0f; glossiness = 0.0f; emissionColor = new Color(0.62f, 0.14f, 0.76f, 1f) * 1.85f; hasEmission = true;
                    break;
                case "YagluthFlameOuter":
                    baseCol = new Color(0.46f, 0.06f, 0.24f, 1f);
                    metallic = 0.0f; glossiness = 0.0f; emissionColor = new Color(0.52f, 0.08f, 0.28f, 1f) * 1.45f; hasEmission = true;
                    break;
                case "YagluthFireSparks":
                    baseCol = new Color(1.0f, 0.55f, 0.28f, 1f);
                    metallic = 0.0f; glossiness = 0.0f; emissionColor = new Color(1.0f, 0.45f, 0.62f, 1f) * 3.4f; hasEmission = true;
                    break;
            }

            // Create organic noise texture placeholder so Standard shader shows surface patterns
            Texture2D procTex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            // Repeat wrap lets the mesh UVs tile the 64-pixel pattern instead of clamping at its
            // edges.
            procTex.wrapMode = TextureWrapMode.Repeat;

            // Paint procedural triplanar-like noise directly into texture to guarantee GPU visibility
            int seed = matName.GetHashCode();
            // Four name groups get their own patterns and all other names use the default noise at
            // the end of the loop. These groups are narrower than in LoadEmbeddedMeshIntoRoot:
            // ElderOrbVortexGreen, ElderOrbVortexPurple, BonemassRisingDroplets and
            // YagluthFireSparks take the default noise.
            bool isElderOrb = (matName == "ElderOrbCoreInner");
            bool isBonemass = (matName == "BonemassAcidSurface" || matName == "BonemassBubblesA" || matName == "BonemassBubblesB");
            bool isModer = (matName == "ModerCrystalCyan" || matName == "ModerCrystalAzure" || matName == "ModerCrystalViolet");
            bool isYagluth = (matName == "YagluthFlameCore" || matName == "YagluthFlameMid" || matName == "YagluthFlameOuter");

            // Each pixel goes through at most one branch; a matching branch writes the pixel and
            // continues, skipping the later branches and the default noise.
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    if (isElderOrb)
                    {
                        // Holographic glowing Elder Orb core with swirl
                        float swirl = Mathf.Sin(x * 0.18f + Mathf.Cos(y * 0.18f) * 2.5f) * 0.5f + 0.5f;
                        // swirl = sin(...) x 0.5 + 0.5 always lies in 0..1, blending from cInner
                        // at 0 to cBlaze at 1; at x = 0, y = 0 the inner term is cos(0) x 2.5 =
                        // 2.5, sin(2.5) is about 0.60, so swirl is about 0.80.
                        Color cInner = new Color(0.28f, 0.08f, 0.58f, 1f);
                        Color cBlaze = new Color(0.10f, 0.96f, 0.58f, 1f);
                        procTex.SetPixel(x, y, Color.Lerp(cInner, cBlaze, swirl));
                        continue;
                    }
                    if (isBonemass)
                    {
                        // Holographic sick pus and digestive bubbles with moiré interference
                        float bubbleNoise = (Mathf.Sin(x * 0.28f + Mathf.Sin(y * 0.22f) * 2.2f) * Mathf.Cos(y * 0.28f - Mathf.Cos(x * 0.22f) * 2.2f));
                        // A sine times a cosine lies in -1..1, so x 0.5 + 0.5 maps it to 0..1
                        // before the lerp from acidGreen to acidPop; the clamp only guards the
                        // ends.
                        float bn = Mathf.Clamp01(bubbleNoise * 0.5f + 0.5f);
                        Color acidGreen = new Color(0.14f, 0.58f, 0.02f, 1f);
                        Color acidPop = new Color(0.65f, 1.0f, 0.22f, 1f);
                        procTex.SetPixel(x, y, Color.Lerp(acidGreen, acidPop, bn));
                        continue;
                    }
                    if (isModer)
                    {
                        // Glacial crystal glowing fissure grid
                        float hex1 = Mathf.Abs(Mathf.Sin((x + y * 0.7f) * 0.32f + (seed & 7)));
                        // The masks keep the phase shifts small: seed & 7 is 0 to 7, and seed & 13
                        // is one of 0, 1, 4, 5, 8, 9, 12 or 13, so the material name shifts where
                        // the fissures fall.
                        float hex2 = Mathf.Abs(Mathf.Cos((x * 0.6f - y) * 0.28f + (seed & 13)));
                        // Pixels near a zero of either wave become bright fissures at 1.35 x base
                        // colour; elsewhere the factor runs 0.75 to 1.12 with hex1 x hex2.
                        // Channels are clamped, so for ModerCrystalCyan (0.12, 0.82, 1.0) a
                        // fissure pixel is (0.162, 1.0, 1.0).
                        float fracture = (hex1 < 0.14f || hex2 < 0.12f) ? 1.35f : Mathf.Lerp(0.75f, 1.12f, hex1 * hex2);
                        procTex.SetPixel(x, y, new Color(Mathf.Clamp01(baseCol.r * fracture), Mathf.Clamp01(baseCol.g * fracture), Mathf.Clamp01(baseCol.b * fracture), 1f));
                        continue;
                    }
                    if (isYagluth)
                    {
                        // Vertical cooling Lava -> Plasma -> Purple gradient!
                        float widthFactor = x / 63f; // horizontal progress for lava readout
                        float heightFactor = y / 63f; // vertical progress (0 = bottom, 1 = tip)
                        // The factor weights inverted height by 0.48 (brighter towards y = 0) and
                        // width by 0.62, then clamps. Pixel (63, 0) sums to 1.10 and clamps to 1,
                        // pure brightCore; (0, 63) is 0, pure dkLava; (32, 32) gives about 0.551.
                        float gradientFactor = Mathf.Clamp01((1f - heightFactor) * 0.48f + widthFactor * 0.62f);

                        Color dkLava = new Color(0.24f, 0.015f, 0.06f, 1f);
                        Color purplePlasma = new Color(0.42f, 0.06f, 0.68f, 1f);
                        Color pinkMid = new Color(0.86f, 0.14f, 0.48f, 1f);
                        Color brightCore = new Color(1.0f, 0.44f, 0.10f, 1f);

                        Color gradientCol;
                        // Three bands split at 0.38 and 0.72, each rescaled to 0..1 for its own
                        // lerp; continuing the (32, 32) example, 0.551 falls in the middle band at
                        // (0.551 - 0.38) / 0.34 ≈ 0.50, halfway from purplePlasma to pinkMid.
                        if (gradientFactor < 0.38f) gradientCol = Color.Lerp(dkLava, purplePlasma, gradientFactor / 0.38f);
                        else if (gradientFactor < 0.72f) gradientCol = Color.Lerp(purplePlasma, pinkMid, (gradientFactor - 0.38f) / 0.34f);
                        else gradientCol = Color.Lerp(pinkMid, brightCore, (gradientFactor - 0.72f) / 0.28f);

                        procTex.SetPixel(x, y, gradientCol);
                        continue;
                    }

                    // Default noise: a smooth wave of amplitude 0.06 whose phase is shifted by the
                    // low four bits of the name's hash (seed & 15, 0 to 15).
                    float n1 = Mathf.Sin(x * 0.35f + Mathf.Sin(y * 0.2f) * 2f + (seed & 15)) * 0.06f;
                    // n2 is a coarse hash of pixel coordinates and seed, masked to 0..255 and
                    // mapped to -0.5..0.5; scaled by 0.08 it adds at most ±0.04.
                    float n2 = ((x * 37 + y * 131 + seed) & 255) / 255f - 0.5f;
                    float n = 1f + n1 + n2 * 0.08f;
                    // With n1 within ±0.06 and the n2 term within ±0.04, n stays in 0.90..1.10,
                    // inside the clamp; each base-colour channel is multiplied by n and clamped to
                    // 0..1.
                    n = Mathf.Clamp(n, 0.82f, 1.18f);

                    procTex.SetPixel(x, y, new Color(Mathf.Clamp01(baseCol.r * n), Mathf.Clamp01(baseCol.g * n), Mathf.Clamp01(baseCol.b * n), 1f));
                }
            }
            // Apply uploads all the SetPixel writes; until then the GPU copy does not hold the
            // painted pattern.
            procTex.Apply();

            // The base colour is already baked into the texture pixels, so color and _Color are
            // forced to white and the shader multiplies by one instead of tinting a second time.
            m.mainTexture = procTex;
            m.color = Color.white; // Multiply with white so texture shows correct base color

            // Each property is written only when the shader declares it, since the shader may be
            // Standard or whatever the cloned renderer used.
            if (m.HasProperty("_Color")) m.SetColor("_Color", Color.white);
            if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", procTex);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metallic);
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", glossiness);

            // Emission is written under both _EmissionColor and _EmissiveColor, whichever the
            // shader has, and the _EMISSION keyword is enabled; materials without emission leave
            // both untouched.
            if (hasEmission)
            {
                if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", emissionColor);
                if (m.HasProperty("_EmissiveColor")) m.SetColor("_EmissiveColor", emissionColor);
                m.EnableKeyword("_EMISSION");
            }

            return m;
        }

        /// <summary>
        /// Builds the table's model root: three box colliders outlining the altar, a root collider
        /// over the altar base, wear states pointing at the model, a purple point light, and
        /// finally the parts from the BossSoulTableMesh resource. RegisterCustomTable calls it only
        /// after the stock renderers are hidden.
        /// </summary>
        private static void BuildCustomBlenderModel(GameObject root, Shader baseShader, int pieceLayer)
        {
            // Workstation visual container mapping to Blender FloatingAltar + MagicLanterns + BrazierBowl in a GZip stream
            GameObject modelRoot = new GameObject("BossSoulForgeModel");
            // The model root gets the layer chosen from the base's colliders and an identity local
            // transform, so mesh coordinates are prefab-local.
            modelRoot.layer = pieceLayer;
            modelRoot.transform.SetParent(root.transform, false);
            modelRoot.transform.localPosition = Vector3.zero;
            modelRoot.transform.localRotation = Quaternion.identity;
            modelRoot.transform.localScale = Vector3.one;

            // Add layered structural colliders matching Blender mesh dimensions
            // Main altar base
            BoxCollider bColA = modelRoot.AddComponent<BoxCollider>();
            // Box A spans y 0 to 0.96 (centre 0.48, height 0.96), 2.22 wide and 1.16 deep; boxes B
            // and C sit higher to cover the back arch and the lintel.
            bColA.center = new Vector3(0f, 0.48f, 0f);
            bColA.size = new Vector3(2.22f, 0.96f, 1.16f);

            // Back arch pillar
            BoxCollider bColB = modelRoot.AddComponent<BoxCollider>();
            bColB.center = new Vector3(0f, 1.32f, 0.42f);
            bColB.size = new Vector3(2.35f, 0.72f, 0.28f);

            // Top lintel beam
            BoxCollider bColC = modelRoot.AddComponent<BoxCollider>();
            bColC.center = new Vector3(-0.05f, 1.12f, -0.02f);
            bColC.size = new Vector3(1.65f, 0.34f, 0.68f);

            // Add top-level clickable/highlight collider on Root GameObject of exactly the same size profile
            BoxCollider rootCol = root.GetComponent<BoxCollider>();
            if (rootCol == null)
            {
                rootCol = root.AddComponent<BoxCollider>();
            }
            // The root box spans y 0 to 1.1 with the altar base's width and depth, so it stays
            // below the arch boxes, whose top reaches 1.68; an existing root BoxCollider, possibly
            // disabled by the collider pass, is reused and re-enabled.
            rootCol.center = new Vector3(0f, 0.55f, 0f);
            rootCol.size = new Vector3(2.22f, 1.1f, 1.16f);
            rootCol.enabled = true;


            WearNTear wnt = root.GetComponent<WearNTear>();
            if (wnt != null)
            {
                // All three WearNTear states show the same custom model whatever the table's
                // health.
                wnt.m_new = modelRoot;
                wnt.m_worn = modelRoot;
                wnt.m_broken = modelRoot;
            }

            // Add magic pulse soul brazier light at the hanging crystal cavity inside the arch
            GameObject lightGo = new GameObject("SoulBrazierLight");
            lightGo.transform.SetParent(modelRoot.transform, false);
            lightGo.transform.localPosition = new Vector3(-0.5f, 1.32f, -0.04f);
            Light brazierLight = lightGo.AddComponent<Light>();
            brazierLight.type = LightType.Point;
            brazierLight.color = new Color(0.78f, 0.22f, 1.0f, 1f);
            brazierLight.range = 5.5f;
            // Range 5.5 and intensity 1.65 are larger than the extension lights' 4.2 and 1.45.
            brazierLight.intensity = 1.65f;

            // The mesh loads last, after the colliders and light exist; its parts become further
            // children of modelRoot.
            LoadEmbeddedMeshIntoRoot(modelRoot, "BossSoulTableMesh.bin.gz", baseShader, pieceLayer);
        }

        /// <summary>
        /// Reads a GZip-compressed manifest resource of mesh parts and adds one child GameObject
        /// per part under modelRoot, each with its own Mesh, MeshRenderer and a material from
        /// CreatePBRMaterial keyed by the part name. Parts with recognised names are recentred on a
        /// pivot and given an animator. A missing resource logs a warning; any exception logs an
        /// error, and parts built before the failure stay in the hierarchy.
        /// </summary>
        internal static void LoadEmbeddedMeshIntoRoot(GameObject modelRoot, string resourceName, Shader baseShader, int pieceLayer)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        // The whole decompressed payload is copied into memory in 16 KB chunks, so
                        // the BinaryReader then works on a seekable MemoryStream.
                        using (GZipStream gzStream = new GZipStream(stream, CompressionMode.Decompress))
                        {
                            using (MemoryStream rawMs = new MemoryStream())
                            {
                                byte[] buffer = new byte[16384];
                                int len;
                                while ((len = gzStream.Read(buffer, 0, buffer.Length)) > 0)
                                    rawMs.Write(buffer, 0, len);

                                // Rewind after the copy; otherwise the reader would start at the
                                // end of the buffer and fail on its first read.
                                rawMs.Position = 0;
                                using (BinaryReader br = new BinaryReader(rawMs))
                                {
                                    // Layout, little-endian as BinaryReader reads it: a uint32
                                    // part count, then per part a one-byte name length, that many
                                    // UTF-8 name bytes, a uint32 vertex count, a uint32 index
                                    // count, the positions (3 floats each), normals (3 floats
                                    // each), UVs (2 floats each), and finally the uint16 indices.
                                    uint partCount = br.ReadUInt32();
                                    // Stays null when the resource has no SoulLadle_ parts, so no
                                    // stir group or ladle animator is created.
                                    Transform cauldronMoveGroup = null; // lazy create ladle stir pivot group
                                    // pivotPos is both the ladle group's position and the offset
                                    // taken off ladle vertices; bowlBasePos plays the same two
                                    // roles for the brew parts.
                                    Vector3 pivotPos = new Vector3(0f, 0.78f, 0f);
                                    Vector3 bowlBasePos = new Vector3(0f, 0.81f, 0f);
                                    for (int pIdx = 0; pIdx < partCount; pIdx++)
                                    {
                                        // A one-byte length limits each part name to 255 UTF-8
                                        // bytes.
                                        byte nameLen = br.ReadByte();
                                        string name = Encoding.UTF8.GetString(br.ReadBytes(nameLen));
                                        // tCount counts triangle indices, three per triangle, not
                                        // triangles; as indices are uint16, only the first 65,536
                                        // vertices of a part can be referenced.
                                        uint vCount = br.ReadUInt32();
                                        uint tCount = br.ReadUInt32();

                                        Vector3[] verts = new Vector3[vCount];
                                        Vector3[] norms = new Vector3[vCount];
                                        Vector2[] uvs = new Vector2[vCount];
                                        int[] tris = new int[tCount];

                                        // The part name decides group, pivot, animator and
                                        // material; a name in none of these groups keeps a zero
                                        // pivot and gets no animator.
                                        bool isElderOrb = (name == "ElderOrbCoreInner" || name == "ElderOrbVortexGreen" || name == "ElderOrbVortexPurple");
                                        bool isBonemass = (name == "BonemassAcidSurface" || name == "BonemassBubblesA" || name == "BonemassBubblesB" || name == "BonemassRisingDroplets");
                                        bool isModer = (name == "ModerCrystalCyan" || name == "ModerCrystalAzure" || name == "ModerCrystalViolet");
                                        bool isYagluth = (name == "YagluthFlameCore" || name == "YagluthFlameMid" || name == "YagluthFlameOuter" || name == "YagluthFireSparks");
                                        bool isLadle = name.StartsWith("SoulLadle_", StringComparison.Ordinal);
                                        bool isBrew = (name == "SoulBrewSurface" || name == "SoulBrewBubbles");
                                        Vector3 elderCenter = new Vector3(0f, 0.88f, 0f);
                                        Vector3 bonemassCenter = new Vector3(0f, 0.885f, 0f);
                                        Vector3 moderCenter = new Vector3(0f, 0.5f, 0f);
                                        Vector3 yagluthCenter = new Vector3(0f, 0.46f, 0f);
                                        Vector3 partPivot = Vector3.zero;
                                        // The first matching group wins; the name lists do not
                                        // overlap, so each part has at most one pivot.
                                        if (isElderOrb) partPivot = elderCenter;
                                        else if (isBonemass) partPivot = bonemassCenter;
                                        else if (isModer) partPivot = moderCenter;
                                        else if (isYagluth) partPivot = yagluthCenter;
                                        else if (isLadle) partPivot = pivotPos;
                                        else if (isBrew) partPivot = bowlBasePos;
                                        for (int v = 0; v < vCount; v++)
                                        {
                                            Vector3 pt = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                                            // Vertices are stored relative to the pivot and the
                                            // part is placed at that pivot, so the drawn position
                                            // is unchanged but rotation and scaling act about the
                                            // pivot. An Elder orb vertex read as (0, 1.0, 0) is
                                            // stored as (0, 0.12, 0), the part sits at (0, 0.88,
                                            // 0), and it is drawn at 1.0 again. A zero pivot
                                            // leaves points as read.
                                            verts[v] = partPivot != Vector3.zero ? (pt - partPivot) : pt;
                                        }
                                        for (int n = 0; n < vCount; n++) norms[n] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                                        for (int u = 0; u < vCount; u++) uvs[u] = new Vector2(br.ReadSingle(), br.ReadSingle());
                                        // Indices are read as unsigned 16-bit values and widened
                                        // to int.
                                        for (int t = 0; t < tCount; t++) tris[t] = br.ReadUInt16();

                                        GameObject partGo = new GameObject("Part_" + name);
                                        partGo.layer = pieceLayer;

                                        // Group all rotating ladle parts under one accumulative pivot parent
                                        if (isLadle)
                                        {
                                            // The stir group is placed at pivotPos and carries the
                                            // ladle animator with the same pivot, so all ladle
                                            // parts turn together about one point.
                                            if (cauldronMoveGroup == null)
                                            {
                                                GameObject grp = new GameObject("LadleStirRoot");
                                                grp.layer = pieceLayer;
                                                grp.transform.SetParent(modelRoot.transform, false);
                                                grp.transform.localPosition = pivotPos;
                                                grp.transform.localRotation = Quaternion.identity;
                                                grp.transform.localScale = Vector3.one;
                                                SoulCauldronLadleAnimator gAnim = grp.AddComponent<SoulCauldronLadleAnimator>();
                                                gAnim.m_pivotPos = pivotPos;
                                                cauldronMoveGroup = grp.transform;
                                            }
                                            // Ladle parts sit at the group's origin; the group's
                                            // position plus the vertex offset restores the
                                            // original model coordinates.
                                            partGo.transform.SetParent(cauldronMoveGroup, false);
                                            partGo.transform.localPosition = Vector3.zero;
                                        }
                                        else
                                        {
                                            partGo.transform.SetParent(modelRoot.transform, false);
                                            Vector3 locPos = Vector3.zero;
                                            if (isElderOrb) { locPos = elderCenter; }
                                            else if (isBonemass) { locPos = bonemassCenter; }
                                            else if (isModer) { locPos = moderCenter; }
                                            else if (isYagluth) { locPos = yagluthCenter; }
                                            else if (isBrew) { locPos = bowlBasePos; }
                                            // Other parts go straight under modelRoot at their
                                            // group's centre, matching the offset taken off their
                                            // vertices; ungrouped parts stay at the origin.
                                            partGo.transform.localPosition = locPos;
                                        }
                                        partGo.transform.localRotation = Quaternion.identity;
                                        partGo.transform.localScale = Vector3.one;

                                        if (isBrew)
                                        {
                                            // The brew animator receives the same bowl position
                                            // its part's vertices were offset by.
                                            SoulCauldronBrewAnimator brw = partGo.AddComponent<SoulCauldronBrewAnimator>();
                                            brw.m_basePos = bowlBasePos;
                                            brw.m_mode = (name == "SoulBrewBubbles") ? 1 : 0; // 0 = surface, 1 = bubbles
                                        }

                                        // The animator setup is an if/else chain over the four
                                        // boss groups; only the listed names get tuned values, and
                                        // ElderOrbCoreInner alone enables UV scrolling.
                                        if (isElderOrb)
                                        {
                                            ElderOrbVortexAnimator orbAnim = partGo.AddComponent<ElderOrbVortexAnimator>();
                                            if (name == "ElderOrbCoreInner")
                                            {
                                                orbAnim.m_rotSpeed = new Vector3(18f, 38f, 12f);
                                                orbAnim.m_pulseScale = 0.06f;
                                                orbAnim.m_pulseSpeed = 2.6f;
                                                orbAnim.m_scrollUV = true;
                                                orbAnim.m_uvSpeed = new Vector2(0.18f, 0.12f);
                                            }
                                            else if (name == "ElderOrbVortexGreen")
                                            {
                                                orbAnim.m_rotSpeed = new Vector3(45f, -85f, 32f);
                                                orbAnim.m_pulseScale = 0.045f;
                                                orbAnim.m_pulseSpeed = 3.4f;
                                            }
                                            else if (name == "ElderOrbVortexPurple")
                                            {
                                                orbAnim.m_rotSpeed = new Vector3(-55f, 72f, -42f);
                                                orbAnim.m_pulseScale = 0.05f;
                                                orbAnim.m_pulseSpeed = 2.9f;
                                            }
                                        }
                                        else if (isBonemass)
                                        {
                                            BonemassAcidBubbler bbl = partGo.AddComponent<BonemassAcidBubbler>();
                                            bbl.m_baseLocalPos = bonemassCenter;
                                            if (name == "BonemassAcidSurface")
                                            {
                                                bbl.m_mode = 0;
                                            }
                                            else if (name == "BonemassBubblesA")
                                            {
                                                bbl.m_mode = 1;
                                                bbl.m_phaseOffset = 0f;
                                            }
                                            else if (name == "BonemassBubblesB")
                                            {
                                                bbl.m_mode = 1;
                                                // BubblesB runs half a cycle (π, here 3.14159)
                                                // behind BubblesA, which starts at 0.
                                                bbl.m_phaseOffset = 3.14159f;
                                            }
                                            else if (name == "BonemassRisingDroplets")
                                            {
                                                bbl.m_mode = 2;
                                            }
                                        }
                                        else if (isModer)
                                        {
                                            ModerCrystalPulseAnimator mAnim = partGo.AddComponent<ModerCrystalPulseAnimator>();
                                            mAnim.m_baseLocalPos = moderCenter;
                                            if (name == "ModerCrystalCyan")
                                            {
                                                mAnim.m_phaseOffset = 0f;
                                                mAnim.m_baseEmission = new Color(0.10f, 0.85f, 1.0f, 1f);
                                            }
                                            else if (name == "ModerCrystalAzure")
                                            {
                                                // The Moder phase offsets 0, 2.09 and 4.18 are
                                                // spaced about a third of a cycle (2π / 3 ≈ 2.094)
                                                // apart, and each base emission equals that name's
                                                // emission tint in CreatePBRMaterial before its
                                                // multiplier.
                                                mAnim.m_phaseOffset = 2.09f;
                                                mAnim.m_baseEmission = new Color(0.12f, 0.48f, 1.0f, 1f);
                                            }
                                            else if (name == "ModerCrystalViolet")
                                            {
                                                mAnim.m_phaseOffset = 4.18f;
                                                mAnim.m_baseEmission = new Color(0.56f, 0.20f, 1.0f, 1f);
                                            }
                                        }
                                        else if (isYagluth)
                                        {
                                            YagluthEternalFlameAnimator yAnim = partGo.AddComponent<YagluthEternalFlameAnimator>();
                                            yAnim.m_baseLocalPos = yagluthCenter;
                                            // The four flame layers use modes 0 to 3 and rotation
                                            // speeds 36, -28, 20 and 52, the Mid layer alone
                                            // spinning the other way; the Core, Mid and Outer base
                                            // emissions match their tints in CreatePBRMaterial.
                                            if (name == "YagluthFlameCore")
                                            {
                                                yAnim.m_layerMode = 0;
                                                yAnim.m_rotSpeedY = 36f;
                                                yAnim.m_phaseOffset = 0f;
                                                yAnim.m_baseEmission = new Color(1.0f, 0.35f, 0.48f, 1f);
                                            }
                                            else if (name == "YagluthFlameMid")
                                            {
                                                yAnim.m_layerMode = 1;
                                                yAnim.m_rotSpeedY = -28f;
                                                yAnim.m_phaseOffset = 2.1f;
                                                yAnim.m_baseEmission = new Color(0.62f, 0.14f, 0.76f, 1f);
                                            }
                                            else if (name == "YagluthFlameOuter")
                                            {
                                                yAnim.m_layerMode = 2;
                                                yAnim.m_rotSpeedY = 20f;
                                                yAnim.m_phaseOffset = 4.2f;
                                                yAnim.m_baseEmission = new Color(0.52f, 0.08f, 0.28f, 1f);
                                            }
                                            else if (name == "YagluthFireSparks")
                                            {
                                                yAnim.m_layerMode = 3;
                                                yAnim.m_rotSpeedY = 52f;
                                                yAnim.m_phaseOffset = 1.05f;
                                                yAnim.m_baseEmission = new Color(1.0f, 0.48f, 0.62f, 1f);
                                            }
                                        }

                                        Mesh m = new Mesh();
                                        m.name = "Mesh_" + name;
                                        m.vertices = verts;
                                        m.normals = norms;
                                        m.uv = uvs;
                                        // Empty secondary UVs and uniform opaque black vertex colours
                                        Vector2[] pureUv2 = new Vector2[vCount];
                                        // uv2 is all zeros and every vertex colour is opaque black
                                        // (0, 0, 0, 255); both arrays are sized to the vertex
                                        // count, as Unity's per-vertex arrays must be.
                                        Color32[] blackColors = new Color32[vCount];
                                        Color32 opaqueBlack = new Color32(0, 0, 0, 255);
                                        for (int c = 0; c < vCount; c++) blackColors[c] = opaqueBlack;
                                        m.uv2 = pureUv2;
                                        m.colors32 = blackColors;
                                        // Triangles are set after vertices because Unity checks
                                        // each index against the current vertex array when
                                        // triangles are assigned.
                                        m.triangles = tris;
                                        m.RecalculateBounds();
                                        // Bounds and tangents are recomputed once every array is
                                        // in place; tangents are derived from the normals and UVs
                                        // set above.
                                        m.RecalculateTangents();

                                        MeshFilter mf = partGo.AddComponent<MeshFilter>();
                                        mf.sharedMesh = m;

                                        MeshRenderer mr = partGo.AddComponent<MeshRenderer>();
                                        // Each part gets a newly created material and texture,
                                        // even when two parts share a name, so no two parts share
                                        // material state.
                                        mr.sharedMaterial = CreatePBRMaterial(baseShader, name);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A missing resource leaves modelRoot with only the colliders and light
                        // already added, and the piece is still registered.
                        Debug.LogWarning("[WeaponAttributes] Resource " + resourceName + " not found in assembly!");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[WeaponAttributes] Failed to load mesh " + resourceName + ": " + ex);
            }
        }
    }
}
