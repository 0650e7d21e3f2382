/*
 * Represents one named group row in the paint list UI. It keeps per-language captions and a
 * numeric id, serializes both to a Hashtable, moves itself among its sibling rows while keeping
 * paintList.paintGroups in the same order, and opens a translation editor for its caption.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PaintGroup : MonoBehaviour {

	public CanvasGroup cg;
	public Text caption;
	public PaintsListUI paintList;
	public int id;
	private Hashtable captioni18n;
	/// <summary>
	/// Shared counter for group ids. The getter increments before returning, so the first id issued
	/// is 1, and the setter only ever raises the counter, so a later getter call returns a number
	/// above every id loaded so far.
	/// </summary>
	private static int _gId = 0;
	public static int GroupId {
		get {
			return ++_gId;
		}
		set {
			_gId = Mathf.Max (_gId, value);
		}
	}

	public void Init(string _caption) {
		// Takes a fresh id from the counter and stores the caption under the current language.
		id = GroupId;
		if (captioni18n == null) {
			captioni18n = new Hashtable ();
		}
		CUtility.TrySetValue (captioni18n, UGlobalParameters.lang, _caption);
		caption.text = _caption;
	}

	public void Init(Hashtable item) {
		// A loaded id raises the counter so that groups created afterwards get larger ids. A
		// missing caption table becomes an empty one, and the shown caption then falls back to
		// "Group".
		id = (int)CUtility.TryGetFloat (item, "id", 1);
		GroupId = id;
		captioni18n = CUtility.TryGetValue (item, "captioni18n", null) as Hashtable;
		if (captioni18n == null) {
			captioni18n = new Hashtable ();
		}
		caption.text = CUtility.TryGetValue (captioni18n, UGlobalParameters.lang, "Group").ToString();
	}

	public Hashtable Serialize() {
		Hashtable retHash = new Hashtable ();
		if (captioni18n == null) {
			captioni18n = new Hashtable ();
		}
		retHash.Add ("captioni18n", captioni18n);

		retHash.Add ("id", id);
		return retHash;
	}

	public void OnDelete() {
		paintList.RemoveGroup (this);
	}

	public void OnMoveUp() {
		Move (-1);
	}

	public void OnMoveDown() {
		Move (1);
	}

	private void Move(int step) {
		// Group rows start at minSiblingIndexForGroup in the parent. For example, with 2 leading
		// rows and 3 groups, the valid indices are 2 to 4 and any move outside that range is
		// ignored. The list entry is reinserted at the sibling index minus that offset.
		int count = paintList.paintGroups.Count + paintList.minSiblingIndexForGroup;
		int newSiblingIndex = transform.GetSiblingIndex () + step;
		if (newSiblingIndex >= paintList.minSiblingIndexForGroup && newSiblingIndex < count) {
			transform.SetSiblingIndex (newSiblingIndex);
			paintList.paintGroups.Remove (this);
			paintList.paintGroups.Insert (newSiblingIndex - paintList.minSiblingIndexForGroup, this);
		}
	}

	public void OnTranslateClick() {
		cg.interactable = false;
		// The row stays non-interactive until the translation callback runs. The returned table
		// then replaces the captions, and the caption text is refreshed for the current language;
		// the old text is kept if that language is missing.
		TranslateSetupUI.Init (captioni18n, delegate(Hashtable data) {
			cg.interactable = true; captioni18n = data; if (captioni18n != null) caption.text = CUtility.TryGetValue (captioni18n, UGlobalParameters.lang, caption.text).ToString();});
	}
}
