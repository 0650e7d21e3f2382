/*
 * Wraps a child TableUI and keeps it in step with the plan object: structural edits such as row
 * and column counts, insertion, deletion and sizes go to the TableUI first. The wrapper then
 * renumbers cell coordinates, refreshes the row and column controllers, resizes the collider and
 * redraws the selection frame. A four-level selection state (table, cell, row, column) routes each
 * "ForSelectedElement" property through ChooseRelevantGetter/ChooseRelevantSetter to a per-cell,
 * per-row, per-column or whole-table helper. Every State assignment raises TableStateChanged,
 * which Init wires to UpdateSelectedFrame, so the frame is re-measured one frame after each
 * change. Serialization goes through FSDrawedTable. Delete, reset and destroy act on the selected
 * row, column or cell before they act on the table itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;
using System.Threading.Tasks;

public class DrawedTable : SurfacedObject, IFrameable
{
#pragma warning disable 0649

    /// <summary>
    /// Its localScale multiplies the TableUI sizeDelta in UpdateCollider and the border thickness
    /// in GetFrame; GetFrame returns false when this is unassigned.
    /// </summary>
    [SerializeField] private RectTransform _scaler;

    /// <summary>
    /// Filled lazily from GLobalUI.handler by ColumnsController on first read; later reads reuse
    /// the cached reference.
    /// </summary>
    private TableCellClusterController _columnsController;
    private TableCellClusterController _rowsController;

    public const float MinHeight = 20;
    public const float MinWidth = 50;

    private TableBuilder _rowBuilder;
    private TableBuilder _colBuilder;
    /// <summary>
    /// Init overwrites the inspector value with the first CanvasGroup found among the children;
    /// Select turns its blocksRaycasts on and Unselect turns it off.
    /// </summary>
    [SerializeField] public CanvasGroup _canvasGroup;
    [SerializeField] private RectTransform _rectTransform;

    /// <summary>
    /// The row and column builder pivots are the anchors handed to the builders in ShowBuilders.
    /// </summary>
    [SerializeField] RectTransform rowBuilderPivot;
    [SerializeField] RectTransform colBuilderPivot;
    /// <summary>
    /// Rectangle drawn over the selected cell, row or column by UpdateSelected; it is hidden while
    /// the whole table is selected.
    /// </summary>
    [SerializeField] RectTransform selectionFrame;
#pragma warning restore 0649

    /// <summary>
    /// Drawing order among drawing objects; UpdateColliderPosBySorting offsets the collider centre
    /// by it, and it is saved and restored through FSDrawedTable.
    /// </summary>
    public int sortIndex;

    public GameObject TemplateCellPrefab { get { return basedTable.templateCellPrefab; } }

    public TableCellClusterController ColumnsController
    {
        get
        {
            if ( _columnsController == null )
            {
                _columnsController = GLobalUI.handler.columnController;
            }
            return _columnsController;
        }
    }

    public TableCellClusterController RowsController
    {
        get
        {
            if ( _rowsController == null )
            {
                _rowsController = GLobalUI.handler.rowController;
            }
            return _rowsController;
        }
    }

    private TableBuilder RowBuilder
    {
        get
        {
            if ( _rowBuilder == null )
            {
                _rowBuilder = GLobalUI.handler.rowBuilder;
            }
            return _rowBuilder;
        }
    }

    private TableBuilder ColumnBuilder
    {
        get
        {
            if ( _colBuilder == null )
            {
                _colBuilder = GLobalUI.handler.columnBuilder;
            }
            return _colBuilder;
        }
    }

    private void SetSortingIndex( int idx )
    {
        sortIndex = idx;
        UpdateColliderPosBySorting();
    }

    /// <summary>
    /// Treats the table as lying on the XZ plane, with WorldSpaceSize.y as its depth. The getter
    /// moves half that depth along world +Z, and the setter undoes the same offset. Example:
    /// position (0,0,0) and depth 4 give a top of (0,0,2); setting TopPosition to (0,0,2) puts the
    /// position back at the origin.
    /// </summary>
    public Vector3 TopPosition
    {
        get { return transform.position + Vector3.forward * WorldSpaceSize.y * 0.5f;}
        set { transform.position = value - Vector3.forward * WorldSpaceSize.y * 0.5f; }
    }

    /// <summary>
    /// Visibility is encoded in the border type: true writes Plain, false writes Invisible. Any
    /// border type other than Invisible reads as visible.
    /// </summary>
    public bool Visible
    {
        get { return this.BorderType != BorderType.Invisible; }
        set { this.BorderType = value ? BorderType.Plain : BorderType.Invisible; }
    }

    /// <summary>
    /// Only toggles a child named "Borders" under the TableUI; if no such child exists the
    /// assignment does nothing.
    /// </summary>
    public bool RendererEnabled {set
        {
            Transform t = basedTable.transform.Find("Borders");
            if ( !t )
            {
                return;
            }
            t.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Both lists come straight from the TableUI and are indexed by column and by row respectively.
    /// </summary>
    public List<float> ColumnsWidth
    {
        get { return basedTable.ColumnsWidth; }
    }

    public List<float> RowsHeight
    {
        get { return basedTable.RowsHeight; }
    }

    //Storage fields
    public Color TableColor { get; set; }
    public bool TableVisible { get; set; }
    /// <summary>
    /// Written by SetTableHeight; GetTableHeight reads cell (0,0) instead of this value.
    /// </summary>
    public float TableHeight { get; set; }
    /// <summary>
    /// Written by SetTableWidth; GetTableWidth reads cell (0,0) instead of this value.
    /// </summary>
    public float TableWidth { get; set; }

    /// <summary>
    /// Init subscribes UpdateSelectedFrame and OnDestroy removes it, so each State assignment
    /// schedules a frame redraw.
    /// </summary>
    public UnityAction<TableState> TableStateChanged { get; set; }

    private TableState _state;
    /// <summary>
    /// The setter raises TableStateChanged on every assignment, even when the value does not
    /// change, so repeated resets to TableSelected each schedule a frame update.
    /// </summary>
    public TableState State
    {
        get { return _state; }
        set
        {
            _state = value;
            TableStateChanged?.Invoke(_state);
        }
    }

    /// <summary>
    /// TableSelected is the first member and therefore the default value, so a new table starts at
    /// table level.
    /// </summary>
    public enum TableState
    {
        TableSelected,
        CellSelected,
        RowSelected,
        ColumnSelected
    }

    /// <summary>
    /// Moves only the local position around _center; the table's own orientation is left as it is.
    /// Example: centre at the origin, axis up, angle 90 and position (1,0,0) give (0,0,-1).
    /// </summary>
    public override void RotateThisAround( Vector3 _center, Vector3 _axis, float _angle )
    {
        transform.localPosition = _center + Quaternion.AngleAxis( _angle, _axis ) * (transform.localPosition - _center);
    }

    public override bool isSpecificable
    {
        get { return false; }
    }

    /// <summary>
    /// Empty body, so Y-rotation requests have no effect on a table.
    /// </summary>
    public override void SetYRotation( float _ange )
    {
    }

    /// <summary>
    /// Column 0 of the selected row stands for the whole row in the row getters. It needs a
    /// selected cell, and GetCell returns null for indices out of range.
    /// </summary>
    private TableCell FirstCellFromSelectedRow {
        get {
            return GetCell(SelectedTableCell.CellCoords.y, 0).GetComponentInChildren<TableCell>();
        }
    }

    /// <summary>
    /// Row 0 of the selected column stands for the whole column in the column getters; a selected
    /// cell is required.
    /// </summary>
    private TableCell FirstCellFromSelectedColumn {
        get {
            return GetCell(0, SelectedTableCell.CellCoords.x).GetComponentInChildren<TableCell>();
        }
    }

    private TableCell selectedTableCell;
    /// <summary>
    /// Every assignment deselects the previous cell first. A non-null value forces CellSelected, so
    /// row or column state has to be entered after the cell is chosen, as the delete and insert
    /// methods do with SelectRowController and SelectColumnController. A null value returns to
    /// table level, and the builders are shown only when the state was not already TableSelected.
    /// Cluster controllers are refreshed in every case and are visible only while a cell is
    /// selected.
    /// </summary>
    public TableCell SelectedTableCell
    {
        get
        {
            return selectedTableCell;
        }
        set
        {
            if ( selectedTableCell != null )
            {
                selectedTableCell.DeselectCell();
            }

            selectedTableCell = value;

            if ( value != null )
            {
                State = TableState.CellSelected;
                CallOnObjectChange();
            }
            else if ( State != TableState.TableSelected )
            {
                State = TableState.TableSelected;
                ShowBuilders();
                CallOnObjectChange();
            }
            UpdateClusterControlers();
        }
    }

    /// <summary>
    /// CommonHelper.WaitForFrame defers the work so the frame is measured after this frame's layout
    /// changes, such as Refresh or new row heights.
    /// </summary>
    public void UpdateSelectedFrame( TableState _state )
    {
        CommonHelper.WaitForFrame( () => UpdateSelected(_state) );
    }
    /// <summary>
    /// At table level the table frame is hidden when the table is multi-selected and drawn when it
    /// is singly selected, and the selection rectangle is turned off. At any other level the table
    /// frame is hidden and selectionFrame is fitted to boundsOfSelected, using the x and z extents
    /// as width and height because the table lies flat.
    /// </summary>
    private void UpdateSelected(TableState _state)
    {
        // The table can be destroyed during the one-frame wait.
        if(Destroyed) return;
        
        if(_state == TableState.TableSelected)
        {
            if (msSelected)
            {
                UGlobalParameters.handler.tableFrameDrawer.HideFrame(this);
            }
            else if (isSelected)
            {
                UGlobalParameters.handler.tableFrameDrawer.SetFigure(this);
            }
           
            if ( selectionFrame != null )
            {
                selectionFrame.gameObject.SetActive(false);
            }

            return;
        }

        if (isSelected)
        {
            UGlobalParameters.handler.tableFrameDrawer.HideFrame(this);
        }
        
        selectionFrame.gameObject.SetActive(true);

        var bounds = boundsOfSelected;
        selectionFrame.transform.position = bounds.center;
        // The rect is flat, so the bounds' z extent becomes the rectangle's height.
        selectionFrame.sizeDelta = new Vector2(bounds.size.x, bounds.size.z);
    }

    /// <summary>
    /// Starts from the selected cell's own bounds. In column state it grows to include both corners
    /// of every cell in that column, and in row state every cell in that row; cell state keeps the
    /// single cell. Example: column 1 of a 3-row table spans rows 0 to 2 of that column. With no
    /// selected cell the result is a default Bounds with zero centre and zero size.
    /// </summary>
    private Bounds boundsOfSelected
    {
        get
        {
            Bounds boundsValue = default(Bounds);
            
            if (selectedTableCell != null)
            {
                boundsValue = new Bounds(selectedTableCell.transform.position, 
                    selectedTableCell.WorldSpaceSize);
                if (State == TableState.ColumnSelected)
                {                                   
                    for (int i = 0; i < Rows; i++)
                    {
                        boundsValue.Encapsulate(basedTable.GetCell(i, selectedTableCell.CellCoords.x)
                            .GetComponentInParent<TableCell>().RightDownCorner);
                        boundsValue.Encapsulate(basedTable.GetCell(i, selectedTableCell.CellCoords.x)
                            .GetComponentInParent<TableCell>().LeftUpCorner);
                    }
                }
                else if (State == TableState.RowSelected)
                {
                    for (int i = 0; i < Columns; i++)
                    {
                        boundsValue.Encapsulate(basedTable.GetCell(selectedTableCell.CellCoords.y, i)
                            .GetComponentInParent<TableCell>().RightDownCorner);
                        boundsValue.Encapsulate(basedTable.GetCell(selectedTableCell.CellCoords.y, i)
                            .GetComponentInParent<TableCell>().LeftUpCorner);
                    }
                }
            }

            return boundsValue;
        }
    }

    /// <summary>
    /// For a row or column, "reset" deletes that row or column. A cell resets its own content, and
    /// the table resets every cell, its sizes and its border.
    /// </summary>
    public void ResetToDefaultSelectedElement()
    {
        switch ( State )
        {
            case TableState.CellSelected:
                SelectedTableCell.ResetToDefault();
                break;
            case TableState.RowSelected:
                DeleteSelectedRow();
                break;
            case TableState.ColumnSelected:
                DeleteSelectedColumn();
                break;
            case TableState.TableSelected:
                ResetTable();
                break;
        }
    }

    /// <summary>
    /// Cell sizes fall back to the PixelWidth and PixelHeight of the template cell prefab, and the
    /// border turns black. The collider is resized afterwards because the sizes changed.
    /// </summary>
    private void ResetTable()
    {
        foreach ( TableCell cell in GetAllCells() )
        {
            cell.ResetToDefault();
        }

        TableCell cellComponent = TemplateCellPrefab.GetComponent<TableCell>();
        UpdateAllColumnsWidth(cellComponent.PixelWidth);
        UpdateAllRowsHeight(cellComponent.PixelHeight);
        BorderColor = Color.black;

        UpdateCollider();
    }

    private void ResetCell(int rowIndex, int colIndex, bool dummy = false)
    {
        GetCell(rowIndex, colIndex).ResetToDefault();
    }

    /// <summary>
    /// In row or column state the getter reports the first cell's colour, while the setter paints
    /// every cell of that row or column.
    /// </summary>
    public Color ColorForSelectedElement
    {
        get	
        {
            return ChooseRelevantGetter(GetSelectedCellColor, GetRowColor, GetColumnColor, GetTableColor);
        }
        set 
        {
            ChooseRelevantSetter( SetSelectedCellColor, SetRowColor, SetColumnColor, SetTableColor, value );
        }
    }

    public bool VisibleForSelectedElement
    {
        get
        {
            return ChooseRelevantGetter(GetSelectedCellVisible, GetRowVisible, GetColumnVisible, GetTableVisible);
        }
        set
        {
            ChooseRelevantSetter( SetSelectedCellVisible, SetRowVisible, SetColumnVisible, SetTableVisible, value );
        }
    }

	/// <summary>
	/// Only row and table levels have a height. In cell or column state the getter returns 0 and
	/// the setter does nothing, although UpdateCollider still runs.
	/// </summary>
	public float HeightForSelectedElement
    {
        get
        {
            return ChooseRelevantGetter(null, GetRowHeight, null, GetTableHeight);
        }
        set
        {
			ChooseRelevantSetter(null, SetRowHeight, null, SetTableHeight, value);
            UpdateCollider();
        }
    }

	/// <summary>
	/// Only column and table levels have a width. In cell or row state the getter returns 0 and the
	/// setter does nothing.
	/// </summary>
	public float WidthForSelectedElement
    {
        get
        {
            return ChooseRelevantGetter(null, null, GetColumnWidth, GetTableWidth);
        }
        set
        {
			ChooseRelevantSetter(null, null, SetColumnWidth, SetTableWidth, value);
            UpdateCollider();
        }
    }

    public int MarginSelectedElement
    {
        get
        {
            return ChooseRelevantGetter(GetSelectedCellMargin, GetRowMargin, GetColumnMargin, GetTableMargin);
        }
        set
        {
            ChooseRelevantSetter( SetSelectedCellMargin, SetRowMargin, SetColumnMargin, SetTableMargin, value );
            UpdateCollider();
        }
    }

    /// <summary>
    /// Returns one text for a cell, one per column for a row, one per row for a column, and one per
    /// cell in row-major order for the table.
    /// </summary>
    public TMP_Text[] TextSelectedElement
    {
        get
        {
            return ChooseRelevantGetter( GetSelectedCellText, GetRowText, GetColumnText, GetTableText );
        }
    }

    /// <summary>
    /// At row, column and table level only the first cell's input field is returned.
    /// </summary>
    public TMP_InputField InputSelectedElement
    {
        get
        {
            return ChooseRelevantGetter( GetSelectedCellInput, GetRowInput, GetColumnInput, GetTableInput );
        }
    }

    public TableCell.ContentType ContentTypeSelectedElement
    {
        get
        {
            return ChooseRelevantGetter(GetSelectedCellContentType, GetRowContentType, GetColumnContentType, GetTableContentType);
        }
        set
        {
            ChooseRelevantSetter(SetSelectedCellContentType, SetRowContentType, SetColumnContentType, SetTableContentType, value);
            UpdateCollider();
        }
    }

    /// <summary>
    /// A null delegate for the current state yields default(T): 0, false, null, or a Color of
    /// (0,0,0,0).
    /// </summary>
    private T ChooseRelevantGetter<T>( GetterDelegate<T> cellGetter, GetterDelegate<T> rowGetter, GetterDelegate<T> columnGetter, GetterDelegate<T> tableGetter )
    {
        T result = default(T);

        switch(State)
        {
            case TableState.CellSelected : 
                if(cellGetter != null)
                    result = cellGetter();
            break;
            case TableState.RowSelected :   
                if(rowGetter != null)
                    result = rowGetter();
            break;
            case TableState.ColumnSelected : 
                if(columnGetter != null)
                    result = columnGetter();
            break;
            case TableState.TableSelected : 
                if ( tableGetter != null )
                    result = tableGetter();
            break;
        }

        return result;
    }

    /// <summary>
    /// A null delegate for the current state turns the assignment into a no-op.
    /// </summary>
    private void ChooseRelevantSetter<T>( SetterDelegate<T> cellSetter, SetterDelegate<T> rowSetter, SetterDelegate<T> columnSetter, SetterDelegate<T> tableSetter, T setParameter )
    {
        switch(State)
        {
            case TableState.CellSelected : 
                if(cellSetter != null)
                    cellSetter(setParameter);
            break;
            case TableState.RowSelected :   
                if(rowSetter != null)
                    rowSetter(setParameter);
            break;
            case TableState.ColumnSelected : 
                if(columnSetter != null)
                    columnSetter(setParameter);
            break;
            case TableState.TableSelected : 
                if ( tableSetter != null )
                    tableSetter( setParameter );
            break;
        }
    }

    private delegate T GetterDelegate<T>();
    private delegate void SetterDelegate<T>( T setParameter );

    /// <summary>
    /// Arguments go row first, then column, matching GetCell; CellCoords stores x as column and y
    /// as row.
    /// </summary>
    private delegate void CellAttributeSetter<T>( int rowIdx, int colIdx, T attribute );

    private void SetCellColor( int rowIndex, int colIndex, Color color )
    {
        GetCell(rowIndex, colIndex).CellColor = color;
    }

    private void SetCellVisible( int rowIndex, int colIndex, bool visible )
    {
        GetCell(rowIndex, colIndex).Visible = visible;
    }

    private void SetCellText( int rowIndex, int colIndex, TMP_Text text )
    {
        GetCell(rowIndex, colIndex).TextComponent = text;
        GetCell(rowIndex, colIndex).TextComponent.color = text.color;
    }

    private void SetCellMargin( int rowIndex, int colIndex, int margin )
    {
        GetCell(rowIndex, colIndex).Margin = margin;
    }

    private void SetCellLotPreview(int rowIndex, int colIndex, Image preview)
    {
        GetCell(rowIndex, colIndex).ContentPreview = preview;
    }

    private void SetCellContentType(int rowIndex, int colIndex, TableCell.ContentType contentType)
    {
        GetCell(rowIndex, colIndex).contentType = contentType;
    }

    private void SetSelectedCellColor( Color color )
    {
        SelectedTableCell.CellColor = color;
    }

    private void SetSelectedCellVisible( bool visible )
    {
        SelectedTableCell.Visible = visible;
    }

    private void SetSelectedCellMargin( int margin )
    {
        SelectedTableCell.Margin = margin;
    }

    private void SetSelectedCellText( TMP_Text text )
    {
        SelectedTableCell.TextComponent = text;
    }

    private void SetSelectedCellInput( TMP_InputField text )
    {
        SelectedTableCell.TextInputField = text;
    }

    private void SetSelectedCellLotPreview(Image preview)
    {
        SelectedTableCell.ContentPreview = preview;
    }

    private void SetSelectedCellContentType(TableCell.ContentType contentType)
    {
        SelectedTableCell.contentType = contentType;
    }

    private Color GetSelectedCellColor()
    {
        return SelectedTableCell.CellColor;
    }

    private bool GetSelectedCellVisible()
    {
        return SelectedTableCell.Visible;
    }

    private int GetSelectedCellMargin()
    {
        return SelectedTableCell.Margin;
    }

    private TMP_Text[] GetSelectedCellText()
    {
        return new TMP_Text[] { SelectedTableCell.TextComponent };
    }

    private TMP_InputField GetSelectedCellInput()
    {
        return SelectedTableCell.TextInputField;
    }

    private Image GetSelectedCellLotPreview()
    {
        return SelectedTableCell.ContentPreview;
    }

    private TableCell.ContentType GetSelectedCellContentType()
    {
        return SelectedTableCell.contentType;
    }

    /// <summary>
    /// Resizes the row that holds the selected cell (CellCoords.y).
    /// </summary>
    private void SetRowHeight(float height)
    {
        UpdateRowHeight(height, SelectedTableCell.CellCoords.y);
    }

    private void SetRowVisible( bool visible )
    {
        DelegateForCellsFromSelectedRow<bool>( SetCellVisible, visible );
    }

    private void SetRowColor( Color color )
    {
        DelegateForCellsFromSelectedRow<Color>( SetCellColor, color );
    }

    private void SetRowMargin( int margin )
    {
        DelegateForCellsFromSelectedRow<int>( SetCellMargin, margin );
    }

    private void SetRowText( TMP_Text text )
    {
        DelegateForCellsFromSelectedRow<TMP_Text>( SetCellText, text );
    }

    private void SetRowLotPreview(Image preview)
    {
        DelegateForCellsFromSelectedRow<Image>(SetCellLotPreview, preview);
    }

    private void SetRowContentType(TableCell.ContentType contentType)
    {
        DelegateForCellsFromSelectedRow<TableCell.ContentType>(SetCellContentType, contentType);
    }

    private bool GetRowVisible()
    {
        return FirstCellFromSelectedRow.Visible;
    }

    private Color GetRowColor()
    {
        return FirstCellFromSelectedRow.CellColor;
    }

    /// <summary>
    /// Falls back to row 0 when no cell is selected; the Unity object-to-bool conversion also
    /// treats a destroyed cell as absent.
    /// </summary>
    private float GetRowHeight()
    {
		return SelectedTableCell? basedTable.RowsHeight[SelectedTableCell.CellCoords.y]: basedTable.RowsHeight[0];
    }

    private int GetRowMargin()
    {
        return FirstCellFromSelectedRow.Margin;
    }

    /// <summary>
    /// The array has one entry per column of the selected row, in column order.
    /// </summary>
    private TMP_Text[] GetRowText()
    {
        TMP_Text[] result = new TMP_Text[ Columns ];

        for ( int i = 0; i < Columns; i++ )
        {
            result[i] = GetCell( SelectedTableCell.CellCoords.y, i ).TextComponent;
        }
        return result;
    }

    private TMP_InputField GetRowInput()
    {
        return FirstCellFromSelectedRow.TextInputField;
    }

    private Image GetRowLotPreview()
    {
        return FirstCellFromSelectedRow.ContentPreview;
    }

    private TableCell.ContentType GetRowContentType()
    {
        return FirstCellFromSelectedRow.contentType;
    }

    /// <summary>
    /// Calls the setter for (selected row, column) with columns 0 to Columns-1.
    /// </summary>
    private void DelegateForCellsFromSelectedRow<T>( CellAttributeSetter<T> setterCell, T attribute )
    {
        for ( int i = 0; i < Columns; i++ )
        {
            setterCell( SelectedTableCell.CellCoords.y, i, attribute );
        }
    }

    private void DelegateForCellsFromRow<T>( CellAttributeSetter<T> setterCell, T attribute, int rowIndex )
    {
        for ( int i = 0; i < Columns; i++ )
        {
            setterCell( rowIndex, i, attribute );
        }
    }

    /// <summary>
    /// Resizes the column that holds the selected cell (CellCoords.x).
    /// </summary>
    private void SetColumnWidth(float width)
    {
        UpdateColumnWidth(width, SelectedTableCell.CellCoords.x);
    }

    private void SetColumnVisible( bool visible )
    {
        DelegateForCellsSelectedColumn<bool>( SetCellVisible, visible );
    }

    private void SetColumnColor( Color color )
    {
        DelegateForCellsSelectedColumn<Color>( SetCellColor, color );
    }

    private void SetColumnMargin( int margin )
    {
        DelegateForCellsSelectedColumn<int>( SetCellMargin, margin );
    }

    private void SetColumnText( TMP_Text text )
    {
        DelegateForCellsSelectedColumn<TMP_Text>( SetCellText, text );
    }

    private void SetColumnLotPreview(Image preview)
    {
        DelegateForCellsSelectedColumn<Image>(SetCellLotPreview, preview);
    }

    private void SetColumnContentType(TableCell.ContentType contentType)
    {
        DelegateForCellsSelectedColumn<TableCell.ContentType>(SetCellContentType, contentType);
    }

    /// <summary>
    /// Falls back to column 0 when no cell is selected.
    /// </summary>
    private float GetColumnWidth()
    {
		return SelectedTableCell? basedTable.ColumnsWidth[SelectedTableCell.CellCoords.x]:basedTable.ColumnsWidth[0] ;
    }

    private bool GetColumnVisible()
    {
        return FirstCellFromSelectedColumn.Visible;
    }

    private Color GetColumnColor()
    {
        return FirstCellFromSelectedColumn.CellColor;
    }

    private int GetColumnMargin()
    {
        return FirstCellFromSelectedColumn.Margin;
    }

    /// <summary>
    /// The array has one entry per row of the selected column, in row order.
    /// </summary>
    private TMP_Text[] GetColumnText()
    {
        TMP_Text[] result = new TMP_Text[ Rows ];
        for ( int i = 0; i < Rows; i++ )
        {
            result[i] = GetCell( i, SelectedTableCell.CellCoords.x ).TextComponent;
        }
        return result;
    }

    private TMP_InputField GetColumnInput()
    {
        return FirstCellFromSelectedColumn.TextInputField;
    }

    private Image GetColumnLotPreview()
    {
        return FirstCellFromSelectedColumn.ContentPreview;
    }

    private TableCell.ContentType GetColumnContentType()
    {
        return FirstCellFromSelectedColumn.contentType;
    }

    /// <summary>
    /// Calls the setter for (row, selected column) with rows 0 to Rows-1.
    /// </summary>
    private void DelegateForCellsSelectedColumn<T>( CellAttributeSetter<T> setterCell, T attribute )
    {
        for ( int i = 0; i < Rows; i++ )
        {
            setterCell( i, SelectedTableCell.CellCoords.x, attribute );
        }
    }

    /// <summary>
    /// The table height is applied per row, so every row gets this height and the total grows with
    /// the row count. Example: 3 rows at 20 make a table 60 tall.
    /// </summary>
    private void SetTableHeight(float height)
    {
        UpdateAllRowsHeight(height);
        TableHeight = height;
    }

	/// <summary>
	/// Reports the first row's height, which matches the setter only while all rows share one
	/// height.
	/// </summary>
	private float GetTableHeight()
    {
        return GetCell( 0, 0 ).PixelHeight;
    }

    /// <summary>
    /// Every column receives this width; the width is per column, not a total.
    /// </summary>
    private void SetTableWidth(float width)
    {
        UpdateAllColumnsWidth(width);
        TableWidth = width;
    }

	private float GetTableWidth()
    {
        return GetCell( 0, 0 ).PixelWidth;
    }

    private void SetTableColor( Color color )
    {
        DelegateForAllTableCells<Color>( SetCellColor, color );
    }

    private Color GetTableColor()
    {
        return GetCell(0, 0).CellColor;
    }

    private void SetTableVisible( bool visible )
    {
        DelegateForAllTableCells<bool>( SetCellVisible, visible );
    }

    private void SetTableMargin( int margin )
    {
        DelegateForAllTableCells<int>( SetCellMargin, margin );
    }

    private void SetTableText( TMP_Text text )
    {
        DelegateForAllTableCells<TMP_Text>( SetCellText, text );
    }

    private void SetTableLotPreview(Image preview)
    {
        DelegateForAllTableCells<Image>(SetCellLotPreview, preview);
    }

    private void SetTableContentType(TableCell.ContentType contentType)
    {
        DelegateForAllTableCells<TableCell.ContentType>(SetCellContentType, contentType);
    }

    /// <summary>
    /// Passes each cell's own CellCoords (y as row, x as column) to the setter, so it depends on
    /// UpdateCellCoords having run after the last structural change.
    /// </summary>
    private void DelegateForAllTableCells<T>( CellAttributeSetter<T> setterCell, T attribute )
    {
        TableCell[] cells = GetAllCells();
        
        for ( int i = 0; i < cells.Length; i++ )
        {
            setterCell( cells[i].CellCoords.y, cells[i].CellCoords.x, attribute );
        }
    }

    private bool GetTableVisible()
    {
        return GetCell( 0, 0).Visible;
    }

    private int GetTableMargin()
    {
        return GetCell( 0, 0 ).Margin;
    }

    /// <summary>
    /// Looks each cell up again by its coordinates; the order is the row-major order of
    /// GetAllCells.
    /// </summary>
    private TMP_Text[] GetTableText()
    {
        TableCell[] cells = GetAllCells();
        TMP_Text[] result = new TMP_Text[ cells.Length ];
        for ( int i = 0; i < cells.Length; i++ )
        {
            result[i] = GetCell( cells[i].CellCoords.y, cells[i].CellCoords.x ).TextComponent;
        }
        return result;
    }

    private TMP_InputField GetTableInput()
    {
        return GetCell( 0, 0 ).TextInputField;
    }

    private Image GetTableLotPreview()
    {
        return GetCell(0, 0).ContentPreview;
    }

    private TableCell.ContentType GetTableContentType()
    {
        return GetCell(0, 0).contentType;
    }

    /// <summary>
    /// Keeps the canvas alpha and the collider in line with HiddenByGroup, and touches them only
    /// when the current alpha disagrees. An alpha within 1e-6 of 1 counts as shown. Example:
    /// HiddenByGroup true and alpha 1 give true versus false, so the collider is disabled and alpha
    /// drops to 0. HiddenByGroup false and alpha 1 match, so nothing changes.
    /// </summary>
    public override void ApplyVariables()
    {
        base.ApplyVariables();
        if ( basedTable != null )
        {
            var canvasGroup = basedTable.GetComponent<CanvasGroup>();
            if ( canvasGroup != null && Extensions.Approximately(canvasGroup.alpha, 1f, 1e-06f) != !HiddenByGroup )
            {
                var collider = GetComponent<Collider>();
                if ( collider != null )
                {
                    collider.enabled = !HiddenByGroup;
                }
                canvasGroup.alpha = HiddenByGroup ? 0 : 1;
            }
        }
    }

    public override string SuperTypeAlias { get { return "drawings"; } }
    public override string Caption { get { return LanguageManager.GetTranslateWord( "table" ); } }

    /// <summary>
    /// Found among the children in Init; almost every member forwards to it, so it has to be set
    /// before those members are used.
    /// </summary>
    private TableUI basedTable;

    /// <summary>
    /// Init takes it from this object; UpdateCollider sets its size and UpdateColliderPosBySorting
    /// sets its centre.
    /// </summary>
    private BoxCollider _collider;

    /// <summary>
    /// GetWorldCorners returns the corners in the order bottom-left, top-left, top-right,
    /// bottom-right. So x is the bottom edge (0 to 3), and y and z both hold the left edge (0 to
    /// 1), letting callers read the depth from either. Example: a 200×100 rect at world scale 0.01
    /// gives (2,1,1). Without a RectTransform on this object the result is (1,1,1).
    /// </summary>
    public Vector3 WorldSpaceSize
    {
        get
        {
            if (TryGetComponent(out RectTransform tr))
            {
                Vector3[] corners = new Vector3[4];
                _rectTransform.GetWorldCorners(corners);
                float zc = (corners[1] - corners[0]).magnitude;
                return new Vector3((corners[3] - corners[0]).magnitude, zc, zc);
            }
            return Vector3.one;
        }
    }

    /// <summary>
    /// Centred on the local position, with the world-space size from WorldSpaceSize.
    /// </summary>
    public override Bounds BBounds
    {
        get
        {
            return new Bounds(transform.localPosition, WorldSpaceSize);
        }
    }

    #region implement IFrameable

    /// <summary>
    /// frameSize holds half-extents padded by the border: half of WorldSpaceSize plus
    /// BorderThickness times the _scaler scale and the rect scale on each axis. Example: size
    /// (2,1,1), thickness 2, scaler 0.01 and rect scale 1 give padding 0.02 and frameSize (1.02,
    /// 0.52, 0.52). forward is transform.up because the flat rect's up axis points along the plan
    /// depth.
    /// </summary>
    public override bool GetFrame( out Vector3 forward, out Vector3 right, out Vector3 frameSize, out Transform trans )
    {
        forward = transform.up;
        right = transform.right;
        trans = transform;
        frameSize = Vector3.one;

        if ( _scaler == null ) return false;

        var scalewidth = _scaler.localScale.x * BorderThickness * LocalScaleX;
        var scalelength = _scaler.localScale.y * BorderThickness * LocalScaleY;

    
        var b = WorldSpaceSize * 0.5f;

        frameSize = new Vector3(b.x + scalewidth,  b.y + scalelength, b.y + scalelength);
        return true;
    }

    /// <summary>
    /// Reports the same axes as GetFrame: the rect's up as forward and its right as right.
    /// </summary>
    public override void UpdateFrameDirection( out Vector3 forward, out Vector3 right )
    {
        if ( transform == null )
        {
            forward = Vector3.forward;
            right = Vector3.right;
        }

        forward = transform.up;
        right = transform.right;
    }

    #endregion

    #region Implement OBJ scaling interface

    /// <summary>
    /// The Vector2 converts to a Vector3 with z = 0, so writing either axis also sets the rect's z
    /// scale to 0.
    /// </summary>
    public float LocalScaleX
    {
        get { return _rectTransform.localScale.x; }
        set { _rectTransform.localScale = new Vector2( value, _rectTransform.localScale.y ); }
    }

    public float LocalScaleY
    {
        get { return _rectTransform.localScale.y; }
        set { _rectTransform.localScale = new Vector2( _rectTransform.localScale.x, value ); }
    }

    public BorderType BorderType
    {
        get => basedTable.BorderType;
        set => basedTable.BorderType = value;
    }

    public Color BorderColor
    {
        get => basedTable.BorderColor;
        set => basedTable.BorderColor = value;
    }

    public float BorderThickness
    {
        get => basedTable.BorderThickness;
        set => basedTable.BorderThickness = value;
    }

    #endregion

    /// <summary>
    /// Rebuilds the grid to the given size through the TableUI, then renumbers cells before
    /// refreshing controllers and the collider. Unlike the Rows and Columns setters, it neither
    /// shifts the table nor clones styles.
    /// </summary>
    public void SetRowColumnsCount(int rows, int colums)
    {
        basedTable.SetRowColumnsCount(rows, colums);
        UpdateCellCoords();
        UpdateClusterControlers();
        UpdateCollider();
    }

    /// <summary>
    /// Reads half the depth of the current last row before resizing. When the table grows, the
    /// previous last row's style is copied onto the new last row and the table moves by -h along Z;
    /// when it shrinks, it moves by +h. The centred rect grows by 2h, so this keeps the top edge
    /// fixed. Example: depth 6 plus a row of 2 gives h = 1; the top stays at centre + 3, because
    /// the centre drops 1 while the half-depth grows 1.
    /// </summary>
    public int Rows
    {
        get { return basedTable.Rows; }
        set
        {
            int oldRows = Rows;
            float h = GetCell(Rows - 1, 0).WorldSpaceSize.z / 2;

            basedTable.Rows = value;

            if(oldRows < value) { RowCloneStyle(Rows - 2, Rows - 1); VerticalShift(-h); }
            else if (oldRows > 1) VerticalShift(h);

            UpdateCellCoords();
            basedTable.Refresh();
            UpdateClusterControlers();
            UpdateCollider();  
            UpdateSelectedFrame( State );
        }
    }

    /// <summary>
    /// Same scheme along X. Growing copies the previous last column's style and shifts by +h to the
    /// right, and shrinking shifts by -h, which keeps the left edge fixed.
    /// </summary>
    public int Columns
    {
        get { return basedTable.Columns; }
        set
        {
            int oldClmns = Columns;
            float h = GetCell(0, Columns - 1).WorldSpaceSize.x / 2;
            
            basedTable.Columns = value;

            if (oldClmns < value) { ColumnCloneStyle(Columns - 2, Columns - 1); HorizontalShift(h); }
            else if (oldClmns > 1) HorizontalShift(-h);

            UpdateCellCoords();
            basedTable.Refresh();
            UpdateClusterControlers();
            UpdateCollider();
            UpdateSelectedFrame( State );
        }
    }

    /// <summary>
    /// The TableUI keeps parallel per-row data: the row objects, the _rows count, RowsData,
    /// selectionGrid.Values and _rowsHeight. All of them must lose the same index to stay aligned.
    /// Deletion is refused when only one row remains, and a selected cell is required.
    /// </summary>
    public void DeleteSelectedRow()
    {
        if ( basedTable.rows.Count <= 1 ) return;

        Vector2Int cellCoords = SelectedTableCell.CellCoords;
        float h = GetCell(cellCoords.y, 0).WorldSpaceSize.z / 2;
        GameObject deletedRow = basedTable.rows[ cellCoords.y ];
        basedTable.rows.RemoveAt( cellCoords.y );
        basedTable._rows--;
        basedTable.RowsData.RemoveAt( cellCoords.y );
        // selectionGrid.Values is offset by one, so row y's entry sits at index y+1.
        basedTable.selectionGrid.Values.RemoveAt( cellCoords.y + 1 );
        basedTable._rowsHeight.RemoveAt(cellCoords.y);
        Destroy(deletedRow);
        UpdateCellCoords();

        // If the deleted row was the last one, its old index now equals Rows, so the row above is
        // selected instead. Example: with 3 rows, deleting row 2 leaves Rows = 2, and row 1 is
        // selected.
        if ( cellCoords.y == Rows )
            GetCell(cellCoords.y - 1, cellCoords.x).SelectCell();
        else
            GetCell(cellCoords.y, cellCoords.x).SelectCell();

        SelectRowController();
        basedTable.Refresh();
        UpdateClusterControlers();
        UpdateCollider();
        // Removing a row of depth 2h from a centred rect lowers the top by h; moving +h along Z
        // restores the top edge.
        VerticalShift(h);
        UpdateSelectedFrame( State );

        StartCoroutine(UpdateColumnsWidthAndRowsHeghtIE());
    }

    /// <summary>
    /// Removes the column index from RowsData and from selectionGrid (row+1) in every row, along
    /// with its width, after lowering _columns. Deletion is refused when only one column remains.
    /// </summary>
    public void DeleteSelectedColumn()
    {
        if ( basedTable._columns <= 1 ) return;

        Vector2Int cellCoords = SelectedTableCell.CellCoords;
        float h = GetCell(0, cellCoords.x).WorldSpaceSize.x / 2;
        basedTable._columns--;
        for ( int row = 0; row < Rows; row++ )
        {
            GameObject deletedCell = basedTable.RowsData[ row ].list[ cellCoords.x ];
            basedTable.RowsData[ row ].list.RemoveAt( cellCoords.x );
            basedTable.selectionGrid.Values[ row + 1 ].list.RemoveAt( cellCoords.x );
            Destroy(deletedCell);
        }

        basedTable.ColumnsWidth.RemoveAt( cellCoords.x );
        UpdateCellCoords();

        // When the deleted column was the last one, the column to its left is selected.
        if ( cellCoords.x == Columns )
            GetCell(cellCoords.y, cellCoords.x - 1).SelectCell();
        else
            GetCell(cellCoords.y, cellCoords.x).SelectCell();

        SelectColumnController();
        basedTable.Refresh();
        UpdateClusterControlers();
        UpdateCollider();
        // Moving -h along X keeps the left edge where it was after the centred rect narrows by 2h.
        HorizontalShift(-h);
        UpdateSelectedFrame( State );

        StartCoroutine(UpdateColumnsWidthAndRowsHeghtIE());
    }

    /// <summary>
    /// Row 0 height and column 0 width go up by 1 after one fixed update and back down by 1 after
    /// the next. The net change is zero, but the two calls make the TableUI apply sizes again after
    /// a deletion.
    /// </summary>
    IEnumerator UpdateColumnsWidthAndRowsHeghtIE()
    {
        yield return new WaitForFixedUpdate();
        UpdateRowHeight(GetCell(0, 0).PixelHeight + 1, 0);
        UpdateColumnWidth(GetCell(0, 0).PixelWidth + 1, 0);

        yield return new WaitForFixedUpdate();
        UpdateRowHeight(GetCell(0, 0).PixelHeight - 1, 0);
        UpdateColumnWidth(GetCell(0, 0).PixelWidth - 1, 0);
    }

    /// <summary>
    /// index holds the column in x and the row in y. Rows++ appends a styled row, and the new last
    /// entry is then moved to index.y in every parallel list and in the sibling order. After
    /// UpdateCellCoords, the selected cell's coordinates already include the shift. Inserting at
    /// row 2 above a cell selected in row 2 moves that cell to row 3; the test 2 &gt; 3 fails, so
    /// row 3 is selected. Inserting at row 3 leaves the cell in row 2, so row 2 is selected.
    /// </summary>
    public void AddRowByIndex(Vector2Int index)
    {
        Rows++;
        var lastIndex = basedTable.rows.Count - 1;

        var lastRow = basedTable.rows[lastIndex];
        // The hierarchy order has to match the list order because layout follows the sibling order
        // of the row objects.
        lastRow.transform.transform.SetSiblingIndex(index.y);
        basedTable.rows.RemoveAt(lastIndex);
        basedTable.rows.Insert(index.y, lastRow);

        var lastRowData = basedTable.RowsData[lastIndex];
        basedTable.RowsData.RemoveAt(lastIndex);
        basedTable.RowsData.Insert(index.y, lastRowData);

        // selectionGrid keeps its one-entry offset, so the last row's entry sits at lastIndex+1
        // and goes to index.y+1.
        var bools = basedTable.selectionGrid.Values[lastIndex + 1];
        basedTable.selectionGrid.Values.RemoveAt(lastIndex + 1);
        basedTable.selectionGrid.Values.Insert(index.y + 1, bools);

        var width = basedTable._rowsHeight[lastIndex];
        basedTable._rowsHeight.RemoveAt(lastIndex);
        basedTable._rowsHeight.Insert(index.y, width);

        UpdateCellCoords();

        if ( index.y > SelectedTableCell.CellCoords.y )
            GetCell(index.y - 1, index.x).SelectCell();
        else
            GetCell(index.y + 1, index.x).SelectCell();

        SelectRowController();
        basedTable.Refresh();
        UpdateClusterControlers();
        UpdateCollider();
        UpdateSelectedFrame( State );
    }

    /// <summary>
    /// Same as AddRowByIndex but per column: Columns++ appends, then each row moves its last cell
    /// and selection entry to index.x and the last width moves with them. Reselection follows the
    /// same rule along x.
    /// </summary>
    public void AddColumnByIndex(Vector2Int index)
    {
        Columns++;
        var lastIndex = basedTable.Columns - 1;

        for(var row = 0; row < Rows; row++)
        {
            var cell = basedTable.RowsData[row].list[lastIndex];
            cell.transform.SetSiblingIndex(index.x);
            basedTable.RowsData[row].list.RemoveAt(lastIndex);
            basedTable.RowsData[row].list.Insert(index.x, cell);

            var b = basedTable.selectionGrid.Values[row + 1].list[lastIndex];
            basedTable.selectionGrid.Values[row + 1].list.RemoveAt(lastIndex);
            basedTable.selectionGrid.Values[row + 1].list.Insert(index.x, b);
        }

        var width = basedTable.ColumnsWidth[lastIndex];
        basedTable.ColumnsWidth.RemoveAt(lastIndex);
        basedTable.ColumnsWidth.Insert(index.x, width);

        UpdateCellCoords();

        if (index.x > SelectedTableCell.CellCoords.x)
            GetCell(index.y, index.x - 1).SelectCell();
        else
            GetCell(index.y, index.x + 1).SelectCell();
        
        SelectColumnController();
        basedTable.Refresh();
        UpdateClusterControlers();
        UpdateCollider();
        UpdateSelectedFrame( State );
    }

    public RectTransform RectTransform { get { return _rectTransform; } set { _rectTransform = value; } }

    #region init

    private void Awake()
    {
        Init();
    }
    
    /// <summary>
    /// Called from Awake so basedTable, the collider and the canvas group are ready before other
    /// members use them; it also subscribes the frame redraw to state changes.
    /// </summary>
    private void Init()
    {
        basedTable = GetComponentInChildren<TableUI>();
        _collider = GetComponent<BoxCollider>();
        _canvasGroup = GetComponentInChildren<CanvasGroup>();

        TableStateChanged += UpdateSelectedFrame;
    }

    #endregion

    #region shifters
    
    /// <summary>
    /// Shifts use world axes: HorizontalShift moves along world X and VerticalShift along world Z
    /// (plan depth).
    /// </summary>
    void HorizontalShift( float offset )
    {
        transform.position += Vector3.right * offset;
    }

    void VerticalShift(float offset)
    {
        transform.position += Vector3.forward * offset;
    }

    /// <summary>
    /// Copies style cell by cell down the two columns; the Columns setter uses it to make a new
    /// last column match the one before it.
    /// </summary>
    void ColumnCloneStyle(int srcColumnIdx, int destColumnIdx)
    {
        var sourcecells = GetCellsInColumn(srcColumnIdx);
        var destcells = GetCellsInColumn(destColumnIdx);

        for (var i = 0; i < Rows; ++i)
            destcells[i].CloneStyleFromTableCell(sourcecells[i]);
    }
    /// <summary>
    /// Copies style cell by cell along the two rows; the Rows setter uses it for a newly appended
    /// row.
    /// </summary>
    void RowCloneStyle(int srcRowIdx, int destRowIdx)
    {
        var sourcecells = GetCellsInRow(srcRowIdx);
        var destcells = GetCellsInRow(destRowIdx);

        for (var i = 0; i < Columns; ++i)
            destcells[i].CloneStyleFromTableCell(sourcecells[i]);
    }
    #endregion

    /// <summary>
    /// Removes the handler that Init added.
    /// </summary>
    private void OnDestroy()
    {
        TableStateChanged -= UpdateSelectedFrame;
    }

    public void UpdateSelectedCells()
    {
    }

    /// <summary>
    /// Row level hides the builders; they are shown again only when the table returns to table
    /// level.
    /// </summary>
    public void SelectRowController()
    {
        State = TableState.RowSelected;
        HideBuilders();
        CallOnObjectChange();
    }

    public void SelectColumnController()
    {
        State = TableState.ColumnSelected;
        HideBuilders();
        CallOnObjectChange();
    }

    /// <summary>
    /// The bool argument only lets the margin refresh reuse DelegateForAllTableCells;
    /// CellMarginUpdate ignores it.
    /// </summary>
    public void UpdateAllCellsMargin()
    {
        DelegateForAllTableCells<bool>( CellMarginUpdate, true );
    }

    private void CellMarginUpdate( int rowIndex, int colIndex, bool dummy )
    {
        GetCell( rowIndex, colIndex ).UpdateMargin();
    }

    /// <summary>
    /// Negative or out-of-range indices return null rather than throwing. Example: GetCell(3, 0) on
    /// a 3-row table returns null.
    /// </summary>
    public TableCell GetCell( int rowIndex, int columnIndex )
    {
        if ( rowIndex < 0 || columnIndex < 0 )
        {
            return null;
        }
        if ( rowIndex >= basedTable.Rows || columnIndex >= basedTable.Columns )
        {
            return null;
        }

        return basedTable.GetCell(rowIndex, columnIndex).GetComponentInParent<TableCell>();
    }
    /// <summary>
    /// Fills the array in row-major order, so a 3×4 table places cell (r,c) at r*4 + c. The array
    /// is sized from RowsData and the first row's list count, so RowsData must hold at least one
    /// row.
    /// </summary>
    public TableCell[] GetAllCells()
    {
        TableCell[] result = new TableCell[ basedTable.RowsData.Count * basedTable.RowsData[0].list.Count ];
        int index = 0;

        for ( int i = 0; i < basedTable.Rows; i++ )
        {
            for ( int j = 0; j < basedTable.Columns; j++ )
            {
                TableCell currentCell = basedTable.RowsData[i].list[j].GetComponentInParent<TableCell>();
                result[index] = currentCell;
                index++;
            }
        }
        return result;
    }

    /// <summary>
    /// The array is sized from that row's list, and the loop fills entries up to Columns.
    /// </summary>
    public TableCell[] GetCellsInRow( int rowIndex )
    {
        var rowData = basedTable.RowsData[rowIndex];
        TableCell[] result =
            new TableCell[rowData.list.Count];

        for ( int i = 0; i < basedTable.Columns; i++ )
        {
            TableCell currentCell = basedTable.RowsData[rowIndex].list[i].GetComponentInParent<TableCell>();
            result[i] = currentCell;
        }

        return result;
    }

    /// <summary>
    /// The array is sized from the RowsData count, and the loop fills entries up to Rows.
    /// </summary>
    public TableCell[] GetCellsInColumn( int columnIndex )
    {
        TableCell[] result = new TableCell[basedTable.RowsData.Count];

        for ( int i = 0; i < basedTable.Rows; i++ )
        {
            TableCell currentCell = basedTable.RowsData[i].list[columnIndex].GetComponentInParent<TableCell>();
            result[i] = currentCell;
        }

        return result;
    }

    /// <summary>
    /// State is reset first, so any row, column or cell sub-selection ends before the base select.
    /// In view-only plans nothing beyond the base select happens. Builders and the table frame
    /// appear only when the multiselection holds just this table.
    /// </summary>
    public override void Select()
    {
        State = TableState.TableSelected;
        base.Select();

        if (myFloor.myFlat.ViewOnly) return;
        PlanObjectGUI.ShowSettingsFor( this );
        this._canvasGroup.blocksRaycasts = true;
        
        if (MultiselectManager.SelectedOnlyContains(this))
        {
            ShowBuilders();
            UGlobalParameters.handler.tableFrameDrawer.SetFigure(this);
        }
    }

    /// <summary>
    /// Unselecting is allowed only at table level; each check also logs a warning.
    /// </summary>
    public override bool CanUnselectNow
    { get {var r = State != TableState.TableSelected ? false : true;
            Debug.LogWarning("CanUnselect : "+r);
            return r;} }

    public void AllowUnselect()
    {
        State = TableState.TableSelected;
    }

    /// <summary>
    /// While a cell, row or column is selected, the first Unselect only backs out to table level
    /// and the table stays selected; a second call fully unselects it. State is set before
    /// SelectedTableCell is cleared, so the property setter skips its own ShowBuilders in both
    /// branches.
    /// </summary>
    public override void Unselect()
    {
        if ( !CanUnselectNow )
        {
            ShowBuilders();
            State = TableState.TableSelected;
            SelectedTableCell = null;
            CallOnObjectChange();
            return;
        }
        
        {
            State = TableState.TableSelected;
            base.Unselect();
            this._canvasGroup.blocksRaycasts = false;
            SelectedTableCell = null;
            UGlobalParameters.handler.tableFrameDrawer.HideFrame(this);
            HideBuilders();
            HideControllers();
        }
    }

    /// <summary>
    /// State is reset even when the early returns fire. In multi-selection the table's own frame,
    /// builders and controllers are hidden before the base multi-select runs.
    /// </summary>
    public override void SelectMS()
    {
        State = TableState.TableSelected;
        if(MouseModeManager.currentMode != MouseMode.SelectAndMove)
            return;

        if(myFloor.myFlat.ViewOnly) return;
        UGlobalParameters.handler.tableFrameDrawer.HideFrame(this);
        HideBuilders();
        HideControllers();
        base.SelectMS();
    }

    public override void UnselectMS()
    {
        State = TableState.TableSelected;
        base.UnselectMS();
        HideControllers();
        HideBuilders();
    }

    /// <summary>
    /// Copies only x and z from pos and keeps the current height; the rotation arguments do not
    /// change the transform. The containing group is resized afterwards.
    /// </summary>
    public override void RotateByPlan( Vector3 pos, Vector3 eul, Vector3 direction, float an )
    {
        transform.localPosition = new Vector3( pos.x, transform.localPosition.y, pos.z );

        if ( inGroup && myGroup != null )
            myGroup.UpdateSize( true );
    }
    
    public void UpdateParams()
    {
        HideControllers();
        UpdateCollider();
    }

    /// <summary>
    /// The collider matches the TableUI sizeDelta scaled by _scaler, and its z size is kept.
    /// Example: sizeDelta (200,100) at scaler 0.01 gives (2,1,z). Every call also refreshes all
    /// cell margins.
    /// </summary>
    public void UpdateCollider()
    {
        _collider.size = new Vector3( (basedTable.transform as RectTransform).sizeDelta.x * _scaler.localScale.x,
                                       (basedTable.transform as RectTransform).sizeDelta.y * _scaler.localScale.y,
                                       _collider.size.z );

        UpdateAllCellsMargin();
    }

    public void HideControllers()
    {
        RowsController.Hide();
        ColumnsController.Hide();
    }

    public void HideBuilders()
    {
        RowBuilder.Hide();
        ColumnBuilder.Hide();
    }

    /// <summary>
    /// Each builder receives this table and its pivot.
    /// </summary>
    public void ShowBuilders()
    {
        RowBuilder.Show(this, this.rowBuilderPivot);
        ColumnBuilder.Show(this, this.colBuilderPivot);
    }

    /// <summary>
    /// Controllers are visible only while a cell is selected; the Unity bool test also treats a
    /// destroyed cell as none.
    /// </summary>
    public void UpdateClusterControlers()
    {
        if ( SelectedTableCell )
        {
            RowsController.Show( this );
            ColumnsController.Show( this );
        }
        else
        {
            RowsController.Hide();
            ColumnsController.Hide();
        }
    }

    /// <summary>
    /// The row controller sits at the x of the row's first-cell left edge and at that cell's centre
    /// y and z. Without a selected cell it uses row 0.
    /// </summary>
    public Vector3 rowControllerPos
    {
        get
        {
            int i = SelectedTableCell == null ? 0 : SelectedTableCell.CellCoords.y;
            var captCell = basedTable.GetCell(i, 0).GetComponentInParent<TableCell>();
            Vector3 lup = captCell.LeftUpCorner;
            Vector3 p = captCell.transform.position;
            //3d coords
            return new Vector3(lup.x, p.y, p.z);
        }
    }

    /// <summary>
    /// The column controller sits at the column's first-cell centre x and y, and at the z of that
    /// cell's top edge. Without a selected cell it uses column 0.
    /// </summary>
    public Vector3 columnControllerPos
    {
        get
        {
            int j = SelectedTableCell == null ? 0 : SelectedTableCell.CellCoords.x;
            var captCell = basedTable.GetCell(0, j).GetComponentInParent<TableCell>();
            Vector3 lup = captCell.LeftUpCorner;
            Vector3 p = captCell.transform.position;

            return new Vector3(p.x, p.y, lup.z);
        }
    }

    /// <summary>
    /// Stores each cell's column in x and its row in y. Every structural edit has to call this
    /// before any code that looks cells up by CellCoords.
    /// </summary>
    private void UpdateCellCoords()
    {
        for ( int i = 0; i < basedTable.Rows; i++ )
        {
            for ( int j = 0; j < basedTable.Columns; j++ )
            {
                basedTable.RowsData[i].list[j].GetComponentInParent<TableCell>().CellCoords =
                    new Vector2Int( j, i ); // не i, j, а j, i!
            }
        }
    }

    /// <summary>
    /// Passes both lists to the TableUI, then redraws the frame and resizes the collider because
    /// the overall size changed.
    /// </summary>
    public void UpdateColumnsWidthAndRowsHeght( List<float> widthValues, List<float> heightValues )
    {
        basedTable.UpdateColumnsWidthAndRowsHeght( widthValues, heightValues );
        UpdateSelectedFrame( State );
        UpdateCollider();
    }

	/// <summary>
	/// Every row gets the same height, then the frame is redrawn.
	/// </summary>
	public void UpdateAllRowsHeight( float height )
    {
        for ( int i = 0; i < basedTable.Rows; i++ )
        {
            basedTable.UpdateRowHeight( height, i );
        }

        UpdateSelectedFrame( State );
    }

    public void UpdateAllColumnsWidth( float width )
    {
        for ( int i = 0; i < basedTable.Columns; i++ )
        {
            basedTable.UpdateColumnWidth( width, i );
        }

        UpdateSelectedFrame( State );
    }

    public void UpdateRowHeight(float value, int row)
    {
        basedTable.UpdateRowHeight(value, row);
        UpdateSelectedFrame( State );
    }

    /// <summary>
    /// Writes the colour directly on each cell of the given row.
    /// </summary>
    public void UpdateRowColor(Color _color, int row)
    {
        for (int i = 0; i < basedTable.Columns; i++)
            GetCell(row, i).CellColor = _color;
    }

    /// <summary>
    /// The second argument goes to the TableUI as the column index.
    /// </summary>
    public void UpdateColumnWidth(float value, int row)
    {
        basedTable.UpdateColumnWidth(value, row);
        UpdateSelectedFrame( State );
    }

    /// <summary>
    /// UpdateFromFS calls this before SetRowColumnsCount to build the grid.
    /// </summary>
    public void InitFirstCell()
    {
        basedTable.InitFirstCell();
    }

    /// <summary>
    /// Copies only the border colour, the visibility, and the colour of cell (0,0), which is
    /// applied to every cell; a null source is ignored.
    /// </summary>
    public void CopyFrom(DrawedTable _t)
    {
        if(_t == null) return;
        
        this.BorderColor = _t.BorderColor;
        this.Visible = _t.Visible;
        this.SetTableColor(_t.GetTableColor());
    }

    private void CloneThisMan()
    {
        CloneThisManWShift(Vector3.zero);
    }
    private void CloneThisManWShift(Vector3 _shift)
    {
        StartCoroutine(CloneThis(_shift));
    }

    IEnumerator CloneThis(Vector3 _shift)
    {        
        var newTable = myFloor.myFlat.currentFloor.AddDrawedTable(0, 3, 4);
        if (newTable != null)
        {
            FSDrawedTable data = SerializeToFS();
            data.id = 0;
            newTable.UpdateFromFS(data, null);

            yield return null;

            yield return newTable.DragIE(Vector3.zero, false);
        }
    }

    /// <summary>
    /// Creates a new table on the current floor and loads this table's serialized state into it.
    /// The id is zeroed so UpdateFromFS allocates a fresh one, and the copy is placed at pos. The
    /// callback and the undo action both receive the clone.
    /// </summary>
    public override IEnumerator OnlyCloneThis(Vector3 pos, Vector3 eul, System.Action<POPObject> callback, System.Action<List<ICommand>> urAction = null)
    {
        DrawedTable clon = myFloor.myFlat.currentFloor.AddDrawedTable(0, 3, 4);
        if (clon != null)
        {
            bool end = false;
            FSDrawedTable data = SerializeToFS();
            data.id = 0;
            data.pos = pos;
            clon.UpdateFromFS(data, () => { end = true; });
            while (!end) yield return null;
        }

        callback?.Invoke(clon);
        urAction?.Invoke(new List<ICommand> {new URAddPOPObj(clon, true)});
    }

    public bool Dragged { get { return dragged; } set { dragged = value; } }

    public bool Resizing { get; set; }

    bool dragged = false;

    /// <summary>
    /// When this table is one of several selected objects, cell selection is refused and the
    /// multiselection is updated through CheckAddSelect instead.
    /// </summary>
    public bool CanSelectCell()
    {
        if (MultiselectManager.IsSelected(this) && MultiselectManager.CountSelected > 1)
        {
            MultiselectManager.CheckAddSelect(this, true, true);
            return false;
        }
        return true;
    }

    /// <summary>
    /// With several objects selected, the whole group is dragged. Otherwise Dragged blocks a second
    /// single drag until DragIE clears the flag.
    /// </summary>
    public void BeginDrag()
    {
        if (MultiselectManager.IsSelected(this) && MultiselectManager.CountSelected > 1)
        {
            CommonHelper.RunCoroutine(DragManager.StartSimpleDragObjects((MultiselectManager.GetSelected)));
            return;
        }
        if (!Dragged)
        {
            Dragged = true;
            StartDrag();
        }
    }

    /// <summary>
    /// The offset is flattened to the plan so the table keeps its grab point under the mouse while
    /// moving.
    /// </summary>
    public override void StartDrag()
    {
        Vector3 d = this.transform.position - FUtilities.MouseRayToPlanePos;
        d.y = 0;
        StartCoroutine(DragIEMan(d));
    }

    /// <summary>
    /// Records the selection change and the drag in one undo list; InitURState runs before any
    /// movement.
    /// </summary>
    IEnumerator DragIEMan(Vector3 d)
    {
        URList urs = new URList();
        InitURState();
        URList urselect = new URList(MultiselectManager.CheckAddSelect(this, true, true));
        urs.Add(urselect);
        yield return DragIE(d, false, urs);

        CheckAddUR(urs);
    }

    /// <summary>
    /// Each frame reads the mouse, constrains it to a screen axis while Shift is held, and converts
    /// it to a plan position plus the grab offset. Holding Alt clones once at the start position,
    /// when the tariff allows tables, so a copy stays behind. Mouse-up ends the loop, and positions
    /// that SpaceLimiter rejects are skipped. Example: an Alt-drag from (0,0,0) to (3,0,1) leaves a
    /// clone at the origin and puts (3,0,1) on the clipboard.
    /// </summary>
    public IEnumerator DragIE(Vector3 _d, bool checkSelected, URList urs = null)
    {
        if(UGlobalParameters.DisableDragAndDrop) yield break;

        if ( ( checkSelected && !isSelected && !msSelected ) || Resizing )
            yield break;

        dragged = true;
        bool cloned = false;
        
        var savePosC = transform.localPosition;
        var saveEuler = eulerOf3DObject;

        Vector3 bMP = MouseOrbit.FramedScreenMousePosition;
        while (true)
        {
            yield return null;
            var sMP = MouseOrbit.FramedScreenMousePosition;
            if (HotKeysManager.ShiftDown)
            {
                sMP = DragHelper.ProjectByScreenAxis(bMP, sMP, transform.position);
            }
            
            var pos = FUtilities.ScreenPointToPlanePos(sMP) + _d;
            
            // Unity's overloaded equality makes this true once the object has been destroyed
            // mid-drag.
            if (this == null || Resizing)
            {
                dragged = false;
                yield break;
            }

            if (HotKeysManager.AltDown && !cloned && StoreManager.Tariff.AllowAddTables)
            {
                yield return OnlyCloneThis(savePosC, saveEuler, (POPObject clon) =>
                {
                    if (urs != null)
                    {
                        urs.Add(new URAddPOPObj(clon, true));
                    }
                    else UndoRedo.InsertIntoUndoRedo(new URAddPOPObj(clon, true));
                });
                cloned = true;
            }

            if (InputVCR.handler.GetMouseButtonUp(0) && GLobalUI.enableGlobalUI)
            {
                if (IsOutOfLimit) DestroyThis();
                break;
            }

            if (!SpaceLimiter.OutOfLimit(pos)) SimpleDrag(pos);
        }

        // A table released outside the allowed space is destroyed instead of being placed.
        if (IsOutOfLimit)
        {
            DestroyThis();
        }
        else if (cloned) ClipboardManager.AddToClipBoard(transform.localPosition - savePosC);
        
        dragged = false;
    }
    /// <summary>
    /// The height is taken from the floor's base height rather than from the mouse position.
    /// </summary>
    public override void SimpleDrag(Vector3 pos)
    {
        pos.y = 0; base.SimpleDrag(DrawingManager.BaseHeight(myFloor) + pos);
    }
    void Drag(Vector3 _d)
    {
        transform.localPosition = DrawingManager.BaseHeight(myFloor) +  _d;
    }

    /// <summary>
    /// Moves the collider centre by the sort index so that overlapping drawings are hit in drawing
    /// order.
    /// </summary>
    public void UpdateColliderPosBySorting()
    {
        _collider.center = DrawingObject.GetSortedPosStatic(_collider.center, sortIndex,
            DrawingObject.GetRootDrawingObject(gameObject, myFloor), myFloor, _collider.transform);
    }

    #region Save/Load

    public override string Serialize()
    {
        return JSON.JsonEncodeH(SerializeToFS().CreateHDrawedTable());
    }

    /// <summary>
    /// Produces one record per cell, carrying its row and column, plus the grid size, sizes,
    /// border, transform and the selected cell's coordinates (zero when none). Null cells are
    /// logged and skipped, and cell text is stripped of invalid XML characters.
    /// </summary>
    public FSDrawedTable SerializeToFS()
    {
        TableCell[] allCells = GetAllCells();
        var childs = new List<FSDrawedTableCell>();

        for ( int i = 0; i < allCells.Length; i++ )
        {
            if ( allCells[i] == null )
            {
                Debug.Log( string.Format("cell[{0}] is null!", i) );
                continue;
            }

            childs.Add( new FSDrawedTableCell
                {
                    visible = allCells[i].Visible,
                    bgColor = allCells[i].CellColor,
                    row = allCells[i].CellCoords.y,
                    column = allCells[i].CellCoords.x,
                    fontColor = allCells[i].TextInputField.textComponent.color,
                    fontSize = (int)(allCells[i].TextComponent.fontSize),
                    margin = allCells[i].Margin,
                    contentType = allCells[i].contentType,
                    contentLotId = allCells[i].ContentLotId,
                    contentAlign = allCells[i].TextInputField.textComponent.alignment,
					contentText = XmlParser.CleanInvalidXmlChars(allCells[i].TextInputField.text),
                    contentLot3dView = allCells[i].contentLot3dView,
                } );
        }

        var selectedCoords = Vector2.zero;
        if ( SelectedTableCell != null )
        {
            selectedCoords = SelectedTableCell.CellCoords;
        }

        var t = new FSDrawedTable();
        
        t.borderColor = basedTable.BorderColor;
        t.borderThickness = basedTable.BorderThickness;
        t.id = id;
        t.sortIndex = this.sortIndex;
        t.options = GetOptions();
        t.rowCount = Rows;
		t.columnCount = Columns;
        t.visible = Visible;
        t.pos = transform.localPosition;
        t.rot = transform.localEulerAngles;
        t.size = basedTable.transform.localScale;
        t.cells = childs;
        t.columnsWidths = FUtilities.Duplicate(basedTable.ColumnsWidth);
        t.rowsHeights = FUtilities.Duplicate(basedTable.RowsHeight);
        t.selectedCellCoords = selectedCoords;
        return t;
    }

    /// <summary>
    /// The ids list is passed by ref into the FSDrawedTable constructor, so a list is created when
    /// none is given.
    /// </summary>
    public override void Deserialize(string data, System.Action OnDone, List<string> ids = null)
    {
        if ( ids == null )
        {
            ids = new List<string>();
        }
        UpdateFromFS(new FSDrawedTable(JSON.JsonDecodeH(data), ref ids), OnDone);
    }

    /// <summary>
    /// The order matters: the grid is built before sizes are applied, and sizes before cells are
    /// styled. A zero id allocates a new one. Cell records whose coordinates fall outside the grid
    /// return null from GetCell and are skipped. Collider size, collider sort offset and floor-wide
    /// sorting follow the options. _onDone runs before the object-change notification.
    /// </summary>
    public void UpdateFromFS(FSDrawedTable _d, System.Action _onDone = null)
    {
        id = _d.id != 0 ? _d.id : POPObject.AllocateId;

        basedTable.BorderColor = _d.borderColor;
        sortIndex = _d.sortIndex;
        Visible = _d.visible;

        InitFirstCell();
        SetRowColumnsCount(_d.rowCount, _d.columnCount);
        basedTable.UpdateColumnsWidthAndRowsHeght(FUtilities.Duplicate(_d.columnsWidths), FUtilities.Duplicate(_d.rowsHeights));
        transform.localPosition = _d.pos;
        transform.localEulerAngles = _d.rot;
        basedTable.transform.localScale = _d.size;
        if ( _d.cells != null )
        {
            for ( int i = 0; i < _d.cells.Count; i++ )
            {
                TableCell currentCell = GetCell( _d.cells[i].row, _d.cells[i].column );

                if ( currentCell == null )
                {
                    continue;
                }

                currentCell.CellColor = _d.cells[i].bgColor;
                currentCell.Visible = _d.cells[i].visible;
                currentCell.TextInputField.text = _d.cells[i].contentText;
                currentCell.TextComponent.fontSize = _d.cells[i].fontSize;
                currentCell.TextInputField.textComponent.color = _d.cells[i].fontColor;
                currentCell.Margin = _d.cells[i].margin;
                currentCell.contentLot3dView = _d.cells[i].contentLot3dView;
                currentCell.TextInputField.textComponent.alignment = _d.cells[i].contentAlign;
                currentCell.ContentLotId = _d.cells[i].contentLotId;
                currentCell.contentType = _d.cells[i].contentType;
            }
        }

        SetupOptions( _d.options );
        UpdateCollider();
        UpdateColliderPosBySorting();
        myFloor.ApplyDrawingObjectsSortingIndex();
        // The selection level is not stored in the data, so the saved coordinates are reselected
        // only when the live table is already in row or column state.
        if ( State == TableState.RowSelected )
        {
            GetCell( (int)_d.selectedCellCoords.y, (int)_d.selectedCellCoords.x ).SelectCell();
            SelectRowController();
        }
        else if ( State == TableState.ColumnSelected )
        {
            GetCell( (int)_d.selectedCellCoords.y, (int)_d.selectedCellCoords.x ).SelectCell();
            SelectColumnController();
        }
        UpdateSelectedFrame( State );
        if ( _onDone != null )
            _onDone();
        CallOnObjectChange(); 
    }

    #endregion

    /// <summary>
    /// Ignored for objects that are not transformable or that belong to a group.
    /// </summary>
    public void DestroyThisMan()
    {
        if(!isTransformable) return;
        if(inGroup)
            return;

        DestroyImmidliate();
    }

    /// <summary>
    /// Below table level this only resets a selected cell, and does nothing for a row or column. At
    /// table level it records an unselect (when this is the single selection) and the removal for
    /// undo, then destroys the table.
    /// </summary>
    public void DestroyImmidliate()
    {
        if ( State != TableState.TableSelected )
        {
            if ( State == TableState.CellSelected )
            {
                ResetToDefaultSelectedElement();
            }

            return;
        }

        {
            if ( MultiselectManager.Selected == this )
            {
                UndoRedo.InsertIntoUndoRedo( new URUnSelectObject( this ) );
            }

            UndoRedo.InsertIntoUndoRedo( new URRemovePOPObj( this ) );
            DestroyThis();
        }
    }

        /// <summary>
        /// In row or column state this deletes that row or column instead of the table, and in cell
        /// state it resets the cell. Only at table level does it run the base destroy, clear the
        /// global selection, remove the table from its floor and hide the controllers and builders.
        /// </summary>
        public override void DestroyThis()
    {
        if ( State != TableState.TableSelected )
        {
            if ( State == TableState.CellSelected )
            {
                ResetToDefaultSelectedElement();
            }
            else if ( State == TableState.RowSelected )
            {
                DeleteSelectedRow();
            }
            else if ( State == TableState.ColumnSelected )
            {
                DeleteSelectedColumn();
            }

            return;
        }

        if(Destroyed) return;
        base.DestroyThis();
        if ( MultiselectManager.Selected == this )
            MultiselectManager.Unselect();
        myFloor.RemoveDrawedTable(this);
        HideControllers();
        HideBuilders();
    }

    /// <summary>
    /// Resets the selected element according to State instead of the transform, so in row or column
    /// state this deletes that row or column.
    /// </summary>
    protected override async Task ResetTransformationToDefault()
    {
        ResetToDefaultSelectedElement();
    }
}
