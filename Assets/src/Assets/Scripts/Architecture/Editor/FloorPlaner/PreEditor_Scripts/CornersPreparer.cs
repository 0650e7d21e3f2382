/*
 * Builds labelled wall-plan corners from a room's floor mesh. Prepare takes each closed outer edge
 * loop, moves its vertices into the floor's 2D root space, simplifies and orients the loop, and
 * adds one corner per point. Corner ids go up in steps of ten, and letter captions keep counting
 * from one loop to the next. GetCornerForPoint snaps a point to the nearest stored corner, so
 * Prepare must run first.
 */
using System.Collections.Generic;
using UnityEngine;


public class CornersPreparer {
  public const string cornerSymbols = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

  public WallPlanCorner[] Corners => corners.ToArray();
  List<WallPlanCorner> corners = null;

  Room preparedRoom = null;

  /// <summary>
  /// Each full pass through the letters adds one apostrophe. With 26 symbols, index 27 gives ret 1
  /// and iSymbol 1, so the caption is "B'".
  /// </summary>
  public static string GetCornerSymbolByIndex(int idx) {
    int l = cornerSymbols.Length;
    int ret = idx / l;
    int iSymbol = idx % l;
    return string.Format("{0}{1}", cornerSymbols[iSymbol], new string('\'', ret));
  }

  public void Prepare(Room room) {
    // A repeat call with the same room keeps the existing corners.
    if (room == null || preparedRoom == room) return;
    preparedRoom = room;
    MeshFilter meshFilter = room.GetComponent<MeshFilter>();
    Mesh mesh = meshFilter.sharedMesh;
    Vector3[] verts = mesh.vertices;
    List<List<int>> closedVerts = GUtilities.GetClosedOutEdges(mesh);

    // Loops with the most vertices come first, so they get the earliest captions.
    closedVerts.Sort((a, b) => { return b.Count.CompareTo(a.Count); });

    corners = new List<WallPlanCorner>();
    List<List<Vector3>> counturs = new List<List<Vector3>>();
    int counturOffset = 0;
    foreach (var ce in closedVerts) {
      List<Vector3> cont = new List<Vector3>();
      foreach (var i in ce) {
        // The vertex goes from mesh space to world space, then into the local space of
        // root2DObject.
        Vector3 vp = room.myFloor.root2DObject.transform.InverseTransformPoint(meshFilter.transform.TransformPoint(verts[i]));
        cont.AddIfNotContains(vp);
      }

      cont = GUtilities.RemoveStraightSectios2(cont);
      // Loops whose direction check against Vector3.up is zero or negative are reversed, so every
      // loop ends up with the same winding.
      if (CutManager.CheckDirection(cont, Vector3.up) <= 0f) {
        cont.Reverse();
      }

      counturs.Add(cont);

      // Each loop starts at its point nearest (-10000, 0, 10000), whatever the mesh's vertex
      // order.
      int firstIndex = GetFirstIndex(cont);

      for (int ip = 0; ip < cont.Count; ip++) {
        var iFixed = TriangulatorD.GetCircleIndex(ip + firstIndex, cont.Count);
        Vector3 p = cont[iFixed];
        // Ids 0, 10, 20 and so on leave room for the +1 ids that GetCornerForPoint gives to points
        // off a corner.
        corners.Add(new WallPlanCorner() {
          idx = corners.Count * 10,
          caption = GetCornerSymbolByIndex(counturOffset++),
          point = p
        }
        );
      }
    }
  }

  public WallPlanCorner GetCornerForPoint(Vector3 p) {
    WallPlanCorner corner = new WallPlanCorner() { caption = "" };

    float nearestSqrMag = 1000000f;
    for (int i = 0; i < corners.Count; i++) {
      var v = p - corners[i].point;
      float smag = v.sqrMagnitude;
      if (smag < nearestSqrMag) {
        corner = corners[i];
        nearestSqrMag = smag;
      }
    }
    // The test is on squared distance, roughly 0.105 units. A point farther than that gets an
    // empty-captioned copy with id + 1, so a point near corner 20 gets id 21.
    if (nearestSqrMag > 0.011f) {
      return new WallPlanCorner() { caption = "", idx = corner.idx + 1, point = corner.point };
    } else {
      return corner;
    }
  }

  int GetFirstIndex(List<Vector3> pts) {
    float sqrMinDist = float.MaxValue;
    Vector3 dest = new Vector3(-10000f, 0f, 10000f);
    int idx = 0;

    for (int i = 0; i < pts.Count; i++) {
      var v = dest - pts[i];
      var sqrMag = v.sqrMagnitude;
      if (sqrMag < sqrMinDist) {
        sqrMinDist = sqrMag;
        idx = i;
      }
    }
    return idx;
  }
}
