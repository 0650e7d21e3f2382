// Stand-in for Unity's MaterialGlobalIlluminationFlags (UnityEngine): lighting flags of a material, held only.
using System;

namespace UnityEngine
{
    [Flags]
    public enum MaterialGlobalIlluminationFlags
    {
        None = 0,
        RealtimeEmissive = 1,
        BakedEmissive = 2,
        AnyEmissive = 3,
        EmissiveIsBlack = 4
    }
}
