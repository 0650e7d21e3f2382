/*
 * A single instance, registered in Awake, serves static SerachLot requests: it shows the panel,
 * clears both fields and stores the result and close callbacks. Search looks a lot up by id, or by
 * caption when the id field is empty, with the canvas group locked and UGlobalParameters.Busy
 * raised while the request runs. One hit goes straight to the callback, and several hits are
 * listed in LotsDisplayGUI so the user can pick one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SearchLotGUI : MonoBehaviour {

	public GameObject ui;

	public InputField lotId;
	public InputField lotCaption;
	
	public CanvasGroup currCG;

	private System.Action<Lot> callback;
	private System.Action closeCallback;
	private static SearchLotGUI handler;

	public static void SerachLot( System.Action<Lot> callback, System.Action closeCallback ) {
		// If no instance has run Awake yet, the request is dropped and neither callback ever runs.
		if( handler == null ) { return; }

		handler.ui.SetActive( true );
		handler.lotId.text = "";
		handler.lotCaption.text = "";
		handler.callback = callback;
		handler.closeCallback = closeCallback;
		handler.currCG.interactable = true;
	}

	void Awake() {
		handler = this;
	}

	public void Search() {
		StartCoroutine( SearchIE() );
	}

	IEnumerator SearchIE() {
		currCG.interactable = false;
		List<Lot> lots = null;
		// The id field takes precedence, so a caption is ignored whenever an id has been typed.
		if( !string.IsNullOrEmpty( lotId.text ) ) {
			UGlobalParameters.Busy = true;
			List<string> ids = new List<string>();
			ids.Add( lotId.text );
			yield return CatalogObjectStatic.GetLotsByIds( ids, ( SearchLotsResult sres ) =>{
				lots = sres.lots;
			} );
			UGlobalParameters.Busy = false;
		} else if( !string.IsNullOrEmpty( lotCaption.text ) ) {
			UGlobalParameters.Busy = true;
			yield return UGlobalParameters.CurrentUser.CatalogObject.GetLotsFromServerBy( lotCaption.text,
				 null, null, null, null, null, null, 0, 0, Vector3.zero, Vector3.zero,
				( SearchLotsResult sres ) =>{
					lots = sres.lots;
				} );
			UGlobalParameters.Busy = false;
		} else {
			UITHintManager.ShowHint( "Invalid input!" );
			currCG.interactable = true;
			yield break;
		}

		if( lots == null || lots.Count <= 0 ) {
			UITHintManager.ShowHint( "Lot's not found!" );
			currCG.interactable = true;
			yield break;
		} else if( lots.Count == 1 ) {
			if( callback != null ) {
				callback( lots[ 0 ] );
			}
			currCG.interactable = true;
			Close();
			yield break;
		} else {
			// The first callback only unlocks this panel, so closing the list without a pick
			// leaves the search usable. The second callback handles a pick.
			LotsDisplayGUI.DisplayLots( lots, null, true, ( string res ) => {
				currCG.interactable = true; }, ( Lot l ) => {
				if( callback != null ) {
					callback( l );
				}
				currCG.interactable = true;
				LotsDisplayGUI.Close();
				Close();
			} );
		}

	}

	public void Close() {
		// closeCallback also runs after a successful pick, after the result callback.
		if( closeCallback != null ) {
			closeCallback();
		}
		ui.SetActive( false );
	}

}
