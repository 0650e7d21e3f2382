using UnityEngine;

/// <summary>
/// The "+" of a drawn table that adds a row (or a column): shown at its pivot on the table.
/// </summary>
public class TableBuilder : MonoBehaviour
{
    /// <summary>
    /// Table may be null, and then the builder is shown inactive.
    /// </summary>
    private DrawedTable table;
    private RectTransform pivot;

    public void Show(DrawedTable _table, RectTransform _pivot)
    {
        table = _table;
        pivot = _pivot;
        gameObject.SetActive(table != null);
        UpdatePosition();
    }

    public void Hide()
    {
        table = null;
        pivot = null;
        gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        // Follows the pivot every frame after it may have moved; does nothing once Hide has
        // cleared the pivot.
        UpdatePosition();
    }

    void UpdatePosition()
    {
        if (pivot == null)
            return;
        transform.position = pivot.position;
        transform.rotation = pivot.rotation;
    }
}
