/*
 * Moves the background in a circle of radius 5 around its anchor, one turn per 2π/speed seconds.
 */
using UnityEngine;

public class LogoAnimator : MonoBehaviour
{
	public RectTransform bg;
	public float speed = 2f;

	private Vector2 pos;

	private void Update()
	{
		pos.x = 5f * Mathf.Sin(Time.time * speed);
		pos.y = 5f * Mathf.Cos(Time.time * speed);
		bg.anchoredPosition = pos;
	}
}
