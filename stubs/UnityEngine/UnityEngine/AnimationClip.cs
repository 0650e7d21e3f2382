// Stand-in for Unity's AnimationClip (UnityEngine): curves bound to (path, component type, property) that SampleAnimation applies to a hierarchy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        internal struct Binding
        {
            public string Path;
            public Type Type;
            public string Property;
            public AnimationCurve Curve;
        }

        internal readonly List<Binding> m_Bindings = new List<Binding>();

        public AnimationClip() { name = ""; }

        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public Bounds localBounds { get; set; }
        public float length
        {
            get
            {
                float max = 0f;
                foreach (var b in m_Bindings)
                    if (b.Curve != null && b.Curve.length > 0) max = Math.Max(max, b.Curve[b.Curve.length - 1].time);
                return max;
            }
        }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_Bindings.RemoveAll(b => b.Path == relativePath && b.Type == type && b.Property == propertyName);
            if (curve != null) m_Bindings.Add(new Binding { Path = relativePath ?? "", Type = type, Property = propertyName, Curve = curve });
        }

        public void SampleAnimation(GameObject go, float time)
        {
            if (go == null) return;
            // properties of one vector (e.g. m_LocalPosition.x/.y/.z) are gathered then written together
            var rotations = new Dictionary<Transform, Quaternion>();
            foreach (var b in m_Bindings)
            {
                var t = string.IsNullOrEmpty(b.Path) ? go.transform : go.transform.Find(b.Path);
                if (t == null || b.Curve == null) continue;
                float v = b.Curve.Evaluate(time);
                if (b.Type == null || typeof(Transform).IsAssignableFrom(b.Type)) ApplyTransform(t, b.Property, v, rotations);
                else if (b.Type == typeof(GameObject)) { if (b.Property == "m_IsActive") t.gameObject.SetActive(v > 0.5f); }
                else
                {
                    var c = t.GetComponent(b.Type);
                    if (c != null) ApplyMember(c, b.Property, v);
                }
            }
            foreach (var kv in rotations) kv.Key.localRotation = Quaternion.Normalize(kv.Value);
        }

        static void ApplyTransform(Transform t, string prop, float v, Dictionary<Transform, Quaternion> rotations)
        {
            int dot = prop.LastIndexOf('.');
            string baseName = dot >= 0 ? prop.Substring(0, dot) : prop;
            string comp = dot >= 0 ? prop.Substring(dot + 1) : "";
            int i = comp == "x" ? 0 : comp == "y" ? 1 : comp == "z" ? 2 : comp == "w" ? 3 : -1;
            if (i < 0) return;
            switch (baseName)
            {
                case "m_LocalPosition": case "localPosition": { var p = t.localPosition; p[i] = v; t.localPosition = p; break; }
                case "m_LocalScale": case "localScale": { var s = t.localScale; s[i] = v; t.localScale = s; break; }
                case "m_LocalRotation": case "localRotation":
                    {
                        if (!rotations.TryGetValue(t, out var q)) q = t.localRotation;
                        q[i] = v;
                        rotations[t] = q;
                        break;
                    }
                case "localEulerAnglesRaw": case "localEulerAngles": case "m_LocalEulerAngles": case "localEulerAnglesBaked":
                    { if (i < 3) { var e = t.localEulerAngles; e[i] = v; t.localEulerAngles = e; } break; }
            }
        }

        static void ApplyMember(Component c, string prop, float v)
        {
            string name = prop, sub = null;
            int dot = prop.IndexOf('.');
            if (dot >= 0) { name = prop.Substring(0, dot); sub = prop.Substring(dot + 1); }
            if (name == "m_Enabled") name = "enabled";
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var type = c.GetType();
            var pi = type.GetProperty(name, F) ?? type.GetProperty(name.StartsWith("m_") ? char.ToLowerInvariant(name[2]) + name.Substring(3) : name, F);
            var fi = pi == null ? type.GetField(name, F) : null;
            Type mt = pi?.PropertyType ?? fi?.FieldType;
            if (mt == null) return;
            object cur = pi != null ? (pi.CanRead ? pi.GetValue(c) : null) : fi.GetValue(c);
            object val;
            if (mt == typeof(float)) val = v;
            else if (mt == typeof(bool)) val = v > 0.5f;
            else if (mt == typeof(int)) val = (int)Math.Round(v);
            else if (sub != null && cur != null && (mt == typeof(Vector3) || mt == typeof(Vector2) || mt == typeof(Vector4) || mt == typeof(Color)))
            {
                var f = mt.GetField(sub) ?? mt.GetField(sub == "x" ? "r" : sub == "y" ? "g" : sub == "z" ? "b" : "a");
                if (f == null) return;
                f.SetValue(cur, v);
                val = cur;
            }
            else return;
            if (pi != null && pi.CanWrite) pi.SetValue(c, val);
            else fi?.SetValue(c, val);
        }
    }
}
