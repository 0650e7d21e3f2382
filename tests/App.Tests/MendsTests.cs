using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Added code mended to do what its callers need: hole models in 3D, window lots saved, SVG plans, furniture options, tables.
public class MendsTests
{
    // Runs a coroutine to its end: nested coroutines run in place, a frame passes where it waits one (for the coroutines it
    // starts), asynchronous operations are waited for.
    static void Run(IEnumerator routine)
    {
        Stack<IEnumerator> stack = new Stack<IEnumerator>();
        stack.Push(routine);
        while (stack.Count > 0)
        {
            IEnumerator top = stack.Peek();
            if (!top.MoveNext())
                stack.Pop();
            else if (top.Current is IEnumerator inner)
                stack.Push(inner);
            else if (top.Current == null)
                Player.Frame(0.02f);
            else if (top.Current is AsyncOperation op)
                while (!op.isDone)
                    System.Threading.Thread.Sleep(5);
        }
    }

    // A rectangular parametric window, w x h, as the window editor stores it in its lot.
    static Lot WindowLot(float w, float h)
    {
        FSParametricHole ph = new FSParametricHole { version = 2 };
        Vector3[] pos = { Vector3.zero, new Vector3(w, 0f, 0f), new Vector3(w, h, 0f), new Vector3(0f, h, 0f) };
        ph.points = new FSParametricHole.PHPoint[4];
        ph.lines = new FSParametricHole.PHLine[4];
        for (int i = 0; i < 4; i++)
        {
            ph.points[i] = new FSParametricHole.PHPoint { id = i + 1, pos = pos[i] };
            ph.lines[i] = new FSParametricHole.PHLine { id = i + 1, sID = i + 1, eID = (i + 1) % 4 + 1 };
        }
        ph.outContourIDS = new[] { 1, 2, 3, 4 };
        Lot lot = new Lot(new Hashtable { { "id", "7" }, { "lastModified", 1L }, { "caption", "Window" } });
        lot.size = new Vector3(w, h, 0.1f);
        lot.Set2DModifierValues("ParametricHole", new List<string> { ph.Serialize().JsonEncodeH() });
        return lot;
    }

    [Fact]
    public void FloorBuildPutsAWindowModelInItsOpeningScaledAndMirrored()
    {
        Project project = new Project();
        Floor floor = new Floor("1");
        project.Flat.AddFloor(floor);
        SimplePoint a = new GameObject("a").AddComponent<SimplePoint>(), b = new GameObject("b").AddComponent<SimplePoint>();
        b.transform.position = new Vector3(4f, 0f, 0f);
        UFWallsPlan wall = new GameObject("wall").AddComponent<UFWallsPlan>();
        wall.pointStart = a;
        wall.pointEnd = b;
        a.walls.Add(wall);
        b.walls.Add(wall);
        wall.width = 0.2f;
        wall.height = 2.7f;
        wall.p1 = new Vector3(0f, 0f, -0.1f);
        wall.p2 = new Vector3(0f, 0f, 0.1f);
        wall.p3 = new Vector3(4f, 0f, 0.1f);
        wall.p4 = new Vector3(4f, 0f, -0.1f);
        wall.myFloor = floor;
        floor.walls.Add(wall);

        UFWindow window = new GameObject("window").AddComponent<UFWindow>();
        window.lot = WindowLot(1f, 1.2f);
        window.myWall = wall;
        window.myFloor = floor;
        window.width = 2f;
        window.height = 1.2f;
        window.over_floor = 0.9f;
        window.mirrored = true;
        window.transform.localPosition = new Vector3(2f, 0f, 0f);
        wall.Windows.Add(window);

        Run(UFWallsSolid.Build(Vector3.zero, floor, null));

        Transform model = window.instanceGO.transform;
        Assert.Same(floor.root3DObject.transform, model.parent);
        Assert.True((model.localPosition - new Vector3(2f, 1.5f, 0f)).magnitude < 1e-4f, model.localPosition.ToString());
        Assert.True((model.localScale - new Vector3(-2f, 1f, 1f)).magnitude < 1e-4f, model.localScale.ToString());
        Assert.True(Mathf.Abs(Vector3.Dot(model.right, Vector3.right)) > 0.999f);
    }

    [Fact]
    public void TableCellsMadeWithoutATemplateAreLaidOutInTheirRows()
    {
        TableUI table = new GameObject("table", typeof(RectTransform)).AddComponent<TableUI>();
        table.Columns = 2;
        table.Rows = 2;

        Assert.Equal(2, table.rows.Count);
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal(2, table.RowsData[i].list.Count);
            foreach (GameObject cell in table.RowsData[i].list)
                Assert.Same(table.rows[i].transform, cell.transform.parent);
        }
    }
}
