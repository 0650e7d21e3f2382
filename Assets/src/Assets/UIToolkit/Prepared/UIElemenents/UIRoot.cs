/*
 * Base panel controller: Init instantiates the asset's "RootPanel" and keeps the catalog settings.
 * Show and Hide attach or detach that panel and raise the open and close callbacks, so Init must
 * come first.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class UIRoot
{
    public VisualElement main;
    public UITCatalogSettings catSettings;

    public Action onClose;
    public Action onOpen;
    public bool isShown;


    public virtual void Init(VisualTreeAsset _myAsset, UITCatalogSettings _catSettings)
    {
        main = _myAsset.Instantiate().Q<VisualElement>("RootPanel");
        catSettings = _catSettings;
    }


    /// <summary>
    /// onOpen fires before isShown becomes true, so open handlers still see false.
    /// </summary>
    public virtual void Show(VisualElement _root)
    {
        _root.Add(main);
        onOpen?.Invoke();
        isShown = true;
    }

    /// <summary>
    /// isShown is cleared before detaching, so close handlers already see false.
    /// </summary>
    public virtual void Hide()
    {
        isShown = false;
        main.RemoveFromHierarchy();
        onClose?.Invoke();
    }
}
