/*
 * Manages the panorama tour cameras and the links between them for the current project's flat. The
 * current flat comes from ProjectsManager's project-change callback and is held in currentFlat.
 * Mouse-driven coroutines place, drag, rotate, link and remove camera or link icons; the icons are
 * found by raycast and mapped back to cameras through the static camsIcons dictionary.
 * TryBuildTourAutomaticly puts one camera in each qualifying room, and TryBuildLinksAutomaticly
 * links cameras through shared walls. SaveTour renders a plan map, serializes the tour with
 * GetTourContainer and ExportToJSON, and uploads it as a form. Awake must run first: it sets the
 * static handler and registers for project changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Exposed as a single instance through the static handler. Most instance methods read currentFlat,
/// so they depend on a project-change callback having delivered a flat.
/// </summary>
public class PanoManager : MonoBehaviour
{

    public Texture cameraIcon;
    public Texture linkIcon;

    /// <summary>
    /// Set in Awake. The static GetTourContainer calls GetInfoPointsForCam and GetLinksForCam
    /// through this reference, so it uses whichever instance awoke last.
    /// </summary>
    public static PanoManager handler;
    /// <summary>
    /// Holds the flat of the current project. It is null when there is no project or the project
    /// has no flat.
    /// </summary>
    Flat currentFlat;
    /// <summary>
    /// The component disables itself here, so Update does not run until something re-enables it.
    /// The project-change subscription is made regardless.
    /// </summary>
    void Awake()
    {
        handler = this;
        this.enabled = false;
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }

    /// <summary>
    /// Removes the same delegate that Awake registered.
    /// </summary>
    private void OnDestroy()
    {
        ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }

    /// <summary>
    /// A null project or a project with no flat clears currentFlat and skips Init.
    /// </summary>
    void OnCurrentProjectChange(Project project)
    {
        currentFlat = project != null ? project.Flat : null;
        if (currentFlat == null) return;
        Init(currentFlat.CurrentFloorID);
    }

    /// <summary>
    /// Back-fills a floor id on links stored with floorId 0. For example, a link with floorId 0 and
    /// CurrentFloorID 3 ends up with floorId 3. Links with a nonzero id are untouched, and the
    /// method does nothing when the list is null.
    /// </summary>
    void Init(int defFloorId)
    {
        if (currentFlat.tourLinks == null) return;
        foreach (TourLink link in currentFlat.tourLinks)
        {
            if(link.floorId == 0)
            {
                link.floorId = defFloorId;
            }
        }
    }

    /// <summary>
    /// Picks links whose two cameras both report this floor's id. The check uses the cameras'
    /// floorId, not link.floorId. Links missing either camera are skipped. The result is a new
    /// list, empty rather than null when nothing matches.
    /// </summary>
    public static List<TourLink> GetTourLinks(Floor floor)
    {
        List<TourLink> links = new List<TourLink>();
        if (floor.myFlat.tourLinks == null || floor.myFlat.tourLinks.Count == 0) return links;
        foreach (TourLink link in floor.myFlat.tourLinks)
        {
            if (link.cam1 != null && link.cam2 != null)
            {
                if (link.cam1.floorId == floor.id && link.cam2.floorId == floor.id)
                {
                    links.Add(link);
                }
            }
        }
        return links;
    }
    /// <summary>
    /// Returns every link that has both cameras set, whatever floor they are on.
    /// </summary>
    public static List<TourLink> GetTourLinksAll(Flat flat)
    {
        List<TourLink> links = new List<TourLink>();
        if (flat.tourLinks == null || flat.tourLinks.Count == 0) return links;
        foreach (TourLink link in flat.tourLinks)
        {
            if (link.cam1 != null && link.cam2 != null)
            {
                links.Add(link);
            }
        }
        return links;
    }

    /// <summary>
    /// Written only by ShowCams and gates the line drawing in Update. SaveTour saves and restores
    /// it around the map render.
    /// </summary>
    private static bool camShowState = false;
    /// <summary>
    /// While links are shown, queues a GL callback each frame that draws every link as two green
    /// segments: cam1 to the link point, then the link point to cam2. It then starts a drag on a
    /// left-button press or a rotate on a middle-button press. Input is read through InputVCR.
    /// </summary>
    void Update()
    {
        if (currentFlat.tourLinks != null && camShowState)
        {
            GLDrawer.AddDrawer(() =>
            {
                foreach (TourLink link in currentFlat.tourLinks)
                {
                    Vector3 pos1 = link.cam1.position;
                    Vector3 linkPos = link.position;
                    Vector3 pos2 = link.cam2.position;
                    // GL.LINES consumes vertices in pairs, so linkPos is emitted twice to form two
                    // separate segments.
                    GL.Begin(GL.LINES);
                    GL.Color(Color.green);
                    GL.Vertex(pos1);
                    GL.Vertex(linkPos);

                    GL.Vertex(linkPos);
                    GL.Vertex(pos2);
                    GL.End();
                }
            });
        }
        // Each coroutine first looks for an icon under the mouse, so a press on empty space ends
        // it at once.
        if(InputVCR.handler.GetMouseButtonDown(0))
        {
            StartCoroutine(TryDragIcon());
        }
        if(InputVCR.handler.GetMouseButtonDown(2))
        {
            StartCoroutine(TryRotateIcon());
        }
    }

    /// <summary>
    /// Rotates a camera icon about world up while the middle button is held. Each frame turns it by
    /// 10 × deltaTime × the mouse Y axis; for example, axis 2 at deltaTime 0.02 gives 0.4 degrees
    /// per frame. The camera's euler is written only after release, and its y later becomes hlookat
    /// in the export.
    /// </summary>
    IEnumerator TryRotateIcon()
    {
        GameObject goIcon = GetIconUnderMouse();
        if (goIcon == null) yield break;
        FSCamera cam = GetCamByIcon(goIcon);
        if (cam == null) yield break;
        while (InputVCR.handler.GetMouseButton(2))
        {
            yield return null;
            goIcon.transform.Rotate(Vector3.up, 10f * Time.deltaTime * InputVCR.handler.GetAxis("Mouse Y"));
        }
        cam.euler = goIcon.transform.eulerAngles;
    }

    /// <summary>
    /// Stores the offset between the icon and the first plane hit so the icon does not jump to the
    /// cursor. For example, an icon at (2,0,3) with a hit at (1.5,0,3) gives dPos (0.5,0,0). The
    /// camera or link takes the icon's x and z but keeps its own y. A camera match wins over a link
    /// match.
    /// </summary>
    IEnumerator TryDragIcon()
    {
        Vector3 mousePos = FUtilities.MouseRayToPlanePos;
        Vector3 dPos = Vector3.zero;
        GameObject goIcon = GetIconUnderMouse();
        if (goIcon == null) yield break;
        FSCamera cam = GetCamByIcon(goIcon);
        TourLink link = GetLinkByIcon(goIcon);

        dPos = goIcon.transform.position - mousePos;
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
            // The icon can be destroyed during the drag, for example by Remove or ShowCams.
            // Unity's overloaded equality then reports null, which ends the loop.
            if (goIcon == null) break;
            goIcon.transform.position = FUtilities.MouseRayToPlanePos + dPos;
            if (cam != null)
            {
                cam.position = new Vector3(goIcon.transform.position.x, cam.position.y, goIcon.transform.position.z);
            }
            else if (link != null)
            {
                link.position = new Vector3(goIcon.transform.position.x, link.position.y, goIcon.transform.position.z);
            }
        }
    }
    /// <summary>
    /// Casts up to 1000 units against the "3DLabels" layer only, as a single-bit mask from the
    /// layer index. It returns the hit collider's own GameObject, which GetCamByIcon and
    /// GetLinkByIcon compare by reference.
    /// </summary>
    GameObject GetIconUnderMouse()
    {
        RaycastHit hit;
        if (Physics.Raycast(FUtilities.MouseRay, out hit, 1000f, (1 << LayerMask.NameToLayer("3DLabels"))))
        {
            return hit.collider.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Variant without a callback; it waits for the full placement coroutine to finish.
    /// </summary>
    public IEnumerator AddCamIE(float height)
    {
        yield return StartCoroutine(AddCamIE(height, null));
    }

    /// <summary>
    /// Polls each frame for a left click or Escape. A click places a 90-degree-FOV, zero-rotation
    /// camera on the mouse plane point at the given height. The type key stays the placeholder
    /// unless the room under the point has both sType and translateKeySType. Escape is tested after
    /// the click check, so a click and Escape in the same frame still place a camera.
    /// </summary>
    public IEnumerator AddCamIE(float height, Action<FSCamera> _action)
    {
        UITHintManager.ShowHintFromTranslation("click.to.place");
        do
        {
            yield return null;
            if (InputVCR.handler.GetMouseButtonDown(0))
            {
                Vector3 newPos = FUtilities.MouseRayToPlanePos;
                newPos.y = height;
                string typeKey = "Created_For_Pano_Cam_";
                Room r = Room.GetRoomUnderPoint(newPos);
                if (r != null && !string.IsNullOrEmpty(r.sType) && !string.IsNullOrEmpty(r.translateKeySType))
                {
                    typeKey = r.translateKeySType;
                }
                FSCamera cam = CamerasManager.AddCameraFrom(currentFlat, newPos, Vector3.zero, 90, typeKey, 0, Vector3.zero);
                cam.isForPano = true;
                cam.changed = true;
                // The new camera is passed to the optional callback before the coroutine ends.
                _action?.Invoke(cam);
                yield return null;
                yield break;
            }
        }
        while (!InputVCR.handler.GetKeyDown(KeyCode.Escape));
        UITHintManager.ShowHintFromTranslation("33_cancel");
        yield return null;
    }

    /// <summary>
    /// Iterates the separate list from GetTourLinks, so removing entries from tourLinks does not
    /// alter the collection being enumerated. Only links whose two cameras are both on the floor
    /// are destroyed and removed.
    /// </summary>
    public void RemoveLinks(Floor floor)
    {
        List<TourLink> links = GetTourLinks(floor);
        foreach (var link in links)
        {
            GameObject.Destroy(link.iconGO);
            currentFlat.tourLinks.Remove(link);
            Debug.Log("remove link " + link.position.ToString());
        }
    }

    /// <summary>
    /// Removes the floor's links first. It then removes each camera that CamerasManager.PanoCameras
    /// returns for the floor's flat, destroying its icon when camsIcons holds one. The null check
    /// covers the case where ShowCams has never created the dictionary.
    /// </summary>
    public void RemoveAll(Floor floor)
    {
        RemoveLinks(floor);
        List<FSCamera> cams = CamerasManager.PanoCameras(floor.myFlat);
        for (int i = 0; i < cams.Count; i++)
        {
            if (camsIcons != null && camsIcons.ContainsKey(cams[i]))
            {
                UnityEngine.Object.Destroy(camsIcons[cams[i]]);
            }
            CamerasManager.RemoveCam(floor.myFlat, cams[i]);

        }
    }

    /// <summary>
    /// Builds on the current floor at half its height; a 2.7 floor height puts cameras at 1.35.
    /// </summary>
    public void TryBuildTourAutomaticly()
    {
        TryBuildTourAutomaticly(ProjectsManager.CurrentFlat.currentFloor, ProjectsManager.CurrentFlat.currentFloor.Height * 0.5f);
    }

    /// <summary>
    /// Rooms with a realArea below 0.9 get no automatic camera.
    /// </summary>
    const float MINIMUM_ROOM_AREA = 0.9f;
    /// <summary>
    /// Clears the floor's links and cameras and resets StartCamId to 0, which marks it as unset. It
    /// then adds one camera at the center of each active room of at least MINIMUM_ROOM_AREA. The
    /// first camera created becomes the start camera. Links are rebuilt afterwards.
    /// </summary>
    public void TryBuildTourAutomaticly(Floor floor, float height)
    {
        RemoveAll(floor);
        floor.StartCamId = 0;
        foreach (Room r in floor.rooms)
        {
            if (!r.gameObject.activeSelf || r.realArea < MINIMUM_ROOM_AREA) continue;
            Vector3 center = r.GetCenterOfRoom();
            center.y = height;
            // The default key embeds the room id. It is replaced when the room found under the
            // center point has both type keys.
            string typeKey = "AutoPanoCam_" + r.id.ToString();
            Room roomUnder = Room.GetRoomUnderPoint(center);
            if (roomUnder != null && !string.IsNullOrEmpty(roomUnder.sType) && !string.IsNullOrEmpty(roomUnder.translateKeySType))
            {
                typeKey = roomUnder.translateKeySType;
            }
            FSCamera cam = CamerasManager.AddCameraFrom(floor.myFlat, center, Vector3.zero, 90, typeKey, 0, Vector3.zero);
            cam.isForPano = true;
            cam.changed = true;
            if(floor.StartCamId == 0)
            {
                floor.StartCamId = cam.id;
            }
        }
        TryBuildLinksAutomaticly(floor);
    }
    
    /// <summary>
    /// Visits each unordered camera pair once, because j starts at i + 1. Cameras outside every
    /// room are skipped. A pair in the same room gets one link at the midpoint; for example,
    /// cameras at (0,1.35,0) and (4,1.35,0) give a link at (2,1.35,0). A pair in different rooms
    /// gets one link per position from GetLinkPosesByRooms, or none when the rooms share no wall.
    /// </summary>
    public void TryBuildLinksAutomaticly(Floor floor)
    {
        RemoveLinks(floor);
        List<FSCamera> cams = CamerasManager.PanoCameras(floor.myFlat);
        for (int i = 0; i < cams.Count - 1; i++)
        {
            FSCamera cam1 = cams[i];
            Room rCam1 = Room.GetRoomUnderPoint(cam1.position);
            if (rCam1 == null) continue;
            for (int j = i + 1; j < cams.Count; j++)
            {
                FSCamera cam2 = cams[j];
                // Skips a pair whose two list entries carry the same camera id.
                if (cam2.id == cam1.id) continue;
                Room rCam2 = Room.GetRoomUnderPoint(cam2.position);
                if (rCam2 == null) continue;
                if(rCam1.id == rCam2.id)
                {
                    AddLinkIcon(CreateLink(currentFlat, floor.id, cam1, cam2, (cam1.position + cam2.position) * 0.5f));
                }
                else
                {
                    List<Vector3> poses = GetLinkPosesByRooms(rCam1, rCam2);
                    if(poses.Count > 0)
                    {
                        foreach (var p in poses)
                        {
                            AddLinkIcon(CreateLink(currentFlat, floor.id, cam1, cam2, p));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walls with equal ids in both rooms count as common walls. Each window or door on a common
    /// wall yields a point: startPointDist is used as the interpolation fraction along a straight
    /// wall, or the Bezier parameter on a curved wall. The point is raised to the opening's middle,
    /// over_floor + height/2; for example, a door with over_floor 0 and height 2 is raised by 1.
    /// Equal points are kept once, and an empty list is returned for missing rooms or walls.
    /// </summary>
    public static List<Vector3> GetLinkPosesByRooms(Room rf1, Room rf2)
    {
        List<Vector3> poses = new List<Vector3>();
        if (rf1 == null || rf1.walls == null || rf1.walls.Count <= 0 || rf2 == null || rf2.walls == null || rf2.walls.Count <= 0) return poses;
        List<UFWallsPlan> commonWalls = new List<UFWallsPlan>();
        foreach (UFWallsPlan w1 in rf1.walls)
        {
            foreach (UFWallsPlan w2 in rf2.walls)
            {
                if (w1.id == w2.id)
                {
                    commonWalls.AddIfNotContains(w1);
                    // Stops at the first match for w1. AddIfNotContains still keeps repeated w1
                    // entries out of the list.
                    break;
                }
            }
        }
        if (commonWalls.Count <= 0) return poses;
        foreach (UFWallsPlan w in commonWalls)
        {
            if (w.Windows != null)
            {
                foreach (UFWindow win in w.Windows)
                {
                    Vector3 wpos = Vector3.Lerp(w.StartPointWithShift, w.EndPointWithShift, win.startPointDist);
                    if(w.curve)
                    {
                        wpos = BezjeInterp.GetBInterp(w, win.startPointDist);
                    }
                    wpos += Vector3.up * (win.over_floor + win.height / 2f);
                    poses.AddIfNotContains(wpos);
                }
            }
            if (w.Doors != null)
            {
                foreach (UFDoor door in w.Doors)
                {
                    Vector3 dpos = Vector3.Lerp(w.StartPointWithShift, w.EndPointWithShift, door.startPointDist);
                    if (w.curve)
                    {
                        dpos = BezjeInterp.GetBInterp(w, door.startPointDist);
                    }
                    dpos += Vector3.up * (door.over_floor + door.height / 2f);
                    poses.AddIfNotContains(dpos);
                }
            }
            // A wall no taller than half the floor height adds one point at its middle, raised to
            // half the floor height. For example, a 1.0 wall on a 2.7 floor qualifies because 1.0
            // ≤ 1.35.
            if(w.height <= 0.5f * w.myFloor.Height)
            {
                Vector3 dpos = Vector3.Lerp(w.StartPointWithShift, w.EndPointWithShift, 0.5f);
                if (w.curve)
                {
                    dpos = BezjeInterp.GetBInterp(w, 0.5f);
                }
                dpos += Vector3.up * w.myFloor.Height * 0.5f;
                poses.AddIfNotContains(dpos);
            }
            
        }
        return poses;
    }

    /// <summary>
    /// Hides links during the map render. The plan is rendered at four times the tariff map size
    /// and scaled down into POPGui.handler.exp_pla; for example, 1024×768 is rendered at 4096×3072.
    /// freePixels and EnableSavePlan are changed only for the render and then restored. The form
    /// gets data, cam_id entries, an optional map and task. Either upload outcome hides the
    /// progress bar.
    /// </summary>
    public IEnumerator SaveTour(Floor floor, string add, Action callback, Action errorCallback)
    {
        // Remembered because ShowCams(false) overwrites camShowState.
        bool was = camShowState;
        if (camShowState)
        {
            ShowCams(false);
        }

        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("create map"), 0, 4);
        // The main camera's setup is copied here and restored from the copy after the render.
        Camera tempCam = ScreenShotManager.CopyCam(CCamera.main);
        if (CameraControl.handler != null)
        {
            ScreenShotManager.EnableSavePlan = false;
            int sp = HiddenControlPanel.freePixels;
            HiddenControlPanel.freePixels = 0;
            Texture2D retTex = null;
            var v = CameraControl.GetBoundsOfCurrentFloor();
            yield return SimpleExportGUI.Create2DPlan(floor, 4 * StoreManager.Tariff.TourMapWidth, 4 * StoreManager.Tariff.TourMapHeight, 0, false, v, (tex) =>
            {
                retTex = tex;
            },1);
            POPGui.handler.exp_pla = GPUTextureScaler.Scaled(retTex, StoreManager.Tariff.TourMapWidth, StoreManager.Tariff.TourMapHeight, FilterMode.Bilinear);
            ScreenShotManager.EnableSavePlan = true;
            HiddenControlPanel.freePixels = sp;
        }
        CameraControl.handler.RestoreFromCam(tempCam);
        GameObject.Destroy(tempCam.gameObject);
        if (was)
        {
            ShowCams(true);
        }
        var fdict = new Dictionary<string, object>();
        
        string json = ExportToJSON(floor, add.Contains("preview"), StoreManager.Tariff.TourMapWidth,StoreManager.Tariff.TourMapHeight, StoreManager.Tariff.ExportCamPointsByTopView);
        fdict.Add("data", json);
        // The task is a semicolon-separated list. add is appended directly after the last flag, so
        // it must begin with ';'; ";preview" yields "...addLightToDarkRooms;preview". The same add
        // string also switches the JSON to preview mode.
        string task = "camFov=90;camPos=(0, 0, 0);camRot=(0, 0, 0);floorIndex=" + floor.id.ToString();
        task += ";action=uploadTour;useCustomCamsForTour;sphereView;addLightToDarkRooms" + add;
        if (floor.myFlat.GetOption("renderToLuxcore", false))
        {
            task += ";#LUXCORE";
        }
        task += string.Format(";materialsVersion={0}",MaterialsVersion.CurrentVersion);
        if (floor.myFlat.GetOption("useExpocorrection", false))
        {
            task += ";useExpocorrection";
        }
        List<FSCamera> cams = GetModyfiCamIds();
        int camCount = 0;
        if(cams != null)
        {
            // j counts only non-jump cameras, so the keys have no gaps. For example, cameras [A,
            // jump B, C] give cam_id[0]=A, cam_id[1]=C and camCount 2.
            int j = 0;
            for (int i = 0; i < cams.Count; i++)
            {
                if (cams[i].isJump) continue;
                fdict.Add(string.Format("cam_id[{0}]", j), cams[i].id);
                j++;
            }
            camCount = j;
        }
        if (POPGui.handler != null && POPGui.handler.exp_pla != null)
        {
            // The map is attached when cameras are not being sent, or when map updates are not
            // disabled.
            if (TourSettings.DontSendCams || !disableUpdateTourMap)
            {
                fdict.Add("map", new MultipartFormFileSection("map", POPGui.handler.exp_pla.EncodeToPNG(), "map.png", "image/png"));
            }
        }
        // The task is wrapped by plain concatenation without escaping, so it must not contain
        // double quotes for the JSON to parse.
        fdict.Add("task", "{\"data\":\"" + task + "\"}");

        CommonHelper.RunCoroutine(WWWHelper.CheckSavePayProduct(StoreManager.widgetTour.id, "uploadTour", camCount.ToString(), fdict, LanguageManager.GetTranslateWord("virtual tour cost"), string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, StoreManager.widgetTour.caption), (resp) =>
        {
            // On success, export is switched off on every camera via TourSettings before the
            // caller's callback runs.
            TourSettings.handler.OnEnableExportOnAllCameras(false);
            callback?.Invoke();
            ProgressBarManager.Hide();
        }, (err) =>
        {
            errorCallback?.Invoke();
            ProgressBarManager.Hide();
        }, 1));
    }

    /// <summary>
    /// Returns null when sending is off or when no camera qualifies, never an empty list. With
    /// SendAllCams it returns every pano camera. Otherwise it returns the single selected camera if
    /// TourSettings supplies one, or else the changed pano cameras.
    /// </summary>
    List<FSCamera> GetModyfiCamIds()
    {
        if (TourSettings.DontSendCams)
        {
            return null;
        }

        List<FSCamera> camIds = new List<FSCamera>();

        if (!TourSettings.SendAllCams)
        {
            FSCamera onlySelected = TourSettings.GetSelectedIfOnlySelected();
            if (onlySelected != null)
            {
                camIds.Add(onlySelected);
            }
            else
            {
                camIds.AddRange(CamerasManager.PanoCamerasChanged(currentFlat));
            }
        }
        else
        {
            camIds.AddRange(CamerasManager.PanoCameras(currentFlat));
        }
        
        if(camIds.Count > 0)
        {
            return camIds;
        }

        return null;
    }

    /// <summary>
    /// Clears the changed flag on the single selected camera, or else on every camera
    /// PanoCamerasChanged returns.
    /// </summary>
    void SetAllCamsToUnchanged()
    {
        FSCamera onlySelected = TourSettings.GetSelectedIfOnlySelected();
        List<FSCamera> camIds = new List<FSCamera>();
        if (onlySelected != null)
        {
            camIds.Add(onlySelected);
        }
        else
        {
            camIds.AddRange(CamerasManager.PanoCamerasChanged(currentFlat));
        }

        for (int i = 0; i < camIds.Count; i++)
        {
            camIds[i].changed = false;
        }
    }

    /// <summary>
    /// Waits for clicks until something is removed; a click on empty space shows a hint and ends
    /// the coroutine. A camera icon removes every link that touches the camera, then the camera and
    /// its icon. A link icon removes only that link. A hit that maps to neither keeps waiting.
    /// </summary>
    public IEnumerator Remove()
    {
        UITHintManager.ShowHintFromTranslation("select.object.to.remove");
        while (true)
        {
            yield return null;
            if (InputVCR.handler.GetMouseButtonDown(0))
            {
                GameObject goIcon = GetIconUnderMouse();
                if (goIcon == null)
                {
                    UITHintManager.ShowHintFromTranslation("select.nothing");
                    yield break;
                }
                FSCamera cam = GetCamByIcon(goIcon);
                TourLink link = GetLinkByIcon(goIcon);
                if (cam != null)
                {
                    // The index advances only when nothing was removed, so removal does not skip
                    // the element that shifts into slot i.
                    for (int i = 0; i < currentFlat.tourLinks.Count;)
                    {
                        TourLink l = currentFlat.tourLinks[i];
                        if (l.cam1.id == cam.id || l.cam2.id == cam.id)
                        {
                            currentFlat.tourLinks.Remove(l);
                            GameObject.Destroy(l.iconGO);
                        }
                        else i++;
                    }
                    CamerasManager.RemoveCam(currentFlat, cam);
                    GameObject.Destroy(goIcon);
                    yield break;
                }if (link != null)
                {
                    currentFlat.tourLinks.Remove(link);
                    GameObject.Destroy(goIcon);
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// Needs two clicks on camera icons. An empty click or a non-camera click aborts with a hint,
    /// and so do cameras with different floorId values. Otherwise one link is created at the
    /// midpoint between the two cameras.
    /// </summary>
    public IEnumerator AddLinkIE(Floor floor)
    {
        FSCamera cam1 = null;
        FSCamera cam2 = null;
        UITHintManager.ShowHintFromTranslation("select.first.cam");
        while (true)
        {
            yield return null;
            if (InputVCR.handler.GetMouseButtonDown(0))
            {
                GameObject goIcon = GetIconUnderMouse();
                if (goIcon == null)
                {
                    UITHintManager.ShowHintFromTranslation("select.nothing");
                    yield break;
                }
                FSCamera cam = GetCamByIcon(goIcon);
                if (cam == null)
                {
                    UITHintManager.ShowHintFromTranslation("select.nothing");
                    yield break;
                }
                if (cam1 == null)
                {
                    cam1 = cam;
                    UITHintManager.ShowHintFromTranslation("select.second.cam");
                }
                else cam2 = cam;
                if (cam1 != null && cam2 != null)
                {
                    if (cam1.floorId != cam2.floorId)
                    {
                        UITHintManager.ShowHintFromTranslation("cant create link");
                        yield break;
                    }
                    AddLinkIcon(CreateLink(currentFlat, floor.id, cam1, cam2, (cam1.position + cam2.position) * 0.5f));
                    break;
                }
                
            }
            // After the first pick, a green rubber-band line is queued each frame from the camera
            // to the mouse plane point, held at the camera's height.
            if(cam1 != null)
            {
                GLDrawer.AddDrawer(() =>
                {
                    Vector3 pos1 = cam1.position;
                    Vector3 posMouse = FUtilities.MouseRayToPlanePos;
                    posMouse.y = pos1.y;
                    GL.Begin(GL.LINES);
                    GL.Color(Color.green);
                    GL.Vertex(pos1);
                    GL.Vertex(posMouse);
                    GL.End();
                });
            }
        }
    }

    /// <summary>
    /// Only drops the link from the list; iconGO is not touched.
    /// </summary>
    public static void RemoveLink(Flat flat, TourLink link)
    {
        flat.tourLinks.Remove(link);
    }

    /// <summary>
    /// Creates the flat's list on first use. There is no duplicate check, so one camera pair can
    /// hold several links, which automatic building uses to add one link per opening.
    /// </summary>
    public static TourLink CreateLink(Flat flat, int floorId, FSCamera cam1, FSCamera cam2, Vector3 pos)
    {
        TourLink link = new TourLink();
        link.cam1 = cam1;
        link.cam2 = cam2;
        link.position = pos;
        link.floorId = floorId;
        if (flat.tourLinks == null) flat.tourLinks = new List<TourLink>();
        flat.tourLinks.Add(link);
        return link;
    }

    /// <summary>
    /// Reverse lookup by reference over the icon dictionary, with a linear scan.
    /// </summary>
    FSCamera GetCamByIcon(GameObject icon)
    {
        foreach (FSCamera cam in camsIcons.Keys)
        {
            if (camsIcons[cam] == icon) return cam;
        }
        return null;
    }

    /// <summary>
    /// Matches the link whose iconGO is the same object as the hit icon.
    /// </summary>
    TourLink GetLinkByIcon(GameObject icon)
    {
        foreach (var l in currentFlat.tourLinks)
        {
            if (l.iconGO == icon) return l;
        }
        return null;
    }

    /// <summary>
    /// Collects furniture in the camera's room that has an "s_infopoint_alias" option. Angles are
    /// measured from world +Z, not from the camera's rotation. ath is a signed horizontal angle and
    /// is positive toward +X, because Cross(+Z, +X).y is 1; furniture straight along +X gives 90
    /// and along -X gives -90. atv is positive when the camera is above the bounds center. For
    /// example, a camera 1 unit higher and 1 unit away gives 45.
    /// </summary>
    List<TourContainer.InfoPoint> GetInfoPointsForCam(FSCamera cam)
    {
        List<TourContainer.InfoPoint> points = new List<TourContainer.InfoPoint>();
        Room room = Room.GetRoomUnderPoint(cam.position);
        if (room != null)
        {
            List<FurnitureControl> furns = room.GetFurnitures();
            if(furns != null)
            {
                Vector3 camPos = cam.position;
                Vector3 fwd = Vector3.forward;
                fwd.y = 0;
                for (int i = 0; i < furns.Count; i++)
                {
                    if (furns[i].HasOption("s_infopoint_alias"))
                    {
                        Vector3 fPos = furns[i].GetBounds().center;
                        Vector3 fpos1 = fPos - cam.position;
                        fpos1.y = 0;

                        Vector3 fPos2d = fPos;
                        float camHeightOverFurn = camPos.y - fPos2d.y;
                        Vector3 direction1 = fPos2d - camPos;

                        fPos2d.y = camPos.y;
                        Vector3 direction2 = fPos2d - camPos;
                        TourContainer.InfoPoint p = new TourContainer.InfoPoint()
                        {
                            alias = furns[i].GetOption("s_infopoint_alias"),
                            ath = Vector3.Angle(fwd, fpos1) * Mathf.Sign(Vector3.Cross(fwd, fpos1).y),
                            atv = Vector3.Angle(direction1, direction2) * Mathf.Sign(camHeightOverFurn)
                        };
                        points.Add(p);
                    }
                }
            }
        }
        return points;
    }

    /// <summary>
    /// Produces one entry for each complete link that touches the camera, targeting the other
    /// camera. The entry goes to the jumps list when either camera isJump. ath points at the link's
    /// own position, while atv points at the other camera. The entry is added before atv is set,
    /// and the later assignment still shows because the lists hold references.
    /// </summary>
    void GetLinksForCam(FSCamera cam, out List<TourContainer.TourLink> outLinks, out List<TourContainer.TourLink> outJumps)
    {
        outLinks = new List<TourContainer.TourLink>();
        outJumps = new List<TourContainer.TourLink>();
        GameObject topTransform = new GameObject("temp");
        foreach (TourLink link in currentFlat.tourLinks)
        {
            if(link != null && link.cam1 != null && link.cam2 != null)
            {
                TourContainer.TourLink tourLink = new TourContainer.TourLink();
                bool fromRoom3d = link.cam1.isJump || link.cam2.isJump;
                topTransform.transform.position = cam.position;
                topTransform.transform.eulerAngles = cam.euler;
                tourLink.atv = 0;
                Vector3 fwd = Vector3.forward;
                fwd.y = 0;
                Vector3 fpos1 = link.position - cam.position;
                fpos1.y = 0;
                tourLink.ath = Vector3.Angle(fwd, fpos1) * Mathf.Sign(Vector3.Cross(fwd, fpos1).y);

                Vector3 pos1 = cam.position;
                Vector3 pos2 = Vector3.zero;
                if (link.cam1.id == cam.id)
                {
                    tourLink.cam_id = link.cam2.id;
                  
                    if (fromRoom3d) outJumps.AddIfNotContains(tourLink);
                    else outLinks.AddIfNotContains(tourLink);
                    pos2 = link.cam2.position;
                }
                else if (link.cam2.id == cam.id)
                {
                     tourLink.cam_id = link.cam1.id;
                    if (fromRoom3d) outJumps.AddIfNotContains(tourLink);
                    else outLinks.AddIfNotContains(tourLink);
                    pos2 = link.cam1.position;

                }
                // For a link that does not touch the camera, pos2 stays zero and the result is
                // discarded, because tourLink was never added.
                float camHeightOverLink = pos1.y - pos2.y;
                Vector3 direction1 = pos2 - pos1;

                pos2.y = pos1.y;
                Vector3 direction2 = pos2 - pos1;
                tourLink.atv = Vector3.Angle(direction1, direction2) * Mathf.Sign(camHeightOverLink);
            }
        }
        GameObject.Destroy(topTransform);
    }

    /// <summary>
    /// Maps each camera to its icon GameObject. It serves the reverse lookups by icon and the
    /// destruction in ShowCams and RemoveAll.
    /// </summary>
    static Dictionary<FSCamera, GameObject> camsIcons;
    /// <summary>
    /// The first call only creates the dictionary. Later calls destroy every recorded camera icon
    /// and every link icon and clear the dictionary. The show state is stored in both cases.
    /// </summary>
    private void ShowCams(bool show)
    {
        if (camsIcons == null)
        {
            camsIcons = new Dictionary<FSCamera, GameObject>();
            
        }
        else
        {
            foreach (GameObject goCamIcon in camsIcons.Values)
            {
                GameObject.Destroy(goCamIcon);
            }
            camsIcons.Clear();

            if (currentFlat.tourLinks != null)
            {
                foreach (TourLink link in currentFlat.tourLinks)
                {
                    GameObject.Destroy(link.iconGO);
                }
            }
        }

        camShowState = show;
    }

    static void AddLinkIcon(TourLink link)
    {
    }

    /// <summary>
    /// These settings drive the orthographic plan camera that GetTourContainer uses when top-view
    /// export is off.
    /// </summary>
    public static Vector3 cameraPlanPos = Vector3.zero;
    /// <summary>
    /// The camera looks straight down with world +Z as screen up, so +Z maps to the top of the
    /// exported map.
    /// </summary>
    public static Quaternion cameraPlanRot = Quaternion.LookRotation(-Vector3.up, Vector3.forward);
    public static float cameraPlanOS = 1f;
    public static Vector2 planSize = new Vector2(1280f, 960f);
    /// <summary>
    /// When true, the map is attached on save only if cameras are not being sent.
    /// </summary>
    public static bool disableUpdateTourMap = false;

    /// <summary>
    /// Runtime link that holds camera objects and the link point. FSTourLink stores the same link
    /// by camera ids.
    /// </summary>
    public class TourLink
    {
        public FSCamera cam1;
        public FSCamera cam2;
        public Vector3 position;
        public int floorId;
        public GameObject iconGO;

        public TourLink()
        {
        }

        /// <summary>
        /// Resolves ids against the given list. An unmatched id leaves that camera null, and
        /// GetTourLinks and GetTourLinksAll skip such links.
        /// </summary>
        public TourLink(FSTourLink pLink, List<FSCamera> cams)
        {
            position = pLink.position;
            cam1 = GetCamById(pLink.idCam1, cams);
            cam2 = GetCamById(pLink.idCam2, cams);
            floorId = pLink.floorId;
        }

        /// <summary>
        /// Reads cam1.id and cam2.id, so both cameras must be set.
        /// </summary>
        public FSTourLink GetFSLink()
        {
            return new FSTourLink() { position = position, idCam1 = cam1.id, idCam2 = cam2.id, floorId = floorId };
        }

        /// <summary>
        /// Compares by reference, unlike the id comparisons used elsewhere in this class.
        /// </summary>
        public bool HasCam(FSCamera _cam)
        {
            return ReferenceEquals(cam1, _cam) || ReferenceEquals(cam2, _cam);
        }

        FSCamera GetCamById(int id, List<FSCamera> cams)
        {
            foreach (FSCamera cam in cams)
            {
                if (cam.id == id) return cam;
            }
            return null;
        }
    }

    /// <summary>
    /// Serialized by JSON.JsonEncode in ExportToJSON.
    /// </summary>
    public class TourContainer
    {
        public TourCam[] cams;
        public string floor_name;
        public string coordinate_export_type = "plan";
        
        public class TourCam
        {
            public int id;
            public string name;
            /// <summary>
            /// Viewport coordinates formatted with three decimals. pos_y is flipped so 0 is the top
            /// of the map.
            /// </summary>
            public string pos_x;
            public string pos_y;
            public string vlookat;
            public string hlookat;
            public Vector2 shift;
            public string room_type = "";
            public string type_alias = "";
            public bool widget_map = true;
            public bool show_on_map = true;
            public TourLink[] links;
            public TourLink[] jumps;
            public InfoPoint[] infopoints;

            public int widget_link_id;
            public int widget_cam_id;

            /// <summary>
            /// Adds the on-map shift to the parsed coordinate, with 0 passed to CUtility.ToFloat as
            /// the fallback.
            /// </summary>
            public float pos_x_shifted => CUtility.ToFloat(pos_x, 0f) + shift.x;
            public float pos_y_shifted => CUtility.ToFloat(pos_y, 0f) + shift.y;

            /// <summary>
            /// Reads names of the form WIDGET_LINK::name::projectId[::camId]. For example,
            /// "WIDGET_LINK::Hall::125::7" gives name "Hall", widget_link_id 125 and widget_cam_id
            /// 7. "MAP_OFF" anywhere in the name clears widget_map before any other check. With
            /// fewer than three parts the name is left unchanged and a hint is shown. A fourth part
            /// is parsed only when MathsEvaluator.IsNumeric accepts it.
            /// </summary>
            public void ParseName()
            {
                const string WIDGET_LINK = "WIDGET_LINK::";
                if (!name.StartsWith(WIDGET_LINK)) return;
                widget_map = !name.Contains("MAP_OFF");
                string[] parsed = name.Split(new string[] { "::" }, System.StringSplitOptions.None);
                if (parsed.Length <= 2)
                {
                    UITHintManager.ShowHint("Неправильно задано имя камеры WIDGET_LINK");
                    return;
                }
                name = parsed[1];
                if (!int.TryParse(parsed[2], out widget_link_id))
                {
                    UITHintManager.ShowHintFromTranslation(string.Format("Неправильно задан ID проекта для {0}", parsed[1]));
                    return;
                }
                if (parsed.Length > 3 && MathsEvaluator.IsNumeric(parsed[3]))
                {
                    if (!int.TryParse(parsed[3], out widget_cam_id))
                    {
                        UITHintManager.ShowHintFromTranslation(string.Format("Неправильно задан ID перехода для {0}", parsed[1]));
                    }
                }
            }
        }
        public class TourLink
        {
            /// <summary>
            /// Target camera id with horizontal (ath) and vertical (atv) angles in degrees.
            /// </summary>
            public int cam_id;
            public float atv;
            public float ath;
        }

        public class InfoPoint
        {
            public string alias;
            public float atv;
            public float ath;
        }
    }

    /// <summary>
    /// The last export's camera and camera list, kept for OnDrawGizmos.
    /// </summary>
    static Camera DI_cam = null;
    static List<TourContainer.TourCam> DI_cams = null;
    /// <summary>
    /// Экспорт расстановки панорам
    /// </summary>
    public TourContainer GetTourContainer(Floor floor, bool preview, int w, int h, bool setupCamByTopView = false, bool addShifts = true)
    {
        List<FSCamera> cams = CamerasManager.PanoCameras(floor.myFlat);
        if (cams == null || floor.myFlat.tourLinks == null) return null;
        // A temporary camera whose viewport maps world camera positions to map coordinates. A
        // top-view export fits a 30-degree perspective camera to the flat's bounds; a plan export
        // uses the static orthographic settings. It returns null when there are no pano cameras or
        // the flat has no links. Jump cameras are left out, and the start camera is exported
        // first. The render texture and camera are released before returning.
        Camera cam1 = (new GameObject("cam")).AddComponent<Camera>();

        if (setupCamByTopView)
        {
            cam1.fieldOfView = 30;
            var v = CameraControl.GetFloorsBoundsOfCurrentFlat(floor.myFlat, false, false);
            HiddenControlPanel.UpdateCameraPosition(floor.myFlat, HiddenControlPanel.GUIWidgetPage.Top, cam1, v);
        }
        else
        {
            cam1.transform.position = cameraPlanPos;
            cam1.orthographic = true;
            cam1.orthographicSize = cameraPlanOS;
            cam1.transform.rotation = cameraPlanRot;
        }
        
        Debug.Log($"Export map points for res: {w}x{h}, setupCamByTopView: {setupCamByTopView}");
        // A temporary w×h target plus ResetAspect makes the viewport aspect match the export size.
        cam1.targetTexture = RenderTexture.GetTemporary(w, h);
        cam1.ResetAspect();
        TourContainer container = new TourContainer();
        container.floor_name = floor.name;
        container.coordinate_export_type = setupCamByTopView ? "topview" : "plan";
        List<TourContainer.TourCam> tourCams = new List<TourContainer.TourCam>();
        List<TourContainer.TourCam> jcams = new List<TourContainer.TourCam>();
        TourContainer.TourCam startTourCam = null;
        foreach (FSCamera cam in cams)
        {
            if(!cam.isJump)
            {
                TourContainer.TourCam tourCam = new TourContainer.TourCam();
                tourCam.id = cam.id;
                Room roomUnder = Room.GetRoomUnderPoint(cam.position);
                tourCam.room_type = roomUnder?.STypeKey;
                tourCam.name = cam.name;

                List<TourContainer.TourLink> links = null;
                List<TourContainer.TourLink> jumps = null;
                List<TourContainer.InfoPoint> points = handler.GetInfoPointsForCam(cam);
                handler.GetLinksForCam(cam, out links, out jumps);
                tourCam.links = links.ToArray();
                tourCam.jumps = jumps.ToArray();
                tourCam.infopoints = points.ToArray();

                // In top-view mode the position is raised by floor.TotalYPosition2D before
                // projecting. Viewport y 0.25 becomes pos_y "0.750". In preview mode x is nudged
                // by 0.001, so 0.5 becomes "0.501".
                Vector3 pos = cam1.WorldToViewportPoint(cam.position + (setupCamByTopView ? floor.TotalYPosition2D * Vector3.up : Vector3.zero));
                if (preview) pos.x += 0.001f;
                tourCam.shift = cam.onMapShift;
                tourCam.pos_x = pos.x.ToString("f3");
                tourCam.pos_y = (1 - pos.y).ToString("f3");
                tourCam.vlookat = 0.ToString("f3");
                tourCam.hlookat = cam.euler.y.ToString("f3");
                // Falls back to the tariff's default camera type alias when the camera has none.
                tourCam.type_alias = !string.IsNullOrEmpty(cam.camAlias) ? cam.camAlias : StoreManager.Tariff.TourCamTypes.Default.alias;
                tourCam.show_on_map = cam.showOnPlan;
                tourCam.ParseName();
                if (cam.id == floor.StartCamId)
                {
                    startTourCam = tourCam;
                }
                else
                {
                    tourCams.Add(tourCam);
                }
            }
        }
        // If StartCamId matches no non-jump camera, the order is unchanged.
        if(startTourCam != null) tourCams.Insert(0, startTourCam);
        container.cams = tourCams.ToArray();
        DI_cams = tourCams;
        DI_cam = cam1;
        RenderTexture.ReleaseTemporary(cam1.targetTexture);
        GameObject.Destroy(cam1.gameObject);
        return container;
    }

    /// <summary>
    /// Выгрузка расстановки панорам
    /// </summary>
    string ExportToJSON(Floor floor, bool preview, int w, int h, bool setupCamByTopView = false)
    {
        // Calls GetTourContainer with addShifts false, and returns an empty string when no
        // container could be built.
        var container = GetTourContainer(floor, preview, w, h, setupCamByTopView, false);
        if (container == null) return string.Empty;
        string jsonExport = JSON.JsonEncode(container);
        Debug.Log(jsonExport);
        return jsonExport;
    }


    void OnDrawGizmos()
    {
        // Draws a 0.1-radius sphere for each exported camera point, projected back from the stored
        // viewport coordinates at depth 0 with pos_y flipped back.
        if (DI_cam == null || DI_cams == null) return;
        
        foreach (var c in DI_cams)
        {
            Gizmos.DrawSphere(DI_cam.ViewportToWorldPoint(new Vector3(float.Parse(c.pos_x), 1f - float.Parse(c.pos_y), 0)),0.1f);
        }
    }
}
