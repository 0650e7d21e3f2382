/*
 * Selects its required Selectable each time it is enabled, and passes UI select and deselect
 * events on to UnityEvents assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class MouseClickChecker : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public UnityEvent onSelect;
    public UnityEvent onDeslect;

    private Selectable thisSel;

    private void OnEnable()
    {
        // Cached once; RequireComponent makes sure the Selectable exists.
        if (thisSel == null) thisSel = GetComponent<Selectable>();
        thisSel.Select();
    }

    public void OnSelect(BaseEventData _d)
    {
        onSelect?.Invoke();
    }

    public void OnDeselect(BaseEventData _d)
    {
        onDeslect?.Invoke();
    }
}
