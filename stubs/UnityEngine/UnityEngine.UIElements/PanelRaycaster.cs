// Stand-in for Unity's PanelRaycaster (UnityEngine.UIElements): the EventSystem's raycaster of a UI Toolkit panel: the pointer is
// over the panel where one of its elements is picked, or anywhere while one of its elements has captured the mouse.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UIElements
{
    internal sealed class PanelRaycaster : BaseRaycaster
    {
        internal RuntimePanel panel;

        public override int sortOrderPriority => 0;
        public override int renderOrderPriority => int.MaxValue;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (panel == null) return;
            bool captured = MouseCaptureController.captured is VisualElement c && c.panel == panel;
            if (!captured && panel.PickAll(panel.ScreenToPanel(eventData.position), null) == null) return;
            resultAppendList.Add(new RaycastResult { gameObject = gameObject, module = this, screenPosition = eventData.position, index = resultAppendList.Count });
        }
    }
}
