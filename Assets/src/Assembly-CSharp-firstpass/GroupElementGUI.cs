/*
 * One tile in the materials UI that shows a preview and caption for a group container, a
 * sub-furniture lot, or a single `Element`. Clicking records the container and asks `matG` to open
 * the elements balloon for this tile. Tiles set up with `SetElementSimple` show a big tooltip
 * after one second of hover. Because `myTooltip` is static, at most one tooltip exists across all
 * tiles at a time. Each tile's `Update` moves that tooltip to follow the mouse.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GroupElementGUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public Image preview;
    public TextMeshProUGUI caption;
    public MaterialSetterGUI.GroupElementContainer elContainer;
    static MaterialSetterGUI.GroupElementContainer currClickedGroup; //кнопка, на которую кликнули последний раз
    public MaterialsUIModule matG;
    public GameObject baloon;
    public CanvasGroup cg;
    public string searchType = string.Empty;
    public string dumName = string.Empty;
    static GameObject myTooltip;
    public GameObject tooltipObj;
    public Element el;
    public bool isSubFurniture;


    public void SetElement(MaterialSetterGUI.GroupElementContainer _cont, MaterialsUIModule _matG) {
        matG = _matG;
        elContainer = _cont;
        if (elContainer.curr != null) { //грузим его в любом случае
            CommonHelper.RunCoroutine(elContainer.curr.LoadPreview(), () => {
                if (elContainer.curr.previewImage != null) {
                    preview.SetTextureToImage(elContainer.curr.previewImage as Texture2D, false);
                }
            });
        }
        if (_cont.curr != null) {
            // Example: caption "Floor", name "Oak", article "A1" gives "Floor Oak\n(A1)"; with no
            // article it gives "Floor Oak".
            caption.text = string.Format("{0} {1}{2}",
                _cont.caption, _cont.curr.name, (!string.IsNullOrEmpty(elContainer.curr.article) ? string.Format("\n({0})", elContainer.curr.article) : ""));
        }
        else {
            caption.text = _cont.caption;
        }
    }

    /// <summary>
    /// Sub-furniture variant: marks the tile and keeps the search type and dummy name, and uses the
    /// lot's 100-sized preview.
    /// </summary>
    public void SetElement(string _searchType, string _dumName, Lot _lot, MaterialsUIModule _matG) {
        matG = _matG;
        isSubFurniture = true;
        searchType = _searchType;
        dumName = _dumName;
        if (_lot != null) {
            CommonHelper.RunCoroutine(_lot.LoadPreviewImage(100), () => {
                if (_lot.GetPreviewImage(100) != null) {
                    preview.SetTextureToImage(_lot.GetPreviewImage(100) as Texture2D, false);
                }
            });
            caption.text = _lot.caption;
        }
    }

    public void OnElementClick() {
        // Stored in a static field, so the last clicked container is shared by all tiles.
        currClickedGroup = elContainer;
        matG.OpenElementsBaloon(this);
    }

    public void SetElementSimple(Element _el, MaterialsUIModule _matg) {
        el = _el;
        matG = _matg;

        CommonHelper.RunCoroutine(el.LoadPreview(),
            () => {
                if (el != null) {
                    preview.SetTextureToImage(el.previewImage as Texture2D, false);
                }
            });
    }

    public void OnPointerEnter(PointerEventData _p) {
        if (el != null) {
            // Started by name, so `HideBigTooltip` can stop it by the same name.
            StartCoroutine("ShowBigTooltip");
        }
    }

    public void OnPointerExit(PointerEventData _p) {
        HideBigTooltip();
    }

    IEnumerator ShowBigTooltip() {
        // Leaving within this second stops the coroutine before any tooltip is created.
        yield return new WaitForSeconds(1);
        // Replaces a tooltip left by any tile, since the field is shared.
        if (myTooltip != null) {
            Destroy(myTooltip);
        }
        myTooltip = Instantiate(tooltipObj);
        // One frame passes before parenting under the tooltip parent.
        yield return null;
        myTooltip.transform.SetParent(TooltipGUI.handler.tooltipParent.transform, false);

        string tTip = el.name;

        myTooltip.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("Text", tTip), SendMessageOptions.DontRequireReceiver);
        bool _end = false;
        if (el.previewImage != null) {
            myTooltip.BroadcastMessage("SetTextureWithName", new KeyValuePair<string, Texture>("Image", el.previewImage), SendMessageOptions.DontRequireReceiver);
        }
        else {
            CommonHelper.RunCoroutine(el.LoadPreview(),
                () => {
                    if (myTooltip != null && el.previewImage != null) {
                        myTooltip.BroadcastMessage("SetTextureWithName", new KeyValuePair<string, Texture>("Image", el.previewImage), SendMessageOptions.DontRequireReceiver);
                    }
                    _end = true;
                });
        }

        // Holds the coroutine open until the preview-load callback sets `_end`.
        while (!_end) {
            yield return null;
        }
    }


    public void HideBigTooltip() {
        // Cancels a pending show and destroys the shared tooltip, even one created by another
        // tile.
        StopCoroutine("ShowBigTooltip");
        if (myTooltip != null) {
            Destroy(myTooltip);
        }
    }

    /// <summary>
    /// Places the tooltip 5 px left of and above the cursor, and flips it near the edges. Example:
    /// mouse x 100 and width 300 give `mp.x` 95, below 300, so 405. Screen height 1080, mouse y
    /// 1000 and tooltip height 200 give `mp.y` 1005; 75 is below 200, so 795.
    /// </summary>
    void Update() {
        if (myTooltip == null) return;
        RectTransform rT = myTooltip.transform as RectTransform;
        var mp = InputVCR.handler.mousePosition;
        mp.x -= 5;
        mp.y += 5;
        if (mp.x < rT.rect.width)
            mp.x += rT.rect.width + 10;
        if (Screen.height - mp.y < rT.rect.height)
            mp.y -= rT.rect.height + 10;
        myTooltip.transform.position = mp;
    }
}
