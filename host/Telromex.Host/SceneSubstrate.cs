// The start scene (see Scene.cs), the substrate window's controls that SceneManagers.cs leaves out, wired to the methods
// of SubstrateControl as the scene wires them: the load button (the image upload helper, then the file dialog), the scale
// field (the typed length between the two points, applied on Return), the rotation field, the eye toggle, reset, delete
// and close; the two scale points take the plan's clicks (a collider on the "Substrate" layer that Update raycasts, then
// MovePoint drags the point; a click on the image itself drags the image).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    static void LoadSceneSubstrate(List<GameObject> roots)
    {
        var substrate = roots.Find(r => r.name == "SubstrateTool").GetComponentInChildren<SubstrateControl>(true);
        var panel = substrate.substrateObj;
        // load and close work while the window's group is locked (no image yet)
        UIButton(panel, "LoadSubstrate", "Text", substrate.LoadSubstrate).AddComponent<CanvasGroup>().ignoreParentGroups = true;
        UIButton(panel, "CloseSubstrate", "Text", substrate.CloseUI).AddComponent<CanvasGroup>().ignoreParentGroups = true;
        UIButton(panel, "ResetSubstrate", "Text", substrate.OnResetSubstrate);
        UIButton(panel, "DeleteSubstrate", "Text", substrate.DestroySubstrate);
        substrate.i_scale.onEndEdit.AddListener(_ => substrate.ApplyScale());
        substrate.i_rotation.onEndEdit.AddListener(substrate.OnChangeRot);
        substrate.showSubstr.onValueChanged.AddListener(substrate.OnShowSubstrate);
        foreach (var point in new[] { substrate.point1, substrate.point2 })
        {
            point.gameObject.layer = LayerMask.NameToLayer("Substrate");
            point.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 40f, 2f);   // tall: the top view's ray meets it above the image
        }
    }
}
