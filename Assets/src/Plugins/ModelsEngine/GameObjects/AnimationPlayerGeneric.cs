/*
 * Replaces clip playback with code-driven motion of leaf transforms found by name, and reuses the
 * base class's click toggling. Start collects every child whose name contains "RootLeaf" and wraps
 * each one in an AnimatedObject limited to the opening angle, which is read from the OpeningAngle
 * modifier when a lot exists. If no leaf is found, the component removes itself. Each play method
 * is applied to every leaf, while the open state is read from the first leaf only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationPlayerGeneric : AnimationPlayer
{
    private List<AnimatedObject> animatedObjects;
    public List<Transform> leafRoot;

    public float maxOpenAn = 95;//наибольший угол на который можно открыть объект

    void Start()
    {
        POPObject pop = CUtility.GetPOPObject(gameObject);
        if (pop != null && pop.lot != null)
        {
            maxOpenAn = CUtility.ToFloat(pop.lot.Get2DModifierValue("OpeningAngle", ""), maxOpenAn);
        }
        List<GameObject> roots = CUtility.GetObjectsByContainsName(gameObject, "RootLeaf");
        if (roots != null)
        {
            leafRoot = new List<Transform>();
            animatedObjects = new List<AnimatedObject>();
            for (int i = 0; i < roots.Count; i++)
            {
                leafRoot.Add(roots[i].transform);
                animatedObjects.Add(new AnimatedObject(roots[i].transform) { maxOpenAnValue = maxOpenAn });
            }
        }
        if (leafRoot == null || leafRoot.Count <= 0)
        {
            Destroy(this);
            return;
        }
    }

    public override void PlayAnimation(string _name)
    {
        Debug.Log("PLAY ParamANIM: " + _name);

        string name = _name;
        int index = _name.IndexOf("un_");
        if (index == 0)
        {
            name = _name.Substring(3);
        }
        // Ignores defaultIsClose: a name without "un_" returns the leaves to their start, and a
        // name with it opens them.
        if (index < 0)
        {
            PlayBack(name);
        }
        else
        {
            PlayForw(name);
        }
    }

    public override void PlayForw(string anim_name)
    {
        for (int i = 0; i < animatedObjects.Count; i++)
        {
            animatedObjects[i].PlayForw(anim_name);
        }
    }
    public override void PlayBack(string anim_name)
    {
        for (int i = 0; i < animatedObjects.Count; i++)
        {
            animatedObjects[i].PlayBack(anim_name);
        }
    }
    public override void PlayBackForce(string anim_name)
    {
        for (int i = 0; i < animatedObjects.Count; i++)
        {
            animatedObjects[i].PlayBackForce(anim_name);
        }
    }
    public override void PlayForwForce(string anim_name)
    {
        for (int i = 0; i < animatedObjects.Count; i++)
        {
            animatedObjects[i].PlayForwForce(anim_name);
        }
    }

    public override bool GetAnimationState(string anim_name)
    {
        // Only the first leaf is consulted; Start leaves at least one leaf unless it destroys the
        // component.
        return animatedObjects[0].GetAnimationState(anim_name);
    }
}
