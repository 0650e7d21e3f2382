using System.IO;
using Xunit;

// The catalogue, from the start: the host with the server replacement's catalogue, signed in through the page's
// calls; the left catalogue's buttons, the search field and the file dialog as a user works them.
public class CatalogTests
{
    /// <summary>
    /// The page's calls sign in as anna, whose settings, library and stats the server then keeps
    /// under users/1, which is where the asserts read them.
    /// </summary>
    const string SignIn = "wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n"
        + "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 180\n";
    /// <summary>
    /// Quitting asks to be confirmed, so Confirm is pressed after it.
    /// </summary>
    const string Quit = "quit\nwait 30\npress Confirm\nwait 100\n";

    [Fact]
    public void CatalogueListsSearchesKeepsAFavouriteAndTheUploadedTexture()
    {
        using var server = ServerAndHost.Start();
        // The file dialog is given a copy under the server's folder. Its name without the
        // extension, tiles, becomes the lot's caption and the word the second run searches for.
        string texture = Path.Combine(server.Dir, "tiles.png");
        File.Copy(Path.Combine(Path.GetDirectoryName(typeof(Telromex.Server.Program).Assembly.Location), "data", "catalog", "images", "202.png"), texture);

        string first = server.RunHost(SignIn
            + "press CatButton\nwait 30\n"                                                     // the main library's first category
            + "press SearchButton\nwait 5\npress SearchButton\nwait 5\ntype Oslo\nkey Return\nwait 30\n"
            + "press FavButton\nwait 5\n"                                                      // the lot found, to the favourites
            + "press resetSearchButton\npress SearchButton\nwait 5\ntype chair\nkey Return\nwait 30\n"
            + "click 100 1060\nwait 10\ntext FiltersContainer\nclick 367 972\nwait 30\nclick 367 940\nwait 30\npress FiltersContainer/close-main\nwait 5\ntext FiltersContainer\n"   // the search list's filters beside it: a type and a colour clicked, closed
            + "press resetSearchButton\npress SearchButton\nwait 5\ntype Sputnik\nkey Return\nwait 30\n"
            + "press UserCatButton\nwait 10\npress add-category-button\nwait 5\ntype My textures\nkey Return\nwait 30\n"
            + "press AddButton\nwait 5\npress AddTextureButton\nwait 5\nfile " + texture + "\npress FromDisk\nwait 60\n"
            + Quit);
        // Only the server's log shows each request and the lots it answered with.
        string log = server.Log;

        Assert.Contains("'evParam3':'Catalogue / Construction'", first);                   // the category opened ...
        Assert.Contains("categories[0]=11): 1 lots: 111 Interior door", log);              // ... lists its categories' lots
        Assert.Contains("categories[0]=12): 1 lots: 121 Window two-pane", log);
        Assert.Contains("q=Oslo count=12 offset=0): 1 lots: 101 Sofa Oslo", log);           // the text search finds the lot by name ...
        Assert.Contains("GET catalog.telromex.example/files/catalog/images/101.png -> 200", log);   // ... and lists it
        Assert.Contains("TEXT FiltersContainer: filters | Width | m | m | Height | m | m | Length | m | m | Object type | Furniture | Lighting | Type | Armchair | Chair | Colour | White | Brown", first);   // the filters toggle opens the found lots' filters ...
        Assert.Contains("q=chair count=12 offset=0): 3 lots: 102 Armchair Bergen, 104 Chair Malmo, 105 Chair Visby", log);
        // The clicked type adds filters[0]=13 and the size ranges to the same query, and q stays
        // chair.
        Assert.Contains("filters[0]=13 q=chair size[x][min]=0.45 size[y][min]=0.85 size[z][min]=0.5 size[x][max]=0.9 size[y][max]=0.9 size[z][max]=0.9 count=12 offset=0): 2 lots: 104 Chair Malmo, 105 Chair Visby", log);   // ... the type clicked narrows the search ...
        Assert.Contains("filters[0]=13 filters[1]=20 q=chair size[x][min]=0.45 size[y][min]=0.85 size[z][min]=0.5 size[x][max]=0.9 size[y][max]=0.9 size[z][max]=0.9 count=12 offset=0): 1 lots: 105 Chair Visby", log);   // ... the colour clicked narrows it again ...
        Assert.Contains("TEXT FiltersContainer: \n", first);                                 // ... and the list's close button closes it
        Assert.Contains("\"act\":\"uicatalog.showfilters\"", File.ReadAllText(server.DataPath("users/1/stat.jsonl")));
        // A new search after the reset keeps both filters: the reset changed the text, not the
        // filters.
        Assert.Contains("filters[0]=13 filters[1]=20 q=Sputnik size[x][min]=0.45 size[y][min]=0.85 size[z][min]=0.5 size[x][max]=0.9 size[y][max]=0.9 size[z][max]=0.9 count=12 offset=0): 0 lots", log);   // an unknown word finds none (the filters kept)
        Assert.Contains("\"favourite_lots_ids\":\"101\"", File.ReadAllText(server.DataPath("users/1/settings.json")));
        Assert.Contains("POST telromex.example/en/libraries/editlot/ -> 200", log);         // the texture uploaded ...
        string library = File.ReadAllText(server.DataPath("users/1/library.json"));
        // 1000001 is the uploaded texture's lot id. The second run finds the same id in the user
        // library and in the search.
        Assert.Contains("\"name\":\"My textures\",\"icon\":\"\",\"options\":\"\",\"hidden\":false,\"lotsId\":\"1000001\"", library);   // ... into the new category
        Assert.Contains("\"caption\":\"tiles\",\"type\":\"material\"", library);

        // The log keeps growing across runs. Cutting it at this length leaves only the second
        // run's requests, so the image GET below cannot match the first run's.
        int before = log.Length;
        server.CreateProject();   // anna's project 1, for a chair and the objects list
        string second = server.RunHost(SignIn + "press FavsButton\nwait 30\n"
            + "press SearchButton\nwait 5\npress SearchButton\nwait 5\ntype tiles\nkey Return\nwait 30\n"
            + "web OpenProject \"1\"\nwait 120\nweb ProjectAction \"scratch\"\nweb CloseProjects true\nwait 10\n"
            + "press resetSearchButton\npress SearchButton\nwait 5\ntype Malmo\nkey Return\nwait 30\n"
            + "mouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse 960 540\nwait 10\nkeyup Mouse0\nwait 60\ntext RightWindowsParent\n"   // the chair placed, its settings
            + "press ObjectsButton\nwait 10\nclick 100 1060\nwait 10\ntext FiltersBlok\n"   // the objects list's filters: its first type off and on again
            + "press FiltersBlok/RootElement\nwait 5\ntext ObjsListRoot\npress FiltersBlok/RootElement\nwait 5\ntext ObjsListRoot\n"
            + "press FiltersBlok/close-main\nwait 5\ntext FiltersBlok\n" + Quit);
        log = server.Log.Substring(before);

        // The favourite is fetched by the id kept in settings.json, so it outlived the host's
        // restart.
        Assert.Contains("(id[0]=101 disregard_price=1 disregard_structure=1 disregard_ownership=1): 1 lots: 101 Sofa Oslo", log);   // the favourite, after the restart
        Assert.Contains("'evParam3':'Favourites'", second);                                // the favourites opened ...
        Assert.Contains("GET catalog.telromex.example/files/catalog/images/101.png -> 200", log);   // ... list it
        Assert.Contains("\"textures\":[\"1000001\"]", second);                             // the user library holds the texture ...
        Assert.Contains("q=tiles count=12 offset=0): 1 lots: 1000001 tiles", log);          // ... and the search lists it with its picture
        Assert.Contains("GET catalog.telromex.example/files/users/1/1000001/file_texture.png -> 200", log);
        Assert.Contains("| Chair Malmo | Nordwood | Sizes | Width | m | Height | m | Length | m |", second);   // the chair's settings, their captions in words
        Assert.Contains("TEXT FiltersBlok: filters | hide show all types | Furniture | Lighting\n", second);   // the objects list's type filters ...
        Assert.Contains("TEXT ObjsListRoot: no_room\nTEXT ObjsListRoot: no_room | Chair Malmo\n", second);   // ... the chair's type off and on again
        Assert.Contains("TEXT FiltersBlok: \n", second);                                     // ... closed
    }
}
