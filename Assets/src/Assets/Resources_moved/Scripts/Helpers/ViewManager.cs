/*
 * Builds and configures the 2D plan views of furniture objects. CreateCounterView takes a
 * Furniture2Dview from the pool and replaces the object's previous view with it. Create2DView
 * makes either an empty object with a vector material for SVG plans or a textured plane, and
 * starts AssemblyCounter to fill it. AssemblyCounter loads the SVG through CreateSVGCounter and
 * falls back to the lot's raster texture if that fails, then waits for the scene before updating
 * the object's room and collider. The remaining methods read and write the s_ViewSvg option, which
 * holds a lot id, mirror flag and angle choosing an alternative SVG.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ViewManager
{
    /// <summary>
    /// Picks the lot from the s_ViewSvg option or the object's own lot, takes a view from the pool
    /// and keeps the old view's visibility. It then returns the old view to the pool and stores the
    /// new one in fc.counter.
    /// </summary>
    public static IEnumerator CreateCounterView(FurnitureControl fc, float shift = 0, bool mirrored = false)
    {
        bool SVG = GetSVGViewOption(fc, out string lotId, ref mirrored, out float angle);
        // An empty id from GetSVGViewOption means no SVG choice, so the object's own lot id is
        // used.
        if (lotId.Length < 1)
        {
            lotId = fc.lot.id;
        }

        GameObject view = (ObjectsPool.GetObject<Furniture2Dview>(new Furniture2DViewPoolHelper(fc, mirrored, SVG, mirrored, angle, lotId))).thisTransform.gameObject;
        view.SetActive(!fc.HiddenByGroup);
        if (view != null)
        {
            bool visible = true;
            if (fc.counter != null)
            {
                Renderer oldRen = fc.counter.GetComponent<Renderer>();
                // A previous view with no renderer counts as hidden.
                visible = oldRen != null && oldRen.enabled;
            }

            if (fc.counter != null)
            {
                ObjectsPool.ReturnObject(fc.counter.GetComponent<Furniture2Dview>());
            }
            fc.counter = view;


            var meshrenderer = fc.counter.GetComponent<MeshRenderer>();
            if (meshrenderer != null)
            {
                fc.mt = meshrenderer.sharedMaterial;
                meshrenderer.enabled = visible;
            }

            // With k=1 the view is raised by the object's height minus shift, e.g. scale y 2 and
            // shift 0.5 move it up 1.5; with k=0 it moves down by shift only.
            var k = 1f;
            if (fc.DummyShiftToDown)
            {
                k = 0;
            }
            DevDebug.Log($"2: svg : {SVG} | counter : {view}");

            view.layer = LayerMask.NameToLayer("Furniture");
            var viewPosition = Vector3.up * (fc.transform.localScale.y * k - shift);
            view.transform.Translate(viewPosition);

            fc.ChooseColor();
        }
        if (view == null)
        {
            Debug.LogError("Error create counter!");
            yield break;
        }

        yield return null;
        
        
    }

    /// <summary>
    /// For SVG, adds a child object with an unlit vector material; otherwise creates a textured
    /// plane. The content coroutine is started before the Furniture2Dview is added and returned, so
    /// the view may be empty at first.
    /// </summary>
    public static IPoolable Create2DView(Furniture2DViewPoolHelper furniture2DviewHelper)
    {
        bool SVG = furniture2DviewHelper.SVG;
        bool mirrored = furniture2DviewHelper.Mirrored;
        Transform fcTransform = furniture2DviewHelper.FurnitureControl.transform;
        GameObject view;
        if (SVG)
        {
            view = new GameObject("2D View");
            view.transform.SetParent(fcTransform);
            // Points the view's forward along the object's down axis, with its up along the
            // object's forward.
            view.transform.rotation = Quaternion.LookRotation(-fcTransform.up, fcTransform.forward);
            view.AddComponent<MeshRenderer>().sharedMaterial = new Material(MaterialsManager.ShUnlitVector);
        }
        else
        {
            view = CreateEmptyCounter(fcTransform, mirrored);
        }

        CommonHelper.RunCoroutine(AssemblyCounter(furniture2DviewHelper, view), null);

        Furniture2Dview component = view.AddComponent<Furniture2Dview>();
        DevDebug.Log(component.transform.parent);
        return component;
    }

    public static IEnumerator AssemblyCounter(Furniture2DViewPoolHelper furniture2DviewHelper, GameObject dummy)
    {
        GameObject counter = null;
        var furnitureControl = furniture2DviewHelper.FurnitureControl;
        bool SVG = furniture2DviewHelper.SVG;
        if (SVG)
        {
            yield return CreateSVGCounter(dummy, furniture2DviewHelper, (a) => { counter = a; });
        }
        

        // When the SVG path yields no counter, the dummy itself is used and given the lot's raster
        // texture after preloading.
        if (!SVG || counter == null)
        {
            counter = dummy;
            yield return furnitureControl.lot.Preload();
            if (counter != null)
            {
                counter.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", furnitureControl.lot.sourceTexture);
            }
        }

        // Waits until the current project reports its scene loaded, plus one frame; the Unity null
        // check then skips the update if the control was destroyed meanwhile.
        while (ProjectsManager.CurrentProject != null && !ProjectsManager.CurrentProject.SceneLoaded)
        {
            yield return null;
        }

        yield return null;
        if (furnitureControl)
        {
            furnitureControl.UpdateMyRoom();
            furnitureControl.CreateCollider();
        }
    }

    private static GameObject CreateEmptyCounter(Transform pobjTransform, bool mirrored)
    {
        // Half-size plane parented with identity local rotation; mirroring sets local x scale to
        // -1.
        var plane = FUtilities.CreatePlane(pobjTransform.position, Vector3.forward,
            new Material(MaterialsManager.ShColoredUnlitTransparentTextureRotation), 0f, "2D View",
            "dont_destroy_Counter", 0.5f, 0.5f);
        plane.transform.parent = pobjTransform;
        plane.transform.localRotation = Quaternion.identity;

        if (mirrored)
        {
            plane.transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            plane.transform.localScale = Vector3.one;
        }

        return plane;
    }

    /// <summary>
    /// Looks the lot up locally, then fetches it by id; an unknown lot, a failed fetch or a non-SVG
    /// lot passes null to callback. Otherwise attaches an SVGCounter to dummy, waits for it to load
    /// the SVG with flip and angle, and passes dummy back.
    /// </summary>
    private static IEnumerator CreateSVGCounter(GameObject dummy, Furniture2DViewPoolHelper furniture2DviewHelper, Action<GameObject> callback, bool useTexture = false)
    {
        var lotId = furniture2DviewHelper.LotId;
        bool flip = furniture2DviewHelper.Mirrored;
        float angle = furniture2DviewHelper.Angle;
        
        Lot lotView = CatalogObjectStatic.FindLotById(lotId);
        if (lotView == null)
        {
            yield return CatalogObjectStatic.GetLotsByIds(new List<string>() { lotId },
                (sres) =>
                {
                    if (sres.lots != null && sres.lots.Count > 0)
                    {
                        lotView = sres.lots[0];
                    }
                },
                (err) =>
                {
                    
                });
        }
        if (lotView == null || !lotView.IsSvg)
        {
            Debug.LogFormat("Can't find lot {0}", lotId);
            callback?.Invoke(null);
            yield break;
        }

        var svgCounter = dummy.AddComponent<SVGCounter>();
        svgCounter.ignoreSystemStrokeColor = lotView.HasModifier("IgnoreSystemStrokeColor");
        DevDebug.Log("CreateSVGCounter");
        yield return svgCounter.Init(lotView.SvgUrl, useTexture, flip, angle, lotView.SvgUrlMd5);

        callback?.Invoke(dummy);
    }

    /// <summary>
    /// Returns true with the stored lot id, mirror flag and angle when s_ViewSvg is set. Otherwise
    /// returns true with the object's own id and angle 0 when its lot is SVG, taking mirrored from
    /// a FurnitureControl, and false with an empty id in other cases. Being ref, mirrored keeps the
    /// caller's value when nothing sets it.
    /// </summary>
    public static bool GetSVGViewOption(SurfacedObject surf, out string lotId, ref bool mirrored, out float angle)
    {
        if (surf != null)
        {
            Hashtable hOpt = surf.GetOptionH("s_ViewSvg");
            if (hOpt != null)
            {
                lotId = CUtility.TryGetString(hOpt, "lotId", "");
                mirrored = CUtility.TryGetBool(hOpt, "mirrored");
                angle = CUtility.TryGetFloat(hOpt, "angle");
                return true;
            }
        }
        lotId = "";
        angle = 0;
        if (surf.lot != null && surf.lot.IsSvg)
        {
            if (surf as FurnitureControl != null)
            {
                mirrored = (surf as FurnitureControl).mirrored;
            }
            lotId = surf.lot.id;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stores the three values that GetSVGViewOption reads back.
    /// </summary>
    public static void SetSVGViewOption(SurfacedObject surf, string lotId, bool mirrored, float angle)
    {
        Hashtable obj = new Hashtable { { "lotId", lotId }, { "mirrored", mirrored }, { "angle", angle } };
        surf.SetOptionH("s_ViewSvg", obj);
    }

    public static void RemoveSVGViewOption(SurfacedObject surf)
    {
        surf.DeleteOption("s_ViewSvg");
    }

    /// <summary>
    /// Changes only an existing option; without s_ViewSvg nothing is stored.
    /// </summary>
    public static void UpdateSVGViewAngleOption(SurfacedObject surf, float angle)
    {
        if (surf != null)
        {
            Hashtable hOpt = surf.GetOptionH("s_ViewSvg");
            if (hOpt != null)
            {
                CUtility.TrySetValue(hOpt, "angle", angle);
                surf.SetOptionH("s_ViewSvg", hOpt);
            }
        }
    }

    /// <summary>
    /// Same as the angle update, for the mirror flag.
    /// </summary>
    public static void UpdateSVGViewMirrorOption(SurfacedObject surf, bool mirrored)
    {
        if (surf != null)
        {
            Hashtable hOpt = surf.GetOptionH("s_ViewSvg");
            if (hOpt != null)
            {
                CUtility.TrySetValue(hOpt, "mirrored", mirrored);
                surf.SetOptionH("s_ViewSvg", hOpt);
            }
        }
    }
}
