/*
 * Positions a camera over the current floor, captures screenshots and a turntable image sequence,
 * and builds the parameter strings that describe a camera for render tasks. SetupCameraToViewCeil
 * reads the floor bounds and stores their center and two size factors in static fields. It then
 * tilts the camera and moves it until the bounds fit. SetupCameraToVideoPosition and
 * RotateCameraAroundCenter depend on those stored values, so the ceil setup has to run first. The
 * coroutines place recCam through these methods, hide the grid, capture through ScreenShotManager,
 * keep the texture on POPGui.handler and, in the web player, also post the encoded image.
 */
using System.Collections;
using System.Text;
using UnityEngine;

public class Photograph : MonoBehaviour
{
	public float distance = 10;
	public float rotationStep = 10;
	public Camera recCam;

	//-------------------------------------------
	//SCREENSHOTS--- ----------------------------
	public float width = 480;
	public float height = 360;
	//-------------------------------------------
	public float maxSize = 1000;

	/// <summary>
	/// Render-task strings recorded by CreateTopView and Create3DView, each with its own action
	/// suffix appended.
	/// </summary>
	public static string lastTopCamPosition;
	public static string last3DViewCamPosition;
	
	/// <summary>
	/// Uses a 45 degree tilt. Because 45 is above 20, the pull-back in the overload below is scaled
	/// by 0.25.
	/// </summary>
	public static void SetupCameraToVideoPosition(Camera cam) {
		SetupCameraToVideoPosition(cam, 45);
	}
	
	
	/// <summary>
	/// Shared by the static methods and written only by SetupCameraToViewCeil. center stays
	/// Vector3.zero until that method has run once.
	/// </summary>
	static Vector3 center = Vector3.zero;
	static float sqCoef	= 0;
	static float diag = 0;
	static float fWbyH = 1;
	public static void SetupCameraToVideoPosition(Camera cam, float an) {
		SetupCameraToViewCeil(cam, an);

		// Takes the distance from the camera to a point half a wall height below center, divides
		// it by sin(an), then scales it by 0.25 when an is above 20 and by 2 otherwise. For
		// example, a distance of 10 at an = 45 gives 10 / 0.707 * 0.25 ≈ 3.54.
		float d = (center - Vector3.up * UGlobalParameters.wallHeight / 2 - cam.transform.localPosition).magnitude / Mathf.Sin(an * Mathf.Deg2Rad) * (an > 20 ? 0.25f : 2);
		// sqCoef and diag come from the SetupCameraToViewCeil call just above, so larger or
		// squarer floors push the camera further back.
		d *= sqCoef + diag;

		if (WidgetExportPanel.IsOpened) {
			d *= 0.5f;
		}

		// Aiming first and then moving back along the new forward keeps center in the middle of
		// the view.
		cam.transform.LookAt(center);
		cam.transform.localPosition -= cam.transform.forward * d;
	}
	/// <summary>
	/// The angle is in degrees, and the orbit uses whatever center the last setup call stored.
	/// </summary>
	public static void RotateCameraAroundCenter(Camera cam, Vector3 axis, float an) {
		cam.transform.RotateAround(center, axis, an);
	}

	public static void SetupCameraToViewCeil(Camera cam, float an) {
		SetupCameraToViewCeil(cam, an, false);
	}

	/// <summary>
	/// Gathers bounds, stores the shared factors, tilts the camera and then lets MoveTillVisible
	/// pull it back until the bounds are in view for the capture aspect ratio.
	/// </summary>
	public static void SetupCameraToViewCeil(Camera cam, float an, bool lookAtCenter) {
		Debug.Log("Setup camera to view ceil, an: " + an);
		Bounds bounds = CameraControl.GetBoundsOfCurrentFloor(false, true);

		// In substrate mode the substrate's renderer bounds replace the floor bounds. They are
		// stretched upward by the floor height plus 1 so the box covers the room height.
		if (HiddenControlPanel.bySubstrate && SubstrateControl.Current != null) {
			bounds = SubstrateControl.Current.transform.GetComponent<Renderer>().bounds;
			bounds.Encapsulate(bounds.center + Vector3.up * (ProjectsManager.CurrentFlat.currentFloor.Height+1f));
		}

		center = bounds.center;
		// Reduced to the shorter-to-longer side ratio, which lies in (0, 1]. For example, a 10 by
		// 5 footprint gives 2, which becomes 0.5.
		sqCoef = bounds.size.x / bounds.size.z;
		if (sqCoef > 1) {
			sqCoef = 1.0f / sqCoef;
		}
		// Computed from the footprint sizes exactly as written and scaled by 0.06. It is used only
		// as an additive term in the video-position pull-back.
		diag		= Mathf.Sqrt(bounds.size.x * bounds.size.x + bounds.size.z + bounds.size.z) * 0.06f;

		fWbyH = ScreenShotManager.texCoef;
		// Tilts about the camera's right axis through the bounds center. Zero skips the tilt, so
		// the top view stays looking straight down.
		if (an != 0) {
			cam.transform.RotateAround(bounds.center, cam.transform.right, -an);
		}

		CameraControl.MoveTillVisible(cam, bounds, fWbyH, true);
		if (lookAtCenter) cam.transform.LookAt(center);
	}
	
	/// <summary>
	/// Overwrites the inspector width and height, so every later capture on this instance uses
	/// 1280x960.
	/// </summary>
	void SetupSizeOfScreen() {
		width = 1280;
		height = 960;
		Debug.Log(string.Format("Size: {0}x{1}", width, height));
	}

	
	/// <summary>
	/// Points the camera straight down with world forward as image up. It records the position
	/// string before the capture, and restores the previous grid setting afterwards even if the
	/// capture fails.
	/// </summary>
	public IEnumerator CreateTopView(ProgressBarItem pi) {
		pi.text = "Создание вида сверху...";
		recCam.orthographic = false;
		recCam.transform.forward = -Vector3.up;
		recCam.transform.up = Vector3.forward;
		pi.progress = 10;
		SetupCameraToViewCeil(recCam, 0);
		recCam.transform.LookAt(center);
		lastTopCamPosition = CreateRenderTaskCamString(recCam) + ";action=uploadTopview";
		SetupSizeOfScreen();
		pi.progress = 50;

		bool oldShowGrid = ProjectsManager.CurrentFlat.showGrid;

		GraphicSetting.ShowGrid(false);

		recCam.enabled = true;
		Debug.Log("Start create screenshot...");
		// Cleared before the capture so that a failed capture leaves null, which the check below
		// detects.
		tex = null;
		pi.imgHeight = (int)height;
		pi.imgWidth = (int)width;
		yield return StartCoroutine(ScreenShotManager.CreateScreenShotWOPlane(recCam, (int)width, (int)height, HiddenControlPanel.freePixels, 1, (t) => { tex = t; LoadManager.MarkTextureAsGUITexture(tex); }, false));
		Debug.Log("...end create screenshot.");

		if (tex != null) {
			byte[] jpgBytes = tex.EncodeToJPG(100);
			// On desktop the texture is kept and a one second wait precedes completion. In the web
			// player the quality-100 JPEG is posted and the server reply is stored in pi.result.
			if (!CApplication.IsWebPlayer) {
				POPGui.handler.exp_top = tex;
				yield return new WaitForSeconds(1);
				pi.progress = 100;
			}
			else {
				yield return StartCoroutine(ProjectSaverStatic.SendBinaryToServer(GetUrlForPOST("saveTopView"), jpgBytes, pi, (wwwText) => { pi.result = wwwText;	}));
				POPGui.handler.exp_top = tex;
			}
			Debug.Log("Top 3D plan sended");
		}
		else {
			Debug.LogError("Create screenshot error!");
		}

		GraphicSetting.ShowGrid(oldShowGrid);
	}
	
	/// <summary>
	/// Resets recCam to the origin looking down, applies the video position, then orbits 45 degrees
	/// around center before recording the position string.
	/// </summary>
	public IEnumerator Create3DView(ProgressBarItem pi) {
		pi.text = "Создание 3D вида...";
		pi.progress = 10;
		recCam.transform.forward = -Vector3.up;
		recCam.transform.up = Vector3.forward;
		recCam.transform.position = Vector3.zero;
		
		SetupCameraToVideoPosition(recCam);
		recCam.transform.RotateAround(center, Vector3.up, 45);
		last3DViewCamPosition = CreateRenderTaskCamString(recCam) + ";action=upload3dview";
		Debug.Log(last3DViewCamPosition);
		
		pi.progress = 50;
		
		SetupSizeOfScreen();
		bool oldShowGrid = ProjectsManager.CurrentFlat.showGrid;
		
		GraphicSetting.ShowGrid(false);
		tex = null;
		pi.imgHeight = (int)height;
		pi.imgWidth = (int)width;
		yield return StartCoroutine(ScreenShotManager.CreateScreenShotWOPlane(recCam, (int)width, (int)height, HiddenControlPanel.freePixels, 1, (t) => { tex = t; LoadManager.MarkTextureAsGUITexture(tex); }, false));
		
		byte[] jpgBytes = tex.EncodeToJPG(100);
		// Branches the same way as the top view: keep the texture locally, or post the JPEG and
		// then keep it.
		if (!CApplication.IsWebPlayer) {
			POPGui.handler.exp_3d = tex;
			yield return new WaitForSeconds(1);
			pi.progress = 100;
		}
		else {
			yield return StartCoroutine(ProjectSaverStatic.SendBinaryToServer(GetUrlForPOST("save3DView"), jpgBytes, pi,
                (wwwText) =>
                {
                    pi.result = wwwText;
                }));

			POPGui.handler.exp_3d = tex;
		}
		Debug.Log("3D plan sended");
		GraphicSetting.ShowGrid(oldShowGrid);
	}
	
	/// <summary>
	/// Same placement as Create3DView, except that the camera aims a full wall height below center
	/// before orbiting.
	/// </summary>
	public void TestPos() {
		SetupCameraToVideoPosition(recCam);
		recCam.transform.LookAt(center - Vector3.up * UGlobalParameters.wallHeight);
		recCam.transform.RotateAround(center, Vector3.up, 45);
	}

    /// <summary>
    /// Uses zero padding and lets the caller choose PNG. The callback receives whatever the capture
    /// wrote into the shared tex field.
    /// </summary>
    public IEnumerator CreteScreenShotPreview(TextureCallback _callback, int _width, int _height, bool _usepng)
    {
        yield return StartCoroutine(ScreenShotManager.CreateScreenShotWOPlane(recCam, _width, _height, 0/*padding*/, 1, (t) => { tex = t; }, _usepng));
        _callback(tex);
    }

    public IEnumerator CreteQuickScreenShot(TextureCallback _callback, int _width, int _height) {
		yield return StartCoroutine(ScreenShotManager.CreateScreenShotWOPlane(recCam, _width, _height, HiddenControlPanel.freePixels, 1, (t) => { tex = t; }));
		_callback(tex);
	}

	/// <summary>
	/// Yields one frame after setting the progress text, before the capture starts.
	/// </summary>
	public IEnumerator CreateScreenshot(ProgressBarItem pi) {
		pi.text = LanguageManager.GetTranslateWord("creating screenshot");
		pi.progress = 10;

		yield return null;
		tex = null;

		pi.imgHeight = (int)height;
		pi.imgWidth = (int)width;
		yield return StartCoroutine(ScreenShotManager.CreateScreenShotWOPlane(recCam, (int)width, (int)height, HiddenControlPanel.freePixels, 1, (t) => { tex = t; }));

		POPGui.handler.exp_screenShot = tex;
		pi.progress = 100;
	}

	/// <summary>
	/// For example, "saveTopView" gives "/projects/saveTopView".
	/// </summary>
	public static string GetUrlForPOST(string action) {
		return string.Format("/projects/{0}", action);
	}
	
	/// <summary>
	/// Shared by all capture coroutines. Running two of them at once would overwrite each other's
	/// result.
	/// </summary>
	Texture2D tex;
	/// <summary>
	/// Orbits recCam in rotationStep degree steps on a white solid background at graphics level 2.
	/// Each frame is encoded as PNG and added to one form as file_N.png. With a step of 10, frames
	/// are taken at 0 through 350 degrees, giving 36 frames, and each frame adds about 0.69
	/// progress, 25 in total.
	/// </summary>
	public IEnumerator CreateVideoClip(ProgressBarItem pi) {
		pi.text = "Создание видео ролика...";
		
		recCam.transform.forward = -Vector3.up;
		recCam.transform.up = Vector3.forward;
		recCam.transform.position = Vector3.zero;
		
		SetupCameraToVideoPosition(recCam);
		
		WWWForm form = new WWWForm();
		
		float curRot = 0;
		int cadrCount = 0;
		int totalBytesCount = 0;
		var lookPoint = center;
		recCam.transform.LookAt(lookPoint);
		var sCol = recCam.backgroundColor;
		var sFlag = recCam.clearFlags;
		recCam.clearFlags = CameraClearFlags.SolidColor;
		recCam.backgroundColor = Color.white;
		GraphicsManager.SetLevel(2);
		do {
			tex = null;
			yield return StartCoroutine(ScreenShotManager.CreateScreenShotWOPlane(recCam, (int)width, (int)height, HiddenControlPanel.freePixels, 1, (t) => { tex = t; }));
			
			byte[] jpgBytes = tex.EncodeToPNG();
			form.AddBinaryData("file", jpgBytes, string.Format("file_{0}.png", cadrCount));
			
			totalBytesCount += jpgBytes.Length;
			
			// The first frame becomes the preview if none exists yet. Frames after the first are
			// destroyed once encoded, and frame 0 is kept because it may be that preview.
			if (POPGui.handler.exp_vid == null) {
				POPGui.handler.exp_vid = tex;
				LoadManager.MarkTextureAsGUITexture(POPGui.handler.exp_vid);
			}
			if (cadrCount > 0)
				Destroy(tex);
			jpgBytes = null;
			
			cadrCount++;
			yield return null;
			curRot += rotationStep;
			recCam.transform.RotateAround(center, Vector3.up, rotationStep);
			recCam.transform.LookAt(lookPoint);
			
			pi.progress += rotationStep * 25 / 360;
		}
		while (curRot < 360);
		// Restores the graphics level and the camera's background settings changed before the
		// loop.
		GraphicsManager.SetLevel(0, true);
		recCam.backgroundColor = sCol;
		recCam.clearFlags = sFlag;
		if (!CApplication.IsWebPlayer) {
			pi.progress = 95;
		}
		else {
			// The project id is sent only when it is not "0".
			if (UGlobalParameters.ProjectId != "0") {
				form.AddField("id", UGlobalParameters.ProjectId);
			}
			yield return StartCoroutine(ProjectSaverStatic.SendBinaryToServer(GetUrlForPOST("save3DVideo"), form, pi,
                (wwwText) =>
                {
                    pi.result = wwwText;
                }));
		}
		// Converts bytes to megabytes. For example, 5242880 bytes prints as 5.00.
		Debug.Log(string.Format("Video sended! Common video size: {0} MB, cadrs count: {1}", (totalBytesCount / (1024f * 1024f)).ToString("f2"), cadrCount));
    }
	
	public static string CreateRenderTaskCamString(Camera cam) {
		return CreateRenderTaskCamString(cam, cam.fieldOfView);
	}

	/// <summary>
	/// Produces semicolon-separated key=value pairs. roomCaption names the room under the camera,
	/// or the translated "outside" when there is none. Optional flags carry their own leading
	/// semicolon and become empty strings when off.
	/// </summary>
	public static string CreateRenderTaskCamString(Camera cam, float customFov) {
		var r = Room.GetRoomUnderPoint(cam.transform.position);
		string roomStatus = string.Format("roomCaption={0}", LanguageManager.GetTranslateWord("outside"));
		if (r != null) {
			roomStatus = string.Format("roomCaption={0};roomArea={1}", LanguageManager.GetTranslateWord(r.translateKeySType), r.realArea);
		}

		return string.Format("camFov={0};camPos={1};camRot={2};floorIndex={3}{4}{5};{6};{7};{8}{9}",
			customFov.ToString("f4"), cam.transform.position.ToString("f4"),
			cam.transform.eulerAngles.ToString("f4"),
			ProjectsManager.CurrentFlat.CurrentFloorID,
			HiddenControlPanel.exportFullHouse ? ";fullHouse": "",
			WWWHelper.useTestServer ? ";usetestserver": "",
			roomStatus, "app=" + APITelromex.RootDomain,
			string.Format("materialsVersion={0}", MaterialsVersion.CurrentVersion),
			(ProjectsManager.CurrentFlat.GetOption("useExpocorrection", false) ? ";useExpocorrection" : "") );
	}

	/// <summary>
	/// Builds the string from an explicit position and Euler angles instead of a camera. Options
	/// are appended in a fixed order, each starting with a semicolon.
	/// </summary>
	public static string CreateRenderTaskCamString(Vector3 camPos, Vector3 camEul, float cmFov, DOFValue dof = null, ClippingValue clipping = null, bool? cutScene = null, params string[] adds) {
		var options = new System.Text.StringBuilder();

		options.AppendFormat("camFov={0};camPos={1};camRot={2};floorIndex={3};materialsVersion={4};{5}",
		                cmFov.ToString("f4"), camPos.ToString("f4"),
		                camEul.ToString("f4"), ProjectsManager.CurrentFlat.CurrentFloorID,
		                MaterialsVersion.CurrentVersion,
		                "app=" + APITelromex.RootDomain
		               );

		options.Append(string.Format(";materialsVersion={0}", MaterialsVersion.CurrentVersion));
		if (HiddenControlPanel.exportFullHouse) {
			options.Append(";fullHouse");
		}
		if (WWWHelper.useTestServer) {
			options.Append(";usetestserver");
		}
		var r = Room.GetRoomUnderPoint(camPos);
		if (r != null) {
			options.AppendFormat(";roomCaption={0};roomArea={1}",
			                     LanguageManager.GetTranslateWord(r.translateKeySType), r.realArea);
		}
		else {
			options.AppendFormat(";roomCaption={0}", LanguageManager.GetTranslateWord("outside"));
		}

		if (dof != null && dof.enabled) {
			options.AppendFormat(";usedof_{0}_{1}", dof.aperture.ToString(), dof.focalDistance.ToString());
		}

		if (clipping != null && clipping.enabled) {
			options.AppendFormat(";camNearClip={0};camFarClip={1}", clipping.near, clipping.far);
		}
		if (ProjectsManager.CurrentFlat.GetOption("useExpocorrection", false)) {
			options.Append(";useExpocorrection");
		}
		if (HiddenControlPanel.dontBuildEnv) {
			options.Append(";dontBuildEnv");
		}
		if (HiddenControlPanel.animationAround) {
			options.Append(";animCameraAround");
		}
		if (HiddenControlPanel.addLightToDarkRooms) {
			options.Append(";addLightToDarkRooms");
		}

		// true forces the cut-scene options on, false suppresses them, and null defers to the
		// panel setting.
		if (cutScene == true || (cutScene == null && HiddenControlPanel.cutScene)) {
			options.Append(";cutScene");

			// Written only when the values differ from the defaults compared here.
			if (HiddenControlPanel.cutHeight != "0") {
				options.AppendFormat(";cutHeight={0}", HiddenControlPanel.cutHeight);
			}
			if (HiddenControlPanel.sSliceColor != "3e4852") {
				options.AppendFormat(";sliceColor={0}", HiddenControlPanel.sSliceColor);
			}
		}

		// Appended verbatim with no separator added, so the configured text must supply its own
		// leading semicolon.
		if (!string.IsNullOrEmpty(UGlobalParameters.clientConfig.renderAdditionalString)) {
			options.Append(UGlobalParameters.clientConfig.renderAdditionalString);
		}

		if (HiddenControlPanel.disableLights) {
			options.Append(";disableLights");
		}
		if (HiddenControlPanel.disableSun) {
			options.Append(";disableSun");
		}
		if (HiddenControlPanel.sphereView) {
			options.Append(";sphereView");
		}

		if (HiddenControlPanel.disableCeil) {
			options.Append(";disableCeil");
		}
		if (HiddenControlPanel.renderToPNG) {
			options.Append(";ext_png");
		}

		if (HiddenControlPanel.useCoronaRender) {
			options.Append(";#CORONA");
		}
		if (HiddenControlPanel.useCoronaRender) {
			options.Append(";#CORONA");
		}
		if (ProjectsManager.CurrentFlat.GetOption("renderToLuxcore", false)) {
			options.Append(";#LUXCORE");
		}

		// disableAO takes precedence, so the custom AO values are ignored while it is set.
		if (HiddenControlPanel.disableAO) {
			options.Append(";disableAO");
		}
		else if (HiddenControlPanel.useCustomAO) {
			options.AppendFormat(";useCustomAO;aoAmount={0};aoRadius={1}", 
			                     HiddenControlPanel.aoAmount,  HiddenControlPanel.aoRadius);
		}

		// Added only while the panel is open with a custom resolution. Portrait swaps the order,
		// so width "1920" and height "1080" give res=1080x1920.
		if (HiddenControlPanel.IsOpen && HiddenControlPanel.useCustomResolution) {
			if (HiddenControlPanel.isLandscape) {
				options.AppendFormat(";res={0}x{1}", HiddenControlPanel.strRenderWidth, HiddenControlPanel.strRenderHeight);
			}
			else {
				options.AppendFormat(";res={1}x{0}", HiddenControlPanel.strRenderWidth, HiddenControlPanel.strRenderHeight);
			}
		}
		// Null and empty extras are skipped, and each remaining extra is prefixed with a
		// semicolon.
		if (adds != null) {
			for (int i = 0; i < adds.Length; i++) {
				if (!string.IsNullOrEmpty(adds[i])) {
					options.AppendFormat(";{0}", adds[i]);
				}
			}
		}
		return options.ToString();
	}

	/// <summary>
	/// A separate lighting string, with sun rotation given to three decimals and the floor's
	/// environment, sun and additional intensities.
	/// </summary>
	public static string AddirionalRenderInfo => 
		string.Format("sunRot={0};envInt={1};sunInt={2};addInt={3}",
			SunPositionManager.SunRotation.ToString("f3"), ProjectsManager.CurrentFlat.EnvironmentIntensity,
			ProjectsManager.CurrentFlat.sunIntensity, ProjectsManager.CurrentFlat.AddEnvironmentIntensity
		);
}
