/*
 * Holds three networked spell effects built entirely in code. WindBladeProjectile builds a glowing
 * crescent, a wake of particles and a light, then flies straight for a fixed distance on the
 * owning peer, damaging each enemy it passes once and stopping at terrain or structures.
 * PurificationTriggerProjectile never flies: when it is fired it runs the purification wave at
 * once and removes itself, and its tooltip reports the wave's radius and healing.
 * PurificationWaveVisual is an expanding, fading double ring with motes and a light. The owner
 * writes its radius into the ZDO so that other peers can build the same wave before it removes
 * itself after 0.9 s.
 */
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace NewDualAxesMod
{
    // ======================== WIND BLADE PROJECTILE ========================
    public class WindBladeProjectile : MonoBehaviour, IProjectile
    {
        /// <summary>
        /// Total path length in metres. The tooltip shows this same value, formatted with no
        /// decimals as "21".
        /// </summary>
        private const float MaxFlightDistance = 21f;
        
        private ZNetView m_nview;
        /// <summary>
        /// Guards BuildWindVisuals, which both Awake and Setup call, so the mesh, glow, wake and
        /// light are added only once.
        /// </summary>
        private bool m_visualsBuilt = false;
        private Character m_owner;
        private Vector3 m_vel;
        private HitData m_baseHit;
        /// <summary>
        /// Distance covered so far. Update compares it with MaxFlightDistance, so the flight length
        /// does not depend on speed or frame rate.
        /// </summary>
        private float m_traveled = 0f;

        private int m_envMask;
        private int m_charMask;
        /// <summary>
        /// Characters already damaged by this blade. A target inside the sphere on several frames
        /// is still hit only once.
        /// </summary>
        private readonly HashSet<Character> m_hitTargets = new HashSet<Character>();
        
        /// <summary>
        /// Kept so that despawn can detach the wake and let its last particles fade out after the
        /// blade is gone.
        /// </summary>
        private ParticleSystem m_wakePs;

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            if (m_nview != null && m_nview.IsValid())
            {
                // Instances spawned with a valid network view build their visuals here. Setup
                // builds them for an instance where that did not happen.
                BuildWindVisuals();
            }
        }

        /// <summary>
        /// Called when the projectile is fired. It fixes the direction, speed, hit template and
        /// layer masks that Update depends on, so Update should not run with a hit before this. The
        /// hitNoise, item and ammo arguments are not read here.
        /// </summary>
        public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
        {
            if (m_nview == null)
            {
                m_nview = GetComponent<ZNetView>();
            }

            m_owner = owner;
            // A near-zero velocity falls back to the owner's look direction, or to the object's
            // own forward when there is no owner.
            Vector3 dir = velocity.sqrMagnitude > 0.01f ? velocity.normalized : (owner != null ? owner.GetLookDir() : transform.forward);
            // For a player, the look direction always replaces the velocity direction, so the
            // blade goes where the camera aims.
            if (owner is Player)
            {
                dir = ((Player)owner).GetLookDir();
            }
            
            // Speed is at least 22 m/s. A velocity of 10 gives 22 m/s and a velocity of 30 keeps
            // 30. At 22 m/s the 21 m flight lasts about 0.95 s.
            float speedScale = Mathf.Max(22f, velocity.magnitude);
            m_vel = dir * speedScale;
            m_baseHit = hitData;
            transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
            
            // Terrain and structure layers stop the blade through the raycast in Update.
            m_envMask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece");
            // Character and hitbox layers are searched for damage targets.
            m_charMask = LayerMask.GetMask("character", "character_net", "character_ghost", "hitbox", "character_noenv");
            
            BuildWindVisuals();
        }

        public string GetTooltipString(int itemQuality)
        {
            if (MagicStavesModule.IsRussianLanguageSelected())
                return $"\n<color=#88eeff>Дальность полёта клинка: {MaxFlightDistance:F0} м</color>";
            else
                return $"\n<color=#88eeff>Blade flight range: {MaxFlightDistance:F0} m</color>";
        }

        private void BuildWindVisuals()
        {
            // The flag is set before anything is built, so any later call returns without adding a
            // second set of components.
            if (m_visualsBuilt) return;
            m_visualsBuilt = true;

            Material crescentMat = MagicStavesModule.GetWindFangMaterial();

            // 1. UPRIGHT CRESCENT CHAKRAM BLADE
            GameObject wingObj = new GameObject("WindFangHorizontalArc");
            wingObj.transform.SetParent(transform, false);
            wingObj.transform.localRotation = Quaternion.identity;
            // The slightly uneven scale stretches the shared crescent mesh. The edge glow, a child
            // of this object, inherits the same stretch.
            wingObj.transform.localScale = new Vector3(1.12f, 1.0f, 1.08f);
            
            MeshFilter wmf = wingObj.AddComponent<MeshFilter>();
            wmf.sharedMesh = MagicStavesModule.GetCrescentBladeMesh();
            
            MeshRenderer wmr = wingObj.AddComponent<MeshRenderer>();
            wmr.sharedMaterial = crescentMat;
            wmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            wmr.receiveShadows = false;

            // 2. GLOWING LIGHT CUTS ALONG CONCAVE EDGE
            GameObject edgeObj = new GameObject("WindFangLeadingEdgeGlow");
            edgeObj.transform.SetParent(wingObj.transform, false);
            LineRenderer lr = edgeObj.AddComponent<LineRenderer>();
            lr.useWorldSpace = false;
            lr.loop = false;
            // 29 points give 28 segments along the arc.
            int edgePts = 29;
            lr.positionCount = edgePts;
            lr.material = MagicStavesModule.GetSoftSmokeParticleMaterial();
            // The width rises from 0.01 at the tips to 0.16 in the middle, so the glow tapers to
            // points at both ends.
            lr.widthCurve = new AnimationCurve(new Keyframe(0f, 0.01f), new Keyframe(0.20f, 0.09f), new Keyframe(0.50f, 0.16f), new Keyframe(0.80f, 0.09f), new Keyframe(1f, 0.01f));
            Gradient crescentGlowGrad = new Gradient();
            crescentGlowGrad.SetKeys(
                new GradientColorKey[] { new GradientColorKey(new Color(0.4f, 0.9f, 1f), 0f), new GradientColorKey(new Color(0.95f, 1f, 1f), 0.5f), new GradientColorKey(new Color(0.4f, 0.9f, 1f), 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.85f, 0.25f), new GradientAlphaKey(0.95f, 0.5f), new GradientAlphaKey(0.85f, 0.75f), new GradientAlphaKey(0f, 1f) }
            );
            lr.colorGradient = crescentGlowGrad;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            // The points lie on a circle of radius 1.22, spanning ±1.08 rad, pulled back 0.82
            // along z. At t = 0.5 the angle is 0, giving (0, 0, 0.40). At either tip the angle is
            // ±1.08, giving about (±1.08, 0, -0.25), so the arc bulges toward local forward.
            float edgeRadius = 1.22f;
            float edgeArcHalf = 1.08f;
            float edgeForwardShift = -0.82f;
            for (int k = 0; k < edgePts; k++)
            {
                float t = (float)k / (float)(edgePts - 1); // 0 to 1
                float a = Mathf.Lerp(-edgeArcHalf, edgeArcHalf, t);
                Vector3 pt = new Vector3(Mathf.Sin(a) * edgeRadius, 0f, Mathf.Cos(a) * edgeRadius + edgeForwardShift);
                lr.SetPosition(k, pt);
            }

            // 3. AERODYNAMIC SHEARED PLUME MOTES
            GameObject wakeObj = new GameObject("WindFangAirWake");
            wakeObj.transform.SetParent(transform, false);
            wakeObj.transform.localPosition = new Vector3(0f, 0f, 0.15f);
            m_wakePs = wakeObj.AddComponent<ParticleSystem>();
            // The system is kept stopped while it is set up and started only by the Play call at
            // the end, with playOnAwake off.
            m_wakePs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var pmain = m_wakePs.main;
            pmain.loop = true;
            pmain.playOnAwake = false;
            // World-space simulation leaves emitted motes behind in the air as the blade moves,
            // which forms a trail instead of a cloud that follows the blade.
            pmain.simulationSpace = ParticleSystemSimulationSpace.World;
            pmain.startLifetime = new ParticleSystem.MinMaxCurve(0.18f, 0.30f);
            pmain.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 1.2f);
            pmain.startSize = new ParticleSystem.MinMaxCurve(0.45f, 0.85f);
            pmain.startRotation = new ParticleSystem.MinMaxCurve(0f, 2f * Mathf.PI);
            pmain.startColor = new ParticleSystem.MinMaxGradient(new Color(0.55f, 0.94f, 1f, 0.22f), new Color(0.85f, 0.99f, 1f, 0.34f));
            pmain.maxParticles = 60;
            var pemis = m_wakePs.emission;
            // At 75 per second with lifetimes of 0.18 to 0.30 s, about 14 to 23 motes are alive at
            // once, well under the cap of 60.
            pemis.rateOverTime = 75f;
            var pshape = m_wakePs.shape;
            pshape.shapeType = ParticleSystemShapeType.Box;
            // A wide, very thin box spreads the emission along the crescent's width.
            pshape.scale = new Vector3(1.75f, 0.06f, 0.18f);
            var pcol = m_wakePs.colorOverLifetime;
            pcol.enabled = true;
            Gradient fadeG = new Gradient();
            fadeG.SetKeys(
                new GradientColorKey[] { new GradientColorKey(new Color(0.8f, 0.98f, 1f), 0f), new GradientColorKey(new Color(0.38f, 0.86f, 1f), 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0.32f, 0f), new GradientAlphaKey(0f, 1f) }
            );
            pcol.color = new ParticleSystem.MinMaxGradient(fadeG);
            ParticleSystemRenderer pren = wakeObj.GetComponent<ParticleSystemRenderer>();
            if (pren != null)
            {
                pren.sharedMaterial = MagicStavesModule.GetSoftSmokeParticleMaterial();
                pren.renderMode = ParticleSystemRenderMode.Billboard;
                pren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                pren.receiveShadows = false;
            }
            m_wakePs.Play();

            // 4. Radiant cyan glow light
            Light fOmni = gameObject.AddComponent<Light>();
            fOmni.type = LightType.Point;
            fOmni.color = new Color(0.45f, 0.92f, 1f, 1f);
            fOmni.range = 4.0f;
            fOmni.intensity = 1.05f;
            fOmni.shadows = LightShadows.None;
        }

        /// <summary>
        /// Covers removals that do not go through DespawnFang. The wake is detached so its live
        /// particles finish over 0.5 s instead of vanishing with the blade.
        /// </summary>
        private void OnDestroy()
        {
            if (m_wakePs != null)
            {
                m_wakePs.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                m_wakePs.transform.SetParent(null, true);
                UnityEngine.Object.Destroy(m_wakePs.gameObject, 0.5f);
                m_wakePs = null;
            }
        }

        /// <summary>
        /// Every path that ends the flight goes through here. Nulling m_wakePs stops OnDestroy from
        /// detaching the wake a second time.
        /// </summary>
        private void DespawnFang()
        {
            if (m_wakePs != null)
            {
                m_wakePs.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                m_wakePs.transform.SetParent(null, true);
                UnityEngine.Object.Destroy(m_wakePs.gameObject, 0.5f);
                m_wakePs = null;
            }
            // Removal goes through the module helper rather than a plain Destroy.
            MagicStavesModule.DestroyNetworkedOrLocal(gameObject);
        }

        private void Update()
        {
            // Only the owning peer, or an instance without a valid network view, moves the blade
            // and applies damage. Other peers return before doing anything.
            if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) return;

            float dt = Time.deltaTime;
            float remaining = MaxFlightDistance - m_traveled;
            if (remaining <= 0.001f)
            {
                DespawnFang();
                return;
            }

            Vector3 curPos = transform.position;
            Vector3 moveDelta = m_vel * dt;
            float moveDist = moveDelta.magnitude;

            bool forceDespawn = false;
            // The last step is clamped so the total comes out at exactly 21 m. For example, with
            // 20.5 m traveled and a step of 0.73 m, the blade moves only 0.5 m. It is still
            // checked for hits at that spot and then despawned.
            if (moveDist >= remaining)
            {
                moveDelta = moveDelta.normalized * remaining;
                moveDist = remaining;
                forceDespawn = true;
            }

            Vector3 nextPos = curPos + moveDelta;
            // Distance is counted before the collision checks, so a step that ends in a hit still
            // counts toward the range.
            m_traveled += moveDist;

            if (moveDist > 0.0001f)
            {
                RaycastHit hit;
                // The environment ray covers the whole step. On a wall hit the blade stops before
                // the character check, so characters near that step are not damaged.
                if (Physics.Raycast(curPos, moveDelta.normalized, out hit, moveDist, m_envMask, QueryTriggerInteraction.Ignore))
                {
                    MagicStavesModule.SpawnImpactBurstLight(hit.point, new Color(0.5f, 0.95f, 1f, 1f), 3.5f, 1.5f, 0.25f);
                    DespawnFang();
                    return;
                }

                // Characters are searched in a 1.15 m sphere around the end of this step. Trigger
                // colliders are included so hitbox-only colliders count.
                Collider[] hits = Physics.OverlapSphere(nextPos, 1.15f, m_charMask, QueryTriggerInteraction.Collide);
                bool hitSomeone = false;
                for (int i = 0; i < hits.Length; i++)
                {
                    IDestructible dest = hits[i].GetComponentInParent<IDestructible>();
                    Character c = dest as Character;
                    // The owner, dead characters, and colliders that do not resolve to a Character
                    // are skipped.
                    if (c == null || c == m_owner || c.IsDead()) continue;
                    // With a known owner, only characters the AI treats as its enemies are hit.
                    // Without an owner, this filter does not apply.
                    if (m_owner != null && !BaseAI.IsEnemy(m_owner, c)) continue;

                    if (!m_hitTargets.Contains(c))
                    {
                        m_hitTargets.Add(c);
                        if (m_baseHit != null)
                        {
                            // Each target gets its own copy of the shared hit template, so
                            // changing the point, direction and push does not alter later hits.
                            HitData fangHit = m_baseHit.Clone();
                            fangHit.m_point = c.GetCenterPoint();
                            fangHit.m_dir = m_vel.normalized;
                            // The push force comes from the config entry when it exists, otherwise
                            // 100.
                            float kbForce = MagicStavesModule.MeadowsKnockbackForce != null ? MagicStavesModule.MeadowsKnockbackForce.Value : 100f;
                            fangHit.m_pushForce = kbForce;
                            c.Damage(fangHit);
                            // The skill is raised at most once per frame, however many targets
                            // that step damages. The flag resets on each Update.
                            if (!hitSomeone && m_owner != null)
                            {
                                m_owner.RaiseSkill(Skills.SkillType.ElementalMagic, 1f);
                                hitSomeone = true;
                            }
                        }
                        // The flash plays on first contact even when there is no hit template to
                        // deal damage.
                        MagicStavesModule.SpawnImpactBurstLight(c.GetCenterPoint(), new Color(0.55f, 0.98f, 1f, 1f), 3.2f, 1.4f, 0.20f);
                    }
                }
            }
            transform.position = nextPos;
            // The position is applied before the forced despawn, so the final frame puts the blade
            // at the 21 m mark.
            if (forceDespawn) DespawnFang();
        }
    }

    // ======================== PURIFICATION PROJECTILE ========================
    public class PurificationTriggerProjectile : MonoBehaviour, IProjectile
    {
        public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
        {
            // No projectile flight happens: the wave runs at the cast moment and the spawned
            // object is destroyed straight away.
            MagicStavesModule.ExecutePurificationWave(owner, item);
            UnityEngine.Object.Destroy(gameObject);
        }

        public string GetTooltipString(int itemQuality)
        {
            // Each config value has a fallback for when its entry is missing: a 10 m radius and a
            // ×1.5 multiplier.
            float rad = MagicStavesModule.BlackForestCleanseRadius != null ? MagicStavesModule.BlackForestCleanseRadius.Value : 10f;
            float baseHeal = MagicStavesModule.GetPurificationHealForQuality(itemQuality);
            // The multiplier is clamped to at least 1, so the Blood Totem figure is never below
            // the base heal. With a base heal of 40 and the default 1.5, the tooltip shows +40 and
            // +60.
            float bloodMult = MagicStavesModule.PlainsPurificationHealMultiplier != null ? Mathf.Max(1f, MagicStavesModule.PlainsPurificationHealMultiplier.Value) : 1.5f;
            float bloodField = baseHeal * bloodMult;

            if (MagicStavesModule.IsRussianLanguageSelected())
            {
                return $"\n<color=#55ff99>Волна очищения (радиус {rad:F0} м):\n• Снимает все боевые травмы и негативные эффекты\n• Лечит игроков и скелетов «Воскрешателя»: +{baseHeal:F0} HP (+{bloodField:F0} HP в поле Кровавого Тотема)</color>";
            }
            else
            {
                return $"\n<color=#55ff99>Purification Wave ({rad:F0} m radius):\n• Cleanses all combat injuries & negative status effects\n• Heals players & Dead Raiser skeletons: +{baseHeal:F0} HP (+{bloodField:F0} HP in Blood Totem field)</color>";
            }
        }
    }

    // ======================== CLEANSE WAVE VISUAL ========================
    public class PurificationWaveVisual : MonoBehaviour
    {
        /// <summary>
        /// Seconds from spawn to removal. It drives both the growth and the fade in Update.
        /// </summary>
        private const float WaveDuration = 0.9f;
        
        private ZNetView m_nview;
        private bool m_visualsBuilt = false;
        private float m_elapsed = 0f;
        /// <summary>
        /// 10 m until a radius arrives from InitOwner or from the ZDO.
        /// </summary>
        private float m_maxRadius = 10f;
        
        private LineRenderer m_outerRing;
        private LineRenderer m_innerRing;
        private Light m_light;
        private ParticleSystem m_sparksPs;

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO() != null)
            {
                // Non-owner peers read the radius the owner stored under "cwp_wrad". A value of
                // 0.5 or less means it has not arrived yet, and building waits for Update.
                float r = m_nview.GetZDO().GetFloat("cwp_wrad", 0f);
                if (r > 0.5f)
                {
                    m_maxRadius = r;
                    BuildWaveVisuals();
                }
            }
        }

        /// <summary>
        /// Owner-side entry point. It clamps the radius to at least 1 m and publishes it in the ZDO
        /// before building, so other peers grow the wave to the same size.
        /// </summary>
        public void InitOwner(float maxRadius)
        {
            m_maxRadius = Mathf.Max(1f, maxRadius);
            if (m_nview == null)
            {
                m_nview = GetComponent<ZNetView>();
            }
            if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO() != null)
            {
                m_nview.GetZDO().Set("cwp_wrad", m_maxRadius);
            }
            BuildWaveVisuals();
        }

        private void BuildWaveVisuals()
        {
            if (m_visualsBuilt) return;
            m_visualsBuilt = true;

            Material baseFxMat = MagicStavesModule.GetAdditiveFxMaterial();
            // A copy of the shared effect material is made and set to white. The rings' own start
            // and end colors then set their look without changing the shared material. Both rings
            // use this one copy.
            Material ringMat = new Material(baseFxMat);
            Color outerCol = new Color(0.22f, 0.98f, 0.52f, 0.92f);
            Color innerCol = new Color(0.92f, 1f, 0.52f, 0.88f);
            ringMat.color = Color.white;
            if (ringMat.HasProperty("_Color")) ringMat.SetColor("_Color", Color.white);
            if (ringMat.HasProperty("_TintColor")) ringMat.SetColor("_TintColor", Color.white);

            // 1. Outer emerald ring
            GameObject outerObj = new GameObject("PurifyOuterRing");
            outerObj.transform.SetParent(transform, false);
            m_outerRing = outerObj.AddComponent<LineRenderer>();
            m_outerRing.useWorldSpace = false;
            m_outerRing.loop = true;
            // Both rings use 48 looped points. UpdateRings writes the same count, and it sets the
            // final widths and colors on every frame.
            m_outerRing.positionCount = 48;
            m_outerRing.startWidth = 0.22f;
            m_outerRing.endWidth = 0.22f;
            m_outerRing.material = ringMat;
            m_outerRing.startColor = outerCol;
            m_outerRing.endColor = outerCol;

            // 2. Inner golden ring
            GameObject innerObj = new GameObject("PurifyInnerGoldRing");
            innerObj.transform.SetParent(transform, false);
            m_innerRing = innerObj.AddComponent<LineRenderer>();
            m_innerRing.useWorldSpace = false;
            m_innerRing.loop = true;
            m_innerRing.positionCount = 48;
            m_innerRing.startWidth = 0.12f;
            m_innerRing.endWidth = 0.12f;
            m_innerRing.material = ringMat;
            m_innerRing.startColor = innerCol;
            m_innerRing.endColor = innerCol;

            // The rings start at radius 0.5 and full alpha, so they are visible before the first
            // Update.
            UpdateRings(0.5f, 1f);

            // 3. Cleansing healing motes
            GameObject sparksObj = new GameObject("PurifyHealingMotes");
            sparksObj.transform.SetParent(transform, false);
            sparksObj.transform.localPosition = new Vector3(0f, 0.25f, 0f);
            m_sparksPs = sparksObj.AddComponent<ParticleSystem>();
            m_sparksPs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var pmain = m_sparksPs.main;
            pmain.loop = false;
            pmain.playOnAwake = false;
            pmain.simulationSpace = ParticleSystemSimulationSpace.World;
            pmain.duration = 0.85f;
            pmain.startLifetime = new ParticleSystem.MinMaxCurve(0.55f, 1.05f);
            pmain.startSpeed = new ParticleSystem.MinMaxCurve(1.4f, 3.2f);
            pmain.startSize = new ParticleSystem.MinMaxCurve(0.14f, 0.30f);
            pmain.startColor = new ParticleSystem.MinMaxGradient(outerCol, innerCol);
            pmain.maxParticles = 64;
            // Negative gravity makes the motes float upward as they fade.
            pmain.gravityModifier = -0.35f;
            var pemis = m_sparksPs.emission;
            // There is no continuous emission, only one burst of 48 motes at time 0.
            pemis.rateOverTime = 0f;
            pemis.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, (short)48) });
            var pshape = m_sparksPs.shape;
            pshape.shapeType = ParticleSystemShapeType.Circle;
            // The motes start on a ring band at 72% of the full radius, rotated flat onto the
            // ground. A 10 m wave spawns them about 7.2 m out.
            pshape.radius = m_maxRadius * 0.72f;
            pshape.radiusThickness = 0.85f;
            pshape.rotation = new Vector3(-90f, 0f, 0f);
            var pcol = m_sparksPs.colorOverLifetime;
            pcol.enabled = true;
            Gradient pg = new Gradient();
            pg.SetKeys(
                new GradientColorKey[] { new GradientColorKey(new Color(0.9f, 1f, 0.55f), 0f), new GradientColorKey(new Color(0.2f, 0.96f, 0.5f), 0.55f), new GradientColorKey(new Color(0.1f, 0.75f, 0.38f), 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.9f, 0.2f), new GradientAlphaKey(0f, 1f) }
            );
            pcol.color = new ParticleSystem.MinMaxGradient(pg);
            ParticleSystemRenderer pren = sparksObj.GetComponent<ParticleSystemRenderer>();
            if (pren != null)
            {
                pren.sharedMaterial = MagicStavesModule.GetSoftSmokeParticleMaterial();
                pren.renderMode = ParticleSystemRenderMode.Billboard;
                pren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                pren.receiveShadows = false;
            }
            m_sparksPs.Play();

            // 4. Radiant light glow
            m_light = gameObject.AddComponent<Light>();
            m_light.type = LightType.Point;
            m_light.color = new Color(0.32f, 1f, 0.56f, 1f);
            // The light reaches 35% past the wave's full radius, for example 13.5 m for a 10 m
            // wave.
            m_light.range = m_maxRadius * 1.35f;
            m_light.intensity = 2.4f;
            m_light.shadows = LightShadows.None;
        }

        /// <summary>
        /// Redraws both rings as horizontal circles at the given radius. Their width and opacity
        /// scale with alpha, so at alpha 0 they are invisible.
        /// </summary>
        private void UpdateRings(float currentRadius, float alpha)
        {
            if (m_outerRing != null)
            {
                Color outerCol = new Color(0.22f, 0.98f, 0.52f, 0.92f * alpha);
                m_outerRing.startColor = outerCol;
                m_outerRing.endColor = outerCol;
                m_outerRing.startWidth = 0.26f * alpha;
                m_outerRing.endWidth = 0.26f * alpha;
                for (int i = 0; i < 48; i++)
                {
                    float theta = ((float)i / 48f) * 2f * Mathf.PI;
                    Vector3 pt = new Vector3(Mathf.Cos(theta) * currentRadius, 0.18f, Mathf.Sin(theta) * currentRadius);
                    m_outerRing.SetPosition(i, pt);
                }
            }

            if (m_innerRing != null)
            {
                // The inner ring sits at 82% of the outer radius, but never under 0.2 m, and
                // slightly higher so the two do not overlap.
                float innerR = Mathf.Max(0.2f, currentRadius * 0.82f);
                Color innerCol = new Color(0.92f, 1f, 0.52f, 0.85f * alpha);
                m_innerRing.startColor = innerCol;
                m_innerRing.endColor = innerCol;
                m_innerRing.startWidth = 0.14f * alpha;
                m_innerRing.endWidth = 0.14f * alpha;
                for (int i = 0; i < 48; i++)
                {
                    float theta = ((float)i / 48f) * 2f * Mathf.PI;
                    Vector3 pt = new Vector3(Mathf.Cos(theta) * innerR, 0.28f, Mathf.Sin(theta) * innerR);
                    m_innerRing.SetPosition(i, pt);
                }
            }
        }

        private void Update()
        {
            // Fallback for a peer whose radius was not yet in the ZDO at Awake. It reads
            // "cwp_wrad", defaulting to 10 m, and clamps the result to at least 1 m.
            if (!m_visualsBuilt)
            {
                if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO() != null)
                {
                    float r = m_nview.GetZDO().GetFloat("cwp_wrad", 10f);
                    m_maxRadius = Mathf.Max(1f, r);
                }
                BuildWaveVisuals();
            }

            m_elapsed += Time.deltaTime;
            if (m_elapsed >= WaveDuration)
            {
                if (m_sparksPs != null)
                {
                    // The motes are detached and kept 0.8 s after the wave is removed. This lets
                    // motes that live up to 1.05 s finish fading.
                    m_sparksPs.transform.SetParent(null, true);
                    UnityEngine.Object.Destroy(m_sparksPs.gameObject, 0.8f);
                    m_sparksPs = null;
                }
                MagicStavesModule.DestroyNetworkedOrLocal(gameObject);
                return;
            }

            float t = Mathf.Clamp01(m_elapsed / WaveDuration);
            // A quadratic ease-out: the ring grows fast at first and slows near full size.
            float easeOut = 1f - (1f - t) * (1f - t);
            // Example at 0.45 s with a 10 m radius: t = 0.5 and the ease-out gives 0.75, so the
            // radius is 0.6 + 9.4 × 0.75 = 7.65 m.
            float currentR = Mathf.Lerp(0.6f, m_maxRadius, easeOut);
            // At t = 0.5 the alpha is 1 − 0.5^1.6 ≈ 0.67, which puts the light at about 1.6. Alpha
            // reaches 0 only at t = 1.
            float alpha = 1f - Mathf.Pow(t, 1.6f);

            UpdateRings(currentR, alpha);
            if (m_light != null) m_light.intensity = 2.4f * alpha;
        }
    }
}
