/*
 * Shows a small popup that offers three ways to get an image: from catalog lots, from a URL, or
 * from a local file. Each way ends by calling the stored TextureCallback with a Texture2D, or with
 * null on cancel or failure. The ShowHelper overloads all funnel into the full overload, which
 * stores the callbacks and places the popup near the pointer. The local-file path runs as a
 * coroutine: it waits for the asynchronous file browser, checks the extension, reads the bytes and
 * decodes them. UGlobalParameters.Busy is raised while a file or lot is loading, and each exit of
 * the file coroutine clears it.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;

public class ImageUploadHelper : MonoBehaviour
{
	public TextMeshProUGUI caption;
	public GameObject fromCatButton;
	
	private TextureCallback callback;
	private GetLotCallback lotCallback;
	Action fromCatalogCallback;

	private bool considerPNG;

	
	public void ShowHelper(TextureCallback _callback, bool _fromCatalog = false, GetLotCallback _lotCallBack = null, Action fromCatalogCallback = null)
	{
		// The default caption is passed as a translation key, so LanguageManager resolves it like
		// any other key.
		ShowHelper(_callback, "JPG, max 30MB, 8000×8000px", _fromCatalog, _lotCallBack, false, fromCatalogCallback);
	}

	public void ShowHelper(TextureCallback _callback, string _captionKey, bool _fromCatalog = false, GetLotCallback _lotCallBack = null, bool _considerPNG = false, Action fromCatalogCallback = null)
	{
		// Anchors the popup at the current pointer position and never opens the file browser at
		// once.
		ShowHelper(_callback, InputVCR.handler.mousePosition, _captionKey, _fromCatalog, _lotCallBack, false, _considerPNG, fromCatalogCallback);
	}

	public void ShowHelper(TextureCallback _callback, Vector3 _pos, string _captionKey, bool _fromCatalog = false, GetLotCallback _lotCallBack = null, bool loadFromPCNow = false, bool _considerPNG = false, Action _fromCatalogCallback = null)
	{
		callback = null;
		lotCallback = null;
		gameObject.SetActive(true);
		callback = _callback;
		lotCallback = _lotCallBack;
		fromCatalogCallback = _fromCatalogCallback;
		considerPNG = _considerPNG;
		caption.text = LanguageManager.GetTranslateWord(_captionKey);
		fromCatButton.SetActive(_fromCatalog);
		// Keeps the popup inside the screen, scaled by InterfaceScale: with a scale of 1 on a
		// 1920-wide screen, x stays within 100..1820, and y stays between the panel height plus 10
		// and 10 below the top edge.
		_pos.x = Mathf.Clamp(_pos.x, 100 * GLobalUI.InterfaceScale, Screen.width - 100 * GLobalUI.InterfaceScale);
		_pos.y = Mathf.Clamp(_pos.y, (((RectTransform)transform).rect.height + 10) * GLobalUI.InterfaceScale, Screen.height - 10 * GLobalUI.InterfaceScale);
		gameObject.transform.position = _pos;
        // With loadFromPCNow the file browser opens straight away and the popup hides itself
        // without waiting for a click.
        if (loadFromPCNow)
        {
			UploadFromPC();
			gameObject.SetActive(false);
		}
	}

	public void OnClose()
	{
		// Calling back with null is how callers learn that nothing was chosen.
		if (callback != null)
			callback(null);
	}

	public void UploadFromCatalog()
	{
		// A caller-supplied catalog action replaces the built-in lot picker completely.
		if(fromCatalogCallback != null)
        {
			fromCatalogCallback();
			return;
        }


		List<Lot> lots = UGlobalParameters.CurrentUser.Library.Textures.lots;
		// With no texture library loaded, this returns without calling any callback.
		if(lots == null)
		{
			return;
		}

		LotsDisplayGUI.DisplayLots(lots, null, false, null, delegate (Lot l) {
			// A lot callback gets the raw Lot; without one, the lot's source texture is loaded and
			// passed to the texture callback.
			if (lotCallback != null)
			{
				lotCallback(l);
			}
			else
			{
				GetTextureFromLot(l);
			}
			LotsDisplayGUI.Close();
			}, null);
    }

    public void UploadByLink()
	{
		// The first delegate receives the loaded texture; the 'as' cast yields null if it is not a
		// Texture2D. The second and third delegates both report null, and only the third shows a
		// load-error hint.
		TextureByURLLoader.LoadTextureByURL(delegate (Texture _t) {
			if (callback != null)
				callback(_t as Texture2D);
		}, delegate {
			if (callback != null)
				callback(null);
		}, delegate {
			if (callback != null)
				callback(null);
			UITHintManager.ShowHintFromTranslation("load error");
		}, considerPNG);
	}

	public void UploadFromPC()
	{
		CommonHelper.RunCoroutine(UploadFromPCWithoutLotIE());
	}

	private IEnumerator UploadFromPCWithoutLotIE()
	{
		string lotName = "";
		string filepath = "";

		UGlobalParameters.Busy = true;

		// The browser answers through a callback, so this flag is polled once per frame until it
		// reports. filepath stays empty when no file was picked.
		bool fileChosen = false;
		
		ExtFilter filter = new ExtFilter("Image Files", new string[] { "jpg", "jpeg", "png" });
		
		PopFileBrowser.OpenFilePanelAsync(LanguageManager.GetTranslateWord("choose file"),
			UGlobalParameters.lastOpenedFolder, filter, delegate (string[] files)
		{
			if (files != null && files.Length > 0)
			{
				filepath = files[0];
			}

			fileChosen = true;
		}, false);

		while(!fileChosen)
        {
			yield return null;
        }

		Debug.LogFormat("Choose upload file {0}", filepath);

		if (string.IsNullOrEmpty(filepath))
		{
			Debug.LogFormat("File {0} is null or empty!", filepath);
			UGlobalParameters.Busy = false;
			OnClose();
			yield break;
		}
		// A path that is not on disk only logs at this point; the null check on the read bytes
		// below ends the coroutine in that case.
		if (!ImageUploadHelper.IsRightFile(filepath, filter.Extensions))
		{
			Debug.LogFormat("File " + filepath + " is wrong!");
			UITHintManager.ShowHintFromTranslation("unsupported file format");
			UGlobalParameters.Busy = false;
			OnClose();
			yield break;
		}
		if (!System.IO.File.Exists(filepath))
			Debug.LogFormat("File {0} is not exists!", filepath);

		UGlobalParameters.lastOpenedFolder = System.IO.Path.GetDirectoryName(filepath);
		// When PNG matters, the texture name keeps the extension so callers can tell the format,
		// e.g. "wall.png" rather than "wall".
		if (considerPNG)
			lotName = System.IO.Path.GetFileName(filepath);
		else
			lotName = System.IO.Path.GetFileNameWithoutExtension(filepath);

		Debug.LogFormat("Try upload {0}, filename: {1}", filepath, lotName);

		byte[] data = LoadFileFromDisk(filepath);

		if (data == null)
		{
			Debug.LogFormat("File {0} is null or empty!", filepath);
			UGlobalParameters.Busy = false;
			OnClose();
			yield break;
		}
		// The 2×2 size is only a starting size; LoadImage replaces it with the decoded image's
		// dimensions.
		Texture2D tex = new Texture2D(2, 2);
		tex.LoadImage(data);
		tex.name = lotName;
		if (callback != null)
			callback(tex as Texture2D);

		UGlobalParameters.Busy = false;
	}

	/// <summary>
	/// Any read exception is logged and turned into null, which the coroutine treats like an empty
	/// file.
	/// </summary>
	byte[] LoadFileFromDisk(string filePath)
	{
		try
		{
			return System.IO.File.ReadAllBytes(filePath);
		}
		catch (Exception e)
		{
			Debug.Log("Then load file " + filePath + " from disk, ex: " + e.Message);
		}
		return null;
	}

	#region FILECHECK

	/// <summary>
	/// Only the file name is lowercased, so the extensions must be given in lowercase: "PHOTO.JPG"
	/// matches "jpg", but no name would match "JPG".
	/// </summary>
	public static bool IsRightFile(string file, string[] extensions)
	{
		for(int i = 0; i < extensions.Length; i++)
        {
			if(file.ToLower().EndsWith(extensions[i]))
            {
				return true;
            }
        }
		return false;
	}

	#endregion

	/// <summary>
	/// Busy stays raised until the lot's source texture coroutine completes, and its completion
	/// delegate hands sourceTexture to the texture callback.
	/// </summary>
	private void GetTextureFromLot(Lot _l)
	{
		UGlobalParameters.Busy = true;
		CommonHelper.RunCoroutine(_l.LoadSourceTex(false), delegate {
			UGlobalParameters.Busy = false;
			if (callback != null)
			{
				callback(_l.sourceTexture as Texture2D);
			}
		});
	}
}
