using UnityEngine;



public class fo_SpecialNotes{
	public GUIContent[] captions;
	public bool[]       values;
	public int          mask;
	public string       val = "-1";
	static readonly string[] noteKeys = { "ev.note.left", "ev.note.right" };
	public fo_SpecialNotes(int _mask){
		mask = _mask;
		values   = new bool[noteKeys.Length];
		captions = new GUIContent[noteKeys.Length];
		for (int i=0; i < noteKeys.Length; i++){
			values[i]   = (mask & (1 << i)) != 0;
			captions[i] = new GUIContent(LanguageManager.GetTranslateWord(noteKeys[i]));
		}
	}

	public int GetMask(){
		mask = 0;
		for (int i=0; i < values.Length; i++){
			if (values[i]) mask |= 1 << i;
		}
		return mask;
	}

	// hands the mask of the checked notes (bit i for note i: left, right end piece) to the furniture's scripts
	public void AppliNotes(GameObject forGO){
		if (forGO == null) return;
		forGO.BroadcastMessage("SetSpecialNotes", GetMask(), SendMessageOptions.DontRequireReceiver);
	}
}
