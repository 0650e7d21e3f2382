/*
 * Fills the panel header for the selected object. SetObject binds the object, or closes the module
 * for rooms and wall plans outside 3D, and UpdateObjectCaption picks the text by runtime type. A
 * polygonal chain also gets a length readout through a BindingData from its lineLength to the
 * LineLength setter; that binding is disposed at the start of every update. A group shows an
 * editable name field instead of the caption, and SetGroupName writes edits back to the group.
 */
#define FAST_MODE
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ObjCaptionUIModule: ObjUIModule {

	public TextMeshProUGUI caption;
	public TextMeshProUGUI groupCaption;
	public TextMeshProUGUI lineLenght;
	public GameObject lineLengthBlok;
	public InputField groupName;
	BindingData<float, float> lengthBinding = null;

	public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true) {
        // Outside 3D, rooms and wall plans get no caption; the method returns before
        // base.SetObject runs.
        if (_pobj is Room || _pobj is UFWallsPlan) {
            if(!URGui.in3D) {
                CloseModule();
                return;
            }   
        }
        base.SetObject(_pobj, _myParent, enable);
        UpdateObjectCaption();
    }

    void UpdateObjectCaption() {

		// Disposes the previous chain's binding first so that it does not survive a rebind to
		// another object.
		if(lengthBinding != null)
		{
			lengthBinding.Dispose();
			lengthBinding = null;
		}

		lineLengthBlok.SetActive (false);

		// Checks run in order and the first match returns; multiselected groups come first, so
		// they win over any object type.
		if (MultiselectManager.hasMultiSelectedGroups)
		{
			EnableCaption (true);
			groupName.gameObject.SetActive(false);
			caption.text = LanguageManager.GetTranslateWord ("selected several groups");
			return;
		}

        if (pobj is DimensionLine)
        {
            EnableCaption(true);
            groupName.gameObject.SetActive(false);
            caption.text = LanguageManager.GetTranslateWord("measure");

            return;
        }

        if (pobj is DrawedTable)
        {
            EnableCaption(true);
            groupName.gameObject.SetActive(false);
            // TableSelected and any unlisted state fall to the default "table" caption.
            switch ((pobj as DrawedTable).State)
            {
                default:
                    caption.text = LanguageManager.GetTranslateWord("table");
                    break;
                case DrawedTable.TableState.CellSelected:
                    caption.text = LanguageManager.GetTranslateWord("cell");
                    break;
                case DrawedTable.TableState.ColumnSelected:
                    caption.text = LanguageManager.GetTranslateWord("column");
                    break;
                case DrawedTable.TableState.RowSelected:
                    caption.text = LanguageManager.GetTranslateWord("row");
                    break;
            }

            return;
        }

        if(pobj is NoteObject) {

            EnableCaption(true);
            groupName.gameObject.SetActive(false);
            caption.text = LanguageManager.GetTranslateWord("callout");

            return;
        }


		if (pobj is PolygonalChain) {
            EnableCaption(true);
            groupName.gameObject.SetActive(false);

			lineLengthBlok.SetActive (true);
			// With Forward, the chain's lineLength feeds this module's LineLength setter.
			lengthBinding = new BindingData<float, float>(pobj as PolygonalChain, "lineLength",
			this, "LineLength", BindingData<float, float>.Direction.Forward);

			caption.text = LanguageManager.GetTranslateWord("polygonal chain");

            return;
        }

        
        if(pobj is Figure2D) {

            EnableCaption(true);
            groupName.gameObject.SetActive(false);
            caption.text = LanguageManager.GetTranslateWord((pobj as Figure2D).CaptionKey);

            return;
        }

        if (pobj is LabelControl)
        {
            EnableCaption(true);
            groupName.gameObject.SetActive(false);
            caption.text = LanguageManager.GetTranslateWord("47_text");

            return;
        }

        // Other objects use their own caption, prefixed with the id in administrator mode, e.g.
        // "[42] Sofa".
        caption.text = pobj.Caption;
		if(HiddenControlPanel.AdministaratorModeEnabled)
			caption.text = string.Format("[{0}] {1}", pobj.id.ToString(), pobj.Caption);

        if (pobj is GroupControl) {
            EnableCaption(false);
			groupCaption.gameObject.SetActive (false);
			groupName.gameObject.SetActive(true);
			groupName.SetText(pobj.Caption);
            return;
        }

        // Rooms and wall plans replace the caption. An unlinkable wall plan shows drywall;
        // otherwise the text is a type key built from the clicked object's layer name, or the lot
        // caption with its id for a wall plan whose lot has a caption.
        if (pobj is Room || pobj is UFWallsPlan) {

            if (pobj is UFWallsPlan && (pobj as UFWallsPlan).unlinkable)
            {
                caption.text = LanguageManager.GetTranslateWord("drywall");
            }
            else if (MaterialSetterGUI.ClickedGO != null)
            {
                caption.text = LanguageManager.GetTranslateWord(string.Format("obj.type.{0}",
                        LayerMask.LayerToName(MaterialSetterGUI.ClickedGO.gameObject.layer)));
                if (pobj is UFWallsPlan && pobj.lot != null && !string.IsNullOrEmpty(pobj.lot.caption))
                {
                    caption.text = pobj.lot.caption + " [ID" + pobj.lot.id + "]";
                }
            }
            else
            {
                caption.text = LanguageManager.GetTranslateWord("setting_caption_group_WallPresets");
            }
                
        }

        EnableCaption(true);
        groupName.gameObject.SetActive(false);
    }

	/// <summary>
	/// Write-only target of the binding; it appends the unit ending from MetricSystemManager, using
	/// the "#0.###" pattern.
	/// </summary>
	public float LineLength
	{
		set
		{
			lineLenght.text = string.Format("{0}{1}",
                FUtilities.FloatToString(value, "", true, "#0.###")
                , MetricSystemManager.NumEnding);
		}
	}

	/// <summary>
	/// Keeps caption and groupCaption mutually exclusive.
	/// </summary>
	public void EnableCaption(bool _enable) {
        caption.gameObject.SetActive(_enable);
        groupCaption.gameObject.SetActive(!_enable);
    }

    
    public override void CloseModule () {
		base.CloseModule ();
		groupName.gameObject.SetActive(false);
		EnableCaption (true);
	}

	/// <summary>
	/// Ignored for non-groups; InitURState and CheckAddUR bracket the rename.
	/// </summary>
	public void SetGroupName(string _s)
	{
		if (pobj is GroupControl) {
			GroupControl pGO = pobj as GroupControl;
			pGO.InitURState ();
			pGO.Name = _s;
			pGO.CheckAddUR ();
		}
	}
}
