// Stand-in for Unity's HideInInspector (UnityEngine): editor hint, held only.
using System;

namespace UnityEngine
{
    public sealed class HideInInspector : Attribute
    {
    }
}
