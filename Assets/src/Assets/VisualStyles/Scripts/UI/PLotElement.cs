/*
 * A plain VisualElement that can be created from UXML and carries a public clicked action; its
 * traits add no attributes.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class PLotElement : VisualElement {
	public class UxmlFactory : UxmlFactory<PLotElement, UxmlTraits> { }

	public new class UxmlTraits : VisualElement.UxmlTraits
	{
		public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
		{
			base.Init(ve, bag, cc);
		}
	}

	public System.Action clicked;

}
