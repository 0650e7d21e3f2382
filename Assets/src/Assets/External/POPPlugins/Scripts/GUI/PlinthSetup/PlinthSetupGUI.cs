/*
 * Drives the plinth panel for one room set by InitByRoom, which every other method relies on.
 * UpdatePlinthLotInfo shows the caption and preview of the room's plinth lot. ShowPlinthsList
 * loads catalog plinths and opens the shared lot picker with close, pick and remove callbacks;
 * these reapply the room's lot and refresh the materials and the preview. The room options
 * s_plinthanalogs and s_plinthanalogsfilters hold comma-separated values: master mode edits them
 * through picker toggles, and other modes only read them as an allow list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlinthSetupGUI : MonoBehaviour
{
    public GameObject plinthGUI;
    public CanvasGroup matsCanvasGroup;
    public MaterialGUI matsGUI;
    public Image prevImg;
    public Sprite emptySprite;
    public Text caption;

    private Room roomFloor;

    /// <summary>
    /// Picker elements from the latest ShowPlinthsList call; the close callback reads this field
    /// when it fires, to save which lots were toggled.
    /// </summary>
    private List<LotElement> lastDisplayedlots;

    public void InitByRoom(Room rf)
    {
        if (rf == null)
            return;

        roomFloor = rf;
        plinthGUI.SetActive(true);
        UpdatePlinthLotInfo();
    }

    private void UpdatePlinthLotInfo()
    {
        Lot _lot = roomFloor.plinthLot;
        if (_lot == null)
        {
            prevImg.sprite = emptySprite;
            caption.text = LanguageManager.GetTranslateWord("plinth not setuped");
            return;
        }

        // The caption changes at once, but the old preview sprite stays until the coroutine below
        // finishes loading the new image.
        caption.text = _lot.caption;
        CommonHelper.RunCoroutine(_lot.LoadPreviewImage(), () =>
        {
            if (_lot.GetPreviewImage() != null)
            {
                try
                {
                    // If the preview is not a Texture2D, the cast gives null and tex.width throws;
                    // the catch turns that into a logged warning.
                    Texture2D tex = _lot.GetPreviewImage() as Texture2D;
                    Sprite curSprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f * tex.width, 0.5f * tex.height));
                    prevImg.sprite = curSprite;
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Create sprite error: " + e.Message);
                }
            }
        });
    }

    public void ShowPlinthsList()
    {
        CommonHelper.RunCoroutine(UGlobalParameters.CurrentUser.CatalogObject.FindLotsByGroup(CatalogType.Plinths.ToString(), (SearchLotsResult res) =>
        {
            if (res.lots.Count > 0)
            {
                if (!UGlobalParameters.MasterInMasterProject)
                {
                    // Outside master mode the saved analog ids act as an allow list: lots not in
                    // it are removed, and with no saved ids every plinth lot is shown.
                    List<string> garbageLotsIds = GetSelectedLots();
                    if (garbageLotsIds.Count > 0)
                    {
                        // The index advances only when nothing is removed, because RemoveAt shifts
                        // the next lot into slot i; ids [a,b,c] with allow list [b] remove a, keep
                        // b at index 0, then remove c.
                        for (int i = 0; i < res.lots.Count;)
                        {
                            if (!garbageLotsIds.Contains(res.lots[i].id))
                                res.lots.RemoveAt(i);
                            else
                                i++;
                        }
                    }
                }

                // Locked while the picker is open; the close callback unlocks it.
                matsCanvasGroup.interactable = false;
                lastDisplayedlots = new List<LotElement>();
                lastDisplayedlots.AddRange(LotsDisplayGUI.DisplayLots(res.lots, GetSelectedFilters(), UGlobalParameters.MasterInMasterProject, (string filtersSelected) =>
                {
                    matsCanvasGroup.interactable = true;
                    UpdatePlinthLotInfo();
                    if (UGlobalParameters.MasterInMasterProject)
                        SetSelectedLots(lastDisplayedlots, filtersSelected);
                }, (Lot lot) =>
                {
                    // Pick callback: close the picker and apply the lot; materials refresh now and
                    // again, together with the preview, once SetupLot reports completion.
                    LotsDisplayGUI.Close();
                    roomFloor.SetupLot(lot, () =>
                    {
                        matsGUI.UpdateMats();
                        UpdatePlinthLotInfo();
                    }, true);
                    matsGUI.UpdateMats();
                }, () =>
                   {
                       LotsDisplayGUI.Close();
                       roomFloor.SetupLot(null, () =>          //в том числе и не выбор плинса, удаление
                       {
                           matsGUI.UpdateMats();
                           UpdatePlinthLotInfo();
                       }, true);
                   }));
                ConfigurateLotElement(lastDisplayedlots);
            }
        }, null));
    }

    private void OnDisable()
    {
    }

    private List<string> GetSelectedFilters()
    {
        List<string> guids = new List<string>();
        // Splits on commas only; null or empty gives an empty list, and "a,b" gives [a, b].
        string opt = roomFloor.GetOption("s_plinthanalogsfilters");
        if (!string.IsNullOrEmpty(opt))
            guids.AddRange(opt.Split(','));
        return guids;
    }

    private List<string> GetSelectedLots()
    {
        List<string> guids = new List<string>();
        string opt = roomFloor.GetOption("s_plinthanalogs");
        if (!string.IsNullOrEmpty(opt))
            guids.AddRange(opt.Split(','));
        return guids;
    }

    private void SetSelectedLots(List<LotElement> les, string filtersSelected)
    {
        // Comma-joins the ids of toggled elements, skipping those without a toggle or id; toggled
        // x and y give "x,y", and none toggled stores an empty string, which ShowPlinthsList
        // treats as no restriction.
        string guids = string.Empty;
        for (int i = 0; i < les.Count; i++)
        {
            if (les[i].selectToggle != null && les[i].selectToggle.isOn && !string.IsNullOrEmpty(les[i].myLot.id))
            {
                if (!string.IsNullOrEmpty(guids))
                    guids += string.Format(",{0}", les[i].myLot.id);
                else guids = les[i].myLot.id;
            }
        }
        roomFloor.SetOption("s_plinthanalogs", guids);
        roomFloor.SetOption("s_plinthanalogsfilters", filtersSelected);
    }

    private void ConfigurateLotElement(List<LotElement> les)
    {
        if (UGlobalParameters.MasterInMasterProject)
        {
            List<string> guids = GetSelectedLots();
            for (int i = 0; i < les.Count; i++)
            {
                if (les[i].selectToggle == null)
                    continue;

                les[i].selectToggle.gameObject.SetActive(true);
                les[i].selectToggle.isOn = guids.Contains(les[i].myLot.id);
            }
        }
    }
}
