/*
 * Places and sizes a window on a wall and keeps its 2D drawer, optional 3D instance, room links
 * and wall in step with its fields. Setters and the multiselect message handlers change width,
 * height or over_floor and then call CalculateVerts. CalculateVerts positions the transform along
 * the wall, clamps the shift across the wall's thickness, and then refreshes the mirror, drawer
 * mesh, room, direction and wall dirty state. Mirroring flips the sign of the x scale on both the
 * 2D object and the 3D instance. State round-trips through FSWindow: UpdateFromFS restores the
 * fields, reattaches the window to its wall and recomputes it, then applies colors asynchronously
 * before calling onDone.
 */
using System.Collections.Generic;
using UnityEngine;

public class UFWindow : UFHole
{

	public bool mirrored;
	/// <summary>
	/// Width, height and over_floor as they were when SetWOStartData last ran.
	/// </summary>
	private float prevW, prevH, prevOF;
	public static float lastWindowOverFloor=-1;
	public void Update2DDrawer()
	{
		UpdateOPO();
		RecalcDrawerMesh();
	}

	private void Instansed3DGO(GameObject go)
	{
		instanceGO = go;
	}

	public override void UnHover()
	{
		base.UnHover();
		if(!HoleManager.isActive) return;

		if(!collided)
		{
			// The global hover is cleared only if it still points at this window, and never during
			// a drag, so a dragged window keeps it.
			if(HoleManager.hoveredHole == this && !dragging)
			{
				HoleManager.hoveredHole = null;
			}
			ChooseColor();
		}
	}

	private void CreateEditBaloon()
	{
        if (myFloor.myFlat.ViewOnly) return;
        PlanObjectGUI.ShowSettingsFor(this);
    }

	private void SetWOStartData()
	{
		prevW = realWidth;
		prevH = height;
		prevOF = over_floor;
	}


	private void MSSetWindowWidth(float _w)
	{
		float max_p = FUtilities.MaxWidthOnWall(myWall, thisTransform.position);
		// The width is changed only when the space on the wall at this position can hold at least
		// the lot's default width.
		if(max_p >= lot.size.x)
		{
			// With min equal to the value, this acts as min(_w, max_p). For example, _w 2 and
			// max_p 1.5 give 1.5.
			realWidth = Mathf.Clamp(_w, _w, max_p);
			CalculateVerts();
		}
	}

	private void MSSetWindowHeight(float _h)
	{
		// Heights below 0.1 are ignored.
		if(_h >= 0.1) 
		{
			height = _h;
			CalculateVerts();
		}
	}

	public void SetupOF (float tF) 
	{
		if(tF >= 0f)
		{
			// When this window is part of the selection, the value goes by message name to every
			// selected object's MSSetWindowOF, which checks each window against its own wall
			// height.
			if(MultiselectManager.SelectedContains(gameObject))
			{
				MultiselectManager.SendFloatToAllSelected("MSSetWindowOF", tF);
			}
			else 
			{
				over_floor = tF;
				CalculateVerts();
			}

		}
	}

	private void MSSetWindowOF(float _of)
	{
		// The window top must stay at least 0.01 below the wall top. For example, with wall height
		// 2.7 and window height 1.5, over_floor can go up to 1.19.
		if(_of+height <= myWall.height-0.01f && _of>=0f)
		{
			over_floor = _of;
			CalculateVerts();
		}
	}

	private void GoTo3DRedactor(bool in3d)
	{
		URGui guiScript=(URGui)FindObjectOfType(typeof(URGui)) as URGui;
		if(guiScript!=null)
		{
			// Only the switch into 3D does anything. After view 1 is active, the code waits for
			// the 3D instance.
			if(in3d)
			{
				StartCoroutine(guiScript.ChangeView(1, () => {
	                StartCoroutine(WaitForInstanceGO());
	            }));
			}
		}
	}

	private void CloneThisManWShift(Vector3 _shift)
	{
		CloneThisMan();
	}

	public override void CloneThisMan(bool startDrag = true, System.Action<ICommand> _urCallback = null)
	{
		// The clone gets a freshly allocated id and then copies colors (asynchronously), options,
		// mirror state and shift. The callback receives an undo record for the addition.
		UFWindow clone = HoleManager.CreateWindow(POPObject.AllocateId, this);
        if (clone != null)
		{
			StartCoroutine(clone.SetupColors(this.GetColors()));
			if(startDrag)StartCoroutine(HoleManager.DragClonedHole(clone));
				
			clone.SetupOptions(this.GetOptions());
			clone.mirrored = mirrored;
			clone.shiftOnWall = shiftOnWall;
            if (_urCallback != null)
                _urCallback(new URAddPOPObj(clone,true));
		}
	}

	private void UpdateMirrorState2D()
	{
		Vector3 localScale = transform.localScale;
		// Only the sign of x changes and its magnitude is kept, so repeated calls with the same
		// mirrored value leave the scale unchanged.
		transform.localScale = new Vector3((mirrored ? -1f : 1f) * Mathf.Abs(localScale.x), localScale.y, localScale.z);
	}

	public override void MirrorObject()
	{
		// Lots with the MirroredByX modifier cannot be mirrored.
		if(lot.HasModifier("MirroredByX"))return;
		mirrored = !mirrored;
		UpdateMirrorState2D();
		UpdateMirror3D();
		Update2DDrawer();
	}

	private void UpdateMirror3D()
	{
		if(instanceGO == null)return;
		instanceGO.transform.localScale = new Vector3(
			(mirrored ? -1f : 1f) * Mathf.Abs(instanceGO.transform.localScale.x),
			instanceGO.transform.localScale.y,
			instanceGO.transform.localScale.z
		);
	}

	protected override async System.Threading.Tasks.Task ResetTransformationToDefault()
	{
		// Width and height return to the lot's default size. over_floor is left as it is.
		realWidth = lot.size.x;
		height = lot.size.y;
		shiftOnWall = 0f;
		mirrored = false;
		CalculateVerts();
		// Every component gets ResetOption, and it is not an error if none handles it.
		gameObject.SendMessage("ResetOption", SendMessageOptions.DontRequireReceiver);
	}

	private void DestroyThisMan()
	{
		// Non-transformable windows cannot be removed. The undo record is created before
		// DestroyThis so it captures the live window.
		if(!isTransformable)return;
		UndoRedo.InsertIntoUndoRedo(new URWindowRemove(this));
		DestroyThis();
	}


	public override void Select()
	{
		base.Select();
		UFHoleBelongDirection.SetHole(this);
		CreateEditBaloon();
	}

	public override void Unselect()
	{
		base.Unselect();
		
		UFHoleBelongDirection.SetHole(null);
	}
	
	

	private void OnDrawGizmosSelected()
	{
		if(CSGHole == null || CSGHole.Polygons == null) return;
		for(int i = 0; i < CSGHole.Polygons.Length; i++)
		{
			OLDE.Polygon p = CSGHole.Polygons[i];
			for(int j = 0; j < p.Vertices.Length; j++)
			{
				Gizmos.DrawSphere(p.Vertices[j].Position,0.02f);
			}
		}
	}

	public override void CalculateVerts()
	{
		if(myWall == null || thisTransform == null) return;

		// On a straight wall, startPointDist interpolates between the shifted endpoints and the
		// right axis follows start to end. On a curved wall, the right axis comes from two Bezier
		// samples 0.005 on either side, pointing from the sample ahead to the sample behind.
		if(!myWall.curve)
		{
			thisTransform.localPosition = Vector3.Lerp(
				myWall.pointStart.GetShiftPos(myWall),
				myWall.pointEnd.GetShiftPos(myWall),startPointDist) ;
			thisTransform.right = (-myWall.pointStart.GetShiftPos(myWall)+myWall.pointEnd.GetShiftPos(myWall)).normalized;
		}
		else
		{
			thisTransform.localPosition = BezjeInterp.GetBInterp(myWall,startPointDist);
			thisTransform.right = BezjeInterp.GetBInterp(myWall,startPointDist-0.005f) - BezjeInterp.GetBInterp(myWall,startPointDist+0.005f);
		}
		// This overwrites any negative mirror sign in x. UpdateMirrorState2D below restores it, so
		// it must run after this line.
		thisTransform.localScale = new Vector3(realWidth, thisTransform.localScale.y, myWall.width);
		width = thisTransform.localScale.x;
		// Color is refreshed only when the window is not in an interactive state.
		if(!collided && !dragging && !isSelected)ChooseColor();

		// This gives the shiftOnWall limit in -1..1 units of wall thickness. For a wall 0.3 thick
		// and lot depth 0.1, sip is 0.2, then 2*((0.2+0.05)/0.3-0.5), which is about 0.667.
		float sip = Mathf.Clamp(myWall.width-lot.size.z,0,1000);
		sip = 2*((sip+lot.size.z*0.5f)/myWall.width-0.5f);
		shiftOnWall = Mathf.Clamp(shiftOnWall,-sip,sip);

		UpdateMirrorState2D();
		UpdateOPO();
		RecalcDrawerMesh();
		UpdateMyRoom();
		CountDirection();
		SetMyWallDirty();
	}

	protected override void GetMyRoom(bool _count)
	{
		if(myWall==null) return;
		// These are the rooms on each side of the host wall.
		room1 = myWall.roomForPart1;
		room2 = myWall.roomForPart2;
		if(UGlobalParameters.PlanObjectGUI != null && UGlobalParameters.PlanObjectGUI.pobj == this)
		{
			UGlobalParameters.PlanObjectGUI.holeBelongModule.UpdateHoleRoomsNames(this);
		}

		// With _count false, only room1, room2 and the open GUI are updated.
		if(!_count) return;

		myRoom = null;
		 if (room2 == null && room1 != null)
        {
            myRoom = room1;
        }
        else if (room1 == null && room2 != null)
        {
            myRoom = room2;
        }
        else
        {
            // When both sides have a room, or neither does, the code probes the room 0.1 in front
            // of the window. It falls back to room1, then room2, and myRoom can stay null.
            myRoom = Room.GetRoomUnderPoint(thisTransform.position + thisTransform.forward * 0.1f, 1000);
            if (myRoom == null)
            {
                if (room1 != null) myRoom = room1;
                else myRoom = room2;
            }

        }
    }
    public void OnShowSill(bool _show)
    {
        // The flag is stored even without a 3D instance. The search includes inactive children.
        showSill = _show;
        if (instanceGO != null)
        {
            WindowSillControl wsc = instanceGO.GetComponentInChildren<WindowSillControl>(true);
            if (wsc != null && wsc.sill != null)
            {
                wsc.sill.SetActive(_show);
            }
        }
	}

	public FSWindow SerializeToFS()
	{
		return new FSWindow()
		{
			lotID = lot.id,
			id = id,
			over_floor = over_floor,
			startPointDist = startPointDist,
			shiftOnWall = shiftOnWall,
			mirrored = mirrored,
			colors = GetColors(),
			doState = doState,
			options = GetOptions(),
			width = width,
			height = height,
			wallId = myWall != null ? myWall.id : 0
		};
	}

	public override string Serialize()
	{
		return JSON.JsonEncodeH(SerializeToFS().GetHWindow(),true);
	}

	public override void Deserialize(string data, System.Action onDone,List<string> ids=null)
	{
		if (ids==null)
		{
			// The same list is passed for both ref parameters of FSWindow.
			ids=new List<string>();
		}
		FSWindow fsw = new FSWindow(JSON.JsonDecodeH(data),ref ids,ref ids);
		UpdateFromFS(fsw, onDone);
	}

	public void UpdateFromFS(FSWindow fsw, System.Action onDone = null)
	{
		doState = fsw.doState;

		// An id of 0 keeps the current id, and a negative startPointDist keeps the current
		// position.
		if(fsw.id != 0)id = fsw.id;

		over_floor = fsw.over_floor;
		realWidth = width = fsw.width;
		height = fsw.height;
		doState = fsw.doState;
		if(fsw.startPointDist >= 0f)startPointDist = fsw.startPointDist;
		shiftOnWall = fsw.shiftOnWall;
		mirrored = fsw.mirrored;		
		SetupOptions(fsw.options);
		if(myWall == null)
		{
			// If the lookup fails, myWall stays null and CalculateVerts returns early.
			myWall = myFloor.GetPOPObject(fsw.wallId) as UFWallsPlan;
		}else
		{
			// The window is moved to a different wall only for a nonzero, different id. If the new
			// wall is not found, it is re-added to the old one.
			if(fsw.wallId != 0 && myWall.id != fsw.wallId)
			{
				myWall.RemoveHole(this);
				UFWallsPlan newHolder = myFloor.GetPOPObject(fsw.wallId) as UFWallsPlan;
				if(newHolder != null)
					myWall = newHolder;
				myWall.AddHole(this);
				startDiff = 0;
			}else 
			{
				myWall.AddHole(this);
				startDiff = 0;
			}
		}
		CalculateVerts();
		// Saved colors are applied first, then materials on the 3D instance if one exists. Without
		// saved colors, the lot's sets are used. In every branch, onDone runs only after the async
		// work finishes.
		if(fsw.colors != null && fsw.colors.Count > 0)
		{
			setsSetuped = true;
			
			CommonHelper.RunCoroutine(SetupColors(fsw.colors,true),()=>
			{
				if(instanceGO != null)
				{
					CommonHelper.RunCoroutine(SetupMatsTo(instanceGO,true),()=>
					{
						if(onDone != null)onDone();
						CallOnObjectChange();
					});
				}
				else
				{
					if(onDone != null)onDone();
					CallOnObjectChange();
				}
			});
		}
		else
		{
			CommonHelper.RunCoroutine(SetupSets(lot),()=>
			{
				if(onDone != null)onDone();
				CallOnObjectChange();
			});
		}
	}
}

public class HoleOptions
{
	public const string BuildPlinthIn = "b_BuildPlinthIn";
}
