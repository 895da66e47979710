// Stand-in for the engine's Shader: a named asset; Find hands out one shared instance per name.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_byName = new Dictionary<string, Shader>();

        // Properties that the common built-in shaders declare.
        internal static readonly HashSet<string> CommonProperties = new HashSet<string>
        {
            "_Color", "_MainTex", "_TintColor", "_EmissionColor", "_EmissionMap", "_EmissiveColor",
            "_Metallic", "_Glossiness", "_GlossMapScale", "_MetallicGlossMap", "_BumpMap", "_BumpScale",
            "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite", "_Cull", "_Cutoff", "_ColorMode",
            "_SoftParticlesEnabled", "_UseGlossMap", "_OcclusionMap", "_OcclusionStrength"
        };

        public Shader()
        {
        }

        public Shader(string shaderName)
        {
            name = shaderName;
        }

        public int renderQueue { get; set; } = 2000;

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Shader shader;
            // Any non-empty name yields a shader here, created on first request, whereas Unity
            // returns null for a shader it cannot find.
            if (!s_byName.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                s_byName[name] = shader;
            }
            return shader;
        }
    }
}
