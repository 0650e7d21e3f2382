/*
 * Drives an open/close clip on a legacy Animation component and toggles it when the object is
 * clicked. PlayAnimation turns a clip name, which may carry a "un_" prefix, into forward or
 * reverse playback depending on defaultIsClose. The play methods record the direction in time, and
 * GetAnimationState reads it back. PlayAnimationDO uses that state to choose the prefix, so each
 * click reverses the last direction, and it passes the chosen name on to other components.
 */
using System;
using UnityEngine;

public class AnimationPlayer : MonoBehaviour {

    public Animation curentAnimation;
    private float time;
    public bool defaultIsClose = true;
    
    /// <summary>
    /// если был создан обьект через строку(например беседка), то аниматор заполняем другой
    /// </summary>
    private void Awake()
    {
        if (curentAnimation == null)
        {
            curentAnimation = gameObject.GetComponentInChildren<Animation>();
        }
    }

    void Start()
    {
        if (curentAnimation == null)
        {
            Destroy(this);
            return;
        }

        // When a ContourContainer is present, the local position curves are removed from the "do"
        // and "do_mirror" clips, so playing them does not move the object.
        if (GetComponent<ContourContainer>() != null)
        {
            AnimationState ans = curentAnimation["do"];
            if (ans != null && ans.clip != null)
            {
                ans.clip.SetCurve("", typeof(Transform), "m_LocalPosition", null);
            }
            ans = curentAnimation["do_mirror"];
            if (ans != null && ans.clip != null)
            {
                ans.clip.SetCurve("", typeof(Transform), "m_LocalPosition", null);
            }
        }
        // At startup, "do" is played in reverse from its current time.
        PlayBackForce("do");
    }

    public virtual void PlayAnimation(string _name)
    {
        Debug.Log("PLAY ANIM: " + _name);

        string name = _name;
        // Only a leading "un_" is stripped; a "un_" found later leaves the name unchanged but
        // still selects the else branch.
        int index = _name.IndexOf("un_");
        if (index == 0)
        {
            name = _name.Substring(3);
        }
        // With defaultIsClose true, "do" plays backward and "un_do" plays forward; false swaps the
        // two.
        if (index < 0)
        {
            if (!defaultIsClose)
            {
                PlayForw(name);
            }
            else
            {
                PlayBack(name);
            }
        }
        else
        {
            if (defaultIsClose)
            {
                PlayForw(name);
            }
            else
            {
                PlayBack(name);
            }
        }
        
    }

    AnimationState GetAnimState(string anim_name)
    {
        if (curentAnimation == null)
        {
            return null;
        }
        // Falls back to "do", then to the first state that has a clip, and returns null when
        // neither is found.
        if (curentAnimation[anim_name] == null)
        {
            anim_name = "do";
        }
        if (curentAnimation[anim_name] == null && curentAnimation.GetClipCount() > 0)
        {
            foreach (AnimationState anim in curentAnimation)
            {
                if (anim.clip != null)
                {
                    return anim;
                }
            }
        }
        return curentAnimation[anim_name];
    }

    public virtual void PlayForw(string anim_name)
    {
        AnimationState anim = GetAnimState(anim_name);
        if (anim == null)
        {
            return;
        }
        anim.time = 0.1f;
        anim.speed = 1.0f;
        curentAnimation.Play(anim.name);
        // A value of 1 records forward and 0 records backward; GetAnimationState compares it with
        // 0.5.
        time = 1f;
    }
    public virtual void PlayBack(string anim_name)
    {
        AnimationState anim = GetAnimState(anim_name);
        if (anim == null)
        {
            return;
        }
        // A state at time 0 jumps to its end, so reverse playback has a range to run through.
        if (anim.time == 0)
        {
            anim.time = anim.length;
        }
        anim.speed = -1.0f;
        curentAnimation.Play(anim.name);
        time = 0f;
    }

    public virtual void PlayForwForce(string anim_name)
    {
        AnimationState anim = GetAnimState(anim_name);
        if (anim == null)
        {
            return;
        }
        // Jumps straight to the last frame instead of playing the clip through.
        anim.time = anim.length;
        anim.speed = 1.0f;
        curentAnimation.Play(anim.name);
        time = 1f;
    }

    public virtual void PlayBackForce(string anim_name)
    {
        AnimationState anim = GetAnimState(anim_name);
        if (anim == null)
        {
            return;
        }
        if (anim.time == 0)
        {
            anim.time = 0;
        }
        anim.speed = -1.0f;
        curentAnimation.Play(anim.name);
        time = 0f;
    }

    void RewindAnimation(string name)
    {
        curentAnimation.Rewind(name);
    }
    public virtual bool GetAnimationState(string _name)
    {
        // With defaultIsClose true, a result of true means the last play was backward.
        if (defaultIsClose)
            return time < 0.5f;
        else
            return time > 0.5f;
    }
    void PlayAnimationDO()
    {
        string name = "do";
        if (gameObject.name.Contains("MIRRORED"))
        {
            name += "_mirror";
        }

        // When the state is true the name gets "un_"; with defaultIsClose true this plays forward
        // after a backward play, and the next click plays backward again.
        if (GetAnimationState(name))
        {
            name = "un_" + name;
        }

        PlayAnimation(name);
        gameObject.SendMessage("UpdateAnimationState", name, SendMessageOptions.DontRequireReceiver);
    }

    void OnMouseClick()
    {
        PlayAnimationDO();
    }

    /// <summary>
    /// Clicks act only while UGlobalParameters.DisableCustomizationWinDoors is set and the object
    /// has no editable FurnitureControl.
    /// </summary>
    void OnMouseDown()
    {
        FurnitureControl fctrl = GraphicsManager.GetFurnitureControlOfObject(gameObject);
        if (UGlobalParameters.DisableCustomizationWinDoors)
        {
            if (fctrl == null || !fctrl.canBeEdited)
            {
                OnMouseClick();
            }
        }
    }
}
