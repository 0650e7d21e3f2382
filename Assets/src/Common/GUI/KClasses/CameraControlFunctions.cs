/*
 * Frames the camera on a bounding box. POPObjectBounds picks each object's bounds by its type.
 * CenterCamera(Bounds, …) centres the 2D CameraControl or the 3D MouseOrbit, and turns off the
 * global UI meanwhile when blockUI is set. The parameterless CenterCamera takes its box from the
 * selection via GetSelectedBounds, or else from the current floor, and waits until the centring
 * coroutine reports it has finished.
 */
using System.Collections;
using UnityEngine;

public static class CameraControlFunctions
{
	/// <summary>
	/// Types not matched here fall back to the bounds of the object's whole hierarchy.
	/// </summary>
	public static Bounds POPObjectBounds(POPObject pobj)
	{
		if (pobj is DrawingObject)
		{
			return (pobj as DrawingObject).BB;
		}
		else if (pobj is PolygonalChain)
		{
			return (pobj as PolygonalChain).BBounds;
		}
		else if (pobj is SurfacedObject)
		{
			return (pobj as SurfacedObject).BBounds;
		}
		else
		{
			return FUtilities.GetTrullyBoundsOfHierarchy(pobj.gameObject);
		}
	}

	public static IEnumerator CenterCamera(Bounds bb, bool blockUI = true, float att = -1, bool resetRotation2TopView = true)
	{
		if (blockUI)
		{
			GLobalUI.enableGlobalUI = false;
		}

		if (URGui.in2D)
		{
			if (CameraControl.handler != null)
			{
				// Enable is forced on so centring runs even when camera control is off, then
				// restored to its earlier value.
				var saveEn = CameraControl.Enable;
				CameraControl.Enable = true;
				
				// A negative att, such as the default -1, selects the overload without att.
				if (att < 0)
				{
					yield return CameraControl.handler.StartCentringCamera(bb);
				}
				else
				{
					yield return CameraControl.handler.StartCentringCamera(att, bb);
				}
				
				CameraControl.Enable = saveEn;
			}
		}
		else if (URGui.in3D)
		{
			MouseOrbit.handler.enabled = true;
			MouseOrbit.handler.CenterCamera(bb, resetRotation2TopView);
			// The 3D call runs at once, and one frame passes before the UI is turned back on.
			yield return null;
		}

		if(blockUI)
		{
			GLobalUI.enableGlobalUI = true;
		}
	}

	public static IEnumerator CenterCamera()
	{
		var resetRot = true;
		Bounds bbox;
		bool isFloor;

		if (GetSelectedBounds(out bbox, out isFloor))
		{
			// With a selection, the 3D view resets to top view only when the clicked object is a
			// room's floor; in 2D this is always false.
			resetRot = isFloor;
		}
		else if (ProjectsManager.CurrentFlat != null && ProjectsManager.CurrentFlat.currentFloor != null)
		{
			// Passes true only when the current floor has at least one wall.
			bbox = CameraControl.GetBoundsOfCurrentFloor(ProjectsManager.CurrentFlat.currentFloor.walls != null && ProjectsManager.CurrentFlat.currentFloor.walls.Count > 0);
		}
		else
		{
			yield break;
		}

		var end = false;
		// The completion callback sets end, which the loop below polls once per frame.
		CommonHelper.RunCoroutine(CenterCamera(bbox, true, -1, resetRot), () => { end = true; });

		while (!end)
		{
			yield return null;
		}
	}

	static bool GetSelectedBounds(out Bounds bo, out bool isFloor)
	{
		bo = new Bounds();
		isFloor = false;

		if (URGui.in2D)
		{
			if (MultiselectManager.HasSelected)
			{
				for (int i = 0; i < MultiselectManager.selectedObjectsList2D.Count; i++)
				{
					var bb = POPObjectBounds(MultiselectManager.selectedObjectsList2D[i]);
					if (i == 0)
					{
						bo = bb;
					}
					else
					{
						bo.Encapsulate(bb);
					}
				}

				// Pads the box by 400 screen pixels in world units. For example, orthographicSize
				// 10 and Screen.height 800 give 10/800*400 = 5 units added to each size axis.
				bo.size += Vector3.one * (CCamera.current.orthographicSize / Screen.height) * 400f;
				
				return true;
			}
			else if (MultiselectManager.Selected != null)
			{
				bo = POPObjectBounds(MultiselectManager.Selected);
				bo.size += 400f * (CCamera.current.orthographicSize / Screen.height) * Vector3.one;
				return true;
			}
		}
		else
		{
			if (MultiselectManager.HasSelected3D)
			{
				for (int i = 0; i < MultiselectManager.selectedObjectsList3D.Count; i++)
				{
					if(!isFloor)
					{
						// The floor check reads MaterialSetterGUI.ClickedGO, and once it is true
						// it is not checked again.
						isFloor = MaterialSetterGUI.ClickedGO.myPObject != null && MaterialSetterGUI.ClickedGO.myPObject is Room
							   && (MaterialSetterGUI.ClickedGO.myPObject as Room).floorGO == MaterialSetterGUI.ClickedGO.gameObject;
					}

					var bb = FUtilities.GetTrullyBoundsOfHierarchy(MultiselectManager.selectedObjectsList3D[i].gameObject);
					if (i == 0)
					{
						bo = bb;
					}
					else
					{
						bo.Encapsulate(bb);
					}
				}

				return true;
			}
			else if (MaterialSetterGUI.ClickedGO != null)
			{
				isFloor = MaterialSetterGUI.ClickedGO.myPObject != null && MaterialSetterGUI.ClickedGO.myPObject is Room
								   && (MaterialSetterGUI.ClickedGO.myPObject as Room).floorGO == MaterialSetterGUI.ClickedGO.gameObject;


				bo = FUtilities.GetTrullyBoundsOfHierarchy(MaterialSetterGUI.ClickedGO.gameObject);
				return true;
			}
		}

		// With nothing selected, bo stays an empty Bounds and isFloor stays false.
		return false;
	}
}
