/*
 * Keeps a local list of saved (favorite) objects and syncs it with the server's favorites
 * endpoints. Saving serializes each scene object, renders a preview and posts everything as one
 * indexed form. Each returned entry becomes a catalog Lot whose id is "p_" plus the server id.
 * Deleting strips that prefix for the server and, on success, drops the lots from the category,
 * the catalog and the local list. UpdateSaved reloads the whole list into the library's
 * saved-objects category and prunes local lots the server no longer returns. All three are
 * coroutines and report through optional callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Unity.VectorGraphics;
using System.Xml.Serialization;
/*
    *methods*
    - UpdateSaved — обновляет сохраненные объекты;
    - AddPopObjectToSaved — добавляет объект в сохраненное;
    - DeleteFromSaved — удаляет объект из сохраненного.


    *fields*
    - Lots — сохраненные объекты

    *additional fields*
    - catObject — каталог в котором хранится сохранненое
    - Library — библиотека сохраненного
*/

public class SavedObjectsAPI
{
    private CatalogObject catObject;
    private BaseLibrary eLibrary;
    /// <summary>
    /// Written by UpdateSaved and kept between calls; the add and delete requests use locals of the
    /// same name.
    /// </summary>
    private Hashtable hResp;

    private List<Lot> lots = new List<Lot>();
    public List<Lot> Lots { get { return lots; } }

    private Library Library { get { return eLibrary.Library; } }

    public SavedObjectsAPI(CatalogObject co, BaseLibrary lib)
    {
        this.catObject = co;
        this.eLibrary = lib;
    }

    public List<string> SavedIds
    {
        get
        {
            // Returns a fresh list each time, empty when nothing is cached.
            if (lots == null || lots.Count <= 0)
                return new List<string>();

            var ids = new List<string>();
            for (int i = 0; i < lots.Count; i++)
            {
                ids.Add(lots[i].id);
            }

            return ids;
        }
    }

    public bool HasLot(string lotId)
    {
        if (lots == null) return false;

        for (int i = 0; i < lots.Count; i++)
        {
            // Compares the full local id, so ids must be passed with their p_ prefix.
            if (lots[i].id.Equals(lotId)) return true;
        }

        return false;
    }

    public IEnumerator AddPopObjectToSaved(POPObject pobj, string caption = "", string id = "", Category category = null, Action callback = null, Action<string> errorCalback = null)
    {
        // Wraps the single object in a list; the caption moves to the last parameter of the
        // private overload.
        yield return AddPopObjectToSaved(new List<POPObject>() { pobj }, id, category, callback, errorCalback, caption);
    }

    private IEnumerator AddPopObjectToSaved(List<POPObject> pobjs, string id = "", Category category = null, Action callback = null, Action<string> errorCalback = null, string customCaption = "")
    {
        List<Hashtable> hDatas = new List<Hashtable>();
        Dictionary<string, object> wForm = new Dictionary<string, object>();

        //create preview progressbar step, saving step

        int countProgressSteps = 2;

        // Two progress steps: preview creation (0), then saving (1).
        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("create preview"), 0, countProgressSteps);
                

        for (int i = 0; i < pobjs.Count; i++)
        {
            POPObject pobj = pobjs[i];

            // Objects that cannot be favorited are skipped without an error, and the form then has
            // no entries for that index.
            if (pobj.CanAddToFavorite)
            {
                string caption = !string.IsNullOrEmpty(customCaption) ? customCaption : pobj.Caption;

                Hashtable hData = new Hashtable()
                {
                    {"type" , pobj.GetType().ToString()},
                    {"data", pobj.Serialize() }
                };

                string data;

                // Groups and rooms replace the generic Serialize output with their own format; if
                // that comes back empty, the object is skipped entirely.
                if (pobj is GroupControl)
                {
                    data = APITelromexCatalog.GroupToLotSate(pobj as GroupControl);
                    if (string.IsNullOrEmpty(data)) continue;
                    CUtility.TrySetValue(hData, "data", data);
                }
                else if (pobj is Room)
                {
                    data = APITelromexCatalog.SerializeRoomToJSON(pobj as Room);
                    if (string.IsNullOrEmpty(data)) continue;
                    CUtility.TrySetValue(hData, "data", data);
                    hData.Add("roomTypeId", (pobj as Room).typeId);
                }

                // Caption priority: the custom caption, then pobj.Caption, then the lot caption,
                // then the object name.
                if (string.IsNullOrEmpty(caption)) //если без заданного названия - используем из лота или родной
                {
                    caption = pobj.lot != null ? pobj.lot.caption : pobj.name;
                }

                // Form keys carry the object's position i, so every field of one object shares an
                // index; id "0" is sent when none is given.
                wForm.Add("id[" + i + "]", !string.IsNullOrEmpty(id) ? id : "0");

                var size = pobj.Size;
                Texture2D prev = null;
                // The preview step can also report a size, which replaces pobj.Size in the stored
                // data.
                yield return PreviewManager.CreatePreviewFor(pobj, delegate (Texture2D p) { prev = p; }, delegate (Vector3 s) { size = s; });

                //создание превью для изделия
                if (prev != null)
                    wForm.Add("preview[" + i + "]", new UnityEngine.Networking.MultipartFormFileSection("preview[" + i + "]", prev.EncodeToPNG(), "preview.png", "image/png"));

                hData.Add("size", size.ToHashtable());

                //ids
                if (pobj.lot != null)
                {
                    wForm.Add("lot_id[" + i + "]", pobj.lot.id);
                }
                if (category != null)
                {
                    // The saved-objects category itself is sent to the server as "0", while its
                    // real id is kept in the stored data.
                    wForm.Add("category_id[" + i + "]", category.IsSavedObjectsCat ? "0" : category.id);
                    hData.Add("categoryId", category.id);
                    wForm.Add("library_id[" + i + "]", category.LibID);
                }

                // The per-object data is JSON-encoded into one form field; the same table is kept
                // in hDatas for the response step.
                wForm.Add("data[" + i + "]", JSON.JsonEncodeH(hData, true));
                wForm.Add("caption[" + i + "]", caption);
                wForm.Add("create_task_preview[" + i + "]", 0);

                hDatas.Add(hData);
            }
        }

        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord ("83_saving"), 1, countProgressSteps);

        string error = "";
        Hashtable hResp = null;
        yield return WWWHelper.WWWPop("/favorites/catalogedit", wForm,
            delegate (string resp) { hResp = JSON.JsonDecodeH(resp); },
            delegate (string er) { error = er; }, false, true);

        // The progress bar is hidden before any result is checked, so it closes on failure too.
        ProgressBarManager.Hide();

        if (!string.IsNullOrEmpty(error))
        {
            errorCalback?.Invoke(error);
            yield break;
        }

        if (hResp == null)
        {
            errorCalback?.Invoke("Responce is null.");
            yield break;
        }

        var arObjs = CUtility.TryGetArray(hResp, "data");
        if (arObjs == null)
        {
            errorCalback?.Invoke("Data is null.");
            yield break;
        }

        for (int i = 0; i < arObjs.Count; i++)
        {
            var objResponce = arObjs[i] as Hashtable;
            if (objResponce == null) continue;

            var objData = CUtility.TryGetHash(objResponce, "data");
            // index ties each response entry back to its form index; entries without one, or with
            // an empty id, create no lot.
            int index = CUtility.TryGetInt(objData, "index", -1);
            if (index >= 0)
            {
                var objPropertires = hDatas[index];
                var pobj = pobjs[index];

                id = CUtility.TryGetString(objData, "id");
                // id and modified are added to the stored data, so CreateLotFromSavedObject can
                // read modified from it.
                objPropertires.Add("id", id);

                var modified = CUtility.TryGetLong(objData, "modified");
                objPropertires.Add("modified", modified);

                if (!string.IsNullOrEmpty(id))
                {
                    var caption = CUtility.TryGetString(objData, "caption", string.Empty);
                    
                    AddLotFromSavedObject(objPropertires, id, pobj.lot != null ? pobj.lot.id : "", CUtility.TryGetString(objData, "preview"), category, caption);
                }
            }
        }

        // callback runs once the whole response is handled, even if no entry produced a lot.
        callback?.Invoke();
    }

    /// <summary>
    /// Удаляет выбранный объект
    /// </summary>
    /// <returns></returns>
    public IEnumerator DeleteFromSaved(Lot lot, Action callback = null, Action<string> errorCalback = null, Category category = null)
    {
        if (lot == null) yield break;

        yield return DeleteFromSaved(new List<string>() { lot.id }, callback, errorCalback, category);
    }

    /// <summary>
    /// Удаляет выбранные объекты
    /// </summary>
    /// <returns></returns>
    public IEnumerator DeleteFromSaved(List<string> lotsIds, Action callback = null, Action<string> errorCalback = null, Category category = null)
    {
        if (lotsIds == null || lotsIds.Count <= 0) yield break;

        Dictionary<string, object> wForm = new Dictionary<string, object>();

        for (int i = 0; i < lotsIds.Count; i++)
        {
            if (lotsIds[i] != null)
            {
                var id = lotsIds[i];
                // Local ids carry a p_ prefix that the server does not use; for example, p_42 is
                // sent as 42.
                if (id.StartsWith("p_")) id = id.Substring(2);

                wForm.Add("id[" + i + "]", id);
            }
        }

        string error = "";
        Hashtable hResp = null;
        yield return WWWHelper.WWWPop("/favorites/catalogdelete", wForm, delegate (string resp) { hResp = JSON.JsonDecodeH(resp); }, delegate (string er) { error = er; }, false, true);

        if (!string.IsNullOrEmpty(error))
        {
            errorCalback?.Invoke(error);
            yield break;
        }

        if (hResp == null)
        {
            errorCalback?.Invoke("Responce is null.");
            yield break;
        }

        // Local state changes only after the server confirms success.
        if (!CUtility.TryGetBool(hResp, "success"))
        {
            errorCalback?.Invoke(CUtility.TryGetString(hResp, "errorText", "Success false."));
            yield break;
        }

        for (int i = 0; i < lotsIds.Count; i++)
        {
            // The local lookup uses the ids as passed, prefix included; ids with no matching lot
            // are ignored.
            var lot = catObject.GetLotById(lotsIds[i]);

            if (lot != null)
            {
                if (category != null)
                {
                    category.RemoveLot(lot);
                }

                catObject.DeleteLot(lot);
                lots.Remove(lot);
            }
        }

        callback?.Invoke();
    }

    /// <summary>
    /// Обновляет все объекты, которые содержаться в избранном
    /// </summary>
    /// <returns></returns>
    public IEnumerator UpdateSaved(Action callback = null, Action<string> errorCalback = null)
    {
        string error = "";

        yield return WWWHelper.WWWPop("/favorites/catalog", delegate (string resp) { hResp = JSON.JsonDecodeH(resp); }, delegate (string er) { error = er; });

        if (!string.IsNullOrEmpty(error))
        {
            errorCalback?.Invoke(error);
            yield break;
        }

        // Each missing layer of the response (body, data, items) reports its own error text and
        // stops before the cache is touched.
        if (hResp == null)
        {
            errorCalback?.Invoke("Responce is null.");
            yield break;
        }

        var searchData = CUtility.TryGetHash(hResp, "data");
        if (searchData == null) //если непонятный возврат
        {
            errorCalback?.Invoke("Responce data is null.");
            yield break;
        }

        var arPOBjs = CUtility.TryGetArray(searchData, "items");
        if (arPOBjs == null)
        {
            errorCalback?.Invoke("Items is null.");
            yield break;
        }

        List<string> ids = new List<string>();
        for (int i = 0; i < arPOBjs.Count; i++)
        {
            Hashtable lotSaved = arPOBjs[i] as Hashtable;
            if (lotSaved != null)
            {
                var id = CUtility.TryGetString(lotSaved, "id");
                var caption = CUtility.TryGetString(lotSaved, "caption");
                var lotId = CUtility.TryGetString(lotSaved, "lot_id");
                var categoryId = CUtility.TryGetString(lotSaved, "category_id");
                var libraryId = CUtility.TryGetString(lotSaved, "library_id");
                var prev = CUtility.TryGetString(lotSaved, "preview");
                Hashtable data = JSON.JsonDecodeH(CUtility.TryGetString(lotSaved, "data"));

                if (data != null && data.Count > 0)
                {
                    // The item's modified time is copied into the data so CreateLotFromSavedObject
                    // can use it.
                    CUtility.TrySetValue(data, "modified", CUtility.TryGetLong(lotSaved, "modified"));

                    if (string.IsNullOrEmpty(categoryId)) categoryId = CUtility.TryGetString(data, "categoryId");

                    // Every item goes into the library's saved-objects category; items whose data
                    // JSON is empty are neither added nor kept.
                    AddLotFromSavedObject(data, id, lotId, prev, Library.EditableLibrary.SavedObjects, caption);
                    ids.Add("p_" + id);
                }
            }
        }

        //remove neNeededObjects
        for (int i = 0; i < lots.Count; i++)
        {
            if (!ids.Contains(lots[i].id))
            {
                // RemoveAt followed by i-- keeps the loop from skipping the element shifted into
                // slot i. Pruning only touches the local list; the lot stays in the catalog and
                // the category.
                lots.RemoveAt(i);
                i--;
            }
        }

        callback?.Invoke();
    }

    private Lot CreateLotFromSavedObject(Hashtable hLot, string id, string lotId, string caption)
    {
        var type = CUtility.TryGetString(hLot, "type");
        var data = CUtility.TryGetString(hLot, "data");
        var modified = CUtility.TryGetLong(hLot, "modified");

        var hData = JSON.JsonDecodeH(data);
        // Returns null when type is missing or data does not decode, and the caller then reports
        // false.
        if (string.IsNullOrEmpty(type) || hData == null)
        {
            return null;
        }

        string lotObjId = "p_" + id;
        var customCategoryId = CUtility.TryGetString(hLot, "categoryId", string.Empty);

        // An existing lot with the same p_ id is reused and updated, so repeated syncs do not
        // duplicate catalog entries.
        Lot lot = catObject.GetLotById(lotObjId);
        if (lot == null)
        {
            lot = new Lot
            {
                rootType = CatalogType.Object3D,
                id = lotObjId,
                groupType = CatalogType.Favorites,
                sourceLotId = lotId,
                caption = caption,
                ownership = eLibrary.Ownership
            };

            catObject.AddLot(lot);
        }

        lot.lastModified = modified;
        if (!string.IsNullOrEmpty(customCategoryId)) lot.customCategoryId = customCategoryId;
        // The whole saved record is stored as the lot's ObjectState modifier.
        lot.Set2DModifierValues("ObjectState", new List<string>() { JSON.JsonEncodeH(hLot, true) });

        return lot;
    }

    public bool AddLotFromSavedObject(Hashtable hData, string objId, string lotId, string preview, Category category, string caption)
    {
        if (hData == null) return false;

        Lot lot = CreateLotFromSavedObject(hData, objId, lotId, caption);
        if (lot == null) return false;

        // The same URL serves as both the preview and the preview image.
        lot.preview = lot.previewImageURL = preview;

        if (hData.ContainsKey("size"))
        {
            // size is stored as a hashtable and turned back into a vector here.
            lot.size = FUtilities.CreateV3(CUtility.TryGetHash(hData, "size"));
        }

        AddLotToCache(lot);

        // category may be null, in which case the lot is only cached and registered in the
        // catalog.
        category?.AddLot(lot, true, true);

        return true;
    }

    private void AddLotToCache(Lot lot)
    {
        if (lots == null) lots = new List<Lot>();

        for (int i = 0; i < lots.Count; i++)
        {
            // Duplicate ids are ignored, so a lot appears at most once in the cache.
            if (lots[i].id.Equals(lot.id)) return;
        }

        lots.Add(lot);
    }
}
