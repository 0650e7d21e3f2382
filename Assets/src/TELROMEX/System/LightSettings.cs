/*
 * Wraps a light-emitting POPObject and keeps its light values as options on the same object seen
 * as a SurfacedObject: f_intensity, c_LightColor, i_type, f_angle and i_lightcolortype. The
 * constructor reads the ConfigureLights JSON modifier, infers the light type, and seeds intensity
 * and colour when they are not yet stored. Property setters then push changes to the model's
 * self-luminous materials or to bulbs registered with AddBulb, depending on Type. The constructor
 * and most members use surf directly, so the wrapped object must be a SurfacedObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightSettings {
	private POPObject pobj;
	private SurfacedObject surf;
	public LightSourceControl lightSource;

	private List<BulbContainer> bulbs;

	#region PropsFromJson
	private System.Collections.Hashtable lightsConfig;
	public bool OnSelfLumineousMaterials
		=> lightsConfig != null && CUtility.TryGetBool(lightsConfig, "onSelfLumineousMaterials");
	/// <summary>
	/// Reads and writes the enable-light option. Without a surfaced object it reads as enabled and
	/// ignores writes.
	/// </summary>
	public bool LightEnabledByPobjOption {
		get
			=> surf != null ? surf.GetOptionEnableLight(true, "") : true;
		set
		{
			if (surf != null) {
				surf.SetOptionEnableLight(value, "");
			}
		}
	}
	#endregion
	/// <summary>
	/// Set by GetStartIntensity for self-luminous configs. SetupStartLightColor does nothing unless
	/// this is true.
	/// </summary>
	bool restoreLightColorFromColors;

	const float defaultIntensityInLumens = 710;
	/// <summary>
	/// Clamped to 1..100 in the constructor, so the Intensity divisions never divide by zero.
	/// </summary>
	readonly int lightBulbsCount = 1;
	Color lightColor = Color.white;
	/// <summary>
	/// True until the first LightColor read, which loads the colour from the stored option.
	/// </summary>
	bool lightColorChanged = true;


	/// <summary>
	/// Type inference runs only when no type is passed in. A config that mentions lightbulb gives
	/// Bulbs; one that mentions onSelfLumineousMaterials gives Model, and Model wins if both
	/// appear.
	/// </summary>
	public LightSettings(POPObject _pobj, LightSourceType _type = LightSourceType.None) {
		pobj = _pobj;
		surf = _pobj as SurfacedObject;
		lightSource = _pobj as LightSourceControl;
		Type = _type;
		string jsonConfig;
		if (pobj.TryGetValueFromModifers("ConfigureLights", out jsonConfig)) {
			if (!string.IsNullOrEmpty(jsonConfig) && Type == LightSourceType.None) {
				if (jsonConfig.Contains("lightbulb"))
					Type = LightSourceType.Bulbs;
				if (jsonConfig.Contains("onSelfLumineousMaterials"))
					Type = LightSourceType.Model;
			}
			lightsConfig = JSON.JsonDecodeH(jsonConfig);
		}

		// The bulb count is set before Intensity because the setter divides by it. For example, a
		// start value of 2130 with 3 bulbs stores 710.
		lightBulbsCount = Mathf.Clamp(pobj.lot != null ? CUtility.ToInt(pobj.lot.Get2DModifierValue("LightDummiesCount", "1"), 1) : 1, 1, 100);
		if (!surf.HasOption(f_intensity))
			Intensity = GetStartIntensity();
		// The colour is seeded after the intensity because the colour preview turns black below
		// intensity 1.
		if (!surf.HasOption("c_LightColor"))
			LightColor = GetStartColor();
	}
	/// <summary>
	/// Takes the colour from the last f_LightCoef_ option whose trailing id names a material that
	/// has a modifier; for example, f_LightCoef_12 gives id 12. When there are no such options, it
	/// takes the colour of the first material whose props contain type=SelfLuminous.
	/// </summary>
	public void SetupStartLightColor() {
		if (OnSelfLumineousMaterials && restoreLightColorFromColors) {
			var fromCoefByNameId = surf.GetOptionsByContainsName("f_LightCoef_");
			if (fromCoefByNameId != null && fromCoefByNameId.Count > 0) {
				foreach (var option in fromCoefByNameId) {
					var ids = option.Key.Split('_');
					var matId = ids[ids.Length - 1];
					var matConts = surf.GetMatWithId(matId);
					if (matConts != null && matConts.mod != null) {
						LightColor = matConts.mod.color;
					}
				}
			} else if (surf._matsOfFurniture != null) {
				foreach (var mc in surf._matsOfFurniture) {
					var matConts = mc.Value;
					if (matConts != null && matConts.mod != null && matConts.mod.props.Contains("type=SelfLuminous")) {
						LightColor = matConts.mod.color;
						break;
					}
				}
			}
		}
	}
	Color GetStartColor() => lightsConfig.TryGetColorOrTemp("color", ColorHelper.RGBFromTemp(5000));
	/// <summary>
	/// Sources are tried in this order. A config that failed to decode gives 710 and a warning. A
	/// self-luminous config gives the first f_LightCoef_ value, or else the config's intensity.
	/// Otherwise the first lightbulb entry whose lot and InitParameters resolve gives its intensity
	/// times the bulb count. If none of these apply, 710.
	/// </summary>
	float GetStartIntensity() {
		if (lightsConfig == null) {
			Debug.LogWarningFormat("Error deserialize ConfigureLights from lot {0}", pobj.lot != null ? pobj.lot.id : "NULL");
			return defaultIntensityInLumens;
		}
		if (OnSelfLumineousMaterials) {
			restoreLightColorFromColors = true;
			var fromCoefByNameId = surf.GetOptionsByContainsName("f_LightCoef_");
			if (fromCoefByNameId != null && fromCoefByNameId.Count > 0) {
				foreach (var option in fromCoefByNameId) {
					return CUtility.ToFloat(option.Value, defaultIntensityInLumens);
				}
			} else {
				return CUtility.TryGetFloat(lightsConfig, "intensity", defaultIntensityInLumens);
			}

		}

		foreach (var key in lightsConfig.Keys) {
			var lightTypesCfgValues = lightsConfig[key] as System.Collections.Hashtable;
			if (lightTypesCfgValues != null) {
				foreach (var ltypeKey in lightTypesCfgValues.Keys) {
					var light = lightTypesCfgValues[ltypeKey] as System.Collections.Hashtable;
					if (light != null && ltypeKey.Equals("lightbulb")) {
						Lot lotBulb = CatalogObjectStatic.FindLotById(light.TryGetString("lotId"));
						if (lotBulb == null) {
							Debug.Log("lotBulb is null by id " + light.TryGetString("lotId"));
							continue;
						}
						System.Collections.Hashtable hParams = JSON.JsonDecodeH(lotBulb.Get2DModifierValue("InitParameters"));
						if (hParams == null) {
							Debug.Log("hParams is null by " + lotBulb.Get2DModifierValue("InitParameters"));
							continue;
						}
						return CUtility.TryGetFloat(hParams, "intensity", defaultIntensityInLumens) * lightBulbsCount;
					}
				}
			}
		}
		return defaultIntensityInLumens;
	}
	#region LightProperties
	public LightSourceType Type {
		// An unset type reads as Model.
		get => (LightSourceType)surf.GetOption("i_type", (int)LightSourceType.Model);
		set => surf.SetOption("i_type", (int)value);
	}
	public float Intensity {
		// f_intensity holds one bulb's share. Example: a stored 710 with 3 bulbs reads as 2130.
		get => surf.GetOption(f_intensity, defaultIntensityInLumens) * lightBulbsCount;
		set {
			float val = value / lightBulbsCount;
			surf.SetOption(f_intensity, val);
			if (Type == LightSourceType.Model)
				surf.SetupDefaultMeshLightIntensityForAll(val);
			else if (Type == LightSourceType.Bulbs)
				ApplyChangesToBulbs();
		}
	}
	public float IntensityByOneBulb => Intensity / lightBulbsCount;
	public float IntensityPreview => surf.GetOptionEnableLight(true, "") ? Intensity : 0; 

	private const string f_intensity = "f_intensity";

	/// <summary>
	/// Only the first read goes to c_LightColor. Later reads return the cached field, which the
	/// setter and RestoreLightColor keep current.
	/// </summary>
	public Color LightColor {
		get {
			if (lightColorChanged) {
				lightColor = RestoreLightColor();
				lightColorChanged = false;
			}
			return lightColor;
		}
		set {
			lightColor = value;
			surf.SetOption("c_LightColor", value);
			ApplyPreviewColor();
		}
	}
	public Color RestoreLightColor() {
		lightColor = (Color)surf.GetOption("c_LightColor", Color.white);
		return lightColor;
	}

	#region Appliers
	/// <summary>
	/// A Model light recolours its SelfLuminous materials and reapplies them to the instance. A
	/// Bulbs light pushes colour and intensity to its registered bulbs.
	/// </summary>
	public void ApplyPreviewColor() {
		if (Type == LightSourceType.Model) {
			surf.SetupColorForAllMats(LightColorPreview, "SelfLuminous", false);
			if (surf.instanceGO != null)
				surf.OnlySetupMatsConfigs(surf.instanceGO, false);
		} else if (Type == LightSourceType.Bulbs)
			ApplyChangesToBulbs();
		surf.ChooseColor();
		if (lightSource != null) {
			lightSource.DummyColor = LightColorPreview;
			lightSource.UpdateDummyMaterialColor();
		}
	}

	#endregion

	/// <summary>
	/// Reads as black when the light is disabled or its intensity is below 1.
	/// </summary>
	public Color LightColorPreview => surf.GetOptionEnableLight(true, "") && Intensity >= 1 ? LightColor : Color.black;

	public int Temperature {
		get => ColorHelper.TempFromRGB(LightColor, 2700);
		set => LightColor = ColorHelper.RGBFromTemp(value);
	}


	public float Angle {
		get => surf.GetOption("f_angle", 180f);
		set {
			surf.SetOption("f_angle", value);
			if (lightSource != null) {
				lightSource.UpdateDummyLinePoints();
			}
		}
	}

	public LightColorType ColorType {
		get => (LightColorType)surf.GetOption("i_lightcolortype", (int)LightColorType.Temperature);
		set => surf.SetOption("i_lightcolortype", (int)value);
	}

	#endregion

	#region for Bulbs
	public void AddBulb(BulbContainer bulb) {
		if (bulbs == null) {
			bulbs = new List<BulbContainer>();
		}
		bulbs.Add(bulb);
	}
	/// <summary>
	/// Each bulb gets the preview colour and the per-bulb intensity. Null or destroyed entries are
	/// skipped.
	/// </summary>
	public void ApplyChangesToBulbs() {
		if (bulbs == null || bulbs.Count <= 0) {
			return;
		}
		float val = IntensityByOneBulb;
		for (int i = 0; i < bulbs.Count; i++)
		{
			if (bulbs[i] == null) continue;
			bulbs[i].ApplyColor(LightColorPreview);
			bulbs[i].intensity = val;
		}
	}

	#endregion
}
