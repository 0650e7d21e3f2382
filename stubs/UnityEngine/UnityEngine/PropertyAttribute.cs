// Stand-in for Unity's PropertyAttribute (UnityEngine): base of inspector attributes, held only.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }
}
