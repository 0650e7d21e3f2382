/*
 * Manages user texture and model lots: editing a lot's texture in an external editor and saving
 * the result, creating new lots from textures, and picking model files. StartEditUserTexture
 * stores the lot, category and callbacks in static fields. OnEndEditUserTexture later reads them
 * to save the edited bytes either over the lot or as a new lot, then clears the lot and category.
 * Because that state is shared, a second StartEditUserTexture before the editor returns replaces
 * the first one's. UGlobalParameters.Busy is raised while each long operation runs and lowered
 * when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class UserLotManager
{
    /// <summary>
    /// Callback and error handler kept from StartEditUserTexture until OnEndEditUserTextureIE
    /// finishes saving.
    /// </summary>
    private static Action<Lot> lotCallback = null;

    private static Action errorCallback = null;

    private static Lot lot = null;

    /// <summary>
    /// Category the edited lot is saved into; null means the library's common objects.
    /// </summary>
    private static Category category = null;

    /// <summary>
    /// Extensions from the client config when it lists any, else fbx, dae, 3ds and obj.
    /// </summary>
    public static string[] ModelExtensions
    {
        get
        {
            return (UGlobalParameters.clientConfig.ModelExtensions != null &&
                    UGlobalParameters.clientConfig.ModelExtensions.Length > 0)
                ? UGlobalParameters.clientConfig.ModelExtensions
                : new[] {"fbx", "dae", "3ds", "obj"};
        }
    }

    /// <summary>
    /// Same config override as ModelExtensions, but the fallback is skp only.
    /// </summary>
    public static string[] ModelExtensionsLocal
    {
        get { return (UGlobalParameters.clientConfig.ModelExtensions != null && UGlobalParameters.clientConfig.ModelExtensions.Length > 0) ? UGlobalParameters.clientConfig.ModelExtensions : new[] { "skp" }; }
    }
    /// <summary>
    /// Fixed list that ignores the client config.
    /// </summary>
    public static string[] ModelExtensionsLocalNew
    {
        get { return new[] { "fbx", "dae", "3ds", "obj", "skp" }; }
    }

    /// <summary>
    /// Returns at once for a null lot. Otherwise loads the lot's source texture, encodes it as PNG
    /// when the preview's extension contains png and as JPG otherwise, and opens the texture editor
    /// with it as base64 data.
    /// </summary>
    public static void StartEditUserTexture(Lot _l, Action<Lot> _callback, Action _error = null, Category _category = null)
    {
        if (_l == null) return;
        lotCallback = _callback;
        errorCallback = _error;
        lot = _l;
        category = _category;
        UGlobalParameters.Busy = true;
        CommonHelper.RunCoroutine(_l.LoadSourceTex(),
            () =>
            {
                if (_l.sourceTexture != null)
                {
                    // E.g. preview a/b.png gives image/.png, and removing the dot leaves
                    // image/png.
                    string ctype = string.Format("image/{0}", Path.GetExtension(_l.preview)).Replace(".", "");
                    string fn = Path.GetFileName(_l.preview);
                    string data = FUtilities.GetBase64FromBytes(ctype.Contains("png") ? ImageConversion.EncodeToPNG(_l.sourceTexture as Texture2D) : ImageConversion.EncodeToJPG(_l.sourceTexture as Texture2D), fn, ctype);
                    UIAPI.ShowTextureEditor(data, _l.id);
                }

                // Busy is lowered even when the texture failed to load, in which case no editor
                // opens.
                UGlobalParameters.Busy = false;
            });
    }

    /// <summary>
    /// Called when the editor returns; null bytes are ignored and leave the stored state in place,
    /// and lot and category are cleared only after the save coroutine ends.
    /// </summary>
    public static void OnEndEditUserTexture(byte[] _tex, bool _asNew = false, string ext = "jpg")
    {
        if (_tex == null) return;
        CommonHelper.RunCoroutine(OnEndEditUserTextureIE(_tex, _asNew, category, ext),
            () =>
            {
                lot = null;
                category = null;
            });
    }

    /// <summary>
    /// With _asNew, copies the stored lot, clears its id and creates a new lot from the bytes;
    /// otherwise saves the bytes into the stored lot. saveError stays null on success, and the
    /// error callback sets it to at least an empty string so a null message still counts as a
    /// failure.
    /// </summary>
    private static IEnumerator OnEndEditUserTextureIE(byte[] _tex, bool _asNew = false, Category _category = null, string ext = "jpg")
    {
        UGlobalParameters.Busy = true;
        Lot l = _asNew ? new Lot(lot) : lot;
        if (_asNew)
        {
            l.id = "";
        }

        Lot newLot = null;
        string saveError = null;
        if (_asNew)
        {
            yield return
                UGlobalParameters.CurrentUser.CurrentElibrary.CreateLot((_l) => { newLot = _l; },
                    (err) => { saveError = err ?? ""; }, l.caption, _category?? UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects, null, false, null, null, null, null, null, "fbx", null, "jpg", _tex);
        }
        else
        {
            yield return
                UGlobalParameters.CurrentUser.CurrentElibrary.SaveLot(l,
                    (_l) => { newLot = _l; }, (err) => { saveError = err ?? ""; }, _category?? UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects, null, false, false, _tex, ext);
        }
		
        if (saveError != null)
        {
            UITHintManager.ShowHintFromTranslation("textures.save.error");
            UGlobalParameters.Busy = false;
            errorCallback?.Invoke();
            yield break;
        }

        // Only an overwrite changes a texture already used in the scene, so only then are the
        // current flat's objects re-textured, in a coroutine that is not awaited here.
        if (_asNew == false)
        {
            CommonHelper.RunCoroutine(ApplyNewTextureToObjects(ProjectsManager.CurrentFlat, lot), null);
        }

        UGlobalParameters.Busy = false;

        // The caller gets the created lot when saving as new, or the stored, updated lot
        // otherwise.
        lotCallback?.Invoke(_asNew ? newLot : lot);

        StoreManager.UpdateGoods();

        Analytics.CustomEvent("TextureUploaded");
    }

    /// <summary>
    /// Encodes the texture as PNG when its format has alpha and as JPG otherwise, then creates a
    /// lot in the common objects category. Errors containing Out of limit show a balloon with a
    /// partner-specific message, and other errors show a generic hint. The goods list is refreshed
    /// and Busy lowered whether or not creation succeeded.
    /// </summary>
    public static IEnumerator CreateLotForUserTexture(Texture tex, string caption, GetLotCallback _lotCallBack, int[] filters = null )
    {
        UGlobalParameters.Busy = true;

        bool hasAlpha = GraphicsFormatUtility.HasAlphaChannel(tex.graphicsFormat);

        byte[] bytes = hasAlpha ? ImageConversion.EncodeToPNG(tex as Texture2D) : ImageConversion.EncodeToJPG(tex as Texture2D);

        Category cat = UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects;

        yield return
            UGlobalParameters.CurrentUser.CurrentElibrary.CreateLot((l) =>
                {
                    _lotCallBack?.Invoke(l);
                    Analytics.CustomEvent("TextureUploaded");
                },
                (string err) =>
                {
                    if (err.Contains("Out of limit"))
                    {
                        URGui.ShowBaloonCreateRenderLate("", LanguageManager.GetTranslateWord(UGlobalParameters.isPartner ? "out_of_cash" : "out_of_count"));

                        UITHintManager.ShowHintFromTranslation("textures.save.outoflimit");
                    }
                    else
                    {
                        UITHintManager.ShowHintFromTranslation("textures.save.error");
                    }
                }, tex.name, cat, null, false, null, null,
                null, null, null, (hasAlpha ? "png" : "jpg"), null, "jpg", bytes, null, null, null, null, filters);

        StoreManager.UpdateGoods();

        UGlobalParameters.Busy = false;
    }

    /// <summary>
    /// Stops unless the 3D view is shown, the flat has a 3D root and a lot is given. After loading
    /// the lot's texture, sets it as the main texture of every mesh config whose lot has the same
    /// id and reapplies that material.
    /// </summary>
    public static IEnumerator ApplyNewTextureToObjects(Flat flat, Lot _l)
    {
        if (!URGui.in3D || flat.Root3D == null || _l == null) yield break;

        yield return _l.LoadSourceTex();
        MaterialSetter[] ms = flat.Root3D.GetComponentsInChildren<MaterialSetter>();
        for(int m = 0; m < ms.Length; m++)
        {
            if (ms[m].confs != null && ms[m].confs.Count > 0)
            {
                foreach (MeshMatConfig c in ms[m].confs)
                {
                    if (c.setupedLot != null && c.setupedLot.id.Equals(_l.id))
                    {
                        MaterialBrokerStatic.SharedMaterialContainer(c.mr).mainTexture = _l.sourceTexture;
                        MaterialsManagerStatic.ApplyMaterialFromContainer(c.mr);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens an async file dialog and polls each frame until it answers. The callback then gets the
    /// first chosen path, or null when nothing was picked, the extension is not allowed or the file
    /// does not exist. On success the folder is remembered as the next dialog's start.
    /// </summary>
    public static IEnumerator StartSelectFile(string caption, string[] extensions, Action<string> callback)
    {
        UGlobalParameters.Busy = true;
        string file = string.Empty;
        bool end = false;
        ExtFilter filter = new ExtFilter("Model Files", extensions );
        PopFileBrowser.OpenFilePanelAsync(caption, UGlobalParameters.lastOpenedFolder, filter, (files) =>
        {
            if (files != null && files.Length > 0)
            {
                file = files[0];
            }
            end = true;
        });
        while (!end)
        {
            yield return null;
        }

        UGlobalParameters.Busy = false;
        if (string.IsNullOrEmpty(file))
        {
            Debug.LogFormat("File {0} is null or empty!", file);
            callback?.Invoke(null);
            yield break;
        }

        if (!ImageUploadHelper.IsRightFile(file, filter.Extensions))
        {
            Debug.LogFormat("File " + file + " is wrong!");
            UITHintManager.ShowHintFromTranslation("unsupported file format");
            callback?.Invoke(null);
            yield break;
        }
        if (!File.Exists(file))
        {
            Debug.LogFormat("File {0} is not exists!", file);
            callback?.Invoke(null);
            yield break;
        }

        UGlobalParameters.lastOpenedFolder = Path.GetDirectoryName(file);

        callback?.Invoke(file);
        yield return null;
    }
}
