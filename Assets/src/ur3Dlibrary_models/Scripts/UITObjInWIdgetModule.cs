/*
 * Lets the user choose, for each widget view (top, 3D, 360 and tour), how the selected object is
 * treated: cut, not cut, hidden or removed. Each choice is stored on a surfaced object as a
 * boolean option. Its key is one of the prefix formats filled in with the view's action name. Show
 * hides the module unless the store has widget goods and the object passes validation.
 * UpdateValues reads the current options back into the four drop-down captions, and picking a
 * value writes it to every selected object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Отвечает за окно выбора входит ли в виджет одна фигура или нет
/// </summary>
public class UITObjInWIdgetModule : UITObjCommonModule
{
    /// <summary>
    /// Indices line up with ddTypes. Index 0 has no prefix and means that no option is set.
    /// </summary>
    string[] optionPrefixes = new string[] {
        "",  // not selected
        "b_cut_{0}", // cut
        "b_dontcut_{0}",  // do not cut
        "b_invisible_{0}", // hide
        "b_dontShowOn_{0}", // remove
    };

    List<string> ddTypes;
    VisualElement topDD;
    VisualElement quarterDD;
    VisualElement flyDD;
    VisualElement tourDD;

    const string ActionTopView = "uploadtopview";
    const string Action3DView = "upload3dview";
    const string Action360 = "uploadwidget";
    const string ActionTour = "uploadtour";

    public override void Init(VisualElement _parent)
    {
        if (inited) return;
        base.Init(_parent);
        main = UXMLElements.DefaultElements.objInWidgetModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
    }

    void GetElements()
    {
        // These are the display labels, matched by index to optionPrefixes. The index picked in a
        // drop-down is used directly against that array.
        ddTypes = new List<string> {"-", "Срезать", "Не срезать", "Скрыть", "Убрать" };

        UITTranslationsManager.BindLabel(main.Q<Label>("maincaption"), "obj in widget", false, false);

        VisualElement top = main.Q<VisualElement>("topblok");
        UITTranslationsManager.BindLabel(top.Q<Label>("caption"), "3d top view", false, false);
        topDD = top.Q<VisualElement>("DropDown");
        topDD.AddManipulator(new Clickable(() => { ShowDD(topDD, ActionTopView); }));


        VisualElement quarter = main.Q<VisualElement>("quarterblok");
        UITTranslationsManager.BindLabel(quarter.Q<Label>("caption"), "3d view", false, false);
        quarterDD = quarter.Q<VisualElement>("DropDown");
        quarterDD.AddManipulator(new Clickable(() => { ShowDD(quarterDD, Action3DView); }));

        VisualElement fly = main.Q<VisualElement>("flyblok");
        UITTranslationsManager.BindLabel(fly.Q<Label>("caption"), "3d 360 view", false, false);
        flyDD = fly.Q<VisualElement>("DropDown");
        flyDD.AddManipulator(new Clickable(() => { ShowDD(flyDD, Action360); }));

        VisualElement tour = main.Q<VisualElement>("tourblok");
        UITTranslationsManager.BindLabel(tour.Q<Label>("caption"), "3d 360 view", false, false);
        tourDD = tour.Q<VisualElement>("DropDown");
        tourDD.AddManipulator(new Clickable(() => { ShowDD(tourDD, ActionTour); }));
    }

    public override void Show(POPObject pObject)
    {
        // base.Show runs first so that myObj and surfObject refer to the new object before the
        // checks.
        base.Show(pObject);
        if (surfObject == null || !ValidateObject(myObj))
        {
            Hide();
            return;
        }

        UpdateValues();
    }

    public override void UpdateValues()
    {
        base.UpdateValues();
        topDD.Q<Label>("ddcaption").text = ddTypes[GetValueFor(ActionTopView)];
        quarterDD.Q<Label>("ddcaption").text = ddTypes[GetValueFor(Action3DView)];
        flyDD.Q<Label>("ddcaption").text = ddTypes[GetValueFor(Action360)];
        tourDD.Q<Label>("ddcaption").text = ddTypes[GetValueFor(ActionTour)];
    }

    bool ValidateObject(POPObject po)
    {
        // Without widget goods in the store, the module never shows and no option is written.
        if (!StoreManager.HasWidgetGoods)
            return false;

        if (po == null
            || po is Room
            || po is UFWallsPlan
            || po is DrawingObject
            || po is LabelControl
            || po is Figure2D
            || po is PolygonalChain
            || po.CatalogGroup == CatalogType.PlanElements
            || po is SimpleSizeDrawer
            || po is DrawedTable
            || po is WallPlanControl)
        {
            return false;
        }

        return true;
    }

    void ShowDD(VisualElement _parent, string ActionName)
    {
        PDropDown pDropDown = new PDropDown();
        // The drop-down opens at the current value and returns the picked index, which selects the
        // prefix to write.
        pDropDown.Show((val) =>
        {
            SetOption(optionPrefixes[val], ActionName, optionPrefixes);
        }, GetValueFor(ActionName), ddTypes, _parent);
    }

    /// <summary>
    /// Returns the index of the first prefix whose option is true, or 0 when none is set. For
    /// example, with b_invisible_uploadtour set, the call for ActionTour returns 3.
    /// </summary>
    int GetValueFor(string action)
    {
        for(int i = 0; i < optionPrefixes.Length; i++)
        {
            string prefix = optionPrefixes[i];
            if (string.IsNullOrEmpty(prefix)) continue;

            if(GetOption(prefix, action))
            {
                return i;
            }
        }

        return 0;
    }

    void SetOption(string prefixFormat, string action, string[] _optionPrefixes)
    {
        // The change is applied to each selected object. Objects that fail validation or are not
        // surfaced objects are skipped.
        MultiselectManager.ApplyToSelectedPOPObjects((po) =>
        {
            if (!ValidateObject(po))
            {
                return;
            }

            SurfacedObject so = po as SurfacedObject;
            if (so == null)
            {
                return;
            }

            // All options for this action are deleted before the new one is set, so at most one
            // remains per view. Choosing index 0 only clears them.
            RemoveAllOptions(action, so, _optionPrefixes);

            if (!string.IsNullOrEmpty(prefixFormat))
            {
                so.SetOption(string.Format(prefixFormat, action), true);
            }
        }, "Change POPObject", false, true, null);
    }

    private void RemoveAllOptions(string action, SurfacedObject so, string[] _optionPrefixes)
    {
        foreach (string optionPrefix in _optionPrefixes)
        {
            if (string.IsNullOrEmpty(optionPrefix)) continue;

            so.DeleteOption(string.Format(optionPrefix, action));
        }
    }

    bool GetOption(string prefixFormat, string action, bool def = false)
    {
        // Reads from surfObject, the object the module is showing, not from the whole selection.
        return surfObject.GetOption(string.Format(prefixFormat, action), def);
    }
}
