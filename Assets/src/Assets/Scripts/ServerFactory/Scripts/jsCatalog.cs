/*
 * Data types for the object catalog and their conversion to and from the P-prefixed types of
 * ProtoBaseData. category builds a nested category tree from a decoded JSON hashtable. jsLot,
 * presetItem, langItem, propItem and jsEnvironment each copy fields one by one into and back out
 * of their P-type.
 */
using ProtoBaseData;
using ProtoBuf;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class category : jsCatalog
{
    public string lotsId = string.Empty;
    public string libLogo = string.Empty;
    public string modifiers = string.Empty;
    public string libName = "";
    public Library lib;
    public List<string> lotIds;
    public List<lot> lots;
    public bool isLibrary;
    public int lotsCount;
    public int libID;

    public category()
    {
    }
    /// <summary>
    /// Missing keys fall back to the defaults given here. Fields such as lib, lots, lotIds, libName
    /// and libID are not set by this constructor.
    /// </summary>
    public category(Hashtable data)
    {
        id = CUtility.TryGetString(data, "id", "0");
        caption = CUtility.TryGetString(data, "caption", "");
        tags = CUtility.TryGetString(data, "tags", "");
        filters = CUtility.TryGetString(data, "filters", "0");
        name = CUtility.TryGetString(data, "name", "");
        color = CUtility.TryGetString(data, "color", "");
        modifiers = CUtility.TryGetString(data, "modifiers", string.Empty);
        // Enum.Parse throws ArgumentException when the "type" text does not name a CatalogType
        // member.
        type = (CatalogType)System.Enum.Parse(typeof(CatalogType), CUtility.TryGetValue(data, "type", "None").ToString());
        hidden = CUtility.TryGetBool(data, "hidden", false);
        // Numbers are read as float and truncated toward zero, so a priority of 2.9 becomes 2.
        // lotsCount below works the same way.
        priority = (int)CUtility.TryGetFloat(data, "priority", 0);

        // Child categories are built recursively from the "categories" list. Without that list,
        // categories stays null, not empty.
        System.Collections.ArrayList category_arrays = CUtility.TryGetValue(data, "categories", null) as System.Collections.ArrayList;
        if (category_arrays != null)
        {
            categories = new List<category>();
            for (int i = 0; i < category_arrays.Count; i++)
            {
                categories.Add(new category(category_arrays[i] as Hashtable));
            }
        }

        lotsCount = (int)CUtility.TryGetFloat(data, "lotsCount", 0);
        lotsId = CUtility.TryGetValue(data, "lotsId", "").ToString();
    }
}

public class lot : jsLot
{
    public lot() { }
    /// <summary>
    /// The base default constructor runs first, so fields not copied here keep their empty-string
    /// initial values.
    /// </summary>
    public lot(PLot _p)
    {
        caption = _p.caption;
        previewImageURL = _p.prevImgURL;
        planImageURL = _p.planImgUrl;
        unity3dURL = _p.unity3Durl;
        size = _p.size;
        modifiers = _p.modifiers;
        modifiers3D = _p.modifiers3D;
        color = _p.color;
        alpha = _p.alpha;
        props = _p.props;
        surfaces = _p.surfaces;
        typeOnPlan = _p.typeOnPlan;
        tags = _p.tags;
        catalog_id = _p.catalogId;
        category_id = _p.categoryId;
        id = _p.id;
    }
}

public class FileItem
{
    public string file;
}

/// <summary>
/// Описание файла пресета, подгружаемого для лота, окружения и т.п.
/// </summary>
public class presetItem : FileItem
{
    public string name;

    public presetItem() { }

    public presetItem(PPresetItem _p)
    {
        name = _p.name;
        file = _p.file;
    }

    /// <summary>
    /// Builds a new PPresetItem with the same name and file.
    /// </summary>
    public PPresetItem GetPPresetItem()
    {
        PPresetItem result = new PPresetItem();

        result.name = name;
        result.file = file;

        return result;
    }
}

public class langItem : FileItem
{
    public string lang;
    public langItem() { }
    public langItem(PLangItem _p)
    {
        lang = _p.lang;
        file = _p.file;
    }

    public PLangItem GetPLangItem()
    {
        PLangItem result = new PLangItem();

        result.lang = lang;
        result.file = file;
        return result;
    }
}

public class propItem
{
    public string name;
    public string function;

    public propItem() { }

    public propItem(PPropItem _p)
    {
        name = _p.name;
        function = _p.function;
    }

    public PPropItem GetPPropItem()
    {
        PPropItem result = new PPropItem();

        result.name = name;
        result.function = function;
        return result;
    }
}

public class jsCatalog
{
    public string id;
    public string caption;
    public string tags;
    public string filters;
    public string name;
    public string color;
    public CatalogType type = CatalogType.Object3D;

    [System.Obsolete("These fields are obsolete and will eventually be deleted.", false)]
    public CatalogType subtype = CatalogType.Furniture;

    public bool hidden;
    public List<jsLot> jsLots;
    public int priority;

    public List<category> categories;
}

public class jsLot
{
    public string caption = string.Empty;
    public string previewImageURL = string.Empty;
    public string planImageURL = string.Empty;
    public string sourceImageURL = string.Empty;
    public string unity3dURL = string.Empty;
    public string unityreviewImageURL = string.Empty;
    public string unity3dURLv4 = string.Empty;
    public string size = string.Empty;
    public string modifiers = string.Empty;
    public string modifiers3D = string.Empty;
    public string color = string.Empty;
    public string alpha = string.Empty;
    public string props = string.Empty;
    public string surfaces = string.Empty;
    public string typeOnPlan = string.Empty;
    public string tags = string.Empty;
    public string size_x = string.Empty;
    public string size_y = string.Empty;
    public string catalog_id = string.Empty;
    public string category_id = string.Empty;
    public string id = string.Empty;
    public string old_id = string.Empty;
    public string categoryId = string.Empty;
    public string brandsId = string.Empty;
    public string article = string.Empty;
    public string description = string.Empty;
    public string preview = string.Empty;
    public string filters = string.Empty;
    public List<SetItem> sets;

    public jsLot()
    { }

    /// <summary>
    /// Copies only these sixteen fields from the PLot.
    /// </summary>
    public jsLot(PLot _p)
    {
        caption = _p.caption;
        previewImageURL = _p.prevImgURL;
        planImageURL = _p.planImgUrl;
        unity3dURL = _p.unity3Durl;
        size = _p.size;
        modifiers = _p.modifiers;
        modifiers3D = _p.modifiers3D;
        color = _p.color;
        alpha = _p.alpha;
        props = _p.props;
        surfaces = _p.surfaces;
        typeOnPlan = _p.typeOnPlan;
        tags = _p.tags;
        catalog_id = _p.catalogId;
        category_id = _p.categoryId;
        id = _p.id;
    }

    /// <summary>
    /// Writes back the same sixteen fields. Fields such as sourceImageURL, size_x, size_y, brandsId
    /// and sets are not carried into the PLot.
    /// </summary>
    public PLot GetPLot()
    {
        PLot result = new PLot();

        result.caption = caption;
        result.prevImgURL = previewImageURL;
        result.planImgUrl = planImageURL;
        result.unity3Durl = unity3dURL;
        result.size = size;
        result.modifiers = modifiers;
        result.modifiers3D = modifiers3D;
        result.color = color;
        result.alpha = alpha;
        result.props = props;
        result.surfaces = surfaces;
        result.typeOnPlan = typeOnPlan;
        result.tags = tags;
        result.catalogId = catalog_id;
        result.categoryId = category_id;
        result.id = id;

        return result;
    }
}

public class jsEnvironment
{
    //Info from JSON
    public string right;
    public string left;
    public string top;
    public string bottom;
    public string front;
    public string back;

    public jsEnvironment()
    {
    }

    public jsEnvironment(PEnvironment _p)
    {
        right = _p.right;
        left = _p.left;
        top = _p.top;
        bottom = _p.bottom;
        front = _p.front;
        back = _p.back;
    }

    /// <summary>
    /// Copies all six sides into a new PEnvironment.
    /// </summary>
    public PEnvironment GetPEnvironment()
    {
        PEnvironment result = new PEnvironment();

        result.right = right;
        result.left = left;
        result.front = front;
        result.back = back;
        result.top = top;
        result.bottom = bottom;
        return result;
    }
}
