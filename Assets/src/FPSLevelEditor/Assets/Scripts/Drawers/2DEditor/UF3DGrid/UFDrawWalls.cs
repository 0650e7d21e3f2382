/*
 * Declares colours for lines and points with hover variants, a label style and a material; Start
 * does nothing.
 */
using UnityEngine;

public class UFDrawWalls : MonoBehaviour {

    Material lineMaterial;    
    public Color lineColor;
    public Color lineColorHover;
    public Color pointColor;
    public Color pointColorHover;
    public GUIStyle lengthStyle;
    static float n;
    static Vector3 currPos;

    // Use this for initialization
    void Start () {
		
	}    
}
