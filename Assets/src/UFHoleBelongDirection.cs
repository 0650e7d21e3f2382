/*
 * Shows a draggable screen handle that sets which of a wall's two rooms a hole belongs to. SetHole
 * on the single instance shows it for a hole or hides it for null. While no drag is active, Update
 * places it each frame at the screen projection of a point half a wall width behind the hole,
 * shifted 5 pixels. A drag moves the handle with the pointer and reassigns the hole's room by the
 * side of the wall the pointer is on. The drag starts with InitURState, and at the end the wall is
 * marked for a 3D rebuild when CheckAddUR returns true.
 */
using UnityEngine;

using UnityEngine.EventSystems;


public class UFHoleBelongDirection : MonoBehaviour,IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
{
	public static UFHoleBelongDirection handler;
	public UnityEngine.UI.Image myImage;
	
	public static void SetHole(UFHole _h)
	{
		if(handler == null)
			return;
		
		handler._SetHole(_h);
	}
	
	
	private void Awake()
	{
		handler = this;
		// handler is set before hiding, so SetHole can show the handle later.
		gameObject.SetActive(false);
		tTransform = transform as RectTransform;
	}
	
	private UFHole hole;
	private RectTransform tTransform;
	public void _SetHole(UFHole _h)
	{
		hole = _h;
		if(hole == null)
		{
			gameObject.SetActive(false);
			return;
		}
		gameObject.SetActive(true);
		UpdatePosition();
	}
	
	private void UpdatePosition()
	{
		tTransform.position=CCamera.current.WorldToScreenPoint( hole.transform.position - (hole.transform.forward * (hole.myWall.width*0.5f)) )
					- (new Vector3(hole.transform.forward.x, hole.transform.forward.z, 0) * 5);
	}
	
	bool dragging=false;
	private void Update()
	{
		if(hole != null && !dragging)
		{
			UpdatePosition();
		}
	}

    public void OnBeginDrag(PointerEventData _p)
    {
		dragging=true;
		hole.InitURState();
    }
	 
    public void OnDrag(PointerEventData _p)
    {
        if(tTransform == null || hole == null || hole.myWall == null || hole.myWall.thisTransform == null)
            return;
        
        var ppos = FUtilities.MouseRayToPlanePos;
		
		tTransform.position=_p.position;
		
        // The sign of the cross product's y tells the side of the wall line. For example, right
        // (1,0,0) and offset (0,0,1) give y = -1, which selects roomForPart1.
        if(Vector3.Cross(hole.myWall.thisTransform.right, ppos - hole.thisTransform.position).y < 0)
		{
			if(hole.myRoom != hole.myWall.roomForPart1)
			{
				hole.myRoom = hole.myWall.roomForPart1;
				hole.belongingRoom = BelongingRoom.Room1;
			}
		}
		else
		{
			if(hole.myRoom != hole.myWall.roomForPart2)
			{
				hole.myRoom = hole.myWall.roomForPart2;
				hole.belongingRoom = BelongingRoom.Room2;
			}
		}

        // The hole's direction is recomputed on every drag step, even when its room is unchanged.
        hole.CountDirection();
    }

    public void OnEndDrag(PointerEventData _p)
    {
		dragging=false;
		// The wall is rebuilt only when CheckAddUR reports a change.
		if(hole.CheckAddUR())
			hole.myWall.NeedReduild3D = true;
	}


}
