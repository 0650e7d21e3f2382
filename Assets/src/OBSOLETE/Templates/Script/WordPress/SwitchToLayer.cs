/*
 * Moves this object onto a named layer; the coroutine waits two frames after SetValue before
 * switching.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//переключаемся в какой либо слой??
public class SwitchToLayer : MonoBehaviour {
    string defLayer;

    public void SetValue(string _par) {
        StartCoroutine(SetupLayer(_par));
    }

    private IEnumerator SetupLayer (string _layer) {
        yield return null;
        yield return null;
        Debug.Log("Switching to layer: " + _layer);
        gameObject.layer = LayerMask.NameToLayer(_layer);
    }
}
