/*
 * Turns one Unity mesh object into LuxCore-style scene text plus an ASCII PLY geometry file. The
 * constructor reads the mesh arrays, transform and material settings on the calling thread through
 * Prepare. It then starts a background thread running Export, which keeps the mesh whole or, for
 * mesh lights with more than 128 triangle indices, splits it into compact chunks. For each piece,
 * WriteData writes a PLY file, builds a material block and appends an object block to a shared
 * StringBuilder. Callers poll IsDone and only then read result.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using System.Threading;

namespace Rendering
{
    public class ExportToPLY
    {
        /// <summary>
        /// One exportable piece of geometry with its own vertex, normal, UV and index arrays, its
        /// surface area, and the name suffix, object name and material names used when its scene
        /// entries are written.
        /// </summary>
        class subContainer
        {
            public float area;
            public Vector3[] vertices;
            public Vector3[] normals;
            public Vector2[] uvs;
            public int[] triangles;
            public string matName;
            public string suf;
            public string goName;
            public string matAlias;

            public subContainer()
            {

            }

            /// <summary>
            /// Takes the mesh's own arrays as they are, without remapping, and computes the total
            /// triangle area from them.
            /// </summary>
            public subContainer(Mesh ms)
            {
                vertices = ms.vertices;
                normals = ms.normals;
                uvs = ms.uv;
                triangles = ms.triangles;
                area = FUtilities.CalcAreaOfTriangles(triangles, vertices);
            }
        }

        /// <summary>
        /// Pieces filled by Export and written in list order; it holds one entry for an unsplit
        /// mesh, or one per chunk.
        /// </summary>
        List<subContainer> subElements = new List<subContainer>();
        

        /// <summary>
        /// Text built by the worker thread; it is empty until Export creates the builder, so read
        /// it after IsDone is true.
        /// </summary>
        public string result
        {
            get
            {
                if (resultSB != null)
                    return resultSB.ToString();
                return string.Empty;
            }
        }
        public bool IsEnv { get { return go.name.Contains("VrayEnv"); } }

        string resultPath;
        string suf;
        string goName;
        string t_name;
        string t_extension;
        string appDataPath;

        string matAlias;
        string matName;

        GameObject go;
        StringBuilder resultSB;
        Mesh ms;
        Material mat;
        Vector2 textureOffset;
        Vector2 materialScale;
        Color matColor;

        bool cameraOverFloorHeight;
        bool hasTexture;
        bool isCeil;
        bool isMeshLight;
        byte[] tex_in_bytes;
        float totalArea;
        float angle;
        int goLayer;
        int ceilLayer;
        int trianglesCount;

        Renderer mr;
        BulbContainer bulb;
        SurfacedObject pobj;
        MeshMatConfig mmc;
        Matrix4x4 localToWorld;
        Vector3[] vertices;
        Vector3[] normals;
        Vector2[] uvs;
        int[] triangles;



        /// <summary>
        /// Written as the transformation of every object; vertices are already moved into world
        /// space by TransformLocalPointToLux, so the scene must not move them again.
        /// </summary>
        string zeroTransformation = "1.000000000000000 0.000000000000000 0.000000000000000 0.000000000000000 " +
                                    "0.000000000000000 1.000000000000000 0.000000000000000 0.000000000000000 " +
                                    "0.000000000000000 0.000000000000000 1.000000000000000 0.000000000000000 " +
                                    "0.000000000000000 0.000000000000000 0.000000000000000 1.000000000000000";

        /// <summary>
        /// Lazily loaded template text keyed by shader file name without extension; it stays null
        /// until a folder with at least one .luxsh file is found.
        /// </summary>
        Dictionary<string, string> luxcoreMaterials;

        /// <summary>
        /// Set true either at once when the mesh has nothing to export, or by the worker when all
        /// pieces are written.
        /// </summary>
        public bool IsDone { get; private set; }

        public ExportToPLY(GameObject _g, string _resultPath, string _suf, bool _cameraOverFloorHeight)
        {
            go = _g;
            isCeil = go.layer == LayerMask.NameToLayer("ceil");

            localToWorld = go.transform.localToWorldMatrix;
            // Without a MeshFilter the constructor stops before Prepare and before starting the
            // worker.
            if (go.GetComponent<MeshFilter>() == null) return;
            ms = go.GetComponent<MeshFilter>().sharedMesh;
            mat = go.GetComponent<Renderer>().sharedMaterial;
            matName = mat.name;

            resultPath = _resultPath;
            suf = _suf;
            // Cached here because Unity API values are read on the main thread, while the shader
            // folder is looked up later from the worker thread.
            appDataPath = Application.dataPath;            
            goName = CUtility.Rename("n_" + go.name, suf);
            cameraOverFloorHeight = _cameraOverFloorHeight;

            // Prepare copies everything the worker needs; a null vertex array afterwards means an
            // empty mesh or no triangles, so no thread is started.
            Prepare();
            if (vertices == null)
            {
                IsDone = true;
                return;
            }

            // Export runs only on the copied arrays and cached fields, so the order
            // Prepare-then-start matters: the thread must see the filled fields.
            Thread thr = new Thread(Export);
            thr.Start();
        }

        /// <summary>
        /// Gathers mesh data, material settings, the parent bulb, the surfaced object and its
        /// mesh-material config; it leaves vertices null when there is nothing to export.
        /// </summary>
        void Prepare()
        {
            // Returning before vertices is assigned is what signals the constructor to finish
            // immediately.
            if (ms == null || ms.vertices.Length == 0) return;            
            trianglesCount = ms.triangles.Length;
            if (trianglesCount <= 0) return;

            MaterialContainer matcont = MaterialBrokerStatic.SharedMaterialContainer(go.GetComponent<Renderer>());
            mr = go.GetComponent<Renderer>();
            bulb = go.GetComponentInParent<BulbContainer>();
            pobj = CUtility.GetPOPObject(go) as SurfacedObject;
            if (pobj != null)
            {
                mmc = CUtility.GetMeshMatConfig(pobj, mr);
            }
            // Without a material container the rotation angle is 0 and the texture offset, scale,
            // color and alias keep their default values.
            angle = matcont != null ? MaterialsManager.GetMaterialAngle(matcont) : 0;
            if (matcont != null)
            {
                textureOffset = matcont.mainTextureOffset;
                materialScale = MaterialsManager.GetMaterialScale(matcont, "_MainTex");
                matColor = matcont.color;
                hasTexture = matcont.mainTexture != null;
                matAlias = MaterialsManager.GetMaterialTypeAlias(matcont);
            }
            vertices = ms.vertices;
            normals = ms.normals;
            triangles = ms.triangles;
            uvs = ms.uv;
            isMeshLight = MaterialsManager.IsMeshLight(go);
        }

        void Export()
        {
            // Float values are formatted with {0} in several places, so the invariant culture
            // keeps a dot as the decimal separator whatever the system locale is.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            // The field trianglesCount counts indices, not triangles; for example 129 indices (43
            // triangles) already take the split path.
            if (isMeshLight && trianglesCount > 128)
            {
                // Chunk building indexes uvs by vertex, so a missing or short UV array is replaced
                // with zeros of the vertex count.
                if (uvs.Length != vertices.Length)
                {
                    uvs = new Vector2[vertices.Length];
                }

                List<subContainer> subconteiners = new List<subContainer>();


                float total_area = 0;
                // This local counts triangles and hides the field of the same name for the rest of
                // the block.
                int trianglesCount = triangles.Length / 3;
                int K = 128;
                // Evens out chunk sizes: for 300 triangles, 300/128 gives 3 chunks, then K becomes
                // ceil(300/3) = 100, so each chunk gets 100 triangles instead of 128, 128 and 44.
                int SubTasksCount = Mathf.CeilToInt(((float)trianglesCount / (float)K));
                K = Mathf.CeilToInt((float)trianglesCount / (float)SubTasksCount);
                for (int taskId = 0; taskId < SubTasksCount; taskId++)
                {
                    // The last chunk may be smaller; for 250 triangles, 2 chunks with K = 125 give
                    // sizes 125 and 125.
                    int taskSize = Mathf.Min(trianglesCount - taskId * K, K);
                    int taskStart = taskId * K;
                    int[] _tris = CUtility.SubArray(triangles, taskStart * 3, taskSize * 3);
                    List<Vector3> _vertices = new List<Vector3>();
                    List<Vector3> _normals = new List<Vector3>();
                    List<Vector2> _uvs = new List<Vector2>();
                    // Maps an original vertex index to its position in this chunk's arrays, so a
                    // vertex shared by several triangles is copied once and the chunk's indices
                    // start from 0.
                    Dictionary<int, int> newIndices = new Dictionary<int, int>();
                    for (int t = 0; t < _tris.Length; t++)
                    {
                        int index = _tris[t];
                        if (newIndices.ContainsKey(index))
                        {
                            _tris[t] = newIndices[index];
                        }
                        else
                        {
                            _vertices.Add(vertices[index]);
                            _normals.Add(normals[index]);
                            _uvs.Add(uvs[index]);

                            _tris[t] = _vertices.Count - 1;
                            newIndices.Add(index, _tris[t]);
                        }
                    }
                    // Area is measured on the remapped indices and compact vertices, which give
                    // the same triangles as the original mesh.
                    float subArea = FUtilities.CalcAreaOfTriangles(_tris, _vertices.ToArray());

                    total_area += subArea;
                    subContainer s = new subContainer
                    {
                        area = subArea,
                        vertices = _vertices.ToArray(),
                        normals = _normals.ToArray(),
                        uvs = _uvs.ToArray(),
                        triangles = _tris,
                        suf = suf + string.Format("_{0}", taskId),
                        goName = goName + string.Format("_{0}", taskId),
                        matAlias = matAlias,
                        matName = matName
                    };
                    subconteiners.Add(s);
                }
                // Each chunk carries its own suffix and object name ending in _taskId, so its PLY
                // file and material names differ from the other chunks.
                subElements.AddRange(subconteiners);
                totalArea = total_area;
            }
            else
            {
                subContainer sub = new subContainer
                {
                    area = FUtilities.CalcAreaOfTriangles(triangles, vertices),
                    vertices = vertices,
                    normals = normals,
                    uvs = uvs,
                    triangles = triangles,
                    suf = suf,
                    goName = goName,
                    matAlias = matAlias,
                    matName = matName
                };
                subElements.Add(sub);
            }
            
            // The builder is created only after all pieces exist, so result stays empty while
            // splitting is in progress.
            resultSB = new StringBuilder();
            for (int i = 0; i < subElements.Count; i++)
            {             
                // Each piece gets its share of the total area as a light factor; chunks of area 2,
                // 1 and 1 get 0.5, 0.25 and 0.25 of the light power.
                WriteData(resultPath, subElements[i], subElements[i].area / totalArea);
            }
            IsDone = true;
        }        

        /// <summary>
        /// Writes one piece: the material text, the PLY file, then the object block that references
        /// both, with the material text appended after the object block.
        /// </summary>
        void WriteData(string workPath, subContainer _cont, float areaCof)
        {
            string material;
            string mat_name = WriteMaterial(_cont, workPath, out material, areaCof);
            string path_to_ply = WritePLY(workPath, _cont.goName, _cont.vertices, _cont.normals, _cont.uvs, _cont.triangles, angle);            
            int cameraInvisibility = 0;
            // Uses the whole object's name and layer, so every chunk of one object gets the same
            // camera visibility.
            if (goName.Contains("vraysliced") || (isCeil && cameraOverFloorHeight))
                cameraInvisibility = 1;
            
            // The PLY entry holds only the file name, so the scene file is expected to sit in the
            // same folder as the PLY files.
            WriteElement(_cont.goName, "scene.objects", _cont.goName, new Dictionary<string, object>
            {
                { "material", "\"" + mat_name + "\"" },
                { "camerainvisible", cameraInvisibility },
                { "transformation", zeroTransformation },
                { "ply", "\"" + Path.GetFileName(path_to_ply) + "\"" }
            });

            resultSB.AppendLine(material);
        }

        /// <summary>
        /// Writes an optional comment header, then one prefix.name.key = value line per entry, in
        /// the dictionary's enumeration order; values are written as given, so quoting is the
        /// caller's job.
        /// </summary>
        void WriteElement(string preline, string prefix, string name, Dictionary<string, object> fields)
        {
            if (!string.IsNullOrEmpty(preline))
                resultSB.AppendLine("\n#---------------- " + preline);
            foreach (KeyValuePair<string, object> kvp in fields)
                resultSB.AppendLine(String.Format("{0}.{1}.{2} = {3}", prefix, name, kvp.Key, kvp.Value));
        }

        /// <summary>
        /// Loads every .luxsh template on the first call that finds the folder; while the folder is
        /// missing or empty the cache stays null and later calls look again.
        /// </summary>
        string GetVrayMaterialByTypeByMatName(string matName)
        {
            if (luxcoreMaterials == null)
            {
                // The folder is searched in the parent directory of Application.dataPath.
                string assets = Path.GetDirectoryName(appDataPath);
                string shadersFolder = Path.Combine(assets, "LuxcoreShaders");
                Debug.Log("Try init luxcore shaders from " + shadersFolder);

                if (!Directory.Exists(shadersFolder))
                {                    
                    return string.Empty;
                }

                string[] files = Directory.GetFiles(shadersFolder, "*.luxsh");
                if (files == null || files.Length == 0)
                    return string.Empty;

                luxcoreMaterials = new Dictionary<string, string>();
                foreach (var file in files)
                {
                    // Material name equals filename without extension
                    // "mirror.luxsh" -> "mirror"
                    try
                    {
                        // A read error, or a second file with the same name, lands in the catch,
                        // is logged and skipped, leaving the other templates loaded.
                        luxcoreMaterials.Add(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file));
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("Error read shader file " + file + ", ex: " + ex.Message);
                        continue;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the material name and gives the full material text through material;
        /// intencityKof scales the light power so that split chunks share it.
        /// </summary>
        string WriteMaterial(subContainer _cont, string workpath, out string material, float intencityKof = 1.0f)
        {
            string mat_name = CUtility.Rename("m_" + _cont.matName, _cont.suf);
            string diffuse;
            string texture;
            string color;
            string textureName;
            diffuse = WriteTexture(_cont, workpath, out texture, out color, out textureName);
            string actualMatType = GetMaterialType(_cont);
            // Default power used when neither a bulb nor a surfaced object supplies one.
            float bulbIntensity = 710;
            int color_temperature = -1;

            bool enable_light = true;
            // A parent bulb takes precedence over the surfaced object; its light counts as on only
            // above an intensity of 0.4.
            if (bulb != null)
            {
                bulbIntensity = bulb.intensity;
                enable_light = bulbIntensity > 0.4f;
            }
            else if(pobj != null)
            {
                var setup = pobj.LightSettingsData;
                // With a Kelvin color type the temperature drives the light color, so the base
                // color passed on is replaced by white.
                if (setup != null && 
                    setup.ColorType == LightColorType.Kelvins)
                {
                    color_temperature = setup.Temperature;
                    color = "1 1 1";
                }                
                // The general enable option is read first; with a mesh-material config, the per-id
                // light coefficient is applied and, when there is no setup or light source, the
                // per-id enable option overrides it.
                enable_light = pobj.GetOptionEnableLight(true, "");
                if(mmc != null)
                {
                    bulbIntensity = pobj.GetOptionLightCoef(bulbIntensity, mmc.id);
                    if (setup == null || setup.lightSource == null)
                        enable_light = pobj.GetOptionEnableLight(true, mmc.id);
                }
            }
            // A disabled light keeps its material but writes zero power.
            if (!enable_light)
                bulbIntensity = 0;

            // A template result is used as is, with the texture block placed before it; only
            // without one is the material built below.
            string material_output = CreateMaterialFromLuxcoreMaterials(mat_name, diffuse, color, texture, color_temperature.ToString(), (bulbIntensity * intencityKof).ToString());
            if (!string.IsNullOrEmpty(material_output))
            {
                material = "\n" + material_output;
                if (!string.IsNullOrEmpty(texture))
                    material = texture + "\n\n" + material;
                return mat_name;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("\n#------- " + mat_name);
            sb.AppendLine();
            sb.AppendLine(texture);
            sb.AppendLine();
            sb.AppendLine("scene.materials." + mat_name + ".type = \"" + actualMatType + "\"");
            bool applyDiffuse = true;
            // The alias picks extra parameters; an alias not listed falls through with only the
            // type line and the diffuse texture.
            switch (_cont.matAlias)
            {
                // Glass gets fixed refraction settings, reflection from the material color and
                // white transmission, and no diffuse texture.
                case "glass":
                    sb.AppendLine(String.Format("scene.materials.{0}.cauchyc = {1}", mat_name, 0.8f));
                    sb.AppendLine("scene.materials." + mat_name + ".kr = " + ColorToSC(matColor, "f6", false));
                    sb.AppendLine("scene.materials." + mat_name + ".kt = 1.0 1.0 1.0");
                    sb.AppendLine("scene.materials." + mat_name + ".ioroutside = 1.0");
                    sb.AppendLine("scene.materials." + mat_name + ".iorinside = 1.5");
                    applyDiffuse = false;
                    break;
                // Emission uses the material color and the scaled power; when the power is about
                // zero, gain and efficiency are zeroed too.
                case "selfluminous":
                    string gain = "1 1 1";
                    float eff = 1e-3f;
                    if (Extensions.Approximately(bulbIntensity, 0f, 1e-6f))
                    {
                        gain = "0 0 0";
                        eff = 0;
                    }
                    sb.AppendLine("scene.materials." + mat_name + ".emission = " + ColorToSC(matColor, "f6", false));
                    sb.AppendLine(String.Format("scene.materials.{0}.emission.power = {1}", mat_name, bulbIntensity));
                    sb.AppendLine(String.Format("scene.materials.{0}.emission.gain = {1}", mat_name, gain));
                    sb.AppendLine(String.Format("scene.materials.{0}.emission.efficency = {1}", mat_name, eff));
                    applyDiffuse = false;
                    break;
                // These aliases add nothing beyond the type line chosen by GetMaterialType.
                case "glossy":
                case "mirror":
                case "matt":
                case "reflective":
                case "polished":
                case "semigloss":
                case "satin":
                case "chrome":
                case "brushed":

                    break;
            }
            // The diffuse link is written only when a texture block exists, because kd names that
            // texture.
            if (applyDiffuse && !string.IsNullOrEmpty(texture))
            {
                sb.AppendLine("scene.materials." + mat_name + ".kd = \"" + diffuse + "\"");
            }
            material = sb.ToString();

            return mat_name;
        }

        /// <summary>
        /// Returns the texture name when a texture block is built, otherwise the color string "r g
        /// b"; texture receives the block text.
        /// </summary>
        string WriteTexture(subContainer _cont, string workPath, out string texture, out string color, out string textureName)
        {
            texture = "";
            textureName = "";
            var c = matColor;
            color = String.Format("{0} {1} {2}", c.r, c.g, c.b);
            // Without image bytes no texture block is made, texture stays empty and the caller
            // falls back to the plain color.
            if (tex_in_bytes == null) return color;

            textureName = CUtility.Rename("diffuse_" + _cont.matName, suf);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("\n#------- " + textureName);
            if (!hasTexture)
            {
                sb.AppendLine("scene.textures." + textureName + ".type = \"constfloat3\"");
                sb.AppendLine("scene.textures." + textureName + ".value = " + ColorToSC(c, "f6", false));
            }
            else
            {                
                // The image is written beside the PLY files, and only its file name goes into the
                // scene text.
                string path_to_texture = Path.Combine(workPath, t_name + t_extension);                
                try
                {
                    // A failed write is ignored, and the block still names the file.
                    File.WriteAllBytes(path_to_texture, tex_in_bytes);                    
                }
                catch (Exception)
                {                    
                }
                sb.AppendLine("scene.textures." + textureName + ".type = \"imagemap\"");
                sb.AppendLine("scene.textures." + textureName + ".file = " + Path.GetFileName(path_to_texture));
            }
            // Scale and offset are written for both constant and image textures.
            sb.AppendLine("scene.textures." + textureName + ".mapping.type = \"uvmapping2d\"");
            sb.AppendLine("scene.textures." + textureName + ".mapping.uvscale = " + VectorToSC(materialScale, "f6"));
            var offset = textureOffset;
            // The v offset is negated to match WritePLY, which writes every v coordinate negated.
            offset.y *= -1;
            sb.AppendLine("scene.textures." + textureName + ".mapping.uvdelta = " + VectorToSC(offset, "f6"));
            texture = sb.ToString();

            return textureName;
        }

        /// <summary>
        /// Maps the material alias to a renderer material type; null or unknown aliases fall to
        /// "matte".
        /// </summary>
        string GetMaterialType(subContainer subContainer)
        {
            switch (subContainer.matAlias)
            {
                case "glossy":
                    return "glossy2";
                case "mirror":
                    return "mirror";
                case "matt":
                    return "matte";
                case "reflective":
                    return "metal2";
                case "polished":
                    return "carpaint";
                case "semigloss":
                    return "glossy2";
                case "satin":
                    return "glossy2";
                case "chrome":
                    return "carpaint";
                case "brushed":
                    return "carpaint";
                case "glass": 
                    return "glass";
                case "frostedglass":
                    return "roughglass";
                case "tulle":
                    return "mattetranslucent";
                case "selfluminous":     // Light                    
                    return "matte";
                default:
                    return "matte";
            }
        }

        /// <summary>
        /// Writes r g b, or r g b a when alpha is true, each with the given numeric format.
        /// </summary>
        string ColorToSC(Color c, string f = "f6", bool alpha = false)
        {
            if (!alpha)
                return string.Format("{0} {1} {2}", c.r.ToString(f), c.g.ToString(f), c.b.ToString(f));
            else
                return string.Format("{0} {1} {2} {3}", c.r.ToString(f), c.g.ToString(f), c.b.ToString(f), c.a.ToString(f));
        }

        /// <summary>
        /// Fills placeholders in a loaded template; a missing or empty template returns null, which
        /// makes WriteMaterial build the material itself.
        /// </summary>
        string CreateMaterialFromLuxcoreMaterials(string matName, string diffuse, string color, string texture, string temperature, string power)
        {
            string matcode = GetVrayMaterialByTypeByMatName(matName);
            if (string.IsNullOrEmpty(matcode))
                return null;
            var color_scale = "ColorScale_" + matName;
            // With a texture, the diffuse slot names the color-scale texture instead of the plain
            // diffuse name.
            if (!string.IsNullOrEmpty(texture))
            {
                diffuse = color_scale;
            }

            var gain = "1 1 1";
            var eff = "0.001";
            // Compares text, so only a power formatted exactly as "0" switches gain and efficiency
            // off.
            if (power.Equals("0"))
            {
                gain = "0 0 0";
                eff = "0";
            }

            // Every placeholder is replaced in each occurrence; those absent from the template are
            // left alone.
            return matcode.Replace("<<MAT_NAME>>", matName)
                          .Replace("<<DIFFUSE>>", diffuse)
                          .Replace("<<COLOR>>", color)
                          .Replace("<<TEXTURE>>", !string.IsNullOrEmpty(texture) ? texture : color) // if no texture - apply color
                          .Replace("<<COLOR_SCALE>>", color_scale)
                          .Replace("<<TEMPERATURE>>", temperature)
                          .Replace("<<POWER>>", power)
                          .Replace("<<GAIN>>", gain)
                          .Replace("<<EFFICENCY>>", eff);
        }

        /// <summary>
        /// Writes an ASCII PLY with position, normal and s/t per vertex and one triangle per face;
        /// normals must have at least as many entries as vertices.
        /// </summary>
        string WritePLY(string workPath, string goName, Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] triangles, float angle)
        {
            string path_to_ply = Path.Combine(workPath, goName + ".ply");

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("ply\n");
            sb.AppendFormat("format ascii 1.0\n");
            sb.AppendFormat("element vertex {0}\n", vertices.Length);
            sb.AppendFormat("property float x\n");
            sb.AppendFormat("property float y\n");
            sb.AppendFormat("property float z\n");
            sb.AppendFormat("property float nx\n");
            sb.AppendFormat("property float ny\n");
            sb.AppendFormat("property float nz\n");
            sb.AppendFormat("property float s\n");
            sb.AppendFormat("property float t\n");
            // Face count is the index count divided by 3; leftover indices past a full triple are
            // not counted.
            sb.AppendFormat("element face {0}\n", (triangles.Length / 3).ToString());
            // Each face line starts with its vertex count, here always 3.
            sb.AppendFormat("property list uchar uint vertex_indices\n");
            sb.AppendFormat("end_header\n");
            var uvCenter = new Vector2(0.5f, 0.5f);
            // Only a completely empty UV array is replaced with zeros; a non-empty one must match
            // the vertex count.
            if (uvs.Length == 0)
            {
                uvs = new Vector2[vertices.Length];
                for (int i = 0; i < uvs.Length; i++)
                    uvs[i] = Vector2.zero;
            }
            Vector2 uv;
            for (int i = 0; i < vertices.Length; ++i)
            {
                uv = uvs[i];
                // UVs are rotated around the texture center by the material angle, then v is
                // negated.
                uv -= uvCenter;
                uv = CUtility.Rotate(uv, angle);
                uv += uvCenter;
                sb.AppendFormat("{0} {1} {2} {3}\n",
                    TransformLocalPointToLux(vertices[i]),
                    TransformLocalDirectionToLux(normals[i]),
                    uv.x, -uv.y);
            }
            for (int i = 0; i < triangles.Length; i += 3)
            {
                // Swapping Y and Z mirrors the geometry, so indices are written in reverse order
                // to keep each face pointing the same way.
                sb.AppendFormat("3 {2} {1} {0}\n", triangles[i], triangles[i + 1], triangles[i + 2]);
            }

            // Any existing file with this name is replaced.
            File.WriteAllText(path_to_ply, sb.ToString());

            return path_to_ply;
        }

        /// <summary>
        /// Applies only the rotation part of the transform, so scale does not change normals; the
        /// output swaps Y and Z.
        /// </summary>
        string TransformLocalDirectionToLux(Vector3 v, string f = "f6")
        {
            var wv = localToWorld.rotation * v;
            return String.Format("{0} {1} {2}", wv.x.ToString(f), wv.z.ToString(f), wv.y.ToString(f));
        }

        /// <summary>
        /// Moves a mesh point into world space and writes it as x z y.
        /// </summary>
        string TransformLocalPointToLux(Vector3 v, string f = "f6")
        {
            var wv = localToWorld.MultiplyPoint3x4(v);
            return string.Format("{0} {1} {2}", wv.x.ToString(f), wv.z.ToString(f), wv.y.ToString(f));
        }

        /// <summary>
        /// Also writes x z y, the same axis swap used for points.
        /// </summary>
        string VectorToSC(Vector3 v, string f = "f6")
        {
            return string.Format("{0} {1} {2}", v.x.ToString(f), v.z.ToString(f), v.y.ToString(f));
        }

        /// <summary>
        /// UV vectors keep their u v order.
        /// </summary>
        string VectorToSC(Vector2 v, string f = "f6")
        {
            return string.Format("{0} {1}", v.x.ToString(f), v.y.ToString(f));
        }
    }
}
