/*
 * Pairs a shader float property name with its value.
 */
using UnityEngine;

public class KSFloatProp
{
    public string key = "";
    public float val;

    public KSFloatProp() { }

    public KSFloatProp(string _key, float _val)
    {
        key = _key;
        val = _val;
    }
}
