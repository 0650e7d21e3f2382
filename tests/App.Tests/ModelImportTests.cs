using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

// Job 41, a 3D model imported through the web loader, from the start: the host against the server replacement (started
// in this process, so that the test's own call can give the user a paid tariff), signed in through the page's calls;
// the user library's add window opens the loader (LoaderOpen), the page hands the model and a texture (ImportModel);
// started again, the lot is dragged from its category onto the plan of a new project, its model loaded in 3D, saved.
public class ModelImportTests
{
    const string SignIn = "wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n"
        + "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 180\n";

    [Fact]
    public void ImportIsRefusedOnTheFreeTariffAndMakesALotOfTheUserLibraryOnAPaidOne()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string dir = Path.Combine(Path.GetTempPath(), "telromex-import-" + Guid.NewGuid().ToString("N"));
        var server = Telromex.Server.Program.Create(port, Path.Combine(dir, "data"), out var data);
        server.StartAsync().Wait();
        try
        {
            string shipped = Path.Combine(Path.GetDirectoryName(typeof(Telromex.Server.Program).Assembly.Location), "data", "catalog");
            string Data(string file, string type) => $"data:{type};filename={Path.GetFileName(file)};base64," + Convert.ToBase64String(File.ReadAllBytes(Path.Combine(shipped, file)));
            string import = JsonSerializer.Serialize(new JsonObject
            {
                ["modelFile"] = Data("models/101.pab", "application/octet-stream").Replace("101.pab", "chair.pab"),
                ["modelName"] = "My chair",
                ["textures"] = new JsonArray(Data("images/202.png", "image/png")),
                ["previewFile"] = "data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(Path.Combine(shipped, "images/101.png"))),
                ["modelSize"] = new JsonObject { ["x"] = 1, ["y"] = 0.9, ["z"] = 0.8 },
            }.ToJsonString());   // the page hands its JSON as a string
            string category = SignIn + "press UserCatButton\nwait 10\npress add-category-button\nwait 5\ntype My models\nkey Return\nwait 30\n";
            string lines = "press AddButton\nwait 5\npress AddModelWebglButton\nwait 30\nweb LoaderReady\nweb ImportModel " + import + "\nwait 30\n";

            string free = RunHost(port, dir, category + lines);
            Assert.Contains("UI: UIInvokeFunction(\"LoaderOpen\"", free);                     // the add window opens the page's loader
            Assert.Contains("UI: UIInvokeFunction(\"LoaderClose\")", free);
            Assert.Contains("libraries/checklimitlot/ (", free);
            Assert.Contains("{\"success\":false,\"errorText\":\"Out of limit\"", free);        // the free tariff holds no models ...
            Assert.Contains("UI: UIInvokeFunction(\"StoreOpen\"", free);                      // ... the app's limit message offers the store
            Assert.DoesNotContain("libraries/editlot/", free);

            Telromex.Server.Shop.GivePaidTariff(data, "anna", new JsonObject { ["options"] = new JsonObject { ["editor.maxModelCount"] = 5 } });
            string paid = RunHost(port, dir, SignIn + "press UserCatButton\nwait 10\n" + lines);
            Assert.Contains("libraries/editlot/ (", paid);
            var library = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "data", "users", "1", "library.json")));
            var lot = library["lots"].AsArray().Single();
            Assert.Equal("My chair", (string)lot["caption"]);
            Assert.Equal("complete", (string)lot["import_status"]);                            // the .pab of the app's zip is the model
            Assert.EndsWith("/files/users/1/1000001/chair.pab", (string)lot["fileModel"]);
            Assert.Equal(File.ReadAllBytes(Path.Combine(shipped, "models", "101.pab")), File.ReadAllBytes(Path.Combine(dir, "data", "users", "1", "files", "1000001", "chair.pab")));
            Assert.True(File.Exists(Path.Combine(dir, "data", "users", "1", "files", "1000001", "202.png")));   // the texture kept with it
            Assert.Equal("1000001", (string)library["categories"].AsArray().Single(c => (string)c["name"] == "My models")["lotsId"]);   // in the category of the add window

            using (var http = new System.Net.Http.HttpClient())   // the page's cabinet creates a project
            {
                var create = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, "http://127.0.0.1:" + port + "/en/projects/create/") { Content = new System.Net.Http.FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("name", "Flat") }) };
                create.Headers.Host = "telromex.example";
                create.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "anna");
                http.Send(create).EnsureSuccessStatusCode();
            }
            string again = RunHost(port, dir, SignIn + "web OpenProject \"1\"\nwait 120\nweb ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\n" +
                "press UserCatButton\nwait 30\nclick 100 1060\nwait 60\n" +                       // started again: the user library, its category My models (the first) opened
                "mouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse 960 540\nwait 10\nkeyup Mouse0\nwait 60\n" +   // its lot dragged onto the plan
                "web SetView \"3d\"\nwait 90\nkeydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 60\n");
            Assert.Contains("\"lotsId\":\"1000001\",\"shared\":false,\"categories\":[]}],\"textures\":[],\"lotGroups\":[],\"models\":[\"1000001\"]", again);
            Assert.Contains("SELECT MS: 2DFurn_1_1000001_My chair", again);                   // placed on the plan
            Assert.Contains("My chair from https://catalog.telromex.example/files/users/1/1000001/chair.pab", again);   // its model in 3D
            string saved = Directory.GetFiles(Path.Combine(dir, "data", "projects", "1"), "v*.u3d").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1))).Last();
            Assert.Equal("1000001", ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(saved)).floors.Single().furnitures.Single().lotId);
        }
        finally
        {
            server.StopAsync().Wait();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    // The host against the server at port, with these input lines until they end; its console output.
    internal static string RunHost(int port, string dir, string input)
    {
        string home = Path.Combine(dir, "home");
        Directory.CreateDirectory(home);
        File.WriteAllText(Path.Combine(home, "input.txt"), input);
        string host = AppContext.BaseDirectory;
        var d = new DirectoryInfo(host);
        while (d != null && !File.Exists(Path.Combine(d.FullName, "Telromex.slnx"))) d = d.Parent;
        string dll = Path.Combine(d.FullName, "host", "Telromex.Host", "bin", new DirectoryInfo(host.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name, "net10.0", "telromex.dll");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in new[] { dll, "--input", Path.Combine(home, "input.txt"), "--home", home, "--server", "http://127.0.0.1:" + port, "-disablecheckupdate" })
            start.ArgumentList.Add(a);
        start.Environment["TMPDIR"] = home;
        using var p = Process.Start(start);
        var stdout = p.StandardOutput.ReadToEndAsync();
        var stderr = p.StandardError.ReadToEndAsync();
        if (!p.WaitForExit(120000)) { p.Kill(true); throw new TimeoutException("The host did not end: " + stdout.Result); }
        return stdout.Result + stderr.Result;
    }
}
