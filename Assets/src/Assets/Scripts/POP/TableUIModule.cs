/*
 * A settings panel for a DrawedTable. It shows and edits whichever part of the table is selected:
 * the whole table, a row, a column or a cell, according to the table's State. SetObject binds the
 * panel only to a DrawedTable, then UpdateValues copies that table's values into the inputs,
 * toggles and color swatches. Each change handler sends the user's edit to every selected
 * DrawedTable through MultiselectManager.ApplyToSelectedPOPObjects. Most handlers first copy the
 * bound table's State onto the other tables, so the same kind of element is edited on each. On
 * disable, the bound table is saved as an FSDrawedTable with its content cleared and kept in
 * LastSelectedFSTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Works on the single table in the table field, but several change handlers apply to every
/// DrawedTable in the current multiselection.
/// </summary>
public class TableUIModule : ObjUIModule
{
    /// <summary>
    /// The list order sets the meaning: index 0, 1 and 2 stand for Left, Center and Right in both
    /// UpdateValues and OnHorAlignChange.
    /// </summary>
    [SerializeField]
    private List<Toggle> horAligns;
    /// <summary>
    /// Index 0, 1 and 2 stand for Top, Middle and Bottom, in the same way as horAligns.
    /// </summary>
    [SerializeField]
    private List<Toggle> vertAligns;
    public Image cellBGColorImage;
    public Image borderColorImage;
    public Image textColorImage;
    public Image cellBGTexture;
    public InputField widthInput;
    public InputField heightInput;
    public InputField textSizeInput;
    public InputField marginInput;
    public TMP_InputField textInput;
    public Toggle borderVisible;
    public Toggle cellColorVisible;
    public Selectable cellCG;
    public Selectable borderCG;
    public Selectable deleteCellTexureButton;
    public GameObject textSettings;
    public GameObject cellTextureBlok;
    /// <summary>
    /// Null until SetObject receives a DrawedTable. Apart from UpdateCellText and OnDisable, the
    /// handlers dereference it without checking.
    /// </summary>
    private DrawedTable table;
    /// <summary>
    /// Shown in the cell texture preview when the cell has no lot or its preview image could not be
    /// loaded.
    /// </summary>
    [SerializeField]
    private Texture2D noTexture;
    /// <summary>
    /// Written only in OnDisable, so it holds the styling of the table the panel was last bound to.
    /// </summary>
    public static FSDrawedTable LastSelectedFSTable { get; private set; }
    /// <summary>
    /// Holds the closer returned by the catalog materials view opened from UploadFromCatalog; it is
    /// null when that view is not open.
    /// </summary>
    private Action closeReplacementsCallback;
    /// <summary>
    /// Any open catalog view is closed first. If the object is not a table, the module closes and
    /// returns before base.SetObject, so the table field keeps whatever it held before.
    /// </summary>
    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        CallReplacementsClose();
        if(!(_pobj is DrawedTable))
        {
            CloseModule();
            return;
        }
        base.SetObject(_pobj, _myParent, enable);
        table = pobj as DrawedTable;
        UpdateValues();
    }

    /// <summary>
    /// Closes the catalog view, then saves the bound table's styling for later use.
    /// </summary>
    private void OnDisable()
    {
        CallReplacementsClose();
        if (table == null)
            return;
        LastSelectedFSTable = table.SerializeToFS();
        //return to default values
        LastSelectedFSTable.id = 0;
        LastSelectedFSTable.rowCount = 3;
        LastSelectedFSTable.columnCount = 4;
        foreach (FSDrawedTableCell cell in LastSelectedFSTable.cells)
        {
            cell.contentLotId = string.Empty;
            cell.contentText = string.Empty;
            cell.contentType = TableCell.ContentType.Text;
        }
    }

    /// <summary>
    /// The callback is cleared after it is invoked, so a second call does nothing and the same view
    /// is not closed twice.
    /// </summary>
    private void CallReplacementsClose()
    {
        closeReplacementsCallback?.Invoke();
        closeReplacementsCallback = null;
    }

    /// <summary>
    /// Refreshes the whole panel whenever the table moves into another selection state.
    /// </summary>
    private void OnTableStateChanged(DrawedTable.TableState _state)
    {
        UpdateValues();
    }

    /// <summary>
    /// Runs only when the given cell is the bound table's selected cell and the table is in the
    /// CellSelected state. Edits to any other cell do not overwrite the text input.
    /// </summary>
    public void UpdateCellText(TableCell _cell)
    {
        if (_cell == null || table == null || table.SelectedTableCell != _cell || table.State != DrawedTable.TableState.CellSelected) 
            return;
        textInput.SetText(table.SelectedTableCell.TextInputField.text);
    }

    /// <summary>
    /// The translated word shown in an input when the selected tables disagree on a value.
    /// </summary>
    private string MixedText
    {
        get { return LanguageManager.GetTranslateWord("mixed"); }
    }

    /// <summary>
    /// Compares the bound table's height with each selected DrawedTable to within 0.001 and skips
    /// objects that are not tables. The first difference returns the mixed word. Otherwise the
    /// value is formatted with no decimals; for example, 120.4 on every table shows as "120".
    /// </summary>
    public string MultiselectedHeightValue()
    {
        List<POPObject> pobjs = MultiselectManager.GetSelectedPOPobjects();
        for (int i = 0; i < pobjs.Count; i++)
        {
            DrawedTable t = pobjs[i] as DrawedTable;
            if (t == null)
                continue;
            if (!table.HeightForSelectedElement.Approximately(t.HeightForSelectedElement, 0.001f))
                return MixedText;
        }
        return table.HeightForSelectedElement.ToString("f0");
    }
    /// <summary>
    /// Works like MultiselectedHeightValue, but on the width of the selected element.
    /// </summary>
    public string MultiselectedWidthValue()
    {
        List<POPObject> pobjs = MultiselectManager.GetSelectedPOPobjects();
        for (int i = 0; i < pobjs.Count; i++)
        {
            DrawedTable t = pobjs[i] as DrawedTable;
            if (t == null)
                continue;
            if (!table.WidthForSelectedElement.Approximately(t.WidthForSelectedElement, 0.001f))
                return MixedText;
        }
        return table.WidthForSelectedElement.ToString("f0");
    }
    /// <summary>
    /// Margins are compared exactly, with no tolerance, and are formatted with a plain ToString.
    /// </summary>
    public string MultiselectedMarginValue()
    {
        List<POPObject> pobjs = MultiselectManager.GetSelectedPOPobjects();
        for (int i = 0; i < pobjs.Count; i++)
        {
            DrawedTable t = pobjs[i] as DrawedTable;
            if (t == null)
                continue;
            if (table.MarginSelectedElement != t.MarginSelectedElement)
                return MixedText;
        }
        return table.MarginSelectedElement.ToString();
    }
    /// <summary>
    /// Collects every text component of every selected table and compares each font size with the
    /// first one; for example, sizes 14, 14 and 16 give the mixed word. If no text components are
    /// found, firstVal stays 0 and "0" is returned.
    /// </summary>
    public string MultiselectedTextSizeValue()
    {
        List<POPObject> pobjs = MultiselectManager.GetSelectedPOPobjects();
        List<TMP_Text> texts = new List<TMP_Text>();
        for (int i = 0; i < pobjs.Count; i++)
        {
            DrawedTable t = pobjs[i] as DrawedTable;
            if (t == null)
                continue;
            texts.AddRange(t.TextSelectedElement);
        }
        float firstVal = 0;
        for (int i = 0; i < texts.Count; i++)
        {
            if (i == 0)
                firstVal = texts[i].fontSize;
            else if (firstVal != texts[i].fontSize)
                return MixedText;
        }
        return firstVal.ToString("f0");
    }

    /// <summary>
    /// The input rows are shown by state: width for the table or a column, height for the table or
    /// a row, and border color only for the whole table.
    /// </summary>
    private void UpdateValues()
    {
        widthInput.transform.parent.gameObject.SetActive(table.State == DrawedTable.TableState.TableSelected || table.State == DrawedTable.TableState.ColumnSelected);
        heightInput.transform.parent.gameObject.SetActive(table.State == DrawedTable.TableState.TableSelected || table.State == DrawedTable.TableState.RowSelected);
        borderColorImage.transform.parent.parent.gameObject.SetActive(table.State == DrawedTable.TableState.TableSelected);
        borderColorImage.color = table.BorderColor;
        cellBGColorImage.color = table.ColorForSelectedElement;
        heightInput.SetText(MultiselectedHeightValue(), false);
        widthInput.SetText(MultiselectedWidthValue(), false);
        cellColorVisible.SetValue(table.VisibleForSelectedElement);
        borderVisible.SetValue(table.BorderType == BorderType.All);
        cellCG.interactable = cellColorVisible.isOn;
        borderCG.interactable = borderVisible.isOn;
        marginInput.SetText(MultiselectedMarginValue(), false);

        // The text settings are hidden only when a single cell whose content is not text is
        // selected; the text input itself is shown only for such a text cell.
        textSettings.SetActive(table.State != DrawedTable.TableState.CellSelected || table.ContentTypeSelectedElement == TableCell.ContentType.Text);
        textInput.gameObject.SetActive(table.State == DrawedTable.TableState.CellSelected && table.ContentTypeSelectedElement == TableCell.ContentType.Text);
        textSizeInput.SetText(MultiselectedTextSizeValue(), false);
        // The loop breaks after its first pass, so color, alignment and text come from the first
        // text element only. With no elements, those controls keep their earlier values.
        foreach (TMP_Text text in table.TextSelectedElement)
        {
            textColorImage.color = text.color;
            textInput.gameObject.SetActive(table.State == DrawedTable.TableState.CellSelected);
            if (textInput.gameObject.activeSelf)
            {
                textInput.SetText(text.text);
                textInput.textComponent.horizontalAlignment = text.horizontalAlignment;
                textInput.textComponent.verticalAlignment = text.verticalAlignment;
            }
            // Any other alignment, such as Justified, is shown as the Left toggle through the
            // default branch.
            switch (text.horizontalAlignment)
            {
                case HorizontalAlignmentOptions.Left:
                default:
                    horAligns[0].SetValue(true);
                    break;
                case HorizontalAlignmentOptions.Center:
                    horAligns[1].SetValue(true);
                    break;
                case HorizontalAlignmentOptions.Right:
                    horAligns[2].SetValue(true);
                    break;
            }
            // Any alignment other than Middle or Bottom is shown as the Top toggle.
            switch (text.verticalAlignment)
            {
                case VerticalAlignmentOptions.Top:
                default:
                    vertAligns[0].SetValue(true);
                    break;
                case VerticalAlignmentOptions.Middle:
                    vertAligns[1].SetValue(true);
                    break;
                case VerticalAlignmentOptions.Bottom:
                    vertAligns[2].SetValue(true);
                    break;
            }
            break;
        }

        // The captions use plural wording, such as "rows height", when the whole table is
        // selected, and singular wording otherwise; the first value of the key-value pair names
        // the label that receives the text.
        if(table.State == DrawedTable.TableState.TableSelected)
        {
            heightInput.transform.parent.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("rows height", LanguageManager.GetTranslateWord("rows height")), SendMessageOptions.DontRequireReceiver);
            widthInput.transform.parent.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("columns width", LanguageManager.GetTranslateWord("columns width")), SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            heightInput.transform.parent.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("rows height", LanguageManager.GetTranslateWord("row height")), SendMessageOptions.DontRequireReceiver);
            widthInput.transform.parent.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("columns width", LanguageManager.GetTranslateWord("column width")), SendMessageOptions.DontRequireReceiver);
        }
        // Only a cell can have a background texture, so the preview block is loaded for cells and
        // hidden in every other state.
        if (table.State == DrawedTable.TableState.CellSelected)
        {
            StartCoroutine(LoadCellPreview());
        }
        else
        {
            cellTextureBlok.SetActive(false);
        }
        cellBGColorImage.transform.parent.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("Caption", LanguageManager.GetTranslateWord(table.State == DrawedTable.TableState.CellSelected ? "cell color" : "cells color")), SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>
    /// A lot id that is empty or "0" counts as no content. Then noTexture is shown and the delete
    /// button is disabled. If the lot id is not found, the coroutine ends early: the block stays
    /// visible, its image is not updated, and it is not refitted. A missing preview is loaded, and
    /// each frame is polled until the completion callback sets loaded.
    /// </summary>
    private IEnumerator LoadCellPreview()
    {
        cellTextureBlok.SetActive(true);
        TableCell cell = table.SelectedTableCell;
        if (!string.IsNullOrEmpty(cell.ContentLotId) && !cell.ContentLotId.Equals("0"))
        {
            Lot l = CatalogObjectStatic.GetLotById(cell.ContentLotId);
            if (l == null)
                yield break;
            if (l.GetPreviewImage() == null)
            {
                bool loaded = false;
                CommonHelper.RunCoroutine(l.LoadPreviewImage(), () => loaded = true);
                while (!loaded)
                    yield return null;
                // The load may finish without producing an image, so the result is checked again,
                // and noTexture is used if there is still none.
                if (l.GetPreviewImage() == null)
                {
                    cellBGTexture.SetTextureToImage(noTexture);
                    deleteCellTexureButton.interactable = false;
                }
                else
                {
                    cellBGTexture.SetTextureToImage(l.GetPreviewImage());
                    deleteCellTexureButton.interactable = true;
                }
            }
            else
            {
                deleteCellTexureButton.interactable = true;
                cellBGTexture.SetTextureToImage(l.GetPreviewImage());
            }
        }
        else
        {
            deleteCellTexureButton.interactable = false;
            cellBGTexture.SetTextureToImage(noTexture);
        }
        (cellBGTexture.transform.parent as RectTransform).FitImageToRect(cellBGTexture);
    }

    /// <summary>
    /// Does nothing unless a single cell is selected.
    /// </summary>
    public void DeleteCellTexture()
    {
        if (table.State == DrawedTable.TableState.CellSelected)
            table.SelectedTableCell.DeleteCellTexture();
    }
    /// <summary>
    /// Opens the image picker, limited to jpg, jpeg and png. A chosen file goes to OnChooseTexture,
    /// a picked lot goes to StartAddUserTexture, and the catalog option goes to UploadFromCatalog.
    /// </summary>
    public void ChangeTexture()
    {
        UGlobalParameters.handler.imageUploadHelper.ShowHelper(OnChooseTexture, "jpg, jpeg, png", true, StartAddUserTexture, true, UploadFromCatalog);
    }
    private void UploadFromCatalog()
    {
        // The on-close callback clears the stored closer, so CallReplacementsClose never invokes
        // it for a view that is already closed.
        closeReplacementsCallback = UITMain.CatalogController.ShowMaterials(StartAddUserTexture, () => closeReplacementsCallback = null, false);
    }
    /// <summary>
    /// A null texture, for example a cancelled pick, is ignored. Otherwise a user lot is created
    /// from the image and passed to StartAddUserTexture.
    /// </summary>
    private void OnChooseTexture(Texture2D _t)
    {
        if (_t != null)
        {
            CommonHelper.RunCoroutine(UserLotManager.CreateLotForUserTexture(_t, _t.name, StartAddUserTexture));
        }
    }
    /// <summary>
    /// The state is checked when the lot arrives, not when the picker opened, so a lot that comes
    /// after the selection has left cell mode is dropped.
    /// </summary>
    private void StartAddUserTexture(Lot _l)
    {
        if (table.State == DrawedTable.TableState.CellSelected)
            table.SelectedTableCell.PickUpDroppedObj(_l);
    }

    /// <summary>
    /// Text that does not parse is ignored. The minimum is 50 divided by the bound table's column
    /// count, and it applies to every selected table; for example, with 4 columns a typed 5 becomes
    /// 12.5. The input then shows the width the bound table actually took.
    /// </summary>
    public void OnChangeColWidth(string _val)
    {
        float value;
        if (float.TryParse(_val, out value))
        {
            value = Mathf.Max(value, 50.0f / table.Columns);
            MultiselectManager.ApplyToSelectedPOPObjects(go =>
            {
                if (go is DrawedTable)
                {
                    var t = go as DrawedTable;
                    if (t != null)
                        t.WidthForSelectedElement = value;
                }
            }, "Change table column width");
            widthInput.SetText(table.WidthForSelectedElement.ToString("f0"), true);
            SettingsOption.UpdateFrame();
        }
    }
    /// <summary>
    /// The minimum is 20 divided by the bound table's row count; for example, with 3 rows any value
    /// below about 6.67 is raised to it.
    /// </summary>
    public void OnChangeRowHeight(string _val)
    {
        float value;
        if (float.TryParse(_val, out value))
        {
            value = Mathf.Max(value, 20.0f / table.Rows);
            MultiselectManager.ApplyToSelectedPOPObjects(go =>
            {
                if (go is DrawedTable)
                {
                    var t = go as DrawedTable;
                    if (t != null)
                        t.HeightForSelectedElement = value;
                }
            }, "Change table row height");
            heightInput.SetText(table.HeightForSelectedElement.ToString("f0"), true);
            SettingsOption.UpdateFrame();
        }
    }
    /// <summary>
    /// Raycasts on the table are blocked while the chooser is open. State is prepared for the
    /// selected tables before the first color change and collected when the chooser closes. Each
    /// live change is applied with an empty name and both flags false.
    /// </summary>
    public void OnChangeBorderColor()
    {
        table._canvasGroup.blocksRaycasts = false;
        MultiselectManager.PreinitURStateForSelected<DrawedTable>();
        POPColorChooser.CreateColorChooser(borderColorImage.color, _c =>
        {
            borderColorImage.color = _c;
            MultiselectManager.ApplyToSelectedPOPObjects(pobj =>
            {
                // This local variable hides the field; this.table refers to the bound table.
                var table = pobj as DrawedTable;
                if (table == null)
                    return;
                // Copies the bound table's State onto the other tables so that the same kind of
                // element receives the color.
                if (table != this.table)
                    table.State = this.table.State;
                table.BorderColor = _c;
            }, "", false, false);
        }, () =>
        {
            MultiselectManager.CollectURsForSelected<DrawedTable>();
            table._canvasGroup.blocksRaycasts = true;
        });
    }
    /// <summary>
    /// Follows the same open, apply and close order as OnChangeBorderColor, but sets the color of
    /// the selected cells instead of the border.
    /// </summary>
    public void OnChangeBGColor()
    {
        table._canvasGroup.blocksRaycasts = false;
        MultiselectManager.PreinitURStateForSelected<DrawedTable>();
        POPColorChooser.CreateColorChooser(cellBGColorImage.color, _c =>
        {
            cellBGColorImage.color = _c;
            MultiselectManager.ApplyToSelectedPOPObjects(pobj =>
            {
                var table = pobj as DrawedTable;
                if (table == null)
                    return;
                if (table != this.table)
                    table.State = this.table.State;
                table.ColorForSelectedElement = _c;
            }, "", false, false);
        }, () =>
        {
            MultiselectManager.CollectURsForSelected<DrawedTable>();
            table._canvasGroup.blocksRaycasts = true;
        });
    }
    /// <summary>
    /// Copies the bound table's State onto the other selected tables, sets the visibility of the
    /// selected element on each, and makes the cell color controls usable only while it is visible.
    /// </summary>
    public void OnSetCellBGVisible(bool _value)
    {
        MultiselectManager.ApplyToSelectedPOPObjects(go =>
        {
            if (go is DrawedTable)
            {
                var t = go as DrawedTable;
                if (t != null)
                {
                    if(t!=table)
                        t.State = table.State;
                    t.VisibleForSelectedElement = _value;
                }
            }
        }, "", false);
        cellCG.interactable = _value;
    }

    /// <summary>
    /// Sets Visible on each selected table without copying State, and makes the border color
    /// controls usable only while it is on.
    /// </summary>
    public void OnSetLinesVisible(bool _value)
    {
        MultiselectManager.ApplyToSelectedPOPObjects(go =>
        {
            if (go is DrawedTable)
            {
                var t = go as DrawedTable;
                if (t != null)
                    t.Visible = _value;
            }
        }, "", false);
        borderCG.interactable = _value;
    }

    /// <summary>
    /// Toggles report both on and off, so only the toggle being turned on acts. A toggle missing
    /// from vertAligns gives IndexOf -1 and falls to Top.
    /// </summary>
    public void OnVertAlignChange(Toggle _t)
    {
        if (!_t.isOn)
            return;
        MultiselectManager.ApplyToSelectedPOPObjects(go =>
        {
            if (go is DrawedTable)
            {
                var t = go as DrawedTable;
                if (t != null)
                {
                    if( t!= table)
                        t.State = table.State;
                    foreach(TMP_Text text in t.TextSelectedElement)
                    {
                        switch (vertAligns.IndexOf(_t))
                        {
                            case 0:
                            default:
                                text.verticalAlignment = VerticalAlignmentOptions.Top;
                                break;
                            case 1:
                                text.verticalAlignment = VerticalAlignmentOptions.Middle;
                                break;
                            case 2:
                                text.verticalAlignment = VerticalAlignmentOptions.Bottom;
                                break;
                        }
                    }
                }
            }
        }, "", false);
        // The text input copies the alignment of the bound table's first text element, so at least
        // one element must exist.
        textInput.textComponent.verticalAlignment = table.TextSelectedElement[0].verticalAlignment;
    }
    /// <summary>
    /// Works like OnVertAlignChange, but on horAligns; an unknown toggle falls to Left.
    /// </summary>
    public void OnHorAlignChange(Toggle _t)
    {
        if (!_t.isOn)
            return;
        MultiselectManager.ApplyToSelectedPOPObjects(go =>
        {
            if (go is DrawedTable)
            {
                var t = go as DrawedTable;
                if (t != null)
                {
                    if( t!=table)
                        t.State = table.State;
                    foreach (TMP_Text text in t.TextSelectedElement)
                    {
                        switch (horAligns.IndexOf(_t))
                        {
                            case 0:
                            default:
                                text.horizontalAlignment = HorizontalAlignmentOptions.Left;
                                break;
                            case 1:
                                text.horizontalAlignment = HorizontalAlignmentOptions.Center;
                                break;
                            case 2:
                                text.horizontalAlignment = HorizontalAlignmentOptions.Right;
                                break;
                        }
                    }
                }
            }
        }, "", false);
        // The text input copies the horizontal alignment of the bound table's first text element,
        // so at least one element must exist.
        textInput.textComponent.horizontalAlignment = table.TextSelectedElement[0].horizontalAlignment;
    }

    /// <summary>
    /// Follows the same chooser order as OnChangeBorderColor, but colors every text component of
    /// the selected element on each selected table.
    /// </summary>
    public void OnChangeTextColor()
    {
        table._canvasGroup.blocksRaycasts = false;
        MultiselectManager.PreinitURStateForSelected<DrawedTable>();
        POPColorChooser.CreateColorChooser(textColorImage.color, _c =>
        {
            textColorImage.color = _c;
            MultiselectManager.ApplyToSelectedPOPObjects(pobj =>
            {
                var table = pobj as DrawedTable;
                if (table == null)
                    return;
                if (table != this.table)
                    table.State = this.table.State;
                foreach(TMP_Text text in table.TextSelectedElement)
                    text.color = _c;
            }, "", false, false);
        }, () =>
        {
            MultiselectManager.CollectURsForSelected<DrawedTable>();
            table._canvasGroup.blocksRaycasts = true;
        });
    }
    /// <summary>
    /// The size is raised to at least 1 and rounded, so "12.6" becomes 13. The input then shows the
    /// bound table's first text size.
    /// </summary>
    public void OnTextSizeChange(string _val)
    {
        float value;
        if (float.TryParse(_val, out value))
        {
            value = Mathf.Max(value, 1.0f);
            MultiselectManager.ApplyToSelectedPOPObjects(go =>
            {
                if (go is DrawedTable)
                {
                    var t = go as DrawedTable;
                    if (t != null)
                    {
                        if(t!=table)
                            t.State = table.State;
                        foreach (TMP_Text text in t.TextSelectedElement)
                            text.fontSize = Mathf.RoundToInt(value);
                    }
                }
            }, "Change text size");
            textSizeInput.SetText(table.TextSelectedElement[0].fontSize.ToString("f0"), true);
        }
    }
    /// <summary>
    /// Negative values are raised to 0 and the result is rounded, so "-3" becomes 0 and "4.5"
    /// becomes 4, because Mathf.RoundToInt rounds halves to the even number.
    /// </summary>
    public void OnMarginChange(string _val)
    {
        float value;
        if (float.TryParse(_val, out value))
        {
            value = Mathf.Max(value, 0.0f);
            MultiselectManager.ApplyToSelectedPOPObjects(go =>
            {
                if (go is DrawedTable)
                {
                    var t = go as DrawedTable;
                    if (t != null)
                        t.MarginSelectedElement = Mathf.RoundToInt(value);
                }
            }, "Change margin");
            marginInput.SetText(table.MarginSelectedElement.ToString("f0"), true);
        }
    }
    /// <summary>
    /// The raw text is written into the input field of the selected element on each selected table.
    /// State is not copied and no parsing is done.
    /// </summary>
    public void OnChangeText(string _val)
    {
        MultiselectManager.ApplyToSelectedPOPObjects(go =>
        {
            if (go is DrawedTable)
            {
                var t = go as DrawedTable;
                if (t != null)
                    t.InputSelectedElement.SetText(_val);
            }
        }, "Change cell text");
    }
}
