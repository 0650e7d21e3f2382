/*
 * Once about five seconds pass with no left or right click, spins the object around target. It
 * turns about the world up axis at speed degrees per second and turns off any MouseOrbit on the
 * object while it spins.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

//Rotate object around target while the mouse is idle
public class Autorotate : MonoBehaviour
{
	public Transform target;
	public float speed = 5;

	private float lastClickedTime = 5;

	private IEnumerator StartAR()
	{
		var mo = GetComponent<MouseOrbit>();

		while (enabled)
		{
			lastClickedTime -= Time.deltaTime;

			yield return null;

			if (lastClickedTime >= 0)
			{
				continue;
			}

			if (mo != null)
			{
				mo.enabled = false;
			}

			// The inner loop ends when Update resets the timer to 5 on a click, and then the
			// MouseOrbit is turned back on.
			while (enabled && lastClickedTime <= 0)
			{
				transform.RotateAround(target.position, Vector3.up, speed * Time.deltaTime);
				yield return null;
			}

			if (mo != null)
			{
				mo.enabled = true;
			}
		}
	}

	void OnEnable()
	{
		StartCoroutine(StartAR());
	}

	void Update()
	{

		if (InputVCR.handler.GetMouseButtonDown(0) || InputVCR.handler.GetMouseButtonDown(1))
		{
			lastClickedTime = 5;
			return;
		}

	}
}
