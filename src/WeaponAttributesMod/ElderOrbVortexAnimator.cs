using UnityEngine;

namespace WeaponAttributesMod
{
    /// <summary>3D fireball vortex: spins relative to the prefab, breathes in scale, and optionally scrolls UVs so swirling bands animate along the shell.</summary>
    public class ElderOrbVortexAnimator : MonoBehaviour
    {
        public Vector3 m_rotSpeed = new Vector3(30f, 60f, 20f);
        public float m_pulseScale = 0.05f;
        public float m_pulseSpeed = 3f;
        /// <summary>UV pan speed (shader samples <see cref="Material.mainTextureOffset"/>).</summary>
        public Vector2 m_uvSpeed = new Vector2(0.15f, 0.1f);
        /// <summary>Enables UV scrolling on the instanced material.</summary>
        public bool m_scrollUV;

        Material m_instMat;
        float m_phaseOffset;

        void Start()
        {
            // 6.28 is about one full sine period (2π), so each orb starts its pulse and UV scroll
            // at a random point and copies don't breathe in step.
            m_phaseOffset = Random.Range(0f, 6.28f);
            if (!m_scrollUV)
                return;

            MeshRenderer mr = GetComponent<MeshRenderer>();
            // Reading Renderer.material makes a per-object copy, so the UV scroll moves only this
            // orb.
            if (mr != null && mr.material != null)
                m_instMat = mr.material;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            float t = Time.time + m_phaseOffset;

            transform.Rotate(m_rotSpeed * dt, Space.Self);

            float s = 1f + Mathf.Sin(t * m_pulseSpeed) * m_pulseScale;
            // Scale is overwritten every frame, so prefab scale on this transform is lost. With
            // 0.05 it swings 0.95–1.05.
            transform.localScale = new Vector3(s, s, s);

            if (!m_scrollUV || m_instMat == null)
                return;

            // Wrapping at 1 keeps offsets small so float precision holds over long sessions. A
            // repeating texture shows no seam at the wrap.
            Vector2 off = new Vector2((t * m_uvSpeed.x) % 1f, (t * m_uvSpeed.y) % 1f);
            m_instMat.mainTextureOffset = off;
        }
    }
}
