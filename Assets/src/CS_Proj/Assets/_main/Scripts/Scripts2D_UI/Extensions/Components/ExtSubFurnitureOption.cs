/*
 * Describes a sub-furniture slot by catalog type, tags, caption and id, with attachment points.
 * When the object is selected, each point is drawn as a yellow sphere with its axes.
 */
using UnityEngine;
using UnityEngine.Events;

public class ExtSubFurnitureOption : MonoBehaviour
{
	public CatalogType catalogType = CatalogType.FurnitureFurniture;
	public string tags = string.Empty;
	public string caption = "Caption type";
	public string id = "subfur_1";
	public Transform[] pointsSubFurnitures;

	private void OnDrawGizmosSelected()
	{
		if (pointsSubFurnitures == null || pointsSubFurnitures.Length == 0)
		{
			return;
		}

		// Each unit ray shows one axis: forward in blue, right in red and up in green.
		for (int i = 0; i < pointsSubFurnitures.Length; i++)
		{
			Transform tr = pointsSubFurnitures[i];
			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere(tr.position, 0.1f);

			Gizmos.color = Color.blue;
			Gizmos.DrawRay(new Ray(tr.position, tr.forward));
			Gizmos.color = Color.red;
			Gizmos.DrawRay(new Ray(tr.position, tr.right));
			Gizmos.color = Color.green;
			Gizmos.DrawRay(new Ray(tr.position, tr.up));
		}
	}
}
