/// <summary>
/// End marker of a note object, the number in p1Type.
/// </summary>
public enum DrawingTypeHint
{
    /// <summary>
    /// These numbers are what p1Type and saved notes hold.
    /// </summary>
    arrow = 0,
    line = 1,
    square = 2
}
