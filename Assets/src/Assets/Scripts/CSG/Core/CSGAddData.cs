using UnityEngine;

namespace OLDE
{
	/// <summary>
	/// Data a CSG polygon carries from the object it was made of: that object and its material.
	/// </summary>
	public class CSGAddData
	{
		public MaterialContainer materialContainer;
		public Material material;
		public GameObject GO;
		public Color BrushTintColor = Color.white;

		public CSGAddData(MaterialContainer materialContainer, GameObject go)
		{
			this.materialContainer = materialContainer;
			GO = go;
			if (materialContainer != null)
				BrushTintColor = materialContainer.color;
		}

		public CSGAddData(Material material, GameObject go)
		{
			this.material = material;
			GO = go;
		}
	}
}
