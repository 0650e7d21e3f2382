// Stand-in for Unity's (legacy) Animation (UnityEngine): holds clips as AnimationStates and plays them; the player loop advances and samples them each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animation : Behaviour, IEnumerable
    {
        static readonly List<Animation> s_All = new List<Animation>();
        readonly List<AnimationState> m_States = new List<AnimationState>();
        bool m_AutoPlayed;

        public Animation() { lock (s_All) s_All.Add(this); }
        internal override void OnDestroyInternal() { lock (s_All) s_All.RemoveAll(a => ReferenceEquals(a, this)); }

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public bool animatePhysics { get; set; }
        public WrapMode wrapMode { get; set; }
        public Bounds localBounds { get; set; }
        public AnimationCullingType cullingType { get; set; }

        public AnimationState this[string name] => m_States.FirstOrDefault(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName) => AddClip(clip, newName, int.MinValue, int.MaxValue, false);
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame)
        {
            if (clip == null) throw new NullReferenceException("clip");
            m_States.RemoveAll(s => s.name == newName);
            m_States.Add(new AnimationState(clip, newName));
            if (this.clip == null) this.clip = clip;
        }
        public int GetClipCount() => m_States.Count;
        public AnimationClip GetClip(string name) => this[name]?.clip;

        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode)
        {
            var state = m_States.FirstOrDefault(s => s.clip == clip) ?? (clip != null ? Add(clip) : null);
            return state != null && Start(state);
        }
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            var state = this[animation];
            return state != null && Start(state);
        }
        AnimationState Add(AnimationClip c)
        {
            var s = new AnimationState(c, c.name);
            m_States.Add(s);
            return s;
        }
        bool Start(AnimationState state)
        {
            foreach (var s in m_States) if (s != state) s.enabled = false;
            if (!state.enabled) state.time = 0f;
            state.enabled = true;
            state.weight = 1f;
            return true;
        }
        public void Stop() { foreach (var s in m_States) { s.enabled = false; s.time = 0f; } }
        public void Rewind(string name) { var s = this[name]; if (s != null) s.time = 0f; }

        public IEnumerator GetEnumerator() => m_States.ToList().GetEnumerator();

        // advances the playing states and applies them; run by the player loop after Update
        internal static void UpdateAll(float deltaTime)
        {
            Animation[] all;
            lock (s_All) all = s_All.ToArray();
            foreach (var a in all)
            {
                if (!IsAlive(a) || !a.enabled || a.gameObject == null || !a.gameObject.activeInHierarchy) continue;
                try { a.Step(deltaTime); }
                catch (Exception e) { Debug.LogException(e, a); }
            }
        }

        void Step(float dt)
        {
            if (!m_AutoPlayed)
            {
                m_AutoPlayed = true;
                if (playAutomatically && clip != null) Play();
            }
            foreach (var s in m_States.ToArray())
            {
                if (!s.enabled) continue;
                s.time += dt * s.speed;
                float len = s.length;
                var mode = s.wrapMode != WrapMode.Default ? s.wrapMode : (wrapMode != WrapMode.Default ? wrapMode : WrapMode.Once);
                float t = s.time;
                if (len > 0f)
                {
                    if (mode == WrapMode.Loop) t = Mathf.Repeat(t, len);
                    else if (mode == WrapMode.PingPong) t = Mathf.PingPong(t, len);
                    else if (t >= len)
                    {
                        t = len;
                        s.clip.SampleAnimation(gameObject, t);
                        if (mode != WrapMode.ClampForever) { s.enabled = false; s.time = 0f; }
                        continue;
                    }
                }
                s.clip.SampleAnimation(gameObject, t);
            }
        }
    }
}
