/// <summary>
/// Input mode of PInput.
/// </summary>
public enum PInputMode
{
}
