// Stand-in for Unity's UIBehaviour (UnityEngine.EventSystems): base MonoBehaviour of uGUI components with overridable lifecycle methods and the RectTransform size change notice.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }

        internal void RectTransformDimensionsChanged() { OnRectTransformDimensionsChange(); }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}
