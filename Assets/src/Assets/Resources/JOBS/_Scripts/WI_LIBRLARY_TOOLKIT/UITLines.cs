/*
 * A VisualElement that draws a polyline as its own mesh; the line can be closed and its area
 * filled. Points are normalized and are scaled by the element's resolved width and height each
 * time content is generated. Changes to the fields show only after Repaint marks the element
 * dirty. Fill triangles come from Triangulator and line quads from GUtilities.GetQuadsForUILine;
 * both are appended to shared vertex and index lists, which are then copied into the allocated
 * mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UITLines : VisualElement
{
	/// <summary>
	/// Passed as both width arguments to GetQuadsForUILine.
	/// </summary>
	public float lineWidth = 1f;
	public Color color;

	public Color fillColor;

	/// <summary>
	/// Normalized coordinates: (0.5, 1) on a 200 by 100 element becomes (100, 100).
	/// </summary>
	public Vector2[] points;

	public bool closed = false;
	public bool filled = false;

	public UILineType lineType = UILineType.Normal;

	/// <summary>
	/// Recreated on every generation pass; AddQuad and AddTriangle append to them, so they must
	/// exist before those run.
	/// </summary>
	private List<Vertex> vertices;
	private List<ushort> tris;


	public UITLines()
	{
		// Registered once, so each repaint regenerates the mesh from the current fields.
		generateVisualContent += OnGenerateVisualContent;
	}
	public void Repaint()
	{
		MarkDirtyRepaint();
	}
	private void OnGenerateVisualContent(MeshGenerationContext mgc)
	{
		var rect = contentRect;

		//trying to render 
		if(points == null || points.Length < 2)
		{
			// With null or fewer than two points, no mesh is allocated and nothing is drawn.
			return;
		}
		float w = resolvedStyle.width;
		float h = resolvedStyle.height;

		Vector3[] uiPoints = new Vector3[points.Length];
		for(int i = 0; i < points.Length; i++)
		{
			uiPoints[i] = new Vector3(points[i].x * w, points[i].y * h, 0);
		}

		vertices = new List<Vertex>();
		tris = new List<ushort>();
		// The fill is added before the outline, so the outline's triangles follow the fill's in
		// the index list.
		if(filled)
		{
			var tr = new Triangulator(uiPoints);
			var indis = tr.Triangulate();
			// Triangulate returns index triples; each triple is copied into three new vertices, so
			// no vertices are shared.
			for(int i = 0; i < indis.Length; i += 3)
			{
				AddTriangle(new Vector3[] { uiPoints[indis[i]], uiPoints[indis[i + 1]], uiPoints[indis[i + 2]] }, fillColor);
			}
		}

		// Corners come back in groups of four per quad; a null result adds no outline.
		var quadPos = GUtilities.GetQuadsForUILine(uiPoints, lineWidth, lineWidth, -Vector3.forward, closed, lineType);
		if(quadPos != null)
		{
			for(int i = 0; i < quadPos.Length; i += 4)
			{
				AddQuad(new Vector3[] { quadPos[i], quadPos[i + 1], quadPos[i + 2], quadPos[i + 3] }, color);
			}
		}

		// Indices are ushort, so vertex positions above 65535 cannot be addressed.
		var mwd = mgc.Allocate(vertices.Count, tris.Count);
		mwd.SetAllVertices(vertices.ToArray());
		mwd.SetAllIndices(tris.ToArray());
	}
	private void AddQuad(Vector3[] quadPositions, Color32 color)
	{
		if(quadPositions.Length < 4)
		{
			return;
		}

		// New indices are offset by the vertices already present.
		var initIndex = this.vertices.Count;

		this.vertices.Add(new Vertex() { tint = color, position = quadPositions[0], uv = new Vector2(0, .5f) });
		this.vertices.Add(new Vertex() { tint = color, position = quadPositions[1], uv = new Vector2(0, .5f) });
		this.vertices.Add(new Vertex() { tint = color, position = quadPositions[2], uv = new Vector2(1, .5f) });
		this.vertices.Add(new Vertex() { tint = color, position = quadPositions[3], uv = new Vector2(1, .5f) });

		// Two triangles, 0-1-2 and 2-3-0, cover the quad; with 8 vertices already present they are
		// 8,9,10 and 10,11,8.
		AddTriangle((ushort)(initIndex + 0), (ushort)(initIndex + 1), (ushort)(initIndex + 2));
		AddTriangle((ushort)(initIndex + 2), (ushort)(initIndex + 3), (ushort)(initIndex + 0));
	}

	private void AddTriangle(Vector3[] trianglePositions, Color32 color)
	{
		if(trianglePositions.Length < 3)
		{
			return;
		}

		var initIndex = this.vertices.Count;

		this.vertices.Add(new Vertex() { tint = color, position = trianglePositions[0], uv = new Vector2(0, 0f) });
		this.vertices.Add(new Vertex() { tint = color, position = trianglePositions[1], uv = new Vector2(0, 1f) });
		this.vertices.Add(new Vertex() { tint = color, position = trianglePositions[2], uv = new Vector2(1, 1f) });

		// These indices are added in the order 2,1,0, so the winding is the reverse of AddQuad's.
		AddTriangle((ushort)(initIndex + 2), (ushort)(initIndex + 1), (ushort)(initIndex + 0));
	}

	private void AddTriangle(ushort n1, ushort n2, ushort n3)
	{
		this.tris.Add(n1);
		this.tris.Add(n2);
		this.tris.Add(n3);
	}
}
