/*
 * Drives the settings panel for a selected 2D figure or polyline. SetObject chooses which controls
 * apply to the object's type and copies its colours, line type, thickness and fill into the
 * widgets. Each UI handler then pushes its change to every object in the current multiselection
 * through MultiselectManager.ApplyToSelectedPOPObjects. A texture comes from an upload helper or
 * the catalog and arrives in StartAddFUserTexture, which applies it to the selected figures one at
 * a time in a coroutine and records one combined undo entry. closeReplacementsCallback holds the
 * close action of an open catalog panel, so that panel is shut when the object changes or the
 * module is disabled.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;



public class Figure2dUIModule : ObjUIModule
{
    public Image lineColor;
    public Image fillColor;
    public Image fillTexture;

    public Button lineColButton;
    public Button fillColButton;
    public TMP_Dropdown leftArrow;
    public TMP_Dropdown rightArrow;
    public Toggle[] lineTypes;
    public Toggle showOut;
    public Toggle showIn;
    public Toggle colorFillToggle;
    public Toggle textureFillToggle;

    public InputField lineWidthInput;

    public GameObject fillColorBlok;
    public GameObject fillTextureBlok;

    public Figure2D myFigure;
    public PolygonalChain myLine;

    public Texture2D noTexture;
    /// <summary>
    /// UploadFromCatalog stores the close action returned by ShowMaterials here. The field is
    /// cleared again either by the catalog's own close callback or by CallReplacementsClose.
    /// </summary>
    private Action closeReplacementsCallback;



    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        // Runs before the type check, so a catalog panel opened for the previous object is closed
        // even when the new object is rejected.
        CallReplacementsClose();

        // Unsupported objects close the panel and return before base.SetObject is reached.
        if (!(_pobj is Figure2D) && !(_pobj is PolygonalChain))
        {
            CloseModule ();
            return;
        }

        // Re-enabled here because UpdateFigureValues may have disabled them for a previous figure
        // whose outline or fill was hidden.
        lineColButton.interactable = true;
        fillColButton.interactable = true;
        base.SetObject(_pobj, _myParent, enable);
        // Both references are cleared so that only the branch below sets one of them.
        // OnSetThickness reads back from whichever one is non-null.
        myFigure = null;
        myLine = null;

        if (pobj is Figure2D)
        {
            // The fill section is shown only for figures; the polyline branch hides it again.
            fillColor.transform.parent.parent.gameObject.SetActive(true);
            myFigure = pobj as Figure2D;
            showOut.gameObject.SetActive(true);
            leftArrow.transform.parent.gameObject.SetActive(false);
            rightArrow.transform.parent.gameObject.SetActive(false);
            textureFillToggle.SetValue(myFigure.isTexture);
            colorFillToggle.SetValue(!myFigure.isTexture);
            UpdateFigureValues();
        }
        else
        if (pobj is PolygonalChain)
        {
            myLine = pobj as PolygonalChain;
            showOut.gameObject.SetActive(false);
            leftArrow.transform.parent.gameObject.SetActive(true);
            rightArrow.transform.parent.gameObject.SetActive(true);
            fillColor.transform.parent.parent.gameObject.SetActive(false);
            UpdateLineValues();
        }
    }

    private void UpdateFigureValues()
    {
        // Alpha is forced to 1 for the swatches because the figure uses alpha as a visibility
        // flag, which is read below. For example, a fill of (0.2, 0.5, 0.8, 0) shows an opaque
        // swatch with showIn off.
        Color oldCol = myFigure.LineColor;
        oldCol.a = 1;
        lineColor.color = oldCol;
        oldCol = myFigure.FillColor;
        oldCol.a = 1;
        fillColor.color = oldCol;

        // The LineType enum value is used directly as an index, so its integer value must be below
        // lineTypes.Length.
        lineTypes[(int)myFigure.LineType].SetValue(true);
        lineWidthInput.SetText(myFigure.LineThinckness.ToString (), true);

        // This is an exact comparison, so any alpha other than 1 (for example 0.5) shows the part
        // as hidden.
        showOut.SetValue(myFigure.LineColor.a == 1);
        showIn.SetValue(myFigure.FillColor.a == 1);

        // The colour buttons follow the visibility toggles, so a hidden outline or fill cannot be
        // recoloured.
        lineColButton.interactable = showOut.isOn;
        fillColButton.interactable = showIn.isOn;

        fillColorBlok.SetActive(!myFigure.isTexture);
        fillTextureBlok.SetActive(myFigure.isTexture);
        if (myFigure.isTexture)
        {
            // A textured figure whose lot has no source texture shows the noTexture placeholder
            // instead.
            if (myFigure.textureLot.sourceTexture != null)
            {
                FUtilities.SetTextureToImage(fillTexture, myFigure.textureLot.sourceTexture);
            }
            else
            {
                FUtilities.SetTextureToImage(fillTexture, noTexture);
            }
            FUtilities.FitImageToRect(fillTexture.transform.parent as RectTransform, fillTexture);
        }
        else
        {
            fillTexture.sprite = null;
        }

    }

    private void UpdateLineValues()
    {
        // For polylines the colour is copied with its alpha unchanged, unlike the figure path.
        lineColor.color = myLine.LineColor;
        lineTypes[(int)myLine.LineType].SetValue(true);
        lineWidthInput.SetText(myLine.LineThinckness.ToString (), true);
        leftArrow.SetValue(myLine.p1Type);
        rightArrow.SetValue(myLine.p2Type);
    }

    public override void CloseModule()
    {
        base.CloseModule();
    }

    public void ChangeLineColor()
    {
        // The chooser opens with the current swatch colour. On confirm, the swatch and every
        // selected figure or polyline take the colour; cancelling does nothing.
        POPColorChooser.CreateColorChooser(lineColor.color, delegate (Color _c)
        {
            lineColor.color = _c;
            MultiselectManager.ApplyToSelectedPOPObjects ((POPObject _p) => {
                if (_p is Figure2D)
                {
                    (_p as Figure2D).LineColor = _c;
                    (_p as Figure2D).UpdateParams();
                }
                if (_p is PolygonalChain)
                {
                    (_p as PolygonalChain).LineColor = _c;
                    (_p as PolygonalChain).UpdateParams();
                }
            }, "");
        }
        , delegate { return; });
    }

    public void OnChangeInnerColor()
    {
        POPColorChooser.CreateColorChooser(fillColor.color, delegate (Color _c)
        {
            fillColor.color = _c;
            MultiselectManager.ApplyToSelectedPOPObjects((POPObject _p) =>
            {
                // Only figures have a fill, so any other selected object is skipped.
                if ((_p as Figure2D) == null)
                {
                    return;
                }
                (_p as Figure2D).FillColor = _c;
                (_p as Figure2D).UpdateParams();
            }, "");
        }
        , delegate { return; });
    }

    public void OnSetLeftArrow(int _type)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject _p) => {
            // DontRequireReceiver lets mixed selections pass: objects with no MSSetupLeftArrowType
            // handler ignore the message.
            _p.SendMessage("MSSetupLeftArrowType", _type, SendMessageOptions.DontRequireReceiver);
        }, LanguageManager.GetTranslateWord ("set figure end type"));        
    }

    public void OnSetRightArrow(int _type)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject _p) => {
            _p.SendMessage ("MSSetupRightArrowType", _type, SendMessageOptions.DontRequireReceiver);
        }, LanguageManager.GetTranslateWord("set figure end type"));
    }

    public void OnSetLineType()
    {
        // The first toggle that is on wins, and its index is sent as the line type. Returning
        // right after the call means i never advances afterwards, so the lambda sees the matched
        // index.
        for (int i = 0; i < lineTypes.Length; i++)
        {
            if (lineTypes[i].isOn)
            {
                MultiselectManager.ApplyToSelectedPOPObjects((POPObject _p) => {
                    _p.SendMessage ("MSSetupLineType", i, SendMessageOptions.DontRequireReceiver);
                }, "");                
                return;
            }
        }
    }

    public void OnSetThickness(string _val)
    {
        float tempThk;
        // Unparseable text is ignored. Parsed values below 1 are raised to 1, so "0.4" is sent as
        // 1.
        if (float.TryParse(_val, out tempThk))
        {
            tempThk = Mathf.Max (1, tempThk);
            MultiselectManager.ApplyToSelectedPOPObjects((POPObject _p) => {
                _p.SendMessage ("MSSetupLineThickness", tempThk, SendMessageOptions.DontRequireReceiver);
            }, LanguageManager.GetTranslateWord ("MSSetupLineThickness"));
            // The field is rewritten from the edited object, so it shows the thickness the object
            // actually kept rather than the typed text.
            if (myFigure != null)
                lineWidthInput.SetText(myFigure.LineThinckness.ToString (), true);
            else
            if (myLine != null)
                lineWidthInput.SetText(myLine.LineThinckness.ToString (), true);
        }
    }

    public void OnShowInnerLine(bool _show)
    {
        // Showing or hiding the fill sets its alpha to 1 or 0 on each selected figure. The panel
        // is then refreshed so that the toggle and button states match.
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject _p) => {
            if (_p is Figure2D)
            {
                Figure2D elToChange = _p as Figure2D;
                Color col = elToChange.FillColor;
                col.a = _show ? 1 : 0;
                elToChange.FillColor = col;
                elToChange.UpdateParams();
            }
        }, "Change pop object");
        UpdateFigureValues();
    }

    public void OnShowOutLine(bool _show)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject _p) => {
            if (_p is Figure2D)
            {
                Figure2D elToChange = _p as Figure2D;
                Color col = elToChange.LineColor;
                col.a = _show ? 1 : 0;
                elToChange.LineColor = col;
                elToChange.UpdateParams();
            }
        }, "Change pop object");
        UpdateFigureValues();
    }

    public void OnChangeFillType (bool _colorFill)
    {
        // Only the toggle's "on" event acts; an "off" call returns immediately.
        if (!_colorFill)
        {
            return;
        }
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject _p) => {
            if (_p is Figure2D)
            {
                (_p as Figure2D).isTexture = false;
                (_p as Figure2D).UpdateParams();
            }
        }, "Change pop object");
        // Clears the texture preview directly instead of running a full UpdateFigureValues
        // refresh.
        fillTexture.sprite = null;
    }

    public void OnSetTexture(bool _set)
    {
        // As with the colour fill, only the "on" event switches the selected figures to texture
        // mode.
        if (!_set)
        {
            return;
        }
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject _p) => {
            if (_p is Figure2D)
            {
                (_p as Figure2D).isTexture = true;
                (_p as Figure2D).UpdateParams();
            }
        }, "Change pop object");
        UpdateFigureValues();
    }

    public void ChangeTexture()
    {
        // Supplies three entry points: OnChooseTexture for an uploaded image, StartAddFUserTexture
        // for a ready lot, and UploadFromCatalog for catalog browsing.
        UGlobalParameters.handler.imageUploadHelper.ShowHelper(OnChooseTexture, "jpg, jpeg, png", true, StartAddFUserTexture, true, UploadFromCatalog);
    }

    private void UploadFromCatalog ()
    {
        // The catalog's close callback clears the stored action, so CallReplacementsClose never
        // invokes one that is already closed.
        closeReplacementsCallback = UITMain.CatalogController.ShowMaterials(StartAddFUserTexture, () => closeReplacementsCallback = null);
    }

    private void OnChooseTexture (Texture2D _t)
    {
        if (_t != null)
        {
            // An uploaded texture is first turned into a lot, then follows the same path as a
            // catalog pick.
            CommonHelper.RunCoroutine(UserLotManager.CreateLotForUserTexture(_t, _t.name, StartAddFUserTexture));
        }
    }

    private void StartAddFUserTexture(Lot _l)
    {
        // A lot whose root type is not Material is rejected with a hint. A null lot passes this
        // check and is handed on to the coroutine.
        if (_l != null && _l.rootType != CatalogType.Material)
        {
            UITHintManager.ShowHintFromTranslation("action is impossible");
            return;
        }

        StartCoroutine(SetUserTextureToFigures(_l));
    }

    private System.Collections.IEnumerator SetUserTextureToFigures(Lot _lot)
    {
        // Busy stays set for the whole coroutine. Figures are processed one after another: each
        // one's undo state is captured by InitURState before the change and collected by GetUR
        // after it.
        UGlobalParameters.Busy = true;
        List<POPObject> pobjs = MultiselectManager.GetSelectedPOPobjects();
        if (pobjs.Count > 0)
        {
            List<ICommand> urs = new List<ICommand>();
            for (int i = 0; i < pobjs.Count; i++)
            {
                if (pobjs[i] is Figure2D)
                {
                    Figure2D fig = pobjs[i] as Figure2D;
                    fig.InitURState();
                    bool setuped = false;
                    fig.isTexture = true;
                    fig.AddTextureFromLot(_lot, () => setuped = true);
                    // The loop polls once per frame until AddTextureFromLot invokes its callback;
                    // the next figure starts only after that.
                    while (!setuped)
                    {
                        yield return null;
                    }
                    urs.AddIfNotNull(fig.GetUR());
                }
            }
            // A single URList is inserted only if at least one figure produced an undo command.
            if (urs.Count > 0)
            {
                UndoRedo.InsertIntoUndoRedo(new URList("Change pop object", urs));
            }
        }
        UGlobalParameters.Busy = false;
        UpdateFigureValues();
    }

    public void ResetTextureSize()
    {
        // SetupBeginSize is applied to selected figures only, and the panel is not refreshed
        // afterwards.
        MultiselectManager.ApplyToSelectedPOPObjects((POPObject _p) => {
            if (_p is Figure2D)
            {
                (_p as Figure2D).SetupBeginSize();
            }
        }, "Change pop object");
    }
   
    private void OnDisable()
    {
        CallReplacementsClose();
    }

    private void CallReplacementsClose()
    {
        // Invoking the action can run the catalog's own close callback, which also clears the
        // field. The explicit null covers the case where it does not.
        closeReplacementsCallback?.Invoke();
        closeReplacementsCallback = null;
    }
}
