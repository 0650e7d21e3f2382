using System.Collections.Generic;
using UnityEngine;

namespace OLDE
{
	/// <summary>
	/// Collects the distinct vertices of CSG polygons for a mesh: equal vertices get one index.
	/// </summary>
	public class Indexer
	{
		public List<Vertex> Vertices = new List<Vertex>();
		readonly Dictionary<string, int> map = new Dictionary<string, int>();

		/// <summary>
		/// Index of the vertex, adding it when no equal vertex was added before.
		/// </summary>
		public int Add(Vertex v)
		{
			string key = Key(v);
			int idx;
			if (map.TryGetValue(key, out idx))
				return idx;
			idx = Vertices.Count;
			Vertices.Add(v);
			map.Add(key, idx);
			return idx;
		}

		static string Key(Vertex v)
		{
			return string.Concat(
				R(v.Position.x), ",", R(v.Position.y), ",", R(v.Position.z), ",",
				R(v.Normal.x), ",", R(v.Normal.y), ",", R(v.Normal.z), ",",
				R(v.UV.x), ",", R(v.UV.y), ",", R(v.UV1.x), ",", R(v.UV1.y), ",",
				v.Shared != null ? v.Shared.GetHashCode().ToString() : "-");
		}

		static string R(float f)
		{
			return Mathf.Round(f * 100000f).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
