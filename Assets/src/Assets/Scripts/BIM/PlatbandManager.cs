/*
 * Builds platband meshes by sweeping a 2D profile along a 3D polyline. The default profile is
 * parsed from a string on Awake into static fields and parsed again on demand if it is still
 * empty; other overloads take a profile string or a parsed profile. The main overload can rotate
 * the line to start at its lowest point and clamp negative heights, flips the normal by the
 * winding of the first three points, then builds either one mesh per segment and combines them
 * (type 0) or one mesh for the whole line. The static handler also keeps the last line, center and
 * normal for gizmos.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatbandManager : MonoBehaviour
{
#region API

    /// <summary>
    /// Profile as pipe-separated "x,y" pairs; it differs from the fallback string in
    /// GetDefaultPlatband, which is used only while no instance has woken.
    /// </summary>
    public string defPlatband = "0.07,-0.014|0,-0.014|0,-0.01|0.001,-0.008|0.001,-0.008|0.015,-0.003|0.03,0|0.043,0|0.056,-0.003|0.069,-0.008|0.07,-0.01";
    public static PlatbandManager handler;

    public List<Vector3> DI_line;
    public List<Vector3> DI_lineN;

    private Vector3 DI_normal = Vector3.one;
    private Vector3 DI_center = Vector3.zero;

    private void Awake()
    {
        handler = this;
        PrecalculateDefaultPlatbandProfile();
    }

    /// <summary>
    /// Parses the default profile into the static list and writes its size through the ref field.
    /// </summary>
    private static void PrecalculateDefaultPlatbandProfile()
    {
        defaultPlatbandProfile = UFWallsSolid.GetSplineFromString(GetDefaultPlatband(), ref defaultPlatbandProfileSize);
    }
    
    public static string GetDefaultPlatband()
    {
        if (handler == null)
        {
            return "0.07,0|0,0|0,0.004|0.001,0.006|0.001,0.006|0.015,0.011|0.03,0.014|0.043,0.014|0.056,0.011|0.069,0.006|0.07,0.004";
        }

        return handler.defPlatband;
    }

    public static GameObject CreateDefaultPlatband(List<Vector3> _line, Vector3 center, Vector3 normal, int type)
    {
        return CreateDefaultPlatband(_line, center, normal, type, true);
    }

    public static GameObject CreateDefaultPlatband(List<Vector3> _line, Vector3 center, Vector3 normal, int type, bool prepareLine)
    {
        // Covers calls made before any Awake has filled the cached profile.
        if (defaultPlatbandProfile == null || defaultPlatbandProfile.Count <= 0)
        {
            PrecalculateDefaultPlatbandProfile();
        }
        return CreateDefaultPlatband(_line, center, normal, type, prepareLine, 
            defaultPlatbandProfile, defaultPlatbandProfileSize);
    }

    /// <summary>
    /// An empty profileData is replaced with the default text, so the caller's string shows which
    /// profile was used; the string is parsed on every call and not cached.
    /// </summary>
    public static GameObject CreateDefaultPlatband(List<Vector3> _line, Vector3 center, Vector3 normal, int type, bool prepareLine, ref string profileData)
    {
        if (string.IsNullOrEmpty(profileData))
        {
            profileData = GetDefaultPlatband();
        }
        Vector2 profileSize = Vector2.zero;
        var profile = UFWallsSolid.GetSplineFromString(profileData, ref profileSize);
        return CreateDefaultPlatband(_line, center, normal, type, prepareLine,
            profile, profileSize);
    }

    public static GameObject CreateDefaultPlatband(List<Vector3> _line, Vector3 center, Vector3 normal, int type,
        bool prepareLine, List<Vector2> platbandProfile, Vector2 platbandProfileSize )
    {
        // Without prepareLine the caller's list is used as given, neither rotated nor clamped.
        List<Vector3> line = _line;        
        if (prepareLine)
        {
            int firstPoint = 0;
            // Finds the lowest point; with "<=" the last of equal minima wins, e.g. heights [0.5,
            // 0, 0.2, 0] give firstPoint 3. Points all above 1000 leave firstPoint at 0.
            float max = 1000f;

            for (int i = 0; i < _line.Count; i++)
            {
                if (_line[i].y <= max)
                {
                    firstPoint = i;
                    max = _line[i].y;
                }
            }

            line = new List<Vector3>();
            // Copies the same number of points in order, starting from the lowest one.
            for (int i = 0; i < _line.Count; i++)
            {
                Vector3 point = _line[TriangulatorD.GetCircleIndex(i + firstPoint, _line.Count)];
                // Heights below zero are clamped to zero.
                if (point.y < 0f)
                {
                    point.y = 0f;
                }

                line.Add(point);
            }
        }


        // Stores a copy of the prepared line for gizmo drawing only; it does not affect the mesh.
        if (handler != null && line != null)
        {
            handler.DI_line = new List<Vector3>();
            handler.DI_line.AddRange(line.ToArray());
            handler.DI_normal = normal;
            handler.DI_center = center;
        }

        // Needs at least three points; e.g. (0,0,0),(1,0,0),(1,1,0) gives cross (0,0,1), so a
        // normal of (0,0,1) is flipped to (0,0,-1).
        if (line.Count > 2 && Vector3.Dot(Vector3.Cross(line[1] - line[0], line[2] - line[1]), normal) > 0f)
        {
            normal = -normal;
        }

        if (type == 0)
        {
            List<GameObject> elements = new List<GameObject>();
            for (int i = 0; i < line.Count - 1; i++)
            {
                var myLine = new List<Vector3>();
                myLine.Add(line[i]);
                myLine.Add(line[i + 1]);
                // True only for exactly vertical segments; for (0,0,0) to (0,2,0) the second point
                // is higher, so it is raised by the profile's x size.
                if (Mathf.Abs(Vector3.Dot(Vector3.up, Vector3.Normalize(line[i] - line[i + 1]))) >= 1 )
                {
                    if (myLine[0].y > myLine[1].y)
                    {
                        myLine[0] += Vector3.up * platbandProfileSize.x;
                    }
                    else
                    {
                        myLine[1] += Vector3.up * platbandProfileSize.x;
                    }
                }
                List<List<Vector3>> uvpoints = null;
                Mesh mesh = GUtilities.BuildContourElementByPoints(myLine, platbandProfile, normal, false, null, ref uvpoints, false);

                GameObject elem = new GameObject("Platband");
                MeshFilter mf = elem.AddComponent<MeshFilter>();
                mf.sharedMesh = mesh;
                MeshRenderer mr = elem.AddComponent<MeshRenderer>();

                MaterialBrokerStatic.SetSharedMaterialContainer(mr, MaterialsManager.GenerateMaterialFromProps());

                elements.Add(elem);
            }

            // The per-segment objects are merged into one object named "Platband".
            return UFWallsSolid.CombineMeshesFromList("Platband", elements);
        }
        else
        {
            List<List<Vector3>> uvpoints = null;
            Mesh mesh = GUtilities.BuildContourElementByPoints(line, platbandProfile, normal, false, null, ref uvpoints, false);

            GameObject elem = new GameObject("Platband");
            MeshFilter mf = elem.AddComponent<MeshFilter>();
            mf.sharedMesh = mesh;
            MeshRenderer mr = elem.AddComponent<MeshRenderer>();

            MaterialBrokerStatic.SetSharedMaterialContainer(mr, MaterialsManager.GenerateMaterialFromProps());

            return elem;
        }
    }

    /// <summary>
    /// Default profile shared by all callers, filled on Awake or on first use.
    /// </summary>
    static List<Vector2> defaultPlatbandProfile = new List<Vector2>();
    static Vector2 defaultPlatbandProfileSize = Vector2.zero;

    void OnDrawGizmos()
    {
        if (DI_line != null)
        {
            Gizmos.color = Color.red;
            for (int i = 0; i < DI_lineN.Count; i++)
            {
                if (i == 0)
                {
                    Gizmos.color = Color.magenta;
                }
                if (i == 1)
                {
                    Gizmos.color = Color.yellow;
                }
                if (i == 2)
                {
                    Gizmos.color = Color.green;
                }
                if (i == 3)
                {
                    Gizmos.color = Color.red;
                }
                Gizmos.DrawSphere(DI_lineN[i], 0.005f);
            }

            Gizmos.color = Color.white;
            Gizmos.DrawRay(DI_center, DI_normal);
            Gizmos.DrawSphere(DI_center, 0.01f);
        }

        // Draws the default profile points: first magenta, second green, the rest gray.
        if (defaultPlatbandProfile != null)
        {
            for (int i = 0; i < defaultPlatbandProfile.Count; i++)
            {
                Gizmos.color = Color.gray;
                if (i == 0)
                {
                    Gizmos.color = Color.magenta;
                }
                if (i == 1)
                {
                    Gizmos.color = Color.green;
                }
                Gizmos.DrawSphere(defaultPlatbandProfile[i], 0.001f);
            }
        }

    }

#endregion
}
