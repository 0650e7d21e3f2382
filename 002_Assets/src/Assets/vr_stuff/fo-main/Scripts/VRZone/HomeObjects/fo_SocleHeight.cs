using UnityEngine;



public class fo_SocleHeight{
	public GUIContent[] captions;
	public int          idxOfHeight = 0;
	public float[]      values;
	public float[]      shifts;
	public fo_SocleHeight(int idx, float[] vals){
		if (vals == null || vals.Length == 0) vals = new float[] {0f, 100f, 150f};
		shifts = vals;
		values = new float[vals.Length];
		captions = new GUIContent[vals.Length];
		for (int i=0; i < vals.Length; i++){
			values[i]   = vals[i] * 0.001f;
			captions[i] = new GUIContent(vals[i].ToString("f0"));
		}
		idxOfHeight = Mathf.Clamp(idx, 0, vals.Length - 1);
	}

	// hands the chosen socle height (in metres) to the furniture's scripts, as fo_BoxSize does with its sizes
	public void ApplyHeight(GameObject forGO, bool rebuild){
		if (forGO == null || values == null || idxOfHeight >= values.Length) return;
		forGO.BroadcastMessage("SetSocleHeight", values[idxOfHeight], SendMessageOptions.DontRequireReceiver);
		if (rebuild) forGO.SendMessage("InitRootSize", forGO.GetComponent<FurnitureBuilder>(), SendMessageOptions.DontRequireReceiver);
	}
}
