using UnityEngine;


// A lettered corner of a room contour on the walls plans (see CornersPreparer).
public class WallPlanCorner {
  /// <summary>
  /// Multiples of 10 for prepared corners; an odd value marks a point that matched no corner.
  /// </summary>
  public int idx;
  public string caption;
  public Vector3 point;
}
