using UnityEngine;

namespace WeaponAttributesMod
{
    /// <summary>
    /// 0 = boiling brew surface (slow swirl, simmer bob, UV drift and glow pulse),
    /// 1 = bubbles (rise and pop cycle). Animates on the brew renderer (instanced material).
    /// </summary>
    public class SoulCauldronBrewAnimator : MonoBehaviour
    {
        /// <summary>
        /// Position is rebuilt from this every frame, so it must match the part's placement at the
        /// bowl's base. Values of m_mode outside 0–1 leave the transform and material untouched.
        /// </summary>
        public Vector3 m_basePos = new Vector3(0f, 0.81f, 0f);
        public int m_mode;

        /// <summary>Matches the SoulBrewSurface material's emission, which the pulse scales.</summary>
        public Color m_baseEmission = new Color(0.42f, 0.10f, 0.86f, 1f) * 0.88f;

        Material m_instMat;

        void Start()
        {
            MeshRenderer mr = GetComponent<MeshRenderer>();
            // Reading Renderer.material makes a per-object copy, so the pulse stays on this brew.
            if (mr != null && mr.material != null)
                m_instMat = mr.material;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            float t = Time.time;

            if (m_mode == 0)
            {
                // Swirls the opposite way to the ladle, slowly enough to read as liquid.
                transform.Rotate(0f, -10f * dt, 0f, Space.Self);
                float y = Mathf.Sin(t * 1.9f) * 0.005f + Mathf.Sin(t * 4.3f) * 0.002f;
                transform.localPosition = new Vector3(m_basePos.x, m_basePos.y + y, m_basePos.z);

                if (m_instMat == null)
                    return;

                // Wrapping at 1 keeps the offset small; the repeating texture shows no seam.
                m_instMat.mainTextureOffset = new Vector2((t * 0.05f) % 1f, (Mathf.Sin(t * 0.4f) * 0.1f) % 1f);
                // Emission breathes between 0.8× and 1.3× the surface's base glow.
                float gain = Mathf.Lerp(0.8f, 1.3f, Mathf.Sin(t * 1.6f) * 0.5f + 0.5f);
                if (m_instMat.HasProperty("_EmissionColor"))
                    m_instMat.SetColor("_EmissionColor", m_baseEmission * gain);
            }
            else if (m_mode == 1)
            {
                // One cycle of about 1.1 s: the bubbles rise 0.05, swell, then pop back to base.
                float cycle = (t * 0.9f) % 1f;
                float rise = cycle * 0.05f;
                // Zero at both ends and 1 midway, so bubbles are flat at spawn and pop, fullest
                // mid-rise.
                float swell = Mathf.Sin(cycle * Mathf.PI);
                float s = Mathf.Lerp(0.6f, 1.12f, swell);
                transform.localPosition = new Vector3(m_basePos.x, m_basePos.y + rise, m_basePos.z);
                transform.localScale = new Vector3(s, Mathf.Lerp(0.5f, 1.15f, swell), s);
                transform.Rotate(0f, 24f * dt, 0f, Space.Self);
            }
        }
    }
}
