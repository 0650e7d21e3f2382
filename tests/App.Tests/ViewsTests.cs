using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// The editor's frame (UI Toolkit): the views it reads from UXMLElements and MainDocument, on the host's start scene.
public class ViewsTests
{
    // The start scene's objects that the editor's frame reads (the main camera, URGui, GLobalUI, UITMain with its documents), made as
    // host/Telromex.Host's start scene makes them (its Program.SceneObjects), awake; no frame is run.
    static System.Collections.Generic.List<GameObject> LoadEditorFrameRoots()
    {
        // Trimmed so that Parent is the folder above the output folder. Its name is the build
        // configuration (Debug in bin/Debug/net10.0), so the host is looked for in the same
        // configuration's build.
        var testDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        string dll = null;
        // Walks up from the test output and stops at the first folder that holds the host's build.
        for (var d = testDir; d != null && dll == null; d = d.Parent)
        {
            string p = Path.Combine(d.FullName, "host", "Telromex.Host", "bin", testDir.Parent.Name, "net10.0", "telromex.dll");
            if (File.Exists(p)) dll = p;
        }
        // Fails here when the host isn't built in the same configuration.
        Assert.NotNull(dll);
        // SceneObjects is static and non-public in the host's assembly, so it is reached by
        // reflection.
        var sceneObjects = Assembly.LoadFrom(dll).GetType("Program").GetMethod("SceneObjects", BindingFlags.Static | BindingFlags.NonPublic);
        var roots = new[] { typeof(GLobalUI), typeof(URGui), typeof(UITMain) }.Select(type =>
        {
            var go = new GameObject(type.Name);
            // Kept inactive while SceneObjects fills the component, so Awake sees what it set. All
            // roots wake together at the end.
            go.SetActive(false);
            sceneObjects.Invoke(null, new object[] { go.AddComponent(type) });
            return go;
        }).ToList();
        // Tagged so that Camera.main finds it.
        roots.Add(new GameObject("Main Camera") { tag = "MainCamera" });
        roots[^1].AddComponent<Camera>();
        roots.ForEach(go => go.SetActive(true));
        return roots;
    }

    // The UXMLElements fields the app's code reads (UXMLElements.DefaultElements.X, or X on a UXMLElements it was handed).
    static string[] FieldsTheCodeReads()
    {
        string src = Path.Combine(Player.ResourcesPath, "..", "src");
        var fields = typeof(UXMLElements).GetFields().Select(f => f.Name).ToHashSet();
        // Matches any DefaultElements.X or elements.X in the sources. Names that aren't
        // UXMLElements fields are dropped by the Contains filter.
        return Directory.EnumerateFiles(src, "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"\b(?:DefaultElements|elements)\.(\w+)").Select(m => m.Groups[1].Value))
            .Where(fields.Contains).Distinct().OrderBy(n => n).ToArray();
    }

    [Fact]
    public void EditorFrameOpensWithEveryViewItReads()
    {
        var read = FieldsTheCodeReads();
        // Guards the scan itself: if it found nothing, the unfilled check below would pass on an
        // empty list.
        Assert.Contains("topPanel", read);
        var unfilled = read.Where(n => typeof(UXMLElements).GetField(n).GetValue(UXMLElements.DefaultElements) == null).ToArray();
        Assert.True(unfilled.Length == 0, "UXMLElements fields read but not filled: " + string.Join(", ", unfilled));

        ProjectsManager.SetupCurrentProject(null);   // as at the start: the editor's frame is made before a project opens
        var roots = LoadEditorFrameRoots();
        try
        {
            UITMain.handler.Init();   // the top panel (with its settings and project actions panels) and the right panel
            var root = UITMain.MainDocumentRootVisualElement;
            foreach (var n in new[] { "UndoButton", "RedoButton", "ProjectsButton", "SizeButton", "RulerToggle", "2DButton", "3DButton", "WalkButton", "CenterButton" })
                Assert.NotNull(root.Q(n));
        }
        finally
        {
            roots.ForEach(UnityEngine.Object.DestroyImmediate);   // the other tests run without a scene
        }
    }
}
