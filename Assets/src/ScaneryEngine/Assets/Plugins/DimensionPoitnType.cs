/// <summary>
/// End marker of a dimension line, the number in p1Type/p2Type (0 arrow, 1 line, 2 dot, see DimensionPoitnType2SVGMarker).
/// </summary>
public enum DimensionPoitnType
{
    /// <summary>
    /// 3 and 4 continue the numbering after 0 to 2.
    /// </summary>
    none = 3,
    /// <summary>
    /// Chain ends are lengthened and crossed by a tick in SVGObject.
    /// </summary>
    chain = 4
}
