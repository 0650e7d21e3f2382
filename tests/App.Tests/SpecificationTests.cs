using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// The specification and the estimate, from the start (in Russian: the estimate is offered in ru only): in a new
// project a 1.9 m room by four corners, a door dropped on its top wall, a chair and a cabinet dropped into it; saved
// (Alt+Shift+S), the project's specification and details go to the replacement with the save. The room's specification
// table (its settings window's SpecButton) and the estimate (the top panel's OpenEstimate) are refused on the free tariff;
// behind the gate (the test gives the user a paid tariff in-process) the table is drawn on the plan and the estimate saved.
public class SpecificationTests
{
    internal const string SignIn = "wait 120\n" +
        "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 60\nweb CloseProjects true\nwait 60\n";
    const string Save = "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 120\n";

    // The room (key 2, corners (-2, -1) … (0, 1) m at 270 pixels a metre), then the room selected by a click inside it.
    internal static readonly string Room = "key Alpha2\nwait 10\n" +
        string.Concat(new[] { (420, 270), (960, 270), (960, 810), (420, 810), (420, 270) }.Select(p => $"mouse {p.Item1} {p.Item2}\nwait 3\nclick {p.Item1} {p.Item2}\nwait 15\n")) +
        "key Escape\nwait 10\n";
    const string SelectRoom = "key Escape\nwait 5\nclick 500 700\nwait 20\n";

    // The first lot the catalogue's search finds for the text, dragged to the plan's point X Y.
    static string Drop(string text, int x, int y) => "press resetSearchButton\npress SearchButton\nwait 5\n" +
        $"type {text}\nkey Return\nwait 30\nmouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse {x} {y}\nwait 10\nkeyup Mouse0\nwait 60\n";

    static readonly string Furnished = Room + "press SearchButton\nwait 5\n" + Drop("Interior door", 690, 270) + Drop("Malmo", 600, 500) + Drop("Nord", 800, 650) + SelectRoom;
    const string Estimate = "press OpenEstimate\nwait 5\npress Confirm\nwait 120\ntext HintsParent\n";

    [Fact]
    public void FromTheStartTheSaveSendsTheSpecificationAndTheTableAndEstimateAreRefused()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");
        string output = server.RunHost(SignIn + Furnished + "press SpecButton\nwait 5\npress SpecLock\nwait 5\n" + Save + Estimate +
            "quit\nwait 5\npress Confirm\nwait 150\n", 120000, false, "-lang=ru");

        Assert.Contains("UI: UIInvokeFunction(\"QuickStoreOpen\",{", output);   // the locked button's lock: the store's offer
        Assert.Contains("\"bannerAlias\":\"locked.createspecification\"", output);
        var fields = JsonNode.Parse(File.ReadAllText(server.DataPath("projects.json")))[0]["fields"];
        var spec = JsonNode.Parse((string)fields["specification"]);
        var room = spec["rooms"].AsArray().Single();
        Assert.Equal(3.61, (double)room["area"], 2);                          // 1.9 m × 1.9 m inside its 0.2 m walls
        Assert.Equal(new[] { "104", "106" }, room["objects"].AsArray().Select(o => (string)o["id"]).OrderBy(i => i));
        Assert.Equal("111", (string)spec["doors"].AsArray().Single()["id"]);
        var details = JsonNode.Parse((string)fields["details"])["lots"].AsArray();
        Assert.Equal(new[] { "104", "106", "111" }, details.Where(l => l["size"] != null).Select(l => (string)l["lotId"]).OrderBy(i => i));
        Assert.Contains("TEXT HintsParent: Смета не экспортирована | Недоступно на вашем тарифе", output);   // checkEstimate refused
    }

    [Fact]
    public void BehindTheGateTheRoomsTableIsDrawnAndTheEstimateSaved()
    {
        var options = new JsonObject { ["editor.createspecification"] = true, ["editor.addingtable"] = true, ["editor.exportEstimate"] = true };
        using var server = ServerAndHost.StartInProcess();
        server.GivePaidTariff(new JsonObject { ["options"] = options });
        server.CreateProject("Flat");
        string output = server.RunHost(SignIn + Furnished + "press SpecButton\nwait 5\npress objectsandmaterials\nwait 30\ntext DrawingObjects\n" +
            "key Escape\nwait 5\nmouse 600 500\nwait 3\nclick 600 500\nwait 15\nkeydown LeftControl\nmouse 800 650\nwait 3\nclick 800 650\nwait 15\n" +
            "mouse 690 270\nwait 3\nclick 690 270\nwait 15\nkeyup LeftControl\npress SpecButton\nwait 10\npress SpecButton\nwait 10\ntext DrawingObjects\n" +
            Estimate + "quit\nwait 5\npress Confirm\nwait 150\n", 120000, false, "-lang=ru");
        const string table = "Наименование | Количество | Цена | Комментарий | Стул Мальмё (Nordwood) | 1 шт. | Тумба Норд (Nordwood) | 1 шт.";
        Assert.Contains("TEXT DrawingObjects: " + table, output);
        // the chair, the cabinet and the door (its old settings window) selected, the table made twice: each still 1 pc
        Assert.Contains("TEXT DrawingObjects: " + string.Join(" | ", Enumerable.Repeat(table, 3)), output);
        Assert.Contains("TEXT HintsParent: Смета экспортирована", output);
        var order = JsonNode.Parse(File.ReadAllLines(server.DataPath("users/1/orders.jsonl")).Single());
        Assert.Equal("/projects/saveEstimate", (string)order["path"]);
        var estimate = JsonNode.Parse((string)order["estimate"])["floors"][0]["rooms"].AsArray().Single();
        Assert.Equal(new[] { "104", "106" }, estimate["furnitures"].AsArray().Select(f => (string)f["lotId"]).OrderBy(i => i));
    }
}
