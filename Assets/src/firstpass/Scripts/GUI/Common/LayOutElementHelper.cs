using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes layout object respond to its children disabling
/// </summary>
public class LayOutElementHelper : MonoBehaviour
{
	public void UpdateActiveElements()
	{
		// Inactive children are included. Images named "ignore…" are left alone. Images before the
		// first enabled one are deactivated, and that one plus all after it are activated.
		Image[] ims = gameObject.GetComponentsInChildren<Image>(true);
		bool foundEnabled = false;
		for (int i = 0; i < ims.Length; i++)
		{
			if(ims[i].name.StartsWith("ignore"))
            {
				continue;
            }
			if(ims[i].enabled)
			{
				foundEnabled = true;
			}
			ims[i].gameObject.SetActive(foundEnabled);
		}
    }
}
