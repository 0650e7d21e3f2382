public class ResizeSquareOption : OptionBase
{
}
