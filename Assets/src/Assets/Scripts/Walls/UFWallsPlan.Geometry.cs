/*
 * Builds the wall's curved floor-plan mesh and handles its point lookup, dimension visibility and
 * frame query. CreateSplineMesh clears and refills the leftBorder and rightBorder lists while it
 * emits quads into a new MeshCreator. The mesh has three parts: a start cap between corners p1/p2
 * and pointStart, curved middle segments sampled via BezjeInterp, and an end cap between corners
 * p4/p3 and pointEnd. Each part gets a top face plus thin side strips 0.01 deep.
 */
using UnityEngine;

public partial class UFWallsPlan : WallsPlanObject
{
  public MeshCreator CreateSplineMesh()
  {
    // A zero-length wall produces no creator, so callers must handle a null result.
    if (length == 0)
    {
      Debug.LogWarning("Trying to create mesh for 0-length wall. Aborting.");
      return null;
    }    
    MeshCreator creator = new MeshCreator();
    leftBorder.Clear();
    rightBorder.Clear();
    creator.StartNew();

    // Length of the control polygon start→splinePoint→end, used below to scale the parameter step.
    float fullDistance = (pointStart.thisTransform.localPosition - splinePoint).magnitude + (pointEnd.thisTransform.localPosition - splinePoint).magnitude;
    float distance = fullDistance;
    float t = 0;

    Vector3 prevPoint = pointStart.thisTransform.localPosition;
    Vector3 currentPoint = Vector3.zero;
    Vector3 normal;
    Vector3 up = Vector3.up;
    // Side strips hang 0.01 below the top face; this offset is added to edge points to form their
    // lower corners.
    Vector3 height = new Vector3(0, -0.01f, 0);
    // The start cap covers every curve point closer to pointStart than the farther of p1 and p2.
    float deltaSmall = Mathf.Max((p1 - pointStart.thisTransform.localPosition).magnitude, (p2 - pointStart.thisTransform.localPosition).magnitude);

    // Steps t by 0.001 until the sample leaves that cap radius, so the first segment starts where
    // the cap ends.
    while ((prevPoint - pointStart.thisTransform.localPosition).magnitude <= deltaSmall)
    {
      t += 0.001f;
      prevPoint = BezjeInterp.GetBInterp(this, t);
    }
    // Horizontal perpendicular to the curve direction; for a direction of +X it is +Z, so
    // "+normal" is the left edge and "-normal" the right.
    normal = Vector3.Cross(prevPoint - pointStart.thisTransform.localPosition, up).normalized;
    rightBorder.Add(p1);
    rightBorder.Add(prevPoint - normal * width * 0.5f);
    // Start-cap top: p1, start point, first centre sample, first right edge; plan points go
    // through root2DObject into this object's local space.
    creator.AddSquare(
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p1)),
      thisTransform.InverseTransformPoint(pointStart.thisTransform.position),
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(prevPoint)),
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(prevPoint - normal * width * 0.5f)),

      up
    );
    creator.AddSquare(
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p1)),
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(prevPoint - normal * width * 0.5f)),
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(prevPoint - normal * width * 0.5f + height)),
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p1-Vector3.up*0.01f)),
      -normal
    );

    // Each border list runs from the start corner, through the per-segment edge points, to the end
    // corner.
    leftBorder.Add(p2);
    leftBorder.Add(prevPoint + normal * width * 0.5f);
    creator.AddSquare(
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p2)),
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(prevPoint + normal * width * 0.5f)),
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(prevPoint)),
      thisTransform.InverseTransformPoint(pointStart.thisTransform.position),
      up
      );
    creator.AddSquare(
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p2)),
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p2-Vector3.up*0.01f)),
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(prevPoint + normal * width * 0.5f + height)),
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(prevPoint + normal * width * 0.5f)),
      normal
      );
    // Edge points in this object's local space, kept as the previous edge for the first curved
    // segment.
    Vector3 leftPrev = thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(prevPoint + normal * width * 0.5f));
    Vector3 rightPrev = thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(prevPoint - normal * width * 0.5f));
    
    // Same cap radius test at the end, using the corners p3 and p4.
    deltaSmall = Mathf.Max((p3 - pointEnd.thisTransform.localPosition).magnitude, (p4 - pointEnd.thisTransform.localPosition).magnitude);
    while (t <= 1)
    {
      // Step size scales with the gap between the two lerps at t; for a gap of 2 and fullDistance
      // 10, t advances by 0.02.
      distance = (0.1f * ((Vector3.Lerp(pointStart.thisTransform.localPosition, splinePoint, t) - Vector3.Lerp(splinePoint, pointEnd.thisTransform.localPosition, t)).magnitude / fullDistance));
      t += distance;
      // Past t = 1 the loop exits if the last sample still lies outside the end-cap radius.
      if (t >= 1)
      {
        if ((currentPoint - pointEnd.thisTransform.localPosition).magnitude >= deltaSmall)
        {
          break;
        }
      }
      currentPoint = BezjeInterp.GetBInterp(this, t);
      // Once a sample enters the end-cap radius it is dropped and the end cap closes the gap.
      if ((currentPoint - pointEnd.thisTransform.localPosition).magnitude < deltaSmall)
        break;
      // These mesh edges use the normal from the previous segment, while the border lists below
      // use the normal recomputed from this segment.
      Vector3 rightCurrent = thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(currentPoint - normal * width * 0.5f));
      Vector3 leftCurrent = thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(currentPoint + normal * width * 0.5f));

      normal = Vector3.Cross(currentPoint - prevPoint, Vector3.up).normalized;

      rightBorder.Add(currentPoint - normal * width * 0.5f);

      leftBorder.Add(currentPoint + normal * width * 0.5f);

      // Top quad of the segment, then right and left side strips facing outward.
      creator.AddSquare(rightPrev, leftPrev, leftCurrent, rightCurrent, up);
      creator.AddSquare(rightPrev, rightCurrent, rightCurrent + height, rightPrev + height, -normal);
      creator.AddSquare(leftCurrent, leftPrev, leftPrev + height, leftCurrent + height, normal);
      
      rightPrev = rightCurrent;
      leftPrev = leftCurrent;
      prevPoint = currentPoint;
    }
    // End-cap top on the right: p4, last right edge, last centre sample, end point.
    creator.AddSquare(
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p4)),
      rightPrev,
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(prevPoint)),
      thisTransform.InverseTransformPoint(pointEnd.thisTransform.position),
      up
      );
    creator.AddSquare(
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p4)),
      
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p4+height)),
      rightPrev+height,
      rightPrev,
      -normal
      );
    rightBorder.Add(p4);
    creator.AddSquare(leftPrev,
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p3)),
      thisTransform.InverseTransformPoint(pointEnd.thisTransform.position),
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(prevPoint)),
      up
      );
    creator.AddSquare(
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p3)),
      leftPrev,
      leftPrev+height,
      thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p3+height)),
      normal);
    leftBorder.Add(p3);
    return creator;
  }


  /// <summary>
  /// Matching is by id, not reference; a null or unmatched point yields pointStart, and a null
  /// pointStart is returned as is.
  /// </summary>
  public SimplePoint GetOtherPoint(SimplePoint _point)
  {
    if (_point == null)
      return pointStart;
    if (pointStart != null && _point.id == pointStart.id)
      return pointEnd;
    else return pointStart;
  }

  /// <summary>
  /// The value is stored even when a drawer is missing. Showing respects each drawer's ShouldDraw,
  /// but hiding always hides both.
  /// </summary>
  public new bool showSize
  {
    get
    {
      return showSizeTemp;
    }
    set
    {
      showSizeTemp = value;
      if (leftDr != null && rightDr != null)
      {
        if (showSizeTemp)
        {
          if (leftDr.ShouldDraw())
            leftDr.Show(showSizeTemp);
          if (rightDr.ShouldDraw())
            rightDr.Show(showSizeTemp);
        }
        else
        {
          leftDr.Show(showSizeTemp);
          rightDr.Show(showSizeTemp);
        }
      }
    }
  }

  /// <summary>
  /// Reports whether the left dimension would be drawn, not whether it is currently visible.
  /// </summary>
  public bool LeftSizeShowed
  {
    get
    {
      if (leftDr == null)
        return false;
      return leftDr.ShouldDraw();
    }
  }

  public bool RightSizeShowed
  {
    get
    {
      if (rightDr == null)
        return false;
      return rightDr.ShouldDraw();
    }
  }

  /// <summary>
  /// Base fills the out values, but this wall always reports false, whatever the base returns.
  /// </summary>
  public override bool GetFrame(out Vector3 forward, out Vector3 right, out Vector3 frameSize, out Transform trans)
  {
    base.GetFrame(out forward, out right, out frameSize, out trans);
    return false;
  }
}
