using System;
using System.IO;
using System.Linq;
using System.Reflection;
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

    [Fact]
    public void EditorFrameOpensWithEveryViewItReads()
    {
        Player.HomePath = Path.Combine(Path.GetTempPath(), "telromex-views-" + Guid.NewGuid().ToString("N"));
        LoadStartScene();
        UITMain.handler.Init();
        var root = UITMain.MainDocumentRootVisualElement;
        foreach (var n in new[] { "UndoButton", "RedoButton", "ProjectsButton", "SizeButton", "RulerToggle", "2DButton", "3DButton", "WalkButton", "CenterButton" })
            Assert.NotNull(root.Q(n));
    }
}
