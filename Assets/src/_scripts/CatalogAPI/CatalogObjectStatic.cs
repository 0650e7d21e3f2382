/*
 * Static entry point to the current user's catalog: most coroutines first yield on WaitForInit,
 * which polls each frame until the user exists and the catalog is initialized, and then delegate
 * to that user's CatalogObject. GetLotById and FindLotById do not wait and return null before
 * initialization. GetAnalogsForLot chooses between a replacement-list query, a group query and a
 * filter query. SearchElements builds its own web request and passes the returned items to
 * FabricatorManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static class CatalogObjectStatic
{
    /// <summary>
    /// One shared instance is handed out, so changes made through the getter are seen by every
    /// caller.
    /// </summary>
    private static Lot _defaultMaterialLot = new Lot { id = "default", size = Vector3.one, color = Color.white };
    public static Lot DefaultMaterialLot { get { return _defaultMaterialLot; } }

    private static bool CurrentUserCatalogInitialized => UGlobalParameters.CurrentUser != null && UGlobalParameters.CurrentUser.CatalogInitialized;
    /// <summary>
    /// Dereferences CurrentUser without a check; it is used here only after
    /// CurrentUserCatalogInitialized is true.
    /// </summary>
    private static CatalogObject CurrentCatalogObject => UGlobalParameters.CurrentUser.CatalogObject;

    /// <summary>
    /// Material stays Material; every other type maps to Object3D.
    /// </summary>
    public static CatalogType RootCatalogType(CatalogType type)
    {
        return type == CatalogType.Material ? CatalogType.Material : CatalogType.Object3D;
    }

    /// <summary>
    /// CatalogType.Doors, for example, gives "doors.analogs", the option key read in
    /// GetAnalogsForLot.
    /// </summary>
    public static string GetAliasForAnalogsByCatalogType(CatalogType _type)
    {
        return _type.ToString().ToLower() + ".analogs";
    }

    public static string GetSettingsWindowCaption(CatalogType lotGroupType)
    {
        return LanguageManager.GetTranslateWord(string.Format("setting_caption_group_{0}", lotGroupType.ToString()));
    }

    public static Lot GetLotById(string id)
    {
        if (!CurrentUserCatalogInitialized)
            return null;

        return CurrentCatalogObject.GetLotById(id);
    }

    /// <summary>
    /// Same lookup as GetLotById.
    /// </summary>
    public static Lot FindLotById(string id)
    {
        if (!CurrentUserCatalogInitialized)
            return null;

        return CurrentCatalogObject.GetLotById(id);
    }

    /// <summary>
    /// Requests ids in consecutive batches of limit, one after another: 450 ids with limit 200 go
    /// as 0–199, 200–399 and 400–449. An error in any batch sets hasError; later batches are still
    /// requested, but at the end only errorCallback runs and the gathered lots are dropped. An
    /// empty list calls callback with an empty list.
    /// </summary>
    public static IEnumerator GetLotsByIdsLimit(List<string> ids, Action<List<Lot>> callback, Action<string> errorCallback = null, int limit = 200)
    {
        List<Lot> lots = new List<Lot>();
        int iS = 0;
        int iE = Mathf.Clamp(limit, 0, ids.Count);
        bool hasError = false;
        while (iS < ids.Count)
        {
            List<string> subIds = new List<string>();
            while (iS < iE)
            {
                subIds.Add(ids[iS]);
                iS++;
            }
            yield return CatalogObjectStatic.GetLotsByIds(subIds, (res) =>
            {
                lots.AddRange(res.lots);
            }, (err) =>
            {
                Debug.LogFormat("Error get lots by ids!");
                hasError = true;
            } );
            iE = Mathf.Clamp(iE + limit, 0, ids.Count);
        }

        if (hasError)
        {
            errorCallback?.Invoke("Error get lots by ids!");
        }
        else
        {
            callback?.Invoke(lots);
        }
    }

    public static IEnumerator GetLotsByIds(List<string> ids, Action<SearchLotsResult> callback = null, Action<string> errorCallback = null, bool enableDisregards = true, string[] overrideCatalogAccesKeys = null)
    {
        yield return WaitForInit();
        yield return CurrentCatalogObject.FindLotsByIds(ids, callback, errorCallback, enableDisregards);
    }

    public static IEnumerator GetAnalogsForLot(Lot lot, List<string> addFilters, Action<SearchLotsResult> callback, Action<string> errorCallback)
    {
        yield return WaitForInit();

        // The group id comes from the per-type analogs option, falling back to the catalog's
        // replacement group id.
        int filtersGroup = CurrentCatalogObject.Options.GetOption(GetAliasForAnalogsByCatalogType(lot.type), CurrentCatalogObject.ReplacementGroupId);
        // With group 0, a lot with replacements is searched by them, a lot of one of the listed
        // types with filters is searched by its type as group, and a lot without filters reports
        // null. A lot with filters but another type falls through to the filter loop below.
        if (filtersGroup == 0)
        {
            if (lot.replacements != null && lot.replacements.Length > 0)
            {
                yield return CurrentCatalogObject.GetLotsFromServerBy(null, null, null, null, lot.replacements, null, null, 0, 0, default(Vector3), default(Vector3), callback, errorCallback);
                yield break;
            }
            else if (lot.filters != null && lot.filters.Count > 0)
            {
                if (lot.type == CatalogType.Plinths || lot.type == CatalogType.PlinthsCeil || lot.type == CatalogType.Doors || lot.type == CatalogType.Windows || lot.type == CatalogType.Light)
                {
                    yield return CurrentCatalogObject.FindLotsByGroup(lot.type.ToString(), callback);
                    yield break;
                }
            }
            else
            {
                callback?.Invoke(null);
                yield break;
            }
        }

        // Uses the first filter belonging to the chosen group, with addFilters appended to it; if
        // no filter belongs, callback gets null.
        for (int i = 0; lot.filters != null && i < lot.filters.Count; i++)
        {
            if (FiltersManager.GetGroupId(lot.filters[i]) == filtersGroup)
            {
                List<string> filterGetLots = new List<string>();
                filterGetLots.Add(lot.filters[i]);
                if (addFilters != null && addFilters.Count > 0)
                {
                    filterGetLots.AddRange(addFilters);
                }

                yield return CurrentCatalogObject.GetLotsFromServerBy(null, null, null, filterGetLots, null, null, null, 0, 0, default(Vector3), default(Vector3), callback, errorCallback);
                yield break;
            }
        }
        callback?.Invoke(null);
    }

    public static IEnumerator GetLotsBy(string searchText, List<string> brandIds, List<string> categories, List<string> filtersIds, int[] replacementsIds, string group, string type, int count, int offset,
        Vector3 minSize, Vector3 maxSize, Action<SearchLotsResult> callback, Action<string> errorCallback = null, Dictionary<string, string> addFields = null, string[] overrideCatalogAccesKeys = null, SortingType sortingType = SortingType.None)
    {
        yield return WaitForInit();
        yield return CurrentCatalogObject.GetLotsFromServerBy(searchText, brandIds, categories, filtersIds, replacementsIds, group, type, count, offset, minSize, maxSize, callback, errorCallback, addFields, sortingType);
    }

    public static IEnumerator UpdateLotFromBDIE(string id)
    {
        yield return UpdateLotFromBDIE(new List<string>() { id });
    }
    /// <summary>
    /// Saves each known lot's preview before refreshing those ids from the catalog, then clears
    /// previews of lots whose preview string changed. The snapshot is taken before waiting for
    /// init, so while the catalog is not initialized nothing is saved and nothing is cleared.
    /// </summary>
    static IEnumerator UpdateLotFromBDIE(List<string> ids)
    {
        Dictionary<Lot, string> savedPreviews = new Dictionary<Lot, string>();
        for (int i = 0; i < ids.Count; i++)
        {
            var lot = CatalogObjectStatic.GetLotById(ids[i]);
            if (lot != null && !savedPreviews.ContainsKey(lot))
            {
                savedPreviews.Add(lot, lot.preview);
            }
        }
        yield return WaitForInit();
        yield return CurrentCatalogObject.FindLotsByIds(ids, null, null, true, 0, 0, SortingType.None, true);
        foreach (var kv in savedPreviews)
        {
            if (!kv.Key.preview.Equals(kv.Value))
            {
                kv.Key.ClearPreviews();
            }
        }
    }

    /// <summary>
    /// Builds a search query for the units not yet known to FabricatorManager and adds the returned
    /// items there; returns without a request when all are known.
    /// </summary>
    public static IEnumerator SearchElements(string[] unitsId)
    {
        yield return WaitForInit();

        StringBuilder ssb = new StringBuilder();
        ssb.AppendFormat("https://catalog.{0}/api/v2.1/search/units/", WWWHelper.urlServer);
        ssb.AppendFormat("?lang={0}", UGlobalParameters.lang);
        bool needSearch = false;
        for (int i = 0; i < unitsId.Length; i++)
        {
            if (!FabricatorManager.HasElement(unitsId[i]))
            {
                // The index is the position in unitsId, so known ids leave gaps: ["a","b","c"]
                // with "b" known gives id[0]=a and id[2]=c.
                ssb.AppendFormat("&id[{0}]={1}", i, unitsId[i]);
                needSearch = true;
            }
        }
        if (!needSearch)
            yield break;
        if (CurrentCatalogObject.AccessKeys != null)
        {
            for (int i = 0; i < CurrentCatalogObject.AccessKeys.Length; i++)
            {
                ssb.AppendFormat("&keys[{0}]={1}", i, CurrentCatalogObject.AccessKeys[i]);
            }
        }

        var wr = UnityWebRequest.Get(ssb.ToString());
        WWWHelper.AddUWR(wr);
        // The authorization header is sent only for standalone and render builds or in the editor,
        // and only for an authorized user.
        if (UGlobalParameters.TypeOfRun == TypeWork.StandaloneClient || UGlobalParameters.TypeOfRun == TypeWork.BuildForRender || Application.isEditor)
        {
            if (UGlobalParameters.CurrentUser.Authorized)
            {
                wr.SetRequestHeader("Authorization", UGlobalParameters.CurrentUser.Authorization);
            }
        }

        yield return wr.SendWebRequest();

        // An empty result from AnalizeResponse is treated as success.
        if (string.IsNullOrEmpty(CommonAPI.AnalizeResponse(wr)))
        {
            Hashtable _data = JSON.JsonDecodeH(wr.downloadHandler.text);
            if (_data != null)
            {
                FabricatorManager.AddListElements(CUtility.TryGetValue(_data, "items", null) as ArrayList);
            }
            else
            {
                Debug.LogError("Convert elements error!");
            }
        }
    }

    /// <summary>
    /// WaitUntil re-evaluates the condition once per frame.
    /// </summary>
    static IEnumerator WaitForInit()
    {
        yield return new WaitUntil(() => CurrentUserCatalogInitialized);
    }
}
