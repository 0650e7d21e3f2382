/*
 * Drives plan export from a UI panel: toggles write the shared wall size and furniture options,
 * and three entry points start the StartExportIE coroutine. StartExportIE switches to 2D, computes
 * the output size and floor bounds, then calls CreateSavePlan. CreateSavePlan either builds an SVG
 * from floor data or renders a texture through Create2DPlan, then uploads it through the
 * paid-product request. Create2DPlan hides and reconfigures the scene and camera, captures the
 * image, and restores what it changed before invoking its callback. Static flags such as
 * createPlanInProgress and enableGlobalUI mark the export for the rest of the program.
 */
using UnityEngine;
using System.Collections;
using URCommon;
using System.Collections.Generic;
using UnityEngine.UI;

public class SimpleExportGUI : MonoBehaviour {

	/// <summary>
	/// When true, the floor's polyline root is deactivated for the capture and reactivated
	/// afterwards.
	/// </summary>
	public static readonly bool SKIP_EXPORT_POLYLINES_TO_PLAN = true;

	public Toggle showSizes;
	public Toggle showFurn;
	public Toggle showSanitary;
	public Toggle showLight;

	CanvasGroup cg;

    /// <summary>
    /// Caches the CanvasGroup once and loads widget settings for the current flat. It then mirrors
    /// the stored wall size and furniture options into the toggles.
    /// </summary>
    void OnEnable()
    {
		if (cg == null)
            cg = GetComponent<CanvasGroup>();
		HiddenControlPanel.InitWidgetSettings(ProjectsManager.CurrentFlat, false);
		showSizes.isOn = URGui.handler.plan_with_wall_sizes;
		showFurn.isOn = URGui.handler.plan_with_furniture;
	}

	void OnDisable()
	{
		// Writes back the widget settings when the panel closes.
		HiddenControlPanel.UpdateWidgetSettings();
	}

	public void OnChangeIncludeSizes(bool _val)
	{
		// These plan options are read later by StartExportIE, Create2DPlan, CreateSavePlan and
		// PlanPreparer.
		URGui.handler.plan_with_wall_sizes = _val;
	}

	public void OnChangeIncludeFurnitures(bool _val)
	{
		URGui.handler.plan_with_furniture = _val;
	}

	/// <summary>
	/// Opens the gallery at the exported image when the response holds a data table with a
	/// non-empty imgUri. Otherwise it does nothing, including on null.
	/// </summary>
	void LoadExported(System.Collections.Hashtable _res)
	{
		if (_res == null)
			return;
			var data = (System.Collections.Hashtable)CUtility.TryGetValue (_res, "data", null);
			if (data != null) {
			var imgUri = (string)data.TryGetValue ("imgUri", string.Empty);
			if (!string.IsNullOrEmpty (imgUri)) {
                UIAPI.ShowGallery(UGlobalParameters.ProjectId, null, imgUri, null);
			}
		}

	}

	public void StartExport()
	{
		// Both format flags are false, so CreateSavePlan encodes a JPG.
		// HiddenControlPanel.freePixels serves as the padding.
		CommonHelper.RunCoroutine(StartExportIE(ProjectsManager.CurrentFlat.currentFloor, ScreenShotManager.PlanExportResolution, HiddenControlPanel.freePixels, false, false), null);
	}

	public void CreatePlan(float width, float height, float padding, bool toPNG, bool toSVG)
	{
		CommonHelper.RunCoroutine(StartExportIE(ProjectsManager.CurrentFlat.currentFloor, new Vector2(width, height), padding, toPNG, toSVG), null);
	}

	public static void CreatePlanP(Floor floor, float width, float height, float padding, bool toPNG, bool toSVG, System.Action callback = null)
	{
		// Static variant for any floor. The callback is passed to RunCoroutine.
		CommonHelper.RunCoroutine(StartExportIE(floor, new Vector2(width, height), padding, toPNG, toSVG), callback);
	}

	static IEnumerator StartExportIE(Floor floor, Vector2 res, float padding, bool toPNG, bool toSVG)
	{
		// Global UI stays disabled until this coroutine finishes.
		GLobalUI.enableGlobalUI = false;
		if (!URGui.in2D) {
			yield return URGui.handler.GoTo2D();
			// Waits until the 3D state has cleared before measuring anything.
			while (URGui.in3D)
				yield return null;
		}

		// Padding is removed before auto scaling so that texCoef is the aspect of the content
		// area. For example, 1000x800 with padding 50 gives 900x700 and a texCoef of about 1.286,
		// then returns to 1000x800.
		res.x -= padding * 2;
		res.y -= padding * 2;

		if (UGlobalParameters.clientConfig.autoScalePlanSize)
			res = FUtilities.RecountSizeByBoundsScene (res);
		
		ScreenShotManager.texCoef = res.x / res.y;
		res.x += padding * 2;
		res.y += padding * 2;

		// These layers are excluded when measuring the floor bounds. Wall sizes are excluded too
		// when outer sizes are off or the wall size option is off.
		int mask = FUtilities.RemoveLayersFromMask(URGui.in3D ? URGui.mask3D : URGui.mask2D, new int[] {
			LayerMask.NameToLayer("TempSSPlane"),
			LayerMask.NameToLayer("Default"),
			LayerMask.NameToLayer("ContourElements"),
		});
		if (!floor.myFlat.DrawOuterSizes || !URGui.handler.plan_with_wall_sizes)
			mask = FUtilities.RemoveLayersFromMask(mask, new int[] { LayerMask.NameToLayer("WallSizes"), });

		
		// The callback shows the saved hint and the gallery only when the response holds a
		// non-empty data.imgUri.
		yield return CreateSavePlan(floor, StoreManager.planGood, res.x, res.y, padding
			, toPNG, toSVG, CameraControl.GetBoundsOfFloor(floor, mask, false, true)
			, (string resp) => {
				var data = (Hashtable)CUtility.TryGetValue(resp, "data", null);
				if (data != null && !string.IsNullOrEmpty((string)data.TryGetValue("imgUri", string.Empty)))
				{
					UITHintManager.ShowHintFromTranslation("plan saved");
                    UIAPI.ShowGallery(UGlobalParameters.ProjectId, null, null, null);
				}
			}
			);

		GLobalUI.enableGlobalUI = true;
	}

	/// <summary>
	/// Renders the floor into a texture in this order: build the floor, frame the camera, hide what
	/// the plan excludes, capture, then restore everything. The callback receives the texture only
	/// after the scene is back.
	/// </summary>
	public static IEnumerator Create2DPlan(Floor floor, float planWidth, float planHeight, float padding
		, bool usePNG, Bounds bb, System.Action<Texture2D> callback, int currentExportType)
	{
		ScreenShotManager.createPlanInProgress = true;
		if (floor.root2DObject == null)
		{
			floor.CreateRoots();
		}
		Vector3 sPos = floor.root2DObject.transform.position;
		// In 3D the 2D root is moved to the origin for the shot and returned to sPos at the end.
		if (URGui.in3D)
			floor.root2DObject.transform.position = Vector3.zero;
		// Aspect of the content area; for example, 1000x800 with padding 50 gives 900/700.
		var _att = (planWidth - padding * 2) / (planHeight - padding * 2);
		// Export type 1 centres the camera on the bounds and takes one screenshot. Other types
		// skip centring and capture in parts.
		bool centeringCamera = currentExportType == 1 ? true : false;
		yield return floor.BuildFloorForPlanShot();
		bool saveCameraControlEnable = CameraControl.Enable;
		CameraControl.Enable = false;

		if (centeringCamera)
			CameraControl.handler.CentringCameraForShot(_att, bb);
		// Left false here. CreateSavePlan sets it back to true after the upload.
		UGlobalParameters.controlCamera = false;
		
		bool drawDownCeilSave = DownFloorSnapPointsManager.drawDownFloorGL;
		DownFloorSnapPointsManager.drawDownFloorGL = false;
		
		PanoManager.cameraPlanPos = CCamera.current.transform.position;
		PanoManager.cameraPlanRot = CCamera.current.transform.rotation;

		GameObject goTemp = new GameObject("TempForTexts");

		if (UGlobalParameters.clientConfig.addSizesToPlan)
			goTemp.AddComponent<AdditionalPlanInfo>().furnitures = floor.furnitures;

		if (floor.root2DObject == null)
		{
			floor.CreateRoots();
		}

		// Receivers get ChooseColor and PrepareForPlan(true). The same two messages are sent with
		// false after capture.
		floor.root2DObject.BroadcastMessage("ChooseColor", SendMessageOptions.DontRequireReceiver);
		floor.root2DObject.BroadcastMessage("PrepareForPlan", true, SendMessageOptions.DontRequireReceiver);

		// Prepare and Drop run only if the plan view was not already prepared, so a caller that
		// prepared it keeps that state.
		bool savePrepared = PlanPreparer.Prepared;
		if (!savePrepared)
			PlanPreparer.Prepare ();

		if(SKIP_EXPORT_POLYLINES_TO_PLAN && floor.polyLine2DRoot != null)
		{
			floor.polyLine2DRoot.SetActive(false);
		}

		if (floor.drawingObjects2DRoot != null)
			floor.drawingObjects2DRoot.SetActive (URGui.handler.plan_with_dimension_lines);

		if (floor.roofs != null)
		{
			for (int i = 0; i < floor.roofs.Count; i++)
			{
				floor.roofs[i].enabled = false;
			}
		}

		// These dictionaries keep each object's earlier state, so exactly that state is put back
		// after capture.
		Dictionary<FurnitureControl, bool> furnitures = new Dictionary<FurnitureControl, bool> ();
		for (int i = 0; i < floor.furnitures.Count; i++)
		{
			if (!floor.furnitures [i].ShowingOnPlan) {
				furnitures.Add (floor.furnitures [i], floor.furnitures [i].rendererEnabled);
				floor.furnitures[i].rendererEnabled = false;
			}
		}
		
		Dictionary<UFWallsPlan, bool> walls = new Dictionary<UFWallsPlan, bool> ();
		if(floor.walls != null)
		{
			for (int i = 0; i < floor.walls.Count; i++)
			{
				// Zero-height walls have plan GL drawing turned off. It is later reapplied from
				// their saved renderer flag.
				if (floor.walls [i].height == 0) {
					walls.Add (floor.walls [i], floor.walls [i].thisRenderer.enabled);
					floor.walls [i].CheckForDrawGLOnPlan (false);
				}
			}
		}

		if (floor.contours != null)
		{
			for (int i = 0; i < floor.contours.Count; i++)
			{
				if (!floor.contours[i].includeToPlan)
					floor.contours[i].rendererEnabled = false;
			}
		}

		if (floor.lightSources != null)
		{
			for (int i = 0; i < floor.lightSources.Count; i++)
			{
				floor.lightSources[i].gameObject.SetActive(false);
			}
		}

		if (floor.advcontours != null)
		{
			for (int i = 0; i < floor.advcontours.Count; i++)
			{
				if (!floor.advcontours[i].includeToPlan)
					floor.advcontours[i].rendererEnabled = false;
			}
		}

		yield return null;

        SubstrateControl.HideForPlan(true);
        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("create plan"), 1, 3);
		// Layers the plan camera renders. Wall sizes and furniture are dropped according to the
		// plan options, and substrate layers are added only when the substrate is not hidden.
		List<int> layers = new List<int>
		{
			LayerMask.NameToLayer("WallSizes"),
			LayerMask.NameToLayer("3DLabels"),
			LayerMask.NameToLayer("Furniture"),
			LayerMask.NameToLayer("2DWalls"),
			LayerMask.NameToLayer("WallObjects"),
			LayerMask.NameToLayer("2DFloor"),
			LayerMask.NameToLayer("UI"),
		};

        if (!URGui.handler.plan_with_wall_sizes)
			layers.Remove (LayerMask.NameToLayer ("WallSizes"));

		if (!URGui.handler.plan_with_furniture)
			layers.Remove (LayerMask.NameToLayer ("Furniture"));

        if (!SubstrateControl.HidedOnPlan)
        {
            layers.Add(LayerMask.NameToLayer("Ignore Raycast"));
            layers.Add(LayerMask.NameToLayer("Substrate"));
        }

        // The camera copy and parameter snapshot are taken before the camera becomes full-viewport
        // orthographic with a solid clear. cp restores the camera afterwards and the copy is
        // destroyed.
        var cam = ScreenShotManager.CopyCam(CCamera.current);
        CameraParameters cp = new CameraParameters(CCamera.current);

        CCamera.current.cullingMask = FUtilities.GetMaskForLayers(layers.ToArray());
		CCamera.current.orthographic = true;
		CCamera.current.rect = new Rect (0, 0, 1, 1);
		CCamera.current.clearFlags = CameraClearFlags.SolidColor;

		Texture2D retTex = null;
		yield return null;

		if (currentExportType == 1)
		{
			// Overrides UIBase screen parameters for the single shot and releases them right
			// after. For example, Screen.height 1000, dpi 100 and planHeight 2000 give 1000000 /
			// 2000 = 500.
			UIBase.SetOverrideScreenParameters(((float)Screen.height * Screen.height) / (planHeight * Screen.dpi * 0.01f), CCamera.current.orthographicSize);
			yield return ScreenShotManager.CreateScreenShotWOPlane (CCamera.current, (int)planWidth, (int)planHeight, (int)padding, 1, (Texture2D t) => {
				retTex = t;
			}, usePNG);
			UIBase.ReleaseOverrideScreenParameters();
		}
		else
			yield return ScreenShotManager.CreateScreenshotByParts (CCamera.current, (int)planWidth, (int)planHeight, (Texture2D t) => {
				retTex = t;
			}, usePNG, 50f);
		
		// retTex is whatever the capture callback delivered.
		retTex.Apply ();

		LoadManager.MarkTextureAsGUITexture (retTex);
		
		CameraControl.Enable = saveCameraControlEnable;

        cp.SetCamParams(CCamera.current);
        Object.Destroy (cam.gameObject);
		Object.Destroy (goTemp);
		yield return null;
		ScreenShotManager.createPlanInProgress = false;
        SubstrateControl.HideForPlan(false);

        if (floor.roofs != null)
		{
			for (int i = 0; i < floor.roofs.Count; i++)
			{
				floor.roofs[i].enabled = true;
			}
		}
			
		// Furniture hidden above gets its recorded renderer state back.
		foreach(var key in furnitures.Keys)
		{
			key.rendererEnabled = furnitures [key];
		}
		
		if (floor.contours != null)
		{
			for (int i = 0; i < floor.contours.Count; i++)
			{
				floor.contours[i].rendererEnabled = true;
			}
		}

		if (floor.lightSources != null)
		{
			for (int i = 0; i < floor.lightSources.Count; i++)
			{
				floor.lightSources[i].gameObject.SetActive(true);
			}
		}

		if (floor.advcontours != null)
		{
			for (int i = 0; i < floor.advcontours.Count; i++)
			{
				if (!floor.advcontours[i].includeToPlan)
				{
					Debug.LogWarning ("disabling renderer for " + floor.advcontours[i].name);
					floor.advcontours[i].rendererEnabled = true;
				}
			}
		}

		// Walls recorded above have plan GL drawing reapplied from their saved renderer flag.
		foreach (var key in walls.Keys)
		{
			key.CheckForDrawGLOnPlan (walls[key]);
		}
		if (!savePrepared)
			PlanPreparer.Drop ();
		
		DownFloorSnapPointsManager.drawDownFloorGL = drawDownCeilSave;
		floor.root2DObject.BroadcastMessage("ChooseColor", SendMessageOptions.DontRequireReceiver);
		floor.root2DObject.BroadcastMessage("PrepareForPlan", false, SendMessageOptions.DontRequireReceiver);
		if(SKIP_EXPORT_POLYLINES_TO_PLAN && floor.polyLine2DRoot != null)
		{
			floor.polyLine2DRoot.SetActive(true);
		}
		if (floor.drawingObjects2DRoot != null)
			floor.drawingObjects2DRoot.SetActive (true);
		floor.RemoveFloorsForShot ();

		yield return null;

		if (URGui.in3D)
			floor.root2DObject.transform.position = sPos;
		
		// Runs only after cleanup, so the receiver sees the restored scene.
		if (callback != null)
			callback (retTex);

	}


	/// <summary>
	/// Produces the plan file and uploads it as a purchase of goods. Progress runs through steps 0
	/// to 2 of 3, and the callback receives the server response or an error key.
	/// </summary>
	public static IEnumerator CreateSavePlan(Floor floor, StoreManager.StoreGood goods, float planWidth, float planHeight, float padding
		, bool usePNG, bool useSVG, Bounds bb, System.Action<string> callback)
	{
		// Without goods, nothing is changed and the callback is not called.
		if (goods == null)
			yield break;
		ScreenShotManager.createPlanInProgress = true;

		GLobalUI.enableGlobalUI = false;
		MultiselectManager.UnselectAll (true, true);
		MultiselectManager.SetSelectWithUR (null);
		ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("prepare to export"), 0, 3);

		byte[] buffToSend;
		if (useSVG) {
			// The SVG is built from floor data using the current plan options and the negated plan
			// rotation, so no render pass is needed.
			buffToSend = System.Text.Encoding.UTF8.GetBytes (StandClient.CurrentFloorToSvg (floor, true, bb, URGui.handler.plan_with_wall_sizes, URGui.handler.plan_with_furniture, URGui.handler.plan_with_dimension_lines, - floor.myFlat.wSettings.planRotation.ToFloat(0f), padding));
			yield return new WaitForEndOfFrame ();
		} else {
			Texture2D retTex = null;
			yield return Create2DPlan (floor, planWidth, planHeight, padding, usePNG, bb,
				(Texture2D tex) => {
				retTex = tex;
			}, PlanSettingsGUI.currentExportType);
			yield return new WaitForEndOfFrame ();
			// PNG is lossless. JPG is encoded at quality 100.
			buffToSend = usePNG ? retTex.EncodeToPNG () : retTex.EncodeToJPG (100);
		}

		if (buffToSend == null) {
			// On a null buffer the user sees an error hint and the coroutine ends there.
			UITHintManager.ShowHintFromTranslation("error then export plan");
			ProgressBarManager.Hide();
			yield break;
		}
		ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("save plan"), 2, 3);

		// The form carries the extension, a file part named map.<ext> with MIME type image/<ext>,
		// and the requested width and height.
		var parameters = new Dictionary<string, object>();
		var ext = useSVG ? "svg" : (usePNG ? "png" : "jpg");
		parameters.Add("file_ext", ext);
		parameters.Add("file", new UnityEngine.Networking.MultipartFormFileSection("file", buffToSend, "map." + ext, "image/" + ext));

		parameters.Add ("w", planWidth);
		parameters.Add ("h", planHeight);

		// "eplan" when goods is the store's plan good, otherwise "plan".
		string product = (StoreManager.planGood != null && goods.id == StoreManager.planGood.id) ? "eplan" : "plan";

		// On success the response goes to the callback. On failure a hint is shown and the
		// callback receives "error export plan".
		yield return WWWHelper.CheckAndPayProduct (goods.id, product, parameters, LanguageManager.GetTranslateWord ("plan cost"),
			string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, goods.caption), callback, () =>
			{
				UITHintManager.ShowHintFromTranslation("error export plan");
				callback?.Invoke("error export plan");
			});

		// Clears the flags set at the start of this method and the camera control flag left off by
		// Create2DPlan.
		ScreenShotManager.createPlanInProgress = false;
		UGlobalParameters.controlCamera = true;
		GLobalUI.enableGlobalUI = true;

		ProgressBarManager.Hide();
	}
}
