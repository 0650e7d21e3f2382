// Stand-in for Unity's RuntimeInitializeLoadType (UnityEngine): when a [RuntimeInitializeOnLoadMethod] runs.
using System;

namespace UnityEngine
{
    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        SubsystemRegistration = 4
    }
}
