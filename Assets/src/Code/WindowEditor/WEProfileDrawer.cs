/*
 * Draws a window profile and a parametric hole as editor gizmos, and offers two in-place edits of
 * the profile data. Each profile line set is drawn when it is present and its toggle is on,
 * coloured by material, with markers at its glass indices. The hole's cutout contour and its
 * sections are drawn through this object's transform. Flip mirrors profile lines across x = 0, and
 * LimitProfile clamps the open_in and open_out points against the vertical centre of the open
 * lines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WEProfileDrawer : MonoBehaviour
{
	public GameObject handle;

	public FSParametricHole.FSProfile profile;

	public FSParametricHole pHole;

	public string jsonProfile = "";

	public string jsonParametricHole = "";

	public bool drawOpen = true;

	public bool drawOpen_in = true;

	public bool drawOpen_out = true;

	public bool drawOpenbase = true;

	public bool drawOutbase = true;

	public bool drawClose = true;

	public void Flip()
	{
		if (this.profile == null)
		{
			return;
		}
		// Only these four sets are mirrored; open_in and open_out are left unchanged.
		this.FlipLines(this.profile.close);
		this.FlipLines(this.profile.open);
		this.FlipLines(this.profile.openbase);
		this.FlipLines(this.profile.outbase);
	}

	private void FlipLine(FSParametricHole.FSProfile.FSProfileLine line)
	{
		if (line == null || line.points == null)
		{
			return;
		}
		for (int i = 0; i < line.points.Length; i++)
		{
			FSParametricHole.FSProfile.FSProfileLine fSProfileLine = line;
			// Negating x mirrors the shape across x = 0, which moves the back glass to the other
			// side, so the two glass indices are swapped below.
			fSProfileLine.points[i].x = fSProfileLine.points[i].x * -1f;
		}
		int oldBackGlassIndex = line.backGlassIndex;
		line.backGlassIndex = line.frontGlassIndex;
		line.frontGlassIndex = oldBackGlassIndex;
	}

	private void FlipLines(FSParametricHole.FSProfile.FSProfileLine[] lines)
	{
		if (lines == null)
		{
			return;
		}
		for (int i = 0; i < lines.Length; i++)
		{
			this.FlipLine(lines[i]);
		}
	}

	private void OnDrawGizmos()
	{
		if (this.profile != null)
		{
			// Profile lines and pivots use their coordinates directly as world positions; only the
			// hole geometry below goes through this object's transform.
			if (this.profile.open != null && this.drawOpen)
			{
				this.DrawProfileLines(this.profile.open);
			}
			if (this.profile.open_in != null && this.drawOpen_in)
			{
				this.DrawProfileLines(this.profile.open_in);
			}
			if (this.profile.open_out != null && this.drawOpen_out)
			{
				this.DrawProfileLines(this.profile.open_out);
			}
			if (this.profile.openbase != null && this.drawOpenbase)
			{
				this.DrawProfileLines(this.profile.openbase);
			}
			if (this.profile.close != null && this.drawClose)
			{
				this.DrawProfileLines(this.profile.close);
			}
			if (this.profile.outbase != null && this.drawOutbase)
			{
				this.DrawProfileLines(this.profile.outbase);
			}
			Gizmos.color = Color.white;
			Gizmos.DrawWireCube(this.profile.handlePivot, Vector3.one * 0.005f);
			Gizmos.DrawWireSphere(this.profile.rotatePivot, 0.005f);
		}
		if (this.pHole != null)
		{
			List<Vector3> parametricHoleCutoutContour = TestWBuild.GetParametricHoleCutoutContour(this.pHole);
			if (parametricHoleCutoutContour != null)
			{
				for (int i = 0; i < parametricHoleCutoutContour.Count; i++)
				{
					Gizmos.color = Color.green;
					Vector2 point = parametricHoleCutoutContour[i];
					// Each vertex is joined to the point that GetCircleIndex gives for i + 1, and
					// a red sphere marks the vertex.
					Vector2 nextPoint = parametricHoleCutoutContour[TriangulatorD.GetCircleIndex(i + 1, parametricHoleCutoutContour.Count)];
					Gizmos.DrawLine(base.transform.TransformPoint(new Vector3(point.x, point.y)), base.transform.TransformPoint(new Vector3(nextPoint.x, nextPoint.y)));
					Gizmos.color = Color.red;
					Gizmos.DrawSphere(base.transform.TransformPoint(new Vector3(point.x, point.y)), 0.005f);
				}
			}
			if (this.pHole.sections != null)
			{
				// Sections are moved 0.02 along local -z before the transform, so they draw apart
				// from the cutout contour.
				Vector3 sectionOffset = Vector3.forward * 0.02f;
				for (int j = 0; j < this.pHole.sections.Length; j++)
				{
					Vector3[] sectionPoints = this.pHole.GetSectionPoints(this.pHole.sections[j], 0f);
					for (int k = 0; k < sectionPoints.Length; k++)
					{
						Gizmos.color = Color.yellow;
						Vector2 point = sectionPoints[k];
						Vector2 nextPoint = sectionPoints[TriangulatorD.GetCircleIndex(k + 1, sectionPoints.Length)];
						Gizmos.DrawLine(base.transform.TransformPoint(new Vector3(point.x, point.y) - sectionOffset), base.transform.TransformPoint(new Vector3(nextPoint.x, nextPoint.y) - sectionOffset));
						Gizmos.color = Color.magenta;
						Gizmos.DrawSphere(base.transform.TransformPoint(new Vector3(point.x, point.y) - sectionOffset), 0.005f);
					}
				}
			}
		}
	}

	private void DrawProfileLines(FSParametricHole.FSProfile.FSProfileLine[] lines)
	{
		for (int i = 0; i < lines.Length; i++)
		{
			// Colour precedence works like this: matType sets the base (matte is white, chrome is
			// grey, anything else is black), matId "in" or "out" overrides it with red or blue,
			// and hightlight overrides everything with magenta.
			Gizmos.color = (lines[i].matType == "matte" ? Color.white : (lines[i].matType == "chrome" ? Color.grey : Color.black));
			if (lines[i].matId == "in")
			{
				Gizmos.color = Color.red;
			}
			else if (lines[i].matId == "out")
			{
				Gizmos.color = Color.blue;
			}
			if (lines[i].hightlight)
			{
				Gizmos.color = Color.magenta;
			}
			for (int j = 0; j < lines[i].points.Length; j++)
			{
				Vector2 point = lines[i].points[j];
				Vector2 nextPoint = lines[i].points[TriangulatorD.GetCircleIndex(j + 1, lines[i].points.Length)];
				Gizmos.DrawLine(new Vector3(point.x, point.y), new Vector3(nextPoint.x, nextPoint.y));
			}
			Gizmos.color = Color.white;
			// Glass markers appear only for indices inside the point array, so -1 or any
			// out-of-range value hides them. The back ray points toward +x and the front ray
			// toward -x.
			if (lines[i].backGlassIndex >= 0 && lines[i].backGlassIndex < lines[i].points.Length)
			{
				Gizmos.DrawWireSphere(lines[i].points[lines[i].backGlassIndex], 0.00025f);
				Gizmos.DrawRay(lines[i].points[lines[i].backGlassIndex], Vector3.right * 0.01f);
			}
			if (lines[i].frontGlassIndex >= 0 && lines[i].frontGlassIndex < lines[i].points.Length)
			{
				Gizmos.DrawWireSphere(lines[i].points[lines[i].frontGlassIndex], 0.00025f);
				Gizmos.DrawRay(lines[i].points[lines[i].frontGlassIndex], Vector3.right * 0.01f * -1f);
			}
		}
	}

	public void LimitProfile()
	{
		// A default Bounds is centred on the origin with zero size, so the final box always
		// includes the origin: open lines spanning y 0.2 to 1.0 give y 0 to 1.0 and a centre of
		// 0.5. profile, open, open_in and open_out must all be non-null.
		Bounds bounds = new Bounds();
		for (int i = 0; i < this.profile.open.Length; i++)
		{
			bounds.Encapsulate(this.profile.open[i].bounds);
		}
		for (int j = 0; j < this.profile.open_in.Length; j++)
		{
			for (int k = 0; k < this.profile.open_in[j].points.Length; k++)
			{
				// Any open_in point at or below the centre is raised to it, so y 0.3 becomes 0.5,
				// and points above stay where they are.
				if (this.profile.open_in[j].points[k].y <= bounds.center.y)
				{
					this.profile.open_in[j].points[k].y = Mathf.Max(this.profile.open_in[j].points[k].y, bounds.center.y);
				}
			}
		}
		for (int l = 0; l < this.profile.open_out.Length; l++)
		{
			for (int m = 0; m < this.profile.open_out[l].points.Length; m++)
			{
				// For open_out it works the other way: points at or above the centre are lowered
				// to it, so y 0.7 becomes 0.5.
				if (this.profile.open_out[l].points[m].y >= bounds.center.y)
				{
					this.profile.open_out[l].points[m].y = Mathf.Min(this.profile.open_out[l].points[m].y, bounds.center.y);
				}
			}
		}
	}
}
