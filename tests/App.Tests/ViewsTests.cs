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
    // Loads host/Telromex.Host's start scene in this process, as the host loads it (its roots awake, no frame run).
    static void LoadStartScene()
    {
        var testDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        string dll = null;
        for (var d = testDir; d != null && dll == null; d = d.Parent)
        {
            string p = Path.Combine(d.FullName, "host", "Telromex.Host", "bin", testDir.Parent.Name, "net10.0", "telromex.dll");
            if (File.Exists(p)) dll = p;
        }
        Assert.NotNull(dll);
        var program = Assembly.LoadFrom(dll).GetType("Program");
        program.GetMethod("LoadStartScene", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { typeof(UITMain).Assembly });
    }

    // The UXMLElements fields the app's code reads (UXMLElements.DefaultElements.X, or X on a UXMLElements it was handed).
    static string[] FieldsTheCodeReads()
    {
        string src = Path.Combine(Player.ResourcesPath, "..", "src");
        var fields = typeof(UXMLElements).GetFields().Select(f => f.Name).ToHashSet();
        return Directory.EnumerateFiles(src, "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"\b(?:DefaultElements|elements)\.(\w+)").Select(m => m.Groups[1].Value))
            .Where(fields.Contains).Distinct().OrderBy(n => n).ToArray();
    }

    [Fact]
    public void EditorFrameOpensWithEveryViewItReads()
    {
        var read = FieldsTheCodeReads();
        Assert.Contains("topPanel", read);
        var unfilled = read.Where(n => typeof(UXMLElements).GetField(n).GetValue(UXMLElements.DefaultElements) == null).ToArray();
        Assert.True(unfilled.Length == 0, "UXMLElements fields read but not filled: " + string.Join(", ", unfilled));

        Player.HomePath = Path.Combine(Path.GetTempPath(), "telromex-views-" + Guid.NewGuid().ToString("N"));
        LoadStartScene();
        UITMain.handler.Init();   // the top panel (with its settings and project actions panels) and the right panel
        var root = UITMain.MainDocumentRootVisualElement;
        foreach (var n in new[] { "UndoButton", "RedoButton", "ProjectsButton", "SizeButton", "RulerToggle", "2DButton", "3DButton", "WalkButton", "CenterButton" })
            Assert.NotNull(root.Q(n));
    }
}
