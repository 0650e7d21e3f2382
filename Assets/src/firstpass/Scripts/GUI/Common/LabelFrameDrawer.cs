/*
 * Draws an on-screen frame around a selected 3D text label and lets the user resize and rotate it
 * by dragging handles. SetLabel binds a LabelControl, and UpdatePositions then runs every
 * LateUpdate: it projects the label's world-space corners to the screen and places the outline,
 * two side size handles and a rotation handle above the top edge. Drags start coroutines that
 * change the label's width, position or rotation while the left mouse button is held. Each drag is
 * bracketed by InitURState and CheckAddUR on the label.
 */
using UnityEngine;
using System.Collections;

public class LabelFrameDrawer : MonoBehaviour
{
	public UILines line;
	public UILines rotLine;
	public RectTransform size_1;
	public RectTransform size_2;
	public RectTransform rotation;
	
	private LabelControl lc;
	
	private Transform textTransform;
	
	private Vector3 lcBounds;
	private Vector3 temp;

	public void SetLabel(LabelControl _l)
	{
		lc = _l;
		// A zero width means it was never measured, so it is counted before the text width is
		// applied.
		if(lc.width.Approximately(0f))
		{
			lc.CountWidth(true);
		}
		lc.UpdateTextWidth();
		textTransform = lc.input.transform;
		gameObject.SetActive(true);
		// Positions the frame at once, so it is correct before the first LateUpdate.
		UpdatePositions();
    }

	public void HideFrame(LabelControl _l)
	{
        // Only the label currently framed can hide the frame; a request for another label is
        // ignored.
        if(_l == lc)
		{
			gameObject.SetActive(false);
			lc = null;
		}
    }

    /// <summary>
    /// Runs after Update, so the frame follows label changes made earlier in the same frame.
    /// </summary>
    protected void LateUpdate()
    {
		UpdatePositions();
    }

    private void UpdatePositions()
    {
        if(lc == null)
		{
			return;
        }

		transform.position = lc.text.bounds.center;
		Vector3 size = lc.textBoundsSize;
		// A negative measured size falls back to a fixed 84×23 box.
		if(size.x < 0)
        {
			size = new Vector3(84,23);
        }
		lcBounds = size * textTransform.lossyScale.x;
		// Width comes from the label's own width value, not from the scaled text bounds; only the
		// height uses the bounds.
		lcBounds.x = lc.width;

		// The corners are center ± right·width/2 ± up·height/2, visited top-left, top-right,
		// bottom-right, bottom-left, and converted into this object's local space for the outline.
		temp = CCamera.current.WorldToScreenPoint(textTransform.position - textTransform.right * lcBounds.x * 0.5f + textTransform.up * lcBounds.y * 0.5f);
		line.points[0] = transform.InverseTransformPoint(new Vector2(temp.x, temp.y));

		temp = CCamera.current.WorldToScreenPoint(textTransform.position + textTransform.right * lcBounds.x * 0.5f + textTransform.up * lcBounds.y * 0.5f);
		line.points[1] = transform.InverseTransformPoint(new Vector2(temp.x, temp.y));

		temp = CCamera.current.WorldToScreenPoint(textTransform.position + textTransform.right * lcBounds.x * 0.5f - textTransform.up * lcBounds.y * 0.5f);
		line.points[2] = transform.InverseTransformPoint(new Vector2(temp.x, temp.y));

		temp = CCamera.current.WorldToScreenPoint(textTransform.position - textTransform.right * lcBounds.x * 0.5f - textTransform.up * lcBounds.y * 0.5f);
		line.points[3] = transform.InverseTransformPoint(new Vector2(temp.x, temp.y));

		line.Recalc();

		size_1.position = CCamera.current.WorldToScreenPoint(textTransform.position - textTransform.right * lcBounds.x * 0.5f);
		size_2.position = CCamera.current.WorldToScreenPoint(textTransform.position + textTransform.right * lcBounds.x * 0.5f);

		Transform tr1 = size_1.transform;
		Transform tr2 = size_2.transform;

		// The text's yaw in the world becomes the handles' roll on the screen, so they turn with
		// the label.
		tr1.eulerAngles = tr2.eulerAngles = new Vector3(0, 0, -textTransform.eulerAngles.y);

		// Screen-space direction of the text's up axis; the rotation handle sits 29 units along
		// it, scaled by the handle's lossyScale, beyond the top-edge midpoint, and rotLine joins
		// the two.
		Vector3 normalVecUp = (CCamera.current.WorldToScreenPoint(textTransform.position + textTransform.up) - CCamera.current.WorldToScreenPoint(textTransform.position)).normalized;

		Vector3 tPos = CCamera.current.WorldToScreenPoint(textTransform.position + textTransform.up * lcBounds.y * 0.5f);

		rotation.position = tPos + normalVecUp * 29 * rotation.lossyScale.y;
		rotLine.points[0] = rotation.InverseTransformPoint(new Vector2(tPos.x, tPos.y));

		tPos += normalVecUp * 29 * rotation.lossyScale.y;
		rotLine.points[1] = rotation.InverseTransformPoint(new Vector2(tPos.x, tPos.y));
		
		rotLine.Recalc();
	}

	public void OnStartResize(RectTransform _tr)
	{
		StartCoroutine(ResizeIE(_tr));
	}

	IEnumerator ResizeIE(RectTransform _tr)
	{
		lc.InitURState();
		Vector3 spos = FUtilities.MouseRayToPlanePos;
		Vector3 textSPos = textTransform.position;
		float sWidth = lc.width;
		// The left handle flips the sign, so the same mouse motion changes width in opposite
		// directions for the two handles.
		float sign = _tr == size_1 ? -1 : 1;
		while(InputVCR.handler.GetMouseButton(0))
		{
			yield return null;
			temp = Vector3.Project(FUtilities.MouseRayToPlanePos - spos, textTransform.right);
			float addWidth = temp.magnitude * Mathf.Sign(Vector3.Cross(textTransform.up, temp).y) * sign;
			// Steps that would leave the width under 0.1 are skipped, and the previous values
			// stay.
			if (sWidth + addWidth < 0.1f)
				continue;

			// Moving the center by half the projected drag keeps the opposite edge fixed: a drag
			// of 2 units on the right adds 2 to the width and shifts the center by 1.
			lc.lPosition = textSPos + temp * 0.5f;
			lc.width = sWidth + addWidth;
			lc.UpdateTextWidth();
		}
		lc.CheckAddUR();
	}

	public void OnStartRotate()
	{
		StartCoroutine(RotateIE());
        
    }

    IEnumerator RotateIE()
	{
		lc.InitURState();
		// Rotation is summed into this unclamped value, so ClampVector's result does not feed back
		// into later frames.
		Vector3 euler = lc.transform.eulerAngles;

		Vector3 prevPos = FUtilities.MouseRayToPlanePos;
		// Directions are flattened to the horizontal plane, so only rotation about the vertical
		// axis comes from the mouse.
		Vector3 prevDir = prevPos - lc.transform.position;
		prevDir.y = 0;
		while (InputVCR.handler.GetMouseButton(0))
		{
			yield return null;
			prevDir = prevPos - lc.transform.position;
			prevDir.y = 0;

			Vector3 currDir = FUtilities.MouseRayToPlanePos - lc.transform.position;
			currDir.y = 0;

			euler += Quaternion.FromToRotation(prevDir, currDir).eulerAngles;
			lc.transform.eulerAngles = FUtilities.ClampVector(euler, 5);
			prevPos = FUtilities.MouseRayToPlanePos;
			PlanObjectGUI.handler.labelUIModule.UpdateUI();
		}
		lc.CheckAddUR();
    }

}
