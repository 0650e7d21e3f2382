/*
 * Calls Awake on every non-null ToggleHelper in helpers, once only, from this component's own
 * Awake, guarded by check.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ToggleHelperActivator : MonoBehaviour {
    public ToggleHelper[] helpers;
    bool check;
    private void Awake() {
        if ( check ) return;

        if ( helpers != null ) {
            for (int i = 0; i < helpers.Length; i++) {
                if (helpers[i] != null ) helpers[i].Awake( );
            }
        }
        check = true;
    }
}
