/*
 * Holds a list of selectable numeric values with matching captions and the index of the chosen
 * one. The box-size subclass stores its input scaled by 0.001, builds captions from the unscaled
 * numbers, and sends the chosen value to a GameObject by message name.
 */
using UnityEngine;



public class fo_Base{
	public GUIContent[] captions;
	public float[]      values;
	public int          idxOfCurrVal = 2;
	public float        CurrentValue{
		get{
			// Returns 0 instead of throwing when values is unset or the index is past the end.
			if (values == null) return 0;
			if (idxOfCurrVal >= values.Length) return 0;
			return values[idxOfCurrVal];
		}
	} 
}


public class fo_BoxSize : fo_Base{
	private string methodName = string.Empty;
	public fo_BoxSize(int idx, float[] vals, string mName){
		methodName = mName;
		// Null or empty input falls back to two defaults; for example, 15 becomes the value 0.015
		// with the caption "15", and the index is clamped into range.
		if (vals == null || vals.Length == 0) vals = new float[] {15f, 45f};
		captions   = new GUIContent[vals.Length];
		values     = new float[vals.Length];
		for (int i=0; i < vals.Length; i++){
			values[i]   = vals[i] * 0.001f; 
			captions[i] = new GUIContent(vals[i].ToString("f0"));
		}
		idxOfCurrVal = Mathf.Clamp(idx, 0, vals.Length - 1);
	}

	public void ApplyValue(GameObject forGO, bool rebuild){
		if (!string.IsNullOrEmpty(methodName)) {
			forGO.SendMessage (methodName, values [idxOfCurrVal]);
		}
	}
}
