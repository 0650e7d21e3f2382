// The screen's bands taken by the fixed interface panels (in pixels, from the top and from the bottom):
// panels add their height while shown and take it back when hidden.
public static class GUIScreen
{
    /// <summary>
    /// Each panel must subtract exactly what it added, or the bands stay offset for every later
    /// layout.
    /// </summary>
    public static float Top = 0f;
    public static float Down = 0f;
}
