/*
 * Performs 2D constructive solid geometry on closed outlines stored as directed segments, using
 * binary space partitioning trees of lines. union, subtract and intersect build Node trees from
 * clones of both operands, clip each tree's segments against the other through splitSegment, and
 * invert trees to swap sides between steps. They then gather the surviving segments into a new
 * CSG2D. toPolygons chains segments end to start back into point loops, and TryGetUnionPolygon
 * keeps the longest loop. CSG2DTests unions two serialized contours on a button press in edit mode
 * and draws them as gizmos.
 */
using OLDE;
using System.Collections.Generic;
using UnityEngine;

public class CSG2D
{
	#region Polygon

	public class Polygon
	{
		public List<Vector2> points;

		public Polygon()
		{
			points = new List<Vector2>();
		}
	}

	#endregion

	#region Line

	public class Line
	{
		/// <summary>
		/// Vertices within this signed distance of the line count as lying on it.
		/// </summary>
		const float EPSILON = 0.00001f;

		/// <summary>
		/// These values are bit flags: RIGHT | LEFT equals SPANNING, so OR-ing the vertex types
		/// yields the segment's type.
		/// </summary>
		const int COLINEAR = 0;
		const int RIGHT = 1;
		const int LEFT = 2;
		const int SPANNING = 3;

		public Vector2 origin;
		public Vector2 direction;
		public Vector2 normal;

		public Line(Vector2 _origin, Vector2 _direction)
		{
			origin = _origin;
			direction = _direction;
			// The normal is the direction turned 90 degrees counterclockwise; direction (1,0)
			// gives normal (0,1), so points with positive dot lie LEFT.
			normal = new Vector2(-direction.y, direction.x);
		}

		public static Line fromPoints(Vector2 a, Vector2 b)
		{
			// Equal points give a zero direction and a zero normal, which classifies every point
			// as COLINEAR.
			Vector2 direction = (b - a).normalized;
			return new Line(a, direction);
		}

		public Line clone()
		{
			return new Line(origin, direction);
		}

		public void flip()
		{
			direction = -direction;
			// Negating both swaps which side counts as left or right.
			normal = -normal;
		}

		/// <summary>
		/// Sorts a segment into one of four lists by the signed distance of its vertices to this
		/// line, cutting it in two when its endpoints lie on opposite sides.
		/// </summary>
		public void splitSegment
		(
			Segment segment,
			List<Segment> colinearRight,
			List<Segment> colinearLeft,
			List<Segment> right,
			List<Segment> left
		)
		{
			float val = 0f;
			int segmentType = 0;

			List<int> types = new List<int>();

			for (int i = 0; i < segment.vertices.Count; i++)
			{
				val = Vector2.Dot(normal, segment.vertices[i] - origin);
				// One endpoint on the line and one off it ORs to RIGHT or LEFT, so such a segment
				// is never cut.
				int vType = (val < -EPSILON) ? RIGHT : (val > EPSILON) ? LEFT : COLINEAR;
				segmentType |= vType;

				types.Add(vType);
			}

			switch (segmentType)
			{
				// Segment is on the line
				case COLINEAR:
				{
					// Colinear segments whose own normal faces the same way as this line go to the
					// first list, and opposite-facing ones go to the second.
					List<Segment> toAddTo = (Vector3.Dot(this.normal, segment.line.normal) > 0f) ? colinearRight : colinearLeft;

					toAddTo.Add(segment);
					break;
				}

				// Segment is right ot the line
				case RIGHT:
				{
					right.Add(segment);
					break;
				}

				// Segment is left of the line
				case LEFT:
				{
					left.Add(segment);
					break;
				}

				// Segment intersects the line
				case SPANNING:
				{
					List<Vector2> rs = new List<Vector2>();
					List<Vector2> ls = new List<Vector2>();

					int type0 = types[0];
					int type1 = types[1];

					Vector2 p0 = segment.vertices[0];
					Vector2 p1 = segment.vertices[1];

					if (type0 == RIGHT && type1 == RIGHT)
					{
						rs.Add(p0);
						rs.Add(p1);
					}

					if (type0 == LEFT && type1 == LEFT)
					{
						ls.Add(p0);
						ls.Add(p1);
					}

					if (type0 == RIGHT && type1 == LEFT)
					{
						// val is the fraction along p0 to p1 where the signed distance reaches
						// zero; distances -1 and 3 give 1/(3-(-1)) = 0.25.
						val = Vector2.Dot(normal, origin - p0) / Vector2.Dot(normal, p1 - p0);
						Vector2 q0 = Vector2.Lerp(p0, p1, val);

						rs.Add(p0);
						rs.Add(q0);

						ls.Add(q0);
						ls.Add(p1);
					}

					if (type0 == LEFT && type1 == RIGHT)
					{
						val = Vector2.Dot(normal, origin - p0) / Vector2.Dot(normal, p1 - p0);
						Vector2 q0 = Vector2.Lerp(p0, p1, val);

						ls.Add(p0);
						ls.Add(q0);

						rs.Add(q0);
						rs.Add(p1);
					}

					if (rs.Count >= 2)
						right.Add(new Segment(rs, segment.shared));

					if (ls.Count >= 2)
						left.Add(new Segment(ls, segment.shared));

					break;
				}
			}
		}
	}
	#endregion

	#region Segment

	public class Segment
	{
		public List<Vector2> vertices;
		public object		 shared;
		public Line			 line;

		public Segment()
		{
			// This constructor leaves line unset; only the two-argument constructor derives it
			// from the vertices.
			vertices = new List<Vector2>(){ Vector2.zero, Vector2.zero };
		}

		public Segment(List<Vector2> _vertices, object _shared)
		{
			vertices = _vertices;
			shared = _shared;
			line = Line.fromPoints(vertices[0], vertices[1]);
		}

		public Segment clone()
		{
			// The vertex list is copied, but the shared object is the same reference.
			return new Segment(new List<Vector2>(vertices), shared);
		}

		public void flip()
		{
			// Reversing the vertices together with the line keeps the segment's normal consistent
			// with its new direction.
			vertices.Reverse();
			line.flip();
		}
	}

	#endregion
	#region Node

	/// <summary>
	/// Holds a splitting line, the segments lying on it, and subtrees for the pieces to its right
	/// and left.
	/// </summary>
	private class Node
	{
		public Line line;
		public Node right;
		public Node left;
		public List<Segment> segments;

		public Node()
		{
			line = null;
			right = null;
			left = null;
			segments = new List<Segment>();
		}

		public Node(List<Segment> _segments)
		{
			line = null;
			right = null;
			left = null;
			segments = new List<Segment>();
			if (_segments != null)
			{
				build
				(
					_segments,
					0,
					0
				);
			}
		}

		public Node clone()
		{
			Node node = new Node();

			node.line = (line != null) ? line.clone() : null;
			node.right = (right != null) ? right.clone() : null;
			node.left = (left != null) ? left.clone() : null;
			node.segments = new List<Segment>();

			foreach (Segment segment in segments)
			{
				node.segments.Add(segment.clone());
			}

			return node;
		}

		/// <summary>
		/// Flips every segment and line in the subtree and swaps the children, so the tree's right
		/// and left regions trade places.
		/// </summary>
		public void invert()
		{
			for (int i=0; i<segments.Count; i++)
				segments[i].flip();
			if (line != null) line.flip();

			if (right != null) right.invert();
			if (left != null) left.invert();

			Node temp = right;
			right = left;
			left = temp;
		}

		/// <summary>
		/// Pushes segments down the tree, passing colinear pieces along with the right and left
		/// lists. Pieces that reach a node with no left child on its left side are dropped, while
		/// pieces on the right of a node with no right child are kept.
		/// </summary>
		public List<Segment> clipSegments(List<Segment> segments)
		{
			if (line == null) return new List<Segment>(segments);

			List<Segment> right = new List<Segment>();
			List<Segment> left = new List<Segment>();

			foreach (Segment segment in segments)
			{
				line.splitSegment(segment, right, left, right, left);
			}

			if (this.right != null)
			{
				right = this.right.clipSegments(right);
			}

			if (this.left != null)
			{
				left = this.left.clipSegments(left);
			}
			else
			{
				left = new List<Segment>();
			}

			right.AddRange(left);

			return right;
		}

		/// <summary>
		/// Replaces the segments held at every node with the parts that survive clipping by bsp.
		/// </summary>
		public void clipTo(Node bsp)
		{
			segments = bsp.clipSegments(segments);

			if (right != null)
				right.clipTo(bsp);

			if (left != null)
				left.clipTo(bsp);
		}

		/// <summary>
		/// Gathers segments in pre-order: each node's own segments come before its right subtree,
		/// then its left subtree.
		/// </summary>
		public List<Segment> allSegments()
		{
			List<Segment> segments = new List<Segment>(this.segments);

			if (right != null) segments.AddRange(right.allSegments());
			if (left != null) segments.AddRange(left.allSegments());

			return segments;
		}

		/// <summary>
		/// An existing line and existing children are reused, so calling build on a finished tree
		/// adds segments to it, as the operations below do. Colinear pieces stay at this node.
		/// </summary>
		public void build(List<Segment> segments, int lCount, int rCount)
		{
			if (segments.Count <= 0) return;
			if (line == null) line = segments[0].line.clone();

			List<Segment> right = new List<Segment>();
			List<Segment> left = new List<Segment>();

			foreach (Segment segment in segments)
			{
				line.splitSegment(segment, this.segments, this.segments, right, left);
			}

			if (right.Count > 0)
			{
				if (this.right == null) this.right = new Node();
				this.right.build(right, left.Count, right.Count);
			}

			if (left.Count > 0)
			{
				if (this.left == null) this.left = new Node();
				this.left.build(left, left.Count, right.Count);
			}
		}
	}
	#endregion

	List<Segment> segments;

	#region Constructor

	public CSG2D()
	{
		segments = new List<Segment>();
	}

	public CSG2D(List<Vector2> poly)
	{
		// Nearly straight vertices are removed first. Four points then yield four segments, the
		// last running from poly[3] back to poly[0].
		poly = RemoveStraightSectios(poly);

		segments = new List<Segment>();
		for (int i = 0; i < poly.Count; i++)
		{
			int next = (i + 1) % poly.Count;
			segments.Add
			(
				new Segment()
				{
					vertices = new List<Vector2>() { poly[i], poly[next] }
				}
			);
		}
	}

	public CSG2D(List<Segment> _segments)
	{
		// Only the list is copied; the Segment objects are shared with the caller.
		segments = new List<Segment>(_segments);
	}

	public CSG2D(Polygon[] polygons)
	{
		segments = new List<Segment>();
		for (int i=0; i<polygons.Length; i++)
		{
			for (int j = 0; j < polygons[i].points.Count; j++)
			{
				// Each polygon wraps back to its own first point, so the outlines are closed
				// separately.
				int next = (j + 1) % polygons[i].points.Count;
				segments.Add
				(
					new Segment()
					{
						vertices = new List<Vector2>() { polygons[i].points[j], polygons[i].points[next] }
					}
				);
			}
		}
	}

	#endregion

	#region API

	private static CSG2D fromSegments(List<Segment> segments)
	{
		return new CSG2D(segments);
	}

	private CSG2D clone()
	{
		CSG2D csg = new CSG2D();

		foreach (Segment segment in segments)
		{
			csg.segments.Add(segment.clone());
		}

		return csg;
	}

	private List<Segment> toSegments()
	{
		return segments;
	}

	/// <summary>
	/// The tolerance is compared with a squared distance, so 0.00001 allows a gap of about 0.0032.
	/// A match is removed from the list and returned as a clone.
	/// </summary>
	private Segment findNext(ref List<Segment> list, Vector2 extremum, float epsilon = 0.00001f)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if ((list[i].vertices[0] - extremum).sqrMagnitude < epsilon)
			{
				Segment s = list[i].clone();
				list.RemoveAt(i);
				return s;
			}
		}

		return null;
	}

	/// <summary>
	/// Greedily chains segments. A loop starts from the first remaining segment, and then each step
	/// appends the end of the segment that starts at the loop's last point. The loop closes when
	/// that end approximately equals the first point, or when no continuation exists. For segments
	/// A→B, B→C, C→D, D→A, this gives points A, B, C, D, and D→A closes the loop.
	/// </summary>
	public List<Polygon> toPolygons()
	{
		List<Segment> segments = toSegments();
		List<Polygon> polygons = new List<Polygon>();

		var _segments = new List<Segment>(segments);

		int p = 0;

		while (_segments.Count > 0)
		{
			if (p > polygons.Count - 1)
			{
				polygons.Add(new Polygon());
			}

			polygons[p] = polygons[p];

			if (polygons[p].points.Count == 0)
			{
				polygons[p].points.Add(_segments[0].vertices[0]);
				polygons[p].points.Add(_segments[0].vertices[1]);

				_segments.RemoveAt(0);
			}

			var next = findNext(ref _segments, polygons[p].points[polygons[p].points.Count - 1], 0.00001f);

			if (next != null)
			{
				if (!polygons[p].points[0].EqualsAp(next.vertices[1]))
				{
					polygons[p].points.Add(next.vertices[1]);
				}
				else
				{
					p++;
				}
			}
			else
			{
				p++;
			}
		}

		return polygons;
	}

	public bool TryGetUnionPolygon(out List<Vector2> poly)
	{
		List<Polygon> pgs = this.toPolygons();

		int maxCount = 0;
		Polygon maxPg = null;
		foreach (var pg in pgs)
		{
			// A strict comparison keeps the first of equally long loops; with no loops, poly is
			// null and the method returns false.
			if (pg.points.Count > maxCount)
			{
				maxPg = pg;
				maxCount = pg.points.Count;
			}
		}

		poly = maxPg != null ? RemoveStraightSectios(maxPg.points) : null;
		return maxPg != null;
	}

	/// <summary>
	/// Neighbouring indices come from TriangulatorD.GetCircleIndex. A vertex is dropped when its
	/// incoming and outgoing directions are parallel or opposite, within 0.9999. For
	/// (0,0),(1,0),(2,0),(2,1), the point (1,0) has dot 1 and is removed. i-- re-examines the
	/// vertex that moved into the freed slot.
	/// </summary>
	List<Vector2> RemoveStraightSectios(List<Vector2> pts)
	{
		List<Vector2> res = new List<Vector2>(pts);
		for(int i = 0; i < res.Count; i++)
		{
			Vector2 pPrev = res[TriangulatorD.GetCircleIndex(i - 1, res.Count)];
			Vector2 pCur = res[i];
			Vector2 pNext = res[TriangulatorD.GetCircleIndex(i + 1, res.Count)];

			var dot = Vector3.Dot((pCur - pPrev).normalized, (pNext - pCur).normalized);
			if (Mathf.Abs(dot) < 0.9999f)
				continue;

			res.RemoveAt(i);
			i--;
		}
		return res;
	}

	public CSG2D union(CSG2D csg)
	{
		// Both operands are cloned, so neither this nor csg is modified.
		Node a = new Node(this.clone().segments);
		Node b = new Node(csg.clone().segments);
		a.invert();
		b.clipTo(a);
		b.invert();
		a.clipTo(b);
		b.clipTo(a);
		// b's surviving segments are inserted into a's tree, and the final invert restores a's
		// orientation before collection.
		a.build(b.allSegments(), 0, 0);
		a.invert();
		return fromSegments(a.allSegments());
	}

	public CSG2D subtract(CSG2D csg)
	{
		Node a = new Node(this.clone().segments);
		Node b = new Node(csg.clone().segments);
		b.invert();
		b.clipTo(a);
		a.clipTo(b);
		a.invert();
		a.clipTo(b);
		a.invert();
		b.build(a.allSegments(), 0, 0);
		b.invert();

		// The result is collected from b's tree, and every segment is flipped by inverse.
		return fromSegments(b.allSegments()).inverse();
	}

	public CSG2D intersect(CSG2D csg)
	{
		Node a = new Node(this.clone().segments);
		Node b = new Node(csg.clone().segments);
		a.clipTo(b);
		b.clipTo(a);
		b.invert();
		b.clipTo(a);
		b.invert();
		// The segments left in b after its double clip against a are added to a's tree without a
		// final inversion.
		a.build(b.allSegments(), 0, 0);
		return fromSegments(a.allSegments());
	}

	private CSG2D inverse()
	{
		// A copy is flipped so the source keeps its orientation.
		CSG2D csg = this.clone();
		foreach (Segment segment in csg.segments)
		{
			segment.flip();
		}

		return csg;
	}
	#endregion
}

[ExecuteInEditMode]
public class CSG2DTests : MonoBehaviour
{
	#region Class members

	[SerializeField]
	List<Vector2> contourA;

	[SerializeField]
	List<Vector2> contourB;

	[SerializeField]
	List<Vector2> contourB1;

	/// <summary>
	/// Holds the last result; it is not serialized, so it is lost when the object reloads.
	/// </summary>
	List<Vector2> contourC;

	#endregion

	#region MonoBehaviour API

	void OnGUI()
	{
		if (GUILayout.Button("Union"))
		{
			CSG2D csgA = new CSG2D(contourA);
			CSG2D csgB = new CSG2D(contourB);
			CSG2D csgB1 = new CSG2D(contourB1);

			CSG2D csgC = csgA.union(csgB);

			// On success, contourC is replaced with the largest union loop.
			if (csgC.TryGetUnionPolygon(out contourC))
			{

			}
			else
			{
				Debug.LogError("Error get union poly.");
			}
		}
	}

	void OnDrawGizmos()
	{
		DrawPoly(contourA, 0f, Color.white);
		DrawPoly(contourB, 0f, Color.yellow);
		// The result is drawn one unit above the inputs.
		DrawPoly(contourC, 1f, Color.magenta);
	}
	#endregion

	#region Helpers

	/// <summary>
	/// Maps 2D x and y to world x and z at height level, and joins the last point back to the
	/// first.
	/// </summary>
	void DrawPoly(List<Vector2> poly, float level, Color col, float pointRadius = 0.02f)
	{
		if (poly == null)
		{
			return;
		}

		Gizmos.color = col;

		for (int i = 0; i < poly.Count; i++)
		{
			Vector3 p1 = new Vector3(poly[i].x, level, poly[i].y);

			int next = (i + 1) % poly.Count;
			Vector3 p2 = new Vector3(poly[next].x, level, poly[next].y);

			Gizmos.DrawLine(p1, p2);
			Gizmos.DrawSphere(p1, pointRadius);
		}
	}

	#endregion
}
