using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Class for working with environment
/// create panoramic and instance background for project
/// </summary>
public class EnvLoader : MonoBehaviour
{
    public GameObject pano;
    /// <summary>
    /// environment sphere
    /// </summary>
    public GameObject sphere;
    public GameObject hemisphere;
    public Material panomat;
    public MaterialContainer panomatcontainer;
    private ProjectEventsSubscriber flatSubscriber;
    //--------------------------------------------------
    public static EnvLoader handler;
    /// <summary>
    /// current panoramic surface to rotate it and add texture on it
    /// </summary>
    static GameObject currentGo;
    /// <summary>
    /// variable that contains panoramic surface parameters ( angle, rotation etc)
    /// </summary>
    static envPano pan;
    /// <summary>
    /// variable that contains Half Sphere parameters
    /// </summary>
    static envSphere sph;
    /// <summary>
    /// variable that contains sphere with texture parameters
    /// </summary>
    static envCommon com;

    /// <summary>
    /// type of environment
    /// </summary>
    static EnvironmentType envType = EnvironmentType.panorama;
    /// <summary>
    /// transform of current environment
    /// </summary>
    public static Transform currentGoTransform
    {
        get
        {
            if (currentGo == null)
                return null;
            else
                return currentGo.transform;
        }
    }

    //--------------------------------------------------

    static Texture2D tex = null;
    /// <summary>
    /// variable to sign that environment set on the project
    /// </summary>
    public static bool envLoaded = false;
    /// <summary>
    /// url for environment texture
    /// </summary>
    static string imgUrLocal = string.Empty;
    static string imgUrl
    {
        get
        {
            return imgUrLocal;
        }
        set
        {
            imgUrLocal = FUtilities.GetImageSize(value, 2048, 2048);
        }
    }

    static bool envSetLocal = false;
    /// <summary>
    /// is there environment texture
    /// </summary>
    public static bool envSet
    {
        get { return envSetLocal; }
        set { envSetLocal = value; }
    }
    /// <summary>
    /// does current environment hide
    /// </summary>
    static bool hidden = false;
    /// <summary>
    /// is environment showing
    /// </summary>
    public static bool ShowPanorama { get { return !hidden; } set { } }

    //---------methods------------------//

    //---Environmet Baloon---//
    /// <summary>
    /// button disable environment
    /// </summary>
    public GameObject disableButton;

    /// <summary>
    /// about panoramic image button
    /// </summary>
    public GameObject about;
    /// <summary>
    /// string contains rotation of panorama
    /// </summary>
    public InputField i_pRot;
    /// <summary>
    /// string of current field of view
    /// </summary>
    public InputField i_pFov;
    /// <summary>
    /// string of panorama height
    /// </summary>
    public InputField i_pHeight;
    /// <summary>
    /// string of panorama altitude
    /// </summary>
    public InputField i_pAltitude;
    /// <summary>
    /// string of panorama radius
    /// </summary>
    public InputField i_pRadius;
    //--
    /// <summary>
    /// string contains rotatation of sphere background
    /// </summary>
    public InputField i_sRot;
    /// <summary>
    /// string contains sphere background altitude
    /// </summary>
    public InputField i_sAltitude;
    /// <summary>
    /// string contains sphere background radius
    /// </summary>
    public InputField i_sRadius;
    /// <summary>
    /// chekbox to show/hide environment
    /// </summary>
    public Toggle showPano;
    //---
    /// <summary>
    /// chekbox to select panorama type of environment
    /// </summary>
    public Toggle t_pano;
    /// <summary>
    /// checkbox to select sphere type of environment
    /// </summary>
    public Toggle t_sphere;
    /// <summary>
    /// group of loadbaloons of environment
    /// </summary>
    public CanvasGroup canvasGroup;
    //----------------------------------------//

    public static string panoramaFile = string.Empty;

    //--------------------------------------//
    private void Awake()
    {
        handler = this;
        pan = new envPano();
        sph = new envSphere();
        com = new envCommon();
    }

    private void OnEnable()
    {
        flatSubscriber = new ProjectEventsSubscriber(OnCurrentProjectChange, null, null, null, null, OnProjectViewModeChange);
        flatSubscriber.Subscribe(true);
    }

    private void OnDisable()
    {
        flatSubscriber.Unsubscribe();
    }

    void OnCurrentProjectChange(Project project)
    {
        UpdatePosition(currentGoTransform != null ? currentGoTransform.gameObject : null);
    }

    void OnProjectViewModeChange(ProjectViewMode mode)
    {
        if (mode == ProjectViewMode.InPre3D)
            UpdatePosition(currentGo);
    }

    /// <summary>
    /// unload environment from current project and from memory
    /// </summary>
    public static void Reset()
    {
        if (tex != null)
            Destroy(tex);

        if (currentGo != null)
            Destroy(currentGo);

        string origVal = string.Empty;
        imgUrl = origVal;
        panoramaFile = origVal;
        envSet = false;
        hidden = false;
        envLoaded = false;
        envType = EnvironmentType.panorama;

        pan = new envPano();
        sph = new envSphere();
        com = new envCommon();
    }

    /// <summary>
    /// get panoramic environment from the project
    /// </summary>
    public static MainScene.PEnvironment GetPEnv()
    {
        return null;
    }

    public static void SetPEnv(MainScene.PEnvironment _p)
    {
    }

    /// <summary>
    /// get heliogen environment from the project
    /// </summary>
    public static FSEnvironment GetHEnv()
    {
        return null;
    }

    public static void SetHEnv(FSEnvironment _p)
    {
    }

    /// <summary>
    /// create gameobject of environment (sphere, panorama) and set texture to it
    /// </summary>
    /// <param name="_t"></param>
    static void CreateEnvGO(Texture2D _t)
    {
        if (currentGo != null)
        {
            Destroy(currentGo);
            currentGo = null;
        }

        if (envType == EnvironmentType.panorama)        //for panorama
        {
            handler.panomatcontainer.SetTexture("_MainTex", tex);

            UpdatePano(ref currentGo);
        }
        else if (envType == EnvironmentType.sphere) //for sphere
        {
            currentGo = Instantiate(handler.sphere);
            currentGo.transform.localScale = UnityEngine.Vector3.one * sph.scale;

            currentGo.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", _t);

            UpdateSphere(ref currentGo);
        }
        else if (envType == EnvironmentType.common)
        {
            currentGo = Instantiate(handler.sphere);
            currentGo.transform.localScale = UnityEngine.Vector3.one * 100;
            currentGo.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", _t);
        }
        handler.showPano.isOn = true;
        currentGo.name = "VrayEnv_" + currentGo.name + "_unlit";

        handler.disableButton.SetActive(tex == null);

        UpdatePosition(currentGo);
    }

    /// <summary>
    /// method that positions the environment under project floors
    /// </summary>
    /// <param name="panoGo"> transform of environment</param>
    /// <param name="floor"> if it needs to position environment strictly under floor, put floor here </param>
    public static void UpdatePosition(GameObject panoGo, Floor floor = null)
    {
        if (panoGo == null)
            return;

        var bounds = CameraControl.GetBoundsOfFloor(floor);

        panoGo.transform.position = new Vector3(bounds.center.x, panoGo.transform.position.y, bounds.center.z);
    }

    public void UpdateGOPosition()
    {
    }

    /// <summary>
    /// after setPano method to create environment
    /// </summary>
    /// <param name="_url"></param>
    public static void CreatePano(string _url)
    {
        if (tex != null)
        {
            LoadManager.UnLoadGUITexture(imgUrl);
            tex = null;
        }

        CommonHelper.RunCoroutine(LoadManager.LoadTexture(_url, (Texture t) =>
        {
            imgUrl = _url;
            envSet = true;
            tex = t as Texture2D;
            LoadManager.MarkTextureAsGUITexture(tex);
            CreateEnvGO(tex);
        }, false, TextureFormat.RGB24, true));
    }

    /// <summary>
    /// if environment failed to load
    /// </summary>
    /// <param name="_text"> error message </param>
    public static void FailUploading(string _text)
    {
        if (!string.IsNullOrEmpty(_text))
        {
            UITHintManager.ShowHint(_text);
        }
    }

    /// <summary>
    /// create panoramic mesh 
    /// </summary>
    static void CreateMeshForPano(float _angle, float _currentRot, float _height, float radius, ref GameObject panoGo)
    {
        MeshFilter mf;
        if (panoGo == null)
        {
            panoGo = new GameObject("Panorama");
            MeshRenderer mr = panoGo.AddComponent<MeshRenderer>();
            mf = panoGo.AddComponent<MeshFilter>();
            MaterialBrokerStatic.SetSharedMaterialContainer(mr, handler.panomatcontainer);
        }
        else
        {
            var mr = panoGo.GetComponent<MeshRenderer>();
            mf = panoGo.GetComponent<MeshFilter>();
        }

        _angle *= Mathf.Deg2Rad;
        _currentRot *= Mathf.Deg2Rad;

        panoGo.transform.position = new Vector3(panoGo.transform.position.x, pan.alt, panoGo.transform.position.z);

        //vertices
        float angleStep = Mathf.Deg2Rad;
        float angle = _currentRot + _angle * 0.5f;
        List<Vector3> vertex = new List<Vector3>();
        List<Vector3> vertexNormals = new List<Vector3>();
        List<Vector2> vertexUV = new List<Vector2>();

        while (angle >= _currentRot - _angle * 0.5f)
        {
            vertex.Add(new Vector3(radius * Mathf.Cos(angle), pan.alt - _height * 0.5f, radius * Mathf.Sin(angle)));
            vertexNormals.Add(-new Vector3(radius * Mathf.Cos(angle), 0, radius * Mathf.Sin(angle)));

            vertex.Add(new Vector3(radius * Mathf.Cos(angle), pan.alt + _height * 0.5f, radius * Mathf.Sin(angle)));
            vertexNormals.Add(-new Vector3(radius * Mathf.Cos(angle), 0, radius * Mathf.Sin(angle)));

            angle -= angleStep;


        }

        int count = vertex.Count / 2;
        for (int i = 0; i < count; i++)
        {
            vertexUV.Add(new Vector2(i / (count - 1.0f), 0));
            vertexUV.Add(new Vector2(i / (count - 1.0f), 1));
        }

        // triangle
        List<int> triangle;
        Mesh m = new Mesh();

        triangle = new List<int>();
        for (int i = 0; i < count - 1; i++)
        {
            triangle.Add(i * 2);
            triangle.Add(i * 2 + 1);
            triangle.Add((i + 1) * 2 + 1);

            triangle.Add(i * 2);
            triangle.Add((i + 1) * 2 + 1);
            triangle.Add((i + 1) * 2);
        }

        m.vertices = vertex.ToArray();
        m.normals = vertexNormals.ToArray();
        m.uv = vertexUV.ToArray();
        m.triangles = triangle.ToArray();
        mf.sharedMesh = m;
    }

    //------------------------------------------------------//

    static void UpdatePano(ref GameObject panoGo)
    {
        CreateMeshForPano(pan.angle, pan.rot, pan.h, pan.radius, ref panoGo);
    }

    static void UpdateSphere(ref GameObject panoGo)
    {
        if (panoGo == null)
        {
            panoGo = Instantiate(handler.sphere);
        }

        panoGo.transform.position = new Vector3(panoGo.transform.position.x, sph.alt, panoGo.transform.position.z);
        panoGo.transform.localScale = UnityEngine.Vector3.one * sph.scale;
        panoGo.transform.eulerAngles = new UnityEngine.Vector3(0, sph.rot, 0);
    }

    static void UpdateCommonSphere()
    {
        if (currentGo == null || currentGo.GetComponent<Renderer>() == null) return;

        Material m = currentGo.GetComponent<Renderer>().sharedMaterial;

        m.SetTextureOffset("_MainTex", new UnityEngine.Vector2(com.h_off, com.v_off));
        m.SetTextureScale("_MainTex", new UnityEngine.Vector2(com.h_scale, com.v_scale));
    }

    /// <summary>
    /// create loadbaloons of environment
    /// </summary>
    public static void CreateLoadBal()
    {
        if (handler != null)
            handler.ShowPanoBaloon();
    }

    /// <summary>
    /// close environment baloon
    /// </summary>
    public static void CloseLoadBal()
    {
        if (handler != null)
            handler.CloseEnvBaloon();
    }
    
    public void ShowPanoBaloon()
    {
        MaterialSetterGUI.CloseMaterialBaloon();

        if (envType == EnvironmentType.panorama)
        {
            t_pano.isOn = true;
        }
        else if (envType == EnvironmentType.sphere)
        {
            t_sphere.isOn = true;
        }

        UpdateStrings();

        disableButton.SetActive(tex == null);

        showPano.isOn = !hidden;
    }

    public void CloseEnvBaloon()
    {
    }

    /// <summary>
    /// switch environment types ( type panorama || type sphere )
    /// </summary>
    public void OnTypeToggleChange()
    {
        if (t_pano.isOn)
        {
            envType = EnvironmentType.panorama;
        }
        else if (t_sphere.isOn)
        {
            envType = EnvironmentType.sphere;
        }

        if (tex != null)
        {
            CreateEnvGO(tex);
            UpdatePosition(currentGo);
        }
    }

    /// <summary>
    /// tup to date values for every variable
    /// </summary>
    void UpdateStrings()
    {
        i_pRot.text = pan.rot.ToString("f0");

        i_pFov.text = pan.angle.ToString("f0");

        i_pHeight.text = FUtilities.FloatToString(pan.h, "", true);
        i_pAltitude.text = FUtilities.FloatToString(pan.alt, "", true);
        i_pRadius.text = FUtilities.FloatToString(pan.radius, "", true);

        i_sRot.text = sph.rot.ToString("f0");
        i_sRadius.text = FUtilities.FloatToString(sph.scale, "", true);
        i_sAltitude.text = FUtilities.FloatToString(sph.alt, "", true);

    }

    /// <summary>
    /// upload the panorama from the PC
    /// </summary>
    public void UploadPanorama()
    {
        UGlobalParameters.Busy = true;
        //display the openfilebrowser
        PopFileBrowser.OpenFilePanelAsync(LanguageManager.GetTranslateWord("Select pano"), UGlobalParameters.lastOpenedFolder, new ExtFilter("Image Files", "jpg", "jpeg"), (string[] files) =>
        {
            UGlobalParameters.Busy = false;

            string file = "";
            if (files != null && files.Length > 0)
                file = files[0];

            if (string.IsNullOrEmpty(file))
            {
                Debug.LogFormat("File {0} is null or empty!", file);
                return;
            }

            if (!File.Exists(file))
            {
                Debug.LogFormat("File {0} is not exists!", file);
                return;
            }

            UGlobalParameters.lastOpenedFolder = Path.GetDirectoryName(file);
            var path = string.Format("file://{0}", file);
            Debug.LogFormat("Try upload {0}", file);

            StartCoroutine(UploadPanorama(file));
        });
    }

    IEnumerator UploadPanorama(string path)
    {
        if (!File.Exists(path))
        {
            Debug.LogWarningFormat("File {0} not exists!", path);
            yield break;
        }
        GLobalUI.enableGlobalUI = false;
        UGlobalParameters.EnableAnimationRing = true;

        byte[] texturesBytes = null;
        try
        {
            texturesBytes = File.ReadAllBytes(path);

        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("Error load environment file: {0}", e.Message);
        }

        if (texturesBytes != null && texturesBytes.Length < 31457280)
        {
            yield return StartCoroutine(SendLoadedTexture(texturesBytes));
        }
        else
        {
            UITHintManager.ShowHintFromTranslation("wrong file size");
        }

        GLobalUI.enableGlobalUI = true;
        UGlobalParameters.EnableAnimationRing = false;
    }

    IEnumerator SendLoadedTexture(byte[] bytes)
    {
#if !UNITY_WSA
        var form = new WWWForm();
        form.AddBinaryData("qqfile", bytes, "enviroment.jpg", "image/jpeg");

        var headers = WWWHelper.GetStandaloneReuesrtHeaders(form.headers);
        headers["X-Requested-With"] = "XMLHttpRequest";

        var url = WWWHelper.ServerApi + "/projects/uploadPanorama/?id=" + UGlobalParameters.ProjectId;

        var www = WWWHelper.GetWWW(url, form.data, headers);
        yield return www;

        Debug.LogFormat("On request to {0} response is {1}", www.url, www.text);

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogErrorFormat("On request to {0} error is {1}", www.url, www.error);
            yield break;
        }
        var r = JSON.JsonDecodeH(www.text);

        if (r == null)
        {
            Debug.LogWarning("SaveChangesUploadedTexture: resp is NULL!");
            yield break;
        }

        if ((bool)CUtility.TryGetValue(r, "success", false))
        {
            Debug.LogWarning(r.ToString());
            imgUrl = (string)CUtility.TryGetValue((Hashtable)r["data"], "url", string.Empty);

            yield return LoadPanoTexture(imgUrl);
        }
        else
        {
            UITHintManager.ShowHint((string)CUtility.TryGetValue(r, "errorText", ""));
        }
#endif
        yield break;
    }

    static IEnumerator LoadPanoTexture(string _url)
    {
        yield return LoadManager.LoadTexture(_url, (Texture t) =>
        {
            tex = t as Texture2D;
            LoadManager.MarkTextureAsGUITexture(tex);
            CreateEnvGO(tex);
            envSet = true;
            envLoaded = true;
            tex.wrapMode = TextureWrapMode.Clamp;
        }, false, TextureFormat.RGB24, true);
    }

    //--------------------new methods----------------------//
    //---panorama--//
    public void SetPFov(string _v)
    {
        float v = float.Parse(_v);
        if (v >= 40 && v <= 360)
        {
            pan.angle = v;
            UpdatePano(ref currentGo);
        }
    }

    public void SetPRot(string _v)
    {
        float v = float.Parse(_v);

        v = FUtilities.ClampAngle(v);

        pan.rot = v;
        UpdatePano(ref currentGo);
        UpdateStrings();
    }

    public void SetPHeight(string _v)
    {
        float v = FUtilities.StringToFloat(_v);

        if (v <= 500 && v >= 1.0f)
        {
            pan.h = v;
            UpdatePano(ref currentGo);
        }
    }

    public void SetPAltitude(string _v)
    {
        float v = FUtilities.StringToFloat(_v);
        if (v >= -100 && v <= 100)
        {
            pan.alt = v;
            UpdatePano(ref currentGo);
        }
    }

    public void SetPRadius(string _v)
    {
        float v = FUtilities.StringToFloat(_v);
        if (v >= 1 && v <= 500)
        {
            pan.radius = v;
            UpdatePano(ref currentGo);
        }
    }

    //---sphere--//
    public void SetSRadius(string _v)
    {
        float v = FUtilities.StringToFloat(_v);
        if (v >= 1 && v <= 1000)
        {
            sph.scale = v;
            UpdateSphere(ref currentGo);
        }
    }

    public void SetSRotation(string _v)
    {
        float v = float.Parse(_v);

        v = FUtilities.ClampAngle(v);

        sph.rot = v;
        UpdateSphere(ref currentGo);
        UpdateStrings();
    }

    public void SetSAltitude(string _v)
    {
        float v = FUtilities.StringToFloat(_v);
        if (v >= -100 && v <= 100)
        {
            sph.alt = v;
            UpdateSphere(ref currentGo);
        }
    }
}

/// <summary>
/// contains parameters for panoramic sphere
/// </summary>
public class envPano
{
    public float angle = 180f;
    public float rot = 0f;
    public float h = 50f;
    public float alt = 0.0f;
    public float radius = 100f;

    public envPano()
    {
        this.angle = 180f;
        this.rot = 0f;
        this.h = 50f;
        this.alt = 0.0f;
        this.radius = 100f;
    }
}

/// <summary>
/// contains parameters for half sphere
/// </summary>
public class envSphere
{
    public float scale = 100f;
    public float rot = 0f;
    public float alt = 0f;

    public envSphere()
    {
        rot = 0f;
        alt = 0f;
        scale = 100f;
    }
}

/// <summary>
/// contains parameters for sphere with texture
/// </summary>
public class envCommon
{
    public string s_h_off;
    public string s_v_off;
    public string s_h_scale;
    public string s_v_scale;

    //----//
    public float h_off;
    public float v_off;
    public float h_scale;
    public float v_scale;
    public float h_angle;
    public float v_angle;

    public string sh_angle;
    public string sv_angle;

    public envCommon()
    {
        h_off = 0;
        v_off = 0.5f;
        v_scale = 1;
        h_scale = 1;
        h_angle = 360;
        v_angle = 180;
        SetStrings();
    }

    public void SetStrings()
    {
        s_h_off = h_off.ToString();
        s_h_scale = h_scale.ToString();
        s_v_off = v_off.ToString();
        s_v_scale = v_scale.ToString();

        sh_angle = h_angle.ToString();
        sv_angle = v_angle.ToString();
    }
}


/// <summary>
/// Generates icosphere game objects and meshes
/// </summary>
public static class IcoSphere
{
    static int getMiddlePoint(int p1, int p2, ref List<Vector3> vertices, ref Dictionary<long, int> cache, float radius)
    {
        // first check if we have it already
        bool firstIsSmaller = p1 < p2;
        long smallerIndex = firstIsSmaller ? p1 : p2;
        long greaterIndex = firstIsSmaller ? p2 : p1;
        long key = (smallerIndex << 32) + greaterIndex;

        int ret;
        if (cache.TryGetValue(key, out ret))
        {
            return ret;
        }

        // not in cache, calculate it
        Vector3 point1 = vertices[p1];
        Vector3 point2 = vertices[p2];
        Vector3 middle = new Vector3(
            (point1.x + point2.x) / 2f,
            (point1.y + point2.y) / 2f,
            (point1.z + point2.z) / 2f);

        // add vertex makes sure point is on unit sphere
        int i = vertices.Count;
        vertices.Add(middle.normalized * radius);

        // store it, return index
        cache.Add(key, i);

        return i;
    }

    public static GameObject Create(Vector3 pos, int recursionLevel = 3, float radius = 1.0f)
    {
        GameObject icoSphereObject = new GameObject(string.Format("IcoSphere {0} gen", recursionLevel)) { transform = { position = pos } };
        MeshFilter mf = icoSphereObject.AddComponent<MeshFilter>();

        CreateMesh(mf.mesh, recursionLevel, radius);

        return icoSphereObject;
    }

    public static Mesh CreateMesh(Mesh mesh, int recursionLevel = 3, float radius = 1.0f)
    {
        var vertList = new List<Vector3>();
        var middlePointIndexCache = new Dictionary<long, int>();

        // create 12 vertices of a icosahedron
        var t = (1f + Mathf.Sqrt(5f)) / 2f;
        vertList.Add(new Vector3(-1, t, 0).normalized * radius);
        vertList.Add(new Vector3(1, t, 0).normalized * radius);
        vertList.Add(new Vector3(-1, -t, 0).normalized * radius);
        vertList.Add(new Vector3(1, -t, 0).normalized * radius);
        vertList.Add(new Vector3(0, -1, t).normalized * radius);
        vertList.Add(new Vector3(0, 1, t).normalized * radius);
        vertList.Add(new Vector3(0, -1, -t).normalized * radius);
        vertList.Add(new Vector3(0, 1, -t).normalized * radius);
        vertList.Add(new Vector3(t, 0, -1).normalized * radius);
        vertList.Add(new Vector3(t, 0, 1).normalized * radius);
        vertList.Add(new Vector3(-t, 0, -1).normalized * radius);
        vertList.Add(new Vector3(-t, 0, 1).normalized * radius);

        var faces = new List<TriangleIndices>();
        // create 20 triangles of the icosahedron
        //5 faces around point 0
        faces.Add(new TriangleIndices(0, 11, 5));
        faces.Add(new TriangleIndices(0, 5, 1));
        faces.Add(new TriangleIndices(0, 1, 7));
        faces.Add(new TriangleIndices(0, 7, 10));
        faces.Add(new TriangleIndices(0, 10, 11));

        // 5 adjacent faces
        faces.Add(new TriangleIndices(1, 5, 9));
        faces.Add(new TriangleIndices(5, 11, 4));
        faces.Add(new TriangleIndices(11, 10, 2));
        faces.Add(new TriangleIndices(10, 7, 6));
        faces.Add(new TriangleIndices(7, 1, 8));

        // 5 faces around point 3
        faces.Add(new TriangleIndices(3, 9, 4));
        faces.Add(new TriangleIndices(3, 4, 2));
        faces.Add(new TriangleIndices(3, 2, 6));
        faces.Add(new TriangleIndices(3, 6, 8));
        faces.Add(new TriangleIndices(3, 8, 9));

        // 5 adjacent faces
        faces.Add(new TriangleIndices(4, 9, 5));
        faces.Add(new TriangleIndices(2, 4, 11));
        faces.Add(new TriangleIndices(6, 2, 10));
        faces.Add(new TriangleIndices(8, 6, 7));
        faces.Add(new TriangleIndices(9, 8, 1));

        // refine triangles
        for (int i = 0; i < recursionLevel; i++)
        {
            var faces2 = new List<TriangleIndices>();
            foreach (var tri in faces)
            {
                // replace triangle by 4 triangles
                int a = getMiddlePoint(tri.v1, tri.v2, ref vertList, ref middlePointIndexCache, radius);
                int b = getMiddlePoint(tri.v2, tri.v3, ref vertList, ref middlePointIndexCache, radius);
                int c = getMiddlePoint(tri.v3, tri.v1, ref vertList, ref middlePointIndexCache, radius);

                faces2.Add(new TriangleIndices(tri.v1, a, c));
                faces2.Add(new TriangleIndices(tri.v2, b, a));
                faces2.Add(new TriangleIndices(tri.v3, c, b));
                faces2.Add(new TriangleIndices(a, b, c));
            }
            faces = faces2;
        }

        // done, now add triangles to mesh
        if (mesh == null)
        {
            mesh = new Mesh();
        }
        else
        {
            mesh.Clear();
        }

        mesh.vertices = vertList.ToArray();

        var triList = new List<int>();
        for (int i = 0; i < faces.Count; i++)
        {
            triList.Add(faces[i].v1);
            triList.Add(faces[i].v2);
            triList.Add(faces[i].v3);
        }
        mesh.triangles = triList.ToArray();
        mesh.uv = new Vector2[mesh.vertexCount];
        Vector3[] normales = new Vector3[vertList.Count];
        for (int i = 0; i < normales.Length; i++)
        {
            normales[i] = vertList[i].normalized;
        }
        mesh.normals = normales;

        mesh.RecalculateBounds();

        return mesh;
    }


    struct TriangleIndices
    {
        public int v1;
        public int v2;
        public int v3;

        public TriangleIndices(int v1, int v2, int v3)
        {
            this.v1 = v1;
            this.v2 = v2;
            this.v3 = v3;
        }
    }
}
