// Stand-in for the Unity community script Triangulator: splits a simple polygon given by its (x, y) points into triangles by ear clipping.
using System.Collections.Generic;
using UnityEngine;

public class Triangulator
{
    List<Vector2> points = new List<Vector2>();

    public Triangulator()
    {
    }

    public Triangulator(Vector2[] points)
    {
        this.points = new List<Vector2>(points);
    }

    public Triangulator(Vector3[] points)
    {
        foreach (var p in points)
            this.points.Add(new Vector2(p.x, p.y));
    }

    public int[] Triangulate(List<Vector2> polygon)
    {
        points = new List<Vector2>(polygon);
        return Triangulate();
    }

    // Indices into the points, three a triangle, each triangle wound clockwise in (x, y).
    public int[] Triangulate()
    {
        var result = new List<int>();
        int n = points.Count;
        if (n < 3)
            return result.ToArray();

        // Work on the polygon counter-clockwise.
        var v = new List<int>(n);
        if (SignedArea() > 0)
            for (int i = 0; i < n; i++) v.Add(i);
        else
            for (int i = n - 1; i >= 0; i--) v.Add(i);

        int guard = 2 * v.Count;
        int at = 0;
        while (v.Count > 3)
        {
            if (guard-- <= 0)
            {
                // No ear left (self-touching or degenerate outline): clip the remaining fan as it stands.
                for (int i = 1; i < v.Count - 1; i++)
                    AddTriangle(result, v[0], v[i], v[i + 1]);
                return result.ToArray();
            }
            int count = v.Count;
            int prev = v[(at + count - 1) % count], cur = v[at % count], next = v[(at + 1) % count];
            if (IsEar(v, prev, cur, next))
            {
                AddTriangle(result, prev, cur, next);
                v.RemoveAt(at % count);
                guard = 2 * v.Count;
                at = (at + count - 2) % (count - 1);
            }
            else
            {
                at = (at + 1) % count;
            }
        }
        AddTriangle(result, v[0], v[1], v[2]);
        return result.ToArray();
    }

    // Counter-clockwise (prev, cur, next) becomes a clockwise triangle.
    static void AddTriangle(List<int> result, int a, int b, int c)
    {
        result.Add(c);
        result.Add(b);
        result.Add(a);
    }

    float SignedArea()
    {
        float area = 0;
        for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
            area += points[j].x * points[i].y - points[i].x * points[j].y;
        return area * 0.5f;
    }

    static float Cross(Vector2 a, Vector2 b, Vector2 c)
    {
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }

    bool IsEar(List<int> v, int prev, int cur, int next)
    {
        Vector2 a = points[prev], b = points[cur], c = points[next];
        if (Cross(a, b, c) <= Mathf.Epsilon)
            return false;
        foreach (int k in v)
        {
            if (k == prev || k == cur || k == next)
                continue;
            Vector2 p = points[k];
            if (p == a || p == b || p == c)
                continue;
            if (Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0)
                return false;
        }
        return true;
    }
}
