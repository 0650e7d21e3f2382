/*
 * Places a TextMeshPro length label beside the wall segment p1–p2 and decides whether it is
 * visible. CountLengthDrawer stores the segment, width and side factor. UpdatePosition lays the
 * label flat, moves it off the wall along the horizontal normal and sets its height.
 * UpdateSelfVisible then asks ShouldDraw. Awake must run first so the text, renderer and floor
 * layer mask exist.
 */
using UnityEngine;
using TMPro;

public class WallSizeDrawer : MonoBehaviour
{
    public UFWallsPlan wall;
    public Floor myFloor;

    public Vector3 p1;
    public Vector3 p2;

    public float width = 0.1f;
    public TextMeshPro tm;

    public WallSizesCombine combo;

    float Length
    {
        get
        {
            return Vector3.Magnitude(p2 - p1);
        }
    }

    float Width
    {
        get
        {
            return width;
        }
    }

    public Vector3 Normal
    {
        get
        {
            // Horizontal unit vector at right angles to the segment; for a segment along +x it is
            // (0,0,1).
            Vector3 n = Vector3.Cross(Vector3.Normalize(p2 - p1), Vector3.up);

            return n;
        }
    }

    public Vector3 NormalC
    {
        get
        {
            return Normal * Coef;
        }
    }

    public float Coef { get; private set; }
    
    float FloorBoundsHeight
    {
        get
        {
            return myFloor.HeightBounds2d;
        }
    }

    Vector3 Center
    {
        get
        {
            if (wall == null)
                return (p1 + p2) * 0.5f;

            return wall.GetCenterMeshPoint();
        }
    }

    public bool HideByCombo
    {
        get
        {
            return combo == null ? false : !combo.drawSeparate;
        }
    }

    private void Awake()
    {
        tm = gameObject.GetComponent<TextMeshPro>();
        LabelControl.SetFontSize(tm, URGui.textSizeInt);
        tm.characterSpacing = 0.08f;
        tm.color = UGlobalParameters.handler.wallColor;

        thisRenderer = GetComponent<Renderer>();

        maskForFloorCast = LayerMask.GetMask(new string[] { "floor" });

    }


    private void OnEnable()
    {
        ResourceCollector.OnFreeMeshResourceDone += OnFreeResourceDone;
    }

    private void OnDestroy()
    {
        WallSizesManager.RemoveWallSize(this);
        ResourceCollector.OnFreeMeshResourceDone -= OnFreeResourceDone;
    }

    void OnFreeResourceDone()
    {
        if (tm == null)
            return;

        // Turning the component off and on again re-runs its enable logic after shared mesh
        // resources are freed.
        tm.enabled = false;
        tm.enabled = true;
    }

    public void CountLengthDrawer(float _coef, string _text, Vector3 _p1, Vector3 _p2, float _width, bool updateVisible = true)
    {
        p1 = _p1;
        p2 = _p2;

        width = _width;

        Coef = _coef;

        // Segments shorter than 1 cm clear the text and return without moving the label or
        // changing its visibility.
        if (Length < 0.01f)
        {
            if (tm != null)
            {
                tm.text = "";
            }
            return;
        }

        UpdatePosition(_coef);

        if (tm != null)
        {
            tm.text = _text;
        }

        if (updateVisible)
            UpdateSelfVisible();

    }

    public bool IsShowed
    {
        get
        {
            if (thisRenderer == null)
                return false;

            return thisRenderer.enabled;
        }
    }

    public void Show(bool show)
    {
        if (thisRenderer != null)
        {
            thisRenderer.enabled = show;
        }
    }

    Renderer thisRenderer;

    public void UpdateSelfVisible()
    {
        if (thisRenderer != null)
        {
            thisRenderer.enabled = ShouldDraw();
        }
    }

    public void UpdatePosition(float _coef)
    {
        // The cross product's y equals Normal.z, so the label flips when the normal points towards
        // -z. A segment along -x has normal (0,0,-1), so it is rotated against -Normal with a
        // negated factor.
        if (Vector3.Cross(Normal, Vector3.right).y < 0)
        {
            _coef = -_coef;
            transform.rotation = Quaternion.LookRotation(-Vector3.up, -Normal);
        }
        else
        {
            transform.rotation = Quaternion.LookRotation(-Vector3.up, Normal);
        }

        // The label sits just above the floor bounds but at least 0.2 below the camera; bounds 3
        // and camera height 2.5 give 2.3.
        float heightOnCeling = Mathf.Min(FloorBoundsHeight + 0.01f, CCamera.current.transform.position.y - 0.2f);

        // transform.up is plus or minus Normal and the factor's sign follows it, so the offset is
        // Normal times coef times (half width plus 0.15). Width 0.1 and coef 1 give 0.2.
        transform.localPosition = Center + transform.up * _coef * (Width * 0.5f + 0.15f);
        transform.position = new Vector3(transform.position.x, heightOnCeling, transform.position.z);
    }

    public bool ShouldDraw()
    {
        if (HideByCombo)
        {
            return false;
        }

        // Without a wall tied to a floor and a flat there are no per-flat settings, so the label
        // is shown.
        if (wall == null || wall.myFloor == null || wall.myFlat == null)
        {
            return true;
        }
        // A wall being dragged, hovered or selected shows its size whatever the flat's inner or
        // outer setting says.
        if (wall.draggingMe || wall.hovered || wall.isSelected)
        {
            return true;
        }

        if (IsOutRoom)
            return wall.myFlat.DrawOuterSizes;
        else
            return wall.myFlat.DrawInnerSizes;
    }


    int maskForFloorCast;

    public bool IsOutRoom
    {
        get
        {
            RaycastHit hit;
            // Casts 1000 units straight down against the floor layer. A room with closeCeil, or a
            // collider without a Room, counts as outside. A room without closeCeil counts as
            // inside, and no hit counts as outside.
            if (Physics.Raycast(new Ray(transform.position, -Vector3.up), out hit, 1000, maskForFloorCast))
            {
                Room rm = hit.collider.GetComponent<Room>();
                if (rm != null && rm.closeCeil)
                {
                    return true;
                }
                else
                {
                    return rm == null;
                }
            }
            else
            {
                return true;
            }
        }
    }
    void PrepareForPlan(bool _prepare)
    {
        if (_prepare)
        {
            // Calls must come in pairs, with the false call undoing the true one by restoring the
            // scale and font size.
            tm.transform.localScale *= 0.5f;
            tm.fontSize *= 2;
        }
        else
        {
            tm.transform.localScale *= 2;
            tm.fontSize = (int)(tm.fontSize * 0.5f);
        }
    }

    public void ChooseColor()
    {
        tm.color = UGlobalParameters.handler.wallColor;
    }
}
