/*
 * Keeps the state of one building project: its floors, panoramas, cameras, tour links, lighting
 * values and display options, and owns the scene roots that 2D and 3D content hangs under. The
 * order of the floors list is the stacking order. currentFloorIndex selects the floor being
 * edited, and the height, switching and removal helpers all read it. Methods that change the
 * structure end with CallOnFlatChange, which raises OnFlatChange and marks the flat dirty. The
 * hole-cutting coroutines use OLDE CSG to subtract hole volumes from wall meshes, reslice the
 * walls, and then cut overlapping hole borders against each other. SerializeToFS copies the state
 * into an FSFlat, and InitFlatData loads the options table that the option properties read and
 * write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using OLDE;


using Newtonsoft.Json;

using Debug = UnityEngine.Debug;

/// <summary>
/// Serializable project container. The option-backed properties below read and write the options
/// table inherited from Optionable through GetOption and SetOption, each with its own default.
/// </summary>
[System.Serializable]
public class Flat : Optionable
{
    public List<Floor> floors;
    /// <summary>
    /// Background image URLs keyed "floor_&lt;floorId&gt;", filled by StoreImageToSubstrates.
    /// </summary>
    public System.Collections.Hashtable substrates;
    public List<PanoramaControl> environments;
    public FSWidgetSettings wSettings = null;

    public List<FSCamera> cameras;
    public List<PanoManager.TourLink> tourLinks;

    /// <summary>
    /// Free-form state table; SerializeToFS encodes it to a JSON string.
    /// </summary>
    public System.Collections.Hashtable projectState;
    public int lastPlanColorScheme;

    public bool snaps = true;

    public Vector3 camera2DPosition;
    public Vector3 spaceLimitPosition;

    public float camera2DZoom;

    public string sliceColor;
    public string sliceLot;

    public float northDir;

    public float sunIntensity = 0.25f;
    public Vector3 sunRot = new Vector3(53.6f, 0, 0);
    public float camHeightinWalk;

    public FSEnvironment hEnv;
    public FSSunDateInfo dateInfo;

    public string lastEstimateHash = string.Empty;

    /// <summary>
    /// Active state of each panorama GameObject, keyed by the component's instance id.
    /// SetActiveEnvironments fills it and RevertActiveValueEnvironments reads it back and clears
    /// it.
    /// </summary>
    private Dictionary<int, bool> _envSaves = new Dictionary<int, bool>();

    public Project MyProject { get; private set; }

    /// <summary>
    /// False when the flat has no project.
    /// </summary>
    public bool ViewOnly
    {
        get
        {
            return MyProject != null ? MyProject.ViewOnly : false;
        }
    }
    public bool IsDitry { get; set; }
    /// <summary>
    /// Invokes the listeners first and only then sets IsDitry, so listeners still see the value it
    /// had before this change.
    /// </summary>
    public void CallOnFlatChange()
    {
        OnFlatChange?.Invoke();
        IsDitry = true;
    }

    /// <summary>
    /// Not cached: every read rebuilds the whole fingerprint string and hashes it again.
    /// </summary>
    public string CurrentEstimateHash
    {
        get
        {
            return GetSimpleHash();
        }
    }

    public Action OnFlatChange;
    public Action<Floor> OnSwitchFloor;

    /// <summary>
    /// Builds the hierarchy Root Flat -&gt; {Root 2D Object, Root 3D Object} and creates only the
    /// pieces that are missing. The 3D root carries a world-space Canvas so that UI elements placed
    /// under it render in scene space. The constructor calls this, and so does RecreateRoots after
    /// nulling all three fields.
    /// </summary>
    private void CreateRoots()
    {
        Debug.Log("====================== Create Roots for " + MyProject?.ProjectId);
        if (rootFlat == null)
        {
            rootFlat = CreateDummy("Root Flat  " + MyProject?.ProjectId, null);
        }
        if (root2D == null)
        {
            root2D = CreateDummy("Root 2D Object", null);
            root2D.transform.SetParent(RootFlat.transform);
        }

        if (root3D == null)
        {
            root3D = CreateDummy("Root 3D Object", null);
            Canvas tempCanvas = root3D.AddComponent<Canvas>();
            tempCanvas.renderMode = RenderMode.WorldSpace;
            root3D.transform.SetParent(RootFlat.transform);
        }
    }

    private GameObject rootFlat;
    private GameObject root2D;
    private GameObject root3D;
    
    public GameObject RootFlat
    {
        get
        {
           return rootFlat;
        }
    }

    public GameObject Root2D
    {
        get
        {
            return root2D;
        }
    }

    public GameObject Root3D
    {
        get
        {
            return root3D;
        }
    }

    /// <summary>
    /// With a null parent, SetParent puts the object at the scene root. Resetting the local
    /// position and rotation places a new root at the origin.
    /// </summary>
    GameObject CreateDummy(string _name, Transform _parent = null)
    {
        GameObject go = new GameObject(_name);
        go.transform.SetParent(_parent, false);

        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;

        return go;
    }

    /// <summary>
    /// sliceColor starts as the hex form of MaterialsManager.DefaultSliceColor. The roots are
    /// created here, so RootFlat, Root2D and Root3D are usable right after construction.
    /// </summary>
    public Flat( Project project = null)
    {
        this.MyProject = project;

        floors = new List<Floor>();
        sliceColor = ColorHelper.HexFromRGB(MaterialsManager.DefaultSliceColor);

        CreateRoots();
    }

    /// <summary>
    /// Returns the largest room id on the current floor. It also returns 0 when there is no floor
    /// or no room list, and when every id is 0 or negative, because maxID starts at 0.
    /// </summary>
    public int GetMaxRoomIdForCurrentFloor()
    {
        if (this.currentFloor != null && this.currentFloor.rooms != null)
        {
            int maxID = 0;

            for (int i = 0; i < this.currentFloor.rooms.Count; i++)
            {
                if (this.currentFloor.rooms[i].id > maxID)
                {
                    maxID = this.currentFloor.rooms[i].id;
                }
            }

            return maxID;
        }

        return 0;
    }

    /// <summary>
    /// The getter below loads the option once, using 1 when it is absent. Later reads return the
    /// cached value, and the setter updates both the option and the cache.
    /// </summary>
    private bool _msInited = false;
    private int _metriSystemCached = 0;
    public int MetricSystem
    {
        get
        {
            if (!_msInited)
            {
                _metriSystemCached = GetOption("metricSystem", 1);
                _msInited = true;
            }

            return _metriSystemCached;
        }

        set
        {
            SetOption("metricSystem", value);
            _metriSystemCached = value;
            _msInited = true;
        }
    }

    public bool DrawOuterSizes
    {
        get
        {
            return GetOption("drawOuterSizes", false);
        }
        set
        {
            SetOption("drawOuterSizes", value);
        }
    }

    public bool DrawInnerSizes
    {
        get
        {
            return GetOption("drawInnerSizes", false);
        }
        set
        {
            SetOption("drawInnerSizes", value);
        }
    }

    /// <summary>
    /// The setter also pushes the value straight to GraphicSetting.ShowGrid, so the grid display
    /// follows the option without any other call.
    /// </summary>
    public bool showGrid
    {
        get 
        {
            return GetOption("showGrid", true);
        }
        set
        {            
            SetOption("showGrid", value);
            GraphicSetting.ShowGrid(value);
        }
    }

    public bool DisableBackground
    {
        get
        {
            return GetOption("disableBackground", false);
        }
        set
        {
            SetOption("disableBackground", value);
        }
    }

    public float EnvironmentIntensity
    {
        get
        {
            return GetOption("environmentIntensity", 0.25f);
        }

        set
        {
            SetOption("environmentIntensity", value);
        }
    }

    public float AddEnvironmentIntensity
    {
        get
        {
            return GetOption("addEnvironmentIntensity", 0f);
        }
        set
        {
            SetOption("addEnvironmentIntensity", value);
        }
    }

    /// <summary>
    /// Defaults to the handler's DefaultConstructMode when the option is absent. DestroyAll writes
    /// that default back.
    /// </summary>
    public int ConstructMode
    {
        get
        {
            return GetOption("constructMode", URGui.handler.DefaultConstructMode);
        }

        set
        {
            SetOption("constructMode", value);
        }
    }

    public bool ConstructLock
    {
        get
        {
            return GetOption("constructLock", false);
        }

        set
        {
            SetOption("constructLock", value);
        }
    }

    /// <summary>
    /// Stores or overwrites the background URL for a floor. Example: floorId 3 gives key "floor_3",
    /// and a second call for floor 3 replaces the first URL.
    /// </summary>
    public void StoreImageToSubstrates(string url, int floorId)
    {
        if (substrates == null)
            substrates = new Hashtable();

        string key = string.Format("floor_{0}", floorId);

        if (substrates.ContainsKey(key))
        {
            substrates[key] = url;
        }
        else
        {
            substrates.Add(key, url);
        }
    }

    /// <summary>
    /// Flattens the hole lists of every floor in floor order. Floors with a null list are skipped,
    /// and a null floors list gives an empty result.
    /// </summary>
    public List<UFHole> GetHoles()
    {
        List<UFHole> allHoles = new List<UFHole>();

        if (floors == null)
        {
            return allHoles;
        }

        for (int i = 0; i < floors.Count; i++)
        {
            if (floors[i].holes == null)
                continue;

            allHoles.AddRange(floors[i].holes);
        }

        return allHoles;
    }

    /// <summary>
    /// Groups cutters by the CSG they will be subtracted from. Keys are the CSG references
    /// themselves, so each wall part gathers all its holes into one list that is later subtracted
    /// in a single pass. A null list stored under a key is replaced with a new one.
    /// </summary>
    void AddCSGForObject(OLDE.CSG goCsg, OLDE.CSG cutCsg, Dictionary<OLDE.CSG, List<OLDE.CSG>> csgsHoles)
    {
        if (csgsHoles == null)
        {
            return;
        }

        if (csgsHoles.ContainsKey(goCsg))
        {
            var val = csgsHoles[goCsg];
            if (val == null)
            {
                val = new List<OLDE.CSG>();
            }
            val.Add(cutCsg);
            csgsHoles[goCsg] = val;
        }
        else
        {
            csgsHoles.Add(goCsg, new List<OLDE.CSG> { cutCsg });
        }
    }

    /// <summary>
    /// Cuts holes into walls in four phases. It gathers cutters per wall part, subtracts them,
    /// reslices the touched walls, and then trims overlapping hole borders. Only walls flagged
    /// NeedReduild3D are processed. The enumerator yields one frame after each mesh it replaces.
    /// </summary>
    public IEnumerator CutAllHoles2()
    {
        Dictionary<OLDE.CSG, List<OLDE.CSG>> csgsHoles = new Dictionary<OLDE.CSG, List<OLDE.CSG>>();

        for (int idxFloor = 0; idxFloor < floors.Count; idxFloor++)
        {
            for (int idxWall = 0; idxWall < floors[idxFloor].walls.Count; idxWall++)
            {
                UFWallsPlan wall = floors[idxFloor].walls[idxWall];

                // The flag is cleared as soon as the wall is picked up, so a later call skips this
                // wall unless something sets the flag again.
                if (!wall.NeedReduild3D)
                {
                    continue;
                }

                wall.NeedReduild3D = false;

                if (wall.solidWallPart1 == null || wall.solidWallPart2 == null)
                {
                    continue;
                }


                OLDE.CSG upplane = wall.upWallPlane != null ? wall.upWallPlane.GO2CSG() : null;

                // Holes from this floor and every floor below it (idxFloor0 <= idxFloor) are
                // tested, so a hole whose volume reaches up into a higher floor can still cut that
                // floor's walls.
                for (int idxFloor0 = 0; idxFloor0 <= idxFloor; idxFloor0++)
                {
                    if (floors[idxFloor0].holes == null)
                    {
                        continue;
                    }

                    for (int idxHole = 0; idxHole < floors[idxFloor0].holes.Count; idxHole++)
                    {
                        UFHole hole = floors[idxFloor0].holes[idxHole];

                        if (hole == null || hole.CSGRealHole == null)
                            continue;

                        if (hole.HiddenByGroup)
                        {
                            continue;
                        }

                        // Only part 1's bounds decide whether the hole applies. Part 2 and the
                        // optional S and E parts receive the same cutter without their own test,
                        // while the upper plane is checked against its own bounds.
                        if (wall.CurrentCSGPart1.bounds.Intersects(hole.CSGRealHole.bounds))
                        {
                            AddCSGForObject(wall.CurrentCSGPart1, hole.CSGRealHole, csgsHoles);
                            AddCSGForObject(wall.CurrentCSGPart2, hole.CSGRealHole, csgsHoles);

                            if (wall.CurrentCSGPartS != null) { AddCSGForObject(wall.CurrentCSGPartS, hole.CSGRealHole, csgsHoles); }
                            if (wall.CurrentCSGPartE != null) { AddCSGForObject(wall.CurrentCSGPartE, hole.CSGRealHole, csgsHoles); }

                            if (upplane != null)
                            {
                                if (upplane.bounds.Intersects(hole.CSGRealHole.bounds))
                                {
                                    AddCSGForObject(upplane, hole.CSGRealHole, csgsHoles);
                                }
                            }
                        }
                    }
                }

            }
        }


        List<UFWallsPlan> wallsForreslice = new List<UFWallsPlan>();

        // Each key's first polygon carries CSGAddData pointing at the GameObject that owns the
        // mesh. Keys without it, or with no owner, are skipped and nothing is written for them.
        foreach (OLDE.CSG key in csgsHoles.Keys)
        {
            if (key == null || key.Polygons == null || key.Polygons.Length == 0 || key.Polygons[0] == null)
            {
                continue;
            }

            var shared = key.Polygons[0].Shared as OLDE.CSGAddData;

            if (shared != null)
            {
                GameObject owner = shared.GO;
                if (owner == null)
                {
                    continue;
                }

                UFWallsPlan wall = owner.GetPOPObject() as UFWallsPlan;
                if (wall != null)
                {
                    FUtilities.AddIfNotContains<UFWallsPlan>(wallsForreslice, wall);
                }


                // Subtracts every gathered hole from this part in one pass and writes the result
                // into the owner's MeshFilter.
                var result = key.SubtractMySelfOnly(csgsHoles[key]);

                owner.GetComponent<MeshFilter>().SetMesh(result.CSG2Mesh(owner));

                yield return null;
            }
        }

        // Each wall is resliced once even if several of its parts were cut, because
        // AddIfNotContains deduplicated the list. Vertices on edges are then fixed on all four
        // parts.
        for (int i = 0; i < wallsForreslice.Count; i++)
        {
            yield return (wallsForreslice[i].ReSliceAfterCutHoles());

            MeshCreator.FixVertexOnEdge(wallsForreslice[i].solidWallPart1);
            MeshCreator.FixVertexOnEdge(wallsForreslice[i].solidWallPart2);
            MeshCreator.FixVertexOnEdge(wallsForreslice[i].solidWallPartS);
            MeshCreator.FixVertexOnEdge(wallsForreslice[i].solidWallPartE);
        }

        var allHolesToCut = GetHoles();

        // Compares each pair of holes once (j > i). The outer bound is Count - 1 because the last
        // hole can only be the second member of a pair.
        for (int i = 0; i < allHolesToCut.Count - 1; i++)
        {
            UFHole hole0 = allHolesToCut[i];
            if (hole0.CSGRealHole == null)
                continue;

            if (hole0.holeBorder == null)
                continue;

            // A border that already has children found by CollectObjectByContainsName("union") is
            // skipped. These are the objects that an earlier pass created through CSG2GO("union")
            // and reparented under it, so the pass is not repeated.
            List<GameObject> unions = new List<GameObject>();
            hole0.holeBorder.CollectObjectByContainsName("union", ref unions);
            if (unions.Count > 0)
                continue;

            var hole0Bounds = hole0.CSGRealHole.bounds;
            for (int j = i + 1; j < allHolesToCut.Count; j++)
            {
                UFHole hole1 = allHolesToCut[j];
                if (hole1.CSGRealHole == null)
                    continue;
                if (hole0Bounds.Intersects(hole1.CSGRealHole.bounds))
                {
                    // Union pieces are built before either border is cut, so they come from the
                    // uncut border geometry. Each border is then trimmed by the other hole's
                    // CSGRealHoleStrong, and the pieces are parented under hole0's border.
                    unions = GetUnionHoleborderByHole(hole0, hole1);
                    CutHoleborderByHole(hole0, hole1);
                    CutHoleborderByHole(hole1, hole0);
                    for (var k = 0; unions != null && k < unions.Count; k++)
                    {
                        if(unions[k] == null)
                            continue;
                        unions[k].transform.SetParent(hole0.holeBorder != null ? hole0.holeBorder.transform : hole0.instanceGO.transform);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds top caps for the walls of the last floor that reach exactly the floor height and are
    /// not buildtoroof. Each cap pair comes from the wall's two part contours, extruded up by
    /// Room.ExtrudeValue.
    /// </summary>
    public List<GameObject> BuildUWP_II()
    {
        List<GameObject> result = new List<GameObject>();

        Floor floor = this.LastFloor;

        if (floor == null || floor.rooms == null)
        {
            return result;
        }


        for (int i = 0; i < floor.walls.Count; i++)
        {
            UFWallsPlan wall = floor.walls[i];

            // Approximately absorbs float noise. A wall whose height is 2.8 on a 2.8 floor gets
            // caps, while a 2.5 wall on that floor does not.
            if (!wall.height.Approximately(wall.myFloor.Height))
                continue;

            if (wall.buildtoroof)
                continue;

            // Each cap takes a copy of its wall part's renderer material, or
            // MaterialsManager.matCaps when the part, its renderer or its material is missing.
            MaterialContainer mat0 = MaterialsManager.matCaps;

            if (wall.solidWallPart1 != null)
            {
                MeshRenderer m0 = wall.solidWallPart1.GetComponent<MeshRenderer>();

                if (m0 != null && m0.sharedMaterial != null) mat0 = new MaterialContainer(m0.SharedMaterialContainer());
            }

            MaterialContainer mat1 = MaterialsManager.matCaps;

            if (wall.solidWallPart2 != null)
            {
                MeshRenderer m1 = wall.solidWallPart2.GetComponent<MeshRenderer>();
                if (m1 != null && m1.sharedMaterial != null) mat1 = new MaterialContainer(m1.SharedMaterialContainer());
            }

            // The object name gets the "_vraysliced" suffix unless StandClient.TaskAction is
            // "uploadtour".
            GameObject go = MeshExtrusion.CreateCapSimple(string.Format("UWP_II_wall_{0}_p1_{1}", wall.id, StandClient.TaskAction != "uploadtour" ? "_vraysliced" : ""), wall.WallPart1Contour, Vector3.up * Room.ExtrudeValue, mat0);

            GameObject go2 = MeshExtrusion.CreateCapSimple(string.Format("UWP_II_wall_{0}_p2_{1}", wall.id, StandClient.TaskAction != "uploadtour" ? "_vraysliced" : ""), wall.WallPart2Contour, Vector3.up * Room.ExtrudeValue, mat1);
            go2.transform.SetParent(go.transform);

            // The caps are placed under currentFloor, not under the LastFloor whose walls were
            // read, and are then lifted to the wall height in local Y.
            currentFloor.Place3DObjectUnderThis(go, false);
            go.transform.localPosition = new Vector3(go.transform.localPosition.x, wall.height, go.transform.localPosition.z);
            result.Add(go);

           
        }

        
        return result;
    }

    /// <summary>
    /// Collects one ceiling cap per room of the last floor. Rooms whose BuildCeilCap gives null add
    /// nothing.
    /// </summary>
    public List<GameObject> BuildRoomCaps()
    {
        List<GameObject> result = new List<GameObject>();

        Floor floor = this.LastFloor;

        if (floor == null || floor.rooms == null)
        {
            return result;
        }

        for (int i = 0; i < floor.rooms.Count; i++)
        {
            result.AddIfNotNull<GameObject>(floor.rooms[i].BuildCeilCap());
        }

        return result;
    }

    /// <summary>
    /// Replaces the mesh of each child of the target's border that has an enabled renderer. The new
    /// mesh is that child's own geometry minus the other hole's CSGRealHoleStrong volume. Disabled
    /// children are left as they are.
    /// </summary>
    void CutHoleborderByHole(UFHole target, UFHole cutHole)
    {
        if (target.holeBorder == null)
        {
            return;
        }

        MeshFilter[] filters = target.holeBorder.GetComponentsInChildren<MeshFilter>();

        for (int i = 0; i < filters.Length; i++)
        {
            MeshFilter filter = filters[i];
            if (filter == null)
                continue;
            MeshRenderer ren = filter.GetComponent<MeshRenderer>();
            if (ren == null)
                continue;
            if (!ren.enabled)
                continue;
            Mesh newMesh = filter.gameObject.GO2CSG().SubtractMySelfOnly(cutHole.CSGRealHoleStrong).CSG2Mesh(filter.gameObject);
            filter.SetMesh(newMesh);
        }
    }

    /// <summary>
    /// Returns null when either hole lacks a border. Otherwise, for each child with an enabled
    /// renderer, it unites that child's geometry with the other hole's CSGRealHole into a new
    /// GameObject, keeps only its near-horizontal faces, and collects what remains.
    /// </summary>
    List<GameObject> GetUnionHoleborderByHole(UFHole target, UFHole cutHole)
    {
        if (target.holeBorder == null || cutHole.holeBorder == null)
        {
            return null;
        }

        List<GameObject> result = new List<GameObject>();
        MeshFilter[] filters = target.holeBorder.GetComponentsInChildren<MeshFilter>();
        for (int i = 0; i < filters.Length; i++)
        {
            MeshFilter filter = filters[i];
            if (filter == null)
                continue;
            MeshRenderer ren = filter.GetComponent<MeshRenderer>();
            if (ren == null)
                continue;
            if (!ren.enabled)
                continue;
            // The union is filtered right after it is created. DropAllNonVerticalPolygons may
            // destroy it, and Unity delays destruction to the end of the frame, so the null test
            // below does not see that destruction within this call.
            GameObject union = filter.gameObject.GO2CSG().UnionMySelfOnly(cutHole.CSGRealHole).CSG2GO("union");

            DropAllNonVerticalPolygons(union);

            if (union != null)
                result.Add(union);
        }
        return result;
    }

    /// <summary>
    /// Keeps only the triangles whose face normal is within 60 degrees of straight up or down. The
    /// test is |dot(normal, up)| &gt;= 0.5, so a floor-like face (dot 1) stays and a wall-like face
    /// (dot 0) is removed. When no triangle survives, the whole GameObject is destroyed.
    /// </summary>
    void DropAllNonVerticalPolygons(GameObject go)
    {
        if (go == null)
            return;
        var filter = go.GetComponent<MeshFilter>();
        if (filter == null)
            return;

        var mesh = filter.sharedMesh;
        // Despite the variable name, this holds triangle indices, three per face, and is read in
        // steps of 3.
        var normals = mesh.triangles;
        var vertexes = mesh.vertices;

        List<int> possibles = new List<int>();

        for (var i = 0; i < normals.Length; i += 3)
        {
            var v1 = vertexes[normals[i]];
            var v2 = vertexes[normals[i + 1]];
            var v3 = vertexes[normals[i + 2]];

            // Builds the face normal from the two edges that leave v2. Normalising removes the
            // triangle's size, so only its orientation feeds the 0.5 test.
            Vector3 d1 = (v1 - v2).normalized;
            Vector3 d2 = (v3 - v2).normalized;

            var no = Vector3.Cross(d1, d2).normalized;

            if (Mathf.Abs(Vector3.Dot(no.normalized, Vector3.up)) >= 0.5f)
            {
                possibles.Add(normals[i]);
                possibles.Add(normals[i + 1]);
                possibles.Add(normals[i + 2]);
            }
        }
        mesh.triangles = possibles.ToArray();
        if (possibles.Count <= 0)
            GameObject.Destroy(go);
    }

    /// <summary>
    /// Processes every wall, without checking NeedReduild3D. First it subtracts the merged volume
    /// of the wall's own Holes, then each intersecting hole from lower floors one at a time. Meshes
    /// are written and the wall is resliced only when something was cut.
    /// </summary>
    public IEnumerator CutAllHoles1()
    {
        for (int idxFloor = 0; idxFloor < floors.Count; idxFloor++)
        {
            for (int idxWall = 0; idxWall < floors[idxFloor].walls.Count; idxWall++)
            {
                UFWallsPlan wall = floors[idxFloor].walls[idxWall];

                if (wall.solidWallPart1 == null || wall.solidWallPart2 == null)
                {
                    continue;
                }


                OLDE.CSG upplane = wall.upWallPlane != null ? wall.upWallPlane.GO2CSG() : null;
                bool cutted = false;

                // All valid holes of the wall are merged into one CSG built from their polygons
                // and tagged with the first valid hole's shared data. If Holes is non-null but
                // every entry is invalid, the merged CSG has no polygons and null shared data.
                List<UFHole> wallHoles = wall.Holes;
                if (wallHoles != null)
                {
                    OLDE.CSGAddData ndata = null;
                    List<OLDE.Polygon> phls = new List<OLDE.Polygon>();
                    for (int i = 0; i < wallHoles.Count; i++)
                    {
                        UFHole wallHole = wallHoles[i];
                        if (wallHole == null || wallHole.CSGRealHole == null)
                            continue;
                        if (ndata == null)
                            ndata = wallHole.CSGRealHole.Polygons[0].Shared as OLDE.CSGAddData;
                        phls.AddRange(wallHole.CSGRealHole.Polygons);
                    }
                    wall.csgHoles = OLDE.CSG.FromPolygons(phls.ToArray());
                    wall.csgHoles.SetShared(ndata);
                }

                // csgHoles is kept on the wall between calls. When Holes is null, a value stored
                // by an earlier call is still subtracted here.
                if( wall.csgHoles != null)
                {
                    wall.CurrentCSGPart1 = wall.CurrentCSGPart1.SubtractMySelfOnly(wall.csgHoles);
                    wall.CurrentCSGPart2 = wall.CurrentCSGPart2.SubtractMySelfOnly(wall.csgHoles);
                    if (upplane != null)
                    {
                        upplane = upplane.SubtractMySelfOnly(wall.csgHoles);
                    }
                    cutted = true;
                }

                for (int idxFloor0 = 0; idxFloor0 <= idxFloor; idxFloor0++)
                {
                    // The wall's own floor is skipped here because its holes were already applied
                    // through csgHoles above.
                    if (idxFloor == idxFloor0 || floors[idxFloor0].holes == null)
                    {
                        continue;
                    }

                    for (int idxHole = 0; idxHole < floors[idxFloor0].holes.Count; idxHole++)
                    {
                        UFHole hole = floors[idxFloor0].holes[idxHole];

                        if (hole == null || hole.CSGRealHole == null)
                            continue;

                        if (wall.CurrentCSGPart1.bounds.Intersects(hole.CSGRealHole.bounds))
                        {
                            wall.CurrentCSGPart1 = wall.CurrentCSGPart1.SubtractMySelfOnly(hole.CSGRealHole);
                            wall.CurrentCSGPart2 = wall.CurrentCSGPart2.SubtractMySelfOnly(hole.CSGRealHole);

                            if (upplane != null)
                            {
                                if (upplane.bounds.Intersects(hole.CSGRealHole.bounds))
                                {
                                    upplane = upplane.SubtractMySelfOnly(hole.CSGRealHole);
                                }
                            }

                            cutted = true;
                        }
                    }
                }

                if (cutted)
                {
                    wall.solidWallPart1.GetComponent<MeshFilter>().SetMesh(
                    wall.CurrentCSGPart1.CSG2Mesh(wall.solidWallPart1));



                    wall.solidWallPart2.GetComponent<MeshFilter>().SetMesh(
                       wall.CurrentCSGPart2.CSG2Mesh(wall.solidWallPart2));

                    if (upplane != null)
                    {
                        wall.upWallPlane.GetComponent<MeshFilter>().SetMesh(
                       upplane.CSG2Mesh(wall.upWallPlane));
                    }

                    yield return (wall.ReSliceAfterCutHoles());
                }
            }
        }

        var allHolesToCut = GetHoles();

        // Pairwise border trimming: each overlapping pair cuts both borders by the other hole,
        // using only the border GameObject's own mesh (not its children).
        for (int i = 0; i < allHolesToCut.Count - 1; i++)
        {
            if (allHolesToCut[i].CSGRealHole == null)
                continue;

            var hole0Bounds = allHolesToCut[i].CSGRealHole.bounds;

            for (int j = i + 1; j < allHolesToCut.Count; j++)
            {
                if (allHolesToCut[j].CSGRealHole == null)
                    continue;

                if (hole0Bounds.Intersects(allHolesToCut[j].CSGRealHole.bounds))
                {
                    if (allHolesToCut[i].holeBorder != null)
                    {
                        var result = allHolesToCut[i].holeBorder.GO2CSG().SubtractMySelfOnly(allHolesToCut[j].CSGRealHole);
                        Mesh newMesh = result.CSG2Mesh(allHolesToCut[i].holeBorder);
                        allHolesToCut[i].holeBorder.GetComponent<MeshFilter>().SetMesh(newMesh);
                    }

                    if (allHolesToCut[j].holeBorder != null)
                    {
                        var result = allHolesToCut[j].holeBorder.GO2CSG().SubtractMySelfOnly(allHolesToCut[i].CSGRealHole);
                        Mesh newMesh = result.CSG2Mesh(allHolesToCut[j].holeBorder);
                        allHolesToCut[j].holeBorder.GetComponent<MeshFilter>().SetMesh(newMesh);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cuts each intersecting hole from this floor and lower floors into every wall in turn. Unlike
    /// CutAllHoles1, it resyncs each wall with ReSliceAfterCutHoles whether or not anything was
    /// cut.
    /// </summary>
    public IEnumerator CutAllHoles()
    {
        for (int idxFloor = 0; idxFloor < floors.Count; idxFloor++)
        {
            for (int idxWall = 0; idxWall < floors[idxFloor].walls.Count; idxWall++)
            {
                UFWallsPlan wall = floors[idxFloor].walls[idxWall];

                if (wall.solidWallPart1 == null || wall.solidWallPart2 == null)
                {
                    continue;
                }

                OLDE.CSG upplane = wall.upWallPlane != null ? wall.upWallPlane.GO2CSG() : null;

                bool cutted = false;

                for (int idxFloor0 = 0; idxFloor0 <= idxFloor; idxFloor0++)
                {
                    if (floors[idxFloor0].holes == null)
                    {
                        continue;
                    }

                    for (int idxHole = 0; idxHole < floors[idxFloor0].holes.Count; idxHole++)
                    {
                        UFHole hole = floors[idxFloor0].holes[idxHole];

                        if (hole == null || hole.CSGRealHole == null)
                            continue;

                        if (wall.CurrentCSGPart1.bounds.Intersects(hole.CSGRealHole.bounds))
                        {
                            wall.CurrentCSGPart1 = wall.CurrentCSGPart1.SubtractMySelfOnly(hole.CSGRealHole);
                            wall.CurrentCSGPart2 = wall.CurrentCSGPart2.SubtractMySelfOnly(hole.CSGRealHole);

                            if (upplane != null)
                            {
                                if (upplane.bounds.Intersects(hole.CSGRealHole.bounds))
                                {
                                    upplane = upplane.SubtractMySelfOnly(hole.CSGRealHole);
                                }
                            }

                            cutted = true;
                        }
                    }
                }

                if (cutted)
                {
                    wall.solidWallPart1.GetComponent<MeshFilter>().SetMesh(
                    wall.CurrentCSGPart1.CSG2Mesh(wall.solidWallPart1));



                    wall.solidWallPart2.GetComponent<MeshFilter>().SetMesh(
                       wall.CurrentCSGPart2.CSG2Mesh(wall.solidWallPart2));

                    if (upplane != null)
                    {
                        wall.upWallPlane.GetComponent<MeshFilter>().SetMesh(
                       upplane.CSG2Mesh(wall.upWallPlane));
                    }
                }

                // Yields for every wall, including walls with no holes, so the number of
                // iterations grows with the total wall count.
                yield return (wall.ReSliceAfterCutHoles());
            }
        }

        var allHolesToCut = GetHoles();

        for (int i = 0; i < allHolesToCut.Count - 1; i++)
        {
            if (allHolesToCut[i].CSGRealHole == null)
                continue;

            var hole0Bounds = allHolesToCut[i].CSGRealHole.bounds;

            for (int j = i + 1; j < allHolesToCut.Count; j++)
            {
                if (allHolesToCut[j].CSGRealHole == null)
                    continue;

                // Trims overlapping borders with CSG Subtract, where the other variants use
                // SubtractMySelfOnly.
                if (hole0Bounds.Intersects(allHolesToCut[j].CSGRealHole.bounds))
                {
                    if (allHolesToCut[i].holeBorder != null)
                    {
                        var result = allHolesToCut[i].holeBorder.GO2CSG().Subtract(allHolesToCut[j].CSGRealHole);
                        Mesh newMesh = result.CSG2Mesh(allHolesToCut[i].holeBorder);
                        allHolesToCut[i].holeBorder.GetComponent<MeshFilter>().SetMesh(newMesh);
                    }

                    if (allHolesToCut[j].holeBorder != null)
                    {
                        var result = allHolesToCut[j].holeBorder.GO2CSG().Subtract(allHolesToCut[i].CSGRealHole);
                        Mesh newMesh = result.CSG2Mesh(allHolesToCut[j].holeBorder);
                        allHolesToCut[j].holeBorder.GetComponent<MeshFilter>().SetMesh(newMesh);
                    }
                }
            }
        }
    }

    public  static GameObject CutHoleborder(UFHole hole, UFWallsPlan wall)
    {
        if (hole == null || wall == null || hole.CSGRealHole == null || wall.CurrentCSGPart1 == null || wall.CurrentCSGPart2 == null)
        {
            return null;
        }

        var wallCSG = wall.FullWallCSG(false, 0.01f, 0f).Inverse();

        var intersec = hole.CSGRealHole.SubtractMySelfOnly(wallCSG).Inverse().CSG2GO();


        return null;
    }

    /// <summary>
    /// Returns 0 when there is no current floor, which also happens when the floors list is empty.
    /// </summary>
    public int CurrentFloorID
    {
        get
        {
            if (currentFloor == null)
                return 0;
            return currentFloor.id;
        }
    }

    /// <summary>
    /// Stores the index without a range check. The currentFloor getter later resets any index at or
    /// beyond Count to 0.
    /// </summary>
    public void SetCurrentFloorIndex(int _index)
    {
        currentFloorIndex = _index;
    }

    /// <summary>
    /// Coroutine that makes floor the edited floor. Roofs of the old floor are shown first, and
    /// roofs of the new one are hidden unless HiddenControlPanel.exportFullHouse is set.
    /// OnSwitchFloor is raised on every path once the switch is done.
    /// </summary>
    public IEnumerator SwitchToFloor(Floor floor, bool shiftWhenSwitching = true)
    {
        currentFloor.ShowRoofs(true);
        if (URGui.in3D)
        {
            // An open material balloon is closed only when its object belongs to a different floor
            // than the target.
            if (MaterialSetterGUI.ClickedGO != null)
            {
                var obj = MaterialSetterGUI.ClickedGO.myPObject;

                if (obj != null && obj.myFloor.id != floor.id)
                {
                    MaterialSetterGUI.CloseMaterialBaloon();
                }
            }

            MultiselectManager.DeselectAll3D();

            yield return null;

            int srcIndex = currentFloorIndex;
            int dstIndex = IndexOfFloor(floor);

            // Same floor: no hiding is done. The roofs are hidden again and the listeners are
            // notified.
            if (srcIndex == dstIndex)
            {
                if (!HiddenControlPanel.exportFullHouse)
                {
                    currentFloor.ShowRoofs(false);
                    SetCurrentFloorIndex(srcIndex);
                }
                CallOnSwitchFloor(floor);
                yield break;
            }

            // sign is the walking direction through the stack. Example: going from index 3 to
            // index 1 gives sign -1 and calls Hide on floors 3 and 2. The target itself is handled
            // by its own call after the loop.
            int sign = 1;

            if (dstIndex < srcIndex)
            {
                sign = -1;
            }

            for (int i = srcIndex; i != dstIndex; i += sign)
            {
                floors[i].Hide(true, sign < 0, shiftWhenSwitching);
            }

            floor.Hide(true, false, true);

            currentFloor = floor;
        }
        else
        {
            // 2D mode: after deselecting and waiting one frame, the old current floor is hidden
            // and the target is shown. The common floor is rebuilt one frame after currentFloor
            // changes.
            MultiselectManager.UnselectAll(true, true);

            yield return null;
            floor.myFlat.currentFloor.Hide(true, true, shiftWhenSwitching);
            floor.Hide(false, true, true);
            currentFloor = floor;

            yield return null;
            floor.ReBuildCommonFloor(false);
        }

        if (!HiddenControlPanel.exportFullHouse)
        {
            currentFloor.ShowRoofs(false);
        }

        CallOnSwitchFloor(floor);
        yield break;
    }

    public void CallOnSwitchFloor(Floor floor)
    {
        if (OnSwitchFloor != null)
        {
            OnSwitchFloor(floor);
        }
    }

    public Floor FirstFloor
    {
        get
        {
            return floors != null && floors.Count > 0 ? floors[0] : null;
        }
    }

    public Floor LastFloor
    {
        get
        {
            return floors != null && floors.Count > 0 ? floors[floors.Count - 1] : null;
        }
    }

    public int currentFloorIndex;

    /// <summary>
    /// Returns null on an empty list. An index at or beyond Count is written back as 0 before use,
    /// so the getter can change currentFloorIndex. The setter goes through IndexOfFloor, which maps
    /// an unknown floor to index 0.
    /// </summary>
    public Floor currentFloor
    {
        get
        {
            if (floors.Count <= 0)
            {
                return null;
            }
            if (currentFloorIndex >= floors.Count)
            {
                currentFloorIndex = 0;
            }
            return floors[currentFloorIndex];
        }
        set
        {
            SetCurrentFloorIndex(IndexOfFloor(value));
        } 
    }

    /// <summary>
    /// The floor just below the current one by list order, or null when the current floor is the
    /// first.
    /// </summary>
    public Floor DownFloor
    {
        get
        {
            return currentFloorIndex > 0 ? floors[currentFloorIndex-1] : null;
        }
    }    

    public string FloorsOrder
    {
        get
        {
            return this.GetFloorsOrder(-1);
        }
    }

    /// <summary>
    /// Comma-separated floor ids in list order, optionally leaving one id out. lastFloorExcluded
    /// only suppresses the comma when the first floor is the one left out. Examples: ids 3,4,5
    /// ignoring 3 give "4,5", ignoring 4 give "3,5", and ignoring -1 gives "3,4,5".
    /// </summary>
    public string GetFloorsOrder(int ignoreFloorId)
    {
        if (floors == null)
        {
            return string.Empty;
        }

        StringBuilder sb = new StringBuilder();
        bool lastFloorExcluded = false;

        for (int i = 0; i < floors.Count; i++)
        {
            if (ignoreFloorId >= 0 && floors[i].id == ignoreFloorId)
            {
                if (i == 0)
                {
                    lastFloorExcluded = true;
                }
            }
            else
            {
                sb.AppendFormat("{0}{1}", (i > 0 && !lastFloorExcluded) ? "," : string.Empty, floors[i].id);
                lastFloorExcluded = false;
            }
        } // for

        return sb.ToString();
    }

    // current height of all floors
    public float TotalHeght
    {
        get
        {
            // Empty or missing floors give a default of 2.8. Otherwise heights are summed with a
            // 0.1 gap between neighbours but not after the last: heights 2.8 and 3.0 give 2.8 +
            // 0.1 + 3.0 = 5.9.
            if (floors == null || floors.Count <= 0) return 2.8f;

            float h = 0;

            for (int i = 0; i < floors.Count; i++)
                h += floors[i].Height + (i < floors.Count - 1 ? 0.1f : 0.00f);

            return h;
        }
    }

    /// <summary>
    /// Gives the same value as CurrentFloorTotalHeight: the base elevation of the current floor,
    /// from FloorTotalHeight.
    /// </summary>
    public float CurrentFloorTotalY
    {
        get
        {
            return this.FloorTotalHeight(this.currentFloorIndex);
        }
    }

    public float CurrentFloorTotalHeight
    {
        get
        {
            return this.FloorTotalHeight(this.currentFloorIndex);
        }
    }

    /// <summary>
    /// Elevation of the floor at index idx, counting each lower floor's height plus a 0.1 gap.
    /// Heights 2.8 and 3.0 with idx 2 give 2.9 + 3.1 = 6.0, and idx 0 gives 0. The loop stops early
    /// at the end of the list or at a null floor.
    /// </summary>
    public float FloorTotalHeight(int idx)
    {
        if (floors == null)
        {
            return 0;
        }

        float h = 0f;

        for (int i = 0; i < idx; i++) 
        {
            
            if (i >= floors.Count || floors[i] == null)
                break;
            
            h += floors[i].Height + 0.1f;
        }

        return h;
    }

    /// <summary>
    /// Matches by id, not by reference. A floor that is not found maps to index 0.
    /// </summary>
    public int IndexOfFloor(Floor floor)
    {
        for (int i = 0; i < floors.Count; i++)
        {
            if (floor.id == floors[i].id)
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Sums heights below the floor with this id, without the 0.1 gaps used by FloorTotalHeight.
    /// Floors with ids 5 and 7 and heights 2.8 and 3.0 give FloorLevel(7) = 2.8. An unknown id
    /// returns the full sum, 5.8.
    /// </summary>
    public float FloorLevel(int floorId)
    {
        float lvl = 0f;
        for (int i = 0; i < floors.Count; i++)
        {
            if (floors[i] != null)
            {
                if (floors[i].id == floorId)
                    return lvl;
                lvl += floors[i].Height;
            }
        }
        return lvl;
    }

    /// <summary>
    /// Tears down all floor content, panoramas, cameras and tour links, and resets ConstructMode.
    /// With addNewFloor it starts a fresh single floor with a default substrate. The roots are
    /// always recreated at the end.
    /// </summary>
    public void DestroyAll(bool addNewFloor = true)
    {
        DevDebug.Log("Start destroy all flat.");

        if (floors != null && floors.Count > 0)
        {
            for (int i = 0; i < floors.Count; i++)
                floors[i].DestroyAll(true);
            if (environments != null)
            {
                // Panoramas are destroyed from the end of the list. They are only cleared when at
                // least one floor existed.
                for (int i = environments.Count - 1; i >= 0; i--)
                {
                    environments[i].DestroyThis();
                }
                environments.Clear();
            }
            /// Важно не удалять свойство сразу, как только очистятся полы. 
            /// это нужно хаоябы для того чтобы удалились ссылки на последнию локацию, так как пол всегда идет прежде чем локация и при очистке пола
            /// свойтсво среды устанавливается в нул
            floors.Clear();
        }

        if (cameras != null)
        {
            cameras.Clear();
        }

        if (tourLinks != null)
        {
            tourLinks.Clear();
        }

        ConstructMode = URGui.handler.DefaultConstructMode;

        if (addNewFloor)
        {

            // The new floor's name is the translated "def.floor.name" followed by " 1". AddFloor
            // sets its back-reference and raises OnFlatChange before the substrate and index are
            // set.
            Floor newFloor = new Floor(LanguageManager.GetTranslateWord("def.floor.name") + " 1");
            AddFloor(newFloor);
            newFloor.CreateSubstrate(new FSSubstrate());
            SetCurrentFloorIndex(0);

            CallOnFlatChange();
        }

        RecreateRoots();
    }


    /// <summary>
    /// Drops panorama cameras tied to this floor, iterating backwards so that Remove keeps the
    /// remaining indices valid. The current floor is only emptied and stays in the list. Any other
    /// floor has its roots destroyed and is removed.
    /// </summary>
    public void DestroyFloor(Floor floor)
    {
        if (floor == null)
            return;


        if (cameras != null)
        {
            for (int i = cameras.Count - 1; i >= 0; i--)
            {
                if (cameras[i] == null)
                    continue;

                if (cameras[i].isForPano && cameras[i].floorId == floor.id)
                {
                    cameras.Remove(cameras[i]);
                }
            }
        }

        if (currentFloor.id == floor.id)
        {
            floor.DestroyAll(true);
            return;
        }

        GameObject.Destroy(floor.root2DObject);
        GameObject.Destroy(floor.root3DObject);

        RemoveFloor(floor);
    }

    /// <summary>
    /// Fingerprint of what drives an estimate: floor count, point positions to 3 decimals, each
    /// wall's width, height and lot id, each window and door's lot, placement and size, and
    /// electric furniture and lights with their local positions. The file version is appended last,
    /// so a version change alone changes the hash. The concatenated text is hashed with
    /// CEncrypt.CalculateMD5Hash.
    /// </summary>
    string GetSimpleHash()
    {
        StringBuilder sb = new StringBuilder();

        if (floors != null)
        {
            sb.Append(floors.Count);

            for (int i = 0; i < floors.Count; i++)
            {
                if (floors[i].points != null)
                {
                    for (int j = 0; j < floors[i].points.Count; j++)
                    {
                        sb.Append(floors[i].points[j].thisTransform.position.ToString("f3"));
                    }
                }

                if (floors[i].walls != null)
                {
                    for (int j = 0; j < floors[i].walls.Count; j++)
                    {
                        UFWallsPlan wall = floors[i].walls[j];

                        sb.AppendFormat("{0}{1}{2}", wall.width.ToString("f3"), wall.height.ToString("f3"), wall.lot != null ? wall.lot.id : "");

                        if (wall.Windows != null)
                        {
                            for (int k = 0; k < wall.Windows.Count; k++)
                            {
                                sb.AppendFormat("{0}{1}{2}{3}{4}",
                                    wall.Windows[k].lot.id, wall.Windows[k].over_floor, wall.Windows[k].startPointDist, wall.Windows[k].width, wall.Windows[k].height);
                            }
                        }

                        if (wall.Doors != null)
                        {
                            for (int k = 0; k < wall.Doors.Count; k++)
                            {
                                sb.AppendFormat("{0}{1}{2}{3}{4}",
                                    wall.Doors[k].lot.id, wall.Doors[k].over_floor, wall.Doors[k].startPointDist, wall.Doors[k].width, wall.Doors[k].height);
                            }
                        }
                    }
                }

                /// furnitures 
                if (floors[i].furnitures != null)
                {
                    for (int j = 0; j < floors[i].furnitures.Count; j++)
                    {
                        if (floors[i].furnitures[j].lot.groupType == CatalogType.FurnitureElectric ||
                            floors[i].furnitures[j].lot.groupType == CatalogType.Light)
                        {
                            sb.AppendFormat("{0}{1}", floors[i].furnitures[j].lot.id, floors[i].furnitures[j].transform.localPosition.ToString("f3"));
                        }
                    }
                }
            }
        }

        sb.Append(FSFlat.CurrentFileVersion);

        return CEncrypt.CalculateMD5Hash(sb.ToString());
    }

    /// <summary>
    /// Returns the first floor in list order whose TotalHeight is at least h, and falls back to the
    /// current floor when h is above all of them.
    /// </summary>
    public Floor GetFloorByHeight(float h)
    {
        if (floors == null)
        {
            return null;
        }

        foreach (var flr in floors)
        {
            if (h <= flr.TotalHeight)
            {
                return flr;
            }
        }

        return currentFloor;
    }

    public Floor GetFloor(int id)
    {
        if (floors == null)
        {
            return null;
        }

        foreach (var flr in floors)
        {
            if (flr.id == id)
            {
                return flr;
            }
        }

        return null;
    }

    /// <summary>
    /// Calls DestroyAllFast on each floor and recreates the roots, but leaves the floors,
    /// panoramas, cameras and links lists as they are.
    /// </summary>
    public void DestroyAllFast()
    {
        DevDebug.Log("Start destroy all flat fast.");
        for (int i = 0; i < floors.Count; i++)
            floors[i].DestroyAllFast();

        RecreateRoots();
    }

    /// <summary>
    /// Destroys the whole old hierarchy through its root and builds new empty roots at once. Unity
    /// delays Destroy to the end of the frame, so the old and new roots exist together until then.
    /// </summary>
    void RecreateRoots()
    {
        GameObject.Destroy(RootFlat);
        rootFlat = null;
        root2D = null;
        root3D = null;
        CreateRoots();
    }

    public void EnableBPointColliders(bool en)
    {
        if (floors == null)
            return;

        for (int i = 0; i < floors.Count; i++)
            floors[i].EnableBPointColliders(en);
    }

    /// <summary>
    /// Records each panorama's current active state and then applies value. TryAdd keeps the first
    /// recorded state, so calling this twice before a revert does not overwrite the original state
    /// with the forced one.
    /// </summary>
    public IEnumerator SetActiveEnvironments(bool value)
    {
        if (environments == null)
            yield break;

        foreach (PanoramaControl env in environments)
        {
            if (env.instanceGO == null)
                continue;

            _envSaves.TryAdd(env.GetInstanceID(), env.instanceGO.activeInHierarchy);
            env.instanceGO.SetActive(value);
            
        }
    }

    /// <summary>
    /// Restores the states saved by SetActiveEnvironments and then empties the saved table. A
    /// panorama with no saved entry makes the lookup throw.
    /// </summary>
    public IEnumerator RevertActiveValueEnvironments()
    {
        if (environments == null)
            yield break;

        foreach (PanoramaControl env in environments)
        {
            if (env.instanceGO == null)
                 continue;

            DevDebug.LogWarning($"RevertActiveValueEnvironments {env.GetInstanceID()} {_envSaves[env.GetInstanceID()]}");
            env.instanceGO.SetActive(_envSaves[env.GetInstanceID()]);
        }

        _envSaves.Clear();
    }

    public void Show(bool show)
    {
    }

    #region Config

    /// <summary>
    /// An id of 0 means a new id is drawn from POPObject.AllocateId. The panorama is parented under
    /// Root3D, tied to the current floor and inserted at the front of environments.
    /// </summary>
    public PanoramaControl AddPanorama(int id = 0)
    {
        if(id == 0)
        {
            id = POPObject.AllocateId;
        }
        GameObject go = new GameObject(string.Format("Panorama_{0}", id));
        go.transform.parent = Root3D.transform;

        PanoramaControl result = go.AddComponent<PanoramaControl>();
        result.id = id;
        result.myFloor = currentFloor;

        if (environments == null)
        {
            environments = new List<PanoramaControl>();
        }

        environments.Insert(0, result);

        CallOnFlatChange();

        return result;
    }

    /// <summary>
    /// Removes the first entry with the same id and destroys pc's GameObject. OnFlatChange is
    /// raised even when no entry matched.
    /// </summary>
    public void RemovePanorama(PanoramaControl pc)
    {
        if (environments == null || pc == null)
            return;

        for (int i = 0; i < environments.Count; i++)
        {
            if (environments[i].id == pc.id)
            {
                environments.RemoveAt(i);

                GameObject.Destroy(pc.gameObject);
                break;
            }
        }

        CallOnFlatChange();
    }

    /// <summary>
    /// Null and already-present floors (compared by reference) are ignored. Otherwise the floor
    /// gets its back-reference to this flat and is appended on top of the stack.
    /// </summary>
    public void AddFloor(Floor _floor)
    {
        if (_floor == null)
            return;

        if (HasFloor(_floor))
        {
            return;
        }

        _floor.myFlat = this;
        if (floors == null)
            floors = new List<Floor>();
        floors.Add(_floor);

        CallOnFlatChange();
    }

    /// <summary>
    /// Ignores a floor that is not in the list and an index at or beyond Count.
    /// </summary>
    public void MoveFloor(Floor _floor, int idx)
    {
        if (_floor == null || floors == null)
            return;

        if (!HasFloor(_floor))
        {
            return;
        }

        if (floors.Count <= idx)
        {
            return;
        }

        floors.MoveTo<Floor>(_floor, idx);

        CallOnFlatChange();
    }

    /// <summary>
    /// Keeps the same floor selected by storing the current floor object before removing and
    /// finding its new index afterwards. Example: with floors A, B, C and C current at index 2,
    /// removing A leaves C current at index 1.
    /// </summary>
    public void RemoveFloor(Floor _floor)
    {
        if (_floor == null || floors == null)
            return;

        Floor current = floors[currentFloorIndex];

        int len = floors.Count;

        for (int i = 0; i < len; i++)
            if (floors[i] == _floor)
            {
                floors.RemoveAt(i);
                _floor.myFlat = null;
                break;
            }

        SetCurrentFloorIndex(floors.IndexOf(current));

        CallOnFlatChange();
    }

    public bool HasFloor(Floor _floor)
    {
        if (_floor == null || floors == null) return false;

        for (int i = 0; i < floors.Count; i++)
        {
            if (floors[i] == _floor)
            {
                return true;
            }
        }
        return false;
    }

    #endregion Config

    #region Json

    /// <summary>
    /// A supplied options table wins, and data is only decoded when _options is null. On plans that
    /// allow it, a missing environmentIntensity is seeded with sunIntensity.
    /// </summary>
    public void InitFlatData(string data, Hashtable _options)
    {
        options = _options ?? JSON.JsonDecodeH(data);

        if (StoreManager.Tariff.AllowControlEnvironmentIntensity && !options.ContainsKey("environmentIntensity"))
        {
            options.Add("environmentIntensity", sunIntensity);
        }
    }

    #region FileSystem

    /// <summary>
    /// Copies lighting, camera, view and option state, and every floor through
    /// FloorsManager.FloorToFSFloor, into a new FSFlat. Only tour links with both cameras set are
    /// written, and null panoramas are skipped. environments stays unset when there are none. Any
    /// exception, such as from a null MyProject or no current floor, is logged, with the stack
    /// trace only in the editor, and null is returned.
    /// </summary>
    public FSFlat SerializeToFS(bool onlySelected = false)
    {
        try
        {
            FSFlat newFlat = new FSFlat();
            newFlat.settings = new FSProjectSettings();
            newFlat.settings.snaps = this.snaps;
            newFlat.settings.projectName = MyProject.ProjectName;
            newFlat.cameras = cameras;

            newFlat.tourLinks = new List<FSTourLink>();

            if (tourLinks != null)
            {
                foreach (PanoManager.TourLink link in tourLinks)
                {
                    if (link.cam1 != null && link.cam2 != null)
                    {
                        newFlat.tourLinks.Add(link.GetFSLink());
                    }
                }
            }

            newFlat.northDir = northDir;
            newFlat.sunRot = sunRot;
            newFlat.sunIntensity = sunIntensity;
            newFlat.hEnv = hEnv;
            newFlat.dateInfo = dateInfo;
            newFlat.camHeightinWalk = camHeightinWalk;
            newFlat.editedFloorId = currentFloor.id;
            newFlat.version = FSFlat.CurrentFileVersion;
            newFlat.projectState = JSON.JsonEncodeH(projectState, true);
            newFlat.sliceLot = sliceLot;
            newFlat.sliceColor = sliceColor;
            newFlat.lastPlanColorScheme = lastPlanColorScheme;
            newFlat.wSettings = wSettings;
            newFlat.lastEstimateHash = lastEstimateHash;
            newFlat.options = options;
            newFlat.camera2DPosition = camera2DPosition;
            newFlat.camera2DZoom = camera2DZoom;

            newFlat.floors = new List<FSFloor>();
            for (int i = 0; i < floors.Count; i++)
                newFlat.floors.Add(FloorsManager.FloorToFSFloor(floors[i], onlySelected, false));

            if (environments != null && environments.Count > 0)
            {
                newFlat.environments = new List<FSEnvironment>();

                for (int i = 0; i < environments.Count; i++)
                {
                    if (environments[i] == null)
                        continue;
                    newFlat.environments.Add(environments[i].SerializeToFS());
                }
            }

            return newFlat;
        }
        catch (Exception ex)
        {
            Debug.LogErrorFormat("Error serialize project to FS, {0}\n{1}", new object[] { ex.Message, Application.isEditor ? ex.StackTrace : "" });
        }

        return null;
    }
    #endregion

    #endregion Json
}
