using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

// Job 23, the hidden developer panel's exports, from the start: in a new project with a chair from the catalogue, in 3D,
// Ctrl+Shift+8 while holding 2 opens the panel; its OBJ export writes the floor's 3D meshes to the file the save dialog
// answers, and its send puts the project XML on the user's drive of the replacement (/projects/sendFile).
public class DevPanelTests
{
    [Fact]
    public void PanelOpensByItsChordAndExportsTheSceneToObjAndSendsTheProjectXml()
    {
        using var server = ServerAndHost.Start();
        using (var http = new HttpClient())   // the page's cabinet creates the project
        {
            var create = new HttpRequestMessage(HttpMethod.Post, server.Url + "/en/projects/create/") { Content = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("name", "Flat") }) };
            create.Headers.Host = "telromex.example";
            create.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "anna");
            http.Send(create).EnsureSuccessStatusCode();
        }
        string obj = Path.Combine(server.Dir, "out", "house.obj");
        Directory.CreateDirectory(Path.GetDirectoryName(obj));

        string output = server.RunHost("wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
            "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 180\nweb OpenProject \"1\"\nwait 120\n" +
            "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 10\n" +
            "press SearchButton\nwait 5\npress SearchButton\nwait 5\ntype Malmo\nkey Return\nwait 30\n" +
            "mouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse 960 540\nwait 10\nkeyup Mouse0\nwait 60\n" +
            "web SetView \"3d\"\nwait 150\n" +
            "keydown Alpha2\nkeydown LeftControl\nkeydown LeftShift\nkey Alpha8\nkeyup LeftShift\nkeyup LeftControl\nkeyup Alpha2\nwait 5\n" +
            $"file {obj}\npress SaveSceneObj\nwait 10\npress ExportToU3D\nwait 60\n" +
            "quit\nwait 5\npress Confirm\nwait 150\n");

        Assert.Contains("VPN connection", output);   // the panel's OnEnable ran: the chord opened it
        var lines = File.ReadAllLines(obj);
        Assert.Equal(24, lines.Count(l => l.StartsWith("v ")));   // the chair's box model: 24 vertices, 12 triangles
        Assert.Equal(12, lines.Count(l => l.StartsWith("f ")));
        string sent = server.DataPath("users/1/drive/project_1.xml");
        Assert.True(File.Exists(sent), output);
        Assert.Contains("<CommonFlatConf", File.ReadAllText(sent));
    }
}
