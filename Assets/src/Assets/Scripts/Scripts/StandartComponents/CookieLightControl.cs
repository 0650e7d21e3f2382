/*
 * Enables the Light on this object while the component is enabled and disables it when the
 * component is disabled.
 */
using UnityEngine;

public class CookieLightControl : MonoBehaviour {

	void Awake () {
		ActivateLight(true);
	}

	void OnEnable () {
		ActivateLight(true);
	}

	void OnDisable () {
		ActivateLight(false);
	}

	void ActivateLight (bool activate) {
		if (gameObject.GetComponent<Light>() != null) {
			gameObject.GetComponent<Light>().enabled = activate;
		}
	}

}
