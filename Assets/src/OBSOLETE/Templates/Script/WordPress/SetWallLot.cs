using UnityEngine;

/// <summary>
/// Меняем несущие стены для потолков
/// </summary>
public class SetWallLot : MonoBehaviour {
    public Lot wallLot;

    private void SetValue(string _val)
    {
        // The lot id arrives as a string, and each lookup result replaces the previous lot.
        wallLot = CatalogObjectStatic.FindLotById(_val);
    }
}
