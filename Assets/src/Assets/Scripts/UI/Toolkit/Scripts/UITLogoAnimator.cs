/*
 * Shows an animated logo overlay at a given point in mainDoc and hides it again. Start builds the
 * logo from one of two templates chosen by WWWHelper.IsPelmerel, and AnimateLogo picks the
 * matching animation by the same flag. ShowLogo adds and animates the logo only when it is not
 * active but repositions it on every call. HideLogo stops all coroutines, detaches the logo and
 * clears isActive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UITLogoAnimator : MonoBehaviour
{
	public UIDocument mainDoc;
	private VisualElement logo;
	private VisualElement back;
	private VisualElement front;

	/// <summary>
	/// Set inside AnimateLogo, which StartCoroutine runs up to its first yield at once, so the flag
	/// is already true when ShowLogo returns.
	/// </summary>
	public bool isActive = false;
	private void Start()
	{
		var doc = WWWHelper.IsPelmerel ? UXMLElements.DefaultElements.animLogoPelmerel : UXMLElements.DefaultElements.animLogo;
		logo = doc.Instantiate().Q<VisualElement>("RootPanel");

		back = logo.Q<VisualElement>("BG");
		front = logo.Q<VisualElement>("logo-parent");
	}

	public void ShowLogo(Vector2 pos = default)
	{
		if(!isActive)
		{
			mainDoc.rootVisualElement.Add(logo);
			logo.SetVisible(true);
			StartCoroutine(AnimateLogo());
		}

		// Placement waits a frame for resolved sizes. The point has its origin at the bottom left
		// and is centred: with screen height 1080, scale 1, pos.y 100 and logo height 50, top is
		// 1080 - 100 - 25 = 955.
		CommonHelper.WaitForFrame(() =>
		{
			logo.style.left = pos.x - logo.resolvedStyle.width / 2;
			logo.style.top = Screen.height / GLobalUI.GlobalUIScale - pos.y - logo.resolvedStyle.height / 2;
		});
	}

	public void HideLogo()
	{
		// Stops every coroutine on this component, including the animation loops, which never end
		// by themselves.
		StopAllCoroutines();
		if(mainDoc.rootVisualElement.Contains(logo))
		{
			mainDoc.rootVisualElement.Remove(logo);
		}
		isActive = false;
	}
	private IEnumerator AnimateLogo()
	{
		isActive = true;
		if(WWWHelper.IsPelmerel)
			yield return AnimateLogoArh();
		else
			yield return AnimateLogoPop();
	}
	private IEnumerator AnimateLogoArh()
	{
		float t = 0;
		float speed = 50;

		while(true)
		{
			yield return null;
			// With t rising 50 per second, back goes 0 to 100 and back in 4 seconds; front uses
			// half of t against a limit of 50, so it also takes 4 seconds per cycle.
			back.style.height = Mathf.PingPong(t, 100);
			front.style.height = Mathf.PingPong(t * 0.5f, 50);
			t += Time.deltaTime * speed;
		}
	}
	private IEnumerator AnimateLogoPop()
	{
		float t = 0;
		float targetHeight = 56;

		front.style.height = 0;

		// Each cycle turns back from 0 to 205 degrees while front grows from 0 to 56 over 2.45
		// seconds, then turns it on to 360 while front shrinks to 0 over 0.35 seconds; halfway
		// through the first phase it is at 102.5 degrees and height 28.
		float firstStep = 2.45f;
		while(true)
		{
			while(t <= firstStep)
			{
				back.transform.rotation = Quaternion.Euler(0, 0, Mathf.Lerp(0, 205, t / firstStep));
				front.style.height = Mathf.Lerp(0, targetHeight, t / firstStep);

				t += Time.deltaTime;
				yield return null;
			}

			t = 0;
			float lastStep = 0.35f;
			while(t <= lastStep)
			{
				back.transform.rotation = Quaternion.Euler(0, 0, Mathf.Lerp(205, 360, t / lastStep));
				front.style.height = Mathf.Lerp(targetHeight, 0, t / lastStep);

				t += Time.deltaTime;
				yield return null;
			}

			// 360 degrees equals the identity rotation, so the reset brings no visible jump before
			// the next cycle.
			back.transform.rotation = Quaternion.identity;

			t = 0;
		}
	}
}
