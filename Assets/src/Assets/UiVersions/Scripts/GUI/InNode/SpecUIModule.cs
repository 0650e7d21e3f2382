/*
 * Builds specification tables that list either the objects or the materials of a room or of the
 * current selection, with their quantities. SetObject decides whether the panel is shown, and
 * OnShowExportMenu leads to OnChooseExportType. That method refreshes myObjects, aggregates lots
 * and colours into a Cells collection, and writes the rows into one or more DrawedTable instances.
 * The tables are then lined up to the right of the floor and registered as a single undo step. The
 * tables and currentTable fields carry state across CreateTable and CreateTableContent within one
 * export, and they are reset afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpecUIModule : ObjUIModule
{
    public GameObject exportDialog;

    List<POPObject> myObjects = null;
    public Color greyColor;

    /// <summary>
    /// The panel is hidden in 3D and for inputs that CheckSpecificable rejects. Otherwise, the list
    /// and the current table are reset before the base class shows the object.
    /// </summary>
    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        if (URGui.in3D)
        {
            CloseModule();
            return;
        }
        if (!CheckSpecificable(_pobj))
        {
            CloseModule();
            return;
        }
        currentTable = null;
        myObjects = new List<POPObject>();
        base.SetObject(_pobj, _myParent, enable);

    }

    /// <summary>
    /// Accepts a Room at once. Otherwise it looks at the multiselection: a single selected object
    /// that is not a group is rejected, and an empty selection falls through the loop to false.
    /// </summary>
    bool CheckSpecificable(POPObject _pobj)
    {
        if (_pobj is Room)
            return true;

        // If objects are selected
        var l = MultiselectManager.GetSelectedPOPobjects();
        if (l.Count == 1 && !(l[0] is GroupControl))
            return false;

        for (int i = 0; i < l.Count; i++)
        {
            if (l[i].isSpecificable)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Replaces myObjects with the items to list. For a Room these are its specificable objects,
    /// and a grouped object is replaced by its group, added only once. Otherwise they are the
    /// specificable members of the selection. Contours that cannot be listed only raise a warning
    /// and do not stop the export.
    /// </summary>
    void UpdateMyObjects()
    {
        bool containsFreeFormAndAdvContours = false;
        var specificableObjs = new List<POPObject>();
        if (pobj is Room)
        {
            var objs = (pobj as Room).GetPOPObjects();
            for (int i = 0; i < objs.Count; i++)
            {
                if (!objs[i].isSpecificable)
                {
                    if (objs[i] is AdvContour || objs[i] is ContourControl)
                        containsFreeFormAndAdvContours = true;
                    continue;
                }
                // AddIfNotContains keeps a group from appearing once per member, so a group with
                // three specificable members adds one entry.
                if (objs[i].inGroup)
                    specificableObjs.AddIfNotContains(objs[i].myGroup);
                else
                    specificableObjs.Add(objs[i]);
            }
        }
        else
        {
            myObjects = new List<POPObject>(MultiselectManager.GetSelectedPOPobjects());
            for (int i = 0; i < myObjects.Count; i++)
            {
                if (myObjects[i].isSpecificable)
                    specificableObjs.Add(myObjects[i]);
                else if (myObjects[i] is AdvContour || myObjects[i] is ContourControl)
                    containsFreeFormAndAdvContours = true;
            }
        }
        // With nothing to list, the method returns before the filtered list is stored in
        // myObjects.
        if (specificableObjs.Count == 0)
        {
            UITHintManager.ShowHintFromTranslation("no specificable objects");
            return;
        }
        if (containsFreeFormAndAdvContours)
        {
            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "adv contour and free form exception", "Ok", "", null, null, true);
        }
        myObjects = specificableObjs;
    }

    #region UI_METHODS
    /// <summary>
    /// A Room gets the type dialog, placed 25 scaled units below this panel. Any other object goes
    /// straight to type 1, which lists objects only, because CollectMats needs pobj to be a Room.
    /// </summary>
    public void OnShowExportMenu()
    {

        if (pobj is Room)
        {
            exportDialog.SetActive(true);
            exportDialog.transform.position = transform.position - Vector3.up * 25 * GLobalUI.GlobalUIScale;
        }
        else
            OnChooseExportType(1);
    }
    /// <summary>
    /// Type 1 lists objects, type 2 lists materials, and anything else lists both. In the last case
    /// both calls share currentTable, so the material rows continue in the same table after the
    /// object rows.
    /// </summary>
    public void OnChooseExportType(int _type)
    {
        UpdateMyObjects();

        tables = new List<DrawedTable>();
        switch (_type)
        {
            case 1:
                AnalitycsSender.AddAction("uicatalog.showsortmenu", LanguageManager.GetTranslateWord("analytic.createspecification.materials"), true);
                CreateTableContent(CollectObjects());
                break;
            case 2:
                AnalitycsSender.AddAction("uicatalog.showsortmenu", LanguageManager.GetTranslateWord("analytic.createspecification.objectsmaterials"), true);
                CreateTableContent(CollectMats());
                break;
            case 0:
            default:
                AnalitycsSender.AddAction("uicatalog.showsortmenu", LanguageManager.GetTranslateWord("analytic.createspecification.objects"), true);
                CreateTableContent(CollectObjects());
                CreateTableContent(CollectMats());
                break;
        }

        if (tables.Count == 0)
            return;

        // Centres the first table to the right of the floor bounds and keeps its own height.
        // Assuming the table's position is its centre, with a floor 10 wide and a table 4 wide the
        // offset is (10 + 4 + 1.2) * 0.5 = 7.6, which leaves a 0.6 gap past the floor edge.
        var floorBounds = CameraControl.GetBoundsOfCurrentFloor(true, true);
        tables[0].transform.position = floorBounds.center + (floorBounds.size.x + tables[0].WorldSpaceSize.x + 1.2f) * 0.5f * Vector3.right + (tables[0].transform.position.y * Vector3.up);
        if (tables.Count > 1)
        {
            for (int i = 1; i < tables.Count; i++)
            {
                // Each further table starts 0.6 units right of the previous one. This overrides
                // the placement made when the table was split off in CreateTableContent.
                tables[i].TopPosition = tables[i - 1].TopPosition + Vector3.right * (tables[i - 1].WorldSpaceSize.x + 0.6f);
            }
        }
        // Wrapping every table in one URList lets a single undo remove the whole export.
        var list = new List<ICommand>();
        for (int i = 0; i < tables.Count; i++)
        {
            list.Add(new URAddPOPObj(tables[i]));
        }
        UndoRedo.InsertIntoUndoRedo(new URList(list, false));
        currentTable = null;
    }
    #endregion

    List<DrawedTable> tables = new List<DrawedTable>();
    DrawedTable currentTable = null;

    /// <summary>
    /// Creates a table with a header row and five columns: an unlabelled preview column, then name,
    /// quantity, price and comment. The table is added to tables so that OnChooseExportType can
    /// position it and register it for undo.
    /// </summary>
    DrawedTable CreateTable()
    {
        var createdTable = pobj.myFloor.AddDrawedTable(0, 3, 4);
        createdTable.TopPosition = DrawingManager.BaseHeight(pobj.myFloor) + FUtilities.CameraRayToPlanePos;
        createdTable.UpdateColliderPosBySorting();

        createdTable.SetRowColumnsCount(1, 5);
        PrepareCell(createdTable.GetCell(0, 1), LanguageManager.GetTranslateWord("54_name"));
        PrepareCell(createdTable.GetCell(0, 2), LanguageManager.GetTranslateWord("quantity"));
        PrepareCell(createdTable.GetCell(0, 3), LanguageManager.GetTranslateWord("price"));
        PrepareCell(createdTable.GetCell(0, 4), LanguageManager.GetTranslateWord("comment"));

        createdTable.UpdateRowHeight(32, 0);
        createdTable.UpdateColumnWidth(60, 0);
        createdTable.UpdateColumnWidth(200, 1);
        createdTable.UpdateColumnWidth(70, 2);
        createdTable.UpdateColumnWidth(80, 3);
        createdTable.UpdateColumnWidth(280, 4);
        createdTable.HeightForSelectedElement = 40;

        tables.Add(createdTable);
        return createdTable;
    }

    /// <summary>
    /// Formats a header cell: left-aligned text, margin 10 and font size 10.
    /// </summary>
    void PrepareCell(TableCell cell, string text)
    {
        cell.TextInputField.SetText(text);
        cell.TextInputField.textComponent.horizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
        cell.Margin = 10;
        cell.TextComponent.fontSize = 10;
    }

    /// <summary>
    /// Counts one piece per lot. A group whose b_splitInSpec option is on (the default is true), or
    /// that has no lot of its own, is expanded into its furniture lots. Otherwise the group counts
    /// as one item through its own lot. Items without a lot are skipped.
    /// </summary>
    Cells CollectObjects()
    {
        Cells cells = new Cells();
        for (int i = 0; i < myObjects.Count; i++)
        {
            if (myObjects[i] is GroupControl)
            {
                var tmpGC = myObjects[i] as GroupControl;
                if (tmpGC.GetOption("b_splitInSpec", true) || tmpGC.lot == null)
                {
                    foreach (var tmp in tmpGC.Furnitures)
                        if (tmp.lot != null)
                            cells.AddObj(tmp.lot);
                    continue;
                }
            }
            if (myObjects[i].lot != null)
                cells.AddObj(myObjects[i].lot);
        }
        return cells;
    }

    Cells CollectMats()
    {
        Cells cells = new Cells();
        Room r = pobj as Room;
        // Keys containing "plinth" are skipped here because plinths are added below as lengths in
        // meters, not as areas.
        foreach (string s in r._matsOfFurniture.Keys)
        {
            if (s.Contains("plinth"))
                continue;
            cells.AddMat(r._matsOfFurniture[s]);
        }

        if (r.plinthLot != null)
            cells.AddPlinth(r.plinthLot, r, false);
        if (r.plinthCeilLot != null)
            cells.AddPlinth(r.plinthCeilLot, r, true);
        for (int i = 0; i < r.walls.Count; i++)
        {
            UFWallsPlan wall = r.walls[i];

            // A wall can border two rooms. Its material keys for this room's side carry "p1" when
            // this room is roomForPart1, and "p2" otherwise.
            string pos = "";
            if (wall.roomForPart1 == r)
            {
                pos = "p1";
            }
            else
            {
                pos = "p2";
            }
            foreach (string s in wall._matsOfFurniture.Keys)
            {
                if (s.Contains(pos))
                {
                    cells.AddMat(wall._matsOfFurniture[s]);

                    // A patterned side also adds the tiles of its pattern, taken from the
                    // s_Pattern_ option for that key.
                    if (wall.HasOption("s_Pattern_" + s))
                    {
                        cells.AddSurfaceMats(wall.GetOptionH("s_Pattern_" + s));
                    }
                }
            }
        }

        return cells;
    }

    /// <summary>
    /// Collects the rows to print. Each Cell sums amounts for one lot, or for one colour when there
    /// is no usable lot. Each entry point merges into an existing cell, or creates a new one with a
    /// unit name of square meters, pieces or meters.
    /// </summary>
    class Cells
    {
        public List<Cell> cells = new List<Cell>();
        public void AddMat(MatModContainer _mmc)
        {
            GetCell(_mmc).amount += _mmc.area;
        }

        /// <summary>
        /// Expects a "materials" array and a "tilesArea" table keyed by material id; a missing area
        /// counts as 0. A tile merges into any existing cell with the same lot id, but a tile
        /// without a lot id always gets its own new cell.
        /// </summary>
        public void AddSurfaceMats(Hashtable _ht)
        {
            if (_ht == null)
                return;
            var matArray = CUtility.TryGetArray(_ht, "materials");
            if (matArray != null)
            {
                var tilesAreas = CUtility.TryGetHash(_ht, "tilesArea");
                if (tilesAreas == null)
                    return;

                foreach (Hashtable mat in matArray)
                {
                    FSMaterial fsm = new FSMaterial(mat);
                    float amount = CUtility.TryGetFloat(tilesAreas, fsm.matId, 0);
                    bool added = false;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(fsm.lotId) && cells[i].lot != null && cells[i].lot.id.Equals(fsm.lotId))
                        {
                            cells[i].amount += amount;
                            added = true;
                            break;
                        }
                    }

                    if (!added)
                    {
                        Cell cl = new Cell();
                        cl.amount = amount;
                        cl.color = fsm.color;
                        cl.itemName = "m²";
                        cl.lot = CatalogObjectStatic.GetLotById(fsm.lotId);
                        cells.Add(cl);
                    }
                }
            }
        }

        public void AddObj(Lot _l)
        {
            GetCell(_l).amount++;
        }

        /// <summary>
        /// Sets a plinth length in meters. When the room has no stored length option, the length is
        /// recomputed in 2D and the row is marked as inaccurate. In both cases the amount written
        /// last is the room's plinthCeilLength or plinthLength field.
        /// </summary>
        public void AddPlinth(Lot l, Room _r, bool _isCeil)
        {
            if (l == null)
                return;
            var cell = GetCell(l);
            cell.itemName = LanguageManager.GetTranslateWord("64_meters");
            bool addComment = true;
            if (_isCeil)
            {
                if (_r.HasOption("f_plinthCeilLength"))
                {
                    cell.amount = _r.GetOption("f_plinthCeilLength", 0);
                    addComment = false;
                }
            }
            else
            {
                if (_r.HasOption("f_plinthLength"))
                {
                    cell.amount = _r.GetOption("f_plinthLength", 0);
                    addComment = false;
                }
            }

            if (addComment)
            {
                _r.CountPlinthLength2D();
                cell.comment = LanguageManager.GetTranslateWord("plinth length is inaccurate");
            }

            if (_isCeil)
                cell.amount = _r.plinthCeilLength;
            else
                cell.amount = _r.plinthLength;
        }

        /// <summary>
        /// Lot ids containing "default" or "null" are treated as having no lot, so those areas are
        /// grouped by the modifier colour among cells that have no lot. If there is neither a lot
        /// nor a modifier, no existing cell matches and a new cell is created every time.
        /// </summary>
        Cell GetCell(MatModContainer _mmc)
        {
            Lot l = null;
            if (_mmc.lot != null && !_mmc.lot.id.Contains("default") && !_mmc.lot.id.Contains("null"))
            {
                l = _mmc.lot;
            }
            for (int i = 0; i < cells.Count; i++)
            {
                if (l != null)
                {
                    if (cells[i].lot != null && cells[i].lot.id.Equals(l.id))
                        return cells[i];
                }
                else
                {
                    if (_mmc.mod != null && cells[i].color.Equals(_mmc.mod.color) && cells[i].lot == null)
                        return cells[i];
                }
            }
            Cell c = new Cell();
            c.itemName = "m²";
            c.lot = l;
            if (_mmc.mod != null)
                c.color = _mmc.mod.color;
            cells.Add(c);
            return c;
        }

        /// <summary>
        /// Matches by lot id across all cells, including cells created for materials. A new cell is
        /// counted in pieces.
        /// </summary>
        Cell GetCell(Lot _l)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].lot != null && !string.IsNullOrEmpty(cells[i].lot.id) && cells[i].lot.id.Equals(_l.id))
                    return cells[i];
            }

            var cell = new Cell();
            cell.itemName = LanguageManager.GetTranslateWord("pieces");
            cell.lot = _l;
            cells.Add(cell);
            return cell;
        }
    }

    /// <summary>
    /// Appends one row per non-zero cell; amounts within 0.01 of zero are skipped. A table is
    /// closed at 15 rows (the header plus 14 items), and a new one is started to the right of it.
    /// Even row counts are tinted with greyColor, so the first item row is grey. Column 0 shows
    /// either a lot preview or a colour swatch. The quantity uses "#0.##", so 3.456 becomes "3.46"
    /// and 2 becomes "2". The price column is left empty.
    /// </summary>
    void CreateTableContent(Cells objs)
    {
        if (objs.cells.Count == 0)
            return;

        if (currentTable == null)
            currentTable = CreateTable();

        int tableRow = currentTable.Rows;

        foreach (Cell cell in objs.cells)
        {
            if (cell == null || cell.amount.Approximately(0, 0.01f))
                continue;

            if (currentTable.Rows == 15)
            {
                var lastTopPos = currentTable.TopPosition + Vector3.right * currentTable.WorldSpaceSize.x;
                currentTable = CreateTable();
                currentTable.TopPosition = lastTopPos;
                tableRow = currentTable.Rows;
            }

            tableRow++;
            currentTable.Rows = tableRow;
            currentTable.UpdateRowHeight(60, tableRow - 1);

            TableCell createdTableCell = currentTable.GetCell(tableRow - 1, 0);
            createdTableCell.TextComponent.fontSize = 10;
            createdTableCell.Margin = 2;

            if (tableRow % 2 == 0)
                currentTable.UpdateRowColor(greyColor, tableRow - 1);
            else
                currentTable.UpdateRowColor(Color.white, tableRow - 1);

            string nameOfObject = "";
            if (cell.lot != null)
            {
                nameOfObject = cell.lot.caption;
                if (!string.IsNullOrEmpty(cell.lot.ArticleFabricatorSufix))
                    nameOfObject = string.Format("{0} ({1})", nameOfObject, cell.lot.ArticleFabricatorSufix);
            }
            else
            {
                nameOfObject = ColorTablesManager.GetColorNameLong(cell.color);
            }
            // Falls back to the translated word for colour plus the hex value when there is
            // neither a caption nor a colour name.
            if (string.IsNullOrEmpty(nameOfObject))
                nameOfObject = LanguageManager.GetTranslateWord("126_color") + ", #" + ColorHelper.HexFromRGB(cell.color);
            currentTable.GetCell(tableRow - 1, 1).TextInputField.SetText(nameOfObject);
            if (cell.lot != null)
            {
                createdTableCell.contentType = TableCell.ContentType.LotPreview;
                createdTableCell.PickUpDroppedObj(cell.lot, true);
            }
            else
                createdTableCell.CellColor = cell.color;
            currentTable.GetCell(tableRow - 1, 2).TextInputField.SetText(cell.amount.ToString("#0.##") + " " + cell.itemName);

            if (!string.IsNullOrEmpty(cell.comment))
                currentTable.GetCell(tableRow - 1, 4).TextInputField.SetText(cell.comment);
        }
    }
    /// <summary>
    /// Holds one specification row: a lot or a fallback colour, the summed amount, its unit text
    /// and an optional comment.
    /// </summary>
    class Cell
    {
        public Color color;
        public Lot lot;
        public float amount;
        public string itemName;
        public string comment;
    }
    /// <summary>
    /// Hides the export-type dialog whenever this panel is turned off, so that it does not reappear
    /// with the next object.
    /// </summary>
    private void OnDisable()
    {
        exportDialog.SetActive(false);
    }
}
