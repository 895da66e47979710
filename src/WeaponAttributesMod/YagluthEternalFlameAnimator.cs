/*
 * Animates one layer of a procedural flame. Mode 3 is a looping ember that rises, stretches and
 * yaws. Other modes get a wobbling tilt, and modes 0 to 2 also deform a per-object mesh copy each
 * frame. Every mode except 3 scrolls the material texture and pulses emission. Start also zeroes
 * gloss and metallic on the instanced material when the shader has them.
 */
using UnityEngine;

namespace WeaponAttributesMod
{
    /// <summary>
    /// Animates fire layers from procedural meshes (silhouette wobble + tilt), slow spin,
    /// and emissive / UV pulsing. Layer mode: 0 = base, 1 = mid, 2 = tips, 3 = ember plume (vertical sine).
    /// </summary>
    public class YagluthEternalFlameAnimator : MonoBehaviour
    {
        public int m_layerMode;
        public Vector3 m_baseLocalPos = new Vector3(0f, 0.46f, 0f);
        public float m_rotSpeedY = 25f;
        public float m_phaseOffset;
        public Color m_baseEmission = new Color(0.85f, 0.2f, 0.65f, 1f);

        Material m_instMat;
        Mesh m_instMesh;
        Vector3[] m_baseVerts;
        Vector3[] m_workVerts;
        float m_accumYaw;

        void Start()
        {
            MeshRenderer mr = GetComponent<MeshRenderer>();
            if (mr != null && mr.material != null)
            {
                m_instMat = mr.material;
                if (m_instMat.HasProperty("_Glossiness"))
                    m_instMat.SetFloat("_Glossiness", 0f);
                if (m_instMat.HasProperty("_Metallic"))
                    m_instMat.SetFloat("_Metallic", 0f);
            }

            // Only layers 0 to 2 copy the mesh. Reading MeshFilter.mesh gives a per-object
            // instance, so deforming it leaves other flames untouched, and m_baseVerts keeps the
            // undeformed shape.
            if (m_layerMode >= 0 && m_layerMode <= 2)
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf != null && mf.mesh != null)
                {
                    m_instMesh = mf.mesh;
                    m_baseVerts = m_instMesh.vertices;
                    m_workVerts = new Vector3[m_baseVerts.Length];
                }
            }
        }

        void Update()
        {
            float dt = Time.deltaTime;
            float t = Time.time * 4.2f + m_phaseOffset;

            if (m_layerMode == 3)
            {
                // One ember cycle lasts about 1.18 s: it climbs 0.16 and its vertical scale goes
                // 0.7 → 1.25 at mid-cycle → 0.7 before snapping back.
                float cycle = (Time.time * 0.85f) % 1f;
                float yRise = cycle * 0.16f;
                float collapse = Mathf.Sin(cycle * Mathf.PI);
                float stretchY = Mathf.Lerp(0.7f, 1.25f, collapse);
                // Wrapping at 360 keeps the accumulated yaw bounded.
                m_accumYaw = (m_accumYaw + m_rotSpeedY * dt) % 360f;
                transform.localPosition = new Vector3(m_baseLocalPos.x, m_baseLocalPos.y + yRise, m_baseLocalPos.z);
                transform.localRotation = Quaternion.Euler(0f, m_accumYaw, 0f);
                transform.localScale = new Vector3(1f, stretchY, 1f);
                return;
            }

            m_accumYaw = (m_accumYaw + m_rotSpeedY * dt) % 360f;
            float tiltX = Mathf.Sin(t * 1.15f) * 3.5f;
            float tiltZ = Mathf.Cos(t * 0.92f) * 3.5f;
            // Assigning localRotation outright, rather than calling Rotate, keeps the ±3.5 degree
            // tilt from building up on top of the yaw.
            transform.localRotation = Quaternion.Euler(tiltX, m_accumYaw, tiltZ);

            if (m_instMesh != null && m_baseVerts != null)
            {
                int n = m_baseVerts.Length;
                const float topY = 0.56f;

                for (int i = 0; i < n; i++)
                {
                    Vector3 v = m_baseVerts[i];
                    // Sway weight grows with height squared: a vertex at y=0 stays put, one at
                    // y=0.28 moves at most ±0.0055 sideways, and one at or above 0.56 moves up to
                    // ±0.022.
                    float h = Mathf.Clamp01(v.y / topY);
                    float w = h * h;

                    float flutter = v.y * 15f - t * 2.2f + (v.x - v.z) * 9f;
                    float wx = Mathf.Sin(flutter) * 0.022f * w;
                    float wz = Mathf.Cos(flutter * 0.88f + 1.3f) * 0.022f * w;
                    float wy = Mathf.Sin(t * 1.7f + (v.x + v.z) * 12f) * 0.028f * h;

                    // Each frame starts from the base vertices, so displacements never build up.
                    m_workVerts[i] = new Vector3(v.x + wx, v.y + wy, v.z + wz);
                }

                m_instMesh.vertices = m_workVerts;
            }

            if (m_instMat != null)
            {
                float scrollX = (Time.time * (m_layerMode == 1 ? -0.16f : 0.18f)) % 1f;
                // Vertical scroll runs downward at 0.48, 0.58 or 0.68 per second for layers 0, 1
                // and 2, and layer 1 also scrolls sideways in reverse.
                float scrollY = (-Time.time * (0.48f + m_layerMode * 0.1f)) % 1f;
                m_instMat.mainTextureOffset = new Vector2(scrollX, scrollY);

                // The cosine inside the sine makes the pulse irregular, and gain spans 1.45 to
                // 2.75 times the base emission.
                float pulse = 0.5f + 0.5f * Mathf.Sin(t * 2.1f + Mathf.Cos(t * 3.3f));
                float gain = Mathf.Lerp(1.45f, 2.75f, pulse);
                Color e = m_baseEmission * gain;
                if (m_instMat.HasProperty("_EmissionColor"))
                    m_instMat.SetColor("_EmissionColor", e);
            }
        }
    }
}
