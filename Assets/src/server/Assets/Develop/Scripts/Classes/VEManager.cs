/*
 * Records VisualElements in a list owned by the instance whose Awake ran last, so the static calls
 * can reach it. Registering skips duplicates, and a call made before any Awake throws, because
 * handler is still null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class VEManager : MonoBehaviour
{
    static VEManager handler;

    List<VisualElement> elements;

    void Awake()
    {
        elements = new List<VisualElement>();
        handler = this;
    }

    public static void RegisterVE(VisualElement _ve)
    {
        handler.elements.AddIfNotContains(_ve);
    }

    public static void UnRegisterVE(VisualElement _ve)
    {
        handler.elements.Remove(_ve);
    }
}
