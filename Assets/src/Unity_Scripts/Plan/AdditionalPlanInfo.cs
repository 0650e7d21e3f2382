using UnityEngine;
using System.Collections.Generic;

// Sizes of the furniture written on the 2D plan shot (clientConfig.addSizesToPlan);
// its texts live under this object and go away with it after the shot.
public class AdditionalPlanInfo : MonoBehaviour {

	public List<FurnitureControl> furnitures;

	void Start()
	{
		if (furnitures == null)
			return;
		for (int i = 0; i < furnitures.Count; i++)
		{
			FurnitureControl fc = furnitures[i];
			if (fc == null || !fc.includeToPlan)
				continue;
			Vector3 size = fc.transform.localScale;
			GameObject goText = new GameObject("size_" + fc.name);
			goText.transform.SetParent(transform, false);
			goText.transform.position = fc.transform.position + Vector3.up * size.y;
			goText.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			goText.layer = fc.gameObject.layer;
			TextMesh tm = goText.AddComponent<TextMesh>();
			tm.text = string.Format("{0:0}x{1:0}", size.x * 1000f, size.z * 1000f);
			tm.anchor = TextAnchor.MiddleCenter;
			tm.characterSize = 0.05f;
			tm.color = Color.black;
		}
	}
}
