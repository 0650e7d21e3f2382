/*
 * Toggle that reflects its boolean state on a child named Graphic through the
 * toggle_graphic_active class, and can bind its first Label to a translation key. One Init builds
 * through the base class from an asset; the other adopts an existing element and wires its click
 * handler itself.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class PSimpleToggle : PToggleController
{
    public VisualElement graphic;
    public Label caption;

    public void Init(VisualElement _parent, VisualTreeAsset _myAsset, bool _val = false, System.Action<bool> _onValueChanged = null, string _textKey = "")
    {
        base.Init(_parent, _myAsset, _val, _onValueChanged);
        if (!string.IsNullOrEmpty(_textKey))
        {
            // Only the first Label under main gets bound, and only when a key is given.
            caption = main.Q<Label>();
            if(caption != null)
            {
                UITTranslationsManager.BindLabel(caption, _textKey);
            }
        }
        graphic = main.Q("Graphic");
    }

    public void Init(VisualElement _main, bool _val = false, System.Action<bool> _onValueChanged = null, string _textKey = "")
    {
        main = _main;
        graphic = main.Q("Graphic");
        onValueChanged += _onValueChanged;
        main.AddManipulator(new Clickable(OnChange));
        // Assigns the backing field directly instead of going through Value.
        m_value = _val;
        if (!string.IsNullOrEmpty(_textKey))
        {
            caption = main.Q<Label>();
            if (caption != null)
            {
                UITTranslationsManager.BindLabel(caption, _textKey);
            }
        }
    }

    public override void UpdateState()
    {
        base.UpdateState();
        // The class is added while Value is true and removed while it is false.
        graphic.EnableInClassList("toggle_graphic_active", Value);
    }
}
