/*
 * Shows short-lived text hints and one mouse-following tooltip inside a UI Toolkit document. Awake
 * stores the instance in the static handler and adds the tooltip label under "HintsParent", so
 * every static method depends on Awake having run. Hints are inserted at the top of that parent
 * and removed after three seconds. The tooltip is moved by a coroutine each frame until
 * HideTooltip clears the shared static flag or the source element is no longer enabled in the
 * hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UITHintManager : MonoBehaviour
{
	/// <summary>
	/// Instance the static methods work through; it is set in Awake, so before that it is null.
	/// </summary>
	public static UITHintManager handler;
	public UXMLElements elements;

	public UIDocument myDoc;

	private VisualElement hintsParent;
	private Label tooltip;

	/// <summary>
	/// Shared by the ShowTooltipIE loop, SmothEnable and HideTooltip; setting it to false ends the
	/// running tooltip loop on its next frame.
	/// </summary>
	private static bool showingTooltip = false;
	private void Awake()
	{
		handler = this;
		hintsParent = myDoc.rootVisualElement.Q<VisualElement>("HintsParent");
		// A single tooltip label is built once here and reused by every ShowTooltip call.
		tooltip = elements.textTooltip.Instantiate().Q<Label>();
		hintsParent.Add(tooltip);
	}

	public static void ShowHintFromTranslation(string _key)
	{
		ShowHint(LanguageManager.GetTranslateWord(_key));
	}

	public static void ShowHint(string _text)
	{
		// Each hint is a new instance, and inserting at index 0 puts the newest hint first.
		var hint = handler.elements.textHint.Instantiate().Q<VisualElement>("RootElement");
		hint.Q<Label>().text = _text;
		handler.hintsParent.Insert(0, hint);
		// The closure holds this particular hint, so several hints shown close together are each
		// removed three seconds after their own call.
		CommonHelper.WaitForSeconds(3, () => { handler.hintsParent.Remove(hint); });
	}

	public static void ShowTooltip(string _key,VisualElement _currentElement,System.Func<string,string> captionFormater=null)
	{
        // A second call while a loop is running starts another loop that moves the same label and
        // reads the same flag.
        CommonHelper.RunCoroutine(handler.ShowTooltipIE(_key,_currentElement,captionFormater), null);
    }
    private IEnumerator ShowTooltipIE(string _key,VisualElement _element, System.Func<string, string> captionFormater = null)
    {
        showingTooltip = true;

        tooltip.BringToFront();
        // The formatter, when given, receives the already translated text.
        tooltip.text = captionFormater!=null? captionFormater(LanguageManager.GetTranslateWord(_key)): LanguageManager.GetTranslateWord(_key);
        tooltip.SetVisible(true);

        // Parks the label off the top edge for the first frame, while its size for the new text is
        // not yet resolved.
        tooltip.style.top = -100;

		// Waiting one frame lets resolvedStyle width and height match the new text before the edge
		// checks below use them.
		yield return null;

        Vector2 fPosition = Input.mousePosition;

        while(showingTooltip)
        {
            // The loop ends when the source element is disabled or leaves the hierarchy.
            if(!_element.enabledInHierarchy)
            {
                showingTooltip = false;
                break;
            }
            // Positions are worked out in screen pixels. With scale 1, screen width 1920, tooltip
            // width 200 and mouse x 1800, x becomes 1810, which is more than 1720, so x drops by
            // 205 to 1605 and the tooltip sits left of the cursor.
            fPosition.x = Input.mousePosition.x + 10 * GLobalUI.GlobalUIScale;
            if (fPosition.x > Screen.width - tooltip.resolvedStyle.width*GLobalUI.GlobalUIScale)
            {
                fPosition.x -= (tooltip.resolvedStyle.width+5) * GLobalUI.GlobalUIScale;
            }
            
            // Input.mousePosition counts y from the bottom while style.top counts from the top, so
            // y is flipped. A tooltip that would run past the bottom is lifted by its own height.
            fPosition.y = Screen.height - Input.mousePosition.y +5*GLobalUI.GlobalUIScale;

            if (fPosition.y > Screen.height - tooltip.resolvedStyle.height*GLobalUI.GlobalUIScale)
            {
                fPosition.y -= tooltip.resolvedStyle.height*GLobalUI.GlobalUIScale;
            }

            // Dividing by GlobalUIScale turns screen pixels back into UI units for the style.
            tooltip.style.left = fPosition.x / GLobalUI.GlobalUIScale;
            tooltip.style.top = fPosition.y / GLobalUI.GlobalUIScale;
            yield return null;
        }
        tooltip.SetVisible(false);
    }

    /// <summary>
    /// Fades opacity in over 0.1 seconds and stops early once the tooltip is hidden; at 0.05
    /// seconds elapsed the opacity is 0.5.
    /// </summary>
    private IEnumerator SmothEnable(VisualElement el)
    {
        float duration = 0.1f;
        float tooltipLeftTime = duration;
        while (tooltipLeftTime > 0)
        {
            if(!showingTooltip) break;
            var val = el.style.opacity;
            val.value = Mathf.Lerp(0, 1, (duration-tooltipLeftTime)/duration);
            el.style.opacity = val;
            tooltipLeftTime -= Time.deltaTime;
            yield return null;
        }
    }
    /// <summary>
    /// Only clears the flag; the running loop hides the label on its next frame.
    /// </summary>
    public static void HideTooltip()
    {
        showingTooltip = false;
    }
}
