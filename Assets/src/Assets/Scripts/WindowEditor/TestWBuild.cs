using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Window editor backend: builds the 3D of a parametric window (frame along its outer contour, glass in its
/// sections), gives its cut-out contour for the wall hole, reads profiles and saves windows as lots of the user's library.
/// </summary>
public static class TestWBuild
{
	const float defaultFrameWidth = 0.06f;
	const float defaultFrameDepth = 0.07f;
	const float glassThickness = 0.004f;

	#region Geometry

	/// <summary>
	/// Width and height of a profile (bounds of its points in x and y).
	/// </summary>
	public static Vector2 ProfileSize(Vector2[] points)
	{
		// Empty or null input gives Vector2.zero.
		if (points == null || points.Length == 0)
			return Vector2.zero;
		Vector2 min = points[0], max = points[0];
		for (int i = 1; i < points.Length; i++)
		{
			min = Vector2.Min(min, points[i]);
			max = Vector2.Max(max, points[i]);
		}
		return max - min;
	}

	/// <summary>
	/// The z of each point is dropped.
	/// </summary>
	public static Vector2 ProfileSize(Vector3[] points)
	{
		if (points == null)
			return Vector2.zero;
		Vector2[] p2 = new Vector2[points.Length];
		for (int i = 0; i < points.Length; i++)
			p2[i] = points[i];
		return ProfileSize(p2);
	}

	/// <summary>
	/// Size of a profile made of several lines.
	/// </summary>
	public static Vector2 ProfileSize(FSParametricHole.FSProfile.FSProfileLine[] lines)
	{
		List<Vector2> all = new List<Vector2>();
		if (lines != null)
			foreach (var l in lines)
				if (l != null && l.points != null)
					all.AddRange(l.points);
		return ProfileSize(all.ToArray());
	}

	public static Bounds GetBoundsOf(Vector3[] points)
	{
		if (points == null || points.Length == 0)
			return new Bounds();
		Bounds b = new Bounds(points[0], Vector3.zero);
		for (int i = 1; i < points.Length; i++)
			b.Encapsulate(points[i]);
		return b;
	}

	/// <summary>
	/// Drops the points of a closed contour that lie on a straight run between their neighbours (and repeated points).
	/// </summary>
	public static void RemoveSameDirectionPoints(List<Vector3> pts)
	{
		if (pts == null)
			return;
		bool removed = true;
		// Passes repeat until one removes nothing, and the contour never drops below 3 points.
		while (removed && pts.Count > 3)
		{
			removed = false;
			for (int i = 0; i < pts.Count && pts.Count > 3; i++)
			{
				Vector3 prev = pts[TriangulatorD.GetCircleIndex(i - 1, pts.Count)];
				Vector3 next = pts[TriangulatorD.GetCircleIndex(i + 1, pts.Count)];
				Vector3 d1 = pts[i] - prev, d2 = next - pts[i];
				// A point goes when its incoming edge has zero length, or when both edges are
				// parallel and point the same way; a reversing spike, with a negative dot product,
				// is kept.
				if (d1.sqrMagnitude < 1e-12f || Vector3.Cross(d1.normalized, d2.normalized).sqrMagnitude < 1e-10f && Vector3.Dot(d1, d2) > 0f)
				{
					pts.RemoveAt(i);
					removed = true;
					// The next point has moved into index i and has to be checked too.
					i--;
				}
			}
		}
	}

	/// <summary>
	/// Contour of the wall cut-out for the window (x, y around its center): its outer contour widened by the
	/// height of its profile's outer base.
	/// </summary>
	public static List<Vector3> GetParametricHoleCutoutContour(FSParametricHole pHole)
	{
		if (pHole == null)
			return null;
		List<Vector3> pts = new List<Vector3>(pHole.OutContourCentered);
		if (pts.Count < 3)
			return null;
		FSParametricHole.FSProfile profile = GetProfile(pHole.profileAlias);
		// An alias with no profile gives no widening.
		float grow = profile != null ? profile.GetOutbaseSize().y : 0f;
		return grow > 0f ? OffsetContour(pts, grow) : pts;
	}

	/// <summary>
	/// The cut-out contour as "x|y|x|y|..." (the form of the lots' CutContourData).
	/// </summary>
	public static string GetParametricHoleCutoutData(FSParametricHole pHole)
	{
		List<Vector3> pts = GetParametricHoleCutoutContour(pHole);
		if (pts == null)
			return null;
		List<string> parts = new List<string>();
		foreach (Vector3 p in pts)
		{
			// "R" with the invariant culture round-trips and always writes a dot, so (0.5, 1)
			// becomes "0.5|1" in any locale.
			parts.Add(p.x.ToString("R", CultureInfo.InvariantCulture));
			parts.Add(p.y.ToString("R", CultureInfo.InvariantCulture));
		}
		return string.Join("|", parts.ToArray());
	}

	/// <summary>
	/// Contour (x, y) moved outwards by d (inwards when d is negative).
	/// </summary>
	static List<Vector3> OffsetContour(List<Vector3> pts, float d)
	{
		// The sign of the shoelace sum gives the winding, and so which side is outward.
		float area = 0f;
		for (int i = 0; i < pts.Count; i++)
		{
			Vector3 a = pts[i], b = pts[(i + 1) % pts.Count];
			area += a.x * b.y - b.x * a.y;
		}
		float s = area >= 0f ? 1f : -1f; // counter-clockwise: the outward normal of (dx, dy) is (dy, -dx)
		List<Vector3> res = new List<Vector3>();
		for (int i = 0; i < pts.Count; i++)
		{
			Vector3 prev = pts[TriangulatorD.GetCircleIndex(i - 1, pts.Count)], cur = pts[i], next = pts[(i + 1) % pts.Count];
			Vector2 e1 = ((Vector2)(cur - prev)).normalized, e2 = ((Vector2)(next - cur)).normalized;
			Vector2 n1 = new Vector2(e1.y, -e1.x) * s, n2 = new Vector2(e2.y, -e2.x) * s;
			Vector2 bis = (n1 + n2).normalized;
			float cos = Vector2.Dot(bis, n1);
			// The bisector shift is d / cos, so both edges move by d: a square corner moves 1.414
			// * d. Capping cos at 0.2 keeps sharp corners to at most 5 * d.
			Vector2 shift = bis * (d / Mathf.Max(cos, 0.2f));
			res.Add(new Vector3(cur.x + shift.x, cur.y + shift.y, cur.z));
		}
		return res;
	}

	#endregion

	#region Profiles

	/// <summary>
	/// Shared by every caller and never cleared; a missing alias is cached as null and is not
	/// loaded again.
	/// </summary>
	static readonly Dictionary<string, FSParametricHole.FSProfile> profiles = new Dictionary<string, FSParametricHole.FSProfile>();

	/// <summary>
	/// The window profile of the alias, read from the resource WEProfiles/&lt;alias&gt; (JSON); null when there is none.
	/// No alias: the plain profile (the editor's start, WEditorUI.SetProfile("")), whose frame is the default one.
	/// </summary>
	public static FSParametricHole.FSProfile GetProfile(string alias)
	{
		if (string.IsNullOrEmpty(alias))
			return new FSParametricHole.FSProfile();
		FSParametricHole.FSProfile p;
		if (profiles.TryGetValue(alias, out p))
			return p;
		TextAsset ta = Resources.Load<TextAsset>("WEProfiles/" + alias);
		p = ta != null ? new FSParametricHole.FSProfile(JSON.JsonDecodeH(ta.text)) : null;
		profiles[alias] = p;
		return p;
	}

	#endregion

	#region Build

	/// <summary>
	/// Builds the window: a frame along its outer contour (the profile's outer base, or a default size) and a
	/// glass pane in each section; the handle model, when given, goes on the sections that open.
	/// </summary>
	public static void BuildWindow(FSParametricHole pHole, GameObject handle, Action<GameObject> onDone, Action<string> onError, bool addSill = true, bool centered = false)
	{
		if (pHole == null)
		{
			// onDone still gets null after the error, so callers always hear back.
			onError?.Invoke("No window data.");
			onDone?.Invoke(null);
			return;
		}
		List<Vector3> outer = new List<Vector3>(centered ? pHole.OutContourCentered : pHole.OutContour);
		if (outer.Count < 3)
		{
			onError?.Invoke("The window has no outer contour.");
			onDone?.Invoke(null);
			return;
		}
		FSParametricHole.FSProfile profile = GetProfile(pHole.profileAlias);
		Vector2 ob = profile != null ? profile.GetOutbaseSize() : Vector2.zero;
		float frame = ob.y > 0f ? ob.y : defaultFrameWidth;
		float depth = ob.x > 0f ? ob.x : defaultFrameDepth;

		GameObject root = new GameObject("ParametricWindow_" + pHole.id);
		// A contour that is not centered is moved so that its bounds center is at the origin.
		Vector3 shift = centered ? Vector3.zero : -GetBoundsOf(pHole.OutContour).center;

		// The inner contour keeps the outer contour's point count and order, which RingMesh pairs
		// by index.
		List<Vector3> inner = OffsetContour(outer, -frame);
		AddPart(root, "frame", RingMesh(outer, inner, depth, shift));

		if (pHole.sections != null)
			foreach (FSParametricHole.PHSection sec in pHole.sections)
			{
				if (sec == null || sec.isUnion)
					continue;
				List<Vector3> pts = new List<Vector3>(pHole.GetSectionPoints(sec, 0f));
				if (pts.Count < 3)
					continue;
				AddPart(root, "glass_" + sec.id, RingMesh(pts, null, glassThickness, shift));
				if (handle != null && sec.openType != 0)
				{
					Bounds b = GetBoundsOf(pts.ToArray());
					GameObject h = UnityEngine.Object.Instantiate(handle, root.transform);
					h.SetActive(true);
					// At the section's right edge less the frame, at mid height, on the front
					// face.
					h.transform.localPosition = new Vector3(b.max.x - frame, b.center.y, 0f) + shift + Vector3.forward * depth * 0.5f;
				}
			}

		// The sill is a 2 cm strip along the bottom of the sill lines' bounds, twice the frame
		// depth.
		if (addSill && pHole.sillLines != null && pHole.sillLines.Length >= 2)
		{
			Bounds b = GetBoundsOf(pHole.sillLines);
			List<Vector3> sill = new List<Vector3> {
				new Vector3(b.min.x, b.min.y, 0f), new Vector3(b.max.x, b.min.y, 0f),
				new Vector3(b.max.x, b.min.y + 0.02f, 0f), new Vector3(b.min.x, b.min.y + 0.02f, 0f) };
			AddPart(root, "sill", RingMesh(sill, null, depth * 2f, shift));
		}
		onDone?.Invoke(root);
	}

	static void AddPart(GameObject root, string name, Mesh m)
	{
		if (m == null)
			return;
		GameObject go = new GameObject(name);
		go.transform.SetParent(root.transform, false);
		go.AddComponent<MeshFilter>().sharedMesh = m;
		go.AddComponent<MeshRenderer>();
	}

	/// <summary>
	/// Solid between the outer contour and the inner one (a frame), or the whole outer contour when inner is
	/// null (a pane), depth thick along z.
	/// </summary>
	static Mesh RingMesh(List<Vector3> outer, List<Vector3> inner, float depth, Vector3 shift)
	{
		List<OLDE.Polygon> polys = new List<OLDE.Polygon>();
		Vector3 f = Vector3.forward * depth * 0.5f;
		int n = outer.Count;
		for (int i = 0; i < n; i++)
		{
			int j = (i + 1) % n;
			Vector3 a = outer[i] + shift, b = outer[j] + shift;
			polys.Add(Quad(a - f, b - f, b + f, a + f));
			if (inner != null)
			{
				Vector3 ia = inner[i] + shift, ib = inner[j] + shift;
				polys.Add(Quad(ib - f, ia - f, ia + f, ib + f));
				polys.Add(Quad(a + f, b + f, ib + f, ia + f));
				polys.Add(Quad(b - f, a - f, ia - f, ib - f));
			}
		}
		if (inner == null)
		{
			// The pane is a fan from the average of the points, which covers the contour only when
			// every edge is visible from that point, as in a convex contour.
			Vector3 c = Vector3.zero;
			foreach (Vector3 p in outer)
				c += p;
			c = c / n + shift;
			for (int i = 0; i < n; i++)
			{
				Vector3 a = outer[i] + shift, b = outer[(i + 1) % n] + shift;
				polys.Add(Tri(c + f, a + f, b + f));
				polys.Add(Tri(c - f, b - f, a - f));
			}
		}
		OLDE.CSG csg = OLDE.CSG.FromPolygons(polys);
		return csg.Count > 0 ? OLDE.Extensions.CSG2Mesh(csg, null) : null;
	}

	static OLDE.Polygon Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
	{
		// The normal comes from the winding of the first three corners.
		Vector3 n = Vector3.Cross(b - a, c - a).normalized;
		return new OLDE.Polygon(new[] { V(a, n), V(b, n), V(c, n), V(d, n) });
	}

	static OLDE.Polygon Tri(Vector3 a, Vector3 b, Vector3 c)
	{
		Vector3 n = Vector3.Cross(b - a, c - a).normalized;
		return new OLDE.Polygon(new[] { V(a, n), V(b, n), V(c, n) });
	}

	static OLDE.Vertex V(Vector3 p, Vector3 n)
	{
		// Planar UVs, with x + z across and y up.
		return new OLDE.Vertex(p, n, new Vector2(p.x + p.z, p.y), Vector2.zero);
	}

	#endregion

	#region Lots

	/// <summary>
	/// Writes the window into the lot and saves it to the user's library, in the category.
	/// </summary>
	public static void SaveLot(FSParametricHole pHole, Lot lot, Action<Lot> onDone, Action<string> onError, string name, CatalogType type,
		GameObject windowGO, string[] modifiers, int price, List<FSSurface> colors, string formula, Category category)
	{
		// Only onError is called here; onDone is not.
		if (lot == null)
		{
			onError?.Invoke("No lot to save.");
			return;
		}
		FillLot(lot, pHole, name, type, windowGO, modifiers, price, colors, formula);
		CommonHelper.RunCoroutine(SaveToLibrary(lot, windowGO, category, onDone, onError), null);
	}

	/// <summary>
	/// Makes a new lot of the window in the user's library, in the category.
	/// </summary>
	public static void SaveAsNewLot(FSParametricHole pHole, Action<Lot> onDone, Action<string> onError, string name, CatalogType type,
		GameObject windowGO, string[] modifiers, int price, List<FSSurface> colors, string formula, Category category)
	{
		Lot lot = new Lot();
		FillLot(lot, pHole, name, type, windowGO, modifiers, price, colors, formula);
		CommonHelper.RunCoroutine(SaveToLibrary(lot, windowGO, category, onDone, onError), null);
	}

	// the lot goes with a preview of the window; a lot with an id is updated
	static IEnumerator SaveToLibrary(Lot lot, GameObject windowGO, Category category, Action<Lot> onDone, Action<string> onError)
	{
		Vector3 size;
		// Without a window object the lot is saved with no preview.
		Texture2D preview = windowGO != null ? PreviewManager.CreatePreviewFor(new List<Transform> { windowGO.transform }, out size) : null;
		yield return UGlobalParameters.CurrentUser.CurrentElibrary.CreateLot(onDone, onError, lot.caption, category,
			previewFile: preview != null ? preview.EncodeToPNG() : null, extForFilePreview: "png", lotForSave: lot);
	}

	static void FillLot(Lot lot, FSParametricHole pHole, string name, CatalogType type, GameObject windowGO, string[] modifiers, int price, List<FSSurface> colors, string formula)
	{
		lot.caption = name;
		lot.type = type;
		lot.price = price;
		lot.SetSets(colors);
		if (pHole != null)
		{
			// The cut-out data is written only when the window has a cut-out contour.
			lot.Set2DModifierValues("ParametricHole", new List<string> { JSON.JsonEncodeH(pHole.Serialize()) });
			string cut = GetParametricHoleCutoutData(pHole);
			if (!string.IsNullOrEmpty(cut))
				lot.Set2DModifierValues("CutContourData", new List<string> { cut });
		}
		if (modifiers != null)
			foreach (string m in modifiers)
				if (!string.IsNullOrEmpty(m) && !lot.HasModifier(m))
					lot.Set2DModifierValues(m, new List<string>());
		// Otherwise the size is left unchanged.
		if (windowGO != null && windowGO.activeInHierarchy)   // shown in the 3D view
		{
			Bounds b = FUtilities.GetBoundsOfHierarchy(windowGO);
			lot.size = b.size;
		}
		else if (GetParametricHoleCutoutContour(pHole) is List<Vector3> cutout)   // else the wall opening's width and height
		{
			Bounds b = GetBoundsOf(cutout.ToArray());
			// The existing depth is kept.
			lot.size = new Vector3(b.size.x, b.size.y, lot.size.z);
		}
		// An empty formula keeps the lot's current one.
		if (!string.IsNullOrEmpty(formula))
			lot.planViewFormula = formula;
	}

	#endregion
}
