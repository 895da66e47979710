// Stand-in for the engine's Mesh: plain vertex data, sub-mesh index lists and bounds math.
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial struct BoneWeight1
    {
        public int boneIndex;
        public float weight;
    }

    public partial class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private Vector3[] m_normals = new Vector3[0];
        private Vector4[] m_tangents = new Vector4[0];
        private Vector2[] m_uv = new Vector2[0];
        private Vector2[] m_uv2 = new Vector2[0];
        private Color[] m_colors = new Color[0];
        private BoneWeight[] m_boneWeights = new BoneWeight[0];
        private Matrix4x4[] m_bindposes = new Matrix4x4[0];
        private List<int[]> m_subMeshes = new List<int[]> { new int[0] };

        public Mesh()
        {
        }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }
        /// <summary>
        /// Always true here. In Unity, a mesh imported without Read/Write enabled reports false and
        /// refuses CPU access to its data.
        /// </summary>
        public bool isReadable { get { return true; } }
        public int vertexCount { get { return m_vertices.Length; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set { m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        /// <summary>
        /// These setters keep arrays of any length. Unity rejects normals, tangents, uvs, colours
        /// or bone weights whose length differs from the vertex count and logs an error.
        /// </summary>
        public Vector3[] normals
        {
            get { return (Vector3[])m_normals.Clone(); }
            set { m_normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])m_tangents.Clone(); }
            set { m_tangents = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_uv.Clone(); }
            set { m_uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])m_uv2.Clone(); }
            set { m_uv2 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Color[] colors
        {
            get { return (Color[])m_colors.Clone(); }
            set { m_colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        }

        public Color32[] colors32
        {
            get
            {
                Color32[] result = new Color32[m_colors.Length];
                for (int i = 0; i < m_colors.Length; i++)
                {
                    result[i] = m_colors[i];
                }
                return result;
            }
            set
            {
                if (value == null)
                {
                    m_colors = new Color[0];
                    return;
                }
                m_colors = new Color[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    m_colors[i] = value[i];
                }
            }
        }

        public BoneWeight[] boneWeights
        {
            get { return (BoneWeight[])m_boneWeights.Clone(); }
            set { m_boneWeights = value != null ? (BoneWeight[])value.Clone() : new BoneWeight[0]; }
        }

        public Matrix4x4[] bindposes
        {
            get { return (Matrix4x4[])m_bindposes.Clone(); }
            set { m_bindposes = value != null ? (Matrix4x4[])value.Clone() : new Matrix4x4[0]; }
        }

        public int subMeshCount
        {
            get { return m_subMeshes.Count; }
            set
            {
                int n = Math.Max(0, value);
                while (m_subMeshes.Count < n)
                {
                    m_subMeshes.Add(new int[0]);
                }
                while (m_subMeshes.Count > n)
                {
                    m_subMeshes.RemoveAt(m_subMeshes.Count - 1);
                }
            }
        }

        // All sub-meshes' triangles in order; setting makes one sub-mesh.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] sm in m_subMeshes)
                {
                    all.AddRange(sm);
                }
                return all.ToArray();
            }
            // No index is checked against vertexCount here, whereas Unity rejects triangles that
            // point past the vertex array.
            set
            {
                m_subMeshes.Clear();
                m_subMeshes.Add(value != null ? (int[])value.Clone() : new int[0]);
                if (value != null && value.Length > 0)
                {
                    RecalculateBounds();
                }
            }
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_subMeshes.Count)
            {
                throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            }
            return (int[])m_subMeshes[submesh].Clone();
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (submesh < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(submesh));
            }
            // Unity logs an error for a submesh index at or past subMeshCount. This stub grows
            // subMeshCount to fit instead.
            if (submesh >= m_subMeshes.Count)
            {
                subMeshCount = submesh + 1;
            }
            int[] copy = triangles != null ? (int[])triangles.Clone() : new int[0];
            if (baseVertex != 0)
            {
                for (int i = 0; i < copy.Length; i++)
                {
                    copy[i] += baseVertex;
                }
            }
            m_subMeshes[submesh] = copy;
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public void GetBoneWeights(List<BoneWeight> boneWeights)
        {
            boneWeights.Clear();
            boneWeights.AddRange(m_boneWeights);
        }

        public NativeArray<byte> GetBonesPerVertex()
        {
            byte[] counts = new byte[m_boneWeights.Length];
            for (int i = 0; i < m_boneWeights.Length; i++)
            {
                BoneWeight w = m_boneWeights[i];
                byte n = 0;
                if (w.weight0 > 0f) n++;
                if (w.weight1 > 0f) n++;
                if (w.weight2 > 0f) n++;
                if (w.weight3 > 0f) n++;
                counts[i] = n;
            }
            return new NativeArray<byte>(counts, Allocator.Temp);
        }

        public NativeArray<BoneWeight1> GetAllBoneWeights()
        {
            List<BoneWeight1> all = new List<BoneWeight1>();
            foreach (BoneWeight w in m_boneWeights)
            {
                if (w.weight0 > 0f) all.Add(new BoneWeight1 { boneIndex = w.boneIndex0, weight = w.weight0 });
                if (w.weight1 > 0f) all.Add(new BoneWeight1 { boneIndex = w.boneIndex1, weight = w.weight1 });
                if (w.weight2 > 0f) all.Add(new BoneWeight1 { boneIndex = w.boneIndex2, weight = w.weight2 });
                if (w.weight3 > 0f) all.Add(new BoneWeight1 { boneIndex = w.boneIndex3, weight = w.weight3 });
            }
            return new NativeArray<BoneWeight1>(all.ToArray(), Allocator.Temp);
        }

        /// <summary>
        /// keepVertexLayout is ignored here; in Unity, passing false also resets the vertex
        /// attribute layout.
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            m_vertices = new Vector3[0];
            m_normals = new Vector3[0];
            m_tangents = new Vector4[0];
            m_uv = new Vector2[0];
            m_uv2 = new Vector2[0];
            m_colors = new Color[0];
            m_boneWeights = new BoneWeight[0];
            m_subMeshes = new List<int[]> { new int[0] };
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 min = m_vertices[0];
            Vector3 max = m_vertices[0];
            for (int i = 1; i < m_vertices.Length; i++)
            {
                min = Vector3.Min(min, m_vertices[i]);
                max = Vector3.Max(max, m_vertices[i]);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        // A tangent perpendicular to each normal, pointing along the UV's u direction where it can.
        public void RecalculateTangents()
        {
            // Unity derives tangents from the UVs and triangles, but this stub ignores both. Each
            // tangent is the world x axis projected onto the normal's plane, or z when x is nearly
            // parallel to the normal, with w always 1. A missing normal counts as up.
            Vector4[] t = new Vector4[m_vertices.Length];
            for (int i = 0; i < t.Length; i++)
            {
                Vector3 normal = i < m_normals.Length ? m_normals[i] : Vector3.up;
                Vector3 tangent = Vector3.ProjectOnPlane(Vector3.right, normal);
                if (tangent.sqrMagnitude < 1e-6f)
                {
                    tangent = Vector3.ProjectOnPlane(Vector3.forward, normal);
                }
                tangent.Normalize();
                t[i] = new Vector4(tangent.x, tangent.y, tangent.z, 1f);
            }
            m_tangents = t;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}
