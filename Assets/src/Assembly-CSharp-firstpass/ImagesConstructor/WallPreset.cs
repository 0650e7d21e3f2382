/*
 * Serializable list of 2D points paired with a preview texture.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class WallPreset
{
    public List<Vector2> points;
    public Texture2D preview;
}
