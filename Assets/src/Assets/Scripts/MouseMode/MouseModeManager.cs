/*
 * Keeps the application-wide mouse mode in a static field and notifies registered handlers
 * whenever it is assigned. SetupMode ignores repeated modes and calls made before URGui.handler
 * exists. It starts or stops the ruler tool and wall building for the requested mode, then assigns
 * the mode. Assignment fires the handlers with the new and old modes, shows the creator cursor
 * only in Creator mode, and closes the active window. Opening a view-only project forces
 * SelectAndMove.
 */
using UnityEngine;

public delegate void OnMouseModeChange(MouseMode newMM, MouseMode oldMM);

public class MouseModeManager : MonoBehaviour
{
	private static OnMouseModeChange onMouseModeChange;
	
	public static MouseMode currentMode
	{
		get
		{
			return currentModeSave;
		}
		// Handlers run before currentModeSave changes, so reading currentMode inside them still
		// gives the old mode.
		private set
		{
			if (onMouseModeChange!=null)
				onMouseModeChange(value, MouseModeManager.currentMode);
			currentModeSave = value;
			CursorManager.SetCursorActive(currentModeSave == MouseMode.Creator);
			ActiveWindowController.CloseActiveWindow();
		}
	}

	#region Mouse mode setup static functions

	// Mouse mode setup
	//////////////////////////////////////////////////////////////////////////////////////////////
	public static void SetupMode(MouseMode mode)
	{
		if (URGui.handler==null || currentMode==mode) return;
		if (mode==MouseMode.Creator)
		{
			RulerTool.Stop();			
		}else
		if (mode==MouseMode.Ruler)
		{
			PlanManager.StopBuildWalls = true;
			RulerTool.Start();
		}else
		{
			if (mode==MouseMode.SelectAndMove)
			{
				// Only SelectAndMove shows the start helper; every mode other than Creator and
				// Ruler stops wall building and the ruler.
				HelperManager.ShowHelperByAlias("helper.start");
			}
			PlanManager.StopBuildWalls = true;
			RulerTool.Stop();
		}
		currentMode = mode;
	}

	public static void AddDelegate(OnMouseModeChange f)
	{
		onMouseModeChange += f;
	}

	public static void RemoveDelegate(OnMouseModeChange f)
	{
		onMouseModeChange -= f;
	}

	#endregion

	private static MouseMode currentModeSave = MouseMode.SelectAndMove;

	#region MonoBehaviour API

	void Awake()
	{
		// Assigning directly bypasses SetupMode's guards, so the side effects run even though the
		// stored mode is already SelectAndMove.
		currentMode = MouseMode.SelectAndMove;
		AddDelegate(OnMouseModeChangeInfo);
		ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange);
	}

	void OnCurrentProjectChange(Project p)
	{
		if (p != null)
		{
			if (p.ViewOnly == true)
			{
				SetupMode(MouseMode.SelectAndMove);
			}
		}
	}

	void OnMouseModeChangeInfo(MouseMode newMM, MouseMode oldMM)
	{
	}

	#endregion

}
