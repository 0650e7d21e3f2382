using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LightSetupGUI : MonoBehaviour
{
	public Text dumName;

	public InputField ifRectIntensity;
	public InputField ifRectSizeU;
	public InputField ifRectSizeV;
	public Toggle tgAddRect;
	public Toggle tgRectDoubleSided;
	public Toggle tgRectInvisible;

	public InputField ifSphereRadius;
	public InputField ifSphereIntensity;
	public Toggle tgAddSphere;
	public Toggle tgSphereInvisible;

	public Image imgColor;

	LotEditGUI editUI;

	CanvasGroup cgMain;

	public void OnColorClick()
	{
		cgMain.interactable = false;
		// The main group is blocked while the chooser is open. Alpha is forced to 1.
		POPColorChooser.CreateColorChooser(imgColor.color, delegate (Color _c)
		{
			imgColor.color = new Color(_c.r,_c.g,_c.b, 1);
		}, delegate{ 
			cgMain.interactable = true;
		}, true, null, null);
	}

	public void Init(string _dumName, Hashtable obj, LotEditGUI _editUI)
	{
		dumName.text = _dumName;
		tgAddSphere.isOn = false;
		tgAddRect.isOn = false;

		editUI = _editUI;
		cgMain = editUI.ui.GetComponent<CanvasGroup>();

		// Only Hashtable values under vraySphere or vrayRectangle are read. When both exist, the
		// color comes from whichever the enumeration reaches last.
		foreach (String key in obj.Keys)
		{
			Hashtable ht = obj[key] as Hashtable;
			if (ht == null)
				continue;

			if (key.Equals("vraySphere"))
			{
				tgAddSphere.isOn = true;
				imgColor.color = CUtility.TryGetValue(ht, "color", "(1.0,1.0,1.0)").ToString().ParseColor();
				ifSphereIntensity.text = CUtility.TryGetFloat(ht, "intensity", 0).ToString();
				ifSphereRadius.text = CUtility.TryGetFloat(ht, "radius", 0.01f).ToString();
				tgSphereInvisible.isOn = CUtility.TryGetBool(ht, "invisible", true);
			}
			else if (key.Equals("vrayRectangle"))
			{
				tgAddRect.isOn = true;
				imgColor.color =  CUtility.TryGetValue(ht, "color", "(1.0,1.0,1.0)").ToString().ParseColor();
				ifRectIntensity.text = CUtility.TryGetFloat(ht, "intensity", 0).ToString();
				ifRectSizeU.text = CUtility.TryGetFloat(ht, "uSize", 0.01f).ToString();
				ifRectSizeV.text = CUtility.TryGetFloat(ht, "vSize", 0.01f).ToString();
				tgRectInvisible.isOn = CUtility.TryGetBool(ht, "invisible", true);
				tgRectDoubleSided.isOn = CUtility.TryGetBool(ht, "doubleSided", true);
			}
		}
	}

	private static float ParseOrDefault(string text, float fallback)
	{
		float value;
		// Parsing uses the current culture, as the ToString calls in Init do. Empty or unparsable
		// text gives the fallback.
		return float.TryParse(text, out value) ? value : fallback;
	}

	public Hashtable Serialize()
	{
		Hashtable fullData = new Hashtable();
		// The color is saved without alpha.
		string col = string.Format("({0},{1},{2})", imgColor.color.r, imgColor.color.g, imgColor.color.b);
		if(tgAddSphere.isOn)
		{
			Hashtable serData = new Hashtable();
			serData.Add("color", col);
			serData.Add("intensity", ParseOrDefault(ifSphereIntensity.text, 0));
			serData.Add("radius", ParseOrDefault(ifSphereRadius.text, 0.01f));
			serData.Add("invisible", tgSphereInvisible.isOn);
			// Segments, subdivs, reflections and speculars are fixed and not editable here.
			serData.Add("segments", 16);
			serData.Add("subdivs", 8);
			serData.Add("reflections", true);
			serData.Add("speculars", true);
			fullData.Add("vraySphere", serData);
		}
		if(tgAddRect.isOn)
		{
			Hashtable serData = new Hashtable();
			serData.Add("color", col);
			serData.Add("intensity", ParseOrDefault(ifRectIntensity.text, 0));
			serData.Add("uSize", ParseOrDefault(ifRectSizeU.text, 0.01f));
			serData.Add("vSize", ParseOrDefault(ifRectSizeV.text, 0.01f));
			serData.Add("invisible", tgRectInvisible.isOn);
			serData.Add("doubleSided", tgRectDoubleSided.isOn);
			serData.Add("noDecay", false);
			serData.Add("reflections", true);
			serData.Add("speculars", true);
			fullData.Add("vrayRectangle", serData);
		}
		// The spot light entry is written whatever the toggles say.
		Hashtable lt = new Hashtable();
		lt.Add("type", "Spot");
		lt.Add("range", 5.0f);
		lt.Add("spotAngle", 150.0f);
		lt.Add("intensity", 0.2f);
		lt.Add("color", col);
		fullData.Add("uLight", lt);
		return fullData;
	}
}
