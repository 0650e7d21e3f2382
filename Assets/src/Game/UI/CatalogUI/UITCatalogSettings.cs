/*
 * Holds the state that the catalog UI panels share: the user and team objects, the windows and
 * lists, the callbacks that other panels assign, and layout numbers such as list widths and lot
 * tile sizes. Init builds the windows once. A replacement counts as in progress exactly while
 * onChooseLot is assigned. GetBrandsLibs gathers the libraries other than the main one for brand
 * lists. SetIcon and SetTextureToIcon load an icon from a URL into an element's background.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class UITCatalogSettings
{
    /// <summary>
    /// True whenever a lot-choosing callback is assigned, and false again once onChooseLot is set
    /// back to null; UITCatsList reads it to hide the add-category button during a replacement.
    /// </summary>
    public bool ReplacementInProgress => onChooseLot != null;
    public UserObject userObject;
    public TeamObject teamObject;

    public LeftCatPanel leftCatPanel;

    public VisualElement draggedCategory;

    public VisualElement catParentIcon;

    public VisualElement catalogContentParent;

    public bool panelExpanded = false;

    public UITLotCard lotCard;

    public UITCategoryActions categoryMenu;

    public UITAddToCategoryWindow addToCategoryWindow;

    public UITUpladTexture uploadTextureWindow;

    public UITSortLotsWindow sortLotsWindow;

    public UITCatsList replMatsList;
    public UITCatsList brandsList;
    public UIRoot currentCatsList;

    public UITFreshLibList uITFreshLibList;

    public UITLiveSearchList liveSearch;

    public PInputField searchInput, replSearchInput, sharedSearchInput;

    public UITLotsList searchList, replacementsList;

    // Категории для Лотов в поиске и заменах.
    public UITCatsList replCatsList;

    public System.Action<UITLotElement, Category> moveLotToCat;
    public System.Action<Category> onUpdateCatLots;
    public System.Action<Lot> onChooseLot;

    public System.Action onCatsCloseCallback;
    public System.Action<List<FilterGroup>, string> filterLotsEvent;
    public float thinList = 267;
    public float wideList = 511;
    public int currentLotSize = 1;
    public bool draggingCategory = false;
    public int mainLibId = 0;
    /// <summary>
    /// Maps currentLotSize to pixels: 0 gives 242 and 2 gives 59, while 1 or any other value falls
    /// to the default case and gives 120.
    /// </summary>
    public int lotElementSizePixels
    {
        get
        {
            switch (currentLotSize)
            {
                case 0: return 242;
                default:
                case 1: return 120;
                case 2: return 59;
            }
        }
    }
    /// <summary>
    /// Returns null when the user or its catalog is missing. Otherwise it returns a new list of the
    /// non-hidden libraries whose id differs from mainLibId, followed by the extend libraries, all
    /// added through AddIfNotContains.
    /// </summary>
    public List<Library> GetBrandsLibs()
    {
        if (userObject == null || userObject.CatalogObject == null)
            return null;

        List<Library> result = new List<Library>();
        for (int i = 0; i < userObject.CatalogObject.Libraries.Length; i++)
        {
            if (userObject.CatalogObject.Libraries[i].id != mainLibId && !userObject.CatalogObject.Libraries[i].Hidden)
            {
                result.AddIfNotContains(userObject.CatalogObject.Libraries[i]);
            }
        }
        if (userObject.CatalogObject.ExtendLibraries != null)
        {
            foreach (Library lib in userObject.CatalogObject.ExtendLibraries)
            {
                result.AddIfNotContains(lib);
            }
        }
        return result;
    }
    /// <summary>
    /// Every window field starts as null, so this must run before lotCard, categoryMenu or the
    /// other windows are used.
    /// </summary>
    public void Init()
    {
        lotCard = new UITLotCard();
        categoryMenu = new UITCategoryActions();
        addToCategoryWindow = new UITAddToCategoryWindow();
        uploadTextureWindow = new UITUpladTexture();

        leftCatPanel = new LeftCatPanel();
        sortLotsWindow = new UITSortLotsWindow();
    }
    /// <summary>
    /// Coroutine. Activation happens before the URL check, so the element is shown even while its
    /// texture loads. A null or empty URL clears the background and ends at once. Otherwise it
    /// waits on LoadTexture, and the callback applies the result cast to Texture2D.
    /// </summary>
    public IEnumerator SetIcon(VisualElement element, string _iconURL, bool _activateElement = false)
    {
        if (_activateElement)
            element.SetVisible(true);
        if (string.IsNullOrEmpty(_iconURL))
        {
            SetTextureToIcon(element, null);
            yield break;
        }
        yield return LoadManager.LoadTexture(_iconURL, (t) => SetTextureToIcon(element, t as Texture2D));
    }
    public void SetTextureToIcon(VisualElement element, Texture2D _tex)
    {
        // A null texture sets the keyword None, which clears any earlier image. A loaded object
        // that is not a Texture2D also arrives here as null because of the as cast.
        element.style.backgroundImage = _tex != null ? new StyleBackground(_tex) : new StyleBackground(StyleKeyword.None);
    }
}
