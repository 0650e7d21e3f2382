using UnityEngine;

// The eyedropper of the color chooser: while enabled, PickedColor is the color of the 3D surface under the mouse
// (its texture's pixel at the hit point times its material's color).
public class ScreenPicker : MonoBehaviour
{
    static ScreenPicker picker;

    public static bool Enabled { get; private set; }
    public static Color PickedColor { get; private set; } = Color.white;

    public static void EnablePicker()
    {
        if (picker == null)
        {
            // One shared picker object is created on first use and reused after that.
            picker = new GameObject("ScreenPicker").AddComponent<ScreenPicker>();
        }
        picker.enabled = true;
    }

    public static void DisablePicker()
    {
        // Enabled turns true again only in Update, so it stays false until the picker has run for
        // one frame.
        Enabled = false;
        if (picker != null)
        {
            Destroy(picker.gameObject);
            picker = null;
        }
    }

    void Update()
    {
        Camera cam = CCamera.current;
        if (cam != null)
        {
            RaycastHit hit;
            if (Physics.Raycast(cam.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000f, URGui.mask3D))
            {
                // A miss keeps the colour picked last.
                PickedColor = ColorOf(hit);
            }
        }
        Enabled = true;
    }

    static Color ColorOf(RaycastHit hit)
    {
        Renderer r = hit.collider != null ? hit.collider.GetComponent<Renderer>() : null;
        if (r == null || r.sharedMaterial == null)
        {
            // A surface without a renderer or material also keeps the colour picked last.
            return PickedColor;
        }
        Material mat = r.sharedMaterial;
        Color col = mat.HasProperty("_Color") ? mat.color : Color.white;
        Texture2D tex = mat.mainTexture as Texture2D;
        if (tex != null)
        {
            // Unity fills textureCoord only for mesh colliders; other colliders give (0,0).
            Vector2 uv = hit.textureCoord;
            col *= tex.GetPixelBilinear(uv.x, uv.y);
        }
        // The picked colour is always opaque, whatever the material's alpha.
        col.a = 1f;
        return col;
    }
}
