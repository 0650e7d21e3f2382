/*
 * Runs a lot drag as a coroutine when global UI is enabled: it sets the shared draggingLot flag,
 * starts loading a 2D preview, tells DoomPointsManager the drag began, and turns on highlighting
 * for lots that have props. It then polls input every frame until the left mouse button is
 * released. While the button is held, the first frame on which
 * FUtilities.IsAllowMouseScrollOverInterface returns false switches the mouse mode and passes the
 * lot to EndDragLotManager, exactly once per drag. previewCopy and draggingLot are static, so they
 * are shared by every drag.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public static class LotDragger
{
    private static GameObject previewCopy;
    private static bool draggingLot;

    public static IEnumerator DragLot(Lot _lot)
    {
        if (!GLobalUI.enableGlobalUI)
        {
            yield break;
        }

        draggingLot = true;
        // The start position is kept so that a release at the very same position can be told apart
        // from a real drag.
        Vector3 mousePos = InputVCR.handler.mousePosition;
        if (previewCopy != null)
        {
            Object.Destroy(previewCopy);
            previewCopy = null;
        }
        if (previewCopy != null)
        {
            if (_lot.GetPreviewImage(105) != null)
            {
                previewCopy.BroadcastMessage("SetTextureWithName", new KeyValuePair<string, Texture>("Image", _lot.GetPreviewImage(105)), SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                previewCopy.BroadcastMessage("SetTextureColor", _lot.color,  SendMessageOptions.DontRequireReceiver);
            }
        }
        CommonHelper.RunCoroutine(DoLoad2DPreview(_lot), null);
        DoomPointsManager.OnStartDragLot(_lot);
        if (!string.IsNullOrEmpty(_lot.props))
        {
            HighlightManager.isActivated = true;
        }
        bool invoked = false;
        Vector3 pos = Vector3.zero;
        while (true)
        {
            if (InputVCR.handler.GetMouseButtonUp(0))
            {
                Object.Destroy(previewCopy);
                DoomPointsManager.StopDragLot();
                // The button was released without the pointer moving, so a hint about how to drag
                // is shown instead of anything being dropped.
                if (InputVCR.handler.mousePosition == mousePos)
                {
                    UITHintManager.ShowHintFromTranslation("184_lot_drag_hint");
                }
                // When the selection has a drop receiver that rejects this lot, a hint is shown;
                // both branches then leave the loop and run the cleanup below.
                if (MultiselectManager.SelectedHasDropReceiver && !EndDragLotManager.CheckForDropReceiver(_lot))
                {
                    UITHintManager.ShowHintFromTranslation("action is impossible");
                    break;
                }
                break;
            }
            else
            {
                // The invoked flag makes the hand-off to EndDragLotManager happen once, on the
                // first frame the pointer is somewhere scrolling over the interface is not
                // allowed.
                if (!invoked && !FUtilities.IsAllowMouseScrollOverInterface())
                {
                    MouseModeManager.SetupMode(MouseMode.SelectAndMove);
                    // A return value of 0 from the end-drag function removes the preview while the
                    // button is still held.
                    if (EndDragLotManager.InvokeOnEndDragLotFunction(_lot) == 0)
                    {
                        Object.Destroy(previewCopy);
                    }
                    invoked = true;
                }
            }
            if (previewCopy != null)
            {
                RectTransform r_transform = previewCopy.transform as RectTransform;
                pos = InputVCR.handler.mousePosition;
                // The preview sits 5 units to the left of and above the cursor. Screen y grows
                // upward, so Screen.height - pos.y is the distance to the top edge. For a 100-wide
                // preview and a cursor at x 50, pos.x becomes 45, which is less than 100, so it
                // moves to 155.
                pos.x -= 5f;
                pos.y += 5f;
                if (pos.x < r_transform.rect.width)
                {
                    pos.x += r_transform.rect.width + 10f;
                }
                // Near the top, the preview flips below the cursor: with a screen height of 1080,
                // a cursor at y 1070 and a 60-high preview, pos.y goes from 1075 to 1005.
                if ((Screen.height - pos.y) < r_transform.rect.height)
                {
                    pos.y -= r_transform.rect.height + 10f;
                }
                previewCopy.transform.position = pos;
            }
            yield return null;
        }
        // This runs only after a release, and it clears the drag state and the highlighting that
        // were set when the drag started.
        draggingLot = false;
        HighlightManager.isActivated = false;
        Object.Destroy(previewCopy);
    }

    /// <summary>
    /// The preview texture is loaded only when the selection has a drop receiver and the lot can be
    /// dropped. previewCopy is checked after Preload because the drag may have ended and destroyed
    /// it while the load was running.
    /// </summary>
    private static IEnumerator DoLoad2DPreview(Lot _lot)
    {
        if (_lot == null)
        {
            yield break;
        }
        if (!MultiselectManager.SelectedHasDropReceiver)
        {
            yield break;
        }
        if (!_lot.CanBeDroped)
        {
            yield break;
        }
        yield return _lot.Preload(false);
        if (_lot.sourceTexture == null)
        {
            yield break;
        }
        if (previewCopy == null)
        {
            yield break;
        }
        previewCopy.BroadcastMessage("SetTextureWithName", new KeyValuePair<string, Texture>("Image", _lot.sourceTexture), SendMessageOptions.DontRequireReceiver);
    }
}
