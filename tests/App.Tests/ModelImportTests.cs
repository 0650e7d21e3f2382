using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

// A 3D model imported through the web loader, from the start: the host against the server replacement (started
// in this process, so that the test's own call can give the user a paid tariff), signed in through the page's calls;
// the user library's add window opens the loader (LoaderOpen), the page hands the model and a texture (ImportModel);
// started again, the lot is dragged from its category onto the plan of a new project, its model loaded in 3D, saved.
public class ModelImportTests
{
    /// <summary>
    /// The page's sign-in calls as input lines; the first wait lets the app start before them, the
    /// last lets it load the user after.
    /// </summary>
    const string SignIn = "wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n"
        + "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 180\n";

    [Fact]
    public void ImportIsRefusedOnTheFreeTariffAndMakesALotOfTheUserLibraryOnAPaidOne()
    {
        // The server runs in this process so that GivePaidTariff below changes the tariff it
        // answers with on the next run.
        using var server = ServerAndHost.StartInProcess();
        string shipped = Path.Combine(Path.GetDirectoryName(typeof(Telromex.Server.Program).Assembly.Location), "data", "catalog");
        // A data URL as the page sends an upload: type, file name, then the file's bytes in
        // base64.
        string Data(string file, string type) => $"data:{type};filename={Path.GetFileName(file)};base64," + Convert.ToBase64String(File.ReadAllBytes(Path.Combine(shipped, file)));
        string import = JsonSerializer.Serialize(new JsonObject
        {
            ["modelFile"] = Data("models/101.pab", "application/octet-stream").Replace("101.pab", "chair.pab"),
            ["modelName"] = "My chair",
            ["textures"] = new JsonArray(Data("images/202.png", "image/png")),
            ["previewFile"] = "data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(Path.Combine(shipped, "images/101.png"))),
            ["modelSize"] = new JsonObject { ["x"] = 1, ["y"] = 0.9, ["z"] = 0.8 },
        }.ToJsonString());   // the page hands its JSON as a string
        // Only the first run makes the category. It is kept in the user's library, so the paid run
        // opens it without making it again.
        string category = SignIn + "press UserCatButton\nwait 10\npress add-category-button\nwait 5\ntype My models\nkey Return\nwait 30\n";
        string lines = "press AddButton\nwait 5\npress AddModelWebglButton\nwait 30\nweb LoaderReady\nweb ImportModel " + import + "\nwait 30\n";

        // Free tariff: the limit check must refuse the import before any lot is edited.
        string free = server.RunHost(category + lines, 120000);
        Assert.Contains("UI: UIInvokeFunction(\"LoaderOpen\"", free);                     // the add window opens the page's loader
        Assert.Contains("UI: UIInvokeFunction(\"LoaderClose\")", free);
        Assert.Contains("libraries/checklimitlot/ (", free);
        Assert.Contains("{\"success\":false,\"errorText\":\"Out of limit\"", free);        // the free tariff holds no models ...
        Assert.Contains("UI: UIInvokeFunction(\"StoreOpen\"", free);                      // ... the app's limit message offers the store
        Assert.DoesNotContain("libraries/editlot/", free);

        // A limit of five models, so that the one import fits.
        server.GivePaidTariff(new JsonObject { ["options"] = new JsonObject { ["editor.maxModelCount"] = 5 } });
        string paid = server.RunHost(SignIn + "press UserCatButton\nwait 10\n" + lines, 120000);
        Assert.Contains("libraries/editlot/ (", paid);
        var library = JsonNode.Parse(File.ReadAllText(server.DataPath("users/1/library.json")));
        var lot = library["lots"].AsArray().Single();
        Assert.Equal("My chair", (string)lot["caption"]);
        Assert.Equal("complete", (string)lot["import_status"]);                            // the .pab of the app's zip is the model
        Assert.EndsWith("/files/users/1/1000001/chair.pab", (string)lot["fileModel"]);
        // The stored model must be byte for byte the shipped one.
        Assert.Equal(File.ReadAllBytes(Path.Combine(shipped, "models", "101.pab")), File.ReadAllBytes(server.DataPath("users/1/files/1000001/chair.pab")));
        Assert.True(File.Exists(server.DataPath("users/1/files/1000001/202.png")));   // the texture kept with it
        // The category lists the new lot by its id.
        Assert.Equal("1000001", (string)library["categories"].AsArray().Single(c => (string)c["name"] == "My models")["lotsId"]);   // in the category of the add window

        server.CreateProject("Flat");
        string model = Path.Combine(server.Dir, "house");   // a SketchUp model beside its texture, named with upper-case letters
        Directory.CreateDirectory(model);
        // The model names its texture in upper case, and the file holds a PNG's bytes under the
        // JPG name.
        File.WriteAllText(Path.Combine(model, "house.skp"), "material wood WOOD.JPG\n");
        File.Copy(Path.Combine(shipped, "images", "202.png"), Path.Combine(model, "WOOD.JPG"));
        string again = server.RunHost(SignIn + "web OpenProject \"1\"\nwait 120\nweb ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\n" +
            "press UserCatButton\nwait 30\nclick 100 1060\nwait 60\n" +                       // started again: the user library, its category My models (the first) opened
            "mouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse 960 540\nwait 10\nkeyup Mouse0\nwait 60\n" +   // its lot dragged onto the plan
            "web SetView \"3d\"\nwait 90\nkeydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 60\n" +
            "press AddButton\nwait 5\nfile " + Path.Combine(model, "house.skp") + "\npress AddSKPModelButton\nwait 60\n", 120000);
        Assert.Contains("\"lotsId\":\"1000001\",\"shared\":false,\"categories\":[]}],\"textures\":[],\"lotGroups\":[],\"models\":[\"1000001\"]", again);
        Assert.Contains("SELECT MS: 2DFurn_1_1000001_My chair", again);                   // placed on the plan
        Assert.Contains("My chair from https://catalog.telromex.example/files/users/1/1000001/chair.pab", again);   // its model in 3D
        // Saves are named v<n>.u3d and ordered by n as a number, because by name v10 would sort
        // before v9.
        string saved = Directory.GetFiles(server.DataPath("projects/1"), "v*.u3d").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1))).Last();
        Assert.Equal("1000001", ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(saved)).floors.Single().furnitures.Single().lotId);
        // The SketchUp model became the next lot, 1000002, with its texture under the same
        // upper-case name.
        Assert.True(File.Exists(server.DataPath("users/1/files/1000002/WOOD.JPG")));   // the model's texture zipped and uploaded with it
    }

}
