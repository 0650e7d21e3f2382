using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Text;

/// <summary>
/// All fields are static, so every export shares one set of offsets, counters and temporary
/// objects; two exports running at once would write into each other's index counts.
/// </summary>
public class ObjExporter
{
    /// <summary>
    /// Number of "v", "vn" and "vt" lines already written to the current output; each face index is
    /// the mesh's local index plus one plus the matching offset, so a second mesh's vertex 0 is
    /// written as 5 when the first mesh wrote 4 vertices.
    /// </summary>
    private static int vertexOffset = 0;
    private static int normalOffset = 0;
    private static int uvOffset = 0;
    /// <summary>
    /// Running total of meshes exported, incremented by several entry points and never reset in
    /// this class; some default file names embed it, so those names change from one export to the
    /// next.
    /// </summary>
    public static int exportedObjects = 0;

    /// <summary>
    /// Holds GameObjects built only for exporting (split submeshes, separated or merged meshes);
    /// the method that fills it destroys them with DestroyImmediate and clears the list when it is
    /// done.
    /// </summary>
    private static List<GameObject> tempObjs = new List<GameObject>();

    //------------------------------------------ Export Helper --------------------------------------------

    public static float exportProgress = 0;
    /// <summary>
    /// Name of the mesh now being written by the coroutine exporters; read together with
    /// exportProgress above, which those exporters move from 0 to 1 so a UI can show progress
    /// between frames.
    /// </summary>
    public static string currentObject = "";

    /// <summary>
    /// Builds one OBJ group for a mesh in world space, one "usemtl" block per submesh, and records
    /// each submesh's material in materialList so MaterialsToFile can write it afterwards.
    /// </summary>
    private static string MeshToString(MeshFilter mf, Dictionary<string, ObjMaterial> materialList)
    {
        Mesh m = mf.sharedMesh;
        // Materials are indexed by submesh number below, so the renderer must have at least as
        // many shared materials as the mesh has submeshes.
        Material[] mats = mf.GetComponent<Renderer>().sharedMaterials;

        StringBuilder sb = new StringBuilder();

        // The instance ID is added to the group name so two objects that share a name still get
        // separate groups in the file.
        sb.Append("g ").Append(mf.name + "_" + mf.gameObject.GetInstanceID()).Append("\n");
        foreach (Vector3 lv in m.vertices)
        {
            Vector3 wv = mf.transform.TransformPoint(lv);

            //This is sort of ugly - inverting x-component since we're in
            //left to right handed system
            sb.Append(string.Format("v {0} {1} {2}\n", -wv.x, wv.y, wv.z));
        }
        sb.Append("\n");
        foreach (Vector3 lv in m.normals)
        {
            Vector3 wv = mf.transform.TransformDirection(lv);

            sb.Append(string.Format("vn {0} {1} {2}\n", wv.x, wv.y, wv.z));
        }
        sb.Append("\n");
        foreach (Vector2 v in m.uv)
        {
            sb.Append(string.Format("vt {0} {1}\n", v.x, v.y));
        }
        // Each submesh gets its own usemtl/usemap pair followed by only its own triangles, so
        // faces are sorted by material in the output.
        for (int material = 0; material < m.subMeshCount; material++)
        {
            // A missing material slot drops that submesh's triangles from the file entirely, not
            // just its material line.
            if (mats[material] == null)
                continue;

            sb.Append("\n");
            sb.Append("usemtl ").Append(mats[material].name).Append("\n");
            sb.Append("usemap ").Append(mats[material].name).Append("\n");

            //See if this material is already in the materiallist.
            try
            {
                // A new ObjMaterial is built each time; Dictionary.Add throws ArgumentException
                // for a name already present, and the catch below turns that into "keep the first
                // entry", so materials are merged by name alone.
                ObjMaterial objMaterial = new ObjMaterial();
                objMaterial.name = mats[material].name;

                // Only the texture's name is kept here; MaterialsToFile later treats that name as
                // a path to copy from.
                if (mats[material].HasProperty("_MainTex") && mats[material].mainTexture)
                    objMaterial.textureName = mats[material].mainTexture.name;
                else
                    objMaterial.textureName = null;

                materialList.Add(objMaterial.name, objMaterial);
            }
            catch (System.ArgumentException)
            {
                //Already in the dictionary
            }

            // Negating x mirrors the geometry, so the first two corners of each triangle are
            // written in swapped order to reverse its winding; the same number serves as position,
            // texture and normal index, which relies on the mesh having equal-length vertex,
            // normal and UV arrays. Example with offsets 0 and triangle (0,1,2): the line is "f
            // 2/2/2 1/1/1 3/3/3".
            int[] triangles = m.GetTriangles(material);
            for (int i = 0; i < triangles.Length; i += 3)
            {
                //Because we inserted <vertexOffset> amount of vertices into the StringBuilder, we have to take
                //those into account. (This bit is i.e. if we are on the second mesh in the list or above)
                sb.Append(string.Format("f {1}/{1}/{1} {0}/{0}/{0} {2}/{2}/{2}\n",
                    triangles[i] + 1 + vertexOffset, triangles[i + 1] + 1 + normalOffset, triangles[i + 2] + 1 + uvOffset));
            }
        }

        // Advancing the counters by this mesh's full array lengths lets the next mesh written into
        // the same file continue numbering where this one stopped.
        vertexOffset += m.vertices.Length;
        normalOffset += m.normals.Length;
        uvOffset += m.uv.Length;

        return sb.ToString();
    }

    /// <summary>
    /// Material-free variant: writes one world-space group for the whole mesh, ignoring submeshes
    /// and materials, and advances the shared offsets the same way so several calls can feed one
    /// file.
    /// </summary>
    private static string MeshToString(MeshFilter mf)
    {
        Mesh mesh = mf.sharedMesh;
        StringBuilder sb = new StringBuilder();

        sb.Append("g ").Append(mf.name).Append("\n");

        foreach (Vector3 vertex in mesh.vertices)
        {
            var wv = mf.transform.TransformPoint(vertex);
            sb.Append(string.Format("v {0} {1} {2}\n", -wv.x, wv.y, wv.z));
        }

        sb.Append("\n");

        foreach (Vector3 normal in mesh.normals)
        {
            var wn = mf.transform.TransformDirection(normal);
            sb.Append(string.Format("vn {0} {1} {2}\n", -wn.x, wn.y, wn.z));
        }

        sb.Append("\n");

        foreach (Vector2 uv in mesh.uv)
        {
            var uvn = uv;
            sb.Append(string.Format("vt {0} {1}\n", uvn.x, uvn.y));
        }

        // mesh.triangles returns all submeshes' triangles together, so a multi-material mesh comes
        // out as a single group without usemtl lines.
        int[] triangles = mesh.triangles;

        //Since this is a single object we don't need to buffer texture coords and normals as in
        //(split) mesh export
	
        for (int i = 0; i < triangles.Length; i += 3)
        {
            //Because we inserted <vertexOffset> amount of vertices into the StringBuilder, we have to take
            //those into account. (This bit is i.e. if we are on the second mesh in the list or above)
            sb.Append(string.Format("f {1}/{1}/{1} {0}/{0}/{0} {2}/{2}/{2}\n",
                triangles[i] + 1 + vertexOffset, triangles[i + 1] + 1 + normalOffset, triangles[i + 2] + 1 + uvOffset));
        }

        vertexOffset += mesh.vertices.Length;
        normalOffset += mesh.normals.Length;
        uvOffset += mesh.uv.Length;

        return sb.ToString();
    }

    /// <summary>
    /// Zeroes the index counters; must run before a new file is started, otherwise its face indices
    /// would point past its own vertices.
    /// </summary>
    private static void Clear()
    {
        vertexOffset = 0;
        normalOffset = 0;
        uvOffset = 0;
    }

    /// <summary>
    /// Starts a new OBJ/MTL pair: resets offsets and returns the empty material table that
    /// MeshToString fills and MaterialsToFile reads.
    /// </summary>
    private static Dictionary<string, ObjMaterial> PrepareFileWrite()
    {
        Clear();

        return new Dictionary<string, ObjMaterial>();
    }

    /// <summary>
    /// Makes a name usable as an OBJ group or material identifier: each Cyrillic letter becomes
    /// "_", spaces and the characters ( ) + . , are removed and "-" becomes "_". Example: "Living
    /// room (1)" becomes "Livingroom1".
    /// </summary>
    public static string Rename(string name)
    {
        System.Text.RegularExpressions.Regex RusLetters = new System.Text.RegularExpressions.Regex(@"\p{IsCyrillic}");

        name = RusLetters.Replace(name, "_");
        name = name.Replace(" ", "");

        name = name.Replace('-', '_');
        name = name.Replace("(", "");
        name = name.Replace(")", "");
        name = name.Replace("+", "");
        name = name.Replace(".", "");
        name = name.Replace(",", "");

        return name;
    }
    /// <summary>
    /// Writes one "newmtl" block per collected material with fixed ambient, diffuse and specular
    /// values; the StreamWriter overwrites any existing .mtl of that name.
    /// </summary>
    private static void MaterialsToFile(Dictionary<string, ObjMaterial> materialList, string folder, string filename)
    {
        using (StreamWriter sw = new StreamWriter(folder + "/" + filename + ".mtl"))
        {
            foreach (KeyValuePair<string, ObjMaterial> kvp in materialList)
            {
                sw.Write("\n");
                sw.Write("newmtl {0}\n", kvp.Key);
                sw.Write("Ka  0.6 0.6 0.6\n");
                sw.Write("Kd  0.6 0.6 0.6\n");
                sw.Write("Ks  0.9 0.9 0.9\n");
                sw.Write("d  1.0\n");
                sw.Write("Ns  0.0\n");
                sw.Write("illum 2\n");

                if (kvp.Value.textureName != null)
                {
                    string destinationFile = kvp.Value.textureName;

                    // copy the file into the folder
                    int stripIndex = destinationFile.LastIndexOf('/');
                    // Only the part after the last "/" is kept, so the texture is placed directly
                    // in the output folder and referenced by a relative name; for example
                    // "Textures/wood" becomes "wood".
                    if (stripIndex >= 0)
                    {
                        destinationFile = destinationFile.Substring(stripIndex + 1).Trim();
                    }

                    string relativeFile = destinationFile;

                    destinationFile = folder + "/" + destinationFile;

                    Debug.Log("Copying texture from " + kvp.Value.textureName + " to " + destinationFile);

                    // File.Copy throws when the source does not exist or the destination already
                    // exists; the empty catch ignores that and the map_Kd line below is written
                    // either way.
                    try
                    {
                        //Copy texture to new destination
                        File.Copy(kvp.Value.textureName, destinationFile);
                    }
                    catch
                    {
                    }

                    // The relative name keeps the .mtl valid when the folder is moved, because the
                    // texture sits next to it.
                    sw.Write("map_Kd {0}", relativeFile);
                }

                sw.Write("\n\n\n");
            }
        }
    }

    /// <summary>
    /// Writes one mesh and its own .mtl for the separate-file export; it does not reset offsets
    /// itself, so the caller must zero them after each file.
    /// </summary>
    private static void MeshToFileForPopLite(MeshFilter mf, string folder, string filename, int suf, bool bakeUV)
    {
        var matList = new Dictionary<string, MaterialContainer>();
        using (StreamWriter sw = new StreamWriter(folder + "/" + filename + ".obj"))
        {
            // The mtllib reference has to match the name MaterialsToFilePelverex uses, which is
            // the same filename with ".mtl".
            sw.WriteLine("mtllib {0}.mtl", filename);

            // Passing false and an empty string keeps x mirrored and uses the material's own key
            // as the usemtl name; suf makes that key unique per exported file.
            sw.Write(MeshToStringPelverex(mf, matList, suf, false, string.Empty, bakeUV));
        }

        MaterialsToFilePelverex(matList, folder, filename);
    }

    /// <summary>
    /// Single-mesh file: prepares a fresh material table, writes the mesh, then writes the
    /// materials gathered while writing it.
    /// </summary>
    private static void MeshToFile(MeshFilter mf, string folder, string filename)
    {
        Dictionary<string, ObjMaterial> materialList = PrepareFileWrite();

        using (StreamWriter sw = new StreamWriter(folder + "/" + filename + ".obj"))
        {
            sw.Write("mtllib ./" + filename + ".mtl\n");

            sw.Write(MeshToString(mf, materialList));
        }

        MaterialsToFile(materialList, folder, filename);
    }
    /// <summary>
    /// All given meshes go into one OBJ; the offsets are reset once at the start and then carried
    /// from mesh to mesh, so indices run across the whole file.
    /// </summary>
    private static void MeshesToFile(MeshFilter[] mf, string folder, string filename)
    {
        Dictionary<string, ObjMaterial> materialList = PrepareFileWrite();

        using (StreamWriter sw = new StreamWriter(folder + "/" + filename + ".obj"))
        {
            sw.Write("mtllib ./" + filename + ".mtl\n");

            for (int i = 0; i < mf.Length; i++)
            {
                sw.Write(MeshToString(mf[i], materialList));
            }
        }

        MaterialsToFile(materialList, folder, filename);
    }
    //------------------------------------------------------------------------------------------------------
    //------------------------------------------ Exports -------------------------------------------------
    //-------------------------------------------------------------------------------------------------------

    public static IEnumerator ExportFlatToOBJFormatByGroups(Flat flat, string path)
    {
        // Restarting the material counter makes the "_mtlN" names produced by GlobalMatIdx start
        // again from 1 for this export.
        matIdx = 0;
        // countSteps estimates the work as rooms plus two per floor; with one floor of 4 rooms it
        // is 6, so the first completed step reports 1/6.
        float countSteps = 0;
        float currStep = 0;
        for (int i = 0; i < flat.floors.Count; i++)
        {
            countSteps += flat.floors[i].rooms.Count + 2;
        }

        exportProgress = 0;
        for (int fIdx = 0; fIdx < flat.floors.Count; fIdx++)
        {
            Floor floor = flat.floors[fIdx];
            string pref = "Floor_" + (fIdx + 1) + "_";

            // Export Walls (wall planes, windows, doors)

            List<Transform> trans = new List<Transform>(); // Transform to export

            // -------------- FILTER BY ROOMS ---------------
            for (int i = 0; i < floor.rooms.Count; i++)
            {
                // Inactive rooms are left out; for active ones the instanceGO's transform is
                // exported, not the room object itself.
                if (floor.rooms[i].gameObject.activeSelf)
                {
                    trans.Add(floor.rooms[i].instanceGO.transform);
                }
            }

            trans.Add(floor.goCOW.transform);// and change cow

            // -------------- FILTER BY WALLS ---------------

            for (int i = 0; i < floor.walls.Count; i++)
            {
                UFWallsPlan wallplan = floor.walls[i];

                // export wall planes
                if (wallplan.upWallPlane != null)
                    trans.Add(wallplan.upWallPlane.transform);

                // Windows and doors are exported through their instanceGO transforms, with the
                // lists checked for null because a wall plan may have none.
                if (wallplan.Windows != null)
                    for (int j = 0; j < wallplan.Windows.Count; j++)
                    {
                        trans.Add(wallplan.Windows[j].instanceGO.transform);
                    }

                if (wallplan.Doors != null)
                    for (int j = 0; j < wallplan.Doors.Count; j++)
                    {
                        trans.Add(wallplan.Doors[j].instanceGO.transform);
                        // A door with a DoorRootChanger also contributes that component's root
                        // transform, so its meshes are included as well.
                        DoorRootChanger root = wallplan.Doors[j].instanceGO.GetComponent<DoorRootChanger>();
                        if (root != null)
                        {
                            trans.Add(root.root.transform);
                        }
                    }
            }

            // -------------- FILTER BY HOLES ---------------
            List<GameObject> goHoles = CUtility.GetObjectsByName(floor.root3DObject, "HoleBorder");
            // Objects named "HoleBorder" under the floor's 3D root are included so hole edges
            // appear in the floor file.
            for (int j = 0; j < goHoles.Count; j++)
            {
                trans.Add(goHoles[j].transform);
            }

            // -------------- FILTER BY CONTOURS ------------
            if (floor.contours != null)
            {
                for (int j = 0; j < floor.contours.Count; j++)
                {
                    trans.Add(floor.contours[j].instanceGO.transform);
                }
            }
            if (floor.advcontours != null)
            {
                for (int j = 0; j < floor.advcontours.Count; j++)
                {
                    trans.Add(floor.advcontours[j].instanceGO.transform);
                }
            }

            // -------------- EXPORT FLAT ---------------
            ExportToSingleOBJ(trans.ToArray(), pref + "flat", path);
            // The floor geometry file, named like "Floor_1_flat", counts as one step.
            currStep++;
            exportProgress = currStep / countSteps;
            Debug.Log("Export flat done.");
            // Yielding after each file gives the engine a frame, so progress updates and the
            // editor stays responsive.
            yield return null;

            // -------------- EXPORT FURNITURES BY ROOMS---------------
            Dictionary<string, List<Transform>> fursByRooms = new Dictionary<string, List<Transform>>();
            // Furniture is grouped by room so each room gets its own OBJ; entries with no instance
            // object are skipped.
            for (int i = 0; i < floor.furnitures.Count; i++)
            {
                FurnitureControl furn = floor.furnitures[i];
                if (furn == null || furn.instanceGO == null)
                {
                    continue;
                }
                // The room assignment is refreshed before it is read, so grouping follows the
                // furniture's current placement.
                furn.UpdateMyRoom();
                string key = string.Empty;
                // Furniture without a room goes to the shared "OutFlat" group; otherwise the key
                // is "Room_" plus the room type passed through Rename, so two rooms of the same
                // type share one file.
                if (furn.myRoom == null)
                {
                    key = "OutFlat";
                }
                else
                {
                    key = "Room_" + Rename(furn.myRoom.sType);
                }

                if (fursByRooms.ContainsKey(key))
                {
                    fursByRooms[key].Add(furn.instanceGO.transform);
                }
                else
                {
                    List<Transform> list = new List<Transform>();
                    list.Add(furn.instanceGO.transform);
                    fursByRooms.Add(key, list);
                }
            }

            int iRoom = 0;
            foreach (string roomName in fursByRooms.Keys)
            {
                // Each group becomes a file such as "Floor_1_Room_Kitchen", and each group
                // advances progress by one step.
                ExportToSingleOBJ(fursByRooms[roomName].ToArray(), string.Format("{0}{1}", pref, roomName), path);
                Debug.Log(string.Format("Export room {0}/{1} done.", iRoom, fursByRooms.Count));
                yield return null;

                iRoom++;
                currStep++;
                exportProgress = currStep / countSteps;
            }

            // -------------- EXPORT ROOFS---------------
            trans.Clear();
            // The transform list is reused for roofs after being emptied, so the flat's transforms
            // do not leak into the roof file.
            yield return null;

            if (floor.roofs != null)
            {
                for (int j = 0; j < floor.roofs.Count; j++)
                {
                    trans.Add(floor.roofs[j].instanceGO.transform);
                }

                // No roof file is written for a floor with no roofs, but the step is still counted
                // below.
                if (trans.Count != 0)
                {
                    ExportToSingleOBJ(trans.ToArray(), pref + "roof", path);
                }
                Debug.Log("Export roofs done.");
            }
            currStep++;
            exportProgress = currStep / countSteps;

            Debug.Log(string.Format("Export floor {0} done.", fIdx));
            yield return null;
        }

        // Progress is forced to 1 at the end whatever the step estimate reached.
        exportProgress = 1;
    }


    /// <summary>
    /// Writes every MeshFilter under each selected root to its own OBJ/MTL pair, splitting
    /// multi-material meshes so each submesh gets a separate file.
    /// </summary>
    public static void ExportSelectionToSeparate(UnityEngine.Transform[] selection, string targetFolder)
    {
        tempObjs = new List<GameObject>();

        for (int i = 0; i < selection.Length; i++)
        {
            UnityEngine.Object[] mfAr = selection[i].GetComponentsInChildren(typeof(MeshFilter));
            for (int j = 0; j < mfAr.Length; j++)
            {
                // CreateMFList returns the filter itself for a single-submesh mesh, otherwise
                // temporary one-submesh copies registered in tempObjs.
                List<MeshFilter> mfs = CreateMFList((MeshFilter)mfAr[j]);

                for (int smIdx = 0; smIdx < mfs.Count; smIdx++)
                {
                    // File names combine the root name, root index, filter index and submesh
                    // index, for example "Chair_0_2_subm_1", so they do not collide within one
                    // run.
                    MeshToFile(mfs[smIdx], targetFolder,
                        selection[i].name + "_" + i + "_" + j + "_subm_" + smIdx);

                    exportedObjects++;
                }

                // MeshToFile already resets offsets when it starts; resetting here as well leaves
                // the counters at zero after the loop.
                vertexOffset = 0;
                normalOffset = 0;
                uvOffset = 0;
            }
        }

        // The temporary split objects are destroyed only after every file has been written,
        // because the exported filters belong to them.
        for (int i = 0; i < tempObjs.Count; i++)
        {
            UnityEngine.GameObject.DestroyImmediate(tempObjs[i]);
        }
        tempObjs.Clear();
    }

    /// <summary>
    /// Separate-file export with the MaterialContainer writer; each selected root is first passed
    /// through DropMultimaterials, and each remaining single-submesh filter goes to its own file.
    /// </summary>
    public static void ExportSelectionToSeparateForPopLite(Transform[] selection, string targetFolder, bool bakeUV = true)
    {
        tempObjs = new List<GameObject>();

        int idx = 0;
        for (int i = 0; i < selection.Length; i++)
        {
            // Drop multimateirals - each material become new separate submesh
            if (selection[i] == null) continue;
            // A null entry in the selection is skipped before any work is done on it.
            GUtilities.DropMultimaterials(selection[i].gameObject);

            // Process resulted submeshes
            MeshFilter[] mfs = selection[i].GetComponentsInChildren<MeshFilter>();
            for (int j = 0; j < mfs.Length; j++)
            {
                // Meshes that still have more than one submesh after DropMultimaterials are
                // skipped rather than exported.
                if (mfs[j].sharedMesh.subMeshCount > 1)
                {
                    continue;
                }

                // Filters whose MeshRenderer is present but disabled are skipped; filters without
                // a MeshRenderer are still exported.
                MeshRenderer mr = mfs[j].GetComponent<MeshRenderer>();
                if (mr != null && !mr.enabled)
                    continue;

                // A negative x scale is made positive and the object is then passed to MirrorByX,
                // with its parent reassigned from the saved copy afterwards.
                if (mfs[j].transform.localScale.x < 0f)
                {
                    mfs[j].transform.localScale = new Vector3(Mathf.Abs(mfs[j].transform.localScale.x),
                        mfs[j].transform.localScale.y, mfs[j].transform.localScale.z);

                    Transform parent = mfs[j].transform.parent;
                    GUtilities.MirrorByX(mfs[j].transform.gameObject);
                    mfs[j].transform.parent = parent;
                }
                // idx counts exported files across all roots and becomes the material-key suffix,
                // so material keys differ between files.
                MeshToFileForPopLite(mfs[j], targetFolder, Rename(selection[i].name) + "_" + i + "_" + j, idx, bakeUV);
                exportedObjects++;
                idx++;

                // Each file's face indices must start at 1, so the counters are zeroed after every
                // file.
                vertexOffset = 0;
                normalOffset = 0;
                uvOffset = 0;
            }
        }

        for (int i = 0; i < tempObjs.Count; i++)
        {
            UnityEngine.GameObject.DestroyImmediate(tempObjs[i]);
        }
        tempObjs.Clear();
    }

    /// <summary>
    /// / \brief Cuts the submeshes of the specified mf and creates the List of meshFilter with them.
    /// </summary>
    /// <param name="_mf">The mf.</param>
    /// <returns></returns>
    private static List<MeshFilter> CreateMFList(MeshFilter _mf)
    {
        // Splits a multi-submesh filter into new GameObjects, one per submesh, each with the
        // source's world position, rotation and local scale and one material; the new objects are
        // added to tempObjs for later destruction.
        List<MeshFilter> res = new List<MeshFilter>();
        Mesh mesh = _mf.sharedMesh;
        MeshFilter newMF = new MeshFilter();
        // With a single submesh the original filter is returned unchanged and nothing temporary is
        // created.
        if (mesh.subMeshCount == 1)
        {
            res.Add(_mf);
            return res;
        }
        for (int i = 0; i < mesh.subMeshCount; i++)
        {
            GameObject newMFO = new GameObject(mesh.name + "_subm_" + i.ToString());
            newMFO.transform.position = _mf.transform.position;
            newMFO.transform.rotation = _mf.transform.rotation;
            newMFO.transform.localScale = _mf.transform.localScale;

            newMF = newMFO.AddComponent<MeshFilter>();
            newMF.gameObject.AddComponent<MeshRenderer>();

            // When the renderer has fewer materials than submeshes, the extra submeshes get the
            // renderer's first material.
            if (i < _mf.GetComponent<Renderer>().sharedMaterials.Length)
            {
                newMF.GetComponent<Renderer>().sharedMaterial = _mf.GetComponent<Renderer>().sharedMaterials[i];
            }
            else
            {
                newMF.GetComponent<Renderer>().sharedMaterial = _mf.GetComponent<Renderer>().sharedMaterial;
            }

            // GetSubMesh builds the mesh for submesh i; it is assigned as sharedMesh of the new
            // filter.
            newMF.sharedMesh = GUtilities.GetSubMesh(mesh, i);
            res.Add(newMF);

            tempObjs.Add(newMFO);
        }
        return res;
    }

    /// <summary>
    /// Collects every MeshFilter under all selected roots into one OBJ named after the running
    /// exported-object count.
    /// </summary>
    public static void ExportWholeSelectionToSingle(Transform[] selection, string targetFolder)
    {
        ArrayList mfs = new ArrayList();

        for (int i = 0; i < selection.Length; i++)
        {
            UnityEngine.Object[] mfAr = selection[i].GetComponentsInChildren(typeof(MeshFilter));
            for (int j = 0; j < mfAr.Length; j++)
            {
                // exportedObjects is cumulative, so the condition below and the file name use the
                // total across calls; with 5 earlier exports and 3 filters here the file is
                // "exported_8".
                exportedObjects++;
                mfs.Add(mfAr[j]);
            }
        }

        if (exportedObjects > 0)
        {
            MeshFilter[] mfsa = new MeshFilter[mfs.Count];
            for (int i = 0; i < mfs.Count; i++)
            {
                mfsa[i] = (MeshFilter)mfs[i];
            }

            string filename = "exported_" + exportedObjects;

            int stripIndex = filename.LastIndexOf('/');
            if (stripIndex >= 0)
            {
                filename = filename.Substring(stripIndex + 1).Trim();
            }

            MeshesToFile(mfsa, targetFolder, filename);
        }
    }

    /// <summary>
    /// Writes one OBJ/MTL pair per selected root, holding all its MeshFilters, named "&lt;root
    /// name&gt;_&lt;index&gt;".
    /// </summary>
    public static void ExportEachSelectionToSingle(Transform[] selection, string targetFolder)
    {
        for (int i = 0; i < selection.Length; i++)
        {
            UnityEngine.Object[] mfAr = selection[i].GetComponentsInChildren(typeof(MeshFilter));
            MeshFilter[] mfs = new MeshFilter[mfAr.Length];
            for (int j = 0; j < mfAr.Length; j++)
            {
                exportedObjects++;
                mfs[j] = (MeshFilter)mfAr[j];
            }

            MeshesToFile(mfs, targetFolder, selection[i].name + "_" + i.ToString());
        }
    }

    /// <summary>
    /// Writes all meshes under the selection into one OBJ with no materials and no mtllib line,
    /// using the material-free MeshToString.
    /// </summary>
    public static void TrulyExportSelectionToSingle(Transform[] selection, string targetFolder)
    {

        // Offsets are reset once so indices start at 1 and then run on across every mesh in the
        // file.
        ResetOffsets();
        // The file is named after the first selected root, so the selection must not be empty.
        string filename = selection[0].name;
        Debug.Log(targetFolder + "/" + filename + ".obj");
        using (StreamWriter sw = new StreamWriter(targetFolder + "/" + filename + ".obj"))
        {
            for (int i = 0; i < selection.Length; i++)
            {
                MeshFilter[] mfs = selection[i].GetComponentsInChildren<MeshFilter>();

                for (int j = 0; j < mfs.Length; j++)
                {
                    // Every mesh advances the shared offsets, which is what makes later meshes'
                    // face indices point at their own vertices.
                    sw.Write(MeshToString(mfs[j]));
                }
            }
        }
    }

    /// <summary>
    /// Same content as the file variant, returned as UTF-8 bytes in memory instead of written to
    /// disk.
    /// </summary>
    public static byte[] TrulyExportSelectionToSingle(Transform[] selection)
    {
        ResetOffsets();
        MemoryStream stream = new MemoryStream();
        using (BinaryWriter sw = new BinaryWriter(stream))
        {
            for (int i = 0; i < selection.Length; i++)
            {
                MeshFilter[] mfs = selection[i].GetComponentsInChildren<MeshFilter>();

                for (int j = 0; j < mfs.Length; j++)
                {
                    // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so
                    // the result is plain concatenated OBJ text.
                    sw.Write(Encoding.UTF8.GetBytes(MeshToString(mfs[j])));
                }
            }
        }
        // MemoryStream.ToArray still works after the writer has closed the stream, so the bytes
        // can be taken here.
        var res = stream.ToArray();
        stream.Close();
        return res;
    }

    /// <summary>
    /// Names the file "file_export_" plus the running exported-object count, runs the full export
    /// as a separate coroutine, and yields until its completion callback fires.
    /// </summary>
    public static IEnumerator ExportSelectionToSingleAsItIs(Transform[] selection, string targetFolder)
    {
        string file_name = "file_export_" + exportedObjects;

        int slash = file_name.LastIndexOf(Path.DirectorySeparatorChar);
        if (slash >= 0)
        {
            file_name = file_name.Substring(slash + 1).Trim();
        }


        bool end = false;
        // The callback only sets the local flag; the loop below turns it into frames of waiting,
        // so callers can yield on this coroutine until the export ends.
        CommonHelper.RunCoroutine(ExportSelectionToSingleAsItIs(selection, targetFolder, file_name),
            () =>
            {
                end = true;
            });

        while (end == false)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Writes all MeshFilters under the selection into one OBJ, one mesh per frame, optionally
    /// followed by the scene's lights, and then the .mtl.
    /// </summary>
    public static IEnumerator ExportSelectionToSingleAsItIs(Transform[] selection, string targetFolder, string filename, bool exportLights = false, bool exportMats = true)
    {
        exportProgress = 0;

        Debug.Log("Export to single OBJ as it is to " + targetFolder);
        List<MeshFilter> mfs = new List<MeshFilter>();

        for (int i = 0; i < selection.Length; i++)
        {
            MeshFilter[] mfAr = selection[i].GetComponentsInChildren<MeshFilter>();
            mfs.AddRange(mfAr);
        }

        // Resets offsets and creates the material table that the mesh writer fills and
        // MaterialsToFilePelverex reads after the OBJ is closed.
        var matList = PrepareFileWritePelverex();
        StreamWriter sw = new StreamWriter(new FileStream(targetFolder + Path.DirectorySeparatorChar + filename + ".obj", FileMode.Create), new UTF8Encoding());

        // The mtllib line is written even when exportMats is false, in which case no .mtl is
        // produced by this call.
        sw.WriteLine("\nmtllib ./" + filename + ".mtl");
        // Export mesh
        for (int i = 0; i < mfs.Count; i++)
        {
            // Yielding before each mesh spreads the export over frames; progress is i/(n+1), so
            // with 3 meshes it reads 0, 0.25 and 0.5 and becomes 1 only at the end.
            yield return null;
            exportProgress = ((float)i) / (mfs.Count + 1);
            currentObject = mfs[i].name;
            MeshToFilePelverex(mfs[i], matList, i, sw);
        }

        // Lights are written after all meshes because WriteLights numbers its three points from
        // the offsets the meshes left behind.
        if (exportLights)
        {
            WriteLights(sw);
        }

        // The OBJ is closed before the .mtl is written so the mesh file is complete on disk first.
        sw.Close();

        yield return null;

        if (exportMats)
        {
            MaterialsToFilePelverex(matList, targetFolder, filename);
        }

        exportProgress = 1;
    }


    /// <summary>
    /// / \brief Экспорт в формат обж без мтл.
    /// </summary>
    /// <param name="selection">The selection.</param>
    /// <param name="targetFolder">The target folder.</param>
    /// <param name="filename">The filename.</param>
    /// <returns></returns>
    public static IEnumerator ExportSceneToObjIXVOVO(Transform[] selection, string targetFolder, string filename)
    {
        // Like the single-file export above, but it takes only a MeshFilter on each selected
        // transform itself, not on its children, and writes no mtllib line and no .mtl file.
        exportProgress = 0;

        Debug.Log("Export to single OBJ as it is to " + targetFolder);
        List<MeshFilter> mfs = new List<MeshFilter>();

        for (int i = 0; i < selection.Length; i++)
        {
            MeshFilter mf = selection[i].GetComponent<MeshFilter>();

            if (mf != null)
            {
                mfs.Add(mf);
            }
        }

        var matList = PrepareFileWritePelverex();
        // FileMode.Create replaces any existing file of the same name.
        StreamWriter sw = new StreamWriter(new FileStream(targetFolder + Path.DirectorySeparatorChar + filename + ".obj", FileMode.Create), new UTF8Encoding());

        // Export mesh
        for (int i = 0; i < mfs.Count; i++)
        {
            yield return null;
            exportProgress = ((float)i) / (mfs.Count + 1);
            currentObject = mfs[i].name;
            // Materials are still collected in matList, but that table is not written anywhere by
            // this method.
            MeshToFilePelverex(mfs[i], matList, i, sw);
        }


        sw.Close();

        yield return null;

        exportProgress = 1;
    }
    /// <summary>
    /// Writes the meshes under the given transforms into one OBJ named filename and a matching
    /// .mtl; used by the floor-plan export for each part.
    /// </summary>
    public static void ExportToSingleOBJ(Transform[] selection, string filename, string targetFolder)
    {
        List<MeshFilter> mfs = new List<MeshFilter>();

        for (int i = 0; i < selection.Length; i++)
        {
            MeshFilter[] mfAr = selection[i].GetComponentsInChildren<MeshFilter>();

            for (int j = 0; j < mfAr.Length; j++)
            {
                // A filter is skipped only when it has a MeshRenderer that is disabled; filters
                // without any MeshRenderer are kept.
                var mr = mfAr[j].GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    if (mr.enabled)
                    {
                        mfs.Add(mfAr[j]);
                    }
                }
                else
                {
                    mfs.Add(mfAr[j]);
                }
            }
        }

        // PrepareFileWritePelverex also clears the offsets, so both calls together leave them at
        // zero before the first mesh.
        ResetOffsets();
        var matList = PrepareFileWritePelverex();
        StreamWriter sw = new StreamWriter(new FileStream(targetFolder + Path.DirectorySeparatorChar + filename + ".obj", FileMode.Create), new UTF8Encoding());

        sw.WriteLine("\nmtllib ./" + filename + ".mtl");
        for (int i = 0; i < mfs.Count; i++)
        {
            // The file name is passed as the group-name source, so every group header is derived
            // from filename and the mesh index rather than from the object's own name.
            MeshToFilePelverex(mfs[i], matList, i, sw, false, string.Empty, filename);
            exportProgress = ((float)i) / (mfs.Count + 1);
        }

        sw.Close();

        MaterialsToFilePelverex(matList, targetFolder, filename);
    }

    /// <summary>
    /// Exports geometry held by a MeshCreator, not by a scene object, to filePath, with an optional
    /// single material.
    /// </summary>
    public static void ExportToSingleOBJ(MeshCreator mc, string filePath, MaterialContainer matCont = null)
    {
        // Finish is called first so the creator's arrays are complete before they are read below.
        mc.Finish(Vector3.zero, null);
        ResetOffsets();
        var matList = PrepareFileWritePelverex();
        var fs = new FileStream(filePath, FileMode.Create);
        var sw = new StreamWriter(fs, new UTF8Encoding());
        string filename = Path.GetFileNameWithoutExtension(filePath);
        // A new helper transform supplies the world transform; LookRotation(-forward, up) is a
        // half turn about Y, so a point (1, 0, 2) becomes (-1, 0, -2) and, after the writer
        // negates x, is written as "v 1.000 0.000 -2.000".
        Transform transform = new GameObject().transform;
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity * Quaternion.LookRotation(-Vector3.forward, Vector3.up);
        // The body is built in memory first because the mtllib line must come before it but is
        // only written once it is known that materials were collected.
        var body = new StringWriter();
        // sign 1 selects the normal corner order and suffix 0 is added to the group name.
        MeshToFilePelverex(matCont, 1f, mc.Vertices, mc.Normals, mc.UV, mc.Triangles, transform, matList, 0, body, false, string.Empty, filename);

        // When no material was given nothing is collected, so no mtllib line and no .mtl file are
        // produced.
        if (matList != null && matList.Count > 0)
        {
            sw.WriteLine("\nmtllib ./" + filename + ".mtl");
            MaterialsToFilePelverex(matList, Path.GetDirectoryName(filePath), filename);
        }
        sw.Write(body.ToString());
        sw.Close();
        fs.Close();
    }

    /// <summary>
    /// Same effect as Clear, exposed publicly so callers can start a new file's numbering.
    /// </summary>
    public static void ResetOffsets()
    {
        vertexOffset = 0;
        normalOffset = 0;
        uvOffset = 0;
    }

    /// <summary>
    /// Creates one ".js" file per MeshFilter under the selection in a folder chosen as below,
    /// yielding at least twice per file.
    /// </summary>
    public static IEnumerator ExportSelectionToTreeWebGLJSON(Transform[] selection, string targetFolder)
    {
        exportProgress = 0;
        List<MeshFilter> mfs = new List<MeshFilter>();
        for (int i = 0; i < selection.Length; i++)
        {
            MeshFilter[] mfAr = selection[i].GetComponentsInChildren<MeshFilter>();
            mfs.AddRange(mfAr);
        }
        string file_name = "file_export_" + exportedObjects;

        int slash = file_name.LastIndexOf(Path.DirectorySeparatorChar);
        if (slash >= 0)
        {
            file_name = file_name.Substring(slash + 1).Trim();
        }

        string cur_folder = targetFolder;
        // A folder that does not exist is treated as relative to the project folder (the parent of
        // Application.dataPath) and a fresh "Export_N" subfolder is made inside it.
        if (!Directory.Exists(targetFolder))
        {
            cur_folder = Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + targetFolder;
            if (!Directory.Exists(cur_folder))
            {
                Directory.CreateDirectory(cur_folder);
            }
            // N starts at the number of existing subfolders and rises until the name is free; with
            // Export_0, Export_1 and Export_3 present it tries 3, then 4.
            int dirCount = Directory.GetDirectories(cur_folder).Length;
            while (Directory.Exists(cur_folder + Path.DirectorySeparatorChar + "Export_" + dirCount))
            {
                dirCount = dirCount + 1;
            }
            cur_folder = cur_folder + Path.DirectorySeparatorChar + "Export_" + dirCount;
            Directory.CreateDirectory(cur_folder);

            targetFolder = cur_folder;
        }

        CCamera.main.enabled = false;

        for (int i = 0; i < mfs.Count; i++)
        {
            Debug.Log("Try export " + mfs[i].gameObject.name);

            string objPath = targetFolder + Path.DirectorySeparatorChar + mfs[i].gameObject.name + "_" + i + ".js";
            var fs = new FileStream(objPath, FileMode.Create);
            TextWriter sw = new StreamWriter(fs, new UTF8Encoding());

            // WaitForEndOfFrame resumes this coroutine after the current frame has finished
            // rendering.
            yield return new WaitForEndOfFrame();

            sw.Close();
            fs.Close();
            yield return null;

            // Progress uses the same i/(n+1) scale as the OBJ exporters.
            exportProgress = ((float)i) / (mfs.Count + 1);

            Debug.Log("...done " + (exportProgress * 100).ToString("f0") + "%");
        }

        exportProgress = 1;
    }
    /// <summary>
    /// Creates a single "&lt;name&gt;.js" file in the target folder, using the same folder choice
    /// as the per-mesh variant.
    /// </summary>
    public static IEnumerator ExportSelectionToSingleTreeWebGLJSON(Transform[] selection, string name, string targetFolder, int _suf)
    {
        exportProgress = 0;

        List<MeshFilter> mfs = new List<MeshFilter>();

        for (int i = 0; i < selection.Length; i++)
        {
            MeshFilter[] mfAr = selection[i].GetComponentsInChildren<MeshFilter>();
            mfs.AddRange(mfAr);
        }
        string file_name = "file_export_" + exportedObjects;

        int slash = file_name.LastIndexOf(Path.DirectorySeparatorChar);
        if (slash >= 0)
        {
            file_name = file_name.Substring(slash + 1).Trim();
        }

        string cur_folder = targetFolder;
        if (!Directory.Exists(targetFolder))
        {
            cur_folder = Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + targetFolder;
            if (!Directory.Exists(cur_folder))
            {
                Directory.CreateDirectory(cur_folder);
            }
            int dirCount = Directory.GetDirectories(cur_folder).Length;
            while (Directory.Exists(cur_folder + Path.DirectorySeparatorChar + "Export_" + dirCount))
            {
                dirCount = dirCount + 1;
            }
            cur_folder = cur_folder + Path.DirectorySeparatorChar + "Export_" + dirCount;
            Directory.CreateDirectory(cur_folder);

            targetFolder = cur_folder;
        }

        string objPath = targetFolder + Path.DirectorySeparatorChar + name + ".js";
        Debug.Log("Try export to single json to " + objPath);

        bool end = false;
        var fs = new FileStream(objPath, FileMode.Create);
        TextWriter sw = new StreamWriter(fs, new UTF8Encoding());
        while (!end)
        {
            yield return null;
            // PingPong keeps the value between 0 and 1; the loop body runs once because end is set
            // straight after.
            exportProgress = Mathf.PingPong(Time.time, 1);
            end = true;
        }
        sw.Close();
        fs.Close();

        exportProgress = 1;

        Debug.Log("Export done!");
    }

    /// <summary>
    /// Writes each MeshFilter under the selection to its own OBJ in a new "Export_N" folder, with
    /// all files sharing one project.mtl written at the end.
    /// </summary>
    public static IEnumerator ExportSelectionToSeparateAsItIs(Transform[] selection, string targetFolder)
    {
        exportProgress = 0;

        List<MeshFilter> mfs = new List<MeshFilter>();

        for (int i = 0; i < selection.Length; i++)
        {
            MeshFilter[] mfAr = selection[i].GetComponentsInChildren<MeshFilter>();
            mfs.AddRange(mfAr);
        }

        string file_name = "file_export_" + exportedObjects;

        int slash = file_name.LastIndexOf(Path.DirectorySeparatorChar);
        if (slash >= 0)
        {
            file_name = file_name.Substring(slash + 1).Trim();
        }

        // A missing target folder is taken as relative to the project folder; unlike the JSON
        // exporters, a new Export_N subfolder is made in either case.
        string cur_folder = targetFolder;
        if (!Directory.Exists(targetFolder))
        {
            cur_folder = Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + targetFolder;
        }
        int dirCount = Directory.GetDirectories(cur_folder).Length;
        while (Directory.Exists(cur_folder + Path.DirectorySeparatorChar + "Export_" + dirCount))
        {
            dirCount = dirCount + 1;
        }
        cur_folder = cur_folder + Path.DirectorySeparatorChar + "Export_" + dirCount;
        Directory.CreateDirectory(cur_folder);
        targetFolder = cur_folder;
        // A single material table is shared by all files, so project.mtl holds every material used
        // by any of them.
        var matList = PrepareFileWritePelverex();

        for (int i = 0; i < mfs.Count; i++)
        {
            var fs = new FileStream(targetFolder + Path.DirectorySeparatorChar +
                CUtility.Rename(mfs[i].gameObject.name, i.ToString()) + ".obj", FileMode.Create);
            TextWriter sw = new StreamWriter(fs, new UTF8Encoding());

            // Every OBJ refers to the same project.mtl, which matches the name passed to
            // MaterialsToFilePelverex below.
            sw.WriteLine("\nmtllib ./project.mtl");
            MeshToFilePelverex(mfs[i], matList, i, sw);

            sw.Close();
            fs.Close();

            // Offsets are zeroed after each file so each one's face indices start at 1 while the
            // material table keeps growing.
            vertexOffset = 0;
            normalOffset = 0;
            uvOffset = 0;

            yield return null;

            exportProgress = ((float)i) / (mfs.Count + 1);
        }
        yield return null;

        // project.mtl is written only after every OBJ, since only then is the material table
        // complete.
        MaterialsToFilePelverex(matList, targetFolder, "project");

        exportProgress = 1;
    }

    /// <summary>
    /// Writes each mesh in its local coordinates to its own OBJ, removes byte-identical duplicates,
    /// and records each object with the file it should use in data.xml, so repeated meshes are
    /// stored once and placed by transform.
    /// </summary>
    public static IEnumerator ExportSelectionToSeparateAsItIsADDXML(Transform[] selection, string targetFolder)
    {
        exportProgress = 0;

        List<MeshFilter> mfs = new List<MeshFilter>();

        for (int i = 0; i < selection.Length; i++)
        {
            MeshFilter[] mfAr = selection[i].GetComponentsInChildren<MeshFilter>();
            mfs.AddRange(mfAr);
        }

        // The folder is always built relative to the project folder, and a fresh Export_N
        // subfolder is made inside it.
        string cur_folder = Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + targetFolder;
        int dirCount = Directory.GetDirectories(cur_folder).Length;
        while (Directory.Exists(cur_folder + Path.DirectorySeparatorChar + "Export_" + dirCount))
        {
            dirCount = dirCount + 1;
        }
        cur_folder = cur_folder + Path.DirectorySeparatorChar + "Export_" + dirCount;
        Directory.CreateDirectory(cur_folder);
        targetFolder = cur_folder;
        KSXMLSimpleObject objs = new KSXMLSimpleObject();
        objs.exportObjs = new List<KSSimpleTransform>();
        var matList = PrepareFileWritePelverex();
        // Maps a file-content hash to the first file written with that content.
        Dictionary<string, string> objHash = new Dictionary<string, string>();

        // The progress bar is shown for the whole export and hidden just before data.xml is
        // written.
        ProgressBarItem pr = new ProgressBarItem();
        pr.text = "Exporting";
        ProgressBarManager.ShowProgressBar(pr);

        for (int i = 0; i < mfs.Count; i++)
        {
            string objName = targetFolder + Path.DirectorySeparatorChar + CUtility.Rename(mfs[i].gameObject.name, i.ToString()) + ".obj";

            var fs = new FileStream(objName, FileMode.Create);
            TextWriter sw = new StreamWriter(fs, new UTF8Encoding());
            // The local writer never advances the offsets, so, with offsets zeroed by
            // PrepareFileWritePelverex above, each file's faces start at index 1 and equal meshes
            // give equal bytes.
            LocalMeshToFilePelverex(mfs[i], matList, sw);

            sw.Close();
            fs.Close();

            byte[] data = null;
            // The file just written is read back so its content can be hashed.
            data = File.ReadAllBytes(objName);
            if (data == null)
            {
                Debug.Log("Currfile: " + objName);
            }
            else
            {
                // When the hash is already known the new file is deleted and the object points at
                // the earlier file, so two identical chairs share one OBJ.
                string fileMd5 = CEncrypt.Md5Sum(data);
                if (!objHash.ContainsKey(fileMd5))
                {
                    objHash.Add(fileMd5, objName);
                }
                else
                {
                    File.Delete(objName);
                    objName = objHash[fileMd5];
                }
                // The record pairs the object with its OBJ path; KSSimpleTransform takes the
                // GameObject itself, which it can read the transform from.
                KSSimpleTransform t = new KSSimpleTransform(mfs[i].gameObject, objName);
                objs.exportObjs.Add(t);
                // The label divides by mfs.Count + 1, the same denominator as exportProgress.
                pr.text = "Exporting " + i + " of " + (mfs.Count + 1);
                yield return null;
                exportProgress = ((float)i) / (mfs.Count + 1);
                pr.progress = exportProgress;
            }
        }
        yield return null;

        ProgressBarManager.HideProgressBar();
        // data.xml is written last, after every object has its final file path.
        XmlParser.SerializeObjectToFile(targetFolder + Path.DirectorySeparatorChar + "data.xml", objs);

        exportProgress = 1;
    }


    #region Write lights

    /// <summary>
    /// Adds each Light in the scene as a tiny group of three points, so the lights travel inside
    /// the OBJ.
    /// </summary>
    private static void WriteLights(TextWriter writer)
    {
        Light[] lights = UnityEngine.Object.FindObjectsOfType(typeof(Light)) as Light[];
        for (int i = 0; i < lights.Length; i++)
        {
            Light light = lights[i];
            // The group name combines "LIGHT__", the light type, its name and its index, which
            // keeps it unique for each light.
            string lightName = "LIGHT__" + light.type.ToString() + light.name + i;

            writer.WriteLine();
            writer.WriteLine("#");
            writer.WriteLine("# {0}", lightName);
            writer.WriteLine("#");
            writer.WriteLine();

            // The first point is the light's world position, the second holds its Euler angles in
            // degrees stored as a point, the third is the origin.
            writer.WriteLine("v {0} {1} {2}", light.transform.position.x, light.transform.position.y, light.transform.position.z);
            writer.WriteLine("v {0} {1} {2}", light.transform.eulerAngles.x, light.transform.eulerAngles.y, light.transform.eulerAngles.z);
            writer.WriteLine("v 0 0 0");
            writer.WriteLine("# 3 vertices");
            writer.WriteLine();

            writer.WriteLine("vn 0 1 0");
            writer.WriteLine("vn 0 1 0");
            writer.WriteLine("vn 0 1 0");
            writer.WriteLine("# 3 normals");
            writer.WriteLine();

            writer.WriteLine("vt 1 0 0");
            writer.WriteLine("vt 0 0 0");
            writer.WriteLine("vt 0 1 0");
            writer.WriteLine("# 3 texture coords");
            writer.WriteLine();

            writer.WriteLine("g {0}", lightName);

            // The two faces list the same three points in opposite orders; with all offsets at 10
            // they are "f 12 11 13" and "f 11 12 13", so the triangle faces both ways.
            writer.WriteLine("f {1}/{1}/{1} {0}/{0}/{0} {2}/{2}/{2}", 1 + vertexOffset, 2 + normalOffset, 3 + uvOffset);
            writer.WriteLine("f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}", 1 + vertexOffset, 2 + normalOffset, 3 + uvOffset);

            // Three of each element were written, so the counters move on by three for the next
            // light or mesh.
            vertexOffset += 3;
            normalOffset += 3;
            uvOffset += 3;
        }
    }
    #endregion

    // ***********************************************
    // ---------------------- Pelverex export methods --
    // ***********************************************
    #region Pelverex_export_methods

    public static void ExportWholeSelectionToSinglePelverex(Transform[] selection, string targetFolder)
    {
        // Splits every selected mesh into per-submesh objects, groups those by material, merges
        // each group into one mesh and writes the merged meshes to one OBJ in a new Export_N
        // folder.
        suffix = 0;

        tempObjs = new List<GameObject>();

        ArrayList mfs = new ArrayList();

        for (int i = 0; i < selection.Length; i++)
        {
            foreach (var t in selection[i].GetComponentsInChildren(typeof(MeshFilter)))
            {
                // Separate adds its new single-submesh objects to tempObjs, which is then used as
                // the list to group.
                Separate(((Component)t).gameObject);
            }
        }

        // Each object joins the first group holding an object with a matching material, checked
        // with MaterialsManager.CompareMaterials; otherwise it starts a new group.
        List<List<GameObject>> goTypes = new List<List<GameObject>>();

        bool foundGroup = false;
        for (int i = 0; i < tempObjs.Count; i++)
        {
            foundGroup = false;
            for (int j = 0; j < goTypes.Count; j++)
            {
                for (int k = 0; k < goTypes[j].Count; k++)
                {
                    if (MaterialsManager.CompareMaterials(tempObjs[i].GetComponent<Renderer>().sharedMaterial, goTypes[j][k].GetComponent<Renderer>().sharedMaterial))
                    {
                        foundGroup = true;
                        goTypes[j].Add(tempObjs[i]);
                        break;
                    }
                }
                if (foundGroup)
                    break;
            }

            // No match in any existing group starts a new group with this object as its first
            // member.
            if (!foundGroup)
            {
                List<GameObject> lgo = new List<GameObject>();
                lgo.Add(tempObjs[i]);
                goTypes.Add(lgo);
            }
        }

        Debug.Log("Found " + goTypes.Count + " groups from " + tempObjs.Count + " objects.");

        tempObjs.Clear();

        for (int i = 0; i < goTypes.Count; i++)
        {
            // The merged object gets a new Material copied from the group's first member, so it
            // does not share that member's material.
            Material mat = new Material(goTypes[i][0].GetComponent<Renderer>().sharedMaterial);
            // CombineMeshesFromListS builds one "Group_i" object from the group's objects.
            GameObject goMerged = UFWallsSolid.CombineMeshesFromListS("Group_" + i, goTypes[i]);
            goMerged.GetComponent<Renderer>().sharedMaterial = mat;

            tempObjs.Add(goMerged);
        }

        // tempObjs now holds only the merged objects; their filters are what get exported.
        for (int i = 0; i < tempObjs.Count; i++)
        {
            MeshFilter mf = tempObjs[i].GetComponent<MeshFilter>();
            if (mf != null)
            {
                exportedObjects++;
                mfs.Add(mf);
            }
        }

        if (exportedObjects > 0)
        {
            MeshFilter[] mfsa = new MeshFilter[mfs.Count];
            for (int i = 0; i < mfs.Count; i++)
            {
                mfsa[i] = (MeshFilter)mfs[i];
            }

            // The file name uses the running export count, for example "file_export_12".
            string filename = "file_export_" + exportedObjects;

            int stripIndex = filename.LastIndexOf('/');
            if (stripIndex >= 0)
            {
                filename = filename.Substring(stripIndex + 1).Trim();
            }

            // The Export_N number is chosen under the project folder, with N starting at the
            // number of subfolders already there and rising until unused.
            string path = Application.dataPath + "/../" + targetFolder;
            int dirCount = Directory.GetDirectories(path).Length;
            while (Directory.Exists(path + "/Export_" + dirCount))
            {
                dirCount = dirCount + 1;
            }
            Directory.CreateDirectory(path + "/Export_" + dirCount);
            // The merged meshes share one material table and one continuous vertex numbering.
            MeshesToFilePelverex(mfsa, targetFolder + "/Export_" + dirCount, filename);

            // The merged objects are destroyed once the files are written.
            for (int i = 0; i < tempObjs.Count; i++)
            {
                UnityEngine.GameObject.DestroyImmediate(tempObjs[i]);
            }
            tempObjs.Clear();
        }
    }

    /// <summary>
    /// MaterialContainer-based counterpart of PrepareFileWrite: zeroes the offsets and returns an
    /// empty material table.
    /// </summary>
    private static Dictionary<string, MaterialContainer> PrepareFileWritePelverex()
    {
        Clear();

        return new Dictionary<string, MaterialContainer>();
    }

    /// <summary>
    /// Writes all filters into one OBJ and then its .mtl; the mesh index is passed as suffix so
    /// material keys and group names differ between meshes.
    /// </summary>
    private static void MeshesToFilePelverex(MeshFilter[] mf, string folder, string filename)
    {
        Dictionary<string, MaterialContainer> materialList = PrepareFileWritePelverex();

        int idx = 0;
        using (FileStream fs = new FileStream(folder + Path.DirectorySeparatorChar + filename + ".obj", FileMode.Create))
        using (TextWriter tw = new StreamWriter(fs, new UTF8Encoding()))
        {
            tw.WriteLine("\nmtllib ./" + filename + ".mtl");

            for (int i = 0; i < mf.Length; i++)
            {
                idx = i;
                MeshToFilePelverex(mf[i], materialList, idx, tw);
            }
        }
        MaterialsToFilePelverex(materialList, folder, filename);
    }

    /// <summary>
    /// Shortcut that keeps x mirrored, uses the material's own name and bakes material tiling into
    /// the UVs.
    /// </summary>
    private static string MeshToStringPelverex(MeshFilter mf, Dictionary<string, MaterialContainer> materialList, int _suf)
    {
        return MeshToStringPelverex(mf, materialList, _suf, false, string.Empty, true);
    }

    /// <summary>
    /// Writes one mesh in world space without merging repeated elements, baking the material's
    /// tiling, offset and rotation into the UVs and adding the material to materialList under a
    /// per-suffix key.
    /// </summary>
    private static string MeshToStringPelverex(MeshFilter mf, Dictionary<string, MaterialContainer> materialList, int _suf, bool switchYZ, string useCustomMat, bool bakeUV = true)
    {
        Mesh m = mf.sharedMesh;
        // A renderer without a MaterialContainer gets one generated by MaterialsManager, so later
        // lines always have a material.
        MaterialContainer mat = mf.GetComponent<Renderer>().SharedMaterialContainer();
        if (mat == null)
        {
            mat = MaterialsManager.GenerateMaterialFromProps();
        }


        StringBuilder sb = new StringBuilder();

        sb.AppendFormat("\n#\n# {0}\n#\n\n", mf.gameObject.name);
        // The sign of the product of the object's own local scale marks a mirrored object: one
        // negative axis gives -1, two give +1.
        float sign = Mathf.Sign(mf.gameObject.transform.localScale.x * mf.gameObject.transform.localScale.y * mf.gameObject.transform.localScale.z);

        //positions
        Transform t = mf.transform;
        Vector3[] vertices = m.vertices;

        // Without switchYZ x is negated; with it y and z are exchanged instead, which also mirrors
        // the geometry.
        if (!switchYZ)
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 v = t.TransformPoint(vertices[i]);
                sb.AppendFormat("v {0} {1} {2}\n", (-v.x).ToString("f4"), v.y.ToString("f4"), v.z.ToString("f4"));
            }
        }
        else
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 v = t.TransformPoint(vertices[i]);
                sb.AppendFormat("v {0} {1} {2}\n", v.x.ToString("f4"), v.z.ToString("f4"), v.y.ToString("f4"));
            }
        }
        sb.AppendFormat("# {0} vertices\n\n", vertices.Length);

        //normals
        Vector3[] normals = m.normals;

        if (!switchYZ)
        {
            for (int i = 0; i < normals.Length; i++)
            {
                // Normals go through the local-to-world matrix and are renormalized, since a
                // scaled matrix changes their length.
                Vector3 v = t.localToWorldMatrix.MultiplyVector(normals[i]).normalized;
                sb.AppendFormat("vn {0} {1} {2}\n", (-v.x).ToString("f4"), v.y.ToString("f4"), v.z.ToString("f4"));
            }
        }
        else
        {
            for (int i = 0; i < normals.Length; i++)
            {
                Vector3 v = t.localToWorldMatrix.MultiplyVector(normals[i]).normalized;
                sb.AppendFormat("vn {0} {1} {2}\n", v.x.ToString("f4"), v.z.ToString("f4"), v.y.ToString("f4"));
            }
        }
        sb.AppendFormat("# {0} normals\n\n", normals.Length);

        //uvs
        Vector2 texScale = Vector2.one;
        Vector2 texOffset = Vector2.zero;
        // Tiling and offset are read only when the material has _MainTex; otherwise scale stays
        // (1,1) and offset (0,0).
        if (mat.HasProperty("_MainTex"))
        {
            texScale = MaterialsManager.GetMaterialScale(mat, "_MainTex");
            texOffset = mat.GetTextureOffset("_MainTex");
        }

        // Clamping the scale to 0.001 to 1000 keeps a zero or huge tiling value from collapsing or
        // exploding the coordinates.
        texScale.x = Mathf.Clamp(texScale.x, 1e-3f, 1000.0f);
        texScale.y = Mathf.Clamp(texScale.y, 1e-3f, 1000.0f);

        float angle = MaterialsManager.GetMaterialAngle(mat);
        Vector2 p = new Vector2(0.5f, 0.5f);
        Vector2[] uv = m.uv;
        for (int i = 0; i < uv.Length; i++)
        {
            // With bakeUV, uv (1, 0), scale (2, 2) and offset (0, 0) give (2, 0); the point is
            // then rotated by the material angle about (0.5, 0.5), so with angle 0 it stays (2,
            // 0).
            Vector2 v = bakeUV ? new Vector2(uv[i].x * texScale.x, uv[i].y * texScale.y) + texOffset : uv[i];

            v -= p;
            v = CUtility.Rotate(v, angle);
            v += p;

            sb.Append(string.Format("vt {0} {1} 0.0000\n", v.x.ToString("f4"), v.y.ToString("f4")));
        }
        sb.AppendFormat("# {0} texture coords\n\n", uv.Length);

        // The group name adds the instance ID so objects with the same name stay separate groups.
        sb.AppendFormat("g {0}_{1}\n", mf.name, mf.gameObject.GetInstanceID());

        // The key combines the renamed material name with the suffix, so the same material
        // exported under two suffixes gets two entries.
        string matStr = string.Format("{0}_{1}\n", Rename(mat.name), _suf);
        //add material to materials list
        if (materialList != null)
        {
            if (!materialList.ContainsKey(matStr))
                materialList.Add(matStr, mat);
        }

        // A custom material name replaces the key only in the usemtl line; the material is still
        // stored under its own key.
        if (!string.IsNullOrEmpty(useCustomMat))
        {
            matStr = useCustomMat;
        }

        sb.AppendFormat("usemtl {0}\nusemap {0}\n", matStr);

        int[] triangles = m.triangles;
        // A positive sign writes corners in the order 2,1,3 to undo the mirror from the axis
        // change; a negative sign writes them as 3,2,1, still reversed from the mesh's order.
        if (sign > 0)
            for (int i = 0; i < triangles.Length; i += 3)
            {
                sb.AppendFormat("f {1}/{1}/{1} {0}/{0}/{0} {2}/{2}/{2}\n",
                    triangles[i] + 1 + vertexOffset, triangles[i + 1] + 1 + normalOffset, triangles[i + 2] + 1 + uvOffset);
            }
        else
            for (int i = 0; i < triangles.Length; i += 3)
            {
                sb.AppendFormat("f {1}/{1}/{1} {0}/{0}/{0} {2}/{2}/{2}\n",
                    triangles[i + 2] + 1 + vertexOffset, triangles[i + 1] + 1 + normalOffset, triangles[i] + 1 + uvOffset);
            }

        // The offsets move on by the full array lengths, since nothing was merged here.
        vertexOffset += m.vertices.Length;
        normalOffset += m.normals.Length;
        uvOffset += m.uv.Length;

        return sb.ToString();
    }

    /// <summary>
    /// Shortcut that keeps x mirrored, uses the material's own key and takes the group name from
    /// the object's name.
    /// </summary>
    public static void MeshToFilePelverex(MeshFilter mf, Dictionary<string, MaterialContainer> materialList, int _suf, TextWriter sw)
    {
        MeshToFilePelverex(mf, materialList, _suf, sw, false, string.Empty, string.Empty);
    }
    /// <summary>
    /// / \brief Экспорт мешфильтра в файл.
    /// </summary>
    /// <param name="mf">Mesh Filter.</param>
    /// <param name="materialList">Лист материалов.</param>
    /// <param name="_suf">Суффикс. Добавляемый к названию объекта и материала.</param>
    /// <param name="sw">The sw.</param>
    /// <param name="switchYZ">If set to <c>true</c> switch y z.</param>
    /// <param name="useCustomMat">The use custom mat.</param>
    /// <param name="fileName">The file name.</param>
    public static void MeshToFilePelverex(MeshFilter mf, Dictionary<string, MaterialContainer> materialList, int _suf, TextWriter sw, bool switchYZ, string useCustomMat, string fileName)
    {
        // Writes one mesh in world space, merging repeated positions, normals and UVs so each
        // distinct value appears once, and picks an existing matching material from materialList
        // or adds a new one.
        Mesh mesh = mf.sharedMesh;

        // Without a file name the object's own name is used for the comment header and the group
        // name.
        if (string.IsNullOrEmpty(fileName))
            fileName = mf.gameObject.name;

        Material mat = mf.GetComponent<Renderer>().sharedMaterial;

        StringBuilder sb = new StringBuilder();

        sb.Append(string.Format("\n#\n# {0}\n#\n\n", CUtility.Rename(fileName, _suf.ToString())));

        float sign = 1f;
        Transform t = mf.transform;
        // The mirror check walks up to the ancestor whose parent's name contains "3DFloor", or to
        // the root, and uses that ancestor's local scale; with scale (-1, 1, 1) there the sign is
        // -1.
        while (t.parent != null && !t.parent.name.Contains("3DFloor"))
        {
            t = t.parent;
        }

        sign = Mathf.Sign(t.localScale.x * t.localScale.y * t.localScale.z);
        //---------------- Positions -----------------
        List<Vector3> verts = new List<Vector3>();
        // vertsIdxs maps each mesh vertex to its merged index; for positions [A, B, A] the list
        // becomes [A, B], the map [0, 1, 0] and the header reads "# 2 vertices".
        int[] vertsIdxs = new int[mesh.vertexCount];
        Vector3[] v3dArr = mesh.vertices;
        for (int i = 0; i < v3dArr.Length; i++)
        {
            // ContainsAp's result is used as an index into verts, with a negative value meaning no
            // match yet.
            int containsAt = Extensions.ContainsAp(verts, v3dArr[i]);

            // it does not contain the vert we're looking for
            if (containsAt < 0)
            {
                Vector3 v = mf.transform.TransformPoint(v3dArr[i]);
                verts.Add(v3dArr[i]);   // looked up by the mesh's own vertex, as the normals are
                if (!switchYZ)
                {
                    sb.Append(string.Format("v {0} {1} {2}\n", (-v.x).ToString("f3"), v.y.ToString("f3"), v.z.ToString("f3")));
                }
                else
                {
                    sb.Append(string.Format("v {0} {1} {2}\n", (v.x).ToString("f3"), (v.z).ToString("f3"), (v.y).ToString("f3")));
                }

                // get the last index
                containsAt = verts.Count - 1;
            }

            // update the tri
            vertsIdxs[i] = containsAt;
        }

        sb.Append(string.Format("# {0} vertices\n\n", verts.Count));

        //---------------- Normals -------------------
        List<Vector3> normals = new List<Vector3>();
        // Normals are merged the same way, with their own index map so a corner's normal can
        // differ from its position index.
        int[] norIdxs = new int[mesh.vertexCount];
        Vector3[] vNormals = mesh.normals;
        for (int i = 0; i < vNormals.Length; i++)
        {
            // does it?
            int containsAt = Extensions.ContainsAp(normals, vNormals[i]);

            // it doesn't contain the vert we're looking for
            if (containsAt < 0)
            {
                // The written normal is the world-space one, while the local normal is stored for
                // comparing later normals.
                Vector3 n = mf.gameObject.transform.localToWorldMatrix.MultiplyVector(vNormals[i]).normalized;
                normals.Add(vNormals[i]);
                if (!switchYZ)
                {
                    sb.Append(string.Format("vn {0} {1} {2}\n", (-n.x).ToString("f3"), (n.y).ToString("f3"), (n.z).ToString("f3")));
                }
                else
                {
                    sb.Append(string.Format("vn {0} {1} {2}\n", (n.x).ToString("f3"), (n.z).ToString("f3"), (n.y).ToString("f3")));
                }
                // get the last index
                containsAt = normals.Count - 1;
            }

            // update the tri
            norIdxs[i] = containsAt;
        }

        sb.Append(string.Format("# {0} normals\n\n", normals.Count));

        //---------------- UVs -----------------------
        float angle = MaterialsManager.GetMaterialAngle(mat);
        // UVs are rotated about the texture centre (0.5, 0.5) by the material angle before
        // merging, so the comparison uses the rotated values.
        Vector2 p = new Vector2(0.5f, 0.5f);

        List<Vector3> uvs = new List<Vector3>();
        int[] uvIdxs = new int[mesh.vertexCount];
        Vector2[] uvArr = mesh.uv;
        for (int i = 0; i < uvArr.Length; i++)
        {
            Vector2 uv_h = uvArr[i];

            uv_h -= p;
            uv_h = CUtility.Rotate(uv_h, angle);
            uv_h += p;
            // Merged UVs are compared and stored as Vector3 with z 0, which the vt lines write as
            // a constant third value.
            int containsAt = Extensions.ContainsAp(uvs, uv_h);
            if (containsAt < 0)
            {
                uvs.Add(uv_h);
                sb.Append(string.Format("vt {0} {1} 0.0000\n", (uv_h.x).ToString("f3"), (uv_h.y).ToString("f3")));

                // get the last index
                containsAt = uvs.Count - 1;
            }

            // update the tri
            uvIdxs[i] = containsAt;
        }

        sb.Append(string.Format("# {0} texture coords\n\n", uvs.Count));
        //-------------------------------------------

        sb.Append(string.Format("g {0}", CUtility.Rename(fileName, _suf.ToString())));

        //Control single materials for single objects
        if (materialList != null)
        {
            // A material is reused only if it has _MainTex and _Angle on both sides and equal
            // color, texture, offset, scale and angle; materials without either property never
            // match and always get a new entry.
            string matStr = string.Empty;
            bool matched = false;
            foreach (string matKey in materialList.Keys)
            {
                Material tM = (Material)materialList[matKey];
                // Every stored entry is compared, so each matching key writes its own usemtl and
                // usemap lines.
                if (tM.HasProperty("_MainTex") && mat.HasProperty("_MainTex") && tM.HasProperty("_Angle") && mat.HasProperty("_Angle") &&
                    (tM.color == mat.color)
                    && (tM.mainTexture == mat.mainTexture)
                    && (tM.mainTextureOffset == mat.mainTextureOffset)
                    && (MaterialsManager.GetMaterialScale(tM, "_MainTex") == MaterialsManager.GetMaterialScale(mat, "_MainTex"))
                    && (tM.GetFloat("_Angle") == mat.GetFloat("_Angle")))
                {
                    matStr = matKey;
                    matched = true;

                    sb.Append("\n");
                    if (!string.IsNullOrEmpty(useCustomMat))
                    {
                        matStr = useCustomMat;
                    }
                    sb.AppendFormat("usemtl {0}{1}", matStr, "\n");
                    sb.AppendFormat("usemap {0}{1}", matStr, "\n");
                }
            }

            if (!matched)
            {
                // New entries are named "<material name>_mtl<N>", with N taken from GlobalMatIdx,
                // which grows by one on every read; the first new "Wood" after a reset becomes
                // "Wood_mtl1".
                matStr = string.Format("{0}_mtl{1}", mat.name, GlobalMatIdx);
                if (!materialList.ContainsKey(matStr))
                {
                    materialList.Add(matStr, (MaterialContainer)mat);
                }
                else
                {
                    // If that name is already taken, the suffix is appended, for example
                    // "Wood_mtl3" becomes "Wood_mtl32" with suffix 2.
                    matStr = matStr + _suf;
                    materialList.Add(matStr, (MaterialContainer)mat);
                }

                sb.Append("\n");
                if (!string.IsNullOrEmpty(useCustomMat))
                {
                    matStr = useCustomMat;
                }
                sb.AppendFormat("usemtl {0}{1}", matStr, "\n");
                sb.AppendFormat("usemap {0}{1}", matStr, "\n");
            }
        }
        int[] triangles = mesh.triangles;
        for (int i = 0; i < triangles.Length; i += 3)
        {
            int i1 = vertsIdxs[triangles[i]] + 1 + vertexOffset;
            int i2 = vertsIdxs[triangles[i + 1]] + 1 + vertexOffset;
            int i3 = vertsIdxs[triangles[i + 2]] + 1 + vertexOffset;

            int n1 = norIdxs[triangles[i]] + 1 + normalOffset;
            int n2 = norIdxs[triangles[i + 1]] + 1 + normalOffset;
            int n3 = norIdxs[triangles[i + 2]] + 1 + normalOffset;

            int uv1 = uvIdxs[triangles[i]] + 1 + uvOffset;
            int uv2 = uvIdxs[triangles[i + 1]] + 1 + uvOffset;
            int uv3 = uvIdxs[triangles[i + 2]] + 1 + uvOffset;

            // The faces use separate position/UV/normal indices from the merge maps; a positive
            // sign writes corners 2,1,3, reversing the mesh's winding to offset the negated x, and
            // a negative sign writes 2,3,1, the mesh's own winding, because the negative scale
            // flips it once more.
            if (sign > 0)
            {
                sb.Append(string.Format("f {3}/{4}/{5} {0}/{1}/{2} {6}/{7}/{8}\n",
                    i1, uv1, n1, i2, uv2, n2, i3, uv3, n3));
            }
            else
            {
                sb.Append(string.Format("f {3}/{4}/{5} {0}/{1}/{2} {6}/{7}/{8}\n",
                    i3, uv3, n3, i2, uv2, n2, i1, uv1, n1));
            }
        }

        // Only the merged counts are added, since those are the lines actually written to the
        // file.
        vertexOffset += verts.Count;
        normalOffset += normals.Count;
        uvOffset += uvs.Count;

        sw.Write(sb.ToString());
    }

    /// <summary>
    /// Same merging writer for raw arrays and an explicit transform, with the caller giving the
    /// mirror sign; writes straight to the TextWriter.
    /// </summary>
    public static void MeshToFilePelverex(MaterialContainer mat, float sign, Vector3[] vertices, Vector3[] normals, Vector2[] uv, int[] triangles, Transform tr,
              Dictionary<string, MaterialContainer> materialList, int _suf, TextWriter sw, bool switchYZ, string useCustomMat, string fileName)
    {
        // The group name and comment come from the file name plus the suffix, since there is no
        // GameObject here.
        sw.Write(string.Format("\n#\n# {0}\n#\n\n", CUtility.Rename(fileName, _suf.ToString())));

        // Positions
        List<Vector3> verts = new List<Vector3>();
        int[] vertsIdxs = new int[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            int containsAt = Extensions.ContainsAp(verts, vertices[i]);

            // it does not contain the vert we're looking for
            if (containsAt < 0)
            {
                // Here the world-space position is what gets stored for the comparison, while the
                // lookup is made with the local one.
                Vector3 v = tr.TransformPoint(vertices[i]);
                verts.Add(v);
                if (!switchYZ)
                    sw.Write(string.Format("v {0} {1} {2}\n",
                        (-v.x).ToString("f3"), v.y.ToString("f3"), v.z.ToString("f3")));
                else
                {
                    sw.Write(string.Format("v {0} {1} {2}\n",
                        (v.x).ToString("f3"), (v.z).ToString("f3"), (v.y).ToString("f3")));
                }

                // get the last index
                containsAt = verts.Count - 1;
            }

            // update the tri
            vertsIdxs[i] = containsAt;
        }
        sw.Write(string.Format("# {0} vertices\n\n", verts.Count));

        // Normals
        List<Vector3> normalsarr = new List<Vector3>();
        int[] norIdxs = new int[vertices.Length];
        for (int i = 0; i < normals.Length; i++)
        {
            // does it?
            int containsAt = Extensions.ContainsAp(normalsarr, normals[i]);

            // it doesn't contain the vert we're looking for
            if (containsAt < 0)
            {
                Vector3 v = tr.localToWorldMatrix.MultiplyVector(normals[i]).normalized;
                normalsarr.Add(normals[i]);
                if (!switchYZ)
                    sw.Write(string.Format("vn {0} {1} {2}\n",
                        (-v.x).ToString("f3"), (v.y).ToString("f3"), (v.z).ToString("f3")));
                else
                {
                    sw.Write(string.Format("vn {0} {1} {2}\n",
                        (v.x).ToString("f3"), (v.z).ToString("f3"), (v.y).ToString("f3")));
                }
                // get the last index
                containsAt = normalsarr.Count - 1;
            }

            // update the tri
            norIdxs[i] = containsAt;
        }
        sw.Write(string.Format("# {0} normals\n\n", normalsarr.Count));

        // UVs
        float angle = mat != null ? MaterialsManager.GetMaterialAngle(mat) : 0f;
        // A null material means an angle of 0, so UVs are only merged, not rotated.
        Vector2 p = new Vector2(0.5f, 0.5f);

        List<Vector3> uvarr = new List<Vector3>();
        int[] uvIdxs = new int[vertices.Length];
        for (int i = 0; i < uv.Length; i++)
        {
            Vector2 uv_h = uv[i];

            uv_h -= p;
            uv_h = CUtility.Rotate(uv_h, angle);
            uv_h += p;
            int containsAt = Extensions.ContainsAp(uvarr, uv_h);
            if (containsAt < 0)
            {
                uvarr.Add(uv_h);
                sw.Write(string.Format("vt {0} {1} 0.0000\n", (uv_h.x).ToString("f3"), (uv_h.y).ToString("f3")));

                // get the last index
                containsAt = uvarr.Count - 1;
            }

            // update the tri
            uvIdxs[i] = containsAt;
        }
        sw.Write(string.Format("# {0} texture coords\n\n", uvarr.Count));

        sw.Write("g {0}\n", CUtility.Rename(fileName, _suf.ToString()));

        //Control single materials for single objects
        if (materialList != null && mat != null)
        {
            // Material selection matches the MeshFilter overload; with no material, no usemtl line
            // is written and faces use the file's default.
            string matStr = string.Empty;
            bool matched = false;
            foreach (string matKey in materialList.Keys)
            {
                Material tM = (Material)materialList[matKey];
                if (tM.HasProperty("_MainTex") && mat.HasProperty("_MainTex") && tM.HasProperty("_Angle") && mat.HasProperty("_Angle") &&
                    (tM.color == mat.color)
                    && (tM.mainTexture == mat.mainTexture)
                    && (tM.mainTextureOffset == mat.mainTextureOffset)
                    && (MaterialsManager.GetMaterialScale(tM, "_MainTex") == MaterialsManager.GetMaterialScale(mat, "_MainTex"))
                    && (tM.GetFloat("_Angle") == mat.GetFloat("_Angle")))
                {
                    matStr = matKey;
                    matched = true;

                    sw.Write("\n");
                    if (!string.IsNullOrEmpty(useCustomMat))
                    {
                        matStr = useCustomMat;
                    }

                    sw.Write("usemtl {0}{1}", matStr, "\n");
                    sw.Write("usemap {0}{1}", matStr, "\n");
                }
            }

            if (!matched)
            {
                matStr = string.Format("{0}_mtl{1}", mat.name, GlobalMatIdx);
                if (!materialList.ContainsKey(matStr))
                {
                    materialList.Add(matStr, mat);
                }
                else
                {
                    matStr = matStr + _suf;
                    materialList.Add(matStr, mat);
                }

                sw.Write("\n");
                if (!string.IsNullOrEmpty(useCustomMat))
                {
                    matStr = useCustomMat;
                }

                sw.Write("usemtl {0}{1}", matStr, "\n");
                sw.Write("usemap {0}{1}", matStr, "\n");
            }
        }

        // The corner order rule is the same as in the MeshFilter overload: 2,1,3 for a positive
        // sign and 2,3,1 for a negative one.
        for (int i = 0; i < triangles.Length; i += 3)
        {
            int i1 = vertsIdxs[triangles[i]] + 1 + vertexOffset;
            int i2 = vertsIdxs[triangles[i + 1]] + 1 + vertexOffset;
            int i3 = vertsIdxs[triangles[i + 2]] + 1 + vertexOffset;

            int n1 = norIdxs[triangles[i]] + 1 + normalOffset;
            int n2 = norIdxs[triangles[i + 1]] + 1 + normalOffset;
            int n3 = norIdxs[triangles[i + 2]] + 1 + normalOffset;

            int uv1 = uvIdxs[triangles[i]] + 1 + uvOffset;
            int uv2 = uvIdxs[triangles[i + 1]] + 1 + uvOffset;
            int uv3 = uvIdxs[triangles[i + 2]] + 1 + uvOffset;

            if (sign > 0f)
            {
                sw.Write(string.Format("f {3}/{4}/{5} {0}/{1}/{2} {6}/{7}/{8}\n",
                    i1, uv1, n1, i2, uv2, n2, i3, uv3, n3));
            }
            else
            {
                sw.Write(string.Format("f {3}/{4}/{5} {0}/{1}/{2} {6}/{7}/{8}\n",
                    i3, uv3, n3, i2, uv2, n2, i1, uv1, n1));
            }
        }

        // Offsets move on by the merged counts so a following mesh in the same file lines up.
        vertexOffset += verts.Count;
        normalOffset += normalsarr.Count;
        uvOffset += uvarr.Count;
    }

    /// <summary>
    /// Each read increments the counter first, so the first value after a reset to 0 is 1.
    /// </summary>
    private static int GlobalMatIdx { get { return ++matIdx; } }

    /// <summary>
    /// Writes one mesh in local coordinates, with no transform applied, as used for the
    /// deduplicated per-object files; it does not change the shared offsets.
    /// </summary>
    public static void LocalMeshToFilePelverex(MeshFilter mf, Dictionary<string, MaterialContainer> materialList, TextWriter sw)
    {
        Mesh m = mf.sharedMesh;
        Material mat = mf.GetComponent<Renderer>().sharedMaterial;

        // The group is named after the renamed object name, so identical meshes on objects with
        // the same name produce identical files.
        sw.WriteLine("g {0}", Rename(mf.name));

        //positions
        for (int i = 0; i < m.vertices.Length; i++)
        {
            // Only x is negated; position, rotation and scale of the object are left out because
            // data.xml stores them separately.
            Vector3 v = m.vertices[i];
            sw.Write(string.Format("v {0} {1} {2}\n", -v.x, v.y, v.z));
        }
        sw.Write(string.Format("# {0} vertices\n\n", m.vertices.Length));

        //normals
        for (int i = 0; i < m.normals.Length; i++)
        {
            Vector3 v = m.normals[i];
            sw.Write(string.Format("vn {0} {1} {2}\n", -v.x, v.y, v.z));
        }
        sw.Write(string.Format("# {0} normals\n\n", m.normals.Length));

        //uvs
        Vector2 texScale = MaterialsManager.GetMaterialScale(mat, "_MainTex");
        // Here the UV is rotated first and the scale applied afterwards: uv (1, 0) with angle 0
        // and scale (2, 3) is written as "vt 2 0".
        float angle = MaterialsManager.GetMaterialAngle(mat);
        Vector2 p = new Vector2(0.5f, 0.5f);
        for (int i = 0; i < m.uv.Length; i++)
        {
            Vector2 v = m.uv[i];
            v -= p;
            v = CUtility.Rotate(v, angle);
            v += p;

            sw.Write(string.Format("vt {0} {1} 0.0000\n", v.x * texScale.x, v.y * texScale.y));
        }
        sw.Write(string.Format("# {0} texture coords\n\n", m.uv.Length));

        // Faces use one shared index for position, UV and normal, plus the current offsets, with
        // corners in the order 2,1,3.
        int[] triangles = m.triangles;
        for (int i = 0; i < triangles.Length; i += 3)
        {
            sw.Write(string.Format("f {1}/{1}/{1} {0}/{0}/{0} {2}/{2}/{2}\n",
                triangles[i] + 1 + vertexOffset, triangles[i + 1] + 1 + normalOffset, triangles[i + 2] + 1 + uvOffset));
        }
    }

    /// <summary>
    /// Writes one "newmtl" block per material and saves textures as PNG files next to the .mtl,
    /// naming each file from a hash of its name and a counter.
    /// </summary>
    private static void MaterialsToFilePelverex(Dictionary<string, MaterialContainer> materialList, string folder, string filename)
    {
        Dictionary<string, Texture2D> writtenTextures = new Dictionary<string, Texture2D>();
        // The counter restarts for every .mtl, so each run numbers its texture names from 1 again.
        suffix = 0;
        // FileMode.Append adds to an existing .mtl of the same name, which lets separate exports
        // into one folder share a material file.
        using (FileStream fs = new FileStream(folder + Path.DirectorySeparatorChar + filename + ".mtl", FileMode.Append))
        using (TextWriter sw = new StreamWriter(fs, new UTF8Encoding()))
        {
            foreach (KeyValuePair<string, MaterialContainer> kvp in materialList)
            {
                sw.WriteLine("");

                sw.WriteLine("newmtl {0}", kvp.Key);
                // A material whose name contains "glass" gets the inverse of its color as diffuse
                // and its alpha as opacity; color (0.2, 0.4, 1, 0.3) gives "Kd 0.8 0.6 0", d 0.3
                // and Tr 0.7.
                if (kvp.Value.name.Contains("glass"))
                {
                    sw.WriteLine("Kd  {0} {1} {2}", 1 - kvp.Value.color.r, 1 - kvp.Value.color.g, 1 - kvp.Value.color.b);
                    sw.WriteLine("Ks  0.7 0.7 0.7");
                    sw.WriteLine("Ni 1.6");
                    sw.WriteLine("d  " + Mathf.Max(kvp.Value.color.a, 0.0001f));
                    // Tr is kept between 0.001 and 0.999, so a fully opaque glass still gets Tr
                    // 0.001.
                    sw.WriteLine("Tr  " + Mathf.Clamp(Mathf.Max(1 - kvp.Value.color.a, 0.0001f), 0.001f, 0.999f));
                    // Lines starting with # are comments to MTL readers, so these extra parameters
                    // are ignored by readers that do not look for them.
                    sw.WriteLine("#CORONA reflectFresnel 1.98");
                    sw.WriteLine("#CORONA refract {0} {0} {0}", 1 - kvp.Value.color.a);
                }
                else if (kvp.Value.name.Contains("mirror"))
                {
                    // Mirror materials get the inverted color, a fixed specular and index of
                    // refraction, and no opacity lines.
                    sw.WriteLine("Kd  {0} {1} {2}", 1 - kvp.Value.color.r, 1 - kvp.Value.color.g, 1 - kvp.Value.color.b);
                    sw.WriteLine("Ks  0.7 0.7 0.7");
                    sw.WriteLine("Ni 1.6");
                    sw.WriteLine("#CORONA reflectFresnel 10");
                }
                else
                {
                    sw.WriteLine("Ns  10.0000");
                    sw.WriteLine("Ni  1.5000");

                    // Render queue 3000 is Unity's Transparent queue; only those materials take
                    // opacity from alpha, so alpha 0.25 gives d 0.25 and Tr 0.75, while every
                    // other queue writes d 1 and Tr 1.
                    if (kvp.Value.renderQueue != 3000)
                    {
                        sw.WriteLine("d  1");
                        sw.WriteLine("Tr  1");
                    }
                    else
                    {
                        sw.WriteLine("d  {0}", Mathf.Max(kvp.Value.color.a, 0.0001f));
                        sw.WriteLine("Tr  {0}", Mathf.Max(1 - kvp.Value.color.a, 0.0001f));
                    }

                    sw.WriteLine("Tf  1.0000 1.0000 1.0000");
                    sw.WriteLine("illum 2");
                    // A material without _Color is written with white diffuse.
                    if (kvp.Value.HasProperty("_Color"))
                    {
                        sw.WriteLine("Kd  {0} {1} {2}", kvp.Value.color.r, kvp.Value.color.g, kvp.Value.color.b);
                    }
                    else
                    {
                        sw.WriteLine("Kd  1.0 1.0 1.0");
                    }

                    if (kvp.Value.HasProperty("_MainTex"))
                    {
                        // Only textures that are Texture2D can be encoded, so other texture types
                        // get no map_Kd line.
                        Texture2D mText = kvp.Value.GetTexture("_MainTex") as Texture2D;
                        if (mText != null)
                        {
                            string filePath = kvp.Value.mainTexture.name;

                            // A texture already saved in this call reuses its earlier file name,
                            // so two materials with one texture share one PNG.
                            if (writtenTextures.ContainsValue(mText))
                            {
                                foreach (KeyValuePair<string, Texture2D> pair in writtenTextures)
                                {
                                    if (pair.Value == mText)
                                    {
                                        filePath = pair.Key;
                                    }
                                }
                            }
                            else
                            {
                                // A texture with an empty name falls back to the material name
                                // before hashing.
                                if (string.IsNullOrEmpty(filePath)){
                                    filePath = kvp.Value.name ;
                                }
                                // The counter makes the name unique within this .mtl even when two
                                // textures have the same name.
                                filePath = CEncrypt.Md5Sum(string.Format("{0}_{1}", filePath, ++suffix));
                                // An existing PNG of the same name is not rewritten; because the
                                // counter restarts each call, a later export of the same textures
                                // in the same order produces the same names and skips writing
                                // them.
                                if (!File.Exists(folder + "/" + filePath + ".png"))
                                {
                                    try
                                    {
                                        using (Stream wr = new FileStream(folder + "/" + filePath + ".png", FileMode.OpenOrCreate, FileAccess.Write))
                                        {
                                            byte[] bytes = mText.EncodeToPNG();
                                            wr.Write(bytes, 0, bytes.Length);
                                            wr.Close();
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Debug.Log(ex.ToString());
                                    }
                                }

                                // The texture is recorded even when encoding failed, so later
                                // materials refer to the same name.
                                writtenTextures.Add(filePath, mText);
                            }

                            // The map refers to the PNG by name only, relative to the .mtl's
                            // folder.
                            sw.Write("map_Kd {0}.png", filePath);
                        }
                    }


                }

                sw.Write("\n\n\n");
            }
        }
    }

    /// <summary>
    /// Splits an object's mesh into one new object per submesh, each holding only the vertices its
    /// triangles use; the new objects are added to tempObjs and their filters returned.
    /// </summary>
    private static List<MeshFilter> Separate(GameObject go)
    {
        List<MeshFilter> objs = new List<MeshFilter>();

        Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;

        // Submesh m must have a matching entry in the renderer's shared materials, since that slot
        // is read by index below.
        for (int m = 0; m < mesh.subMeshCount; m++)
        {
            int[] triangles = mesh.GetTriangles(m);

            List<int> npaTriangles = new List<int>();
            List<Vector3> npaVertices = new List<Vector3>();
            List<Vector2> npaUVs = new List<Vector2>();
            List<Vector3> npaNormals = new List<Vector3>();
            Dictionary<int, int> vertsDict = new Dictionary<int, int>();

            int curIndex;

            // vertsDict maps an old vertex index to its new one; triangles [5,7,9, 7,9,11] give
            // new vertices from 5, 7, 9 and 11 as 0 to 3 and triangles [0,1,2, 1,2,3].
            for (int i = 0; i < triangles.Length; i++)
            {
                curIndex = triangles[i];
                if (vertsDict.ContainsKey(curIndex))
                    npaTriangles.Add(vertsDict[curIndex]);
                else
                {
                    npaVertices.Add(mesh.vertices[curIndex]);
                    int verCount = npaVertices.Count - 1;
                    npaNormals.Add(mesh.normals[curIndex]);
                    npaUVs.Add(mesh.uv[curIndex]);
                    npaTriangles.Add(verCount);
                    vertsDict.Add(curIndex, verCount);
                }
            }

            // The counter in the name keeps split objects from different sources distinct.
            var newObj = CreateGo(npaTriangles, npaVertices, npaNormals, npaUVs);
            newObj.name = go.name + "_subm_" + m + "_" + (++suffix);
            newObj.transform.position = go.transform.position;
            newObj.transform.rotation = go.transform.rotation;
            // The new object has no parent, so copying lossyScale into localScale gives it the
            // source's world scale.
            newObj.transform.localScale = go.transform.lossyScale;
            // Each piece gets the material of its own submesh.
            newObj.GetComponent<Renderer>().sharedMaterial = go.GetComponent<Renderer>().sharedMaterials[m];

            objs.Add(newObj.GetComponent<MeshFilter>());

            tempObjs.Add(newObj);
        }
        return objs;
    }

    /// <summary>
    /// Builds a parentless GameObject with a new mesh from the given arrays and a MeshRenderer
    /// using a new "Diffuse" material.
    /// </summary>
    private static GameObject CreateGo(List<int> indices, List<Vector3> verts, List<Vector3> normals, List<Vector2> uvs)
    {
        var go = new GameObject();
        var m = new Mesh();
        m.vertices = verts.ToArray();
        m.normals = normals.ToArray();
        m.uv = uvs.ToArray();
        m.triangles = indices.ToArray();
        // RecalculateNormals replaces the normals copied in just before, so the new mesh's normals
        // are computed from its triangles.
        m.RecalculateNormals();
        m.RecalculateBounds();

        var mf = go.AddComponent<MeshFilter>();
        mf.mesh = m;

        var mr = go.AddComponent<MeshRenderer>();
        // This placeholder material is replaced by Separate straight after creation.
        mr.material = new Material(Shader.Find("Diffuse"));

        return go;
    }
    #endregion
    /// <summary>
    /// Counter behind GlobalMatIdx, reset to 0 at the start of the floor-plan export.
    /// </summary>
    private static int matIdx = 0;

    /// <summary>
    /// Shared counter used for split-object names and texture file names; MaterialsToFilePelverex
    /// and ExportWholeSelectionToSinglePelverex reset it.
    /// </summary>
    private static int suffix = 0;
}
