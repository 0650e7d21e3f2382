// Stand-in for Unity's SerializeReference (UnityEngine): marks a field saved by reference (copied by Instantiate).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute
    {
    }
}
