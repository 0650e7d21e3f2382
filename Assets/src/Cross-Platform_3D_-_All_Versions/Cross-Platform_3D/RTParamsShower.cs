/*
 * Every frame, copies the RectTransform's world position, local position, anchored position, size
 * delta and rect into public fields, where they can be read in the Inspector.
 */
using UnityEngine;

public class RTParamsShower : MonoBehaviour
{
	public Vector3 pos;

	public Vector3 localPos;

	public Vector2 anchPos;

	public Vector2 sizeDelta;

	public Rect rect;

	private RectTransform rt;

	private void Start()
	{
		rt = base.transform as RectTransform;
	}

	private void Update()
	{
		pos = rt.position;
		localPos = rt.localPosition;
		anchPos = rt.anchoredPosition;
		sizeDelta = rt.sizeDelta;
		rect = rt.rect;
	}
}
