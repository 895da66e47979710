using UnityEngine;

namespace NewDualAxesMod
{
    // ======================== SPIRIT MIASMA PROJECTILE ========================
    /// <summary>
    /// The Censer of Restless Spirit's shot: a green spirit wisp that flies in a shallow arc and
    /// bursts on the first wall, ground or enemy it reaches, or where its flight runs out. The
    /// burst spawns the miasma cloud on the ground below the impact, which then deals the damage.
    /// </summary>
    public class SwampMiasmaProjectile : MonoBehaviour, IProjectile
    {
        private const float MaxFlightDistance = 40f;
        /// <summary>
        /// Downward pull in m/s², which bends the flight into a lob.
        /// </summary>
        private const float ArcGravity = 4.5f;
        private const float HitRadius = 0.6f;

        private ZNetView m_nview;
        private bool m_visualsBuilt = false;
        private bool m_detonated = false;
        private Character m_owner;
        private Vector3 m_vel;
        private float m_traveled = 0f;
        private int m_quality = 1;
        private float m_skillFactor = 0f;
        private HitData.DamageTypes m_bonusEnchant;

        private int m_envMask;
        private int m_charMask;

        private ParticleSystem m_wispPs;

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            // Remote peers see the synced wisp; only its owner moves it and detonates it.
            if (m_nview != null && m_nview.IsValid())
            {
                BuildMiasmaVisuals();
            }
        }

        public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
        {
            if (m_nview == null)
            {
                m_nview = GetComponent<ZNetView>();
            }

            m_owner = owner;
            // A near-zero velocity falls back to the owner's look direction, then to the object's
            // forward. Speed has a 20 m/s floor.
            Vector3 dir = velocity.sqrMagnitude > 0.01f ? velocity.normalized : (owner != null ? owner.GetLookDir() : transform.forward);
            float speed = Mathf.Max(20f, velocity.magnitude);
            m_vel = dir * speed;
            transform.rotation = Quaternion.LookRotation(dir, Vector3.up);

            // The cloud's damage comes from its own settings by quality. The skill factor and the
            // weapon's enchant bonus are taken here, at the cast.
            m_quality = item != null ? Mathf.Max(1, item.m_quality) : 1;
            m_skillFactor = owner != null ? owner.GetSkillFactor(Skills.SkillType.ElementalMagic) : 0f;
            m_bonusEnchant = MagicStavesModule.GetBonusEnchantDamages(item);

            m_envMask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece");
            m_charMask = LayerMask.GetMask("character", "character_net", "character_ghost", "hitbox", "character_noenv");

            BuildMiasmaVisuals();
        }

        public string GetTooltipString(int itemQuality)
        {
            float dur = MagicStavesModule.SwampCloudDuration != null ? MagicStavesModule.SwampCloudDuration.Value : 8f;
            float rad = MagicStavesModule.SwampCloudRadius != null ? MagicStavesModule.SwampCloudRadius.Value : 7.2f;
            float tick = MagicStavesModule.SwampTickInterval != null ? Mathf.Max(0.25f, MagicStavesModule.SwampTickInterval.Value) : 2f;
            int q = Mathf.Max(1, itemQuality);
            // Same per-tick values as the cloud: base plus per-level for each quality above 1.
            float poison = Mathf.Max(0f, (MagicStavesModule.SwampPoisonDamage != null ? MagicStavesModule.SwampPoisonDamage.Value : 5f)
                + (MagicStavesModule.SwampPoisonPerLevel != null ? MagicStavesModule.SwampPoisonPerLevel.Value : 0f) * (q - 1));
            float spirit = Mathf.Max(0f, (MagicStavesModule.SwampSpiritDamage != null ? MagicStavesModule.SwampSpiritDamage.Value : 5f)
                + (MagicStavesModule.SwampSpiritPerLevel != null ? MagicStavesModule.SwampSpiritPerLevel.Value : 0f) * (q - 1));
            float slow = MagicStavesModule.GetSwampSlowPercentForQuality(q);

            if (MagicStavesModule.IsRussianLanguageSelected())
            {
                return $"\n<color=#55ee88>Облако миазмы ({dur:F0} сек., радиус {rad:0.#} м):\n• Каждые {tick:0.#} сек.: {poison:F0} урона ядом и {spirit:F0} урона духом\n• Замедление врагов: {slow:F0}%\n• Снимает все сопротивления врагов к урону</color>";
            }

            return $"\n<color=#55ee88>Miasma Cloud ({dur:F0} s, {rad:0.#} m radius):\n• Every {tick:0.#} s: {poison:F0} Poison and {spirit:F0} Spirit damage\n• Enemy slow: {slow:F0}%\n• Strips all enemy damage resistances</color>";
        }

        private void BuildMiasmaVisuals()
        {
            // Awake and Setup both call this; the flag keeps the visuals from being built twice.
            if (m_visualsBuilt) return;
            m_visualsBuilt = true;

            // 1. SPIRIT WISP TRAIL
            GameObject wispObj = new GameObject("MiasmaSpiritWisp");
            wispObj.transform.SetParent(transform, false);
            m_wispPs = wispObj.AddComponent<ParticleSystem>();
            m_wispPs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var pmain = m_wispPs.main;
            pmain.loop = true;
            pmain.playOnAwake = false;
            // World simulation leaves the puffs behind as the wisp flies, which draws the trail.
            pmain.simulationSpace = ParticleSystemSimulationSpace.World;
            pmain.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.6f);
            pmain.startSpeed = new ParticleSystem.MinMaxCurve(0.1f, 0.5f);
            pmain.startSize = new ParticleSystem.MinMaxCurve(0.45f, 0.8f);
            pmain.startRotation = new ParticleSystem.MinMaxCurve(0f, 2f * Mathf.PI);
            pmain.startColor = new ParticleSystem.MinMaxGradient(new Color(0.18f, 0.8f, 0.4f, 0.45f), new Color(0.35f, 0.95f, 0.6f, 0.6f));
            pmain.maxParticles = 80;
            var pemis = m_wispPs.emission;
            pemis.rateOverTime = 60f;
            var pshape = m_wispPs.shape;
            pshape.shapeType = ParticleSystemShapeType.Sphere;
            pshape.radius = 0.2f;
            var pcol = m_wispPs.colorOverLifetime;
            pcol.enabled = true;
            Gradient fadeG = new Gradient();
            fadeG.SetKeys(
                new GradientColorKey[] { new GradientColorKey(new Color(0.4f, 1f, 0.6f), 0f), new GradientColorKey(new Color(0.12f, 0.6f, 0.3f), 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0.55f, 0f), new GradientAlphaKey(0f, 1f) }
            );
            pcol.color = new ParticleSystem.MinMaxGradient(fadeG);
            ParticleSystemRenderer pren = wispObj.GetComponent<ParticleSystemRenderer>();
            if (pren != null)
            {
                pren.sharedMaterial = MagicStavesModule.GetSoftSmokeParticleMaterial();
                pren.renderMode = ParticleSystemRenderMode.Billboard;
                pren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                pren.receiveShadows = false;
            }
            m_wispPs.Play();

            // 2. Sickly green glow
            Light glow = gameObject.AddComponent<Light>();
            glow.type = LightType.Point;
            glow.color = new Color(0.22f, 1f, 0.5f, 1f);
            glow.range = 3.5f;
            glow.intensity = 1.1f;
            glow.shadows = LightShadows.None;
        }

        private void OnDestroy()
        {
            // Same detach as in DespawnWisp, for destruction by any other path.
            DetachWispTrail();
        }

        /// <summary>
        /// The trail is detached and destroyed after 0.6 s so its puffs fade instead of vanishing
        /// with the wisp. Nulling it keeps a second call from doing the same again.
        /// </summary>
        private void DetachWispTrail()
        {
            if (m_wispPs != null)
            {
                m_wispPs.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                m_wispPs.transform.SetParent(null, true);
                UnityEngine.Object.Destroy(m_wispPs.gameObject, 0.6f);
                m_wispPs = null;
            }
        }

        private void DespawnWisp()
        {
            DetachWispTrail();
            MagicStavesModule.DestroyNetworkedOrLocal(gameObject);
        }

        private void Update()
        {
            // Only the owning instance moves the wisp and detonates it, so one cloud is spawned
            // across peers. Other instances follow the synced position.
            if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) return;
            if (m_detonated) return;

            float dt = Time.deltaTime;
            Vector3 curPos = transform.position;
            m_vel += Vector3.down * (ArcGravity * dt);
            Vector3 moveDelta = m_vel * dt;
            float moveDist = moveDelta.magnitude;

            float remaining = MaxFlightDistance - m_traveled;
            bool outOfRange = false;
            // The last step is cut to what remains, so travel never exceeds MaxFlightDistance.
            if (moveDist >= remaining)
            {
                moveDelta = moveDelta.normalized * Mathf.Max(0f, remaining);
                moveDist = Mathf.Max(0f, remaining);
                outOfRange = true;
            }

            Vector3 nextPos = curPos + moveDelta;
            m_traveled += moveDist;

            if (moveDist > 0.0001f)
            {
                RaycastHit hit;
                // Walls and ground are checked first; the wisp bursts on the surface it reaches.
                if (Physics.Raycast(curPos, moveDelta.normalized, out hit, moveDist, m_envMask, QueryTriggerInteraction.Ignore))
                {
                    Detonate(hit.point);
                    return;
                }

                // Triggers are included so hitbox colliders count. The first living enemy inside
                // the sphere at the end of the step sets the wisp off at its centre.
                Collider[] hits = Physics.OverlapSphere(nextPos, HitRadius, m_charMask, QueryTriggerInteraction.Collide);
                for (int i = 0; i < hits.Length; i++)
                {
                    Character c = hits[i].GetComponentInParent<Character>();
                    if (c == null || c == m_owner || c.IsDead()) continue;
                    // With no owner the enemy check is skipped, so any living character sets it
                    // off.
                    if (m_owner != null && !BaseAI.IsEnemy(m_owner, c)) continue;
                    Detonate(c.GetCenterPoint());
                    return;
                }
            }

            transform.position = nextPos;
            if (moveDist > 0.0001f) transform.rotation = Quaternion.LookRotation(moveDelta.normalized, Vector3.up);
            if (outOfRange) Detonate(nextPos);
        }

        /// <summary>
        /// The cloud sits on the ground below the impact, found from 1 m above down to 11 m below;
        /// with no ground in reach it sits at the impact point. Init then writes the cloud's
        /// settings for the other peers and plays the burst.
        /// </summary>
        private void Detonate(Vector3 impactPt)
        {
            if (m_detonated) return;
            m_detonated = true;

            Vector3 cloudPos = impactPt;
            RaycastHit groundHit;
            int groundMask = LayerMask.GetMask("terrain", "Default", "static_solid", "piece");
            if (Physics.Raycast(impactPt + Vector3.up * 1f, Vector3.down, out groundHit, 12f, groundMask, QueryTriggerInteraction.Ignore))
            {
                cloudPos = groundHit.point;
            }

            GameObject cloudObj;
            if (MagicStavesModule.s_swampMiasmaCloudPrefab != null)
            {
                cloudObj = UnityEngine.Object.Instantiate(MagicStavesModule.s_swampMiasmaCloudPrefab, cloudPos, Quaternion.identity);
                if (!cloudObj.activeSelf) cloudObj.SetActive(true);
            }
            else
            {
                cloudObj = new GameObject("SwampMiasmaCloud_Local");
                cloudObj.transform.position = cloudPos;
                cloudObj.AddComponent<SwampMiasmaCloudZone>();
            }

            SwampMiasmaCloudZone zone = cloudObj.GetComponent<SwampMiasmaCloudZone>();
            if (zone != null)
            {
                zone.Init(m_owner, m_quality, m_skillFactor, m_bonusEnchant, impactPt);
            }

            DespawnWisp();
        }

        /// <summary>
        /// The burst of the detonation, played by the cloud on every peer: the caster's peer
        /// (local) when the cloud is set up, the others when their copy wakes. The light flash and
        /// the spirit puff are local objects, so every peer makes its own. The game's poison-bomb
        /// splash (the fireball's blast when no bomb effect was found) and the blood-spirit effect
        /// are played on the caster's peer only, as the game plays a projectile's hit effects
        /// where the projectile is owned.
        /// </summary>
        public static void SpawnImpactDetonation(Vector3 impactPos, Vector3 cloudPos, bool local)
        {
            MagicStavesModule.SpawnImpactBurstLight(impactPos, new Color(0.25f, 1f, 0.5f, 1f), 8f, 2.4f, 0.45f);
            SpawnSpiritPuff(cloudPos);

            if (!local) return;

            EffectList splash = (MagicStavesModule.s_vanillaPoisonBombHitEffects != null && MagicStavesModule.s_vanillaPoisonBombHitEffects.HasEffects())
                ? MagicStavesModule.s_vanillaPoisonBombHitEffects
                : MagicStavesModule.s_vanillaFireHitEffects;
            if (splash != null && splash.HasEffects())
            {
                splash.Create(impactPos, Quaternion.identity, null, 1f, -1, default(ZDOID));
            }

            if (MagicStavesModule.s_vanillaBloodHitEffects != null && MagicStavesModule.s_vanillaBloodHitEffects.HasEffects())
            {
                MagicStavesModule.s_vanillaBloodHitEffects.Create(cloudPos, Quaternion.identity, null, 1f, -1, default(ZDOID));
            }
        }

        /// <summary>
        /// One burst of 40 green puffs rising from the cloud's centre, removed after 2 s.
        /// </summary>
        private static void SpawnSpiritPuff(Vector3 pos)
        {
            GameObject puffObj = new GameObject("MiasmaDetonationPuff");
            puffObj.transform.position = pos + Vector3.up * 0.4f;
            ParticleSystem ps = puffObj.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var pmain = ps.main;
            pmain.loop = false;
            pmain.playOnAwake = false;
            pmain.simulationSpace = ParticleSystemSimulationSpace.World;
            pmain.duration = 0.4f;
            pmain.startLifetime = new ParticleSystem.MinMaxCurve(0.7f, 1.3f);
            pmain.startSpeed = new ParticleSystem.MinMaxCurve(2.2f, 4.8f);
            pmain.startSize = new ParticleSystem.MinMaxCurve(0.8f, 1.6f);
            pmain.startColor = new ParticleSystem.MinMaxGradient(new Color(0.2f, 0.85f, 0.42f, 0.55f), new Color(0.4f, 1f, 0.62f, 0.7f));
            pmain.maxParticles = 48;
            // Negative gravity makes the puffs drift upward.
            pmain.gravityModifier = -0.2f;
            var pemis = ps.emission;
            pemis.rateOverTime = 0f;
            pemis.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, (short)40) });
            var pshape = ps.shape;
            pshape.shapeType = ParticleSystemShapeType.Hemisphere;
            pshape.radius = 0.6f;
            var pcol = ps.colorOverLifetime;
            pcol.enabled = true;
            Gradient g = new Gradient();
            g.SetKeys(
                new GradientColorKey[] { new GradientColorKey(new Color(0.5f, 1f, 0.65f), 0f), new GradientColorKey(new Color(0.1f, 0.55f, 0.28f), 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) }
            );
            pcol.color = new ParticleSystem.MinMaxGradient(g);
            ParticleSystemRenderer pren = puffObj.GetComponent<ParticleSystemRenderer>();
            if (pren != null)
            {
                pren.sharedMaterial = MagicStavesModule.GetSoftSmokeParticleMaterial();
                pren.renderMode = ParticleSystemRenderMode.Billboard;
                pren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                pren.receiveShadows = false;
            }
            ps.Play();
            UnityEngine.Object.Destroy(puffObj, 2f);
        }
    }
}
