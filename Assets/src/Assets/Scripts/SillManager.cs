/*
 * Builds window sills from a template object held by a scene instance. BuildSillFor replaces the
 * ExtSillContainer markers under a window with one merged mesh, the template stretched to each
 * marker's width. The merged sill is added as a child of the window with material, collider and
 * click hint. It is also registered with the window's MaterialSetter and with a new
 * WindowSillControl.
 */
using UnityEngine;
/// <summary>
/// Объект содержит подоконные доски, здесь можно узнать о них все.
/// </summary>
public class SillManager : MonoBehaviour
{
    public GameObject baseSill;

    /// <summary>
    /// Set in Awake, so every static method needs a SillManager instance to have awakened first.
    /// </summary>
    private static SillManager handler;
    private static Mesh sillMesh;
    void Awake()
    {
        handler = this;        
    }
    /// <summary>
    /// Получить подоконную доску по id
    /// </summary>
    public static GameObject GetSillById(string id)
    {
        // Returns the same baseSill object for every id.
        return handler.baseSill;
    }
    /// <summary>
    /// Получить меш подоконной доски
    /// </summary>
    public static Mesh GetSillById()
    {
        // The template mesh is read once and cached statically; a later change to baseSill's mesh
        // is not picked up.
        if (sillMesh == null)
            sillMesh = CUtility.TryAddComponent<MeshFilter>(handler.baseSill).sharedMesh;

        return sillMesh;
    }
    /// <summary>
    /// Построить подоконную доску для объекта
    /// </summary>
    public static bool BuildSillFor(GameObject wnd, bool showSills, ExtSillContainer[] esc = null)
    {
        if (esc == null) esc = wnd.GetComponentsInChildren<ExtSillContainer>();
        // A window without markers gets no sill, and false is returned.
        if (esc != null && esc.Length == 0) return false;

        Mesh sm = GetSillById();
        Vector3 sSize = sm.bounds.size;
        Debug.Log("== size sill " + sSize.ToString("f3"));

        GameObject sillGO = new GameObject("Sill");
        sillGO.transform.parent = wnd.transform;
        sillGO.transform.up = wnd.transform.up;
        sillGO.transform.forward = -wnd.transform.forward;
        sillGO.transform.localPosition = Vector3.zero;

        MeshCreator mc = new MeshCreator();
        mc.StartNew();
        for (int i = 0; i < esc.Length; i++)
        {            
            // Each marker's position is turned 180 degrees about Y to match the sill's reversed
            // forward, and the template is stretched along X to the marker width plus 0.1: width
            // 1.2 on a 0.65-wide mesh gives scale 2, a 1.3-wide piece.
            Matrix4x4 m = Matrix4x4.TRS(Quaternion.Euler(0, 180, 0) * esc[i].transform.localPosition, esc[i].transform.localRotation, new Vector3((esc[i].width + 0.1f) / sSize.x, 1, 1));
            mc.AddMesh(sm, m);
            // The marker object is destroyed once its piece is in the combined mesh.
            Destroy(esc[i].gameObject);
        }

        sillGO.AddComponent<MeshFilter>().sharedMesh = mc.Export();
        sillGO.AddComponent<MeshRenderer>();
        MaterialBrokerStatic.SetSharedMaterialContainer(sillGO.GetComponent<Renderer>(), MaterialsManager.GenerateMaterialFromProps(MaterialType.DoorSurface));
        sillGO.AddComponent<BoxCollider>();

        MaterialSetter ms_wnd = wnd.GetComponent<MaterialSetter>();
        if (ms_wnd != null)
        {
            MeshMatConfig mmc = new MeshMatConfig();

            mmc.caption = LanguageManager.GetTranslateWord("89_colsill");
            mmc.id = "sill";
            mmc.subId = "sill";
            mmc.matIndx = 0;
            mmc.mr = (Renderer)sillGO.GetComponent<Renderer>() as MeshRenderer;
            mmc.typeOfMat = MaterialType.WindowSurface;

            // Lets the window's material setter list the sill as its own colour option.
            ms_wnd.confs.Add(mmc);
        }

        sillGO.AddComponent<ShowHintClickMe>().forGO = wnd;

        WindowSillControl wsc = wnd.AddComponent<WindowSillControl>();
        wsc.sill = sillGO;

        // The sill is always built, and showSills decides only whether it starts visible.
        sillGO.SetActive(showSills);

        return true;
    }
}
