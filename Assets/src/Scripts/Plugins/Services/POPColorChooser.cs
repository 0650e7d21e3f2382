/*
 * A single color picker panel: Awake stores the instance in handler, and the static
 * CreateColorChooser opens it with a starting color and callbacks. The working color is kept
 * twice, as RGB in currentColor and as HSB in hcurrentColor. Each input path (hex field, RGB
 * fields, hue/saturation/brightness sliders, dragging in the saturation-brightness field, pipette,
 * swatches) changes one of the two, derives the other, and refreshes the text fields, the picker
 * circle, the preview images and the hue slider. callback gets each intermediate color, while
 * onMouseDownCallback and onMouseUpCallback bracket a whole change. Up to 18 saved colors come
 * from UserSettings.savedColors, and the named tables of ColorTablesManager can be browsed and
 * searched.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class POPColorChooser : MonoBehaviour
{
    #region = fields =

    public GameObject colorPickerObject;
    public GameObject savedColorPrefab;
    public GameObject myColorsParent;
    public GameObject colorTablesParent;
    public GameObject colorItem;
    public GameObject clearSearchButton;
    public GameObject emptySearch;
    public Color currentColor;
    public bool withAlpha = true;

    /// <summary>
    /// The HSB copy of currentColor. The field drag and the sliders write to it directly, and
    /// UpdatePositions re-derives it from currentColor unless told not to.
    /// </summary>
    private HSBColor hcurrentColor;
    /// <summary>
    /// The color the panel was opened with, which ApplyOldColor restores; its alpha is also the
    /// alpha that ApplyColor reports to callback.
    /// </summary>
    private Color oldCol;
    private Color startColor;

    public static POPColorChooser handler;
    private Vector2 smallCirclePos;

    public Image leftHalf;
    public Image rightHalf;
    public Image smallImage;
    public Image fieldImage;

    public Slider hueSlider;

    public InputField hexInp;
    public InputField rInp;
    public InputField gInp;
    public InputField bInp;
    public InputField colorSearch;

    Action<Color> callback;
    Action<Color> onMouseUpCallback;
    Action onClose;
    Action onMouseDownCallback;
    public RectTransform pickerField;
    public RectTransform pickerCircle;

    public RectTransform tableContent;

    public CanvasGroup cg;
    public CanvasScaler scaler;

    public TMP_Dropdown colorTables;
    public LayoutElement tableLE;

    /// <summary>
    /// One button per saved-color slot, in the same order as UserSettings.savedColors, so a
    /// button's index is its list index.
    /// </summary>
    List<GameObject> savedColorsButtons;
    /// <summary>
    /// Maps each table item created by OnChangeCurrentTable to its table entry, so that OnSearch
    /// can match names and captions and ClearCurrentTableColors can destroy the items.
    /// </summary>
    Dictionary<GameObject, ColorTablesManager.ColorItem> currentTableColors;
    /// <summary>
    /// Set while ChangingColor is running, so that slider movements start only one bracketing
    /// coroutine.
    /// </summary>
    bool changingColor;
    /// <summary>
    /// The screen height last used to size the table list; a change seen in Update triggers a
    /// resize.
    /// </summary>
    float screenHeight;
    #endregion = fields =

    #region = unity =

    void Awake()
    {
        handler = this;
    }

    void Update()
    {
        // The height recalculation goes through CommonHelper.WaitForFrame and runs only while a
        // color table is shown.
        if (colorTablesParent.activeSelf && Screen.height != screenHeight)
        {
            screenHeight = Screen.height;
            CommonHelper.WaitForFrame(UpdateTableHeight);
        }
    }
    #endregion = unity =

    #region = IEnumerators =


    /// <summary>
    /// Brackets a slider drag: OnStartChangeColor runs on the first value change, then the
    /// coroutine waits while the left button is held and calls OnEndChangeColor on release.
    /// </summary>
    IEnumerator ChangingColor()
    {
        if (changingColor)
        {
            yield break;
        }
        changingColor = true;
        OnStartChangeColor();
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }
        OnEndChangeColor();
        changingColor = false;
    }


    #endregion = IEnumerators =

    #region --methods--

    static public bool IsActive
    {
        get
        {
            // Reports false when no instance has registered itself in Awake yet.
            if (handler == null)
            {
                return false;
            }
            return handler.colorPickerObject.activeSelf;
        }
    }

    static public void CreateColorChooser(Color _color, Action<Color> _callBack, Action _onClose, bool addAlpha = true, Action _onMouseDownCallback = null, Action<Color> _onMouseUpCallback = null)
    {
        // Without an instance, the call does nothing and the callbacks are not stored.
        if (handler == null)
        {
            return;
        }

        handler.callback = _callBack;
        handler.onClose = _onClose;
        handler.onMouseUpCallback = _onMouseUpCallback;
        handler.onMouseDownCallback = _onMouseDownCallback;

        handler.colorPickerObject.SetActive(true);

        // currentColor must be set before the refreshes below, because UpdatePositions re-derives
        // hcurrentColor from it and the hue slider then reads hcurrentColor.h. leftHalf keeps the
        // opening color and rightHalf follows the current one.
        handler.currentColor = _color;
        handler.oldCol = _color;

        handler.leftHalf.color = _color;
        handler.withAlpha = addAlpha;
        handler.UpdateHexText();
        handler.UpdateRGB();
        handler.UpdatePositions();
        handler.UpdateImages();
        handler.hueSlider.SetValue(handler.hcurrentColor.h);
        handler.UpdateSavedColors();
        handler.CreateTablesList();

    }

    static public void CloseIfActive()
    {
        // This goes through Close rather than StartClose, so onClose is invoked.
        if (!IsActive)
        {
            return;
        }
        if (handler == null)
        {
            return;
        }
        handler.Close();
    }

    public void UpdateData()
    {
        UpdateHexText(); UpdateRGB();
        UpdatePositions();
        UpdateImages();
        hueSlider.SetValue(hcurrentColor.h);
    }

    void UpdateImages()
    {
        rightHalf.color = currentColor;
        // The field background shows the pure hue at full saturation and brightness, taken from
        // hcurrentColor rather than from the RGB value.
        HSBColor hsbc = new HSBColor(currentColor);
        hsbc.s = 1; hsbc.b = 1;
        hsbc.h = hcurrentColor.h;
        fieldImage.color = hsbc.ToColor();
    }

    public void StartPipette()
    {
        StartCoroutine(PickColorIE());
    }

    /// <summary>
    /// Pipette mode: panel interaction is disabled and the screen picker turned on. After waiting
    /// until ScreenPicker.Enabled, each frame applies the picked color live and sends it to
    /// callback. A left-button release keeps the color, while Escape ends the loop and restores the
    /// color saved beforehand. The mouse check comes right after the yield and before SetColor, so
    /// the release frame does not apply a new sample. Escape is checked after the sample is
    /// applied, and that sample is then reverted.
    /// </summary>
    IEnumerator PickColorIE()
    {
        colorPickerObject.BroadcastMessage("DisableCloseHelper", SendMessageOptions.DontRequireReceiver);
        cg.interactable = false;
        ScreenPicker.EnablePicker();
        StartCoroutine(Pipetka.WaitForPipetka(null, null));
        while (!ScreenPicker.Enabled)
        {
            yield return null;
        }
        Color savedColor = currentColor;
        bool picked = false;
        do
        {
            yield return null;
            if (InputVCR.handler.GetMouseButtonUp(0))
            {
                picked = true;
                break;
            }
            SetColor(ScreenPicker.PickedColor);
            if (callback != null)
            {
                callback(currentColor);
            }
        } while (!InputVCR.handler.GetKeyDown(KeyCode.Escape));
        if (!picked)
        {
            SetColor(savedColor);
        }
        if (onMouseUpCallback != null)
        {
            onMouseUpCallback(currentColor);
        }
        ScreenPicker.DisablePicker();
        cg.interactable = true;
        colorPickerObject.BroadcastMessage("EnableCloseHelper", SendMessageOptions.DontRequireReceiver);
        if (callback != null)
        {
            callback(currentColor);
        }
    }

    private void SetColor(Color col)
    {
        currentColor = col;
        UpdatePositions();
        UpdateHexText(); UpdateRGB();
        UpdateImages();
        hueSlider.SetValue(hcurrentColor.h);
    }

    /// <summary>
    /// The circle is placed at x = s * width and y = b * height: in a 200 by 100 field, s 0.5 and b
    /// 0.25 give (100, 25). Passing false keeps hcurrentColor as it is, for callers that have just
    /// set it.
    /// </summary>
    private void UpdatePositions(bool _recountHColor = true)
    {
        if (_recountHColor)
        {
            hcurrentColor = new HSBColor(currentColor);
        }
        Vector3 pos = new Vector3();
        pos.y = pickerField.rect.height * Mathf.Clamp01(hcurrentColor.b);
        pos.x = pickerField.rect.width * Mathf.Clamp01(hcurrentColor.s);
        pickerCircle.anchoredPosition = pos;
    }

    void UpdateHexText()
    {
        hexInp.text = ColorHelper.HexFromRGB(currentColor, withAlpha);
    }

    public void OnHexChange(string _text)
    {
        // A typed hex value is a complete change by itself, so it fires both the down and the up
        // callbacks.
        if(onMouseDownCallback != null)
        {
            onMouseDownCallback();
        }

        // Without alpha, only the first six characters are kept, so an eight-digit entry loses its
        // last two digits. The hex text is then rewritten from the parsed color.
        if (!withAlpha && _text.Length > 6)
        {
            _text = _text.Substring(0, 6);
        }
        Color col = currentColor;
        currentColor = ColorHelper.RGBFromHex(_text);
        UpdatePositions();
        UpdateHexText();
        UpdateRGB();
        UpdateImages();
        hueSlider.SetValue(hcurrentColor.h);
        if (callback != null)
        {
            callback(new Color(currentColor.r, currentColor.g, currentColor.b, currentColor.a));
        }
        if (onMouseUpCallback != null)
        {
            onMouseUpCallback(new Color(currentColor.r, currentColor.g, currentColor.b, currentColor.a));
        }
    }

    public void OnRGBChange(string _case)
    {
        // _case names the channel field that changed. A value is applied only if it parses and
        // lies between 0 and 255, scaled to 0..1 (for example 51 becomes 0.2); otherwise the
        // channel keeps its value. UpdateRGB is not called here, so the typed text stays as
        // entered.
        float colorComponent = 0f;
        Color col = currentColor;
        switch (_case)
        {
            case "r":
                if (FUtilities.FloatTryParse(rInp.text, out colorComponent) && colorComponent >= 0f && colorComponent <= 255f)
                {
                    currentColor.r = colorComponent / 255f;
                }
                break;
            case "g":
                if (FUtilities.FloatTryParse(gInp.text, out colorComponent) && colorComponent >= 0f && colorComponent <= 255f)
                {
                    currentColor.g = colorComponent / 255f;
                }
                break;
            case "b":
                if (FUtilities.FloatTryParse(bInp.text, out colorComponent) && colorComponent >= 0f && colorComponent <= 255f)
                {
                    currentColor.b = colorComponent / 255f;
                }
                break;
        }
        UpdateHexText();
        UpdatePositions();
        UpdateImages();
        hueSlider.SetValue(hcurrentColor.h);
        if (callback != null)
        {
            callback(currentColor);
        }
    }

    void UpdateRGB()
    {
        // "f0" formats each 0..1 channel scaled to 0..255 with no decimal places.
        rInp.text = ((currentColor.r * 255f).ToString("f0"));
        gInp.text = ((currentColor.g * 255f).ToString("f0"));
        bInp.text = ((currentColor.b * 255f).ToString("f0"));
    }


    /// <summary>
    /// Each HSB slider changes one component of hcurrentColor and derives currentColor from it; the
    /// first movement starts ChangingColor so the down and up callbacks bracket the drag.
    /// </summary>
    public void OnSaturationChange(float _f)
    {
        if (!changingColor)
        {
            StartCoroutine(ChangingColor());
        }
        hcurrentColor.s = _f;
        currentColor = hcurrentColor.ToColor();
        UpdateHexText();
        UpdateRGB();
        UpdateImages();
        if (callback != null)
        {
            callback(currentColor);
        }
    }

    public void OnBrightnessChange(float _f)
    {
        if (!changingColor)
        {
            StartCoroutine(ChangingColor());
        }
        hcurrentColor.b = _f;
        currentColor = hcurrentColor.ToColor();
        UpdateHexText();
        UpdateRGB();
        UpdateImages();
        if (callback != null)
        {
            callback(currentColor);
        }
    }

    public void OnHueChange(float _f)
    {
        if (!changingColor)
        {
            StartCoroutine(ChangingColor());
        }
        hcurrentColor.h = _f;
        currentColor = hcurrentColor.ToColor();
        UpdateHexText();
        UpdateRGB();
        UpdateImages();
        if (callback != null)
        {
            callback(currentColor);
        }
    }


    /// <summary>
    /// onClose is invoked before StartClose sets it and callback to null.
    /// </summary>
    public void Close()
    {
        if (onClose != null)
        {
            onClose();
        }
        StartClose();
    }

    public void StartClose()
    {
        onClose = null;
        callback = null;
        // Resetting to table 0 hides the table list and the search box, so the panel reopens on
        // the saved colors.
        OnChangeCurrentTable(0);
        colorPickerObject.SetActive(false);
    }

    /// <summary>
    /// A swatch click counts as a complete change. oldCol's alpha is set to the swatch alpha
    /// because ApplyColor reports oldCol.a to callback; this also changes the alpha that
    /// ApplyOldColor later restores.
    /// </summary>
    public void ApplyColorFromImage(Image _img)
    {
        if (_img != null)
        {
            OnStartChangeColor();
            oldCol.a = _img.color.a;
            ApplyColor(_img.color);
            OnEndChangeColor();
        }
    }

    public void ApplyOldColor()
    {
        ApplyColor(oldCol);
    }

    public void OnDragPicker()
    {
        // The mouse position is converted into the field's local space and clamped to 0..size.
        // Brightness is y/height and saturation is x/width: a local point (150, 40) in a 200 by 80
        // field gives s 0.75 and b 0.5. The hue already stored is kept.
        Vector3 pos = pickerField.InverseTransformPoint(InputVCR.handler.mousePosition);
        pos.x = Mathf.Clamp(pos.x, 0, pickerField.rect.width);
        pos.y = Mathf.Clamp(pos.y, 0, pickerField.rect.height);
        hcurrentColor.b = pos.y / pickerField.rect.height;
        hcurrentColor.s = pos.x / pickerField.rect.width;
        currentColor = hcurrentColor.ToColor();
        UpdateHexText();
        UpdatePositions(false);
        UpdateRGB();
        UpdateImages();
        if (callback != null)
        {
            callback(currentColor);
        }
    }

    public void ApplyColor(Color _col)
    {
        currentColor = _col;
        UpdatePositions();
        UpdateHexText();
        UpdateRGB();
        UpdateImages();
        hueSlider.SetValue(hcurrentColor.h);
        if (callback != null)
        {
            // currentColor keeps _col's alpha, but callback gets oldCol's alpha.
            callback(new Color(currentColor.r, currentColor.g, currentColor.b, oldCol.a));
        }
    }

    public void OnStartChangeColor()
    {
        startColor = currentColor;
        if(onMouseDownCallback != null)
        {
            onMouseDownCallback();
        }
        // A static flag stays set from the start of a change to its end, where OnEndChangeColor
        // clears it.
        FloatInputUIHelper.SliderOrColorChangeInProcess = true;
    }

    public void OnEndChangeColor()
    {
        if (onMouseUpCallback != null)
        {
            onMouseUpCallback(currentColor);
        }
        FloatInputUIHelper.SliderOrColorChangeInProcess = false;
    }
    #region Colors

    /// <summary>
    /// Destroys the previous swatches and clones the prefab under its own parent for all 18 slots.
    /// Only the first list.Count slots are colored; the rest stay as prefab clones with no color
    /// sent.
    /// </summary>
    void UpdateSavedColors()
    {
        if (savedColorsButtons != null)
        {
            for (int i = 0; i < savedColorsButtons.Count; i++)
            {
                Destroy(savedColorsButtons[i]);
            }
        }
        savedColorsButtons = new List<GameObject>();
        List<Color> list = UserSettings.savedColors;
        for (int i = 0; i < 18; i++)
        {
            GameObject buttonObjectClone = Instantiate(savedColorPrefab, savedColorPrefab.transform.parent);
            buttonObjectClone.SetActive(true);
            savedColorsButtons.Add(buttonObjectClone);
            if (i < list.Count)
            {
                buttonObjectClone.SendMessage("SetTextureColorWithNameAndEnable", new KeyValuePair<string, Color>("Image", list[i]));
            }
        }
    }

    public void SaveCurrentColor()
    {
        List<Color> list = UserSettings.savedColors;
        if (list == null)
        {
            list = new List<Color>();
        }
        // Saving is refused once every slot holds a color, so the stored list never grows past the
        // slot count. The list is written back to UserSettings and the swatches rebuilt.
        if (list.Count < savedColorsButtons.Count)
        {
            list.Add(currentColor);
            UserSettings.savedColors = list;
            UpdateSavedColors();
        }
    }

    public void RemoveSavedColor(GameObject _g)
    {
        if (savedColorsButtons == null)
        {
            return;
        }
        // The clicked swatch is found by reference, and its index is the index removed from the
        // saved list.
        for (int i = 0; i < savedColorsButtons.Count; i++)
        {
            if (savedColorsButtons[i] == _g)
            {
                List<Color> list = UserSettings.savedColors;
                list.RemoveAt(i);
                UserSettings.savedColors = list;
                UpdateSavedColors();
                break;
            }
        }
    }

    #endregion Colors

    #region ColorTables
    public void CreateTablesList()
    {
        colorTables.ClearOptions();
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        // Option 0 is the translated "my colors" entry and option i + 1 is table i, which is why
        // OnChangeCurrentTable subtracts one.
        options.Add(new TMP_Dropdown.OptionData(LanguageManager.GetTranslateWord("my colors")));
        for (int i = 0; i < ColorTablesManager.handler.tables.Count; i++)
        {
            options.Add(new TMP_Dropdown.OptionData(ColorTablesManager.handler.tables[i].caption));
        }
        colorTables.AddOptions(options);
        colorTables.SetValue(0);
    }

    public void OnChangeCurrentTable(int _num)
    {
        // Index 0 shows the saved colors and hides the table list and search box. Any other index
        // rebuilds the items for tables[_num - 1].
        myColorsParent.SetActive(_num == 0);
        colorTablesParent.SetActive(_num != 0);
        colorSearch.gameObject.SetActive(_num != 0);
        if (_num == 0)
        {
            return;
        }
        ClearCurrentTableColors();

        ColorTablesManager.ColorTable curTable = ColorTablesManager.handler.tables[_num - 1];
        for (int i = 0; i < curTable.colors.Count; i++)
        {
            GameObject item = Instantiate(colorItem, colorItem.transform.parent);
            item.SetActive(true);
            item.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("Caption", curTable.colors[i].name), SendMessageOptions.DontRequireReceiver);
            item.BroadcastMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Item", curTable.colors[i].color), SendMessageOptions.DontRequireReceiver);
            // A tooltip is added only for entries with a non-empty caption, which is used as its
            // translation key.
            if (!string.IsNullOrEmpty(curTable.colors[i].caption))
            {
                item.AddComponent<TooltipSetter>().translate_key = curTable.colors[i].caption;
            }
            currentTableColors.Add(item, curTable.colors[i]);
        }
    }

    void ClearCurrentTableColors()
    {
        // The first call only creates the dictionary, since no items exist yet.
        if (currentTableColors == null)
        {
            currentTableColors = new Dictionary<GameObject, ColorTablesManager.ColorItem>();
            return;
        }
        foreach (GameObject g in currentTableColors.Keys)
        {
            Destroy(g);
        }
        currentTableColors = new Dictionary<GameObject, ColorTablesManager.ColorItem>();
    }

    public void CancelSearch()
    {
        colorSearch.text = "";
        // Invoking onEndEdit with an empty string makes its listeners run the search for "", which
        // shows every item again.
        colorSearch.onEndEdit.Invoke("");
    }

    public void OnSearchChange(string _s)
    {
        clearSearchButton.SetActive(!string.IsNullOrEmpty(_s));
    }

    /// <summary>
    /// An empty query shows all items and hides the no-results notice. Otherwise, an item stays
    /// visible if its caption or name contains the query, ignoring case ("ed" matches "Red"), and
    /// emptySearch appears when nothing matches.
    /// </summary>
    public void OnSearch(string _s)
    {
        if (string.IsNullOrEmpty(_s))
        {
            emptySearch.SetActive(false);
            foreach (GameObject g in currentTableColors.Keys)
            {
                g.SetActive(true);
            }
            return;
        }
        bool hasItems = false;
        string searchString = _s.ToLower();
        foreach (GameObject g in currentTableColors.Keys)
        {
            if (currentTableColors[g].caption.ToLower().Contains(searchString) || currentTableColors[g].name.ToLower().Contains(searchString))
            {
                hasItems = true;
                g.SetActive(true);
            }
            else
            {
                g.SetActive(false);
            }
        }
        emptySearch.SetActive(!hasItems);
    }

    void UpdateTableHeight()
    {
        // Screen height is divided by the interface scale and 442 is subtracted: 1080 / 1.5 - 442
        // gives 278.
        tableLE.preferredHeight = (float)Screen.height / GLobalUI.InterfaceScale - 442f;
    }

    #endregion ColorTables

    #endregion --methods--
}
