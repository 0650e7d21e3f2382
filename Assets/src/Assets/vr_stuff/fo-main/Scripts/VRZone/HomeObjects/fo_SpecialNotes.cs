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
			// Bit i of the mask checks noteKeys[i], so mask 3 checks both notes.
			values[i]   = (mask & (1 << i)) != 0;
			captions[i] = new GUIContent(LanguageManager.GetTranslateWord(noteKeys[i]));
		}
	}

	/// <summary>
	/// Rebuilds the mask from values only, so bits beyond the notes are dropped. A mask of 5 comes
	/// back as 1.
	/// </summary>
	public int GetMask(){
		mask = 0;
		for (int i=0; i < values.Length; i++){
			if (values[i]) mask |= 1 << i;
		}
		return mask;
	}

	// shows the end piece of each checked note and hides the others: the part named as the note (dum_noteleft, dum_noteright),
	// as fo_LightSetup shows its lights' parts (dum_lighttop, dum_lightbot)
	public void AppliNotes(GameObject forGO){
		if (forGO == null) return;
		for (int i=0; i < noteKeys.Length; i++){
			// "ev.note.left" becomes "note.left", then "noteleft", then "dum_noteleft". A model
			// without that part is skipped.
			GameObject part = CUtility.GetObjectByName(forGO, "dum_" + noteKeys[i].Substring(3).Replace(".", ""));
			if (part == null) continue;
			foreach (MeshRenderer mr in part.GetComponentsInChildren<MeshRenderer>()) mr.enabled = values[i];
		}
	}
}
