/*
 * Pairs an integer id with a byte buffer.
 */
using UnityEngine;

public class KSIntByte
{
    public int id;
    public byte[] buff;
    public KSIntByte() { }
    public KSIntByte(int _id, byte[] _buff)
    {
        id = _id;
        buff = _buff;
    }
}
