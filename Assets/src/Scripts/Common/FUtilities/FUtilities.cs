/*
 * Static helpers for a Unity plan editor: data-URI and file byte conversion, key/value string
 * parsing, raycasts from the mouse onto the "MainPlane" layer, bounds and areas of meshes,
 * XZ-plane polygon and segment tests, and conversions between Unity vectors or colours and
 * MainScene.P* or Hashtable forms. Most methods stand alone and read scene singletons such as
 * CCamera, InputVCR.handler and MetricSystemManager. The room-outline search spans several
 * methods: FindCloseArea recurses wall by wall, asking FindNextRightWall or FindNextLeftWall for
 * each turn and reading their verdict from the static findNextRightWallCode and pointX right after
 * each call. Lengths are divided by MetricSystemManager.MetricCoef for display and multiplied when
 * parsed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class FUtilities
{

    /// <summary>
    /// Last point where the mouse ray's nearest hit was tagged "MainPlane". GetMouseClickPos falls
    /// back to it when a new raycast misses, so a placement keeps the previous valid spot instead
    /// of jumping; before any hit it is the origin.
    /// </summary>
    private static Vector3 lastHitPoint = new Vector3();
    /// <summary>
    /// Parent for squares made by CreateSimpleSquare; created on first use if nothing has assigned
    /// it, and reused afterwards.
    /// </summary>
    public static GameObject mainContainer;

    /// <summary>
    /// Scratch hit shared by ScreenPointToPlanePos and CameraRayToPlanePos; each call overwrites
    /// it, so its contents belong to whichever of them ran last.
    /// </summary>
    private static RaycastHit outhit;
    private static int OnDialogCount;
    public static float topMenuShift = 0;

    public static bool moveCamera;
    public static string confPath;
    private static string currentFName;
    private static Vector3 tempVector3;

    #region Convertors

    /// <summary>
    /// Same parse as the three-argument overload, with the filename segment read and then
    /// discarded.
    /// </summary>
    public static byte[] GetBytesFromBase64(string data, out string type)
    {
        string nonUsedData;
        return GetBytesFromBase64(data, out type, out nonUsedData);
    }

    /// <summary>
    /// Splits the string on ';' and reads each segment by its prefix. For
    /// "data:image/png;filename=a.png;base64,QUJD" the type is "image/png", the filename "a.png"
    /// and the bytes come from decoding "QUJD". Outputs start as empty strings so they are assigned
    /// on every path. Returns null when the text does not start with "data:" or holds no non-empty
    /// base64 segment.
    /// </summary>
    public static byte[] GetBytesFromBase64(string data, out string type, out string filename)
    {
        type = "";
        filename = "";

        if (!data.StartsWith("data:"))
        {
            return null;
        }

        string base64 = null;
        string[] idata = data.Split(';');
        for (int i = 0; i < idata.Length; i++)
        {
            // Any segment starting with "data" sets the type from its sixth character on; if
            // several do, the last one wins.
            if (idata[i].StartsWith("data"))
            {
                int colIndex = "data:".Length;
                type = idata[i].Substring(colIndex);
            }
            else if (idata[i].StartsWith("filename"))
            {
                // "filename=" and the "filename:" written by GetBase64FromBytes are both nine
                // characters, so skipping this length yields the name for either separator.
                int colIndex = "filename=".Length;
                filename = idata[i].Substring(colIndex);
            }
            else if (idata[i].StartsWith("base64"))
            {
                // Base64 text never contains ';', so the payload survives the split intact; a
                // later base64 segment replaces an earlier one.
                base64 = idata[i].Substring("base64,".Length);
            }
        }

        if (string.IsNullOrEmpty(base64))
        {
            return null;
        }

        // Convert.FromBase64String throws FormatException on malformed payloads; nothing here
        // catches it.
        return Convert.FromBase64String(base64);
    }

    /// <summary>
    /// Builds "data:{type};filename:{name};base64,{payload}", the layout GetBytesFromBase64 reads
    /// back, so a round trip returns the same bytes, type and name. A null array gives "" rather
    /// than a header with an empty payload.
    /// </summary>
    public static string GetBase64FromBytes(byte[] _bytes, string _fileName, string _fileType)
    {
        if (_bytes == null)
        {
            return "";
        }

        return string.Format("data:{0};filename:{1};base64,{2}", _fileType, _fileName, Convert.ToBase64String(_bytes));
    }


    #endregion

    #region Model convertor

    /// <summary>
    /// Unity's physics supports trigger MeshColliders only when they are convex, so every trigger
    /// MeshCollider on active objects in the hierarchy is switched to convex; non-trigger colliders
    /// keep their shape. A null object is ignored.
    /// </summary>
    public static void RemoveBugForNonConvexTriggeredMesh(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        MeshCollider[] mcs = go.GetComponentsInChildren<MeshCollider>();
        for (int i = 0; i < mcs.Length; i++)
        {
            if (mcs[i].isTrigger)
            {
                mcs[i].convex = true;
            }
        }
    }

    #endregion

    #region String parser

    /// <summary>
    /// Sample string1;value1|string2;value2|string3;value3, split1 = '|' split2 = ';'
    /// </summary>
    public static string GetValueFromString(string modName, string data, char pairSplit = ';', char valueSplit = '=', string def = "", bool lastOne = false)
    {
        // Returns def for a missing name or data. Matching uses Contains, so name "h" also matches
        // a pair "width=5"; the first match is returned unless lastOne is set. Example: name "h",
        // data "w=10;h=20" gives pairs "w=10" and "h=20"; the second contains "h" and '=', splits
        // to ["h","20"] and returns "20". In "k=a=b" only "a" is returned, since just the second
        // split piece is read.
        if (string.IsNullOrEmpty(modName) || string.IsNullOrEmpty(data))
        {
            return def;
        }
        string[] pairs = data.Split(pairSplit);
        for (int i = 0; i < pairs.Length; i++)
        {
            if (!string.IsNullOrEmpty(pairs[i]) && pairs[i].Contains(modName) && pairs[i].IndexOf(valueSplit) >= 0)
            {
                string[] values = pairs[i].Split(valueSplit);
                if (values.Length > 1)
                {
                    // With lastOne the scan continues and def is replaced by each later match, so
                    // the value of the last matching pair is returned.
                    if (lastOne)
                    {
                        def = values[1];
                        continue;
                    }

                    return values[1];
                }
            }
        }

        return def;
    }

    /// <summary>
    /// Sample string1;value1|string2;value2|string3;value3, split1 = '|' split2 = ';'
    /// </summary>
    public static List<KeyValuePair<string,string>> GetValuesFromString(string data, char pairSplit, char valueSplit)
    {
        // Returns null, not an empty list, for null or empty data, so callers must check. Pairs
        // lacking valueSplit are dropped, only the first two split pieces are kept and duplicate
        // keys are all kept in order. Example with ';' and '=': "a=1;b;c=2=3" gives (a,1) and
        // (c,2).
        if (string.IsNullOrEmpty(data))
        {
            return null;
        }

        List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();

        string[] pairs = data.Split(pairSplit);
        for (int i = 0; i < pairs.Length; i++)
        {
            if (!string.IsNullOrEmpty(pairs[i]) && pairs[i].IndexOf(valueSplit) >= 0)
            {
                string[] values = pairs[i].Split(valueSplit);
                if (values.Length > 1)
                {
                    result.Add(new KeyValuePair<string, string>(values[0], values[1]));
                }
            }
        }

        return result;
    }
    #endregion

    #region UIPrefabs

    /// <summary>
    /// Clones a template, activates the clone and puts it under the template's parent with
    /// worldPositionStays false, so it keeps the template's local layout values; the template
    /// itself is left as it was.
    /// </summary>
    public static GameObject InctanceUIElement(GameObject source)
    {
        GameObject result = GameObject.Instantiate(source);
        result.SetActive(true);
        result.transform.SetParent(source.transform.parent, false);

        return result;
    }
    #endregion

    #region Path Way Generation

    /// <summary>
    /// Breadth-first wave fill on a grid indexed [y, x]. The caller fills free cells with -1 and
    /// blocked cells with other negatives; the finish is set to 0 and each pass gives every -1
    /// neighbour of a cell holding step the value step + 1. The map is changed in place, so a path
    /// can be traced from start by following decreasing numbers. Example, one row of three -1
    /// cells, finish x=2, start x=0: pass 0 marks x=1 as 1, pass 1 marks x=0 as 2, pass 2 adds
    /// nothing and the method returns true.
    /// </summary>
    public static bool CalculateWaveForMap(int startX, int startY, int finishX, int finishY, int[,] map, int mapHeight, int mapWidth)
    {
        bool add = true;
        int y, x;
        int step = 0;
        // The finish is seeded with 0 even if the caller marked it as blocked.
        map[finishY, finishX] = 0;

        while (add)
        {
            add = false;
            for (y = 0; y < mapHeight; y++)
            {
                for (x = 0; x < mapWidth; x++)
                {
                    // Only cells whose value equals the current step spread, so each pass grows
                    // the wave by exactly one ring; only the four side neighbours are checked,
                    // never diagonals.
                    if (map[y, x] == step)
                    {
                        if (x - 1 >= 0 && map[y, x - 1] != -2 && map[y, x - 1] == -1)
                        {
                            map[y, x - 1] = step + 1;
                            add = true;
                        }
                        if (y - 1 >= 0 && map[y - 1, x] != -2 && map[y - 1, x] == -1)
                        {
                            map[y - 1, x] = step + 1;
                            add = true;
                        }
                        if (x + 1 < mapWidth && map[y, x + 1] != -2 && map[y, x + 1] == -1)
                        {
                            map[y, x + 1] = step + 1;
                            add = true;
                        }
                        if (y + 1 < mapHeight && map[y + 1, x] != -2 && map[y + 1, x] == -1)
                        {
                            map[y + 1, x] = step + 1;
                            add = true;
                        }
                    }
                }
            }

            step++;

            // A wave cannot need more passes than there are cells, so this bounds the loop even if
            // the map holds odd values.
            if (step > mapWidth * mapHeight)
            {
                add = false;
            }
        }

        // A start cell still at -1 means the wave never reached it through free cells.
        return map[startY, startX] >= 0;
    }

    #endregion

    #region Image Format Converter

    /// <summary>
    /// The cast is an "as" cast, so a texture that is not a Texture2D arrives as null and the
    /// overload below does nothing.
    /// </summary>
    public static void SetTextureToImage(this Image _im, Texture _tex, bool clearCurrent = false)
    {
        SetTextureToImage(_im, _tex as Texture2D, clearCurrent);
    }

    /// <summary>
    /// Gives the image a new sprite covering the whole texture with a centred pivot. Does nothing
    /// if either argument is null or the image already shows this texture. With clearCurrent the
    /// old texture is released first: through LoadManager when it is a GUI texture, otherwise
    /// destroyed. Errors while swapping are logged instead of thrown.
    /// </summary>
    public static void SetTextureToImage(this Image _im, Texture2D _tex, bool clearCurrent = false)
    {
        if (_im != null && _tex != null)
        {
            try
            {
                // When the image has no sprite, reading sprite.texture throws a
                // NullReferenceException; the empty catch turns that into "not the same texture"
                // and the method carries on.
                if (_im.sprite.texture == _tex)
                {
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (clearCurrent && _im.sprite != null && _im.sprite.texture != null)
                {
                    if (LoadManager.IsTexttureForGUI(_im.sprite.texture))
                    {
                        LoadManager.UnLoadGUITexture(_im.sprite.texture);
                    }
                    else
                    {
                        GameObject.Destroy(_im.sprite.texture);
                    }
                }

                // Sprite.Create makes a new sprite on every call; the previous sprite object is
                // replaced, and only its texture is released when clearCurrent is set.
                _im.sprite = Sprite.Create(_tex, new Rect(0, 0, _tex.width, _tex.height), new Vector2(_tex.width * 0.5f, _tex.height * 0.5f));
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Create sprite error: {0}", e.Message);
            }
        }
    }

    /// <summary>
    /// Compares height-to-width ratios of parent and texture. A parent relatively taller than the
    /// image (parentRatio &gt; imageRatio) makes the image stretch the parent's full height while
    /// its width is set to a fixed 10000 units centred; otherwise it stretches the full width with
    /// the same fixed height. Example: parent 100x200 (ratio 2) and texture 100x100 (ratio 1) take
    /// the first branch. A zero-width parent gives an infinite ratio and also takes the first
    /// branch.
    /// </summary>
    public static void FitImageToRect(this RectTransform _parent, Image _image)
    {
        if (_image.sprite == null || _image.sprite.texture == null)
        {
            return;
        }
        float parentRatio = _parent.rect.height / _parent.rect.width;
        float imageRatio = (float)_image.sprite.texture.height / _image.sprite.texture.width;

        RectTransform imageRT = _image.rectTransform;

        if (parentRatio > imageRatio)
        {
            imageRT.anchorMin = new Vector2(0.5f, 0);
            imageRT.anchorMax = new Vector2(0.5f, 1);
            imageRT.sizeDelta = new Vector2(10000f, 0);
        }
        else
        {
            imageRT.anchorMin = new Vector2(0, 0.5f);
            imageRT.anchorMax = new Vector2(1, 0.5f);
            imageRT.sizeDelta = new Vector2(0, 10000f);
        }
    }
    #endregion

    #region Operation with Texture2D

    /// <summary>
    /// Makes a new 1x1 ARGB32 texture on each call, so many calls create many textures; the caller
    /// owns the sprite and its texture.
    /// </summary>
    public static Sprite CreateSpriteWithColor(this Color _c)
    {
        Texture2D tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        tex.SetPixel(0, 0, _c);
        tex.Apply();

        return Sprite.Create(tex, new Rect(0, 0, 1, 1), Vector2.one * 0.5f);
    }

    #endregion

    public static bool CheckFarawayObjects()
    {
        return false;
    }


    /// <summary>
    /// Chooses among three translated forms by the rule used by languages such as Russian: index 0
    /// for numbers ending in 1, index 1 for endings 2–4, index 2 otherwise, with 11–19 (taken mod
    /// 100) always index 2. Examples: 1→0, 3→1, 5→2, 12→2, 21→0, 0→2. Negative counts use their
    /// absolute value, and all three keys are translated on every call.
    /// </summary>
    public static string PluralNoun(int _n, string oneKey, string two_fourKey, string manyKey)
    {
        string[] _text_forms = new string[] { LanguageManager.GetTranslateWord(oneKey), LanguageManager.GetTranslateWord(two_fourKey), LanguageManager.GetTranslateWord(manyKey) };
        _n = Mathf.Abs(_n);
        int[] cases = new int[] { 2, 0, 1, 1, 1, 2 };
        return _text_forms[(_n % 100 > 4 && _n % 100 < 20) ? 2 : cases[Mathf.Min(_n % 10, 5)]];
    }

    /// <summary>
    /// Patterns are joined with '|', as in "*.png|*.jpg", and each is searched on its own, so a
    /// file matching two patterns is listed twice. Directory.GetFiles throws if the folder does not
    /// exist.
    /// </summary>
    public static string[] getFiles(string SourceFolder, string Filter, System.IO.SearchOption searchOption)
    {
        // ArrayList will hold all file names
        System.Collections.ArrayList alFiles = new System.Collections.ArrayList();

        // Create an array of filter string
        string[] MultipleFilters = Filter.Split('|');

        // for each filter find mathing file names
        foreach (string FileFilter in MultipleFilters)
        {
            // add found file names to array list
            alFiles.AddRange(System.IO.Directory.GetFiles(SourceFolder, FileFilter, searchOption));
        }

        // returns string array of relevant file names
        return (string[])alFiles.ToArray(typeof(string));
    }

    /// <summary>
    /// Queues a grey dimension mark with GLDrawer: ticks of length 0.2 at both ends and a line
    /// between them offset 0.15 to the side. Skipped in 3D mode. norm is the horizontal
    /// perpendicular of the segment: for p1=(0,0,0) and p2=(1,0,0), Cross((-1,0,0), up) is
    /// (0,0,-1), so norm is (0,0,1). A vertical or zero-length segment gives a zero norm and all
    /// lines collapse onto the endpoints.
    /// </summary>
    public static void DrawSize(Vector3 _p1, Vector3 _p2)
    {
        if (URGui.in3D)
        {
            return;
        }

        Vector3 norm = -Vector3.Cross(_p1 - _p2, Vector3.up).normalized;

        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.LINES);
            GL.Color(Color.grey);
            GL.Vertex(_p1);
            GL.Vertex(_p1 + norm * 0.2f);

            GL.Vertex(_p2);
            GL.Vertex(_p2 + norm * 0.2f);

            GL.Vertex(_p1 + norm * 0.15f);
            GL.Vertex(_p2 + norm * 0.15f);
            GL.End();
        });
    }

    /// <summary>
    /// Queues a black line with arrowheads at both ends: each head is two strokes reaching 0.1 back
    /// along the line and 0.025 to either side. The closure holds copies of the vectors, so later
    /// changes by the caller do not move the drawing.
    /// </summary>
    public static void DrawSSize(Vector3 _p1, Vector3 _p2)
    {
        if (URGui.in3D)
        {
            return;
        }

        Vector3 norm = -Vector3.Cross(_p1 - _p2, Vector3.up).normalized;

        Vector3 _dir = (_p2 - _p1).normalized;

        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.LINES);
            GL.Color(Color.black);
            GL.Vertex(_p1); GL.Vertex(_p2);
            GL.Vertex(_p1); GL.Vertex(_p1 + norm * 0.025f + _dir * 0.1f);
            GL.Vertex(_p1); GL.Vertex(_p1 - norm * 0.025f + _dir * 0.1f);

            GL.Vertex(_p2); GL.Vertex(_p2 + norm * 0.025f - _dir * 0.1f);
            GL.Vertex(_p2); GL.Vertex(_p2 - norm * 0.025f - _dir * 0.1f);
            GL.End();
        });
    }

    #region Common numeric editor

    /// <summary>
    /// Text and value edited by RepeatButton; both are shared by every caller of that coroutine.
    /// </summary>
    private static string tNumField;
    private static float tempNumValue = 0f;
    
    private static UnityEngine.Event currGUIEvent;

    /// <summary>
    /// Applies the step once at once, then adds it again every frame until the left button is
    /// released, rewriting the text with three decimals ("f3", current culture). Example: value 1
    /// and step 0.1 show "1.100" on the first frame and keep climbing per frame while the button is
    /// held. The release frame ends the loop without another step.
    /// </summary>
    private static IEnumerator RepeatButton(float _step)
    {
        tempNumValue += _step;
        tNumField = tempNumValue.ToString("f3");
        yield return null;
        while (true)
        {
            if (InputVCR.handler.GetMouseButtonUp(0))
            {
                yield break;
            }

            Debug.LogWarning("Start coroutine");
            tempNumValue += _step;
            tNumField = tempNumValue.ToString("f3");
            yield return null;
        }
    }
    #endregion
    
    /// <summary>
    /// Returns the area of triangle pqr, half the length of the cross product of two edges: for
    /// (0,0,0), (1,0,0), (0,1,0) it is 0.5.
    /// </summary>
    public static float VolumeOfTriangle(Vector3 p, Vector3 q, Vector3 r)
    {
        return (0.5f * Vector3.Cross(q - p, r - p)).magnitude;
    }

    #region Animation List

    /// <summary>
    /// Falls back from the requested state to the one named "do", then to the first state that has
    /// a clip. Example: asking "walk" on an Animation holding only "idle" returns idle's state.
    /// Returns null when the Animation is null or nothing matched; the Animation indexer yields
    /// null for unknown names.
    /// </summary>
    public static AnimationState GetAnimStateByName(this Animation anim, string anim_name)
    {
        if (anim == null)
        {
            return null;
        }

        if (anim[anim_name] == null)
        {
            anim_name = "do";
        }

        if (anim[anim_name] == null && anim.GetClipCount() > 0)
        {
            foreach (AnimationState ast in anim)
            {
                if (ast.clip != null)
                {
                    return ast;
                }
            }
        }

        return anim[anim_name];
    }
    #endregion

    /// <summary>
    /// Reads only the MeshFilter on the object itself, not its children; no MeshFilter gives 0.
    /// </summary>
    public static float VolumeOfMesh(GameObject _go, int subMeshIdx)
    {
        MeshFilter mf = _go.GetComponent<MeshFilter>();
        if (mf != null)
        {
            return VolumeOfMesh(mf.sharedMesh, subMeshIdx);
        }
        return 0;
    }

    /// <summary>
    /// Adds the triangle areas of one submesh in mesh-local units, ignoring transform scale. Every
    /// term is non-negative, so the result equals the plain sum; a unit quad made of two triangles
    /// gives 1.
    /// </summary>
    public static float VolumeOfMesh(Mesh mesh, int subMeshIdx)
    {
        float volume = 0;
        if (mesh == null)
        {
            return volume;
        }

        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.GetTriangles(subMeshIdx);
        for (int i = 0; i < triangles.Length; i += 3)
        {
            Vector3 p1 = vertices[triangles[i + 0]];
            Vector3 p2 = vertices[triangles[i + 1]];
            Vector3 p3 = vertices[triangles[i + 2]];
            volume += VolumeOfTriangle(p1, p2, p3);
        }
        return Mathf.Abs(volume);
    }

    #region Extensions

    /// <summary>
    /// Reads text in the Color.ToString layout, e.g. "RGBA(1.000, 0.500, 0.000, 1.000)": the five
    /// characters "RGBA(" and the closing ')' are cut off and the rest is split on ','. A component
    /// that fails to parse becomes 0, since TryParse sets its out value to 0 on failure. Fewer than
    /// four parts throws IndexOutOfRangeException. Parsing uses the current culture.
    /// </summary>
    public static Color FromPOPString(string data)
    {
        var vals = data.Substring(5, data.Length - 6).Split(',');
        float R = 1f;
        float.TryParse(vals[0], out R);
        float G = 1f;
        float.TryParse(vals[1], out G);
        float B = 1f;
        float.TryParse(vals[2], out B);
        float A = 1f;
        float.TryParse(vals[3], out A);
        return new Color(R, G, B, A);
    }

    #region List

    /// <summary>
    /// Linear scan with a tolerance through Extensions.EqualsAp, so points closer than accuracy
    /// count as duplicates. Returns true only when the point was added; a null list returns false.
    /// </summary>
    public static bool AddIfNotContains(this List<Vector2> list, Vector2 obj, float accuracy = 0.00001f)
    {
        if (list == null)
        {
            return false;
        }

        for (int i = 0; i < list.Count;i++)
        {
            if (Extensions.EqualsAp(list[i], obj, accuracy))
            {
                return false;
            }
        }

        list.Add(obj);
        return true;
    }

    /// <summary>
    /// Null items are refused; presence is tested with List.Contains, i.e. the type's Equals.
    /// Returns true only when the item was added.
    /// </summary>
    public static bool AddIfNotContains<T>(this List<T> list, T obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (!list.Contains(obj))
        {
            list.Add(obj);
            return true;
        }

        return false;
    }

    /// <summary>
    /// idx must be between 0 and Count, as List.Insert requires; nothing is inserted when the item
    /// is null or already present.
    /// </summary>
    public static bool InsertIfNotContains<T>(this List<T> list, T obj, int idx)
    {
        if (obj == null)
        {
            return false;
        }
        if (!list.Contains(obj))
        {
            list.Insert(idx, obj);
            return true;
        }

        return false;
    }

    /// <summary>
    /// For value types the null test never succeeds, so the item is always added.
    /// </summary>
    public static bool AddIfNotNull<T>(this List<T> list, T obj)
    {
        if (obj == null)
        {
            return false;
        }

        list.Add(obj);
        return true;
    }

    /// <summary>
    /// No-op on a null or empty list.
    /// </summary>
    public static void RemoveFirst<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return;
        }

        list.RemoveAt(0);
    }

    /// <summary>
    /// No-op on a null or empty list.
    /// </summary>
    public static void RemoveLast<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return;
        }

        list.RemoveAt(list.Count - 1);
    }

    /// <summary>
    /// Appends a point unless it matches the last point or the first one, so an outline never
    /// repeats a point twice in a row or closes back onto its start. Example: on [A, B], adding B
    /// or A is skipped and adding C appends it. An empty list always takes the point.
    /// </summary>
    public static void AddIfLastNotEqual(this List<Vector3> list, Vector3 p)
    {
        if (list.Count > 0)
        {
            if (!CalcAreaFromPoint.Vector3Equals(list[list.Count - 1], p) && !CalcAreaFromPoint.Vector3Equals(list[0], p))
            {
                list.Add(p);
            }
        }
        else
        {
            list.Add(p);
        }
    }

    /// <summary>
    /// Shallow copy: a new list holding the same elements, so reference-type items are shared with
    /// the source. Null in gives null out.
    /// </summary>
    public static List<T> Duplicate<T>(this List<T> list)
    {
        if (list == null)
        {
            return null;
        }

        List<T> res = new List<T>();
        for (int i = 0; i < list.Count; i++)
        {
            res.Add(list[i]);
        }
        return res;
    }

    #endregion

    #region Dictionary

    /// <summary>
    /// Removes only the first occurrence and reports whether the item was present.
    /// </summary>
    public static bool TryRemove<T>(this List<T> list, T obj)
    {
        if (list.Contains(obj))
        {
            list.Remove(obj);
            return true;
        }

        return false;
    }


    #endregion

    #region Dictionary

    /// <summary>
    /// Reports whether the key was present before removal; a null key throws from ContainsKey.
    /// </summary>
    public static bool TryRemoveByKey<T, K>(this Dictionary<T, K> list, T obj)
    {
        if (list.ContainsKey(obj))
        {
            list.Remove(obj);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The key always holds val afterwards; true means an existing entry was overwritten, false
    /// means a new one was added.
    /// </summary>
    public static bool TrySetValueByKey<T, K>(this Dictionary<T, K> list, T key, K val)
    {
        if (list.ContainsKey(key))
        {
            list[key] = val;
            return true;
        }

        list.Add(key, val);
        return false;
    }

    #endregion

    public static Vector2 RecountSizeByBoundsScene(Vector2 src)
    {
        return RecountSizeByBoundsScene(src, 0f);
    }

    /// <summary>
    /// Takes the current floor's bounds, rotates its four XZ corners by _camRotation around the
    /// world Y axis through the origin, and wraps them in an axis-aligned box. src's larger side
    /// becomes the box's longer side and the other side follows the box's aspect ratio. Example:
    /// src (800, 600), floor 20 by 10 with no rotation: result (800, 400); at 90° it becomes (400,
    /// 800). The new box starts as a zero-size box at the unrotated centre, so that point is always
    /// inside it.
    /// </summary>
    public static Vector2 RecountSizeByBoundsScene(Vector2 src, float _camRotation)
    {
        Bounds _bounds = CameraControl.GetBoundsOfCurrentFloor(false, true);

        Bounds newBounds = new Bounds(_bounds.center, Vector3.zero);
        newBounds.Encapsulate(Quaternion.Euler(0f, _camRotation, 0f) * (_bounds.center + Vector3.right * _bounds.extents.x + Vector3.forward * _bounds.extents.z));
        newBounds.Encapsulate(Quaternion.Euler(0f, _camRotation, 0f) * (_bounds.center - Vector3.right * _bounds.extents.x + Vector3.forward * _bounds.extents.z));
        newBounds.Encapsulate(Quaternion.Euler(0f, _camRotation, 0f) * (_bounds.center - Vector3.right * _bounds.extents.x - Vector3.forward * _bounds.extents.z));
        newBounds.Encapsulate(Quaternion.Euler(0f, _camRotation, 0f) * (_bounds.center + Vector3.right * _bounds.extents.x - Vector3.forward * _bounds.extents.z));

        float larger = Mathf.Max(src.x, src.y);
        Vector2 result = Vector2.one;

        // Equal x and z sizes take the else branch and give a square result.
        if (newBounds.size.x > newBounds.size.z)
        {
            result.x = larger;
            result.y = larger * newBounds.size.z / newBounds.size.x;
        }
        else
        {
            result.y = larger;
            result.x = larger * newBounds.size.x / newBounds.size.z;
        }

        return result;
    }

    #endregion

    #region Type extension
    /// <summary>
    /// Each component goes through FloatToInt; CreateV3 reads it back with IntToFloat.
    /// </summary>
    public static MainScene.PVector3 CreatePVector3(this Vector3 _v)
    {
        return new MainScene.PVector3 { x = _v.x.FloatToInt(), y = _v.y.FloatToInt(), z = _v.z.FloatToInt() };
    }

    /// <summary>
    /// Missing keys are read as 0 via TryGetFloat; values then go through ToInt.
    /// </summary>
    public static MainScene.PVector3 CreatePVector3(Hashtable _v)
    {
        return new MainScene.PVector3 { x = _v.TryGetFloat("x", 0f).ToInt(), y = _v.TryGetFloat("y", 0f).ToInt(), z = _v.TryGetFloat("z", 0f).ToInt() };
    }

    /// <summary>
    /// NaN components are written as 0, so serialized tables never carry NaN; values are stored as
    /// boxed floats under "x", "y", "z".
    /// </summary>
    public static Hashtable CreateHVector3(this Vector3 _v)
    {
        return new Hashtable
        {
            {"x", float.IsNaN(_v.x)?0f:_v.x },
            {"y", float.IsNaN(_v.y)?0f:_v.y },
            {"z", float.IsNaN(_v.z)?0f:_v.z }
        };
    }

    public static Hashtable CreateHVector3(MainScene.PVector3 _v)
    {
        return new Hashtable
        {
            {"x", _v.x.ToFloat() },
            {"y", _v.y.ToFloat() },
            {"z", _v.z.ToFloat() }
        };
    }

    /// <summary>
    /// A null PVector3 gives Vector3.zero instead of throwing.
    /// </summary>
    public static Vector3 CreateV3(this MainScene.PVector3 _v)
    {
        if (_v == null)
        {
            return Vector3.zero;
        }

        return new Vector3(_v.x.IntToFloat(), _v.y.IntToFloat(), _v.z.IntToFloat());
    }

    /// <summary>
    /// Null table gives Vector3.zero; missing keys read as 0.
    /// </summary>
    public static Vector3 CreateV3(this Hashtable _v)
    {
        if (_v == null)
        {
            return Vector3.zero;
        }

        return new Vector3(_v.TryGetFloat("x", 0f), _v.TryGetFloat("y", 0f), _v.TryGetFloat("z", 0f));
    }

    /// <summary>
    /// Null gives Vector2.zero; components go through IntToFloat.
    /// </summary>
    public static Vector2 CreateV2(MainScene.PVector2 _v)
    {
        if (_v == null)
        {
            return Vector2.zero;
        }

        return new Vector2 (_v.x.IntToFloat(), _v.y.IntToFloat());
    }

    /// <summary>
    /// Null table gives Vector2.zero; missing keys read as 0.
    /// </summary>
    public static Vector2 CreateV2(Hashtable _v)
    {
        if (_v == null)
        {
            return Vector2.zero;
        }

        return new Vector2( _v.TryGetFloat("x", 0f), _v.TryGetFloat("y", 0f));
    }

    public static MainScene.PVector2 CreatePVector2(Vector2 _v)
    {
        return new MainScene.PVector2 { x = _v.x.FloatToInt(), y = _v.y.FloatToInt() };
    }

    public static Hashtable CreateHVector2(Vector2 _v)
    {
        return new Hashtable
        {
            {"x", _v.x },
            {"y", _v.y }
        };
    }

    /// <summary>
    /// Each channel goes through FloatToInt; CreateUColor reads it back with IntToFloat.
    /// </summary>
    public static MainScene.PColor CreatePColor(this Color _c)
    {
        return new MainScene.PColor { r = _c.r.FloatToInt(), g = _c.g.FloatToInt(), b = _c.b.FloatToInt(), a = _c.a.FloatToInt() };
    }

    public static Hashtable CreateHColor(this Color _c)
    {
        return new Hashtable
        {
            {"r", _c.r },
            {"g", _c.g },
            {"b", _c.b },
            {"a", _c.a }
        };
    }

    public static Color CreateUColor(this MainScene.PColor _p)
    {
        return new Color(_p.r.IntToFloat(), _p.g.IntToFloat(), _p.b.IntToFloat(), _p.a.IntToFloat());
    }

    /// <summary>
    /// Missing channels default to 1, so an empty table gives opaque white.
    /// </summary>
    public static Color CreateUColor(Hashtable _p)
    {
        return new Color(_p.TryGetFloat("r", 1f), _p.TryGetFloat("g", 1f), _p.TryGetFloat("b", 1f), _p.TryGetFloat("a", 1f));
    }

    #endregion

    #region Mesh Creation

    /// <summary>
    /// Builds a quad in the local XY plane centred on its pivot, width along x and height along y.
    /// Triangles (TL, TR, BL) and (BL, TR, BR) wind clockwise seen from -Z, which is the front face
    /// in Unity, so RecalculateNormals points them toward -Z. The object is placed at the current
    /// mouse point on the main plane and parented under mainContainer.
    /// </summary>
    public static GameObject CreateSimpleSquare(Material _mat, float _height, float _width)
    {
        if (mainContainer == null)
        {
            mainContainer = new GameObject("MainContainer");
        }

        GameObject GO = new GameObject { transform = { position = Vector3.zero } };
        MeshRenderer r = GO.AddComponent<MeshRenderer>();
        MeshFilter mf = GO.AddComponent<MeshFilter>();

        Mesh m = new Mesh();
        var vertices = new Vector3[4];
        vertices[0] = new Vector3(-_width * 0.5f, _height * 0.5f, 0);
        vertices[1] = new Vector3(_width * 0.5f, _height * 0.5f, 0);
        vertices[2] = new Vector3(-_width * 0.5f, -_height * 0.5f, 0);
        vertices[3] = new Vector3(_width * 0.5f, -_height * 0.5f, 0);

        m.vertices = vertices;
        m.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
        m.RecalculateBounds();
        m.RecalculateNormals();
        mf.sharedMesh = m;
        r.material = _mat;

        // Position is set before parenting; assigning transform.parent keeps world position, so
        // the square stays at the click point.
        GO.transform.position = GetMouseClickPos();
        GO.transform.parent = mainContainer.transform;

        return GO;
    }

    #endregion

    public static void SaveTextureToFile(Texture tex, string path)
    {
        SaveTextureToFile(tex, path, 1);
    }

    /// <summary>
    /// Encodes the texture through ScreenShotManager.GetTextureBytes with scale factor kof and
    /// writes it, creating or replacing the file. Every exception is swallowed, including a failed
    /// cast when tex is not a Texture2D, so the caller gets no signal that nothing was written.
    /// </summary>
    public static void SaveTextureToFile(Texture tex, string path, float kof)
    {
        try
        {
            Stream s = new FileStream(path, FileMode.Create, FileAccess.Write);
            byte[] texb = ScreenShotManager.GetTextureBytes((Texture2D)tex, kof);
            s.Write(texb, 0, texb.Length);
            s.Close();
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// Removes any old file, then writes all bytes. Failures, including a null array, are swallowed
    /// and leave no trace.
    /// </summary>
    public static void SaveBytesToFile(byte[] bytes, string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            Stream s = new FileStream(path, FileMode.Create, FileAccess.Write);
            s.Write(bytes, 0, bytes.Length);
            s.Close();
        }
        catch (Exception)
        {
        }

    }

    /// <summary>
    /// Reads the whole file into one array. Unlike the save helpers it does not catch errors, so a
    /// missing file throws.
    /// </summary>
    public static byte[] LoadBytesFromFile(string path)
    {
        FileStream fInStream = new FileStream(path, FileMode.Open, FileAccess.Read);
        byte[] btResult = new byte[fInStream.Length];
        fInStream.Read(btResult, 0, (int)fInStream.Length);
        fInStream.Close();

        return btResult;
    }

    /// <summary>
    /// Turns the global UI off until both left and right mouse buttons are up, checking once per
    /// frame, then turns it back on. If no button is held at the start the UI is re-enabled in the
    /// same step. If the coroutine is stopped early, enableGlobalUI stays false.
    /// </summary>
    public static IEnumerator WaitForUp()
    {
        GLobalUI.enableGlobalUI = false;
        while (InputVCR.handler.GetMouseButton(0) || InputVCR.handler.GetMouseButton(1))
        {
            yield return null;
        }

        GLobalUI.enableGlobalUI = true;
    }

    /// <summary>
    /// Toggles every Behaviour on the object itself, not its children. Renderers and Colliders are
    /// not Behaviours, so they are left alone.
    /// </summary>
    public static void ActivateMonoBehs(GameObject go, bool en)
    {
        Behaviour[] mbs = go.GetComponents<Behaviour>();

        for (int i = 0; i < mbs.Length; i++)
        {
            mbs[i].enabled = en;
        }
    }

    /// <summary>
    /// Casts from Camera.main through the mouse and accepts only a nearest hit tagged "MainPlane";
    /// anything in front of the plane, or a miss, yields the cached lastHitPoint.
    /// </summary>
    private static Vector3 GetMouseClickPos()
    {
        RaycastHit hit;
        hit = new RaycastHit();
        Ray ray = Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition);
        if (Physics.Raycast(ray, out hit, Mathf.Infinity))
        {
            if (hit.collider.CompareTag("MainPlane"))
            {
                lastHitPoint = hit.point;
                return hit.point;
            }
        }

        return lastHitPoint;
    }
    #region List Shuffle

    /// <summary>
    /// Fisher–Yates shuffle in place: each position from the end swaps with a random index at or
    /// before it. A new System.Random is made per call from the default time-based seed, so calls
    /// in quick succession can produce the same order.
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        System.Random rng = new System.Random();
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    #endregion

    #region GUI

    /// <summary>
    /// Flips the delta's x sign, projects screen points zero and the delta onto the main plane, and
    /// returns their difference: the world-space shift that matches a screen drag. Example: delta
    /// (10, 0, 0) gives ScreenToPointOnPlane((0,0,0)) minus ScreenToPointOnPlane((-10,0,0)).
    /// </summary>
    public static Vector3 GetMouseDelta(Vector3 _del)
    {
        _del = new Vector3(-_del.x, _del.y, _del.z);
        return ScreenToPointOnPlane(Vector3.zero) - ScreenToPointOnPlane(_del);
    }

    public static GameObject GetFurnitureUnderMouse()
    {
        return GetFurnitureUnderMouse(null);
    }

    /// <summary>
    /// Raycasts up to 10000 units on the "3DMoveObjects", "Default" and "Wall3D" layers and sorts
    /// hits by distance, since RaycastAll gives them in no set order. Walking from the nearest: a
    /// Wall3D hit returns null; a ShowHintClickMe hit yields its forGO if on "3DMoveObjects"; a
    /// Reference22D hit yields its own object if its object2D is on "Furniture"; hits with neither
    /// are skipped. Any other layer stops the search with null. ignoreObject is passed over and the
    /// search continues behind it.
    /// </summary>
    public static GameObject GetFurnitureUnderMouse(GameObject ignoreObject)
    {
        List<RaycastHit> results = new List<RaycastHit>();

        results.AddRange(Physics.RaycastAll(CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition), 10000, LayerMask.GetMask(new string[] { "3DMoveObjects", "Default", "Wall3D" })));
        results.Sort((RaycastHit x, RaycastHit y) => {
            return x.distance.CompareTo(y.distance);
        });

        GameObject curr = null;

        for (int i = 0; i < results.Count; i++)
        {
            if (results[i].collider.gameObject.layer == LayerMask.NameToLayer("Wall3D"))
            {
                return null;
            }

            ShowHintClickMe _3D = results[i].collider.gameObject.GetComponent<ShowHintClickMe>();

            if (_3D == null)
            {
                Reference22D _2D = results[i].collider.gameObject.GetComponent<Reference22D>();
                if (_2D == null) continue;
                if (_2D.object2D.layer != LayerMask.NameToLayer("Furniture")) break;
                curr = _2D.gameObject;
            }
            else
            {
                if (_3D.forGO.layer != LayerMask.NameToLayer("3DMoveObjects")) break;
                curr = _3D.forGO;
            }
           
            if (curr != null && (ignoreObject == null || ignoreObject != curr))
            {
                break;
            }
            // Reset so a skipped ignoreObject is not returned if the loop ends or breaks on a
            // later hit.
            curr = null;

        }

        return curr;
    }

    /// <summary>
    /// Classifies one object like GetFurnitureUnderMouse, with null checks. A ShowHintClickMe whose
    /// forGO is not on "3DMoveObjects" is still accepted when forGO carries a Reference22D whose
    /// object2D has a FurnitureControl.
    /// </summary>
    public static GameObject GetItIfIsFurniture(GameObject go)
    {
        if (go == null)
        {
            return null;
        }

        if (go.layer == LayerMask.NameToLayer("Wall3D"))
        {
            return null;
        }

        var _3D = go.GetComponent<ShowHintClickMe>();

        if (_3D == null)
        {
            Reference22D _2D = go.GetComponent<Reference22D>();
            if (_2D != null && _2D.object2D != null && _2D.object2D.layer == LayerMask.NameToLayer("Furniture")) return _2D.gameObject; 
            return null;
        }
        else
        {
            if (_3D.forGO == null)
            {
                return null;
            }
            if (_3D.forGO.layer != LayerMask.NameToLayer("3DMoveObjects"))
            {
                Reference22D _2D = _3D.forGO.GetComponent<Reference22D>();
                if (_2D != null && _2D.object2D != null && _2D.object2D.GetComponent<FurnitureControl>() != null)
                    return _3D.forGO;
                return null;
            }

            return _3D.forGO;
        }
    }

    public static bool GetObjectHitInfoUnderMouse(GameObject ignoreObject, out RaycastHit hitInfoOut, int mask)
    {
        return GetObjectHitInfoByRay(CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition), ignoreObject, out hitInfoOut, mask);
    }

    /// <summary>
    /// Nearest hit within 10000 units on the mask whose collider object is not ignoreObject. Only
    /// the collider's own object is compared, so a child collider of ignoreObject still counts.
    /// With no hit the out value is a default RaycastHit and false is returned.
    /// </summary>
    public static bool GetObjectHitInfoByRay(Ray ray, GameObject ignoreObject, out RaycastHit hitInfoOut, int mask)
    {
        List<RaycastHit> results = new List<RaycastHit>();
        results.AddRange(Physics.RaycastAll(ray, 10000, mask));
        results.Sort((RaycastHit x, RaycastHit y) => {
            return x.distance.CompareTo(y.distance);
        });

        GameObject hit = null;

        for (int i = 0; i < results.Count; i++)
        {
            hit = results[i].collider.gameObject;
            if (hit == null) continue;
      
            if (ignoreObject == null || ignoreObject != hit)
            {
                hitInfoOut = results[i];
                return true;
            }
        }

        hitInfoOut = new RaycastHit();
        return false;
    }

    /// <summary>
    /// Uses CCamera.current and Unity's own Input.mousePosition, while most helpers here use
    /// CCamera.main and InputVCR.handler; the two can differ when another camera is current or
    /// input is replayed.
    /// </summary>
    public static Ray MouseRay { get { return CCamera.current.ScreenPointToRay(Input.mousePosition); } }

    #region Render Texture for Screenshot

    /// <summary>
    /// Renders the camera into a pooled 1000x800 RenderTexture and resets aspect so the projection
    /// matches the texture. Pair each call with ReleaseTargetTexture so the texture returns to the
    /// pool.
    /// </summary>
    public static void SetupTargetTexture(this Camera cam)
    {
        cam.targetTexture = GetScreenShotRT();

        cam.ResetAspect();
    }

    public static void SetupTargetTexture(this Camera cam, int width, int height)
    {
        cam.targetTexture = GetScreenShotRT(width, height);

        cam.ResetAspect();
    }

    /// <summary>
    /// Whatever texture is assigned goes to RenderTexture.ReleaseTemporary, so use this only for
    /// textures set by SetupTargetTexture. Clearing targetTexture makes the camera render to the
    /// screen again.
    /// </summary>
    public static void ReleaseTargetTexture(this Camera cam)
    {
        if (cam.targetTexture == null)
        {
            return;
        }

        RenderTexture.ReleaseTemporary(cam.targetTexture);

        cam.targetTexture = null;

        cam.ResetAspect();
    }
    #endregion

    /// <summary>
    /// Ease-out interpolation for _value in 0..1: progress is sin(_value·π/2), so 0.5 already
    /// covers about 70.7% of the way.
    /// </summary>
    public static float Sinerp(float start, float end, float _value)
    {
        return Mathf.Lerp(start, end, Mathf.Sin(_value * Mathf.PI * 0.5f));
    }

    /// <summary>
    /// Smoothstep curve 3t² − 2t³: slow at both ends; t = 0.25 gives 0.15625 of the way.
    /// </summary>
    public static float Hermite(float start, float end, float _value)
    {
        return Mathf.Lerp(start, end, _value * _value * (3.0f - 2.0f * _value));
    }

    /// <summary>
    /// Gizmos draw only inside OnDrawGizmos callbacks.
    /// </summary>
    public static void DrawBounds(Bounds _b)
    {
        Gizmos.DrawWireCube(_b.center, _b.size);
    }

    /// <summary>
    /// Sums index counts of shared meshes under active objects and divides by 3. Reading
    /// sharedMesh.triangles copies the index array each time, which costs memory on large
    /// hierarchies.
    /// </summary>
    public static int GetTrisCountOfHierarchy(this GameObject go)
    {
        if (go == null)
        {
            return 0;
        }

        MeshFilter[] mfs = go.GetComponentsInChildren<MeshFilter>();
        int tris = 0;

        for (int i = 0; i < mfs.Length; i++)
        {
            if (mfs[i] == null || mfs[i].sharedMesh == null) continue;
            tris += mfs[i].sharedMesh.triangles.Length;
        }

        return tris / 3;
    }

    /// <summary>
    /// Sums mesh-local surface areas; transform scale is not applied.
    /// </summary>
    public static float GetMeshAreaOfHierarchy(GameObject go)
    {
        if (go == null)
        {
            return 0;
        }

        MeshFilter[] mfs = go.GetComponentsInChildren<MeshFilter>();

        float res = 0f;

        for (int i = 0; i < mfs.Length; i++)
        {
            if (mfs[i] == null || mfs[i].sharedMesh == null) continue;

            res += CalcAreaOfMesh(mfs[i].sharedMesh);
        }

        return res;
    }

    /// <summary>
    /// World bounds of enabled MeshRenderers on active objects, skipping tiny meshes whose size has
    /// squared length ≤ 0.001 (a 0.01 by 0.01 by 0.02 mesh is skipped). The first kept renderer
    /// sets the box, optionally with its size transformed by its transform; later ones are merged
    /// with their renderer bounds as they are. If none is kept, a zero-size box at the object's
    /// localPosition is returned; a null object gives a unit box at the origin.
    /// </summary>
    public static Bounds GetTrullyBoundsOfHierarchy(this GameObject go, bool applyTransformScale = false, bool skipMicroMeshes = true)
    {
        if (go == null)
        {
            return new Bounds(Vector3.zero, Vector3.one);
        }

        MeshRenderer[] mrs = go.GetComponentsInChildren<MeshRenderer>();

        Bounds _bounds = new Bounds(go.transform.localPosition, Vector3.zero);

        bool boundAssigned = false;
        for (int i = 0; i < mrs.Length; i++)
        {
            if (mrs[i] == null) continue;

            if (!mrs[i].enabled) continue;

            var newMeshSize = applyTransformScale ? mrs[i].transform.TransformVector(mrs[i].bounds.size) : mrs[i].bounds.size;

            if (skipMicroMeshes && newMeshSize.sqrMagnitude <= 0.001f) continue;

            if (!boundAssigned)
            {
                _bounds = new Bounds(mrs[i].bounds.center, newMeshSize);
                boundAssigned = true;
            }
            else
            {
                _bounds.Encapsulate(mrs[i].bounds);
            }
        }

        return _bounds;
    }

    //Include only activated meshes!!!!!!!!!!!!
    public static Bounds GetBoundsOfHierarchy(this GameObject go, bool _includeDisabled = false)
    {
        // Measures bounds with the root at the origin and unrotated, so the result is axis-aligned
        // to the object and independent of where it stands; scale still applies. Renderers are
        // used when present, else colliders, else a 0.1 cube at the origin. _includeDisabled adds
        // components on inactive objects, but GetBoundsFor still skips disabled components.
        if (go == null)
        {
            return new Bounds(Vector3.zero, Vector3.one * 0.1f);
        }

        // Rotation and position are reset before reading bounds and restored after; moving these
        // restore lines above the measurement would measure the object in world placement.
        Quaternion rot = go.transform.rotation;
        go.transform.rotation = Quaternion.identity;
        Vector3 pos = go.transform.position;
        go.transform.position = Vector3.zero;

        MeshRenderer[] mrs = go.GetComponentsInChildren<MeshRenderer>(_includeDisabled);
        Collider[] ccs = go.GetComponentsInChildren<Collider>(_includeDisabled);

        Bounds _bounds = mrs.Length == 0 ? ccs.Length == 0 ? new Bounds(Vector3.zero, Vector3.one * 0.1f) : GetBoundsFor(ccs) : GetBoundsFor(mrs);

        go.transform.rotation = rot;
        go.transform.position = pos;

        return _bounds;
    }


    //Include only activated meshes!!!!!!!!!!!!
    public static Bounds GetBoundsByColliders(GameObject go, bool local = true)
    {
        // With local the root is measured at the origin and unrotated and then restored; without
        // it the bounds are in world space. Colliders on inactive objects are gathered too, but
        // disabled colliders are skipped.
        if (go == null)
        {
            return new Bounds(Vector3.zero, Vector3.one * 0.1f);
        }

        Quaternion rot = go.transform.rotation;
        Vector3 pos = go.transform.position;

        if (local)
        {
            go.transform.rotation = Quaternion.identity;
            go.transform.position = Vector3.zero;
        }

        Bounds res = GetBoundsFor(go.GetComponentsInChildren<Collider>(true));

        if (local)
        {
            go.transform.rotation = rot;
            go.transform.position = pos;
        }

        return res;
    }

    /// <summary>
    /// The first enabled collider seeds the box and the rest are encapsulated; with none, a 0.1
    /// cube at the origin keeps callers away from a zero-size box.
    /// </summary>
    private static Bounds GetBoundsFor(Collider[] mrs)
    {
        Bounds _bounds = new Bounds(Vector3.zero, Vector3.one * 0.1f);
        bool boundAssigned = false;
        for (int i = 0; i < mrs.Length; i++)
        {
            if (mrs[i] == null) continue;

            if (!mrs[i].enabled) continue;
          
            if (!boundAssigned)
            {
                _bounds = new Bounds(mrs[i].bounds.center, mrs[i].bounds.size);
                boundAssigned = true;
            }
            else
            {
                _bounds.Encapsulate(mrs[i].bounds);
            }
        }
        return _bounds;
    }

    /// <summary>
    /// Same merge as the collider version, over enabled MeshRenderers.
    /// </summary>
    private static Bounds GetBoundsFor(MeshRenderer[] mrs)
    {
        Bounds _bounds = new Bounds(Vector3.zero, Vector3.one * 0.1f);
        bool boundAssigned = false;
        for (int i = 0; i < mrs.Length; i++)
        {
            if (mrs[i] == null) continue;

            if (!mrs[i].enabled) continue;

            if (!boundAssigned)
            {
                _bounds = new Bounds(mrs[i].bounds.center, mrs[i].bounds.size);
                boundAssigned = true;
            }
            else
            {
                _bounds.Encapsulate(mrs[i].bounds);
            }
        }
        return _bounds;
    }

    /// <summary>
    /// Bounds of a floor's point positions plus _offset. The first point seeds a 1-unit cube, so
    /// the result extends at least 0.5 around that point on every axis. A null floor, null points
    /// or no points give a 0.1 cube at the origin.
    /// </summary>
    public static Bounds GetBoundsFor(FSFloor fSFloor, Vector3 _offset)
    {
        Bounds _bounds = new Bounds(Vector3.zero, Vector3.one * 0.1f);
        bool boundAssigned = false;
        if (fSFloor == null || fSFloor.points == null)
        {
            return _bounds;
        }

        for (int i = 0; i < fSFloor.points.Count; i++)
        {
            if (!boundAssigned)
            {
                _bounds = new Bounds(fSFloor.points[i].Position + _offset, Vector3.one);
                boundAssigned = true;
            }
            else
            {
                _bounds.Encapsulate(fSFloor.points[i].Position + _offset);
            }
        }
        return _bounds;
    }

    /// <summary>
    /// Include only activated meshes!!!!!!!!!!!!
    /// If GroupControl => calculate bounds based on furnitures!!!
    /// </summary>
    public static Bounds GetTrullyBoundsOfGameObjects(this List<POPObject> gos)
    {
        // Groups are replaced by their furniture objects so the box follows the pieces inside;
        // null entries and null game objects are skipped.
        List<GameObject> gos1 = new List<GameObject>();

        for (int i = 0; i < gos.Count; i++)
        {
            if (gos[i] == null)
            {
                continue;
            }

            if (gos[i] is GroupControl)
            {
                GroupControl gc = gos[i] as GroupControl;
                for (int j = 0; j < gc.Furnitures.Count; j++)
                {
                    gos1.AddIfNotNull(gc.Furnitures[j].gameObject);
                }
            }
            else
            {
                gos1.AddIfNotNull(gos[i].gameObject);
            }
        }

        return GetTrullyBoundsOfGameObjects(gos1);
    }

    /// <summary>
    /// Each object contributes only the first MeshRenderer found in its active hierarchy. If no
    /// object has one, the box wraps the objects' positions. An empty list gives a default
    /// zero-size box at the origin.
    /// </summary>
    public static Bounds GetTrullyBoundsOfGameObjects(List<GameObject> gos)
    {
        List<MeshRenderer> trueMRs = new List<MeshRenderer>();
        for (int i = 0; i < gos.Count; i++)
        {
            if (gos[i] == null)
            {
                continue;
            }

            MeshRenderer mr = gos[i].GetComponentInChildren<MeshRenderer>();

            if (mr != null)
            {
                trueMRs.Add(mr);
            }
        }

        Bounds _bounds = new Bounds();
        if (trueMRs.Count <= 0)
        {
            for (int i = 0; i < gos.Count; i++)
            {
                if (i == 0)
                {
                    _bounds = new Bounds(gos[i].transform.position, Vector3.zero);
                }
                else
                {
                    _bounds.Encapsulate(gos[i].transform.position);
                }
                
            }
        }
        else
        {
            for (int i = 0; i < trueMRs.Count; i++)
            {
                if (i == 0)
                {
                    _bounds = new Bounds(trueMRs[i].bounds.center, trueMRs[i].bounds.size);
                }
                else
                {
                    _bounds.Encapsulate(trueMRs[i].bounds);
                }
            }
        }
       

        return _bounds;
    }

    /// <summary>
    /// Merges each object's BBounds; the first sets the box, so an empty list gives a default
    /// zero-size box at the origin.
    /// </summary>
    public static Bounds GetBoundsOfPOPObjects(List<POPObject> gos)
    {
        Bounds _bounds = new Bounds();
        for (int i = 0; i < gos.Count; i++)
        {
            if (i == 0)
            {
                _bounds = gos[i].BBounds;
            }
            else
            {
                _bounds.Encapsulate(gos[i].BBounds);
            }
        }

        return _bounds;
    }

    /// <summary>
    /// Unlike the POPObject overload of GetTrullyBoundsOfGameObjects, groups are not expanded to
    /// their furniture.
    /// </summary>
    public static Bounds GetBoundsOfGameObjects(List<POPObject> gos)
    {
        List<GameObject> gos1 = new List<GameObject>();

        for (int i = 0; i < gos.Count; i++)
        {
            gos1.Add(gos[i].gameObject);
        }

        return GetTrullyBoundsOfGameObjects(gos1);
    }

    /// <summary>
    /// Reads a size from the file name: "thumb" is removed, the part before the first '_' is split
    /// on 'x'. Example: ".../thumb200x150_abc.jpg" gives "200x150", so (200, 150). When that part
    /// has no 'x', def is returned; each number is parsed by ToFloat with the matching def
    /// component as fallback.
    /// </summary>
    public static Vector2 GetImageSizeFromUrl(string url, Vector2 def)
    {
        Vector2 result = def;

        string[] paths = Path.GetFileName(url).Replace("thumb", "").Split('_');

        if (paths.Length == 0 || !paths[0].Contains("x"))
        {
            return result;
        }

        paths = paths[0].Split('x');

        if (paths.Length == 0 )
        {
            return result;
        }

        result.x = paths[0].ToFloat(def.x);

        if (paths.Length > 1)
        {
            result.y = paths[1].ToFloat(def.y);
        }

        return result;
    }

    /// <summary>
    /// Writes a size right after the first "thumb", replacing text up to the next '_'. Example:
    /// "a/thumb100x80_pic.jpg" with 300, 200 becomes "a/thumb300x200_pic.jpg". A non-positive side
    /// is left blank: width 0 and height 200 give "thumbx200". If no '_' follows, or it comes right
    /// after "thumb", nothing is removed and the size is only inserted. Empty input gives ""; a url
    /// without "thumb" is returned unchanged.
    /// </summary>
    public static string GetImageSize(string url, int width, int height)
    {
        if (string.IsNullOrEmpty(url))
        {
            return string.Empty;
        }

        int index = url.IndexOf("thumb");

        if (index < 0)
        {
            return url;
        }

        index += 5;

        int _idx = url.Substring(index).IndexOf('_');

        if (_idx > 0)
        {
            url = url.Remove(index, _idx);
        }

        return url.Insert(index, string.Format("{0}x{1}", (width > 0 ? width.ToString() : ""), (height > 0 ? height.ToString() : "")));
    }
   

    /// <summary>
    /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
    /// span the rect; the centre of that span is returned with z set to 0.
    /// </summary>
    public static Vector3 CenterOfTransform(RectTransform _r)
    {
        var wc = new Vector3[4];

        _r.GetWorldCorners(wc);

        var result = new Rect(
            wc[0].x,
            wc[0].y,
            wc[2].x - wc[0].x,
            wc[2].y - wc[0].y);

        return (Vector3)result.center;
    }

    public static RenderTexture GetScreenShotRT()
    {
        return GetScreenShotRT(1000, 800);
    }

    /// <summary>
    /// Pooled texture with a 32-bit depth buffer, ARGB32 and no anti-aliasing; it must go back
    /// through RenderTexture.ReleaseTemporary.
    /// </summary>
    public static RenderTexture GetScreenShotRT(int _width, int _height)
    {
        return RenderTexture.GetTemporary(_width, _height, 32, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 1);
    }

    public static Vector3 ClampVector(Vector3 _pos)
    {
        return ClampVector(_pos, 0.01f);
    }

    /// <summary>
    /// Rounds each component to the nearest multiple of _coef: (1.234, 0, −0.567) with 0.01 becomes
    /// (1.23, 0, −0.57). _coef must be non-zero. Mathf.Round sends exact halves to the even
    /// neighbour.
    /// </summary>
    public static Vector3 ClampVector(Vector3 _pos, float _coef)
    {
        _pos /= _coef;
        return new Vector3(Mathf.Round(_pos.x) * _coef, Mathf.Round(_pos.y) * _coef, Mathf.Round(_pos.z) * _coef);
    }

    public static Vector3 ClampVector(this Vector3 val, Vector3 min, Vector3 max)
    {
        return new Vector3(Mathf.Clamp(val.x, min.x, max.x), Mathf.Clamp(val.y, min.y, max.y), Mathf.Clamp(val.z, min.z, max.z));
    }

    /// <summary>
    /// Rounds to the step 1/_coef: 1.23456 with 1000 becomes 1234.56, rounds to 1235 and returns
    /// 1.235.
    /// </summary>
    public static float RoundFloatFloat(float _f, float _coef = 1000f)
    {
        _f *= _coef;
        return Mathf.Round(_f) / _coef;
    }

    /// <summary>
    /// Rounds through decimal with Math.Round's default banker's rounding; NaN, infinity or values
    /// beyond the decimal range throw OverflowException on the cast.
    /// </summary>
    public static float RoundFloatD(this float _f, int decimals = 3)
    {
        return (float)Math.Round((decimal)_f, decimals);
    }

    /// <summary>
    /// Snaps to the nearest multiple of _coef, held to at least 0.0001 so zero or negative steps
    /// cannot divide by zero. Example: 1.37 with 0.25 gives 5.48, rounds to 5 and returns 1.25.
    /// </summary>
    public static float ClampFloat(float _f, float _coef)
    {
        _coef = Mathf.Max(_coef, 0.0001f);
        _f /= _coef;
        return Mathf.Round(_f) * _coef;
    }

    /// <summary>
    /// Truncates toward zero to signCount decimals through an int cast: 1.239 with 2 gives 1.23,
    /// and −1.239 gives −1.23.
    /// </summary>
    public static float ClampFloatSign(this float _f, int signCount)
    {
        float coef = Mathf.Pow(10f, (float)signCount);

        _f *= coef;

        return (int)_f / coef;
    }

    /// <summary>
    /// Expects exactly three comma-separated numbers, as in "1,2,3"; any other count gives
    /// Vector3.zero. float.Parse uses the current culture and throws on a malformed number.
    /// </summary>
    public static Vector3 GetV3FromString(string _s)
    {
        if (string.IsNullOrEmpty(_s))
        {
            return Vector3.zero;
        }

        string[] vals = _s.Split(',');

        if (vals.Length == 3)
        {
            return new Vector3(float.Parse(vals[0]), float.Parse(vals[1]), float.Parse(vals[2]));
        }

        return Vector3.zero;
    }

    /// <summary>
    /// UI raycast at the InputVCR mouse position with pointer id −1, the left-button id in Unity's
    /// standalone input module; requires an active EventSystem.
    /// </summary>
    public static List<RaycastResult> RaycastMouse()
    {
        PointerEventData pointerData = new PointerEventData(EventSystem.current) { pointerId = -1 };
        pointerData.position = InputVCR.handler.mousePosition;

        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, raycastResults);

        return raycastResults;
    }

    #region Check on if Pointer On Interface

    /// <summary>
    /// Manual override: while true, IsPointOnInterface reports true and
    /// IsAllowMouseScrollOverInterface reports false without any UI raycast.
    /// </summary>
    public static bool pointOnInterface = false;

    public static bool IsPointOnInterface(PointerEventData _d)
    {
        return IsPointOnInterface(RealMousePosition, _d);
    }

    public static bool IsPointOnInterface(Vector2 _p)
    {
        return IsPointOnInterface(_p, null);
    }

    /// <summary>
    /// Only this overload also checks GLobalUI.PointerOnHTMLInterface first.
    /// </summary>
    public static bool IsPointOnInterface()
    {
        if (GLobalUI.PointerOnHTMLInterface)
        {
            return true;
        }

        return IsPointOnInterface(RealMousePosition, null);
    }

    /// <summary>
    /// Checks in order: the override flag; with event data, the input module's test for that
    /// pointer id (logging the object under it); without it, the EventSystem's default pointer
    /// test; and finally UGlobalParameters.handler.pointOnInterface, or false when there is no
    /// handler.
    /// </summary>
    public static bool IsPointOnInterface(Vector2 p, PointerEventData _d)
    {
        if (pointOnInterface)
        {
            return pointOnInterface;
        }

        if (_d != null)
        {
            if (EventSystem.current.currentInputModule.IsPointerOverGameObject(_d.pointerId))
            {
                Debug.Log(_d.pointerCurrentRaycast.gameObject);
                return true;
            }
        }
        else if (EventSystem.current.IsPointerOverGameObject())
        {
            return true;
        }

        if (UGlobalParameters.handler == null)
        {
            return false;
        }

        return UGlobalParameters.handler.pointOnInterface;
    }

    /// <summary>
    /// Same UI raycast as RaycastMouse but at Unity's own Input.mousePosition and with the default
    /// pointer id.
    /// </summary>
    public static List<RaycastResult> SimpleGraphicsRaycast()
    {
        PointerEventData pointerData = new PointerEventData(EventSystem.current);
        pointerData.position = Input.mousePosition;

        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, raycastResults);

        return raycastResults;
    }

    /// <summary>
    /// Scrolling is refused while the override is set, allowed when
    /// UISystem.CurrentObjectTagEqualOrEmpty("AllowMouseScroll") holds or no UGlobalParameters
    /// handler exists, and otherwise allowed only when that handler does not report the pointer
    /// over the interface.
    /// </summary>
    public static bool IsAllowMouseScrollOverInterface()
    {
        if (pointOnInterface)
        {
            return !pointOnInterface;
        }

        if (UISystem.CurrentObjectTagEqualOrEmpty("AllowMouseScroll"))
        {
            return true;
        }

        if (UGlobalParameters.handler == null)
        {
            return true;
        }

        return !UGlobalParameters.handler.pointOnInterface;
    }

    #endregion

    #region Layer Mask

    /// <summary>
    /// Adds 2^layer for each layer: layers 8 and 9 give 256 + 512 = 768. Values are added, not
    /// OR-ed, so layers must be distinct: 8 and 8 give 512, the mask of layer 9.
    /// </summary>
    public static int GetMaskForLayers(params int[] layers)
    {
        int mask = 0;
        for (int i = 0; i < layers.Length; i++)
        {
            mask += (int)Mathf.Pow(2, layers[i]);
        }
        return mask;
    }

    /// <summary>
    /// NameToLayer returns −1 for an unknown name; 2^−1 is 0.5, which the int cast turns into 0, so
    /// unknown names add nothing.
    /// </summary>
    public static int GetMaskForLayers(params string[] layersNames)
    {
        int mask = 0;
        for (int i = 0; i < layersNames.Length; i++)
        {
            mask += (int)Mathf.Pow(2, LayerMask.NameToLayer(layersNames[i]));
        }
        return mask;
    }

    /// <summary>
    /// Clears each layer's bit with AND-NOT: 768 without layer 8 gives 512. Layers not in the mask
    /// and repeated layers leave it unchanged.
    /// </summary>
    public static int RemoveLayersFromMask(int mask, params int[] layers)
    {
        int result = mask;

        for (int i = 0; i < layers.Length; i++)
        {
            result &= ~(1 << layers[i]);
        }

        return result;
    }
    #endregion

    public static Vector2 CountScreenPos(Vector2 _size)
    {
        return CountScreenPos(_size, RealMousePosition);
    }

    /// <summary>
    /// Moves a box of _size that starts at _sPos left or down just enough for its far edges to stay
    /// on screen: on a 1920-wide screen a 300-wide box at x 1800 moves to 1620. The near edges are
    /// not clamped at 0.
    /// </summary>
    public static Vector2 CountScreenPos(Vector2 _size, Vector3 _sPos)
    {
        Vector2 res = new Vector2(_sPos.x, _sPos.y);

        if (_sPos.x > Screen.width - _size.x)
        {
            res.x = Screen.width - _size.x;
        }
        if (_sPos.y > Screen.height - _size.y)
        {
            res.y = Screen.height - _size.y;
        }

        return res;
    }

    /// <summary>
    /// Mouse position with y flipped to a top-left origin, as IMGUI coordinates use: on a 1080-high
    /// screen, mouse y 100 becomes 980.
    /// </summary>
    public static Vector3 RealMousePosition
    {
        get
        {
            return new Vector3(InputVCR.handler.mousePosition.x, Screen.height - InputVCR.handler.mousePosition.y, InputVCR.handler.mousePosition.z);
        }
    }

    public static Vector3 MouseRayToPlanePosWithLimit(float distance)
    {
        return MouseRayToPlanePos;
    }

    /// <summary>
    /// Casts up to 100 units on the mask; a hit returns its point flattened to y = 0. A miss gives
    /// a default hit and the point 3 units in front of the camera along the mouse ray, with y
    /// forced to 0 in 2D mode.
    /// </summary>
    public static Vector3 MouseRayToMask(int mask, out RaycastHit hitInfo)
    {
        if (Physics.Raycast(CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hitInfo, 100f, mask))
        {
            return new Vector3(hitInfo.point.x, 0f, hitInfo.point.z);
        }
        else
        {
            hitInfo = new RaycastHit();
            Vector3 mousePos = InputVCR.handler.mousePosition;
            mousePos.z = 3f;
            Vector3 point = CCamera.main.ScreenToWorldPoint(mousePos);
            return new Vector3(point.x, URGui.in2D ? 0f : point.y, point.z);
        }
    }

    /// <summary>
    /// When move snapping is on, x and z are snapped to the grid step (step 0.5 turns x 1.3 into
    /// 1.5); y is kept.
    /// </summary>
    public static Vector3 GetSnappedPos(Vector3 pos)
    {
        if (EditSettings.MoveSnaps)
        {
            pos.x = FUtilities.ClampFloat(pos.x, EditSettings.SnapGridStep);
            pos.z = FUtilities.ClampFloat(pos.z, EditSettings.SnapGridStep);
        }

        return pos;
    }

    public static Vector3 MouseRayToPlanePos
    {
        get
        {
            return ScreenPointToPlanePos(MouseOrbit.FramedScreenMousePosition);
        }
    }

    /// <summary>
    /// Casts only on the "MainPlane" layer. A hit keeps its height when the collider is tagged
    /// "Global" and is flattened to y = 0 otherwise. A miss falls back to ScreenToWorldPoint, which
    /// uses pos.z as the distance from the camera.
    /// </summary>
    public static Vector3 ScreenPointToPlanePos(Vector3 pos)
    {

        if (Physics.Raycast(CCamera.main.ScreenPointToRay(pos), out outhit, Mathf.Infinity, GetMaskForLayers(LayerMask.NameToLayer("MainPlane"))))
        {
            return new Vector3(outhit.point.x, outhit.collider.CompareTag("Global") ? outhit.point.y : 0, outhit.point.z);
        }

        Vector3 res = CCamera.main.ScreenToWorldPoint(pos);
        return new Vector3(res.x, res.y, res.z);
    }

    /// <summary>
    /// Casts through the screen centre from UnityEngine.Camera.main; a hit is flattened to y = 0.
    /// On a miss the fallback uses the mouse position rather than the centre.
    /// </summary>
    public static Vector3 CameraRayToPlanePos
    {
        get
        {
            if (Physics.Raycast(UnityEngine.Camera.main.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f)), out outhit, Mathf.Infinity, GetMaskForLayers(LayerMask.NameToLayer("MainPlane"))))
            {
                return new Vector3(outhit.point.x, 0, outhit.point.z);
            }

            Vector3 res = UnityEngine.Camera.main.ScreenToWorldPoint(InputVCR.handler.mousePosition);
            return new Vector3(res.x, 0, res.z);
        }
    }

    /// <summary>
    /// FindObjectsOfType returns active objects only and scans the whole scene, so calls are costly
    /// in large scenes.
    /// </summary>
    public static List<GameObject> FindObjectsByMask(int mask)
    {
        List<GameObject> result = new List<GameObject>();

        GameObject[] objs = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
        for (int i = 0; i < objs.Length; i++)
        {
            if (CompareByMask(mask, objs[i].layer))
            {
                result.Add(objs[i]);
            }
        }

        return result;
    }

    /// <summary>
    /// Uses the triangle inequality: the point lies between the ends when |p1p2| ≈ |p·p1| + |p·p2|
    /// within accuracy. Example: ends (0,0,0) and (2,0,0): (1,0,0) gives 2 ≈ 1 + 1, true; (1,0.1,0)
    /// gives about 2.00998, false. A point on either end returns false.
    /// </summary>
    public static bool PointOnLine(Vector3 p1, Vector3 p2, Vector3 point, float accuracy = 0.000001f)
    {
        if (Extensions.EqualsAp(p1, point, accuracy) || Extensions.EqualsAp(p2, point, accuracy))
        {
            return false;
        }

        return Extensions.Approximately((p1 - p2).magnitude, (point - p1).magnitude + (point - p2).magnitude, accuracy);
    }

    /// <summary>
    /// Sorts the vertices by squared distance to vPoint and projects onto the segment between the
    /// two nearest, which need not be neighbours in the list. Fewer than two vertices return
    /// vPoint.
    /// </summary>
    public static Vector3 ClosestPointOnLine(List<Vector3> pts, Vector3 vPoint)
    {
        if (pts == null || pts.Count < 2)
        {
            return vPoint;
        }

        List<KeyValuePair<float, Vector3>> _forSort = new List<KeyValuePair<float, Vector3>>();

        for (int i = 0; i < pts.Count; i++)
        {
            _forSort.Add(new KeyValuePair<float, Vector3>((vPoint - pts[i]).sqrMagnitude, pts[i]));
        }

        _forSort.Sort((KeyValuePair<float, Vector3> a, KeyValuePair<float, Vector3> b) => { return a.Key.CompareTo(b.Key); });

        return ClosestPointOnLine(_forSort[0].Value, _forSort[1].Value, vPoint);
    }

    /// <summary>
    /// Example: A (0,0,0), B (4,0,0), P (1,2,0): the direction is (1,0,0) and the dot product is 1,
    /// between 0 and 4, so (1,0,0) is returned. When A equals B, normalized gives zero, the dot
    /// product is 0 and A is returned.
    /// </summary>
    public static Vector3 ClosestPointOnLine(Vector3 vA, Vector3 vB, Vector3 vPoint)
    {
        // Create a vector from the first point in the segment to the point we're testing
        var vVector1 = vPoint - vA;

        // Get a unit vector that points in the direction of the line
        // Normalize just returns a vector with the same direction but with a total length of 1
        var vVector2 = (vB - vA).normalized;

        // Get the distance from our starting point to the 
        // closest point on the line we want to use
        var vClosestPoint = Vector3.Distance(vA, vB);

        // Dot product returns the cosine of the angle between the vectors
        // multiplied by the length of the vector, giving us the distance
        // from the first point and the closest point on our line
        var vDotProd = Vector3.Dot(vVector2, vVector1);

        // If the distance is less than zero, that means we're behind the first point
        // so just return that one as the closest
        if (vDotProd <= 0f)
        {
            return vA;
            // If the distance is greater than the distance between the two points
            // we've gone past the end of the segment
            // so we'll just return the 2nd point as the closest
        }
        else if (vDotProd >= vClosestPoint)
        {
            return vB;
            // Otherwise we'll create a vector that's pointing in the direction of the 
            // line with the length of the distance to the closest point. And then
            // add it to the first point to get the position 
        }
        var vNewVector = vVector2 * vDotProd;
        return vA + vNewVector;
    }

    /// <summary>
    /// True when the layer's bit is set in the mask: mask 768 with layer 9 tests 512 &amp; 768 =
    /// 512, true.
    /// </summary>
    public static bool CompareByMask(int _mask, int _currLayer)
    {
        int compareMask = 1 << _currLayer;
        return (compareMask & _mask) == compareMask;
    }

    /// <summary>
    /// Returns _pos when either wall end or its transform is missing, otherwise measures against
    /// the wall's end positions.
    /// </summary>
    public static Vector3 MinDistToLinePos(UFWallsPlan _wall, Vector3 _pos)
    {
        if (_wall.pointEnd == null || _wall.pointStart == null || _wall.pointEnd.thisTransform == null || _wall.pointStart.thisTransform == null)
        {
            return _pos;
        }

        return MinDistToLinePos(_wall.pointStart.thisTransform.position, _wall.pointEnd.thisTransform.position, _pos);
    }

    /// <summary>
    /// Checks the wall and its ends for null but not their transforms.
    /// </summary>
    public static Vector3 MinDistToLinePosN(UFWallsPlan _wall, Vector3 _pos)
    {
        if (_wall == null || _wall.pointStart == null || _wall.pointEnd == null)
        {
            return _pos;
        }

        return MinDistToLinePosN(_wall.pointStart.thisTransform.position, _wall.pointEnd.thisTransform.position, _pos);
    }

    /// <summary>
    /// https://stackoverflow.com/questions/9368436/3d-perpendicular-point-on-line-from-3d-point
    /// </summary>
    public static Vector3 MinDistToLinePosN(SimplePoint _start, SimplePoint _end, Vector3 _pos)
    {
        return MinDistToLinePosN(_start.thisTransform.position, _end.thisTransform.position, _pos);
    }

    /// <summary>
    /// Foot of the perpendicular on the infinite line through the two points, not clamped to the
    /// segment: line (0,0,0)–(2,0,0) and point (5,1,0) give (5,0,0). A degenerate line gives its
    /// first point; a point within 0.0001 of an end returns the point itself.
    /// </summary>
    public static Vector3 MinDistToLinePosN(Vector3 _firstLine, Vector3 _secondLine, Vector3 _point)
    {
        if ((_firstLine - _secondLine).magnitude < 0.0001f || _firstLine == _secondLine)
        {
            return _firstLine;
        }

        if ((_firstLine - _point).magnitude < 0.0001f || (_point - _secondLine).magnitude < 0.0001f)
        {
            return _point;
        }

        return _firstLine + Vector3.Project(_point - _firstLine, _secondLine - _firstLine);
    }

    /// <summary>
    /// https://stackoverflow.com/questions/13680045/find-distance-between-point-and-line
    /// </summary>
    public static Vector3 MinDistToLinePos(SimplePoint _start, SimplePoint _end, Vector3 _pos)
    {
        return MinDistToLinePos(_start.thisTransform.position, _end.thisTransform.position, _pos);
    }

    /// <summary>
    /// Same guards as MinDistToLinePosN; otherwise a closed-form result built from x and z only,
    /// keeping the first point's y.
    /// </summary>
    public static Vector3 MinDistToLinePos(Vector3 _firstLine, Vector3 _secondLine, Vector3 _point)
    {
        if ((_firstLine - _secondLine).magnitude < 0.0001f || _firstLine == _secondLine)
        {
            return _firstLine;
        }

        if ((_firstLine - _point).magnitude < 0.0001f || (_point - _secondLine).magnitude < 0.0001f)
        {
            return _point;
        }

        float S = _firstLine.x * _secondLine.z - _secondLine.x * _firstLine.z;
        float Q = _point.x * (_secondLine.x - _firstLine.x + _point.z) - (_firstLine.z - _secondLine.z + _point.x) * _point.z;
        return new Vector3((Q * (_secondLine.x - _firstLine.x) - S * (_firstLine.z - _secondLine.z + _point.x - _point.x)) / ((_firstLine.z - _secondLine.z) * (_firstLine.z - _secondLine.z + _point.x - _point.x) - ((_point.z) - (_secondLine.x - _firstLine.x + _point.z)) * (_secondLine.x - _firstLine.x)), _firstLine.y, (Q * (_firstLine.z - _secondLine.z) - S * ((_point.z) - (_secondLine.x - _firstLine.x + _point.z))) / ((_secondLine.x - _firstLine.x) * ((_point.z) - (_secondLine.x - _firstLine.x + _point.z)) - (_firstLine.z - _secondLine.z + _point.x - _point.x) * (_firstLine.z - _secondLine.z)));
    }

    /// <summary>
    /// Argument order is (point, line start, line end). Any two of the three points coinciding
    /// returns p1, even when the point equals p2; otherwise projects onto the infinite line.
    /// </summary>
    public static Vector3 MinDistToLinePos3D(Vector3 point, Vector3 p1, Vector3 p2)
    {
        if (Extensions.EqualsAp(p1, point, 0.000001f) || Extensions.EqualsAp(point, p2, 0.000001f) || Extensions.EqualsAp(p2, p1, 0.000001f))
        {
            return p1;
        }

        return p1 + Vector3.Project(point - p1,  p2 - p1);
    }

    /// <summary>
    /// Same guards and form as the XZ version above, using x and y and keeping the first point's z.
    /// </summary>
    public static Vector3 MinDistToLinePosXY(Vector3 _firstLine, Vector3 _secondLine, Vector3 _point)
    {
        if ((_firstLine - _secondLine).magnitude < 0.0001f || _firstLine == _secondLine)
        {
            return _firstLine;
        }

        if ((_firstLine - _point).magnitude < 0.0001f || (_point - _secondLine).magnitude < 0.0001f)
        {
            return _point;
        }

        float S = _firstLine.x * _secondLine.y - _secondLine.x * _firstLine.y;
        float Q = _point.x * (_secondLine.x - _firstLine.x + _point.y) - (_firstLine.y - _secondLine.y + _point.x) * _point.y;

        return new Vector3((Q * (_secondLine.x - _firstLine.x) - S * (_firstLine.y - _secondLine.y + _point.x - _point.x)) / ((_firstLine.y - _secondLine.y) * (_firstLine.y - _secondLine.y + _point.x - _point.x) - ((_point.y) - (_secondLine.x - _firstLine.x + _point.y)) * (_secondLine.x - _firstLine.x)),
                           (Q * (_firstLine.y - _secondLine.y) - S * ((_point.y) - (_secondLine.x - _firstLine.x + _point.y))) / ((_secondLine.x - _firstLine.x) * ((_point.y) - (_secondLine.x - _firstLine.x + _point.y)) - (_firstLine.y - _secondLine.y + _point.x - _point.x) * (_firstLine.y - _secondLine.y)),
                           _firstLine.z);
    }

    /// <summary>
    /// Measures against the wall's ends moved by startShift and endShift.
    /// </summary>
    public static Vector3 MinDistToLinePosWShift(UFWallsPlan _wall, Vector3 _pos)
    {
        return MinDistToLinePos(_wall.pointStart.thisTransform.position + _wall.startShift, _wall.pointEnd.thisTransform.position + _wall.endShift, _pos);
    }
    /// <summary>
    /// implementation of AB and CD Segment
    /// </summary>
    public struct Tsegment
    {
        /// <summary>
        /// A and B are the segment's two ends.
        /// </summary>
        public Vector2 A;
        public Vector2 B;
    }

    /// <summary>
    /// Solves both segments in parametric form; Ua/znam and Ub/znam are positions along s1 and s2,
    /// and both in [0, 1] means they meet, ends included. znam exactly 0 (parallel or collinear)
    /// returns false even for overlapping segments. Example: (0,0)–(2,2) and (0,2)–(2,0) give znam
    /// −8, Ua −4, Ub −4, so both positions are 0.5 and they cross at (1,1).
    /// </summary>
    public static bool IsLinesCross(Tsegment s1, Tsegment s2)
    {
        float znam = (s2.B.y - s2.A.y) * (s1.B.x - s1.A.x) - (s2.B.x - s2.A.x) * (s1.B.y - s1.A.y);

        float Ua = (s2.B.x - s2.A.x) * (s1.A.y - s2.A.y) - (s2.B.y - s2.A.y) * (s1.A.x - s2.A.x);
        float Ub = (s1.B.x - s1.A.x) * (s1.A.y - s2.A.y) - (s1.B.y - s1.A.y) * (s1.A.x - s2.A.x);

        if (znam == 0)
        {
            return false;
        }

        if ((Ua / znam <= 1.0f && Ua / znam >= 0.0f) && (Ub / znam <= 1.0f && Ub / znam >= 0.0f))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses p1 and p3 as each line's two points, reading their x and y.
    /// </summary>
    public static Vector2 LineIntersect(PLine l1, PLine l2, bool _checkEdges = true)
    {
        return LineIntersect(l1.p1.x, l1.p1.y, l1.p3.x, l1.p3.y, l2.p1.x, l2.p1.y, l2.p3.x, l2.p3.y, _checkEdges);
    }

    /// <summary>
    /// Calculate intersection of two lines - R.
    /// </summary>
    public static Vector2 LineIntersect(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, bool _checkEdges = true)
    {
        // Intersects infinite lines; segment limits are not checked. Sentinels: (−1000, −1000)
        // when the normalized directions are equal or opposite; (1000, 1000) when |denominator| ≤
        // 0.0001 or, with _checkEdges, when the first points share x or y within 0.0001. Example:
        // (0,0)–(2,2) with (0,2)–(2,0): with _checkEdges x1 equals x3, so (1000, 1000); without it
        // t = −4/−8 = 0.5, giving (1,1).
        const float epsilon = 0.0001f;

        Vector3 dir1 = new Vector3(x2 - x1, 0f, y2 - y1).normalized;
        Vector3 dir2 = new Vector3(x4 - x3, 0f, y4 - y3).normalized;
        if ((dir1 == dir2) || (dir1 == (-dir2)))
        {
            return new Vector2(-1000f, -1000f); //parallel lines
        }

        float denominator = ((y4 - y3) * (x2 - x1)) - ((x4 - x3) * (y2 - y1));
        //test if lines are colinear or nearly parallel
        if (Mathf.Abs(denominator) <= epsilon)
        {
            return new Vector2(1000f, 1000f);
        }

        if (_checkEdges)
        {
            if (Mathf.Abs(y1 - y3) <= epsilon)
            {
                //coincidence on ends
                return new Vector2(1000f, 1000f);
            }

            if (Mathf.Abs(x1 - x3) <= 0.0001)
            {
                //coincidence on ends
                return new Vector2(1000f, 1000f);
            }
        }
       
        float resultSegmentPointXYPercent = ((((x4 - x3) * (y1 - y3)) - ((y4 - y3) * (x1 - x3))) / denominator);

        return new Vector2(x1 + (resultSegmentPointXYPercent * (x2 - x1)), y1 + (resultSegmentPointXYPercent * (y2 - y1)));
    }
    
    /// <summary>
    /// Screen point with y flipped to a top-left origin; z keeps the distance from the camera.
    /// </summary>
    public static Vector3 WorldToRealScreenPoint(Vector3 _point)
    {
        tempVector3 = CCamera.main.WorldToScreenPoint(_point);
        return new Vector3(tempVector3.x, Screen.height - tempVector3.y, tempVector3.z);
    }

    public static Vector3 ScreenToPointOnPlane(Vector3 _point)
    {
        return ScreenToPointOnPlane(_point, CCamera.main);
    }

    /// <summary>
    /// 0 means not yet computed; the layer index is fixed, so the mask is built once and reused.
    /// </summary>
    private static int constMainPlaneMask = 0;

    /// <summary>
    /// Casts on the "MainPlane" layer only; hits are flattened to y = 0, misses return the
    /// unflattened ScreenToWorldPoint. A missing camera gives Vector3.zero.
    /// </summary>
    public static Vector3 ScreenToPointOnPlane(Vector3 _point, Camera _cam)
    {
        if (_cam == null)
        {
            return Vector3.zero;
        }

        if (constMainPlaneMask == 0)
        {
            // If the layer is missing, NameToLayer gives −1 and C# reduces the shift count to 31,
            // so the mask is int.MinValue: non-zero, and cached like a real one.
            constMainPlaneMask = 1 << LayerMask.NameToLayer("MainPlane");
        }

        if (Physics.Raycast(_cam.ScreenPointToRay(_point), out hitMainPlane, Mathf.Infinity, constMainPlaneMask))
        {
            return new Vector3(hitMainPlane.point.x, 0, hitMainPlane.point.z);
        }
        else
        {
            return _cam.ScreenToWorldPoint(_point);
        }
    }

    /// <summary>
    /// Scratch hit reused by every ScreenToPointOnPlane call.
    /// </summary>
    private static RaycastHit hitMainPlane;
    #endregion

    public static int NewWallId
    {
        get
        {
            return POPObject.AllocateId;
        }
    }

    /// <summary>
    /// Looks the CameraControl up on CCamera.main once and caches it. The cache is shared with the
    /// other camera helpers, which look it up by the "MainCamera" tag instead; once a destroyed
    /// CameraControl compares equal to null, the lookup runs again.
    /// </summary>
    public static void CenterCamera()
    {
        if (camControl == null)
        {
            GameObject go = CCamera.main.gameObject;
            if (go != null)
            {
                camControl = go.GetComponent<CameraControl>();

                if (camControl != null)
                {
                    camControl.CentreCamera();
                }
            }
        }
        else
        {
            camControl.CentreCamera();
        }
    }

    /// <summary>
    /// Finds and caches CameraControl on first use, then moves the camera, smoothly or at once.
    /// </summary>
    public static void MoveCameraToPos(Vector3 _pos, bool _smooth)
    {
        if (camControl == null)
        {
            GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
            if (go != null)
            {
                camControl = go.GetComponent<CameraControl>();

                if (camControl != null)
                {
                    camControl.MoveCamToPos(_pos, _smooth);
                }
            }
        }
        else
        {
            camControl.MoveCamToPos(_pos, _smooth);
        }
    }

    /// <summary>
    /// Finds and caches CameraControl on first use, then asks it to show the object.
    /// </summary>
    public static void CenterCamera(GameObject _object)
    {
        if (camControl == null)
        {
            GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
            if (go != null)
            {
                camControl = go.GetComponent<CameraControl>();

                if (camControl != null)
                {
                    camControl.SetObjectVisible(_object);
                }
            }
        }
        else
        {
            camControl.SetObjectVisible(_object);
        }
    }

    /// <summary>
    /// Finds and caches CameraControl on first use, then asks it to show the bounds.
    /// </summary>
    public static void CenterCamera(Bounds bound)
    {
        if (camControl == null)
        {
            GameObject go = GameObject.FindGameObjectWithTag("MainCamera");

            if (go != null)
            {
                camControl = go.GetComponent<CameraControl>();

                if (camControl != null)
                {
                    camControl.SetBoundsVisible(bound);
                }
            }
        }
        else
        {
            camControl.SetBoundsVisible(bound);
        }
    }

    /// <summary>
    /// Cached controller shared by CenterCamera, MoveCameraToPos and the two other CenterCamera
    /// overloads.
    /// </summary>
    private static CameraControl camControl;

    /// <summary>
    /// Nearest hit along MouseRay on the default raycast layers. RaycastHit.transform is the
    /// attached Rigidbody's transform when there is one, so a child collider can report its body's
    /// object.
    /// </summary>
    public static GameObject UnderTheMouse()
    {
        RaycastHit hit;

        if (Physics.Raycast(MouseRay, out hit, Mathf.Infinity))
        {
            return hit.transform.gameObject;
        }

        return null;
    }

    #region Extrude something

    public static Vector2[] GetUILinePoints(Texture2D tex, float meshDepth, float meshWidth, float meshHeight, float pivotDepthOffset, float pixelTransparencyThreshold)
    {
        int imageWidth = tex.width;
        int imageHeight = tex.height;
        float edgeClip = Mathf.Clamp(pixelTransparencyThreshold, 1, 255) / 255f;
        MC_SimpleSurfaceEdge edgeFinder = new MC_SimpleSurfaceEdge(tex.GetPixels(), imageWidth, imageHeight, edgeClip);
        return new Vector2[edgeFinder.GetAllEdgeVertices().Count];
    }
    
    /// <summary>
    /// Extrudes a texture's outline into a slab. Outline vertices from GetOutsideEdgeVertices are
    /// filled by Triangulator; the vertex array holds four copies: [0,n) front cap, [n,2n) back
    /// cap, [2n,3n) and [3n,4n) sides, so sides get their own normals. x is mirrored (1 − u),
    /// shifted by half a pixel, scaled to meshWidth by meshHeight around the centre, placed at
    /// ±meshDepth/2 minus pivotDepthOffset and turned by Euler(−90, 0, 180).
    /// </summary>
    public static Mesh CreateMeshByTex(Texture2D tex, float meshDepth, float meshWidth, float meshHeight, float pivotDepthOffset, float pixelTransparencyThreshold)
    {
        int imageWidth = tex.width;
        int imageHeight = tex.height;
        float edgeClip = Mathf.Clamp(pixelTransparencyThreshold, 1, 255) / 255f;
        MC_SimpleSurfaceEdge edgeFinder = new MC_SimpleSurfaceEdge(tex.GetPixels(), imageWidth, imageHeight, edgeClip);
        Vector2[] outlinePixels = edgeFinder.GetOutsideEdgeVertices();
        Triangulator trianglulator = new Triangulator(outlinePixels);
        float depth = -meshDepth / 2f;
        float halfPixelHeight = 0.5f / imageHeight;
        float halfPixelWidth = 0.5f / imageWidth;
        int[] tris = trianglulator.Triangulate();
        Vector2[] uvs = new Vector2[outlinePixels.Length * 4];
        Vector3[] vertices = new Vector3[outlinePixels.Length * 4];
        Quaternion rot = Quaternion.Euler(-90, 0, 180);
        for (int i = 0; i < outlinePixels.Length; i++)
        {
            float x = 1 - (outlinePixels[i].x / imageWidth) - halfPixelWidth;
            float y = (outlinePixels[i].y / imageHeight) + halfPixelHeight;
            x = (x * meshWidth) - (meshWidth / 2f);
            y = (y * meshHeight) - (meshHeight / 2f);
            vertices[i] = rot * new Vector3(x, y, -depth - pivotDepthOffset);
            vertices[i + outlinePixels.Length] = rot * new Vector3(x, y, depth - pivotDepthOffset);
            vertices[i + outlinePixels.Length * 2] = rot * new Vector3(x, y, -depth - pivotDepthOffset);
            vertices[i + outlinePixels.Length * 3] = rot * new Vector3(x, y, depth - pivotDepthOffset);
            uvs[i] = edgeFinder.GetUVForIndex(i);
            uvs[i + outlinePixels.Length] = uvs[i];
            uvs[i + outlinePixels.Length * 2] = uvs[i];
            uvs[i + outlinePixels.Length * 3] = uvs[i];
        }

        // Index layout: front cap, back cap in reverse order, six indices per side quad for n − 1
        // edges, and one closing quad from the last outline vertex back to the first. Example: n =
        // 4 and 6 cap indices give 12 + 24 = 36 indices, side quads at 12..29 and the closing quad
        // at 30..35.
        int[] triangles = new int[(tris.Length * 2) + (outlinePixels.Length * 6)];
        for (int i = 0; i < tris.Length; i++)
        {
            triangles[i] = tris[i];
            // Writing the back cap from the end of its block reverses the index order, which
            // reverses each triangle's winding so the back faces the other way.
            triangles[(tris.Length * 2) - i - 1] = tris[i] + outlinePixels.Length;
        }

        for (int i = 0; i < outlinePixels.Length - 1; i++)
        {
            triangles[(tris.Length * 2) + (i * 6)] = (outlinePixels.Length * 2) + i + 1;
            triangles[(tris.Length * 2) + (i * 6) + 1] = (outlinePixels.Length * 2) + i;
            triangles[(tris.Length * 2) + (i * 6) + 2] = (outlinePixels.Length * 2) + i + 1 + outlinePixels.Length;
            triangles[(tris.Length * 2) + (i * 6) + 3] = (outlinePixels.Length * 2) + i + 1 + outlinePixels.Length;
            triangles[(tris.Length * 2) + (i * 6) + 4] = (outlinePixels.Length * 2) + i;
            triangles[(tris.Length * 2) + (i * 6) + 5] = (outlinePixels.Length * 2) + i + outlinePixels.Length;
        }

        triangles[triangles.Length - 6] = outlinePixels.Length * 2;
        triangles[triangles.Length - 5] = (outlinePixels.Length * 2) + outlinePixels.Length - 1;
        triangles[triangles.Length - 4] = (outlinePixels.Length * 2) + outlinePixels.Length;
        triangles[triangles.Length - 3] = (outlinePixels.Length * 2) + outlinePixels.Length;
        triangles[triangles.Length - 2] = (outlinePixels.Length * 2) + outlinePixels.Length - 1;
        triangles[triangles.Length - 1] = (outlinePixels.Length * 2) + (outlinePixels.Length * 2) - 1;

        // A negative width mirrors x, which reverses winding; the triangles are passed to
        // GUtilities.FlipTriangles so faces point outward again.
        if (meshWidth < 0)
        {
            GUtilities.FlipTriangles(ref triangles);
        }

        Mesh result = new Mesh
        {
            vertices = vertices,
            triangles = triangles,
            uv = uvs
        };
        result.RecalculateNormals();
        result.RecalculateBounds();

        return result;
    }
    #endregion

    /// <summary>
    /// Quad in the local XZ plane at height _shift with half sizes halfWidth and halfLength.
    /// Triangles (2,1,0) and (0,3,2) wind clockwise seen from above, so the face points up,
    /// matching the explicit up normals that RecalculateNormals then recomputes. transform.up is
    /// set before the position so local Y follows _orientation. The material is assigned as
    /// sharedMaterial, with no per-object copy.
    /// </summary>
    public static GameObject CreatePlane(Vector3 _pos, Vector3 _orientation, Material _mat, float _shift, string _name, string meshName = "Generic", float halfWidth = 0.5f, float halfLength = 0.5f)
    {
        GameObject plane = new GameObject(_name);

        MeshRenderer _r = plane.AddComponent<MeshRenderer>();
        MeshFilter _mf = plane.AddComponent<MeshFilter>();

        Mesh _mesh = new Mesh();
        _mesh.name = meshName;

        var vertices = new Vector3[4];

        vertices[0] = new Vector3(halfWidth, _shift, halfLength);
        vertices[1] = new Vector3(-halfWidth, _shift, halfLength);
        vertices[2] = new Vector3(-halfWidth, _shift, -halfLength);
        vertices[3] = new Vector3(halfWidth, _shift, -halfLength);

        _mesh.vertices = vertices;

        Vector3[] normals = new Vector3[4];
        normals[0] = Vector3.up;
        normals[1] = Vector3.up;
        normals[2] = Vector3.up;
        normals[3] = Vector3.up;

        _mesh.normals = normals;

        Vector2[] uvs = new Vector2[4];
        uvs[0] = new Vector2(1f, 1f);
        uvs[1] = new Vector2(0f, 1f);
        uvs[2] = new Vector2(0f, 0f);
        uvs[3] = new Vector2(1f, 0f);

        _mesh.uv = uvs;

        _mesh.triangles = new int[] { 2, 1, 0, 0, 3, 2 };
        _mesh.RecalculateBounds();
        _mesh.RecalculateNormals();
        _mf.sharedMesh = _mesh;
        _r.sharedMaterial = _mat;

        plane.transform.up = _orientation;
        plane.transform.position = _pos;

        return plane;
    }

    /// <summary>
    /// Unit square at height _shift split at x = 0 into two halves, giving four triangles over six
    /// vertices with UVs per vertex. Normals are set, recomputed by MeshCreator.CalcNormals and
    /// then again by RecalculateNormals.
    /// </summary>
    public static GameObject CreatePlane6Points(Vector3 _pos, Vector3 _orientation, Material _mat, float _shift, string _name)
    {
        GameObject plane = new GameObject(_name);

        MeshRenderer _r = plane.AddComponent<MeshRenderer>();
        MeshFilter _mf = plane.AddComponent<MeshFilter>();

        Mesh _mesh = new Mesh();
        var vertices = new Vector3[6];

        vertices[0] = new Vector3(0.5f, _shift, 0.5f);
        vertices[1] = new Vector3(0.0f, _shift, 0.5f);
        vertices[2] = new Vector3(-0.5f, _shift, 0.5f);
        vertices[3] = new Vector3(-0.5f, _shift, -0.5f);
        vertices[4] = new Vector3(0.0f, _shift, -0.5f);
        vertices[5] = new Vector3(0.5f, _shift, -0.5f);

        _mesh.vertices = vertices;

        Vector3[] normals = new Vector3[6];
        normals[0] = Vector3.up;
        normals[1] = Vector3.up;
        normals[2] = Vector3.up;
        normals[3] = Vector3.up;
        normals[4] = Vector3.up;
        normals[5] = Vector3.up;

        _mesh.normals = normals;

        Vector2[] uvs = new Vector2[6];
        uvs[0] = new Vector2(1f, 1f);
        uvs[1] = new Vector2(1f, 0.5f);
        uvs[2] = new Vector2(0f, 1f);
        uvs[3] = new Vector2(0f, 0f);
        uvs[4] = new Vector2(0.5f, 0f);
        uvs[5] = new Vector2(1f, 0f);

        _mesh.uv = uvs;
        _mesh.triangles = new int[] {
            1, 0, 5,
            4, 1, 5,
            4, 3, 1,
            3, 2, 1,
        };
        _mesh.normals = MeshCreator.CalcNormals(_mesh.triangles, _mesh.vertices);
        _mesh.RecalculateBounds();
        _mesh.RecalculateNormals();
        _mf.sharedMesh = _mesh;
        _r.material = _mat;

        plane.transform.up = _orientation;
        plane.transform.position = _pos;

        return plane;
    }

    /// <summary>
    /// Each convenience overload makes a new "VertexLit" material per call; Shader.Find returns
    /// null if that shader is not in the build.
    /// </summary>
    public static GameObject CreatePlane(Vector3 _pos, Vector3 _orientation)
    {
        return CreatePlane(_pos, _orientation, new Material(Shader.Find("VertexLit")), 0f, "SmallPlane");
    }

    public static GameObject CreatePlane(float _shift, string _name)
    {
        return CreatePlane(Vector3.zero, Vector3.up, new Material(Shader.Find("VertexLit")), _shift, _name);
    }

    public static GameObject CreatePlane(string _name)
    {
        return CreatePlane(Vector3.zero, Vector3.up, new Material(Shader.Find("VertexLit")), 0f, _name);
    }

    public static GameObject CreatePlane()
    {
        return CreatePlane(Vector3.zero, Vector3.up, new Material(Shader.Find("VertexLit")), 0f, "SmallPlane");
    }

    /// <summary>
    /// Primitive cube with its default BoxCollider; the material is set through Renderer.material.
    /// </summary>
    public static GameObject CreateCube(Vector3 pos, Material mat, string _name)
    {
        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.name = _name;
        cube.GetComponent<Renderer>().material = mat;
        cube.transform.position = pos;

        return cube;
    }

    public static void ChangeCameraToWalk()
    {
        ChangeCameraByTag("WalkCamera");
    }

    public static void ChangeCameraToMain()
    {
        ChangeCameraByTag("MainCamera");
    }

    /// <summary>
    /// Switches CCamera.current to the Camera on the first object with the tag; if none has a
    /// Camera, current is unchanged. FindGameObjectWithTag throws for a tag that is not defined in
    /// the project.
    /// </summary>
    public static void ChangeCameraByTag(string _tag)
    {
        if (string.IsNullOrEmpty(_tag))
        {
            return;
        }

        GameObject go = GameObject.FindGameObjectWithTag(_tag);

        if (go != null && go.GetComponent<Camera>() != null)
        {
            CCamera.current = go.GetComponent<Camera>();
        }
    }

    /// <summary>
    /// Component-wise midpoint of two colours with the midpoint alpha halved again: two opaque
    /// colours give alpha 0.5.
    /// </summary>
    public static Color LerpSM(Color a, Color b)
    {
        return new Color(LerpSM(a.r, b.r), LerpSM(a.g, b.g), LerpSM(a.b, b.b), LerpSM(a.a, b.a) * 0.5f);
    }

    public static float LerpSM(float a, float b)
    {
        return (b + a) * 0.5f;
    }

    /// <summary>
    /// Width available for an opening centred at _pos, twice the free distance on its nearer side
    /// so it stays symmetric. Curved walls work in wall coefficients: the span starts at [0.05,
    /// 0.95], is narrowed by p1–p4 and by the four footprint corners of every other door and
    /// window, then measured along the local curve direction to the start and end limits. Straight
    /// walls raycast instead. Example: obstacles 1.2 and 2.0 away give 2.4, minus the margin 2.35.
    /// </summary>
    public static float MaxWidthOnWall(UFWallsPlan _wall, Vector3 _pos)
    {
        float result = 0f;
        if (_wall.curve)
        {
            Vector3 posInPlan = _wall.PointOnThis(_pos);

            float pos = _wall.CoefOnThis(_pos);
            float startPos = 0.05f;
            startPos = Mathf.Max(startPos, _wall.CoefOnThis(_wall.p1));
            startPos = Mathf.Max(startPos, _wall.CoefOnThis(_wall.p2));
            float endPos = 0.95f;
            endPos = Mathf.Min(endPos, _wall.CoefOnThis(_wall.p3));
            endPos = Mathf.Min(endPos, _wall.CoefOnThis(_wall.p4));

            for (int i = 0; i < _wall.Doors.Count; i++)
            {
                if (_pos == _wall.Doors[i].thisTransform.position) continue;
                // Whether a door counts as a start or end limit depends on its startPointDist
                // compared with the coefficient of _pos.
                if (_wall.Doors[i].startPointDist < pos)
                {
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position + _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f + _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), startPos);
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position - _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f + _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), startPos);
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position - _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f - _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), startPos);
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position + _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f - _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), startPos);
                }
                else
                {
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position + _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f + _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), endPos);
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position - _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f + _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), endPos);
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position - _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f - _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), endPos);
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position + _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f - _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), endPos);
                }
            }

            for (int i = 0; i < _wall.Windows.Count; i++)
            {
                if (_pos == _wall.Windows[i].thisTransform.position) continue;
                if (_wall.Windows[i].startPointDist < pos)
                {
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position + _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f + _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), startPos);
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position - _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f + _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), startPos);
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position - _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f - _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), startPos);
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position + _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f - _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), startPos);
                }
                else
                {
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position + _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f + _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), endPos);
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position - _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f + _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), endPos);
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position - _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f - _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), endPos);
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position + _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f - _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), endPos);
                }
            }

            Vector3 doorWidthDir = (BezjeInterp.GetInterPos(_wall, pos - 0.005f) - BezjeInterp.GetInterPos(_wall, pos + 0.005f)).normalized;

            var otherPos = Vector3.Lerp(_wall.pointStart.thisTransform.position, _wall.pointEnd.thisTransform.position, endPos);
            var otherPos1 = BezjeInterp.GetInterPos(_wall, endPos);
            var inter = LineIntersect(posInPlan.x, posInPlan.z, (posInPlan + doorWidthDir).x, (posInPlan + doorWidthDir).z, otherPos.x, otherPos.z, otherPos1.x, otherPos1.z);
            result = Vector3.Distance(posInPlan, new Vector3(inter.x, posInPlan.y, inter.y));

            otherPos = Vector3.Lerp(_wall.pointStart.thisTransform.position, _wall.pointEnd.thisTransform.position, startPos);
            otherPos1 = BezjeInterp.GetInterPos(_wall, startPos);
            inter = LineIntersect(posInPlan.x, posInPlan.z, (posInPlan + doorWidthDir).x, (posInPlan + doorWidthDir).z, otherPos.x, otherPos.z, otherPos1.x, otherPos1.z);
            result = Mathf.Min(result, Vector3.Distance(posInPlan, new Vector3(inter.x, posInPlan.y, inter.y))) * 2;
        }
        else
        {
            RaycastHit hit;
            result = float.MaxValue;
            Vector3 pos = MinDistToLinePosWShift(_wall, _pos);
            // Four rays start at 45% of the wall width to either side along the wall's forward
            // axis and run both ways along shiftRight, so objects touching either side are found;
            // only "WallObjects", "SimplePoint" and "WallLimit" layers count.
            if (Physics.Raycast(new Ray(pos + _wall.thisTransform.forward * _wall.width * 0.45f, _wall.shiftRight), out hit, Mathf.Infinity, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("WallObjects"), LayerMask.NameToLayer("SimplePoint"), LayerMask.NameToLayer("WallLimit"))))
            {
                result = hit.distance * 2;
            }

            if (Physics.Raycast(new Ray(pos - _wall.thisTransform.forward * _wall.width * 0.45f, _wall.shiftRight), out hit, Mathf.Infinity, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("WallObjects"), LayerMask.NameToLayer("SimplePoint"), LayerMask.NameToLayer("WallLimit"))))
            {
                result = Mathf.Min(result, hit.distance * 2);
            }

            if (Physics.Raycast(new Ray(pos + _wall.thisTransform.forward * _wall.width * 0.45f, -_wall.shiftRight), out hit, Mathf.Infinity, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("WallObjects"), LayerMask.NameToLayer("SimplePoint"), LayerMask.NameToLayer("WallLimit"))))
            {
                result = Mathf.Min(result, hit.distance * 2);
            }

            if (Physics.Raycast(new Ray(pos - _wall.thisTransform.forward * _wall.width * 0.45f, -_wall.shiftRight), out hit, Mathf.Infinity, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("WallObjects"), LayerMask.NameToLayer("SimplePoint"), LayerMask.NameToLayer("WallLimit"))))
            {
                result = Mathf.Min(result, hit.distance * 2);
            }

            // No hit at all gives 0, not an unlimited width.
            if (result == float.MaxValue)
            {
                result = 0f;
            }
        }

        // 0.05 margin from the limits in both branches; a negative result is logged but still
        // returned.
        result -= 0.05f;

        if (result < 0f)
        {
            Debug.LogWarning("Max width is less than 0");
        }

        return result;
    }

    /// <summary>
    /// Returns the coefficient halfway across the free span around _pos, starting from [0.01,
    /// 0.99]. Curved walls narrow it from p1–p4 and the corners of other doors and windows;
    /// straight walls use four rays from the projection of _pos, 49.9% of the width to each side,
    /// along ±right. Each hit beyond pos lowers the end and each before it raises the start; a hit
    /// exactly at pos is ignored. Example: pos 0.4 with hits at 0.2 and 0.7 gives 0.45.
    /// </summary>
    public static float FindCenterOfTheWall(UFWallsPlan _wall, Vector3 _pos)
    {
        float hitCoef = 0;
        float startPos = 0.01f;
        float endPos = 0.99f;
        
        float pos = _wall.CoefOnThis(_pos);

        if (_wall.curve)
        {
            startPos = Mathf.Max(startPos, _wall.CoefOnThis(_wall.p1));
            startPos = Mathf.Max(startPos, _wall.CoefOnThis(_wall.p2));
            endPos = Mathf.Min(endPos, _wall.CoefOnThis(_wall.p3));
            endPos = Mathf.Min(endPos, _wall.CoefOnThis(_wall.p4));

            for (int i = 0; i < _wall.Doors.Count; i++)
            {
                if (_pos == _wall.Doors[i].thisTransform.position) continue;
                if (_wall.Doors[i].startPointDist < pos)
                {
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position + _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f + _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), startPos);
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position - _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f + _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), startPos);
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position - _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f - _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), startPos);
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position + _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f - _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), startPos);
                }
                else
                {
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position + _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f + _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), endPos);
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position - _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f + _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), endPos);
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position - _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f - _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), endPos);
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Doors[i].thisTransform.position + _wall.Doors[i].thisTransform.right * _wall.Doors[i].thisTransform.localScale.x * 0.5f - _wall.Doors[i].thisTransform.forward * _wall.Doors[i].thisTransform.localScale.z * 0.5f), endPos);
                }
            }

            for (int i = 0; i < _wall.Windows.Count; i++)
            {
                if (_pos == _wall.Windows[i].thisTransform.position) continue;
                if (_wall.Windows[i].startPointDist < pos)
                {
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position + _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f + _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), startPos);
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position - _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f + _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), startPos);
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position - _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f - _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), startPos);
                    startPos = Mathf.Max(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position + _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f - _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), startPos);
                }
                else
                {
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position + _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f + _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), endPos);
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position - _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f + _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), endPos);
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position - _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f - _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), endPos);
                    endPos = Mathf.Min(_wall.CoefOnThis(_wall.Windows[i].thisTransform.position + _wall.Windows[i].thisTransform.right * _wall.Windows[i].thisTransform.localScale.x * 0.5f - _wall.Windows[i].thisTransform.forward * _wall.Windows[i].thisTransform.localScale.z * 0.5f), endPos);
                }
            }
        }
        else
        {
            RaycastHit hit;
            Vector3 pos1 = MinDistToLinePos(_wall.pointStart, _wall.pointEnd, _pos);

            if (Physics.Raycast(new Ray(pos1 + _wall.thisTransform.forward * _wall.width * 0.499f, _wall.thisTransform.right), out hit, Mathf.Infinity, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("WallObjects"), LayerMask.NameToLayer("SimplePoint"), LayerMask.NameToLayer("WallLimit"))))
            {
                hitCoef = _wall.CoefOnThis(hit.point);

                if (hitCoef > pos)
                {
                    endPos = Mathf.Min(endPos, hitCoef);
                }
                else if (hitCoef < pos)
                {
                    startPos = Mathf.Max(startPos, hitCoef);
                }
            }

            if (Physics.Raycast(new Ray(pos1 - _wall.thisTransform.forward * _wall.width * 0.499f, _wall.thisTransform.right), out hit, Mathf.Infinity, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("WallObjects"), LayerMask.NameToLayer("SimplePoint"), LayerMask.NameToLayer("WallLimit"))))
            {
                hitCoef = _wall.CoefOnThis(hit.point);

                if (hitCoef > pos)
                {
                    endPos = Mathf.Min(endPos, hitCoef);
                }
                else if (hitCoef < pos)
                {
                    startPos = Mathf.Max(startPos, hitCoef);
                }
            }

            if (Physics.Raycast(new Ray(pos1 + _wall.thisTransform.forward * _wall.width * 0.499f, -_wall.thisTransform.right), out hit, Mathf.Infinity, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("WallObjects"), LayerMask.NameToLayer("SimplePoint"), LayerMask.NameToLayer("WallLimit"))))
            {
                hitCoef = _wall.CoefOnThis(hit.point);

                if (hitCoef > pos)
                {
                    endPos = Mathf.Min(endPos, hitCoef);
                }
                else if (hitCoef < pos)
                {
                    startPos = Mathf.Max(startPos, hitCoef);
                }
            }

            if (Physics.Raycast(new Ray(pos1 - _wall.thisTransform.forward * _wall.width * 0.499f, -_wall.thisTransform.right), out hit, Mathf.Infinity, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("WallObjects"), LayerMask.NameToLayer("SimplePoint"), LayerMask.NameToLayer("WallLimit"))))
            {
                hitCoef = _wall.CoefOnThis(hit.point);

                if (hitCoef > pos)
                {
                    endPos = Mathf.Min(endPos, hitCoef);
                }
                else if (hitCoef < pos)
                {
                    startPos = Mathf.Max(startPos, hitCoef);
                }
            }
        }

        return (endPos + startPos) * 0.5f;
    }

    /// <summary>
    /// Sets or clears one bit; any non-zero value sets. Example: dw 5 (binary 101) with bit 1 set
    /// gives 7; with bit 0 cleared gives 4.
    /// </summary>
    public static void SetBit(ref int dw, int nBitNumber, int nBitValue)
    {
        int Mask = 1 << nBitNumber;

        if (nBitValue == 0)
        {
            Mask = ~Mask;
            dw = dw & Mask;
        }
        else
        {
            dw = dw | Mask;
        }
    }

    /// <summary>
    /// Returns 1 or 0 for the bit; bit 31 also works because the mask is compared as a whole.
    /// </summary>
    public static int GetBit(int dw, int nBitNumber)
    {
        int Mask = 1 << nBitNumber;

        if ((Mask & dw) == Mask)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Seeds points with the wall's start (or end when fromSP is false) and walks turning right at
    /// each fork. The points list is filled in place and ignoredWallsId collects walls pruned on
    /// the way. Codes: 0 closed outline, 1 bad input or an outline going the wrong way per
    /// Floor.IsRightPointsDirection, 2 walk reached a point already listed, 3 dead end, 4
    /// backtracking ran out of points.
    /// </summary>
    public static int FindCloseAreaPoints(UFWallsPlan startWall, List<SimplePoint> points, List<int> ignoredWallsId, bool fromSP)
    {
        if (startWall == null || points == null || ignoredWallsId == null)
        {
            return 1;
        }

        var startSP = startWall.pointStart;

        if (!fromSP)
        {
            startSP = startWall.pointEnd;
        }

        points.Add(startSP);

        var code = FindCloseArea(startWall, points, ignoredWallsId, true);

        if (code == 0 && !Floor.IsRightPointsDirection(points))
        {
            return 1;
        }

        return code;
    }

    //Ischet ploshad' vidmiclaymuii
    public static int StartCalculateOutArea(UFWallsPlan startWall, List<SimplePoint> points, List<int> ignoredWallsId)
    {
        // Picks the wall end with the smaller x: Cross(start − end, forward).y equals −(start.x −
        // end.x), which is negative when start lies to the right, so the end point is used then.
        // The walk turns left at each fork and no direction check follows.
        if (startWall == null || points == null || ignoredWallsId == null)
        {
            return 1;
        }

        var startSP = startWall.pointStart;

        if (Vector3.Cross(startWall.pointStart.transform.position - startWall.pointEnd.transform.position, Vector3.forward).y < 0)
        {
            startSP = startWall.pointEnd;
        }

        points.Add(startSP);

        return FindCloseArea(startWall, points, ignoredWallsId, false);
    }

    /// <summary>
    /// Sums the areas of all triangles in mesh-local units, across every submesh.
    /// </summary>
    public static float CalcAreaOfMesh(this Mesh mesh)
    {
        if (mesh == null)
        {
            return 0f;
        }

        return CalcAreaOfTriangles(mesh.triangles, mesh.vertices);
    }

    /// <summary>
    /// Expects indices in groups of three; null arrays give 0.
    /// </summary>
    public static float CalcAreaOfTriangles(int[] triangles, Vector3[] vertices)
    {
        if (triangles == null || vertices == null)
        {
            return 0f;
        }

        var area = 0f;

        for (int i = 0; i < triangles.Length; i += 3)
        {
            area += CalcAreaOfTriangle(vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]]);
        }
        return area;
    }

    /// <summary>
    /// Area as half of |v1|·|v2|·sin of the angle between them; gives the same value as
    /// CalcAreaOfTriangle.
    /// </summary>
    public static float CalcAreaOfTriangleOLD(Vector3 a, Vector3 b, Vector3 c)
    {
        var v1 = b - a;
        var v2 = c - a;

        return (v1.magnitude * v2.magnitude) * Mathf.Sin(Vector3.Angle(v1, v2) * Mathf.Deg2Rad) * 0.5f;
    }

    /// <summary>
    /// Half the length of the cross product, written out per component. Example: (0,0,0), (2,0,0),
    /// (0,0,3) give a = 0, b = −6, c = 0, so area 3.
    /// </summary>
    public static float CalcAreaOfTriangle(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float a = ((p2.y - p1.y) * (p3.z - p1.z) - (p2.z - p1.z) * (p3.y - p1.y));
        float b = ((p2.z - p1.z) * (p3.x - p1.x) - (p2.x - p1.x) * (p3.z - p1.z));
        float c = ((p2.x - p1.x) * (p3.y - p1.y) - (p2.y - p1.y) * (p3.x - p1.x));
        return 0.5f * Mathf.Sqrt(a * a + b * b + c * c);
    }

    /// <summary>
    /// Collects the points' world positions and measures them with the array overload.
    /// </summary>
    public static float CalcAreaBySimplePoints(List<SimplePoint> points)
    {
        Vector3[] _pos = new Vector3[points.Count];

        for (int i = 0; i < points.Count; i++)
        {
            _pos[i] = points[i].thisTransform.position;
        }

        return CalcAreaBySimplePoints(_pos);
    }

    /// <summary>
    /// Shoelace formula in the XZ plane, y ignored: the sum of x_i·(z_{i−1} − z_{i+1}), halved and
    /// made positive so either winding works. Example: square (0,0), (1,0), (1,1), (0,1) as x,z
    /// gives 0 − 1 − 1 + 0 = −2, so area 1. Fewer than three points give 0.
    /// </summary>
    public static float CalcAreaBySimplePoints(Vector3[] poses)
    {
        float result = 0f;

        if (poses == null || poses.Length < 3)
        {
            return result;
        }

        for (int i = 0; i < poses.Length; i++)
        {
            float partial = 0f;

            if (i == 0)
            {
                partial = poses[i].x * (poses[poses.Length - 1].z - poses[i + 1].z);
                result += partial;
            }
            else if (i == poses.Length - 1)
            {
                partial = poses[i].x * (poses[i - 1].z - poses[0].z);
                result += partial;
            }
            else
            {
                partial = poses[i].x * (poses[i - 1].z - poses[i + 1].z);
                result += partial;
            }
        }

        return Mathf.Abs(result / 2f);
    }

    //Poisk closinx ploshadi
    private static UFWallsPlan GetWallByTwoPoints(SimplePoint p1, SimplePoint p2)
    {
        // Returns the first wall, matched by id, that both points share, or null; the cost is the
        // product of their wall counts.
        for (int i = 0; i < p1.walls.Count; i++)
        {
            for (int j = 0; j < p2.walls.Count; j++)
            {
                if (p1.walls[i].id == p2.walls[j].id)
                {
                    return p1.walls[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// One recursive step of the outline walk. points[0] is the outline's origin and the last point
    /// is where startWall is left from. The wall's far end closing on points[0] returns 0; a far
    /// end already listed returns 2; otherwise it is appended and the next wall is chosen by
    /// turning right (clockwize) or left. A null choice is explained by findNextRightWallCode: 0
    /// closed, 5 dead end, 6 loop back to pointX; other values give 3. Recursion depth grows with
    /// walked points and backtracks.
    /// </summary>
    public static int FindCloseArea(UFWallsPlan startWall, List<SimplePoint> points, List<int> ignoredWallsId, bool clockwize)
    {
        if (startWall == null || points.Count <= 0)
        {
            return 1;
        }

        SimplePoint fromP = points[points.Count - 1];
        SimplePoint toP = points[0];

        if (fromP == null || toP == null)
        {
            return 1;
        }

        // A wall pruned earlier is not walked: the last point is dropped and the walk resumes from
        // the wall between the new last two points.
        if (ignoredWallsId.Contains(startWall.id))
        {
            points.RemoveAt(points.Count - 1);
            if (points.Count > 2)
            {
                return FindCloseArea(GetWallByTwoPoints(points[points.Count - 1], points[points.Count - 2]), points, ignoredWallsId, clockwize);
            }
        }

        SimplePoint newP = startWall.GetOtherPoint(fromP);

        if (newP == null)
        {
            return 1;
        }

        if (newP.id == toP.id)
        {
            return 0;
        }

        if (!ContainsPoint(points, newP))
        {
            points.Add(newP);
        }
        else
        {
            return 2;
        }

        UFWallsPlan nextWall = clockwize ? (FindNextRightWall(startWall, newP, points, ignoredWallsId)) : (FindNextLeftWall(startWall, newP, points, ignoredWallsId));

        if (nextWall == null)
        {
            if (findNextRightWallCode == 0)
            {
                return 0;
            }
            else if (findNextRightWallCode == 5)
            {
                points.Remove(newP);
                if (points.Count > 2)
                {
                    var p5 = GetWallByTwoPoints(points[points.Count - 1], points[points.Count - 2]);
                    points.RemoveAt(points.Count - 1);
                    return FindCloseArea(p5, points, ignoredWallsId, clockwize);
                }
                else
                {
                    if (points.Count == 2)
                    {
                        startWall = points[0].GetCommonWall(points[1]);
                        newP = points[1];
                        var nextWall1 = clockwize ? (FindNextRightWall(startWall, newP, points, ignoredWallsId)) : (FindNextLeftWall(startWall, newP, points, ignoredWallsId));
                        return FindCloseArea(nextWall1, points, ignoredWallsId, clockwize);
                    }
                    return 4;
                }
            }
            else if (findNextRightWallCode == 6)
            {
                int idx = points.IndexOf(pointX);

                var ptsForRemoveCheck = points.GetRange(idx, points.Count - idx);

                List<UFWallsPlan> forRemCheckWalls = new List<UFWallsPlan>();

                for (int i = 0; i < ptsForRemoveCheck.Count; i++)
                {
                    int _id = TriangulatorD.GetCircleIndex(i + 1, ptsForRemoveCheck.Count);

                    forRemCheckWalls.Add(ptsForRemoveCheck[i].GetCommonWall(ptsForRemoveCheck[_id]));
                }

                if (ptsForRemoveCheck.Count > 2)
                {
                    points.RemoveRange(0, idx);
                    return 0;
                }

                // A two-point cycle is cut back to pointX; another wall at pointX that is not the
                // incoming one, not ignored and not part of the cycle is tried next.
                points.RemoveRange(idx + 1, points.Count - idx - 1);
                var fromW = GetWallByTwoPoints(points[idx], points[idx - 1]);

                UFWallsPlan otherWallACon = null;
                foreach (var otherWall in pointX.walls)
                {
                    if (otherWall.id != fromW.id)
                        if (!ignoredWallsId.Contains(otherWall.id))
                            if (!forRemCheckWalls.Contains(otherWall))
                            {
                                otherWallACon = otherWall;
                                break;
                            }
                }
                if (otherWallACon != null)
                {
                    points.Add(otherWallACon.GetOtherPoint(pointX));
                    return FindCloseArea(otherWallACon, points, ignoredWallsId, clockwize);
                }

                // With no such wall, the incoming wall is ignored, pointX and later points are
                // dropped and the walk resumes one step back; too few points give 4.
                var p7 = GetWallByTwoPoints(points[idx], points[idx - 1]);
                ignoredWallsId.Add(p7.id);
                points.RemoveRange(idx, points.Count - idx);

                if (points.Count > 2)
                {
                    p7 = GetWallByTwoPoints(points[points.Count - 1], points[points.Count - 2]);
                    points.RemoveAt(points.Count - 1);
                    return FindCloseArea(p7, points, ignoredWallsId, clockwize);
                }
                return 4;
            }

            return 3;
        }

        return FindCloseArea(nextWall, points, ignoredWallsId, clockwize);
    }

    /// <summary>
    /// Uses the last recorded fork (point id, wall id): if the last point is that fork it is
    /// dropped and the wall ignored. Then, scanning back, when the point before index i is the
    /// fork, the wall between them is ignored and the last point removed; returns whether that
    /// happened.
    /// </summary>
    private static bool MoveToPreviousFork(List<SimplePoint> points, List<int> ignoredWallsId, List<KeyValuePair<int, int>> forksIndexes)
    {
        int startId = forksIndexes[forksIndexes.Count - 1].Key;
        int wallId = forksIndexes[forksIndexes.Count - 1].Value;

        if (points[points.Count - 1].id == startId)
        {
            points.RemoveAt(points.Count - 1);
            ignoredWallsId.Add(wallId);
        }

        for (int i = points.Count - 1; i > 0; i--)
        {
            if (points[i - 1].id == startId)
            {
                var p1 = GetWallByTwoPoints(points[i], points[i - 1]);

                if (p1 != null)
                {
                    ignoredWallsId.Add(p1.id);
                    points.RemoveAt(points.Count - 1);
                    return true;
                }
                else
                {
                    points.RemoveAt(points.Count - 1);
                }
            }
        }
        return false;
    }

    //For restricted zone calc
    private static int NonIgnoredWallCount(SimplePoint point, List<int> ignoredWallsId)
    {
        // Counts the point's walls whose ids are not ignored; a count of 1 means the point can
        // only be left back through the wall that reached it.
        int result = 0;
        for (int i = 0; i < point.walls.Count; i++)
        {
            if (!ignoredWallsId.Contains(point.walls[i].id))
            {
                result++;
            }
        }

        return result;
    }

    /// <summary>
    /// Right for floors, Left for holes
    /// </summary>
    private static UFWallsPlan FindNextRightWall(UFWallsPlan wall, SimplePoint point, List<SimplePoint> points, List<int> ignoredWallsId)
    {
        // Among the point's other non-ignored walls, picks the one with the largest signed angle
        // from the incoming direction, i.e. the sharpest right turn. Example: arriving along +x, a
        // wall toward −z scores +90 and one toward +z −90, so −z wins. Sets findNextRightWallCode
        // to −1 for missing points or no choice, 5 for a dead end (also ignoring the incoming
        // wall), 0 when the choice leads to points[0], and 6 with pointX when it leads to another
        // listed point.
        var otherP = wall.GetOtherPoint(point);

        if (point == null || point.thisTransform == null || otherP == null || otherP.thisTransform == null)
        {
            findNextRightWallCode = -1;
            return null;
        }
        findNextRightWallCode = 0;
        Vector3 _d1 = point.transform.position - otherP.transform.position;
        int chooseIndex = -1;
        float angle = -180f;
        if (NonIgnoredWallCount(point, ignoredWallsId) == 1)
        {
            if (!ignoredWallsId.Contains(wall.id))
            {
                ignoredWallsId.Add(wall.id);
            }
            findNextRightWallCode = 5;
            return null;
        }

        int c = 0;
        for (int i = 0; i < point.walls.Count; i++)
        {
            if (point.walls[i].id != wall.id && !ignoredWallsId.Contains(point.walls[i].id))
            {
                if (point.walls[i].GetOtherPoint(point).id == points[0].id)
                {
                    findNextRightWallCode = 3;
                }
                if (point.walls[i].GetOtherPoint(point).thisTransform == null)
                {
                    findNextRightWallCode = -1;
                    return null;
                }
                Vector3 _d2 = point.walls[i].GetOtherPoint(point).transform.position - point.transform.position;

                // Mathf.Sign(0) is 1, so straight ahead scores 0 and the score always exceeds
                // −180; any candidate therefore sets chooseIndex.
                float t = (Vector3.Angle(_d1, _d2) * Mathf.Sign(Vector3.Cross(_d1, _d2).y));
                if (t > angle)
                {
                    chooseIndex = i;
                    angle = t;
                }
                c++;
            }
        }

        // No candidate while the incoming wall is not yet ignored: it becomes ignored and null
        // returns with the code still 0.
        if (c == 0 && !ignoredWallsId.Contains(wall.id))
        {
            ignoredWallsId.Add(wall.id);
            return null;
        }

        if (chooseIndex < 0)
        {
            if (findNextRightWallCode == 3)
            {
                findNextRightWallCode = 0;
                return null;
            }
            findNextRightWallCode = -1;
        }
        else
        {
            var otherP2 = point.walls[chooseIndex].GetOtherPoint(point);

            if (otherP2.id == points[0].id)
            {
                findNextRightWallCode = 0;
                return null;
            }

            if (ContainsPoint(points, otherP2))
            {
                findNextRightWallCode = 6;
                pointX = otherP2;
                return null;
            }
        }

        if (chooseIndex < 0)
        {
            return null;
        }

        return point.walls[chooseIndex];
    }

    /// <summary>
    /// Right for floors, Left for holes
    /// </summary>
    private static UFWallsPlan FindNextLeftWall(UFWallsPlan wall, SimplePoint point, List<SimplePoint> points, List<int> ignoredWallsId)
    {
        // Mirror of FindNextRightWall: picks the smallest signed angle, the sharpest left turn;
        // arriving along +x, a wall toward +z (−90) beats −z (+90). It also turns the point's
        // transform to face the incoming direction, and sets the same static code and pointX.
        findNextRightWallCode = 0;
        Vector3 _d1 = point.transform.position - wall.GetOtherPoint(point).transform.position;
        point.thisTransform.forward = _d1.normalized;

        int chooseIndex = -1;
        float angle = 180f;

        if (NonIgnoredWallCount(point, ignoredWallsId) == 1)
        {
            if (!ignoredWallsId.Contains(wall.id))
            {
                Debug.Log("Igored: " + wall.id);
                ignoredWallsId.Add(wall.id); 
            }
            findNextRightWallCode = 5;
            return null;
        }

        int c = 0;
        for (int i = 0; i < point.walls.Count; i++)
        {
            if (point.walls[i].id != wall.id && !ignoredWallsId.Contains(point.walls[i].id))
            {
                if (point.walls[i].GetOtherPoint(point).id == points[0].id)
                {
                    findNextRightWallCode = 3;
                }
                Vector3 _d2 = point.walls[i].GetOtherPoint(point).transform.position - point.transform.position;

                float t = (Vector3.Angle(_d1, _d2) * Mathf.Sign(Vector3.Cross(_d1, _d2).y));
                if (t < angle)
                {
                    chooseIndex = i;
                    angle = t;
                }
                c++;
            }
        }

        if (c == 0 && !ignoredWallsId.Contains(wall.id))
        {
            ignoredWallsId.Add(wall.id);
            return null;
        }

        if (chooseIndex < 0)
        {
            if (findNextRightWallCode == 3)
            {
                findNextRightWallCode = 0;
                return null;
            }
            findNextRightWallCode = -1;
        }
        else
        {
            var otherP2 = point.walls[chooseIndex].GetOtherPoint(point);

            if (otherP2.id == points[0].id)
            {
                findNextRightWallCode = 0;
                return null;
            }

            if (ContainsPoint(points, otherP2))
            {
                findNextRightWallCode = 6;
                pointX = otherP2;
                return null;
            }
        }

        if (chooseIndex < 0)
        {
            return null;
        }

        return point.walls[chooseIndex];
    }

    /// <summary>
    /// Result channel of the two wall finders, read by FindCloseArea right after a null return: −1
    /// failure, 0 closed, 3 start reachable, 5 dead end, 6 loop to pointX.
    /// </summary>
    private static int findNextRightWallCode = -1;
    /// <summary>
    /// The already-listed point that a wall finder reached when it set code 6.
    /// </summary>
    private static SimplePoint pointX = null;
    /// <summary>
    /// Compares by id, not by reference.
    /// </summary>
    private static bool ContainsPoint(List<SimplePoint> points, SimplePoint point)
    {
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].id == point.id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks only B's vertices against A with CheckPointInPolygon, so for a non-convex A the edges
    /// of B can still cross A; an empty B returns true.
    /// </summary>
    public static bool CheckPolygonInPolygon(List<Vector3> polygonA, List<Vector3> polygonB)
    {
        for (int i = 0; i < polygonB.Count; i++)
        {
            if (!CheckPointInPolygon(polygonA, polygonB[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Vertex test using the crossing test CheckPointInPolygonL.
    /// </summary>
    public static bool CheckPolygonInPolygonL(List<Vector3> polygonA, List<Vector3> polygonB)
    {
        for (int i = 0; i < polygonB.Count; i++)
        {
            if (!CheckPointInPolygonL(polygonA, polygonB[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Vertex test using the area test CheckPointInPolygonA.
    /// </summary>
    public static bool CheckPolygonInPolygonA(List<Vector3> polygonA, List<Vector3> polygonB)
    {
        for (int i = 0; i < polygonB.Count; i++)
        {
            if (!CheckPointInPolygonA(polygonA, polygonB[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Area test in XZ: the triangles from each edge to the point add up to the polygon's area when
    /// the point lies inside a convex polygon, within 0.01. Example, unit square: centre gives 4 ×
    /// 0.25 = 1, inside; (2, 0.5) gives 0.25 + 0.5 + 0.25 + 1 = 2, outside.
    /// </summary>
    public static bool CheckPointInPolygonA(List<Vector3> polygon, Vector3 point)
    {
        float trisArea = 0f;
        float polygonArea = CalcAreaBySimplePoints(polygon.ToArray());

        for (int i = 0; i < polygon.Count; i++)
        {
            trisArea += CalcAreaBySimplePoints(new Vector3[] { polygon[i], point, polygon[TriangulatorD.GetCircleIndex(i + 1, polygon.Count)] });
        }

        return trisArea - polygonArea < 0.01f;
    }

    /// <summary>
    /// Even-odd crossing test in XZ with a ray toward −x: each edge straddling point.z with its
    /// crossing left of the point flips the result. The half-open straddle test counts a vertex at
    /// exactly point.z once. Example, unit square and (0.5, 0.5): the edge at x = 1 is skipped, the
    /// edge at x = 0 flips, so inside.
    /// </summary>
    public static bool CheckPointInPolygonL(List<Vector3> polygon, Vector3 point)
    {
        int i;
        int j = polygon.Count - 1;
        bool inside = false;
        for (i = 0; i < polygon.Count; i++) {
            if (((polygon[i].z < point.z) && (polygon[j].z >= point.z))|| 
                 (polygon[j].z < point.z) && (polygon[i].z >= point.z)) {
                
                if ( polygon[i].x <=  point.x || polygon[j].x <=  point.x) {

                    inside ^= (polygon[i].x + (point.z - polygon[i].z) / (polygon[j].z - polygon[i].z) * (polygon[j].x - polygon[i].x) < point.x);


                }
            }
            j = i;
        }
        return inside;
    }

    /// <summary>
    /// True only when every polygon vertex lies in some mesh triangle, tested in mesh-local XZ; the
    /// counts are logged.
    /// </summary>
    public static bool CheckPolygonInsideTriMesh(Mesh mesh, List<Vector3> polygon)
    {
        if (mesh == null)
        {
            return false;
        }

        int ptsInside = 0;

        for (int i = 0; i < polygon.Count; i++)
        {
            if (CheckPointInsideTriMesh(mesh, polygon[i])) ptsInside++;
        }

        Debug.Log(string.Format("{0} == {1}", ptsInside, polygon.Count));
        return ptsInside == polygon.Count;
    }

    /// <summary>
    /// Tests the point against each triangle in mesh-local XZ with the crossing test, ignoring y;
    /// stops at the first triangle containing it.
    /// </summary>
    public static bool CheckPointInsideTriMesh(Mesh mesh, Vector3 point)
    {
        if (mesh == null)
        {
            Debug.Log("Mesh is null");
            return false;
        }

        var tris = mesh.triangles;
        var verts = mesh.vertices;

        for (int i = 0; i < tris.Length; i += 3)
        {
            if (CheckPointInPolygonL(new List<Vector3>() {
                verts[tris[i]],    
                verts[tris[i+1]],
                verts[tris[i+2]]   }, point))
            {
                return true;
            }
        }


        return false;
    }

    /// <summary>
    /// Crossing test in XZ with a ray toward +z: an edge counts when point.x lies in its half-open
    /// x range and the edge passes above the point. Fewer than three vertices return false.
    /// Example, unit square and (0.5, 0.5): only the top edge z = 1 counts, so inside.
    /// </summary>
    public static bool CheckPointInPolygon(List<Vector3> polygon, Vector3 point)
    {
        float p1x, p1y, p2x, p2y, maxX, minX, minXY, maxXY;

        bool oddNodes = false;
        int len = polygon.Count;

        if (len < 3)
        {
            return false;
        }
        p1x = polygon[len - 1].x;
        p1y = polygon[len - 1].z;

        for (int i = 0; i < len; i++)
        {
            p2x = polygon[i].x;
            p2y = polygon[i].z;
            if (p2x > p1x)
            {
                minX = p1x;
                maxX = p2x;
                minXY = p1y;
                maxXY = p2y;
            }
            else
            {
                minX = p2x;
                maxX = p1x;
                minXY = p2y;
                maxXY = p1y;
            }

            if ((p2x < point.x) == (point.x <= p1x)
                 && ((point.z - minXY) * (maxX - minX)
                     < ((maxXY - minXY) * (point.x - minX))))
            {
                oddNodes = !oddNodes;
            }
            p1x = p2x;
            p1y = p2y;
        }

        return oddNodes;
    }

    /// <summary>
    /// Commas become dots before an invariant-culture parse, so "1,5" reads as 1.5; "1,000.5"
    /// becomes "1.000.5" and fails.
    /// </summary>
    public static bool FloatTryParse(string s, out float f)
    {
        s = s.Replace(',', '.');
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
    }

    /// <summary>
    /// Same parse, and the caller's string is replaced with the dotted form.
    /// </summary>
    public static bool FloatTryParse(ref string s, out float f)
    {
        s = s.Replace(',', '.');
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
    }

    /// <summary>
    /// Recalculates the walls of every point on the floor; a null floor or point list does nothing.
    /// </summary>
    public static void CalculateAllPoints(Floor floor)
    {
        if (floor == null)
        {
            return;
        }
        var points = floor.points;;
        if (points != null)
        {
            for (int i = 0; i < points.Count; i++)
            {
                points[i].RecalculateAllWalls();
            }
        }
    }

    /// <summary>
    /// Divides by 1024 twice: 2097152 KB gives 2.
    /// </summary>
    public static float KBytesToGB(long _kbytes)
    {
        return (float)((double)_kbytes / 1024 / 1024);
    }

    /// <summary>
    /// Divides by 1024 while above 100, choosing the unit by the number of divisions, so values
    /// from 100 to 1024 of a unit show as fractions of the next: 50 gives "50 kb", 5000 about "4.9
    /// mb", 150000 about "0.1 gb". Four or more divisions still read "tb". Kilobytes show no
    /// decimals, larger units one, in the current culture.
    /// </summary>
    public static string KBytesToSpace(long kbytes)
    {
        double _val = kbytes;
        int _index = 0;

        while (_val > 100)
        {
            _val /= 1024;
            _index++;
        }

        string _id = LanguageManager.GetTranslateWord("kb");

        if (_index > 0)
        {
            _id = LanguageManager.GetTranslateWord("mb");
        }
        if (_index > 1)
        {
            _id = LanguageManager.GetTranslateWord("gb");
        }
        if (_index > 2)
        {
            _id = LanguageManager.GetTranslateWord("tb");
        }

        return string.Format("{0} {1}", _val.ToString(_index == 0 ? "f0" : "f1"), _id);
    }

    /// <summary>
    /// Rounds to 3 decimals and, when checking the metric system, divides by MetricCoef and picks
    /// the pattern: millimetres "f0", centimetres or inches "#0.###", metres _patternMeters; other
    /// systems keep _pattern. Without the check the value is formatted in internal units with
    /// _pattern (empty means the general format).
    /// </summary>
    public static string FloatToString(this float _num, string _pattern = "", bool shoulCheckMetricSystem = true, string _patternMeters = "#0.###")
    {
        float displayValue = RoundFloatFloat(_num, 1000f);

        if (shoulCheckMetricSystem)
        {
            displayValue /= MetricSystemManager.MetricCoef;

            if (MetricSystemManager.MetricSystem == MetricType.Millimeters)
            {
                _pattern = "f0";
            }
            else if (MetricSystemManager.MetricSystem == MetricType.Centimeters || MetricSystemManager.MetricSystem == MetricType.Inch)
            {
                _pattern = "#0.###";
            }
            else if (MetricSystemManager.MetricSystem == MetricType.Meters)
            {
                _pattern = _patternMeters;
            }
        }

        return displayValue.ToString(_pattern);
    }

    /// <summary>
    /// Takes the system explicitly: inches and feet use "#0.###", millimetres "f0", all others,
    /// centimetres included, _patternMeters.
    /// </summary>
    public static string FloatToString(float _num, MetricType metricType, string _patternMeters = "#0.###")
    {
        float displayValue = RoundFloatFloat(_num, 1000f);

        displayValue /= MetricSystemManager.GetMetricCoef(metricType);

        string _pattern = null;

        switch (metricType)
        {
            case MetricType.Inch:
            case MetricType.Foot:
                _pattern = "#0.###";
                break;
            case MetricType.Millimeters:
                _pattern = "f0";
                break;
            default:
                _pattern = _patternMeters;
                break;
        }

        return displayValue.ToString(_pattern);
    }

    /// <summary>
    /// Inverse of FloatToString: parses display units in the current culture, 0 on failure, and
    /// multiplies by MetricCoef into internal units.
    /// </summary>
    public static float StringToFloat(this string _val)
    {
        float res = 0f;
        float.TryParse(_val, out res);
        res *= MetricSystemManager.MetricCoef;
        return res;
    }

    /// <summary>
    /// Comma-tolerant invariant parse that writes the dotted string back to the caller; scales to
    /// internal units only when asked.
    /// </summary>
    public static bool TryStringToFloat(ref string _val, out float _f, bool shoulCheckMetricSystem = true)
    {
        _val = _val.Replace(',', '.');
        if (!float.TryParse(_val, NumberStyles.Float, CultureInfo.InvariantCulture, out _f))
        {
            return false;
        }

        if (shoulCheckMetricSystem)
        {
            _f = _f * MetricSystemManager.MetricCoef;
        }

        return true;
    }

    /// <summary>
    /// Same parse without writing back, and always scaled to internal units.
    /// </summary>
    public static bool TryStringToFloat(string _val, out float _f)
    {
        _val = _val.Replace(',', '.');
        if (!float.TryParse(_val, NumberStyles.Float, CultureInfo.InvariantCulture, out _f))
        {
            return false;
        }

        _f = _f * MetricSystemManager.MetricCoef;
        return true;
    }

    /// <summary>
    /// Parses an internal value (0 on failure) and formats it in the current display units.
    /// </summary>
    public static string StringToRealString(this string _s)
    {
        float res = 0f;
        float.TryParse(_s, out res);
        return FloatToString(res, "", true);
    }

    /// <summary>
    /// Converts display units to internal units and returns the general ToString in the current
    /// culture.
    /// </summary>
    public static string RealStringToMetricString(string _s)
    {
        float res = 0f;
        float.TryParse(_s, out res);
        res *= MetricSystemManager.MetricCoef;
        return res.ToString();
    }

    /// <summary>
    /// Shifts by whole turns into [0, 360], both ends included: −30 gives 330, 725 gives 5, 360
    /// stays 360. NaN fails both comparisons and is returned as it is.
    /// </summary>
    public static float ClampAngle(float _f)
    {
        while (_f < 0)
        {
            _f += 360f;
        }

        while (_f > 360)
        {
            _f -= 360f;
        }

        return _f;
    }

    /// <summary>
    /// Folds by 180° into [−90, 90], so directions a half turn apart match, as for the direction of
    /// a line: 100 gives −80, −135 gives 45, 270 gives 90.
    /// </summary>
    public static float ClampAngle180(this float _f)
    {
        for (; _f < -90f; _f += 180f) if (Extensions.Approximately(_f, -90f, 0.000001f)) break;
        for (; _f > 90f; _f -= 180f) if (Extensions.Approximately(_f, 90f, 0.000001f)) break;
        return _f;
    }

    /// <summary>
    /// True when any edge of the first polygon meets any edge of the second, both closed through
    /// the wrapped index; one polygon lying wholly inside the other returns false.
    /// </summary>
    public static bool RectIntersect(List<Vector2> _f, List<Vector2> _s)
    {
        for (int i = 0; i < _f.Count; i++)
        {
            for (int j = 0; j <= _s.Count; j++)
            {
                if (Intersect(_f[TriangulatorD.GetCircleIndex(i, _f.Count)], _f[TriangulatorD.GetCircleIndex(i + 1, _f.Count)],
                    _s[TriangulatorD.GetCircleIndex(j, _s.Count)], _s[TriangulatorD.GetCircleIndex(j + 1, _s.Count)]))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Convex test: the point must not lie on the negative side of any edge, which holds inside
    /// polygons ordered clockwise with x right and y up, e.g. (0,0), (0,1), (1,1), (1,0).
    /// Mathf.Sign(0) is 1, so points on an edge count as inside; a point equal to one of the first
    /// Count − 1 vertices returns true at once.
    /// </summary>
    public static bool PointInRect(this List<Vector2> _rect, Vector2 _p)
    {
        for (int i = 0; i < _rect.Count - 1; i++)
        {
            if (_p == _rect[i])
            {
                return true;
            }

            Vector2 vec2_1 = _rect[i + 1] - _rect[i];
            Vector2 vec2_2 = _p - _rect[i];

            if (Mathf.Sign(Vector3.Cross(new Vector3(vec2_1.x, 0, vec2_1.y), new Vector3(vec2_2.x, 0, vec2_2.y)).normalized.y) < 0)
            {
                return false;
            }
        }

        Vector2 _v = _rect[0] - _rect[_rect.Count - 1];
        Vector2 _vv = _p - _rect[_rect.Count - 1];

        if (Mathf.Sign(Vector3.Cross(new Vector3(_v.x, 0, _v.y), new Vector3(_vv.x, 0, _vv.y)).y) < 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same side rule in XZ, clockwise seen from above. A point within 0.1 of any vertex (squared
    /// distance ≤ 0.01) counts as inside and logs a warning.
    /// </summary>
    public static bool PointInRect(List<Vector3> _rect, Vector3 _p)
    {
        for (int i = 0; i < _rect.Count; i++)
        {
            if ((_p - _rect[i]).sqrMagnitude <= 0.01f)
            {
                Debug.LogWarning("PP Equals");
                return true;
            }

            Vector3 vec3_1 = _rect[TriangulatorD.GetCircleIndex(i + 1, _rect.Count)] - _rect[i];
            Vector3 vec3_2 = _p - _rect[i];
            if (Mathf.Sign(Vector3.Cross(vec3_1, vec3_2).normalized.y) < 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Corners in the XZ plane from the transform's position, axes and localScale, not the
    /// collider's own size. With no rotation the order is (+x,+z), (+x,−z), (−x,−z), (−x,+z),
    /// clockwise from above as PointInRect expects.
    /// </summary>
    public static List<Vector2> ColliderToRectangle(Collider _c)
    {
        if (_c == null)
        {
            return null;
        }

        List<Vector2> res = new List<Vector2>();
        Vector3 k = _c.transform.position + (_c.transform.forward * _c.transform.localScale.z + _c.transform.right * _c.transform.localScale.x) * 0.5f;
        res.Add(new Vector2(k.x, k.z));
        k = _c.transform.position + (-_c.transform.forward * _c.transform.localScale.z + _c.transform.right * _c.transform.localScale.x) * 0.5f;
        res.Add(new Vector2(k.x, k.z));
        k = _c.transform.position + (-_c.transform.forward * _c.transform.localScale.z - _c.transform.right * _c.transform.localScale.x) * 0.5f;
        res.Add(new Vector2(k.x, k.z));
        k = _c.transform.position + (_c.transform.forward * _c.transform.localScale.z - _c.transform.right * _c.transform.localScale.x) * 0.5f;
        res.Add(new Vector2(k.x, k.z));

        return res;
    }

    /// <summary>
    /// Segments meet when c and d are not strictly on the same side of ab and a and b not strictly
    /// on the same side of cd; touching counts. When all four orientations are zero the segments
    /// are collinear and meet only if their x and y ranges overlap.
    /// </summary>
    private static bool Intersect(Vector2 _a, Vector2 _b, Vector2 _c, Vector2 _d)
    {
        float _aa = Square(_a, _b, _c);
        float _bb = Square(_a, _b, _d);
        float _cc = Square(_c, _d, _a);
        float _dd = Square(_c, _d, _b);
        if (_aa == 0 && _bb == 0 && _cc == 0 && _dd == 0)
        {
            return Intersect1(_a.x, _b.x, _c.x, _d.x)
                && Intersect1(_a.y, _b.y, _c.y, _d.y);
        }
        else
        {
            return _aa * _bb <= 0 && _cc * _dd <= 0;
        }
    }

    /// <summary>
    /// Two ranges overlap when each one's maximum reaches the other's minimum; shared end values
    /// count.
    /// </summary>
    private static bool Intersect1(float _a, float _b, float _c, float _d)
    {
        return Mathf.Max(_a, _b) >= Mathf.Min(_c, _d) && Mathf.Max(_c, _d) >= Mathf.Min(_a, _b);
    }

    /// <summary>
    /// Twice the signed area of triangle a, b, c, zero when they are collinear: (0,0), (1,0), (0,1)
    /// give 1.
    /// </summary>
    private static float Square(Vector2 a, Vector2 b, Vector2 c)
    {
        return (a.x - c.x) * (b.y - c.y) + (b.x - c.x) * (c.y - a.y);
    }

    #region Methods for interface work
    public static UFWallsPlan FindClosestWall(Vector3 _pos)
    {
        return FindClosestWall(_pos, false);
    }

    /// <summary>
    /// Flattens the point to y = 0 and first casts down from y = 1 on the "2DWalls" layer,
    /// returning the wall directly underneath. Otherwise, unless onlyDown, casts eight horizontal
    /// rays 45° apart and keeps the nearest UFWallsPlan hit; the first ray's hit is taken whatever
    /// its distance. Walls lying between ray directions can be missed.
    /// </summary>
    public static UFWallsPlan FindClosestWall(Vector3 _pos, bool onlyDown)
    {
        _pos = new Vector3(_pos.x, 0f, _pos.z);

        UFWallsPlan wall = null;

        RaycastHit hit;

        int mask = 1 << LayerMask.NameToLayer("2DWalls");

        if (Physics.Raycast(new Ray(new Vector3(_pos.x, 1f, _pos.z), -Vector3.up), out hit, Mathf.Infinity, mask))
        {
            wall = hit.transform.GetComponent<UFWallsPlan>();
        }
        else if (!onlyDown)
        {
            float _fDist = 1000f;
            UFWallsPlan _wall = null;

            for (int i = 0; i < 8; i++)
            {
                if (Physics.Raycast(new Ray(_pos, Quaternion.AngleAxis(45f * i, Vector3.up) * Vector3.forward), out hit, Mathf.Infinity, mask))
                {
                    _wall = hit.transform.GetComponent<UFWallsPlan>();
                    if (_wall != null)
                    {
                        if (i == 0 || hit.distance < _fDist)
                        {
                            wall = _wall;
                            _fDist = hit.distance;
                        }
                    }
                }
            }
        }

        return wall;
    }
    #endregion

    #region Fix of stupid type value

    private static long guiRectCounter = 0;

    /// <summary>
    /// Each read increments the counter and returns it, so the first read after a reset to 0 yields
    /// 1.
    /// </summary>
    private static long guiRectID
    {
        get
        {
            guiRectCounter++;

            return guiRectCounter;
        }

        set
        {
            guiRectCounter = value;
        }
    }
    #endregion
}
