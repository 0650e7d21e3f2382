using UnityEngine;
/// <summary>
/// Ставим окно вплотную к полу
/// </summary>
public class WindowOverFloorToZero : MonoBehaviour
{
    UFWindow target;
    // Use this for initialization
    void Start() {
        target = gameObject.GetComponent<UFWindow>();
        if (target == null)
        {
            // Disabled without a window so Update stops; otherwise over_floor is forced to zero
            // every frame.
            enabled = false;
        }
    }

    void Update() {
        if (target != null)
        {
            target.over_floor = 0f;
        }
    }
}
