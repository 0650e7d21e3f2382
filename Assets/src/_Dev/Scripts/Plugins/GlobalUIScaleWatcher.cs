/*
 * Keeps this object's UI scale in step with the global interface scale. While enabled, it listens
 * to GLobalUI's scale and interface-enable events. It applies the scale to any CanvasScaler or
 * UIDocument panel on the same object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UIElements;

public class GlobalUIScaleWatcher : MonoBehaviour
{
    private void OnEnable()
    {
        GLobalUI.OnUIScaleChange += OnScaleChange;
        GLobalUI.OnEnableInterface += OnEnableInterface;
        // Applies the current scale at once, so the object matches it without waiting for the next
        // change event.
        OnScaleChange(GLobalUI.InterfaceScale);
    }

    private void OnDisable()
    {
        GLobalUI.OnUIScaleChange -= OnScaleChange;
        GLobalUI.OnEnableInterface -= OnEnableInterface;
    }

    private void OnScaleChange(float val)
    {
        var cs = GetComponent<CanvasScaler>();
        if (cs != null)
            cs.scaleFactor = val;

        var ui = GetComponent<UIDocument>();
        if (ui != null && ui.panelSettings != null)
            ui.panelSettings.scale = val;

        // Runs after the scale is set. DontRequireReceiver lets this pass when no child handles
        // the message.
        gameObject.BroadcastMessage("OnGlobalUIScaleChange", SendMessageOptions.DontRequireReceiver);
    }

    private void OnEnableInterface(bool _enable)
    {
        var uiDoc = GetComponent<UIDocument>();
        if (uiDoc != null)
            uiDoc.rootVisualElement.SetEnabled(_enable);
    }
}
