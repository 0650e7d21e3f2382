// Stand-in for Unity's Skybox (UnityEngine): a camera's own sky material; nothing is drawn.
namespace UnityEngine
{
    public sealed class Skybox : Behaviour
    {
    }
}
