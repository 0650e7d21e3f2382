/*
 * Finds the in-game container and its 3D controls panel, and forwards each mode value the controls
 * report to Controls3DManager.
 */
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Панель в игре
/// </summary>
public class UITInGamePanel
{
    private VisualElement main;
    private VisualElement inScene3dControlsPanel;
    private UIT3DControls uIT3DControls;
    
    public void Init(VisualElement _parent)
    {
        main = _parent.Q<VisualElement>("InGameParent");
        
        inScene3dControlsPanel = main.Q<VisualElement>("3DControlsParent");
        uIT3DControls = new UIT3DControls();
        uIT3DControls.Init(inScene3dControlsPanel,On3DControlsChange);
    }

    private void On3DControlsChange(int _val)
    {
        // The int is cast straight to Edite3DMode, so the values UIT3DControls reports must match
        // that enum.
        Controls3DManager.handler.OnModeChange((Edite3DMode)_val);
    }
}
