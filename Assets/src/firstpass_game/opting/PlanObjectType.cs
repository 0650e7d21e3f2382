/// <summary>
/// What a lot is on the plan ("typeOnPlan" of a lot).
/// </summary>
public enum PlanObjectType
{
    /// <summary>
    /// None is the first member, so it is the enum's default value.
    /// </summary>
    None,
    SimpleWindow,
    SimpleDoor,
    Cutout,
    RailingWall,
    BalkonGlass,
    BalkonDoorSimple,
    BalkonDoor_1_1_1,
    BalkonDoor_1_2,
    BalkonDoor_1_3,
    BalkonDoor_3_1
}
