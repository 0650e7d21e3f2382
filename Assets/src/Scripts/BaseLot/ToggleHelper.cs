/*
 * Relays a Toggle's value changes to UnityEvents: first the on- or off-specific event, then
 * onToggle with the value. When enabled, it also swaps the target Image's sprite. Awake must run
 * before any changes arrive, because it subscribes OnToggleSet, and it can also be called from
 * outside.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent( typeof( Toggle ) )]
public class ToggleHelper : MonoBehaviour {
    [System.Serializable]
    public class ToggleEvent : UnityEvent<bool> { }
    public ToggleEvent onToggle = new ToggleEvent();

    public Toggle myToggle;
    public bool changeIconOnToggleChange;
    public Sprite toggleOff, toggleOn;

    // Events
    public UnityEvent onToggleOn;
    public UnityEvent onToggleOff;

    public void Awake() {
        if ( myToggle == null )
            myToggle = GetComponentInChildren<Toggle>( true );

        if ( myToggle != null ) {
            myToggle.onValueChanged.AddListener( OnToggleSet );
        }
    }

    public void OnToggleSet( bool val ) {
        if ( val ) onToggleOn?.Invoke();
        else onToggleOff?.Invoke( );

        onToggle.Invoke(val);

        if ( changeIconOnToggleChange && myToggle != null && myToggle.targetGraphic != null 
            && myToggle.targetGraphic is Image ) {
            ( myToggle.targetGraphic as Image ).sprite = val ? toggleOn : toggleOff;
        }
    }
}
