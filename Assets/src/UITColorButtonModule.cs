/*
 * Colour swatch module: the button shows currentColor, and clicking it opens a colour chooser.
 * Each pick updates the swatch and raises onChangeColor, and onEndChooseColor fires when the
 * chooser finishes.
 */
using System;


using UnityEngine;
using UnityEngine.UIElements;

public class UITColorButtonModule : UITObjCommonModule
{
    public Action<Color> onChangeColor;
    public Action<Color> onEndChooseColor;
    public Action onStartChangeColor;

    private Color color_local;
    /// <summary>
    /// Setting the value also repaints the swatch once colButton exists; before that, only the
    /// stored value changes.
    /// </summary>
    public Color currentColor 
    { 
        get => color_local; 
        set 
        {
            color_local = value;
            if (colButton != null)
            {
                colButton.style.backgroundColor = color_local;
            }
        }
    }

    public VisualElement colButton;

    public override void Init(VisualElement _parent)
    {
        // Repeated Init calls return early once inited is set, so the element tree is not
        // instantiated twice.
        if (inited)
            return;
        main = UXMLElements.DefaultElements.colorButtonModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
        base.Init(_parent);
    }

    private void GetElements()
    {
        UITTranslationsManager.BindLabel(main.Q<Label>("Caption"), "126_color");
        colButton = main.Q<VisualElement>("ColorButton");
        colButton.AddManipulator(new Clickable(OnColorButton));
    }

    public void Show(Color _color)
    {
        base.Show();
        currentColor = _color;
    }

    #region COLOR BUTTON

    /// <summary>
    /// The chooser starts from the current colour. Each pick is stored before onChangeColor fires,
    /// so handlers reading currentColor already see it.
    /// </summary>
    void OnColorButton()
    {
        POPColorChooser.CreateColorChooser(currentColor,
            (color) =>
            {
                currentColor = color;
                onChangeColor?.Invoke(currentColor);
            },
            () =>
            {
                onEndChooseColor?.Invoke(currentColor);
            });
    }
    #endregion
}
