/*
 * Names a texture property whose value is held either as raw bytes or as an integer id.
 */
using UnityEngine;

public class KSTEextureProp
{
    public string key = "";
    public byte[] val;
    public int id;

    public KSTEextureProp() { }

    public KSTEextureProp(string _key, byte[] _val)
    {
        key = _key;
        val = _val;
    }

    /// <summary>
    /// The int overload fills id and leaves val null.
    /// </summary>
    public KSTEextureProp(string _key, int _val)
    {
        key = _key;
        id = _val;
    }
}
