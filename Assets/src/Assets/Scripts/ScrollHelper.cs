/*
 * Turns the continuous value changes of a ScrollRect into one start event and one end event. The
 * first change starts a coroutine that fires OnStartScroll, and each further change resets a 0.05
 * s countdown. OnEndScroll fires once no change has arrived for that long. Changes are ignored
 * while GLobalUI.enableGlobalUI is false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScrollHelper : MonoBehaviour {

	public ProjectsViewer.NoParamsEvent OnStartScroll;
	public ProjectsViewer.NoParamsEvent OnEndScroll;

	public ScrollRect scroll;
	private bool scrolling;

	private float time;

	void Awake() {
		if( scroll != null ) {
			scroll.onValueChanged.AddListener( OnBeginScroll );
		}
	}

	private void OnBeginScroll( Vector2 _v ) {
		if( !GLobalUI.enableGlobalUI ) { return; }
		time = 0.05f;
		if( !scrolling ) {
			CommonHelper.RunCoroutine( Scrolling() );
		}
	}

	IEnumerator Scrolling() {
		scrolling = true;
		if( OnStartScroll != null ) {
			OnStartScroll.Invoke();
		}
		// The loop exits only when time is negative, so the end event comes at least 0.05 s after
		// the last change.
		while( time >= 0 ) {
			time -= Time.deltaTime;
			yield return null;
		}

		if( OnEndScroll != null ) {
			OnEndScroll.Invoke();
		}
		scrolling = false;
	}

}
