/*
 * Shows a draggable marker for a tour link between two cameras, drawing a line from the first
 * camera through the marker to the second. Selection is a single static slot: the setter deselects
 * the previous link before selecting the new one, so at most one delete button shows at a time.
 * Dragging moves the marker on the mouse plane and writes its position back to the link. Update
 * hides the marker unless no camera is active or the active camera is one of the link's ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Behaviour of link gui object
/// </summary>
public class LinkObjectGUI : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler
{
	public PanoManager.TourLink myLink;
	public Image myImg;
	public UI3DLines lines;
	public GameObject deleteButton;

	private static LinkObjectGUI selectedLinkLocal;
	public static LinkObjectGUI selectedLink
	{
		get { return selectedLinkLocal; }
		set
		{
			if (selectedLinkLocal != null)
				selectedLinkLocal.OnDeselect();
			selectedLinkLocal = value;
			if (selectedLinkLocal != null)
				selectedLinkLocal.OnSelect();
		}
	}

	private Vector3 diff;

	public float lineWidth = 0.4f;

	/// <summary>
	/// InItializes link object
	/// </summary>
	public void SetLink(PanoManager.TourLink _l)
	{
		myLink = _l;
		transform.position = _l.position;
	}

	/// <summary>
	/// On click on link object
	/// </summary>
	public void OnPointerClick(PointerEventData _data)
	{
		selectedLink = this;
	}

    #region IDRAGHANDLER

    public void OnBeginDrag(PointerEventData _data)
    {
		// The horizontal offset between cursor and marker is stored, so the marker keeps its grab
		// point instead of jumping under the cursor.
		diff = FUtilities.MouseRayToPlanePos - transform.position;
		diff.y = 0;
    }

    public void OnDrag(PointerEventData _data)
    {
		Vector3 pos = FUtilities.MouseRayToPlanePos;
		// Height is kept; only x and z follow the mouse.
		transform.position = new Vector3(pos.x, transform.position.y, pos.z) - diff;
		if(myLink != null)
		{
			myLink.position = transform.position;
		}
    }

    #endregion

    /// <summary>
    /// Checks active link state, updates image state
    /// </summary>
    private void Update ()
	{
		// Dividing by the screen height and multiplying by the orthographic size keeps the line's
		// on-screen thickness independent of zoom.
		lines.LineWidth = lineWidth * GLobalUI.GlobalUIScale * GLobalUI.SizeLineWidth * CCamera.current.orthographicSize / Screen.height;
		if (myLink != null)
		{
			if (TourSettings.activeCam == null || TourSettings.activeCam == myLink.cam1 || TourSettings.activeCam == myLink.cam2)
			{
				lines.points[0] = myLink.cam1.position - myLink.position;
				lines.points[1] = Vector3.zero;
				lines.points[2] = myLink.cam2.position - myLink.position;
				lines.Recalc();
				lines.transform.localScale = new Vector3(1/transform.localScale.x, 1 / transform.localScale.y, 1 / transform.localScale.z);
				if (!myImg.enabled)
				{
					myImg.enabled = true;
					lines.gameObject.SetActive(true);
				}
				// Releasing the left button over no raycast hit clears the selection.
				if (selectedLink == this && InputVCR.handler.GetMouseButtonUp(0))
				{
					List<RaycastResult> ll = FUtilities.RaycastMouse();
					if (ll == null || ll.Count == 0)
						selectedLink = null;
				}
			}else if(myImg.enabled)
			{
                myImg.enabled = false;
				lines.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Activates deleting button
	/// </summary>
	public void OnSelect()
	{
        deleteButton.SetActive(true);
    }

	/// <summary>
	/// Disables deleting button
	/// </summary>
	public void OnDeselect()
	{
		deleteButton.SetActive(false);
	}

	/// <summary>
	/// Button delegate, selects this link
	/// </summary>
	public void SelectThis()
	{
		selectedLink = this;
    }

	/// <summary>
	/// Deletes link
	/// </summary>
	public void DeleteThis()
	{
        // The link is removed only inside the delegate passed after the null argument; the other
        // answer leaves it in place.
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("warning"),
			LanguageManager.GetTranslateWord("remove link")+"?",
			LanguageManager.GetTranslateWord("217_yes"),
			LanguageManager.GetTranslateWord("218_no"), null, delegate{ TourSettings.handler.RemoveLink(this); }, true, true);
    }
}
