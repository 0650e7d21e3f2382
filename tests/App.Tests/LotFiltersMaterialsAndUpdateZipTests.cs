using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static InProcess;

// Catalogue filters of lots, materials applied to surfaces, zips of the update path.
public class LotFiltersMaterialsAndUpdateZipTests
{
    static Hashtable Item(string id, string name, string alias = "", string related = "")
    {
        return new Hashtable { { "id", id }, { "name", name }, { "alias", alias }, { "relatedFilterId", related } };
    }

    // Two groups as the catalogue answers them: materials (5), and object types (7, the super type group).
    static void InitFilters()
    {
        FiltersManager.ClearGroups();
        ArrayList groups = new ArrayList
        {
            new Hashtable
            {
                { "id", 5 }, { "name", "Material" },
                { "items", new ArrayList { Item("10", "Wood"), Item("11", "Stone", related: "20") } }
            },
            new Hashtable
            {
                { "id", 7 }, { "name", "Type" }, { "hidden", true },
                { "items", new ArrayList { Item("20", "Floor", "floor"), Item("21", "Wall", "wall") } }
            }
        };
        Run(FiltersManager.Init(groups, 0, 7));
    }

    [Fact]
    public void LotGetsTheFiltersOfItsGroupsWithRelatedOnes()
    {
        InitFilters();
        Lot lot = new Lot(new Hashtable { { "id", "100" }, { "lastModified", 1L }, { "caption", "Tile" }, { "filters", "11" } });

        Assert.Equal(new[] { "11", "20" }, lot.filters);
        List<FilterGroup> groups = FiltersManager.GetLotFilters(lot);
        Assert.Equal(new[] { 5, 7 }, groups.ConvertAll(g => g.id));
        Assert.Equal("Stone", Assert.Single(groups[0].filters).name);
        Assert.True(groups[1].hidden);
        Assert.Equal("floor", FiltersManager.GetLotFilters(lot, 7).alias);
        Assert.Equal(7, FiltersManager.GetGroupId("20"));
        Assert.Equal(-1, FiltersManager.GetGroupId("999"));
    }

    [Fact]
    public void FiltersOfLotsAreFreshCopiesCheckedOnlyWhereAsked()
    {
        InitFilters();
        List<FilterGroup> first = FiltersManager.GetAllFiltersForLots(new List<string> { "10", "21" }, new List<string> { "21" });
        Assert.False(first[0].HasCheckedFilter);
        Assert.True(first[1].HasCheckedFilter);

        // checking a filter of one list does not check it in the catalogue's groups nor in the next list
        first[0].filters[0].check = true;
        List<FilterGroup> second = FiltersManager.GetAllFiltersForLots(new List<string> { "10" });
        Assert.False(second[0].HasCheckedFilter);
        Assert.False(FiltersManager.GetFilterGroupById(5).HasCheckedFilter);
        Assert.Null(FiltersManager.GetAllFiltersForLots(new List<string> { "999" }));
    }

    // The lots window (a lot element's template in its list) shows the lots its search finds.
    [Fact]
    public void LotsDisplayShowsTheLotsASearchFinds()
    {
        WithServer(null, (dir, data) =>
        {
            GameObject root = new GameObject("LotsDisplay"), ui = new GameObject("ui"), view = new GameObject("view"), list = new GameObject("list");
            root.SetActive(false);
            ui.transform.SetParent(root.transform);
            view.transform.SetParent(ui.transform);
            list.transform.SetParent(view.transform);
            LotElement template = new GameObject("LotElement").AddComponent<LotElement>();
            template.transform.SetParent(list.transform);
            template.myFavToggle = template.gameObject.AddComponent<UnityEngine.UI.Toggle>();
            template.myButt = template.gameObject.AddComponent<UnityEngine.UI.Button>();
            root.AddComponent<LotsDisplayGUI>().ui = ui;
            root.SetActive(true);

            LotElement[] shown = null;
            RunLive(LotsDisplayGUI.DisplayLots(new SearchLotsRequest(null, null, null, "Oslo", null), null, false, null, null, null, null, r => shown = r));
            Assert.Equal("101", Assert.Single(shown).myLot.id);
            Assert.True(ui.activeSelf);
            LotsDisplayGUI.Close();
            GameObject.Destroy(root);
        });
    }

    [Fact]
    public void CustomCategorySortsByDateAsTheServerAndFiltersWithoutSizes()
    {
        InitFilters();
        Category favs = new Category { Caption = "Favourites", isCustom = true };
        foreach (var (id, date, filter) in new[] { ("1", 1L, "10"), ("2", 3L, "11"), ("3", 2L, "10") })
            favs.lots.Add(new Lot(new Hashtable { { "id", id }, { "lastModified", date }, { "caption", "Lot " + id }, { "filters", filter }, { "size", "(0.5,0.8,0.5)" } }));
        CatalogObject catalog = new CatalogObject(new[] { "key" }, "https://catalog.telromex.example/api/v2.1");
        List<string> Found(SortingType sorting, List<string> filters)
        {
            List<string> ids = null;
            Run(catalog.FindLotsByCategory(favs, r => ids = r.lots.ConvertAll(l => l.id), null, 0, 0, sorting, filters));
            return ids;
        }

        Assert.Equal(new[] { "1", "3", "2" }, Found(SortingType.DateCreateAsc, null));   // oldest first
        Assert.Equal(new[] { "2", "3", "1" }, Found(SortingType.DateCreateDesc, null));  // newest first
        Assert.Equal(new[] { "1", "3" }, Found(SortingType.Unsorting, new List<string> { "10" }));   // a filter, no size bounds
    }

    [Fact]
    public void CatalogueFindsPrefixedIdsLocalLotsAndModifiersWithoutLibraries()
    {
        WithServer(null, (dir, data) =>
        {
            CatalogObject catalog = UGlobalParameters.CurrentUser.CatalogObject;
            List<string> ids = new List<string> { "u3d_101" };
            SearchLotsResult found = null;
            RunLive(catalog.FindLotsByIds(ids, r => found = r));
            Assert.Equal("101", Assert.Single(found.lots).id);   // the prefix stripped whole
            Assert.Equal("101", ids[0]);

            Category local = new Category { Caption = "Local", StorageMode = Category.LotStorageMode.LocalOnlyLots, Lib = new Library(), onlyThisLots = new List<string> { "104", "105" } };
            RunLive(catalog.FindLotsByCategory(local, r => found = r));   // the default count: all of them
            Assert.Equal(new[] { "105", "104" }, found.lots.ConvertAll(l => l.id));

            CatalogObject bare = new CatalogObject(catalog.AccessKeys, "https://catalog." + WWWHelper.urlServer + "/api/v2.1");
            RunLive(bare.Initialize(null, false));   // libraries not loaded
            Assert.True(bare.Initialized);
            Assert.Null(bare.FindCategoryByModificator("construction_view"));
        });
    }

    [Fact]
    public void MaterialSetterGUIAppliesChangedColorToTheClickedSurface()
    {
        GameObject go = new GameObject("wall part");
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        go.AddComponent<MeshFilter>();
        mr.sharedMaterial = new Material(Shader.Find("Standard")) { color = Color.white };
        MaterialSetter setter = go.AddComponent<MaterialSetter>();
        setter.confs.Add(new MeshMatConfig { id = "wall_1", subId = "wall_1", mr = mr, canBeColored = true });
        go.AddComponent<POPObjectPart>();
        MaterialSetterGUI msg = new GameObject("materials").AddComponent<MaterialSetterGUI>();
        MaterialSetterGUI.handler = msg;

        MaterialSetterGUI.ShowMaterialForGO(go);
        Assert.Same(go.GetComponent<POPObjectPart>(), MaterialSetterGUI.ClickedGO);
        ChangeMatContainer cmc = Assert.Single(msg.mats);
        Assert.Equal("wall_1", cmc.mmConfig.id);

        cmc.mod.AddColor("_Color", Color.red);
        msg.ApplyMatToGO(null, cmc);

        Assert.Same(cmc, msg.currentSurfs);
        Assert.Equal(Color.red, mr.SharedMaterialContainer().color);
        // the surfaces read again show the applied color
        msg.UpdateMats();
        Assert.Equal(Color.red, Assert.Single(msg.mats).mCol);
    }

    [Fact]
    public async System.Threading.Tasks.Task UpdateZipIsWrittenAndUnpackedByTheUpdater()
    {
        string dir = Path.Combine(Path.GetTempPath(), "updatezip_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string exe = Path.Combine(dir, "app.exe");
            string data = Path.Combine(dir, "data.bin");
            File.WriteAllText(exe, "new version");
            File.WriteAllBytes(data, new byte[] { 1, 2, 3, 250 });
            string zip = Path.Combine(dir, "update.zip");
            await FilesZip.ZipUtil.AddFilesToZipAsync(zip, new List<string> { exe, data, exe });

            string outDir = Path.Combine(dir, "out");
            var unzipper = new UpdateManager.Unzipper(zip, outDir);
            RunWaiting(unzipper.UnzipIE());

            Assert.False(unzipper.IsError);
            Assert.Equal("new version", File.ReadAllText(Path.Combine(outDir, "app.exe")));
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, File.ReadAllBytes(Path.Combine(outDir, "data.bin")));
            Assert.Equal(2, Directory.GetFiles(outDir).Length);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void BrokenUpdateZipIsReportedAsError()
    {
        string dir = Path.Combine(Path.GetTempPath(), "updatezip_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string zip = Path.Combine(dir, "update.zip");
            File.WriteAllText(zip, "not a zip");
            var unzipper = new UpdateManager.Unzipper(zip, Path.Combine(dir, "out"));
            RunWaiting(unzipper.UnzipIE());

            Assert.True(unzipper.IsDone);
            Assert.True(unzipper.IsError);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    // Steps the updater's coroutine the way frames would, waiting while it waits (WaitUntil the unzip task is done).
    static void RunWaiting(IEnumerator routine)
    {
        DateTime limit = DateTime.Now.AddSeconds(30);
        while (routine.MoveNext())
        {
            while (routine.Current is CustomYieldInstruction wait && wait.keepWaiting && DateTime.Now < limit)
                System.Threading.Thread.Sleep(10);
            Assert.True(DateTime.Now < limit, "unzip did not end");
        }
    }
}
