using UnityEngine;

/// <summary>
/// The handle of the selected cell's row (or column) of a drawn table, at the row's left edge (the column's top).
/// </summary>
public class TableCellClusterController : MonoBehaviour
{
    public bool isRow = true;

    private DrawedTable table;

    public void Show(DrawedTable _table)
    {
        table = _table;
        gameObject.SetActive(table != null);
        UpdatePosition();
    }

    public void Hide()
    {
        table = null;
        gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        UpdatePosition();
    }

    void UpdatePosition()
    {
        if (table == null)
            return;
        // Placed again every frame from the table's handle position, so it follows the table and
        // turns with it.
        transform.position = isRow ? table.rowControllerPos : table.columnControllerPos;
        transform.rotation = table.transform.rotation;
    }
}
