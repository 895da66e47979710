using System.Collections.Generic;
using UnityEngine;

namespace WeaponAttributesMod
{
    /// <summary>
    /// Self-stirring ladle of the Soul Extraction Cauldron. Sits on the shared LadleStirRoot group,
    /// circles it around the pot's vertical axis with a slight tilt and bob, and stirs faster for a
    /// few seconds after a crystal is dissolved nearby.
    /// </summary>
    public class SoulCauldronLadleAnimator : MonoBehaviour
    {
        /// <summary>
        /// Model-space pivot of the stir group. Position is rebuilt from it every frame, so it must
        /// match the group's placement under the model root.
        /// </summary>
        public Vector3 m_pivotPos = new Vector3(0f, 0.78f, 0f);
        public float m_stirSpeed = 42f;
        public float m_tiltAngle = 7f;

        // Live cauldrons only: Start is never run on the registered prefab, so it never joins.
        static readonly List<SoulCauldronLadleAnimator> s_active = new List<SoulCauldronLadleAnimator>();

        // A boost triples the stir speed and fades back to normal over BoostDuration seconds.
        const float BoostDuration = 4f;
        const float BoostSpeedMultiplier = 3f;
        // Crystals broken farther than this from every cauldron leave all ladles alone.
        const float BoostSearchRadius = 10f;

        float m_angle;
        float m_boostTimer;
        float m_phaseOffset;

        void Start()
        {
            // 6.28 is about one full sine period (2π), so neighbouring cauldrons do not bob in step.
            m_phaseOffset = Random.Range(0f, 6.28f);
            m_angle = m_phaseOffset * 57.3f;
            if (!s_active.Contains(this))
                s_active.Add(this);
        }

        void OnDestroy()
        {
            s_active.Remove(this);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            float t = Time.time + m_phaseOffset;

            // The boost weight runs from 1 right after a crystal breaks down to 0 when it ends.
            float boost = 0f;
            if (m_boostTimer > 0f)
            {
                m_boostTimer = Mathf.Max(0f, m_boostTimer - dt);
                boost = Mathf.SmoothStep(0f, 1f, m_boostTimer / BoostDuration);
            }

            float speed = m_stirSpeed * Mathf.Lerp(1f, BoostSpeedMultiplier, boost);
            // Wrapped at 360 so the angle stays small over long sessions.
            m_angle = (m_angle + speed * dt) % 360f;

            // The handle leans into the stir, a little more while boosted.
            float tilt = m_tiltAngle * (1f + boost * 0.6f) + Mathf.Sin(t * 1.7f) * 1.5f;
            transform.localRotation = Quaternion.Euler(tilt, m_angle, 0f);

            float bob = Mathf.Sin(t * 2.4f) * 0.008f * (1f + boost);
            transform.localPosition = new Vector3(m_pivotPos.x, m_pivotPos.y + bob, m_pivotPos.z);
        }

        /// <summary>
        /// Speeds up the ladle of the cauldron nearest to worldPos, if one stands within
        /// BoostSearchRadius. Called when a filled crystal is dissolved.
        /// </summary>
        public static void BoostNearestCauldronStir(Vector3 worldPos)
        {
            SoulCauldronLadleAnimator nearest = null;
            float bestSqr = BoostSearchRadius * BoostSearchRadius;
            for (int i = s_active.Count - 1; i >= 0; i--)
            {
                SoulCauldronLadleAnimator anim = s_active[i];
                // Destroyed cauldrons compare equal to null and are dropped here.
                if (anim == null)
                {
                    s_active.RemoveAt(i);
                    continue;
                }

                float sqr = (anim.transform.position - worldPos).sqrMagnitude;
                if (sqr <= bestSqr)
                {
                    bestSqr = sqr;
                    nearest = anim;
                }
            }

            if (nearest != null)
                nearest.m_boostTimer = BoostDuration;
        }
    }
}
