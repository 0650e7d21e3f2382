/*
 * Loads the typical material lots from a JSON file and keeps them grouped by material version.
 * Init downloads and decodes the file, stores defaultVersion in MaterialsVersion and passes the
 * materials array to InitMaterialTypes. That method turns each entry into a Material lot,
 * registers its version, starts loading its images and adds it to the current user's catalog.
 * defaultLotsTypes then returns the list for MaterialsVersion.CurrentVersion. Both loaders are
 * coroutines and must be run as such.
 */
using System.Collections;
using System.Collections.Generic;

public static class MaterialTypesManager
{
    #region VERSIONED_MATERIAL_TYPES
    private static Dictionary<int, List<Lot>> materialTypesByVersion;

    // получение специфичных для текущей версии
    // типовых материалов
    public static List<Lot> defaultLotsTypes
    {
        get
        {
            // Returns null before any load and also when no material was loaded for the current
            // version, so callers must handle both cases.
            if (materialTypesByVersion == null ||
                !materialTypesByVersion.ContainsKey(MaterialsVersion.CurrentVersion))
                    return null;

            return materialTypesByVersion[MaterialsVersion.CurrentVersion];
        }
    }
    #endregion

    #region INIT_FROM_CDN
    public static IEnumerator Init(string materialTypes, bool waitForLoadPreviews = false)
    {
        if (string.IsNullOrEmpty(materialTypes)) yield break;
        
        string matTypeData = string.Empty;
        yield return CommonAPI.GetFile(materialTypes, (url, data) => matTypeData = data, (er) => UnityEngine.Debug.LogWarningFormat("Error get material types JSON from {0}\nERR: {1}", materialTypes, er));
        // A failed download leaves matTypeData empty and ends here without setting
        // MaterialsVersion.Inited.
        if (string.IsNullOrEmpty(matTypeData)) yield break; 

        var hData = JSON.JsonDecodeH(matTypeData);
        if (hData == null || hData.Count == 0) yield break;

        var arMaterialTypes = CUtility.TryGetArray(hData, "materials");
        
        MaterialsVersion.DefaultCatalogVersion = CUtility.TryGetInt(hData, "defaultVersion");

        if (arMaterialTypes != null)
        {
            yield return InitMaterialTypes(arMaterialTypes, waitForLoadPreviews);
            UnityEngine.Debug.Log("======== MaterialTypes inited!");
        }
        else
        {
            UnityEngine.Debug.LogWarningFormat("Error deserialize material types JSON from {0}", materialTypes);
        }

        // Reached once the file decoded to a non-empty table, even if the materials array was
        // missing.
        MaterialsVersion.Inited = true; 
    }

    public static IEnumerator InitMaterialTypes(ArrayList arMaterialTypes, bool waitForLoadPreviews = false)
    {
        #region VERSIONED_MATERIAL_TYPES
        // The dictionary is replaced before the null check, so a reload, or a null array, discards
        // every earlier version.
        materialTypesByVersion = new Dictionary<int, List<Lot>>();
        #endregion

        if (arMaterialTypes == null) yield break; 

        for (int i = 0; i < arMaterialTypes.Count; i++)
        {
            Hashtable material = arMaterialTypes[i] as Hashtable;
            if (material != null)
            {
                string id = CUtility.TryGetString(material, "alias");
                // When old_alias is absent, the import id equals the alias.
                string import_internal_id = CUtility.TryGetString(material, "old_alias", id);
                #region VERSIONED_MATERIAL_TYPES
                int version = CUtility.TryGetInt(material, "version");
                MaterialsVersion.AddVersion(version);
                
                List<Lot> currLots;
                // Entries with the same version append to one shared list.
                if (materialTypesByVersion.ContainsKey(version))
                    currLots = materialTypesByVersion[version];
                else
                {
                    currLots = new List<Lot>();
                    materialTypesByVersion.Add(version, currLots);
                }
                
                Lot currLot = new Lot
                {
                    caption = CUtility.TryGetString(material, "name"),
                    type = CatalogType.Material,
                    groupType = CatalogType.Material,
                    preview = CUtility.TryGetString(material, "file_preview"),
                    planImageURL = CUtility.TryGetString(material, "file_texture"),
                    color = ColorHelper.RGBFromHex(CUtility.TryGetString(material, "color", "ffffff")),
                    props = CUtility.TryGetString(material, "params"),
                    id = id,
                    import_internal_id = import_internal_id,
                    article = CUtility.TryGetString(material, "id", GetIdByAlias(id))
                };
                // Opacity is stored on a 0..255 scale: 128 becomes about 0.502 alpha, and a
                // missing value gives 255 / 255 = 1.
                currLot.color.a = CUtility.TryGetFloat(material, "opacity", 255f) / 255f;
                // props is parsed as key=value pairs separated by ';'.
                currLot.SetModifiers(currLot.props, ';', '=');

                // Render builds skip image loading entirely.
                if (UGlobalParameters.TypeOfRun != TypeWork.BuildForRender)
                {
                    bool end = false;
                    // end turns true only in the completion callback. With waitForLoadPreviews,
                    // each material therefore waits for its preview and source texture before the
                    // next one is built; otherwise loading continues in the background.
                    CommonHelper.RunCoroutines(() => { end = true; }, currLot.LoadPreviewImage(44), currLot.LoadSourceTexAndMarkIndelible());
                    if (waitForLoadPreviews)
                    {
                        yield return new UnityEngine.WaitUntil(() => end);
                    }
                }

                currLots.Add(currLot);

                UGlobalParameters.CurrentUser.CatalogObject.AddLot(currLot);
                #endregion
            }
        }
    }

    /// <summary>
    /// Возвращает альтернативный id для матов с наборов которых отключились id (для которых эти id отсутствуют)
    /// </summary>
    /// <param name="alias"></param>
    /// <returns></returns>
    private static string GetIdByAlias(string alias)
    {
        // Fixed alias table, used only when the entry has no id; an unknown alias gives "0".
        switch (alias)
        {
            case "matte": return "6";
            case "satin": return "13";
            case "semigloss": return "12";
            case "glossy": return "1";
            case "reflective": return "8";
            case "brushed": return "16";
            case "polished": return "11";
            case "chrome": return "14";
            case "mirror": return "2";
            case "glass": return "17";
            case "steklo_blur": return "18";
            case "mattet": return "19";
            default: return "0";
        }
    }
    #endregion
}
