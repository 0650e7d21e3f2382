/*
 * Binds one toggle and caption to a MaterialGUI, reporting toggle changes with the caption text as
 * key.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialNoteObject : MonoBehaviour
{
	public Toggle tg;

	public Text caption;

	MaterialGUI matGUI;

	public void SetMyObj(string _caption, bool _val, MaterialGUI _mg)
	{
		matGUI = _mg;
		tg.isOn = _val;
		caption.text = _caption;
	}

	public void OnToggleChange(bool _v)
	{
		matGUI.OnChangeSpecialNote(caption.text, _v);
	}
}
