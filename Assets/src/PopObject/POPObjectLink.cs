/*
 * Holds a public reference from this GameObject to a POPObject for other code to read.
 */
using UnityEngine;

public class POPObjectLink : MonoBehaviour
{
    public POPObject linkFor;
}
