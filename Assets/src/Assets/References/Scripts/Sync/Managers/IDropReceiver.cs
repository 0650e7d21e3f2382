/// <summary>
/// A UI element that takes a lot dropped on it from the catalogue.
/// </summary>
public interface IDropReceiver
{
    /// <summary>
    /// Receives the dropped lot itself; unlike LotManipulation, no result code comes back.
    /// </summary>
    void PickUpDroppedObj(Lot lot);
}
