// Stand-in for Unity's ExecuteInEditMode (UnityEngine): editor hint, held only.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
