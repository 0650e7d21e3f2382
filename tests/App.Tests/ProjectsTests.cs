using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

// Projects, from the start: the page creates a project on the server replacement and opens it, the user turns the
// plan's grid off (an edit kept in the project file) and saves with Alt+Shift+S; the host restarted opens it again as saved,
// the grid turned on is saved by the autosave (10 s without input), and the project settings' duplicate saves it as a second project.
public class ProjectsTests
{
    const string SignIn = "wait 120\n" +
        "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\n";
    const string Quit = "quit\nwait 5\npress Confirm\nwait 150\n";   // the app's close flow (it saves open projects)

    [Fact]
    public void NewProjectIsSavedAndOpensAgainAfterRestart()
    {
        using var server = ServerAndHost.Start();
        using (var http = new HttpClient())   // the page's cabinet creates the project
        {
            var create = new HttpRequestMessage(HttpMethod.Post, server.Url + "/en/projects/create/") { Content = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("name", "Flat") }) };
            create.Headers.Host = "telromex.example";
            create.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "anna");
            Assert.Equal(1, (int)JsonNode.Parse(http.Send(create).Content.ReadAsStringAsync().Result)["data"]["project"]["id"]);
        }

        string first = server.RunHost(SignIn +
            "web OpenProject \"1\"\nwait 120\nweb ProjectAction \"scratch\"\nweb CloseProjects true\nwait 10\n" +
            "key G\nwait 5\nkeydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 120\n" + Quit);
        Assert.Contains("UI: UIInvokeFunction(\"ProjectsOpen\"", first);          // opened empty: the page's create dialog
        Assert.Contains("UI: UIInvokeFunction(\"ShowGrid\",false)", first);       // the edit
        Assert.Contains("\"pathFile\":\"https://telromex.example/files/projects/1/v1.u3d\"", first);   // the save's answer
        string local = Path.Combine(server.Dir, "home", "Telromex", "TelromexEditor", "Projects", "1_1.u3d");   // TMPDIR: the host's home
        Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(server.DataPath("projects/1/v1.u3d")));   // stored as the app saved it

        string second = server.RunHost(SignIn + "web OpenProject \"1\"\nwait 120\nkey G\nwait 720\n" +   // no input for 12 s
            "press UserBlok/SettingsToggle\nwait 10\npress DuplicateProject/Button\nwait 10\npress Confirm\nwait 60\npress Confirm\nwait 30\n" +
            "key G\nwait 5\nkeydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 120\n" +   // an edit saved to the copy
            "web OpenProject \"7\"\nwait 30\n" + Quit);
        Assert.Contains("Start load project 'https://telromex.example/files/projects/1/v1.u3d'", second);
        Assert.Contains("UI: UIInvokeFunction(\"ShowGrid\",true)", second);       // the grid was off in the saved project
        Assert.Contains("\"backups\":[{\"lastModified\":", second);                // the save is in the project's backups
        Assert.Contains("Open project error!", second);                          // an unknown id: the app's error, no crash
        int autosave = second.IndexOf("\"pathFile\":\"https://telromex.example/files/projects/1/v2.u3d\"");
        Assert.InRange(autosave, 0, second.IndexOf("/projects/copy2"));          // autosaved before the copy, with no key pressed
        Assert.Contains("\"name\":\"Flat (copy)\"", second);                       // save as (with content, then switched to it)
        Assert.Equal(File.ReadAllBytes(server.DataPath("projects/1/v2.u3d")), File.ReadAllBytes(server.DataPath("projects/2/v1.u3d")));
        Assert.Contains("\"pathFile\":\"https://telromex.example/files/projects/2/v2.u3d\"", second);   // the app now works on the copy
    }

    // A project opened by a link (telromex:HASH) that names no project yet: its first save makes it on the server, and the
    // next save goes to that project, not to another new one.
    [Fact]
    public void ProjectOpenedByLinkWithoutIdIsSavedToOneServerProject()
    {
        using var server = ServerAndHost.Start();
        File.WriteAllText(server.DataPath("hashes.json"), "{\"h1\":{\"user\":\"anna\",\"unityParams\":{\"projName\":\"Hash flat\"}}}");
        const string Save = "key G\nwait 5\nkeydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 150\n";
        string output = server.RunHost("wait 120\nweb ScreenEntryClose true\nwait 200\nweb CloseProjects true\nwait 30\n" + Save + Save + Quit, 90000, false, "telromex:h1");
        Assert.Contains("Start open project 0, name Hash flat", output);
        Assert.Single(JsonNode.Parse(File.ReadAllText(server.DataPath("projects.json"))).AsArray());
        Assert.True(File.Exists(server.DataPath("projects/1/v2.u3d")), output);
    }
}
