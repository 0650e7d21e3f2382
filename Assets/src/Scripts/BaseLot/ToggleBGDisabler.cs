/*
 * Keeps a UI Toggle's graphics and visibility in step with its value. Every member first looks up
 * the Toggle on the same object when none is assigned, and quietly does nothing if it is still
 * missing. The change handler hides the background graphic while the toggle is on and shows it
 * while off. The other methods deactivate the toggle's object or set its value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleBGDisabler : MonoBehaviour {
    public Toggle myToggle;
    public void OnChangeToggleValue() {
        if ( myToggle == null )
            myToggle = gameObject.GetComponent<Toggle>();

        if ( myToggle == null ) return;

        if ( myToggle.isOn == false ) {
            if ( myToggle.targetGraphic != null ) {
                myToggle.targetGraphic.enabled = true;
            }
        } else {
            if ( myToggle.targetGraphic != null ) {
                myToggle.targetGraphic.enabled =  false;
            }
        }
    }
    public void CheckToggleToDisable( ) {
        if ( myToggle == null )
            myToggle = gameObject.GetComponent<Toggle>();

        if ( myToggle == null ) return;

        if ( myToggle.isOn == false ) {
            myToggle.gameObject.SetActive( false );
        }
    }

    public void checkToogleDisable(bool _val ) {
        if ( myToggle == null )
            myToggle = gameObject.GetComponent<Toggle>();

        // Toggles that are not interactable are left alone, so a locked toggle keeps both its
        // visibility and its value.
        if ( myToggle != null && myToggle.interactable  ) {
            myToggle.gameObject.SetActive( _val );
            myToggle.isOn = _val;
        }
    }

    public bool isOn {
        get {
            if ( myToggle == null )
                myToggle = gameObject.GetComponent<Toggle>();

            return myToggle != null && myToggle.isOn;
        }
        set {
            if ( myToggle == null )
                myToggle = gameObject.GetComponent<Toggle>();

            if ( myToggle != null ) {
                myToggle.isOn = value;
            }
        }
    }
}
