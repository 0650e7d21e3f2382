using System;
using System.IO;
using System.Linq;
using Xunit;

// Settings, from the start: in an open project with a wall of 2 m drawn, the user opens the settings panel (top
// panel's SettingsToggle), sets the units to feet (the wall's size labels turn to feet) and turns the grid off (project
// settings, kept in the project file), turns the navigation arrows on (a profile setting, sent to the server; the right
// arrow held moves the plan, so the same clicks draw a second wall further right) and the interface to its large size;
// the page switches the language to Russian and back, and the floor below's opacity is set. Started again with -lang=ru, the app speaks Russian, keeps the interface size,
// the project's units (its wall's labels in feet), the arrows and the opacity (read once the user's settings arrive, and not overwritten at close).
public class SettingsTests
{
    const string SignIn = "wait 120\n" +
        "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 120\n";
    const string Settings = "press UserBlok/SettingsToggle\nwait 2\n";
    /// <summary>
    /// Wall may use Draw declared below, since const order does not matter in C#.
    /// </summary>
    const string Wall = "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\n" + Draw;
    /// <summary>
    /// Both clicks are on the y = 270 row: 420 → 960 px is 540 px, 2 m, so the wall runs from x -2
    /// to 0.
    /// </summary>
    const string Draw = "key Alpha2\nwait 10\nmouse 420 270\nwait 3\nclick 420 270\nwait 15\nmouse 960 270\nwait 3\nclick 960 270\nwait 15\nkey Escape\nwait 10\n";
    /// <summary>
    /// 200 frames are given for the saves the close flow makes before the host ends.
    /// </summary>
    const string Quit = "quit\nwait 30\npress Confirm\nwait 200\n";   // the app's close flow (it saves the settings and the project)

    [Fact]
    public void SettingsChangeUnitsGridScaleAndLanguageAndAreKept()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");   // the page's cabinet creates the project

        string first = server.RunHost(SignIn + Wall + "text 2DWallSizes\n" + Settings +
            "text UnitsBlok\npress UnitsBlok/DropdownButton\nwait 2\npress Window/RootPanel\nwait 20\ntext UnitsBlok\ntext 2DWallSizes\n" +   // the first unit: feet
            "press ProjectBlok/Grid\nwait 20\npress CommonToggle\nwait 2\npress ArrowsBlok/RootElement\nwait 15\n" +   // the panel syncs every 0.2 s
            "press UserBlok/SettingsToggle\nwait 2\nmouse 148 540\nkeydown Mouse0\nwait 30\nkeyup Mouse0\nwait 2\n" + Draw +   // the right arrow held
            Settings + "press macScale/Button\nwait 20\n" +
            "web ChangeLanguage \"ru\"\nwait 10\ntext ScaleBlok\nweb ChangeLanguage \"en\"\nwait 10\n" +
            "press DownFloorAlphaInput\ntype 0.4\nkey Return\nwait 2\n" + Quit);   // the floor below's opacity
        Assert.Contains("TEXT UnitsBlok: Units | Meters", first);
        Assert.Contains("TEXT UnitsBlok: Units | Feet", first);
        Assert.Contains("TEXT 2DWallSizes: 2.00 | 2.00", first);                       // the wall's two sides, in metres
        // 2 m / 0.3048 = 6.56 ft.
        Assert.Contains("TEXT 2DWallSizes: 6.56 | 6.56", first);                       // then in feet
        Assert.Contains("UI: UIInvokeFunction(\"SetZoom\",2)", first);                  // the page's zoom follows the interface size
        Assert.Contains("TEXT ScaleBlok: Размер интерфейса | Обычный | Крупный", first);
        // The only save of this run, made at close, is expected as v1.
        string project = File.ReadAllText(server.DataPath("projects/1/v1.u3d"));         // saved by the close flow
        Assert.Contains("\"metricSystem\":0", project);
        Assert.Contains("\"showGrid\":false", project);
        var points = ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(server.DataPath("projects/1/v1.u3d"))).floors.Single().points;
        var xs = points.Select(p => p.Position.x).Order().ToArray();   // the second wall's clicks, on the plan moved about 4 m to the right
        // Sorted xs: the first wall at -2 and 0; the second wall starts beyond 1.5 and is 2 m
        // long.
        Assert.True(Math.Abs(xs[0] + 2f) < 0.01f && Math.Abs(xs[1]) < 0.01f && xs[2] > 1.5f && Math.Abs(xs[3] - xs[2] - 2f) < 0.01f, string.Join(" ", xs));
        string settings = File.ReadAllText(server.DataPath("users/1/settings.json"));
        Assert.Contains("`showNaviArrows`=true", settings);
        Assert.Contains("`downFloorAlpha`=0.4", settings);

        // The timeout and checkUpdate are spelt out so that "-lang=ru" reaches appArgs. There is
        // no "scratch" here, so the saved project is opened.
        string second = server.RunHost(SignIn + "wait 30\ntext 2DWallSizes\n" + Settings + "text ProjectBlok/UnitsBlok\ntext DownFloorAlphaInput\ntext NavigationArrows\n" + Quit, 90000, false, "-lang=ru");
        Assert.Contains("GET telromex.example/interfaces/?zoom=2 -> 200", server.Log);   // the interface size kept
        Assert.Contains("TEXT ProjectBlok/UnitsBlok: Единицы измерения | Футы", second);
        Assert.Contains("TEXT 2DWallSizes: 6.56 | 6.56", second);                      // the project opens in feet
        Assert.Contains("TEXT DownFloorAlphaInput: 0.40", second);                     // the profile's settings, read once signed in
        // The label exists only while the arrows are shown.
        Assert.Contains("TEXT NavigationArrows: ", second);                            // shown (hidden: no UI element of that name)
        settings = File.ReadAllText(server.DataPath("users/1/settings.json"));   // not overwritten at close
        Assert.Contains("`showNaviArrows`=true", settings);
        Assert.Contains("`downFloorAlpha`=0.4", settings);
    }
}
