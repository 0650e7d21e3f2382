/*
 * Puts the current floor into a plan-cut state and reverts it. Prepare stores the floor and an
 * absolute cut height, then Do walks the floor's objects, walls and rooms. Applying hides objects
 * chosen by CutThisObject or by render flags, and hides wall renderers above the plane while
 * recording them in inactiveParts. It also builds cut wall pieces plus a flat cap mesh under one
 * indicator object. Reverting shows objects and recorded parts again, destroys the cut pieces and
 * the indicator, and returns room caps to floor height. All state is static and tied to one floor,
 * so a floor change drops the old floor first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements cutting plan procedures and auxiliary functions
/// </summary>
public static class CutPreparer
{
    #region Internal data

    /// <summary>
    /// Root object created by an apply pass: it carries the cap mesh and parents the cut wall
    /// pieces; a revert destroys it and sets it back to null.
    /// </summary>
    private static UnityEngine.GameObject cutWallsIndicator = null;

    /// <summary>
    /// Floor the last Prepare worked on; Do acts only on this floor and does nothing while it is
    /// null.
    /// </summary>
    private static Floor floor = null;

    /// <summary>
    /// Absolute plane height, already offset by the floor's TotalYPosition in Prepare; the initial
    /// value is replaced before Do ever reads it.
    /// </summary>
    private static float cutHeight = 1.4f;
    private static bool ignoreDontCuted = false;
    private static bool cutScene = false;

    /// <summary>
    /// Wall renderer objects hidden by the last pass; the next Do call sets their state before
    /// starting a new list.
    /// </summary>
    private static List<GameObject> inactiveParts = null;
    /// <summary>
    /// Objects created by the last pass (cut pieces and wall patches); the next Do call destroys
    /// all of them.
    /// </summary>
    private static List<GameObject> cutParts = null;

    /// <summary>
    /// Collects the wall-top polygons for the cap mesh during one apply pass.
    /// </summary>
    private static MeshCreator msCutWalls = null;

    #endregion

    public static GameObject RootCutedObject
    {
        get { return cutWallsIndicator; }
    }

    public static bool SceneCuted
    {
        get { return cutScene; }
    }

    /// <summary>
    /// Perform cutter, create and configure scene object configuration
    /// </summary>
    /// <param name="_cutHeight">Relative cutting plane height at current floor for cut scene</param>
    /// <param name="_cutScene">if false, cutter settings will be removed</param>
    /// <param name="_ignoreDontCuted">Ignore the DontCut flag on objects</param>
    public static void Prepare(float _cutHeight, bool _cutScene, bool _ignoreDontCuted = false)
    {
        // Dropping first reverts the old floor's objects; without it they would stay hidden, since
        // Do only touches the stored floor.
        if (floor != null && floor.id != ProjectsManager.CurrentFlat.currentFloor.id)
            Drop();//drop cutplane settings if we change floor

        floor = ProjectsManager.CurrentFlat.currentFloor;
        // Converts the relative height into a world height: 1.4 on a floor whose TotalYPosition is
        // 3.0 gives 4.4.
        cutHeight = _cutHeight + floor.TotalYPosition;
        cutScene = _cutScene;
        ignoreDontCuted = _ignoreDontCuted;

        Do(false);
    }

    /// <summary>
    /// Revert all cutplane scene configuration
    /// </summary>
    public static void Drop()
    {
        Do(true);
    }

    /// <summary>
    /// Do cutter settings
    /// </summary>
    /// <param name="en">true to revert settings, false to apply them</param>
    private static void Do(bool en)
    {
        if (floor == null)
            return;

        // Walls and rooms are handled further down; these four collections share the show/hide
        // rule below.
        List<SurfacedObject> objs = new List<SurfacedObject>();
        if (floor.furnitures != null)
            objs.AddRange(floor.furnitures);
        if (floor.advcontours != null)
            objs.AddRange(floor.advcontours);
        if (floor.lightSources != null)
            objs.AddRange(floor.lightSources);
        if (floor.polyLines != null)
            objs.AddRange(floor.polyLines);
        for (int i = 0; i < objs.Count; i++)
        {
            // Objects hidden by their group or without an instance are left as they are, both when
            // applying and when reverting.
            if (objs[i] == null || objs[i].HiddenByGroup ||
                objs[i].instanceGO == null)
                continue;
            if (en == false)
            {
                bool found = false;
                if (!found && cutScene)
                {
                    if (!objs[i].DontCutByGroup ||
                        ignoreDontCuted)
                    {
                        // A cut result of true hides the object; the checks below can only add
                        // reasons to hide it, never undo a cut.
                        found = CutThisObject(objs[i], cutHeight, ignoreDontCuted);
                    }
                }//cut by cutplane

                if (objs[i].DontShowOnReder)
                {
                    found = true;
                }
                else if (!objs[i].CameraVisibility)
                {
                    found = true;
                }
                else if (objs[i].lot != null && 
                         objs[i].lot.groupType == CatalogType.Light &&
                         objs[i].LocalPosition.y >= floor.Height &&
                         CCamera.current.transform.position.y > floor.TotalHeight && 
                         !objs[i].DontCutByGroup)
                {
                    // Lights placed at or above the floor's height are hidden when the camera is
                    // above the floor top and the group allows cutting.
                    found = true;
                }//hide on render
                // Poly lines are always hidden while cut settings are applied.
                if (objs[i] is PolyLineControl)
                {
                    found = true;
                }
                objs[i].instanceGO.SetActive(!found);
            }
            else
            {
                // Reverting shows every object again, including ones hidden by render flags.
                objs[i].instanceGO.SetActive(en);
            }
        }

        // Parts recorded by the previous pass are shown on revert; on apply they are hidden when
        // this pass cuts and shown otherwise, and CutWall later shows parts of walls that end
        // below the plane.
        if (inactiveParts != null)
        for (int i = 0; i < inactiveParts.Count; i++)
        {
            if (inactiveParts[i] == null)
                continue;

            if (en)
                inactiveParts[i].SetActive(true);
            else
                inactiveParts[i].SetActive(!cutScene);
        }//restore states of inactive parts
        // The list is restarted so that CutWall records only what this pass hides.
        inactiveParts = new List<GameObject>();

        if (cutParts != null)
        for (int i = 0; i < cutParts.Count; i++)
        {
            // Pieces from the previous pass are destroyed on revert as well, so cut geometry never
            // outlives its pass.
            UnityEngine.Object.Destroy(cutParts[i]);
        }//destroy previous cut parts
        cutParts = new List<GameObject>();

        if (en)
        {
            if (cutWallsIndicator != null)
            {
                UnityEngine.Object.Destroy(cutWallsIndicator);

                cutWallsIndicator = null;
            }
        }
        else
        {
            //prepare cut walls if not exist
            if (cutWallsIndicator == null)
            {
                cutWallsIndicator = new GameObject("CutWallsIndicator");
            }
            else
            {
                // The existing indicator is reused; its old renderer and filter are taken off so
                // fresh ones can be added below.
                cutWallsIndicator.DestroyComponent<MeshRenderer>();
                cutWallsIndicator.DestroyComponent<MeshFilter>();
            }

            if (cutScene)
            {
                cutWallsIndicator.transform.position = Vector3.up * cutHeight;

                msCutWalls = new MeshCreator();
                msCutWalls.StartNew();

                if (floor.walls != null)
                {
                    // One cutter built for the plane height is shared by every wall of the floor.
                    OLDE.CSG cutter = CutManager.CutCSG(cutHeight);
                    for (int i = 0; i < floor.walls.Count; ++i)
                    {
                        CutWall(floor.walls[i], cutHeight, cutter, ignoreDontCuted);
                        // Walls that keep DontCut get patch surfaces; each patch goes into
                        // cutParts so the next pass destroys it.
                        if (floor.walls[i].DontCut == true &&
                            ignoreDontCuted == false)
                        {
                            //create surfaces of wall zaplatki
                            GameObject zgo = CutManager.CreateWallZaplatki(floor.walls[i]);                            
                            if (zgo != null)
                            {
                                cutParts.Add(zgo);
                            }
                        }
                    }

                    if (cutter.Polygons != null &&
                        cutter.Polygons.Length > 0)
                    {
                        //destroy cut polygon shared data
                        OLDE.CSGAddData addData = cutter.Polygons[0].Shared as OLDE.CSGAddData;
                        if (addData != null)
                            GameObject.Destroy(addData.GO);
                    }
                }

                // The cap mesh is attached even when the floor has no walls; in that case no
                // polygons were added to it.
                MaterialBrokerStatic.SetSharedMaterialContainer(cutWallsIndicator.AddComponent<MeshRenderer>(), MaterialsManager.matUpWalls);
                cutWallsIndicator.AddComponent<MeshFilter>().sharedMesh = msCutWalls.Export();
            }
        }

        if (floor.rooms != null && floor.rooms.Count > 0)
        {
            for (int i = 0; i < floor.rooms.Count; i++)
            {
                Room room = floor.rooms[i];
                if (en == true)
                {
                    if (room.plinthsCeilCombine != null) room.plinthsCeilCombine.SetActive(true);
                    if (room.roomCap != null)
                    {
                        room.roomCap.transform.localPosition = new Vector3(room.roomCap.transform.localPosition.x,
                                                                             floor.Height,
                                                                             room.roomCap.transform.localPosition.z);
                    }
                }
                else
                {
                    // Combined plinth and ceiling pieces are hidden only while cutting.
                    if (room.plinthsCeilCombine != null) room.plinthsCeilCombine.SetActive(!cutScene);
                    if (room.roomCap != null)
                    {
                        bool anyCuted = false;
                        // The cap drops to the plane only if at least one of the room's walls can
                        // be cut: one cuttable wall out of four is enough, while a room whose
                        // walls all keep DontCut keeps its cap at floor height.
                        for (int w = 0; w < room.walls.Count; w++)
                        {
                            if (room.walls[w].DontCut == false ||
                                ignoreDontCuted == true)
                            {
                                anyCuted = true;
                                break;
                            }
                        }
                        room.roomCap.transform.localPosition = new Vector3(room.roomCap.transform.localPosition.x,
                                                                             (cutScene == true && anyCuted == true) ? cutHeight : floor.Height,
                                                                             room.roomCap.transform.localPosition.z);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cut wall by cutter
    /// </summary>
    /// <param name="wall">A target wall to cut</param>
    /// <param name="cutHeight">Cutplane height</param>
    /// <param name="cutCSG">Cutplane CSG polygon</param>
    /// <param name="ignoreDontCuted">Ignore the DontCut flag on the walls</param>
    private static void CutWall(UFWallsPlan wall, float cutHeight, OLDE.CSG cutCSG, bool ignoreDontCuted)
    { 
        // Walls that keep DontCut, walls with a lot, and walls missing either main part are left
        // untouched.
        if (wall.DontCut && ignoreDontCuted == false)
            return;
        if (wall.lot != null)
            return;
        if (wall.solidWallPart1 == null ||
            wall.solidWallPart2 == null)
        {
            return;
        }

        // If the wall top is at or under the plane, there is nothing to cut. With the floor at 0,
        // a 2.7 high wall and a 4.4 plane, 2.7 <= 4.4, so its parts are shown whole; with a 1.4
        // plane the wall is cut.
        if (wall.myFloor.TotalYPosition + wall.height <= cutHeight)
        {
            if (wall.upWallPlane != null)
                wall.upWallPlane.SetActive(true);
            if (wall.solidWallPart1 != null)
                ActiveHierarchy(wall.solidWallPart1, true);
            if (wall.solidWallPart2 != null)
                ActiveHierarchy(wall.solidWallPart2, true);
            if (wall.solidWallPartS != null)
                ActiveHierarchy(wall.solidWallPartS, true);
            if (wall.solidWallPartE != null)
                ActiveHierarchy(wall.solidWallPartE, true);
            return;
        }

        if (wall.upWallPlane != null)
        {
            // Recorded before hiding so that the next Do call restores it.
            inactiveParts.Add(wall.upWallPlane);
            wall.upWallPlane.SetActive(false);
        }

        // The wall outline becomes an upward-facing face of the cap mesh.
        List<Vector3> PolyLine = wall.WallLocalContour;
        if (PolyLine != null)
            msCutWalls.AddPoly(PolyLine, Vector3.up);

        // End parts S and E are optional; CutWallPart skips null ones.
        CutWallPart(wall.solidWallPart1, cutCSG);
        CutWallPart(wall.solidWallPart2, cutCSG);
        CutWallPart(wall.solidWallPartS, cutCSG);
        CutWallPart(wall.solidWallPartE, cutCSG);
    }

    private static void CutWallPart(GameObject part, OLDE.CSG cutCSG)
    {
        if (part == null)
            return;

        // Visible originals are recorded first so the next pass can reactivate them.
        AddHierarchyToInactive(part);
        List<GameObject> cutted = CutManager.CutGOHierarchy(cutCSG, part, true);
        if (cutted != null)
        {
            cutParts.AddRange(cutted);
            for (int i = 0; i < cutted.Count; ++i)
            {
                // Pieces are parented under the indicator and take the original's layer, so
                // destroying the indicator removes them too and they draw on the same layer.
                cutted[i].transform.parent = cutWallsIndicator.transform;
                cutted[i].layer = part.layer;
            }
        }
    }

    /// <summary>
    /// Add objects with enabled renderers in hierarchy to inactive parts list
    /// </summary>
    private static void AddHierarchyToInactive(GameObject go)
    {
        // Renderers under inactive children are included, but disabled renderers are skipped.
        MeshRenderer[] rends = go.GetComponentsInChildren<MeshRenderer>(true);
        for (int i = 0; i < rends.Length; ++i)
        {
            if (rends[i].enabled == false)
                continue;
            inactiveParts.Add(rends[i].gameObject);
        }
    }

    private static void ActiveHierarchy(GameObject go, bool state)
    {
        // Uses the same filter as AddHierarchyToInactive, so it acts on exactly the objects that
        // method records.
        MeshRenderer[] rends = go.GetComponentsInChildren<MeshRenderer>(true);
        for (int i = 0; i < rends.Length; ++i)
        {
            if (rends[i].enabled == false)
                continue;
            rends[i].gameObject.SetActive(state);
        }
    }

    /// <summary>
    /// Check if action should dont cut object POP on scene.
    /// </summary>
    /// <param name="fc">Verify object</param>
    /// <param name="taskActionPrefix">Prefix of action</param>
    public static bool DontCutThisObjectByTaskAction(SurfacedObject fc, string taskActionPrefix)
    {
        // Without a task action prefix, no action rule applies.
        if (String.IsNullOrEmpty(taskActionPrefix))
            return false;


        // The lot's DontCutOnAction modifier is matched by substring, so the prefix counts if it
        // appears anywhere in it.
        if (fc.lot != null &&
            fc.lot.Get2DModifierValue("DontCutOnAction", "").Contains(taskActionPrefix))
        {//check if mesh hide
            return true;
        }

        // Per-object option named from the prefix: the prefix "plan" reads "b_dontcut_plan".
        if (fc.GetOption(String.Format(OptionDontcutF, taskActionPrefix), false) == true)//if object config dont use cutplane
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Check if action should cut object POP on scene.
    /// </summary>
    /// <param name="fc">Verify object</param>
    /// <param name="taskActionPrefix">Prefix of action</param>
    public static bool CutThisObjectByTaskAction(SurfacedObject fc, string taskActionPrefix)
    {
        if (!String.IsNullOrEmpty(taskActionPrefix))//if object config selected pop-action
        {
            // A don't-cut rule wins over a cut option set for the same action.
            if (DontCutThisObjectByTaskAction(fc, taskActionPrefix))
            {
                return false;
            }

            if (fc.GetOption(String.Format(OptionCutF, taskActionPrefix), false) == true)//if object cutted
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Try cutting object
    /// </summary>
    /// <param name="fc">Object to check</param>
    /// <param name="_cutHeight">Absolute cutplane height</param>
    /// <param name="_ignoreDontCuted">Ignore the DontCut flag of snapped walls</param>
    /// <returns>true if cuted</returns>
    public static bool CutThisObject(SurfacedObject fc, float _cutHeight, bool _ignoreDontCuted = false)
    {
        bool result = false;

        // Order of precedence: action cut, then action don't-cut, then the render flag, then
        // geometry.
        if (CutThisObjectByTaskAction(fc, POPObject.TaskActionPrefix))
        {
            return true;
        }

        if (DontCutThisObjectByTaskAction(fc, POPObject.TaskActionPrefix))
        {
            return false;
        }

        if (fc.DontShowOnReder)
        {
            result = true;//if object not visibled on render, cut
        }
        else
        {
            // Bounds span all meshes of the instance.
            Bounds bounds = FUtilities.GetTrullyBoundsOfHierarchy(fc.instanceGO, false, true);//get bounds by all meshes

            // The object is cut when its top passes the plane by more than 0.1: with a 1.4 plane,
            // a shelf from 1.2 to 1.8 is cut.
            if (bounds.max.y > _cutHeight + 0.1f)
            {
                result = true;
            }

            // Anything reaching within 0.001 of the floor base stays whole, overriding the height
            // test: a wardrobe from 0 to 2.2 on a floor at 0 is not cut.
            if (bounds.min.y < fc.myFloor.TotalYPosition + 0.001f)
            {
                result = false;
            }

            // Furniture snapped to a wall that is not cut stays whole unless the flag is ignored.
            if (fc is FurnitureControl &&
                (fc as FurnitureControl).SnappedToUnCutWall &&
                _ignoreDontCuted == false)
            {
                result = false;//if snapped to wall with dont cut option
            }
        }

        return result;
    }

    /// <summary>
    /// Check if object invisible on scene for current POP action,
    /// use in POPStep actions.
    /// </summary>
    /// <param name="fc">Check this object</param>
    /// <returns><c>true</c> if not visisble</returns>
    public static bool InvisibleThisObject(SurfacedObject fc)
    {
        bool result = false;

        // An object is invisible only through the per-action option b_invisible_{prefix}; with no
        // prefix it counts as visible.
        if (!String.IsNullOrEmpty(POPObject.TaskActionPrefix) &&
            fc.GetOption(String.Format(OptionInvisibleF, POPObject.TaskActionPrefix), false) == true)//if object not displayed on scene depending on action
        {
            return true;
        }

        return result;
    }

    #region Constants

    /// <summary>
    /// Option name patterns; {0} takes the task action prefix.
    /// </summary>
    public const string OptionDontcutF = "b_dontcut_{0}";
    public const string OptionCutF = "b_cut_{0}";
    public const string OptionDisableF = "b_dontShowOn_{0}";
    public const string OptionInvisibleF = "b_invisible_{0}";

    #endregion
}
