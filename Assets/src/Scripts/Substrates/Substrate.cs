/*
 * Controls a flat image plane placed on a floor, with position, yaw, scale and visibility. These
 * values are saved to and restored from FSSubstrate. Scale follows the image's aspect ratio:
 * onLoadScale holds the base size set when an image or saved state arrives, and SetupScale
 * multiplies that base by a calibration factor. SetUrl records the URL with the owning floor's
 * flat, then loads the texture asynchronously, and SetImage applies it when it arrives.
 */
using System;
using UnityEngine;


public class Substrate : MonoBehaviour
{
    public bool Show
    {
        get { return Renderer.enabled; }
    }
    public float Angle
    {
        get { return transform.eulerAngles.y; }
    }
    public string Url
    {
        get { return url; }
    }
    public MeshRenderer Renderer
    {
        get
        {
            if (renderer == null)
                renderer = GetComponent<MeshRenderer>();
            return renderer;
        }
    }
    public Collider Collider
    {
        get
        {
            if (_collider == null)
                _collider = GetComponent<Collider>();
            return _collider;
        }
    }
    /// <summary>
    /// Gives the length of the plane's x–z scale diagonal; for a scale of (3, 1, 4) this is 5.
    /// </summary>
    public float TransformScale
    {
        get
        {
            if (transform == null)
                return 1;
            return Mathf.Sqrt(transform.localScale.z * transform.localScale.z + transform.localScale.x * transform.localScale.x);
        }
    }
    /// <summary>
    /// Works from the centre position and half the local scale on each axis, ignoring rotation. A
    /// centre of (10, 0, 10) with scale (4, 1, 2) gives (8, 11).
    /// </summary>
    public Vector2 TransformLeftBottomCorner
    {
        get
        {
            if (transform == null)
                return Vector2.zero;
            return new Vector2(transform.position.x - transform.localScale.x * 0.5f, transform.position.z + transform.localScale.z * 0.5f);
        }
    }
    public Vector3 p1, p2;
    public Floor myFloor;
    public Texture image;
    Collider _collider;
    MeshRenderer renderer;
    Vector3 onLoadScale = Vector3.one;
    float prevSc = 1;
    float scaleWas = 1;
    string url;
    public static Color NormalColor
    {
        get
        {
            return new Color(0.2388059f, 0.2388059f, 0.2388059f, 0.5411765f);
        }
    }
    public static Color PlanColor
    {
        get
        {
            return Color.gray;
        }
    }

    /// <summary>
    /// Creates a plane 0.1 above the origin at five times unit scale, on the "Substrate" layer and
    /// tag. Its BoxCollider starts disabled until SetShow(true) enables it.
    /// </summary>
    public static Substrate CreateNew()
    {
        Material material = new Material(Shader.Find("Legacy Shaders/Transparent/VertexLit"));
        material.color = NormalColor;
        material.SetColor("_Emission", new Color(0.3921569f, 0.3921569f, 0.3921569f, 1));
        GameObject plane = FUtilities.CreatePlane(Vector3.up * 0.1f, Vector3.zero, material, 0f, "Substrate", "Generic", 0.5f, 0.5f);
        plane.transform.localScale = 5 * Vector3.one;
        plane.layer = LayerMask.NameToLayer("Substrate");
        plane.tag = "Substrate";
        plane.AddComponent<BoxCollider>().enabled = false;
        return plane.AddComponent<Substrate>();
    }

    /// <summary>
    /// Restores angle, points and position, and keeps the saved scale in prevSc. If an image is
    /// already present, the x scale is rebuilt from its aspect ratio. Only the renderer is toggled
    /// here; the collider keeps its current state.
    /// </summary>
    public void UpdateFromFS(FSSubstrate fs)
    {
        if (fs == null)
            return;
        SetAngle(fs.angle);
        p1 = fs.p1;
        p2 = fs.p2;
        transform.localPosition = fs.position;
        prevSc = fs.scale;
        if (image != null)
        {
            float newImageWidth = (float)image.width / (float)image.height;
            onLoadScale = transform.localScale = new Vector3(newImageWidth * prevSc, 1, prevSc);
        }
        Renderer.enabled = fs.show;
        url = fs.url;
    }

    /// <summary>
    /// Saves only the z scale, because UpdateFromFS rebuilds the x scale from the image's aspect
    /// ratio.
    /// </summary>
    public FSSubstrate SerializeToFS()
    {
        return new FSSubstrate()
        {
            scale = transform.localScale.z,
            angle = Angle,
            position = transform.localPosition,
            p1 = p1,
            p2 = p2,
            show = Renderer.enabled
        };
    }
    /// <summary>
    /// The factor builds on the previous one: with scaleWas 1, len 3 and realDist 6, the new factor
    /// is 0.5 and the scale becomes half of onLoadScale. A stored factor of 0 is treated as 2. A
    /// realDist of 0 is not checked.
    /// </summary>
    public void SetupScale(float len, float realDist)
    {
        if (len <= 0)
        {
            Debug.LogWarning("Enter wrong len: " + len);
            return;
        }
        float newLen = len;
        float prevLen = scaleWas;
        if (prevLen == 0)
            prevLen = 2;
        scaleWas = newLen * prevLen / realDist;
        transform.localScale = onLoadScale * scaleWas;
        prevSc = transform.localScale.z;
    }

    /// <summary>
    /// Writes the texture into the renderer's shared material, so any renderer using the same
    /// material changes too. With a 2000×1000 image and prevSc 5, the scale becomes (10, 1, 5). A
    /// null image clears the texture and leaves the scale unchanged.
    /// </summary>
    public void SetImage(Texture _image)
    {
        image = _image;
        Renderer.sharedMaterial.mainTexture = _image;
        if (image == null)
            return;
        float newImageWidth = (float)image.width / (float)image.height;
        onLoadScale = transform.localScale = new Vector3(newImageWidth * prevSc, 1, prevSc);
        prevSc = transform.localScale.z;
    }

    /// <summary>
    /// An empty URL hides the plane and records nothing. Otherwise myFloor must be set, because the
    /// URL is first stored on the floor's flat. The URL is then passed through GetImageSize before
    /// loading. The callback is handed to RunCoroutine together with the load.
    /// </summary>
    public void SetUrl(string _url, bool loadAndSetup = true, System.Action callback = null)
    {
        if (string.IsNullOrEmpty(_url))
        {
            SetShow(false);
            return;
        }
        myFloor.myFlat.StoreImageToSubstrates(_url, myFloor.id);
        url = FUtilities.GetImageSize(_url, 8192, 8192);
        if (loadAndSetup)
        {
            // The 1×1 placeholder makes an UpdateFromFS call that arrives before loading finishes
            // use an aspect ratio of 1.
            if (image == null)
                image = new Texture2D(1, 1);
            Debug.Log($"Start load substrate from: {url}");

            CommonHelper.RunCoroutine(LoadManager.LoadTexture(url, SetImage), callback);
        }
    }

    public void SetAngle(float an)
    {
        transform.rotation = Quaternion.Euler(0, an, 0);
    }
    public void SetShow(bool _show)
    {
        Collider.enabled = Renderer.enabled = _show;
    }

    /// <summary>
    /// Recentres the plane at 0.1 height with no rotation. The current scale becomes the new base,
    /// so later SetupScale calls scale from here.
    /// </summary>
    public void Reset()
    {
        transform.localPosition = new Vector3(SpaceLimiter.Center.x, 0.1f, SpaceLimiter.Center.z);
        SetAngle(0);
        onLoadScale = transform.localScale;
    }
}
