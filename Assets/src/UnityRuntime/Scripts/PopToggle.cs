/*
 * Toggle whose state transition, plus an OnStateChange message naming the state in play mode, is
 * deferred through CommonHelper.WaitForFrame and skipped if the toggle is destroyed meanwhile.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using UnityEngine.UI;

public class PopToggle : Toggle
{
    protected override void DoStateTransition( SelectionState state, bool instant )
    {
        CommonHelper.WaitForFrame( () =>
        {
            if ( this == null ) return;
            base.DoStateTransition( state, instant );

            if ( Application.isPlaying )
                SendMessage( "OnStateChange", state.ToString(), SendMessageOptions.DontRequireReceiver );
        } );
    }
}
