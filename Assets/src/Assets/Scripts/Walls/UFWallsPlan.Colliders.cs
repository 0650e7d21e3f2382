/*
 * Computes the corner points where a plan wall meets the other walls at one of its endpoints, and
 * tests a wall's run against other walls and points with physics raycasts. FindPoints branches on
 * how many walls meet at the point: a free end, a joint of two walls, or a junction of three or
 * more walls taken in angular order. For each case it offsets the wall's centre line by half its
 * width to both sides and intersects those edges with the neighbours' edges. The b1–b4 flags and
 * shiftPS/shiftPE are shared state that FindPoints writes as it goes. The private checks cast rays
 * along a straight wall, or along short pieces of a curved one, and filter out hits on the wall's
 * own points and their linked walls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class UFWallsPlan : WallsPlanObject
{
	/// <summary>
	/// Fills p1 (the +offset edge) and p2 (the −offset edge) for the end of this wall at
	/// simplePoint, p1x/p2x with the raw edge intersections, and rn1/rn2 with the two side offsets.
	/// At the start point it writes flags b1/b2, and at the end point b3/b4. Each flag is set when
	/// its side is left on the plain offset from the point instead of a joined corner, or when the
	/// joint differs in type, height or shift.
	/// </summary>
	public void FindPoints(ref Vector3 p1, ref Vector3 p2, ref Vector3 p1x, ref Vector3 p2x, ref Vector3 rn1, ref Vector3 rn2, ref SimplePoint simplePoint)
	{
		if (simplePoint == null)
		{
			Debug.Log("P is NULL!");
		}
		// Refreshes the point's minimum values first, because minWallWidth is read later to cap
		// how far a corner may sit from the point.
		simplePoint.UpdateMinWalues();
		List<UFWallsPlan> wIWalls = simplePoint.wIWalls;
		if (wIWalls == null)
		{
			return;
		}
		if (wIWalls.Count == 0)
		{
			return;
		}
		// If any wall at the point lacks an endpoint or transform, the method returns before the
		// flags are cleared, so the outputs and flags keep their previous values.
		for (int i = 0; i < wIWalls.Count; i++)
		{
			if (wIWalls[i].pointStart == null || wIWalls[i].pointEnd == null || wIWalls[i].pointStart.thisTransform == null || wIWalls[i].pointEnd.thisTransform == null)
			{
				return;
			}
		}
		// Only the pair of flags for the end being solved is cleared, so the flags for the other
		// end of the wall stay as they were.
		if (pointStart == simplePoint)
		{
			b1 = false;
			b2 = false;
		}
		else
		{
			b3 = false;
			b4 = false;
		}
		// With a single wall the end is free, so both corners are the plain side offsets and both
		// flags for this end are set.
		if (wIWalls.Count == 1)
		{
			Vector3 direction = (!curve) ? (GetOtherPoint(simplePoint).thisTransform.position - simplePoint.thisTransform.position) : (splinePoint - simplePoint.thisTransform.position);
			// Rotating (x, z) to (z, −x) gives the perpendicular in the XZ plane; for example,
			// direction (1,0,0) gives (0,0,−1), and width 0.2 turns it into the offset (0,0,−0.1).
			Vector3 normal = new Vector3(direction.z, direction.y, 0f - direction.x).normalized;
			Vector3 halfWidth = normal * width * 0.5f;
			rn1 = halfWidth;
			rn2 = -halfWidth;
			// The offsets are added to the point's shifted position for this wall rather than to
			// its transform position.
			p1 = simplePoint.GetShiftPos(this) + halfWidth;
			p2 = simplePoint.GetShiftPos(this) - halfWidth;
			if (pointStart == simplePoint)
			{
				b1 = true;
				b2 = true;
			}
			else
			{
				b3 = true;
				b4 = true;
			}
			// For a free end there is no intersection, so the raw points equal the final corners.
			p1x = p1;
			p2x = p2;
			return;
		}
		// Two walls form a joint, and each edge of this wall is intersected with the matching edge
		// of the other wall.
		if (wIWalls.Count == 2)
		{
			float limitFactor = UFWallsSolid.eDrawLimit;
			UFWallsPlan thisWall = this;
			// The other wall is whichever list entry is not this one.
			UFWallsPlan otherWall = ((wIWalls[0] == thisWall) ? wIWalls[1] : wIWalls[0]);
			Vector3 thisFar;
			Vector3 thisFarShift;
			// A curved wall uses a point at 1% or 99% of its curve, next to simplePoint, so the
			// direction follows the curve's tangent instead of the chord to its far end.
			if (thisWall.curve)
			{
				thisFar = thisWall.PointOnThis((simplePoint == thisWall.pointStart) ? 0.01f : 0.99f);
				thisFarShift = thisWall.PointOnThisWShift((simplePoint == thisWall.pointStart) ? 0.01f : 0.99f);
			}
			else
			{
				thisFar = thisWall.GetOtherPoint(simplePoint).thisTransform.position;
				thisFarShift = thisWall.GetOtherPoint(simplePoint).GetShiftPos(thisWall);
			}
			Vector3 otherFar;
			Vector3 otherFarShift;
			if (otherWall.curve)
			{
				otherFar = otherWall.PointOnThis((simplePoint == otherWall.pointStart) ? 0.01f : 0.99f);
				otherFarShift = otherWall.PointOnThisWShift((simplePoint == otherWall.pointStart) ? 0.01f : 0.99f);
			}
			else
			{
				otherFar = otherWall.GetOtherPoint(simplePoint).thisTransform.position;
				otherFarShift = otherWall.GetOtherPoint(simplePoint).GetShiftPos(otherWall);
			}
			// The angle is measured between the two walls' shifted directions away from the joint.
			float angle = Vector3.Angle(thisFarShift - simplePoint.GetShiftPos(thisWall), otherFarShift - simplePoint.GetShiftPos(otherWall));
			// These checks run in sequence. An angle above 179 degrees ends with a factor of 0.15,
			// any other angle above 85 degrees ends with 15, and smaller angles keep eDrawLimit.
			if (angle < 95f && angle > 85f)
			{
				limitFactor = 0.95f;
			}
			if (angle > 85f)
			{
				limitFactor = 15f;
			}
			if (angle > 179f)
			{
				limitFactor = 0.15f;
			}
			// The perpendiculars come from the unshifted positions, while the edge lines are built
			// later from the shifted positions.
			Vector3 direction = thisFar - simplePoint.thisTransform.position;
			Vector3 normal = new Vector3(direction.z, 0f, 0f - direction.x).normalized;
			// The assignment expression makes rn1 and rn2 exactly +thisOffset and −thisOffset.
			Vector3 thisOffset = (normal = normal * thisWall.width * 0.5f);
			rn1 = normal;
			rn2 = -thisOffset;
			direction = otherFar - simplePoint.thisTransform.position;
			normal = new Vector3(direction.z, 0f, 0f - direction.x).normalized;
			// The other wall's offset is negated because it points the opposite way from the
			// joint, which lines up its +offset edge with this wall's +offset edge.
			Vector3 otherOffset = (normal = -normal * otherWall.width * 0.5f);
			// The intersection is solved in 2D on the (x, z) plane, and the result's y is written
			// back into z.
			Vector2 intersection = UFWallsSolid.LineIntersect((simplePoint.GetShiftPos(thisWall) + thisOffset).x, (simplePoint.GetShiftPos(thisWall) + thisOffset).z, (thisFarShift + thisOffset).x, (thisFarShift + thisOffset).z, (simplePoint.GetShiftPos(otherWall) + otherOffset).x, (simplePoint.GetShiftPos(otherWall) + otherOffset).z, (otherFarShift + otherOffset).x, (otherFarShift + otherOffset).z);
			p1x = new Vector3(intersection.x, 0f, intersection.y);
			// A result with x at or beyond ±11000 is treated as no usable crossing, and the corner
			// falls back to the plain offset.
			if (intersection.x <= -11000f || intersection.x >= 11000f)
			{
				p1x = (p1 = simplePoint.GetShiftPos(thisWall) + thisOffset);
				bool hasShift = false;
				if (simplePoint == pointStart)
				{
					normal = startShift;
					if (normal.magnitude > 0f)
					{
						hasShift = true;
					}
				}
				if (simplePoint == pointEnd)
				{
					normal = endShift;
					if (normal.magnitude > 0f)
					{
						hasShift = true;
					}
				}
				if (simplePoint == otherWall.pointStart)
				{
					normal = otherWall.startShift;
					if (normal.magnitude > 0f)
					{
						hasShift = true;
					}
				}
				if (simplePoint == otherWall.pointEnd)
				{
					normal = otherWall.endShift;
					if (normal.magnitude > 0f)
					{
						hasShift = true;
					}
				}
				// The flag is left clear only when the walls run straight on (sine of the angle
				// near zero), have equal height and width, and neither wall has a shift at this
				// point.
				if (Mathf.Abs(Mathf.Sin(angle * Mathf.Deg2Rad)) > 0.0001f || otherWall.height != height || otherWall.width != width || hasShift)
				{
					if (simplePoint == pointStart)
					{
						b1 = true;
					}
					else
					{
						b3 = true;
					}
				}
			}
			else
			{
				// A corner that lands more than minWallWidth × limitFactor from the point is
				// dropped; for example, with minWallWidth 0.2 and factor 15, any corner more than
				// 3 units away falls back to the offset.
				p1 = new Vector3(intersection.x, 0f, intersection.y);
				float limitDistance = simplePoint.minWallWidth * limitFactor;
				normal = simplePoint.GetShiftPos(thisWall) - p1;
				if (limitDistance < normal.magnitude)
				{
					p1 = simplePoint.GetShiftPos(thisWall) + thisOffset;
					if (simplePoint == pointStart)
					{
						b1 = true;
					}
					else
					{
						b3 = true;
					}
				}
			}
			// The −offset side repeats the same steps, using −thisOffset and −otherOffset.
			intersection = UFWallsSolid.LineIntersect((simplePoint.GetShiftPos(thisWall) - thisOffset).x, (simplePoint.GetShiftPos(thisWall) - thisOffset).z, (thisFarShift - thisOffset).x, (thisFarShift - thisOffset).z, (simplePoint.GetShiftPos(otherWall) - otherOffset).x, (simplePoint.GetShiftPos(otherWall) - otherOffset).z, (otherFarShift - otherOffset).x, (otherFarShift - otherOffset).z);
			p2x = new Vector3(intersection.x, 0f, intersection.y);
			if (intersection.x <= -11000f || intersection.x >= 11000f)
			{
				p2x = (p2 = simplePoint.GetShiftPos(thisWall) - thisOffset);
				bool hasShift2 = false;
				if (simplePoint == pointStart)
				{
					normal = startShift;
					if (normal.magnitude > 0f)
					{
						hasShift2 = true;
					}
				}
				if (simplePoint == pointEnd)
				{
					normal = endShift;
					if (normal.magnitude > 0f)
					{
						hasShift2 = true;
					}
				}
				if (simplePoint == otherWall.pointStart)
				{
					normal = otherWall.startShift;
					if (normal.magnitude > 0f)
					{
						hasShift2 = true;
					}
				}
				if (simplePoint == otherWall.pointEnd)
				{
					normal = otherWall.endShift;
					if (normal.magnitude > 0f)
					{
						hasShift2 = true;
					}
				}
				if (Mathf.Abs(Mathf.Sin(angle * Mathf.Deg2Rad)) > 0.0001f || height != otherWall.height || width != otherWall.width || hasShift2)
				{
					if (simplePoint == pointStart)
					{
						b2 = true;
					}
					else
					{
						b4 = true;
					}
				}
			}
			else
			{
				p2 = new Vector3(intersection.x, 0f, intersection.y);
				float limitDistance2 = simplePoint.minWallWidth * limitFactor;
				normal = simplePoint.GetShiftPos(thisWall) - p2;
				if (limitDistance2 < normal.magnitude)
				{
					p2 = simplePoint.GetShiftPos(thisWall) - thisOffset;
					if (simplePoint == pointStart)
					{
						b2 = true;
					}
					else
					{
						b4 = true;
					}
				}
			}
			// Walls of different types, non-balcony walls of different heights, or two balconies
			// whose lots differ in typeOnPlan are not joined, so both corners return to square
			// offsets and both flags are set.
			if (type != otherWall.type || (type != WallType.BalkonSimple && otherWall.height != height) || (type == WallType.BalkonSimple && otherWall.type == WallType.BalkonSimple && lot.typeOnPlan != otherWall.lot.typeOnPlan))
			{
				p2 = simplePoint.GetShiftPos(thisWall) - thisOffset;
				p1 = simplePoint.GetShiftPos(thisWall) + thisOffset;
				if (simplePoint == pointStart)
				{
					b1 = true;
					b2 = true;
				}
				else
				{
					b3 = true;
					b4 = true;
				}
			}
		}
		else
		{
			// Three or more walls form a junction: the p1 edge joins the previous wall in angular
			// order and the p2 edge joins the next one.
			UFWallsPlan current = this;
			UFWallsPlan previous = this;
			UFWallsPlan next = this;
			// In the angle-sorted list, neighbours wrap around the ends; with three walls and this
			// one at index 0, previous is index 2 and next is index 1.
			List<UFWallsPlan> sortedWalls = simplePoint.SortWallsByAngle(this, true);
			float limitFactor = UFWallsSolid.eDrawLimit;
			for (int j = 0; j < sortedWalls.Count; j++)
			{
				if (sortedWalls[j] == this)
				{
					previous = sortedWalls[(j - 1 + sortedWalls.Count) % sortedWalls.Count];
					next = sortedWalls[(j + 1 + sortedWalls.Count) % sortedWalls.Count];
				}
			}
			Vector3 currentFar = current.GetOtherPoint(simplePoint).thisTransform.position;
			Vector3 previousFar = previous.GetOtherPoint(simplePoint).thisTransform.position;
			Vector3 nextFar = next.GetOtherPoint(simplePoint).thisTransform.position;
			Vector3 currentFarShift = current.GetOtherPoint(simplePoint).GetShiftPos(current);
			Vector3 previousFarShift = previous.GetOtherPoint(simplePoint).GetShiftPos(previous);
			Vector3 nextFarShift = next.GetOtherPoint(simplePoint).GetShiftPos(next);
			// A curved wall's far point is replaced by its splinePoint, for both the plain and the
			// shifted position. Since current is this, the first check uses this wall's own
			// splinePoint.
			if (current.curve)
			{
				currentFar = splinePoint;
				currentFarShift = splinePoint;
			}
			if (previous.curve)
			{
				previousFar = previous.splinePoint;
				previousFarShift = previous.splinePoint;
			}
			if (next.curve)
			{
				nextFar = next.splinePoint;
				nextFarShift = next.splinePoint;
			}
			Vector3 direction = currentFar - simplePoint.thisTransform.position;
			Vector3 normal = new Vector3(direction.z, 0f, 0f - direction.x).normalized;
			Vector3 currentOffset = (normal = normal * current.width / 2f);
			rn1 = normal;
			rn2 = -currentOffset;
			direction = previousFar - simplePoint.thisTransform.position;
			normal = new Vector3(direction.z, 0f, 0f - direction.x).normalized;
			Vector3 previousOffset = (normal = -normal * previous.width / 2f);
			direction = nextFar - simplePoint.thisTransform.position;
			normal = new Vector3(direction.z, 0f, 0f - direction.x).normalized;
			Vector3 nextOffset = (normal = -normal * next.width / 2f);
			// For this side, limitFactor becomes 15 for angles above 85 degrees and stays
			// eDrawLimit otherwise.
			float angle = Vector3.Angle(currentFarShift - simplePoint.GetShiftPos(current), previousFarShift - simplePoint.GetShiftPos(previous));
			if (angle < 95f && angle > 85f)
			{
				limitFactor = 0.95f;
			}
			if (angle > 85f)
			{
				limitFactor = 15f;
			}
			Vector3 lineStart = simplePoint.GetShiftPos(this) + currentOffset;
			Vector3 lineEnd = currentFarShift + currentOffset;
			Vector3 otherLineStart = simplePoint.GetShiftPos(previous) + previousOffset;
			Vector3 otherLineEnd = previousFarShift + previousOffset;
			// If the two edge lines share an endpoint within 1e-5, the intersection is skipped and
			// the plain offset is used.
			float tolerance = 1E-05f;
			if (lineStart.EqualsAp(otherLineStart, tolerance) || lineStart.EqualsAp(otherLineEnd, tolerance) || lineEnd.EqualsAp(otherLineStart, tolerance) || lineEnd.EqualsAp(otherLineEnd, tolerance))
			{
				p1x = (p1 = simplePoint.GetShiftPos(this) + currentOffset);
			}
			else
			{
				bool sameWidth = previous.width == current.width;
				Vector2 intersection = UFWallsSolid.LineIntersect(lineStart.x, lineStart.z, lineEnd.x, lineEnd.z, otherLineStart.x, otherLineStart.z, otherLineEnd.x, otherLineEnd.z);
				p1x = new Vector3(intersection.x, 0f, intersection.y);
				// A parallel or unusable crossing keeps the offset. The flag is set when the
				// widths differ or the walls bend; with equal widths, a nonzero startShift at the
				// start point, or else a nonzero endShift, also sets a flag.
				if (intersection.x <= -11000f || intersection.x >= 11000f)
				{
					p1x = (p1 = simplePoint.GetShiftPos(this) + currentOffset);
					if (!sameWidth || Mathf.Abs(Mathf.Sin(angle * Mathf.Deg2Rad)) > 0.01f)
					{
						if (simplePoint == pointStart)
						{
							b1 = true;
						}
						else
						{
							b3 = true;
						}
					}
					if (sameWidth)
					{
						normal = startShift;
						if (normal.sqrMagnitude > 0f && simplePoint == pointStart)
						{
							b1 = true;
						}
						else
						{
							normal = endShift;
							if (normal.sqrMagnitude > 0f)
							{
								b3 = true;
							}
						}
					}
				}
				else
				{
					p1 = new Vector3(intersection.x, 0f, intersection.y);
					float cornerDistance = Vector3.Distance(p1, simplePoint.GetShiftPos(this));
					// A corner farther from the point than either wall's far end lies beyond a
					// wall. It is then kept at the offset when this wall is the shorter one, or
					// recomputed against the previous wall's far end when that wall is shorter
					// than half this wall's width.
					if (Vector3.Distance(simplePoint.GetShiftPos(this), currentFarShift) < cornerDistance || Vector3.Distance(simplePoint.GetShiftPos(this), previousFarShift) < cornerDistance)
					{
						float currentLength = Vector3.Distance(simplePoint.GetShiftPos(this), currentFarShift);
						float previousLength = Vector3.Distance(simplePoint.GetShiftPos(this), previousFarShift);
						if (currentLength < previousLength)
						{
							p1 = simplePoint.GetShiftPos(this) + currentOffset;
							if (simplePoint == pointStart)
							{
								b1 = true;
							}
							else
							{
								b3 = true;
							}
						}
						else if (Vector3.Distance(previous.pointEnd.Position, previous.pointStart.Position) < current.width * 0.5f)
						{
							intersection = UFWallsSolid.LineIntersect((previousFarShift - currentOffset).x, (previousFar - currentOffset).z, (previousFarShift + currentOffset).x, (previousFarShift + currentOffset).z, (simplePoint.GetShiftPos(this) + currentOffset).x, (simplePoint.GetShiftPos(this) + currentOffset).z, (currentFarShift + currentOffset).x, (currentFarShift + currentOffset).z);
							p1x = (p1 = new Vector3(intersection.x, 0f, intersection.y));
						}
						else
						{
							p1 = simplePoint.GetShiftPos(this) + currentOffset;
							if (simplePoint == pointStart)
							{
								b1 = true;
							}
							else
							{
								b3 = true;
							}
						}
					}
				}
				// The distance cap applies to every corner reached by the intersection path,
				// including the recomputed ones above.
				float limitDistance = simplePoint.minWallWidth * limitFactor;
				normal = simplePoint.GetShiftPos(this) - p1;
				if (limitDistance < normal.magnitude)
				{
					p1 = simplePoint.GetShiftPos(this) + currentOffset;
					if (simplePoint == pointStart)
					{
						b1 = true;
					}
					else
					{
						b3 = true;
					}
				}
			}
			// A balcony, or a lower wall, on the previous side always sets the p1-side flag for
			// this end.
			if (previous.type == WallType.BalkonSimple || previous.height < height)
			{
				if (simplePoint == pointStart)
				{
					b1 = true;
				}
				else
				{
					b3 = true;
				}
			}
			// The p2 edge repeats the same steps against the next wall, with the offsets negated.
			lineStart = simplePoint.GetShiftPos(this) - currentOffset;
			lineEnd = currentFarShift - currentOffset;
			otherLineStart = simplePoint.GetShiftPos(next) - nextOffset;
			otherLineEnd = nextFarShift - nextOffset;
			if (lineStart.EqualsAp(otherLineStart, tolerance) || lineStart.EqualsAp(otherLineEnd, tolerance) || lineEnd.EqualsAp(otherLineStart, tolerance) || lineEnd.EqualsAp(otherLineEnd, tolerance))
			{
				p2x = (p2 = simplePoint.GetShiftPos(this) - currentOffset);
			}
			else
			{
				Vector2 intersection2 = UFWallsSolid.LineIntersect(lineStart.x, lineStart.z, lineEnd.x, lineEnd.z, otherLineStart.x, otherLineStart.z, otherLineEnd.x, otherLineEnd.z);
				p2x = new Vector3(intersection2.x, 0f, intersection2.y);
				// limitFactor and angle are recomputed for the next wall. Here only the 85–95
				// degree range changes the factor, to 0.95.
				limitFactor = UFWallsSolid.eDrawLimit;
				angle = Vector3.Angle(currentFarShift - simplePoint.GetShiftPos(current), nextFarShift - simplePoint.GetShiftPos(next));
				if (angle < 95f && angle > 85f)
				{
					limitFactor = 0.95f;
				}
				bool sameWidthNext = width == next.width;
				if (intersection2.x <= -11000f || intersection2.x >= 11000f)
				{
					p2x = (p2 = simplePoint.GetShiftPos(this) - currentOffset);
					if (!sameWidthNext || Mathf.Abs(Mathf.Sin(angle * Mathf.Deg2Rad)) > 0.01f)
					{
						if (simplePoint == pointStart)
						{
							b2 = true;
						}
						else
						{
							b4 = true;
						}
					}
					if (sameWidthNext)
					{
						normal = startShift;
						if (normal.sqrMagnitude > 0f && simplePoint == pointStart)
						{
							b2 = true;
						}
						else
						{
							normal = endShift;
							if (normal.sqrMagnitude > 0f)
							{
								b4 = true;
							}
						}
					}
				}
				else
				{
					p2 = new Vector3(intersection2.x, 0f, intersection2.y);
					float cornerDistance2 = Vector3.Distance(p2, simplePoint.GetShiftPos(this));
					if (Vector3.Distance(simplePoint.GetShiftPos(this), currentFarShift) < cornerDistance2 || Vector3.Distance(simplePoint.GetShiftPos(this), nextFarShift) < cornerDistance2)
					{
						float currentLength2 = Vector3.Distance(simplePoint.GetShiftPos(this), currentFarShift);
						float nextLength = Vector3.Distance(simplePoint.GetShiftPos(this), nextFarShift);
						if (currentLength2 < nextLength)
						{
							p2 = simplePoint.GetShiftPos(this) - currentOffset;
							if (simplePoint == pointStart)
							{
								b2 = true;
							}
							else
							{
								b4 = true;
							}
						}
						else if (Vector3.Distance(next.pointEnd.Position, next.pointStart.Position) < current.width * 0.5f)
						{
							intersection2 = UFWallsSolid.LineIntersect((nextFarShift + currentOffset).x, (nextFarShift + currentOffset).z, (nextFarShift - currentOffset).x, (nextFar - currentOffset).z, (simplePoint.GetShiftPos(this) - currentOffset).x, (simplePoint.GetShiftPos(this) - currentOffset).z, (currentFarShift - currentOffset).x, (currentFarShift - currentOffset).z);
							p2x = (p2 = new Vector3(intersection2.x, 0f, intersection2.y));
						}
						else
						{
							p2 = simplePoint.GetShiftPos(this) - currentOffset;
							if (simplePoint == pointStart)
							{
								b2 = true;
							}
							else
							{
								b4 = true;
							}
						}
					}
				}
				float limitDistance2 = simplePoint.minWallWidth * limitFactor;
				normal = simplePoint.GetShiftPos(this) - p2;
				if (limitDistance2 < normal.magnitude)
				{
					p2 = simplePoint.GetShiftPos(this) - currentOffset;
					if (simplePoint == pointStart)
					{
						b2 = true;
					}
					else
					{
						b4 = true;
					}
				}
			}
			// A next wall of a different type, or a different height for non-balcony walls, sets
			// both flags for this end.
			if (type != next.type || (type != WallType.BalkonSimple && next.height != height))
			{
				if (simplePoint == pointStart)
				{
					b1 = (b2 = true);
				}
				else
				{
					b3 = (b4 = true);
				}
			}
			// When the two neighbours match each other but this wall differs in height or type,
			// the midpoint of this wall's corner pair at this end is measured from the point. That
			// same shift is then written into shiftPS or shiftPE of all three walls.
			if ((previous.height == next.height && current.height != previous.height) || (previous.type == next.type && current.type != previous.type))
			{
				Vector3 sharedShift = Vector3.zero;
				if (simplePoint == current.pointStart)
				{
					current.shiftPS = (normal = (current.p1 + current.p2) * 0.5f - current.pointStart.thisTransform.position);
					sharedShift = normal;
				}
				else
				{
					current.shiftPE = (normal = (current.p3 + current.p4) * 0.5f - current.pointEnd.thisTransform.position);
					sharedShift = normal;
				}
				if (simplePoint == previous.pointStart)
				{
					previous.shiftPS = sharedShift;
				}
				else
				{
					previous.shiftPE = sharedShift;
				}
				if (simplePoint == next.pointStart)
				{
					next.shiftPS = sharedShift;
				}
				else
				{
					next.shiftPE = sharedShift;
				}
			}
			// If the sorted list holds at most one wall, both flags for this end are set.
			if (sortedWalls.Count <= 1)
			{
				if (simplePoint == pointStart)
				{
					b1 = true;
					b2 = true;
				}
				else
				{
					b3 = true;
					b4 = true;
				}
			}
		}
	}

	/// <summary>
	/// Fits the box collider along the straight segment between the shifted endpoints. A curved
	/// wall (curveSave) is left unchanged.
	/// </summary>
	private void RecalculateAdditionalCollider()
	{
		if (curveSave)
		{
		}
		else if (additionalBC == null)
		{
			// The first call only caches the BoxCollider; sizing starts on the next call.
			additionalBC = base.gameObject.GetComponent<BoxCollider>();
		}
		else
		{
			// The centre is converted into local space because BoxCollider.center is local.
			additionalBC.center = thisTransform.InverseTransformPoint(Vector3.Lerp(pointStart.GetShiftPos(this), pointEnd.GetShiftPos(this), 0.5f));
			// The length is shortened to 99% and divided by localScale.x so the world length stays
			// that size. For example, a 4-unit span at scale 2 gives a local size of 1.98; height
			// and depth are a thin 0.1.
			additionalBC.size = new Vector3((pointStart.GetShiftPos(this) - pointEnd.GetShiftPos(this)).magnitude * 0.99f / thisTransform.localScale.x, 0.1f, 0.1f);
			thisTransform.right = (pointEnd.GetShiftPos(this) - pointStart.GetShiftPos(this)).normalized;
		}
	}

	/// <summary>
	/// Returns whether this wall crosses another wall or point. Walls whose points lack transforms,
	/// and unlinkable walls, never count as collided.
	/// </summary>
	private bool CheckCollided()
	{
		if (pointStart.thisTransform == null || pointEnd.thisTransform == null)
		{
			return false;
		}
		if (unlinkable)
		{
			return false;
		}
		bool hitFound = false;
		// A straight wall needs one ray cast from its start position to its end position.
		if (!curveSave)
		{
			return CheckCollided(pointStart.thisTransform.position, pointEnd.thisTransform.position, true);
		}
		// A curved wall is sampled outward from its midpoint in steps of 0.03, first toward the
		// end and then toward the start. Each step checks the segment between neighbouring Bezier
		// samples.
		coef = 0.5f;
		while (coef < 1f)
		{
			if (coef >= 0.97f)
			{
				break;
			}
			bool hit = CheckCurveWall(BezjeInterp.GetBInterp(this, coef), BezjeInterp.GetBInterp(this, coef + 0.03f));
			if (hit)
			{
				hitFound = true;
			}
			// A collision is reported only when a hit run is followed by a clear segment. Hits
			// that continue to where sampling stops do not return true by themselves.
			if (!hit && hitFound)
			{
				return true;
			}
			coef += 0.03f;
		}
		// hitFound carries over from the forward sweep, so a hit found near the end followed by a
		// clear first backward segment also returns true.
		coef = 0.5f;
		while (coef > 0f)
		{
			if (coef <= 0.03f)
			{
				break;
			}
			bool hit = CheckCurveWall(BezjeInterp.GetBInterp(this, coef), BezjeInterp.GetBInterp(this, coef - 0.03f));
			if (hit)
			{
				hitFound = true;
			}
			if (!hit && hitFound)
			{
				return true;
			}
			coef -= 0.03f;
		}
		return false;
	}

	/// <summary>
	/// Casts one ray along the given segment and returns true on the first hit that counts. With
	/// _check false, any counted hit on a transform other than this wall's own returns true.
	/// </summary>
	private bool CheckCollided(Vector3 _p1, Vector3 _p2, bool _check)
	{
		// The mask limits the cast to the 2DWalls and SimplePoint layers, and the ray length
		// equals the segment length, so nothing beyond _p2 is hit.
		RaycastHit[] hits = Physics.RaycastAll(_p1, _p2 - _p1, (_p2 - _p1).magnitude, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("2DWalls"), LayerMask.NameToLayer("SimplePoint")));
		if (hits != null)
		{
			for (int i = 0; i < hits.Length; i++)
			{
				// Skips hits on inactive objects, on this wall's own endpoints, and on either
				// endpoint's commonPoint.
				if (!hits[i].collider.gameObject.activeSelf || !(hits[i].transform != pointEnd.thisTransform) || !(hits[i].transform != pointStart.thisTransform) || (pointEnd.commonPoint != null && pointEnd.commonPoint.thisTransform == hits[i].transform) || (pointStart.commonPoint != null && pointStart.commonPoint.thisTransform == hits[i].transform))
				{
					continue;
				}
				UFWallsPlan hitWall = hits[i].transform.GetComponent<UFWallsPlan>();
				if (hitWall != null && (hitWall.unlinkable || hitWall.draggingMe))
				{
					continue;
				}
				SimplePoint hitPoint = hits[i].transform.GetComponent<SimplePoint>();
				if (hitPoint != null && (hitPoint.unlinkable || hitPoint.AllWallDraggin))
				{
					continue;
				}
				// With _check true, a hit counts only if it is not this wall, is not attached to
				// either endpoint, and is not a common wall of either end.
				if (hits[i].transform != thisTransform && !pointEnd.HasWall(hits[i].transform) && !pointStart.HasWall(hits[i].transform) && !CheckCommonWalls(hits[i].transform))
				{
					return true;
				}
				if (hits[i].transform != thisTransform && !_check)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A lighter test for one curve segment. It skips only unlinkable walls, this wall, the wall's
	/// own points, and common walls; walls attached to the endpoints are not skipped here.
	/// </summary>
	private bool CheckCurveWall(Vector3 _p1, Vector3 _p2)
	{
		RaycastHit[] hits = Physics.RaycastAll(_p1, _p2 - _p1, (_p2 - _p1).magnitude, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("2DWalls"), LayerMask.NameToLayer("SimplePoint")));
		if (hits != null)
		{
			for (int i = 0; i < hits.Length; i++)
			{
				if (!hits[i].collider.gameObject.activeSelf || !(hits[i].transform != pointEnd.thisTransform) || !(hits[i].transform != pointStart.thisTransform) || (pointEnd.commonPoint != null && pointEnd.commonPoint.thisTransform == hits[i].transform) || (pointStart.commonPoint != null && pointStart.commonPoint.thisTransform == hits[i].transform))
				{
					continue;
				}
				UFWallsPlan hitWall = hits[i].transform.GetComponent<UFWallsPlan>();
				// A hit with no UFWallsPlan component, such as a SimplePoint, passes the
				// unlinkable test and counts unless it is this wall or a common wall.
				if ((hitWall == null || !hitWall.unlinkable) && hits[i].transform != thisTransform && !CheckCommonWalls(hits[i].transform))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true when _t is the commonWall of either endpoint, or a wall attached to either
	/// endpoint's commonPoint.
	/// </summary>
	private bool CheckCommonWalls(Transform _t)
	{
		if (pointEnd.commonWall != null && pointEnd.commonWall.thisTransform == _t)
		{
			return true;
		}
		if (pointStart.commonWall != null && pointStart.commonWall.thisTransform == _t)
		{
			return true;
		}
		if (pointEnd.commonPoint != null && pointEnd.commonPoint.HasWall(_t))
		{
			return true;
		}
		if (pointStart.commonPoint != null && pointStart.commonPoint.HasWall(_t))
		{
			return true;
		}
		return false;
	}
}
