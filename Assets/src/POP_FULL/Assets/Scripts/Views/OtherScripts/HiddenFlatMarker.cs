/*
 * Draws a lot's preview image at the mouse while a drag is held and, on release, hands the lot to
 * EndDragLotManager. The static flag lets Show create at most one marker object at a time.
 */
using System.Collections;
using UnityEngine;

public class HiddenFlatMarker : MonoBehaviour
{
    private static bool isRunning;

    private Texture displayedTexture;

    private void Awake()
    {
        isRunning = true;
    }

    private void OnDestroy()
    {
        isRunning = false;
    }

    public static void Show()
    {
        if(!isRunning)
        {
            var spawner = new GameObject("HiddenFlatMarker");
            spawner.AddComponent<HiddenFlatMarker>();
        }
    }

    private IEnumerator StartDragLot(Lot lot)
    {
        displayedTexture = lot.previewImage;

        while(InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }

        EndDragLotManager.InvokeOnEndDragLotFunction(lot);

        displayedTexture = null;
    }

    private void OnGUI()
    {
        if(displayedTexture != null)
        {
            // GUI space has its origin at the top left, so the input's y is flipped against the
            // screen height.
            GUI.DrawTexture(new Rect(InputVCR.handler.mousePosition.x, Screen.height - InputVCR.handler.mousePosition.y, 100, 100), displayedTexture);
        }
    }
}
