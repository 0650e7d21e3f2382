// Stand-in for Unity Vector Graphics' VectorUtils: tessellates a vector scene into coloured triangles (fills with holes by the even-odd rule,
// strokes as quads), builds sprites and meshes from them, and rasterises a sprite's triangles into a texture on the CPU.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Unity.VectorGraphics
{
    public static class VectorUtils
    {
        public enum Alignment
        {
            Center,
            TopLeft,
            TopCenter,
            TopRight,
            LeftCenter,
            RightCenter,
            BottomLeft,
            BottomCenter,
            BottomRight,
            Custom,
            SVGOrigin
        }

        public class TessellationOptions
        {
            public float StepDistance { get; set; } = float.MaxValue;

            public float MaxCordDeviation { get; set; } = float.MaxValue;

            public float MaxTanAngleDeviation { get; set; } = Mathf.PI / 2f;

            public float SamplingStepSize { get; set; } = 0.01f;
        }

        // Triangles of one colour, in scene units.
        public class Geometry
        {
            public Vector2[] Vertices;
            public ushort[] Indices;
            public Color Color;
        }

        // The triangles a vector sprite was built from, in sprite pixels from its rect's corner, y up.
        class SpriteGeometry
        {
            public readonly List<Geometry> Geoms = new List<Geometry>();
        }

        static readonly ConditionalWeakTable<Sprite, SpriteGeometry> spriteGeometry = new ConditionalWeakTable<Sprite, SpriteGeometry>();

        public static List<Geometry> TessellateScene(Scene scene, TessellationOptions tessellationOptions)
        {
            var geoms = new List<Geometry>();
            if (scene?.Root != null)
                Tessellate(scene.Root, tessellationOptions ?? new TessellationOptions(), geoms);
            return geoms;
        }

        static void Tessellate(SceneNode node, TessellationOptions options, List<Geometry> geoms)
        {
            if (node.Shapes != null)
                foreach (var shape in node.Shapes)
                {
                    var polylines = new List<List<Vector2>>();
                    var closed = new List<bool>();
                    foreach (var contour in shape.Contours ?? new BezierContour[0])
                    {
                        polylines.Add(Flatten(contour, options));
                        closed.Add(contour.Closed);
                    }
                    if (shape.FillColor.HasValue)
                        AddFill(polylines, shape.FillColor.Value, geoms);
                    var stroke = shape.PathProps.Stroke;
                    if (stroke != null && stroke.HalfThickness > 0f)
                        AddStroke(polylines, closed, stroke, geoms);
                }
            if (node.Children != null)
                foreach (var child in node.Children)
                    Tessellate(child, options, geoms);
        }

        // Points along a contour: each curved segment sampled finely enough for the options, straight ones kept as they are.
        static List<Vector2> Flatten(BezierContour contour, TessellationOptions options)
        {
            var points = new List<Vector2>();
            var segments = contour.Segments ?? new BezierPathSegment[0];
            int count = contour.Closed ? segments.Length : segments.Length - 1;
            for (int i = 0; i < count; i++)
            {
                var s = segments[i];
                Vector2 end = segments[(i + 1) % segments.Length].P0;
                points.Add(s.P0);
                float chord = (end - s.P0).magnitude;
                float deviation = Mathf.Max(DistanceToLine(s.P1, s.P0, end), DistanceToLine(s.P2, s.P0, end));
                if (deviation < 1e-4f)
                    continue;
                float length = chord + deviation * 2f;
                int steps = Mathf.CeilToInt(Mathf.Sqrt(10f * deviation / Mathf.Max(options.MaxCordDeviation, 1e-3f)));
                steps = Mathf.Max(steps, Mathf.CeilToInt(length / Mathf.Max(options.StepDistance, 1e-3f)));
                steps = Mathf.Max(steps, Mathf.CeilToInt(Mathf.Abs(TurnAngle(s, end)) / Mathf.Max(options.MaxTanAngleDeviation, 1e-3f)));
                steps = Mathf.Clamp(steps, 2, Mathf.Max(2, Mathf.CeilToInt(1f / Mathf.Max(options.SamplingStepSize, 1e-4f))));
                for (int k = 1; k < steps; k++)
                    points.Add(Eval(s.P0, s.P1, s.P2, end, (float)k / steps));
            }
            if (!contour.Closed && segments.Length > 0)
                points.Add(segments[segments.Length - 1].P0);
            // Drop repeated points.
            for (int i = points.Count - 1; i > 0; i--)
                if ((points[i] - points[i - 1]).sqrMagnitude < 1e-12f)
                    points.RemoveAt(i);
            if (contour.Closed && points.Count > 1 && (points[0] - points[points.Count - 1]).sqrMagnitude < 1e-12f)
                points.RemoveAt(points.Count - 1);
            return points;
        }

        static Vector2 Eval(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
        {
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }

        static float TurnAngle(BezierPathSegment s, Vector2 end)
        {
            Vector2 startTangent = s.P1 - s.P0, endTangent = end - s.P2;
            if (startTangent.sqrMagnitude < 1e-12f) startTangent = s.P2 - s.P0;
            if (endTangent.sqrMagnitude < 1e-12f) endTangent = end - s.P1;
            return Mathf.Atan2(startTangent.x * endTangent.y - startTangent.y * endTangent.x, Vector2.Dot(startTangent, endTangent));
        }

        static float DistanceToLine(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len = ab.magnitude;
            if (len < 1e-6f)
                return (p - a).magnitude;
            return Mathf.Abs(ab.x * (p.y - a.y) - ab.y * (p.x - a.x)) / len;
        }

        static float SignedArea(List<Vector2> poly)
        {
            float area = 0f;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                area += poly[j].x * poly[i].y - poly[i].x * poly[j].y;
            return area * 0.5f;
        }

        static bool Contains(List<Vector2> poly, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
                    p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            return inside;
        }

        // Fills the closed polylines by the even-odd rule: an outline inside an odd number of others is a hole of the smallest one around it.
        static void AddFill(List<List<Vector2>> polylines, Color color, List<Geometry> geoms)
        {
            var polys = polylines.FindAll(p => p.Count >= 3 && Mathf.Abs(SignedArea(p)) > 1e-8f);
            var depth = new int[polys.Count];
            var parent = new int[polys.Count];
            for (int i = 0; i < polys.Count; i++)
            {
                parent[i] = -1;
                float parentArea = float.MaxValue;
                for (int j = 0; j < polys.Count; j++)
                {
                    if (i == j || !Contains(polys[j], polys[i][0]))
                        continue;
                    depth[i]++;
                    float area = Mathf.Abs(SignedArea(polys[j]));
                    if (area < parentArea)
                    {
                        parentArea = area;
                        parent[i] = j;
                    }
                }
            }

            for (int i = 0; i < polys.Count; i++)
            {
                if (depth[i] % 2 != 0)
                    continue;
                var outer = new List<Vector2>(polys[i]);
                if (SignedArea(outer) < 0) outer.Reverse();
                var holes = new List<List<Vector2>>();
                for (int j = 0; j < polys.Count; j++)
                    if (depth[j] % 2 == 1 && parent[j] == i)
                    {
                        var hole = new List<Vector2>(polys[j]);
                        if (SignedArea(hole) > 0) hole.Reverse();
                        holes.Add(hole);
                    }
                holes.Sort((a, b) => MaxX(b).CompareTo(MaxX(a)));
                foreach (var hole in holes)
                    outer = Bridge(outer, hole);

                int[] tris = new Triangulator(outer.ToArray()).Triangulate();
                var indices = new ushort[tris.Length];
                for (int k = 0; k < tris.Length; k++)
                    indices[k] = (ushort)tris[k];
                geoms.Add(new Geometry { Vertices = outer.ToArray(), Indices = indices, Color = color });
            }
        }

        static float MaxX(List<Vector2> poly)
        {
            float max = float.MinValue;
            foreach (var p in poly) max = Mathf.Max(max, p.x);
            return max;
        }

        // Joins a hole into the outline by a cut from the hole's rightmost point to the nearest outline point it can see.
        static List<Vector2> Bridge(List<Vector2> outer, List<Vector2> hole)
        {
            int m = 0;
            for (int i = 1; i < hole.Count; i++)
                if (hole[i].x > hole[m].x) m = i;
            Vector2 mp = hole[m];

            int best = -1;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < outer.Count; i++)
            {
                float distance = (outer[i] - mp).sqrMagnitude;
                if (distance >= bestDistance || !Visible(mp, outer[i], outer, hole))
                    continue;
                best = i;
                bestDistance = distance;
            }
            if (best < 0)
            {
                for (int i = 0; i < outer.Count; i++)
                {
                    float distance = (outer[i] - mp).sqrMagnitude;
                    if (distance < bestDistance) { best = i; bestDistance = distance; }
                }
            }

            var merged = new List<Vector2>(outer.Count + hole.Count + 2);
            for (int i = 0; i <= best; i++) merged.Add(outer[i]);
            for (int k = 0; k <= hole.Count; k++) merged.Add(hole[(m + k) % hole.Count]);
            merged.Add(outer[best]);
            for (int i = best + 1; i < outer.Count; i++) merged.Add(outer[i]);
            return merged;
        }

        static bool Visible(Vector2 a, Vector2 b, List<Vector2> outer, List<Vector2> hole)
        {
            return !CrossesAny(a, b, outer) && !CrossesAny(a, b, hole);
        }

        static bool CrossesAny(Vector2 a, Vector2 b, List<Vector2> poly)
        {
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                Vector2 c = poly[j], d = poly[i];
                if (c == a || c == b || d == a || d == b)
                    continue;
                float d1 = Cross(a, b, c), d2 = Cross(a, b, d), d3 = Cross(c, d, a), d4 = Cross(c, d, b);
                if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
                    return true;
            }
            return false;
        }

        static float Cross(Vector2 a, Vector2 b, Vector2 c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);

        // Each piece of each outline as a quad as wide as the stroke.
        static void AddStroke(List<List<Vector2>> polylines, List<bool> closed, Stroke stroke, List<Geometry> geoms)
        {
            var vertices = new List<Vector2>();
            var indices = new List<ushort>();
            for (int c = 0; c < polylines.Count; c++)
            {
                var line = polylines[c];
                int pieces = closed[c] ? line.Count : line.Count - 1;
                if (line.Count < 2)
                    continue;
                for (int i = 0; i < pieces; i++)
                {
                    Vector2 a = line[i], b = line[(i + 1) % line.Count];
                    Vector2 dir = b - a;
                    if (dir.sqrMagnitude < 1e-12f)
                        continue;
                    Vector2 n = new Vector2(-dir.y, dir.x).normalized * stroke.HalfThickness;
                    if (vertices.Count + 4 > ushort.MaxValue)
                    {
                        geoms.Add(new Geometry { Vertices = vertices.ToArray(), Indices = indices.ToArray(), Color = stroke.Color });
                        vertices.Clear();
                        indices.Clear();
                    }
                    ushort s = (ushort)vertices.Count;
                    vertices.Add(a - n);
                    vertices.Add(a + n);
                    vertices.Add(b + n);
                    vertices.Add(b - n);
                    indices.AddRange(new[] { s, (ushort)(s + 1), (ushort)(s + 2), s, (ushort)(s + 2), (ushort)(s + 3) });
                }
            }
            if (vertices.Count > 0)
                geoms.Add(new Geometry { Vertices = vertices.ToArray(), Indices = indices.ToArray(), Color = stroke.Color });
        }

        static Rect Bounds(List<Geometry> geoms, bool flipYAxis)
        {
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (var g in geoms)
                foreach (var v in g.Vertices)
                {
                    float y = flipYAxis ? -v.y : v.y;
                    minX = Mathf.Min(minX, v.x); maxX = Mathf.Max(maxX, v.x);
                    minY = Mathf.Min(minY, y); maxY = Mathf.Max(maxY, y);
                }
            return minX > maxX ? new Rect(0, 0, 0, 0) : Rect.MinMaxRect(minX, minY, maxX, maxY);
        }

        public static Sprite BuildSprite(List<Geometry> geoms, float svgPixelsPerUnit, Alignment alignment, Vector2 customPivot, ushort gradientResolution, bool flipYAxis = false)
        {
            geoms = geoms ?? new List<Geometry>();
            Rect bounds = Bounds(geoms, flipYAxis);
            int width = Mathf.Clamp(Mathf.CeilToInt(bounds.width), 1, 8192);
            int height = Mathf.Clamp(Mathf.CeilToInt(bounds.height), 1, 8192);

            Vector2 pivot;
            switch (alignment)
            {
                case Alignment.TopLeft: pivot = new Vector2(0f, 1f); break;
                case Alignment.TopCenter: pivot = new Vector2(0.5f, 1f); break;
                case Alignment.TopRight: pivot = new Vector2(1f, 1f); break;
                case Alignment.LeftCenter: pivot = new Vector2(0f, 0.5f); break;
                case Alignment.RightCenter: pivot = new Vector2(1f, 0.5f); break;
                case Alignment.BottomLeft: pivot = new Vector2(0f, 0f); break;
                case Alignment.BottomCenter: pivot = new Vector2(0.5f, 0f); break;
                case Alignment.BottomRight: pivot = new Vector2(1f, 0f); break;
                case Alignment.Custom: pivot = customPivot; break;
                case Alignment.SVGOrigin:
                    pivot = new Vector2(bounds.width > 0 ? -bounds.xMin / bounds.width : 0f, bounds.height > 0 ? -bounds.yMin / bounds.height : 0f);
                    break;
                default: pivot = new Vector2(0.5f, 0.5f); break;
            }

            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            var sprite = Sprite.Create(texture, new Rect(0, 0, width, height), pivot, svgPixelsPerUnit);
            var stored = new SpriteGeometry();
            float sx = bounds.width > 0 ? width / bounds.width : 1f, sy = bounds.height > 0 ? height / bounds.height : 1f;
            foreach (var g in geoms)
            {
                var vertices = new Vector2[g.Vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    float y = flipYAxis ? -g.Vertices[i].y : g.Vertices[i].y;
                    vertices[i] = new Vector2((g.Vertices[i].x - bounds.xMin) * sx, (y - bounds.yMin) * sy);
                }
                stored.Geoms.Add(new Geometry { Vertices = vertices, Indices = g.Indices, Color = g.Color });
            }
            spriteGeometry.Add(sprite, stored);
            return sprite;
        }

        // Draws the sprite's triangles over a transparent texture of the given size, one sample a pixel.
        public static Texture2D RenderSpriteToTexture2D(Sprite sprite, int width, int height, Material mat, int antiAliasing = 1, bool expandEdges = false)
        {
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            var pixels = new Color[width * height];
            if (sprite != null && spriteGeometry.TryGetValue(sprite, out var stored) && sprite.rect.width > 0 && sprite.rect.height > 0)
            {
                float sx = width / sprite.rect.width, sy = height / sprite.rect.height;
                foreach (var g in stored.Geoms)
                    for (int t = 0; t + 2 < g.Indices.Length; t += 3)
                    {
                        Vector2 a = Scale(g.Vertices[g.Indices[t]], sx, sy);
                        Vector2 b = Scale(g.Vertices[g.Indices[t + 1]], sx, sy);
                        Vector2 c = Scale(g.Vertices[g.Indices[t + 2]], sx, sy);
                        FillTriangle(pixels, width, height, a, b, c, g.Color);
                    }
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        static Vector2 Scale(Vector2 v, float sx, float sy) => new Vector2(v.x * sx, v.y * sy);

        static void FillTriangle(Color[] pixels, int width, int height, Vector2 a, Vector2 b, Vector2 c, Color color)
        {
            float area = Cross(a, b, c);
            if (Mathf.Abs(area) < 1e-12f)
                return;
            int minX = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.x, Mathf.Min(b.x, c.x))));
            int maxX = Mathf.Min(width - 1, Mathf.CeilToInt(Mathf.Max(a.x, Mathf.Max(b.x, c.x))));
            int minY = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.y, Mathf.Min(b.y, c.y))));
            int maxY = Mathf.Min(height - 1, Mathf.CeilToInt(Mathf.Max(a.y, Mathf.Max(b.y, c.y))));
            for (int y = minY; y <= maxY; y++)
                for (int x = minX; x <= maxX; x++)
                {
                    var p = new Vector2(x + 0.5f, y + 0.5f);
                    float w0 = Cross(b, c, p) / area, w1 = Cross(c, a, p) / area, w2 = Cross(a, b, p) / area;
                    if (w0 < 0 || w1 < 0 || w2 < 0)
                        continue;
                    ref Color dst = ref pixels[y * width + x];
                    float alpha = color.a + dst.a * (1f - color.a);
                    dst = alpha <= 0f
                        ? new Color(0, 0, 0, 0)
                        : new Color(
                            (color.r * color.a + dst.r * dst.a * (1f - color.a)) / alpha,
                            (color.g * color.a + dst.g * dst.a * (1f - color.a)) / alpha,
                            (color.b * color.a + dst.b * dst.a * (1f - color.a)) / alpha,
                            alpha);
                }
        }

        // Puts the triangles into the mesh, in units of svgPixelsPerUnit scene units, with vertex colours.
        public static void FillMesh(Mesh mesh, List<Geometry> geoms, float svgPixelsPerUnit, bool flipYAxis = false)
        {
            var vertices = new List<Vector3>();
            var colors = new List<Color>();
            var triangles = new List<int>();
            float scale = svgPixelsPerUnit != 0f ? 1f / svgPixelsPerUnit : 1f;
            foreach (var g in geoms ?? new List<Geometry>())
            {
                int start = vertices.Count;
                foreach (var v in g.Vertices)
                {
                    vertices.Add(new Vector3(v.x * scale, (flipYAxis ? -v.y : v.y) * scale, 0f));
                    colors.Add(g.Color);
                }
                for (int t = 0; t + 2 < g.Indices.Length; t += 3)
                {
                    // Mirroring y turns the winding over; swap to keep the faces looking the same way.
                    triangles.Add(start + g.Indices[t]);
                    triangles.Add(start + g.Indices[flipYAxis ? t + 2 : t + 1]);
                    triangles.Add(start + g.Indices[flipYAxis ? t + 1 : t + 2]);
                }
            }
            mesh.Clear();
            mesh.vertices = vertices.ToArray();
            mesh.colors = colors.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
        }
    }
}
