using UnityEngine;



public class fo_SocleHeight{
	public GUIContent[] captions;
	public int          idxOfHeight = 0;
	public float[]      values;
	public float[]      shifts;
	public fo_SocleHeight(int idx, float[] vals){
		// Null or empty input falls back to default heights in millimetres.
		if (vals == null || vals.Length == 0) vals = new float[] {0f, 100f, 150f};
		shifts = vals;
		values = new float[vals.Length];
		captions = new GUIContent[vals.Length];
		for (int i=0; i < vals.Length; i++){
			// Millimetres to metres, so 150 becomes 0.15.
			values[i]   = vals[i] * 0.001f;
			captions[i] = new GUIContent(vals[i].ToString("f0"));
		}
		idxOfHeight = Mathf.Clamp(idx, 0, vals.Length - 1);
	}

	GameObject model;	// the model built last, and the socle height its parts stand on now
	float applied;

	// the model's parts stand on the chosen socle (in metres): they go up by its height, the model's root stays on the floor
	public void ApplyHeight(GameObject forGO, bool rebuild){
		if (forGO == null || values == null || idxOfHeight >= values.Length) return;
		// A different model starts again from zero, because its parts have not been raised yet.
		if (forGO != model) { model = forGO; applied = 0f; }
		// Parts move by the difference from the height already applied, so repeated calls do not
		// stack. For example, 0.1 applied and 0.15 chosen moves the parts up by 0.05.
		foreach (Transform part in forGO.transform) part.localPosition += Vector3.up * (values[idxOfHeight] - applied);
		applied = values[idxOfHeight];
		if (rebuild) forGO.SendMessage("InitRootSize", forGO.GetComponent<FurnitureBuilder>(), SendMessageOptions.DontRequireReceiver);
	}
}
