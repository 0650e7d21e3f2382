// Stand-in for Unity's Material (UnityEngine): holds a shader and its property values (colours, floats, vectors, textures with scale/offset), keywords and render queue.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        Shader m_Shader;
        Dictionary<string, object> m_Props = new Dictionary<string, object>();
        Dictionary<string, Vector4> m_TexST = new Dictionary<string, Vector4>();
        HashSet<string> m_Keywords = new HashSet<string>();
        Dictionary<string, string> m_Tags = new Dictionary<string, string>();
        int m_RenderQueue = -1;

        // the properties that Unity's standard shaders declare, with their defaults
        static readonly Dictionary<string, object> s_Defaults = new Dictionary<string, object>
        {
            { "_Color", Color.white }, { "_MainTex", null }, { "_Cutoff", 0.5f }, { "_Glossiness", 0.5f }, { "_GlossMapScale", 1f },
            { "_SmoothnessTextureChannel", 0f }, { "_Metallic", 0f }, { "_MetallicGlossMap", null }, { "_SpecularHighlights", 1f },
            { "_GlossyReflections", 1f }, { "_BumpScale", 1f }, { "_BumpMap", null }, { "_Parallax", 0.02f }, { "_ParallaxMap", null },
            { "_OcclusionStrength", 1f }, { "_OcclusionMap", null }, { "_EmissionColor", Color.black }, { "_EmissionMap", null },
            { "_DetailMask", null }, { "_DetailAlbedoMap", null }, { "_DetailNormalMapScale", 1f }, { "_DetailNormalMap", null },
            { "_UVSec", 0f }, { "_Mode", 0f }, { "_SrcBlend", 1f }, { "_DstBlend", 0f }, { "_ZWrite", 1f }, { "_SpecColor", new Color(0.2f, 0.2f, 0.2f, 1f) },
            { "_SpecGlossMap", null }
        };

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = shader != null ? shader.name : "";
        }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            m_Shader = source.m_Shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); set => m_RenderQueue = value; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }

        static string N(int id) => Shader.IDToName(id);

        public bool HasProperty(string name) => name != null && (m_Props.ContainsKey(name) || s_Defaults.ContainsKey(name));

        object Get(string name) => m_Props.TryGetValue(name, out var v) ? v : (s_Defaults.TryGetValue(name, out var d) ? d : null);

        public void SetColor(string name, Color value) => m_Props[name] = value;
        public Color GetColor(string name)
        {
            switch (Get(name)) { case Color c: return c; case Vector4 v: return v; case float f: return new Color(f, f, f, f); default: return Color.clear; }
        }
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public float GetFloat(string name)
        {
            switch (Get(name)) { case float f: return f; case Color c: return c.r; case Vector4 v: return v.x; default: return 0f; }
        }
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public Texture GetTexture(string name) => Get(name) as Texture;
        public Texture GetTexture(int nameID) => GetTexture(N(nameID));
        public bool HasTexture(string name) => HasProperty(name) && (!m_Props.TryGetValue(name, out var v) || v == null || v is Texture) && (m_Props.ContainsKey(name) || s_Defaults[name] == null);
        public bool HasColor(string name) => m_Props.TryGetValue(name, out var v) ? v is Color : s_Defaults.TryGetValue(name, out var d) && d is Color;
        public bool HasFloat(string name) => m_Props.TryGetValue(name, out var v) ? v is float : s_Defaults.TryGetValue(name, out var d) && d is float;
        public int[] GetTexturePropertyNameIDs() => GetTexturePropertyNames().Select(Shader.PropertyToID).ToArray();
        public string[] GetTexturePropertyNames() =>
            s_Defaults.Where(kv => kv.Value == null).Select(kv => kv.Key).Concat(m_Props.Where(kv => kv.Value is Texture).Select(kv => kv.Key)).Distinct().ToArray();

        Vector4 ST(string name) => m_TexST.TryGetValue(name, out var v) ? v : new Vector4(1f, 1f, 0f, 0f);
        public void SetTextureScale(string name, Vector2 value) { var st = ST(name); m_TexST[name] = new Vector4(value.x, value.y, st.z, st.w); }
        public Vector2 GetTextureScale(string name) { var st = ST(name); return new Vector2(st.x, st.y); }
        public void SetTextureOffset(string name, Vector2 value) { var st = ST(name); m_TexST[name] = new Vector4(st.x, st.y, value.x, value.y); }
        public Vector2 GetTextureOffset(string name) { var st = ST(name); return new Vector2(st.z, st.w); }
        public bool SetPass(int pass) => true;

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) throw new ArgumentNullException(nameof(mat));
            m_Props = new Dictionary<string, object>(mat.m_Props);
            m_TexST = new Dictionary<string, Vector4>(mat.m_TexST);
            m_Keywords = new HashSet<string>(mat.m_Keywords);
            m_Tags = new Dictionary<string, string>(mat.m_Tags);
            m_RenderQueue = mat.m_RenderQueue;
        }
    }
}
