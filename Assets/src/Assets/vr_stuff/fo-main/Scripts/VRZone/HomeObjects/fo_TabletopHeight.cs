using UnityEngine;



public class fo_TabletopHeight{
	public GUIContent[] captions;
	public int          idxOfHeight = 0;
	public float[]      values;
	public float[]      heights;
	public fo_TabletopHeight(int idx, float[] vals){
		// Null or empty input falls back to default tabletop heights in millimetres.
		if (vals == null || vals.Length == 0) vals = new float[] {720f, 750f, 850f, 900f};
		heights = vals;
		values = new float[vals.Length];
		captions = new GUIContent[vals.Length];
		for (int i=0; i < vals.Length; i++){
			// 720 becomes 0.72 m. The caption shows the millimetres as a whole number.
			values[i]   = vals[i] * 0.001f;
			captions[i] = new GUIContent(vals[i].ToString("f0"));
		}
		// An out-of-range index is clamped, so -1 becomes 0 and 9 becomes 3 with the four
		// defaults.
		idxOfHeight = Mathf.Clamp(idx, 0, vals.Length - 1);
	}

	// the furniture's height becomes the chosen tabletop height (in metres), as fo_BoxSize sets the box height (FurnitureScaler)
	public void ApplyHeight(GameObject forGO, bool rebuild, bool withUndo = true){
		if (forGO == null || values == null || idxOfHeight >= values.Length) return;
		forGO.SendMessage("SetRootHeight", values[idxOfHeight], SendMessageOptions.DontRequireReceiver);
		if (rebuild) forGO.SendMessage("InitRootSize", forGO.GetComponent<FurnitureBuilder>(), SendMessageOptions.DontRequireReceiver);
	}
}
