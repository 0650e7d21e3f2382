/*
 * Every frame, sizes each axis's two border rects from the widths (sizeDelta.x) of the other two
 * axis rects: x1/x2 get (y, z), y1/y2 get (x, z) and z1/z2 get (y, x).
 */
using UnityEngine;

public class ScaleBorderDrawer : MonoBehaviour
{
	public RectTransform x;

	public RectTransform y;

	public RectTransform z;

	public RectTransform x1;

	public RectTransform x2;

	public RectTransform y1;

	public RectTransform y2;

	public RectTransform z1;

	public RectTransform z2;

	private void Update()
	{
		x2.sizeDelta = (x1.sizeDelta = new Vector2(y.sizeDelta.x, z.sizeDelta.x));
		y2.sizeDelta = (y1.sizeDelta = new Vector2(x.sizeDelta.x, z.sizeDelta.x));
		z2.sizeDelta = (z1.sizeDelta = new Vector2(y.sizeDelta.x, x.sizeDelta.x));
	}
}
