/*
 * Turns a creature whose networked ZDO marks it as a champion into a larger, glowing enemy, and
 * runs its perk logic each frame. Start calls RefreshFromZDO, and Update keeps calling it until it
 * succeeds. The refresh reads perks, biome and warden data from the ZDO, scales the transform,
 * syncs max health on the owner and builds the aura once. Update then works from health:
 * BerserkFury recolours the aura, PackCaller spawns bodyguards through ChampionSystem once, and
 * wardens are snapped back to their anchor height.
 */
using UnityEngine;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using BepInEx;
using BepInEx.Logging;
using Jotunn.Extensions;

namespace PelmeTec
{
    public class ChampionBehaviour : MonoBehaviour
    {
        private Character m_char;
        private ZNetView m_nview;
        private MonsterAI m_ai;
        /// <summary>
        /// Captured in Awake before any scaling, so each refresh multiplies the unscaled size
        /// instead of compounding it: 1.0 × 1.5 stays 1.5 on every call.
        /// </summary>
        private Vector3 m_originalScale = Vector3.one;
        /// <summary>
        /// Stays false until RefreshFromZDO gets past its checks, so Update retries the refresh
        /// every frame while the ZDO is missing or not yet flagged as a champion.
        /// </summary>
        private bool m_visualsApplied;
        /// <summary>
        /// Local guard so the PackCaller branch stops reading the ZDO once the pack has been
        /// spawned or was found already used.
        /// </summary>
        private bool m_packCalled;

        private GameObject m_auraObj;
        private Light m_auraLight;
        private ParticleSystem m_auraParticles;
        /// <summary>
        /// Starts at zero, so the first warden check runs on the first eligible frame.
        /// </summary>
        private float m_fallCheckTimer;

        /// <summary>
        /// Set once and never cleared here, so the enraged aura stays even if health rises back
        /// above the threshold.
        /// </summary>
        public bool IsEnraged { get; private set; }
        public ChampionPerk PrimaryPerk { get; private set; }
        public ChampionPerk SecondaryPerk { get; private set; }
        public Heightmap.Biome ChampionBiome { get; private set; }
        public bool IsDungeonWarden { get; private set; }
        public Vector3 AnchorDungeonPos { get; private set; }

        private void Awake()
        {
            m_char = GetComponent<Character>();
            m_nview = GetComponent<ZNetView>();
            m_ai = GetComponent<MonsterAI>();
            m_originalScale = transform.localScale;
        }

        private void Start()
        {
            RefreshFromZDO();
        }

        private void Update()
        {
            if (m_char == null || m_nview == null || !m_nview.IsValid())
                return;

            if (!m_visualsApplied)
                RefreshFromZDO();

            // A dead champion only hides its aura; the perk checks below are skipped, so it cannot
            // enrage or summon.
            if (m_char.IsDead())
            {
                if (m_auraObj != null && m_auraObj.activeSelf)
                    m_auraObj.SetActive(false);
                return;
            }

            // Keep dungeon creatures from pinballing onto the surface: they stay near the
            // dungeon floor anchor stored in ZDO (owner only).
            if (IsDungeonWarden && m_nview.IsOwner() && AnchorDungeonPos.y > 3000f)
            {
                m_fallCheckTimer -= Time.deltaTime;
                if (m_fallCheckTimer <= 0f)
                {
                    m_fallCheckTimer = 0.5f;
                    // Checks run every 0.5 s within a band of 18 units around the anchor height:
                    // with an anchor at y 4000, a creature below 3982 or above 4018 is moved back.
                    if (transform.position.y < AnchorDungeonPos.y - 18f ||
                        transform.position.y > AnchorDungeonPos.y + 18f)
                    {
                        // Velocity is cleared before the teleport, and the ZDO position is set as
                        // well as the transform.
                        var rb = GetComponent<Rigidbody>();
                        if (rb != null)
                            rb.linearVelocity = Vector3.zero;
                        transform.position = AnchorDungeonPos;
                        var zRest = m_nview.GetZDO();
                        zRest?.SetPosition(AnchorDungeonPos);
                    }
                }
            }

            float hp = m_char.GetHealthPercentage();

            if (PrimaryPerk == ChampionPerk.BerserkFury || SecondaryPerk == ChampionPerk.BerserkFury)
            {
                // A champion at 400 of 1000 health (0.4) becomes enraged; only the aura light
                // changes here.
                if (!IsEnraged && hp <= 0.4f)
                {
                    IsEnraged = true;
                    if (m_auraLight != null)
                    {
                        m_auraLight.intensity = 3.2f;
                        m_auraLight.range = 7.5f;
                        m_auraLight.color = new Color(1f, 0.22f, 0.18f, 1f);
                    }
                }
            }

            if (PrimaryPerk == ChampionPerk.PackCaller || SecondaryPerk == ChampionPerk.PackCaller)
            {
                // Only the owner acts, at 68% health or less. The used flag is kept in the ZDO, so
                // a later owner sees the pack as already spent.
                if (!m_packCalled && m_nview.IsOwner() && hp <= 0.68f)
                {
                    var z = m_nview.GetZDO();
                    // A missing ZDO counts as already used, which keeps z non-null in the branch
                    // that writes to it.
                    bool already = z == null || z.GetBool("CEO_PackUsed", defaultValue: false);
                    if (!already)
                    {
                        // Without a MonsterAI the pack is called at once; otherwise the champion
                        // must be alerted or have a target. An idle wounded champion leaves
                        // m_packCalled false and retries on later frames.
                        if (m_ai == null || m_ai.IsAlerted() || m_ai.GetTargetCreature() != null)
                        {
                            m_packCalled = true;
                            z.Set("CEO_PackUsed", true);
                            ChampionSystem.SpawnPackBodyguards(m_char);
                        }
                    }
                    else
                    {
                        m_packCalled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns early for invalid views and non-champions, leaving m_visualsApplied false.
        /// </summary>
        public void RefreshFromZDO()
        {
            if (m_char == null || m_nview == null || !m_nview.IsValid())
                return;

            ZDO zDO = m_nview.GetZDO();
            if (zDO == null || !zDO.GetBool("CEO_IsChamp", defaultValue: false))
                return;

            // Missing keys fall back to BruteForce primary, no secondary perk, and BlackForest
            // biome.
            PrimaryPerk = (ChampionPerk)zDO.GetInt("CEO_Perk1", (int)ChampionPerk.BruteForce);
            SecondaryPerk = (ChampionPerk)zDO.GetInt("CEO_Perk2", (int)ChampionPerk.None);
            ChampionBiome = (Heightmap.Biome)zDO.GetInt("CEO_Biome", (int)Heightmap.Biome.BlackForest);
            IsDungeonWarden = zDO.GetBool("CEO_IsWarden", defaultValue: false);
            if (IsDungeonWarden)
            {
                // The stored anchor is used only above y 3000, otherwise the current position if
                // it is that high. If neither holds, AnchorDungeonPos keeps its old value and the
                // Update snap stays off.
                Vector3 anchorFromZ = zDO.GetVec3("CEO_WardenAnchor", Vector3.zero);
                if (anchorFromZ.y > 3000f)
                    AnchorDungeonPos = anchorFromZ;
                else if (transform.position.y > 3000f)
                    AnchorDungeonPos = transform.position;
            }

            // The configured multiplier is clamped to 1–2, then capped at 1.15 for wardens or
            // creatures above y 3000: a setting of 1.8 stays 1.8 elsewhere and becomes 1.15 there.
            float scaleMult = Mathf.Clamp(EnemyOverhaulConfig.ChampionScaleMultiplier.Value, 1f, 2f);
            // Cap scale on dungeon wardens (always) and dungeon champions; overworld unchanged.
            if (IsDungeonWarden || transform.position.y > 3000f)
                scaleMult = Mathf.Min(scaleMult, 1.15f);

            transform.localScale = m_originalScale * scaleMult;

            if (m_nview.IsOwner())
            {
                // The owner adopts the synced maximum only when it differs by more than 1. Health
                // is raised to the new maximum only if it was at 98% or more, so a damaged
                // champion keeps its absolute health.
                float syncedHp = zDO.GetFloat("CEO_MaxHP", 0f);
                if (syncedHp > 1f && Mathf.Abs(m_char.GetMaxHealth() - syncedHp) > 1f)
                {
                    bool was = m_char.GetHealthPercentage() >= 0.98f;
                    m_char.SetMaxHealth(syncedHp);
                    if (was)
                        m_char.SetHealth(syncedHp);
                }
            }

            EnsureChampionAura();
            m_visualsApplied = true;
        }

        /// <summary>
        /// Builds the aura once per component, 0.9 units above the pivot; wardens get a wider,
        /// brighter light.
        /// </summary>
        private void EnsureChampionAura()
        {
            if (m_auraObj != null) return;

            Color glow = ChampionSystem.GetBiomeAccentColor(ChampionBiome, IsDungeonWarden);

            m_auraObj = new GameObject("CEO_ChampionAura");
            m_auraObj.transform.SetParent(transform, false);
            m_auraObj.transform.localPosition = new Vector3(0f, 0.9f, 0f);

            m_auraLight = m_auraObj.AddComponent<Light>();
            m_auraLight.type = LightType.Point;
            m_auraLight.color = glow;
            m_auraLight.range = IsDungeonWarden ? 6.5f : 5.2f;
            m_auraLight.intensity = IsDungeonWarden ? 2.2f : 1.75f;
            m_auraLight.shadows = LightShadows.None;

            m_auraParticles = m_auraObj.AddComponent<ParticleSystem>();
            var main = m_auraParticles.main;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.1f, 1.9f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.35f, 0.95f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.1f, 0.24f);
            main.startColor = new Color(glow.r, glow.g, glow.b, 0.72f);
            // World simulation space leaves particles behind as the creature moves, and the
            // negative gravity modifier makes them drift upward.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 40;
            main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.15f);

            var em = m_auraParticles.emission;
            em.rateOverTime = new ParticleSystem.MinMaxCurve(14f);

            var shape = m_auraParticles.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.65f;

            var col = m_auraParticles.colorOverLifetime;
            col.enabled = true;

            Gradient grad = new Gradient();
            // Colour starts 35% of the way toward white and settles on the biome colour. Alpha
            // fades in to 0.75 by a quarter of the lifetime, then back to zero.
            grad.SetKeys(
                new[]
                {
                    new GradientColorKey(Color.Lerp(glow, Color.white, 0.35f), 0f),
                    new GradientColorKey(glow, 0.6f),
                    new GradientColorKey(glow, 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.75f, 0.25f),
                    new GradientAlphaKey(0f, 1f)
                });
            col.color = new ParticleSystem.MinMaxGradient(grad);

            // The renderer that comes with the particle system takes a shared material from
            // CursedDungeonSystem; if the renderer is missing, this step is skipped.
            var pr = m_auraObj.GetComponent<ParticleSystemRenderer>();
            if (pr != null)
                pr.sharedMaterial = CursedDungeonSystem.GetSharedSoftParticleMaterial();
        }
    }
}
