/*
 * Offers two ways to get a texture, a local file picked in a file browser or a URL loaded by
 * TextureByURLLoader, and hands the result to textureCallback. ShowWindow stores the callbacks and
 * options before calling Init and Show, so the handlers wired once in Init see the latest values.
 * The local path runs as a coroutine that sets UGlobalParameters.Busy while it waits for the async
 * file panel, checks the extension, then loads and names the texture. OnClose also invokes the
 * onClose passed to ShowWindow.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;

public class UITUpladTexture : ActionsWindow
{
    System.Action onClose;
    TextureCallback textureCallback;
    /// <summary>
    /// When true, the texture name keeps its extension ("photo.png" rather than "photo"); the flag
    /// is also passed on to the URL loader.
    /// </summary>
    bool considerPNG;

    public void ShowWindow(System.Action _onClose, UITCatalogSettings _catSettings, TextureCallback _textureCallback = null, bool _considerPNG = false)
    {
        catSettings = _catSettings;
        textureCallback = _textureCallback;
        onClose = _onClose;
        considerPNG = _considerPNG;
        Init(UXMLElements.DefaultElements.uploadTextureWindow);
        Show(true);
    }

    public override void Init(VisualTreeAsset _vta)
    {
        if (inited)
            return;
        base.Init(_vta);
        window.Q<VisualElement>("FromDisk").AddManipulator(new Clickable(UploadFromPC));
        UITTranslationsManager.BindLabel(window.Q<VisualElement>("FromDisk").Q<Label>(), "from device");
        window.Q<VisualElement>("FromURL").AddManipulator(new Clickable(OnLoadByURL));
        UITTranslationsManager.BindLabel(window.Q<VisualElement>("FromURL").Q<Label>(), "by url");
    }

    public void UploadFromPC()
    {
        AnalitycsSender.AddAction("uicatalog.addtexture", "from my device");
        // The click only starts the coroutine and returns; the file dialog and the loading
        // continue over later frames.
        CommonHelper.RunCoroutine(UploadFromPCWithoutLotIE());
    }

    IEnumerator UploadFromPCWithoutLotIE()
    {
        string _title = "";
        string _filepath = "";
        UGlobalParameters.Busy = true;
        bool fileChosen = false;
        ExtFilter _filter = new ExtFilter("Image Files", "jpg", "jpeg", "png");
        PopFileBrowser.OpenFilePanelAsync(LanguageManager.GetTranslateWord("choose file"), UGlobalParameters.lastOpenedFolder, _filter, (files) =>
        {
            if (files != null && files.Length > 0)
            {
                _filepath = files[0];
            }
            fileChosen = true;
        });
        // Polls once per frame until the browser callback runs; a cancel or an empty selection
        // still sets fileChosen but leaves _filepath empty.
        while (!fileChosen)
            yield return null;
        if (string.IsNullOrEmpty(_filepath))
        {
            Debug.LogFormat("File {0} is null or empty!", _filepath);
            UGlobalParameters.Busy = false;
            OnClose();
            yield break;
        }
        // This branch only logs, and execution goes on to the extension check and the load.
        if (!File.Exists(_filepath))
        {
            Debug.LogFormat("File {0} is not exists!", _filepath);
        }

        // check file type
        if (!IsRightFile(_filepath, _filter.Extensions))
        {
            Debug.LogFormat("File " + _filepath + " is wrong!");
            UITHintManager.ShowHintFromTranslation("unsupported file format");
            UGlobalParameters.Busy = false;
            OnClose();
            yield break;
        }
        // Stored only after the extension check passes, so the next file panel opens in this
        // folder.
        UGlobalParameters.lastOpenedFolder = Path.GetDirectoryName(_filepath);
        Debug.LogFormat("Try upload {0}", _filepath);
        if (considerPNG)
            _title = Path.GetFileName(_filepath);
        else
            _title = Path.GetFileNameWithoutExtension(_filepath);

        Texture2D _texture = LoadManager.LoadTextureFromFile(_filepath);
        // When the load fails, the hint is shown and the callback still runs, with null.
        if (_texture == null)
        {
            UITHintManager.ShowHintFromTranslation("error load texture from file");
        }
        else
            _texture.name = _title;

        AnalitycsSender.AddAction("uicatalog.texture", "from my device");
        textureCallback?.Invoke(_texture);
        OnClose();
        // Busy is cleared after OnClose on this path, whereas the early exits clear it before
        // closing.
        UGlobalParameters.Busy = false;
    }

    public static bool IsRightFile(string file, string[] extensions)
    {
        for (int i = 0; i < extensions.Length; i++)
        {
            // Only the path is lowercased, and the match is by suffix without a dot:
            // "C:/A/Photo.JPG" becomes "c:/a/photo.jpg", which ends with "jpg" and returns true.
            if (file.ToLower().EndsWith(extensions[i]))
            {
                return true;
            }
        }
        return false;
    }

    void OnLoadByURL()
    {
        AnalitycsSender.AddAction("uicatalog.texture", "url");
        // On success, the result is cast with as, which yields null for any texture that is not a
        // Texture2D, and the window closes. The other two callbacks pass null, the last one also
        // showing a load error hint, and neither of them closes the window.
        TextureByURLLoader.LoadTextureByURL((_t) =>
        {
            AnalitycsSender.AddAction("uicatalog.addtexture", "via url");
            textureCallback?.Invoke(_t as Texture2D);
            OnClose();
        }, () =>
        {
            textureCallback?.Invoke(null);
        }, () =>
        {
            textureCallback?.Invoke(null);
            UITHintManager.ShowHintFromTranslation("load error");
        }, considerPNG);
    }

    public override void OnClose()
    {
        // The base close runs first, then the caller's onClose.
        base.OnClose();
        onClose?.Invoke();
    }
}
