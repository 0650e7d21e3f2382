/*
 * Draws a sill gizmo: a blue line width units long along the local right axis, with short magenta
 * ticks toward the back.
 */
using UnityEngine;

public class ExtSillContainer : MonoBehaviour
{
	public float width = 0.5f;

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(transform.position - transform.right * 0.5f * width, transform.position + transform.right * 0.5f * width);
		// Four ticks per unit on each side of the centre; for example, width 0.5 gives count 2 and
		// dw 0.25, so the five ticks run from -0.25 to 0.25, ending at the line's ends.
		int count = (int)(Mathf.Abs(width) * 4f);
		float dw = width / count;
		Gizmos.color = Color.magenta;
		for (int i = -count; i <= count; i++)
		{
			Gizmos.DrawLine(
				transform.position + i * 0.5f * dw * transform.right,
				transform.position + i * 0.5f * dw * transform.right - transform.forward * 0.2f
			);
		}
	}
}
