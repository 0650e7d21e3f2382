/*
 * Drives the wall-type panel for a single plan wall: picking a catalog wall lot, splitting the
 * wall and starting a bend. SetObject closes the module unless it gets a plan wall outside 3D
 * while no multiselected groups exist. It also loads the wall lots once into a list shared by
 * every instance and refreshes the caption and bend button. ShowWallLots builds one button for the
 * plain wall plus one per lot, and SetupLot applies the chosen lot to every selected wall before
 * closing the list through OnCloseTypes.
 */
using System.Collections.Generic;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using static UFWallsPlan;

public class WallTypesUIModule : ObjUIModule
{
    public GameObject typePrefab;
    public GameObject typesObject;
    public TextMeshProUGUI buttonText;
    public Button infoButton;
    public CanvasGroup canvGroup;
    public CanvasGroup widthCG;
    public CanvasGroup myCg;
    public Button bendButton;
    public WallBendController bendController;
    UFWallsPlan myWall;

    private List<GameObject> typeButtons;
    /// <summary>
    /// Static, so the catalog search for wall lots runs once for all instances of the module.
    /// </summary>
    private static List<Lot> wallTypeLots;

    private const int previewSize = 40;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        if (!(_pobj is UFWallsPlan) || URGui.in3D || MultiselectManager.hasMultiSelectedGroups)
        {
            CloseModule();
            return;
        }
        base.SetObject(_pobj, _myParent, enable);
        myCg.interactable = !URGui.in3D;
        myWall = pobj as UFWallsPlan;
        // The empty list is assigned before the search finishes, so another SetObject during the
        // search does not start a second one, and ShowLots shows nothing until the callback
        // replaces it. A search that returns no lots is not repeated.
        if (wallTypeLots == null)
        {
            wallTypeLots = new List<Lot>();
            StartCoroutine(UGlobalParameters.CurrentUser.CatalogObject.FindLotsByGroup(CatalogType.Walls.ToString(),
            (SearchLotsResult sres) =>
            {
                wallTypeLots = sres.lots;
            }));
        }
        SetupStartLot();

        if (UGlobalParameters.isUgol)
        {
            bendButton.gameObject.SetActive(false);
            bendButton.gameObject.SetActive(false);
        }
        else
        {
            // A wall that is already curved goes straight to the bend controller, and the bend
            // button stays disabled until OnWallReset turns it back on.
            if (myWall.curve)
            {
                bendController.SetupWall(myWall);
                bendButton.interactable = false;
            }
            else
            {
                bendButton.interactable = true;
            }
        }
    }
    public override void CloseModule()
    {
        base.CloseModule();
        bendController.StopBendWall();
    }
    private void OnDisable()
    {
        bendController.StopBendWall();
    }
    public void ShowSetupedLot()
    {
    }
    /// <summary>
    /// Falls back to the translated "72_simplewall" text when there is no wall or no lot, and the
    /// info button is usable only when a lot exists.
    /// </summary>
    void SetupStartLot()
    {
        if (myWall != null && myWall.lot != null)
        {
            buttonText.text = myWall.lot.caption;
            infoButton.interactable = true;
        }
        else
        {
            buttonText.text = LanguageManager.GetTranslateWord("72_simplewall");
            infoButton.interactable = false;
        }
    }
    void UpdateWallType()
    {
        SetupStartLot();
    }
    /// <summary>
    /// Old buttons are destroyed first so repeated listings do not pile up.
    /// </summary>
    public void ShowWallLots()
    {
        if (typeButtons != null)
            for (int i = 0; i < typeButtons.Count; i++)
                Destroy(typeButtons[i]);
        ShowLots();
    }
    void OnWallReset()
    {
        bendController.StopBendWall();
        bendButton.interactable = true;
        SetupStartLot();
    }

    /// <summary>
    /// The panel and mouse watching stay off while the split coroutine runs and come back only in
    /// its completion callback.
    /// </summary>
    public void OnSplit()
    {
        canvGroup.interactable = false;
        MouseControl.watchMouse = false;
        CommonHelper.RunCoroutine(myWall.OnSplitWall(), () =>
        {
            canvGroup.interactable = true;
            MouseControl.watchMouse = true;
        });
    }
    /// <summary>
    /// The plain-wall button is added first so it heads the list, and null lots are skipped. The
    /// canvas group stays non-interactable until OnCloseTypes.
    /// </summary>
    private void ShowLots()
    {
        if (wallTypeLots == null || wallTypeLots.Count < 1 || typePrefab == null)
        {
            return;
        }
        typesObject.SetActive(true);
        canvGroup.interactable = false;
        typeButtons = new List<GameObject>();
        AddTypeButton(null);
        for (int i = 0; i < wallTypeLots.Count; i++)
        {
            if (wallTypeLots[i] != null)
            {
                AddTypeButton(wallTypeLots[i]);
            }
        }
    }
    /// <summary>
    /// Each clone goes next to the prefab with worldPositionStays false. The plain-wall button gets
    /// an empty lot id, which SetupLot reads as no lot.
    /// </summary>
    private void AddTypeButton(Lot _l = null)
    {
        GameObject go = Instantiate(typePrefab);
        go.SetActive(true);
        go.transform.SetParent(typePrefab.transform.parent, false);
        go.SendMessage("SetTextWithName", new KeyValuePair<string, string>("Text", _l != null ? _l.caption : LanguageManager.GetTranslateWord("72_simplewall")), SendMessageOptions.DontRequireReceiver);
        go.SendMessage("SetTextWithName", new KeyValuePair<string, string>("lotId", _l != null ? _l.id : string.Empty), SendMessageOptions.DontRequireReceiver);

        if (_l != null)
        {
            if (!_l.HasPreviewImage(previewSize))
            {
                // The callback checks go because the button may already be destroyed by
                // OnCloseTypes or ShowWallLots before the 40-pixel preview finishes loading.
                CommonHelper.RunCoroutine(_l.LoadPreviewImage(previewSize), () =>
                {
                    if (go != null)
                    {
                        if (_l.HasPreviewImage(previewSize))
                        {
                            go.SendMessage("SetTextureWithName", new KeyValuePair<string, Texture>("Image", _l.GetPreviewImage(previewSize)),
                            SendMessageOptions.DontRequireReceiver);
                        }
                    }
                });
            }
            else
            {
                go.SendMessage("SetTextureWithName", new KeyValuePair<string, Texture>("Image", _l.GetPreviewImage(previewSize)),
                SendMessageOptions.DontRequireReceiver);
            }
        }
        typeButtons.Add(go);
    }
    public void OnCloseTypes()
    {
        if (typeButtons != null)
        {
            for (int i = 0; i < typeButtons.Count; i++)
            {
                Destroy(typeButtons[i]);
            }
        }
        canvGroup.interactable = true;
        myParent.BroadcastMessage("UpdateStrings", SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>
    /// An empty text or an id the catalog does not know both resolve to the plain wall, meaning a
    /// null lot.
    /// </summary>
    public void SetupLot(Text _t)
    {
        Lot _l = null;
        if (!string.IsNullOrEmpty(_t.text))
            _l = CatalogObjectStatic.FindLotById(_t.text);
        if (_l != null)
        {
            buttonText.text = _l.caption;
        }
        else
        {
            buttonText.text = LanguageManager.GetTranslateWord("72_simplewall");
        }
        infoButton.interactable = _l != null;

        // The lot goes to every selected object under one undo entry, and objects that are not
        // plan walls are skipped.
        MultiselectManager.ApplyToSelectedPOPObjects(
            (POPObject go) =>
            {
                UFWallsPlan w = go as UFWallsPlan;
                if (w == null)
                {
                    return;
                }
                w.OnSetWallLot(_l);
            }, LanguageManager.GetTranslateWord("undo.actions"));


        // Width controls are enabled only for railings, read from this module's wall after the lot
        // has been applied.
        widthCG.interactable = myWall.isRailing;
        typesObject.SetActive(false);
        myParent.BroadcastMessage("UpdateWallPreview", SendMessageOptions.DontRequireReceiver);
        OnCloseTypes();
    }

    /// <summary>
    /// The wall is told to stop its draw-option control before the bend controller takes it over.
    /// The bend button stays disabled until OnWallReset.
    /// </summary>
    public void OnBend()
    {
        myWall.SendMessage("StopDrawOptionControl", SendMessageOptions.DontRequireReceiver);

        bendController.SetupWall(myWall);
        bendButton.interactable = false;
    }
}
