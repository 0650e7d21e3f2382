using System.Collections.Generic;
using UnityEngine;

namespace OLDE
{
	/// <summary>
	/// Convex planar polygon of a CSG solid. Shared holds the data of the object it came from (CSGAddData).
	/// </summary>
	public class Polygon
	{
		public Vertex[] Vertices;
		public object Shared;

		internal Vector3 planeNormal;
		internal float planeW;

		public Polygon(Vertex[] vertices) : this(vertices, null)
		{
		}

		public Polygon(Vertex[] vertices, object shared)
		{
			Vertices = vertices;
			Shared = shared;
			CalculatePlane();
		}

		Polygon(Vertex[] vertices, object shared, Vector3 normal, float w)
		{
			Vertices = vertices;
			Shared = shared;
			planeNormal = normal;
			planeW = w;
		}

		/// <summary>
		/// A polygon with no area has no plane and is dropped by the CSG operations.
		/// </summary>
		public bool IsValid
		{
			get { return Vertices != null && Vertices.Length >= 3 && planeNormal != Vector3.zero; }
		}

		void CalculatePlane()
		{
			planeNormal = Vector3.zero;
			planeW = 0f;
			if (Vertices == null || Vertices.Length < 3)
				return;
			// Newell's method: robust for polygons whose first points are collinear; taken about the polygon's centre,
			// so a polygon far from the origin (a surface in the shapes editor) keeps its normal's precision.
			Vector3 n = Vector3.zero;
			Vector3 center = Vector3.zero;
			for (int i = 0; i < Vertices.Length; i++)
				center += Vertices[i].Position;
			center /= Vertices.Length;
			for (int i = 0; i < Vertices.Length; i++)
			{
				Vector3 a = Vertices[i].Position - center;
				Vector3 b = Vertices[(i + 1) % Vertices.Length].Position - center;
				n.x += (a.y - b.y) * (a.z + b.z);
				n.y += (a.z - b.z) * (a.x + b.x);
				n.z += (a.x - b.x) * (a.y + b.y);
			}
			float m = n.magnitude;
			if (m < 1e-12f || float.IsNaN(m))
				return;
			planeNormal = n / m;
			planeW = Vector3.Dot(planeNormal, center);
		}

		public Polygon Clone()
		{
			Vertex[] vs = new Vertex[Vertices.Length];
			for (int i = 0; i < vs.Length; i++)
				vs[i] = Vertices[i].Clone();
			return new Polygon(vs, Shared, planeNormal, planeW);
		}

		public Polygon CloneWithShift(Vector3 shift)
		{
			Vertex[] vs = new Vertex[Vertices.Length];
			for (int i = 0; i < vs.Length; i++)
			{
				vs[i] = Vertices[i].Clone();
				vs[i].Position += shift;
			}
			return new Polygon(vs, Shared, planeNormal, planeW + Vector3.Dot(planeNormal, shift));
		}

		public void Flip()
		{
			System.Array.Reverse(Vertices);
			for (int i = 0; i < Vertices.Length; i++)
				Vertices[i].Flip();
			planeNormal = -planeNormal;
			planeW = -planeW;
		}

		const float EPSILON = 1e-5f;
		const int COPLANAR = 0, FRONT = 1, BACK = 2, SPANNING = 3;

		/// <summary>
		/// Splits polygon by the plane of this polygon into the four lists.
		/// </summary>
		internal static void SplitPolygon(Vector3 normal, float w, Polygon polygon,
			List<Polygon> coplanarFront, List<Polygon> coplanarBack, List<Polygon> front, List<Polygon> back)
		{
			int polygonType = 0;
			Vertex[] vs = polygon.Vertices;
			int[] types = new int[vs.Length];
			for (int i = 0; i < vs.Length; i++)
			{
				float t = Vector3.Dot(normal, vs[i].Position) - w;
				int type = t < -EPSILON ? BACK : (t > EPSILON ? FRONT : COPLANAR);
				polygonType |= type;
				types[i] = type;
			}

			switch (polygonType)
			{
				case COPLANAR:
					(Vector3.Dot(normal, polygon.planeNormal) > 0 ? coplanarFront : coplanarBack).Add(polygon);
					break;
				case FRONT:
					front.Add(polygon);
					break;
				case BACK:
					back.Add(polygon);
					break;
				default:
					List<Vertex> f = new List<Vertex>();
					List<Vertex> b = new List<Vertex>();
					for (int i = 0; i < vs.Length; i++)
					{
						int j = (i + 1) % vs.Length;
						int ti = types[i], tj = types[j];
						Vertex vi = vs[i], vj = vs[j];
						if (ti != BACK) f.Add(vi);
						if (ti != FRONT) b.Add(ti != BACK ? vi.Clone() : vi);
						if ((ti | tj) == SPANNING)
						{
							float t = (w - Vector3.Dot(normal, vi.Position)) / Vector3.Dot(normal, vj.Position - vi.Position);
							Vertex v = vi.Interpolate(vj, t);
							f.Add(v);
							b.Add(v.Clone());
						}
					}
					if (f.Count >= 3) front.Add(new Polygon(f.ToArray(), polygon.Shared, polygon.planeNormal, polygon.planeW));
					if (b.Count >= 3) back.Add(new Polygon(b.ToArray(), polygon.Shared, polygon.planeNormal, polygon.planeW));
					break;
			}
		}
	}
}
