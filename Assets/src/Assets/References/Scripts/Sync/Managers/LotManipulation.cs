/// <summary>
/// Does something with a lot (e.g. when it is dropped from the catalogue) and returns a result code.
/// </summary>
public delegate int LotManipulation(Lot lot);
