/*
 * Drives one of three procedural motions on an acid fill each frame, chosen by m_mode, always
 * resetting local position from m_baseLocalPos so offsets never accumulate. Start caches the
 * renderer's material (reading MeshRenderer.material gives a per-object copy), and only mode 0
 * scrolls its texture. m_phaseOffset shifts modes 0 and 1 between copies, while mode 2 runs on raw
 * Time.time.
 */
using UnityEngine;

namespace WeaponAttributesMod
{
    /// <summary>
    /// 0 = refining vat (sway+spin), 1 = distiller (warp+swirl), 2 = rising acid bubbles.
    /// Animates on the filled-acid renderer (instanced material).
    /// </summary>
    public class BonemassAcidBubbler : MonoBehaviour
    {
        public int m_mode;
        public Vector3 m_baseLocalPos = new Vector3(0f, 0.885f, 0f);
        public float m_phaseOffset;

        Material m_instMat;

        void Start()
        {
            MeshRenderer mr = GetComponent<MeshRenderer>();
            if (mr != null && mr.material != null)
                m_instMat = mr.material;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            float t = Time.time + m_phaseOffset;

            if (m_mode == 0)
            {
                // Yaw accumulates through Rotate at 14 degrees per second, while the bob stays
                // within ±0.006 of the base height.
                transform.Rotate(0f, 14f * dt, 0f, Space.Self);
                float y = Mathf.Sin(t * 2.2f) * 0.006f;
                transform.localPosition = new Vector3(m_baseLocalPos.x, m_baseLocalPos.y + y, m_baseLocalPos.z);
                if (m_instMat != null)
                    m_instMat.mainTextureOffset = new Vector2((t * 0.09f) % 1f, (Mathf.Sin(t * 0.6f) * 0.12f) % 1f);
            }
            else if (m_mode == 1)
            {
                float pulse = Mathf.Sin(t * 3.6f);
                float secondary = Mathf.Cos(t * 2.3f);
                // The two waves combine so height scale spans 0.68 to 1.32, and width narrows to
                // 0.94 as height peaks.
                float sy = 1f + pulse * 0.24f + secondary * 0.08f;
                float sx = 1f - pulse * 0.06f;
                transform.localScale = new Vector3(sx, Mathf.Max(0.55f, sy), sx);
                // A phase offset above 1 makes this copy spin the other way.
                transform.Rotate(0f, (m_phaseOffset > 1f ? -12f : 12f) * dt, 0f, Space.Self);
                transform.localPosition = new Vector3(m_baseLocalPos.x, m_baseLocalPos.y + pulse * 0.01f, m_baseLocalPos.z);
            }
            else if (m_mode == 2)
            {
                // One rise lasts 1/0.75 ≈ 1.33 s: height climbs from 0 to 0.11 and vertical scale
                // goes 0.65 → 1.18 at mid-cycle → 0.65, then snaps back to the base.
                float cycle = (Time.time * 0.75f) % 1f;
                float yRise = cycle * 0.11f;
                float collapse = Mathf.Sin(cycle * Mathf.PI);
                float stretchY = Mathf.Lerp(0.65f, 1.18f, collapse);
                transform.localPosition = new Vector3(m_baseLocalPos.x, m_baseLocalPos.y + yRise, m_baseLocalPos.z);
                transform.localScale = new Vector3(1f, stretchY, 1f);
                transform.Rotate(0f, 38f * dt, 0f, Space.Self);
            }
        }
    }
}
