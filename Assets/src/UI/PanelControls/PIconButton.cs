/*
 * A UXML-created element that styles itself as an icon button and invokes clicked on each click
 * through a Clickable manipulator added at creation.
 */
using System;

using UnityEngine;
using UnityEngine.UIElements;


public class PIconButton : VisualElement
{
    public class UxmlFactory: UxmlFactory<PIconButton, UxmlTraits> {}
    public new class UxmlTraits: VisualElement.UxmlTraits
    {
        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
            base.Init(ve, bag, cc);
            var ate = ve as PIconButton;
            (ate as VisualElement).AddManipulator(new Clickable(() => {ate.clicked?.Invoke();}));
            ate.AddToClassList("icon-button");

        }
	}


    public Action clicked;
}
