using System;
using System.IO;
using Xunit;

// The jobs the HTML interface shows, from the start: the host with the server replacement, signed in through the page's
// calls; the app tells the page what to open (the printed `UI:` calls) and does its own work on the page's answers
// (store, gallery downloads and PDF, the texture editor's save into the user library, goods re-read, help links).
public class PageJobsTests
{
    [Fact]
    public void ButtonsOpenThePagesAndThePagesAnswersAreSaved()
    {
        using var server = ServerAndHost.Start();
        string images = Path.Combine(Path.GetDirectoryName(typeof(Telromex.Server.Program).Assembly.Location), "data", "catalog", "images");
        // a texture the user uploaded before, in a category of the user's library
        Directory.CreateDirectory(server.DataPath("users/1/files/1000001"));
        Directory.CreateDirectory(server.DataPath("catalog"));
        // A shipped image stands as the user's earlier upload, under the name the new lot
        // inherits.
        File.Copy(Path.Combine(images, "202.png"), server.DataPath("users/1/files/1000001/file_texture.png"));
        const string file = "https://catalog.telromex.example/files/users/1/1000001/file_texture.png";
        // One material lot, 1000001, listed by the category My textures, so the search for "tiles"
        // finds it and its card opens the editor.
        File.WriteAllText(server.DataPath("users/1/library.json"), "{\"checksum\":\"1\",\"categories\":[{\"id\":\"c1\",\"name\":\"My textures\",\"icon\":\"\","
            + "\"options\":\"\",\"hidden\":false,\"lotsId\":\"1000001\",\"shared\":false,\"categories\":[]}],\"lots\":[{\"id\":\"1000001\",\"ownership\":\"UID-1\","
            + "\"categories\":[],\"filters\":[],\"modifiers\":\"\",\"tags\":\"\",\"props\":\"type=Mate\",\"preview\":\"" + file + "\",\"planImageURL\":\"" + file + "\","
            + "\"fileModel\":\"\",\"caption\":\"tiles\",\"type\":\"material\",\"lotGroup\":\"Material\",\"typeOnPlan\":\"None\",\"size\":\"(1, 1, 1)\","
            + "\"color\":\"FFFFFF\",\"alpha\":255,\"lastModified\":1700000000000}]}");
        // The edited texture saved as new must get 1000002, the id checked below.
        File.WriteAllText(server.DataPath("catalog/next_lot_id.json"), "{\"next\":1000002}");   // the replacement's next id for users' lots
        // A minimal PDF. Only its bytes are compared, written as the page sent them.
        byte[] pdf = "%PDF-1.1\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[]/Count 0>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n"u8.ToArray();
        byte[] edited = File.ReadAllBytes(Path.Combine(images, "101.png"));
        string saved = Path.Combine(server.Dir, "saved");
        Directory.CreateDirectory(saved);

        // Each "file" line answers the next save dialog with that path. The search is pressed
        // twice, then typed into, and the second search ("tile") must list the new lot too.
        string output = server.RunHost(string.Join("\n",
            "wait 90",
            "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}",
            "web ScreenEntrySuccess",
            "web ScreenEntryClose true",
            "wait 120",
            "keydown LeftShift", "key M", "keyup LeftShift",                              // Shift+M: the store
            "web CloseStore true",
            "press ShopButton",
            "press TrialBlok/Button",
            "press OpenGallery",
            "press OpenDesignProject",
            "press BalanceButton",
            "web CabinetOpen",
            "press AssistantButton",
            "press TutorialButton",
            "web BalanceUpdate",
            "wait 20",
            "file " + Path.Combine(saved, "render.png"),
            "web GalleryDownloadImages [{\"original\":\"https://catalog.telromex.example/files/catalog/images/101.png\"}]",
            "wait 20",
            "file " + Path.Combine(saved, "plan.pdf"),
            "web GallerySavePDF \"data:application/pdf;filename=plan.pdf;base64," + Convert.ToBase64String(pdf) + "\"",
            "press SearchButton", "wait 5", "press SearchButton", "wait 5", "type tiles", "key Return", "wait 30",
            "press LotsListRoot/InfoButton",                                                  // the texture's card ...
            "wait 5",
            "press ColorCorrButton",                                                          // ... its colour correction: the page's editor
            "wait 20",
            "web ImageGallerySave {\"userTexture\":\"1\",\"image\":\"data:image/png;filename=texture.png;base64," + Convert.ToBase64String(edited) + "\",\"mode\":\"new\"}",
            "wait 30",
            "press resetSearchButton", "press SearchButton", "wait 5", "type tile", "key Return", "wait 30",
            "quit", "wait 30", "press Confirm", "wait 100", ""));   // the close flow sends the settings and statistics, then asks
        string log = server.Log;

        Assert.True(Called(output, "StoreOpen", "{}"), output);                                   // Shift+M, the shop button
        Assert.True(Called(output, "QuickStoreOpen", "\"tariffAlias\":\"proplus\""), output);          // the trial's button
        Assert.True(Called(output, "GalleryOpen", "\"projectId\""), output);
        Assert.True(Called(output, "DesignProjectOpen", "\"projectId\""), output);
        Assert.True(Called(output, "OpenCabinet", "\"page\":\"balance\""), output);                   // the balance button
        Assert.True(Called(output, "OpenCabinet", "\"page\":\"layouts\""), output);                   // the page's CabinetOpen
        Assert.True(Called(output, "OpenAssistant", "{}"), output);
        Assert.Contains("Application.OpenURL: https://telromex.example/en/help/videos/", output);     // the client config's tutorial link
        // IndexOf gives -1 when the line is missing, hence the check above zero.
        int balance = output.IndexOf("BalanceUpdate-> Start update goods.");                        // the goods re-read
        Assert.True(balance > 0, output);
        // The goods request must fall between BalanceUpdate's line and the gallery download, so
        // that it is the re-read BalanceUpdate started.
        Assert.Contains("Request to https://telromex.example/en/users/getgoods", output.Substring(balance, output.IndexOf("GalleryDownloadImages ") - balance));
        Assert.Equal(File.ReadAllBytes(Path.Combine(images, "101.png")), File.ReadAllBytes(Path.Combine(saved, "render.png")));   // the image downloaded
        Assert.Equal(pdf, File.ReadAllBytes(Path.Combine(saved, "plan.pdf")));                      // the PDF written
        Assert.True(Called(output, "ImageEditorOpen", "\"lotid\":\"1000001\"", "\"origin\":\"data:image/png;"), output);
        // The new lot keeps the original lot's file name, not the texture.png of the data URL.
        Assert.Equal(edited, File.ReadAllBytes(server.DataPath("users/1/files/1000002/file_texture.png")));   // the edited texture, a new lot ...
        // Two lots match "tile": the original one and the edited copy.
        Assert.Matches(@"q=tile count=12 offset=0\): 2 lots: .*1000002 tiles", log);                 // ... that the user's library lists
    }

    // The app's call to the page, as the page's stand-in prints it (the data's keys come in any order).
    static bool Called(string output, string method, params string[] parts)
    {
        // A match needs the method name at the start of the line and every part somewhere in it,
        // in any order.
        foreach (var line in output.Split('\n'))
            if (line.StartsWith("UI: UIInvokeFunction(\"" + method + "\"") && Array.TrueForAll(parts, line.Contains))
                return true;
        return false;
    }
}
