/*
 * Sets three clock hands to the local time once a second. On enable, a coroutine sets the hands,
 * waits one second and starts itself again while the component stays enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnalogClockControl : MonoBehaviour
{
	public Vector3 rotateAxis;
	public GameObject secondArrow, minuteArrow, hourArrow;

	private void OnEnable()
	{
		StartCoroutine("StartTick");
	}

	private IEnumerator StartTick()
	{
		ArrowsTick();
		yield return new WaitForSeconds(1.0f);
		if (this.enabled)
			StartCoroutine("StartTick");
	}

	private void ArrowsTick()
	{
		System.DateTime date = System.DateTime.Now.ToLocalTime();
		ArrowTick(secondArrow.transform, date.Second);
		ArrowTick(minuteArrow.transform, date.Minute);
		// The hour hand uses a 60-unit dial: 3:30 gives 3*5 + 30/60*5 = 17.5 units, which is 105
		// degrees.
		ArrowTick(hourArrow.transform, (date.Hour % 12f) * 5f + date.Minute / 60f * 5f);
	}

	/// <summary>
	/// Each hand is reset and then turned about rotateAxis by 6 degrees per unit, so 60 units make
	/// a full turn.
	/// </summary>
	private void ArrowTick(Transform arrow, float val)
	{
		if (arrow != null)
		{
			arrow.localRotation = Quaternion.identity;
			arrow.Rotate(rotateAxis, 6f * val);
		}
	}
}
