// Stand-in for Unity's VisualTreeAsset (UnityEngine.UIElements): a UXML view read from a .uxml file; Instantiate/CloneTree build its elements through the UXML factories (tags, name, class, inline style, attributes, templates).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : ScriptableObject
    {
        sealed class Bag : IUxmlAttributes
        {
            readonly Dictionary<string, string> m_Values = new Dictionary<string, string>();
            public Bag(XElement e) { foreach (var a in e.Attributes()) if (!a.IsNamespaceDeclaration) m_Values[a.Name.LocalName] = a.Value; }
            public bool TryGetAttributeValue(string attributeName, out string value) { return m_Values.TryGetValue(attributeName, out value); }
        }

        string m_Uxml;
        string m_Path;
        XElement m_Parsed;

        // Reads the view from a .uxml file; templates it names are looked up beside it.
        public static VisualTreeAsset LoadFromFile(string path)
        {
            var a = CreateInstance<VisualTreeAsset>();
            a.m_Path = Path.GetFullPath(path);
            a.m_Uxml = File.ReadAllText(path);
            a.name = Path.GetFileNameWithoutExtension(path);
            return a;
        }

        XElement Root
        {
            get
            {
                if (m_Parsed == null && !string.IsNullOrEmpty(m_Uxml)) m_Parsed = XDocument.Parse(m_Uxml).Root;
                return m_Parsed;
            }
        }

        public TemplateContainer Instantiate()
        {
            var tc = new TemplateContainer(name);
            CloneTree(tc);
            return tc;
        }

        public void CloneTree(VisualElement target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            var root = Root;
            if (root == null) return;
            var templates = new Dictionary<string, VisualTreeAsset>();
            foreach (var child in root.Elements()) Build(child, target, templates);
        }

        void Build(XElement x, VisualElement parent, Dictionary<string, VisualTreeAsset> templates)
        {
            string tag = x.Name.LocalName;
            var bag = new Bag(x);
            switch (tag)
            {
                case "Style":
                case "AttributeOverrides":
                    return;
                case "Template":
                    bag.TryGetAttributeValue("name", out string tname);
                    if (!bag.TryGetAttributeValue("src", out string src)) bag.TryGetAttributeValue("path", out src);
                    if (!string.IsNullOrEmpty(tname) && !string.IsNullOrEmpty(src)) templates[tname] = LoadTemplate(src);
                    return;
            }

            var cc = new CreationContext(parent, this);
            VisualElement ve;
            if (tag == "Instance")
            {
                bag.TryGetAttributeValue("template", out string tid);
                var tc = new TemplateContainer(tid);
                new TemplateContainer.UxmlTraits().Init(tc, bag, cc);
                if (tid != null && templates.TryGetValue(tid, out var vta) && vta != null)
                {
                    vta.CloneTree(tc);
                }
                else Debug.LogWarning("UXML template not found: " + tid);
                ve = tc;
            }
            else
            {
                var factory = UxmlFactoryRegistry.Find(x.Name.NamespaceName, tag);
                if (factory == null)
                {
                    Debug.LogWarning("Element '" + x.Name.NamespaceName + "." + tag + "' has no registered factory method.");
                    ve = new VisualElement();
                    new VisualElement.UxmlTraits().Init(ve, bag, cc);
                }
                else ve = factory.Create(bag, cc);
            }
            if (ve == null) return;

            if (string.IsNullOrEmpty(ve.name) && bag.TryGetAttributeValue("name", out string n)) ve.name = n;
            if (bag.TryGetAttributeValue("class", out string classes))
                foreach (var c in classes.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)) ve.AddToClassList(c);
            if (bag.TryGetAttributeValue("style", out string style)) ApplyInlineStyle(ve, style);
            parent.Add(ve);

            foreach (var child in x.Elements()) Build(child, ve, templates);
        }

        VisualTreeAsset LoadTemplate(string src)
        {
            const string project = "project://database/";
            if (src.StartsWith(project)) src = src.Substring(project.Length);
            int q = src.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) src = src.Substring(0, q);
            src = Uri.UnescapeDataString(src);
            var tried = new List<string>();
            if (m_Path != null) tried.Add(Path.Combine(Path.GetDirectoryName(m_Path), src));
            tried.Add(src);
            if (m_Path != null) tried.Add(Path.Combine(Path.GetDirectoryName(m_Path), Path.GetFileName(src)));
            foreach (var p in tried) if (File.Exists(p)) return LoadFromFile(p);
            Debug.LogWarning("UXML template file not found: " + src);
            return null;
        }

        static void ApplyInlineStyle(VisualElement ve, string css)
        {
            var s = ve.style;
            foreach (var decl in css.Split(';'))
            {
                int colon = decl.IndexOf(':');
                if (colon <= 0) continue;
                string prop = decl.Substring(0, colon).Trim().ToLowerInvariant();
                string val = decl.Substring(colon + 1).Trim();
                switch (prop)
                {
                    case "width": s.width = Len(val); break;
                    case "height": s.height = Len(val); break;
                    case "max-width": s.maxWidth = Len(val); break;
                    case "left": s.left = Len(val); break;
                    case "top": s.top = Len(val); break;
                    case "right": s.right = Len(val); break;
                    case "bottom": s.bottom = Len(val); break;
                    case "margin-left": s.marginLeft = Len(val); break;
                    case "margin-right": s.marginRight = Len(val); break;
                    case "margin-top": s.marginTop = Len(val); break;
                    case "margin-bottom": s.marginBottom = Len(val); break;
                    case "padding-left": s.paddingLeft = Len(val); break;
                    case "padding-right": s.paddingRight = Len(val); break;
                    case "padding-top": s.paddingTop = Len(val); break;
                    case "padding-bottom": s.paddingBottom = Len(val); break;
                    case "flex-grow": s.flexGrow = Num(val); break;
                    case "flex-shrink": s.flexShrink = Num(val); break;
                    case "opacity": s.opacity = Num(val); break;
                    case "display": s.display = val == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
                    case "visibility": s.visibility = val == "hidden" ? Visibility.Hidden : Visibility.Visible; break;
                    case "position": s.position = val == "absolute" ? Position.Absolute : Position.Relative; break;
                    case "color": s.color = Col(val, s.color.value); break;
                    case "background-color": s.backgroundColor = Col(val, s.backgroundColor.value); break;
                    case "-unity-background-image-tint-color": s.unityBackgroundImageTintColor = Col(val, Color.white); break;
                }
            }
        }

        static StyleLength Len(string v)
        {
            if (v == "auto") return StyleKeyword.Auto;
            if (v.EndsWith("%")) return Length.Percent(Num(v.Substring(0, v.Length - 1)).value);
            if (v.EndsWith("px")) v = v.Substring(0, v.Length - 2);
            return new StyleLength(Num(v).value);
        }

        static StyleFloat Num(string v)
        {
            return float.TryParse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? new StyleFloat(f) : new StyleFloat(StyleKeyword.Null);
        }

        static Color Col(string v, Color fallback)
        {
            var bag = new InlineBag(v);
            return new UxmlColorAttributeDescription { name = "v", defaultValue = fallback }.GetValueFromBag(bag, CreationContext.Default);
        }

        sealed class InlineBag : IUxmlAttributes
        {
            readonly string m_Value;
            public InlineBag(string v) { m_Value = v; }
            public bool TryGetAttributeValue(string attributeName, out string value) { value = m_Value; return true; }
        }
    }
}
