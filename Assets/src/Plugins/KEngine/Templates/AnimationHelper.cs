/*
 * Plays, stops or seeks clips on the object's Animation component, looking it up on first use and
 * doing nothing while none exists. With playOnEnable, enabling the object plays the default clip
 * and disabling it stops playback. SetAnimationToEnd and SetAnimationToStart set a named clip's
 * time to its end or start before playing it.
 */
using UnityEngine;

public class AnimationHelper : MonoBehaviour {

    public bool playOnEnable = false;

    Animation myAnim;

    public void PlayAnimation(string _name)
    {
        if (CheckAnim())
        {
            myAnim.Play(_name);
        }
    }

    void OnEnable()
    {
        if (playOnEnable)
        {
            if (CheckAnim())
            {
                myAnim.Play();
            }
        }
    }
    void OnDisable()
    {
        if (playOnEnable)
        {
            if (CheckAnim())
            {
                myAnim.Stop();
            }
        }
    }

    public void SetAnimationToEnd(string _name)
    {
        if (CheckAnim() && myAnim[_name] != null)
        {
            myAnim[_name].time = myAnim[_name].length;
            myAnim.Play(_name);
        }
    }
    public void SetAnimationToStart(string _name)
    {
        if (CheckAnim() && myAnim[_name] != null)
        {
            myAnim[_name].time = 0;
            myAnim.Play(_name);
        }
    }



    /// <summary>
    /// Caches the component; while it is missing, every call repeats the lookup.
    /// </summary>
    private bool CheckAnim()
    {
        if (myAnim != null)
        {
            return true;
        }
        else
        {
            myAnim = GetComponent<Animation>();
            return (myAnim != null);
        }
    }
}
