/*
 * Loads a lot's source object and places one copy at each given point under the parent furniture's
 * instance. Material configs from each copy are merged into the parent's MaterialSetter. The
 * loaded flag tells callers when the coroutine has finished, and DestroyGO removes the copies.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
public class SubFurniture: MonoBehaviour
{
	/** Parent furniture control
	 */
	public FurnitureControl parentFurnitureControl;
	public Lot lot;
	/** Instantiated GameObjects
	 */
	public List<GameObject> instanceGO;

	public string optionId = string.Empty;

	public bool loaded;
	/// <summary>
	/// If the lot has no source object after loading, it finishes with loaded true and leaves
	/// instanceGO unchanged.
	/// </summary>
	public IEnumerator InstantiateGO(Transform[] points)
	{
		loaded = false;
		yield return StartCoroutine(lot.LoadObjects());

		if (lot.sourceGO == null)
		{
			loaded = true;
			yield break;
		}

		this.instanceGO = new List<GameObject>();

		for (int i = 0; i < points.Length; i++)
		{
			var task = lot.sourceGO.Instantiate(points[i].position, points[i].rotation, LoadManager.MarkMeshesAsDontDestroy);
			
			yield return task;
			GameObject instance = task.Result;
			instance.SetActiveIfNot(true);

				// Reparenting comes first, so the pose set next is applied afterwards and the
				// world position and rotation match the point.
				instance.transform.parent = this.parentFurnitureControl.instanceGO.transform;

				instance.transform.position = points[i].position;
				instance.transform.rotation = points[i].rotation;
			
			

			ExtMaterialSetterContainer eCont = instance.GetComponent<ExtMaterialSetterContainer>();
			if (eCont != null)
			{
				MaterialSetter mS = this.parentFurnitureControl.gameObject.GetComponent<MaterialSetter>();
				if (mS != null)
				{
					mS.confs.AddRange(eCont.confs);
				}
			}

			this.instanceGO.Add(instance);
		}
		loaded = true;
	}

	public void DestroyGO()
	{
		if (instanceGO != null)
		{
			for (int i = 0; i < this.instanceGO.Count; i++)
			{
				GameObject.Destroy(instanceGO [i]);
			}
			instanceGO.Clear();
		}
	}
}
