/*
 * Builds preview textures of scene objects by moving them under a temporary root, aiming a
 * temporary camera at their combined bounds and rendering to a texture. The synchronous overload
 * returns the texture directly. The coroutine overload adds post-processing and leaves its texture
 * in _texture2D. The POPObject overload first runs PrepareForPreview so instances are built, then
 * collects their transforms with GetTransformsForPreview, renders them, and reads the shared
 * field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Генератор превью для отдных моделей и групп <see cref="POPObject"/>
/// </summary>
public class PreviewManager
{
    private static bool ready;
    /// <summary>
    /// Last captured texture, written by CreateScreenShot and ScreenShot; the POPObject overload
    /// reads it right after the coroutine render finishes.
    /// </summary>
    private static Texture2D _texture2D;

    /// <summary>
    /// Set by the coroutine overload to the real bounds size of the rendered hierarchy, or
    /// Vector3.one when objects is null.
    /// </summary>
    private static Vector3 size;


    /// <summary> Создает превью на основании переданной геометрии есть metro камерой. Очень медленно!</summary>
    public static Texture2D CreatePreviewFor(List<Transform> objects, out Vector3 size, bool previewBelow = false)
    {
        // The out parameter hides the static field, so the caller gets Vector3.one when objects is
        // null.
        size = Vector3.one;
        if (objects == null)
        {
            return null;
        }

        Vector3 forwardBounds = Vector3.zero;
        GameObject root = new GameObject("Temp root");
        Dictionary<Transform, Transform> savedParents = new Dictionary<Transform, Transform>();
        for (int i = 0; i < objects.Count; i++)
        {
            if (i == 0)
            {
                forwardBounds = objects[i].forward;
            }
            else
            {
                // The running sum is renormalized at each step, so later objects weigh more:
                // forwards (1,0,0) and (0,0,1) give (0.707,0,0.707), and a third (1,0,0) then
                // gives about (0.924,0,0.383).
                forwardBounds = (forwardBounds + objects[i].forward).normalized;
            }

            // Each transform must appear once in the list, because Dictionary.Add throws on a
            // duplicate key.
            savedParents.Add(objects[i], objects[i].parent);
            objects[i].parent = root.transform;
        }

        // Shifts the group 5000 units along x, away from the rest of the scene. The same shift is
        // reversed after capture, before the parents are restored.
        root.transform.Translate(Vector3.right * 5000);
        // The heading is flattened so the camera orientation depends only on the horizontal
        // facing: (0.6,0.8,0) becomes (1,0,0).
        forwardBounds.y = 0;
        forwardBounds = forwardBounds.normalized;

        Camera cam = new GameObject("Tepm camera").AddComponent<Camera>();
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.white;
        cam.fieldOfView = 30;
        Bounds bounds = FUtilities.GetTrullyBoundsOfHierarchy(root);
        size = bounds.size;
        // size keeps the true extents. The framing bounds become a cube of side 0.85 × diagonal,
        // so a 2×1×2 object (diagonal 3) is framed as a 2.55 cube whatever its facing.
        bounds = new Bounds(bounds.center, Vector3.one * bounds.size.magnitude * 0.85f);
        cam.transform.position = bounds.center + Vector3.up;
        // The camera first looks straight down with -forwardBounds as its up, so the group's front
        // faces the bottom of the frame before the tilts below.
        cam.transform.rotation = Quaternion.LookRotation(-Vector3.up, -forwardBounds);
        CameraControl.MoveTillVisible(cam, bounds);
        // Tilts -75 degrees about the camera's right axis (-105 when previewBelow), then turns 45
        // degrees about world up around the bounds centre.
        cam.transform.RotateAround(bounds.center, cam.transform.right, previewBelow ? (-75 - 30f) : -75);
        cam.transform.RotateAround(bounds.center, Vector3.up, 45);

        // At quality 2 the result is 600×600 pixels.
        Texture2D tex = ScreenShotManager.CreateScreenShot(cam, 300, 300, 2);

        root.transform.Translate(-Vector3.right * 5000);
        for (int i = 0; i < objects.Count; i++)
        {
            // Original parents are restored from the dictionary only after the root is moved back,
            // so each object returns to its own position.
            objects[i].parent = savedParents[objects[i]];
        }

        GameObject.DestroyImmediate(root);
        GameObject.DestroyImmediate(cam.gameObject);
        return tex;
    }

    /// <summary>Создает превью на основании переданной геометрии есть современный рендер. На выходе даст текстуру через переменную.</summary>
    public static IEnumerator CreatePreviewFor(List<Transform> objects, bool previewBelow = false)
    {
        // Unlike the synchronous overload, this writes the static size field. It does not reset
        // _texture2D, so callers must read it only after a run with objects present.
        size = Vector3.one;
        if (objects == null)
        {
            yield break;
        }

        Vector3 forwardBounds = Vector3.zero;
        GameObject root = new GameObject("Temp root");
        Dictionary<Transform, Transform> savedParents = new Dictionary<Transform, Transform>();
        for (int i = 0; i < objects.Count; i++)
        {
            if (i == 0)
            {
                forwardBounds = objects[i].forward;
            }
            else
            {
                forwardBounds = (forwardBounds + objects[i].forward).normalized;
            }

            savedParents.Add(objects[i], objects[i].parent);
            objects[i].parent = root.transform;
        }

        root.transform.Translate(Vector3.right * 5000);
        forwardBounds.y = 0;
        forwardBounds = forwardBounds.normalized;

        Camera cam = new GameObject("Temp camera").AddComponent<Camera>();
        PostProcessLayer layer = cam.gameObject.AddComponent<PostProcessLayer>();
        // volumeLayer -1 sets every layer bit, so volumes on any layer affect the capture, and the
        // camera itself is the volume trigger.
        layer.Init((PostProcessResources)Resources.Load("PostProcessResources"));
        layer.volumeTrigger = cam.transform;
        layer.volumeLayer = -1;

        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.white;
        cam.fieldOfView = 30;
        Bounds bounds = FUtilities.GetTrullyBoundsOfHierarchy(root);
        size = bounds.size;
        bounds = new Bounds(bounds.center, Vector3.one * bounds.size.magnitude * 0.85f);
        cam.transform.position = bounds.center + Vector3.up;
        cam.transform.rotation = Quaternion.LookRotation(-Vector3.up, -forwardBounds);
        CameraControl.MoveTillVisible(cam, bounds);
        cam.transform.RotateAround(bounds.center, cam.transform.right, previewBelow ? (-75 - 30f) : -75);
        cam.transform.RotateAround(bounds.center, Vector3.up, 45);

        bool tempEdgeDetectValue = PostProcessingManager.EdgeDetectEnable;
        // Edge detection is forced on just for the capture, and the previous value is put back
        // afterwards.
        PostProcessingManager.EdgeDetectEnable = true;
        yield return CreateScreenShot(cam, 300, 300, 2);
        PostProcessingManager.EdgeDetectEnable = tempEdgeDetectValue;

        root.transform.Translate(-Vector3.right * 5000);
        for (int i = 0; i < objects.Count; i++)
        {
            objects[i].parent = savedParents[objects[i]];
        }

        // Waits a frame end before destroying the root and camera, after the capture has been
        // taken.
        yield return new WaitForEndOfFrame();
        GameObject.DestroyImmediate(root);
        GameObject.DestroyImmediate(cam.gameObject);
    }

    public static IEnumerator CreateScreenShot(Camera _cam, int _width, int _height, int _quality)
    {
        RenderTexture saveRT = _cam.targetTexture;
        // The texture is the requested size multiplied by _quality: 300, 300, 2 gives 600×600.
        Texture2D shot = new Texture2D(_width * _quality, _height * _quality, TextureFormat.RGB24, false);
        // The temporary target has a 24-bit depth buffer and 8 antialiasing samples, and uses the
        // same size as the texture so ReadPixels copies the full frame.
        _cam.targetTexture = RenderTexture.GetTemporary(shot.width, shot.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);

        RenderTexture.active = _cam.targetTexture;
        _cam.Render();
        shot.ReadPixels(new Rect(0, 0, shot.width, shot.height), 0, 0);

        yield return new WaitForEndOfFrame();

        // Apply uploads the pixels read before the frame end into the texture.
        shot.Apply();

        RenderTexture.active = null;
        FUtilities.ReleaseTargetTexture(_cam);

        shot.wrapMode = TextureWrapMode.Clamp;
        _texture2D = shot;
        // The camera's previous target texture is put back after FUtilities.ReleaseTargetTexture,
        // so the camera keeps its earlier output.
        _cam.targetTexture = saveRT;
    }

    /// <summary>
    /// Скриншот
    /// </summary>
    /// <param name="cam"></param>
    /// <returns></returns>
    public static IEnumerator ScreenShot(Camera cam)
    {
        yield return new WaitForEndOfFrame();
        // Sets ready only after the texture is stored.
        _texture2D = ScreenShotManager.CreateScreenShot(cam, 300, 300, 2);
        ready = true;
    }

    /// <summary> Запускает создание превью для данного <see cref="POPObject"/> </summary>
    public static IEnumerator CreatePreviewFor(POPObject pobj, System.Action<Texture2D> previewCallback, System.Action<Vector3> sizeCallback = null)
    {
        Debug.Log(string.Format("Start create preview for {0}", pobj.id));
        bool end = false;
        // The completion callback only raises a flag that the loop below polls.
        CommonHelper.RunCoroutine(PrepareForPreview(pobj), () =>
        {
            end = true;
        });

        float startTime = Time.realtimeSinceStartup;
        while (!end)
        {
            yield return null;
            // After 30 seconds of real time it stops waiting and renders whatever has loaded. This
            // is shorter than the 60-second limit inside the list preparation.
            if ((Time.realtimeSinceStartup - startTime) > 30)
            {
                Debug.Log("Timeout then prepare objects to preview!");
                break;
            }
        }

        List<Transform> transForPreview = GetTransformsForPreview(pobj);

        Texture2D tex = null;
        Vector3 size = Vector3.one;

        // Rendered geometry takes priority. Size is reported only for FurnitureControl; every
        // other case keeps Vector3.one.
        if (transForPreview.Count > 0)
        {
            yield return CreatePreviewFor(transForPreview);
            tex = _texture2D;
            if (pobj is FurnitureControl)
            {
                size = (pobj as FurnitureControl).Size;
            }
        }

        else if (pobj.lot != null)
        {
            // With no geometry, the lot's stored 300-pixel preview image is used instead.
            yield return pobj.lot.LoadPreviewImage(300);
            tex = pobj.lot.GetPreviewImage(300) as Texture2D;
        }

        // Both callbacks run on every path; tex is null when there is neither geometry nor a lot.
        previewCallback?.Invoke(tex);
        sizeCallback?.Invoke(size);
    }

    private static List<Transform> GetTransformsForPreview(POPObject pobj, bool includeFurniture = false)
    {
        List<Transform> trans = new List<Transform>();

        if (pobj == null)
        {
            return trans;
        }

        if (pobj is GroupControl)
        {
            List<POPObject> furns = (pobj as GroupControl).Furnitures;
            if (furns != null)
            {
                for (int i = 0; i < furns.Count; i++)
                {
                    // Group members are expanded recursively, so nested groups flatten into one
                    // list.
                    trans.AddRange(GetTransformsForPreview(furns[i]));
                }
            }
        }
        else if (pobj is Room)
        {
            if ((pobj as Room).floorGO != null)
            {
                trans.Add((pobj as Room).floorGO.transform);
            }

            if ((pobj as Room).plinthsCombine != null)
            {
                trans.Add((pobj as Room).plinthsCombine.transform);
            }

            List<GameObject> wallsGO = (pobj as Room).wallsGO;
            if (wallsGO != null)
            {
                for (int i = 0; i < wallsGO.Count; i++)
                {
                    if (wallsGO[i] != null)
                    {
                        trans.Add(wallsGO[i].transform);
                    }
                }
            }

            // The calls in this class leave includeFurniture false, so a room preview covers only
            // floor, plinths and walls.
            if (includeFurniture)
            {
                List<FurnitureControl> furns = (pobj as Room).GetFurnitures();
                if (furns != null)
                {
                    for (int i = 0; i < furns.Count; i++)
                    {
                        trans.AddRange(GetTransformsForPreview(furns[i]));
                    }
                }
            }
        }
        else if (pobj.instanceGO != null)
        {
            trans.Add(pobj.instanceGO.transform);
            if (pobj.instanceGO.TryGetComponent(out DoorRootChanger doorRoot) && doorRoot.root != null)
            {
                // A door with a separate root adds it too, so both parts are in the bounds and the
                // render.
                trans.Add(doorRoot.root.transform);
            }
        }
        return trans;
    }

    private static IEnumerator PrepareForPreview(POPObject pobj, bool includeFurniture = false)
    {
        if (pobj == null)
        {
            yield break;
        }
        if (pobj is GroupControl)
        {
            yield return PrepareForPreview((pobj as GroupControl).Furnitures);
        }
        else if (pobj is Room)
        {
            if (includeFurniture)
            {
                yield return PrepareForPreview((pobj as Room).GetFurnitures());
            }
        }
        else if (pobj.instanceGO == null)
        {
            if (pobj is FurnitureControl)
            {
                CommonHelper.RunCoroutine((pobj as FurnitureControl).InstanceGO());
                while (!(pobj as FurnitureControl).loaded)
                {
                    yield return null;
                }
            }
            else if (pobj is RoofObject)
            {
                yield return (pobj as RoofObject).Build3D();
            }
        }
    }

    private static IEnumerator PrepareForPreview(List<FurnitureControl> furns)
    {
        // Copies the furniture into a List<POPObject> to reuse the generic overload.
        List<POPObject> pops = new List<POPObject>();
        pops.AddRange(furns);
        yield return PrepareForPreview(pops);
    }

    private static IEnumerator PrepareForPreview(List<POPObject> pobjs)
    {
        if (pobjs == null)
        {
            yield break;
        }

        int prepared = 0;
        for (int i = 0; i < pobjs.Count; i++)
        {
            // Every object is prepared in parallel, and each completion increments prepared.
            CommonHelper.RunCoroutine(PrepareForPreview(pobjs[i]), () =>
            {
                ++prepared;
            });
        }
        float startTime = Time.realtimeSinceStartup;
        while (prepared < pobjs.Count)
        {
            yield return null;
            // Gives up after 60 seconds even if some objects never finish.
            if ((Time.realtimeSinceStartup - startTime) > 60)
            {
                break;
            }
        }
    }
}
