/*
 * Finds loaded materials, meshes, cubemaps and 2D textures that nothing in the scene references,
 * and destroys them over several frames from a coroutine. CalculateInfo stores the loaded assets
 * and their possible users in static arrays. TryFreeResources passes each candidate, with those
 * users, to the ResourceCollectorStatic.UsedInScene overloads and destroys every one reported
 * unused, yielding a frame after each destroy. Materials are fetched again before cubemaps and
 * textures are checked, so materials destroyed earlier no longer count as users.
 * TryFreeAll3DTextures runs that pass and then destroys every texture it gathered, whether used or
 * not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class ResourceCollector : MonoBehaviour
{
    /// <summary>
    /// Raised at the end of a completed pass, never when the pass is disabled or already running.
    /// </summary>
    public static Action OnFreeResourceDone;
    /// <summary>
    /// Raised once the mesh pass finishes, before cubemaps and 2D textures are checked.
    /// </summary>
    public static Action OnFreeMeshResourceDone;

    static Renderer[] renderersInScene = null;
    static Material[] materialsInScene = null;
    static List<Texture> texturesInScene = null;
    static MeshFilter[] meshFiltersInScene = null;
    static MeshCollider[] meshCollidersInScene = null;
    static Mesh[] meshesInScene = null;
    static Cubemap[] cubemapsInScene = null;
    static Texture2D[] texture2DsInScene = null;
    static TextMeshPro[] textMeshProsInScene = null;
    static Sprite[] images = null;
    static UnityEngine.UI.Graphic[] graphicsInScene = null;
    /// <summary>
    /// Makes a second TryFreeResources started during a pass exit at once; it is cleared only when
    /// a pass completes.
    /// </summary>
    static bool inWork = false;

    /// <summary>
    /// While false, TryFreeResources only logs the total object count and frees nothing.
    /// </summary>
    public static bool Enabled { get; set; }

    /// <summary>
    /// Materials, textures, cubemaps, 2D textures and TextMeshPro objects come from
    /// FindObjectsOfType without inactive objects, meshes include inactive ones, and mesh filters
    /// and colliders come from Resources.FindObjectsOfTypeAll, which also returns components not
    /// placed in the scene.
    /// </summary>
    static void CalculateInfo()
    {
        materialsInScene = FindObjectsOfType(typeof(Material)) as Material[];
        var ts = FindObjectsOfType(typeof(Texture)) as Texture[];
        texturesInScene = new List<Texture>();
        texturesInScene.AddRange(ts);
        // Added only so that TryFreeAll3DTextures also destroys this texture; the usage checks
        // never read texturesInScene.
        if (BrowserAPI.RenderedTexture != null)
        {
            texturesInScene.Add(BrowserAPI.RenderedTexture);
        }
        meshFiltersInScene = Resources.FindObjectsOfTypeAll<MeshFilter>();
        meshCollidersInScene = Resources.FindObjectsOfTypeAll<MeshCollider>();

        meshesInScene = FindObjectsOfType(typeof(Mesh), true) as Mesh[];
        cubemapsInScene = FindObjectsOfType(typeof(Cubemap)) as Cubemap[];
        texture2DsInScene = FindObjectsOfType(typeof(Texture2D)) as Texture2D[]; ;
        textMeshProsInScene = FindObjectsOfType(typeof(TextMeshPro)) as TextMeshPro[];

        // With a UIRoot, sprites come only from its Image components (null sprites dropped) and
        // Graphics from its children, inactive ones included; without one, every loaded Sprite and
        // active Graphic is used.
        GameObject _uiRoot = GameObject.FindGameObjectWithTag("UIRoot");
        if(_uiRoot != null)
        {
            images = _uiRoot.GetComponentsInChildren<UnityEngine.UI.Image>(true).Select(x => x.sprite).Where(s => s != null).ToArray();
            graphicsInScene = _uiRoot.GetComponentsInChildren<UnityEngine.UI.Graphic>(true);
        }
        else
        {
            images = FindObjectsOfType(typeof(Sprite)) as Sprite[];
            graphicsInScene = FindObjectsOfType(typeof(UnityEngine.UI.Graphic)) as UnityEngine.UI.Graphic[];
        }

        GameObject[] _rootObjects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
        GameObject _default2DObjectRoot = GameObject.Find("Root 2D Object");
        GameObject _default3DObjectRoot = GameObject.Find("Root 3D Object");
        // Renderers are gathered from every active-scene root including inactive children; with no
        // roots, every loaded Renderer is used instead.
        if (_rootObjects != null && _rootObjects.Length > 0)
        {
            Renderer[] arr = null;
            List<Renderer> rendList = new List<Renderer>();
            for (int i = 0; i < _rootObjects.Length; i++)
            {
                arr = _rootObjects[i].GetComponentsInChildren<Renderer>(true);
                rendList.AddRange(arr);
            }
            renderersInScene = rendList.ToArray();
        }
        else
        {
            renderersInScene = Resources.FindObjectsOfTypeAll<Renderer>();
        }
    }

    /// <summary>
    /// For example, a smoothDeltaTime of 0.016 gives 62.5, truncated to 62.
    /// </summary>
    public static int Framerate => (int)(1f / Time.smoothDeltaTime);

    public static IEnumerator TryFreeResources()
    {
        if (!Enabled)
        {
            var objects = FindObjectsOfType<UnityEngine.Object>(true);
            Debug.LogWarning($"TryFreeResources: DISABLED! Total object count: {objects.Length}");
            yield break;
        }

        if (inWork) yield break;
        inWork = true;

        CalculateInfo();
        // One frame passes between taking the snapshot and the first destroy.
        yield return null;

        for (int i = 0; i < materialsInScene.Length; i++)
        {
            if (materialsInScene[i] == null) continue;
            if (!ResourceCollectorStatic.UsedInScene(materialsInScene[i], renderersInScene, graphicsInScene))
            {
                Destroy(materialsInScene[i]);
                yield return null;
            }
        }
        yield return null;

        for (int i = 0; i < meshesInScene.Length; i++)
        {
            if (meshesInScene[i] == null) continue;
            if (!ResourceCollectorStatic.UsedInScene(meshesInScene[i], meshFiltersInScene, meshCollidersInScene, textMeshProsInScene))
            {
                Destroy(meshesInScene[i]);
                yield return null;
            }
        }

        OnFreeMeshResourceDone?.Invoke();

        yield return null;
        
        // Materials destroyed above are gone after the yields, so the cubemap and texture checks
        // see only the surviving materials.
        materialsInScene = FindObjectsOfType(typeof(Material)) as Material[];

        for (int i = 0; i < cubemapsInScene.Length; i++)
        {
            if (cubemapsInScene[i] == null) continue;
            if (!ResourceCollectorStatic.UsedInScene(cubemapsInScene[i], materialsInScene))
            {
                Destroy(cubemapsInScene[i]);
                yield return null;
            }
        }
        yield return null;

        for (int i = 0; i < texture2DsInScene.Length; i++)
        {
            if (texture2DsInScene[i] == null) continue;
            if (!ResourceCollectorStatic.UsedInScene(texture2DsInScene[i], materialsInScene, images))
            {
                Destroy(texture2DsInScene[i]);
                yield return null;
            }
        }

        yield return null;
        yield return null;
        yield return null;

        inWork = false;
        OnFreeResourceDone?.Invoke();
    }

    public static IEnumerator TryFreeAll3DTextures()
    {
        bool end = false;

        // The loop below waits until the callback given to CommonHelper.RunCoroutine sets end.
        CommonHelper.RunCoroutine(TryFreeResources(), () =>
        {
            end = true;
        });

        while (!end) yield return null;

        // If the pass exited early, CalculateInfo did not run, so these arrays are null or left
        // over from an earlier pass.
        UnityEngine.Object[] objects = texturesInScene?.ToArray();
        DestroyObjects(objects);
        yield return null;
        
        objects = texture2DsInScene;
        DestroyObjects(objects);
        yield return null;

        objects = LoadManager.LoadedTextures;
        DestroyObjects(objects);
        GC.Collect();
    }

    public static IEnumerator TryFreeAll2DTextures()
    {
        yield return null;

        UnityEngine.Object[] objects = LoadManager.LoadedTextures;
        DestroyObjects(objects);
        GC.Collect();
    }

    /// <summary>
    /// DestroyImmediate removes each object at once instead of at the end of the frame; a null
    /// array is ignored.
    /// </summary>
    static void DestroyObjects(UnityEngine.Object[] objects)
    {
        if (objects == null) return;

        for (int i = 0; i < objects.Length; i++)
        {
            DestroyImmediate(objects[i]);
        }
    }
}
