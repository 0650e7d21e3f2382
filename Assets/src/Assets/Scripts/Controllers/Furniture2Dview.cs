/*
 * Drives a furniture view that hands its work to an attached SVGCounter, or, when there is none,
 * resets its own transform to the parent origin with optional horizontal mirroring. Pool helpers
 * reach it through IPoolable. For non-SVG views, the lot's source texture can be loaded
 * asynchronously into the renderer's shared material.
 */
using UnityEngine;

public class Furniture2Dview : MonoBehaviour, IPoolable
{
    public PoolableObjectsHelper Helper { get; set; }
    public Transform thisTransform => gameObject.transform;

    public void UpdateView(bool mirrored, float angle, bool dropCurrentAngel = false)
    {
        if (TryGetComponent(out SVGCounter counter))
        {
            counter.UpdateView(mirrored, angle, dropCurrentAngel);
        }
        else
        {
            SoftResetTransform(mirrored);
        }
    }

    public void UpdateView(bool mirrored)
    {
        if (TryGetComponent(out SVGCounter counter))
        {
            counter.UpdateView();
        }
        else
        {
            SoftResetTransform(mirrored);
        }
    }

    public void ResetAngle()
    {
        if (TryGetComponent(out SVGCounter counter))
        {
            counter.ResetAngle();
        }
        else
        {
            SoftResetTransform();
        }
    }

    /// <summary>
    /// Puts the view at the parent origin and sets the X scale to -1 when mirrored and 1 otherwise,
    /// replacing any earlier scale. Rotation is left unchanged.
    /// </summary>
    public void SoftResetTransform(bool mirrored = false)
    {
        DevDebug.Log($"{transform.parent!.name}\\SoftResetTransform-> mirrored: {mirrored}");
        thisTransform.localPosition = Vector3.zero;
        thisTransform.localScale = new Vector3(mirrored ? -1 : 1, 1, 1);
    }

    /// <summary>
    /// Does nothing for lots whose import is not done or for SVG views. Otherwise it starts a
    /// coroutine that waits for lot.Preload before assigning the texture.
    /// </summary>
    public void UdateSourceTextureFromLot(Lot lot)
    {
        if (!lot.ImportDone)
        {
            return;
        }

        if (TryGetComponent(out SVGCounter _))
        {
            return;
        }

        CommonHelper.RunCoroutine(UdateSourceTextureFromLotIE(lot));
    }

    private System.Collections.IEnumerator UdateSourceTextureFromLotIE(Lot lot)
    {
        yield return lot.Preload();
        // The texture goes on sharedMaterial, so every renderer that shares this material shows
        // it.
        GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", lot.sourceTexture);
    }
}
