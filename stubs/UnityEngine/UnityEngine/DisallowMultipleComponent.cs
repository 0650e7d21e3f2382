// Stand-in for Unity's DisallowMultipleComponent (UnityEngine): editor hint, held only.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}
