/*
 * Builds a separate root object at the door's position and rotation and moves the door's direct
 * children under it, except parts whose names start with "Platband" and any part named "Sill".
 * When the door has both an Animation and an AnimationPlayer, the clips are copied to the new
 * root, the player is pointed at the copy, and the door's own Animation is destroyed. The root
 * then follows the door's active state and is destroyed with it.
 */
using UnityEngine;

public class DoorRootChanger : MonoBehaviour {
    public GameObject root;

	void Start () {
        root = new GameObject(name + "_rootCH");
        root.transform.position = transform.position;
        root.transform.rotation = transform.rotation;
        root.AddComponent<ShowHintClickMe>().forGO = gameObject;
       
        // GetComponentsInChildren also returns the door itself and deeper descendants, which the
        // next two checks filter out so only direct children move.
        foreach (Transform r in gameObject.GetComponentsInChildren<Transform>())
        {
            if (r == transform) continue;
            if (r.parent != transform) continue;
            if (r.name.StartsWith("Platband")) continue;
            if (r.name == "Sill") continue;

            r.parent = root.transform;
            // Each moved child takes the door's local scale, because its new parent is the
            // unscaled root.
            r.localScale = transform.localScale;
        }
        // The root goes under the door's parent only after the children are attached, so the whole
        // subtree sits beside the door.
        root.transform.parent = transform.parent;

        AnimationPlayer ap = gameObject.GetComponent<AnimationPlayer>();
        Animation anim = gameObject.GetComponent<Animation>();

        if (anim != null && ap!= null)
        {
            Animation newA = root.AddComponent<Animation>();

            foreach (AnimationState state in anim)
            {
                newA.AddClip(state.clip, state.name);
            }

            newA.playAutomatically = false;
            newA.animatePhysics = true;
            ap.curentAnimation = newA;

            // Only the copy on the root stays, so the clips animate the moved children and not the
            // door.
            Destroy(anim);
        }
	}

    private void OnDisable()
    {
        if (root != null)
        {
            // activeSelf is already false when the door is switched off, so the root is hidden
            // with it.
            root.SetActive(gameObject.activeSelf);
        }
    }
    private void OnEnable()
    {
        if (root != null)
        {
            root.SetActive(gameObject.activeSelf);
        }
    }

    private void OnDestroy()
    {
        Destroy(root);
    }

}
