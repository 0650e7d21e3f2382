/*
 * Pairs a texture property name with a 2D value, such as a texture scale or offset.
 */
using UnityEngine;

public class KSVector2Prop
{
    public string key = "";
    public Vector2 val = Vector2.zero;

    public KSVector2Prop() { }

    public KSVector2Prop(string _key, Vector2 _val)
    {
        key = _key;
        val = _val;
    }
}
