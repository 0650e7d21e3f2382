// Stand-in for Unity's AnisotropicFiltering (UnityEngine): quality setting, held only.
namespace UnityEngine
{
    public enum AnisotropicFiltering
    {
        Disable,
        Enable,
        ForceEnable
    }
}
