/*
 * Same as the collider shift, but stores the parsed float in FurnitureControl.shiftCounter.
 */
using UnityEngine;

public class ExtSetShift2DCountur : MonoBehaviour
{
	void SetValue(string _val)
	{
		float shift = 0;
		if (float.TryParse(_val, out shift))
		{
			FurnitureControl fc = gameObject.GetComponent<FurnitureControl>();
			if (fc != null)
			{
				fc.shiftCounter = shift;
			}
		}
	}
}
