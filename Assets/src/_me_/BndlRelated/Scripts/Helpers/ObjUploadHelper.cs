/*
 * Shows a small popup with two load choices: ShowObjHelper stores both callbacks and places the
 * panel at the mouse, clamped inside the screen using the interface scale. Each button runs its
 * callback, and disabling the popup drops both.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjUploadHelper : MonoBehaviour
{
    System.Action loadObjAction;
    System.Action loadSKPAction;


    public void ShowObjHelper(System.Action _loadObj, System.Action _loadSKP)
    {
        gameObject.SetActive(true);
        loadObjAction = _loadObj;
        loadSKPAction = _loadSKP;
        Vector3 newpos = InputVCR.handler.mousePosition;
        // With scale 1 on a 1920-wide screen, x stays between 130 and 1790.
        newpos.x = Mathf.Clamp(newpos.x, 130 * GLobalUI.InterfaceScale, Screen.width - 130 * GLobalUI.InterfaceScale);
        newpos.y = Mathf.Clamp(newpos.y, ((transform as RectTransform).rect.height + 10) * GLobalUI.InterfaceScale, Screen.height - 10 * GLobalUI.InterfaceScale);
        gameObject.transform.position=newpos;
    }
    public void OnObjLoad()
    {
        loadObjAction?.Invoke();
    }
    public void OnSKPLoad()
    {
        loadSKPAction?.Invoke();
    }
    private void OnDisable()
    {
        loadObjAction = loadSKPAction = null;
    }
}
