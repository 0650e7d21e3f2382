using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// One panorama (environment) of the flat in the panoramas list of PanoramaUI: its caption and preview,
// whether it is the chosen one (myToggle) and whether it is shown in 3D (eye_toggle).
public class EnvUIController : MonoBehaviour
{
    public PanoramaControl myPano;
    public Toggle myToggle;
    public Toggle eye_toggle;
    public TextMeshProUGUI caption;
    public Image preview;
    public bool fromCatalog;

    private void Awake()
    {
        if (eye_toggle != null)
            eye_toggle.onValueChanged.AddListener(OnEyeToggle);
    }

    public void SetEnv(PanoramaControl _pc)
    {
        myPano = _pc;
        if (myPano == null)
            return;
        // A panorama counts as taken from the catalog if its flag is set or it carries a
        // "fromCatalog" option.
        fromCatalog = myPano.fromCatalog || myPano.HasOption("fromCatalog");
        if (caption != null)
            caption.text = myPano.caption;
        UpdateToggles();
        CommonHelper.RunCoroutine(UpdatePreview());
    }

    public void UpdateToggles()
    {
        if (myPano != null && eye_toggle != null)
            eye_toggle.SetIsOnWithoutNotify(!myPano.Hidden);
    }

    // the preview of the lot set on the panorama's surface
    public IEnumerator UpdatePreview()
    {
        // Without an "environment" material lot the old preview image stays as it was.
        if (myPano == null || preview == null)
            yield break;
        MatModContainer mmc = myPano.GetMatWithId("environment");
        Lot lot = mmc != null ? mmc.lot : null;
        if (lot == null)
            yield break;
        yield return lot.LoadPreviewImage(100);
        // Checked again after the wait, since the row may have been destroyed while the image
        // loaded.
        if (preview != null && lot.GetPreviewImage(100) != null)
            FUtilities.SetTextureToImage(preview, lot.GetPreviewImage(100) as Texture2D);
    }

    void OnEyeToggle(bool _show)
    {
        if (myPano != null)
            myPano.Hidden = !_show;
    }
}
