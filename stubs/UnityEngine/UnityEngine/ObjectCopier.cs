// Stand-in helper for Unity's Object.Instantiate (UnityEngine): deep copy of a GameObject hierarchy with its components' serialized fields, references inside the copy remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class ObjectCopier
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly StandIn = typeof(Object).Assembly;

        sealed class RefComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(new RefComparer());
            if (srcGo == null)
            {
                var asset = (Object)CopyObject(original, map, true);
                asset.name = original.name + "(Clone)";
                if (asset is ScriptableObject) { Messages.Invoke(asset, "Awake"); Messages.Invoke(asset, "OnEnable"); }
                return asset;
            }

            var clone = CreateTree(srcGo, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component sc) CopyComponent(sc, (Component)pair.Value, map);
            clone.name = srcGo.name + "(Clone)";

            Transform ct = clone.m_Transform, st = srcGo.m_Transform;
            if (parent != null)
            {
                ct.m_Parent = parent;
                parent.m_Children.Add(ct);
                if (pos.HasValue) { ct.position = pos.Value; ct.rotation = rot.Value; }
                else if (worldSpace) { ct.position = st.position; ct.rotation = st.rotation; }
            }
            else
            {
                ct.m_LocalPosition = pos ?? st.position;
                ct.m_LocalRotation = rot ?? st.rotation;
            }
            Player.ActivateHierarchy(clone);
            return (Object)map[original];
        }

        static GameObject CreateTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            var st = src.m_Transform;
            if (st.GetType() != typeof(Transform)) go.AddComponent(st.GetType());
            var t = go.m_Transform;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            map[st] = t;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || !Object.IsAlive(c)) continue;
                map[c] = go.AddComponentNoAwake(c.GetType());
            }
            foreach (var child in st.m_Children)
            {
                var cgo = CreateTree(child.m_GameObject, map);
                cgo.m_Transform.m_Parent = t;
                t.m_Children.Add(cgo.m_Transform);
            }
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            CopyFields(src, dst, src.GetType(), map);
        }

        static bool IsFrameworkBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object);

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            for (var t = type; t != null && !IsFrameworkBase(t); t = t.BaseType)
            {
                bool standIn = t.Assembly == StandIn;
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsLiteral || f.IsNotSerialized) continue;
                    if (!standIn && !IsSerialized(f)) continue;
                    object v = f.GetValue(src);
                    object copy = CopyValue(v, map, standIn);
                    if (copy == Skip) continue;
                    try { f.SetValue(dst, copy); } catch (Exception) { }
                }
            }
        }

        static readonly object Skip = new object();

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && f.GetCustomAttribute<SerializeReference>() == null) return false;
            return IsSerializableType(f.FieldType, f.GetCustomAttribute<SerializeReference>() != null);
        }

        static bool IsSerializableType(Type t, bool byReference)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), byReference);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], byReference);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (byReference) return true;
            if (t.IsGenericTypeDefinition || t.IsInterface || t.IsAbstract && !t.IsSealed) return false;
            if (t.Assembly == StandIn) return true;
            if (t.IsGenericType && t.GetGenericTypeDefinition().FullName.StartsWith("System.Collections")) return false;
            return t.IsSerializable || (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"));
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool standIn)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (v is Delegate d)   // a listener wired in the prefab (persistent) to an object of the copy calls the copy's; other callbacks are not serialized: the copy keeps what its constructor set
                return d.Target is Object target && map.TryGetValue(target, out var to) ? Delegate.CreateDelegate(t, to, d.Method) : Skip;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++)
                {
                    var e = CopyValue(arr.GetValue(i), map, standIn);
                    if (e != Skip) na.SetValue(e, i);
                }
                return na;
            }
            if (v is IList list && t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in list)
                {
                    var c = CopyValue(e, map, standIn);
                    if (c != Skip) nl.Add(c);
                }
                return nl;
            }
            if (v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                if (!standIn) return Skip;
                var nd = (IDictionary)Activator.CreateInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in dict)
                {
                    var k = CopyValue(e.Key, map, true);
                    if (k == null || k == Skip) continue;
                    var val = CopyValue(e.Value, map, true);
                    nd[k] = val == Skip ? null : val;
                }
                return nd;
            }
            if (t.Assembly == StandIn || (t.IsSerializable && t.Assembly != typeof(object).Assembly && !t.FullName.StartsWith("System.")))
                return CopyObject(v, map, t.Assembly == StandIn);
            return standIn ? v : Skip;
        }

        // copies a plain or asset object field by field
        internal static object CopyObject(object v, Dictionary<object, object> map, bool standIn)
        {
            var t = v.GetType();
            object copy;
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) copy = ctor.Invoke(null);
            else
            {
                copy = FormatterServices.GetUninitializedObject(t);
                if (copy is Object uo) uo.m_InstanceID = Object.NextInstanceID();
            }
            map[v] = copy;
            for (var bt = t; bt != null && bt != typeof(object) && bt != typeof(Object); bt = bt.BaseType)
            {
                bool si = bt.Assembly == StandIn;
                foreach (var f in bt.GetFields(Fields))
                {
                    if (f.IsLiteral || f.IsNotSerialized) continue;
                    if (!si && !IsSerialized(f)) continue;
                    var c = CopyValue(f.GetValue(v), map, si);
                    if (c == Skip) continue;
                    try { f.SetValue(copy, c); } catch (Exception) { }
                }
            }
            return copy;
        }
    }
}
