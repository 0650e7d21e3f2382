/*
 * Developer test that rebuilds a plan-view object from a formula and shows it as one reused mesh.
 * In random mode, a new 1- to 4-segment formula is made each second, with width 0.8 per segment;
 * with updateTestRegular on, it rebuilds every 0.1 s, optionally sweeping the angle an from 0 to
 * 100.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExtOPContainer : MonoBehaviour
{
	public OPObject opObject;

	public string testFormula;
	public float width = 0;
	public float wallThickness = 0;
	public float shiftOnWall = 0;
	public GameObject tempGo;
	public bool updateTestRegular = false;
	public float an = 0;
	public bool animateAngle = false;

	/// <summary>
	/// Splits a budget of 100 among the segments: each draws a width from 20 to 79, kept only if at
	/// least 20 would remain. For example, draws of 50, 40 and 25 give 50, none and 25. A single
	/// segment never gets a width.
	/// </summary>
	private string GetRandomFormula(int count)
	{
		string r = "";
		int ost = 100;
		for (int i = 0; i < count; i++)
		{
			int w = UnityEngine.Random.Range(20, 80);
			if (ost - w < 20 || count <= 1)
			{
				w = 0;
			}
			else
			{
				ost -= w;
			}
			r += GetRandomSegment(w <= 0 ? "" : w.ToString());
			if (i < count - 1) r += ";";
		}
		return r;
	}

	private string GetRandomSegment(string w)
	{
		if (PlanViewPresetObject.DefaultPreset == null) 
			return "";
		string[] items = PlanViewPresetObject.DefaultPreset.GetItemsAliases();
		string n = items[UnityEngine.Random.Range(0, items.Length - 1)];
		// Two coin flips give an empty, f, m or fm suffix, so a segment reads alias, alias_50 or
		// alias_50_fm and so on.
		string f = (UnityEngine.Random.value > 0.5f ? "" : "f") + (UnityEngine.Random.value > 0.5f ? "" : "m");
		return n + (string.IsNullOrEmpty(w) ? "" : "_" + w) + (string.IsNullOrEmpty(f) ? "" : "_" + f);
	}

	private IEnumerator Start()
	{
		while (this.enabled)
		{
			if (!updateTestRegular)
			{
				int count = UnityEngine.Random.Range(1, 5);
				testFormula = GetRandomFormula(count);
				width = count * 0.8f;
			}
			else if (animateAngle)
			{
				an = Mathf.PingPong(Time.realtimeSinceStartup * 20, 100);
			}
			TestPlanViewBuild();
			yield return new WaitForSeconds(updateTestRegular ? 0.1f : 1f);
		}
	}

	public void TestPlanViewBuild()
	{
		var g = PlanViewObjectBuilder.Build(testFormula, width, wallThickness, shiftOnWall, an); 
		g.Recalc();
		CreateMesh(g);
	}

	/// <summary>
	/// The first call creates the test object with a vertex-colour material and a new mesh; later
	/// calls rewrite that mesh in place.
	/// </summary>
	public void CreateMesh(OPObject opd)
	{
		if (tempGo == null)
		{
			tempGo = new GameObject("Test");
			var mr = tempGo.AddComponent<MeshRenderer>();
			mr.material = new Material(Shader.Find("Custom/VertexColor"));
			Mesh m = new Mesh();
			opd.UpdateMesh(m);
			var mf = tempGo.AddComponent<MeshFilter>();
			mf.sharedMesh = m;
		}
		else
		{
			opd.UpdateMesh(tempGo.GetComponent<MeshFilter>().sharedMesh);
		}
	}
}
