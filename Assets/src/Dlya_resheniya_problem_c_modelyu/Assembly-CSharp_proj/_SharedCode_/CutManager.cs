/*
 * Cuts a floor's 3D scene at a horizontal height with CSG subtraction, and splits wall meshes
 * along polylines. CutScene builds one large horizontal plane with CutCSG. It sends wall, door,
 * window, hole-border and roof meshes through CutGO, which turns each mesh into CSG, subtracts the
 * plane, builds new objects from the result and deactivates the source. Wall top planes and room
 * caps are merged into one mesh and flattened to the height. Door and window holes are subtracted
 * from that mesh's CSG, and it is rebuilt last. SliceWall and SliceGO instead split a mesh with
 * thin strip meshes that BuildCutPolyLine makes from point lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OLDE;

public class CutManager : MonoBehaviour
{
    public const string CutedSufix = "_CUTED";

    /// <summary>
    /// Runs CutGO on every MeshRenderer under go, inactive children included, and joins the
    /// results. Returns null only for a null go, and an empty list when nothing produced output.
    /// </summary>
    public static List<GameObject> CutGOHierarchy(OLDE.CSG cutCSG, GameObject go, bool onlyGo = true)
    {
        if (go == null)
            return null;

        var result = new List<GameObject>();

        foreach (var mr in go.GetComponentsInChildren<MeshRenderer>(true))
        {
            // Disabled renderers are skipped, but an enabled renderer on an inactive object is
            // still cut.
            if (mr == null || !mr.enabled)
                continue;

            var cutedList = CutGO(cutCSG, mr.gameObject, onlyGo);
            if (cutedList != null)
                result.AddRange(cutedList);
        }

        return result;
    }

    /// <summary>
    /// Returns null and changes nothing when go, cutCSG, the MeshFilter or its shared mesh is
    /// missing. Once past that check, go is always restored to its position and deactivated, even
    /// when the subtraction yields no objects.
    /// </summary>
    public static List<GameObject> CutGO(OLDE.CSG cutCSG, GameObject go, bool onlyGo)
    {
        if (go == null || cutCSG == null || go.GetComponent<MeshFilter>() == null || go.GetComponent<MeshFilter>().sharedMesh == null)
            return null;
        var pos = go.transform.position;
        // The plane from CutCSG spans only -1000..1000 in x and z. Moving the object to x=0, z=0
        // while keeping y keeps it under that square wherever it stands, and the height cut stays
        // unchanged.
        go.transform.position = new Vector3(0, pos.y, 0);
        var cutOffset = new Vector3(pos.x, 0, pos.z);
        var result = new List<GameObject>();
        // cutCSG must have at least one polygon whose Shared value is a CSGAddData. Its GO name
        // prefixes the results, so a plane from CutCSG and an object "Wall" give "CutPlane_Wall".
        var cutResult = OLDE.Extensions.CSG2GO(OLDE.Extensions.GO2CSG(go).SubtractA(cutCSG), onlyGo ? go : null, string.Format("{0}_{1}", (cutCSG.Polygons[0].Shared as OLDE.CSGAddData).GO != null ? (cutCSG.Polygons[0].Shared as OLDE.CSGAddData).GO.name : string.Empty, go.name));
        if (cutResult != null)
            result.AddRange(cutResult);

        go.transform.position = pos;
        go.SetActive(false);

        // Translate works in each result's own axes (Space.Self by default). It adds back the x
        // and z offset that was removed before the subtraction.
        foreach (var o in result) o.transform.Translate(cutOffset);
        return result;
    }
    /// <summary>
    /// Replaces go's shared mesh in place with go minus cutCSG. It does no recentring, creates no
    /// new objects and does not check for nulls.
    /// </summary>
    public static void SimpleCutGO(OLDE.CSG cutCSG, GameObject go)
    {
        var m = OLDE.Extensions.CSG2Mesh(OLDE.Extensions.GO2CSG(go).Subtract(cutCSG), go);
        go.GetComponent<MeshFilter>().sharedMesh = m;
    }

    /// <summary>
    /// Builds a single 2000 x 2000 quad at y=h centred on the origin. Its shared data carries
    /// matUpWalls and a new "CutPlane" GameObject, so each call adds one object to the scene.
    /// </summary>
    public static OLDE.CSG CutCSG(float h)
    {
        // Edges (2000,0,0) then (0,0,2000) cross to (0,-4000000,0), so the winding faces down,
        // matching the -Vector3.up vertex normals.
        var cutPoly = new OLDE.Polygon(new OLDE.Vertex[] {
                new OLDE.Vertex(new Vector3(-1000, h, -1000), -Vector3.up, new Vector2(-1, -1), Vector2.zero),
                new OLDE.Vertex(new Vector3(1000, h, -1000), -Vector3.up, new Vector2(1, -1), Vector2.zero),
                new OLDE.Vertex(new Vector3(1000, h, 1000), -Vector3.up, new Vector2(1, 1), Vector2.zero),
                new OLDE.Vertex(new Vector3(-1000, h, 1000), -Vector3.up, new Vector2(-1, 1), Vector2.zero)
            }
        );
        var cutCSG = OLDE.CSG.FromPolygons(new OLDE.Polygon[] { cutPoly });
        cutCSG.SetShared(new OLDE.CSGAddData(MaterialsManager.matUpWalls, new GameObject("CutPlane")));
        return cutCSG;
    }

    /// <summary>
    /// Probes the floor layer with 1.2-unit downward rays. Each ray starts one unit above the wall
    /// centre, shifted by the wall width to either side. For a wall running along +x,
    /// Cross((1,0,0), up) gives normal (0,0,1). The first side with no floor below sets outNormal,
    /// gets a sphere or cylinder primitive at the probe point, and returns true. If both sides hit
    /// floor, it returns false.
    /// </summary>
    private static bool IsOutWall(UFWallsPlan wall, ref Vector3 outNormal)
    {
        var normal = Vector3.Cross(wall.EndPointWithShift - wall.StartPointWithShift, Vector3.up).normalized;
        var center = (wall.EndPointWithShift + wall.StartPointWithShift) * 0.5f;

        if (!UnityEngine.Physics.Raycast(new Ray(center + Vector3.up + normal * wall.width, -Vector3.up), 1.2f, 1 << LayerMask.NameToLayer("floor")))
        {
            var go = GameObject.CreatePrimitive(UnityEngine.PrimitiveType.Sphere);
            go.transform.position = center + Vector3.up + normal * wall.width;
            outNormal = normal;
            return true;
        }

        if (!UnityEngine.Physics.Raycast(new Ray(center + Vector3.up - normal * wall.width, -Vector3.up), 1.2f, 1 << LayerMask.NameToLayer("floor")))
        {
            var go = GameObject.CreatePrimitive(UnityEngine.PrimitiveType.Cylinder);
            go.transform.position = center + Vector3.up - normal * wall.width;
            outNormal = -normal;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same as the full overload with ignoreUncutObjects false, so DontCut flags are respected.
    /// </summary>
    public static void CutScene(float height, Flat flat)
    {
        CutScene(height, false, flat);
    }

    /// <summary>
    /// Runs in a fixed order: walls, room caps, merged top plane, doors, windows, other surfaced
    /// objects, roofs, ceilings, then the rebuild of the top plane. The hole CSG has to gather
    /// every door and window hole before that rebuild. A true ignoreUncutObjects makes every
    /// DontCut and DontCutByGroup check pass through.
    /// </summary>
    public static void CutScene(float height, bool ignoreUncutObjects, Flat flat, bool simulate = false)
    {
        ///1. cut 3d object with roof plane
        var roofCSG = CutManager.CutCSG(height);

        var cutedUpWall = new List<GameObject>();
        #region cut Walls
        for (var i = 0; i < flat.currentFloor.walls.Count; i++)
        {
            var wall = flat.currentFloor.walls[i];

            // Unlinkable walls lower than the cut are skipped entirely. They get no patch, and
            // their top plane is not collected.
            if (wall.unlinkable == true && wall.height < height)
                continue;

            // An uncut wall keeps its mesh and gets a patch mesh placed under the cut root
            // instead. Its top plane is not added to the merge.
            if (wall.DontCut && !ignoreUncutObjects)
            {
                var zpGO = CreateWallZaplatki(wall);
                if (zpGO != null)
                    zpGO.PlaceUnderCutRoot();
                continue;
            }

            //Пересекаем 3Д-модели стен плоскостью крыши
            CutGOHierarchy(roofCSG, wall.solidWallPart1);
            CutGOHierarchy(roofCSG, wall.solidWallPart2);
            CutGOHierarchy(roofCSG, wall.solidWallPartS);
            CutGOHierarchy(roofCSG, wall.solidWallPartE);
            // Only the common part is null-checked here; CutGOHierarchy returns null for the other
            // parts when they are null.
            if (wall.solidWallCommonPart != null)
                CutGOHierarchy(roofCSG, wall.solidWallCommonPart);

            // Top planes are not cut here. They are collected, merged and flattened below.
            if (wall.upWallPlane != null)
                cutedUpWall.Add(wall.upWallPlane);
        }
        #endregion

        #region cut rooms
        // A room's cap joins the merge when at least one of its walls is cuttable. A room whose
        // walls are all DontCut (without the ignore flag) keeps its cap out.
        for (int i = 0; i < flat.currentFloor.rooms.Count; i++)
        {
            if (flat.currentFloor.rooms[i].roomCap != null)
            {
                bool have = false;
                for (int j = 0; j < flat.currentFloor.rooms[i].walls.Count; j++)
                {
                    if (!flat.currentFloor.rooms[i].walls[j].DontCut || ignoreUncutObjects)
                    {
                        have = true;
                        break;
                    }
                }
                if (have)
                    cutedUpWall.Add(flat.currentFloor.rooms[i].roomCap);
            }
        }
        #endregion

        OLDE.CSG wallHoleCsg = null;
        #region cut upWalls
        var upWallGo = UFWallsSolid.CombineMeshesFromListS("UpWallsPlane", cutedUpWall);
        if (upWallGo != null)
        {
            MaterialBrokerStatic.SetSharedMaterialContainer(upWallGo.GetComponent<Renderer>(), MaterialsManager.matUpWalls);
            flat.currentFloor.Place3DObjectUnderThis(upWallGo, false);
            upWallGo.layer = LayerMask.NameToLayer("floor");

            // Mesh.vertices returns a copy, so the clamped array must be assigned back. Each
            // vertex is clamped in world space and converted back to local space, which still
            // holds after Place3DObjectUnderThis moves the object. For example, a vertex at
            // height+0.3 drops to height, and lower vertices are unchanged.
            var upWallMesh = upWallGo.GetComponent<MeshFilter>().sharedMesh;
            var verticies = upWallMesh.vertices;
            var newVerticies = new Vector3[upWallMesh.vertexCount];
            for (int i = 0; i < verticies.Length; i++)
            {
                var worldPos = upWallGo.transform.TransformPoint(verticies[i]);
                if (worldPos.y > height)
                {
                    worldPos.y = height;
                }
                newVerticies[i] = upWallGo.transform.InverseTransformPoint(worldPos);
            }
            upWallMesh.vertices = newVerticies;
            upWallMesh.RecalculateNormals();
            upWallMesh.RecalculateBounds();
            // The CSG is taken after flattening, and the merged object is hidden. Its geometry is
            // replaced from this CSG at the end, once all holes have been subtracted.
            wallHoleCsg = upWallGo.GO2CSG();
            upWallGo.SetActive(false);
        }
        #endregion
        #region cut Doors
        // A door without CSGHole is logged and skipped. Otherwise its CSGRealHole is subtracted
        // from the top plane even when its wall is DontCut, so holes show regardless of that flag.
        foreach (var door in flat.currentFloor.root2DObject.GetComponentsInChildren<UFDoor>())
        {
            if (door.CSGHole == null)
            {
                Debug.LogError(door.lot.id + " hasn't CSGHole!");
                continue;
            }

            if (wallHoleCsg != null)
                wallHoleCsg = wallHoleCsg.Subtract(door.CSGRealHole);

            if (door.myWall.DontCut && !ignoreUncutObjects)
                continue;

            var doorGO = door.instanceGO;
            if (doorGO == null)
                continue;
            GUtilities.DropMultimaterials(doorGO);

            var rlist = new List<MeshRenderer>();
            rlist.AddRange(doorGO.GetComponentsInChildren<MeshRenderer>());

            // Meshes under an optional DoorRootChanger root are cut together with the door
            // instance.
            var doorRootChanger = doorGO.GetComponent<DoorRootChanger>();
            if (doorRootChanger != null && doorRootChanger.root != null)
            {
                GUtilities.DropMultimaterials(doorRootChanger.root);
                rlist.AddRange(doorRootChanger.root.GetComponentsInChildren<MeshRenderer>());
            }

            for (int n = 0; n < rlist.Count; n++)
            {
                var rendDoor = rlist[n];
                if (rendDoor == null)
                    continue;

                // A negative x scale is made positive and the mirroring is handed to MirrorByX, so
                // CutGO receives a positive scale. The parent is saved and reassigned around
                // MirrorByX so the renderer stays in its hierarchy.
                if (Mathf.Sign(rendDoor.transform.localScale.x) < 0)
                {
                    rendDoor.transform.localScale = new Vector3(Mathf.Abs(rendDoor.transform.localScale.x), rendDoor.transform.localScale.y, rendDoor.transform.localScale.z);
                    var parent = rendDoor.transform.parent;
                    rendDoor.gameObject.MirrorByX();
                    rendDoor.transform.parent = parent;
                }

                // The returned pieces are not kept here; CutGO still deactivates the original
                // renderer object.
                CutGO(roofCSG, rendDoor.gameObject, true);
            }

            // holeBorder is used without a null check; every enabled mesh under it is cut like the
            // door itself.
            CutHoleborder(door.holeBorder, roofCSG);

        }
        #endregion
        #region cut Windows
        // Unlike doors, a window without CSGHole is skipped silently, and there is no
        // DoorRootChanger handling.
        foreach (var window in flat.currentFloor.root2DObject.GetComponentsInChildren<UFWindow>())
        {
            if (window.CSGHole == null)
                continue;

            if (wallHoleCsg != null)
                wallHoleCsg = wallHoleCsg.Subtract(window.CSGRealHole);

            if (window.myWall.DontCut && !ignoreUncutObjects)
                continue;

            var windowGO = window.instanceGO;
            if (windowGO == null)
                continue;

            GUtilities.DropMultimaterials(windowGO);
            var rlist = windowGO.GetComponentsInChildren<MeshRenderer>();
            for (int n = 0; n < rlist.Length; n++)
            {
                var rendDoor = rlist[n];
                if (rendDoor == null)
                    continue;

                if (Mathf.Sign(rendDoor.transform.localScale.x) < 0)
                {
                    rendDoor.transform.localScale = new Vector3(Mathf.Abs(rendDoor.transform.localScale.x), rendDoor.transform.localScale.y, rendDoor.transform.localScale.z);
                    var parent = rendDoor.transform.parent;
                    rendDoor.gameObject.MirrorByX();
                    rendDoor.transform.parent = parent;
                }

                CutGO(roofCSG, rendDoor.gameObject, true);
            }

            CutHoleborder(window.holeBorder, roofCSG);
        }
        #endregion

        // Furniture, advanced contours and light sources share the SurfacedObject base, so one
        // loop handles them all.
        var list = new List<SurfacedObject>();
        #region cut Furniture
        var furnitures = flat.currentFloor.root2DObject.GetComponentsInChildren<FurnitureControl>();
        list.AddRange(furnitures);
        #endregion
        #region cut Contours
        var adContours = flat.currentFloor.root2DObject.GetComponentsInChildren<AdvContour>();
        list.AddRange(adContours);
        #endregion
        #region cut LightSources
        var lightSources = flat.currentFloor.root2DObject.GetComponentsInChildren<LightSourceControl>();
        list.AddRange(lightSources);
        #endregion
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].id == 1236457)
                UnityEngine.Debug.Log("!!");
            // The instance is destroyed only when CutPreparer.CutThisObject returns true for this
            // height. The group DontCut flag and a task-action check can exempt an object first.
            if (list[i].instanceGO == null) continue;
            if (list[i].DontCutByGroup && !ignoreUncutObjects) continue;

            if (CutPreparer.DontCutThisObjectByTaskAction(list[i], POPObject.TaskActionPrefix))
                continue;

            if (CutPreparer.CutThisObject(list[i], height, ignoreUncutObjects))
                UnityEngine.Object.Destroy(list[i].instanceGO);
        }

        #region cut roofs
        // Roof instances positioned at or above the height are destroyed. For example, with a
        // height of 2.5, a roof at y=2.7 goes and one at y=2.4 stays.
        if (flat.currentFloor.roofs != null)
            for (int i = 0; i < flat.currentFloor.roofs.Count; i++)
            {
                if (flat.currentFloor.roofs[i].instanceGO == null) continue;
                if (flat.currentFloor.roofs[i].instanceGO.transform.position.y < height) continue;
                if (flat.currentFloor.roofs[i].DontCut && !ignoreUncutObjects) continue;
                GameObject.Destroy(flat.currentFloor.roofs[i].instanceGO);
            }
        #endregion

        #region cut Ceilings
        // Ceiling contours strictly above the height are destroyed; one exactly at the height
        // stays.
        var ufContours = flat.currentFloor.root2DObject.GetComponentsInChildren<ContourControl>();
        for (int i = 0; i < ufContours.Length; i++)
        {
            if (ufContours[i].instanceGO == null) continue;
            if (ufContours[i].instanceGO.transform.position.y <= height) continue;

            UnityEngine.Object.Destroy(ufContours[i].instanceGO);
        }

        // Remaining cuttable roofs have each mesh renderer run through CutGO with the same plane.
        if (flat.currentFloor.roofs != null)
            for (int i = 0; i < flat.currentFloor.roofs.Count; i++)
            {
                RoofObject ro = flat.currentFloor.roofs[i];
                if (ro == null || ro.instanceGO == null) continue;
                if (ro.DontCut && !ignoreUncutObjects) continue;

                var rlist2 = ro.instanceGO.GetComponentsInChildren<MeshRenderer>();
                for (int j = 0; j < rlist2.Length; j++)
                {
                    var rend = rlist2[j];
                    if (rend == null) continue;
                    CutGO(roofCSG, rend.gameObject, true);
                }
            }

        //Destroy ceilings
        foreach (var go in GameObject.FindGameObjectsWithTag("UFCeiling"))
            UnityEngine.Object.DestroyObject(go);

        // Every room's combined ceiling plinth object is destroyed, whatever the height.
        var rms = flat.currentFloor.root2DObject.GetComponentsInChildren<Room>();
        for (int i = 0; i < rms.Length; i++)
        {
            if (rms[i].plinthsCeilCombine != null)
                UnityEngine.Object.Destroy(rms[i].plinthsCeilCombine);
        }

        // Writes the holed CSG back into the merged object. The name comes from the GO of the
        // first polygon's CSGAddData, which must not be null.
        if (upWallGo != null && wallHoleCsg != null)
            OLDE.Extensions.CSG2GO(wallHoleCsg, upWallGo, string.Format("{0}_{1}", (wallHoleCsg.Polygons[0].Shared as OLDE.CSGAddData).GO.name, upWallGo.name));
        #endregion
    }

    /// <summary>
    /// Builds a patch mesh for a wall left uncut. Returns null for walls built to the roof or not
    /// of WALL type. A square is added only at an end whose point joins more than one wall, and
    /// only on sides whose b1..b4 flag is false.
    /// </summary>
    public static GameObject CreateWallZaplatki(UFWallsPlan currWall)
    {
        if (currWall.buildtoroof)
            return null;

        var normal = currWall.GetNormal(0.5f);
        // startup and endup are the same vector. The end squares use Cross(normal, up) where the
        // start squares use Cross(normal, -up), so their directions are opposite.
        var startup = currWall.height * Vector3.up;
        var endup = currWall.height * Vector3.up;

        if (currWall.type != WallMeshBuilder.USE_TYPE.WALL)
            return null;

        var mc = new MeshCreator();

        mc.StartNew();
        if (currWall.pointStart.walls.Count > 1)
        {
            if (!currWall.b2)
                mc.AddSquare(currWall.p2 + startup, currWall.pointStart.MeanPositionWithShift + startup, currWall.pointStart.MeanPositionWithShift, currWall.p2,
                    currWall.startMeanPointToRoof.y - currWall.thisTransform.localPosition.y, currWall.width, Vector3.Cross(normal, -startup).normalized);

            if (!currWall.b1)
                mc.AddSquare(currWall.pointStart.MeanPositionWithShift + startup, currWall.p1 + startup, currWall.p1, currWall.pointStart.MeanPositionWithShift,
                    currWall.startMeanPointToRoof.y - currWall.thisTransform.localPosition.y, currWall.width, Vector3.Cross(normal, -startup).normalized);
        }
        if (currWall.pointEnd.walls.Count > 1)
        {
            if (!currWall.b4)
                mc.AddSquare(currWall.p4 + endup, currWall.pointEnd.MeanPositionWithShift + endup, currWall.pointEnd.MeanPositionWithShift, currWall.p4,
                    currWall.endMeanPointToRoof.y - currWall.thisTransform.localPosition.y, currWall.width, Vector3.Cross(normal, endup).normalized);

            if (!currWall.b3)
                mc.AddSquare(currWall.pointEnd.MeanPositionWithShift + endup, currWall.p3 + endup, currWall.p3, currWall.pointEnd.MeanPositionWithShift,
                    currWall.endMeanPointToRoof.y - currWall.thisTransform.localPosition.y, currWall.width, Vector3.Cross(normal, endup).normalized);
        }

        var zaplatkaGo = new GameObject("zaplatka_" + currWall.name);
        zaplatkaGo.AddComponent<MeshFilter>().sharedMesh = mc.Export(false);
        MaterialBrokerStatic.SetSharedMaterialContainer(zaplatkaGo.AddComponent<MeshRenderer>(), MaterialsManager.matUpWalls);
        // The mesh is built in floor-local heights; lifting it by the floor's TotalYPosition moves
        // it to that floor's level.
        zaplatkaGo.transform.Translate(Vector3.up * currWall.myFloor.TotalYPosition, Space.Self);
        return zaplatkaGo;
    }

    /// <summary>
    /// Cuts every MeshFilter object under hb that also has an enabled MeshRenderer, passing onlyGo
    /// as true.
    /// </summary>
    private static void CutHoleborder(GameObject hb, OLDE.CSG cutCSG)
    {
        foreach (var mf in hb.GetComponentsInChildren<MeshFilter>())
        {
            if (mf == null)
                continue;

            var r = mf.GetComponent<MeshRenderer>();
            if (r == null || !r.enabled)
                continue;

            CutGO(cutCSG, mf.gameObject, true);
        }
    }

    /// <summary>
    /// Prefixes "vraysliced" onto every MeshFilter object under go without checking for an existing
    /// prefix. The root gets the prefix only if its name still lacks it. So a root "Lamp" with a
    /// MeshFilter ends up as "vrayslicedLamp", not doubled.
    /// </summary>
    private static void RenameSliced(GameObject go)
    {
        if (go == null)
            return;

        var meshFilters = go.GetComponentsInChildren<MeshFilter>();
        for (int i = 0; i < meshFilters.Length; i++)
        {
            meshFilters[i].gameObject.name = "vraysliced" + meshFilters[i].gameObject.name;
        }

        if (!go.name.Contains("vraysliced"))
            go.name = "vraysliced" + go.name;
    }

    /// <summary>
    /// Light meshes keep their components and get the prefix once. All other MeshFilters, and their
    /// MeshRenderers, are destroyed at the end of the frame.
    /// </summary>
    private static void DestroyNotLightMeshes(GameObject go)
    {
        if (go == null)
            return;

        var meshFilters = go.GetComponentsInChildren<MeshFilter>();
        for (int i = 0; i < meshFilters.Length; i++)
        {
            if (MaterialsManager.IsMeshLight(meshFilters[i].gameObject))
            {
                if (!meshFilters[i].gameObject.name.Contains("vraysliced"))
                    meshFilters[i].gameObject.name = "vraysliced" + meshFilters[i].gameObject.name;
            }
            else
            {
                if (meshFilters[i].GetComponent<MeshRenderer>() != null)
                    UnityEngine.Object.Destroy(meshFilters[i].GetComponent<MeshRenderer>());
                UnityEngine.Object.Destroy(meshFilters[i]);
            }
        }
    }

    /// <summary>
    /// Subtracts each CSG in list order, then replaces the shared mesh. An empty list just rebuilds
    /// the mesh from the unchanged CSG.
    /// </summary>
    public static void CutFromGameObject(GameObject go, List<OLDE.CSG> cutCSG)
    {
        OLDE.CSG b1CSG = OLDE.Extensions.GO2CSG(go);
        for (var i = 0; i < cutCSG.Count; i++)
        {
            b1CSG = b1CSG.Subtract(cutCSG[i]);
        }

        go.GetComponent<MeshFilter>().sharedMesh = OLDE.Extensions.CSG2Mesh(b1CSG, go);
    }

    /// <summary>
    /// Uses SubtractMySelfOnly and assigns through mf.mesh, which gives the object its own mesh
    /// instance. The old shared mesh is passed to CSG2Mesh.
    /// </summary>
    public static void CutFromGameObject(GameObject go, OLDE.CSG cutCSG)
    {
        var mf = go.GetComponent<MeshFilter>();

        OLDE.CSG b1CSG = OLDE.Extensions.GO2CSG(go);
        b1CSG = b1CSG.SubtractMySelfOnly(cutCSG);
        mf.mesh = OLDE.Extensions.CSG2Mesh(b1CSG, go, mf.sharedMesh);
    }

    /// <summary>
    /// Maps each 2D point (x, y) to (x, 0, y) and measures the turns about Vector3.up.
    /// </summary>
    public static float CheckDirection(List<Vector2> pts)
    {
        List<Vector3> pts2 = new List<Vector3>();
        for (var i = 0; i < pts.Count; i++)
        {
            pts2.Add(new Vector3(pts[i].x, 0, pts[i].y));
        }

        return CheckDirection(pts2, Vector3.up);
    }

    /// <summary>
    /// Adds the sign of each vertex's turn about normal. Unity's Mathf.Sign returns 1 for zero, so
    /// collinear points count as +1. The square (0,0,0),(1,0,0),(1,0,1),(0,0,1) with normal up
    /// gives -1 at every vertex, for a sum of -4. A convex loop gives ±Count.
    /// </summary>
    public static float CheckDirection(List<Vector3> pts, Vector3 normal)
    {
        var sum = 0f;
        for (int i = 0; i < pts.Count; i++)
        {
            var v0 = pts[TriangulatorD.GetCircleIndex(i - 1, pts.Count)];
            var v1 = pts[i];
            var v2 = pts[TriangulatorD.GetCircleIndex(i + 1, pts.Count)];
            var vecL = v1 - v0;
            var vecR = v2 - v1;
            var dp = Vector3.Dot(Vector3.Cross(vecL, vecR), normal);
            sum += Mathf.Sign(dp);
        }

        return sum;
    }

    /// <summary>
    /// Takes the text after the last '_' in the part's name, or "c" when there is none. "Wall_12_a"
    /// with shapeId 3 gives "part_3_a", and "Wall" gives "part_3_c".
    /// </summary>
    public static string GetSlicedPartMatId(GameObject part, int shapeId)
    {
        var part_idArr = part.name.Split('_');
        var part_id = part_idArr.Length > 1 ? part_idArr[part_idArr.Length - 1] : "c";
        return string.Format("part_{0}_{1}", shapeId, part_id);
    }

    public static List<GameObject> SliceWall(GameObject go, Vector3 normal, List<CutLine> lines)
    {
        if (go == null || lines == null || lines.Count <= 0)
            return null;

        var result = new List<GameObject>();

        go.TryEnableCollider<MeshCollider>(false);
        go.TryEnableRenderer<MeshRenderer>(false);

        var input = go.GO2CSG();
        if (input == null)
            return null;

        var msetter = go.GetComponent<MaterialSetter>();
        List<GameObject> gos;
        for (int i = lines.Count - 1; i >= 0; i--)
        {
            // Lines with fewer than three points are ignored.
            if (lines[i] == null || lines[i].points == null || lines[i].points.Count < 3)
                continue;

            var cPts = lines[i].points;
            for (int k = 0; k < cPts.Count; k++)
            {
                // The caller's point lists are rewritten in place to world space. Passing the same
                // CutLine again would transform it twice.
                cPts[k] = go.transform.TransformPoint(cPts[k]);
            }

            // Points are reversed whenever the turn sum is positive, so every strip gets the same
            // orientation about normal.
            if (CutManager.CheckDirection(cPts, normal) > 0)
                cPts.Reverse();

            var cutGo = BuildCutPolyLine(cPts, normal, 0.1f, lines[i].closed);
            cutGo.hideFlags = HideFlags.HideAndDontSave;
            var cutCSG = cutGo.GO2CSG();
            // Slice replaces input with the remainder, so the next line cuts only what is left.
            input.Slice(cutCSG, out input, out cutCSG);
            UnityEngine.Object.Destroy(cutGo);

            var sliceChilds = OLDE.Extensions.CSG2GO(cutCSG, null, "shape", go.transform);
            if (sliceChilds != null && sliceChilds.Count > 0)
            {
                var slicePart = sliceChilds[0];
                slicePart.AddComponent<MeshCollider>();
                // The name doubles as the MaterialSetter config key, so a piece picks up a saved
                // material for its shape id.
                slicePart.name = GetSlicedPartMatId(go, lines[i].id);
                var mr = slicePart.GetComponent<MeshRenderer>();
                if (msetter != null && mr != null)
                {
                    var config = msetter.GetConfigById(slicePart.name);
                    if (config != null && config.mr != null && config.mr != null)
                    {
                        MaterialBrokerStatic.SetSharedMaterialContainer(mr, new MaterialContainer(MaterialBrokerStatic.SharedMaterialContainer(config.mr)));
                    }
                }

                slicePart.transform.parent = go.transform;
                slicePart.layer = go.layer;
                result.Insert(0, slicePart);
            }
        }

        // The remainder takes go's own name, so its material config is looked up under that name.
        gos = OLDE.Extensions.CSG2GO(input, null, "part", go.transform);
        if (gos != null && gos.Count > 0 && gos[0] != null)
        {
            var inputPart = gos[0];
            inputPart.name = go.name;
            inputPart.AddComponent<MeshCollider>();
            var mr = inputPart.GetComponent<MeshRenderer>();
            if (msetter != null && mr != null)
            {
                var config = msetter.GetConfigById(inputPart.name);
                if (config != null && config.mr != null)
                {
                    MaterialBrokerStatic.SetSharedMaterialContainer(mr, new MaterialContainer(MaterialBrokerStatic.SharedMaterialContainer(config.mr)));
                }
            }
            inputPart.transform.parent = go.transform;
            inputPart.layer = go.layer;

            if (result.Count > 0)
                result.Insert(0, inputPart);
            else
                result.Add(inputPart);
        }
        return result;
    }

    public static List<GameObject> SliceGO(GameObject go, List<Vector3> points, Vector3 nor, bool closed)
    {
        // The temporary strip is hidden from the hierarchy and destroyed by the overload after
        // slicing.
        var cutGo = BuildCutPolyLine(points, nor, 0.1f, closed);
        cutGo.hideFlags = HideFlags.HideAndDontSave;
        return SliceGO(go, cutGo);
    }

    public static List<GameObject> SliceGO(GameObject go, GameObject cutGo, bool destroySliceGoAfter = true)
    {
        var input = go.GO2CSG();
        var sliceCSG = cutGo.GO2CSG();
        // Returns null when either mesh converts to an empty polygon set.
        if (input.Polygons.Length == 0 || sliceCSG.Polygons.Length == 0)
            return null;

        var slices = input.Slice(sliceCSG);
        if (destroySliceGoAfter)
            UnityEngine.Object.Destroy(cutGo);

        return slices.CSG2GOs();
    }

    /// <summary>
    /// Builds one quad per segment, offset ±w/2 along normal. An open line gets Count-1 quads; a
    /// closed line gets Count, the last joining back to the first. With w=0.1 and normal up,
    /// segment (0,0,0)-(1,0,0) gives corners at y=±0.05 and face normal Cross((1,0,0),(0,0.1,0))
    /// normalised to (0,0,1).
    /// </summary>
    private static GameObject BuildCutPolyLine(List<Vector3> pts, Vector3 normal, float w, bool closed)
    {
        var meshCreator = new MeshCreator();
        meshCreator.StartNew();

        int ptId2 = 0;
        while (ptId2 < (closed ? pts.Count : pts.Count - 1))
        {
            var ptId1 = pts[ptId2];
            var ptNext = pts[TriangulatorD.GetCircleIndex(ptId2 + 1, pts.Count)];
            Vector3 bl = ptId1 - normal * w * 0.5f;
            Vector3 br = ptNext - normal * w * 0.5f;
            Vector3 tr = ptNext + normal * w * 0.5f;
            Vector3 tl = ptId1 + normal * w * 0.5f;
            Vector3 n = Vector3.Cross(br - bl, tr - br).normalized;
            meshCreator.AddSquare(bl, br, tr, tl, n);

            ptId2++;
        }

        if (closed)
            meshCreator.Weld(30f, 0.001f);

        var cutPlane = new GameObject("Cut poly line");
        cutPlane.AddComponent<MeshFilter>().sharedMesh = meshCreator.Export(false);
        cutPlane.AddComponent<MeshRenderer>().material = MaterialsManager.GenerateMaterialFromProps();
        return cutPlane;
    }

    /// <summary>
    /// One slicing polyline. The id goes into the slice's material id, and closed decides whether
    /// the strip wraps back to the first point.
    /// </summary>
    public class CutLine
    {
        public List<Vector3> points;
        public bool closed;
        public int id;

        /// <summary>
        /// "closed" and "id" are always written. "points" is added only when the list is non-null
        /// and non-empty, so readers must allow for it to be absent.
        /// </summary>
        public Hashtable ToHashtable()
        {
            var event_ht = new Hashtable();

            event_ht.Add("closed", closed);
            event_ht.Add("id", id);
            if (points != null && points.Count > 0)
            {
                var varArray = new ArrayList();
                for (int i = 0; i < points.Count; ++i)
                {
                    varArray.Add(points[i].ToHashtable());
                }
                event_ht.Add("points", varArray);
            }

            return event_ht;
        }
    }
}
