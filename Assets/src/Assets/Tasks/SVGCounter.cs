/*
 * Draws an SVG on a child of its parent object, either as a mesh in this object's MeshFilter or as
 * a texture on its MeshRenderer's shared material, sized to the parent's X and Z scale. Init
 * loads, parses and measures the SVG once. Each update then restyles strokes from
 * StrokeManagher.TypesLine, scales the parsed shapes in place and tessellates them. Because the
 * scaling accumulates, svgBaseSize holds the geometry's current size, and currentAngle holds the
 * total rotation applied in mesh mode. Instances register in a static list on Start and leave it
 * on OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.SceneManagement;
using VectorUtils = Unity.VectorGraphics.VectorUtils;
using VectorShape = Unity.VectorGraphics.Shape;

/// <summary>
/// Renders an SVG file onto its object as a mesh or as a texture.
/// </summary>
public class SVGCounter : MonoBehaviour
{
    public string url;
    public byte[] data = null;
    public bool flipYAxis = false;
    public bool useTexture = false;

    public bool ignoreSystemStrokeColor = false;
    /// <summary>
    /// Fallback used when no bytes were supplied or downloaded: a 100x100 viewBox filled by one
    /// rectangle.
    /// </summary>
    private const string WhiteBox =
@"<svg viewBox=""0 0 100 100"" xmlns=""http://www.w3.org/2000/svg""> <rect width=""100"" height=""100"" /> </svg>";

    public VectorUtils.TessellationOptions tessOptions = new VectorUtils.TessellationOptions
    {
        StepDistance = 100f,
        MaxCordDeviation = 0.5f,
        MaxTanAngleDeviation = 0.1f,
        SamplingStepSize = 0.01f
    };

    private SVGParser.SceneInfo sceneInfo;

    private float currentAngle = 0;
    public float CurrentAngle { get { return currentAngle; } }

    /// <summary>
    /// Shapes already styled and scaled during the current GetGeoms call, so a shape reachable
    /// through several nodes is scaled only once per call.
    /// </summary>
    private List<VectorShape> applyedShapes;

    /// <summary>
    /// Current geometry size in units of 100 SVG pixels; after each update it becomes the size the
    /// shapes were scaled to.
    /// </summary>
    private Vector2 svgBaseSize = Vector2.one;
    public Vector2 Scale { get; private set; }
    public Vector2 SourceSize { get { return sceneInfo.SceneViewport.size; } }

    private static List<SVGCounter> svgCounters = new List<SVGCounter>();
    /// <summary>
    /// Returns null, not an empty array, when no instance is registered.
    /// </summary>
    public static SVGCounter[] SVGCounters
    {
        get
        {
            if (svgCounters == null || svgCounters.Count <= 0)
            {
                return null;
            }
            return svgCounters.ToArray();
        }
    }

    void Start()
    {
        if (svgCounters != null)
        {
            svgCounters.AddIfNotContains(this);
        }
    }

    /// <summary>
    /// Unity's overridden OnDestroy.
    /// </summary>
    void OnDestroy()
    {
        if (svgCounters != null)
        {
            svgCounters.Remove(this);
        }
    }

    /// <summary>
    /// Taken from the parent: the absolute X scale and the Z scale with its sign kept.
    /// </summary>
    private Vector2 TargetSize
    {
        get
        {
            return new Vector2(
                Mathf.Abs(transform.parent.localScale.x),
                transform.parent.localScale.z);
        }
    }

    /// <summary>
    /// Bytes already in data are used as they are; otherwise they are downloaded, and if data is
    /// still null the WhiteBox markup is used. The parse result is kept for all later updates, and
    /// flip reaches UpdateView as its mirrored argument.
    /// </summary>
    public IEnumerator Init(string svgFile, bool _useTexture, bool flip, float _angle, string svgFileMd5)
    {
        url = svgFile;
        useTexture = _useTexture;

        if (data == null)
        {
            yield return CommonAPI.GetBinFile(svgFile, (byte[] res) =>
            {
                data = res;
            }, (string err) =>
            {

            });
        }

        if (data == null)
        {
            data = System.Text.Encoding.UTF8.GetBytes(WhiteBox);
        }

        MemoryStream stream = new MemoryStream(data);
        StreamReader sr = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8);

        sceneInfo = SVGParser.ImportSVG(sr);
        sr.Close();

        svgBaseSize = GetSize(sceneInfo);

        UpdateView(flip, _angle);
    }

    public void ResetAngle()
    {
        // Rotates back by the accumulated angle and renders without a Y flip. currentAngle is
        // zeroed here as well, because texture mode never updates it.
        UpdateView(true, -currentAngle, false);
        currentAngle = 0;
    }

    public void UpdateView(bool mirrored, float angle, bool dropCurrentAngel = false)
    {
        // mirrored is inverted: passing true renders without flipping the Y axis.
        flipYAxis = !mirrored;

        if (useTexture)
        {
            UpdateTexture(angle);
        }
        else
        {
            UpdateMesh(angle, dropCurrentAngel);
        }
    }
    public void UpdateView()
    {
        if (useTexture)
        {
            UpdateTexture(0);
        }
        else
        {
            UpdateMesh(0);
        }
    }

    /// <summary>
    /// size in svg file size format of svg scene
    /// </summary>
    private Vector2 GetSize(SVGParser.SceneInfo sInfo)
    {
        // Returns the bounding size of all segment points divided by 100, matching 100 SVG pixels
        // per unit, and clamped to 0.001..1000. For example, points spanning 200x100 give (2, 1),
        // and a scene without shapes gives (0.001, 0.001).
        Bounds bb = new Bounds();
        bool started = false;

        foreach (KeyValuePair<string, SceneNode> item in sInfo.NodeIDs)
        {
            if (item.Value.Children != null)
            {
                for (int i = 0; i < item.Value.Children.Count; i++)
                {
                    var child = item.Value.Children[i];
                    EncapsulateShapesSize(child.Shapes, ref bb, ref started);
                }
            }
            if (item.Value.Shapes != null)
            {
                EncapsulateShapesSize(item.Value.Shapes, ref bb, ref started);
            }
        }
        var xsize = Mathf.Clamp(bb.size.x / 100, 0.001f, 1000);
        var ysize = Mathf.Clamp(bb.size.y / 100, 0.001f, 1000);

        return new Vector2(xsize, ysize);
    }

    private void EncapsulateShapesSize(List<VectorShape> shapes, ref Bounds bb, ref bool started)
    {
        if (shapes == null) return;
        for (int i = 0; i < shapes.Count; i++)
        {
            EncapsulateShapeSize(shapes[i], ref bb, ref started);
        }
    }

    private void EncapsulateShapeSize(VectorShape shape, ref Bounds bb, ref bool started)
    {
        for (int c = 0; c < shape.Contours.Length; c++)
        {
            var cou = shape.Contours[c];
            for (int s = 0; s < cou.Segments.Length; s++)
            {
                var seg = cou.Segments[s];

                // The first point seeds the box, so the origin of the default Bounds is not
                // included unless the SVG reaches it.
                if (!started)
                {
                    bb = new Bounds(seg.P0, Vector3.zero);
                    started = true;
                }
                else
                {
                    bb.Encapsulate(seg.P0);
                }
                // Control points are included, so the box can exceed the drawn curve.
                bb.Encapsulate(seg.P1);
                bb.Encapsulate(seg.P2);
            }

        }
    }


    private void UpdateTexture(float angle)
    {
        Vector2 tSize = TargetSize;

        // A rotation that is not a multiple of 180 degrees, e.g. 90 or 270, swaps the target's
        // width and height.
        if (!(angle % 180).Approximately(0f))
        {
            tSize = new Vector2(tSize.y, tSize.x);
        }

        // Ratio of target size to current geometry size. GetGeoms multiplies the shapes by it, and
        // svgBaseSize then records the new size.
        var scale = new Vector2(tSize.x / (svgBaseSize.x), tSize.y / (svgBaseSize.y));
        Scale = scale;

        svgBaseSize = tSize;

        var sprite = Unity.VectorGraphics.VectorUtils.BuildSprite(
            GetGeoms(scale),
            100, Unity.VectorGraphics.VectorUtils.Alignment.Center, Vector2.zero, 128,
            flipYAxis);

        var mat = new UnityEngine.Material(Shader.Find("Sprites/Default"));

        // Always rendered at 1024x1024, whatever the aspect ratio. The texture goes to the shared
        // material, which every renderer using that material also shows.
        var texture = VectorUtils.RenderSpriteToTexture2D(sprite, 1024, 1024, mat, 8, false);
        texture.filterMode = FilterMode.Trilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.anisoLevel = 8;

        var mr = GetComponent<MeshRenderer>();

        mr.sharedMaterial.mainTexture = texture;
        MaterialsManager.SetMaterialAngle(mr.sharedMaterial, angle);

    }

    private string PName
    {
        get
        {
            return transform.parent.name;
        }
    }

    private void UpdateMesh(float angle, bool dropCurrentAngel = false)
    {
        // Undoes the accumulated rotation about this object's own pivot before the new angle is
        // applied.
        if (dropCurrentAngel)
        {
            transform.RotateAround(transform.position,
                            -Vector3.up, -currentAngle);
            currentAngle = 0;
        }

        DevDebug.Log(PName + "\\UpdateMesh-> svgBaseSize: " + svgBaseSize);

        Vector2 tSize = TargetSize;
        DevDebug.Log(PName + "\\UpdateMesh-> tSize: " + tSize);
        Vector2 tSizeGeon = tSize;

        // Only the geometry size swaps when the total angle, e.g. 0 + 90, is not a multiple of
        // 180; Scale still uses the unswapped target size.
        if (!((currentAngle + angle) % 180).Approximately(0f))
        {
            tSizeGeon = new Vector2(tSizeGeon.y, tSizeGeon.x);
        }
        DevDebug.Log(PName + "\\UpdateMesh-> tSizeGeon: " + tSizeGeon
            + ", flipped by angle: (("+ currentAngle +" + "+ angle +") % 180f) = " + (currentAngle + angle) % 180f
            + "  " + (!((currentAngle + angle) % 180).Approximately(0f)));

        var scale = new Vector2(tSize.x / (svgBaseSize.x), tSize.y / (svgBaseSize.y));
        Scale = scale;

        // Example: geometry 2x1, parent X scale 4 and Z scale 3, angle 0 gives scaleGeom (2, 3).
        // svgBaseSize then becomes (4, 3), so a repeat call with the same parent scales by (1, 1).
        var scaleGeom = new Vector2(tSizeGeon.x / (svgBaseSize.x), tSizeGeon.y / (svgBaseSize.y));

        DevDebug.Log(PName + "\\UpdateMesh-> scaleGeom: " + scaleGeom + ", flipYAxis: " + flipYAxis);
        List<VectorUtils.Geometry> geoms = GetGeoms(scaleGeom);

        var mesh = new Mesh();

        VectorUtils.FillMesh(mesh, geoms, 100,
            flipYAxis);

        Vector2 bBoxSize = mesh.bounds.size;
        // A zero-sized axis is treated as 1 so the divisions below stay finite.
        bBoxSize = new Vector3(bBoxSize.x.Approximately(0f) ? 1: bBoxSize.x, bBoxSize.y.Approximately(0f) ? 1 : bBoxSize.y);
        DevDebug.Log(PName + "\\UpdateMesh-> bSize: " + bBoxSize);

        Vector2 sc = new Vector3(transform.parent.localScale.x / bBoxSize.x,
            transform.parent.localScale.z / bBoxSize.y);
        DevDebug.Log(PName + "\\UpdateMesh-> sc: " + sc);
        DevDebug.Log(PName + "\\UpdateMesh-> transform.parent.localScale: " + transform.parent.localScale);

        DevDebug.Log(PName + "\\UpdateMesh-> UpdateMeshAngle_" + angle);

        transform.RotateAround(transform.position,
            -Vector3.up, angle);
        // Comes out near the inverse of the mesh bounds, leaving the parent's scale to set the
        // final size. For example, bounds of 4x3 with positive X scales give (0.25, 0.333, 1), and
        // the sign of the current X scale is kept.
        transform.localScale =
            new Vector3(Mathf.Sign(transform.localScale.x) * sc.x / tSize.x,
                1 * sc.y / tSize.y,
            1);

        svgBaseSize = tSizeGeon;

        currentAngle += angle;

        DevDebug.Log(PName + "\\UpdateMesh-> transform.localScale: " + transform.localScale);

        // Moves this object so the mesh's bounds center lands on the parent's position, keeping
        // the current height.
        Vector3 worldCenter =
            transform.parent.position + (transform.position - transform.TransformPoint(mesh.bounds.center));

        worldCenter.y = transform.position.y;
        transform.position = worldCenter;

        var filter = CUtility.TryAddComponent<MeshFilter>(gameObject);

        filter.sharedMesh = mesh;
    }

    /// <summary>
    /// Turns 90 degrees about the parent's position without touching currentAngle or the geometry.
    /// </summary>
    public void Rotate()
    {
        transform.RotateAround(transform.parent.position,
            Vector3.up, -90);
    }

    private List<VectorUtils.Geometry> GetGeoms(Vector2 scale)
    {
        DevDebug.Log(PName + "\\UpdateMesh-> GetGeoms scale: " + scale.ToString("f9"));

        // Reset on every call. When NodeIDs is null the result is an empty list and nothing is
        // tessellated.
        applyedShapes = new List<VectorShape>();
        if (sceneInfo.NodeIDs == null) return new List<VectorUtils.Geometry>();
        foreach (KeyValuePair<string, SceneNode> item in sceneInfo.NodeIDs)
        {

            Stroke currStroke = null;

            // The stroke comes from the first TypesLine entry whose key occurs in the node ID, or
            // else from the first entry. With an empty list it stays null, and ApplyStrokeToShapes
            // then neither restyles nor scales anything.
            var lTypes = StrokeManagher.TypesLine;
            for (int t = 0; t < lTypes.Count; t++)
            {
                var type = lTypes[t];
                if (item.Key.Contains(type.Key))
                {
                    currStroke = new Stroke
                    {
                        Color = type.Value.color,
                        HalfThickness = type.Value.HalfThickness
                    };
                    break;

                }
            }
            if (currStroke == null && lTypes.Count > 0)
            {
                currStroke = new Stroke
                {
                    Color = lTypes[0].Value.color,
                    HalfThickness = lTypes[0].Value.HalfThickness
                };
            }

            // Child shapes are looked up again by node, so each can take the stroke of the node
            // that lists it. A node's own Shapes are used only when it has no children.
            if (item.Value.Children != null)
            {
                for (int i = 0; i < item.Value.Children.Count; i++)
                {
                    var child = item.Value.Children[i];
                    ApplyStrokeToShapes(child.Shapes, currStroke, scale, sceneInfo.NodeIDs);
                }
            }
            else if (item.Value.Shapes != null)
            {
                ApplyStrokeToShapes(item.Value.Shapes, currStroke, scale);
            }
        }

        return VectorUtils.TessellateScene(sceneInfo.Scene, tessOptions);
    }

    /// <summary>
    /// Returns the stroke of the first node whose own Shapes contain this shape by reference,
    /// chosen by the same key rule as GetGeoms, or null if no node lists it.
    /// </summary>
    private Stroke TryGetStrokeFromSceneNodeIds(VectorShape shape, Dictionary<string, SceneNode> nodeIDs)
    {
        foreach (KeyValuePair<string, SceneNode> item in nodeIDs)
        {
            Stroke currStroke = null;

            var lTypes = StrokeManagher.TypesLine;
            for (int t = 0; t < lTypes.Count; t++)
            {
                var type = lTypes[t];
                if (item.Key.Contains(type.Key))
                {
                    currStroke = new Stroke
                    {
                        Color = type.Value.color,
                        HalfThickness = type.Value.HalfThickness
                    };
                    break;

                }
            }
            if (currStroke == null && lTypes.Count > 0)
            {
                currStroke = new Stroke
                {
                    Color = lTypes[0].Value.color,
                    HalfThickness = lTypes[0].Value.HalfThickness
                };
            }
            if (item.Value.Shapes != null)
            {
                foreach (VectorShape sh in item.Value.Shapes)
                {
                    if (sh == shape)
                    {
                        return currStroke;
                    }
                }

            }
        }
        return null;
    }


    private void ApplyStrokeToShapes(List<VectorShape> shapes, Stroke currStroke, Vector2 scale, Dictionary<string, SceneNode> nodeIDs = null)
    {
        if (shapes == null || currStroke == null) return;
        for (int i = 0; i < shapes.Count; i++)
        {
            var sh = shapes[i];

            // A stroke found here replaces currStroke for the rest of the list, so later shapes
            // with no listing node inherit it.
            if (nodeIDs != null)
            {
                var sCollStr = TryGetStrokeFromSceneNodeIds(sh, nodeIDs);
                if (sCollStr != null)
                {
                    currStroke = sCollStr;
                }
            }

            if (!applyedShapes.Contains(sh))
            {
                applyedShapes.Add(sh);
                PathProperties sProp = sh.PathProps;
                // With ignoreSystemStrokeColor set, the SVG's own stroke stays, but the shape is
                // still scaled.
                if (!ignoreSystemStrokeColor)
                {
                    sProp.Stroke = currStroke;
                }
                sh.PathProps = sProp;

                ApplyScaleToShape(sh, scale);
            }
        }
    }

    /// <summary>
    /// Contours and segments are copied out, scaled and written into new arrays that replace
    /// shape.Contours. The change therefore stays in the parsed scene and adds up across calls.
    /// </summary>
    private void ApplyScaleToShape(VectorShape shape, Vector2 scale)
    {
        BezierContour[] countours = new BezierContour[shape.Contours.Length];
        for (int c = 0; c < shape.Contours.Length; c++)
        {
            var contour = shape.Contours[c];
            BezierPathSegment[] segments = new BezierPathSegment[contour.Segments.Length];
            for (int s = 0; s < contour.Segments.Length; s++)
            {
                var segment = contour.Segments[s];
                segment.P0 *= scale;
                segment.P1 *= scale;
                segment.P2 *= scale;
                segments[s] = segment;
            }
            contour.Segments = segments;
            countours[c] = contour;
        }
        shape.Contours = countours;
    }
}
