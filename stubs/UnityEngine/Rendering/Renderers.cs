// Stand-in for the engine's renderers, MeshFilter and Light: plain components holding their
// settings; nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Only Spot and Point are declared here; their values match the engine's, which also has
    /// Directional at 1.
    /// </summary>
    public enum LightType
    {
        Spot = 0,
        Point = 2
    }

    public enum LightShadows
    {
        None = 0
    }

    public partial class Renderer : Component
    {
        private Material[] m_sharedMaterials = new Material[0];
        private bool m_materialsInstanced;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
            set
            {
                if (m_sharedMaterials.Length == 0)
                {
                    m_sharedMaterials = new Material[1];
                }
                m_sharedMaterials[0] = value;
                m_materialsInstanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_sharedMaterials.Clone(); }
            set
            {
                m_sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                m_materialsInstanced = false;
            }
        }

        // As in the engine, reading material gives this renderer its own copies once.
        public Material material
        {
            get
            {
                InstanceMaterials();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                m_materialsInstanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                InstanceMaterials();
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                m_materialsInstanced = true;
            }
        }

        private void InstanceMaterials()
        {
            if (m_materialsInstanced)
            {
                return;
            }
            for (int i = 0; i < m_sharedMaterials.Length; i++)
            {
                Material src = m_sharedMaterials[i];
                if (src != null)
                {
                    Material copy = new Material(src);
                    copy.name = src.name + " (Instance)";
                    m_sharedMaterials[i] = copy;
                }
            }
            m_materialsInstanced = true;
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];

        // No skinning runs here: the baked mesh is the shared mesh in its bind pose.
        public void BakeMesh(Mesh mesh, bool useScale = false)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh));
            }
            mesh.Clear();
            Mesh src = sharedMesh;
            if (src == null)
            {
                return;
            }
            Vector3[] verts = src.vertices;
            Vector3[] norms = src.normals;
            if (useScale && transform != null)
            {
                Vector3 s = transform.lossyScale;
                for (int i = 0; i < verts.Length; i++)
                {
                    verts[i] = Vector3.Scale(verts[i], s);
                }
            }
            // Blend shape weights are not applied here, although the engine's bake applies them;
            // only positions, normals, the first UV set and the triangles are written.
            mesh.vertices = verts;
            mesh.normals = norms;
            mesh.uv = src.uv;
            mesh.subMeshCount = src.subMeshCount;
            for (int i = 0; i < src.subMeshCount; i++)
            {
                mesh.SetTriangles(src.GetTriangles(i), i, false);
            }
            mesh.RecalculateBounds();
        }
    }

    public partial class MeshFilter : Component
    {
        private Mesh m_mesh;
        private bool m_meshInstanced;

        public Mesh sharedMesh
        {
            get { return m_mesh; }
            set
            {
                m_mesh = value;
                m_meshInstanced = false;
            }
        }

        // As in the engine, reading mesh gives this filter its own copy once.
        public Mesh mesh
        {
            get
            {
                if (!m_meshInstanced && m_mesh != null)
                {
                    m_mesh = CopyMesh(m_mesh);
                    m_meshInstanced = true;
                }
                return m_mesh;
            }
            set
            {
                m_mesh = value;
                m_meshInstanced = true;
            }
        }

        /// <summary>
        /// Blend shapes and the UV sets past the second are not copied, while the engine's
        /// instanced mesh is a full copy of the source.
        /// </summary>
        private static Mesh CopyMesh(Mesh src)
        {
            Mesh copy = new Mesh();
            copy.name = src.name + " Instance";
            copy.indexFormat = src.indexFormat;
            copy.vertices = src.vertices;
            copy.normals = src.normals;
            copy.tangents = src.tangents;
            copy.uv = src.uv;
            copy.uv2 = src.uv2;
            copy.colors = src.colors;
            copy.boneWeights = src.boneWeights;
            copy.bindposes = src.bindposes;
            copy.subMeshCount = src.subMeshCount;
            for (int i = 0; i < src.subMeshCount; i++)
            {
                copy.SetTriangles(src.GetTriangles(i), i, false);
            }
            copy.bounds = src.bounds;
            return copy;
        }
    }

    public partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; } = LightShadows.None;
    }

    public partial class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[2];

        public int positionCount
        {
            get { return m_positions.Length; }
            set
            {
                Vector3[] next = new Vector3[Math.Max(0, value)];
                Array.Copy(m_positions, next, Math.Min(m_positions.Length, next.Length));
                m_positions = next;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_positions.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            m_positions[index] = position;
        }

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0f, 1f));
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
    }

    public partial class TrailRenderer : Renderer
    {

        /// <summary>
        /// This does nothing, since no trail points are kept here, whereas the engine's Clear
        /// removes every point of the trail.
        /// </summary>
        public void Clear()
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum CullMode
    {
        Off = 0
    }

    public enum GraphicsDeviceType
    {
        OpenGL2 = 0,
        Null = 4
    }
}
