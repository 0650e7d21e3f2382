/*
 * Forwards both material setup entries' SetterInfo to an assignable callback; with no callback
 * assigned, nothing happens.
 */
using UnityEngine;

public class SetMaterialReferer:MonoBehaviour
{
    public SetterInfoCallBack RefDo;
    void SetupMatConfig(SetterInfo info)
    {
        if (RefDo != null)
            RefDo(info);
    }
    void SetupMatConfigFromLotTo(SetterInfo info)
    {
        if (RefDo != null)
            RefDo(info);

    }
}
