/*
 * One line or arc of a plan-view shape between two OPPoints, with width and radius held both as
 * serialized strings and as runtime floats.
 */
using System;
using UnityEngine;

[Serializable]
public class OPLine
{

    /// <summary>
    /// Sets only the numeric width; the string width and radius stay null, unlike the parameterless
    /// constructor, which sets them empty.
    /// </summary>
    public OPLine(Vector2 _p1, Vector2 _p2, float _width, Color _color)
    {
        p1 = new OPPoint();
        p1.fX = _p1.x;
        p1.fY = _p1.y;

        p2 = new OPPoint();
        p2.fX = _p2.x;
        p2.fY = _p2.y;

        fWidth = _width;
        color = _color;
    }

    public OPLine()
    {
        p1 = new OPPoint();
        p2 = new OPPoint();

        width = string.Empty;
        radius = string.Empty;

        color = Color.white;
        isArc = false;
        isRadius = false;
        useDColor = false;
    }

    public OPPoint p1;
    public OPPoint p2;

    /// <summary>
    /// fWidth and fRadius are skipped by serialization, so they hold runtime values only.
    /// </summary>
    [NonSerialized] public float fWidth = 0.01f;

    public string width;
    public float kof = 1f;

    public Color color = Color.white;

    public bool isArc;
    public bool useDColor;
    public bool isRadius;

    public string radius;
    [NonSerialized] public float fRadius;

    /// <summary>
    /// Deep-copies both endpoints; fRadius is not copied, so a clone has 0 there.
    /// </summary>
    public OPLine Clone() {
        return new OPLine {
            p1 = p1.Clone(),
            p2 = p2.Clone(),
            fWidth = fWidth,
            kof = kof,
            width = width,
            color = color,
            isArc = isArc,
            isRadius = isRadius,
            radius = radius,
            useDColor = useDColor
        };
    }
}
