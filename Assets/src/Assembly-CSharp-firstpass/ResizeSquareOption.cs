/// <summary>
/// Declares no members, so all its behaviour is inherited from OptionBase.
/// </summary>
public class ResizeSquareOption : OptionBase
{
}
