/*
 * Draws the selection frame around the selected plan object or multi-selection. DrawOptionControl
 * picks a center and size for the kind of object, sets the working axis from the 2D/3D mode and
 * turns showFrame on. StopDrawOptionControl turns it off again. While showFrame is set, each
 * LateUpdate refreshes the frame axes and size through UpdateSize and builds four corners. For
 * most objects the corners are pushed in screen space into one UILines frame shared by every
 * instance. For walls they are queued as GL lines through GLDrawer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class SettingsOption : MonoBehaviour
{
	/// <summary>
	/// Yaw of a multi-selection frame, composed by AddCurrentRot and reset to identity whenever
	/// drawing starts or stops; UpdateSize turns it into forward and right only when more than one
	/// object is selected.
	/// </summary>
	public Quaternion currentRot;
	/// <summary>
	/// forward, right and up are the frame axes and boundsSize holds full extents along right (x),
	/// up (y) and forward (z), so each corner is center plus or minus half of each extent along its
	/// axis.
	/// </summary>
	public Vector3 forward;
	public Vector3 right;
	public Vector3 center;
	public Vector3 boundsSize;
	public Vector3 up;

	Transform tTransform;
	POPObject pobj;
	/// <summary>
	/// Shared frame taken from UGlobalParameters.handler.settingsFrame, so showing or hiding it
	/// affects every instance.
	/// </summary>
	UILines frame;
	/// <summary>
	/// Corner cache written in LateUpdate and read by the AddGLLine lambda when GLDrawer runs it,
	/// so it draws the latest values.
	/// </summary>
	Vector3 fl;
	Vector3 fr;
	Vector3 br;
	Vector3 bl;
	Vector3 temp;

	bool showFrame;
	/// <summary>
	/// False for objects tagged "UFWall"; then the shared frame is hidden and no GL outline is
	/// queued, though corners are still computed.
	/// </summary>
	bool drawSelectRect = true;
	public bool workingAxisIs_Y = true;

	/// <summary>
	/// Always set as a pair by SwitchWorkingAxis: exactly one of Ycoef and Zcoef is 1.
	/// </summary>
	public float Ycoef = 1.0f;
	public float Zcoef;
	UFWallsPlan mywall;
	Bounds groupBounds;
	/// <summary>
	/// Control size in world units, recomputed by every showing instance as optionControlSize ×
	/// orthographic size / screen height; for example 20 × 5 / 1000 gives 0.1.
	/// </summary>
	public static float conSize;

	/// <summary>
	/// Acts only in 2D mode; DontRequireReceiver lets selections without a DrawOptionControl
	/// handler pass silently.
	/// </summary>
	public static void UpdateFrame()
	{
		if (MultiselectManager.Selected != null && URGui.in2D)
		{
			MultiselectManager.Selected.SendMessage("DrawOptionControl", SendMessageOptions.DontRequireReceiver);
		}
	}

	void Awake()
	{
		this.tTransform = this.transform;
		this.mywall = this.gameObject.GetComponent<UFWallsPlan>();

		this.pobj = this.gameObject.GetPOPObject();

		// UpdateSize does not touch frame, so running it before frame is assigned below is
		// harmless.
		this.UpdateSize();
		drawSelectRect = (gameObject.tag != "UFWall");
		if (frame == null)
		{
			frame = UGlobalParameters.handler.settingsFrame;
		}
	}

	void StopDrawOptionControl()
	{
		this.showFrame = false;
		this.currentRot = Quaternion.identity;
		frame.gameObject.SetActive(false);
	}

	/// <summary>
	/// Multi-selection is checked first, so group bounds win over the object's own type.
	/// </summary>
	void DrawOptionControl()
	{
		if (URGui.in3D)
		{
			WorkingAxisYEnable();
		}
		else
		{
			WorkingAxisYDisable();
		}

		frame.gameObject.SetActive(drawSelectRect);

		this.currentRot = Quaternion.identity;
		this.showFrame = true;

		int sel = MultiselectManager.GetSelectedDraggable.Count;
		if (sel > 1)
		{
			UpdateGroupSizes();
		}
		else if (pobj is GroupControl)
		{
			center = (pobj as GroupControl).groupBounds.center;
			boundsSize = (pobj as GroupControl).GroupSize;
		}
		else if (pobj is UFWallsPlan)
		{
			// showFrame stays false here, so the UpdateSize call below is skipped and LateUpdate
			// returns early.
			this.showFrame = false;
			center = pobj.Center;
			boundsSize = pobj.Size;
		}

		else if (pobj is LightSourceControl || pobj is RoofObject || pobj is AdvContour || pobj.SuperTypeAlias == "drawings")
		{
			if (pobj is PolygonalChain || pobj is NoteObject || pobj is DrawedTable)
			{
				showFrame = false;
				frame.gameObject.SetActive(false);
			}
			center = pobj.Center;
			boundsSize = pobj.Size;
		}
		else if (pobj is UFHole)
		{
			center = tTransform.localPosition;
			boundsSize = pobj.Size;
			// A hole's depth is the thickness of its wall rather than its own z size.
			boundsSize.z = (pobj as UFHole).myWall.width;
		}
		else if (pobj is WallPlanControl)
		{
			center = pobj.Center;
			boundsSize = pobj.Size;
		}
		else
		{
			center = FUtilities.GetBoundsOfHierarchy(tTransform.gameObject.gameObject).center;
			boundsSize = FUtilities.GetBoundsOfHierarchy(tTransform.gameObject.gameObject).size;
		}

		// For a single selection UpdateSize then replaces the center and size chosen above with
		// the object's own frame data.
		if (showFrame)
		{
			UpdateSize();
		}
	}

	void WorkingAxisYEnable()
	{
		SwitchWorkingAxis(true);
	}

	void WorkingAxisYDisable()
	{
		SwitchWorkingAxis(false);
	}

	void SwitchWorkingAxis(bool value)
	{
		workingAxisIs_Y = value;
		if (workingAxisIs_Y)
		{
			Ycoef = 1;
			Zcoef = 0;
		}
		else
		{
			Ycoef = 0;
			Zcoef = 1;
		}
	}

	/// <summary>
	/// Does nothing for multi-selections, which keep the group size from UpdateGroupSizes.
	/// </summary>
	void UpdateBoundSize()
	{

		if (pobj == null)
		{
			return;
		}
		int sel = MultiselectManager.GetSelectedDraggable.Count;
		if (sel <= 1)
		{
			if (pobj is UFHole)
			{
				boundsSize = pobj.Size;
				boundsSize.z = (pobj as UFHole).myWall.width;
				return;
			}
			boundsSize = pobj.Size;
		}


	}

	void UpdateCenter(Vector3 _pos)
	{
		center += _pos;
	}
	/// <summary>
	/// Unions the bounds of all selected objects, plus each group's global box. A zero result from
	/// the bounds helper becomes a point box at the first object's position.
	/// </summary>
	void UpdateGroupBounds()
	{
		if (MultiselectManager.GetSelectedDraggable.Count < 1)
		{
			return;
		}
		List<POPObject> list = MultiselectManager.GetSelectedDraggable;

		if (list.Count == 0)
		{
			return;
		}



		groupBounds = FUtilities.GetBoundsOfPOPObjects(list);
		if (groupBounds.center.EqualsAp(Vector3.zero) && groupBounds.size.EqualsAp(Vector3.zero))
		{
			groupBounds = new Bounds(list [0].transform.position, Vector3.zero);
		}


		for (int i = 0; i < list.Count; i++)
		{
			if (list [i] is GroupControl)
			{
				groupBounds.Encapsulate((list [i] as GroupControl).GetGlobalBBGroup(false));
			}
		}

	}

	/// <summary>
	/// Right-multiplies a yaw about the frame's own Y axis; two calls with 45 give a 90-degree
	/// frame.
	/// </summary>
	void AddCurrentRot(float _angle)
	{
		currentRot = currentRot * Quaternion.Euler(0, _angle, 0);
	}

	void CountCenter()
	{
		UpdateGroupBounds();
		center = groupBounds.center;
	}

	void UpdateGroupSizes()
	{		UpdateGroupBounds();
		boundsSize = groupBounds.size;
		center = groupBounds.center;
	}

	/// <summary>
	/// Exits at once when the frame is hidden or nothing is selected. Otherwise it waits out
	/// undo/redo processing before resetting the rotation and recomputing group bounds.
	/// </summary>
	IEnumerator UpdateGroupSizesIE()
	{
		
		while (!showFrame || MultiselectManager.GetSelectedDraggable.Count < 1)
		{
			yield break;
		}
		while (UndoRedo.Processing)
		{
			yield return null;
		}
		currentRot = Quaternion.identity;
		UpdateGroupSizes();
		
	}



	/// <summary>
	/// For single selections GetFrameSize fills forward, right and boundsSize. UpdateBoundSize then
	/// replaces boundsSize with pobj.Size.
	/// </summary>
	void UpdateSize()
	{
		if (this.pobj == null)
		{
			return;
		}

		if (MultiselectManager.GetSelectedDraggable.Count > 1)
		{
			this.forward = this.currentRot * Vector3.forward;
			this.right = this.currentRot * Vector3.right;
		}
		else
		{
			Transform dummy;
			pobj.GetFrameSize(out this.forward, out this.right, out this.boundsSize, out dummy);
			center = pobj.Center;

			// When forward and up coincide, the up term is zeroed so the corner formulas do not
			// add two offsets along one axis.
			if (forward == pobj.up)
			{
				up = Vector3.zero;
			}
			else
			{
				up = pobj.up;
			}
		}

		this.UpdateBoundSize();
	}

	void LateUpdate()
	{

		if (!this.showFrame || this.tTransform == null || (this.pobj == null))
		{
			return;
		}

		this.UpdateSize();

		// A size near zero makes DrawOptionControl choose the center and size again.
		if (this.boundsSize.EqualsAp(Vector3.zero))
		{
			this.DrawOptionControl();
		}

		conSize = UGlobalParameters.optionControlSize * CCamera.current.orthographicSize / Screen.height;


		// Example: center at origin, forward (0,0,1), right (1,0,0), up zero and size (2,0,4) give
		// fl (-1,0,2), fr (1,0,2), bl (-1,0,-2) and br (1,0,-2).
		if (this.mywall == null)
		{
			this.fl = this.center + (this.forward * this.boundsSize.z + this.up * this.boundsSize.y - this.right * this.boundsSize.x) * 0.5F;
			this.fr = this.center + (this.forward * this.boundsSize.z + this.up * this.boundsSize.y + this.right * this.boundsSize.x) * 0.5F;
			this.bl = this.center + (-this.forward * this.boundsSize.z - this.up * this.boundsSize.y - this.right * this.boundsSize.x) * 0.5F;
			this.br = this.center + (-this.forward * this.boundsSize.z - this.up * this.boundsSize.y + this.right * this.boundsSize.x) * 0.5F;

			if (drawSelectRect)
			{
				// Corners go world → screen → frame-local, in the order fl, fr, br, bl so that
				// consecutive points trace the quad.
				frame.points[0] = frame.transform.InverseTransformPoint(CCamera.current.WorldToScreenPoint(this.fl));
				frame.points[1] = frame.transform.InverseTransformPoint(CCamera.current.WorldToScreenPoint(this.fr));
				frame.points[2] = frame.transform.InverseTransformPoint(CCamera.current.WorldToScreenPoint(this.br));
				frame.points[3] = frame.transform.InverseTransformPoint(CCamera.current.WorldToScreenPoint(this.bl));
				frame.Recalc();
			}
		}
		else
		{
			if (this.mywall.drawGLContour)
			{
				if (!this.mywall.curve)
				{
					// A straight wall gets a rectangle offset from its axis by half the width plus
					// conSize, extended conSize past each end point.
					Vector3 normal = this.mywall.GetNormal(0);
					temp = (this.mywall.pointEnd.thisTransform.position - this.mywall.pointStart.thisTransform.position).normalized;
					this.fl = this.mywall.pointStart.thisTransform.position + normal * (conSize + this.mywall.width * 0.5F) - temp * conSize;
					this.fr = this.mywall.pointEnd.thisTransform.position + normal * (conSize + this.mywall.width * 0.5F) + temp * conSize;
					this.bl = this.mywall.pointStart.thisTransform.position - normal * (conSize + this.mywall.width * 0.5F) - temp * conSize;
					this.br = this.mywall.pointEnd.thisTransform.position - normal * (conSize + this.mywall.width * 0.5F) + temp * conSize;
					if (drawSelectRect)
					{
						this.AddGLLine();
					}
				}

				else
				{
					// Both borders need at least two points because the first and last segment
					// directions are read. Each point is pushed half conSize along Cross(up,
					// segment), outward for the right border and inward for the left.
					if (mywall.leftBorder.Count > 1 && mywall.rightBorder.Count > 1)
						if (drawSelectRect)
						{
							GLDrawer.AddDrawer(new System.Action(() =>
								{
									GL.Begin(GL.LINES);
									GL.Color(UGlobalParameters.handler.commonBlue);
									temp = (mywall.rightBorder [1] - mywall.rightBorder [0]).normalized;
									temp = Vector3.Cross(Vector3.up, temp);

									GL.Vertex(this.mywall.rightBorder[0] + temp*0.5f*conSize);
								temp = (mywall.leftBorder[1] - mywall.leftBorder[0]).normalized;
								temp = Vector3.Cross(Vector3.up, temp);

									GL.Vertex(this.mywall.leftBorder[0] - temp * 0.5f * conSize);
									for (int i = 0; i < mywall.rightBorder.Count - 1; i++)
									{
										temp = (mywall.rightBorder[i + 1] - this.mywall.rightBorder[i]).normalized;
										temp = Vector3.Cross(Vector3.up, temp);

										GL.Vertex(this.mywall.rightBorder[i + 1] + temp * 0.5f * conSize);
										GL.Vertex(this.mywall.rightBorder[i] + temp * 0.5f * conSize);
									}

									for (int i = 0; i < mywall.leftBorder.Count - 1; i++)
									{
										temp = (mywall.leftBorder[i + 1] - this.mywall.leftBorder[i]).normalized;
										temp = Vector3.Cross(Vector3.up, temp);

										GL.Vertex(this.mywall.leftBorder[i + 1] - temp * 0.5f * conSize);
										GL.Vertex(this.mywall.leftBorder[i] - temp * 0.5f * conSize);
									}

									// temp still holds the perpendicular of the last left-border
									// segment left by the loop above.
									GL.Vertex(this.mywall.leftBorder[this.mywall.leftBorder.Count - 1] - temp * 0.5f * conSize);


									temp = (mywall.rightBorder [mywall.rightBorder.Count - 1] - this.mywall.rightBorder [mywall.rightBorder.Count - 2]).normalized;
									temp = Vector3.Cross(Vector3.up, temp);

									GL.Vertex(this.mywall.rightBorder[this.mywall.rightBorder.Count - 1] + temp * 0.5f * conSize);
									GL.End();
								}));
						}
				}
			}
		}
	}

	void AddGLLine()
	{
		// GL.LINES takes vertex pairs, so each corner is emitted twice to form four closed edges.
		GLDrawer.AddDrawer(new System.Action(() =>
			{
				GL.Begin(GL.LINES);
				GL.Color(UGlobalParameters.handler.commonBlue);
				GL.Vertex(this.fl);
				GL.Vertex(this.fr);
				GL.Vertex(this.fr);
				GL.Vertex(this.br);
				GL.Vertex(this.br);
				GL.Vertex(this.bl);
				GL.Vertex(this.bl);
				GL.Vertex(this.fl);
				GL.End();
			}));
	}

}
