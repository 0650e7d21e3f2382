using UnityEngine;

// Plays a sprite sheet on a mesh (objects named "..._uva_ROWS_COLUMNS_SHIFT_FPS"): the texture is cut in
// rowCount x columnCount frames, shown one after another from the frame "shift" at framePerSecond.
public class UVAnimator : MonoBehaviour
{
    public int rowCount = 1;
    public int columnCount = 1;
    public int shift = 0;
    public float framePerSecond = 10f;

    Renderer myRenderer;
    Vector2 frameSize = Vector2.one;
    int framesCount = 1;
    float time;

    /// <summary>
    /// Must be called before anything is shown. Until then myRenderer is null and Update does
    /// nothing. Rows and columns are clamped to at least 1, so framesCount is never 0.
    /// </summary>
    public void Init()
    {
        rowCount = Mathf.Max(1, rowCount);
        columnCount = Mathf.Max(1, columnCount);
        framesCount = rowCount * columnCount;
        // Example: 2 rows and 4 columns give 8 frames of size (0.25, 0.5) in UV space.
        frameSize = new Vector2(1f / columnCount, 1f / rowCount);
        myRenderer = GetComponent<Renderer>();
        time = 0f;
        SetFrame(0);
    }

    void Update()
    {
        if (myRenderer == null || framePerSecond <= 0f)
            return;
        time += Time.deltaTime;
        SetFrame((int)(time * framePerSecond));
    }

    void SetFrame(int frame)
    {
        if (myRenderer == null || myRenderer.sharedMaterial == null)
            return;
        // Wraps the frame into range, including a negative shift. Example: 8 frames, frame 3 and
        // shift 6 give (3 + 6) % 8 = 1.
        int idx = (frame + shift) % framesCount;
        if (idx < 0) idx += framesCount;
        int column = idx % columnCount;
        int row = idx / columnCount;
        // frames go from the top left corner, texture coordinates from the bottom left
        Vector2 offset = new Vector2(column * frameSize.x, 1f - (row + 1) * frameSize.y);
        // Writes to sharedMaterial, so every renderer using this material shows the same frame.
        myRenderer.sharedMaterial.mainTextureScale = frameSize;
        myRenderer.sharedMaterial.mainTextureOffset = offset;
    }
}
