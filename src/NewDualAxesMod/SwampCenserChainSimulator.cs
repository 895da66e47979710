using UnityEngine;

namespace NewDualAxesMod
{
    /// <summary>
    /// Swings the Swamp censer's chain links, lantern and skull tail as damped pendulums. Each node
    /// hangs from its parent (the previous link, or the staff body) and at rest its local
    /// rotation is identity, so RestDownDirLocal, the raw-mesh down after the bake rotation, is the
    /// hang direction in every parent's space. Each node's world hang direction is pulled towards
    /// gravity less the pivot's acceleration, so walking, turning and swinging the staff set the
    /// chain moving, and it settles back to hanging straight down.
    /// </summary>
    public class SwampCenserChainSimulator : MonoBehaviour
    {
        public Vector3 RestDownDirLocal = Vector3.down;
        public Transform[] UpperChainNodes;
        public Transform[] TailChainNodes;

        /// <summary>
        /// Spring towards the effective gravity and damping of the swing. The tail is lighter and
        /// looser than the lantern chain.
        /// </summary>
        private const float UpperStiffness = 38f;
        private const float UpperDamping = 5.5f;
        private const float TailStiffness = 26f;
        private const float TailDamping = 4.2f;
        /// <summary>
        /// Largest angle a node may turn away from its parent's rest direction, in degrees.
        /// </summary>
        private const float MaxSwingDegrees = 65f;
        /// <summary>
        /// A pivot jump larger than this in one frame (a teleport or the first equip frame) resets
        /// the swing instead of flinging the chain.
        /// </summary>
        private const float TeleportDistance = 2f;

        private ChainState m_upper;
        private ChainState m_tail;

        private class ChainState
        {
            public Vector3[] HangDir;
            public Vector3[] HangVel;
            public Vector3[] LastPivot;
            public Vector3[] LastPivotVel;
            public bool Initialized;
        }

        /// <summary>
        /// A copy of a swinging staff keeps none of the original's swing state.
        /// </summary>
        private void Awake()
        {
            m_upper = null;
            m_tail = null;
        }

        private void OnEnable()
        {
            // Re-enabling (item put away and drawn again) starts from rest.
            if (m_upper != null) m_upper.Initialized = false;
            if (m_tail != null) m_tail.Initialized = false;
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            // Long frames are clamped to 0.05 s, so a hitch cannot overshoot the spring.
            dt = Mathf.Min(dt, 0.05f);

            Vector3 restDown = RestDownDirLocal.sqrMagnitude > 1e-6f ? RestDownDirLocal.normalized : Vector3.down;
            m_upper = StepChain(UpperChainNodes, m_upper, restDown, UpperStiffness, UpperDamping, dt);
            m_tail = StepChain(TailChainNodes, m_tail, restDown, TailStiffness, TailDamping, dt);
        }

        private static ChainState StepChain(Transform[] nodes, ChainState state, Vector3 restDown, float stiffness, float damping, float dt)
        {
            if (nodes == null || nodes.Length == 0) return state;

            if (state == null || state.HangDir == null || state.HangDir.Length != nodes.Length)
            {
                state = new ChainState();
                state.HangDir = new Vector3[nodes.Length];
                state.HangVel = new Vector3[nodes.Length];
                state.LastPivot = new Vector3[nodes.Length];
                state.LastPivotVel = new Vector3[nodes.Length];
            }

            // The rest frame looks along the rest direction with a fixed perpendicular as up. The
            // swung frame keeps that up as far as possible, so a node swings without twisting.
            Vector3 restUp = (Mathf.Abs(restDown.x) < 0.8f) ? Vector3.Cross(restDown, Vector3.right) : Vector3.Cross(restDown, Vector3.up);
            restUp = restUp.normalized;
            Quaternion invRestFrame = Quaternion.Inverse(Quaternion.LookRotation(restDown, restUp));
            float cosMaxSwing = Mathf.Cos(MaxSwingDegrees * Mathf.PI / 180f);
            float sinMaxSwing = Mathf.Sin(MaxSwingDegrees * Mathf.PI / 180f);

            // Nodes are walked from the top down, so each one reads its parent's rotation after
            // the parent was set this frame.
            for (int i = 0; i < nodes.Length; i++)
            {
                Transform node = nodes[i];
                if (node == null) continue;
                Transform parent = node.parent;
                if (parent == null) continue;

                Vector3 pivot = node.position;
                Quaternion parentRot = parent.rotation;
                Vector3 parentRestWorld = (parentRot * restDown).normalized;

                bool reset = !state.Initialized || (pivot - state.LastPivot[i]).sqrMagnitude > TeleportDistance * TeleportDistance;
                if (reset)
                {
                    state.HangDir[i] = parentRestWorld;
                    state.HangVel[i] = Vector3.zero;
                    state.LastPivot[i] = pivot;
                    state.LastPivotVel[i] = Vector3.zero;
                }

                Vector3 pivotVel = (pivot - state.LastPivot[i]) / dt;
                Vector3 pivotAccel = reset ? Vector3.zero : (pivotVel - state.LastPivotVel[i]) / dt;
                state.LastPivot[i] = pivot;
                state.LastPivotVel[i] = pivotVel;

                // In the pivot's frame the chain feels gravity minus the pivot's acceleration. The
                // acceleration is capped at 40 m/s² so a sudden snap swings the chain without
                // flipping it.
                float accelMag = pivotAccel.magnitude;
                if (accelMag > 40f) pivotAccel = pivotAccel * (40f / accelMag);
                Vector3 effective = Vector3.down * 9.81f - pivotAccel;
                Vector3 target = effective.sqrMagnitude > 1e-6f ? effective.normalized : parentRestWorld;

                Vector3 dir = state.HangDir[i];
                Vector3 accel = (target - dir) * stiffness - state.HangVel[i] * damping;
                state.HangVel[i] += accel * dt;
                dir = (dir + state.HangVel[i] * dt).normalized;

                // The swing is held within MaxSwingDegrees of the parent's rest direction, and the
                // swing speed halves when it hits that limit.
                float cosSwing = Vector3.Dot(parentRestWorld, dir);
                if (cosSwing < cosMaxSwing)
                {
                    Vector3 across = dir - parentRestWorld * cosSwing;
                    if (across.sqrMagnitude > 1e-8f)
                    {
                        dir = (parentRestWorld * cosMaxSwing + across.normalized * sinMaxSwing).normalized;
                    }
                    else
                    {
                        dir = parentRestWorld;
                    }
                    state.HangVel[i] *= 0.5f;
                }
                state.HangDir[i] = dir;

                Vector3 dirInParent = (Quaternion.Inverse(parentRot) * dir).normalized;
                Vector3 swungUp = restUp - dirInParent * Vector3.Dot(restUp, dirInParent);
                if (swungUp.sqrMagnitude < 1e-8f) swungUp = restUp;
                node.localRotation = Quaternion.LookRotation(dirInParent, swungUp.normalized) * invRestFrame;
            }

            state.Initialized = true;
            return state;
        }
    }
}
