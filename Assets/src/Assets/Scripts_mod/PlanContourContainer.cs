/*
 * Holds a polygon outline as a list of PLine segments, each a start, middle and end point in the
 * plan's XZ plane with a flag for whether it is curved.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Контейнер для геометрии контура полигона
/// </summary>
public class PlanContourContainer : MonoBehaviour
{
	//компоненты контура
	public List<PLine> lines;
	void Awake()
	{
	}
}

//линия контура
public class PLine
{
	public Vector2 p1, p2, p3;
	public bool curve;
	public PLine()
	{
		
	}
	
	//Конструктор для линий из импортированных moi/stk
	public PLine(Vector3 v1, Vector3 v3)
	{
		// Y is dropped and p2 is the midpoint; e.g. v1 (0,0,0) and v3 (2,5,4) give p1 (0,0), p2
		// (1,2), p3 (2,4).
		p1 = new Vector2(v1.x, v1.z);
		p2 = new Vector2((v1.x + v3.x) * 0.5f, (v1.z + v3.z) * 0.5f);
		p3 = new Vector2(v3.x, v3.z);
		curve = false;
	}
	
	//Конструктор для линий из предка
	public PLine(Vector3 v1, Vector3 v2, Vector3 v3, bool bcurve)
	{
		p1 = new Vector2(v1.x, v1.z);
		p2 = new Vector2(v2.x, v2.z);
		p3 = new Vector2(v3.x, v3.z);
		curve = bcurve;
	}
	
	public PLine(UFWallsPlan _w, bool withShift = true)
	{
        // withShift reads the wall's shifted end points, otherwise the local positions of its
        // start and end transforms; p2 comes from splinePoint either way.
        if (withShift)
        {
            p1 = new Vector2(_w.StartPointWithShift.x, _w.StartPointWithShift.z);
			p2 = new Vector2(_w.splinePoint.x, _w.splinePoint.z);
			p3 = new Vector2(_w.EndPointWithShift.x, _w.EndPointWithShift.z);
        }
        else
		{
			
        p1 = new Vector2(_w.pointStart.transform.localPosition.x, _w.pointStart.transform.localPosition.z);
        p2 = new Vector2(_w.splinePoint.x, _w.splinePoint.z);
        p3 = new Vector2(_w.pointEnd.transform.localPosition.x, _w.pointEnd.transform.localPosition.z);
    }
		curve = _w.curve;
	}
}
