/// <summary>
/// Surface a material is meant for; lots name them in "surfaces".
/// </summary>
public enum MaterialType
{
    MaterialWall,
    MaterialFloor,
    MaterialCeil,
    WallBeton,
    /// <summary>
    /// The Beton entries are what floor and ceiling parts get before any material is chosen.
    /// </summary>
    FloorBeton,
    CeilBeton,
    Plinth,
    PlinthCeil,
    DoorSurface,
    WindowSurface,
    FurnitureSurface
}
