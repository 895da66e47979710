/*
 * Runs a timed, networked field around a totem object. While it lasts, it rescans a sphere every
 * 0.15 s, marks the local player and friendly summoned skeletons as buffed, and marks characters
 * hostile to the owner as slowed. The spawning side calls Init, which writes duration, radius and
 * owner ID to the ZDO. Awake on other peers reads those values back and builds the same rain, mist
 * and light visuals. The field ends when its timer runs out, when the despawn RPC arrives, or when
 * DespawnReplaced is called. The same source also holds a self-destroying fading point light and a
 * component that rescales a weapon object so its mesh's longest padded axis matches a target
 * length.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace NewDualAxesMod
{
    /// <summary>
    /// Plains Blood Harvest totem: timed field that buffs players and friendly skeletons and slows enemies,
    /// with blood rain visuals and a networked despawn RPC.
    /// </summary>
    public class PlainsBloodHarvestTotemZone : MonoBehaviour
    {
        private ZNetView m_nview;
        /// <summary>
        /// Set false by every end path. Update, the RPC handler and DespawnReplaced check it, so
        /// each end path runs at most once per peer.
        /// </summary>
        private bool m_alive = true;
        /// <summary>
        /// Guards BuildTotem3DVisuals, which can be reached from both Awake (non-owner) and Init.
        /// </summary>
        private bool m_visualsBuilt;
        /// <summary>
        /// Only assigned in Init. On peers that never call Init it stays null, and RefreshFieldAura
        /// then judges hostility against the local player instead.
        /// </summary>
        private Character m_owner;
        /// <summary>
        /// Stays 0 when the owner is not a Player. In that case the "cwp_opid" key is never
        /// written.
        /// </summary>
        private long m_ownerPlayerId;
        private float m_duration = 15f;
        private float m_elapsed;
        private float m_auraTimer;
        /// <summary>
        /// At 0.15 s per pass, RefreshFieldAura runs at most about 6–7 times per second.
        /// </summary>
        private const float AuraRefreshInterval = 0.15f;
        /// <summary>
        /// Covers the character and hitbox layers. It is set in both Awake and Init because either
        /// may be the first to need it.
        /// </summary>
        private int m_charMask;

        /// <summary>True while the totem is active and its object still exists.</summary>
        public bool IsTotemAlive
        {
            get
            {
                if (!m_alive)
                {
                    return false;
                }

                // Unity's overloaded equality reports a destroyed component as null, so this
                // returns false after destruction even if m_alive was never cleared.
                if (this == null || gameObject == null)
                {
                    return false;
                }

                return true;
            }
        }

        public long OwnerPlayerId => m_ownerPlayerId;

        /// <summary>
        /// Child holding the model. Update raises it from y = -0.7 to 0 over the first 0.25 s.
        /// </summary>
        private Transform m_visualMeshTransform;
        private ParticleSystem m_bloodRainPs;
        private ParticleSystem m_bloodSplashMistPs;
        /// <summary>
        /// Makes the pre-expiry emission stop in Update happen once.
        /// </summary>
        private bool m_stoppedRain;
        private Light m_orbLight;
        /// <summary>
        /// Default 12 m, or 16.2 m with the ultB node. Replicated as "cwp_rad". It drives the
        /// overlap sphere, the rain and mist circles, and the light range.
        /// </summary>
        private float m_radius = 12f;
        /// <summary>
        /// Applied as the orb light's local position under the totem.
        /// </summary>
        private Vector3 m_orbWorldOffset = new Vector3(0f, 0.98f, 0f);

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_charMask = LayerMask.GetMask("character", "character_net", "character_ghost", "hitbox", "character_noenv");

            // Registers in the shared totem list before any network checks, so unnetworked copies
            // are listed too.
            MagicStavesModule.s_allActivePlainsTotems.Add(this);

            if (m_nview != null && m_nview.IsValid())
            {
                // Every peer with a valid view registers the handler so that any copy can receive
                // the despawn request.
                m_nview.Register("CWP_RPC_TotemDespawn", RPC_OnDespawnRequested);
                if (m_nview.GetZDO() != null)
                {
                    m_ownerPlayerId = m_nview.GetZDO().GetLong("cwp_opid", 0L);
                    // If the key is absent, the duration falls back to the configured
                    // PlainsTotemDuration, or 15 s when that config is null.
                    m_duration = m_nview.GetZDO().GetFloat("cwp_dur", MagicStavesModule.PlainsTotemDuration != null ? MagicStavesModule.PlainsTotemDuration.Value : 15f);
                    m_radius = m_nview.GetZDO().GetFloat("cwp_rad", m_radius);
                }

                // On the owning side, visuals and the first aura pass come from Init. Here,
                // non-owners build them from the replicated radius read above.
                if (!m_nview.IsOwner())
                {
                    m_alive = true;
                    BuildTotem3DVisuals();
                    RefreshFieldAura();
                    MagicStavesModule.SpawnImpactBurstLight(transform.position + Vector3.up * 0.9f,
                        new Color(1f, 0.1f, 0.16f), 7f, 2.5f, 0.35f);
                }
            }
        }

        /// <summary>
        /// Sets up the totem on the spawning side. Example: a 15 s request from a Player with ultB
        /// becomes 20.25 s with a 16.2 m radius. A 0.5 s request without ultB is clamped to 1 s.
        /// </summary>
        public void Init(Character owner, float durationSeconds)
        {
            if (m_nview == null)
            {
                m_nview = GetComponent<ZNetView>();
            }

            m_alive = true;
            m_owner = owner;

            // Sorcerer ultB (Blood of the Witness): longer duration and wider reach.
            if (owner is Player ownerPlayer && PelroNix.RPClassEvolutionManager.HasSorcererNode(ownerPlayer, "ultB"))
            {
                durationSeconds *= 1.35f;
                // The radius must be final before BuildTotem3DVisuals below, because the rain,
                // mist and light sizes read m_radius when they are built.
                m_radius = 16.2f;
            }

            // The clamp applies after the ultB multiplier, so the 1 s floor holds for the scaled
            // value.
            m_duration = Mathf.Max(1f, durationSeconds);
            m_ownerPlayerId = owner is Player p ? p.GetPlayerID() : 0L;
            if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO() != null)
            {
                m_nview.GetZDO().Set("cwp_dur", m_duration);
                m_nview.GetZDO().Set("cwp_rad", m_radius);
                if (m_ownerPlayerId != 0L)
                {
                    m_nview.GetZDO().Set("cwp_opid", m_ownerPlayerId);
                }
            }

            m_charMask = LayerMask.GetMask("character", "character_net", "character_ghost", "hitbox", "character_noenv");

            MagicStavesModule.s_allActivePlainsTotems.Add(this);
            BuildTotem3DVisuals();
            RefreshFieldAura();

            MagicStavesModule.SpawnImpactBurstLight(
                transform.position + Vector3.up * 0.9f,
                new Color(1f, 0.1f, 0.16f),
                7f,
                2.5f,
                0.35f);
        }

        /// <summary>Networked despawn: stops the totem on every peer; the owner destroys the object.</summary>
        private void RPC_OnDespawnRequested(long sender)
        {
            // Ignores repeat requests once this copy has already stopped.
            if (!m_alive)
            {
                return;
            }

            m_alive = false;
            MagicStavesModule.s_allActivePlainsTotems.Remove(this);
            DetachRainGracefully();
            MagicStavesModule.SpawnImpactBurstLight(transform.position + Vector3.up * 0.8f,
                new Color(0.95f, 0.12f, 0.18f), 5f, 1.8f, 0.25f);

            // Only the owning peer destroys the networked object. Other peers just stop their
            // local copy and keep the fading particles.
            if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner() && ZNetScene.instance != null)
            {
                ZNetScene.instance.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Ends this totem early, for example when another totem replaces it. A non-owner stops
        /// locally and sends the despawn RPC, so the owner's still-alive copy destroys the object.
        /// </summary>
        public void DespawnReplaced()
        {
            if (!m_alive)
            {
                return;
            }

            if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner())
            {
                m_alive = false;
                MagicStavesModule.s_allActivePlainsTotems.Remove(this);
                DetachRainGracefully();
                m_nview.InvokeRPC("CWP_RPC_TotemDespawn");
                return;
            }

            // Owner or unnetworked object: destroy directly.
            m_alive = false;
            MagicStavesModule.s_allActivePlainsTotems.Remove(this);
            DetachRainGracefully();
            MagicStavesModule.SpawnImpactBurstLight(transform.position + Vector3.up * 0.8f,
                new Color(0.95f, 0.12f, 0.18f), 5f, 1.8f, 0.25f);
            MagicStavesModule.DestroyNetworkedOrLocal(gameObject);
        }

        /// <summary>
        /// Also covers destruction that bypassed the other end paths. Repeating the removal is
        /// harmless because DetachRainGracefully nulls its fields.
        /// </summary>
        private void OnDestroy()
        {
            m_alive = false;
            MagicStavesModule.s_allActivePlainsTotems.Remove(this);
            DetachRainGracefully();
        }

        /// <summary>
        /// Unparents both particle systems so already-emitted drops and mist outlive the totem,
        /// then destroys them after 1.5 s and 2 s. Nulling the fields makes later calls no-ops.
        /// </summary>
        private void DetachRainGracefully()
        {
            if (m_bloodRainPs != null)
            {
                m_bloodRainPs.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                m_bloodRainPs.transform.SetParent(null, true);
                UnityEngine.Object.Destroy(m_bloodRainPs.gameObject, 1.5f);
                m_bloodRainPs = null;
            }

            if (m_bloodSplashMistPs != null)
            {
                m_bloodSplashMistPs.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                m_bloodSplashMistPs.transform.SetParent(null, true);
                UnityEngine.Object.Destroy(m_bloodSplashMistPs.gameObject, 2f);
                m_bloodSplashMistPs = null;
            }
        }

        private void BuildTotem3DVisuals()
        {
            if (m_visualsBuilt)
            {
                return;
            }

            m_visualsBuilt = true;

            // The model child is always created. The mesh is attached only when both shared assets
            // exist, so the rise animation may move an empty object.
            var modelGo = new GameObject("PlainsHarvestTotem_Model");
            modelGo.transform.SetParent(transform, false);
            m_visualMeshTransform = modelGo.transform;

            if (MagicStavesModule.s_plainsTotemMesh != null && MagicStavesModule.s_plainsTotemMat != null)
            {
                var mf = modelGo.AddComponent<MeshFilter>();
                mf.sharedMesh = MagicStavesModule.s_plainsTotemMesh;
                var mr = modelGo.AddComponent<MeshRenderer>();
                mr.sharedMaterial = MagicStavesModule.s_plainsTotemMat;
            }

            // Blood rain falling over the field.
            var rainGo = new GameObject("TotemBloodRain");
            rainGo.transform.SetParent(transform, false);
            // Rain spawns 11 m above the totem's base.
            rainGo.transform.localPosition = new Vector3(0f, 11f, 0f);
            m_bloodRainPs = rainGo.AddComponent<ParticleSystem>();
            // A freshly added ParticleSystem may already be playing. Stopping and clearing it lets
            // configuration start from an empty system, and Play below then starts it.
            m_bloodRainPs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = m_bloodRainPs.main;
            main.loop = true;
            main.playOnAwake = false;
            // World simulation keeps drops where they were emitted, including after
            // DetachRainGracefully unparents the system.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.58f, 0.75f);
            // With zero start speed and zero gravity, all motion comes from velocityOverLifetime.
            // At 16.5–20 m/s over 0.58–0.75 s, drops travel about 9.6–15 m, roughly the 11 m emit
            // height.
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.09f, 0.15f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.68f, 0.04f, 0.08f, 0.42f),
                new Color(0.86f, 0.1f, 0.14f, 0.56f));
            // About 890 × 0.75 ≈ 668 live drops plus the 235-drop burst stays under this cap.
            main.maxParticles = 1550;
            main.gravityModifier = 0f;

            var emission = m_bloodRainPs.emission;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(890f);
            // The burst at time 0 fills the field on the first frame instead of ramping up.
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)235) });

            var shapeMod = m_bloodRainPs.shape;
            shapeMod.shapeType = ParticleSystemShapeType.Circle;
            shapeMod.radius = m_radius;
            shapeMod.radiusThickness = 1f;
            // Rotating the circle 90° about X lays it flat, so drops start across a horizontal
            // disc of the field radius.
            shapeMod.rotation = new Vector3(90f, 0f, 0f);

            var vel = m_bloodRainPs.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;
            vel.x = new ParticleSystem.MinMaxCurve(-1.4f, -0.6f);
            vel.y = new ParticleSystem.MinMaxCurve(-20f, -16.5f);
            vel.z = new ParticleSystem.MinMaxCurve(-0.5f, 0.5f);

            // Alpha fades in over the first 12% of each drop's life and out at the end, hiding
            // spawn and vanish pops.
            var col = m_bloodRainPs.colorOverLifetime;
            col.enabled = true;
            var g = new Gradient();
            g.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(new Color(0.85f, 0.09f, 0.13f), 0f),
                    new GradientColorKey(new Color(0.75f, 0.05f, 0.09f), 0.78f),
                    new GradientColorKey(new Color(0.58f, 0.03f, 0.06f), 1f)
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.62f, 0.12f),
                    new GradientAlphaKey(0.55f, 0.86f),
                    new GradientAlphaKey(0f, 1f)
                });
            col.color = new ParticleSystem.MinMaxGradient(g);

            var rend = rainGo.GetComponent<ParticleSystemRenderer>();
            if (rend != null)
            {
                rend.sharedMaterial = MagicStavesModule.GetBloodRainParticleMaterial();
                // Stretch mode with a velocity scale draws each drop as a streak along its fall
                // direction.
                rend.renderMode = ParticleSystemRenderMode.Stretch;
                rend.velocityScale = 0.055f;
                rend.lengthScale = 3.6f;
                rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                rend.receiveShadows = false;
            }

            m_bloodRainPs.Play();

            // Ground mist beneath the rain.
            var mistGo = new GameObject("TotemBloodRainGroundMist");
            mistGo.transform.SetParent(transform, false);
            mistGo.transform.localPosition = new Vector3(0f, 0.24f, 0f);
            m_bloodSplashMistPs = mistGo.AddComponent<ParticleSystem>();
            m_bloodSplashMistPs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var mistMain = m_bloodSplashMistPs.main;
            mistMain.loop = true;
            mistMain.playOnAwake = false;
            mistMain.simulationSpace = ParticleSystemSimulationSpace.World;
            mistMain.startLifetime = new ParticleSystem.MinMaxCurve(0.85f, 1.35f);
            mistMain.startSpeed = new ParticleSystem.MinMaxCurve(0.15f, 0.45f);
            mistMain.startSize = new ParticleSystem.MinMaxCurve(1.9f, 3f);
            mistMain.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            mistMain.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.7f, 0.05f, 0.09f, 0.18f),
                new Color(0.86f, 0.1f, 0.14f, 0.26f));
            mistMain.maxParticles = 180;
            // Slight negative gravity makes the mist drift upward.
            mistMain.gravityModifier = -0.04f;
            var mistEmission = m_bloodSplashMistPs.emission;
            mistEmission.rateOverTime = new ParticleSystem.MinMaxCurve(50f);
            var mistShape = m_bloodSplashMistPs.shape;
            mistShape.shapeType = ParticleSystemShapeType.Circle;
            // Kept slightly inside the field edge, with a 1 m floor. Example: a 12 m radius gives
            // 11.4 m.
            mistShape.radius = Mathf.Max(1f, m_radius - 0.6f);
            mistShape.radiusThickness = 1f;
            mistShape.rotation = new Vector3(90f, 0f, 0f);
            var mistCol = m_bloodSplashMistPs.colorOverLifetime;
            mistCol.enabled = true;
            var mistGradient = new Gradient();
            mistGradient.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(new Color(0.82f, 0.08f, 0.12f), 0f),
                    new GradientColorKey(new Color(0.6f, 0.04f, 0.07f), 1f)
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.24f, 0.3f),
                    new GradientAlphaKey(0.16f, 0.72f),
                    new GradientAlphaKey(0f, 1f)
                });
            mistCol.color = new ParticleSystem.MinMaxGradient(mistGradient);
            var mistRend = mistGo.GetComponent<ParticleSystemRenderer>();
            if (mistRend != null)
            {
                mistRend.sharedMaterial = MagicStavesModule.GetSoftSmokeParticleMaterial();
                mistRend.renderMode = ParticleSystemRenderMode.Billboard;
                mistRend.sortMode = ParticleSystemSortMode.Distance;
                mistRend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mistRend.receiveShadows = false;
            }
            m_bloodSplashMistPs.Play();

            var lightGo = new GameObject("TotemBloodOrbLight");
            lightGo.transform.SetParent(transform, false);
            lightGo.transform.localPosition = m_orbWorldOffset;
            m_orbLight = lightGo.AddComponent<Light>();
            m_orbLight.type = LightType.Point;
            m_orbLight.color = new Color(1f, 0.12f, 0.18f);
            // Example: a 12 m radius gives a 15 m light range.
            m_orbLight.range = m_radius * 1.25f;
            m_orbLight.intensity = 1.65f;
            m_orbLight.shadows = LightShadows.None;
        }

        /// <summary>
        /// Per frame, in order: rise animation, early rain stop, light fade, expiry check, then
        /// throttled aura refresh. The aura is skipped on the frame the totem expires.
        /// </summary>
        private void Update()
        {
            if (!m_alive)
            {
                return;
            }

            float dt = Time.deltaTime;
            m_elapsed += dt;

            if (m_visualMeshTransform != null)
            {
                // Example: at 0.1 s elapsed, t = 0.4 and the model sits at y = -0.42.
                float t = Mathf.Clamp01(m_elapsed / 0.25f);
                m_visualMeshTransform.localPosition = new Vector3(0f, Mathf.Lerp(-0.7f, 0f, t), 0f);
            }

            // Stops emission 0.65 s before expiry so drops finish falling. Example: 15 s stops at
            // 14.35 s. Any duration up to 0.85 s stops at 0.2 s.
            if (!m_stoppedRain && m_elapsed >= Mathf.Max(0.2f, m_duration - 0.65f))
            {
                m_stoppedRain = true;
                if (m_bloodRainPs != null) m_bloodRainPs.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                if (m_bloodSplashMistPs != null) m_bloodSplashMistPs.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }

            if (m_orbLight != null)
            {
                // Fades over the last 0.75 s. Example: 0.375 s remaining gives intensity 0.825.
                float fade = Mathf.Clamp01((m_duration - m_elapsed) / 0.75f);
                m_orbLight.intensity = 1.65f * fade;
            }

            // Each peer whose copy reaches its duration ends that copy here.
            if (m_elapsed >= m_duration)
            {
                m_alive = false;
                MagicStavesModule.s_allActivePlainsTotems.Remove(this);
                DetachRainGracefully();
                MagicStavesModule.SpawnImpactBurstLight(transform.position + Vector3.up * 0.9f,
                    new Color(1f, 0.1f, 0.16f), 7.5f, 2.2f, 0.35f);
                MagicStavesModule.DestroyNetworkedOrLocal(gameObject);
                return;
            }

            m_auraTimer += dt;
            if (m_auraTimer >= AuraRefreshInterval)
            {
                // Subtracting instead of resetting keeps the leftover time. After a long frame,
                // only one refresh runs, not several.
                m_auraTimer -= AuraRefreshInterval;
                RefreshFieldAura();
            }
        }

        /// <summary>
        /// Overlap query with triggers included. A character with several colliders is handled once
        /// thanks to the seen set. Dead characters are ignored.
        /// </summary>
        private void RefreshFieldAura()
        {
            var cols = Physics.OverlapSphere(transform.position, m_radius, m_charMask, QueryTriggerInteraction.Collide);
            var seen = new HashSet<Character>();
            for (int i = 0; i < cols.Length; i++)
            {
                var c = cols[i].GetComponentInParent<Character>();
                if (c == null || c.IsDead() || seen.Contains(c))
                {
                    continue;
                }

                seen.Add(c);
                // Each peer marks only its own local player. Other players are skipped and never
                // treated as enemies.
                if (c.IsPlayer())
                {
                    if (c == Player.m_localPlayer)
                    {
                        MagicStavesModule.MarkPlayerPlainsBuffed(c, 0.45f);
                    }

                    continue;
                }

                if (MagicStavesModule.IsSummonedFriendlySkeleton(c, m_owner))
                {
                    // Linger time comes from config with a 0.5 s floor, or 5 s when the config is
                    // null. The expiry is stored as Time.time plus that value.
                    float dur = MagicStavesModule.PlainsBuffLingerSeconds != null ? Mathf.Max(0.5f, MagicStavesModule.PlainsBuffLingerSeconds.Value) : 5f;
                    MagicStavesModule.s_plainsBuffedPlayers[c] = Time.time + dur;
                    ZNetView skVn = c.GetComponent<ZNetView>();
                    // Only the peer owning the skeleton's view, or any peer when it is
                    // unnetworked, makes the mark call.
                    if (skVn == null || !skVn.IsValid() || skVn.IsOwner())
                    {
                        MagicStavesModule.MarkPlayerPlainsBuffed(c, 0.45f);
                    }

                    continue;
                }

                // With a known owner, hostility is judged against the owner. Without one, it is
                // judged against the local player. Anything neither considers an enemy is left
                // alone.
                bool hostileToOwner = m_owner != null && BaseAI.IsEnemy(m_owner, c);
                bool ambientForLocal = m_owner == null && Player.m_localPlayer != null && BaseAI.IsEnemy(Player.m_localPlayer, c);
                if (!hostileToOwner && !ambientForLocal)
                {
                    continue;
                }

                MagicStavesModule.MarkEnemyPlainsSlowed(c, 0.45f);
            }
        }
    }

    /// <summary>Brief point light that fades out. Usage: gameObject.AddComponent&lt;TransientFlashLight&gt;().Init(color, range, intensity, duration).</summary>
    public class TransientFlashLight : MonoBehaviour
    {
        /// <summary>
        /// Init must be called to create the light. Before that, Update only counts time and
        /// destroys the object after the default 0.3 s.
        /// </summary>
        private Light m_light;
        private float m_duration = 0.3f;
        private float m_t;
        private float m_startIntensity = 1.5f;

        public void Init(Color c, float range, float intensity, float duration)
        {
            // Floor of 0.05 s keeps the fade division well away from zero.
            m_duration = Mathf.Max(0.05f, duration);
            m_startIntensity = intensity;
            m_light = gameObject.AddComponent<Light>();
            m_light.type = LightType.Point;
            m_light.color = c;
            m_light.range = range;
            m_light.intensity = intensity;
            m_light.shadows = LightShadows.None;
        }

        private void Update()
        {
            m_t += Time.deltaTime;
            if (m_t >= m_duration)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }

            if (m_light != null)
            {
                // Linear fade: at half the duration, intensity is half the starting value.
                m_light.intensity = m_startIntensity * (1f - (m_t / m_duration));
            }
        }
    }

    /// <summary>Deferred visual calibration: rescales the weapon object so its mesh's longest axis matches a target length in world meters.</summary>
    public class StaffVisualCalibrator : MonoBehaviour
    {
        public string PrefabName;
        public bool IsBackHolster;

        /// <summary>When set, sizing uses this renderer instead of searching the children.</summary>
        public MeshRenderer TargetRenderer;

        /// <summary>
        /// When null, the first child MeshFilter (inactive ones included) is used, and its own
        /// MeshRenderer becomes TargetRenderer.
        /// </summary>
        public MeshFilter TargetFilter;

        /// <summary>World-space desired longest-axis length in metres.</summary>
        public float TargetLengthMeters = 2.2f;

        /// <summary>
        /// Subtracted from each axis of the mesh's local bounds before world scaling, with a 0.01
        /// floor per axis.
        /// </summary>
        public float boundsPadMargin = 0.5f;

        /// <summary>
        /// Set before any checks, so a failed attempt is not retried.
        /// </summary>
        private bool m_calibrated;

        /// <summary>
        /// Calibrates with the parent VisEquipment if nothing called CalibrateForVisEquipment
        /// first.
        /// </summary>
        private void Start()
        {
            if (!m_calibrated)
            {
                var vis = GetComponentInParent<VisEquipment>();
                CalibrateForVisEquipment(vis);
            }
        }

        /// <summary>Calibrates once, matching the layer of the given equipment's body model when available.</summary>
        public void CalibrateForVisEquipment(VisEquipment vis)
        {
            if (m_calibrated)
            {
                return;
            }

            m_calibrated = true;

            if (TargetFilter == null)
            {
                TargetFilter = GetComponentInChildren<MeshFilter>(includeInactive: true);
            }

            if (TargetRenderer == null && TargetFilter != null)
            {
                TargetRenderer = TargetFilter.GetComponent<MeshRenderer>();
            }

            if (TargetFilter == null || TargetRenderer == null || TargetFilter.sharedMesh == null)
            {
                return;
            }

            // Activates objects between the mesh and this object so the renderer can show.
            MagicStavesModule.EnsureTransformChainActiveUpTo(TargetFilter.transform, transform);
            TargetRenderer.enabled = true;

            if (vis != null && vis.m_bodyModel != null)
            {
                int lay = vis.m_bodyModel.gameObject.layer;
                // Moves this whole hierarchy onto the body model's layer.
                SetLayerRecursively(gameObject, lay);
            }

            // Example: bounds (0.3, 3.0, 0.3), margin 0.5 and lossy scale 1 give padded (0.01,
            // 2.5, 0.01). Then cur = 2.5, ratio = 2.2 / 2.5 = 0.88, and localScale is multiplied
            // by 0.88.
            Vector3 lossyMesh = TargetFilter.transform.lossyScale;
            Bounds b = TargetFilter.sharedMesh.bounds;
            Vector3 padded = new Vector3(
                Mathf.Max(0.01f, b.size.x - boundsPadMargin),
                Mathf.Max(0.01f, b.size.y - boundsPadMargin),
                Mathf.Max(0.01f, b.size.z - boundsPadMargin));

            Vector3 worldSz = new Vector3(
                Mathf.Abs(lossyMesh.x) * padded.x,
                Mathf.Abs(lossyMesh.y) * padded.y,
                Mathf.Abs(lossyMesh.z) * padded.z);

            float cur = Mathf.Max(worldSz.x, Mathf.Max(worldSz.y, worldSz.z));
            // Gives up on a degenerate mesh size or a target of 0.3 m or less.
            if (cur <= 1e-6f || TargetLengthMeters <= 0.3f)
            {
                return;
            }

            float ratio = TargetLengthMeters / cur;
            // Ratios within ±4% leave the scale unchanged.
            if (ratio >= 0.96f && ratio <= 1.04f)
            {
                return;
            }

            // Scales this object rather than the mesh child, multiplying whatever scale it already
            // has.
            transform.localScale = transform.localScale * ratio;
        }

        /// <summary>
        /// Applies the layer depth-first to the object and all of its descendants.
        /// </summary>
        private static void SetLayerRecursively(GameObject obj, int layer)
        {
            if (obj == null)
            {
                return;
            }

            obj.layer = layer;
            Transform t = obj.transform;
            int children = t.childCount;
            for (int i = 0; i < children; i++)
            {
                Transform ch = t.GetChild(i);
                if (ch != null)
                {
                    SetLayerRecursively(ch.gameObject, layer);
                }
            }
        }
    }
}
