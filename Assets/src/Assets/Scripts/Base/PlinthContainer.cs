/*
 * Serializable pair of GameObject references, plinth and plinthAngle, kept together as one value.
 */
using UnityEngine;

[System.Serializable]
public class PlinthContainer
{
    public GameObject plinth;
    public GameObject plinthAngle;
}
