using System.Collections.Generic;
using UnityEngine;

namespace OLDE
{
	/// <summary>
	/// Constructive solid geometry on polygon sets with BSP trees: union, subtract, intersect and
	/// the "my self only" variants that keep only this solid's surfaces (used to cut holes in wall meshes).
	/// </summary>
	public class CSG
	{
		Polygon[] polygons = new Polygon[0];

		public Polygon[] Polygons
		{
			get { return polygons; }
		}

		public int Count
		{
			get { return polygons.Length; }
		}

		/// <summary>
		/// A null list gives an empty solid. Null and invalid polygons are dropped, and the kept
		/// ones are not cloned.
		/// </summary>
		public static CSG FromPolygons(IEnumerable<Polygon> polys)
		{
			CSG csg = new CSG();
			List<Polygon> list = new List<Polygon>();
			if (polys != null)
				foreach (Polygon p in polys)
					if (p != null && p.IsValid)
						list.Add(p);
			csg.polygons = list.ToArray();
			return csg;
		}

		public static CSG FromPolygons(Polygon[] polys)
		{
			return FromPolygons((IEnumerable<Polygon>)polys);
		}

		/// <summary>
		/// Deep copy. Boolean operations split and flip polygons, so they work on clones to leave
		/// this solid unchanged.
		/// </summary>
		public CSG Clone()
		{
			Polygon[] ps = new Polygon[polygons.Length];
			for (int i = 0; i < ps.Length; i++)
				ps[i] = polygons[i].Clone();
			return new CSG { polygons = ps };
		}

		public CSG CloneWithShift(Vector3 shift)
		{
			Polygon[] ps = new Polygon[polygons.Length];
			for (int i = 0; i < ps.Length; i++)
				ps[i] = polygons[i].CloneWithShift(shift);
			return new CSG { polygons = ps };
		}

		/// <summary>
		/// Axis aligned bounds of all vertices.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				// The first vertex seeds the bounds. With no vertices, the result is zero-size
				// bounds at the origin.
				bool first = true;
				Bounds b = new Bounds();
				for (int i = 0; i < polygons.Length; i++)
					for (int j = 0; j < polygons[i].Vertices.Length; j++)
					{
						Vector3 p = polygons[i].Vertices[j].Position;
						if (first)
						{
							b = new Bounds(p, Vector3.zero);
							first = false;
						}
						else
							b.Encapsulate(p);
					}
				return b;
			}
		}

		/// <summary>
		/// Sets the shared data (CSGAddData) of all polygons and vertices.
		/// </summary>
		public void SetShared(object shared)
		{
			for (int i = 0; i < polygons.Length; i++)
			{
				polygons[i].Shared = shared;
				for (int j = 0; j < polygons[i].Vertices.Length; j++)
					polygons[i].Vertices[j].Shared = shared;
			}
		}

		/// <summary>
		/// Appends the polygons of other to this one (no boolean operation).
		/// </summary>
		public void AddCSG(CSG other)
		{
			if (other == null)
				return;
			// Other's polygons are cloned; this solid's own polygons stay as they are.
			List<Polygon> list = new List<Polygon>(polygons);
			for (int i = 0; i < other.polygons.Length; i++)
				list.Add(other.polygons[i].Clone());
			polygons = list.ToArray();
		}

		/// <summary>
		/// Each tree is clipped against the other. Then b is inverted, clipped again and inverted
		/// back, which drops b's faces that lie on a's surface, so shared faces appear only once.
		/// </summary>
		public CSG Union(CSG csg)
		{
			Node a = new Node(Clone().polygons);
			Node b = new Node(csg.Clone().polygons);
			a.ClipTo(b);
			b.ClipTo(a);
			b.Invert();
			b.ClipTo(a);
			b.Invert();
			a.Build(b.AllPolygons());
			return FromPolygons(a.AllPolygons());
		}

		/// <summary>
		/// Subtraction is the complement of (complement of a, united with b). That is why a is
		/// inverted before and after.
		/// </summary>
		public CSG Subtract(CSG csg)
		{
			Node a = new Node(Clone().polygons);
			Node b = new Node(csg.Clone().polygons);
			a.Invert();
			a.ClipTo(b);
			b.ClipTo(a);
			b.Invert();
			b.ClipTo(a);
			b.Invert();
			a.Build(b.AllPolygons());
			a.Invert();
			return FromPolygons(a.AllPolygons());
		}

		/// <summary>
		/// Subtraction that also closes the cut with the cutter's surfaces inside this solid.
		/// </summary>
		public CSG SubtractA(CSG csg)
		{
			return Subtract(csg);
		}

		/// <summary>
		/// This solid's surfaces outside csg; nothing of csg is added (the cut stays open).
		/// </summary>
		public CSG SubtractMySelfOnly(CSG csg)
		{
			// An empty or null cutter returns a copy, never this.
			if (csg == null || csg.polygons.Length == 0)
				return Clone();
			Node b = new Node(csg.Clone().polygons);
			// Clipping removes the parts inside the cutter, leaving only this solid's surfaces
			// outside it.
			return FromPolygons(b.ClipPolygons(Clone().polygons));
		}

		public CSG SubtractMySelfOnly(List<CSG> csgs)
		{
			CSG res = this;
			if (csgs != null)
				for (int i = 0; i < csgs.Count; i++)
					res = res.SubtractMySelfOnly(csgs[i]);
			// If nothing was cut, a copy is returned, so callers always get a new object.
			return res == this ? Clone() : res;
		}

		/// <summary>
		/// This solid's surfaces that stay on the outside of the union with csg.
		/// </summary>
		public CSG UnionMySelfOnly(CSG csg)
		{
			return SubtractMySelfOnly(csg);
		}

		/// <summary>
		/// This solid's surfaces inside csg.
		/// </summary>
		CSG IntersectMySelfOnly(CSG csg)
		{
			if (csg == null || csg.polygons.Length == 0)
				return new CSG();
			Node b = new Node(csg.Clone().polygons);
			// Inverting the cutter swaps inside and outside, so clipping now keeps the parts
			// within it.
			b.Invert();
			return FromPolygons(b.ClipPolygons(Clone().polygons));
		}

		/// <summary>
		/// Splits this solid's surfaces by the solid cut: outside - the part outside it, inside - the part in it.
		/// </summary>
		public void Slice(CSG cut, out CSG outside, out CSG inside)
		{
			CSG src = this;
			// With a null cut, everything counts as outside and inside is empty.
			if (cut != null && cut.SignedVolume() < 0f)
				cut = cut.Inverse();   // its faces turned to its inside (a reversed outline): outside is in front of them
			outside = src.SubtractMySelfOnly(cut);
			inside = src.IntersectMySelfOnly(cut);
		}

		/// <summary>
		/// The volume its surfaces enclose, below zero where they face inward; an open tube (a cutter with no caps) keeps the
		/// sign of its sides' winding.
		/// </summary>
		float SignedVolume()
		{
			// Measured around the bounds centre. For example, a unit cube with outward faces gives
			// +1. Each fan triangle adds six times its tetrahedron's volume, hence the division by
			// 6.
			Vector3 c = bounds.center;
			float v = 0f;
			for (int i = 0; i < polygons.Length; i++)
			{
				Vertex[] vs = polygons[i].Vertices;
				// The fan from vertex 0 assumes each polygon is planar and convex.
				for (int j = 2; j < vs.Length; j++)
					v += Vector3.Dot(vs[0].Position - c, Vector3.Cross(vs[j - 1].Position - c, vs[j].Position - c));
			}
			return v / 6f;
		}

		/// <summary>
		/// Parts of this solid outside and inside cut, those with polygons only.
		/// </summary>
		public CSG[] Slice(CSG cut)
		{
			CSG outside, inside;
			Slice(cut, out outside, out inside);
			List<CSG> res = new List<CSG>();
			if (outside.Count > 0) res.Add(outside);
			if (inside.Count > 0) res.Add(inside);
			return res.ToArray();
		}

		/// <summary>
		/// The complement: all polygons turned inside out.
		/// </summary>
		public CSG Inverse()
		{
			CSG csg = Clone();
			for (int i = 0; i < csg.polygons.Length; i++)
				csg.polygons[i].Flip();
			return csg;
		}

		/// <summary>
		/// BSP tree node; built, walked and clipped without recursion so big meshes fit the stack.
		/// </summary>
		class Node
		{
			/// <summary>
			/// A node without a plane is an empty leaf; clipping passes polygons through it
			/// unchanged.
			/// </summary>
			bool hasPlane;
			Vector3 normal;
			float w;
			Node front, back;
			List<Polygon> polygons = new List<Polygon>();

			public Node()
			{
			}

			public Node(IList<Polygon> polys)
			{
				Build(polys);
			}

			List<Node> AllNodes()
			{
				List<Node> nodes = new List<Node>();
				Stack<Node> stack = new Stack<Node>();
				stack.Push(this);
				while (stack.Count > 0)
				{
					Node n = stack.Pop();
					nodes.Add(n);
					if (n.front != null) stack.Push(n.front);
					if (n.back != null) stack.Push(n.back);
				}
				return nodes;
			}

			public void Invert()
			{
				foreach (Node n in AllNodes())
				{
					for (int i = 0; i < n.polygons.Count; i++)
						n.polygons[i].Flip();
					// The plane is flipped with the polygons and the children are swapped, so
					// front still means outside.
					n.normal = -n.normal;
					n.w = -n.w;
					Node t = n.front;
					n.front = n.back;
					n.back = t;
				}
			}

			/// <summary>
			/// Removes the parts of polys inside the solid of this tree.
			/// </summary>
			public List<Polygon> ClipPolygons(IList<Polygon> polys)
			{
				List<Polygon> result = new List<Polygon>();
				Stack<KeyValuePair<Node, List<Polygon>>> stack = new Stack<KeyValuePair<Node, List<Polygon>>>();
				stack.Push(new KeyValuePair<Node, List<Polygon>>(this, new List<Polygon>(polys)));
				while (stack.Count > 0)
				{
					var item = stack.Pop();
					Node n = item.Key;
					if (!n.hasPlane)
					{
						result.AddRange(item.Value);
						continue;
					}
					List<Polygon> f = new List<Polygon>();
					List<Polygon> b = new List<Polygon>();
					for (int i = 0; i < item.Value.Count; i++)
						Polygon.SplitPolygon(n.normal, n.w, item.Value[i], f, b, f, b);
					// If there is no front child, the polygons in front are outside the solid and
					// are kept.
					if (n.front != null)
						stack.Push(new KeyValuePair<Node, List<Polygon>>(n.front, f));
					else
						result.AddRange(f);
					// If there is no back child, the polygons behind are inside the solid and are
					// dropped.
					if (n.back != null)
						stack.Push(new KeyValuePair<Node, List<Polygon>>(n.back, b));
				}
				return result;
			}

			public void ClipTo(Node bsp)
			{
				foreach (Node n in AllNodes())
					n.polygons = bsp.ClipPolygons(n.polygons);
			}

			public List<Polygon> AllPolygons()
			{
				List<Polygon> res = new List<Polygon>();
				foreach (Node n in AllNodes())
					res.AddRange(n.polygons);
				return res;
			}

			public void Build(IList<Polygon> polys)
			{
				// Empty input leaves a node without a plane, so clipping against it keeps
				// everything.
				if (polys == null || polys.Count == 0)
					return;
				Stack<KeyValuePair<Node, List<Polygon>>> stack = new Stack<KeyValuePair<Node, List<Polygon>>>();
				stack.Push(new KeyValuePair<Node, List<Polygon>>(this, new List<Polygon>(polys)));
				while (stack.Count > 0)
				{
					var item = stack.Pop();
					Node n = item.Key;
					List<Polygon> list = item.Value;
					if (list.Count == 0)
						continue;
					int first = 0;
					if (!n.hasPlane)
					{
						n.hasPlane = true;
						n.normal = list[0].planeNormal;
						n.w = list[0].planeW;
						n.polygons.Add(list[0]);   // the polygon that gives the plane lies in it, however its points are rounded
						first = 1;
					}
					List<Polygon> f = new List<Polygon>();
					List<Polygon> b = new List<Polygon>();
					for (int i = first; i < list.Count; i++)
						Polygon.SplitPolygon(n.normal, n.w, list[i], n.polygons, n.polygons, f, b);
					if (f.Count > 0)
					{
						// Existing children are reused, so Build can add polygons to an already
						// built tree, as Union and Subtract do.
						if (n.front == null) n.front = new Node();
						stack.Push(new KeyValuePair<Node, List<Polygon>>(n.front, f));
					}
					if (b.Count > 0)
					{
						if (n.back == null) n.back = new Node();
						stack.Push(new KeyValuePair<Node, List<Polygon>>(n.back, b));
					}
				}
			}
		}
	}
}
