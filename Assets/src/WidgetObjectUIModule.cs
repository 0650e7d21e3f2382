/*
 * Edits four per-object display flags of a surfaced object, with one dropdown per action name.
 * Dropdown index i maps to optionPrefixes[i], and the stored flag name is that prefix formatted
 * with the action; index 1 on the top-view dropdown, for example, stands for the option
 * "b_cut_uploadtopview" being true. SetObject reads the shown object's flags into the dropdowns,
 * and the change handlers write the chosen flag to every valid selected object.
 */
using TMPro;

using UnityEngine;

using static Lot;


public class WidgetObjectUIModule : ObjUIModule
{
    [SerializeField]
    private SurfacedObject surf;

    [SerializeField]
    private TMP_Dropdown ddTopView;
    [SerializeField]
    private TMP_Dropdown dd3dView;
    [SerializeField]
    private TMP_Dropdown dd360;
    [SerializeField]
    private TMP_Dropdown ddTour;

    private const string ActionTopView = "uploadtopview";
    private const string Action3DView = "upload3dview";
    private const string Action360 = "uploadwidget";
    private const string ActionTour = "uploadtour";

    /// <summary>
    /// Index 0 is empty and stands for "no flag set". The array indices are the dropdown values
    /// used by the handlers below.
    /// </summary>
    string[] optionPrefixes = new string[]
    {
        "",
        "b_cut_{0}",
        "b_dontcut_{0}",
        "b_invisible_{0}",
        "b_dontShowOn_{0}",
    };

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        base.SetObject(_pobj, _myParent, enable);
        surf = _pobj as SurfacedObject;
        // base.SetObject runs before validation, so an unsupported object is still passed to the
        // base before the module closes.
        if (surf == null || !ValidateObject(_pobj))
        {
            CloseModule();
            return;
        }

        SetupStartValues();
    }

    /// <summary>
    /// Rejects null, objects in the plan-elements catalog group and the listed plan and drawing
    /// types. SetOption applies the same test to each selected object.
    /// </summary>
    private bool ValidateObject(POPObject po)
    {
        if (po == null || po is Room || po is UFWallsPlan || po is DrawingObject || po is LabelControl || po is Figure2D || po is PolygonalChain || po.CatalogGroup == CatalogType.PlanElements || po is SimpleSizeDrawer || po is DrawedTable || po is WallPlanControl)
        {
            return false;
        }
        return true;
    }

    private void SetupStartValues()
    {
        SetValueFor(ddTopView, ActionTopView);
        SetValueFor(dd3dView, Action3DView);
        SetValueFor(dd360, Action360);
        SetValueFor(ddTour, ActionTour);
    }

    /// <summary>
    /// The first prefix whose flag is true wins, so when several are set the lowest index is shown.
    /// With none set, the dropdown falls back to 0.
    /// </summary>
    private void SetValueFor(TMP_Dropdown dd, string action)
    {
        for (int i = 0; i < optionPrefixes.Length; i++)
        {
            var val = optionPrefixes[i];
            if (!string.IsNullOrEmpty(val) && GetOption(val, action))
            {
                dd.SetValue(i);
                return;
            }
        }
        dd.SetValue(0);
    }

    public void OnTopChange(int val)
    {
        SetOption(optionPrefixes[val], ActionTopView, optionPrefixes);
    }

    public void On3DChange(int val)
    {
        SetOption(optionPrefixes[val], Action3DView, optionPrefixes);
    }

    public void On360Change(int val)
    {
        SetOption(optionPrefixes[val], Action360, optionPrefixes);
    }

    public void OnTourChange(int val)
    {
        SetOption(optionPrefixes[val], ActionTour, optionPrefixes);
    }

    private void RemoveAllOptions(string action, SurfacedObject so, string[] _optionPrefixes)
    {
        foreach (var p in _optionPrefixes)
        {
            if (!string.IsNullOrEmpty(p))
            {
                so.DeleteOption(string.Format(p, action));
            }
        }
    }

    /// <summary>
    /// Every flag for the action is deleted before the chosen one is set, so at most one remains,
    /// and index 0 only clears them. Selected objects that fail ValidateObject or are not surfaced
    /// are skipped.
    /// </summary>
    private void SetOption(string prefixFormat, string action, string[] _optionPrefixes)
    {
        MultiselectManager.ApplyToSelectedPOPObjects(
            (POPObject po) =>
            {
                if (!ValidateObject(po))
                {
                    return;
                }
                var so = po as SurfacedObject;
                if (so == null)
                {
                    return;
                }
                RemoveAllOptions(action, so, _optionPrefixes);
                if (!string.IsNullOrEmpty(prefixFormat))
                {
                    so.SetOption(string.Format(prefixFormat, action), true);
                }
            }, "Change POPObject");
    }
    /// <summary>
    /// Reads from the shown object only, not from the selection.
    /// </summary>
    private bool GetOption(string prefixFormat, string action, bool def = false)
    {
        return surf.GetOption(string.Format(prefixFormat, action), def);
    }
}
