// The project editor's settings shared by its tools.
public static class GlobalProjectEditor
{
    // Modes of building walls (URGui.OnConstructModeChange, PlanManager.StartBuildWalls).
    public static class EditCommandStyle
    {
        /// <summary>
        /// Hotkeys 2, 3, 4, 5 and 6 pick Classic, Double, Triple, Full and Simple, in that order.
        /// </summary>
        public const int Classic = 0;   // snaps by the center of the hovered wall
        public const int Double = 1;    // snaps by the points, the size is typed in
        public const int Triple = 2;
        public const int Full = 3;      // walls not linked to the others
        public const int Simple = 4;    // balcony walls (the default balcony wall lot)
    }
}
