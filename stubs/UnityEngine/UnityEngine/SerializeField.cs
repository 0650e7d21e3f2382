// Stand-in for Unity's SerializeField (UnityEngine): marks a field as saved and copied by Instantiate.
using System;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute
    {
    }
}
