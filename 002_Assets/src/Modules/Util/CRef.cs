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
        return rRect._rect;
    }
}
