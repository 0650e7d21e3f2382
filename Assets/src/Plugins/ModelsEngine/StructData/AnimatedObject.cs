/*
 * Opens and closes one transform in code. By default it turns the transform about local y; when
 * the name contains "_slide", it moves the transform along local x by nearly its own width. The
 * play methods choose a target from the clip name ("mirror") and the transform name ("_inv"), then
 * either animate to it over about a second in a coroutine or set it at once. GetAnimationState
 * reports whether the transform is nearer its start than its full opening. animInPlay is shared by
 * the coroutines, so a newly started motion can stop one already running.
 */
using System;
using System.Collections;
using UnityEngine;
[Serializable]
public class AnimatedObject
{
    private enum AnymationType
    {
        Rotation,
        Slide
    }
    public float maxOpenAnValue = 95;//наибольший угол на который можно открыть объект
    public float maxOpenValue = 0.5f;//наибольшее смещение на которое можно открыть объект
    /// <summary>
    /// Start value: local x for slides; for rotations it stays 0, so closing turns the transform
    /// back to a y angle of 0.
    /// </summary>
    public float initValue;
    public float endValue;
    public float endValueInv;
    public Transform go;

    private AnymationType type;
    private bool animInPlay;

    public AnimatedObject() { }
    public AnimatedObject(Transform _go)
    {
        go = _go;
        if (go.name.Contains("_slide"))
        {
            type = AnymationType.Slide;
            Bounds bounds = FUtilities.GetBoundsOfHierarchy(go.gameObject, false);
            // Travel is the hierarchy's width less 0.1: a leaf 1.0 wide at x 0 gets endValue -0.9
            // and endValueInv 0.9.
            maxOpenValue = bounds.size.x - 0.1f;
            initValue = go.localPosition.x;
            endValueInv = initValue + maxOpenValue;
            endValue = initValue - maxOpenValue;
        }
    }

    public void PlayAnimation(string _name)
    {
        Debug.Log("PLAY ParamANIM: " + _name);
        string name = _name;
        int index = _name.IndexOf("un_");
        if (index == 0)
        {
            name = _name.Substring(3);
        }

        if (index < 0)
        {
            PlayBack(name);
        }
        else
        {
            PlayForw(name);
        }
    }

    public void PlayForw(string _name)
    {
        if (type == AnymationType.Rotation)
        {
            // This sign sets the opening direction and is flipped again for "_inv" names in
            // PlayAnimationIE: plain names turn to -maxOpenAnValue and mirror names to
            // +maxOpenAnValue.
            if (_name.Contains("mirror"))
            {
                CommonHelper.RunCoroutine(PlayAnimationIE(maxOpenAnValue), null);
            }
            else
            {
                CommonHelper.RunCoroutine(PlayAnimationIE(-maxOpenAnValue), null);
            }
        }
        else
        {
            // A slide goes toward endValueInv when exactly one of "mirror" and "_inv" appears in
            // the names, and toward endValue otherwise.
            if (_name.Contains("mirror"))
            {
                if (go.name.Contains("_inv")) { CommonHelper.RunCoroutine(PlayAnimationIE(endValue), null); }
                else { CommonHelper.RunCoroutine(PlayAnimationIE(endValueInv), null); }
            }
            else
            {
                if (go.name.Contains("_inv")) { CommonHelper.RunCoroutine(PlayAnimationIE(endValueInv), null); }
                else { CommonHelper.RunCoroutine(PlayAnimationIE(endValue), null); }
            }
        }
    }
    public void PlayBack(string anim_name)
    {
        CommonHelper.RunCoroutine(PlayAnimationIE(initValue), null);
    }

    IEnumerator PlayAnimationIE(float toValue)
    {
        float time = 0;

        // A run already in progress sees the cleared flag at its next loop check and stops;
        // waiting one frame gives it that chance before this run sets the flag again.
        if (animInPlay)
        {
            animInPlay = false;
            yield return null;
        }

        animInPlay = true;
        switch (type)
        {
            case AnymationType.Rotation:
                Quaternion startRot = go.localRotation;
                Quaternion endRot = Quaternion.identity;
                if (go.name.Contains("_inv")) { endRot = Quaternion.Euler(0, -toValue, 0); }
                else { endRot = Quaternion.Euler(0, toValue, 0); }

                // time grows by frame time, so the motion lasts about one second at any frame
                // rate; Lerp clamps past 1, and the target is set exactly after the loop.
                while (time < 1)
                {
                    if (!animInPlay)
                    {
                        yield break;
                    }
                    yield return null;
                    time += Time.deltaTime;
                    go.localRotation = Quaternion.Lerp(startRot, endRot, time);
                }
                go.localRotation = endRot;
                break;
            case AnymationType.Slide:
                // Only local x moves; y and z are read fresh each frame and kept.
                float startX = go.localPosition.x;
                float endX = toValue;
                while (time < 1)
                {
                    if (!animInPlay)
                    {
                        yield break;
                    }
                    yield return null;
                    time += Time.deltaTime;
                    go.localPosition = new Vector3(Mathf.Lerp(startX, endX, time), go.localPosition.y, go.localPosition.z);
                }
                go.localPosition = new Vector3(endX, go.localPosition.y, go.localPosition.z);
                break;
            default:
                break;
        }

        animInPlay = false;
    }
    public void PlayBackForce(string anim_name)
    {
        if (type == AnymationType.Slide) { go.localPosition = new Vector3(initValue, go.localPosition.y, go.localPosition.z); }
        else { go.localEulerAngles = new Vector3(0, initValue, 0); }
    }

    public void PlayForwForce(string anim_name)
    {
        switch (type)
        {
            case AnymationType.Rotation:
                // Same targets that PlayForw reaches through PlayAnimationIE, with the "_inv" flip
                // applied here directly.
                if (anim_name.Contains("mirror"))
                {
                    if (go.name.Contains("_inv")) { go.localEulerAngles = new Vector3(0, -maxOpenAnValue, 0); }
                    else { go.localEulerAngles = new Vector3(0, maxOpenAnValue, 0); }
                }
                else
                {
                    if (go.name.Contains("_inv")) { go.localEulerAngles = new Vector3(0, maxOpenAnValue, 0); }
                    else { go.localEulerAngles = new Vector3(0, -maxOpenAnValue, 0); }
                }
                break;
            case AnymationType.Slide:
                if (anim_name.Contains("mirror"))
                {
                    if (go.name.Contains("_inv")) { go.localPosition = new Vector3(endValue, go.localPosition.y, go.localPosition.z); }
                    else { go.localPosition = new Vector3(endValueInv, go.localPosition.y, go.localPosition.z); }
                }
                else
                {
                    if (go.name.Contains("_inv")) { go.localPosition = new Vector3(endValueInv, go.localPosition.y, go.localPosition.z); }
                    else { go.localPosition = new Vector3(endValue, go.localPosition.y, go.localPosition.z); }
                }
                break;
            default:
                break;
        }
    }
    public bool GetAnimationState(string _name)
    {
        switch (type)
        {
            case AnymationType.Rotation:
                // localEulerAngles.y reads from 0 to 360, so with a limit of 95: closed at 0 gives
                // true, +95 gives false, and -95 reads as 265, which also gives false.
                return Mathf.Abs(go.localEulerAngles.y) < maxOpenAnValue * 0.5f;
            case AnymationType.Slide:
                // True while the slide is within half its travel of the start position.
                return Mathf.Abs(go.localPosition.x - initValue) < maxOpenValue * 0.5f;
            default:
                return false;
        }
    }
}
