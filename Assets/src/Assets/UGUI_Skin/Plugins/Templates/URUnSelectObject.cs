/*
 * Reverses a selection: Execute unselects through MultiselectManager and UnExecute selects again,
 * using the stored id, surface id, type name and ctrl flag. The POPObject constructor records only
 * the id, caption and type, which leaves surfId null and ctrlDown false and does not set sType.
 * The GameObject constructor also reads the first material configuration's id.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class URUnSelectObject : ICommand
{
    int pobjId;
    string surfId;
    string objType = typeof(POPObject).ToString();
    string caption = "";
    bool ctrlDown;

    public URUnSelectObject(POPObject po)
    {
        pobjId = po.id;
        caption = po.Caption;
        objType = po.GetType().ToString();
    }
    public URUnSelectObject(GameObject go, bool _ctrlDown = false)
    {
        sType = UndoRedoStateType.o3d;
        POPObject po = CUtility.GetPOPObject(go);
        // If the GameObject has no POPObject, the command keeps id 0, an empty caption and the
        // base POPObject type name.
        if (po == null)
            return;

        if (po is Room)
            po = po as Room;

        pobjId = po.id;
        caption = po.Caption;
        objType = po.GetType().ToString();
        ctrlDown = _ctrlDown;

        MaterialSetter m = go.GetComponent<MaterialSetter>();
        if (m != null && m.confs != null && m.confs.Count > 0)
        {
            surfId = m.confs[0].id;
        }
    }

    public override IEnumerator Execute()
    {
        yield return base.Execute();

        yield return MultiselectManager.UndoUnselect(pobjId, surfId, Type.GetType(objType), ctrlDown);
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();

        yield return MultiselectManager.UndoSelectObjectBy(pobjId, surfId, Type.GetType(objType), ctrlDown);

    }

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.object.unselect") + " <color=#9e9e9eff>" + caption + "</color>"; } }
}
