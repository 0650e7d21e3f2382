using UnityEngine;

/// <summary>
/// The "+" of a drawn table that adds a row (or a column): shown at its pivot on the table; it adds after the
/// selected cell's row (column), or at the end when no cell is selected.
/// </summary>
public class TableBuilder : MonoBehaviour
{
    public bool isRow = true;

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
        UpdatePosition();
    }

    void UpdatePosition()
    {
        if (pivot == null)
            return;
        transform.position = pivot.position;
        transform.rotation = pivot.rotation;
    }

    public void OnAdd()
    {
        if (table == null)
            return;
        TableCell selected = table.SelectedTableCell;
        if (selected == null)
        {
            if (isRow)
                table.Rows++;
            else
                table.Columns++;
            return;
        }
        Vector2Int c = selected.CellCoords;
        if (isRow)
            table.AddRowByIndex(new Vector2Int(c.x, c.y + 1));
        else
            table.AddColumnByIndex(new Vector2Int(c.x + 1, c.y));
    }
}
