// Stand-in helper for Unity's script messages (UnityEngine): finds message methods by name through reflection (any access modifier) and calls them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo> s_NoArg = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_All = new Dictionary<(Type, string), MethodInfo[]>();

        // the parameterless message method of this name, or null
        internal static MethodInfo Find(Type type, string name)
        {
            var key = (type, name);
            lock (s_NoArg)
            {
                if (s_NoArg.TryGetValue(key, out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var mi in t.GetMethods(Flags))
                        if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition) { m = mi; break; }
                    if (m != null) break;
                }
                s_NoArg[key] = m;
                return m;
            }
        }

        static MethodInfo[] FindAll(Type type, string name)
        {
            var key = (type, name);
            lock (s_All)
            {
                if (s_All.TryGetValue(key, out var ms)) return ms;
                var list = new List<MethodInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var mi in t.GetMethods(Flags))
                        if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) list.Add(mi);
                ms = list.ToArray();
                s_All[key] = ms;
                return ms;
            }
        }

        // calls method "name" with 0 or 1 argument; found tells whether a receiver existed
        internal static object Call(object target, string name, object value, out bool found)
        {
            found = false;
            foreach (var mi in FindAll(target.GetType(), name))
            {
                var ps = mi.GetParameters();
                object[] args;
                if (ps.Length == 0) args = null;
                else if (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)) args = new[] { value };
                else if (value == null && ps[0].ParameterType.IsValueType) args = new[] { Activator.CreateInstance(ps[0].ParameterType) };
                else continue;
                found = true;
                try { return mi.Invoke(target, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); return null; }
            }
            return null;
        }

        // SendMessage to every MonoBehaviour of a GameObject
        internal static bool Send(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !Object.IsAlive(mb)) continue;
                var result = Call(mb, name, value, out bool found);
                any |= found;
                if (found && result is System.Collections.IEnumerator e && go.activeInHierarchy) Player.StartCoroutine(mb, e, name);
            }
            return any;
        }

        // calls a parameterless message; exceptions are logged, as Unity does
        internal static void Invoke(MonoBehaviour mb, string name)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return;
            InvokeMethod(mb, m);
        }
        internal static void Invoke(object target, string name, params object[] args)
        {
            int n = args?.Length ?? 0;
            for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var mi in t.GetMethods(Flags))
                    if (mi.Name == name && mi.GetParameters().Length == n)
                    {
                        try { mi.Invoke(target, n == 0 ? null : args); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
                        return;
                    }
        }
        internal static void InvokeMethod(MonoBehaviour mb, MethodInfo m)
        {
            try
            {
                var r = m.Invoke(mb, null);
                if (r is System.Collections.IEnumerator e && m.Name == "Start" && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy)
                    Player.StartCoroutine(mb, e, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            catch (Exception e) { Debug.LogException(e, mb); }
        }
    }
}
