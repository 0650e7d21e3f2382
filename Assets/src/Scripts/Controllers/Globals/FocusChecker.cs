/*
 * Keeps a static application-focus flag and raises OnFocusChange only when the focus really
 * changes. This happens one frame after Unity's focus message, because the handler first yields
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FocusChecker : MonoBehaviour
{
    public static bool inFocus { get; private set; }
    public static Action<bool> OnFocusChange;

    IEnumerator OnApplicationFocus (bool focus)
    {
        yield return null;
        if (inFocus != focus)
        {
            OnFocusChange?.Invoke(focus);
        }
        inFocus = focus;
    }

}
