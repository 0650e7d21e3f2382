// Stand-in for Unity's VisualElementFactoryRegistry (UnityEngine.UIElements, internal): finds every UxmlFactory in the loaded assemblies and keys it by tag name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.UIElements
{
    internal static class UxmlFactoryRegistry
    {
        static Dictionary<string, IUxmlFactory> s_Factories;
        static readonly object s_Lock = new object();

        static Dictionary<string, IUxmlFactory> Factories
        {
            get
            {
                lock (s_Lock)
                {
                    if (s_Factories != null) return s_Factories;
                    var byName = new Dictionary<string, IUxmlFactory>();
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        Type[] types;
                        try { types = asm.GetTypes(); }
                        catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                        catch { continue; }
                        foreach (var t in types)
                        {
                            if (t == null || t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || !typeof(IUxmlFactory).IsAssignableFrom(t)) continue;
                            if (t.GetConstructor(Type.EmptyTypes) == null) continue;
                            IUxmlFactory f;
                            try { f = (IUxmlFactory)Activator.CreateInstance(t); }
                            catch { continue; }
                            byName[f.uxmlQualifiedName] = f;
                            if (!byName.ContainsKey(f.uxmlName) || string.IsNullOrEmpty(f.uxmlNamespace)) byName[f.uxmlName] = f;
                        }
                    }
                    return s_Factories = byName;
                }
            }
        }

        public static IUxmlFactory Find(string xmlNamespace, string localName)
        {
            var all = Factories;
            if (!string.IsNullOrEmpty(xmlNamespace) && all.TryGetValue(xmlNamespace + "." + localName, out var f)) return f;
            if (localName.IndexOf('.') >= 0 && all.TryGetValue(localName, out f)) return f;
            return all.TryGetValue(localName, out f) ? f : null;
        }
    }
}
