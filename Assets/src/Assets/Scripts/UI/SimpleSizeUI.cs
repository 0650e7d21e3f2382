/*
 * Edits one SimpleSizeDrawer through a panel. SetupSize binds the drawer and shows the panel, the
 * input handlers write length, rotation, color and mirroring back to it, and CloseThis hides the
 * panel and unbinds it. Every handler other than SetupSize expects a bound drawer.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleSizeUI : MonoBehaviour {

    public InputField length;
    public InputField rotation;

    public Image colorImage;

    public SimpleSizeDrawer mySize;

	public void SetupSize(SimpleSizeDrawer _s)
    {
        if (_s == null) return;
        gameObject.SetActive(true);
        mySize = _s;
        UpdateStrings();
    }

    public void CloseThis()
    {
        gameObject.SetActive(false);
        mySize = null;
    }

    public void UpdateStrings()
    {
        colorImage.color = mySize.myColor;
        length.SetText(FUtilities.FloatToString(mySize.length, "", true, "#0.###"));
        rotation.SetText(mySize.myRotation.ToString("f0"));
    }

    public void SetLength(string _l)
    {
        float val = 0;
        if(FUtilities.TryStringToFloat(ref _l, out val, true))
        {
            // Lengths must lie in (0, 1000]; values such as 0 or 1500 are ignored.
            if (val <= 0 || val > 1000) return;

            // The length change is bracketed by InitURState before it and CheckAddUR after it.
            mySize.InitURState();
            mySize.length = val;
            mySize.CheckAddUR();
        }
    }

    public void SetRotation(string _val)
    {
        float val = 0;
        if(FUtilities.FloatTryParse(ref _val, out val))
        {
            mySize.myRotation = val;
        }
    }

    public void ChooseColor()
    {
        mySize.InitURState();
        // The color is applied on each pick, while CheckAddUR runs only in the second callback.
        POPColorChooser.CreateColorChooser(colorImage.color, (Color _c) => {
            colorImage.color = _c;
            mySize.myColor = colorImage.color;
        }, () => mySize.CheckAddUR(), true);
    }

    public void CloneThis()
    {
        // The copy gets a fresh id and takes the serialized state of the original, and it is
        // recorded for undo before the drag starts.
        SimpleSizeDrawer newSize = ProjectsManager.CurrentFlat.currentFloor.AddSSize(POPObject.AllocateId);
        newSize.UpdateFromFS(mySize.SerializeToFS());
        UndoRedo.InsertIntoUndoRedo(new URAddPOPObj(newSize, true));
        newSize.DragClonedSize();
    }

    public void DestroyThis()
    {
        mySize.DestroyThisMan();
    }

    public void MirrorThis()
    {
        mySize.mirrored = !mySize.mirrored;
        mySize.UpdateTMPos();
    }
}
