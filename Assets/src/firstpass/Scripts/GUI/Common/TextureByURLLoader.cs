using System;
using UnityEngine;

// Loads a texture from the image link that the user copied: shows the link for confirmation,
// then downloads it with LoadManager.
public static class TextureByURLLoader
{
	public static void LoadTextureByURL(Action<Texture> onLoaded, Action onCancel, Action onError, bool considerPNG = false)
	{
		// Only an http or https link from the clipboard goes through. Anything else shows a hint
		// and calls onCancel.
		string url = GUIUtility.systemCopyBuffer == null ? string.Empty : GUIUtility.systemCopyBuffer.Trim();
		if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
		{
			UITHintManager.ShowHintFromTranslation("copy image link first");
			if (onCancel != null)
				onCancel();
			return;
		}
		// Without a confirmation balloon, the texture loads at once.
		if (ConfirmBaloonGUI.handler == null)
		{
			Load(url, onLoaded, onError, considerPNG);
			return;
		}
		ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("by url"), url, onCancel, () => Load(url, onLoaded, onError, considerPNG));
	}

	static void Load(string url, Action<Texture> onLoaded, Action onError, bool considerPNG)
	{
		Texture loaded = null;
		// Busy stays set until the load finishes. A null texture leads to onError, and every
		// callback may be null.
		UGlobalParameters.Busy = true;
		CommonHelper.RunCoroutine(LoadManager.LoadTexture(url, (t) => loaded = t, false, false, considerPNG), () =>
		{
			UGlobalParameters.Busy = false;
			if (loaded != null)
			{
				if (onLoaded != null)
					onLoaded(loaded);
			}
			else if (onError != null)
				onError();
		});
	}
}
