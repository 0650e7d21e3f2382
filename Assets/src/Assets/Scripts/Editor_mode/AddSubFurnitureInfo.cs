/// <summary>
/// Pairs a string id with a Lot; both start null and nothing validates them.
/// </summary>
public class AddSubFurnitureInfo
{
	public string	 id		= null;
	public Lot		 lot	= null;
}
