/*
 * Writes a value into the UI Text and TextMeshProUGUI components on this same GameObject,
 * replacing it with "ft" when useStringValue is set and the metric system is feet. It also
 * searches upward for an InputField and destroys that field's caret child object, which it finds
 * by name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NumTypeChanger : MonoBehaviour {
	
	public bool useStringValue = false;

	public void SetNumericText(string _val){
		// Both conditions must hold; otherwise the value passed in is kept unchanged.
		if (useStringValue && MetricSystemManager.MetricSystem == MetricType.Foot){
			_val = "ft";
		}
		
		// Inactive children are included in the search, but only the component on this exact
		// object is written; child components are skipped.
		Text[] txs = gameObject.GetComponentsInChildren<Text>(true);
		for (int i=0; i < txs.Length; i++){
			if (txs[i].gameObject == gameObject){
				txs[i].text = _val;
				break;
			}
		}

		InputField iput = gameObject.GetComponent<InputField>();
		Transform ptrans = gameObject.transform.parent;
		// Walks from this object up the parent chain until an InputField is found or the root has
		// been passed.
		while(iput == null && ptrans != null){
			iput = ptrans.GetComponent<InputField>();
			ptrans = ptrans.parent;
		}
		
		if (iput != null){
			GameObject carretPlaceHolder = CUtility.GetObjectByName(iput.gameObject, iput.gameObject.name + " Input Caret");
			if (carretPlaceHolder != null){
				Destroy (carretPlaceHolder);
			}
		}

		TextMeshProUGUI[] tmptms = gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);
		for (int i=0; i < tmptms.Length; i++){
			if (tmptms[i].gameObject == gameObject){
				tmptms[i].text = _val;
				break;
			}
		}
	}
}
