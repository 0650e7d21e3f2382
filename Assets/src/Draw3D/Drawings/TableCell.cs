using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A cell of a drawn table: its background, its text (typed in its input field) or the preview of a lot,
/// the margin of its content, its place in the table (CellCoords: x the column, y the row) and its selection.
/// </summary>
public class TableCell : MonoBehaviour, IPointerClickHandler
{
    public enum ContentType
    {
        Text,
        LotPreview
    }

    public const int DefaultMargin = 2;
    public const float DefaultFontSize = 14f;

    [SerializeField] private Image background;
    [SerializeField] private TMP_InputField inputField;
    [SerializeField] private TMP_Text textComponent;
    [SerializeField] private Image preview;
    [SerializeField] private GameObject selectedFrame;

    public Vector2Int CellCoords;
    public bool contentLot3dView = false;

    private ContentType _contentType = ContentType.Text;
    private int _margin = DefaultMargin;
    private string _contentLotId;

    private RectTransform Rect => transform as RectTransform;

    /// <summary>
    /// Setting the type shows only the matching child: the input field for Text, the preview for
    /// LotPreview.
    /// </summary>
    public ContentType contentType
    {
        get { return _contentType; }
        set
        {
            _contentType = value;
            if (inputField != null) inputField.gameObject.SetActive(value == ContentType.Text);
            if (preview != null) preview.gameObject.SetActive(value == ContentType.LotPreview);
        }
    }

    public TMP_InputField TextInputField
    {
        get { return inputField; }
        set { inputField = value; }
    }

    public TMP_Text TextComponent
    {
        // Falls back to the input field's own text component when none is assigned; null when
        // neither is set.
        get { return textComponent != null ? textComponent : (inputField != null ? inputField.textComponent : null); }
        set { textComponent = value; }
    }

    public Image ContentPreview
    {
        get { return preview; }
        set { preview = value; }
    }

    public Color CellColor
    {
        get { return background != null ? background.color : Color.white; }
        set { if (background != null) background.color = value; }
    }

    public bool Visible
    {
        // A cell without a background counts as visible.
        get { return background == null || background.enabled; }
        set { if (background != null) background.enabled = value; }
    }

    public int Margin
    {
        get { return _margin; }
        // Negative margins become 0, and the content offsets are reapplied at once.
        set { _margin = Mathf.Max(0, value); UpdateMargin(); }
    }

    // the lot shown in the cell (its preview is loaded when set)
    public string ContentLotId
    {
        get { return _contentLotId; }
        set
        {
            _contentLotId = value;
            // Null, empty and "0" only store the id and leave the preview as it is; an id the
            // catalog does not know loads nothing either.
            if (string.IsNullOrEmpty(value) || value.Equals("0"))
                return;
            Lot l = CatalogObjectStatic.GetLotById(value);
            if (l != null)
                ShowLotPreview(l);
        }
    }

    /// <summary>
    /// Falls back to the table's minimum sizes when the cell has no RectTransform.
    /// </summary>
    public float PixelWidth => Rect != null ? Rect.sizeDelta.x : DrawedTable.MinWidth;
    public float PixelHeight => Rect != null ? Rect.sizeDelta.y : DrawedTable.MinHeight;

    Vector3[] WorldCorners
    {
        get
        {
            // GetWorldCorners fills bottom left, top left, top right, bottom right; without a
            // RectTransform all four stay at zero.
            Vector3[] corners = new Vector3[4];
            if (Rect != null)
                Rect.GetWorldCorners(corners);
            return corners;
        }
    }

    /// <summary>
    /// Index 1 is the top left corner and index 3 the bottom right.
    /// </summary>
    public Vector3 LeftUpCorner => WorldCorners[1];
    public Vector3 RightDownCorner => WorldCorners[3];

    // size in the world (the table lies on the plan: its height goes along z)
    public Vector3 WorldSpaceSize
    {
        get
        {
            Vector3[] corners = WorldCorners;
            // The cell's height (bottom left to top left) fills both y and z, e.g. a 2 by 1
            // world-unit cell gives (2, 1, 1).
            float zc = (corners[1] - corners[0]).magnitude;
            return new Vector3((corners[3] - corners[0]).magnitude, zc, zc);
        }
    }

    private DrawedTable Table => GetComponentInParent<DrawedTable>();

    public void OnPointerClick(PointerEventData eventData)
    {
        DrawedTable table = Table;
        // Clicks select the cell only while the table allows selecting cells.
        if (table != null && table.CanSelectCell())
            SelectCell();
    }

    public void SelectCell()
    {
        DrawedTable table = Table;
        // The table's selection is only set when it changes.
        if (table != null && table.SelectedTableCell != this)
            table.SelectedTableCell = this;
        if (selectedFrame != null)
            selectedFrame.SetActive(true);
    }

    public void DeselectCell()
    {
        if (selectedFrame != null)
            selectedFrame.SetActive(false);
    }

    // keeps the content the margin away from the cell's edges
    public void UpdateMargin()
    {
        // Both the input field and the preview are stretched to the cell and inset by the margin
        // on every side, e.g. margin 2 on a 100 by 40 cell leaves 96 by 36.
        RectTransform content = inputField != null ? inputField.transform as RectTransform : null;
        RectTransform previewRect = preview != null ? preview.transform as RectTransform : null;
        foreach (RectTransform rt in new[] { content, previewRect })
        {
            if (rt == null)
                continue;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(_margin, _margin);
            rt.offsetMax = new Vector2(-_margin, -_margin);
        }
    }

    public void ResetToDefault()
    {
        CellColor = Color.white;
        Visible = true;
        contentLot3dView = false;
        // Also clears the lot id and switches back to text content.
        DeleteCellTexture();
        if (inputField != null)
            inputField.text = string.Empty;
        if (TextComponent != null)
        {
            TextComponent.fontSize = DefaultFontSize;
            TextComponent.color = Color.black;
        }
        Margin = DefaultMargin;
    }

    public void CloneStyleFromTableCell(TableCell source)
    {
        if (source == null)
            return;
        CellColor = source.CellColor;
        Visible = source.Visible;
        Margin = source.Margin;
        if (TextComponent != null && source.TextComponent != null)
        {
            TextComponent.fontSize = source.TextComponent.fontSize;
            TextComponent.color = source.TextComponent.color;
            TextComponent.alignment = source.TextComponent.alignment;
        }
    }

    // shows the lot dropped on the cell (view3d: the lot is to be shown by its 3D view)
    public void PickUpDroppedObj(Lot l, bool view3d = false)
    {
        if (l == null)
            return;
        // The backing field is written so the setter does not start a second preview load.
        _contentLotId = l.id;
        contentLot3dView = view3d;
        contentType = ContentType.LotPreview;
        ShowLotPreview(l);
    }

    public void DeleteCellTexture()
    {
        // The backing field is cleared so no lot lookup happens.
        _contentLotId = null;
        if (preview != null)
            preview.sprite = null;
        contentType = ContentType.Text;
    }

    void ShowLotPreview(Lot l)
    {
        if (preview == null)
            return;
        // The preview loads in a coroutine; the image may be destroyed by the time it ends, hence
        // the checks in the callback.
        CommonHelper.RunCoroutine(l.LoadPreviewImage(100), () =>
        {
            if (preview != null && l.GetPreviewImage(100) != null)
                preview.SetTextureToImage(l.GetPreviewImage(100) as Texture2D);
        });
    }
}
