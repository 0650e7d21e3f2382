/*
 * Shows and hides the on-screen resize handles for one object and applies the size those handles
 * ask for. DrawOptionControl picks handle positions from the type of the object's POPObject.
 * ActivateROO and ActivateWOO then reuse a handle from one of three static dictionaries, or create
 * it with CreateROO or CreateWOO, and bind it to this transform. The pools are static, so every
 * ResizeOption shares one handle per position. A dragged ResizeOptionController sends SetupSize
 * back, which turns the size into a scale through GetRealSize and GetScaleFromSize. On destroy,
 * only handles still bound to this object are hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResizeOption : OptionBase 
{
    /// <summary>
    /// Filled in Start from a RoofObject on this GameObject; while it is set, SetupSize changes
    /// nothing.
    /// </summary>
    private RoofObject roofObj;
    private POPObject pObj = null;
    private Transform targetTrasf = null;
    /// <summary>
    /// Handle pools keyed by position: full-size resize handles, small edge handles, and width
    /// handles used for holes. Each position holds at most one handle, because CreateROO and
    /// CreateWOO use Dictionary.Add and are only reached when the key is absent.
    /// </summary>
    public static Dictionary<ControlPositionType, ResizeOptionController> rControllers;
    public static Dictionary<ControlPositionType, ResizeOptionController> rControllersSmall;
    public static Dictionary<ControlPositionType, WidthOptionController> wControllers;
    /// <summary>
    /// pObj may still be null after this; DrawOptionControl looks it up again before using it.
    /// </summary>
    void Start()
    {
        pObj = CUtility.GetPOPObject(gameObject);
        if (roofObj == null)
            roofObj = gameObject.GetComponent<RoofObject>();
    }
    private void SetStartData(Transform tr)
    {
    }
    public override void OnDone(GameObject target)
    {
    }
    public override void OnDone(AfterEditCallBackDelegate _cal)
    {
    }
    /// <summary>
    /// Receives the target size from ResizeOptionController through SendMessage("SetupSize", ...).
    /// Light sources take the size directly. Other objects get a new localScale and then notify
    /// connected objects; that notify call does not fail when no component handles it.
    /// </summary>
    private void SetupSize(Vector3 size)
    {
        // These object types are not scaled here; walls are resized by the controller through
        // SetupWidthAndShift instead.
        if (pObj is UFHole || pObj is Figure2D || pObj is LabelControl || pObj is UFWallsPlan) return;

        if (roofObj != null)
            return;

        if (pObj is LightSourceControl)
        {
            (pObj as LightSourceControl).LightSize = size;
        }
        else
        {
            // Example: a requested size of (2,1,1), a real size of (1,1,1) and a current scale of
            // (0.5,1,1) give the new scale (1,1,1), which doubles the object along x.
            transform.localScale = ResizeOption.GetScaleFromSize(size, ResizeOption.GetRealSize(transform), transform.localScale);
            gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Destroys every pooled handle and replaces all three dictionaries with empty ones, so the
    /// next activation builds fresh handles from the prefabs. Full-size handles are removed at once
    /// with DestroyImmediate; small and width handles use Destroy, which Unity carries out at the
    /// end of the frame.
    /// </summary>
    static public void Reset()
    {
        if (rControllers != null)
        {
            foreach (ControlPositionType cType in rControllers.Keys)
            {
                // Skips entries whose handle is already destroyed, which Unity's overloaded null
                // check reports as null.
                if (rControllers[cType] != null)
                {
                    GameObject.DestroyImmediate(rControllers[cType].gameObject);
                }
            }
        }
        rControllers = new Dictionary<ControlPositionType, ResizeOptionController>();
        if (rControllersSmall != null)
        {
            foreach (ControlPositionType cType in rControllersSmall.Keys)
            {
                if (rControllersSmall[cType] != null)
                {
                    GameObject.Destroy(rControllersSmall[cType].gameObject);
                }
            }
        }
        rControllersSmall = new Dictionary<ControlPositionType, ResizeOptionController>();
        if (wControllers != null)
        {
            foreach (ControlPositionType cType in wControllers.Keys)
            {
                if (wControllers[cType] != null)
                {
                    GameObject.Destroy(wControllers[cType].gameObject);
                }
            }
        }
        wControllers = new Dictionary<ControlPositionType, WidthOptionController>();
    }

    /// <summary>
    /// Unscaled local size, taken from the mesh bounds when there is a MeshFilter, else from the
    /// BoxCollider, else (1,1,1). Unlike GetRealSize, it ignores localScale and the roof, light and
    /// group cases.
    /// </summary>
    public static Vector3 GetOriginalSize(Transform trans)
    {
        Vector3 realSize = Vector3.one;
		MeshFilter mf = trans.GetComponent< MeshFilter >();
        if (mf != null)
		{
            realSize = mf.sharedMesh.bounds.size;
		}
		else
		{
            var boxColider = trans.gameObject.GetComponent<BoxCollider>();
			if ( boxColider != null )
			{
                realSize = boxColider.size;
			}
		}
        return realSize;
    }

    /// <summary>
    /// Current size of the object, checked in this order: roof dimensions, light size, group size
    /// for objects tagged Group, and otherwise the local mesh or collider size multiplied by
    /// localScale. A null transform yields (1,1,1).
    /// </summary>
    public static Vector3 GetRealSize(Transform trans)
    {
        if (trans == null)
        {
            return Vector3.one;
        }
        RoofObject roo = trans.GetComponent<RoofObject>();
        if (roo != null)
        {
            return new Vector3(roo.width, roo.getHeight, roo.length);
        }
        var llcontrol = trans.GetComponent<LightSourceControl>();
        if (llcontrol != null)
        {
            return llcontrol.Size;
        }

        // Objects with the Group tag are expected to carry a GroupControl.
        if (trans.gameObject.CompareTag("Group"))
        {
            return trans.gameObject.GetComponent<GroupControl>().GroupSize;
        }

        Vector3 realSize = Vector3.one;
		MeshFilter mf = trans.GetComponent< MeshFilter >();
        if (mf != null)
		{
            realSize = mf.sharedMesh.bounds.size;
		}
		else
		{
            var boxColider = trans.gameObject.GetComponent<BoxCollider>(); 
            if (boxColider != null)
            {
                realSize = boxColider.size;
            }
        }
       
        // Only x is made positive, so a mirrored object with negative x scale still reports a
        // positive width, while y and z keep their sign. Example: scale (-2,1,1) with mesh size
        // (1,3,1) gives (2,3,1).
        return new Vector3(Mathf.Abs(trans.localScale.x * realSize.x), trans.localScale.y * realSize.y, trans.localScale.z * realSize.z);
    }

    /// <summary>
    /// Multiplies the current scale, per axis, by the ratio of the wanted size to the current real
    /// size.
    /// </summary>
    public static Vector3 GetScaleFromSize(Vector3 size, Vector3 rSize, Vector3 currScale)
    {
        Vector3 newSize = size;
        // An all-zero request resets the scale to one instead of collapsing the object.
        if (newSize == Vector3.zero)
        {
            return Vector3.one;
        }

        // A zero real size would divide by zero; the tiny substitute keeps the ratio finite,
        // though very large.
        if (rSize.x == 0) { rSize.x = 0.00001f; };
        if (rSize.y == 0) { rSize.y = 0.00001f; };
        if (rSize.z == 0) { rSize.z = 0.00001f; };

        Vector3 scale = new Vector3(newSize.x / rSize.x, newSize.y / rSize.y, newSize.z / rSize.z);
        return new Vector3(scale.x * currScale.x, scale.y * currScale.y, scale.z * currScale.z);
    }
    /// <summary>
    /// With more than one object selected in 2D, no handles appear. Walls get Top and Bottom
    /// handles without auto-hide, holes get two width handles, and labels get Left and Right.
    /// Everything else gets four corner handles plus four small edge handles.
    /// </summary>
    private void DrawOptionControl()
    {
        // Must be set before ActivateROO, which copies it into each handle's myParent.
        targetTrasf = transform;

        if (MultiselectManager.selectedObjectsList2D.Count > 1)
        {
            return;
        }
            
        if (pObj == null)
        {
            pObj = CUtility.GetPOPObject(gameObject);
        }
        if (pObj == null)
        {
            return;
        }
        if (pObj is UFWallsPlan)
        {
            ActivateROO(ControlPositionType.Top, true, false, false);
            ActivateROO(ControlPositionType.Bottom, true, false, false);
        }
        else if (pObj is UFHole)
        {
            ActivateWOO(ControlPositionType.BottomRight, true);
            ActivateWOO(ControlPositionType.BottomLeft, true);
        }
        else if (pObj is LabelControl)
        {
            ActivateROO(ControlPositionType.Left, true, false, true);
            ActivateROO(ControlPositionType.Right, true, false, true);
        }
        else
        {
            ActivateROO(ControlPositionType.BottomRight, true, false, true);
            ActivateROO(ControlPositionType.BottomLeft, true, false, true);
            ActivateROO(ControlPositionType.TopLeft, true, false, true);
            ActivateROO(ControlPositionType.TopRight, true, false, true);

            ActivateROO(ControlPositionType.Left, true, true, true);
            ActivateROO(ControlPositionType.Right, true, true, true);
            ActivateROO(ControlPositionType.Top, true, true, true);
            ActivateROO(ControlPositionType.Bottom, true, true, true);
        }
    }

    /// <summary>
    /// Enabling reuses the pooled handle or creates one. It then rebinds the handle to targetTrasf
    /// and its POPObject, calls Init, and sets autoHide and fixedScale. Disabling only deactivates
    /// an existing handle and leaves the dictionaries untouched.
    /// </summary>
    private void ActivateROO(ControlPositionType cpType, bool _enable, bool _smallSize = false, bool autoHide = true)
    {
        if (gameObject == null)
        {
            return;
        }

        if (rControllers == null)
        {
            rControllers = new Dictionary<ControlPositionType, ResizeOptionController>();
        }

        if (rControllersSmall == null)
        {
            rControllersSmall = new Dictionary<ControlPositionType, ResizeOptionController>();
        }

        if (!_enable)
        {
            if (_smallSize)
            {
                if (rControllersSmall.ContainsKey(cpType) && rControllersSmall[cpType] != null)
                {
                    rControllersSmall[cpType].gameObject.SetActive(_enable);
                }
            }
            else
            {
                if (rControllers.ContainsKey(cpType) && rControllers[cpType] != null)
                {
                    rControllers[cpType].gameObject.SetActive(_enable);
                }
            }
            return;
        }
        ResizeOptionController rController = null;
        if (_smallSize)
        {
            if (!rControllersSmall.ContainsKey(cpType))
            {
                rController = CreateROO(cpType, _smallSize);
            }
            else
            {
                rController = rControllersSmall[cpType];
                rController.gameObject.SetActive(true);
            }
        }
        else
        {
            if (!rControllers.ContainsKey(cpType))
            {
                rController = CreateROO(cpType, _smallSize);
            }
            else
            {
                rController = rControllers[cpType];
                rController.gameObject.SetActive(true);
            }
        }
        rController.myParent = targetTrasf;
        // A POPObject component is added only when the target has none, so Init always finds a
        // pobj.
        rController.pobj = CUtility.GetPOPObject(targetTrasf.gameObject) ? CUtility.GetPOPObject(targetTrasf.gameObject) : targetTrasf.gameObject.AddComponent<POPObject>();
        // Init reads SettingsOption and the size from the new parent, so it must follow the
        // myParent and pobj assignments.
        rController.Init();
        rController.autoHide = autoHide;
        if (pObj != null)
        {
            // Proportional resizing is forced when the object fixes width and length, or its
            // radius. The ResizeSquareOption check below is reached only when pObj is null.
            rController.fixedScale = pObj.fixWidthAndLength || pObj.fixRadius;
            return;
        }

        if (gameObject.GetComponent<ResizeSquareOption>() != null)
        {
            rController.fixedScale = true;
        }
    }
    /// <summary>
    /// Same pooling as ActivateROO for width handles. The handle is bound to this transform and to
    /// its UFHole component, which is null if absent.
    /// </summary>
    private void ActivateWOO(ControlPositionType cpType, bool _enable)
    {
        if (wControllers == null)
        {
            wControllers = new Dictionary<ControlPositionType, WidthOptionController>();
        }

        if (!_enable)
        {
            if (wControllers.ContainsKey(cpType) && wControllers[cpType] != null)
            {
                wControllers[cpType].gameObject.SetActive(_enable);
            }
            return;
        }
        WidthOptionController wController = null;
        if (!wControllers.ContainsKey(cpType))
        {
            wController = CreateWOO(cpType);
        }
        else
        {
            wController = wControllers[cpType];
            wController.gameObject.SetActive(_enable);
        }
        wController.myParent = transform;
        wController.uHole = transform.GetComponent<UFHole>();
    }
    /// <summary>
    /// Both sizes are cloned under the full-size prefab's parent. The clone is tagged with its
    /// position and registered; Add would throw on a present key, so callers check first.
    /// </summary>
    private ResizeOptionController CreateROO(ControlPositionType cpType, bool _smallResize = false)
    {
        GameObject controllerGO;
        if (_smallResize)
        {
            controllerGO = GameObject.Instantiate(UGlobalParameters.handler.resizeOptionCPrefab_small, UGlobalParameters.handler.resizeOptionCPrefab.transform.parent);
        }
        else
        {
            controllerGO = GameObject.Instantiate(UGlobalParameters.handler.resizeOptionCPrefab, UGlobalParameters.handler.resizeOptionCPrefab.transform.parent);
        }
        controllerGO.SetActive(true);
        var result = controllerGO.GetComponent<ResizeOptionController>();
        result.posType = cpType;
        if (_smallResize)
        {
            rControllersSmall.Add(cpType, result);
        }
        else
        {
            rControllers.Add(cpType, result);
        }
        return result;
    }
    private WidthOptionController CreateWOO(ControlPositionType cpType)
    {
        GameObject controllerGO = GameObject.Instantiate(UGlobalParameters.handler.widthOptionCPrefab, UGlobalParameters.handler.widthOptionCPrefab.transform.parent);
        controllerGO.SetActive(true);
        var result = controllerGO.GetComponent<WidthOptionController>();
        result.posType = cpType;
        wControllers.Add(cpType, result);
        return result;
    }
    /// <summary>
    /// Hides only handles whose bound object is this one, leaving handles that another object has
    /// since taken over. Disabling through ActivateROO and ActivateWOO changes no dictionary entry,
    /// so iterating the keys meanwhile is allowed.
    /// </summary>
    private void StopDrawOptionControl()
    {
        if (rControllers != null)
        {
            foreach (ControlPositionType cpType in rControllers.Keys)
            {
                if(rControllers[cpType].pobj == pObj)
                    ActivateROO(cpType, false, false, true);
            }
        }
        if (rControllersSmall != null)
        {
            foreach (ControlPositionType cpType in rControllersSmall.Keys)
            {
                if (rControllersSmall[cpType].pobj == pObj){
                    ActivateROO(cpType, false, true, true);
                }
            }
        }
        if (wControllers != null)
        {
            foreach (ControlPositionType cpType in wControllers.Keys)
            {
                if (wControllers[cpType].uHole == pObj)
                    ActivateWOO(cpType, false);
            }
        }
    }

    /// <summary>
    /// Hides every full-size handle and the Top and Bottom small handles, while Left and Right
    /// small handles stay. Both dictionaries must already exist, as after Reset or any activation.
    /// </summary>
    public static void HideVerticalControls()
    {
        foreach (ControlPositionType ctType in rControllers.Keys)
        {
            rControllers[ctType].gameObject.SetActive(false);

        }
        foreach (ControlPositionType ctType in rControllersSmall.Keys)
        {
            if (ctType == ControlPositionType.Top)
            {
                rControllersSmall[ctType].gameObject.SetActive(false);

            }
            if (ctType == ControlPositionType.Bottom)
            {
                rControllersSmall[ctType].gameObject.SetActive(false);

            }
        }
    }
    
    /// <summary>
    /// Counterpart of HideVerticalControls: it hides all full-size handles plus the Left and Right
    /// small handles.
    /// </summary>
    public static void HideHorizontalControls()
    {
        foreach (ControlPositionType ctType in rControllers.Keys)
        {
            rControllers[ctType].gameObject.SetActive(false);

        }
        foreach (ControlPositionType ctType in rControllersSmall.Keys)
        {
            if (ctType == ControlPositionType.Right)
            {
                rControllersSmall[ctType].gameObject.SetActive(false);

            }
            if (ctType == ControlPositionType.Left)
            {
                rControllersSmall[ctType].gameObject.SetActive(false);

            }
        }
    }
    /// <summary>
    /// Returns this object's handles to the hidden pool when it is destroyed.
    /// </summary>
    void OnDestroy ()
    {
        StopDrawOptionControl();
    }
}
