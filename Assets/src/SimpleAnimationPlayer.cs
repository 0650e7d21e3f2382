/*
 * Toggles a named clip on the referenced Animation between forward and reverse playback on each
 * call, so repeated calls open and close alternately.
 */
using UnityEngine;

public class SimpleAnimationPlayer : MonoBehaviour
{
	public Animation curentAnimation;

	bool state = true;

	bool defaultIsClose = false;

	void PlayAnimation( string _name ) //броадкастом с чего нибуть
	{
		Debug.Log( "PLAY ANIM: " + _name );

		string anim_name = _name;

		// With defaultIsClose false, the first call plays forward and the next plays backward.
		// state flips after every call, even when the clip is missing.
		if ( state == true )
		{
			if ( defaultIsClose == false )
				PlayForw( anim_name );
			else
				PlayBack( anim_name );
		}
		else
		{
			if ( defaultIsClose == true )
				PlayForw( anim_name );
			else
				PlayBack( anim_name );
		}

		state = !state;
	}

	void PlayForw( string anim_name )
	{
		Debug.Log( "PLAY ANIM FORW: " + anim_name );

		if ( curentAnimation[ anim_name ] == null ) return;

		curentAnimation[ anim_name ].time = .1f;
		curentAnimation[ anim_name ].speed = 1f;
		curentAnimation.Play( anim_name, PlayMode.StopAll );
	}

	void PlayBack( string anim_name )
	{
		Debug.Log( "PLAY ANIM BACK: " + anim_name );

		if ( curentAnimation[ anim_name ] == null ) return;

		// A clip at time 0 jumps to its end, so playback at speed -1 has room to run.
		if ( curentAnimation[ anim_name ].time == 0 )
		{
			curentAnimation[ anim_name ].time = curentAnimation[ anim_name ].length;
		}
		curentAnimation[ anim_name ].speed = -1;

		curentAnimation.Play( anim_name );

	}
}
