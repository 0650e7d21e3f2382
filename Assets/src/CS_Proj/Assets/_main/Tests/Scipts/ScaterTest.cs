/*
 * When enabled with a lot id, loads that catalog lot and adds count copies as furniture on the
 * current floor. Each copy sits at a random point within a disc of radius scale around the origin,
 * on the XZ plane at height 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScaterTest : MonoBehaviour
{
    public string lotId = "";
    public int count = 100;
    public float scale = 100;

    private void OnEnable()
    {
        if (!string.IsNullOrEmpty(lotId))
        {
            StartCoroutine(Generate(ProjectsManager.CurrentFlat.currentFloor, lotId, count, scale));
        }
    }

    private IEnumerator Generate(Floor floor, string _lotId, int _count, float _scale)
    {
        yield return CatalogObjectStatic.GetLotsByIds(new List<string> { _lotId }, null, null, true);
        var lot = CatalogObjectStatic.GetLotById(_lotId);
        var points = GetRandomPositions(_count, _scale);
        for (int i = 0; i < points.Length; i++)
        {
            floor.AddFurniture(lot, true, true).MoveToPosition(new Vector3(points[i].x, 0, points[i].y));
            // Yields a frame after items 0, 100, 200 and so on, spreading large counts over
            // several frames.
            if (i % 100 == 0) yield return null;
        }
    }

	private Vector2[] GetRandomPositions(int _count, float _scale)
	{
        Vector2[] points = new Vector2[_count];
        for (int i = 0; i < _count; i++)
        {
            points[i] = _scale * Random.insideUnitCircle;
        }

        return points;
    }
}
