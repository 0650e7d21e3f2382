/*
 * Holds a list of shift values with whole-number captions and a chosen index clamped into range,
 * falling back to four defaults when no values are given.
 */
using UnityEngine;



public class fo_ShiftPaz{
	public GUIContent[] captions;
	public bool              showList = false;
	public int               idxOfShift = 2;
	public float[]           values;
	public fo_ShiftPaz(int idx, float[] vals){
		if (vals == null || vals.Length == 0) vals = new float[] {0, 54f, 100f, 150f};
		values = vals;
		idxOfShift = Mathf.Clamp(idx, 0, vals.Length - 1);
		captions = new GUIContent[vals.Length];
		for (int i=0; i < vals.Length; i++){
			captions[i] = new GUIContent(vals[i].ToString("f0"));
		}
	}
}
