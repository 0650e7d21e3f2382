/*
 * A popup that lists the lots of one SetItemGUI's item. CreateLotList fetches the lots by id,
 * clones lotElementPrefab once per lot under the prefab's parent, and maps each clone to its Lot.
 * Element events pass the clone back: applying loads the lot's source texture and hands it to the
 * item's material GUI, and hovering starts a delayed tooltip that Update keeps next to the mouse.
 * Disabling the popup unlocks the material panel, restores the global UI flag if the build was cut
 * short, and destroys the clones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SetItemList : MonoBehaviour {
	public GameObject lotElementPrefab;
	private SetItemGUI myItem;

	private Dictionary<GameObject, Lot> lotObjs;
	public GameObject tooltipObj;
	private Lot currHoveredLot;
	private static GameObject myTooltip;
	private bool creatingLotList;

	public void SetMyItemList( SetItemGUI _i ) {
		myItem = _i;
		myItem.matGUI.cg.interactable = false;
		gameObject.SetActive( true );
		// The coroutine runs on this object, so deactivating it stops the build midway. That is
		// why OnDisable resets creatingLotList and the global UI flag.
		StartCoroutine( CreateLotList() );
	}

	public void CloseThis() {
		gameObject.SetActive( false );
	}

	IEnumerator CreateLotList() {
		// Global UI stays off during the whole build, which waits for each lot's preview in turn.
		GLobalUI.enableGlobalUI = false;
		creatingLotList = true;
		List<Lot> lots = new List<Lot>();
		lotObjs = new Dictionary<GameObject, Lot>();

		yield return StartCoroutine( CatalogObjectStatic.GetLotsByIds( myItem.myItem.lotids, ( SearchLotsResult sres ) => {
			lots = sres.lots;
		} ) );
		// An empty or missing result closes the popup at once, and OnDisable then does the usual
		// cleanup.
		if( lots == null || lots.Count == 0 ) {
			gameObject.SetActive( false );
			GLobalUI.enableGlobalUI = true;
			yield break;
		}

		for( int i = 0; i < lots.Count; ++i ) {
			GameObject g = GameObject.Instantiate( lotElementPrefab );
			// The clone is named after the lot id, but all lookups use the GameObject reference,
			// not the name.
			g.name = lots[ i ].id;
			g.SetActive( true );
			g.transform.SetParent( lotElementPrefab.transform.parent, false );
			yield return StartCoroutine( lots[ i ].LoadPreviewImage( 100 ) );
			if( lots[ i ].GetPreviewImage( 100 ) != null ) {
				g.BroadcastMessage( "SetTexture", lots[ i ].GetPreviewImage( 100 ) );
			}
			// The tint drops the lot's alpha; the three-argument Color has alpha 1.
			g.BroadcastMessage( "SetTextureColor", new Color( lots[ i ].color.r, lots[ i ].color.g, lots[ i ].color.b ) );

			lotObjs.Add( g, lots[ i ] );
		}
		creatingLotList = false;
		GLobalUI.enableGlobalUI = true;
	}

	public void OnDisable() {
		myItem.matGUI.cg.interactable = true;
		if( creatingLotList ) {
			creatingLotList = false;
			GLobalUI.enableGlobalUI = true;
		}
		if( lotObjs != null ) {
			foreach( GameObject g in lotObjs.Keys ) {
				GameObject.Destroy( g );
			}
		}
		// A fresh, empty map means events arriving after the popup closes find no key.
		lotObjs = new Dictionary<GameObject, Lot>();
	}

	public void OnLotApply( GameObject _g ) {
		// A clone that is not in the map only closes the popup.
		if( !lotObjs.ContainsKey( _g ) ) {
			gameObject.SetActive( false );
			return;
		}

		Lot l = lotObjs[ _g ];
		MaterialGUI mgui = myItem.matGUI;
		ChangeMatContainer cmc = myItem.cmc;
		// The entry stays locked until the texture loads. The result goes to the container
		// captured here, with its mod cleared first.
		myItem.cg.interactable = false;
		CommonHelper.RunCoroutine( l.LoadSourceTex( false ),
			()=>{
				myItem.cg.interactable = true;
				cmc.mod = null;
				mgui.msg.currentSurfs = cmc;
				mgui.msg.ApplyMatToGO( l, cmc );
				mgui.msg.lastClickedLot = l;
				mgui.UpdateMats();
				gameObject.SetActive( false );
			} );
	}

	public void OnLotPointerEnter( GameObject _g ) {
		if( lotObjs.ContainsKey( _g ) ) {
			currHoveredLot = lotObjs[ _g ];
			// The coroutine is started by name so that HideBigTooltip can stop it by that name.
			StartCoroutine( "ShowBigTooltip" );
		}
	}

	public void OnLotPointerExit( GameObject _g ) {
		HideBigTooltip();
		if( lotObjs.ContainsKey( _g ) ) {
			// Only the 200-size preview that the tooltip may have loaded is unloaded; the 100-size
			// list preview stays.
			lotObjs[ _g ].UnloadPreviewImage( 200 );
		}
	}

	IEnumerator ShowBigTooltip() {
		// The lot is captured at the start, so the tooltip shows the lot that was hovered when it
		// began, even if currHoveredLot changes during the one-second wait.
		Lot l = currHoveredLot;

		yield return new WaitForSeconds( 1.0f );

		if( myTooltip != null ) {
			GameObject.Destroy( myTooltip );
		}
		myTooltip = GameObject.Instantiate( tooltipObj );
		yield return null;
		myTooltip.transform.SetParent( TooltipGUI.handler.tooltipParent.transform, false );
		string desc = l.caption;
		myTooltip.BroadcastMessage( "SetTextWithName",
			new KeyValuePair<string, string>( "Text", desc ), SendMessageOptions.DontRequireReceiver );
		bool end = false;
		if( l.previewImage != null ) {
			myTooltip.BroadcastMessage( "SetTextureWithName",
				new KeyValuePair<string, Texture>( "Image", l.previewImage ), SendMessageOptions.DontRequireReceiver );
		} else {
			// The coroutine waits on end until the load finishes. If it is stopped meanwhile, the
			// load still completes, and the callback skips the update once the tooltip has been
			// destroyed.
			CommonHelper.RunCoroutine( l.LoadPreviewImage( 200 ), () => {
				if( myTooltip != null && l.GetPreviewImage( 200 ) != null ) {
					myTooltip.BroadcastMessage( "SetTextureWithName",
						new KeyValuePair<string, Texture>( "Image", l.GetPreviewImage( 200 ) ), SendMessageOptions.DontRequireReceiver );
				}
				end = true;
			} );
			while( !end ) {
				yield return null;
			}
		}
	}

	public void HideBigTooltip() {
		StopCoroutine( "ShowBigTooltip" );
		if( myTooltip != null ) {
			GameObject.Destroy( myTooltip );
		}
	}


	void Update() {
		if( myTooltip == null ) { return; }
		RectTransform rt = myTooltip.transform as RectTransform;
		Vector3 pos = InputVCR.handler.mousePosition;
		// The tooltip sits 5 units left of and above the cursor. When the cursor x is less than
		// the tooltip's width, it moves right by width + 10; for example, width 200 at x 50 gives
		// 45, then 255. When the space above is less than its height, it moves down by height +
		// 10.
		pos.x -= 5;
		pos.y += 5;
		if( pos.x < rt.rect.width ) {
			pos.x += rt.rect.width + 10;
		}
		if( Screen.height - pos.y < rt.rect.height ) {
			pos.y -= rt.rect.height + 10;
		}
		myTooltip.transform.position = pos;
	}


}
