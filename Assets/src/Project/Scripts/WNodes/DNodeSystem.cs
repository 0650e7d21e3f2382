using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Graph of a window's points and lines (x, y plane): finds its sections, the smallest closed areas the
/// lines bound, and its outer contour.
/// </summary>
public class DNodeSystem
{
	public class DNode
	{
		public int id;
		public Vector2 pos;
		public List<DLink> links = new List<DLink>();
	}

	public class DLink
	{
		public int id;
		public DNode start, end;

		/// <summary>
		/// Assumes n is one of the two ends. Any other node gets start.
		/// </summary>
		public DNode Other(DNode n)
		{
			return n == start ? end : start;
		}
	}

	/// <summary>
	/// A closed area: its points in order round it and the lines between them.
	/// </summary>
	public class DSection
	{
		public List<DNode> points = new List<DNode>();
		public List<DLink> links = new List<DLink>();
		public float area;

		/// <summary>
		/// The section's point ids, sorted, as "_id_id..." (the form WESection uses).
		/// </summary>
		public string GetStringID()
		{
			// For point ids 7, 3, 12 this gives "_3_7_12". A section with no points gives null.
			if (points.Count == 0)
				return null;
			List<int> ids = new List<int>();
			foreach (DNode n in points)
				ids.Add(n.id);
			ids.Sort();
			string res = "";
			foreach (int id in ids)
				res += "_" + id;
			return res;
		}
	}

	readonly List<DNode> nodes = new List<DNode>();
	readonly List<DLink> links = new List<DLink>();

	public static DNodeSystem Init(FSParametricHole pHole)
	{
		return Init(pHole != null ? pHole.points : null, pHole != null ? pHole.lines : null);
	}

	public static DNodeSystem Init(FSParametricHole.PHPoint[] points, FSParametricHole.PHLine[] lines)
	{
		DNodeSystem ds = new DNodeSystem();
		Dictionary<int, DNode> byId = new Dictionary<int, DNode>();
		// Null points are skipped. For a repeated id, the first point wins.
		if (points != null)
			foreach (var p in points)
				if (p != null && !byId.ContainsKey(p.id))
				{
					DNode n = new DNode { id = p.id, pos = p.pos };
					byId.Add(p.id, n);
					ds.nodes.Add(n);
				}
		if (lines != null)
			foreach (var l in lines)
			{
				DNode s, e;
				// Lines with an unknown end id, or starting and ending at the same point, are
				// dropped. Repeated lines are kept as parallel links.
				if (l == null || !byId.TryGetValue(l.sID, out s) || !byId.TryGetValue(l.eID, out e) || s == e)
					continue;
				DLink link = new DLink { id = l.id, start = s, end = e };
				s.links.Add(link);
				e.links.Add(link);
				ds.links.Add(link);
			}
		return ds;
	}

	public static DNodeSystem Init(WEPoint[] points, WELine[] lines)
	{
		List<FSParametricHole.PHPoint> pts = new List<FSParametricHole.PHPoint>();
		if (points != null)
			foreach (WEPoint p in points)
				pts.Add(new FSParametricHole.PHPoint(p));
		List<FSParametricHole.PHLine> lns = new List<FSParametricHole.PHLine>();
		// Hidden line objects take no part in the sections.
		if (lines != null)
			foreach (WELine l in lines)
				if (l != null && l.gameObject.activeSelf)
					lns.Add(new FSParametricHole.PHLine(l));
		return Init(pts.ToArray(), lns.ToArray());
	}

	/// <summary>
	/// The inner sections (counter-clockwise faces of the graph, dangling lines left out), and with more than
	/// one of them the outer contour too (the window editor keeps it as its out section); outer gets the
	/// outer contour of the biggest part.
	/// </summary>
	public List<DSection> FindSections(out DSection outer)
	{
		outer = null;
		List<DSection> res = new List<DSection>();

		// lines still on a cycle: drop dangling ones repeatedly
		HashSet<DLink> live = new HashSet<DLink>(links);
		// Removes lines with a free end, pass after pass, until none is left. A stub whose removal
		// leaves another free end is cleared on a later pass.
		bool changed = true;
		while (changed)
		{
			changed = false;
			foreach (DNode n in nodes)
			{
				int deg = 0;
				DLink last = null;
				foreach (DLink l in n.links)
					if (live.Contains(l)) { deg++; last = l; }
				if (deg == 1)
				{
					live.Remove(last);
					changed = true;
				}
			}
		}

		// Each line is walked once in each direction, keyed by line and start node, so every face
		// comes out exactly once.
		HashSet<KeyValuePair<DLink, DNode>> used = new HashSet<KeyValuePair<DLink, DNode>>();
		foreach (DLink l in live)
			foreach (DNode from in new[] { l.start, l.end })
			{
				var key = new KeyValuePair<DLink, DNode>(l, from);
				if (used.Contains(key))
					continue;
				DSection sec = new DSection();
				DLink cur = l;
				DNode n = from;
				// Bounds the walk by twice the live line count plus two, so a walk that never
				// returns to its start still ends.
				int guard = live.Count * 2 + 2;
				while (guard-- > 0)
				{
					used.Add(new KeyValuePair<DLink, DNode>(cur, n));
					sec.points.Add(n);
					sec.links.Add(cur);
					DNode next = cur.Other(n);
					cur = NextLink(next, cur, live);
					n = next;
					if (cur == l && n == from)
						break;
				}
				sec.area = Area(sec.points);
				// Counter-clockwise walks give positive area and are inner sections. The clockwise
				// outer contours come out negative, and the most negative, the biggest part, is
				// kept.
				if (sec.area > 1e-9f)
					res.Add(sec);
				else if (outer == null || sec.area < outer.area)
					outer = sec;
			}
		// With one section the outer contour is the same loop reversed, so it is left out.
		if (res.Count > 1 && outer != null)
			res.Add(outer);
		return res;
	}

	/// <summary>
	/// Going along arrived into node, the next line turning most to the right (the face keeps to the left).
	/// </summary>
	static DLink NextLink(DNode node, DLink arrived, HashSet<DLink> live)
	{
		// The direction back along the arrived line. Candidates are measured clockwise from it.
		Vector2 back = arrived.Other(node).pos - node.pos;
		float backAngle = Mathf.Atan2(back.y, back.x);
		DLink best = arrived;
		float bestTurn = float.MaxValue;
		foreach (DLink l in node.links)
		{
			if (l == arrived || !live.Contains(l))
				continue;
			Vector2 d = l.Other(node).pos - node.pos;
			float turn = Mathf.Atan2(d.y, d.x) - backAngle;
			while (turn <= 0f) turn += Mathf.PI * 2f;
			while (turn > Mathf.PI * 2f) turn -= Mathf.PI * 2f;
			// smallest clockwise angle from the way back: the rightmost turn going on
			float cw = Mathf.PI * 2f - turn;
			// The smallest clockwise angle from the way back wins. Arriving eastward at a node
			// with lines north, east and south, north is chosen (cw = π/2), a left turn that keeps
			// the face on the left.
			if (cw < bestTurn)
			{
				bestTurn = cw;
				best = l;
			}
		}
		return best;
	}

	static float Area(List<DNode> pts)
	{
		float s = 0f;
		for (int i = 0; i < pts.Count; i++)
		{
			// Shoelace sum. The square (0,0),(1,0),(1,1),(0,1) gives 1, and the reversed order
			// gives -1.
			Vector2 a = pts[i].pos, b = pts[(i + 1) % pts.Count].pos;
			s += a.x * b.y - b.x * a.y;
		}
		return s * 0.5f;
	}
}
