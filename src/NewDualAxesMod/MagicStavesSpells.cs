/*
 * Implements three staff spells. The railgun projectile fires its beam the moment it is set up. It
 * first ray-casts from the caster's aim to find where the beam stops. It then sweeps a sphere up
 * to that stop point and damages every breakable object along the way, choosing per target a
 * damage type it can actually take. After that it spawns a beam visual whose endpoints are stored
 * in the network object, so other clients can draw the same beam. The blood-field aura stays
 * timerless inside an active plains totem, starts a linger countdown once the character leaves,
 * and records each character's buff expiry in a shared module dictionary. The totem projectile
 * places a totem zone at the aim point, initialises it and registers it with the module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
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
    /// Never travels as a projectile: all of its work happens inside Setup, which fires the beam
    /// and destroys the carrier object in the same call.
    /// </summary>
    public class MountainRailgunTriggerProjectile : MonoBehaviour, IProjectile
    {
        /// <summary>
        /// Velocity, hit noise and ammo are ignored. The beam is built from the owner's current
        /// aim, and the launch hitData serves only as a template that is cloned for each target.
        /// </summary>
        public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
        {
            FirePinpointRailgunBeam(owner, hitData, item);
            UnityEngine.Object.Destroy(base.gameObject);
        }
        public string GetTooltipString(int itemQuality)
        {
            return "";
        }

        /// <summary>
        /// Only Immune and Ignore count as blocked. Any other modifier, even a resistance, still
        /// lets that damage type through.
        /// </summary>
        private static bool IsBlockedModifier(HitData.DamageModifier mod)
        {
            return mod == HitData.DamageModifier.Immune || mod == HitData.DamageModifier.Ignore;
        }

        /// <summary>
        /// Decides whether an object stops the beam. Such an object is also never damaged by it.
        /// Null counts as a blocker, and characters never block. A tool tier above 4 blocks because
        /// every beam hit is sent with tool tier 4. For example, a MineRock with m_minToolTier 5
        /// blocks, while one with tier 4 and a non-immune pickaxe modifier lets the beam through
        /// and gets damaged.
        /// </summary>
        private static bool IsIndestructibleBlocker(IDestructible destr)
        {
            if (destr == null)
            {
                return true;
            }

            if (destr is Character)
            {
                return false;
            }

            TreeBase tree = destr as TreeBase;
            if (tree != null)
            {
                return tree.m_minToolTier > 4;
            }

            TreeLog log = destr as TreeLog;
            if (log != null)
            {
                return log.m_minToolTier > 4;
            }

            MineRock rock = destr as MineRock;
            if (rock != null)
            {
                return rock.m_minToolTier > 4 || IsBlockedModifier(rock.m_damageModifiers.m_pickaxe);
            }

            MineRock5 rock5 = destr as MineRock5;
            if (rock5 != null)
            {
                return rock5.m_minToolTier > 4 || IsBlockedModifier(rock5.m_damageModifiers.m_pickaxe);
            }

            WearNTear wear = destr as WearNTear;
            if (wear != null)
            {
                // Health at or below zero, or at least 50000, is treated as unbreakable. Otherwise
                // a piece blocks only when all four damage types that
                // PopulateRailgunDamageForTarget could pick for it are blocked.
                if (wear.m_health <= 0f || wear.m_health >= 50000f || wear.m_minToolTier > 4)
                {
                    return true;
                }
                HitData.DamageModifiers mods = wear.m_damages;
                return IsBlockedModifier(mods.m_lightning) && IsBlockedModifier(mods.m_chop) && IsBlockedModifier(mods.m_pickaxe) && IsBlockedModifier(mods.m_blunt);
            }

            Destructible destructible = destr as Destructible;
            if (destructible != null)
            {
                if (destructible.m_health <= 0f || destructible.m_health >= 50000f || destructible.m_minToolTier > 4)
                {
                    return true;
                }
                HitData.DamageModifiers mods = destructible.m_damages;
                // Slash is checked here because slash is the last fallback type for a Destructible
                // in PopulateRailgunDamageForTarget.
                return IsBlockedModifier(mods.m_lightning) && IsBlockedModifier(mods.m_chop) && IsBlockedModifier(mods.m_pickaxe) && IsBlockedModifier(mods.m_slash) && IsBlockedModifier(mods.m_blunt);
            }

            // Any other IDestructible type never blocks.
            return false;
        }

        /// <summary>
        /// Fills beamHit for one target with tool tier 4 and a single damage channel. Characters,
        /// and unknown types, get lightning plus the enchant bonus added type by type. Everything
        /// else gets one summed value in the first type it is not immune to. For example, dmg 300
        /// with a bonus of 20 fire and 10 frost gives a tree 330 chop.
        /// </summary>
        private static void PopulateRailgunDamageForTarget(IDestructible destr, HitData beamHit, float dmg, HitData.DamageTypes bonusEnchant)
        {
            // beamHit is a clone of the launch hitData, so any damage it carried is cleared first;
            // otherwise it would add to the beam damage.
            beamHit.m_damage = default(HitData.DamageTypes);
            beamHit.m_toolTier = 4;

            if (destr is Character)
            {
                beamHit.m_damage.m_lightning = dmg;
                beamHit.m_damage.Add(bonusEnchant, 1);
                return;
            }

            float total = dmg + bonusEnchant.GetTotalDamage();

            if (destr is TreeBase || destr is TreeLog)
            {
                beamHit.m_damage.m_chop = total;
                return;
            }

            if (destr is MineRock || destr is MineRock5)
            {
                beamHit.m_damage.m_pickaxe = total;
                return;
            }

            WearNTear wear = destr as WearNTear;
            if (wear != null)
            {
                // The order is lightning, chop, pickaxe, then blunt. Blunt is only reached for
                // pieces that IsIndestructibleBlocker let through, so at that point blunt is not
                // blocked.
                if (!IsBlockedModifier(wear.m_damages.m_lightning))
                {
                    beamHit.m_damage.m_lightning = total;
                }
                else if (!IsBlockedModifier(wear.m_damages.m_chop))
                {
                    beamHit.m_damage.m_chop = total;
                }
                else if (!IsBlockedModifier(wear.m_damages.m_pickaxe))
                {
                    beamHit.m_damage.m_pickaxe = total;
                }
                else
                {
                    beamHit.m_damage.m_blunt = total;
                }
                return;
            }

            Destructible destructible = destr as Destructible;
            if (destructible != null)
            {
                // Trees, and objects that take chop but are immune to lightning, get chop. After
                // that the order is lightning, pickaxe, then slash.
                if (destructible.GetDestructibleType() == DestructibleType.Tree || (!IsBlockedModifier(destructible.m_damages.m_chop) && IsBlockedModifier(destructible.m_damages.m_lightning)))
                {
                    beamHit.m_damage.m_chop = total;
                }
                else if (!IsBlockedModifier(destructible.m_damages.m_lightning))
                {
                    beamHit.m_damage.m_lightning = total;
                }
                else if (!IsBlockedModifier(destructible.m_damages.m_pickaxe))
                {
                    beamHit.m_damage.m_pickaxe = total;
                }
                else
                {
                    beamHit.m_damage.m_slash = total;
                }
                return;
            }

            // Unknown destructible types take the same damage split as characters.
            beamHit.m_damage.m_lightning = dmg;
            beamHit.m_damage.Add(bonusEnchant, 1);
        }

        /// <summary>
        /// Runs in two phases. A raycast finds the stop distance and end point. A sphere sweep up
        /// to that distance then damages targets. The visual and hit effects are spawned even when
        /// hitData is null.
        /// </summary>
        private static void FirePinpointRailgunBeam(Character owner, HitData hitData, ItemDrop.ItemData weapon)
        {
            if (owner == null)
            {
                return;
            }

            // For the local player the camera ray replaces the eye ray, so the beam lands where
            // the crosshair points. Other characters use their eye point and look direction.
            Vector3 aimOrigin = owner.GetEyePoint();
            Vector3 aimDir = owner.GetLookDir();
            if (owner == Player.m_localPlayer && GameCamera.instance != null)
            {
                Transform cam = GameCamera.instance.transform;
                aimOrigin = cam.position;
                aimDir = cam.forward;
            }

            float maxRange = 95f;
            int terrainLayer = LayerMask.NameToLayer("terrain");
            int rayMask = LayerMask.GetMask(new string[] { "Default", "static_solid", "Default_small", "piece", "terrain", "character", "character_net", "character_ghost", "hitbox", "character_noenv", "vehicle" });
            // The visible beam starts at the chest, pushed forward along the look direction. This
            // point also serves as the reference for discarding hits behind the caster, while the
            // raycasts themselves start at aimOrigin.
            Vector3 beamStart = owner.GetCenterPoint() + Vector3.up * 0.45f + owner.GetLookDir() * 0.75f;

            // Find where the beam stops: terrain, solid geometry or an indestructible object
            RaycastHit[] hits = Physics.RaycastAll(aimOrigin, aimDir, maxRange, rayMask, QueryTriggerInteraction.Collide);
            // RaycastAll returns hits in no set order. Sorting them nearest-first lets the loop
            // stop at the first blocker.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            float stopDistance = maxRange;
            Vector3 beamEnd = aimOrigin + aimDir * maxRange;

            for (int i = 0; i < hits.Length; i++)
            {
                Collider col = hits[i].collider;
                // Discards hits whose offset from beamStart projects more than 0.2 backwards along
                // the aim, such as objects between a third-person camera and the caster.
                if (col == null || Vector3.Dot(hits[i].point - beamStart, aimDir) < -0.2f)
                {
                    continue;
                }

                // The caster's own colliders never stop the beam.
                Character hitChar = col.GetComponentInParent<Character>();
                if (hitChar != null && hitChar == owner)
                {
                    continue;
                }

                bool blocks;
                // Terrain and heightmaps always block. Destructible objects follow
                // IsIndestructibleBlocker, and any other collider blocks unless it is a trigger.
                if (col.gameObject.layer == terrainLayer || col.GetComponentInParent<Heightmap>() != null)
                {
                    blocks = true;
                }
                else
                {
                    IDestructible destr = col.GetComponentInParent<IDestructible>();
                    if (destr != null)
                    {
                        blocks = IsIndestructibleBlocker(destr);
                    }
                    else
                    {
                        blocks = !col.isTrigger;
                    }
                }

                if (blocks)
                {
                    // stopDistance is measured from aimOrigin, the same origin the sweep below
                    // uses, so the two distances are directly comparable.
                    stopDistance = hits[i].distance;
                    beamEnd = hits[i].point;
                    break;
                }
            }

            if (hitData != null)
            {
                // With the default settings, quality 3 gives 150 + 150 × 2 = 450. A skill factor
                // of 0.5 makes skillMult 1.1, so the final damage is 495.
                int quality = weapon != null ? Mathf.Max(1, weapon.m_quality) : 1;
                float baseDamage = (MagicStavesModule.MountainLightningDamage != null ? MagicStavesModule.MountainLightningDamage.Value : 150f)
                    + (MagicStavesModule.MountainLightningPerLevel != null ? MagicStavesModule.MountainLightningPerLevel.Value : 150f) * (quality - 1);
                float skillFactor = owner.GetSkillFactor(Skills.SkillType.ElementalMagic);
                float skillMult = 1f + 0.2f * skillFactor;
                float damage = baseDamage * skillMult;
                HitData.DamageTypes bonus = MagicStavesModule.GetBonusEnchantDamages(weapon);
                // The enchant bonus is scaled by the same skill multiplier as the base damage.
                bonus.Modify(skillMult);

                // Pierce everything destructible along the beam up to the stop point
                RaycastHit[] sweep = Physics.SphereCastAll(aimOrigin, 0.28f, aimDir, stopDistance + 0.15f, rayMask, QueryTriggerInteraction.Collide);
                Array.Sort(sweep, (a, b) => a.distance.CompareTo(b.distance));
                // The set is keyed by the IDestructible rather than the collider, so an object
                // with several colliders is damaged only once.
                HashSet<object> alreadyHit = new HashSet<object>();
                bool hitAnything = false;

                for (int i = 0; i < sweep.Length; i++)
                {
                    Collider col = sweep[i].collider;
                    if (col == null)
                    {
                        continue;
                    }

                    Vector3 point = sweep[i].point;
                    // SphereCastAll reports a zero point for colliders that already overlap the
                    // sphere at its start, so the collider's bounds centre is used instead.
                    if (point.sqrMagnitude < 0.001f)
                    {
                        point = col.bounds.center;
                    }

                    if (Vector3.Dot(point - beamStart, aimDir) < -0.2f || sweep[i].distance > stopDistance + 0.25f)
                    {
                        continue;
                    }
                    if (col.gameObject.layer == terrainLayer || col.GetComponentInParent<Heightmap>() != null)
                    {
                        continue;
                    }

                    IDestructible destr = col.GetComponentInParent<IDestructible>();
                    if (destr == null)
                    {
                        continue;
                    }

                    Character targetChar = destr as Character;
                    // The caster and already-dead characters are skipped.
                    if (targetChar != null && (targetChar == owner || targetChar.IsDead()))
                    {
                        continue;
                    }

                    // Blockers inside the range, including the object that stopped the beam, are
                    // not damaged.
                    if (IsIndestructibleBlocker(destr) || alreadyHit.Contains(destr))
                    {
                        continue;
                    }

                    alreadyHit.Add(destr);
                    // Each target gets its own clone, so the damage type chosen for one target
                    // cannot leak into the next.
                    HitData beamHit = hitData.Clone();
                    PopulateRailgunDamageForTarget(destr, beamHit, damage, bonus);
                    // The caster's status-effect attack modifiers apply only to hits on
                    // characters.
                    if (destr is Character && owner.GetSEMan() != null)
                    {
                        owner.GetSEMan().ModifyAttack(Skills.SkillType.ElementalMagic, ref beamHit);
                    }
                    beamHit.m_itemWorldLevel = (byte)Game.m_worldLevel;
                    beamHit.m_point = point;
                    beamHit.m_dir = aimDir;
                    beamHit.m_hitCollider = col;
                    beamHit.m_pushForce = 55f;
                    beamHit.m_staggerMultiplier = 2f;
                    beamHit.SetAttacker(owner);
                    destr.Damage(beamHit);
                    hitAnything = true;
                    MagicStavesModule.SpawnImpactBurstLight(point, new Color(0.55f, 0.92f, 1f, 1f), 4.5f, 2f, 0.25f);
                }

                // The skill rises once per cast that hits anything, no matter how many targets
                // were struck.
                if (hitAnything)
                {
                    owner.RaiseSkill(Skills.SkillType.ElementalMagic, 2f);
                }
            }

            // The lightning hit effect plays at the stop point, oriented back toward the caster,
            // whether or not anything took damage.
            if (MagicStavesModule.s_vanillaLightningHitEffects != null && MagicStavesModule.s_vanillaLightningHitEffects.HasEffects())
            {
                MagicStavesModule.s_vanillaLightningHitEffects.Create(beamEnd, Quaternion.LookRotation(-aimDir), null, 1.5f, -1, default(ZDOID));
            }

            // Uses the networked prefab when it is registered. Otherwise it builds a local-only
            // object with the visual attached.
            GameObject beamObj;
            if (MagicStavesModule.s_mountainBeamNetPrefab != null)
            {
                beamObj = UnityEngine.Object.Instantiate(MagicStavesModule.s_mountainBeamNetPrefab, beamStart, Quaternion.identity);
            }
            else
            {
                beamObj = new GameObject("MountainRailgunBoltFX");
                beamObj.transform.position = beamStart;
                beamObj.AddComponent<LightningRailgunBeamVisual>();
            }

            LightningRailgunBeamVisual visual = beamObj.GetComponent<LightningRailgunBeamVisual>();
            if (visual != null)
            {
                // Init writes the endpoints into the ZDO for remote copies and draws the beam
                // locally.
                visual.Init(beamStart, beamEnd);
            }
        }
    }

    /// <summary>
    /// Draws the beam as three world-space line renderers between two points: a wide glow, a
    /// straight core and a jittering arc. Over 0.45 seconds their widths shrink linearly to zero,
    /// and then the object is destroyed. The endpoints come either from Init on the creating client
    /// or from the ZDO keys cwp_bstart and cwp_bend on other clients.
    /// </summary>
    public class LightningRailgunBeamVisual : MonoBehaviour
    {
        private const float Duration = 0.45f;
        private ZNetView m_nview;
        /// <summary>
        /// Init, Start and Update can all reach BuildBeamRenderers; this flag makes sure only the
        /// first call builds anything.
        /// </summary>
        private bool m_initialized;
        private LineRenderer m_outerGlow;
        private LineRenderer m_coreBeam;
        private LineRenderer m_jaggedArc;
        private float m_life;
        private Vector3 m_start;
        private Vector3 m_end;
        private void Awake()
        {
            this.m_nview = base.GetComponent<ZNetView>();
       
        }

        private void Start()
        {
            // On a copy that was never given Init, Start reads the endpoints from the ZDO. If a
            // key is missing, it uses the object's position, or a point 30 units ahead of it.
            if (!this.m_initialized && this.m_nview != null && this.m_nview.IsValid() && this.m_nview.GetZDO() != null)
            {
                Vector3 start = this.m_nview.GetZDO().GetVec3("cwp_bstart", base.transform.position);
                Vector3 end = this.m_nview.GetZDO().GetVec3("cwp_bend", base.transform.position + base.transform.forward * 30f);
                this.BuildBeamRenderers(start, end);
            }
        }

        /// <summary>
        /// Re-fetches the ZNetView in case it is still null, then stores the endpoints in the ZDO
        /// only when a valid one exists.
        /// </summary>
        public void Init(Vector3 start, Vector3 end)
        {
            if (this.m_nview == null)
            {
                this.m_nview = base.GetComponent<ZNetView>();
            }

            if (this.m_nview != null && this.m_nview.IsValid() && this.m_nview.GetZDO() != null)
            {
                this.m_nview.GetZDO().Set("cwp_bstart", start);
                this.m_nview.GetZDO().Set("cwp_bend", end);
            }

            this.BuildBeamRenderers(start, end);
        }

        /// <summary>
        /// The first call fixes m_start and m_end; any later call returns without changing them.
        /// </summary>
        private void BuildBeamRenderers(Vector3 start, Vector3 end)
        {
            if (this.m_initialized)
            {
                return;
            }

            this.m_initialized = true;
            this.m_start = start;
            this.m_end = end;

            // A single material instance copied from the module's additive material is shared by
            // all three renderers. The colour is also set on _Color and _TintColor for shaders
            // that read those properties.
            Material mat = new Material(MagicStavesModule.GetAdditiveFxMaterial());
            // Core lightning: vivid electric cyan-white
            Color lightningColor = new Color(0.65f, 0.92f, 1f, 1f);
            mat.color = lightningColor;
            if (mat.HasProperty("_Color")) mat.SetColor("_Color", lightningColor);
            if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", lightningColor);

            // 1. Ambient plasma field aura
            GameObject auraObj = new GameObject("OuterPlasmaAura");
            // The child objects are parented so they are destroyed with the beam. Because the
            // renderers use world space, the parent's position does not move the drawn lines.
            auraObj.transform.SetParent(base.transform, false);
            this.m_outerGlow = auraObj.AddComponent<LineRenderer>();
            this.m_outerGlow.useWorldSpace = true;
            this.m_outerGlow.positionCount = 2;
            this.m_outerGlow.SetPosition(0, start);
            this.m_outerGlow.SetPosition(1, end);
            this.m_outerGlow.startWidth = 0.56f;
            this.m_outerGlow.endWidth = 0.46f;
            this.m_outerGlow.material = mat;
            this.m_outerGlow.startColor = new Color(0.28f, 0.75f, 1f, 0.42f);
            this.m_outerGlow.endColor = new Color(0.22f, 0.68f, 1f, 0.35f);

            // 2. Core straight beam
            GameObject beamObj = new GameObject("CoreRailBeam");
            beamObj.transform.SetParent(base.transform, false);
            this.m_coreBeam = beamObj.AddComponent<LineRenderer>();
            this.m_coreBeam.useWorldSpace = true;
            this.m_coreBeam.positionCount = 2;
            this.m_coreBeam.SetPosition(0, start);
            this.m_coreBeam.SetPosition(1, end);
            this.m_coreBeam.startWidth = 0.30f;
            this.m_coreBeam.endWidth = 0.24f;
            this.m_coreBeam.material = mat;
            this.m_coreBeam.startColor = Color.white;
            this.m_coreBeam.endColor = new Color(0.5f, 0.9f, 1f, 1f);

            // 3. Jagged lightning arc
            GameObject jaggedObj = new GameObject("JaggedLightningArc");
            jaggedObj.transform.SetParent(base.transform, false);
            this.m_jaggedArc = jaggedObj.AddComponent<LineRenderer>();
            this.m_jaggedArc.useWorldSpace = true;
            this.m_jaggedArc.material = mat;
            this.m_jaggedArc.startColor = new Color(0.4f, 0.85f, 1f, 0.95f);
            this.m_jaggedArc.endColor = new Color(0.6f, 0.94f, 1f, 0.95f);
            // The arc is first built at full jitter amplitude; Update narrows its widths and
            // jitter as the beam fades.
            RebuildJaggedPoints(1f);

            // Impact burst light at the beam end point
            MagicStavesModule.SpawnImpactBurstLight(end, new Color(0.5f, 0.9f, 1f, 1f), 10f, 3.8f, 0.42f);
        }

        /// <summary>
        /// The number of segments is the distance × 1.6, rounded and clamped to between 8 and 56. A
        /// 20 unit beam gets 32 segments (33 points), and a 95 unit beam hits the cap of 56. Only
        /// interior points are jittered, by up to ±0.30 × ampScale along each of two axes
        /// perpendicular to the beam, so the arc ends stay pinned to the beam ends.
        /// </summary>
        private void RebuildJaggedPoints(float ampScale)
        {
            float dist = Vector3.Distance(this.m_start, this.m_end);
            int steps = Mathf.Clamp(Mathf.RoundToInt(dist * 1.6f), 8, 56);
            this.m_jaggedArc.positionCount = steps + 1;

            Vector3 dir = (this.m_end - this.m_start).normalized;
            Vector3 perp1 = Vector3.Cross(dir, Vector3.up);
            // For a vertical beam the cross product with up is near zero, so the right axis is
            // used as the first perpendicular.
            if (perp1.sqrMagnitude < 0.001f) perp1 = Vector3.right;
            perp1.Normalize();
            Vector3 perp2 = Vector3.Cross(perp1, dir).normalized;

            for (int i = 0; i <= steps; i++)
            {
                float t = (float)i / (float)steps;
                Vector3 point = Vector3.Lerp(this.m_start, this.m_end, t);
                if (i > 0 && i < steps)
                {
                    float clusterAmp = 0.30f * ampScale;
                    point += perp1 * UnityEngine.Random.Range(-clusterAmp, clusterAmp) +
                             perp2 * UnityEngine.Random.Range(-clusterAmp, clusterAmp);
                }
                this.m_jaggedArc.SetPosition(i, point);
            }
        }

        /// <summary>
        /// Until the beam is built, Update polls the ZDO every frame and builds once the stored
        /// endpoints are more than 0.1 apart. After that it ages the beam, and at 0.225 s fade is
        /// 0.5, so the core start width is 0.15. The arc is re-randomised each frame with the
        /// shrinking amplitude, which makes it flicker.
        /// </summary>
        private void Update()
        {
            if (!this.m_initialized)
            {
                if (this.m_nview != null && this.m_nview.IsValid() && this.m_nview.GetZDO() != null)
                {
                    Vector3 zStart = this.m_nview.GetZDO().GetVec3("cwp_bstart", Vector3.zero);
                    Vector3 zEnd = this.m_nview.GetZDO().GetVec3("cwp_bend", Vector3.zero);
                    if ((zEnd - zStart).sqrMagnitude > 0.01f)
                    {
                        this.BuildBeamRenderers(zStart, zEnd);
                    }
                }

                if (!this.m_initialized)
                {
                    return;
                }
            }

            this.m_life += Time.deltaTime;
            if (this.m_life >= Duration)
            {
                // Removal goes through the module helper, which covers both the networked prefab
                // and the local-only fallback object.
                MagicStavesModule.DestroyNetworkedOrLocal(base.gameObject);
                return;
            }

            float fade = 1f - (this.m_life / Duration);
            if (this.m_outerGlow != null)
            {
                this.m_outerGlow.startWidth = 0.56f * fade;
                this.m_outerGlow.endWidth = 0.46f * fade;
            }
            if (this.m_coreBeam != null)
            {
                this.m_coreBeam.startWidth = 0.30f * fade;
                this.m_coreBeam.endWidth = 0.24f * fade;
            }
            if (this.m_jaggedArc != null)
            {
                this.m_jaggedArc.startWidth = 0.16f * fade;
                this.m_jaggedArc.endWidth = 0.12f * fade;
                this.RebuildJaggedPoints(fade);
            }
        }
    }

    /// <summary>
    /// Plains Blood Field aura: inside the totem field it stays active indefinitely,
    /// and upon leaving the zone it lingers for the configured number of seconds.
    /// </summary>
    public class SE_PlainsBloodFieldAura : SE_Stats
    {
        /// <summary>
        /// Accumulates dt toward the 2 second minion heal interval.
        /// </summary>
        private float m_minionRegenTimer = 0f;

        /// <summary>
        /// While inside a totem field, ttl is held at 0 and the timer is reset every frame, and the
        /// shared expiry is pushed forward to now plus the linger time. On the first outside frame,
        /// ttl becomes the linger time (at least 0.5 s, 5 s by default). Later outside frames see
        /// ttl above zero and leave it alone, so the base timer runs the effect out. Re-entering
        /// the field sets ttl back to 0.
        /// </summary>
        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            if (this.m_character == null || this.m_character.IsDead())
            {
                return;
            }

            bool isInside = MagicStavesModule.IsPositionInsideAnyActivePlainsTotem(this.m_character.transform.position);
            if (isInside)
            {
                if (this.m_ttl != 0f)
                {
                    this.m_ttl = 0f;
                }
                this.ResetTime();
                float lingerSeconds = MagicStavesModule.PlainsBuffLingerSeconds != null ? Mathf.Max(0.5f, MagicStavesModule.PlainsBuffLingerSeconds.Value) : 5f;
                MagicStavesModule.s_plainsBuffedPlayers[this.m_character] = Time.time + lingerSeconds;
            }
            else
            {
                if (this.m_ttl <= 0f)
                {
                    float lingerSeconds = MagicStavesModule.PlainsBuffLingerSeconds != null ? Mathf.Max(0.5f, MagicStavesModule.PlainsBuffLingerSeconds.Value) : 5f;
                    this.m_ttl = lingerSeconds;
                    this.ResetTime();
                    MagicStavesModule.s_plainsBuffedPlayers[this.m_character] = Time.time + lingerSeconds;
                }
            }

            // Healing for non-player characters such as minions
            if (!this.m_character.IsPlayer())
            {
                this.m_minionRegenTimer += dt;
                if (this.m_minionRegenTimer >= 2f)
                {
                    // Subtracting the interval instead of zeroing it keeps the leftover time, so
                    // the heal cadence stays at 2 s even with uneven frame times.
                    this.m_minionRegenTimer -= 2f;
                    ZNetView nview = this.m_character.GetComponent<ZNetView>();
                    if (nview == null || !nview.IsValid() || nview.IsOwner())
                    {
                        float currentHp = this.m_character.GetHealth();
                        float maxHp = this.m_character.GetMaxHealth();
                        if (currentHp > 0f && currentHp < maxHp - 0.1f)
                        {
                            float healAmount = Mathf.Max(4f, maxHp * 0.05f);
                            this.m_character.Heal(healAmount, true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fired beside the player; deploys the utility totem at the aim cast target.
    /// </summary>
    public class PlainsTotemDeployProjectile : MonoBehaviour, IProjectile
    {
        /// <summary>
        /// Like the railgun, the totem is placed at once from the current aim and the carrier
        /// object is destroyed in the same call.
        /// </summary>
        public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
        {
            DeployTotemAtAim(owner, item);
            UnityEngine.Object.Destroy(base.gameObject);
        }

        /// <summary>
        /// Quality below 1 is treated as 1. With the defaults, quality 4 gives 15 + 3 × 15 = 60
        /// seconds.
        /// </summary>
        public static float GetTotemDurationForQuality(int itemQuality)
        {
            int quality = Mathf.Max(1, itemQuality);
            float baseDur = MagicStavesModule.PlainsTotemDuration != null ? MagicStavesModule.PlainsTotemDuration.Value : 15f;
            float extraDur = MagicStavesModule.PlainsTotemExtraDurationPerLevel != null ? MagicStavesModule.PlainsTotemExtraDurationPerLevel.Value : 15f;
            return baseDur + (quality - 1) * extraDur;
        }

        /// <summary>
        /// Builds the tooltip from the current configured duration, linger time and heal
        /// multiplier, and returns Russian text when that language is selected.
        /// </summary>
        public string GetTooltipString(int itemQuality)
        {
            float dur = PlainsTotemDeployProjectile.GetTotemDurationForQuality(itemQuality);
            float linger = MagicStavesModule.PlainsBuffLingerSeconds != null ? MagicStavesModule.PlainsBuffLingerSeconds.Value : 5f;
            float regenMult = MagicStavesModule.PlainsPurificationHealMultiplier != null ? MagicStavesModule.PlainsPurificationHealMultiplier.Value : 1.5f;

            if (MagicStavesModule.IsRussianLanguageSelected())
            {
                return $"\n<color=#ff4455>Поле Тотема ({dur:F0} сек., лимит: 1 тотем, бафф без таймера внутри и +{linger:F0} сек. при выходе):\n• Враги: -40% к скорости передвижения\n• Посох Очищения: исцеление x{regenMult:0.#}\n• Игроки и скелеты «Воскрешателя»: +10% к скорости, +50% к регенерации HP и эйтра, -30% ко всем расходам</color>";
            }

            return $"\n<color=#ff4455>Totem Aura ({dur:F0} s, max 1 totem, timerless inside & +{linger:F0}s after leaving):\n• Enemies: -40% movement speed\n• Staff of Purification: healing x{regenMult:0.#}\n• Players & Dead Raiser skeletons: +10% move speed, +50% HP & Eitr regen, -30% to all action costs</color>";
        }

        /// <summary>
        /// Placement defaults to 4.5 units ahead of the owner. A 20 unit aim ray against ground and
        /// building layers replaces that point only if the hit lies in front of the owner along the
        /// look direction (dot above 0.2), so a hit behind or beside the character falls back to
        /// the default.
        /// </summary>
        private static void DeployTotemAtAim(Character owner, ItemDrop.ItemData weapon)
        {
            if (owner == null)
            {
                return;
            }

            Vector3 aimOrigin = owner.GetEyePoint();
            Vector3 aimDir = owner.GetLookDir();
            if (owner == Player.m_localPlayer && GameCamera.instance != null)
            {
                aimOrigin = GameCamera.instance.transform.position;
                aimDir = GameCamera.instance.transform.forward;
            }

            int groundMask = LayerMask.GetMask(new string[] { "terrain", "Default", "static_solid", "piece" });
            Vector3 placePos = owner.transform.position + owner.transform.forward * 4.5f;

            RaycastHit aimHit;
            if (Physics.Raycast(aimOrigin, aimDir, out aimHit, 20f, groundMask, QueryTriggerInteraction.Ignore)
                && Vector3.Dot(aimHit.point - owner.transform.position, owner.GetLookDir()) > 0.2f)
            {
                placePos = aimHit.point;
            }

            // Snap down onto the ground
            RaycastHit groundHit;
            // Snaps down by casting from 3 units above, over 10 units, so the totem finds ground
            // up to 7 units below the chosen point. If nothing is hit, the point is kept
            // unchanged.
            if (Physics.Raycast(placePos + Vector3.up * 3f, Vector3.down, out groundHit, 10f, groundMask, QueryTriggerInteraction.Ignore))
            {
                placePos = groundHit.point;
            }

            // The totem turns horizontally to face away from the owner. When the owner is within
            // about 0.1 units, the rotation stays at identity.
            Quaternion rotation = Quaternion.identity;
            Vector3 toOwner = owner.transform.position - placePos;
            toOwner.y = 0f;
            if (toOwner.sqrMagnitude > 0.01f)
            {
                rotation = Quaternion.LookRotation(-toOwner.normalized, Vector3.up);
            }

            int quality = weapon != null ? Mathf.Max(1, weapon.m_quality) : 1;
            float duration = GetTotemDurationForQuality(quality);

            GameObject totemObj;
            if (MagicStavesModule.s_plainsTotemZonePrefab != null)
            {
                totemObj = UnityEngine.Object.Instantiate(MagicStavesModule.s_plainsTotemZonePrefab, placePos, rotation);
            }
            else
            {
                totemObj = new GameObject("PlainsBloodHarvestTotem_Deployed");
                totemObj.transform.position = placePos;
                totemObj.transform.rotation = rotation;
                totemObj.AddComponent<PlainsBloodHarvestTotemZone>();
            }

            // The zone is initialised with its owner and duration before it is registered with the
            // module. If the object has no zone component, neither step happens.
            PlainsBloodHarvestTotemZone zone = totemObj.GetComponent<PlainsBloodHarvestTotemZone>();
            if (zone != null)
            {
                zone.Init(owner, duration);
                MagicStavesModule.RegisterDeployedTotem(owner, zone);
            }

            // The skill rises on every deployment, even when no zone component was found.
            owner.RaiseSkill(Skills.SkillType.BloodMagic, 1.5f);
        }
    }
}
