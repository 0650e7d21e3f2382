using UnityEngine;

namespace OLDE
{
	/// <summary>
	/// Vertex of a CSG polygon: position, normal, two uv channels and the data shared with its polygon.
	/// </summary>
	public class Vertex
	{
		public Vector3 Position;
		public Vector3 Normal;
		public Vector2 UV;
		public Vector2 UV1;
		public object Shared;

		public Vertex(Vector3 position, Vector3 normal, Vector2 uv, Vector2 uv1)
		{
			Position = position;
			Normal = normal;
			UV = uv;
			UV1 = uv1;
		}

		public Vertex Clone()
		{
			return new Vertex(Position, Normal, UV, UV1) { Shared = Shared };
		}

		internal void Flip()
		{
			Normal = -Normal;
		}

		/// <summary>
		/// Vertex between this and other at t (0 - this, 1 - other).
		/// </summary>
		internal Vertex Interpolate(Vertex other, float t)
		{
			return new Vertex(
				Vector3.Lerp(Position, other.Position, t),
				Vector3.Lerp(Normal, other.Normal, t),
				Vector2.Lerp(UV, other.UV, t),
				Vector2.Lerp(UV1, other.UV1, t)) { Shared = Shared };
		}
	}
}
