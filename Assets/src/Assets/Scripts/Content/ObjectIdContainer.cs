/*
 * Tags a GameObject with an integer identifier that other scripts can read.
 */
using UnityEngine;

public class ObjectIdContainer : MonoBehaviour
{
    public int id;
}
