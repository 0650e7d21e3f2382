using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;
using Xunit;
using static InProcess;

// Added code doing what its callers need: hole models in 3D, window lots saved, SVG plans, furniture options, tables.
public class WindowsWidgetsCabinetsTablesTests
{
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
            // Each line ends where the next starts; (i + 1) % 4 + 1 turns the last line back to
            // point 1 (i = 3 gives 1), closing the contour.
            ph.lines[i] = new FSParametricHole.PHLine { id = i + 1, sID = i + 1, eID = (i + 1) % 4 + 1 };
        }
        ph.outContourIDS = new[] { 1, 2, 3, 4 };
        Lot lot = new Lot(new Hashtable { { "id", "7" }, { "lastModified", 1L }, { "caption", "Window" } });
        lot.size = new Vector3(w, h, 0.1f);
        // The hole is stored as a JSON string under the ParametricHole 2D modifier; the lot-saving
        // test reads it back from there.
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
        // The wall's corners lie 0.1 either side of its axis, half of its 0.2 width, from x 0 to
        // 4.
        wall.p1 = new Vector3(0f, 0f, -0.1f);
        wall.p2 = new Vector3(0f, 0f, 0.1f);
        wall.p3 = new Vector3(4f, 0f, 0.1f);
        wall.p4 = new Vector3(4f, 0f, -0.1f);
        wall.myFloor = floor;
        floor.walls.Add(wall);

        UFWindow window = new GameObject("window").AddComponent<UFWindow>();
        // The lot's window is 1 wide; placed 2 wide, its model is scaled 2 in x, and mirrored
        // makes that -2.
        window.lot = WindowLot(1f, 1.2f);
        window.myWall = wall;
        window.myFloor = floor;
        window.width = 2f;
        window.height = 1.2f;
        window.over_floor = 0.9f;
        window.mirrored = true;
        // Halfway along the 4 m wall.
        window.transform.localPosition = new Vector3(2f, 0f, 0f);
        wall.Windows.Add(window);

        Run(UFWallsSolid.Build(Vector3.zero, floor, null));

        Transform model = window.instanceGO.transform;
        Assert.Same(floor.root3DObject.transform, model.parent);
        // The model's y is 1.5: the sill at 0.9 plus half of the 1.2 height.
        Assert.True((model.localPosition - new Vector3(2f, 1.5f, 0f)).magnitude < 1e-4f, model.localPosition.ToString());
        Assert.True((model.localScale - new Vector3(-2f, 1f, 1f)).magnitude < 1e-4f, model.localScale.ToString());
        // Abs allows either direction along the wall: the mirror comes from the negative x scale,
        // not from a turn.
        Assert.True(Mathf.Abs(Vector3.Dot(model.right, Vector3.right)) > 0.999f);
    }

    // The window editor's "create lot" (WEditorUI.CreateLotIE calls TestWBuild.SaveAsNewLot so): the lot lands in the
    // user's category of the library with the window's preview. The free tariff holds no models, and a window lot is one.
    [Fact]
    public void AWindowLotIsSavedToTheUsersLibraryInItsCategoryWithItsPreview() =>
        WithServer(new JsonObject { ["editor.maxModelCount"] = "5" }, (dir, data) =>
        {
            BaseLibrary lib = UGlobalParameters.CurrentUser.CurrentElibrary;
            Category category = null;
            RunLive(lib.AddCategory("Windows", null, lib.Library, c => category = c));

            FSParametricHole pHole = new FSParametricHole(JSON.JsonDecodeH(WindowLot(1f, 1.2f).Get2DModifierValue("ParametricHole", "")));
            GameObject windowGO = null;
            TestWBuild.BuildWindow(pHole, null, go => windowGO = go, null);
            Lot saved = null;
            string error = null;
            TestWBuild.SaveAsNewLot(pHole, l => saved = l, e => error = e, "Bay window", CatalogType.Windows, windowGO, new[] { "ResizeOption" },
                0, new List<FSSurface> { new FSSurface("frame", 0) }, null, category);
            // Either callback ends the wait, so a failed save ends it too, and its error becomes
            // the failure message below.
            FramesUntil(() => saved != null || error != null);

            Assert.True(saved != null, error);
            JsonObject library = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "users/1/library.json")));
            JsonNode lot = library["lots"][0];
            Assert.Equal(("Bay window", "Windows", saved.id), ((string)lot["caption"], (string)lot["lotGroup"], (string)lot["id"]));
            // With one lot, the category's lotsId is that lot's id.
            Assert.Equal(saved.id, (string)library["categories"][0]["lotsId"]);
            Assert.EndsWith("/files/users/1/" + saved.id + "/preview.png", (string)lot["preview"]);
            // LoadImage returns true only when the bytes decode as an image, so the preview must
            // be a real picture, not just a file.
            Assert.True(new Texture2D(1, 1).LoadImage(File.ReadAllBytes(Path.Combine(dir, "users/1/files", saved.id, "preview.png"))));
        });

    // The plan widget's export as SVG (PlanSettingsGUI.Export → HiddenControlPanel.ExportWidget(flat, Plan)): the floor's SVG
    // plan is paid for and sent as the widget's plan (the payment's fields land in the replacement's orders). The scene's
    // objects the path reads are set as the start scene would hold them, asleep; StandClient holds the SVG maker.
    [Fact]
    public void TheWidgetsSvgPlanIsSentAsThePlan() =>
        WithServer(new JsonObject(), (dir, data) =>
        {
            // The inactive object's components never wake; their handlers are set by hand. The
            // other object is woken once StandClient is wired.
            GameObject asleep = new GameObject("scene"), scene = new GameObject("scene");
            asleep.SetActive(false);
            URGui.handler = asleep.AddComponent<URGui>();
            UGlobalParameters.handler = asleep.AddComponent<UGlobalParameters>();
            UGlobalParameters.clientConfig = new ClientConfig { showApllyZeroPayWindow = false };   // a zero payment is not asked
            MultiselectManager.handler = asleep.AddComponent<MultiselectManager>();
            scene.SetActive(false);
            // Set while the object is inactive, so they are in place when it wakes.
            scene.AddComponent<StandClient>().src = scene.AddComponent<ScanRoomContainer>();
            scene.GetComponent<StandClient>().type = UGlobalParameters.TypeOfRun;
            scene.AddComponent<Camera>().tag = "MainCamera";
            StoreManager store = scene.AddComponent<StoreManager>();
            scene.SetActive(true);
            Project project = new Project();
            Floor floor = new Floor("1");
            project.Flat.AddFloor(floor);
            // Chooses the SVG plan, which the order below carries as svg and map.svg.
            project.Flat.wSettings = new FSWidgetSettings { useSVGPlan = true };
            ProjectsManager.SetupCurrentProject(project);
            try
            {
                // The store is loaded before the export, which pays for one of its goods.
                RunLive(store.UpdateStore());
                bool done = false;
                HiddenControlPanel.ExportWidget(project.Flat, HiddenControlPanel.GUIWidgetPage.Plan, () => done = true);
                FramesUntil(() => done);

                Assert.True(done);
                // The first line is the only order this test makes.
                JsonNode order = JsonNode.Parse(File.ReadAllLines(Path.Combine(dir, "users/1/orders.jsonl"))[0]);
                Assert.Equal(("plan", "4", "svg", "map.svg"), ((string)order["act"], (string)order["goodsId"], (string)order["file_ext"], (string)order["file"]));
            }
            finally
            {
                Object.Destroy(scene);
                Object.Destroy(asleep);
                // The statics are cleared so later tests don't see this scene's objects.
                ProjectsManager.SetupCurrentProject(null);
                URGui.handler = null;
                UGlobalParameters.handler = null;
                MultiselectManager.handler = null;
            }
        });

    // The QR widget's export (QRSettings.StartExport → ExportWidget(flat, QR)), deprecated: it ends, its panel and the global UI enabled again.
    [Fact]
    public void TheQrWidgetsExportEndsAndGivesTheUIBack()
    {
        // Inactive while its components are wired, so they wake with the document, elements and
        // canvas group set.
        GameObject scene = new GameObject("scene");
        scene.SetActive(false);
        UIDocument doc = scene.AddComponent<UIDocument>();
        doc.visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/MainDocument");
        UITHintManager hints = scene.AddComponent<UITHintManager>();
        hints.myDoc = doc;
        hints.elements = UXMLElements.DefaultElements;
        QRSettings qr = scene.AddComponent<QRSettings>();
        qr.canvGroup = scene.AddComponent<CanvasGroup>();
        ProjectsManager.SetupCurrentProject(new Project());
        scene.SetActive(true);
        try
        {
            qr.StartExport();
            // The panel turns interactable again when the export ends.
            FramesUntil(() => qr.canvGroup.interactable);

            Assert.True(qr.canvGroup.interactable);
            Assert.True(GLobalUI.enableGlobalUI);
        }
        finally
        {
            // Restored even on failure, so a stuck export doesn't leave the global UI disabled for
            // other tests.
            GLobalUI.enableGlobalUI = true;
            Object.Destroy(scene);
            ProjectsManager.SetupCurrentProject(null);
            UITHintManager.handler = null;
        }
    }

    // A composite cabinet built with its options (FurnitureBuilder.StartBuild, as FurnitureControl builds it): its height is the
    // chosen tabletop height (FurnitureScaler stretches its mesh by the vertex colours), its parts stand on the chosen socle,
    // and the end piece of the checked note shows while the other hides.
    [Fact]
    public void ACabinetIsBuiltWithItsTabletopHeightSocleAndEndPieces()
    {
        GameObject cabinet = new GameObject("cabinet");
        Mesh mesh = new Mesh();
        Vector3[] box = new Vector3[8];
        Color[] weights = new Color[8];
        for (int i = 0; i < 8; i++)
        {
            // Bit 0 picks x, bit 1 picks y (0 or 0.8) and bit 2 picks z: the 8 corners of a 0.6 ×
            // 0.8 × 0.6 box.
            box[i] = new Vector3((i & 1) == 0 ? -0.3f : 0.3f, (i & 2) == 0 ? 0f : 0.8f, (i & 4) == 0 ? -0.3f : 0.3f);
            weights[i] = new Color(0f, (i & 2) == 0 ? 0f : 1f, 0f);   // the top follows the height
        }
        mesh.vertices = box;
        mesh.colors = weights;
        // Two faces are enough: the bounds come from the vertices.
        mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6 };
        mesh.RecalculateBounds();
        cabinet.AddComponent<MeshFilter>().sharedMesh = mesh;
        cabinet.AddComponent<FurnitureScaler>();
        GameObject body = new GameObject("dum_body"), left = new GameObject("dum_noteleft"), right = new GameObject("dum_noteright");
        foreach (GameObject part in new[] { body, left, right })
        {
            part.AddComponent<MeshRenderer>();
            part.transform.SetParent(cabinet.transform, false);
        }
        FurnitureBuilder fb = cabinet.AddComponent<FurnitureBuilder>();
        fb.components = new List<FurnitureBuilder.FurnitureComponent>();
        // The second entry, 100 mm, is the 0.1 m the body is asserted to stand on.
        fb.socleHeightObj = new fo_SocleHeight(1, new[] { 0f, 100f, 150f });
        // The third entry, 850 mm, is the 0.85 m height asserted below; the box's 0.8 top
        // stretches to it.
        fb.tabletopHeightObj = new fo_TabletopHeight(2, new[] { 720f, 750f, 850f, 900f });
        fb.specialNotesObj = new fo_SpecialNotes(1);
        Player.Frame(0.02f);

        Run(fb.StartBuild());

        // mesh, not sharedMesh: this reads the object's own mesh, the one that carries the
        // stretch.
        Assert.Equal(0.85f, cabinet.GetComponent<MeshFilter>().mesh.bounds.size.y, 4);
        Assert.Equal(0.1f, body.transform.localPosition.y, 4);
        Assert.True(left.GetComponent<MeshRenderer>().enabled);
        Assert.False(right.GetComponent<MeshRenderer>().enabled);
        Object.Destroy(cabinet);
    }

    [Fact]
    public void TableCellsMadeWithoutATemplateAreLaidOutInTheirRows()
    {
        TableUI table = new GameObject("table", typeof(RectTransform)).AddComponent<TableUI>();
        // Setting the counts builds the cells; no template is set.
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

    // A drawn table's borders (DrawedTable.BorderType/BorderThickness/Visible, as its settings set them): All draws a line on
    // every edge between the rows and the columns, Plain only the outer frame, each as thick as set; not visible hides them.
    [Fact]
    public void ATablesBordersAreDrawnOnEveryEdgeOrOnlyAroundIt()
    {
        GameObject go = new GameObject("drawedTable");
        // Inactive while the table and its Borders folder are added beneath it, so it finds them
        // when it wakes.
        go.SetActive(false);
        DrawedTable drawed = go.AddComponent<DrawedTable>();
        GameObject tableGO = new GameObject("table", typeof(RectTransform));
        tableGO.transform.SetParent(go.transform, false);
        TableUI tableUI = tableGO.AddComponent<TableUI>();
        Transform borders = new GameObject("Borders", typeof(RectTransform)).transform;
        borders.SetParent(tableGO.transform, false);
        go.SetActive(true);
        tableUI.SetRowColumnsCount(2, 3);
        drawed.BorderThickness = 4f;

        System.Func<List<RectTransform>> lines = () =>
        {
            List<RectTransform> shown = new List<RectTransform>();
            // Enumerating a Transform yields only its direct children; hidden lines stay children
            // and are left out by activeSelf.
            foreach (Transform line in borders)
                if (line.gameObject.activeSelf)
                    shown.Add((RectTransform)line);
            return shown;
        };
        drawed.BorderType = BorderType.All;
        Assert.Equal(4 + 3, lines().Count);                                   // 4 column edges, 3 row edges
        drawed.Visible = true;                                                // Plain
        List<RectTransform> frame = lines();
        Assert.Equal(4, frame.Count);
        RectTransform table = (RectTransform)tableGO.transform;
        // The right edge is as wide as the thickness and 4 longer than the table, so it covers
        // both corners. Its centre sits 2 inside the table's width, half the thickness.
        Assert.Contains(frame, l => l.sizeDelta == new Vector2(4f, table.sizeDelta.y + 4f) && l.anchoredPosition.x == table.sizeDelta.x - 2f);
        // UI y grows upward, so the bottom edge lies at minus the table's height, again 2 inside.
        Assert.Contains(frame, l => l.sizeDelta == new Vector2(table.sizeDelta.x + 4f, 4f) && l.anchoredPosition.y == 2f - table.sizeDelta.y);
        drawed.Visible = false;
        Assert.False(borders.gameObject.activeSelf);
        Object.Destroy(go);
    }
}
