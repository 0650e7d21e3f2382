/*
 * Edits the light of the selected objects. SetObject rejects null or group multiselection, then
 * accepts objects whose catalog type is Light or LightSource, or which have LightSettingsData. It
 * loads the enabled flag, coefficient and colour from surfObj options into lSet and the controls.
 * The enable, intensity and colour handlers apply to every selected object whose IsLight is set.
 * They write to LightSettingsData for typed light sources and otherwise to SurfacedObject options.
 */
using UnityEngine;
using UnityEngine.UI;

public class LightSettingsUIModule : ObjUIModule
{
    public InputField lightIntensity;

    public Image lightColor;

    public Toggle t_lightEnabled;

    public Toggle t_lightDisabled;

    public GameObject proTools;

    private MaterialGUI.lightSetting lSet;

    private bool disableCall;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        if (_pobj == null || MultiselectManager.hasMultiSelectedGroups)
        {
            CloseModule();
            return;
        }

        if ((_pobj.lot == null || (_pobj.lot.type != CatalogType.Light && _pobj.lot.type != CatalogType.LightSource)) && _pobj.LightSettingsData == null)
        {
            CloseModule();
            return;
        }

        base.SetObject(_pobj, _myParent, enable);
        // The proTools panel is shown only when there are no light settings or their type is None.
        proTools.SetActive(_pobj.LightSettingsData == null || _pobj.LightSettingsData.Type == LightSourceType.None);
        lSet = default(MaterialGUI.lightSetting);
        lSet.enabled = surfObj.GetOptionEnableLight();
        lSet.lightCoef = surfObj.GetOptionLightCoef();
        // Color.white is passed as the fallback value for this option.
        lSet.light_color = (Color)surfObj.GetOption("c_LightColor", Color.white);
        UpdateLightIntencityTest(lSet.lightCoef);
        lightColor.color = lSet.light_color;
        disableCall = true;

        // Only the toggle matching the stored state is set on.
        if (lSet.enabled)
        {
            t_lightEnabled.SetValue(true);
        }
        else
        {
            t_lightDisabled.SetValue(true);
        }

        disableCall = false;
    }

    private void UpdateLightIntencityTest(float val)
    {
        lightIntensity.text = val.ToString("f2");
    }

    /// <summary>
    /// Each handler reacts only to its own toggle switching on, so changing between the pair calls
    /// EnableLight once.
    /// </summary>
    public void DisableLight(bool _val)
    {
        if (_val)
        {
            EnableLight(_val: false);
        }
    }

    public void OnEnableLight(bool _val)
    {
        if (_val)
        {
            EnableLight(_val: true);
        }
    }

    public void SetLightIntensity(string _val)
    {
        if (string.IsNullOrEmpty(_val))
        {
            return;
        }

        // The value is clamped to 0..100000, for example "-5" becomes 0 and "250000" becomes
        // 100000. An empty string returns earlier without any change.
        float lightValue = Mathf.Clamp(_val.ToFloat(1f), 0f, 100000f);
        MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject _pobj)
       {
           if (!(_pobj == null) && _pobj.IsLight)
           {
               // Typed light sources keep intensity in LightSettingsData, and all other lights use
               // the SurfacedObject coefficient option.
               if (_pobj.LightSettingsData != null && _pobj.LightSettingsData.Type != LightSourceType.None)
               {
                   _pobj.LightSettingsData.Intensity = lightValue;
               }
               else
               {
                   (_pobj as SurfacedObject).SetOptionLightCoef(lightValue);
               }
           }
       }, "Change object light intensity");
        UpdateLightIntencityTest(lightValue);
    }

    public void EnableLight(bool _val)
    {
        // lSet.enabled is stored before the loop because the delegate reads it for each selected
        // object.
        lSet.enabled = _val;
        MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject go)
       {
           if (!(go == null) && go.IsLight)
           {
               (go as SurfacedObject).SetOptionEnableLight(lSet.enabled);
               // Only direct children are searched for a "Halo" component, whose enabled state
               // follows the light.
               foreach (Transform item in go.transform)
               {
                   Behaviour behaviour = item.gameObject.GetComponent("Halo") as Behaviour;
                   if (behaviour != null)
                   {
                       behaviour.enabled = lSet.enabled;
                   }
               }

               // Colours are reapplied after the switch, and the settings preview colour is
               // refreshed as well.
               go.SendMessage("ChooseColor", SendMessageOptions.DontRequireReceiver);

               if (go.LightSettingsData != null)
               {
                   go.LightSettingsData.ApplyPreviewColor();
               }
           }
       }, "Change object light enabled");
    }

    public void ChangeColor(Image _im)
    {
        // The first callback only updates the preview image. Lights change in the second callback,
        // which reads the image's final colour, so one undo entry covers a whole chooser session.
        POPColorChooser.CreateColorChooser(_im.color, _c =>
        {
            _im.color = _c;
        }, delegate
        {
            Color _c = _im.color;
            MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject _pobj)
            {
                if (!(_pobj == null) && _pobj.IsLight)
                {
                    (_pobj as SurfacedObject).SetOption("c_LightColor", _c);
                    _pobj.SendMessage("ApplyLightColor", SendMessageOptions.DontRequireReceiver);
                }
            }, "Change object light color");
        }, false);
    }
}
