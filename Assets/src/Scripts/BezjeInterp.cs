using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quadratic Bezier interpolation of curved walls, contour nodes and plan lines:
/// start point, control (spline) point and end point.
/// </summary>
public static class BezjeInterp
{
	/// <summary>
	/// Point of the quadratic Bezier curve p1 - control - p2 at t.
	/// </summary>
	public static Vector3 GetBInterp(Vector3 p1, Vector3 control, Vector3 p2, float t)
	{
		// B(t) = (1-t)²·p1 + 2(1-t)t·control + t²·p2. At t = 0.5 this is 0.25·p1 + 0.5·control +
		// 0.25·p2. t is not clamped.
		float it = 1f - t;
		return it * it * p1 + 2f * it * t * control + t * t * p2;
	}

	public static Vector2 GetBInterp(Vector2 p1, Vector2 control, Vector2 p2, float t)
	{
		float it = 1f - t;
		return it * it * p1 + 2f * it * t * control + t * t * p2;
	}

	/// <summary>
	/// Point of the wall's axis curve at t, in the wall's local (floor) space.
	/// </summary>
	public static Vector3 GetBInterp(UFWallsPlan wall, float t)
	{
		if (wall == null || wall.pointStart == null || wall.pointEnd == null)
			return Vector3.zero;
		// splinePoint is combined with the ends' local positions, so it is held in the wall's
		// local space.
		return GetBInterp(wall.pointStart.thisTransform.localPosition, wall.splinePoint, wall.pointEnd.thisTransform.localPosition, t);
	}

	/// <summary>
	/// Point of a curved contour node at t, in world space.
	/// </summary>
	public static Vector3 GetBInterp(AdvNode node, float t)
	{
		if (node == null || node.ps == null || node.pe == null)
			return Vector3.zero;
		return GetBInterp(node.ps.position, node.curvePoint, node.pe.position, t);
	}

	/// <summary>
	/// Point of a plan line at t (p2 is the control point of a curved line).
	/// </summary>
	public static Vector2 GetBInterp(PLine line, float t)
	{
		// A straight line ignores p2 and interpolates p1 to p3. Values of t outside [0, 1]
		// extrapolate.
		if (!line.curve)
			return Vector2.LerpUnclamped(line.p1, line.p3, t);
		return GetBInterp(line.p1, line.p2, line.p3, t);
	}

	/// <summary>
	/// Point of the wall's axis curve at coef, in world space.
	/// </summary>
	public static Vector3 GetInterPos(UFWallsPlan wall, float coef)
	{
		if (wall == null || wall.pointStart == null || wall.pointEnd == null)
			return Vector3.zero;
		Vector3 ps = wall.pointStart.thisTransform.position;
		Vector3 pe = wall.pointEnd.thisTransform.position;
		// The control point is moved from local to world by the start point's world-minus-local
		// offset. Only translation is carried over; rotation and scale are not.
		Vector3 control = wall.splinePoint - wall.pointStart.thisTransform.localPosition + ps;
		return GetBInterp(ps, control, pe, coef);
	}

	/// <summary>
	/// Point of the wall's curve at coef, its ends moved by the wall's start and end shifts (local space).
	/// </summary>
	public static Vector3 GetInterPosWShift(UFWallsPlan wall, float coef)
	{
		if (wall == null || wall.pointStart == null || wall.pointEnd == null)
			return Vector3.zero;
		Vector3 ps = wall.StartPointWithShift;
		Vector3 pe = wall.EndPointWithShift;
		// The control point moves by the average of the two end shifts.
		Vector3 control = wall.splinePoint + (wall.startShift + wall.endShift) * 0.5f;
		return GetBInterp(ps, control, pe, coef);
	}

	/// <summary>
	/// Parameter t of the curve p0 - control - p2 nearest to point: the curve is sampled in slices,
	/// then the best interval is refined iterations times.
	/// </summary>
	public static float ClosestPointToCubicBezier(Vector3 point, int slices, int iterations, Vector3 p0, Vector3 control, Vector3 p2)
	{
		return ClosestPointToCubicBezier(point, slices, iterations, 0f, 1f, p0, control, p2);
	}

	/// <summary>
	/// Samples slices + 1 points, ends included. Each refinement searches ±tick around the best t
	/// within [0, 1]. Example: with slices 10, tick is 0.1; a best of 0.3 makes the next range
	/// [0.2, 0.4] with tick 0.02.
	/// </summary>
	static float ClosestPointToCubicBezier(Vector3 point, int slices, int iterations, float start, float end, Vector3 p0, Vector3 control, Vector3 p2)
	{
		// At least one slice, so tick is always the full range or less and never a division by
		// zero.
		if (slices < 1)
			slices = 1;
		float tick = (end - start) / slices;
		float best = start;
		float bestDist = float.MaxValue;
		for (int i = 0; i <= slices; i++)
		{
			float t = start + tick * i;
			float d = (GetBInterp(p0, control, p2, t) - point).sqrMagnitude;
			if (d < bestDist)
			{
				bestDist = d;
				best = t;
			}
		}
		if (iterations <= 0)
			return best;
		// Recursion depth equals iterations, and each level costs slices + 1 evaluations.
		return ClosestPointToCubicBezier(point, slices, iterations - 1, Mathf.Max(0f, best - tick), Mathf.Min(1f, best + tick), p0, control, p2);
	}

	/// <summary>
	/// Walls currently redrawn by DrawWall. StopDrawWall only acts on walls in this set.
	/// </summary>
	static readonly HashSet<UFWallsPlan> drawnWalls = new HashSet<UFWallsPlan>();

	/// <summary>
	/// Starts redrawing the wall while its point is dragged: the wall recounts its lengths each frame.
	/// </summary>
	public static void DrawWall(UFWallsPlan wall)
	{
		if (wall == null)
			return;
		drawnWalls.Add(wall);
		wall.drawedFlag = false;
		wall.draggingMe = true;
	}

	/// <summary>
	/// Stops redrawing the wall.
	/// </summary>
	public static void StopDrawWall(UFWallsPlan wall)
	{
		// A wall never passed to DrawWall keeps its draggingMe flag.
		if (wall == null || !drawnWalls.Remove(wall))
			return;
		wall.draggingMe = false;
	}
}
