/*
 * Listens to OnRoomChecker.callback from Start and, on each room change, disables the
 * MirrorReflection on the old room object before enabling it on the new one; null objects or
 * objects without the component are skipped.
 */
using UnityEngine;

public class MirrorReflectionManager : MonoBehaviour
{
    private void Start()
    {
        OnRoomChecker.callback += OnRoomChange;
    }
    void OnRoomChange(GameObject newGO, GameObject oldGO)
    {
        ChangeStateMR(oldGO, false);
        ChangeStateMR(newGO, true);
    }

    void ChangeStateMR(GameObject go, bool state)
    {
        if (go == null)
            return;
        MirrorReflection mr = go.GetComponent<MirrorReflection>();
        if (mr == null)
            return;
        mr.enabled = state;
    }

}
