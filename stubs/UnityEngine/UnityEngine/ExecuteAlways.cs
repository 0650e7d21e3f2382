// Stand-in for Unity's ExecuteAlways (UnityEngine): editor hint, held only.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute
    {
    }
}
