/*
 * Makes the crystal fill breathe: one sine at 2.2 rad/s drives a slight vertical stretch and, when
 * Start cached a material, an emission gain. A slower wave bobs the height and the texture drifts.
 */
using UnityEngine;

namespace WeaponAttributesMod
{
    /// <summary>Subtle breathing glow on the crystal fill (instanced material).</summary>
    public class ModerCrystalPulseAnimator : MonoBehaviour
    {
        public Vector3 m_baseLocalPos = new Vector3(0f, 0.5f, 0f);
        public Color m_baseEmission = new Color(0.15f, 0.85f, 1f, 1f);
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
            float t = Time.time * 2.2f + m_phaseOffset;
            // Pulse maps the sine onto 0..1, so gain runs from 1.35 to 3.1; at the peak the
            // default colour becomes about (0.47, 2.64, 3.1).
            float pulse = Mathf.Sin(t) * 0.5f + 0.5f;

            float s = 1f + Mathf.Sin(t) * 0.025f;
            float y = Mathf.Sin(t * 0.8f) * 0.008f;
            transform.localPosition = new Vector3(m_baseLocalPos.x, m_baseLocalPos.y + y, m_baseLocalPos.z);
            transform.localScale = new Vector3(1f, s, 1f);

            if (m_instMat == null)
                return;

            float gain = Mathf.Lerp(1.35f, 3.1f, pulse);
            Color e = m_baseEmission * gain;
            // Emission is written only when the shader exposes _EmissionColor; the UV drift below
            // still applies.
            if (m_instMat.HasProperty("_EmissionColor"))
                m_instMat.SetColor("_EmissionColor", e);

            m_instMat.mainTextureOffset = new Vector2((Time.time * 0.04f) % 1f, (Time.time * 0.06f) % 1f);
        }
    }
}
