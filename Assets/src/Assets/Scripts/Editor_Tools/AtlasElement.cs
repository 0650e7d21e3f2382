/*
 * Maps one quad's camera-local position to a pixel rectangle in a square atlas and copies the
 * texture's pixels there, clipped to the atlas edges. Recalc turns the position into the texture's
 * bottom-left pixel. It then treats each axis as fully inside, cut on the low side or cut on the
 * high side, and fills the matching source rectangle (blockImage) and destination rectangle
 * (blockInAtlas). PutPixelsToAtlas recalculates and then copies from one rectangle to the other.
 */
using UnityEngine;

public class AtlasElement: MonoBehaviour
{
    public Transform go;
    public Texture2D image;
    public Vector2 position;
    public Rect blockImage;
    public Rect blockInAtlas;
    public Vector2 scale;
    public float angle;
    public bool isInAtlas = true;

    public static AtlasElement Create(GameObject _go, Texture2D tex, int atlasSize)
    {
        AtlasElement ae = _go.AddComponent<AtlasElement>();
        ae.go = _go.transform;
        ae.image = tex;
        ae.scale = Vector2.one;
        ae.angle = 0;
        ae.Recalc(atlasSize);
        return ae;
    }

    void Awake()
    {
        go = transform;
    }
   
    public void Recalc(float atlasSize)
    {
        // The centre times atlasSize, plus half the atlas, minus half the image: with atlasSize
        // 1024 and a 256-wide image, x 0 gives 384 and x -0.5 gives -128. The quad's scale does
        // not enter, so pixels are copied at the texture's own size.
        position = new Vector2((int)(go.localPosition.x * atlasSize + 0.5f * atlasSize) - image.width / 2, (int)(go.localPosition.y * atlasSize + 0.5f * atlasSize) - image.height / 2); 

        blockInAtlas = new Rect(Mathf.Abs(position.x), Mathf.Abs(position.y), 1, 1);
        blockImage = new Rect();

        // Entirely off the atlas on some side; blockImage stays empty and PutPixelsToAtlas skips
        // the element.
        if (position.x < -image.width || position.x > atlasSize || position.y < -image.height || position.y > atlasSize)
        {
            isInAtlas = false;
            Debug.Log("Wrong position " + position);
            return;
        }


        //calc width
        if (position.x < 0)
        {
            // Cut on the left: with x -128 and width 256, 128 columns starting at image column 128
            // go to atlas column 0.
            blockInAtlas.width = image.width + position.x;
            blockImage.width = blockInAtlas.width;
            blockImage.x = image.width - blockInAtlas.width;
            blockInAtlas.x = 0;
        }
        else if (position.x > atlasSize - image.width)
        {
            // Cut on the right: with x 900 in a 1024 atlas, 124 columns starting at image column 0
            // are copied.
            blockInAtlas.width = atlasSize - position.x;
            blockImage.width = blockInAtlas.width;
            blockImage.x = 0;
        }
        else
        {
            blockInAtlas.width = image.width;
            blockImage.width = image.width;
        }

        //calc height
        if (position.y < 0)
        {
            blockInAtlas.height = image.height + position.y;
            blockImage.height = blockInAtlas.height;
            blockImage.y = image.height - blockImage.height;
            blockInAtlas.y = 0;
        }
        else if (position.y > atlasSize - image.height)
        {
            blockInAtlas.height = atlasSize - position.y;
            blockImage.height = blockInAtlas.height;
            blockImage.y = 0;
        }
        else
        {
            blockInAtlas.height = image.height;
            blockImage.height = image.height;
        }
        isInAtlas = true;
    }

    public void ToDefault(float atlasSize)
    {
        scale = Vector2.one;
        angle = 0;
        Recalc(atlasSize);
        transform.localScale = new Vector3(image.width/atlasSize, image.height/atlasSize, 1f);
    }

    public Color[] GetPixels(int atlasSize)
    {
        return image.GetPixels((int)blockImage.x, (int)blockImage.y, (int)blockImage.width, (int)blockImage.height);
    }

    public void PutPixelsToAtlas(Texture2D atlas)
    {
        // Passes the atlas width as atlasSize, so the atlas is taken to be square.
        Recalc(atlas.width);
        if (isInAtlas == false)
            return;
        atlas.SetPixels((int)blockInAtlas.x, (int)blockInAtlas.y, (int)blockInAtlas.width, (int)blockInAtlas.height, GetPixels(atlas.width));
    }
}
