/*
 * Keeps at most one UIRoot shown inside myRoot. DrawPanel hides the previous panel, shows the new
 * one, unhides the root and fires onDrawPanel. ClosePanel hides the root and fires onClosePanel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;

public class UITContentPanel
{
	public VisualElement myRoot;
	public Action onDrawPanel;
	public Action onClosePanel;

	public bool isDrawn => myRoot.style.display == DisplayStyle.Flex;

	public UIRoot currentPanel;

	public void DrawPanel(UIRoot _panel)
	{
		if (currentPanel != null)
		{
			// If the same panel is drawn again, the method returns before the callback, so
			// onDrawPanel does not fire a second time.
			if (currentPanel == _panel)
				return;

			currentPanel.Hide();
		}

		currentPanel = _panel;
		_panel.Show(myRoot);

		HidePanel(false);
		onDrawPanel?.Invoke();
	}

	public void DrawPanel()
	{
        HidePanel(false);
        onDrawPanel?.Invoke();
    }

	public void ClosePanel(bool force = true)
	{
        if (force && currentPanel != null)
        {
            currentPanel.Hide();
            currentPanel = null;
        }

        HidePanel(true);		
        onClosePanel?.Invoke();
    }
	
	public void HidePanel(bool _hide)
	{
		myRoot.SetVisible(!_hide);
	}
}
