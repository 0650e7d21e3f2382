/*
 * On an edit-mode button press, converts goA and goB to OLDE CSG solids and unions them. The
 * previous result object is replaced with a new one lifted two units up.
 */
using UnityEngine;
using OLDE;

[ExecuteInEditMode]
public class CSGTests : MonoBehaviour 
{
    [SerializeField]
    GameObject goA;

    [SerializeField]
    GameObject goB;

    GameObject goC;

    private void OnGUI()
    {
        if (GUILayout.Button("Union"))
        {
            CSG a = OLDE.Extensions.GO2CSG(goA);
            CSG b = OLDE.Extensions.GO2CSG(goB);
            CSG c = a.Union(b);

            if (goC != null)
            {
                Destroy(goC);
            }

            goC = OLDE.Extensions.CSG2GO(c, "C");
            goC.transform.Translate(2f * Vector3.up, Space.World);
        }
    }
}
