/*
 * Runs the settings panel for exporting a 360-degree view widget of currentFlat. GetSettings
 * copies currentFlat.wSettings into the controls, and the Submit methods, property setters and
 * choosers write edits back, each calling HiddenControlPanel.UpdateWidgetSettings. Resolution, cut
 * and camera edits also refresh the camera position or the clip frame. OnEnable defers
 * SetStartData by one frame and subscribes to team-settings updates. OnDisable drops the cut
 * preview, clears the task prefix, closes the sun settings and unsubscribes. OnCutParametersChange
 * builds or drops the section preview according to showPreview. The canvas group is disabled
 * during catalog loads and exports and re-enabled in their callbacks.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoundView : WidgetCommonElement
{
	public Toggle enableWallCut;

	public Toggle enableBG;

	public Toggle enableLight;

	public Toggle previewToggle;

	public InputField res_x;

	public InputField res_y;

	public InputField sectionHeight;

	public InputField camRotation;

	public InputField camAltitude;

	public InputField framesCount;

	public CanvasGroup canvGroup;

	public Sprite whiteTex;

	public Image sectionTexture;

	public Image sectionColor;

	public RectTransform sunRect;

	public Button chooseBGColor;

	public Button previewButton;

	public TextMeshProUGUI publishPrice;

	public TMP_Dropdown quality;

	protected override void OnSwitchFloor(Floor floor)
	{
		// Reopens the View360 page for the new floor's flat, then re-enables the panel and
		// reapplies the cut preview once that finishes.
		HiddenControlPanel.SwitchToPage(floor.myFlat, HiddenControlPanel.GUIWidgetPage.View360, delegate
		{
			canvGroup.interactable = true;
			OnCutParametersChange();
		});
	}

	public override void OnEnable()
	{
		base.OnEnable();
		CommonHelper.WaitForFrame(SetStartData);
		ProfileManager.OnTeamSettingsUpdate += OnTeamSettingsUpdate;
	}

	private void OnTeamSettingsUpdate()
	{
		GetSettings();
	}

	private void SetStartData()
	{
		GetSettings();
		// Global UI stays disabled until the View360 page switch completes.
		GLobalUI.enableGlobalUI = false;
		HiddenControlPanel.SwitchToPage(currentFlat, HiddenControlPanel.GUIWidgetPage.View360, delegate
		{
			GLobalUI.enableGlobalUI = true;
			OnCutParametersChange();
		});
		OnShowSunSettings();
		previewToggle.SetValue(showPreview);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		CutPreparer.Drop();
		POPObject.TaskActionPrefix = string.Empty;
		URGui.handler.sunGUI.CloseSettings();
		ProfileManager.OnTeamSettingsUpdate -= OnTeamSettingsUpdate;
		HiddenControlPanel.OnStopGUIWidgetPage();
	}

	private void GetSettings()
	{
		HiddenControlPanel.InitWidgetSettings(currentFlat, reset: false);
		// Fields with focus are skipped, so a refresh such as a team-settings update does not
		// overwrite text the user is typing.
		if (!res_x.isFocused)
		{
			res_x.text = HiddenControlPanel.LimitFloatString(currentFlat.wSettings.s360Width, 0f, HiddenControlPanel.wSettingsLimits.max360Width);
		}
		if (!res_y.isFocused)
		{
			res_y.text = HiddenControlPanel.LimitFloatString(currentFlat.wSettings.s360Height, 0f, HiddenControlPanel.wSettingsLimits.max360Height);
		}
		if (!sectionHeight.isFocused)
		{
			sectionHeight.text = FUtilities.StringToRealString(currentFlat.wSettings.cut360Height);
		}
		enableBG.isOn = currentFlat.wSettings.usePNG360;
		// The stored flag is inverted: the toggle is on when disableLight360 is false.
		enableLight.isOn = !currentFlat.wSettings.disableLight360;
		if (!camRotation.isFocused)
		{
			camRotation.text = currentFlat.wSettings.camAnX;
		}
		if (!camAltitude.isFocused)
		{
			camAltitude.text = currentFlat.wSettings.camAnY;
		}
		enableWallCut.isOn = currentFlat.wSettings.cut360;
		if (!framesCount.isFocused)
		{
			framesCount.text = currentFlat.wSettings.framesCount;
		}
		// The stored hex colour is applied to both the swatch and the matUpWalls material, and the
		// swatch texture is taken from that material.
		sectionColor.color = (MaterialsManager.matUpWalls.color = ColorHelper.RGBFromHex(currentFlat.wSettings.cutPlaneHexColor));
		FUtilities.SetTextureToImage(sectionTexture, MaterialsManager.matUpWalls.mainTexture as Texture2D, false);
		if (previewButton != null)
		{
			// The preview button appears only when the 360 widget has a price above zero.
			previewButton.gameObject.SetActive(StoreManager.widget360 != null && StoreManager.widget360.Price > 0f);
		}
		if (StoreManager.allGoods != null && StoreManager.WidgetPublish360Price > 0f)
		{
			publishPrice.gameObject.SetActive(value: true);
			publishPrice.text = string.Format(LanguageManager.GetTranslateWord("plan publish price"), StoreManager.WidgetPublish360Price, StoreManager.Currency);
		}
		else
		{
			publishPrice.gameObject.SetActive(value: false);
		}
		// The quality dropdown is hidden when the tariff lists no widget qualities. Otherwise the
		// options follow the tariff's order, and the one whose alias matches s360RCAlias is
		// selected. With no match, the current value stays.
		if (StoreManager.Tariff.RenderQualitiesWidget != null && StoreManager.Tariff.RenderQualitiesWidget.Length != 0)
		{
			quality.transform.parent.gameObject.SetActive(value: true);
			quality.ClearOptions();
			List<TMP_Dropdown.OptionData> list = new List<TMP_Dropdown.OptionData>();
			StoreManager.RenderQuality[] renderQualitiesWidget = StoreManager.Tariff.RenderQualitiesWidget;
			foreach (StoreManager.RenderQuality renderQuality in renderQualitiesWidget)
			{
				list.Add(new TMP_Dropdown.OptionData(renderQuality.caption));
			}
			quality.AddOptions(list);
			for (int i = 0; i < StoreManager.Tariff.RenderQualitiesWidget.Length; i++)
			{
				if (StoreManager.Tariff.RenderQualitiesWidget[i].alias.Equals(currentFlat.wSettings.s360RCAlias))
				{
					quality.SetValue(i);
					break;
				}
			}
		}
		else
		{
			quality.transform.parent.gameObject.SetActive(value: false);
		}
	}

	public void OnPreviewChange(bool _val)
	{
		showPreview = _val;
		OnCutParametersChange();
	}

	private void SwitchPreview()
	{
		if (previewToggle != null)
		{
			previewToggle.isOn = !previewToggle.isOn;
		}
	}

	private void OnCutParametersChange()
	{
		// Sets the task prefix that OnDisable resets to empty.
		POPObject.TaskActionPrefix = "uploadwidget";
		if (showPreview)
		{
			CutPreparer.Prepare(CUtility.ToFloat(currentFlat.wSettings.cut360Height, 1.4f), currentFlat.wSettings.cut360, true);
		}
		else
		{
			CutPreparer.Drop();
		}
	}

	public void OnShowSunSettings()
	{
		// Moves the shared sun settings panel into sunRect as its first child and opens it with
		// the current lighting state.
		Component component = URGui.handler.sunGUI.transform as RectTransform;
		component.transform.SetParent(sunRect, worldPositionStays: false);
		component.transform.SetAsFirstSibling();
		component.gameObject.SetActive(value: true);
		URGui.handler.sunGUI.ShowSettings(!currentFlat.wSettings.disableLight360);
	}

	public void OnChangeRenderQuality(int _i)
	{
		// _i indexes RenderQualitiesWidget in the same order GetSettings added the options.
		currentFlat.wSettings.s360RCAlias = StoreManager.Tariff.RenderQualitiesWidget[_i].alias;
		HiddenControlPanel.UpdateWidgetSettings();
	}

	private void UpdateNumericText()
	{
		sectionHeight.text = FUtilities.StringToRealString(currentFlat.wSettings.s360RCAlias);
	}

	public void ChooseBGColor(Image img)
	{
		if (!(img == null))
		{
			// Only the image colour changes here; nothing is written to wSettings.
			POPColorChooser.CreateColorChooser(img.color, delegate(Color _c)
			{
				img.color = _c;
			}, null);
		}
	}

	public void ChooseSectionColor(Image img)
	{
		if (!(img == null))
		{
			POPColorChooser.CreateColorChooser(img.color, delegate(Color _c)
			{
				// The first callback updates the swatch and slice material live. The second stores
				// the image's final colour as hex and saves the settings.
				img.color = _c;
				UGlobalParameters.sliceColor = _c;
				MaterialsManager.SetupSliceColor(currentFlat, _c);
			}, delegate
			{
				currentFlat.wSettings.cutPlaneHexColor = ColorHelper.HexFromRGB(img.color);
				HiddenControlPanel.UpdateWidgetSettings();
			});
		}
	}

	public void ChooseSectionMaterial()
	{
		// The panel stays disabled until OnCloseCatalog re-enables it.
		canvGroup.interactable = false;
	}

	private void OnResetTexture()
	{
		sectionTexture.sprite = whiteTex;
		sectionTexture.color = Color.white;
		// The default material lot takes the swatch colour only for the SetupSliceColor call, then
		// is set back to white.
		Lot defaultMaterialLot = CatalogObjectStatic.DefaultMaterialLot;
		defaultMaterialLot.color = sectionColor.color;
		MaterialsManager.SetupSliceColor(currentFlat, defaultMaterialLot);
		defaultMaterialLot.color = Color.white;
	}

	private void OnLotClick(LotElement _el)
	{
		if (!(_el == null))
		{
			// Lots with a plan image must load their source texture before the slice can use it,
			// so the panel is locked during the load. Colour-only lots are applied at once.
			if (!string.IsNullOrEmpty(_el.myLot.planImageURL))
			{
				canvGroup.interactable = false;
				CommonHelper.RunCoroutine(_el.myLot.LoadSourceTex(false), delegate
				{
					canvGroup.interactable = true;
					sectionColor.color = _el.myLot.color;
					FUtilities.SetTextureToImage(sectionTexture, _el.myLot.sourceTexture as Texture2D, false);
					MaterialsManager.SetupSliceColor(currentFlat, _el.myLot);
					currentFlat.wSettings.cutPlaneHexColor = ColorHelper.HexFromRGB(_el.myLot.color);
					currentFlat.wSettings.cutPlaneLotId = _el.myLot.id;
					HiddenControlPanel.UpdateWidgetSettings();
				});
			}
			else
			{
				sectionColor.color = _el.myLot.color;
				MaterialsManager.SetupSliceColor(currentFlat, _el.myLot.color);
				currentFlat.wSettings.cutPlaneHexColor = ColorHelper.HexFromRGB(_el.myLot.color);
				currentFlat.wSettings.cutPlaneLotId = _el.myLot.id;
				HiddenControlPanel.UpdateWidgetSettings();
			}
		}
	}

	private void OnCloseCatalog()
	{
		canvGroup.interactable = true;
	}

	public void StartExportPreview()
	{
		canvGroup.interactable = false;
		HiddenControlPanel.ExportWidgetPreview(currentFlat, HiddenControlPanel.GUIWidgetPage.View360, delegate
		{
			canvGroup.interactable = true;
		});
	}

	public void StartExport()
	{
		canvGroup.interactable = false;
		// The clip frame is hidden during export and shown again afterwards at the stored width
		// and height.
		RenderClipFrameDrawer.Enable(enable: false);
		HiddenControlPanel.ExportWidget(currentFlat, HiddenControlPanel.GUIWidgetPage.View360, delegate
		{
			canvGroup.interactable = true;
			StatusManager.CheckNow();
			RenderClipFrameDrawer.Enable(enable: true, currentFlat.wSettings.s360Width, currentFlat.wSettings.s360Height);
		});
	}

	public bool onEnableLight
	{
		get
		{
			return !currentFlat.wSettings.disableLight360;
		}
		set
		{
			// Because the stored flag is inverted, equality here means the stored state disagrees
			// with value, so it is flipped and saved. The sun's visibility is updated on every
			// set.
			if (currentFlat.wSettings.disableLight360 == value)
			{
				currentFlat.wSettings.disableLight360 = !value;
				HiddenControlPanel.UpdateWidgetSettings();
			}
			SunControlGUI.ShowSun = value;
		}
	}

	public bool onEnableBG
	{
		get
		{
			return currentFlat.wSettings.usePNG360;
		}
		set
		{
			if (currentFlat.wSettings.usePNG360 != value)
			{
				currentFlat.wSettings.usePNG360 = value;
				HiddenControlPanel.UpdateWidgetSettings();
				// The background colour button is disabled while a PNG background is enabled.
				chooseBGColor.interactable = !value;
			}
		}
	}

	public bool onWallCutEnable
	{
		get
		{
			return currentFlat.wSettings.cut360;
		}
		set
		{
			if (currentFlat.wSettings.cut360 != value)
			{
				currentFlat.wSettings.cut360 = value;
				HiddenControlPanel.UpdateWidgetSettings();
				// Toggling the wall cut also moves the camera and rebuilds or drops the cut
				// preview.
				HiddenControlPanel.UpdateCameraPosition(currentFlat, HiddenControlPanel.GUIWidgetPage.View360);
				OnCutParametersChange();
			}
		}
	}

	public void SubmitCamRot()
	{
		// Camera angles are stored as the raw field text.
		currentFlat.wSettings.camAnX = camRotation.text;
		Debug.Log("Set camAnX " + currentFlat.wSettings.camAnX);
		HiddenControlPanel.UpdateCameraPosition(currentFlat, HiddenControlPanel.GUIWidgetPage.View360);
		HiddenControlPanel.UpdateWidgetSettings();
	}

	public void SubmitCamAltitude()
	{
		currentFlat.wSettings.camAnY = camAltitude.text;
		Debug.Log("Set camAnY " + currentFlat.wSettings.camAnY);
		HiddenControlPanel.UpdateCameraPosition(currentFlat, HiddenControlPanel.GUIWidgetPage.View360);
		HiddenControlPanel.UpdateWidgetSettings();
	}

	public void SubmitInput()
	{
		HiddenControlPanel.UpdateWidgetSettings();
	}

	public void SubmitXRes()
	{
		// The entered width is limited to 0..max360Width, then the same string goes to the
		// settings and back into the field. The clip frame is redrawn at the new size.
		res_x.text = (currentFlat.wSettings.s360Width = HiddenControlPanel.LimitFloatString(res_x.text, 0f, HiddenControlPanel.wSettingsLimits.max360Width));
		HiddenControlPanel.UpdateWidgetSettings();
		HiddenControlPanel.UpdateCameraPosition(currentFlat, HiddenControlPanel.GUIWidgetPage.View360);
		RenderClipFrameDrawer.Enable(enable: true, currentFlat.wSettings.s360Width, currentFlat.wSettings.s360Height);
	}

	public void SubmitYRes()
	{
		res_y.text = (currentFlat.wSettings.s360Height = HiddenControlPanel.LimitFloatString(res_y.text, 0f, HiddenControlPanel.wSettingsLimits.max360Height));
		HiddenControlPanel.UpdateWidgetSettings();
		HiddenControlPanel.UpdateCameraPosition(currentFlat, HiddenControlPanel.GUIWidgetPage.View360);
		RenderClipFrameDrawer.Enable(enable: true, currentFlat.wSettings.s360Width, currentFlat.wSettings.s360Height);
	}

	public void SubmitSwapResolution()
	{
		// Swaps the two field texts and stores them as width and height as they are, then
		// refreshes the camera and clip frame like the single-axis submits.
		string text = res_x.text;
		res_x.text = res_y.text;
		res_y.text = text;
		currentFlat.wSettings.s360Width = res_x.text;
		currentFlat.wSettings.s360Height = res_y.text;
		HiddenControlPanel.UpdateWidgetSettings();
		HiddenControlPanel.UpdateCameraPosition(currentFlat, HiddenControlPanel.GUIWidgetPage.View360);
		RenderClipFrameDrawer.Enable(enable: true, currentFlat.wSettings.s360Width, currentFlat.wSettings.s360Height);
	}

	public void SubmitSectionHeight()
	{
		float cutHeight = FUtilities.StringToFloat(sectionHeight.text);
		// The cut height is limited to the current floor's height. For example, 3.2 entered on a
		// floor 2.7 high becomes 2.7. The field is shown with at most three decimals, while the
		// setting stores float.ToString().
		cutHeight = Mathf.Clamp(cutHeight, 0f, currentFlat.currentFloor.Height);
		sectionHeight.text = FUtilities.FloatToString(cutHeight, "", true, "#0.###");
		currentFlat.wSettings.cut360Height = cutHeight.ToString();
		HiddenControlPanel.UpdateWidgetSettings();
		OnCutParametersChange();
	}

	public void SubmitFramesCount()
	{
		// Frame count text is limited to the 2..36 range and written to both the setting and the
		// field.
		framesCount.text = (currentFlat.wSettings.framesCount = HiddenControlPanel.LimitFloatString(framesCount.text, 2f, 36f));
		HiddenControlPanel.UpdateWidgetSettings();
	}
}
