/*
 * A toggle that can be created from UXML. It flips Value on mouse up and raises onValueChanged
 * with the new value. Setting Value adds or removes the selected USS classes on the element and on
 * its child named "icon", which is found lazily and tagged with the icon class. A hover class goes
 * on the icon only while the toggle is off.
 */
using System;
using UnityEngine.UIElements;
public class PIconToggleElement : VisualElement, IToggle {
	public new class UxmlFactory : UxmlFactory<PIconToggleElement, UxmlTraits> { }
	public new class UxmlTraits : VisualElement.UxmlTraits {
		UxmlBoolAttributeDescription m_Value = new UxmlBoolAttributeDescription { name = "Value", defaultValue = false };
	}

	public new static readonly string ussClassName = "pop-common-element";
	public static readonly string ussClassNameSelected = ussClassName + "--selected";
	public static readonly string ussClassNameIcon = ussClassName + "-icon";
	/// <summary>
	/// Resolves to "pop-common-element-icon--selected"; the hovered class below ends in "--hovered"
	/// instead.
	/// </summary>
	public static readonly string ussClassNameIconSlected = ussClassNameIcon + "--selected";
	public static readonly string ussClassNameIconHovered = ussClassNameIcon + "--hovered";

	private VisualElement checkMark_local;
	private VisualElement m_CheckMark
	{
		get
		{
			// While no "icon" child is found the field stays null, so the lookup repeats on each
			// access.
			if(checkMark_local == null)
			{
				checkMark_local = this.Q<VisualElement>("icon");
				if(checkMark_local != null)
					checkMark_local.AddToClassList(ussClassNameIcon);
			}
			return checkMark_local;
		}
		set { checkMark_local = value; }
	}

	bool m_value;
	public bool Value
	{
		get { return m_value; }
		set
		{
			m_value = value;
			if(m_value)
			{
				if(m_CheckMark != null)
					m_CheckMark.AddToClassList(ussClassNameIconSlected);
				this.AddToClassList(ussClassNameSelected);
			}
			else
			{
				if(m_CheckMark != null)
					m_CheckMark.RemoveFromClassList(ussClassNameIconSlected);
				this.RemoveFromClassList(ussClassNameSelected);
			}
		}
	}
	public Action<bool> onValueChanged;

	public PIconToggleElement() {
		RegisterCallback<MouseUpEvent>(OnMouseUp);
		RegisterCallback<MouseEnterEvent>(OnMouseEnter);
		RegisterCallback<MouseLeaveEvent>(OnMouseExit);
	}

	public void OnMouseUp(MouseUpEvent ev) {
		Value = !this.Value;
		onValueChanged?.Invoke(this.Value);
	}

	public virtual void OnMouseEnter(MouseEnterEvent ev) {
		if(!this.Value && m_CheckMark != null)
			m_CheckMark.AddToClassList(ussClassNameIconHovered);
	}

	/// <summary>
	/// Removes the hover class whatever the value, since a click while hovered turns Value on
	/// without clearing it.
	/// </summary>
	public virtual void OnMouseExit(MouseLeaveEvent ev) {
		if(m_CheckMark != null)
			m_CheckMark.RemoveFromClassList(ussClassNameIconHovered);
	}

	/// <summary>
	/// Unlike a click, SetValue raises onValueChanged only when asked, so code can sync the toggle
	/// without triggering its own handler again.
	/// </summary>
	public void SetValue(bool val, bool callOnValueChageEvent = false) {
		Value = val;
		if(callOnValueChageEvent)
			onValueChanged?.Invoke(this.Value);
	}

	public void SetValueChangedCallback(Action<bool> callback) {
		onValueChanged += callback;
	}
}
