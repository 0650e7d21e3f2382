// Stand-in for Unity's StandaloneInputModule (UnityEngine.EventSystems): the default input module a scene's EventSystem carries.
namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : BaseInputModule
    {
    }
}
