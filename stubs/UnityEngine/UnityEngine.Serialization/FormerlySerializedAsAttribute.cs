// Stand-in for Unity's FormerlySerializedAsAttribute (UnityEngine.Serialization): old field name hint, held only.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}
