/// <summary>
/// Receives a lot chosen or created for an image.
/// </summary>
public delegate void GetLotCallback(Lot lot);
