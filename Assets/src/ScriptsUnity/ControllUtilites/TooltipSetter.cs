/*
 * Shows a hover tooltip and an optional helper window for a UI element. On pointer enter, if the
 * element is interactable or showThenNonInteractable is set, the tooltip text goes to TooltipGUI's
 * handler, and HelperUI shows helperAlias when one is set. Pointer exit removes the tooltip. The
 * text is translated from translate_key on first read and cached. Reset, subscribed to language
 * changes while the component is enabled, clears that cache so the next read translates again.
 */
using UnityEngine;

using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UIElements;

using Button = UnityEngine.UI.Button;
using InputField = TMPro.TMP_InputField;
using Slider = UnityEngine.UI.Slider;

public class TooltipSetter : MonoBehaviour,
    IPointerEnterHandler, IPointerExitHandler {

    public string HelperAlias => helperAlias;

    public string translate_key = "";
    public int textSize = 14;
    [SerializeField]
    private string helperAlias = "";
    [SerializeField]
    private ScrollViewMode helperWindowAlign = ScrollViewMode.VerticalAndHorizontal;

    public string tooltipText {
        get {
            // An empty cache also covers text that SetTooltipText set to empty, which then falls
            // back to the translation.
            if ( string.IsNullOrEmpty( tooltipText_local ) ) {
                tooltipText_local = LanguageManager.GetTranslateWord( translate_key );
            }
            return tooltipText_local;
        }
        set {
            tooltipText_local = value;
        }
    }

    public bool showThenNonInteractable = false;
    public Selectable mySelectable;
    bool mouseOver;

    bool IsInteractable {
        get {
            if ( mySelectable == null ) return true;
            return mySelectable.IsInteractable();
        }
    }

    private void Start() {
        // Replaces any assigned mySelectable with the one on this object; if none is found,
        // IsInteractable reports true.
        mySelectable = gameObject.GetComponent<Selectable>();
    }
    public void OnPointerEnter( PointerEventData eventData ) {
        if ( !IsInteractable && !showThenNonInteractable ) return;

        if ( TooltipGUI.handler != null && !string.IsNullOrEmpty( tooltipText ) ) {
            TooltipGUI.handler.SetTextTooltip( tooltipText, textSize, gameObject );
        }

        mouseOver = true;
        if ( !string.IsNullOrEmpty( helperAlias ) ) {
            HelperUI.Show( helperAlias, mySelectable, helperWindowAlign );
        }
    }

    public void OnPointerExit( PointerEventData eventData ) {
        if ( TooltipGUI.handler != null ) {
            TooltipGUI.handler.RemoveTextTooltip();
        }

        mouseOver = false;
    }

    public void SetTooltipText( string _text ) {
        tooltipText_local = _text;
    }

    string tooltipText_local = "";

    public void Reset() {
        tooltipText_local = string.Empty;
    }

    private void OnEnable() {
        LanguageManager.OnLanguageChange += Reset;
    }

    private void OnDisable() {
        LanguageManager.OnLanguageChange -= Reset;
    }
}
