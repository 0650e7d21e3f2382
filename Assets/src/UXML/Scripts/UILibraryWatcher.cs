/*
 * Keeps a label's caption in step with a library: whenever the library raises
 * OnLibraryChangeParams, its Caption is written to the label through
 * LeftCatPanel.SetButton2LetterCaption, unless either reference is null.
 */
using UnityEngine;
using UnityEngine.UIElements;
public class UILibraryWatcher
{
    private Library myLib;
    private Label myLab;
    public UILibraryWatcher(Library lib, Label lab)
    {
        myLib = lib;
        myLab = lab;
        myLib.OnLibraryChangeParams += OnLibraryChangeParams;
    }
    private void OnLibraryChangeParams()
    {
        if(myLib == null || myLab == null)
        {
            return;
        }
        LeftCatPanel.SetButton2LetterCaption( myLab, myLib.Caption);
    }
}
