/*
 * A timed poison cloud that slows and damages enemies inside a radius. The owning client spawns it
 * and calls Init. Init reads config, writes duration and quality to the ZDO, works out per-tick
 * poison and spirit damage, builds the smoke and light, and applies the first tick at once. Remote
 * copies read duration and quality back from the ZDO in Awake and only build visuals and re-mark
 * characters. Update ages the cloud, stops emission 0.85 s before the end and fades the light. It
 * re-marks characters every frame on every client and deals damage only where this object owns its
 * view. At the end the particle objects are detached to fade and the cloud is destroyed.
 */
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NewDualAxesMod
{
    public class SwampMiasmaCloudZone : MonoBehaviour
    {
        private ZNetView m_nview;
        private bool m_visualsBuilt;
        /// <summary>
        /// Item quality, at least 1. It scales the slow and the per-level damage.
        /// </summary>
        private int m_quality = 1;
        /// <summary>
        /// Set only by Init, so it stays null on remote copies.
        /// </summary>
        private Character m_owner;
        private float m_duration = 8f; // 💡 ใช้ default 8 วินาที
        private float m_elapsed;
        /// <summary>
        /// Seconds between damage ticks. Init clamps it to at least 0.25.
        /// </summary>
        private float m_tickInterval = 2f;
        private float m_tickTimer;
        private float m_radius = 7.2f;
        private int m_charMask;
        private float m_poisonPerTick;
        private float m_spiritPerTick;
        /// <summary>
        /// Extra damage from enchantments, added at full weight to each tick's hit.
        /// </summary>
        private HitData.DamageTypes m_bonusEnchantPerTick;
        private ParticleSystem m_groundFogPs;
        private ParticleSystem m_billowSmokePs;
        /// <summary>
        /// Ensures emission is stopped only once.
        /// </summary>
        private bool m_stoppedEmission;
        private Light m_light;

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            // Only remote copies take this path. The owner path depends on Init, and with no
            // ZNetView nothing is set up here.
            if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) {
                ZDO zdo = m_nview.GetZDO();
                if (zdo != null) {
                    // The config value, or 8, is the fallback when the ZDO has no "cwp_dur".
                    m_duration = zdo.GetFloat("cwp_dur", MagicStavesModule.SwampCloudDuration != null ? MagicStavesModule.SwampCloudDuration.Value : 8f);
                    // Clamped to at least 1 even if the ZDO holds 0 or a negative value.
                    m_quality = Mathf.Max(1, zdo.GetInt("cwp_qual", 1));
                } else {
                    m_duration = MagicStavesModule.SwampCloudDuration != null ? MagicStavesModule.SwampCloudDuration.Value : 8f;
                }
                m_radius = MagicStavesModule.SwampCloudRadius != null ? MagicStavesModule.SwampCloudRadius.Value : 7.2f;
                m_charMask = LayerMask.GetMask("character", "character_net", "character_ghost", "hitbox", "character_noenv");
                // Replays the impact effect at the cloud center, raised 0.25 units, because remote
                // copies are not given the owner's impact point.
                SwampMiasmaProjectile.SpawnImpactDetonation(transform.position + Vector3.up * 0.25f, transform.position, false);
                BuildCloudVisuals();
            }
        }

        public void Init(Character owner, int quality, float skillFactor, HitData.DamageTypes bonusEnchant, Vector3 impactPt)
        {
            // Init may be called before Awake has cached the view, so it is fetched here if still
            // null.
            if (m_nview == null) { m_nview = GetComponent<ZNetView>(); }
            m_owner = owner;
            m_quality = Mathf.Max(1, quality);
            m_duration = MagicStavesModule.SwampCloudDuration != null ? MagicStavesModule.SwampCloudDuration.Value : 8f;
            m_radius = MagicStavesModule.SwampCloudRadius != null ? MagicStavesModule.SwampCloudRadius.Value : 7.2f;
            m_tickInterval = MagicStavesModule.SwampTickInterval != null ? Mathf.Max(0.25f, MagicStavesModule.SwampTickInterval.Value) : 2f;
            // Written so remote copies can read duration and quality in their own Awake.
            if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO() != null) {
                m_nview.GetZDO().Set("cwp_dur", m_duration);
                m_nview.GetZDO().Set("cwp_qual", m_quality);
            }
            float poBase = MagicStavesModule.SwampPoisonDamage != null ? MagicStavesModule.SwampPoisonDamage.Value : 5f;
            float poPerLv = MagicStavesModule.SwampPoisonPerLevel != null ? MagicStavesModule.SwampPoisonPerLevel.Value : 0f;
            // Example: base 5, 2 per level, quality 3 gives 5 + 2 × 2 = 9 poison per tick.
            float poPerTick = poBase + poPerLv * (float)(m_quality - 1);

            float spBase = MagicStavesModule.SwampSpiritDamage != null ? MagicStavesModule.SwampSpiritDamage.Value : 5f;
            float spPerLv = MagicStavesModule.SwampSpiritPerLevel != null ? MagicStavesModule.SwampSpiritPerLevel.Value : 0f;
            float spPerTick = spBase + spPerLv * (float)(m_quality - 1);

            // Negative config values are clamped to 0 instead of healing.
            m_poisonPerTick = Mathf.Max(0f, poPerTick);
            m_spiritPerTick = Mathf.Max(0f, spPerTick);
            m_bonusEnchantPerTick = bonusEnchant;

            m_charMask = LayerMask.GetMask("character", "character_net", "character_ghost", "hitbox", "character_noenv");
            SwampMiasmaProjectile.SpawnImpactDetonation(impactPt, transform.position, true);
            BuildCloudVisuals();
            // The first tick lands at once. m_tickTimer starts at 0, so the next tick comes one
            // full interval later.
            DoMiasmaTick();
        }

        /// <summary>
        /// Builds a fade-in/fade-out gradient. Alpha is 0 at birth, reaches the peak alpha at 22%
        /// of life and the mid alpha at 68%, then returns to 0. Color goes from peak to mid to a
        /// darker mid, with red and blue × 0.75 and green × 0.85. The color keys ignore the input
        /// alphas.
        /// </summary>
        private static ParticleSystem.MinMaxGradient CreateSmokeFadeGradient(Color peakColor, Color midColor)
        {
            Gradient g = new Gradient();
            g.SetKeys(
                new[] {
                    new GradientColorKey(new Color(peakColor.r, peakColor.g, peakColor.b), 0f),
                    new GradientColorKey(new Color(midColor.r, midColor.g, midColor.b), 0.6f),
                    new GradientColorKey(new Color(midColor.r * 0.75f, midColor.g * 0.85f, midColor.b * 0.75f), 1f)
                },
                new[] {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(peakColor.a, 0.22f),
                    new GradientAlphaKey(midColor.a, 0.68f),
                    new GradientAlphaKey(0f, 1f)
                });
            return new ParticleSystem.MinMaxGradient(g);
        }

        private void BuildCloudVisuals()
        {
            // Both Awake and Init call this, and the flag keeps it to one build per object.
            if (m_visualsBuilt) { return; }
            m_visualsBuilt = true;

            Material miasmaMat = MagicStavesModule.GetSoftSmokeParticleMaterial();
            float extent = m_radius;
            // Example: radius 7.2 gives areaScale 51.84 / 17.64 ≈ 2.94, whose square root is ≈
            // 1.71. loftScale is 7.2 / 4.2 ≈ 1.71, clamped to 1.55. At a radius of 4.2 or below,
            // both scales are 1.
            float areaScale = Mathf.Clamp((extent * extent) / (4.2f * 4.2f), 1f, 4f);
            float loftScale = Mathf.Clamp(extent / 4.2f, 1f, 1.55f);

            // ── Ground smoke blanket ──
            GameObject groundObj = new GameObject("MiasmaGroundSmokeBlanket");
            groundObj.transform.SetParent(transform, false);
            groundObj.transform.localPosition = new Vector3(0f, 0.32f, 0f);
            m_groundFogPs = groundObj.AddComponent<ParticleSystem>();
            // The new system is stopped and cleared before it is configured, so it starts from
            // these settings when Play is called below.
            m_groundFogPs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule fmain = m_groundFogPs.main;
            fmain.loop = true;
            fmain.playOnAwake = false;
            // World space keeps emitted smoke in place, including after the object is detached at
            // the end.
            fmain.simulationSpace = ParticleSystemSimulationSpace.World;
            fmain.startLifetime = new ParticleSystem.MinMaxCurve(1.6f, 2.3f);
            fmain.startSpeed = new ParticleSystem.MinMaxCurve(0.12f, 0.42f);
            fmain.startSize = new ParticleSystem.MinMaxCurve(2.4f * loftScale, 3.6f * loftScale);
            fmain.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            fmain.startColor = new ParticleSystem.MinMaxGradient(new Color(0.14f, 0.72f, 0.35f, 0.36f), new Color(0.22f, 0.84f, 0.46f, 0.46f));
            // Scaled by the square root of area. At radius 7.2 this allows 317 particles, 77 per
            // second, and a 62-particle opening burst.
            fmain.maxParticles = Mathf.RoundToInt(185f * Mathf.Sqrt(areaScale));
            // A small negative gravity makes the smoke drift slowly upward.
            fmain.gravityModifier = new ParticleSystem.MinMaxCurve(-0.02f);

            ParticleSystem.EmissionModule femission = m_groundFogPs.emission;
            femission.rateOverTime = new ParticleSystem.MinMaxCurve(45f * Mathf.Sqrt(areaScale));
            femission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)Mathf.RoundToInt(36f * Mathf.Sqrt(areaScale))) });

            ParticleSystem.ShapeModule fshape = m_groundFogPs.shape;
            fshape.shapeType = ParticleSystemShapeType.Circle;
            // The emission circle stays 0.55 inside the radius (6.65 at radius 7.2) but is never
            // below 0.8.
            fshape.radius = Mathf.Max(0.8f, extent - 0.55f);
            fshape.radiusThickness = 1f;
            // Turns the circle from its default vertical plane to lie flat on the ground.
            fshape.rotation = new Vector3(90f, 0f, 0f);

            ParticleSystem.ColorOverLifetimeModule fcol = m_groundFogPs.colorOverLifetime;
            fcol.enabled = true;
            fcol.color = CreateSmokeFadeGradient(new Color(0.19f, 0.8f, 0.42f, 0.5f), new Color(0.12f, 0.64f, 0.32f, 0.35f));

            ParticleSystem.SizeOverLifetimeModule fsize = m_groundFogPs.sizeOverLifetime;
            fsize.enabled = true;
            AnimationCurve fsizeCurve = new AnimationCurve(
                new Keyframe(0f, 0.72f),
                new Keyframe(0.45f, 1.05f),
                new Keyframe(1f, 1.28f));
            // Particles grow from 0.72 to 1.28 times their start size over their life. The same
            // curve is reused for the billow layer.
            fsize.size = new ParticleSystem.MinMaxCurve(1f, fsizeCurve);

            ParticleSystem.RotationOverLifetimeModule frot = m_groundFogPs.rotationOverLifetime;
            frot.enabled = true;
            frot.z = new ParticleSystem.MinMaxCurve(-0.45f, 0.45f);

            ParticleSystemRenderer frend = groundObj.GetComponent<ParticleSystemRenderer>();
            if (frend != null) {
                frend.sharedMaterial = miasmaMat;
                frend.renderMode = ParticleSystemRenderMode.Billboard;
                frend.sortMode = ParticleSystemSortMode.Distance;
                frend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                frend.receiveShadows = false;
            }
            m_groundFogPs.Play();

            // ── Billowing smoke ──
            GameObject billowObj = new GameObject("MiasmaBillowingSmoke");
            billowObj.transform.SetParent(transform, false);
            billowObj.transform.localPosition = new Vector3(0f, 0.55f, 0f);
            m_billowSmokePs = billowObj.AddComponent<ParticleSystem>();
            m_billowSmokePs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule bmain = m_billowSmokePs.main;
            bmain.loop = true;
            bmain.playOnAwake = false;
            bmain.simulationSpace = ParticleSystemSimulationSpace.World;
            bmain.startLifetime = new ParticleSystem.MinMaxCurve(1.5f, 2.2f);
            bmain.startSpeed = new ParticleSystem.MinMaxCurve(0.35f, 0.95f);
            bmain.startSize = new ParticleSystem.MinMaxCurve(1.8f * loftScale, 3.0f * loftScale);
            bmain.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            bmain.startColor = new ParticleSystem.MinMaxGradient(new Color(0.17f, 0.76f, 0.39f, 0.28f), new Color(0.28f, 0.88f, 0.54f, 0.37f));
            // At radius 7.2 this gives 231 particles, about 51 per second, and a 38-particle
            // burst.
            bmain.maxParticles = Mathf.RoundToInt(135f * Mathf.Sqrt(areaScale));
            bmain.gravityModifier = new ParticleSystem.MinMaxCurve(-0.06f);

            ParticleSystem.EmissionModule bemission = m_billowSmokePs.emission;
            bemission.rateOverTime = new ParticleSystem.MinMaxCurve(30f * Mathf.Sqrt(areaScale));
            bemission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)Mathf.RoundToInt(22f * Mathf.Sqrt(areaScale))) });

            ParticleSystem.ShapeModule bshape = m_billowSmokePs.shape;
            bshape.shapeType = ParticleSystemShapeType.Hemisphere;
            bshape.radius = Mathf.Max(0.8f, extent - 0.65f);
            bshape.radiusThickness = 1f;
            // Squashes the hemisphere to 0.32 of its height, so the billows start low and wide.
            bshape.scale = new Vector3(1f, 0.32f, 1f);

            ParticleSystem.VelocityOverLifetimeModule bvel = m_billowSmokePs.velocityOverLifetime;
            bvel.enabled = true;
            // Local-space velocity makes the particles orbit the cloud's vertical axis while they
            // rise.
            bvel.space = ParticleSystemSimulationSpace.Local;
            bvel.orbitalY = new ParticleSystem.MinMaxCurve(0.22f, 0.48f);
            bvel.y = new ParticleSystem.MinMaxCurve(0.25f, 0.65f);

            ParticleSystem.ColorOverLifetimeModule bcol = m_billowSmokePs.colorOverLifetime;
            bcol.enabled = true;
            bcol.color = CreateSmokeFadeGradient(new Color(0.23f, 0.84f, 0.48f, 0.4f), new Color(0.13f, 0.66f, 0.34f, 0.25f));

            ParticleSystem.SizeOverLifetimeModule bsize = m_billowSmokePs.sizeOverLifetime;
            bsize.enabled = true;
            bsize.size = new ParticleSystem.MinMaxCurve(1f, fsizeCurve);

            ParticleSystem.RotationOverLifetimeModule brot = m_billowSmokePs.rotationOverLifetime;
            brot.enabled = true;
            brot.z = new ParticleSystem.MinMaxCurve(-0.65f, 0.65f);

            ParticleSystemRenderer brend = billowObj.GetComponent<ParticleSystemRenderer>();
            if (brend != null) {
                brend.sharedMaterial = miasmaMat;
                brend.renderMode = ParticleSystemRenderMode.Billboard;
                brend.sortMode = ParticleSystemSortMode.Distance;
                brend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                brend.receiveShadows = false;
            }
            m_billowSmokePs.Play();

            // Added to the cloud object itself, so it goes away with the cloud instead of being
            // detached.
            m_light = gameObject.AddComponent<Light>();
            m_light.type = LightType.Point;
            m_light.color = new Color(0.18f, 0.85f, 0.45f, 1f);
            // At radius 7.2 the light reaches 12.6 units.
            m_light.range = m_radius * 1.75f;
            m_light.intensity = 0.95f;
            m_light.shadows = LightShadows.None;
        }

        /// <summary>
        /// If the cloud is destroyed before its timer ends, this still detaches the smoke and lets
        /// it fade. After a normal timeout, Update has already nulled both fields, so nothing is
        /// done twice.
        /// </summary>
        private void OnDestroy()
        {
            if (m_groundFogPs != null) {
                m_groundFogPs.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                m_groundFogPs.transform.SetParent(null, true);
                // The 2.2-second delay is close to the particle lifetimes of 1.5–2.3 s, so most
                // live smoke can fade before removal.
                UnityEngine.Object.Destroy(m_groundFogPs.gameObject, 2.2f);
                m_groundFogPs = null;
            }
            if (m_billowSmokePs != null) {
                m_billowSmokePs.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                m_billowSmokePs.transform.SetParent(null, true);
                UnityEngine.Object.Destroy(m_billowSmokePs.gameObject, 2.2f);
                m_billowSmokePs = null;
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            m_elapsed += dt;

            // Example: an 8-second duration stops emission at 7.15 s. The 0.2 floor keeps a
            // positive start time for very short durations.
            if (!m_stoppedEmission && m_elapsed >= Mathf.Max(0.2f, m_duration - 0.85f)) {
                m_stoppedEmission = true;
                if (m_groundFogPs != null) { m_groundFogPs.Stop(true, ParticleSystemStopBehavior.StopEmitting); }
                if (m_billowSmokePs != null) { m_billowSmokePs.Stop(true, ParticleSystemStopBehavior.StopEmitting); }
            }

            if (m_elapsed >= m_duration)
            {
                // 💡 ช่วยปลดปล่อยควันที่ค้างอยู่ให้จางลงอย่างนุ่มนวล แทนที่จะหายวับไป
                if (m_groundFogPs != null) {
                    // Detaching keeps the smoke objects alive after the cloud object is destroyed.
                    m_groundFogPs.transform.SetParent(null, true);
                    UnityEngine.Object.Destroy(m_groundFogPs.gameObject, 2.2f);
                    m_groundFogPs = null;
                }
                if (m_billowSmokePs != null) {
                    m_billowSmokePs.transform.SetParent(null, true);
                    UnityEngine.Object.Destroy(m_billowSmokePs.gameObject, 2.2f);
                    m_billowSmokePs = null;
                }
                MagicStavesModule.DestroyNetworkedOrLocal(gameObject);
                return;
            }

            // 💡 หรี่ไฟตามเวลาให้ดูมืดเงียบขึ้น
            if (m_light != null)
            {
                // The light is at full strength until the last 0.85 s, then fades linearly.
                // Example: at 7.6 s of 8, timeLeft is 0.4 / 0.85 ≈ 0.47, giving intensity ≈ 0.45.
                float timeLeft = Mathf.Clamp01((m_duration - m_elapsed) / 0.85f);
                m_light.intensity = 0.95f * timeLeft;
            }

            // This runs before the ownership check, so every client re-marks characters each frame
            // with a short 0.35 grace.
            RefreshResistanceStripInZone(0.35f);

            // Remote copies stop here, so damage comes only from the owner, or from a cloud with
            // no valid view.
            if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) { return; }

            m_tickTimer += dt;
            if (m_tickTimer >= m_tickInterval)
            {
                // Subtracting the interval instead of resetting to 0 keeps the tick rhythm steady
                // across uneven frames. At most one tick runs per frame.
                m_tickTimer -= m_tickInterval;
                DoMiasmaTick();
            }
        }

        /// <summary>
        /// Marks enemies in range as afflicted without damaging them. Players are always skipped.
        /// </summary>
        private void RefreshResistanceStripInZone(float grace)
        {
            float slow = MagicStavesModule.GetSwampSlowPercentForQuality(m_quality);
            Collider[] hits = Physics.OverlapSphere(transform.position, m_radius, m_charMask, QueryTriggerInteraction.Collide);
            for (int i = 0; i < hits.Length; i++)
            {
                Character c = hits[i].GetComponentInParent<Character>();
                if (c == null || c == m_owner || c.IsDead() || c.IsPlayer()) { continue; }
                // Remote copies have no m_owner, so the local player is used for the enemy check.
                // With neither present, every non-player character in range is marked.
                Character attacker = m_owner != null ? m_owner : Player.m_localPlayer;
                if (attacker != null && !BaseAI.IsEnemy(attacker, c)) { continue; }
                MagicStavesModule.MarkCharacterMiasmaAfflicted(c, grace, slow);
            }
        }

        /// <summary>
        /// Deals one damage tick to each character in range. Unlike the per-frame refresh, this
        /// does not skip players. With no owner the enemy check is skipped, so anything hit is
        /// damaged.
        /// </summary>
        private void DoMiasmaTick()
        {
            float slow = MagicStavesModule.GetSwampSlowPercentForQuality(m_quality);
            Collider[] hits = Physics.OverlapSphere(transform.position, m_radius, m_charMask, QueryTriggerInteraction.Collide);
            // One character can have several colliders in the mask, so the set makes sure each
            // character is damaged only once per tick.
            HashSet<Character> done = new HashSet<Character>();
            for (int i = 0; i < hits.Length; i++)
            {
                Character c = hits[i].GetComponentInParent<Character>();
                if (c == null || c == m_owner || c.IsDead()) { continue; }
                if (m_owner != null && !BaseAI.IsEnemy(m_owner, c)) { continue; }
                if (done.Contains(c)) { continue; }
                done.Add(c);

                // The grace is the interval plus 0.45, so the mark from one tick lasts until the
                // next tick.
                MagicStavesModule.MarkCharacterMiasmaAfflicted(c, m_tickInterval + 0.45f, slow);

                HitData hit = new HitData();
                hit.m_damage.m_poison = m_poisonPerTick;
                hit.m_damage.m_spirit = m_spiritPerTick;
                hit.m_damage.Add(m_bonusEnchantPerTick, 1);
                hit.m_point = c.GetCenterPoint();
                // Points from the cloud center toward the target. A target exactly at the center
                // gets a zero vector.
                hit.m_dir = (c.transform.position - transform.position).normalized;
                hit.m_skill = Skills.SkillType.ElementalMagic;
                if (m_owner != null)
                {
                    hit.SetAttacker(m_owner);
                    SEMan se = m_owner.GetSEMan();
                    if (se != null)
                    {
                        // Lets the owner's active status effects adjust the elemental-magic hit
                        // before it is applied.
                        se.ModifyAttack(Skills.SkillType.ElementalMagic, ref hit);
                    }
                }
                c.Damage(hit);
            }
            if (done.Count > 0 && m_owner != null)
            {
                // The owner gains skill at most once per tick, however many targets were hit.
                m_owner.RaiseSkill(Skills.SkillType.ElementalMagic, 0.45f);
            }
        }
    }
}
