using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static InProcess;

// Unity's world is single-threaded and the app keeps it in statics (UndoRedo, ProjectsManager, LanguageManager, the scene).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Undo/redo of a real command, the JSON of project files, the interface's translations, recorded input.
public class UndoJsonTranslationsAndInputTests
{
    static Floor CurrentProjectFloor(float height)
    {
        Project project = new Project();
        Floor floor = new Floor("1");
        project.Flat.AddFloor(floor);
        floor.Height = height;
        ProjectsManager.SetupCurrentProject(project);
        return floor;
    }

    [Fact]
    public void UndoAndRedoRunTheCommandBackAndForth()
    {
        Floor floor = CurrentProjectFloor(2.8f);
        floor.ApplyNewHeight(3.2f);
        UndoRedo.InsertIntoUndoRedo(new URChangeFloorHeight(floor, 2.8f, 3.2f));

        Run(UndoRedo.Undo());
        Assert.Equal(2.8f, floor.Height);
        Assert.Equal(0, UndoRedo.UndoCount);
        Assert.Equal(1, UndoRedo.RedoCount);

        Run(UndoRedo.Redo());
        Assert.Equal(3.2f, floor.Height);
        Assert.Equal(1, UndoRedo.UndoCount);
        Assert.Equal(0, UndoRedo.RedoCount);
    }

    [Fact]
    public void ANewActionAfterAnUndoDropsTheRedoList()
    {
        Floor floor = CurrentProjectFloor(2.8f);
        floor.ApplyNewHeight(3.0f);
        UndoRedo.InsertIntoUndoRedo(new URChangeFloorHeight(floor, 2.8f, 3.0f));
        floor.ApplyNewHeight(3.5f);
        UndoRedo.InsertIntoUndoRedo(new URChangeFloorHeight(floor, 3.0f, 3.5f));

        Run(UndoRedo.Undo(5));
        Assert.Equal(2.8f, floor.Height);
        Assert.Equal(2, UndoRedo.RedoCount);

        floor.ApplyNewHeight(2.5f);
        UndoRedo.InsertIntoUndoRedo(new URChangeFloorHeight(floor, 2.8f, 2.5f));
        Assert.Equal(0, UndoRedo.RedoCount);
        Run(UndoRedo.Undo());
        Assert.Equal(2.8f, floor.Height);
    }

    [Fact]
    public void AFloorRoundTripsThroughJsonAndItsFSClasses()
    {
        string text = "{\"id\":7,\"name\":\"Ground \\\"A\\\"\\n\\u00e9tage\",\"height\":3.1,\"floorThickness\":0.25," +
            "\"points\":[{\"id\":1,\"pos\":{\"x\":0,\"y\":0,\"z\":0},\"height\":3.1},{\"id\":2,\"pos\":{\"x\":4.5,\"y\":0,\"z\":-1.25},\"height\":3.1}]," +
            "\"walls\":[{\"id\":10,\"pointStart\":1,\"pointEnd\":2,\"width\":0.2,\"height\":3.1,\"curve\":true,\"namePart1\":\"north\",\"doors\":[],\"windows\":[]}]}";
        List<string> lots = new List<string>();
        FSFloor first = new FSFloor(JSON.JsonDecodeH(text), ref lots, ref lots);

        string written = JSON.JsonEncodeH(first.GetHFloor(), true);
        FSFloor again = new FSFloor(JSON.JsonDecodeH(written), ref lots, ref lots);

        Assert.Equal(7, again.id);
        Assert.Equal("Ground \"A\"\n\u00e9tage", again.name);
        Assert.Equal(3.1f, again.height);
        Assert.Equal(0.25f, again.floorThickness);
        Assert.Equal(2, again.points.Count);
        Assert.Equal(new Vector3(4.5f, 0f, -1.25f), again.points[1].Position);
        FSWall wall = Assert.Single(again.walls);
        Assert.Equal(10, wall.id);
        Assert.Equal(2, wall.pointEnd);
        Assert.Equal(0.2f, wall.width);
        Assert.True(wall.curve);
        Assert.Equal("north", wall.namePart1);
    }

    [Fact]
    public void APointReplacementRoundTripsThroughJson()
    {
        ReplacePoint again = new ReplacePoint();
        again.Deserialize(JSON.JsonDecodeH(JSON.JsonEncode(new ReplacePoint { newPoint = 5, prevPoint = 4, prePos = new Vector3(1.5f, 0f, -2f) })));
        Assert.Equal(5, again.newPoint);
        Assert.Equal(4, again.prevPoint);
        Assert.Equal(new Vector3(1.5f, 0f, -2f), again.prePos);   // where Execute puts the previous point back
    }

    [Fact]
    public void BrokenJsonGivesNoTable()
    {
        Assert.Null(JSON.JsonDecodeH("{\"id\":7,}"));
        Assert.Null(JSON.JsonDecodeH("{\"name\":\"open"));
        Assert.Null(JSON.JsonDecodeH("[1,2]"));
    }

    [Fact]
    public void AWordIsTranslatedAndAMissingOneShowsItsKey()
    {
        string dir = Path.Combine(Path.GetTempPath(), "translationstests-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, "unity3d_de.xml");
        File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<words>\n  <word key=\"33_cancel\">Abbrechen</word>\n  <word key=\"warning\">Warnung &amp; Hinweis</word>\n</words>\n");
        bool changed = false;
        LanguageManager.Reset();
        LanguageManager.OnLanguageChange += () => changed = true;
        try
        {
            Run(LanguageManager.LoadLanguageUnity(new System.Uri(file).AbsoluteUri));
        }
        finally
        {
            Directory.Delete(dir, true);
        }

        Assert.True(LanguageManager.initilized);
        Assert.True(changed);
        Assert.Equal("Abbrechen", LanguageManager.GetTranslateWord("33_cancel"));
        Assert.Equal("Warnung & Hinweis", LanguageManager.GetTranslateWord("warning"));
        Assert.Equal("no.such.word", LanguageManager.GetTranslateWord("no.such.word"));
        Assert.Equal("Caption", LanguageManager.GetTranslateWord("no.such.word", "Caption"));
    }
    [Fact]
    public void RecordedInputPlaysBackFrameByFrame()
    {
        InputVCR vcr = InputVCR.handler;
        InputVCR.mode = InputVCRMode.Record;
        Input.SetMousePosition(new Vector3(10, 20, 0));
        Input.SetKey(KeyCode.A, true);
        Assert.True(vcr.GetKeyDown(KeyCode.A)); // live input passes through while recording
        Player.Frame(0.02f);
        Input.EndFrame();
        Input.SetMousePosition(new Vector3(30, 40, 0));
        Player.Frame(0.02f);
        Input.EndFrame();
        Input.SetKey(KeyCode.A, false);
        Player.Frame(0.02f);
        Input.EndFrame();

        InputVCR.mode = InputVCRMode.Playback;
        Assert.True(vcr.GetKeyDown(KeyCode.A));
        Assert.Equal(new Vector3(10, 20, 0), vcr.mousePosition);
        Player.Frame(0.02f);
        Assert.False(vcr.GetKeyDown(KeyCode.A));
        Assert.True(vcr.GetKey(KeyCode.A));
        Assert.Equal(new Vector3(30, 40, 0), vcr.mousePosition);
        Player.Frame(0.02f);
        Assert.True(vcr.GetKeyUp(KeyCode.A));
        Player.Frame(0.02f);
        Assert.Equal(InputVCRMode.Passthru, InputVCR.mode);
    }
}
