/*
 * Component holding one public GameObject reference, target, assigned from outside.
 */
using UnityEngine;

public class MSHelper : MonoBehaviour
{
	public GameObject target;
}
