// Stand-in for Unity's Animator (UnityEngine): holds its parameters and the state last played; with no animator controllers in the build nothing moves.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        internal string m_State;
        internal float m_StateTime;

        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_State = stateName;
            m_StateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }
    }
}
