using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

// Lights, the sun and the environment, from the start. In a new project the user drops the catalogue's Point light
// on the plan, sets its power and colour (its temperature) in its panel and switches it off with Ctrl+Shift+O; opens the
// sun's panel (Shift+L), drags its altitude handle and types an hour, which turn the sun; picks the replacement's lighting
// preset, then the user's own settings again (the dragged altitude), types noon, presses on the intensity slider and types the north;
// in 3D opens the environments (the top panel's PanoToggle) and picks the catalogue's panorama, built around the house;
// saves, and the project opened again keeps all of it.
// The host runs in this process (CamerasTests.App), so the test reads the scene where the app logs nothing of it.
public class LightsTests
{
    [Fact]
    public void LightSunAndEnvironmentAreSetAndKept()
    {
        using var app = new CamerasTests.App(null);
        File.WriteAllText(app.DataPath("promo.json"), "[{\"id\":5,\"alias\":\"evening\",\"group\":\"lighting_presets\",\"caption\":\"Evening\"," +
            "\"data\":{\"altitude\":10,\"sunIntensity\":0.1,\"envIntensity\":0.05,\"addIntensity\":0}}]");
        app.Run("wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
            "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 120\n" +
            "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\n" +
            "press SearchButton\nwait 5\npress SearchButton\nwait 5\ntype Point\nkey Return\nwait 30\n" +          // the lot found ...
            "mouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse 960 540\nwait 10\nkeyup Mouse0\nwait 60\ntext RightWindowsParent\n" +   // ... dropped on the plan
            "press IntensityBlok/units\nwait 2\ntype 1500\nkey Return\nwait 5\n" +
            "press TemperatureBlok/units\nwait 2\ntype 3000\nkey Return\nwait 5\n" +
            "keydown LeftControl\nkeydown LeftShift\nkey O\nkeyup LeftShift\nkeyup LeftControl\nwait 5\n");
        dynamic light = app.Static("ProjectsManager", "CurrentFlat").currentFloor.lightSources[0];
        Assert.Contains("TEXT RightWindowsParent: Light source | Replace | Point light", app.Log);   // its settings' caption: its group's word
        Assert.Equal(1500f, (float)light.LightSettingsData.Intensity);
        Assert.Equal(3000, (int)light.LightSettingsData.Temperature);
        Assert.True((float)light.LightSettingsData.LightColor.b < 0.8f, app.Log);   // warm: less blue
        Assert.False((bool)light.GetOptionEnableLight(true, ""));
        dynamic module = app.Static("UGlobalParameters", "handler").planObjectGUI.lightsourceModule;   // the old settings window's light module:
        object warm = light.LightSettingsData.LightColor;
        module.SetObject(light, null, true);
        module.OnLightSourceKelvinStringChange("5000");                                                  // a temperature typed into its field
        Assert.NotEqual(warm, (object)light.LightSettingsData.LightColor);
        Assert.Equal((object)light.LightSettingsData.LightColor, (object)module.lightSourceColor.color);   // its preview shows the typed one

        dynamic sun = app.Static("URGui", "handler").sunLight.transform;
        app.Run("keydown LeftShift\nkey L\nkeyup LeftShift\nwait 5\n");
        (float, float, float) before = app.Position(sun, "forward");
        app.Run("mouse 1729 820\nkeydown Mouse0\nwait 1\nmouse 1720 790\nwait 1\nkeyup Mouse0\nwait 1\n" +   // the altitude handle (53.6°) to 45°
            "mouse 1720 870\nkeydown Mouse0\nwait 1\nmouse 1820 920\nwait 1\nkeyup Mouse0\nwait 1\n");   // the azimuth's from south to east
        dynamic flat = app.Static("ProjectsManager", "CurrentFlat");
        Assert.Equal(45f, (float)flat.sunRot.x, 1f);
        Assert.Equal(-90f, (float)flat.sunRot.y, 1f);
        Assert.NotEqual(before, app.Position(sun, "forward"));
        before = app.Position(sun, "forward");
        app.Run("press Hour\nwait 2\ntype 8\nkey Return\nwait 5\n");
        (float, float, float) morning = app.Position(sun, "forward");
        app.Run("press Minute\nwait 2\npress Hour\nwait 2\ntype 17\nkey Return\nwait 5\n");
        (float, float, float) evening = app.Position(sun, "forward");
        Assert.True(morning != before && evening != morning, before + " " + morning + " " + evening);
        Assert.False((bool)app.Static("URGui", "handler").sunGUI.envIntensityBlok.activeSelf);   // a paid block: hidden on the free tariff
        app.Run("press Preset(Clone)\nwait 1\n");
        Assert.Equal("evening", (string)flat.GetOption("sunPresetAlias", ""));
        Assert.Equal(10f, (float)flat.sunRot.x, 0.01f);
        Assert.Equal(0.1f, (float)flat.sunIntensity);
        app.Run("press Custom\nwait 1\n");
        Assert.Equal(45f, (float)flat.sunRot.x, 1f);   // the user's own: the dragged altitude
        app.Run("press Hour\nwait 2\ntype 12\nkey Return\nwait 5\nclick 1770 590\nwait 1\npress North\nwait 1\ntype 90\nkey Return\nwait 1\n");   // the slider at 3/4
        (float, float, float) noon = app.Position(sun, "forward");
        Assert.Equal(0, (System.Math.Asin(-noon.Item2) * 180 / System.Math.PI - (float)flat.sunRot.x + 540) % 360 - 180, 1f);   // the flat's sun is the typed hour's (round the circle: in December noon's sun may stand below the horizon, 359°), and so are the user's settings
        Assert.Equal(0, ((float)flat.sunRot.x - (float)flat.GetOption("userSunPreset")["altitude"] + 540) % 360 - 180, 0.01f);   // the same angle, round the circle
        Assert.Equal(0.75f, (float)flat.sunIntensity);
        Assert.Equal(0.75f, (float)flat.GetOption("userSunPreset")["sunIntensity"]);   // the user's own settings, which the panel opened again applies
        Assert.Equal(90f, (float)flat.northDir);

        app.Run("web SetView \"3d\"\nwait 90\npress RenderBlok/PanoToggle\nwait 30\npress PanoramaCard(Clone)\nwait 60\n");
        dynamic pano = app.Static("ProjectsManager", "CurrentFlat").environments[0];
        Assert.Equal("Countryside", (string)pano.caption);
        Assert.Equal("241", (string)pano.GetMatWithId("environment").lot.id);
        Assert.True((bool)pano.instanceGO.activeInHierarchy);

        using (var http = new HttpClient())   // the page's cabinet creates a second project: the user opens it, then the first again
        {
            var create = new HttpRequestMessage(HttpMethod.Post, app.Url + "/en/projects/create/") { Content = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("name", "Other") }) };
            create.Headers.Host = "telromex.example";
            create.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "anna");
            http.Send(create).EnsureSuccessStatusCode();
        }
        app.Run("keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 120\n" +
            "web OpenProject \"2\"\nwait 150\nweb OpenProject \"1\"\nwait 150\nweb SetView \"3d\"\nwait 90\n");
        flat = app.Static("ProjectsManager", "CurrentFlat");
        Assert.Contains("Start load project 'https://telromex.example/files/projects/1/v1.u3d'", app.Log);
        light = flat.currentFloor.lightSources[0];
        Assert.Equal(1500f, (float)light.LightSettingsData.Intensity);
        Assert.False((bool)light.GetOptionEnableLight(true, ""));
        Assert.Equal(12, (int)flat.dateInfo.hour);
        Assert.Equal(noon, app.Position(sun, "forward"));   // the sun where the typed hour put it
        Assert.Equal(0.75f, (float)flat.sunIntensity);
        Assert.Equal(90f, (float)flat.northDir);
        pano = flat.environments[0];
        Assert.Equal("241", (string)pano.GetMatWithId("environment").lot.id);
        Assert.NotNull((object)pano.instanceGO);
        Assert.Equal("Environment material_donotdelete", (string)app.Static("UnityEngine.RenderSettings", "skybox").name);   // the sky box of /environments/
    }
}
