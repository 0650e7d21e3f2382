/*
 * Sends analytics and builds statistics strings. Catalog open events go to AnalitycsSender and
 * also become a dataLayer.push call, which runs as JavaScript in the main embedded browser once
 * the UI and the browser exist. Catalog close events go only to AnalitycsSender. The class keeps a
 * web client id and the installer file name in LocalPrefs, taking the id from the installer name,
 * and builds a platform description string. GetLotsUsedInProjectForStat walks the floors of a Flat
 * and gathers lot ids from its furniture, rooms, walls, doors, windows, roofs and contours into
 * one comma-separated string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class AnalyticsManager
{
    /// <summary>
    /// Semicolon-separated key:value pairs such as
    /// "platform:standalone;version:&lt;Application.version&gt;;lang:&lt;lang&gt;;os:&lt;operatingSystem&gt;_x64".
    /// The _x64 suffix is added whatever the reported operating system is.
    /// </summary>
    public static string PlatformDimension {
        get {
            return string.Format("platform:{0};version:{1};lang:{2};os:{3}",
                CApplication.IsWebPlayer ? "web" : "standalone",
                Application.version,
                UGlobalParameters.lang,
                SystemInfo.operatingSystem + "_x64");
        }
    }

    /// <summary>
    /// Stored in LocalPrefs under webgaclientid. TryInitGAFromInstallerName writes it only when the
    /// installer name reduces to a valid id.
    /// </summary>
    public static string Web_GA_ClientID {
        get { return LocalPrefs.GetString("webgaclientid"); }
        set { LocalPrefs.SetString("webgaclientid", value); }
    }

    /// <summary>
    /// Reads as no_file_name until TryInitGAFromInstallerName stores a name.
    /// </summary>
    public static string InstallerFileName {
        get { return LocalPrefs.GetString("installerfilename", "no_file_name"); }
        set { LocalPrefs.SetString("installerfilename", value); }
    }

    /// <summary>
    /// Reduces the installer file name to its client-id part and returns it, or returns null. The
    /// name is saved to InstallerFileName before any checks, so it is kept even when null is
    /// returned. Trace: "Setup_123.456-7.exe" gives the part "123.456-7.exe", then "123.456-7",
    /// then "123.456", which matches and is stored. "TelromexPC_424.exe" reduces to "424", which
    /// has no dot, so the method returns null.
    /// </summary>
    public static string TryInitGAFromInstallerName(string installerName) {
        // If GetFileName throws, a warning is logged and the unchanged string is used.
        try {
            installerName = Path.GetFileName(installerName); }
        catch(Exception e) {
            Debug.LogWarning("On try GetFileName from installer name '" + installerName + "', ex: " + e.Message); }
        InstallerFileName = installerName;

        Debug.Log("TryInitGAFromInstallerName: '" + installerName + "'");
        /* test will be like:
         *  TelromexSetup_test-gaid-4-7.exe
         *  TelromexPC_test-gaid-(423-424).pkg
         *  TelromexWEBSetup_test-gaid-3.exe
         *  TelromexPC_424.exe
         *  TelromexPC_440-bu-1444-ue2018.3.3.pkg
         *  TelromexPCSetup_RU-427-5.exe
         *  TelromexPCSetup_RU-427-5-1.exe
         */
        var nameParts = installerName.Split('_');
        // A name without an underscore returns null. Only the second underscore-separated part is
        // examined, and any later parts are ignored.
        if (nameParts.Length < 2)
            return null;
        // we need to get a name of plpl with cid-(number) or without
        // remouve ext and replace all spaces
        var clientIDinstaller = nameParts[1].Replace(".exe", "").Replace(".pkg", "").Replace(".msi", "").Replace(" ", "");
        // remoove (number) in ()
        clientIDinstaller = new Regex(@"\([^\(]*\)").Replace(clientIDinstaller, "");
        // remove -digit like
        clientIDinstaller = new Regex(@"\-\d+").Replace(clientIDinstaller, "");
        // this is clientID strin in installer
        // we need to validate clientID  if that is like "String int"
        // try parse to title clientID very simple
        var match = new Regex(@"^[0-9]*([.]{1})([0-9]*)+$").IsMatch(clientIDinstaller);
        // The pattern accepts only optional digits, exactly one dot, then optional digits. Before
        // this check, parenthesised groups such as "(423-424)" and dash-digit runs such as "-7"
        // have already been removed.
        if (match)
        {
            // as web clientID
            AnalyticsManager.Web_GA_ClientID = clientIDinstaller;
            Debug.Log("Set web ga clientId: " + clientIDinstaller);

        } else {
            clientIDinstaller = null;
        }
        return clientIDinstaller;

    }

    /// <summary>
    /// Null categories are ignored. The reported path is the full library and parent chain built by
    /// GetMyCategoryPath.
    /// </summary>
    public static void SendAnaliticEventsByOpen(Category cat) {
        if (cat == null) {
            return;
        }
        var catPath = GetMyCategoryPath(cat);

        SendAnaliticEventsByOpen(catPath);
    }



    /// <summary>
    /// A library is reported by its caption alone.
    /// </summary>
    public static void SendAnaliticEventsByOpen(Library lib) {
        if(lib == null)
            return;

        var catPath = lib.Caption;
        	
        SendAnaliticEventsByOpen(catPath);
    }

    public static void SendAnaliticEventsByOpen(IBaseCatalogStructure cat)
    {
        if(cat == null)
            return;
        
        // Anything that is not a Library is cast to Category to build the path.
        var catPath = cat is Library ? cat.Caption :  GetMyCategoryPath(cat as Category);
        	
        SendAnaliticEventsByOpen(catPath);
    }

    /// <summary>
    /// Records each open twice: as a uicatalog.category action, and as a project_event custom event
    /// with the project id as evParam2 and the path as evParam3.
    /// </summary>
    public static void SendAnaliticEventsByOpen(string path){
        DevDebug.Log("uicatalog.category: path " + path);
        AnalitycsSender.AddAction("uicatalog.category", path, true);
        CustomEvent("project_event", "uicatalog_category", UGlobalParameters.ProjectId, path, null);
    }

    /// <summary>
    /// Close events go only to AnalitycsSender, with the same path format that opens use.
    /// </summary>
    public static void SendAnalitycEvenClose(Category cat) {
        var catPath = GetMyCategoryPath(cat);
        AnalitycsSender.AddAction("uicatalog.closecatalog", catPath, true);
    }

    public static void SendAnalitycEvenClose(Library lib){
        var catPath = lib.Caption;
        AnalitycsSender.AddAction("uicatalog.closecatalog", catPath, true);
    }

    /// <summary>
    /// Prepends each ancestor's caption, then the library caption, separated by " / ". Example:
    /// library Kitchen, parent Chairs and category Wooden give "Kitchen / Chairs / Wooden".
    /// </summary>
    private static string GetMyCategoryPath(Category cat){
        StringBuilder sbCat = new StringBuilder();
        sbCat.Append(cat.Caption);

        Category par = cat.parent;

        while(par != null) {
            sbCat.Insert(0, par.Caption + " / ");
            par = par.parent;
        }

        if(cat.Lib != null)
            sbCat.Insert(0, cat.Lib.Caption + " / ");

        return sbCat.ToString();
    }

    #region Custom Events
    /// <summary>
    /// Builds a JavaScript object literal with single-quoted strings and queues it for
    /// dataLayer.push. An empty evName sends nothing. evParam1 is always written, as an empty
    /// string when null. evParam2 to evParam4 are left out when null or empty. UserID is appended
    /// unquoted, and only when a current user with an id exists.
    /// </summary>
    public static void CustomEvent(string evName, string evParam1 = null, string evParam2 = null, string evParam3 = null, string evParam4 = null)
    {
        if (string.IsNullOrEmpty(evName))
        {
            return;
        }

        var ep2 = string.IsNullOrEmpty(evParam2) ? "" : ",'evParam2':'" + EscapeJs(evParam2) + "'";
        var ep3 = string.IsNullOrEmpty(evParam3) ? "" : ",'evParam3':'" + EscapeJs(evParam3) + "'";
        var ep4 = string.IsNullOrEmpty(evParam4) ? "" : ",'evParam4':'" + EscapeJs(evParam4) + "'";

        var userVal = UGlobalParameters.CurrentUser != null && !string.IsNullOrEmpty(UGlobalParameters.CurrentUser.Id) ? ",'UserID':" + UGlobalParameters.CurrentUser.Id : "";

        CommonHelper.RunCoroutine(SendDatalayerPush("{'event':'ga4_Event','evName':'" + EscapeJs(evName) + "','evParam1':'" + EscapeJs(evParam1) + "'" + ep2 + ep3 + ep4 + userVal + "}"));
    }

    static string EscapeJs(string value)
    {
        // Backslashes are doubled first, so the backslashes added for quotes and line breaks are
        // not doubled again. Example: it's becomes it\'s. Null or empty input is returned
        // unchanged.
        return string.IsNullOrEmpty(value) ? value : value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
    }

    /// <summary>
    /// Waits one frame at a time until UIAPI reports that it is initialised and a main browser
    /// exists, then evaluates the push in that browser. Each event raised during startup waits in
    /// its own coroutine.
    /// </summary>
    static IEnumerator SendDatalayerPush(string data)
    {
        while (!UIAPI.Inited)
        {
            yield return null;
        }

        while (BrowserAPI.MainBrowser == null)
        {
            yield return null;
        }

        BrowserAPI.MainBrowser.EvalJS("dataLayer.push (" + data + ")");
    }
    /// <summary>
    /// The page path is /#&lt;lang&gt;/&lt;value&gt;; for example, lang en and value catalog give
    /// /#en/catalog. The language is inserted without escaping.
    /// </summary>
    public static void CustomPage(string pagePathValue, string pageTitle)
    {
        CommonHelper.RunCoroutine(SendDatalayerPush("{'event': 'Pageview','pagePath': '/#" + UGlobalParameters.lang + "/" + EscapeJs(pagePathValue) + "','pageTitle': '" + EscapeJs(pageTitle) + "'}"));
    }
    #endregion

    /// <summary>
    /// Returns null when the flat or its floor list is missing. Otherwise it returns the collected
    /// ids joined by commas, or an empty string when nothing was collected. Each floor is scanned
    /// in this order: furniture, rooms, walls, roofs, contours, then advcontours. Every candidate
    /// id, including null, is passed to AddIfNotContains.
    /// </summary>
    public static string GetLotsUsedInProjectForStat(Flat flat)
    {
        if (flat == null || flat.floors == null)
        {
            return null;
        }

        List<string> _list = new List<string>();

        foreach (var floor in flat.floors) {
            CollectFurnitures(floor.furnitures, ref _list);
            CollectRooms(floor.rooms, ref _list);
            CollectWalls(floor.walls, ref _list);
            CollectRoofs(floor.roofs, ref _list);
            CollectContours(floor.contours, ref _list);
            CollectAdvContours(floor.advcontours, ref _list);
        }

        return string.Join(',', _list);
    }

    #region  GetLotsUsedInProjectHelper
    /// <summary>
    /// Furniture inside a group that has a lot is reported by the group's lot id instead of its
    /// own.
    /// </summary>
    static void CollectFurnitures(List<FurnitureControl> furnitures, ref List<string> list)
    {
        if (furnitures == null)
        {
            return;
        }

        foreach (var furn in furnitures)
        {
            GroupControl group;
            if (InLotedGroup(furn, out group))
            {
                list.AddIfNotContains(group.lot?.id);
            }
            else
            {
                list.AddIfNotContains(furn.lot?.id);
            }
        }
    }
    static void CollectRooms(List<Room> rooms, ref List<string> list)
    {
        if (rooms == null)
        {
            return;
        }

        foreach (var room in rooms)
        {
            foreach(var mMaterial in room._matsOfFurniture)
            {
                // Plinth material slots are skipped here. The plinth lots are taken from plinthLot
                // and plinthCeilLot after the loop.
                if (mMaterial.Key.Contains("plinth")) continue;
                list.AddIfNotContains(mMaterial.Value?.lot?.id);

                // A slot may carry a pattern option named s_Pattern_ followed by the slot key. The
                // materials of that pattern are collected as well.
                if (room.HasOption("s_Pattern_" + mMaterial.Key))
                {
                    CollectPattern(room.GetOptionH("s_Pattern_" + mMaterial.Key), list);
                }
            }

            list.AddIfNotContains(room.plinthLot?.id);
            list.AddIfNotContains(room.plinthCeilLot?.id);
        }
    }
    static void CollectWalls(List<UFWallsPlan> walls, ref List<string> list)
    {
        if (walls == null)
        {
            return;
        }
        
        foreach (var wall in walls)
        {
            foreach(var mMaterial in wall._matsOfFurniture)
            {
                list.AddIfNotContains(mMaterial.Value?.lot?.id);

                if (wall.HasOption("s_Pattern_" + mMaterial.Key))
                {
                    CollectPattern(wall.GetOptionH("s_Pattern_" + mMaterial.Key), list);
                }
            }
            
            // The doors and windows of each wall add their own lots.
            foreach(var door in wall.Doors)
            {
                list.AddIfNotContains(door.lot?.id);
            }
            foreach(var win in wall.Windows)
            {
                list.AddIfNotContains(win.lot?.id);
            }
        }
    }
    static void CollectRoofs(List<RoofObject> roofs, ref List<string> list)
    {
        if (roofs == null)
        {
            return;
        }

        foreach (var roof in roofs)
        {
            list.AddIfNotContains(roof?.lot?.id);
        }
    }
    static void CollectContours(List<ContourControl> contours, ref List<string> list)
    {
        if (contours == null)
        {
            return;
        }

        foreach (var contour in contours)
        {
            list.AddIfNotContains(contour?.lot?.id);
        }
    }
    static void CollectAdvContours(List<AdvContour> contours, ref List<string> list)
    {
        if (contours == null)
        {
            return;
        }

        foreach (var contour in contours)
        {
            list.AddIfNotContains(contour?.lot?.id);
        }
    }

    /// <summary>
    /// Returns true only when the object belongs to a group and that group has a lot. The out
    /// parameter receives the group in every case.
    /// </summary>
    static bool InLotedGroup(POPObject furn, out GroupControl group)
    {
        group = furn.myGroup;
        return group != null && group.lot != null;
    }

    /// <summary>
    /// A hashtable counts as a pattern only when it has both a materials array and a tilesArea
    /// table. Each entry in the materials array is turned into an FSMaterial, and its lotId is
    /// collected.
    /// </summary>
    static void CollectPattern(Hashtable _ht, List<string> list)
    {
        if (_ht == null)
        {
            return;
        }

        ArrayList listMaterials = CUtility.TryGetArray(_ht, "materials");
        if (listMaterials != null)
        {
            // we need check if this is a pattern
            var indexesOnTiles = CUtility.TryGetHash(_ht, "tilesArea");
            if (indexesOnTiles == null)
            {
                return;
            }

            foreach (Hashtable matHash in listMaterials)
            {
                var mat = new FSMaterial(matHash);
                list.AddIfNotContains(mat?.lotId);
            }
        }
    }
    #endregion
}
