/*
 * Builds specification tables on the plan for a room or for the selected objects. A click either
 * opens a window to choose the table type (for rooms) or goes straight to type 1; the chosen type
 * collects objects, materials or both into Cells, which merge entries by lot or colour and total
 * their amounts. CreateTableContent writes those totals into DrawedTable rows, starting a new
 * table when one is full; OnChooseExportType then places the tables in a row to the right of the
 * current floor and registers them as one undoable step. myObjects and currentTable are reset in
 * Show and refilled per export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class UITSpecificationModule : UITObjCommonModule
{
    VisualElement specButton;
    UITSpecificationButtonsWindow typeWindow;

    /// <summary>
    /// Tables made during one export, laid out and added to undo together at the end.
    /// </summary>
    List<DrawedTable> tables;
    List<POPObject> myObjects;
    /// <summary>
    /// Table currently being filled; shared by successive CreateTableContent calls so objects and
    /// materials continue in the same table.
    /// </summary>
    DrawedTable currentTable;

    public override void Init(VisualElement _parent)
    {
        if (inited)
        {
            return;
        }

        base.Init(_parent);

        main = UXMLElements.DefaultElements.specButtonModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
    }

    void GetElements()
    {
        specButton = main.Q<VisualElement>("specbutton");
        specButton.AddManipulator(new Clickable(OnShowExportMenu));
        UITTranslationsManager.BindLabel(specButton.Q<Label>(), "create specification");
        specButton.Q<PIconButton>().clicked += () => ReleaseNoteManager.ShowInfoPointBanner("info.createspecification");
        specButton.Q<VisualElement>("icon").AddToClassList("specification-16");

        // Two lock markers are bound to the same button, one per feature key.
        LockedElementManager.BindElement(specButton, LockedElementManager.LockedElementType.diamondMiddleRight, 
            "editor.addingtable", "locked.addingtable");
        LockedElementManager.BindElement(specButton, LockedElementManager.LockedElementType.diamondMiddleRight, 
            "editor.createspecification", "locked.createspecification");

        typeWindow = new UITSpecificationButtonsWindow();
        typeWindow.Init(UXMLElements.DefaultElements.specificationTypesWindow);
        typeWindow.onChooseType += new System.Action<int>(OnChooseExportType);
    }

    /// <summary>
    /// base.Show runs before the checks, so myObj is set when CheckSpecificable reads it.
    /// </summary>
    public override void Show(POPObject pObject)
    {
        base.Show(pObject);

        if (URGui.in3D)
        {
            Hide();
            return;
        }
        if (!CheckSpecificable(myObj))
        {
            Hide();
            return;
        }

        currentTable = null;
        myObjects = new List<POPObject>();
    }

    /// <summary>
    /// Only rooms get the type choice; other selections always export with type 1, which lists
    /// objects only.
    /// </summary>
    void OnShowExportMenu()
    {
        if (myObj is Room)
        {
            typeWindow.Show(true);
        }
        else
        {
            OnChooseExportType(1);
        }
    }

    /// <summary>
    /// A room always qualifies. Otherwise a single selected object qualifies only if it is a group
    /// containing a specificable member... a GroupControl passes this check, and then any selected
    /// object with isSpecificable set makes it true; an empty selection returns false.
    /// </summary>
    bool CheckSpecificable(POPObject _pobj)
    {
        if (_pobj is Room)
        {
            return true;
        }

        List<POPObject> pobjs = MultiselectManager.GetSelectedPOPobjects();
        if (pobjs.Count == 1 && !((pobjs[0]) is GroupControl))
        {
            return false;
        }

        for (int i = 0; i < pobjs.Count; i++)
        {
            if (pobjs[i].isSpecificable) { return true; }
        }
        return false;
    }

    /// <summary>
    /// Type 1 collects objects, type 2 materials, and 0 or any other value objects followed by
    /// materials, so both land in the same table sequence.
    /// </summary>
    public void OnChooseExportType(int _type)
    {
        UpdateMyObjects();
        tables = new List<DrawedTable>();

        switch (_type)
        {
            case 1:
                {
                    AnalitycsSender.AddAction("uicatalog.showsortmenu", LanguageManager.GetTranslateWord("analytic.createspecification.materials"));
                    CreateTableContent(CollectObjects());
                }
                break;
            case 2:
                {
                    AnalitycsSender.AddAction("uicatalog.showsortmenu", LanguageManager.GetTranslateWord("analytic.createspecification.objectsmaterials"));
                    CreateTableContent(CollectMats());
                }
                break;
            case 0:
            default:
                {
                    AnalitycsSender.AddAction("uicatalog.showsortmenu", LanguageManager.GetTranslateWord("analytic.createspecification.objects"));
                    CreateTableContent(CollectObjects());
                    CreateTableContent(CollectMats());
                }
                break;
        }

        // Nothing is placed or added to undo when every collection was empty.
        if (tables.Count == 0)
        {
            return;
        }

        Bounds bounds = CameraControl.GetBoundsOfCurrentFloor(true, true);
        // The first table is shifted right of the floor bounds' centre by half of the floor width
        // plus table width plus 1.2 and keeps its own height; for a floor 10 wide and a table 2
        // wide the offset is (10 + 2 + 1.2) * 0.5 = 6.6.
        tables[0].transform.position = bounds.center + (bounds.size.x + tables[0].WorldSpaceSize.x + 1.2f) * 0.5f * Vector3.right + tables[0].transform.position.y * Vector3.up;
        if (tables.Count > 1)
        {
            for (int i = 1; i < tables.Count; i++)
            {
                // Each later table starts where the previous one ends plus a 0.6 gap, overriding
                // positions set while filling.
                tables[i].TopPosition = tables[i - 1].TopPosition + Vector3.right * (tables[i - 1].WorldSpaceSize.x + 0.6f);
            }
        }
        List<ICommand> list = new List<ICommand>();
        for (int i = 0; i < tables.Count; i++)
        {
            list.Add(new URAddPOPObj(tables[i], true));
        }
        // All tables go into one URList so a single undo removes the whole specification.
        UndoRedo.InsertIntoUndoRedo(new URList(list, false));
        currentTable = null;
    }

    /// <summary>
    /// Rebuilds myObjects from the room's contents or the current selection, keeping only
    /// specificable objects. Inside a room a grouped object is replaced by its group, added once.
    /// Contours that are not specificable raise a warning, shown only if some objects remain.
    /// </summary>
    void UpdateMyObjects()
    {
        bool hasImpossibleObjs = false;

        List<POPObject> resultObjs = new List<POPObject>();
        if (myObj is Room)
        {
            List<POPObject> objInRoom = (myObj as Room).GetPOPObjects();
            for (int i = 0; i < objInRoom.Count; i++)
            {
                if (!objInRoom[i].isSpecificable)
                {
                    if (objInRoom[i] is AdvContour || objInRoom[i] is ContourControl)
                    {
                        hasImpossibleObjs = true;
                    }
                    continue;
                }
                if (objInRoom[i].inGroup)
                {
                    FUtilities.AddIfNotContains(resultObjs, objInRoom[i].myGroup);
                }
                else
                {
                    resultObjs.Add(objInRoom[i]);
                }
            }
        }
        else
        {
            myObjects.Clear();
            myObjects.AddRange(MultiselectManager.GetSelectedPOPobjects());
            for (int i = 0; i < myObjects.Count; i++)
            {
                if (!myObjects[i].isSpecificable)
                {
                    if (myObjects[i] is AdvContour || myObjects[i] is ContourControl)
                    {
                        hasImpossibleObjs = true;
                    }
                    continue;
                }
                resultObjs.Add(myObjects[i]);
            }
        }

        // With nothing usable a hint is shown and myObjects is not replaced by the empty result.
        if (resultObjs.Count == 0)
        {
            UITHintManager.ShowHintFromTranslation("no specificable objects");
            return;
        }
        else 
            if (hasImpossibleObjs)
            {
                ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "adv contour and free form exception", null, null);
            }

        myObjects = resultObjs;
    }

    /// <summary>
    /// Creates a table on the object's floor with a 1-row, 5-column header: column 0 holds the
    /// preview or colour and has no title, then name, quantity, price and comment, with widths 60,
    /// 200, 70, 80 and 280.
    /// </summary>
    DrawedTable CreateTable()
    {
        DrawedTable table = myObj.myFloor.AddDrawedTable(0, 3, 4);
        table.TopPosition = DrawingManager.BaseHeight(myObj.myFloor) + FUtilities.CameraRayToPlanePos;
        table.UpdateColliderPosBySorting();
        table.SetRowColumnsCount(1, 5);

        PrepareCell(table.GetCell(0, 1), LanguageManager.GetTranslateWord("54_name"));
        PrepareCell(table.GetCell(0, 2), LanguageManager.GetTranslateWord("quantity"));
        PrepareCell(table.GetCell(0, 3), LanguageManager.GetTranslateWord("price"));
        PrepareCell(table.GetCell(0, 4), LanguageManager.GetTranslateWord("comment"));

        table.UpdateRowHeight(32, 0);
        table.UpdateColumnWidth(60, 0);
        table.UpdateColumnWidth(200, 1);
        table.UpdateColumnWidth(70, 2);
        table.UpdateColumnWidth(80, 3);
        table.UpdateColumnWidth(280, 4);
        table.HeightForSelectedElement = 40;
        tables.Add(table);
        return table;
    }

    void PrepareCell(TableCell cell, string text)
    {
        cell.TextInputField.SetText(text);
        cell.TextInputField.textComponent.horizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
        cell.Margin = 10;
        cell.TextComponent.fontSize = 10;
    }

    /// <summary>
    /// Groups with b_splitInSpec set (true when the option is absent) or without a lot of their own
    /// are listed as their members' lots; other groups count once as their own lot. Objects without
    /// a lot are skipped.
    /// </summary>
    Cells CollectObjects()
    {
        Cells cells = new Cells();
        for (int i = 0; i < myObjects.Count; i++)
        {
            if (myObjects[i] is GroupControl)
            {
                GroupControl gc = myObjects[i] as GroupControl;
                if (gc.GetOption("b_splitInSpec", true) || gc.lot == null)
                {
                    foreach (POPObject pobj in gc.Furnitures)
                    {
                        if (pobj.lot != null)
                        {
                            cells.AddObj(pobj.lot);
                        }
                    }
                    continue;
                }
            }

            if (myObjects[i].lot != null)
            {
                cells.AddObj(myObjects[i].lot);
            }
        }
        return cells;
    }

    /// <summary>
    /// Reads the room's own materials except plinth entries, then floor and ceiling plinths as
    /// lengths, then each wall's materials for the side facing this room.
    /// </summary>
    Cells CollectMats()
    {
        Cells cells = new Cells();
        Room r = myObj as Room;

        foreach (string key in r._matsOfFurniture.Keys)
        {
            if (!key.Contains("plinth"))
            {
                cells.AddMat(r._matsOfFurniture[key]);
            }
        }

        if (r.plinthLot != null)
        {
            cells.AddPlinth(r.plinthLot, r, false);
        }
        if (r.plinthCeilLot != null)
        {
            cells.AddPlinth(r.plinthCeilLot, r, true);
        }

        for (int i = 0; i < r.walls.Count; i++)
        {
            UFWallsPlan tempW = r.walls[i];
            // A wall stores materials for both faces; "p1" keys belong to the room recorded as
            // roomForPart1, "p2" keys to the other one.
            string side = "p2";
            if (tempW.roomForPart1 == r)
            {
                side = "p1";
            }
            foreach (string key in tempW._matsOfFurniture.Keys)
            {
                if (key.Contains(side))
                {
                    cells.AddMat(tempW._matsOfFurniture[key]);
                    // A pattern stored for the surface adds the areas of its tile materials as
                    // well.
                    if (tempW.HasOption("s_Pattern_" + key))
                    {
                        cells.AddSurfaceMats(tempW.GetOptionH("s_Pattern_" + key));
                    }
                }
            }
        }
        return cells;
    }

    /// <summary>
    /// Appends one row per non-empty cell to currentTable, creating it if needed. r starts at the
    /// table's row count, 1 for a new table's header, and is incremented before each row, so the
    /// first data row has index 1.
    /// </summary>
    void CreateTableContent(Cells _objs)
    {
        if (_objs.cells.Count == 0)
        {
            return;
        }
        if (currentTable == null)
        {
            currentTable = CreateTable();
        }
        int r = currentTable.Rows;
        foreach (Cell cell in _objs.cells)
        {
            // Null cells and amounts within 0.01 of zero produce no row.
            if (cell == null || cell.amount.Approximately(0, 0.01f))
            {
                continue;
            }

            // A table holds 15 rows (header plus 14 entries); the next entry starts a new table
            // placed at the full table's right edge, and r restarts from its header.
            if (currentTable.Rows == 15)
            {
                Vector3 pos = currentTable.TopPosition + Vector3.right * currentTable.WorldSpaceSize.x;
                currentTable = CreateTable();
                currentTable.TopPosition = pos;
                r = currentTable.Rows;
            }

            r++;
            currentTable.Rows = r;
            currentTable.UpdateRowHeight(60, (r - 1));

            TableCell tCell = currentTable.GetCell(r - 1, 0);
            tCell.TextComponent.fontSize = 10;
            tCell.Margin = 2;

            // Rows alternate colours: r = 2 (row index 1) is grey, r = 3 white, and so on.
            if (r % 2 == 0)
            {
                currentTable.UpdateRowColor(UXMLElements.DefaultElements.greyColor, r - 1);
            }
            else
            {
                currentTable.UpdateRowColor(Color.white, r - 1);
            }

            // The name is the lot caption, with the fabricator suffix in brackets when present,
            // e.g. "Oak (X1)"; without a lot the long colour name is used, and if that is empty
            // the translated colour word with a hex code.
            string matName = "";
            if (cell.lot != null)
            {
                matName = cell.lot.caption;
                if (!string.IsNullOrEmpty(cell.lot.ArticleFabricatorSufix))
                {
                    matName = string.Format("{0} ({1})", matName, cell.lot.ArticleFabricatorSufix);
                }
            }
            else
            {
                matName = ColorTablesManager.GetColorNameLong(cell.color);
            }

            if (string.IsNullOrEmpty(matName))
            {
                matName = LanguageManager.GetTranslateWord("126_color") + ", #" + ColorHelper.HexFromRGB(cell.color);
            }

            currentTable.GetCell(r - 1, 1).TextInputField.SetText(matName);


            if (cell.lot != null)
            {
                tCell.contentType = TableCell.ContentType.LotPreview;
                tCell.PickUpDroppedObj(cell.lot);
            }
            else
            {
                tCell.CellColor = cell.color;
            }

            // "#0.##" keeps up to two decimals, so 3 shows as "3" and 1.234 as "1.23", followed by
            // the unit. The price column stays empty.
            currentTable.GetCell(r - 1, 2).TextInputField.SetText(cell.amount.ToString("#0.##") + " " + cell.itemName);

            if (!string.IsNullOrEmpty(cell.comment))
            {
                currentTable.GetCell(r - 1, 4).TextInputField.SetText(cell.comment);
            }
        }

    }

    /// <summary>
    /// Accumulates specification entries, merging repeats so each lot or lotless colour appears
    /// once with a summed amount.
    /// </summary>
    class Cells
    {
        public List<Cell> cells = new List<Cell>();

        public void AddMat(MatModContainer _mmc)
        {
            GetCell(_mmc).amount += _mmc.area;
        }

        /// <summary>
        /// Reads the pattern's "materials" array and the "tilesArea" table keyed by material id;
        /// nothing is added unless both exist, and a material missing from tilesArea counts as area
        /// 0.
        /// </summary>
        public void AddSurfaceMats(System.Collections.Hashtable _ht)
        {
            if (_ht == null)
            {
                return;
            }
            var matsArray = CUtility.TryGetArray(_ht, "materials");
            if (matsArray != null)
            {
                var tiledArea = CUtility.TryGetHash(_ht, "tilesArea");
                if (tiledArea == null) { return; }

                foreach (System.Collections.Hashtable m in matsArray)
                {
                    FSMaterial fsm = new FSMaterial(m);
                    float area = CUtility.TryGetFloat(tiledArea, fsm.matId, 0);
                    // True once the area has been added to a cell with the same lot id; otherwise
                    // a new m² cell is made with the material's colour and the lot looked up by
                    // id.
                    bool needCreateNew = false;
                    for (int c = 0; c < cells.Count; c++)
                    {
                        if (!string.IsNullOrEmpty(fsm.lotId) && cells[c].lot != null && cells[c].lot.id.Equals(fsm.lotId))
                        {
                            cells[c].amount += area;
                            needCreateNew = true;
                            break;
                        }
                    }
                    if (!needCreateNew)
                    {
                        Cell newCell = new Cell();
                        newCell.amount = area;
                        newCell.color = fsm.color;
                        newCell.itemName = "m²";
                        newCell.lot = CatalogObjectStatic.GetLotById(fsm.lotId);
                        cells.Add(newCell);
                    }
                }
            }
        }

        public void AddObj(Lot _l)
        {
            GetCell(_l).amount += 1;
        }

        /// <summary>
        /// The cell's unit becomes meters and its amount ends as the room's plinthLength or
        /// plinthCeilLength. When the room has no stored length option, CountPlinthLength2D runs
        /// first and the cell gets a comment marking the length as inaccurate.
        /// </summary>
        public void AddPlinth(Lot l, Room _r, bool _isCeil)
        {
            if (l == null) { return; }

            Cell curCell = GetCell(l);
            curCell.itemName = LanguageManager.GetTranslateWord("64_meters");
            bool needCount = true;

            if (_isCeil)
            {
                if (_r.HasOption("f_plinthCeilLength"))
                {
                    curCell.amount = _r.GetOption("f_plinthCeilLength", 0);
                    needCount = false;
                }
            }
            else
            {
                if (_r.HasOption("f_plinthLength"))
                {
                    curCell.amount = _r.GetOption("f_plinthLength", 0);
                    needCount = false;
                }
            }

            if (needCount)
            {
                _r.CountPlinthLength2D();
                curCell.comment = LanguageManager.GetTranslateWord("plinth length is inaccurate");
            }

            if (_isCeil)
            {
                curCell.amount = _r.plinthCeilLength;
            }
            else
            {
                curCell.amount = _r.plinthLength;
            }
        }

        /// <summary>
        /// Lots whose id contains "default" or "null" are treated as no lot, so such materials
        /// merge by colour with other lotless cells; a lot match is by id. A new cell is measured
        /// in m².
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
                    {
                        return cells[i];
                    }
                }
                else
                {
                    if (_mmc.mod != null && cells[i].color.Equals(_mmc.mod.color) && cells[i].lot == null)
                    {
                        return cells[i];
                    }
                }
            }
            Cell c = new Cell();
            c.itemName = "m²";
            c.lot = l;
            if (_mmc.mod != null) { c.color = _mmc.mod.color; }
            cells.Add(c);
            return c;
        }
        /// <summary>
        /// Matches existing cells by lot id; a new cell is counted in translated "pieces", and
        /// AddObj adds 1 per call.
        /// </summary>
        Cell GetCell(Lot _l)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].lot != null && !string.IsNullOrEmpty(cells[i].lot.id) && cells[i].lot.id.Equals(_l.id))
                {
                    return cells[i];
                }
            }
            Cell c = new Cell();
            c.itemName = LanguageManager.GetTranslateWord("pieces");
            c.lot = _l;
            cells.Add(c);
            return c;
        }
    }
    /// <summary>
    /// One specification row: a lot or, without one, a colour, with amount, unit text and optional
    /// comment.
    /// </summary>
    class Cell
    {
        public Color color;
        public Lot lot;
        public float amount;
        public string itemName;
        public string comment;
    }
}
