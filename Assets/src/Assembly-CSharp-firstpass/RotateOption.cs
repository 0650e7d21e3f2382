/*
 * Rotates its object about the vertical axis, keeps a text copy of the Y angle, and owns a
 * rotation handle cloned from a shared prefab. UpdateSizes refreshes that text. It is reached
 * through SendMessage, both from ChangeRotation and from the handle while dragging. OnDone parses
 * the text back into the Y angle. Rotate adds deltas onto the rotation captured by ResetOption, so
 * ResetOption has to run first, and Start does this.
 */
using UnityEngine;

public class RotateOption : OptionBase
{
	private string currentRot = "";

	private float currRot;

	private Quaternion prevRot;

	private float rotation;

	private Quaternion baseRotation;

	private GameObject optionObject;

    private Vector3 tSize;

	private Vector3 forward = Vector3.zero;

	private Vector3 right = Vector3.zero;

    private void Start()
    {
        ResetOption();
    }

	private void SetStartData(Transform _target)
	{
		prevRot = _target.rotation;
		currentRot = _target.eulerAngles.y.ToString();
		currRot = _target.eulerAngles.y;
	}

	private void UpdateSizes()
	{
		currentRot = FUtilities.ClampVector(base.transform.eulerAngles, 5f).y.ToString();
		currRot = base.transform.eulerAngles.y;
	}

	private void ChangeRotation(Vector3 _rot)
	{
		base.transform.eulerAngles = _rot;
		// RequireReceiver makes Unity log an error if no component on this object has an
		// UpdateSizes method.
		base.gameObject.SendMessage("UpdateSizes", SendMessageOptions.RequireReceiver);
	}

	public override void OnDone(GameObject target)
	{
		if (FUtilities.FloatTryParse(currentRot, out currRot))
		{
			base.transform.eulerAngles = FUtilities.ClampVector(new Vector3(base.transform.eulerAngles.x, currRot, base.transform.eulerAngles.z), 5f);
		}
	}

	public override void OnDone(AfterEditCallBackDelegate _del)
	{
	}

	/// <summary>
	/// The rotation is absolute, not incremental: the transform returns to baseRotation and then
	/// turns by the whole accumulated angle in radians. A total within 0.2 rad of 0, π, π/2 or the
	/// fourth constant, as measured with C# %, turns by exactly that angle. For example, a total of
	/// 1.5 gives |1.5 − π/2| ≈ 0.07, so the object turns exactly 90°.
	/// </summary>
	private void Rotate(float delta, Transform targetTr)
	{
		rotation += delta;
		targetTr.localRotation = baseRotation;
		if (Mathf.Abs(rotation % (Mathf.PI * 2f)) <= 0.2f)
		{
			targetTr.Rotate(Vector3.up, 0f);
		}
		else if (Mathf.Abs((rotation - Mathf.PI) % (Mathf.PI * 2f)) <= 0.2f)
		{
			targetTr.Rotate(Vector3.up, Mathf.PI * Mathf.Rad2Deg);
		}
		else if (Mathf.Abs((rotation - Mathf.PI / 2f) % (Mathf.PI * 2f)) <= 0.2f)
		{
			targetTr.Rotate(Vector3.up, Mathf.PI / 2f * Mathf.Rad2Deg);
		}
		else if (Mathf.Abs((rotation - 4.712389f) % (Mathf.PI * 2f)) <= 0.2f)
		{
			targetTr.Rotate(Vector3.up, 4.712389f * Mathf.Rad2Deg);
		}
		else
		{
			targetTr.Rotate(Vector3.up, rotation * Mathf.Rad2Deg);
		}
	}

	private void ResetOption()
	{
		ResetOption(base.transform);
	}

	private void ResetOption(Transform targetTr)
	{
		baseRotation = targetTr.localRotation;
		rotation = 0f;
	}

	private void DrawOptionControl()
	{
		// Later calls reuse the handle and broadcast Init, so its group and visibility state is
		// worked out again for the current selection.
		if (optionObject != null)
		{
			optionObject.SetActive(value: true);
            optionObject.BroadcastMessage("Init", SendMessageOptions.RequireReceiver);
            return;
        }
        tSize = ResizeOption.GetRealSize(base.transform);
        optionObject = Object.Instantiate(UGlobalParameters.handler.rotateOptionCPrefab, UGlobalParameters.handler.rotateOptionCPrefab.transform.parent);
        optionObject.SetActive(value: true);
        // pobj and myParent must be set before Init, because Init reads both. parentSize is
        // assigned afterwards, and the controller recalculates it in every LateUpdate anyway.
        RotateOptionController component = optionObject.GetComponent<RotateOptionController>();
        component.posType = ControlPositionType.UpForward;
        component.myParent = base.transform;
        component.pobj = CUtility.GetPOPObject(base.gameObject);
        component.Init();
        component.parentSize = tSize;
    }

    private void OnDestroy()
    {
        if (null != optionObject)
        {
            Object.Destroy(optionObject);
        }
    }

    private void StopDrawOptionControl()
    {
        if (null != optionObject)
        {
            optionObject.SetActive(value: false);
        }
    }

    public void HideRotationControl()
    {
        optionObject.SetActive(value: false);
    }

    public void ShowRotationControl()
    {
        optionObject.SetActive(value: true);
    }
}
