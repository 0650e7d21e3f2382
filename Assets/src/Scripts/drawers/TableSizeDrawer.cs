/*
 * Does the same labelling as the surface drawer, but for a table, using its transform's forward
 * and right axes and showing the x and z sizes. Init is lazy and is retried until _table is set. A
 * SettingsOption under the table replaces the axes, centre and size, and OnDestroy removes both
 * cloned labels.
 */
using UnityEngine;
using TMPro;
/// <summary>
/// обрабатывает размеры для стола
/// </summary>
public class TableSizeDrawer : SizeDrawerCommon {
    public Transform _table;
    Vector3 temp;
    /// <summary>
    /// размер стола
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
    void Init () {
        // With no table, inited stays false, so Init runs again on the next frame.
        if (_table == null) return;
        tr = _table;
        fm = SizeDrawerManager.CreateSizeText();
        lm = SizeDrawerManager.CreateSizeText();
        ft = fm.transform.parent as RectTransform;
        lt = lm.transform.parent as RectTransform;
        so = _table.GetComponentInChildren<SettingsOption>();
        inited = true;
    }
    void LateUpdate() {
        if (!inited) Init();
        if (tr == null) return;
        forw = tr.forward;
        right = tr.right;
        center = tr.position;
        if(so != null) {
            forw = so.forward;
            right = so.right;
            center = so.center;
        }
        Vector3 ftScr = (CCamera.current.WorldToScreenPoint(center + forw) - CCamera.current.WorldToScreenPoint(center)).normalized;
        Vector3 ltScr = (CCamera.current.WorldToScreenPoint(center + right) - CCamera.current.WorldToScreenPoint(center)).normalized;
        // ResizeOption.GetRealSize gives the size unless a SettingsOption supplies boundsSize.
        size = ResizeOption.GetRealSize(tr);
        if (so != null)
            size = so.boundsSize;

        // fm shows x on the edge half the z size away along forw; lm shows z on the edge half the
        // x size away along right.
        fm.text= FUtilities.FloatToString(size.x, "f2", true, "#0.###");
        lm.text = FUtilities.FloatToString(size.z, "f2", true, "#0.###");
        // Here the y component of the cross product with world right chooses the edge. The label's
        // up still points outward with the 13 scaled pixel offset, and the screen z from
        // WorldToScreenPoint is kept.
        if (Vector3.Cross(forw, Vector3.right).y < 0) {
            ft.rotation = Quaternion.LookRotation(Vector3.forward, -ftScr);
            ft.position = CCamera.current.WorldToScreenPoint(center - forw * size.z * 0.5f) - ftScr * 13f * ft.lossyScale.y;

        } else {
            ft.rotation = Quaternion.LookRotation(Vector3.forward, ftScr);
            ft.position = CCamera.current.WorldToScreenPoint(center + forw * size.z * 0.5f) + ftScr * 13f * ft.lossyScale.y;
        }
        if (Vector3.Cross(right, Vector3.right).y < 0f) {
            lt.rotation = Quaternion.LookRotation(Vector3.forward, -ltScr);
            lt.position = CCamera.current.WorldToScreenPoint(center - right * size.x * 0.5f) - ltScr * 13f * lt.lossyScale.y;
        } else {
            lt.rotation = Quaternion.LookRotation(Vector3.forward, ltScr);
            lt.position = CCamera.current.WorldToScreenPoint(center + right * size.x * 0.5f) + ltScr * 13f * lt.lossyScale.y;
        }
    }
    /// <summary>
    /// Destroys the cloned label objects together with the drawer.
    /// </summary>
    private void OnDestroy() {
        if(fm != null) {
            Destroy(fm.transform.parent.gameObject);
        }
        if(lm != null) {
            Destroy(lm.transform.parent.gameObject);
        }
    }
}
