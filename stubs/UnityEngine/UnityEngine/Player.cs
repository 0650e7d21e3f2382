// Stand-in for the Unity player's loop (UnityEngine): the host runs [RuntimeInitializeOnLoadMethod]s and frames; this delivers MonoBehaviour messages, coroutines, Invokes, destroys and quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> s_DestroyQueue = new List<(Object, float)>();
        static bool s_InFrame;
        static bool s_QuitPending;
        static string s_HomePath;

        class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        /// <summary>Set when Application.Quit ran and no Application.wantsToQuit handler refused.</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>Root of the folders Application hands out (persistentDataPath, dataPath, ...). Default: env TELROMEX_HOME or ~/.telromex.</summary>
        public static string HomePath
        {
            get
            {
                // Unity builds persistentDataPath from the project's company and product names;
                // here it and the other Application folders hang off this one root.
                if (s_HomePath == null)
                {
                    string env = Environment.GetEnvironmentVariable("TELROMEX_HOME");
                    s_HomePath = !string.IsNullOrEmpty(env) ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".telromex");
                }
                return s_HomePath;
            }
            set => s_HomePath = value;
        }

        /// <summary>Folder Resources.Load reads assets from. Default: env TELROMEX_RESOURCES, else the first Assets/Resources above the program's folder.</summary>
        public static string ResourcesPath
        {
            get
            {
                // Unity's Resources.Load reads from the built player's data, not from a folder on
                // disk as this does.
                if (s_ResourcesPath == null)
                {
                    s_ResourcesPath = Environment.GetEnvironmentVariable("TELROMEX_RESOURCES");
                    for (var d = new DirectoryInfo(AppContext.BaseDirectory); string.IsNullOrEmpty(s_ResourcesPath) && d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Resources"))) s_ResourcesPath = Path.Combine(d.FullName, "Assets", "Resources");
                }
                return s_ResourcesPath;
            }
            set => s_ResourcesPath = value;
        }
        static string s_ResourcesPath;

        /// <summary>Runs the static methods marked [RuntimeInitializeOnLoadMethod(when)] in the assembly.</summary>
        public static void RunInitializeOnLoadMethods(Assembly asm, RuntimeInitializeLoadType when)
        {
            UnitySynchronizationContext.InstallIfNone();
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var t in types)
            {
                MethodInfo[] methods;
                try { methods = t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly); }
                catch (Exception) { continue; }
                foreach (var m in methods)
                {
                    var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attr == null || attr.loadType != when || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        /// <summary>Runs one whole frame.</summary>
        public static void Frame(float deltaTime)
        {
            s_InFrame = true;
            UnitySynchronizationContext.InstallIfNone();
            try
            {
                RunDestroyQueue();   // what the input between frames destroyed is gone, as at the end of the frame the input came in
                Time.Advance(deltaTime);
                RunStarts();

                // fixed steps
                float maxStep = Time.maximumDeltaTime;
                float target = Time.time;
                int guard = 0;
                while (Time.fixedTime + Time.fixedDeltaTime <= target + 1e-6f && guard++ < Math.Max(1, (int)(maxStep / Math.Max(Time.fixedDeltaTime, 1e-4f)) + 1))
                {
                    Time.BeginFixed();
                    CallAll("FixedUpdate");
                    PhysicsTriggers.Step();
                    RunCoroutines(Phase.Fixed);
                    Time.EndFixed();
                }
                if (Time.fixedTime + Time.fixedDeltaTime <= target) Time.SyncFixed();

                RunStarts();
                MouseEvents.Send();
                CallAll("Update");
                if (SynchronizationContext.Current is UnitySynchronizationContext sc) sc.Exec();
                RunCoroutines(Phase.Update);
                RunInvokes();
                Animation.UpdateAll(Time.deltaTime);
                RunStarts();
                CallAll("LateUpdate");
                // OnGUI runs once per frame here; Unity calls it several times a frame, once for
                // each GUI event such as layout and repaint.
                CallAll("OnGUI");
                RunCoroutines(Phase.EndOfFrame);
                RunDestroyQueue();
            }
            finally
            {
                s_InFrame = false;
                Input.EndFrame();
            }
            if (s_QuitPending) ProcessQuit();
        }

        // ---- activation ----
        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || !Object.IsAlive(mb)) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                s_Behaviours.Add(mb);
                Messages.Invoke(mb, "Awake");
                if (!Object.IsAlive(mb) || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                Messages.Invoke(mb, "OnEnable");
                QueueStart(mb);
            }
        }

        static void Deactivate(Component c)
        {
            if (!(c is MonoBehaviour mb) || !Object.IsAlive(mb)) return;
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Messages.Invoke(mb, "OnDisable");
            }
            StopCoroutines(mb, co => true);
        }

        static void QueueStart(MonoBehaviour mb)
        {
            if (!mb.m_Started && !mb.m_StartQueued) { mb.m_StartQueued = true; s_StartQueue.Add(mb); }
        }

        // a GameObject's activeInHierarchy changed (SetActive or reparenting)
        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (nowActive)
            {
                foreach (var g in go.SelfAndDescendants(false).ToArray())
                    foreach (var c in g.m_Components.ToArray())
                        if (g.activeInHierarchy) Activate(c);
            }
            else
            {
                foreach (var g in WasActive(go).ToArray())
                    foreach (var c in g.m_Components.ToArray()) Deactivate(c);
            }
        }

        static IEnumerable<GameObject> WasActive(GameObject go)
        {
            yield return go;
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf)
                    foreach (var g in WasActive(child.m_GameObject)) yield return g;
        }

        internal static void ActivateHierarchy(GameObject go)
        {
            if (go.activeInHierarchy) ActivationChanged(go, true);
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (!(b is MonoBehaviour mb) || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy || !mb.m_Awoken) return;
            if (value && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                Messages.Invoke(mb, "OnEnable");
                QueueStart(mb);
            }
            else if (!value && mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Messages.Invoke(mb, "OnDisable");
            }
        }

        internal static void ParentChanged(Transform t)
        {
            foreach (var g in t.m_GameObject.SelfAndDescendants(true).ToArray())
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && Object.IsAlive(mb) && Messages.Find(mb.GetType(), "OnTransformParentChanged") != null)
                        Messages.Invoke(mb, "OnTransformParentChanged");
            var p = t.m_Parent;
            if (p != null)
                foreach (var c in p.m_GameObject.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && Object.IsAlive(mb) && Messages.Find(mb.GetType(), "OnTransformChildrenChanged") != null)
                        Messages.Invoke(mb, "OnTransformChildrenChanged");
        }

        // ---- frame phases ----
        static void RunStarts()
        {
            int guard = 0;
            while (s_StartQueue.Count > 0 && guard++ < 100)
            {
                var batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (var mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    var m = Messages.Find(mb.GetType(), "Start");
                    if (m != null) Messages.InvokeMethod(mb, m);
                }
            }
        }

        static void CallAll(string message)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started || !mb.m_Enabled || !Object.IsAlive(mb) || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) continue;
                var m = Messages.Find(mb.GetType(), message);
                if (m != null) Messages.InvokeMethod(mb, m);
            }
        }

        // ---- coroutines ----
        enum Phase { Fixed, Update, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { Owner = owner, Root = routine, MethodName = methodName };
            co.Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in s_Coroutines.ToArray())
                if (co.Owner == (object)owner && !co.Done && which(co))
                {
                    co.Done = true;
                    s_Coroutines.Remove(co);
                }
        }

        static void Step(Coroutine co)
        {
            co.Waiting = null;
            int guard = 0;
            while (!co.Done && co.Stack.Count > 0)
            {
                // Unity has no such cap, so a coroutine that never yields hangs it; here stepping
                // just stops after 100000 moves.
                if (guard++ > 100000) { Debug.LogError("Coroutine seems stuck in an endless loop"); break; }
                var top = co.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.Owner);
                    Finish(co);
                    return;
                }
                if (co.Done) return; // stopped from inside
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.Stack.Push(nested); continue; }
                if (y is Coroutine child && child.Done) continue;
                co.Waiting = y ?? WaitNull;
                co.WaitFrame = Time.frameCount;
                if (y is WaitForSeconds ws) co.WaitUntilTime = Time.time + ws.m_Seconds;
                return;
            }
            if (co.Stack.Count == 0) Finish(co);
        }

        static readonly object WaitNull = new object();

        static void Finish(Coroutine co)
        {
            co.Done = true;
            s_Coroutines.Remove(co);
            // coroutines waiting on this one go on at once, as in Unity
            foreach (var waiting in s_Coroutines.ToArray())
                if (waiting.Waiting == (object)co && !waiting.Done && Object.IsAlive(waiting.Owner)) Step(waiting);
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            object w = co.Waiting;
            switch (phase)
            {
                case Phase.Fixed: return w is WaitForFixedUpdate;
                case Phase.EndOfFrame: return w is WaitForEndOfFrame;
                default:
                    if (w is WaitForFixedUpdate || w is WaitForEndOfFrame) return false;
                    if (w is WaitForSeconds) return Time.time >= co.WaitUntilTime;
                    if (w is Coroutine c) return c.Done;
                    if (w is AsyncOperation op) return op.isDone;
                    return co.WaitFrame < Time.frameCount;
            }
        }

        static void RunCoroutines(Phase phase)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.Done) continue;
                if (!Object.IsAlive(co.Owner)) { Finish(co); continue; }
                if (Ready(co, phase)) Step(co);
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            if (repeat == 0f) { Debug.LogError("Invoke repeat rate has to be larger than 0.00001F"); repeat = 0.00001f; }
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + Math.Max(0f, time), Repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            s_Invokes.RemoveAll(e => e.Owner == (object)owner && (method == null || e.Method == method));

        static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (!Object.IsAlive(e.Owner)) { s_Invokes.Remove(e); continue; }
                if (Time.time < e.Time) continue;
                if (e.Repeat > 0f) e.Time += e.Repeat;
                else s_Invokes.Remove(e);
                if (e.Owner.m_GameObject == null || !e.Owner.m_GameObject.activeInHierarchy) continue;
                Messages.Call(e.Owner, e.Method, null, out bool found);
                if (!found) Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
            }
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float t)
        {
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add((obj, Time.time + Math.Max(0f, t)));
        }

        static void RunDestroyQueue()
        {
            int guard = 0;
            while (guard++ < 10)
            {
                var due = s_DestroyQueue.Where(d => d.time <= Time.time).ToArray();
                if (due.Length == 0) break;
                s_DestroyQueue.RemoveAll(d => d.time <= Time.time);
                foreach (var d in due)
                    if (Object.IsAlive(d.obj)) DestroyNow(d.obj);
            }
            Sweep();
        }

        // destroyed objects leave the registries in one sweep (at frame end, or when many have piled up)
        static int s_Dead;
        static void Sweep()
        {
            s_Dead = 0;
            GameObject.s_All.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_StartQueue.RemoveAll(b => b.m_Destroyed);
            lock (Collider.s_All) Collider.s_All.RemoveAll(c => c.m_Destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            if (s_Dead > 4096) Sweep();
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) ActivationChanged(go, false);
                    var parent = go.m_Transform.m_Parent;
                    DestroyTree(go);
                    if (parent != null)
                    {
                        parent.m_Children.RemoveAll(t => ReferenceEquals(t, go.m_Transform));
                        foreach (var c in parent.m_GameObject.m_Components.ToArray())
                            if (c is MonoBehaviour pmb && pmb.m_Awoken && Object.IsAlive(pmb) && Messages.Find(pmb.GetType(), "OnTransformChildrenChanged") != null)
                                Messages.Invoke(pmb, "OnTransformChildrenChanged");
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component comp:
                    if (comp.m_GameObject != null && comp.m_GameObject.activeInHierarchy) Deactivate(comp);
                    DestroyComponent(comp);
                    comp.m_GameObject?.m_Components.RemoveAll(c => ReferenceEquals(c, comp));
                    break;
                default:
                    if (obj is ScriptableObject)
                    {
                        Messages.Invoke(obj, "OnDisable");
                        Messages.Invoke(obj, "OnDestroy");
                    }
                    obj.m_Destroyed = true;
                    obj.OnDestroyInternal();
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) DestroyComponent(c);
            foreach (var child in go.m_Transform.m_Children.ToArray()) DestroyTree(child.m_GameObject);
            go.m_Destroyed = true;
            s_Dead++;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_Awoken) Messages.Invoke(mb, "OnDestroy");
                StopCoroutines(mb, co => true);
                CancelInvoke(mb, null);
                s_Dead++;
            }
            c.m_Destroyed = true;
            c.OnDestroyInternal();
        }

        internal static IEnumerable<GameObject> RootGameObjects() =>
            GameObject.s_All.Where(g => Object.IsAlive(g) && g.m_Transform.m_Parent == null).ToArray();

        // ---- quit ----
        internal static void RequestQuit()
        {
            s_QuitPending = true;
            if (!s_InFrame) ProcessQuit();
        }

        static void ProcessQuit()
        {
            s_QuitPending = false;
            if (QuitRequested) return;
            if (!Application.AskWantsToQuit()) return;
            QuitRequested = true;
            foreach (var mb in s_Behaviours.ToArray())
                if (Object.IsAlive(mb) && mb.m_Awoken) Messages.Invoke(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
        }
    }
}
