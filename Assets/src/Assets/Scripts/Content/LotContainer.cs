/*
 * Attaches a Lot to a GameObject through a get/set property.
 */
using UnityEngine;

public class LotContainer : MonoBehaviour
{
    public Lot lot { get; set; }
}
