using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// Job 25 from the start: renders, panoramas and widgets, the app's part (the render service is not rebuilt). In 3D,
// Shift+R opens the render window, which the free tariff refuses. Behind the gate (a paid tariff the test gives
// in-process) the window's create button sends the render, its panorama mode the panorama, each after the app asks to
// confirm the payment; the gallery and the window closed, Shift+5 opens the widgets' top view, whose export sends its task:
// each reaches the replacement as a paid task whose camera string holds the 3D camera's position and rotation, with its
// preview image, and the project's results (the app's getResults) list them.
public class RendersTests
{
    const string SignInAnd3D = "wait 120\n" +
        "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\n" +
        "web OpenProject \"1\"\nwait 120\nweb ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\npress 3DButton\nwait 60\n";
    const string ShiftR = "keydown LeftShift\nkey R\nkeyup LeftShift\nwait 30\n";

    [Fact]
    public void FreeUserIsRefusedThePaidSendsRenderPanoramaAndTopViewTasks()
    {
        using (var free = new CamerasTests.App(null))
        {
            free.Run(SignInAnd3D + ShiftR);
            Assert.False((bool)free.Static("URGui", "handler").renderSettingsGUI.gameObject.activeSelf, free.Log);
            Assert.DoesNotContain("checkProduct", free.Log);
            Assert.Contains("UI: UIInvokeFunction(\"ShowBanner\",{\"alias\":\"locked.canCreateRender\"})", free.Log);   // the page shows the app's banner
        }

        var tariff = new JsonObject { ["alias"] = "pro", ["name"] = "Pro", ["options"] = new JsonObject { ["editor.canCreateRender"] = true, ["editor.allowCreateWidget"] = true } };
        using var app = new CamerasTests.App(tariff);
        app.Run(SignInAnd3D + ShiftR);
        dynamic camera = app.Static("CCamera", "main").transform;
        string position = CamString("camPos", camera.position), rotation = CamString("camRot", camera.eulerAngles);
        app.Run("press CreateRender\nwait 30\ntext ConfirmBaloon\npress Confirm\nwait 60\n" +   // the payment confirmed
            "press PanoModeToggle\nwait 5\npress CreateRender\nwait 30\npress Confirm\nwait 30\npress Confirm\nwait 60\n");   // outdoors: go on; pay
        Assert.Contains("TEXT ConfirmBaloon: Confirm the payment", app.Log);
        Assert.Contains("UI: UIInvokeFunction(\"GalleryOpen\",{\"projectId\":\"1\"})", app.Log);
        dynamic flat = app.Static("ProjectsManager", "CurrentFlat");
        app.Run("web GalleryClose true\npress CloseRender\nwait 30\nkeydown LeftShift\nkey Alpha5\nkeyup LeftShift\nwait 60\npress ExportTopView\nwait 30\npress Confirm\nwait 60\n");   // the top view's widget
        string topPosition = CamString("camPos", camera.position);   // the widget's page puts the camera above the plan
        var tasks = File.ReadAllLines(app.DataPath("users/1/orders.jsonl")).Select(l => JsonNode.Parse(l)).ToList();
        Assert.Equal(new[] { "uploadRender", "uploadPanorama", "uploadTopView" }, tasks.Select(t => (string)t["act"]));
        foreach (var task in tasks)
        {
            string camString = (string)(task["data"] ?? task["task"]);
            Assert.Contains((string)task["act"] == "uploadTopView" ? topPosition : position, camString);
            Assert.Contains("action=" + ((string)task["act"]).Replace("View", "view"), camString);
            string preview = (string)task["render_preview_image_url"];   // the preview JPEG, kept in the user's gallery
            byte[] jpeg = File.ReadAllBytes(app.DataPath("users/1/files/" + preview.Substring(preview.IndexOf("/gallery/") + 1)));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
        }
        Assert.Contains(rotation, (string)tasks[0]["data"]);   // the render: the camera's own rotation

        Hashtable results = null;
        app.T("HiddenControlPanel").GetMethod("GetResults").Invoke(null, new object[] { flat, (Action<Hashtable>)(r => results = r) });
        app.Run("wait 30\n");
        Assert.Equal((string)tasks[2]["render_preview_image_url"], (string)((Hashtable)results["top"])["preview"]);
        Assert.Single((ArrayList)results["renders"]);
        Assert.Single((ArrayList)results["panoramas"]);
    }

    static string CamString(string name, dynamic v) => $"{name}=({(float)v.x:f4}, {(float)v.y:f4}, {(float)v.z:f4})";
}
