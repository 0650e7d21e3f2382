/*
 * Replays recorded input while InputVCR is in playback. Each frame it turns the recorded mouse
 * position, button state and typed text into physics mouse messages and UI event-system events,
 * and moves a virtual cursor to the pointer. SimulateUI first calls SimulateMonoEvents for
 * colliders under the pointer and SimulateInputString for the selected input field, then raycasts
 * the UI to send enter and exit events. A button press starts WaitForBeginDrag, which follows the
 * held button through drag and release. The last-hit lists carry state between frames, so enter,
 * exit and up events reach the right objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ReplayManager : MonoBehaviour
{
    public RectTransform virtualCursor;

    /// <summary>
    /// Holds the physics objects under the pointer on the previous frame, which are compared with
    /// the current hits to decide enter and exit messages.
    /// </summary>
    List<GameObject> lastObjects = new List<GameObject>();
    List<GameObject> currenObjects = new List<GameObject>();

    List<GameObject> lastUIObjects = new List<GameObject>();
    List<GameObject> currentUIObjects = new List<GameObject>();

    /// <summary>
    /// Shared by SimulateUI and the WaitForBeginDrag coroutine, which both refill it while the
    /// button is held.
    /// </summary>
    List<RaycastResult> uiHits = new List<RaycastResult>();


    RaycastHit[] hits;
    PointerEventData p;

    void Update()
    {
        if (InputVCR.mode == InputVCRMode.Playback)
        {
            SimulateUI();
            virtualCursor.position = InputVCR.handler.mousePosition;
        }
    }

    private void SimulateUI()
    {
        SimulateMonoEvents();
        SimulateInputString();

        PointerEventData p = new PointerEventData(EventSystem.current);
        p.position = InputVCR.handler.mousePosition;

        EventSystem.current.RaycastAll(p, uiHits);

        currentUIObjects.Clear();

        for (int i = 0; i < uiHits.Count; i++)
        {
            // Objects hit now but not on the last frame get pointer-enter, and objects hit on the
            // last frame but not now get pointer-exit below.
            if (!lastUIObjects.Contains(uiHits[i].gameObject))
                ExecuteEvents.ExecuteHierarchy(uiHits[i].gameObject, p, ExecuteEvents.pointerEnterHandler);

            currentUIObjects.Add(uiHits[i].gameObject);
        }

        for (int i = 0; i < lastUIObjects.Count; i++)
            if (!currentUIObjects.Contains(lastUIObjects[i]))
                ExecuteEvents.ExecuteHierarchy(lastUIObjects[i].gameObject, p, ExecuteEvents.pointerExitHandler);

        lastUIObjects.Clear();
        lastUIObjects.AddRange(currentUIObjects);

        if (InputVCR.handler.GetMouseButtonDown(0))
        {
            // Every UI object under the pointer gets pointer-down, not just the topmost one.
            foreach (var x in uiHits)
            {
                ExecuteEvents.ExecuteHierarchy(x.gameObject, p, ExecuteEvents.pointerDownHandler);
                ExecuteEvents.ExecuteHierarchy(x.gameObject, p, ExecuteEvents.updateSelectedHandler);
            }

            // lastUIObjects now equals this frame's UI hits, so OnMouseDown goes to those UI
            // objects.
            for (int i = 0; i < lastUIObjects.Count; i++)
                lastUIObjects[i].SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);

            StartCoroutine(WaitForBeginDrag());
        }
    }

    private void SimulateInputString()
    {
        if (!string.IsNullOrEmpty(InputVCR.handler.inputString))
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                InputField comp = EventSystem.current.currentSelectedGameObject.GetComponent<InputField>();
                if (comp != null)
                {
                    string inputString = InputVCR.handler.inputString;
                    // Backspace trims one character when the text is not empty, newline or
                    // carriage return fires onEndEdit with the current text, and anything else is
                    // appended. For example, text "ab" with input "c\b\n" becomes "abc", then
                    // "ab", then ends editing with "ab".
                    foreach (char c in inputString)
                    {
                        if (c == "\b"[0])
                        {
                            if (comp.text.Length != 0)
                                comp.text = comp.text.Substring(0, comp.text.Length - 1);
                        }
                        else if (c == "\n"[0] || c == "\r"[0])
                        {
                            comp.onEndEdit.Invoke(comp.text);
                        }
                        else
                        {
                            comp.text += c.ToString();
                        }
                    }
                }
            }
    }

    private void SimulateMonoEvents()
    {
        hits = Physics.RaycastAll(FUtilities.MouseRay, 1000, (URGui.in3D) ? URGui.mask3D : URGui.mask2D); //Raycast something

        currenObjects = new List<GameObject>();

        for (int i = 0; i < hits.Length; i++)
            currenObjects.Add(hits[i].transform.gameObject);

        // Objects that are still hit are taken out of lastObjects, so what remains there
        // afterwards is exactly the set the pointer left, which then gets OnMouseExit.
        for (int i = 0; i < currenObjects.Count; i++)
        {
            if (!lastObjects.Contains(currenObjects[i]))
                currenObjects[i].SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
            else
                lastObjects.Remove(currenObjects[i]);
        }

        for (int i = 0; i < lastObjects.Count; i++)
        {
            // The null check skips objects destroyed since the last frame.
            if (lastObjects[i] != null)
                lastObjects[i].SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
        }

        lastObjects = new List<GameObject>();
        lastObjects.AddRange(currenObjects);
    }

    private IEnumerator WaitForBeginDrag()
    {
        Vector3 bPos = InputVCR.handler.mousePosition;
        uiHits.Clear();

        var p = new PointerEventData(EventSystem.current);
        bool dragStarted = false;

        // The begin-drag branch does not yield, so in that same frame the loop runs again into the
        // else branch and sends the first drag event. Held frames before the threshold also send
        // drag events.
        while (InputVCR.handler.GetMouseButton(0))
        {
            if (!dragStarted && Vector3.Distance(bPos, InputVCR.handler.mousePosition) > EventSystem.current.pixelDragThreshold)
            {
                p.position = InputVCR.handler.mousePosition;
                EventSystem.current.RaycastAll(p, uiHits);
                foreach (var x in uiHits)
                    ExecuteEvents.ExecuteHierarchy(x.gameObject, p, ExecuteEvents.beginDragHandler);

                dragStarted = true;
            }
            else
            {
                p.position = InputVCR.handler.mousePosition;
                EventSystem.current.RaycastAll(p, uiHits);
                foreach (var x in uiHits)
                {
                    ExecuteEvents.ExecuteHierarchy(x.gameObject, p, ExecuteEvents.dragHandler);
                    ExecuteEvents.ExecuteHierarchy(x.gameObject, p, ExecuteEvents.updateSelectedHandler);
                }

                yield return null;
            }
        }

        p.position = InputVCR.handler.mousePosition;
        uiHits.Clear();
        EventSystem.current.RaycastAll(p, uiHits);
        foreach (var x in uiHits)
        {
            ExecuteEvents.ExecuteHierarchy(x.gameObject, p, ExecuteEvents.pointerUpHandler);
            // A press released without passing the drag threshold counts as a select and click;
            // otherwise the release ends the drag.
            if (!dragStarted)
            {
                ExecuteEvents.ExecuteHierarchy(x.gameObject, p, ExecuteEvents.selectHandler);
                ExecuteEvents.ExecuteHierarchy(x.gameObject, p, ExecuteEvents.pointerClickHandler);
                ExecuteEvents.ExecuteHierarchy(x.gameObject, p, ExecuteEvents.updateSelectedHandler);
            }
            else
                ExecuteEvents.ExecuteHierarchy(x.gameObject, p, ExecuteEvents.endDragHandler);


            InputField comp = x.gameObject.GetComponent<InputField>();
            // Invoke calls the input field's SelectAll method by name, scheduled with no delay.
            if (comp != null)
                comp.Invoke("SelectAll", 0f);
        }

        // The physics objects from the latest SimulateMonoEvents get OnMouseUp when the button is
        // released.
        for (int i = 0; i < lastObjects.Count; i++)
            lastObjects[i].SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
    }
}
