using UnityEngine;

/// <summary>
/// Растягивать на всю высоту (для карнизов над окнами - "левое небо")
/// </summary>
public class ResizeToAllHeight : MonoBehaviour {
	System.Collections.IEnumerator Start() {

		// Waits three frames before reading the owning object; the Y scale then becomes its floor
		// height.
		yield return null;
		yield return null;
		yield return null;

		POPObject popObj = CUtility.GetPOPObject(gameObject);

		if (popObj != null) {
			transform.localScale = new Vector3(transform.localScale.x, popObj.myFloor.Height, transform.localScale.z);
		}
	}
}
