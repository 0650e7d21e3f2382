// Stand-in for Unity's RaycastResult (UnityEngine.EventSystems): one UI object hit by a pointer raycast.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        GameObject m_GameObject;

        public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;

        public override string ToString()
        {
            // Unity instead tests module and its eventCamera.
            return gameObject == null ? "" : "Name: " + gameObject + "\nmodule: " + module + "\ndistance: " + distance + "\ndepth: " + depth;
        }
    }
}
