// Stand-in for the engine's Material: a shader reference and a plain bag of named properties.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Material : Object
    {
        private Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        private Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private Dictionary<string, int> m_ints = new Dictionary<string, int>();
        private Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
        private Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector2> m_textureOffsets = new Dictionary<string, Vector2>();
        private Dictionary<string, Vector2> m_textureScales = new Dictionary<string, Vector2>();
        private HashSet<string> m_keywords = new HashSet<string>();
        private Dictionary<string, string> m_tags = new Dictionary<string, string>();
        private int m_renderQueue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            if (source != null)
            {
                name = source.name;
                CopyPropertiesFromMaterial(source);
                shader = source.shader;
                m_renderQueue = source.m_renderQueue;
            }
        }

        public Shader shader { get; set; }

        public int renderQueue
        {
            get { return m_renderQueue >= 0 ? m_renderQueue : (shader != null ? shader.renderQueue : 2000); }
            set { m_renderQueue = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        /// <summary>
        /// Unity answers from the properties the shader declares. This stub says true for any name
        /// set on this material or listed in Shader.CommonProperties, whatever the shader.
        /// </summary>
        public bool HasProperty(string name)
        {
            if (name == null)
            {
                return false;
            }
            return m_colors.ContainsKey(name) || m_floats.ContainsKey(name) || m_ints.ContainsKey(name)
                || m_vectors.ContainsKey(name) || m_textures.ContainsKey(name) || Shader.CommonProperties.Contains(name);
        }

        public void SetColor(string name, Color value) { m_colors[name] = value; }

        public Color GetColor(string name)
        {
            Color c;
            if (m_colors.TryGetValue(name, out c))
            {
                return c;
            }
            Vector4 v;
            if (m_vectors.TryGetValue(name, out v))
            {
                return v;
            }
            return name == "_Color" || name == "_TintColor" ? Color.white : Color.clear;
        }

        public void SetFloat(string name, float value) { m_floats[name] = value; }

        public void SetInt(string name, int value) { m_ints[name] = value; m_floats[name] = value; }

        public void SetTexture(string name, Texture value) { m_textures[name] = value; }

        public Texture GetTexture(string name)
        {
            Texture t;
            return m_textures.TryGetValue(name, out t) ? t : null;
        }

        public void SetTextureOffset(string name, Vector2 value) { m_textureOffsets[name] = value; }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 v;
            return m_textureOffsets.TryGetValue(name, out v) ? v : Vector2.zero;
        }

        /// <summary>
        /// Keywords are only stored here; unlike Unity, they select no shader variant.
        /// </summary>
        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null)
            {
                return;
            }
            m_colors = new Dictionary<string, Color>(mat.m_colors);
            m_floats = new Dictionary<string, float>(mat.m_floats);
            m_ints = new Dictionary<string, int>(mat.m_ints);
            m_vectors = new Dictionary<string, Vector4>(mat.m_vectors);
            m_textures = new Dictionary<string, Texture>(mat.m_textures);
            m_textureOffsets = new Dictionary<string, Vector2>(mat.m_textureOffsets);
            m_textureScales = new Dictionary<string, Vector2>(mat.m_textureScales);
            m_keywords = new HashSet<string>(mat.m_keywords);
            m_tags = new Dictionary<string, string>(mat.m_tags);
        }
    }
}
