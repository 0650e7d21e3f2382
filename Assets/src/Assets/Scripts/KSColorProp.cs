/*
 * Pairs a shader color property name with its color value, so material colors can be stored as
 * data.
 */
using UnityEngine;

public class KSColorProp
{
    public string key = "";
    public Color val;
    
    public KSColorProp() { }

    public KSColorProp(string _key, Color _val)
    {
        key = _key;
        val = _val;
    }
}
