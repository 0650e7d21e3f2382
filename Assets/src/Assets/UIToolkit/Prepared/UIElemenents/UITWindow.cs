/*
 * Collapsible, closable window built from the shared window prefab. Init wires the caption's
 * collapse and close buttons and registers the window with the right screen-area controller.
 * Collapsing hides the scroll view and swaps the caption icon's minimize and maximize classes.
 * Showing is handed to the controller, which hides every other registered window.
 */
using UnityEngine;
using UnityEngine.UIElements;


public class UITWindow: IScreenAreaWindow
{
    public VisualElement parent;
    public VisualElement main;
    public VisualElement captionBlok;
    public VisualElement collapseIcon;
    public VisualElement captionIcon;
    public Label caption;
    public PIconButton collapseButton;
    public PIconButton closeWindowButton;
    public ScrollView scrollView;
    bool collapsed = false;
    /// <summary>
    /// Requires Init, since it uses scrollView and collapseIcon. The icon shows "minimize-16" while
    /// expanded and "maximize-16" while collapsed.
    /// </summary>
    public bool Collapsed
    {
        get => collapsed;
        set
        {
            collapsed = value;
            scrollView.SetVisible(!collapsed);


            collapseIcon.EnableInClassList("minimize-16", !collapsed);
            collapseIcon.EnableInClassList("maximize-16", collapsed);
        }
    }

    private bool inited = false;

    public virtual void Init(VisualElement _parent)
    {
        if (inited)
            return;
        main = UXMLElements.DefaultElements.windowPrefab.Instantiate().Q<VisualElement>("RootPanel");
        captionBlok = main.Q<VisualElement>("CaptionBlok");

        parent = _parent;
      
        caption = captionBlok.Q<Label>();
        captionIcon = captionBlok.Q<VisualElement>("icon");

        collapseButton = captionBlok.Q<PIconButton>("collapse-main");
        collapseButton.clicked += () => Collapsed = !Collapsed;
        collapseIcon = collapseButton.Q<VisualElement>("icon");

        closeWindowButton = captionBlok.Q<PIconButton>("close-main");
        closeWindowButton.clicked += HideWindow;

        scrollView = main.Q<ScrollView>();
        
        UITMain.RightScreenAreaController.RegistryWindow(this);
    }



    /// <summary>
    /// Only detaches main from the tree, so the window stays registered and can be shown again.
    /// </summary>
    public virtual void HideWindow()
    {
        main.RemoveFromHierarchy();
    }


    /// <summary>
    /// Only asks the controller to hide the other windows; main is not added to the hierarchy here.
    /// </summary>
    protected void ShowWindow()
    {
        UITMain.RightScreenAreaController.HideAllEcept(this);
    }
}
