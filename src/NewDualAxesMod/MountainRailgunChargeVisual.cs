/*
 * Drives a charge glow on a weapon crown. Each frame it works out a charge value from 0 to 1 and
 * maps it onto CrownLight's intensity, range and color, and onto a jittering eight-point line arc
 * under CrownAnchor. For the local player the value is the real attack draw percentage, and it is
 * only used while the held weapon passes MagicStavesModule.IsMountainRailgun. For any other player
 * it is estimated from that player's animator "recharge" flag. Start builds the arc hidden, and
 * Update shows it only while the charge is above 0.01.
 */
using UnityEngine;

namespace NewDualAxesMod
{
    public class MountainRailgunChargeVisual : MonoBehaviour
    {
        public Transform CrownAnchor;
        public Light CrownLight;

        private Player m_ownerPlayer;
        private Animator m_ownerAnimator;
        /// <summary>
        /// Estimated charge for owners other than the local player, moved by MoveTowards so it
        /// stays between 0 and 1.
        /// </summary>
        private float m_remoteVisualCharge;
        private LineRenderer m_arcRenderer;

        private void Start()
        {
            m_ownerPlayer = GetComponentInParent<Player>();
            // The owner may not be found yet at Start, so Update repeats this lookup until a
            // Player is found.
            m_ownerAnimator = m_ownerPlayer != null ? m_ownerPlayer.GetComponentInChildren<Animator>() : null;

            // 💡 ปรับสีก้อนแลบสายฟ้าให้มีบรรยากาศเป็นสีฟ้าขาว
            if (CrownAnchor != null) {
                GameObject arcObj = new GameObject("TuningProngElectricArc");
                arcObj.transform.SetParent(CrownAnchor, false);
                
                // A new material is built from the shared additive one, so the tint below changes
                // only this arc.
                Material arcMaterial = new Material(MagicStavesModule.GetAdditiveFxMaterial());
                Color electricCyan = new Color(0.55f, 0.9f, 1f, 0.95f);
                arcMaterial.color = electricCyan;
                // The color is set under both property names, and HasProperty limits each call to
                // a property the shader actually has.
                if (arcMaterial.HasProperty("_Color")) { arcMaterial.SetColor("_Color", electricCyan); }
                if (arcMaterial.HasProperty("_TintColor")) { arcMaterial.SetColor("_TintColor", electricCyan); }

                m_arcRenderer = arcObj.AddComponent<LineRenderer>();
                m_arcRenderer.useWorldSpace = false;
                // Eight points, which must match the 0–7 loop in Update.
                m_arcRenderer.positionCount = 8;
                m_arcRenderer.startWidth = 0.03f;
                m_arcRenderer.endWidth = 0.03f;
                m_arcRenderer.material = arcMaterial;
                m_arcRenderer.enabled = false;
            }
        }

        private void Update()
        {
            if (m_ownerPlayer == null)
            {
                m_ownerPlayer = GetComponentInParent<Player>();
                if (m_ownerPlayer != null)
                {
                    m_ownerAnimator = m_ownerPlayer.GetComponentInChildren<Animator>();
                }
            }

            if (m_ownerPlayer == null)
            {
                return;
            }

            float drawPercentage = 0f;
            if (m_ownerPlayer == Player.m_localPlayer)
            {
                ItemDrop.ItemData currentWeapon = m_ownerPlayer.GetCurrentWeapon();
                // Without the railgun the arc is hidden and the light keeps whatever values it
                // last had.
                if (!MagicStavesModule.IsMountainRailgun(currentWeapon))
                {
                    if (m_arcRenderer != null) { m_arcRenderer.enabled = false; }
                    return;
                }
                drawPercentage = m_ownerPlayer.GetAttackDrawPercentage();
            }
            else
            {
                if (m_ownerAnimator == null)
                {
                    m_ownerAnimator = m_ownerPlayer.GetComponentInChildren<Animator>();
                }

                bool isRecharging = m_ownerAnimator != null && m_ownerAnimator.GetBool("recharge");
                if (isRecharging)
                {
                    // Rises at 1/3.2 per second, so a full charge from 0 takes about 3.2 seconds
                    // of "recharge".
                    m_remoteVisualCharge = Mathf.MoveTowards(m_remoteVisualCharge, 1f, Time.deltaTime / 3.2f);
                }
                else
                {
                    // Falls at 6 per second, so a full glow drops to 0 in about 0.17 seconds once
                    // "recharge" clears.
                    m_remoteVisualCharge = Mathf.MoveTowards(m_remoteVisualCharge, 0f, Time.deltaTime * 6f);
                }
                drawPercentage = m_remoteVisualCharge;
            }

            // The small threshold keeps tiny leftover values from the remote decay from showing
            // the arc.
            if (drawPercentage > 0.01f)
            {
                if (CrownLight != null)
                {
                    // Example: a charge of 0.5 gives intensity 1.975 and range 3.4.
                    CrownLight.intensity = Mathf.Lerp(0.75f, 3.2f, drawPercentage);
                    CrownLight.range = Mathf.Lerp(2f, 4.8f, drawPercentage);
                    // 💡 เปลี่ยนแสงไฟเริ่มต้นเป็นสีฟ้าใสเมื่อไม่ใพลัง
                    CrownLight.color = drawPercentage >= 0.995f ? new Color(0.85f, 0.98f, 1f, 1f) : new Color(0.35f, 0.8f, 1f, 1f);
                }

                if (m_arcRenderer != null)
                {
                    m_arcRenderer.enabled = true;
                    // Example: a charge of 0.5 gives a width of 0.0365.
                    float width = Mathf.Lerp(0.018f, 0.055f, drawPercentage);
                    m_arcRenderer.startWidth = width;
                    m_arcRenderer.endWidth = width;

                    for (int i = 0; i < 8; i++)
                    {
                        float t = i / 7f;
                        float posX = Mathf.Lerp(-0.11f, 0.11f, t);
                        // The two end points stay on the axis from x -0.11 to 0.11. Inner points
                        // jitter vertically by up to ±0.045 × (0.5 + charge), which is ±0.0675 at
                        // full charge, and are re-randomised every frame so the arc flickers.
                        float posY = (i == 0 || i == 7) ? 0f : Random.Range(-0.045f, 0.045f) * (0.5f + drawPercentage);
                        float posZ = Random.Range(-0.03f, 0.03f);
                        m_arcRenderer.SetPosition(i, new Vector3(posX, posY, posZ));
                    }
                }
            }
            else
            {
                // Idle light values, slightly dimmer than the 0.75 minimum used while charging.
                if (CrownLight != null) { CrownLight.intensity = 0.65f; CrownLight.range = 2f; }
                if (m_arcRenderer != null) { m_arcRenderer.enabled = false; }
            }
        }
    }
}
