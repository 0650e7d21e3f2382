/*
 * Base for coroutine scene builders. Build makes a new project and a 2.8-high floor, adds the
 * floor to the project's flat, and then runs BuildScene, which subclasses override to fill
 * BuildResult. Helpers set wall materials, hide solid wall parts and cut holes.
 */
using System.Collections;
using UnityEngine;

public class SceneBuilder
{
    public GameObject BuildResult { get; protected set; }
    protected Flat myFlat;

    public IEnumerator Build()
    {
        Project testProj = new Project();
        Floor testFloor = CreateFloor(2.8f);
        testProj.Flat.AddFloor(testFloor);

        yield return BuildScene(testFloor);
    }

    protected virtual IEnumerator BuildScene(Floor floor)
    {
        yield break;
    }

    protected void SetupMatToWallPart(Lot _l, UFWallsPlan wall)
    {
        // Applies the lot's materials to both wall parts, keyed by names built from the id; for
        // example, id 5 gives wall3d_5_p1 and wall3d_5_p2.
        wall.SetupMats(new SetterInfo("wall3d_" + wall.id + "_p1", _l));
        wall.SetupMats(new SetterInfo("wall3d_" + wall.id + "_p2", _l));
    }

    protected void DisableDownWall(UFWallsPlan w)
    {
        if (w == null)
        {
            return;
        }

        if (w.solidWallPart1 != null)
        {
            w.solidWallPart1.SetActive(false);
        }

        if (w.solidWallPart2 != null)
        {
            w.solidWallPart2.SetActive(false);
        }
    }

    protected void AddHole(UFWallsPlan wall, Lot lot, Vector3 pos)
    {
        if (lot == null)
        {
            return;
        }

        
        // Only Doors lots become doors; any other type is cut as a window.
        UFHole hole = lot.type != CatalogType.Doors ? HoleManager.CreateWindow(lot, pos) : HoleManager.CreateDoor(lot, pos, wall, true);
        wall.AddHole(hole);
    }

    protected Floor CreateFloor(float height)
    {
        return new Floor()
        {
            Height = height
        };
    }
}
