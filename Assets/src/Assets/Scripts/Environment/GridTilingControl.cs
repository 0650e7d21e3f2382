/*
 * Keeps the tiling of this object's own material in step with an orthographic camera's zoom, so
 * the grid texture keeps a similar on-screen density. Update1 compares the camera's orthographic
 * size with the last size it saw and recomputes tiling only when it differs. Tiling is rounded up
 * to a multiple of step and divided by the object's x scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridTilingControl : MonoBehaviour {

    private Material mat;

    public Camera cam;

    float oldOS;

	void Start () {
        // Renderer.material gives this renderer its own material instance, so tiling changes don't
        // touch other objects sharing the asset.
        mat = GetComponent<Renderer>().material;
	}

    private void Update1()
    {

        if (!cam.orthographic)
        {
            return;
        }
        if (oldOS != cam.orthographicSize)
        {
            OnOrthoChange(cam.orthographicSize);
            oldOS = cam.orthographicSize;
        }
    }

    public float baseTiling = 100f;
    public float step = 100f;

    public float kScale = 1f;

    void OnOrthoChange(float size)
    {
        kScale = 1f / transform.localScale.x;
        // Example: baseTiling 100, step 100, size 3, localScale.x 2 gives 100/3 ≈ 33.3, then /100
        // ≈ 0.33, ceil to 1, times 100 is 100, times 0.5 is 50.
        SetupTiling(Mathf.Ceil((baseTiling / size) / step) * step * kScale);
    }

    void SetupTiling(float val)
    {
        mat.mainTextureScale = new Vector2(val, val);
    }

    void UpdateTiling()
    {
        Vector3 sz = FUtilities.GetBoundsOfHierarchy(gameObject).size;
        SetupTiling(sz.x);
    }
    void SetupSize(float size)
    {
        transform.localScale = new Vector3(size * kScale, 1f, size * kScale);
        mat.mainTextureScale = new Vector2(size, size);
    }

    void SetupSize(Vector2 size)
    {
        transform.localScale = new Vector3(size.x * kScale, 1f, size.y * kScale);
        mat.mainTextureScale = new Vector2(size.x, size.y);
    }
    
}
