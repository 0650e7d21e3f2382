// Stand-in for Unity's BaseRaycaster (UnityEngine.EventSystems): a component that finds what a pointer is over; the EventSystem asks every active one.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        /// <summary>
        /// Null by default here; abstract in Unity.
        /// </summary>
        public virtual Camera eventCamera => null;
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;
    }
}
