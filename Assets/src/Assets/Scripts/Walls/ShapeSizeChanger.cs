/*
 * Keeps a selection gizmo aligned with a clicked shape and writes the gizmo's edits back onto it.
 * SelectShape records the target and rebuilds a hidden clone under this object. It then shows or
 * hides the size readout through SendMessage and places the handles with UpdateControlPosition.
 * Resize and rotation callbacks bracket an edit with ShapesUI.InitURState at the start and
 * ShapesUI.CheckAddUR at the end, copying scale, x/y position or rotation back to the shape. While
 * enabled it follows project and floor changes to set a sibling POPObject's floor.
 */
using UnityEngine;
using System;

public class ShapeSizeChanger : MonoBehaviour
{

    public Transform tl;
    public Transform tr;
    public Transform br;
    public Transform bl;
    public Transform rotationIcon;
    public UI3DLines frame;

    /// <summary>
    /// Shape being edited; UpdateControlPosition does nothing while it is null.
    /// </summary>
    public Transform clickedGO;

    private Shape myShape;

    private ProjectEventsSubscriber pes;
    private GameObject shapeCloneForBound;

    float xSign = 1;
    float ySign = 1;

    /// <summary>
    /// When false, the gizmo sits in front of ShapesUI.handler.goBounds instead of the shape, and
    /// no clone or size readout is made.
    /// </summary>
    private bool activeResizer = true;
    public void SelectShape(GameObject _g, bool _active)
    {
        clickedGO = _g.transform;
        myShape = clickedGO.GetComponent<Shape>();
        activeResizer = _active;
        gameObject.SetActive(true);
        // The previous selection's clone is destroyed first, so at most one clone ever lives under
        // this object.
        if (shapeCloneForBound != null)
        {
            Destroy(shapeCloneForBound);
        }

        if (_active)
        {
            transform.localScale = clickedGO.localScale;
            shapeCloneForBound = Instantiate(clickedGO, transform).gameObject;
            shapeCloneForBound.SetActive(false);
            ShowControlFrame();
        }
        else
        {
            HideControlFrame();
        }
        // Every selection starts with all four corner handles and the rotation icon hidden, even
        // though UpdateControlPosition still positions them.
        tl.gameObject.SetActive(false);
        tr.gameObject.SetActive(false);
        bl.gameObject.SetActive(false);
        br.gameObject.SetActive(false);
        rotationIcon.gameObject.SetActive(false);

        UpdateControlPosition();
        RotateOption ro = GetComponent<RotateOption>();
        // Full-height shapes lose rotation and vertical controls, and full-width shapes lose
        // rotation and horizontal controls; fullHeight wins if both are set.
        if (myShape != null && myShape.fullHeight)
        {
            ro.HideRotationControl();
            ResizeOption.HideVerticalControls();
        }
        else if (myShape != null && myShape.fullWidth)
        {
            ro.HideRotationControl();
            ResizeOption.HideHorizontalControls();
        }
    }

    public void Deselect()
    {
        HideControlFrame();
        gameObject.SetActive(false);
    }

    void ShowControlFrame()
    {
        // SendMessage reaches every component on this GameObject, so DrawOptionControl here and
        // any same-named method on sibling components run, and a missing receiver is not an error.
        SendMessage("DrawOptionControl", SendMessageOptions.DontRequireReceiver);
    }

    void HideControlFrame()
    {
        SendMessage("StopDrawOptionControl", SendMessageOptions.DontRequireReceiver);
    }

    SizeDrawerCommon sdc;
    void DrawOptionControl()
    {
        ShowSize(this);
    }

    void StopDrawOptionControl()
    {
        HideSize();
    }

    void ShowSize(ShapeSizeChanger ssc)
    {
        // The old drawer is destroyed before a new one is created, so only one readout tracks this
        // changer.
        if (sdc != null)
        {
            Destroy(sdc.gameObject);
        }
        sdc = SizeDrawerManager.CreateSizeDrawer(ssc);
    }

    void HideSize()
    {
        if (sdc != null)
        {
            Destroy(sdc.gameObject);
        }
    }

    public void UpdateScaleAndPosition()
    {
        // The shape takes the gizmo's x and y but keeps its own z, because the gizmo sits offset
        // along z in front of it.
        clickedGO.localScale = transform.localScale;
        clickedGO.transform.position = new Vector3(transform.position.x, transform.position.y, clickedGO.transform.position.z);
        ShapesUI.handler.shapeMenu.UpdateStrings();
    }

    /// <summary>
    /// Full commit after a resize: write back, re-slice the wall, then CheckAddUR to pair with the
    /// InitURState from OnStartResize.
    /// </summary>
    public void UpdateCompositeSize()
    {
        UpdateScaleAndPosition();
        ShapesUI.handler.SliceWall(null);
        ShapesUI.CheckAddUR();
    }

    public void OnStartResize()
    {
        ShapesUI.InitURState();
    }
    public void OnBeginRotation()
    {
        ShapesUI.InitURState();
    }

    public void OnEndRotation()
    {
        UpdateSizes();
        ShapesUI.handler.SliceWall(null);
        ShapesUI.CheckAddUR();

    }

    /// <summary>
    /// Copies rotation only; scale and position are written back by UpdateScaleAndPosition.
    /// </summary>
    public void UpdateSizes()
    {
        clickedGO.transform.rotation = transform.rotation;
        ShapesUI.handler.shapeMenu.UpdateStrings();

    }

    public void UpdateControlPosition()
    {
        if (clickedGO == null) return;
        if (!activeResizer)
        {
            // Offset along -z by 0.1 plus the bounds depth, then turned 180 degrees about y.
            transform.position = ShapesUI.handler.goBounds.center - Vector3.forward * (0.1f + ShapesUI.handler.goBounds.size.z);
            transform.eulerAngles = new Vector3(0, 180, 0);

        }
        else
        {
            transform.localPosition = clickedGO.transform.localPosition - Vector3.forward * (0.1f + ShapesUI.handler.goBounds.size.z);
            transform.rotation = clickedGO.rotation;
            if (myShape != null && myShape.fullHeight)
            {
                // Handles sit at half of (scale + CamSizeCoef) from the centre: a scale x of 2
                // with CamSizeCoef 0.2 puts tl at x 1.1 and tr at -1.1, and z becomes -0.005.
                tl.transform.localPosition = new Vector3(clickedGO.transform.localScale.x + ShapesUI.CamSizeCoef, 0, -0.01f) * 0.5f;
                tr.transform.localPosition = new Vector3(-clickedGO.transform.localScale.x - ShapesUI.CamSizeCoef, 0, -0.01f) * 0.5f;

            }
            else if (myShape != null && myShape.fullWidth)
            {
                tl.transform.localPosition = new Vector3(0, clickedGO.transform.localScale.y + ShapesUI.CamSizeCoef, -0.01f) * 0.5f;
                bl.transform.localPosition = new Vector3(0, -clickedGO.transform.localScale.y - ShapesUI.CamSizeCoef, -0.01f) * 0.5f;
            }
            else
            {
                tl.transform.localPosition = new Vector3(clickedGO.transform.localScale.x + ShapesUI.CamSizeCoef, clickedGO.transform.localScale.y + ShapesUI.CamSizeCoef, -0.01f) * 0.5f;
                tr.transform.localPosition = new Vector3(-clickedGO.transform.localScale.x - ShapesUI.CamSizeCoef, clickedGO.transform.localScale.y + ShapesUI.CamSizeCoef, -0.01f) * 0.5f;
                bl.transform.localPosition = new Vector3(clickedGO.transform.localScale.x + ShapesUI.CamSizeCoef, -clickedGO.transform.localScale.y - ShapesUI.CamSizeCoef, -0.01f) * 0.5f;
                br.transform.localPosition = new Vector3(-clickedGO.transform.localScale.x - ShapesUI.CamSizeCoef, -clickedGO.transform.localScale.y - ShapesUI.CamSizeCoef, -0.01f) * 0.5f;
            }
            Transform[] tfs = { tl.transform, tr.transform, bl.transform, br.transform, rotationIcon.transform };
            // Handle size equals CamSizeCoef, the same amount added to the offsets, so each
            // handle's inner edge lands on the shape's edge.
            foreach (Transform tf in tfs) tf.localScale = Vector3.one * ShapesUI.CamSizeCoef;
            rotationIcon.transform.localPosition = new Vector3(0, clickedGO.transform.localScale.y + ShapesUI.CamSizeCoef, -0.01f) * 0.5f;

        }
    }

    public void OnMouseEnter(GameObject _g)
    {
        FUtilities.pointOnInterface = true;
    }

    public void OnMouseExit(GameObject _g)
    {
        FUtilities.pointOnInterface = false;
    }

    /// <summary>
    /// Resets the pointer flag so it cannot stay set once the gizmo is gone, and drops the
    /// subscription that OnEnable created.
    /// </summary>
    void OnDisable()
    {
        FUtilities.pointOnInterface = false;
        pes.Unsubscribe();
    }

    private void OnEnable()
    {
        pes = new ProjectEventsSubscriber(OnCurrentProjectChange, OnCurrentFloorChange, null, null,null, null);
        pes.Subscribe(true);
    }

    void OnCurrentProjectChange(Project p)
    {
        // Requires a project with a flat and a current floor; that floor is then handled as a
        // floor change.
        if (p == null || p.Flat == null || p.Flat.currentFloor == null) return;
        OnCurrentFloorChange(p?.Flat?.currentFloor);
    }

    void OnCurrentFloorChange(Floor f)
    {
        if (f == null) return;
        // Only a POPObject on this same GameObject is updated; without one, the change is ignored.
        POPObject popObject = GetComponent<POPObject>();
        if (popObject == null) return;
        popObject.myFloor = f;
    }
}
