/*
 * Flickers m_light each frame when it is assigned. Three sines weighted 0.5, 0.35 and 0.15 sum to
 * within ±1 and map onto an intensity of 1.35 to 2.35, while a separate 3.2 rad/s wave blends the
 * colour between purple and pink.
 */
using UnityEngine;

namespace WeaponAttributesMod
{
    /// <summary>
    /// Warmer, more stable baseline licks (less lantern bobbing) while staying alive.
    /// </summary>
    public class YagluthFireLightFlicker : MonoBehaviour
    {
        public Light m_light;

        void Update()
        {
            if (m_light == null)
                return;

            float t = Time.time * 6.5f;
            float flicker = Mathf.Sin(t) * 0.5f
                + Mathf.Cos(t * 1.73f) * 0.35f
                + Mathf.Sin(t * 2.91f) * 0.15f;

            m_light.intensity = Mathf.Lerp(1.35f, 2.35f, flicker * 0.5f + 0.5f);
            m_light.color = Color.Lerp(
                new Color(0.76f, 0.14f, 0.88f, 1f),
                new Color(1f, 0.32f, 0.52f, 1f),
                Mathf.Sin(Time.time * 3.2f) * 0.5f + 0.5f);
        }
    }
}
