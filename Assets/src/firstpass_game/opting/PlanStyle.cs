/// <summary>
/// Drawing style of the 2D plan.
/// </summary>
public enum PlanStyle
{
    /// <summary>
    /// Base is the first member, so default(PlanStyle) is Base.
    /// </summary>
    Base,
    Type1
}
