/*
 * Button that, in play mode, sends OnStateChange with the new selection state's name after each
 * standard state transition.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using UnityEngine.UI;

public class PopButton : Button
{
    protected override void DoStateTransition( SelectionState state, bool instant )
    {
        base.DoStateTransition( state, instant );

        if ( Application.isPlaying )
            SendMessage( "OnStateChange", state.ToString(), SendMessageOptions.DontRequireReceiver );
    }
}
