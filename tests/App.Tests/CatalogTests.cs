using System.IO;
using Xunit;

// Job 17, the catalogue, from the start: the host with the server replacement's catalogue, signed in through the page's
// calls; the left catalogue's buttons, the search field and the file dialog as a user works them.
public class CatalogTests
{
    const string SignIn = "wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n"
        + "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 180\n";
    const string Quit = "quit\nwait 30\npress Confirm\nwait 100\n";

    [Fact]
    public void CatalogueListsSearchesKeepsAFavouriteAndTheUploadedTexture()
    {
        using var server = ServerAndHost.Start();
        string texture = Path.Combine(server.Dir, "tiles.png");
        File.Copy(Path.Combine(Path.GetDirectoryName(typeof(Telromex.Server.Program).Assembly.Location), "data", "catalog", "images", "202.png"), texture);

        string first = server.RunHost(SignIn
            + "press CatButton\nwait 30\n"                                                     // the main library's first category
            + "press SearchButton\nwait 5\npress SearchButton\nwait 5\ntype Oslo\nkey Return\nwait 30\n"
            + "press FavButton\nwait 5\n"                                                      // the lot found, to the favourites
            + "click 100 1060\nwait 10\ntext FiltersContainer\npress FiltersContainer/Graphic\nwait 30\npress FiltersContainer/close-main\nwait 5\ntext FiltersContainer\n"   // the search list's filters: one chosen, closed
            + "press resetSearchButton\npress SearchButton\nwait 5\ntype Sputnik\nkey Return\nwait 30\n"
            + "press UserCatButton\nwait 10\npress add-category-button\nwait 5\ntype My textures\nkey Return\nwait 30\n"
            + "press AddButton\nwait 5\npress AddTextureButton\nwait 5\nfile " + texture + "\npress FromDisk\nwait 60\n"
            + Quit);
        string log = server.Log;

        Assert.Contains("'evParam3':'Catalogue / Construction'", first);                   // the category opened ...
        Assert.Contains("categories[0]=11): 1 lots: 111 Interior door", log);              // ... lists its categories' lots
        Assert.Contains("categories[0]=12): 1 lots: 121 Window two-pane", log);
        Assert.Contains("q=Oslo count=12 offset=0): 1 lots: 101 Sofa Oslo", log);           // the text search finds the lot by name ...
        Assert.Contains("GET catalog.telromex.example/files/catalog/images/101.png -> 200", log);   // ... and lists it
        Assert.Contains("TEXT FiltersContainer: filters | Type | Sofa | Colour | Grey", first);   // the filters toggle opens the found lots' filters ...
        Assert.Contains("filters[0]=10 q=Oslo", log);                                        // ... the type chosen narrows the search ...
        Assert.Contains("TEXT FiltersContainer: \n", first);                                 // ... and the list's close button closes it
        Assert.Contains("\"act\":\"uicatalog.showfilters\"", File.ReadAllText(server.DataPath("users/1/stat.jsonl")));
        Assert.Contains("q=Sputnik size[x][min]=2 size[y][min]=0.8 size[z][min]=0.9 size[x][max]=2 size[y][max]=0.8 size[z][max]=0.9 count=12 offset=0): 0 lots", log);   // an unknown word finds none
        Assert.Contains("\"favourite_lots_ids\":\"101\"", File.ReadAllText(server.DataPath("users/1/settings.json")));
        Assert.Contains("POST telromex.example/en/libraries/editlot/ -> 200", log);         // the texture uploaded ...
        string library = File.ReadAllText(server.DataPath("users/1/library.json"));
        Assert.Contains("\"name\":\"My textures\",\"icon\":\"\",\"options\":\"\",\"hidden\":false,\"lotsId\":\"1000001\"", library);   // ... into the new category
        Assert.Contains("\"caption\":\"tiles\",\"type\":\"material\"", library);

        int before = log.Length;
        string second = server.RunHost(SignIn + "press FavsButton\nwait 30\n"
            + "press SearchButton\nwait 5\npress SearchButton\nwait 5\ntype tiles\nkey Return\nwait 30\n"
            + "press ObjectsButton\nwait 10\nclick 100 1060\nwait 10\ntext FiltersBlok\npress FiltersBlok/close-main\nwait 5\ntext FiltersBlok\n" + Quit);   // the objects list's
        log = server.Log.Substring(before);

        Assert.Contains("(id[0]=101 disregard_price=1 disregard_structure=1 disregard_ownership=1): 1 lots: 101 Sofa Oslo", log);   // the favourite, after the restart
        Assert.Contains("'evParam3':'Favourites'", second);                                // the favourites opened ...
        Assert.Contains("GET catalog.telromex.example/files/catalog/images/101.png -> 200", log);   // ... list it
        Assert.Contains("\"textures\":[\"1000001\"]", second);                             // the user library holds the texture ...
        Assert.Contains("q=tiles count=12 offset=0): 1 lots: 1000001 tiles", log);          // ... and the search lists it with its picture
        Assert.Contains("GET catalog.telromex.example/files/users/1/1000001/file_texture.png -> 200", log);
        Assert.Contains("TEXT FiltersBlok: filters | hide show all types\nTEXT FiltersBlok: \n", second);   // the objects list's filters, opened and closed
    }
}
