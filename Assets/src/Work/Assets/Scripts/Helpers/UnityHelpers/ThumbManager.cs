/*
 * Renders a copy of the current camera into a temporary 8x antialiased render texture, reads it
 * into a new ARGB32 Texture2D and cleans up.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;
using ICSharpCode.SharpZipLib.Zip;


public static class ThumbManager
{
	/// <summary>
	/// Waits for the end of the frame before rendering and hands the texture to the callback if one
	/// is given.
	/// </summary>
	public static IEnumerator CreateThumb(int width, int height, Action<Texture2D> callback)
	{
		Camera cam = ScreenShotManager.CopyCam(CCamera.current);

		cam.hideFlags = HideFlags.HideAndDontSave;

		RenderTexture currRT = RenderTexture.active;

		Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB32, false);

		cam.targetTexture = RenderTexture.GetTemporary(tex.width, tex.height, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 8);
        // Render the image from the camera
        yield return new WaitForEndOfFrame();

        // ReadPixels copies from RenderTexture.active, so the camera target must be made active
        // first; the previous active texture is restored afterwards.
        RenderTexture.active = cam.targetTexture;

        cam.Render();
        // Pull texture from camera
        tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        tex.Apply();

		RenderTexture.active = currRT;
		// free rented RenderTexture

		RenderTexture.ReleaseTemporary(cam.targetTexture);
		// The copied camera and the temporary render texture are released, but the returned
		// Texture2D is not destroyed here.
		UnityEngine.Object.Destroy(cam.gameObject);

		if (callback != null)
		{
			callback(tex);
		}
	}

	/// <summary>
	/// Renders right away without waiting for the frame end; the default size is 400 by 226.
	/// </summary>
	public static Texture2D CreateThumb(int width = 400, int height = 226)
	{
		Camera cam = ScreenShotManager.CopyCam(CCamera.current);
        cam.hideFlags = HideFlags.HideAndDontSave;
		RenderTexture currRT = RenderTexture.active;

		Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB32, false);

		cam.targetTexture = RenderTexture.GetTemporary(tex.width, tex.height, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 8);
        RenderTexture.active = cam.targetTexture;
        cam.Render();
        tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        tex.Apply();
        RenderTexture.active = currRT;
        RenderTexture.ReleaseTemporary(cam.targetTexture);
        UnityEngine.Object.Destroy(cam.gameObject);
        return tex;
	}

}
