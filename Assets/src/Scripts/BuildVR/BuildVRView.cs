/*
 * Settings panel for a flat's VR build. On enable it fills the quality dropdown from the tariff's
 * bake qualities and selects the entry whose alias matches the flat's saved alias. It also syncs
 * the live-mirrors toggle. The handlers write choices back to the flat settings or
 * WalkLiteSettings, apply light intensity or start an export.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildVRView : WidgetCommonElement {

	public InputField ifDistributedLightIntesity;
	public TMP_Dropdown quality;
	public Toggle live_mirrors;

	#region Public Methods
	#region Unity lifecycle methods
	public override void OnEnable() {
		base.OnEnable();

		//  Set Up Bake Quality
		if (StoreManager.Tariff.BakeQualities != null && StoreManager.Tariff.BakeQualities.Length > 0) {
			// Shown only when the tariff lists at least one quality; when no alias matches, the
			// loop selects nothing.
			quality.gameObject.SetActive(true);
			quality.ClearOptions();
			List<TMP_Dropdown.OptionData> lstData = new List<TMP_Dropdown.OptionData>();
			foreach (var item in StoreManager.Tariff.BakeQualities) {
				lstData.Add(new TMP_Dropdown.OptionData(item.caption));
			}
			quality.AddOptions(lstData);

			// Dropdown indices match BakeQualities indices because options were added in array
			// order, which OnChangeBakeQuality also relies on.
			for (int i = 0; i < StoreManager.Tariff.BakeQualities.Length; i++)
			{
				if (StoreManager.Tariff.BakeQualities[i].alias.Equals(currentFlat.wSettings.bakeVRBQAlias)) {
					quality.SetValue(i);
					break;
				}
			}
		} else {
			quality.gameObject.SetActive(false);
		}

		//  Set To Mirror 'Real-Time'
		live_mirrors.SetValue(!WalkLiteSettings.disableRealMirrors);
	}
    #endregion

    //  Apply Distributed Light Intesity
    public void ApplyLight()
	{
		// Empty or missing input is ignored.
		if (ifDistributedLightIntesity == null || string.IsNullOrEmpty(ifDistributedLightIntesity.text))
		{
			return;
		}

		float intensity = 150;
		float.TryParse(ifDistributedLightIntesity.text, out intensity);
		
		// Busy stays true until the coroutine's completion callback clears it and shows the hint.
		UGlobalParameters.Busy = true;
		CommonHelper.RunCoroutine(HiddenControlPanel.ApplyDistributedLight(currentFlat, intensity),()=> {
			UGlobalParameters.Busy = false;
			UITHintManager.ShowHint("Applied new distributed light intensity done!");
		});
	}

	//  Export To BuildVR
	public void ExportBuildVR() {
		HiddenControlPanel.ExportWidget(currentFlat, HiddenControlPanel.GUIWidgetPage.BuildVR, () => { });
	}

	//  Disable Mirrors
	public void OnDisableMirrors(bool _value)
	{
		// The toggle shows mirrors as on, so the inverse is stored in disableRealMirrors, matching
		// how OnEnable sets the toggle.
		WalkLiteSettings.disableRealMirrors = !_value;
	}

	//  On Change Bake Quality
	public void OnChangeBakeQuality(int _i) {
		// An out-of-range index or a missing list only logs and leaves the saved alias unchanged.
		if (StoreManager.Tariff.BakeQualities != null && _i >= 0 && _i < StoreManager.Tariff.BakeQualities.Length) {
			currentFlat.wSettings.bakeVRBQAlias = StoreManager.Tariff.BakeQualities[_i].alias;
			return;
		}
		Debug.Log("Can't setup bake quality!");
	}
	#endregion
}
