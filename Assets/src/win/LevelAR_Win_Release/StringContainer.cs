/*
 * A component that holds one editable string on a GameObject, empty by default.
 */
using UnityEngine;


public class StringContainer : MonoBehaviour
{
	public string data = string.Empty;
}
