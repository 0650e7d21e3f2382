/*
 * Shows a panel for editing a material container's texture size, offset and rotation. SetContainer
 * opens it at the mouse, stores the container and callbacks, and fills the fields. Each submit
 * handler updates the shared container, then reports through onChange. Size and offset changes
 * send a new container holding a cloned mod, while rotation sends the stored container itself.
 * Disabling the panel restores the parent group's interactivity and runs onClose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MaterialAdditionalSettingsGUI : MonoBehaviour
{
	public InputField size_x;

	public InputField size_y;

	public InputField offset_x;

	public InputField offset_y;

	public InputField rotation;

	public Toggle tgOverrideScale;

	public CanvasGroup matGUICG;

	private ChangeMatContainer cmc;

	private Action onClose;

	private Action<ChangeMatContainer> onChange;

	private Action<KeyValuePair<string, bool>> updateLotsOverrideScaleValue;

	public bool IsActive => base.gameObject.activeSelf;

	/// <summary>
	/// Blocks input to the parent material group while this panel is open.
	/// </summary>
	private void OnEnable()
	{
		matGUICG.interactable = false;
	}

	/// <summary>
	/// onClose is cleared after it runs, so each close fires it at most once.
	/// </summary>
	private void OnDisable()
	{
		matGUICG.interactable = true;
		onClose?.Invoke();
		onClose = null;
	}

	public void Close()
	{
		base.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// The object is activated before any fields are stored, so OnEnable runs first.
	/// </summary>
	public void SetContainer(ChangeMatContainer _cmc, Action<ChangeMatContainer> _onChange, Action<KeyValuePair<string, bool>> _updateLotsOverrideScaleValue = null, Action _onClose = null)
	{
		base.gameObject.SetActive(value: true);
		SetPos();
		cmc = _cmc;
		onChange = _onChange;
		onClose = _onClose;
		updateLotsOverrideScaleValue = _updateLotsOverrideScaleValue;
		size_x.text = cmc.size_precent.x.ToString("f1");
		size_y.text = cmc.size_precent.y.ToString("f1");
		offset_x.text = cmc.offset_percent.x.ToString("f1");
		offset_y.text = cmc.offset_percent.y.ToString("f1");
		rotation.text = cmc.rotate;
		if (tgOverrideScale != null)
		{
			tgOverrideScale.gameObject.SetActive(HiddenControlPanel.AdministaratorModeEnabled || ProfileManager.HasSettings("EditLot"));
			tgOverrideScale.isOn = cmc.overrideScale;
		}
	}

	/// <summary>
	/// Keeps the panel's scaled half-height plus 20 px from the top and bottom edges. For example,
	/// height 400, scale 1 and a 1080 px screen give a y between 220 and 860.
	/// </summary>
	private void SetPos()
	{
		Vector3 mousePosition = InputVCR.handler.mousePosition;
		RectTransform rectTransform = (RectTransform)base.transform;
		mousePosition.y = Mathf.Clamp(mousePosition.y, rectTransform.sizeDelta.y * 0.5f * rectTransform.lossyScale.y + 20f, (float)Screen.height - rectTransform.sizeDelta.y * 0.5f * rectTransform.lossyScale.y - 20f);
		rectTransform.position = mousePosition;
	}

	/// <summary>
	/// Input is a percentage. For example, "50" gives 0.5, and with koftile 2 the stored size.x
	/// becomes 1 / (0.5 × 2) = 1.
	/// </summary>
	public void OnSizeXSubmit(string _s)
	{
		if (FUtilities.FloatTryParse(ref _s, out var result))
		{
			result *= 0.01f;
			result = Mathf.Clamp(result, 0.001f, 10000f);
			// sSX is read before and written back after, so the assignments leave it unchanged.
			string sSX = cmc.sSX;
			cmc.size.x = 1f / (result * cmc.mmConfig.koftile);
			cmc.mod.textureScale = cmc.size;
			cmc.sSX = sSX;
		}
		// Runs even when parsing fails, so the current values are still sent.
		ApplyNewSize();
	}

	public void OnSizeYSubmit(string _s)
	{
		if (FUtilities.FloatTryParse(ref _s, out var result))
		{
			result *= 0.01f;
			result = Mathf.Clamp(result, 0.001f, 1000f);
			string sSY = cmc.sSY;
			cmc.size.y = 1f / (result * cmc.mmConfig.koftile);
			cmc.mod.textureScale = cmc.size;
			cmc.sSY = sSY;
		}
		ApplyNewSize();
	}

	public void OnOverrideScaleChange(bool val)
	{
		cmc.overrideScale = val;
		updateLotsOverrideScaleValue?.Invoke(new KeyValuePair<string, bool>(cmc.mmConfig.id, val));
	}

	/// <summary>
	/// onChange receives a new container with a cloned mod rather than the one being edited.
	/// </summary>
	private void ApplyNewSize()
	{
		ChangeMatContainer cChangeMatContainer = new ChangeMatContainer(cmc.mmConfig, cmc.overrideScale, cmc.IsUnsupportedType)
		{
			mod = cmc.mod.Clone()
		};
		cChangeMatContainer.setupedLot = cmc.setupedLot;
		onChange?.Invoke(cChangeMatContainer);
	}

	public void OnOffsetXSubmit(string _s)
	{
		if (FUtilities.FloatTryParse(ref _s, out var result))
		{
			result *= 0.01f;
			string sOX = cmc.sOX;
			cmc.offset.x = result;
			cmc.sOX = sOX;
		}
		ApplyNewOffset();
	}

	public void OnOffsetYSubmit(string _s)
	{
		if (FUtilities.FloatTryParse(ref _s, out var result))
		{
			result *= 0.01f;
			string sOY = cmc.sOY;
			cmc.offset.y = result;
			cmc.sOY = sOY;
		}
		ApplyNewOffset();
	}

	private void ApplyNewOffset()
	{
		cmc.mod.textureOffset = cmc.offset;
		ApplyNewSize();
	}

	/// <summary>
	/// Unlike size and offset, the rotation handler sends nothing on a parse failure.
	/// </summary>
	public void OnRotationSubmit(string _s)
	{
		if (FUtilities.FloatTryParse(ref _s, out var result))
		{
			cmc.mod.mapingRotate = result;
			onChange?.Invoke(cmc);
		}
	}
}
