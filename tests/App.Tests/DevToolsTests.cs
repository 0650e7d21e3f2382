using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The developer panel's other tools and VR, from the start: in a new project, a 2 m room with a chair, saved; the room
// selected, Ctrl+Shift+8 while holding 2 opens the panel. The autodesigner lists the user's projects, the saved one's
// floors and rooms, and applies the room's design to the selected room; the apartment selector picks the room by a
// click; the panel's test button reports the free disk space; in 3D the clicked object's info is calculated and a
// communication (an electrical line) is drawn in its edit mode and kept in the project; back in 2D the plan is moved,
// rotated and flipped; the VR button is locked on the free tariff. Behind the gate (a tariff with editor.VR, given
// in-process), the VR button turns the VR rig on, where the headset would take over; and the panel's switches (no sun, a
// spherical camera) go in the render task that the render window sends. The free user's PRO and test server switches
// unlock nothing: the VR button stays locked, and the test server's host reaches the same replacement.
public class DevToolsTests
{
    /// <summary>
    /// The chord holds 2, Ctrl and Shift down while 8 is pressed, then lets them go in reverse
    /// order.
    /// </summary>
    const string Chord = "keydown Alpha2\nkeydown LeftControl\nkeydown LeftShift\nkey Alpha8\nkeyup LeftShift\nkeyup LeftControl\nkeyup Alpha2\nwait 5\n";
    /// <summary>
    /// Alt+Shift+S saves. The long wait keeps the next steps off until the save has had its time.
    /// </summary>
    const string Save = "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 120\n";

    /// <summary>
    /// Button 0 writes a plain click. Any other number is appended to the click step, and 1 is used
    /// here to end the room's picking and the line's drawing.
    /// </summary>
    static string Click(int x, int y, int button = 0) => $"mouse {x} {y}\nwait 3\nclick {x} {y}{(button == 0 ? "" : " " + button)}\nwait 10\n";

    [Fact]
    public void PanelToolsRunOnTheRoomAndMoveRotateFlipThePlan()
    {
        // No tariff is given here, so the free user's locks apply and the VR button stays locked.
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");   // the page's cabinet creates the project
        string output = server.RunHost("wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
            "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 120\n" +
            "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\nkey Alpha2\nwait 10\n" +   // a room by its corners (-2, -1) … (0, 1)
            string.Concat(new[] { (420, 270), (960, 270), (960, 810), (420, 810), (420, 270) }.Select(p => Click(p.Item1, p.Item2))) +
            "key Escape\nwait 10\npress SearchButton\nwait 5\npress SearchButton\nwait 5\ntype Malmo\nkey Return\nwait 30\n" +
            "mouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse 690 540\nwait 10\nkeyup Mouse0\nwait 60\n" +   // the chair at (-1, 0)
            Save + Click(550, 400) + Chord +
            "press Autodesigner\nwait 60\ntext AutodesignWindow\npress ProjectCard(Clone)/Button\nwait 60\ntext FlatInfo\npress RoomCard(Clone)/Button\nwait 120\n" +
            "press AppSelector\nwait 5\npress StartSelect\nwait 3\n" + Click(550, 400) + Click(550, 400, 1) + "text ApartmentSelector\npress CloseAppSelector\nwait 5\npress Test\nwait 2\npress Confirm\nwait 30\n" +
            "web SetView \"3d\"\nwait 150\n" + Chord + Click(960, 540) + "press CalculateSelectedInfo\ntext ObjectInfo\n" + "press ComunicationEditMode\nwait 5\npress AddLine\nwait 3\n" +
            Click(900, 400) + Click(1000, 400) + Click(1000, 400, 1) + "text CommunicationControl\n" +
            "web SetView \"2d\"\nwait 60\n" + Chord + "press MovePlan\ntype 1,0,0\nkey Return\nwait 10\npress RotatePlanCV\nwait 10\npress FlipPlanByX\nwait 10\n" +
            "press PRO\npress MasterInMasterProject\npress UseTestServer\n" +   // the panel's switches: a PRO time, the test server
            "text VRRig\npress VRButton\nwait 200\ntext VRRig\n" + Save + "quit\nwait 5\npress Confirm\nwait 150\n", 150000);

        Assert.Contains("TEXT AutodesignWindow: Flat", output);                          // the user's projects
        Assert.Contains("TEXT FlatInfo: Floor 1 | [ID5] Living room 3.6 м²", output);         // the saved project's floor and room
        Assert.Contains("TEXT ApartmentSelector: 2D_room_5", output);                     // the room picked by its click
        // [1-9]\d* rules out a zero or empty amount.
        Assert.Matches("Available free Space: [1-9]\\d* MB", output);                 // the panel's test, confirmed
        Assert.Contains("TEXT ObjectInfo: tris count", output);                          // the clicked object's info (the chair's group)
        Assert.Contains("TEXT CommunicationControl: 1 Длинна 0.", output);                // a line of two points
        Assert.Contains("[Warning] No UI element named VRRig", output);
        Assert.DoesNotContain("TEXT VRRig", output);                                     // the free tariff locks the VR button: no rig,
        Assert.Contains("Request to https://pp.test.example/en/projects/save/", output);  // the PRO switch on, and the test server saves

        // Versions are sorted by their number, not as strings, so the last one is the latest save.
        string saved = Directory.GetFiles(server.DataPath("projects/1"), "v*.u3d").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1))).Last();
        var flat = ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(saved));
        var lines = (ArrayList)((Hashtable)flat.options["engineering"])["electricalLines"];
        // The points are kept flat: 2 points × 3 coordinates = 6 numbers.
        Assert.Equal(6, ((ArrayList)((Hashtable)Assert.Single(lines))["points"]).Count);   // its two points, x y z each
        var floor = flat.floors.Single();
        Assert.Single(floor.furnitures);                                                 // the room's chair replaced by the design's,
        Assert.Single(floor.groups);                                                     // placed as a group in the room's centre
        // moved by (1, 0, 0): corners (-1, -1) … (1, 1); turned 45° about the centre; flipped across x (walls reversed)
        var points = floor.points.ToDictionary(p => p.id, p => new Vector2(p.Position.x, p.Position.z));
        // After the move, each corner is √2 ≈ 1.414 from the centre, so a 45° turn puts every
        // corner on an axis at ±√2.
        float r = Mathf.Sqrt(2f);
        var expected = new Dictionary<int, Vector2> { [1] = new Vector2(r, 0), [2] = new Vector2(0, -r), [3] = new Vector2(-r, 0), [4] = new Vector2(0, r) };
        // A 0.01 m tolerance covers float error from the move, the turn and the flip.
        foreach (var e in expected)
            Assert.True((points[e.Key] - e.Value).magnitude < 0.01f, $"point {e.Key}: {points[e.Key]}");
        // The flip reverses the walls, so a wall now runs from point 2 to point 1.
        Assert.Contains(floor.walls, w => w.pointStart == 2 && w.pointEnd == 1);
    }

    [Fact]
    public void BehindTheGateVRButtonTurnsTheRigOn()
    {
        // In-process, so the tariff with editor.VR and editor.canCreateRender can be given before
        // the run.
        using var server = ServerAndHost.StartInProcess();
        var goods = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Telromex.Server.DataStore.Shipped("store/goods.json")));
        server.GivePaidTariff(new System.Text.Json.Nodes.JsonObject { ["goods"] = goods,
            ["options"] = new System.Text.Json.Nodes.JsonObject { ["editor.VR"] = true, ["editor.canCreateRender"] = true } });
        server.CreateProject("Flat");   // the page's cabinet creates the project
        string output = server.RunHost("wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
            "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 120\nweb ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\n" +
            "key Alpha2\nwait 10\n" + Click(420, 270) + Click(960, 270) + "key Escape\nwait 10\n" +   // a wall
            "text VRRig\npress VRButton\nwait 200\ntext VRRig\n" +
            Chord + "press DisableSun\npress SphericalCam\nkeydown LeftShift\nkey R\nkeyup LeftShift\nwait 30\npress CreateRender\nwait 30\npress Confirm\nwait 60\n" +
            "quit\nwait 5\npress Confirm\nwait 150\n");

        Assert.Contains("[Warning] No UI element named VRRig", output);   // off, then on: the app went to 3D and the rig took the view
        Assert.Matches("No UI element named VRRig[\\s\\S]*on In3D[\\s\\S]*TEXT VRRig: ", output);
        // the developer panel's render switches, in the render task sent
        var render = System.Text.Json.Nodes.JsonNode.Parse(File.ReadLines(server.DataPath("users/1/orders.jsonl")).Single());
        Assert.Equal("uploadRender", (string)render["act"]);
        // Both switches are appended to the task's data, in this order.
        Assert.Contains(";disableSun;sphereView", (string)render["data"]);
    }
}
