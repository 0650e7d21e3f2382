/*
 * Holds polygon point lists; ContourUtils.Join copies each of two lists to an array and
 * triangulates it separately with Triangulator.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ContourObject
{
    List<Vector2> points;

    public void Join(List<Vector2> poly)
    {

    }
}



public static class ContourUtils
{
    public static void Join(List<Vector2> source, List<Vector2> target)
    {
        var t1 = new Triangulator(source.ToArray());
        t1.Triangulate();
        var t2 = new Triangulator(target.ToArray());
        t2.Triangulate();
    }
}
