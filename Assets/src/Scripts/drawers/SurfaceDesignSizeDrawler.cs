/*
 * Keeps two screen-space labels beside a surface on every frame, one showing its width and one its
 * height, placed along the surface's up and right axes. Setup runs lazily on the first LateUpdate
 * after shapeSizeChanger is assigned. A SettingsOption found under the surface replaces the axes,
 * centre and size taken from the transform, and OnDestroy removes both labels.
 */
using UnityEngine;
using TMPro;
/// <summary>
/// обрабатывает размеры для поверхностей
/// </summary>
public class SurfaceDesignSizeDrawler : SizeDrawerCommon {
    public ShapeSizeChanger shapeSizeChanger;
    Vector3 temp;
    /// <summary>
    /// размер поверхности
    /// </summary>
    Vector3 size;
    /// <summary>
    /// мой объект
    /// </summary>
    private Transform tr;
    private TextMeshProUGUI fm;
    private TextMeshProUGUI lm;
    private RectTransform ft;
    private RectTransform lt;
    private SettingsOption so;
    private Vector3 forw;
    private Vector3 right;
    private Vector3 center;
    private bool inited = false;
    /// <summary>
    /// инициация всего чего нужно
    /// </summary>
    void Init() {
        // With no target, inited stays false, so Init is tried again every frame until one is set.
        if (shapeSizeChanger == null) return;
        tr = shapeSizeChanger.transform;
        fm = SizeDrawerManager.CreateSizeText();
        lm = SizeDrawerManager.CreateSizeText();
        ft = fm.transform.parent as RectTransform;
        lt = lm.transform.parent as RectTransform;
        so = shapeSizeChanger.GetComponentInChildren<SettingsOption>();
        inited = true;
    }
    void LateUpdate() {
        if (!inited) Init();
        if (tr == null) return;
        forw = tr.up;
        right = tr.right;
        center = tr.position;
        if (so != null) {
            forw = so.up;
            right = so.right;
            center = so.center;
        }
        // The screen direction of each axis comes from the projections of center and center plus
        // one unit along that axis, subtracted and normalised.
        Vector3 ftScr = (CCamera.current.WorldToScreenPoint(center + forw) - CCamera.current.WorldToScreenPoint(center)).normalized;
        Vector3 ltScr = (CCamera.current.WorldToScreenPoint(center + right) - CCamera.current.WorldToScreenPoint(center)).normalized;
        size = ResizeOption.GetRealSize(tr);
        if (so != null)
            size = so.boundsSize;

        // fm shows the width and sits on the edge that lies half the height away along forw; lm
        // shows the height on the edge half the width away along right.
        fm.text = FUtilities.FloatToString(size.x, "f2", true, "#0.###");
        lm.text = FUtilities.FloatToString(size.y, "f2", true, "#0.###");
        // The sign of the cross product picks which of the two opposite edges gets the label. In
        // either branch the label's up points away from the centre, and the label is pushed 13
        // scaled pixels further out.
        if (Vector3.Cross(forw, Vector3.right).z > 0) {
            ft.rotation = Quaternion.LookRotation(Vector3.forward, -ftScr);
            ft.position = CCamera.current.WorldToScreenPoint(center - forw * size.y * 0.5f) - ftScr * 13f * ft.lossyScale.y;

        } else {
            ft.rotation = Quaternion.LookRotation(Vector3.forward, ftScr);
            ft.position = CCamera.current.WorldToScreenPoint(center + forw * size.y * 0.5f) + ftScr * 13f * ft.lossyScale.y;
        }
        if (Vector3.Cross(right, Vector3.right).z > 0f) {
            lt.rotation = Quaternion.LookRotation(Vector3.forward, -ltScr);
            lt.position = CCamera.current.WorldToScreenPoint(center - right * size.x * 0.5f) - ltScr * 13f * lt.lossyScale.y;
        } else {
            lt.rotation = Quaternion.LookRotation(Vector3.forward, ltScr);
            lt.position = CCamera.current.WorldToScreenPoint(center + right * size.x * 0.5f) + ltScr * 13f * lt.lossyScale.y;
        }

        // Both labels are given screen z 1 in place of the depth that WorldToScreenPoint produced.
        lt.position = new Vector3(lt.position.x, lt.position.y, 1f);
        ft.position = new Vector3(ft.position.x, ft.position.y, 1f);
    }
    /// <summary>
    /// The labels' parents are the objects cloned by CreateSizeText, so destroying them removes
    /// each whole label.
    /// </summary>
    private void OnDestroy() {
        if (fm != null) {
            Destroy(fm.transform.parent.gameObject);
        }
        if (lm != null) {
            Destroy(lm.transform.parent.gameObject);
        }
    }
}
