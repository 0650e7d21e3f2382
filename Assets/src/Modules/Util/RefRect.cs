/*
 * Holds rectangle fields on a reference type; converting to Rect builds a new Rect from x, y,
 * width and height and also stores it in _rect.
 */
using UnityEngine;

public class RefRect
{
    public float x { get; set; }
    public float y { get; set; }

    public float width { get; set; }
    public float height { get; set; }

    private float _x, _y, _width, _height;

    public Rect _rect;

    public static implicit operator Rect(RefRect rRect)
    {
        rRect._rect = new Rect(rRect.x, rRect.y, rRect.width, rRect.height);
        return rRect._rect;
    }
}
