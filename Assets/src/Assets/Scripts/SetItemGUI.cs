/*
 * Shows one set item entry. SetupItem stores the item and its ChangeMatContainer, then fills the
 * preview with the container's lot image at POPGui's large size and tints it with the lot's
 * colour. A click locks the material panel and opens itemList for this entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetItemGUI : MonoBehaviour {
	public MaterialGUI matGUI;
	public ChangeMatContainer cmc;
	
	public SetItem myItem;
	public Image prev;
	public Text caption;
	public CanvasGroup cg;
	
	public GameObject lotChooser;
	public GameObject lotElementPrefab;
	
	public SetItemList itemList;

	public void SetupItem( SetItem _s, ChangeMatContainer _cmc ) {
		myItem = _s;
		cmc = _cmc;

		if( cmc.setupedLot != null ) {
			if( cmc.setupedLot.GetPreviewImage(POPGui.handler.lotBigSize) == null ) {
				// When the preview is not loaded yet, it is loaded asynchronously and set in the
				// completion callback. The callback rechecks both the container and the image,
				// because the load may yield nothing.
				CommonHelper.RunCoroutine( cmc.setupedLot.LoadPreviewImage (POPGui.handler.lotBigSize ),
					()=>{
						if( cmc != null && cmc.setupedLot.GetPreviewImage(POPGui.handler.lotBigSize) != null ) {
							prev.SetTextureToImage( cmc.setupedLot.GetPreviewImage(POPGui.handler.lotBigSize) as Texture2D );
						}
					} );
			} else {
				prev.SetTextureToImage( cmc.setupedLot.GetPreviewImage(POPGui.handler.lotBigSize) as Texture2D );
			}
			// The three-argument Color constructor gives alpha 1, so the lot's alpha is dropped.
			prev.color = new Color( cmc.setupedLot.color.r, cmc.setupedLot.color.g, cmc.setupedLot.color.b );
		}
		// With no lot, the caption is cmc.cap followed by a trailing space.
		caption.text = string.Format( "{0} {1}", cmc.cap,
			cmc.setupedLot == null ? string.Empty : cmc.setupedLot.caption );
	}

	public void OnLotClck() {
		matGUI.cg.interactable = false;
		itemList.SetMyItemList( this );
	}

}
