/*
 * Renders off-screen images of the scene: layered 2D floor plans, large tiled captures, padded
 * single shots, six-face panoramas, and resized or re-encoded copies of textures. The main
 * Create2DPlan overload hides what must not appear on the plan, then either captures through
 * GetAllPlanInOne, GetScreenShotByLayers and CreateScreenShotWOPlane and optionally uploads via
 * Save2DPlan, or hands a stripped clone of the 2D scene to an export callback, and afterwards
 * restores visibility. A shared static hidden quad with its own disabled orthographic camera is
 * re-meshed by RecalcMesh to each target aspect and rendered by ReduceTexture and GetTextureBytes.
 * Most methods temporarily change camera targets, RenderTexture.active, anti-aliasing or clear
 * settings and put them back only at their end, so coroutines must run to completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using URCommon;

public class ScreenShotManager : MonoBehaviour
{
    /// <summary>
    /// Receives the finished texture; GetScreenShotByLayers hands its result through it.
    /// </summary>
    public delegate void ScreenShotSetter(Texture2D _tex);

    public static float texCoef = 1f;

    /// <summary>
    /// Material given to the shared hidden quad when Awake builds it.
    /// </summary>
    public Material planeMat;

    /// <summary>
    /// Scratch colour reused for each pixel in BakeToTexture.
    /// </summary>
    private Color col;

    /// <summary>
    /// When false, Create2DPlan never uploads and assigns the captured texture straight to
    /// POPGui.handler.exp_pla.
    /// </summary>
    public static bool EnableSavePlan = true;

    /// <summary>
    /// Set true at the start of the main Create2DPlan overload and false only in its restore steps,
    /// so it stays true if that coroutine is stopped early.
    /// </summary>
    public static bool createPlanInProgress;

    /// <summary>
    /// Destroyed at the end of the texture path of Create2DPlan.
    /// </summary>
    public Texture2D resultTex;

    /// <summary>
    /// Receives the plan texture from GetAllPlanInOne; later shown through POPGui.handler.exp_pla.
    /// </summary>
    public Texture2D netTex;

    public Texture2D showedPlan;

    /// <summary>
    /// Progress item created by the first Create2DPlan overload and passed down to the others.
    /// </summary>
    private ProgressBarItem percentage;

    /// <summary>
    /// Shared hidden quad, its camera and mesh filter; built by CreateSSPlane and reused by
    /// RecalcMesh, ReduceTexture and GetTextureBytes.
    /// </summary>
    private static GameObject screenPlane;

    private static Camera cam;

    private static MeshFilter meshF;

    /// <summary>
    /// Instance registered in Awake; if several instances exist, the last one to wake wins.
    /// </summary>
    public static ScreenShotManager handler;

	/// <summary>
	/// Starts from the client config size, replaces each axis only when the hidden panel string
	/// parses as an int, then swaps axes for a vertical plan. Example: config 1920x1080, custom
	/// width "2400" and height "x" gives (2400, 1080); vertical then gives (1080, 2400).
	/// </summary>
	public static Vector2 PlanExportResolution
	{
		get
		{
			Vector2 result = new Vector2((float)UGlobalParameters.clientConfig.planWidth, (float)UGlobalParameters.clientConfig.planHeight);
			if (HiddenControlPanel.useCustomPlanResolution)
			{
				int value;
				if (int.TryParse(HiddenControlPanel.strPlanWidth, out value))
				{
					result.x = (float)value;
				}
				if (int.TryParse(HiddenControlPanel.strPlanHeight, out value))
				{
					result.y = (float)value;
				}
			}
			if (URGui.handler.planVertical)
			{
				result = new Vector2(result.y, result.x);
			}
			return result;
		}
	}

    /// <summary>
    /// Registers the instance before building the quad, so ReduceTexture can use screenPlane once
    /// any instance has woken.
    /// </summary>
    private void Awake()
    {
        handler = this;
        CreateSSPlane(planeMat);
    }

    /// <summary>
    /// Puts the quad far below the scene at y = -1000 and gives it a disabled camera that culls
    /// everything but the TempSSPlane layer, so it renders only this quad and only when Render is
    /// called. cam and meshF must be assigned before RecalcMesh, which reads both.
    /// </summary>
    private static void CreateSSPlane(Material mat)
	{
        screenPlane = new GameObject("TempPlane");
        screenPlane.transform.position = new Vector3(0f, -1000f, 0f);
		screenPlane.AddComponent<MeshRenderer>();
        meshF = screenPlane.AddComponent<MeshFilter>();
        cam = screenPlane.AddComponent<Camera>();
		cam.enabled = false;
		cam.cullingMask = FUtilities.GetMaskForLayers(LayerMask.NameToLayer("TempSSPlane"));
		cam.backgroundColor = Color.white;
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.orthographic = true;
		cam.depth = -10f;
		screenPlane.layer = LayerMask.NameToLayer("TempSSPlane");
		RecalcMesh(Screen.width, Screen.height);
		screenPlane.GetComponent<Renderer>().sharedMaterial = mat;
    }

    /// <summary>
    /// Builds a quad one unit wide and h/w units tall, 10 units along local z in front of the
    /// camera on the same object, and sets orthographicSize to its half height so it fills the
    /// view. Example: w=1024, h=512 gives halfHeight 0.25, vertices x ±0.5 and y ±0.25, and
    /// orthographic size 0.25; at aspect 2 the view is 1 unit wide, matching the quad.
    /// </summary>
    private static void RecalcMesh(float w, float h)
	{
		Mesh mesh = new Mesh();
		Vector3[] vertices = new Vector3[4];
		float halfHeight = 0.5f * h / w;
		vertices[0] = new Vector3(-0.5f, -halfHeight, 10f);
		vertices[1] = new Vector3(-0.5f, halfHeight, 10f);
		vertices[2] = new Vector3(0.5f, halfHeight, 10f);
		vertices[3] = new Vector3(0.5f, -halfHeight, 10f);
		mesh.vertices = vertices;
		Vector3[] normals = new Vector3[4];
		normals[0] = -cam.transform.forward;
		normals[1] = -cam.transform.forward;
		normals[2] = -cam.transform.forward;
		normals[3] = -cam.transform.forward;
		mesh.normals = normals;
		Vector2[] uv = new Vector2[4];
		uv[0] = new Vector2(0f, 0f);
		uv[1] = new Vector2(0f, 1f);
		uv[2] = new Vector2(1f, 1f);
		uv[3] = new Vector2(1f, 0f);
		mesh.uv = uv;
		// Winding 0-1-2 and 2-3-0 is clockwise as seen from the camera, which Unity treats as
		// front-facing.
		mesh.triangles = new int[6]
		{
			0,
			1,
			2,
			2,
			3,
			0
		};
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
		meshF.sharedMesh = mesh;
		// Only the height is set here; the width matches because callers size the target texture
		// with the same w:h ratio.
		cam.orthographicSize = halfHeight;
	}

    /// <summary>
    /// Shows a progress bar, runs the full plan capture, then hides the bar; a caller that waits on
    /// this coroutine also waits the extra 2 seconds after hiding.
    /// </summary>
    public IEnumerator Create2DPlan(float planWidth, float planHeight, float padding, bool usePNG)
    {
        percentage = new ProgressBarItem();
        percentage.text = "Создание 2D плана...";
        ProgressBarManager.ShowProgressBar(percentage);
        yield return StartCoroutine(Create2DPlan(percentage, planWidth, planHeight, padding, usePNG));
        percentage.progress = 1f;
        ProgressBarManager.HideProgressBar();
        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Passing a null export callback selects the texture-capture path of the main overload.
    /// </summary>
    public IEnumerator Create2DPlan(ProgressBarItem pi, float planWidth, float planHeight, float padding, bool usePNG)
    {
        yield return StartCoroutine(Create2DPlan(pi, planWidth, planHeight, padding, usePNG, null));
    }

    /// <summary>
    /// Runs in three phases: hide whatever is excluded from the plan, capture or export, then
    /// restore the hidden objects, flags and broadcasts in roughly the reverse order.
    /// </summary>
    public IEnumerator Create2DPlan(ProgressBarItem pi, float planWidth, float planHeight, float padding, bool usePNG, Action<GameObject> callbackForExport)
    {
        // Saved so the original value is restored at the end rather than forced back to true.
        bool drawDownCeilSave = DownFloorSnapPointsManager.drawDownFloorGL;
        DownFloorSnapPointsManager.drawDownFloorGL = false;
        Floor currentFloor = ProjectsManager.CurrentFlat.currentFloor;
        createPlanInProgress = true;
        // Records where the main camera was when the plan was made.
        PanoManager.cameraPlanPos = CCamera.current.transform.position;
        PanoManager.cameraPlanRot = CCamera.current.transform.rotation;
        // Created lazily because the broadcasts below need the 2D root to exist.
        if (currentFloor.root2DObject == null)
        {
            currentFloor.CreateRoots();
        }
        // DontRequireReceiver lets objects that have no ChooseColor or PrepareForPlan handler
        // ignore the message; the restore step repeats both with false.
        currentFloor.root2DObject.BroadcastMessage("ChooseColor", SendMessageOptions.DontRequireReceiver);
        currentFloor.root2DObject.BroadcastMessage("PrepareForPlan", true, SendMessageOptions.DontRequireReceiver);
        if (currentFloor.roofs != null)
        {
            for (int i = 0; i < currentFloor.roofs.Count; i++)
            {
                currentFloor.roofs[i].enabled = false;
            }
        }
        // Temporary holder for AdditionalPlanInfo when the config asks for sizes on the plan;
        // destroyed after capture.
        GameObject goTemp = new GameObject("TempForTexts");
        if (UGlobalParameters.clientConfig.addSizesToPlan)
        {
            AdditionalPlanInfo apTemp = goTemp.AddComponent<AdditionalPlanInfo>();
            apTemp.furnitures = currentFloor.furnitures;
        }
        List<FurnitureControl> listFurs = currentFloor.furnitures;
        for (int i = 0; i < listFurs.Count; i++)
        {
            // Hidden if excluded itself or if its group is excluded; the restore loop repeats this
            // test, so flags changed during capture change which items are re-enabled.
            if (!listFurs[i].includeToPlan || (listFurs[i].inGroup && !listFurs[i].myGroup.includeToPlan))
            {
                Debug.LogWarning("disabling renderer for " + listFurs[i].name);
                listFurs[i].rendererEnabled = false;
            }
        }
        // Remembers each zero-height wall's renderer state before plan GL drawing is turned off,
        // so the restore step can pass that state back.
        Dictionary<UFWallsPlan, bool> tempWalls = new Dictionary<UFWallsPlan, bool>();
        if (currentFloor.walls != null)
        {
            for (int j = 0; j < currentFloor.walls.Count; j++)
            {
                if (currentFloor.walls[j].height == 0f)
                {
                    tempWalls.Add(currentFloor.walls[j], currentFloor.walls[j].thisRenderer.enabled);
                    currentFloor.walls[j].CheckForDrawGLOnPlan(false);
                }
            }
        }
        if (currentFloor.contours != null)
        {
            for (int k = 0; k < currentFloor.contours.Count; k++)
            {
                // Only excluded contours are hidden, but the restore loop re-enables every
                // contour.
                if (!currentFloor.contours[k].includeToPlan)
                {
                    Debug.LogWarning("disabling renderer for " + currentFloor.contours[k].name);
                    currentFloor.contours[k].rendererEnabled = false;
                }
            }
        }
        // One frame for the visibility changes and broadcasts to apply before rendering.
        yield return null;
        SubstrateControl.HideForPlan(true);
        if (callbackForExport == null)
        {
            pi.text = "Создание 2D плана...";
            // The three increments of 0.4, 0.4 and 0.2 add up to a full bar on this path.
            pi.progress += 0.4f;
            yield return StartCoroutine(GetAllPlanInOne(planWidth, planHeight, padding, usePNG));
            pi.progress += 0.4f;
            // Uploads only when saving is enabled and the app is a web player or standalone
            // client; there exp_pla is set by the upload's success callback instead of here.
            if (EnableSavePlan && (CApplication.IsWebPlayer || UGlobalParameters.TypeOfRun == TypeWork.StandaloneClient))
            {
                yield return StartCoroutine(Save2DPlan(netTex, pi, usePNG));
            }
            else POPGui.handler.exp_pla = netTex;
            LoadManager.MarkTextureAsGUITexture(POPGui.handler.exp_pla);
            pi.progress += 0.2f;
            UnityEngine.Object.Destroy(resultTex);
        }
        else
        {
            // Export path: builds the floor for the shot, clones the 2D root, strips every
            // component except Transform, MeshRenderer, MeshFilter and TextMesh so the clone
            // carries only geometry and text, passes it to the callback, then removes the built
            // floors. The callback owns the clone.
            yield return ProjectsManager.CurrentFlat.currentFloor.BuildFloorForPlanShot();
            var go = UnityEngine.Object.Instantiate(currentFloor.root2DObject);
            var comps = go.GetComponentsInChildren<Component>();
            for (int i = 0; i < comps.Length; i++)
            {
                if (!(comps[i] is Transform || comps[i] is MeshRenderer || comps[i] is MeshFilter || comps[i] is TextMesh))
                {
                    Destroy(comps[i]);
                }
            }
            callbackForExport(go);
            ProjectsManager.CurrentFlat.currentFloor.RemoveFloorsForShot();
        }
        // Restore phase starts here; it runs on both paths.
        UnityEngine.Object.Destroy(goTemp);
        SubstrateControl.HideForPlan(false);
        if (currentFloor.roofs != null)
        {
            for (int i = 0; i < currentFloor.roofs.Count; i++)
            {
               currentFloor.roofs[i].enabled = true;
            }
        }
        for (int l = 0; l < listFurs.Count; l++)
        {
            if (!listFurs[l].includeToPlan || (listFurs[l].inGroup && !listFurs[l].myGroup.includeToPlan))
            {
                listFurs[l].rendererEnabled = true;
            }
        }
        if (currentFloor.contours != null)
        {
            for (int k = 0; k < currentFloor.contours.Count; k++)
            {
                currentFloor.contours[k].rendererEnabled = true;
            }
        }
        foreach (var i in tempWalls.Keys)
        {
            i.CheckForDrawGLOnPlan(tempWalls[i]);
        }
        DownFloorSnapPointsManager.drawDownFloorGL = drawDownCeilSave;
        createPlanInProgress = false;
        currentFloor.root2DObject.BroadcastMessage("ChooseColor", SendMessageOptions.DontRequireReceiver);
        currentFloor.root2DObject.BroadcastMessage("PrepareForPlan", false, SendMessageOptions.DontRequireReceiver);
    }

	/// <summary>
	/// Finds a CameraControl, runs its screenshot coroutine at the export resolution and polls each
	/// frame until the completion callback fires; with no CameraControl it ends at once.
	/// </summary>
	public static IEnumerator CreatePlanWithCamTourPoses(string planPath)
	{
		bool end = false;
		CameraControl camCTRL = UnityEngine.Object.FindObjectOfType(typeof(CameraControl)) as CameraControl;
		if (camCTRL != null)
		{
			Vector2 planExportResolution = PlanExportResolution;
			CommonHelper.RunCoroutine(camCTRL.CreateScreenShot(planExportResolution.x, planExportResolution.y, false), delegate
			{
				end = true;
			});
			while (!end)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Starts from every plan layer and drops wall sizes and furniture when the GUI toggles are
	/// off; the result lands in netTex through the callback.
	/// </summary>
	private IEnumerator GetAllPlanInOne(float planWidth, float planHeight, float padding, bool usePNG)
	{
		List<int> list = new List<int>
		{
			LayerMask.NameToLayer("WallSizes"),
			LayerMask.NameToLayer("3DLabels"),
			LayerMask.NameToLayer("Furniture"),
			LayerMask.NameToLayer("2DWalls"),
			LayerMask.NameToLayer("WallObjects"),
			LayerMask.NameToLayer("2DFloor"),
			LayerMask.NameToLayer("UI")
		};
		if (!URGui.handler.plan_with_wall_sizes)
		{
			list.Remove(LayerMask.NameToLayer("WallSizes"));
		}
		if (!URGui.handler.plan_with_furniture)
		{
			list.Remove(LayerMask.NameToLayer("Furniture"));
		}
		yield return StartCoroutine(GetScreenShotByLayers(list.ToArray(), (int)planWidth, (int)planHeight, (int)padding, delegate(Texture2D _tex)
		{
			netTex = _tex;
		}, usePNG));
	}

	/// <summary>
	/// Copies every pixel of _texToBake whose alpha is above zero onto _tex, looping over _tex's
	/// size, then uploads all changes with a single Apply.
	/// </summary>
	private IEnumerator BakeToTexture(Texture2D _tex, Texture2D _texToBake)
	{
		for (int x = 0; x < _tex.width; x++)
		{
			for (int y = 0; y < _tex.height; y++)
			{
				col = _texToBake.GetPixel(x, y);
				if ((double)col.a > 0.0)
				{
					_tex.SetPixel(x, y, col);
				}
			}
		}
		_tex.Apply();
		yield return null;
	}

	/// <summary>
	/// Renders through a copy of the current camera so the main camera's mask and projection stay
	/// untouched; the copy is orthographic, full-viewport, limited to the given layers, and
	/// destroyed after the callback.
	/// </summary>
	private IEnumerator GetScreenShotByLayers(int[] _layers, int _width, int _height, int padding, ScreenShotSetter _callBack, bool usePNG)
	{
		Camera cam = CopyCam(CCamera.current);
		cam.cullingMask = FUtilities.GetMaskForLayers(_layers);
		cam.orthographic = true;
		cam.rect = new Rect(0f, 0f, 1f, 1f);
		cam.clearFlags = CameraClearFlags.SolidColor;
		Texture2D retTex = null;
		yield return null;
		// CreateScreenShotWOPlane invokes its callback before it finishes, so retTex is set once
		// this yield returns.
		yield return StartCoroutine(CreateScreenShotWOPlane(cam, _width, _height, padding, 1, delegate(Texture2D t)
		{
			retTex = t;
		}, usePNG));
		retTex.Apply();
		_callBack(retTex);
		UnityEngine.Object.Destroy(cam.gameObject);
        yield return null;
	}

    /// <summary>
    /// Exits without uploading unless a plan good or widget plan good exists, which keeps good
    /// non-null below.
    /// </summary>
    private IEnumerator Save2DPlan(Texture2D _plan, ProgressBarItem pi, bool usePNG)
    {
        if (StoreManager.planGood == null && StoreManager.widgetPlan == null)
        {
            yield break;
        }
        // Encoding waits for the end of the frame.
        yield return new WaitForEndOfFrame();
        byte[] buffToSend = usePNG ? _plan.EncodeToPNG() : _plan.EncodeToJPG(100);
        pi.imgHeight = _plan.height;
        pi.imgWidth = _plan.width;
        Dictionary<string, object> postParameters = new Dictionary<string, object>();
        postParameters.Add("file_ext", usePNG ? "png" : "jpg");
        postParameters.Add("file", new MultipartFormFileSection("file", buffToSend, "map." + (usePNG ? "png" : "jpg"),
            "image/" + (usePNG ? "png" : "jpg")));
        StoreManager.StoreGood good = null;
        // With the widget open the widget plan good is preferred, otherwise the plan good; each
        // falls back to the other.
        if (WidgetGUICOntroller.IsOpened)
        {
            if (StoreManager.widgetPlan != null) good = StoreManager.widgetPlan;
            else if (StoreManager.planGood != null) good = StoreManager.planGood;
        }
        else
        {
            if (StoreManager.planGood != null) good = StoreManager.planGood;
            else if (StoreManager.widgetPlan != null) good = StoreManager.widgetPlan;
        }
        bool end = false;
        // Both the success and failure callbacks set end, and the loop below waits for either one.
        yield return StartCoroutine(WWWHelper.CheckAndPayProduct(good.id, "plan", postParameters, 
            LanguageManager.GetTranslateWord("plan cost"),
            string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, good.caption),
            delegate(string resp)
            {
                pi.result = resp;
				UITHintManager.ShowHintFromTranslation("plan saved");
				POPGui.handler.exp_pla = netTex;
				end = true;

			},
			delegate
			{
				end = true;
			}));
        while (!end) yield return null;
    }

    /// <summary>
    /// Posts the encoded plan with the current floor's index and id to the save2DPlan URL; the
    /// project id is sent only when it is not "0".
    /// </summary>
    private IEnumerator SP(ProgressBarItem pi, byte[] buffToSend, bool usePNG)
    {
        WWWForm form = new WWWForm();
        form.AddField("file_ext", usePNG ? "png" : "jpg");
        form.AddBinaryData("file", buffToSend);
        form.AddField("floorIndex", ProjectsManager.CurrentFlat.CurrentFloorID);
        form.AddField("floorId", ProjectsManager.CurrentFlat.currentFloor.id);
        if (UGlobalParameters.ProjectId != "0")

            form.AddField("id", UGlobalParameters.ProjectId);
        yield return StartCoroutine(ProjectSaverStatic.SendBinaryToServer(Photograph.GetUrlForPOST("save2DPlan"), form, pi, delegate (string wwwText)
        {
            pi.result = wwwText;
        }));
        POPGui.handler.exp_pla = netTex;
    }

    /// <summary>
    /// Renders into a temporary render texture of width and height times quality (24-bit depth, 8x
    /// MSAA), reads it back and restores the camera's previous target. Example: 800x600 at quality
    /// 2 gives a 1600x1200 texture.
    /// </summary>
    public static Texture2D CreateScreenShot(Camera _cam, int _width, int _height, int _quality = 1)
    {
        RenderTexture targetTexture = _cam.targetTexture;
        Texture2D texture2D = new Texture2D(_width * _quality, _height * _quality);
        _cam.targetTexture = RenderTexture.GetTemporary(texture2D.width, texture2D.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
        RenderTexture.active = _cam.targetTexture;
        _cam.Render();
        texture2D.ReadPixels(new Rect(0f, 0f, (float)texture2D.width, (float)texture2D.height), 0, 0);
        texture2D.Apply();
        RenderTexture.active = null;
        FUtilities.ReleaseTargetTexture(_cam);
        texture2D.wrapMode = TextureWrapMode.Clamp;
        _cam.targetTexture = targetTexture;
        return texture2D;
    }

    /// <summary>
    /// Moves the camera, captures and then restores its position, rotation and field of view, so
    /// the caller sees no change.
    /// </summary>
    public static Texture2D CreateScreenShot(Camera cam, Vector3 _pos, Vector3 _eul, float _camFov, int _width, int _height, int _quality)
    {
        Vector3 position = cam.transform.position;
        Vector3 eulerAngles = cam.transform.eulerAngles;
        float fieldOfView = cam.fieldOfView;
        cam.transform.position = _pos;
        cam.transform.eulerAngles = _eul;
        cam.fieldOfView = _camFov;
        Texture2D result = CreateScreenShot(cam, _width, _height, _quality);
        cam.transform.position = position;
        cam.transform.eulerAngles = eulerAngles;
        cam.fieldOfView = fieldOfView;
        return result;
    }

    /// <summary>
    /// Like CreateScreenShot, but hands the texture over one frame after rendering and releases the
    /// render texture only after the callback returns.
    /// </summary>
    public static IEnumerator CreateScreenShotIE(Camera _cam, int _width, int _height, int _quality, TextureCallback _callBack)
    {
        Texture2D shot = new Texture2D(_width * _quality, _height * _quality);
		_cam.targetTexture = RenderTexture.GetTemporary(shot.width, shot.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
		RenderTexture.active = _cam.targetTexture;
        _cam.Render();
		shot.ReadPixels(new Rect(0f, 0f, (float)shot.width, (float)shot.height), 0, 0);
        shot.Apply();
        yield return null;
        shot.wrapMode = TextureWrapMode.Clamp;
        _callBack(shot);
        FUtilities.ReleaseTargetTexture(_cam);
    }

    /// <summary>
    /// Makes a new "TempCam" object with a camera copying the source's pose and settings; the
    /// caller must destroy the object.
    /// </summary>
    public static Camera CopyCam(Camera _cam)
    {
        GameObject go = new GameObject("TempCam");
        Camera cam = go.AddComponent<Camera>();
        cam.transform.position = _cam.transform.position;
        cam.transform.rotation = _cam.transform.rotation;
        cam.CopyFrom(_cam);
        cam.clearFlags = _cam.clearFlags;
        cam.cullingMask = _cam.cullingMask;
        return cam;
	}

	/// <summary>
	/// Resizes a texture by drawing it on the shared quad into a target of the new size. It relies
	/// on screenPlane already existing and, for a null shot, ends without calling the callback.
	/// </summary>
	public static IEnumerator ReduceTexture(Texture2D shot, int _width, int _height, TextureCallback callback)
	{
		if(shot == null)
		{
			yield break;
		}
		Camera _cam = screenPlane.GetComponent<Camera>();
		Material sharedMaterial = screenPlane.GetComponent<Renderer>().sharedMaterial;
		Shader sh = sharedMaterial.shader;
		// Temporarily swaps in an unlit shader so the texture is drawn unshaded; the original
		// shader is put back after reading.
		sharedMaterial.shader = Shader.Find("Unlit/Texture");
		shot.wrapMode = TextureWrapMode.Clamp;
		sharedMaterial.SetTexture("_MainTex", shot);
		yield return null;
		_cam.ResetAspect();
		Texture2D result = new Texture2D(_width, _height);
		cam.targetTexture = RenderTexture.GetTemporary(_width, _height);
		// Re-meshing to the new ratio makes the quad fill the target exactly.
		RecalcMesh(_width, _height);
		yield return null;
		RenderTexture.active = cam.targetTexture;
		cam.Render();
		result.ReadPixels(new Rect(0f, 0f, (float)_width, (float)_height), 0, 0, false);
		result.Apply();
		RenderTexture.active = null;
		RenderTexture.ReleaseTemporary(cam.targetTexture);
		cam.targetTexture = null;
		sharedMaterial.SetTexture("_MainTex", null);
		sharedMaterial.shader = sh;
		yield return null;
		cam.ResetAspect();
		callback.Invoke(result);
		yield return null;
    }

	/// <summary>
	/// Captures a large image in square tiles by moving an orthographic camera over the on-screen
	/// area and pasting each tile into one texture.
	/// </summary>
	public static IEnumerator CreateScreenshotByParts(Camera _cam, int _w, int _h, TextureCallback _callback, bool usePNG, float topPadding = 50f)
	{
		// Tiles are square: the width is split into floor(_w/512) parts, at least one. Example:
		// _w=1300 gives 2 parts, cell 650, 2 columns; _h=900 gives 2 rows. _w=400 gives one
		// 400-pixel cell.
		float cell = Mathf.Ceil((float)_w / Mathf.Max(1f, Mathf.Floor((float)_w / 512f)));
		Color clr = Color.white;
		CameraClearFlags prevCameraClearFlags = _cam.clearFlags;
		if (usePNG)
		{
			_cam.clearFlags = CameraClearFlags.SolidColor;
			clr = new Color(1f, 1f, 1f, 0f);
		}
		Color backgroundColor = _cam.backgroundColor;
		_cam.backgroundColor = clr;
		float columns = Mathf.Ceil((float)_w / cell);
		float rows = Mathf.Ceil((float)_h / cell);
		float col = 0f;
		float row = 0f;
		float w = Screen.width;
		float h = (float)Screen.height - topPadding * GLobalUI.GlobalUIScale;
		float aspect = (float)_w / (float)_h;
		float areaWidth, areaHeight;
		// Fits a box of the target's aspect into the screen minus the scaled top padding. Example:
		// 1920x1080, padding 50 at scale 1 gives h=1030; aspect 1300/900 gives 1487.8x1030,
		// centred horizontally.
		if (w < h * aspect)
		{
			areaWidth = w;
			areaHeight = w / aspect;
		}
		else
		{
			areaWidth = h * aspect;
			areaHeight = h;
		}
		Texture2D res = new Texture2D(_w, _h, TextureFormat.ARGB32, false);
		Texture2D shot = new Texture2D((int)cell, (int)cell, TextureFormat.ARGB32, false);
		int saveAA = QualitySettings.antiAliasing;
		QualitySettings.antiAliasing = 8;
		// d is one tile's size in screen pixels; projecting the area corner plus d along x and y
		// onto the plane gives the world step vectors for one column and one row.
		float d = cell * (areaWidth / (float)_w);
		Vector3 areaOrigin = FUtilities.ScreenToPointOnPlane(new Vector3((w - areaWidth) * 0.5f, (h - areaHeight) * 0.5f, 0f), _cam);
		Vector3 right = FUtilities.ScreenToPointOnPlane(new Vector3((w - areaWidth) * 0.5f + d, (h - areaHeight) * 0.5f, 0f), _cam) - areaOrigin;
		Vector3 up = FUtilities.ScreenToPointOnPlane(new Vector3((w - areaWidth) * 0.5f, (h - areaHeight) * 0.5f + d, 0f), _cam) - areaOrigin;
		float orthographicSize = _cam.orthographicSize;
		// Half the world height of one tile, so each render covers exactly one cell.
		_cam.orthographicSize = (FUtilities.ScreenToPointOnPlane(new Vector3((w - areaWidth) * 0.5f, (h - areaHeight) * 0.5f + d, 0f), _cam) - areaOrigin).magnitude * 0.5f;
		_cam.targetTexture = RenderTexture.GetTemporary(shot.width, shot.height, 32, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
		UIBase.SetOverrideScreenParameters(shot.height, _cam.orthographicSize);
		yield return null;
		while (row < rows)
		{
			while (col < columns)
			{
				Vector3 tileCenter = Vector3.Lerp(areaOrigin + right * col + up * row, areaOrigin + right * (col + 1f) + up * (row + 1f), 0.5f);
				// Only x and z move; the camera keeps its height.
				_cam.transform.position = new Vector3(tileCenter.x, _cam.transform.position.y, tileCenter.z);
				RenderTexture.active = _cam.targetTexture;
				_cam.Render();
				shot.ReadPixels(new Rect(0f, 0f, (float)shot.width, (float)shot.height), 0, 0);
				shot.Apply();
				// Edge tiles are clipped to what is left of the image. Example: with cell 650 and
				// _h=900, the second row copies 650 wide by 250 tall.
				int width = Mathf.Min((int)cell, _w - (int)(col * cell));
				int height = Mathf.Min((int)cell, _h - (int)(row * cell));
				res.SetPixels((int)(col * cell), (int)(row * cell), width, height, shot.GetPixels(0, 0, width, height));
				yield return null;
				col += 1f;
			}
			col = 0f;
			row += 1f;
		}
		// Every changed setting is restored before the callback; the tile texture is destroyed and
		// the caller owns res.
		_cam.backgroundColor = backgroundColor;
		_cam.clearFlags = prevCameraClearFlags;
		FUtilities.ReleaseTargetTexture(_cam);
		_cam.orthographicSize = orthographicSize;
		UIBase.ReleaseOverrideScreenParameters();
		QualitySettings.antiAliasing = saveAA;
		yield return null;
		_callback?.Invoke(res);
		UnityEngine.Object.Destroy(shot);
	}

    /// <summary>
    /// Renders one shot inset by padding on all sides, with the border filled with the background
    /// colour.
    /// </summary>
    public static IEnumerator CreateScreenShotWOPlane(Camera _cam, int _width, int _height, int padding, int _quality, TextureCallback callback, bool usePNG = false)
    {
		PanoManager.cameraPlanOS = _cam.orthographicSize;
		PanoManager.cameraPlanPos = _cam.transform.position;
		PanoManager.cameraPlanRot = _cam.transform.rotation;
        padding = Mathf.Abs(padding);
        // In 3D the graphics level is forced to 2 for the shot when it is not already 2, and set
        // to 0 afterwards, not back to its earlier value.
        bool changeLevel = GraphicsManager.Current != 2;
        if (URGui.in3D && changeLevel) GraphicsManager.SetLevel(2);
        var walls = ProjectsManager.CurrentFlat.currentFloor.walls;
        if (walls != null)
        {
            for (int i = 0; i < walls.Count; i++)
            {
                // Every wall's shared material shader becomes the solid-colour shader; this method
                // does not change it back.
                walls[i].GetComponent<Renderer>().sharedMaterial.shader = MaterialsManager.ShSolidColor;
            }
        }
		Color clr = Color.white;
		CameraClearFlags prevCameraClearFlags = _cam.clearFlags;
		if (usePNG)
		{
			_cam.clearFlags = CameraClearFlags.SolidColor;
			clr = new Color(1, 1, 1, 0);
		}
		Color backgroundColor = _cam.backgroundColor;
		_cam.backgroundColor = clr;
		// Padding is made non-negative and capped at a third of the smaller side. Example:
		// 1000x800 with padding 50 renders 900x700 into offset (50, 50), leaving a 50-pixel
		// border.
		padding = Mathf.Clamp(padding, 0, Mathf.Min(_width, _height) / 3);
		Texture2D shot = new Texture2D(_width * _quality, _height * _quality, TextureFormat.ARGB32, false);
		Color[] colors = new Color[(_width * _quality) * (_height * _quality)];
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = clr;
		}
		shot.SetPixels(colors);
		shot.Apply();
		int saveAA = QualitySettings.antiAliasing;
		QualitySettings.antiAliasing = 8;
        // Padding is not multiplied by quality, while the texture is.
        _cam.targetTexture = RenderTexture.GetTemporary(shot.width - padding * 2, shot.height - padding * 2, 32,
			RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
		RenderTexture.active = _cam.targetTexture;
		_cam.Render();
        shot.ReadPixels(new Rect(0, 0, shot.width - padding * 2, shot.height - padding * 2), padding, padding);
        shot.Apply();
        yield return null;

		_cam.backgroundColor = backgroundColor;
        _cam.clearFlags = prevCameraClearFlags;
        // Callback runs before the render texture is released and the graphics level is restored.
        callback(shot);
		FUtilities.ReleaseTargetTexture(_cam);
        if (URGui.in3D && changeLevel) GraphicsManager.SetLevel(0, true);
		QualitySettings.antiAliasing = saveAA;
    }

    /// <summary>
    /// Encodes to PNG at full size with multiplier 1.
    /// </summary>
    public static byte[] GetTextureBytes(Texture2D _tex)
    {
        return GetTextureBytes(_tex, 1f, true, 1f);
    }

    public static byte[] GetTextureBytes(Texture2D _tex, float kof, bool usePNG = true, float reduceKof = 1f)
    {
		// Default tint is a mid grey.
		return GetTextureBytes(_tex, kof, usePNG, reduceKof, new Color(0.453f, 0.453f, 0.453f));
	}

	/// <summary>
	/// Draws the texture on the shared quad with the given multiplier and colour, renders it at a
	/// new size and encodes it. The quad is created lazily with a Custom/ColoredUnlitTexture
	/// material, even when the texture is null.
	/// </summary>
	public static byte[] GetTextureBytes(Texture2D _tex, float kof, bool usePNG, float reduceKof, Color col)
	{
		if (screenPlane == null)
		{
			CreateSSPlane(new Material(Shader.Find("Custom/ColoredUnlitTexture"))
			{
				color = col
			});
		}
		if (_tex == null)
		{
			return null;
		}
		screenPlane.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", _tex);
		screenPlane.GetComponent<MeshRenderer>().sharedMaterial.SetFloat("_Multipiler", kof);
		screenPlane.GetComponent<MeshRenderer>().sharedMaterial.color = col;
		// The camera is enabled only for this render and disabled again before encoding.
		cam.enabled = true;
		// Each axis is scaled and clamped to 16..1024 on its own, so the ratio can change.
		// Example: 2000x500 at 0.25 gives 500x125, while 4096x1024 at 1 gives 1024x1024.
		int width = Mathf.Clamp(Mathf.RoundToInt((float)_tex.width * reduceKof), 16, 1024);
		int height = Mathf.Clamp(Mathf.RoundToInt((float)_tex.height * reduceKof), 16, 1024);
		Texture2D texture2D = new Texture2D(width, height);
		cam.ResetAspect();
		cam.targetTexture = RenderTexture.GetTemporary(texture2D.width, texture2D.height);
		RecalcMesh(texture2D.width, texture2D.height);
		cam.Render();
		RenderTexture.active = cam.targetTexture;
		texture2D.ReadPixels(new Rect(0f, 0f, (float)texture2D.width, (float)texture2D.height), 0, 0, true);
		texture2D.Apply();
		RenderTexture.active = null;
		RenderTexture.ReleaseTemporary(cam.targetTexture);
		cam.enabled = false;
		byte[] bytes = usePNG ? texture2D.EncodeToPNG() : texture2D.EncodeToJPG();
		// Only the temporary texture is destroyed; the caller gets the encoded bytes.
		UnityEngine.Object.Destroy(texture2D);
		return bytes;
	}

	/// <summary>
	/// Uses 1000-pixel faces.
	/// </summary>
	public static Texture2D[] CreatePanorama(Camera _cam)
    {
        return CreatePanorama(_cam, 1000);
    }

    /// <summary>
    /// Renders six square 90-degree views from the camera's position, with mirrors disabled during
    /// rendering. For a null camera it returns six null entries.
    /// </summary>
    public static Texture2D[] CreatePanorama(Camera _cam, int _size)
    {
        if (_cam == null)
        {
            return new Texture2D[6];
        }
        MirrorReflection[] mirrors = UnityEngine.Object.FindObjectsOfType(typeof(MirrorReflection)) as MirrorReflection[];
        for (int i = 0; i < mirrors.Length; i++)
        {
            mirrors[i].enabled = false;
        }
        Texture2D[] array = new Texture2D[6];
        GameObject gameObject = new GameObject("rendCam", new Type[]
        {
            typeof(Camera)
        });
        Camera component = gameObject.GetComponent<Camera>();
        component.fieldOfView = 90f;
        component.cullingMask = URGui.mask3D;
        component.backgroundColor = Color.black;
        component.clearFlags = CameraClearFlags.SolidColor;
        component.renderingPath = RenderingPath.Forward;
        gameObject.transform.position = _cam.transform.position;
        // Identity rotation gives world-aligned faces: faces 0 to 3 yaw in 90-degree steps, face 4
        // pitches up and face 5 pitches down.
        gameObject.transform.rotation = Quaternion.identity;
        component.targetTexture = RenderTexture.GetTemporary(_size, _size);
        RenderTexture.active = component.targetTexture;
        component.Render();
        array[0] = new Texture2D(_size, _size);
        array[0].wrapMode = TextureWrapMode.Clamp;
        array[0].ReadPixels(new Rect(0f, 0f, (float)array[0].width, (float)array[0].height), 0, 0);
        array[0].Apply();
        gameObject.transform.Rotate(Vector3.up, 90f);
        array[1] = new Texture2D(_size, _size);
        array[1].wrapMode = TextureWrapMode.Clamp;
        component.Render();
        array[1].ReadPixels(new Rect(0f, 0f, (float)array[1].width, (float)array[1].height), 0, 0);
        array[1].Apply();
        gameObject.transform.Rotate(Vector3.up, 90f);
        array[2] = new Texture2D(_size, _size);
        array[2].wrapMode = TextureWrapMode.Clamp;
        component.Render();
        array[2].ReadPixels(new Rect(0f, 0f, (float)array[2].width, (float)array[2].height), 0, 0);
        array[2].Apply();
        gameObject.transform.Rotate(Vector3.up, 90f);
        array[3] = new Texture2D(_size, _size);
        array[3].wrapMode = TextureWrapMode.Clamp;
        component.Render();
        array[3].ReadPixels(new Rect(0f, 0f, (float)array[3].width, (float)array[3].height), 0, 0);
        array[3].Apply();
        gameObject.transform.Rotate(Vector3.up, 90f);
        gameObject.transform.Rotate(-Vector3.right, 90f);
        array[4] = new Texture2D(_size, _size);
        array[4].wrapMode = TextureWrapMode.Clamp;
        component.Render();
        array[4].ReadPixels(new Rect(0f, 0f, (float)array[4].width, (float)array[4].height), 0, 0);
        array[4].Apply();
        gameObject.transform.Rotate(Vector3.right, 180f);
        array[5] = new Texture2D(_size, _size);
        array[5].wrapMode = TextureWrapMode.Clamp;
        component.Render();
        array[5].ReadPixels(new Rect(0f, 0f, (float)array[5].width, (float)array[5].height), 0, 0);
        array[5].Apply();
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(component.targetTexture);
        component.targetTexture = null;
        UnityEngine.Object.Destroy(gameObject);
        // Every mirror found is re-enabled, whatever its state was before.
        for (int j = 0; j < mirrors.Length; j++)
        {
            mirrors[j].enabled = true;
        }
        return array;
    }

    /// <summary>
    /// Returns a reversed copy, so [a, b, c] becomes [c, b, a]; on a row-major pixel array this
    /// turns the image by 180 degrees.
    /// </summary>
    private static Color[] RevertArray(Color[] _arr)
    {
        int length = _arr.Length;
        Color[] array = new Color[length];
        for (int i = 0; i < length; i++)
        {
            array[i] = _arr[length - (i + 1)];
        }
        return array;
    }
}
