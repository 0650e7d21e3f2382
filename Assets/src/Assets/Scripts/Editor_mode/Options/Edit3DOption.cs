/*
 * MonoBehaviour with one private Show3DEditControls(bool) method whose body is empty.
 */
using UnityEngine;

public class Edit3DOption : MonoBehaviour
{
	private void Show3DEditControls(bool show)
	{
		
	}
}
