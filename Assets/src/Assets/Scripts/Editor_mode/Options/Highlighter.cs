/*
 * Mouse enter, mouse exit and OnCloseInterface handlers are empty; HiglightObject collects child
 * MeshRenderers and loops over them with an empty body.
 */
using UnityEngine;

public class Highlighter : MonoBehaviour
{
	void OnMouseEnter ()
	{
	}

	void OnMouseExit ()
	{
	}

	void OnCloseInterface()
	{
	}
	
	//-------------------------------------------------------
	void HiglightObject()
	{
		MeshRenderer[] rends = gameObject.GetComponentsInChildren<MeshRenderer>();

		int rendsCount = rends.Length;

		for (int i = 0; i < rendsCount; i++)
		{
		}
	}	
}
