// Stand-in for the MC_SimpleSurfaceEdge community script: traces the outlines of the opaque area of an image (alpha at or above a threshold)
// along pixel borders, and gives the outer outline as a polygon in pixel units with its UVs.
using System.Collections.Generic;
using UnityEngine;

public class MC_SimpleSurfaceEdge
{
    readonly int width;
    readonly int height;
    readonly List<List<Vector2>> outlines = new List<List<Vector2>>();
    readonly Vector2[] outside;

    public MC_SimpleSurfaceEdge(Color[] pixels, int imageWidth, int imageHeight, float edgeClip)
    {
        width = imageWidth;
        height = imageHeight;
        TraceOutlines(pixels, edgeClip);

        outside = new Vector2[0];
        float largest = 0f;
        foreach (var outline in outlines)
        {
            float area = Mathf.Abs(Area(outline));
            if (area > largest)
            {
                largest = area;
                outside = outline.ToArray();
            }
        }
    }

    // Every corner point of every outline (outer and holes).
    public List<Vector2> GetAllEdgeVertices()
    {
        var all = new List<Vector2>();
        foreach (var outline in outlines)
            all.AddRange(outline);
        return all;
    }

    // The outline enclosing the largest area, its corners in order.
    public Vector2[] GetOutsideEdgeVertices()
    {
        return (Vector2[])outside.Clone();
    }

    public Vector2 GetUVForIndex(int i)
    {
        var p = outside[i];
        return new Vector2(p.x / width, p.y / height);
    }

    bool Solid(Color[] pixels, float edgeClip, int x, int y)
    {
        return x >= 0 && y >= 0 && x < width && y < height && pixels[y * width + x].a >= edgeClip;
    }

    void TraceOutlines(Color[] pixels, float edgeClip)
    {
        // Directed border edges, with the solid pixel on the left, keyed by their start corner.
        var edges = new Dictionary<Vector2Int, List<Vector2Int>>();
        void AddEdge(Vector2Int from, Vector2Int to)
        {
            if (!edges.TryGetValue(from, out var list))
                edges[from] = list = new List<Vector2Int>();
            list.Add(to);
        }

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (!Solid(pixels, edgeClip, x, y))
                    continue;
                if (!Solid(pixels, edgeClip, x, y - 1)) AddEdge(new Vector2Int(x, y), new Vector2Int(x + 1, y));
                if (!Solid(pixels, edgeClip, x + 1, y)) AddEdge(new Vector2Int(x + 1, y), new Vector2Int(x + 1, y + 1));
                if (!Solid(pixels, edgeClip, x, y + 1)) AddEdge(new Vector2Int(x + 1, y + 1), new Vector2Int(x, y + 1));
                if (!Solid(pixels, edgeClip, x - 1, y)) AddEdge(new Vector2Int(x, y + 1), new Vector2Int(x, y));
            }
        }

        var starts = new List<Vector2Int>(edges.Keys);
        foreach (var start in starts)
        {
            while (edges.TryGetValue(start, out var outgoing) && outgoing.Count > 0)
            {
                var loop = new List<Vector2Int> { start };
                var current = start;
                while (true)
                {
                    var nextList = edges[current];
                    var next = nextList[nextList.Count - 1];
                    nextList.RemoveAt(nextList.Count - 1);
                    if (next == start)
                        break;
                    loop.Add(next);
                    current = next;
                    if (!edges.TryGetValue(current, out var more) || more.Count == 0)
                        break;
                }
                outlines.Add(Simplify(loop));
            }
        }
    }

    // Drops the corners that lie on a straight run.
    static List<Vector2> Simplify(List<Vector2Int> loop)
    {
        var result = new List<Vector2>();
        int n = loop.Count;
        for (int i = 0; i < n; i++)
        {
            var prev = loop[(i + n - 1) % n];
            var cur = loop[i];
            var next = loop[(i + 1) % n];
            int cross = (cur.x - prev.x) * (next.y - cur.y) - (cur.y - prev.y) * (next.x - cur.x);
            if (cross != 0 || n <= 3)
                result.Add(new Vector2(cur.x, cur.y));
        }
        return result;
    }

    static float Area(List<Vector2> outline)
    {
        float area = 0f;
        for (int i = 0, j = outline.Count - 1; i < outline.Count; j = i++)
            area += outline[j].x * outline[i].y - outline[i].x * outline[j].y;
        return area * 0.5f;
    }
}
