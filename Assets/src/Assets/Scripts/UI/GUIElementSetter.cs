/*
 * Gives other code one-call setters for the UI elements under this GameObject: texts, TextMeshPro
 * texts, images, input fields, toggles, dropdowns, layout elements and transforms. There are two
 * ways of finding targets. Some setters look names up in dictionaries that CheckCollect fills at
 * most once, from Awake or from their first use. The rest scan the whole subtree on each call and
 * touch every element whose name matches. The step methods work on an input field on this same
 * GameObject: they apply modifier-key and metric scaling, rewrite the text, and in the submit
 * variants raise its edit events.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using UI = UnityEngine.UI;

public class GUIElementSetter : MonoBehaviour
{
    /// <summary>
    /// When true, SetupFloatField divides each step by MetricSystemManager.MetricCoef. It then
    /// formats whole numbers in Millimeters mode and at most two decimals otherwise.
    /// </summary>
    public bool shoulCheckMetricSystem = true;

    /// <summary>
    /// These dictionaries are keyed by GameObject name. When several children share a name, only
    /// the first one found is stored. They stay empty unless shouldCollectElements was true when
    /// CheckCollect first ran, and the name-keyed setters then do nothing.
    /// </summary>
    public Dictionary<string, Button> buttons = new Dictionary<string, Button>();
    public Dictionary<string, UI.Text> texts = new Dictionary<string, UI.Text>();
    public Dictionary<string, TextMeshProUGUI> tmpTexts = new Dictionary<string, TextMeshProUGUI>();
    public Dictionary<string, Image> images = new Dictionary<string, Image>();
    public Dictionary<string, UI.InputField> inputs = new Dictionary<string, UI.InputField>();

    /// <summary>
    /// This is read only once: CheckCollect sets collected even when collection is skipped, so
    /// turning this on after Awake has no effect.
    /// </summary>
    public bool shouldCollectElements = false;


    /// <summary>
    /// CheckField fills these lazily from this GameObject itself, not from its children.
    /// </summary>
    UI.InputField field;
    TMP_InputField tField;

    /// <summary>
    /// These are assigned in the inspector; the SetInteractable methods dereference them without a
    /// null check.
    /// </summary>
    [SerializeField] private PopToggle cutToggle;
    [SerializeField] private PopToggle lightToggle;
    [SerializeField] private PopToggle lockToggle;
    [SerializeField] private PopToggle visibleToggle;

    bool collected = false;


    private void Awake()
    {
        CheckCollect();
    }

    /// <summary>
    /// Passing true to GetComponentsInChildren includes inactive children, so hidden elements are
    /// indexed too. The root's own components are included as well.
    /// </summary>
    private void CollectElements()
    {
        if (!shouldCollectElements)
        {
            return;
        }

        foreach (UI.Button b in gameObject.GetComponentsInChildren<UI.Button>(true))
        {
            if (b != null)
            {
                if (!buttons.ContainsKey(b.name))
                    buttons.Add(b.name, b);
            }
        }

        foreach (UI.Text t in gameObject.GetComponentsInChildren<UI.Text>(true))
        {
            if (t != null)
            {
                if (!texts.ContainsKey(t.name))
                    texts.Add(t.name, t);
            }
        }
        foreach (TextMeshProUGUI t in gameObject.GetComponentsInChildren<TextMeshProUGUI>(true))
        {
            if (t != null)
            {
                if (!tmpTexts.ContainsKey(t.name))
                    tmpTexts.Add(t.name, t);
            }
        }

        foreach (UI.Image img in gameObject.GetComponentsInChildren<UI.Image>(true))
        {
            if (img != null)
            {
                if (!images.ContainsKey(img.name))
                    images.Add(img.name, img);
            }
        }

        foreach (UI.InputField i in gameObject.GetComponentsInChildren<UI.InputField>(true))
        {
            if (i != null)
            {
                if (!inputs.ContainsKey(i.name))
                    inputs.Add(i.name, i);
            }
        }
    }

    /// <summary>
    /// The same flag drives interactivity and visibility, so false hides the toggle entirely
    /// instead of greying it out.
    /// </summary>
    public void SetInteractableCutToggle(bool value)
    {
        cutToggle.interactable = value;
        cutToggle.gameObject.SetActive(value);
    }

    public void SetInteractableLightToggle(bool value)
    {
        lightToggle.interactable = value;
        lightToggle.gameObject.SetActive(value);
    }

    public void SetInteractableLockToggle(bool value)
    {
        lockToggle.interactable = value;
        lockToggle.gameObject.SetActive(value);
    }

    public void SetInteractableVisibleToggle(bool value)
    {
        visibleToggle.interactable = value;
        visibleToggle.gameObject.SetActive(value);
    }

    /// <summary>
    /// The guard means children added after the first collection are never indexed; only the
    /// scanning setters reach them.
    /// </summary>
    private void CheckCollect()
    {
        if (collected)
            return;
        CollectElements();
        collected = true;
    }

    /// <summary>
    /// Every Text and TextMeshProUGUI in the subtree, inactive ones included, receives the same
    /// string.
    /// </summary>
    public void SetText_GES(string _text)
    {
        var txts = GetComponentsInChildren<UI.Text>(true);
        foreach (var t in txts)
            if (t != null)
                t.text = _text;
        var txts2 = GetComponentsInChildren<TextMeshProUGUI>(true);
        foreach (var t in txts2)
            t.text = _text;
    }

    /// <summary>
    /// Only legacy Text is resized; TextMeshPro font sizes are left unchanged.
    /// </summary>
    public void SetTextSize(int _size)
    {
        var txts = GetComponentsInChildren<UI.Text>(true);
        foreach (var t in txts)
            if (t != null)
                t.fontSize = _size;
    }

    /// <summary>
    /// Matching scans the subtree rather than the dictionary, so every element with that name is
    /// coloured, not just the first one.
    /// </summary>
    public void SetTextColorWithName(KeyValuePair<string, Color> pair)
    {
        var txts = GetComponentsInChildren<UI.Text>(true);
        foreach (var t in txts)
            if (t != null && t.name.Equals(pair.Key))
                t.color = pair.Value;
        var txts2 = GetComponentsInChildren<TextMeshProUGUI>(true);
        for (int i = 0; i < txts2.Length; i++)
            if (txts2[i].name.Equals(pair.Key))
                txts2[i].color = pair.Value;
    }

    /// <summary>
    /// Builds a sprite over the whole texture and hands it to the Sprite overload. A null texture
    /// throws on t.width; that exception is logged as a warning, and the images keep their sprites.
    /// </summary>
    public void SetTexture(Texture2D t)
    {
        try
        {
            Sprite s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(t.width * 0.5f, t.height * 0.5f));
            SetTexture(s);
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Create sprite error: " + ex.Message);
        }
    }

    /// <summary>
    /// Colours every Image in the subtree, backgrounds and icons alike.
    /// </summary>
    public void SetTextureColor(Color _c)
    {
        var imgs = GetComponentsInChildren<UI.Image>(true);
        foreach (var img in imgs)
            if (img != null)
                img.color = _c;
    }

    public void SetTextureColorWithName(KeyValuePair<string, Color> _p)
    {
        var imgs = GetComponentsInChildren<UI.Image>(true);
        foreach (var img in imgs)
            if (img != null && img.name.Equals(_p.Key))
                img.color = _p.Value;
    }

    /// <summary>
    /// Activating only the image's own GameObject leaves it hidden if an ancestor is inactive.
    /// </summary>
    public void SetTextureColorWithNameAndEnable(KeyValuePair<string, Color> _p)
    {
        var imgs = GetComponentsInChildren<UI.Image>(true);
        foreach (var img in imgs)
            if (img != null && img.name.Equals(_p.Key))
            {
                img.color = _p.Value;
                img.gameObject.SetActive(true);
            }
    }

    /// <summary>
    /// A null sprite is assigned as is, which clears every image.
    /// </summary>
    public void SetTexture(Sprite _tex)
    {
        var imgs = GetComponentsInChildren<UI.Image>(true);
        foreach (var img in imgs)
            if (img != null)
                img.sprite = _tex;
    }

    /// <summary>
    /// Unlike SetTexture(Sprite), a null sprite returns early, so the matching images keep their
    /// current sprite.
    /// </summary>
    public void SetSpriteToImage(KeyValuePair<string, Sprite> pair)
    {
        if (pair.Value == null)
            return;
        var imgs = GetComponentsInChildren<UI.Image>(true);
        foreach (var img in imgs)
            if (img != null && img.name.Equals(pair.Key))
                img.sprite = pair.Value;
    }

    /// <summary>
    /// Because this uses the dictionaries, only the first-collected Text and the first TMP text
    /// with that name change. Both are updated when both exist.
    /// </summary>
    public void SetTextWithName(KeyValuePair<string, string> pair)
    {
        CheckCollect();
        if (texts.ContainsKey(pair.Key) && texts[pair.Key] != null)
            texts[pair.Key].text = pair.Value;
        if (tmpTexts.ContainsKey(pair.Key) && tmpTexts[pair.Key] != null)
            tmpTexts[pair.Key].text = pair.Value;
    }

    /// <summary>
    /// Gets or adds a TextTranslationSetter on the target, sets its key and asks it to translate.
    /// The component stays attached, so later calls reuse it. toUpperCase is not touched here, so a
    /// component set by SetTextWithKeyUpper keeps its earlier value.
    /// </summary>
    public void SetTextWithKey(KeyValuePair<string, string> pair)
    {
        CheckCollect();
        if (texts.ContainsKey(pair.Key) && texts[pair.Key] != null)
        {
            TextTranslationSetter tts = texts[pair.Key].gameObject.GetComponent<TextTranslationSetter>();
            if (tts == null)
                tts = texts[pair.Key].gameObject.AddComponent<TextTranslationSetter>();
            if (tts != null)
            {
                tts.translate_key = pair.Value;
                tts.GetTranslation();
            }
        }
        if (tmpTexts.ContainsKey(pair.Key) && tmpTexts[pair.Key] != null)
        {
            TextTranslationSetter tts = tmpTexts[pair.Key].gameObject.GetComponent<TextTranslationSetter>();
            if (tts == null)
                tts = tmpTexts[pair.Key].gameObject.AddComponent<TextTranslationSetter>();
            if (tts != null)
            {
                tts.translate_key = pair.Value;
                tts.GetTranslation();
            }
        }
    }

    /// <summary>
    /// This is the same as SetTextWithKey, except that toUpperCase is set before GetTranslation
    /// runs.
    /// </summary>
    public void SetTextWithKeyUpper(KeyValuePair<string, string> pair)
    {
        CheckCollect();
        if (texts.ContainsKey(pair.Key) && texts[pair.Key] != null)
        {
            TextTranslationSetter tts = texts[pair.Key].gameObject.GetComponent<TextTranslationSetter>();
            if (tts == null)
                tts = texts[pair.Key].gameObject.AddComponent<TextTranslationSetter>();
            if (tts != null)
            {
                tts.translate_key = pair.Value;
                tts.toUpperCase = true;
                tts.GetTranslation();
            }
        }
        if (tmpTexts.ContainsKey(pair.Key) && tmpTexts[pair.Key] != null)
        {
            TextTranslationSetter tts = tmpTexts[pair.Key].gameObject.GetComponent<TextTranslationSetter>();
            if (tts == null)
                tts = tmpTexts[pair.Key].gameObject.AddComponent<TextTranslationSetter>();
            if (tts != null)
            {
                tts.translate_key = pair.Value;
                tts.toUpperCase = true;
                tts.GetTranslation();
            }
        }
    }

    /// <summary>
    /// This scans the subtree, so every legacy or TMP text with the name is updated, including ones
    /// that were never collected.
    /// </summary>
    public void SetAllTextsWithName(KeyValuePair<string, string> pair)
    {
        CheckCollect();

        var txts = gameObject.GetComponentsInChildren<UI.Text>(true);
        for (int i = 0; i < txts.Length; i++)
        {
            if (txts[i].gameObject.name.Equals(pair.Key))
                txts[i].text = pair.Value;
        }
        var txts2 = gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);
        for (int i = 0; i < txts2.Length; i++)
        {
            if (txts2[i].name.Equals(pair.Key))
                txts2[i].text = pair.Value;
        }
    }

    /// <summary>
    /// Only legacy InputFields are matched; a TMP_InputField with that name is ignored.
    /// </summary>
    public void SetInputTextWithName(KeyValuePair<string, string> pair)
    {
        CheckCollect();

        var txts = gameObject.GetComponentsInChildren<UI.InputField>(true);
        for (int i = 0; i < txts.Length; i++)
        {
            if (txts[i].gameObject.name.Equals(pair.Key))
                txts[i].text = pair.Value;
        }
    }

    /// <summary>
    /// This looks only in the legacy Text dictionary; TMP texts are not reached.
    /// </summary>
    public void SetTextWithNameAnEnable(KeyValuePair<string, string> pair)
    {
        CheckCollect();

        if (texts.ContainsKey(pair.Key) && texts[pair.Key] != null)
        {
            texts[pair.Key].text = pair.Value;
            texts[pair.Key].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// This scanning variant sets the text and activates every matching Text object.
    /// </summary>
    public void SetAllTextsWithNameAnEnable(KeyValuePair<string, string> pair)
    {
        var txts = gameObject.GetComponentsInChildren<UI.Text>(true);
        for (int i = 0; i < txts.Length; i++)
        {
            if (txts[i].gameObject.name.Equals(pair.Key))
            {
                txts[i].text = pair.Value;
                txts[i].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Each dropdown whose name matches has its value applied through Extensions.SetValue.
    /// </summary>
    public void SetDropdownWithNameValue(KeyValuePair<string, int> _p)
    {
        var d = GetComponentsInChildren<UI.Dropdown>(true);
        foreach (var dd in d)
            if (dd != null && dd.name.Equals(_p.Key))
                Extensions.SetValue(dd, _p.Value);
    }

    /// <summary>
    /// GetComponentsInChildren also returns this object's own Transform, so a matching name can
    /// deactivate the setter's root.
    /// </summary>
    public void ActivateObjectWithName(KeyValuePair<string, bool> pair)
    {
        var objs = gameObject.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < objs.Length; i++)
        {
            if (objs[i].name.Equals(pair.Key))
                objs[i].gameObject.SetActive(pair.Value);
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the array stays valid during the loop.
    /// Descendants of a destroyed match go with it.
    /// </summary>
    public void DestroyAllObjectsWithName(string _name)
    {
        var objs = gameObject.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < objs.Length; i++)
        {
            if (objs[i].name.Equals(_name))
                Destroy(objs[i].gameObject);
        }
    }

    /// <summary>
    /// This goes through Extensions.SetValue; SetToggleFullWithName assigns isOn directly.
    /// </summary>
    public void SetToggleWithName(KeyValuePair<string, bool> pair)
    {
        var toggles = gameObject.GetComponentsInChildren<UI.Toggle>(true);
        for (int i = 0; i < toggles.Length; i++)
        {
            if (toggles[i].name.Equals(pair.Key))
                Extensions.SetValue(toggles[i], pair.Value);
        }
    }

    /// <summary>
    /// Assigning isOn goes through Toggle's setter, which raises onValueChanged when the value
    /// actually changes.
    /// </summary>
    public void SetToggleFullWithName(KeyValuePair<string, bool> pair)
    {
        var toggles = gameObject.GetComponentsInChildren<UI.Toggle>(true);
        for (int i = 0; i < toggles.Length; i++)
        {
            if (toggles[i].name.Equals(pair.Key))
                toggles[i].isOn = (pair.Value);
        }
    }

    /// <summary>
    /// The int width is widened to float for LayoutElement.preferredWidth.
    /// </summary>
    public void SetLayOutPrefWidth(KeyValuePair<string, int> pair)
    {
        var layouts = gameObject.GetComponentsInChildren<UI.LayoutElement>(true);
        for (int i = 0; i < layouts.Length; i++)
        {
            if (layouts[i].name.Equals(pair.Key))
                layouts[i].preferredWidth = pair.Value;
        }
    }

    /// <summary>
    /// The try/catch logs any exception thrown while assigning, instead of letting it propagate to
    /// the caller.
    /// </summary>
    public void SetSpriteWithName(KeyValuePair<string, Sprite> pair)
    {
        CheckCollect();
        if (images.ContainsKey(pair.Key) && images[pair.Key] != null)
        {
            try
            {
                images[pair.Key].sprite = pair.Value;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Create sprite error: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// The sprite is built over the full texture. If the texture is null, t.width throws and the
    /// warning is logged; the image's sprite is then unchanged.
    /// </summary>
    public void SetTextureWithName(KeyValuePair<string, Texture2D> pair)
    {
        CheckCollect();
        if (images.ContainsKey(pair.Key) && images[pair.Key] != null)
        {
            try
            {
                Texture2D t = pair.Value;
                Sprite s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(t.width * 0.5f, t.height * 0.5f));
                images[pair.Key].sprite = s;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Create sprite error: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// The as-cast yields null for any Texture that is not a Texture2D, such as a RenderTexture.
    /// The next line then throws, and the exception is only logged.
    /// </summary>
    public void SetTextureWithName(KeyValuePair<string, Texture> pair)
    {
        CheckCollect();
        if (images.ContainsKey(pair.Key) && images[pair.Key] != null)
        {
            try
            {
                Texture2D t = pair.Value as Texture2D;
                Sprite s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(t.width * 0.5f, t.height * 0.5f));
                images[pair.Key].sprite = s;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Create sprite error: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// SetActive comes after Sprite.Create, so a failed conversion leaves the image inactive as
    /// well as unchanged.
    /// </summary>
    public void SetTextureWithNameAndEnable(KeyValuePair<string, Texture> pair)
    {
        CheckCollect();
        if (images.ContainsKey(pair.Key) && images[pair.Key] != null)
        {
            try
            {
                Texture2D t = pair.Value as Texture2D;
                Sprite s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(t.width * 0.5f, t.height * 0.5f));
                images[pair.Key].sprite = s;
                images[pair.Key].gameObject.SetActive(true);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Create sprite error: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// The native pixel size is applied first, then the image is recentred on its anchors.
    /// </summary>
    public void SetImageNativeSize(string _image)
    {
        CheckCollect();

        if (images.ContainsKey(_image) && images[_image] != null)
        {
            images[_image].SetNativeSize();
            images[_image].rectTransform.anchoredPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Nested CanvasGroups multiply their alphas. Two nested groups both set to 0.5 therefore show
    /// their inner content at 0.25.
    /// </summary>
    public void SetCGAlpha(float _alpha)
    {
        var cgrps = GetComponentsInChildren<CanvasGroup>(true);
        foreach (var cg in cgrps)
            cg.alpha = _alpha;
    }

    public void SetTransvormScale(KeyValuePair<string, Vector3> _pair)
    {
        var objs = gameObject.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < objs.Length; i++)
        {
            if (objs[i].name.Equals(_pair.Key))
                objs[i].localScale = _pair.Value;
        }
    }

    /// <summary>
    /// Alt divides the step by ten and keeps its magnitude between 1 and 10000. For example, 25
    /// becomes 2 and -5 becomes -1. Shift multiplies it by ten, and Alt wins when both are held.
    /// Text that does not parse as an int is left alone. onEndEdit is raised without the listener
    /// check that the float variant makes.
    /// </summary>
    public void ChangeIntFieldWithSubmit(int step)
    {
        if (!CheckField())
            return;

        if (HotKeysManager.AltDown)
            step = ((int)Mathf.Sign(step)) * Mathf.Clamp(Mathf.Abs(step) / 10, 1, 10000);
        else if (HotKeysManager.ShiftDown)
            step *= 10;

        // When both kinds of field sit on the object, SetupIntField writes to both. The second
        // block then parses the already-stepped text and adds the step again.
        int val = 0;
        if (field != null && int.TryParse(field.text, out val))
        {
            SetupIntField(val, step);
            field.onEndEdit.Invoke(field.text);
        }

        if (tField != null && int.TryParse(tField.text, out val))
        {
            SetupIntField(val, step);
            tField.onEndEdit.Invoke(tField.text);
        }
    }

    /// <summary>
    /// This plain variant ignores modifier keys and raises no events.
    /// </summary>
    public void ChangeIntField(int step)
    {
        if (!CheckField())
            return;

        int val = 0;
        if (field != null && int.TryParse(field.text, out val))
        {
            SetupIntField(val, step);
        }

        if (tField != null && int.TryParse(tField.text, out val))
        {
            SetupIntField(val, step);
        }
    }

    /// <summary>
    /// The new value is written to every field that is present; only the legacy field gets the
    /// extra true argument for Extensions.SetText.
    /// </summary>
    void SetupIntField(int val, int step)
    {
        val += step;
        if (field != null)
            Extensions.SetText(field, val.ToString(), true);
        if (tField != null)
            Extensions.SetText(tField, val.ToString());
    }

    /// <summary>
    /// There is no modifier scaling here, but SetupFloatField still applies the metric division.
    /// </summary>
    public void ChangeFloatField(float step)
    {
        if (!CheckField())
            return;

        float val = 0;
        if (field != null && float.TryParse(field.text, out val))
        {
            SetupFloatField(val, step);
        }

        if (tField != null && float.TryParse(tField.text, out val))
        {
            SetupFloatField(val, step);
        }
    }

    /// <summary>
    /// Alt scales the step by 0.1 and Shift by 10. GetPersistentEventCount counts only
    /// inspector-wired listeners, so listeners added with AddListener alone never cause these
    /// events to be raised.
    /// </summary>
    public void ChangeFloatFieldWithSubmit(float step)
    {
        if (!CheckField())
            return;

        if (HotKeysManager.AltDown)
            step *= 0.1f;
        else if (HotKeysManager.ShiftDown)
            step *= 10;

        float val = 0;
        if (field != null && float.TryParse(field.text, out val))
        {
            SetupFloatField(val, step);

            if (field.onEndEdit.GetPersistentEventCount() > 0)
                field.onEndEdit.Invoke(field.text);
            if (field.onSubmit.GetPersistentEventCount() > 0)
                field.onSubmit.Invoke(field.text);
        }

        if (tField != null && float.TryParse(tField.text, out val))
        {
            SetupFloatField(val, step);
            if (tField.onEndEdit.GetPersistentEventCount() > 0)
                tField.onEndEdit.Invoke(tField.text);
            if (tField.onSubmit.GetPersistentEventCount() > 0)
                tField.onSubmit.Invoke(tField.text);
        }
    }

    /// <summary>
    /// As an example, with a MetricCoef of 10 a step of 1 becomes 0.1. Millimeters mode formats
    /// with "f0", so 12.6 shows as "13"; otherwise "0.##" turns 1.50 into "1.5". The next step
    /// parses this rounded text, so the rounding carries forward.
    /// </summary>
    void SetupFloatField(float val, float step)
    {
        if (shoulCheckMetricSystem)
            step /= MetricSystemManager.MetricCoef;
        val += step;
        if (field != null)
            Extensions.SetText(field, val.ToString(shoulCheckMetricSystem && MetricSystemManager.MetricSystem == MetricType.Millimeters ? "f0" : "0.##"), true);
        if (tField != null)
            Extensions.SetText(tField, val.ToString(shoulCheckMetricSystem && MetricSystemManager.MetricSystem == MetricType.Millimeters ? "f0" : "0.##"));
    }

    /// <summary>
    /// Only the local position is reset; rotation and scale keep their values.
    /// </summary>
    public void ResetPosition()
    {
        transform.localPosition = Vector3.zero;
    }


    /// <summary>
    /// Both components are looked up on this GameObject while still null. If neither exists, or if
    /// any present one is not interactable, this returns false and the calling step method does
    /// nothing.
    /// </summary>
    bool CheckField()
    {
        if (field == null)
            field = GetComponent<UI.InputField>();
        if (tField == null)
            tField = GetComponent<TMP_InputField>();

        if (field == null && tField == null)
            return false;

        if (field != null && !field.interactable)
            return false;

        if (tField != null && !tField.interactable)
            return false;

        return true;
    }
}
