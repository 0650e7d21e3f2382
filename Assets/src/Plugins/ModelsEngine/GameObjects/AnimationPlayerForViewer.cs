/*
 * Forwards a mouse press on this object to its other components as a PlayAnimationDO message.
 */
using UnityEngine;

public class AnimationPlayerForViewer:MonoBehaviour
{
    void OnMouseDown()
    {
        gameObject.SendMessage("PlayAnimationDO", SendMessageOptions.DontRequireReceiver);
    }
}
