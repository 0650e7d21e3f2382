// Names of the common elements of the panels' views (UXML), looked up with nameof.
public enum CommonClasses
{
    /// <summary>
    /// Member names must match the element names in the UXML, so renaming one breaks the lookup.
    /// </summary>
    PlusButton,
    MinusButton,
    SliderParent,
}
