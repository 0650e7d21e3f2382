/*
 * A form group item that only does the shared base setup of fields and caption.
 */
using System.Collections;
using UnityEngine;

public class LFGroupItem : LotFormItemUI
{
    public override void Init(Hashtable _data)
    {
        base.Init(_data);
    }
}
