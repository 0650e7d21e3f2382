using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Triangulation of planar 3D polygons (with holes) into Delaunay triangles: ear clipping, then edge flips
/// until no triangle pair breaks the empty circle rule. Also the index arithmetic of closed contours.
/// </summary>
public class TriangulatorD
{
	/// <summary>
	/// The polygon's points (holes after the outline) the triangles index.
	/// </summary>
	public List<Vector3> commonV = new List<Vector3>();

	/// <summary>
	/// Triangles, three indices into commonV each, wound to face the polygon's normal.
	/// </summary>
	public List<int> tris = new List<int>();

	/// <summary>
	/// Whether the whole polygon was covered with triangles.
	/// </summary>
	public bool TriangulateSuccess;

	/// <summary>
	/// Index of a closed contour taken round the circle: -1 is the last point, count is the first one.
	/// </summary>
	public static int GetCircleIndex(int i, int count)
	{
		if (count <= 0)
			return 0;
		int res = i % count;
		return res < 0 ? res + count : res;
	}

	public void TrianglDelone(List<Vector3> poly, Vector3 N, Vector3 R)
	{
		TrianglDelone(poly, null, N, R, 0f);
	}

	/// <summary>
	/// Triangulates the polygon lying in the plane of normal N (R a direction in that plane); holes are cut
	/// out of it. Points nearer than a thousandth of minSize (a wall's width) are taken as one.
	/// </summary>
	public void TrianglDelone(List<Vector3> poly, List<List<Vector3>> holes, Vector3 N, Vector3 R, float minSize)
	{
		commonV = new List<Vector3>();
		tris = new List<int>();
		TriangulateSuccess = false;
		if (poly == null || poly.Count < 3 || N == Vector3.zero)
			return;
		N = N.normalized;
		R = Vector3.ProjectOnPlane(R, N);
		if (R.sqrMagnitude < 1e-12f)
			R = Vector3.ProjectOnPlane(Mathf.Abs(N.y) < 0.9f ? Vector3.up : Vector3.right, N);
		R = R.normalized;
		Vector3 U = Vector3.Cross(N, R);
		float eps = Mathf.Max(minSize * 0.001f, 1e-6f);

		List<int> outer = AddContour(poly, eps, N, R, U, true);
		if (outer.Count < 3)
			return;
		if (holes != null)
			foreach (List<Vector3> h in holes)
			{
				if (h == null || h.Count < 3)
					continue;
				List<int> hole = AddContour(h, eps, N, R, U, false);
				if (hole.Count >= 3)
					outer = Bridge(outer, hole, R, U);
			}

		List<Vector2> p2 = new List<Vector2>();
		foreach (Vector3 v in commonV)
			p2.Add(new Vector2(Vector3.Dot(v, R), Vector3.Dot(v, U)));

		int expected = outer.Count - 2;
		EarClip(outer, p2);
		Flip(p2);
		TriangulateSuccess = tris.Count / 3 == expected;
	}

	/// <summary>
	/// Adds the contour's distinct points; the indices run counter-clockwise round N for the outline,
	/// clockwise for a hole.
	/// </summary>
	List<int> AddContour(List<Vector3> pts, float eps, Vector3 N, Vector3 R, Vector3 U, bool ccw)
	{
		List<int> idx = new List<int>();
		foreach (Vector3 p in pts)
		{
			if (idx.Count > 0 && (commonV[idx[idx.Count - 1]] - p).magnitude < eps)
				continue;
			if (idx.Count > 0 && (commonV[idx[0]] - p).magnitude < eps)
				continue;
			idx.Add(commonV.Count);
			commonV.Add(p);
		}
		float area = 0f;
		for (int i = 0; i < idx.Count; i++)
		{
			Vector3 a = commonV[idx[i]], b = commonV[idx[(i + 1) % idx.Count]];
			area += Vector3.Dot(a, R) * Vector3.Dot(b, U) - Vector3.Dot(b, R) * Vector3.Dot(a, U);
		}
		if ((area > 0f) != ccw)
			idx.Reverse();
		return idx;
	}

	/// <summary>
	/// Joins a hole to the outline by a double edge from the hole's rightmost point to the nearest visible outline point.
	/// </summary>
	List<int> Bridge(List<int> outer, List<int> hole, Vector3 R, Vector3 U)
	{
		int hi = 0;
		for (int i = 1; i < hole.Count; i++)
			if (Vector3.Dot(commonV[hole[i]], R) > Vector3.Dot(commonV[hole[hi]], R))
				hi = i;
		Vector3 hp = commonV[hole[hi]];
		int oi = -1;
		float best = float.MaxValue;
		for (int i = 0; i < outer.Count; i++)
		{
			Vector3 op = commonV[outer[i]];
			float d = (op - hp).sqrMagnitude;
			if (d >= best || !Visible(hp, op, outer, hole, R, U))
				continue;
			best = d;
			oi = i;
		}
		if (oi < 0)
			return outer;
		List<int> res = new List<int>();
		for (int i = 0; i <= oi; i++)
			res.Add(outer[i]);
		for (int i = 0; i <= hole.Count; i++)
			res.Add(hole[(hi + i) % hole.Count]);
		for (int i = oi; i < outer.Count; i++)
			res.Add(outer[i]);
		return res;
	}

	bool Visible(Vector3 a, Vector3 b, List<int> outer, List<int> hole, Vector3 R, Vector3 U)
	{
		Vector2 a2 = new Vector2(Vector3.Dot(a, R), Vector3.Dot(a, U)), b2 = new Vector2(Vector3.Dot(b, R), Vector3.Dot(b, U));
		foreach (List<int> c in new[] { outer, hole })
			for (int i = 0; i < c.Count; i++)
			{
				Vector3 p = commonV[c[i]], q = commonV[c[(i + 1) % c.Count]];
				Vector2 p2 = new Vector2(Vector3.Dot(p, R), Vector3.Dot(p, U)), q2 = new Vector2(Vector3.Dot(q, R), Vector3.Dot(q, U));
				if (p2 == a2 || p2 == b2 || q2 == a2 || q2 == b2)
					continue;
				if (SegmentsCross(a2, b2, p2, q2))
					return false;
			}
		return true;
	}

	static float Cross(Vector2 o, Vector2 a, Vector2 b)
	{
		return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
	}

	static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
	{
		return Cross(a, b, c) * Cross(a, b, d) < 0f && Cross(c, d, a) * Cross(c, d, b) < 0f;
	}

	static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
	{
		return Cross(a, b, p) >= 0f && Cross(b, c, p) >= 0f && Cross(c, a, p) >= 0f;
	}

	void EarClip(List<int> ring, List<Vector2> p2)
	{
		List<int> idx = new List<int>(ring);
		int guard = idx.Count * idx.Count + 10;
		while (idx.Count > 3 && guard-- > 0)
		{
			bool clipped = false;
			for (int i = 0; i < idx.Count; i++)
			{
				int ia = idx[GetCircleIndex(i - 1, idx.Count)], ib = idx[i], ic = idx[GetCircleIndex(i + 1, idx.Count)];
				Vector2 a = p2[ia], b = p2[ib], c = p2[ic];
				if (Cross(a, b, c) <= 1e-12f)
					continue;
				bool ear = true;
				foreach (int j in idx)
				{
					if (j == ia || j == ib || j == ic || p2[j] == a || p2[j] == b || p2[j] == c)
						continue;
					if (InTriangle(p2[j], a, b, c))
					{
						ear = false;
						break;
					}
				}
				if (!ear)
					continue;
				tris.Add(ia);
				tris.Add(ib);
				tris.Add(ic);
				idx.RemoveAt(i);
				clipped = true;
				break;
			}
			if (!clipped)
				return;
		}
		if (idx.Count == 3 && Cross(p2[idx[0]], p2[idx[1]], p2[idx[2]]) > 0f)
		{
			tris.Add(idx[0]);
			tris.Add(idx[1]);
			tris.Add(idx[2]);
		}
	}

	/// <summary>
	/// Lawson flips: an inner edge whose opposite point lies in the other triangle's circumcircle is turned.
	/// </summary>
	void Flip(List<Vector2> p2)
	{
		int n = tris.Count / 3;
		for (int pass = 0; pass < n * 3; pass++)
		{
			bool flipped = false;
			for (int t = 0; t < n && !flipped; t++)
				for (int e = 0; e < 3 && !flipped; e++)
				{
					int a = tris[t * 3 + e], b = tris[t * 3 + (e + 1) % 3], c = tris[t * 3 + (e + 2) % 3];
					for (int s = 0; s < n; s++)
					{
						if (s == t)
							continue;
						int k = -1;
						for (int f = 0; f < 3; f++)
							if (tris[s * 3 + f] == b && tris[s * 3 + (f + 1) % 3] == a)
								k = f;
						if (k < 0)
							continue;
						int d = tris[s * 3 + (k + 2) % 3];
						if (!InCircle(p2[a], p2[b], p2[c], p2[d]))
							break;
						// the quad a-d-b-c must be convex to turn edge a-b into c-d
						if (Cross(p2[c], p2[a], p2[d]) <= 1e-12f || Cross(p2[d], p2[b], p2[c]) <= 1e-12f)
							break;
						tris[t * 3] = c; tris[t * 3 + 1] = a; tris[t * 3 + 2] = d;
						tris[s * 3] = d; tris[s * 3 + 1] = b; tris[s * 3 + 2] = c;
						flipped = true;
						break;
					}
				}
			if (!flipped)
				return;
		}
	}

	static bool InCircle(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
	{
		double ax = a.x - d.x, ay = a.y - d.y, bx = b.x - d.x, by = b.y - d.y, cx = c.x - d.x, cy = c.y - d.y;
		double det = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay);
		return det > 1e-12;
	}
}
