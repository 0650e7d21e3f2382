using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The grid of a drawn table (DrawedTable): rows of cells made from templateCellPrefab, the widths of the
/// columns and heights of the rows (in pixels), the cells' selection flags and the table's borders.
/// Refresh lays the rows and cells out from the table's top left corner.
/// </summary>
public class TableUI : MonoBehaviour
{
    [System.Serializable]
    public class CellsRow
    {
        public List<GameObject> list = new List<GameObject>();
    }

    public GameObject templateCellPrefab;
    public SelectionGrid selectionGrid = new SelectionGrid();

    public List<GameObject> rows = new List<GameObject>();
    public List<CellsRow> RowsData = new List<CellsRow>();
    public List<float> _rowsHeight = new List<float>();
    public int _rows;
    public int _columns;

    [SerializeField] private List<float> _columnsWidth = new List<float>();
    [SerializeField] private BorderType _borderType = BorderType.All;
    [SerializeField] private Color _borderColor = Color.black;
    [SerializeField] private float _borderThickness = 1f;

    public List<float> ColumnsWidth => _columnsWidth;
    public List<float> RowsHeight => _rowsHeight;

    /// <summary>
    /// The template cell's width, or the table's minimum when the template has no positive width.
    /// </summary>
    private float DefaultWidth
    {
        get
        {
            RectTransform r = templateCellPrefab != null ? templateCellPrefab.transform as RectTransform : null;
            return r != null && r.sizeDelta.x > 0f ? r.sizeDelta.x : DrawedTable.MinWidth;
        }
    }

    private float DefaultHeight
    {
        get
        {
            RectTransform r = templateCellPrefab != null ? templateCellPrefab.transform as RectTransform : null;
            return r != null && r.sizeDelta.y > 0f ? r.sizeDelta.y : DrawedTable.MinHeight;
        }
    }

    public int Rows
    {
        get { return _rows; }
        set
        {
            // Keeps at least one row; rows are added or removed only at the end, then the grid is
            // laid out once.
            int count = Mathf.Max(1, value);
            while (_rows < count) AddRow();
            while (_rows > count) RemoveLastRow();
            Refresh();
        }
    }

    public int Columns
    {
        get { return _columns; }
        set
        {
            // Keeps at least one column; columns are added or removed only at the end.
            int count = Mathf.Max(1, value);
            while (_columns < count) AddColumn();
            while (_columns > count) RemoveLastColumn();
            Refresh();
        }
    }

    public BorderType BorderType
    {
        get { return _borderType; }
        set { _borderType = value; ApplyBorders(); }
    }

    public Color BorderColor
    {
        get { return _borderColor; }
        set { _borderColor = value; ApplyBorders(); }
    }

    public float BorderThickness
    {
        get { return _borderThickness; }
        set { _borderThickness = value; ApplyBorders(); }
    }

    // a table of one cell, when it has none yet
    public void InitFirstCell()
    {
        // Returns at once when the table already has cells.
        if (_rows > 0 && _columns > 0)
            return;
        // The column count is set before AddRow so the first row gets its cells.
        _columns = Mathf.Max(_columns, 1);
        if (_columnsWidth.Count == 0)
            _columnsWidth.Add(DefaultWidth);
        if (_rows == 0)
            AddRow();
        Refresh();
    }

    public void SetRowColumnsCount(int rows, int columns)
    {
        // Makes a first cell so added rows and columns copy its sizes.
        InitFirstCell();
        Columns = columns;
        Rows = rows;
    }

    public GameObject GetCell(int row, int column)
    {
        if (row < 0 || column < 0 || row >= RowsData.Count || column >= RowsData[row].list.Count)
            return null;
        return RowsData[row].list[column];
    }

    public void UpdateColumnWidth(float width, int column)
    {
        if (column < 0 || column >= _columnsWidth.Count)
            return;
        // An index outside the columns is ignored; widths below 1 pixel become 1.
        _columnsWidth[column] = Mathf.Max(width, 1f);
        Refresh();
    }

    public void UpdateRowHeight(float height, int row)
    {
        if (row < 0 || row >= _rowsHeight.Count)
            return;
        _rowsHeight[row] = Mathf.Max(height, 1f);
        Refresh();
    }

    public void UpdateColumnsWidthAndRowsHeght(List<float> widthValues, List<float> heightValues)
    {
        // Values beyond the current columns or rows are ignored; shorter lists leave the remaining
        // sizes as they are.
        if (widthValues != null)
            for (int i = 0; i < widthValues.Count && i < _columnsWidth.Count; i++)
                _columnsWidth[i] = Mathf.Max(widthValues[i], 1f);
        if (heightValues != null)
            for (int i = 0; i < heightValues.Count && i < _rowsHeight.Count; i++)
                _rowsHeight[i] = Mathf.Max(heightValues[i], 1f);
        Refresh();
    }

    // Places the rows and cells by the widths and heights, the table's size being their sums.
    public void Refresh()
    {
        // The selection flags are resized first to match the current rows and columns.
        SyncSelectionGrid();
        RectTransform table = transform as RectTransform;
        float totalWidth = 0f, totalHeight = 0f;
        // Only the first _columns widths count, e.g. widths 40, 60, 50 give a 150 wide table.
        for (int j = 0; j < _columns && j < _columnsWidth.Count; j++) totalWidth += _columnsWidth[j];
        for (int i = 0; i < _rows && i < _rowsHeight.Count; i++) totalHeight += _rowsHeight[i];
        if (table != null)
            table.sizeDelta = new Vector2(totalWidth, totalHeight);

        float y = 0f;
        for (int i = 0; i < rows.Count && i < RowsData.Count; i++)
        {
            float h = i < _rowsHeight.Count ? _rowsHeight[i] : DefaultHeight;
            // Rows stack downwards from the top edge (negative y) and span the table's width.
            Place(rows[i].transform as RectTransform, new Vector2(0f, -y), new Vector2(totalWidth, h));
            float x = 0f;
            for (int j = 0; j < RowsData[i].list.Count; j++)
            {
                // A cell beyond the stored widths takes the template's width.
                float w = j < _columnsWidth.Count ? _columnsWidth[j] : DefaultWidth;
                GameObject cell = RowsData[i].list[j];
                if (cell != null)
                    Place(cell.transform as RectTransform, new Vector2(x, 0f), new Vector2(w, h));
                x += w;
            }
            y += h;
        }
        ApplyBorders();
    }

    static void Place(RectTransform rt, Vector2 pos, Vector2 size)
    {
        if (rt == null)
            return;
        // Anchors and pivot at the top left corner, so positions are pixel offsets from it.
        rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 1f);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
    }

    void AddRow()
    {
        GameObject row = new GameObject("Row_" + rows.Count, typeof(RectTransform));
        row.transform.SetParent(transform, false);
        rows.Add(row);
        CellsRow data = new CellsRow();
        for (int j = 0; j < _columns; j++)
            data.list.Add(CreateCell(row.transform));
        RowsData.Add(data);
        // A new row copies the last row's height, or the template's for the first row.
        _rowsHeight.Add(_rowsHeight.Count > 0 ? _rowsHeight[_rowsHeight.Count - 1] : DefaultHeight);
        _rows++;
    }

    void RemoveLastRow()
    {
        int last = rows.Count - 1;
        // With no rows left only the count is reset.
        if (last < 0) { _rows = 0; return; }
        Destroy(rows[last]);
        rows.RemoveAt(last);
        RowsData.RemoveAt(last);
        _rowsHeight.RemoveAt(last);
        _rows--;
    }

    void AddColumn()
    {
        for (int i = 0; i < rows.Count; i++)
            RowsData[i].list.Add(CreateCell(rows[i].transform));
        // A new column copies the last column's width, or the template's for the first column.
        _columnsWidth.Add(_columnsWidth.Count > 0 ? _columnsWidth[_columnsWidth.Count - 1] : DefaultWidth);
        _columns++;
    }

    void RemoveLastColumn()
    {
        int last = _columns - 1;
        // With no columns left only the count is reset.
        if (last < 0) { _columns = 0; return; }
        for (int i = 0; i < RowsData.Count; i++)
        {
            // Rows shorter than the column count are skipped.
            if (last < RowsData[i].list.Count)
            {
                Destroy(RowsData[i].list[last]);
                RowsData[i].list.RemoveAt(last);
            }
        }
        if (last < _columnsWidth.Count)
            _columnsWidth.RemoveAt(last);
        _columns--;
    }

    GameObject CreateCell(Transform row)
    {
        // Without a prefab a bare cell with a TableCell is made.
        GameObject cell = templateCellPrefab != null ? Instantiate(templateCellPrefab, row, false) : new GameObject("Cell", typeof(RectTransform), typeof(TableCell));
        cell.transform.SetParent(row, false);
        cell.SetActive(true);
        return cell;
    }

    // one list of flags for the columns' header and one a row, each as long as the table is wide
    void SyncSelectionGrid()
    {
        if (selectionGrid._values == null)
            selectionGrid._values = new List<BoolList>();
        // E.g. 3 rows by 4 columns keep 4 lists of 4 flags; extra lists and flags are dropped from
        // the end.
        List<BoolList> values = selectionGrid._values;
        while (values.Count < _rows + 1) values.Add(new BoolList());
        while (values.Count > _rows + 1) values.RemoveAt(values.Count - 1);
        for (int i = 0; i < values.Count; i++)
        {
            while (values[i].list.Count < _columns) values[i].list.Add(false);
            while (values[i].list.Count > _columns) values[i].list.RemoveAt(values[i].list.Count - 1);
        }
    }

    // The lines under "Borders" (laid over the table from its top left corner), _borderThickness pixels wide: on every edge
    // between the rows and between the columns (All), or on the table's outer edges only (Plain); Invisible hides them.
    void ApplyBorders()
    {
        Transform borders = transform.Find("Borders");
        if (borders == null)
            return;
        // The lines are still laid out while hidden, so switching back shows them in place.
        borders.gameObject.SetActive(_borderType != BorderType.Invisible);
        // Edge positions include both outer edges, e.g. widths 40, 60 give x 0, 40, 100.
        List<float> xs = Edges(_columnsWidth, _columns), ys = Edges(_rowsHeight, _rows);
        // w and h are the table's total width and height, the last edge of each list.
        float t = _borderThickness, w = xs[xs.Count - 1], h = ys[ys.Count - 1];
        List<Image> lines = new List<Image>();
        // Existing Image children are reused; the Borders object's own Image, if any, is left out.
        foreach (Image img in borders.GetComponentsInChildren<Image>(true))
            if (img.transform != borders)
                lines.Add(img);
        int n = 0;
        // Indices below xs.Count are vertical lines at the column edges, the rest horizontal lines
        // at the row edges.
        for (int k = 0; k < xs.Count + ys.Count; k++)
        {
            bool vertical = k < xs.Count;
            int i = vertical ? k : k - xs.Count;
            // Plain keeps only the first and last edge of each direction.
            if (_borderType == BorderType.Plain && i > 0 && i < (vertical ? xs.Count : ys.Count) - 1)
                continue;
            if (n == lines.Count)
            {
                lines.Add(new GameObject("Line", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
                lines[n].transform.SetParent(borders, false);
            }
            lines[n].gameObject.SetActive(true);
            lines[n].color = _borderColor;
            // Each line is centred on its edge and overhangs by half the thickness at both ends,
            // e.g. thickness 2 on a 100 wide table gives a 102 wide line from x -1.
            Place(lines[n].rectTransform, vertical ? new Vector2(xs[i] - t * 0.5f, t * 0.5f) : new Vector2(-t * 0.5f, t * 0.5f - ys[i]),
                vertical ? new Vector2(t, h + t) : new Vector2(w + t, t));
            n++;
        }
        // Lines left over from a larger grid are hidden, not destroyed.
        for (; n < lines.Count; n++)
            lines[n].gameObject.SetActive(false);
    }

    // the edges' positions, from the first to the last, by the sizes between them
    static List<float> Edges(List<float> sizes, int count)
    {
        // Gives count + 1 positions when enough sizes are given, fewer otherwise.
        List<float> edges = new List<float> { 0f };
        for (int i = 0; i < count && i < sizes.Count; i++)
            edges.Add(edges[i] + sizes[i]);
        return edges;
    }
}
