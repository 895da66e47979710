using UnityEngine;

namespace NewDualAxesMod
{
    /// <summary>
    /// Sits on the attach_skin root of each dual axe. When the item is equipped, the game copies
    /// that root onto the holder and hands its skinned renderer the holder's bones. The axes baked
    /// at registration were sized against the donor's bones, so here they are rebuilt against the
    /// live hand bones: each axe is then TargetWorldLength long in world metres on that skeleton,
    /// with this client's grip fine-tuning applied. The Swamp pair also gets its green light,
    /// which follows the right axe.
    /// </summary>
    public class DualAxeSkinScaler : MonoBehaviour
    {
        public string PrefabName;
        public float TargetWorldLength = 0.76f;
        public Mesh RightMesh;
        public Mesh LeftMesh;
        public Material RightMat;
        public Material LeftMat;
        public bool AddPoisonGlow;

        private SkinnedMeshRenderer m_bodySmr;
        /// <summary>
        /// The right hand bone the axes were last built against. A different bone (the renderer
        /// was handed another skeleton) triggers a rebuild.
        /// </summary>
        private Transform m_builtRightBone;
        private int m_rightIdx = -1;
        private bool m_built;
        /// <summary>
        /// Only meshes built here are destroyed; the registration mesh is shared by every copy.
        /// </summary>
        private Mesh m_builtMesh;
        private Transform m_glow;
        private Quaternion m_glowRotInBone = Quaternion.identity;
        private Vector3 m_glowGripInBone = Vector3.zero;

        /// <summary>
        /// The runtime state belongs to this copy alone. A copy of an already fitted root starts
        /// unfitted, so it never destroys the mesh the original built.
        /// </summary>
        private void Awake()
        {
            m_bodySmr = null;
            m_builtRightBone = null;
            m_rightIdx = -1;
            m_built = false;
            m_builtMesh = null;
            m_glow = null;
        }

        private void Start()
        {
            RefitToLiveBones();
        }

        private void LateUpdate()
        {
            if (!m_built || CurrentRightBone() != m_builtRightBone)
            {
                RefitToLiveBones();
            }
            UpdateGlowPosition();
        }

        private void OnDestroy()
        {
            if (m_builtMesh != null)
            {
                UnityEngine.Object.Destroy(m_builtMesh);
                m_builtMesh = null;
            }
        }

        /// <summary>
        /// The body renderer is the one the registration rebuilt: the first enabled renderer with a
        /// mesh. Disabled ones are the donor's hidden glow and second-axe meshes.
        /// </summary>
        private SkinnedMeshRenderer FindBodyRenderer()
        {
            SkinnedMeshRenderer[] smrs = GetComponentsInChildren<SkinnedMeshRenderer>(true);
            for (int i = 0; i < smrs.Length; i++)
            {
                if (smrs[i] != null && smrs[i].enabled && smrs[i].sharedMesh != null) return smrs[i];
            }
            return null;
        }

        /// <summary>
        /// Uses the cached donor index when it is in range for this renderer, otherwise the same
        /// weight- and name-based choice BuildDualSkinnedMesh falls back on.
        /// </summary>
        private int GetRightBoneIndex(Transform[] bones, Mesh mesh)
        {
            int rightIdx = NewDualAxesPlugin.s_cachedRightBoneIdx;
            int leftIdx = NewDualAxesPlugin.s_cachedLeftBoneIdx;
            if (rightIdx < 0 || leftIdx < 0 || rightIdx >= bones.Length || leftIdx >= bones.Length)
            {
                NewDualAxesPlugin.SelectWeaponBoneIndices(bones, mesh.bindposes, NewDualAxesPlugin.ExtractBoneWeightsReliable(mesh), out rightIdx, out leftIdx);
            }
            return rightIdx;
        }

        private Transform CurrentRightBone()
        {
            if (m_bodySmr == null || m_bodySmr.sharedMesh == null) return null;
            Transform[] bones = m_bodySmr.bones;
            if (bones == null || bones.Length == 0) return null;
            return (m_rightIdx >= 0 && m_rightIdx < bones.Length) ? bones[m_rightIdx] : null;
        }

        private void RefitToLiveBones()
        {
            if (RightMesh == null || LeftMesh == null) return;

            m_bodySmr = FindBodyRenderer();
            if (m_bodySmr == null) return;

            Transform[] bones = m_bodySmr.bones;
            // Without bones there is nothing to fit to yet; LateUpdate tries again.
            if (bones == null || bones.Length == 0) return;

            Mesh before = m_bodySmr.sharedMesh;
            NewDualAxesPlugin.BuildDualSkinnedMesh(m_bodySmr, RightMesh, RightMat, LeftMesh, LeftMat, TargetWorldLength, string.IsNullOrEmpty(PrefabName) ? name : PrefabName);
            if (m_bodySmr.sharedMesh != before)
            {
                if (m_builtMesh != null && m_builtMesh == before) UnityEngine.Object.Destroy(m_builtMesh);
                m_builtMesh = m_bodySmr.sharedMesh;
            }

            int rightIdx = GetRightBoneIndex(bones, m_bodySmr.sharedMesh);
            m_rightIdx = rightIdx;
            m_built = true;
            m_builtRightBone = (rightIdx >= 0 && rightIdx < bones.Length) ? bones[rightIdx] : null;

            if (AddPoisonGlow && m_builtRightBone != null)
            {
                // The light sits where the right axe is held, in the same hand frame the mesh
                // was built with.
                if (NewDualAxesPlugin.s_cachedVanillaPoseValid)
                {
                    m_glowRotInBone = NewDualAxesPlugin.s_cachedRightRotInBone;
                    m_glowGripInBone = NewDualAxesPlugin.s_cachedRightGripInBone;
                }
                else
                {
                    NewDualAxesPlugin.ComputeSkeletonHandGripFallback(m_builtRightBone, NewDualAxesPlugin.GetBoneWorldScale(bones, rightIdx), true, out m_glowRotInBone, out m_glowGripInBone);
                }

                NewDualAxesPlugin.AttachSubtleSwampGlow(transform, 1f);
                m_glow = transform.Find("SwampGuckGlow");
                UpdateGlowPosition();
            }
        }

        /// <summary>
        /// The light is a child of this root, not of the hand bone, so it leaves with the axes when
        /// they are unequipped. It is moved onto the right axe every frame: 0.30 m up the handle
        /// from the grip and 0.06 m towards the blade, as on the static attach meshes.
        /// </summary>
        private void UpdateGlowPosition()
        {
            if (m_glow == null || m_builtRightBone == null) return;
            Quaternion axeRot = m_builtRightBone.rotation * m_glowRotInBone;
            Vector3 grip = m_builtRightBone.position + m_builtRightBone.rotation * m_glowGripInBone;
            m_glow.position = grip + axeRot * new Vector3(0f, 0.30f, 0.06f);
        }
    }
}
