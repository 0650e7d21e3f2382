using System.IO;
using System.Text.Json.Nodes;
using Xunit;

// Notifications, from the start: a notification held by the server replacement is listed after the app's poll and marked read
// when the user opens the list; the feedback form's bug report lands with the log, not while its subject is empty; the
// release notes of the version are asked of the page after the update check, on a home an earlier version left. Behind a
// paid tariff (DailyAdvice waits for the tariff's options, which the free tariff has none of), the promo banner of the
// replacement's promo.json shows, its button and close button work, and the support button opens the support_url info point;
// the About buttons and Shift+R (renders off) ask the page for their info banners without an exception.
public class NotificationsTests
{
    [Fact]
    public void NotificationIsListedAndReadBugReportLandsWithTheLogReleaseNotesAreAsked()
    {
        using var server = ServerAndHost.Start();
        Directory.CreateDirectory(server.DataPath("users/1"));   // anna, the first user to sign in
        // One unread notification, id 7. After the list is opened, lastReadedNotis must hold this
        // id.
        File.WriteAllText(server.DataPath("users/1/events.json"),
            "[{\"id\":7,\"created\":1700000000,\"type\":0,\"data\":{\"caption\":\"The walls of your flat are checked\",\"link\":\"https://telromex.example/cabinet/\"}}]");
        string prefs = Path.Combine(server.Dir, "home/config/Telromex/Telromex");   // the prefs of the version before the update
        Directory.CreateDirectory(prefs);
        // The earlier version's cache and its release notes marked seen, so only the notes of
        // 1.0.0 are asked.
        File.WriteAllText(Path.Combine(prefs, "prefs.dat"), "{\"cacheVersion\":\"0.9.0\",\"language\":\"en\",\"whatsnew0.9.0\":1}");
        string signIn = string.Join("\n",
            "wait 120",
            "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}",
            "web ScreenEntrySuccess",
            "web ScreenEntryClose true",
            "wait 120", "");   // the user, the catalogue, the first poll and the release notes check

        // checkUpdate is on because the release notes are asked only after the update check.
        string output = server.RunHost(signIn + string.Join("\n",
            "press NotificationButton",
            "press FeedbackButton",
            "wait 1",
            "click 960 540",   // the message
            "type After undo the kitchen walls vanish.",
            "wait 1",
            "press SendButton",   // the subject is empty: the button is disabled
            "click 960 640",   // the subject
            "type Walls vanish",
            "key Return",
            "press SendButton",
            "wait 30",
            "web ApplicationLogout",   // the settings are saved
            "wait 30", ""), checkUpdate: true);

        Assert.Contains("\"caption\":\"The walls of your flat are checked\"", output);   // the poll's answer
        Assert.Contains("Has 1 new notices", output);
        // Written at logout, so this holds only if the logout in the input ran.
        Assert.Contains("\"lastReadedNotis\":\"7\"", File.ReadAllText(server.DataPath("users/1/settings.json")));   // read
        Assert.Contains("UI: UIInvokeFunction(\"ShowBanner\",{\"groups\":[\"whatsnew1.0.0\"]})", output);
        var reports = Directory.GetDirectories(server.DataPath("bugreports"));
        Assert.Single(reports);   // the press with the subject empty sent nothing
        string report = File.ReadAllText(Path.Combine(reports[0], "report.json"));
        Assert.Contains("\"subject\":\"Feedback_from_standalone: Walls vanish\"", report);
        Assert.Contains("\"message\":\"After undo the kitchen walls vanish.\"", report);
        Assert.Contains("Telromex v1.0.0", File.ReadAllText(Path.Combine(reports[0], "log.txt")));   // the app's log attached
        Assert.Contains("bugreport result: {\"success\":true}", output);

        // started again: the notification read is not listed again, the release notes were asked once for this version
        output = server.RunHost(signIn + "web ApplicationLogout\nwait 30\n", checkUpdate: true);
        // On the second run the poll starts from the id read last, so nothing is new.
        Assert.Contains("last_id : 7", output);
        Assert.DoesNotContain("new notices", output);
        // whatsnew1.0.0 was stored as seen at the first run's logout.
        Assert.Contains("All whatsnew already viewed.", output);
    }

    [Fact]
    public void PromoBannerShowsAndClosesSupportOpensItsInfoPointAboutButtonsShowTheirBanners()
    {
        // Tariff alias pro matches the banner's fortariff_pro tag. Renders off makes Shift+R ask
        // for the locked.canCreateRender banner.
        using var app = new CamerasTests.App(new JsonObject { ["alias"] = "pro", ["options"] = new JsonObject { ["editor.canCreateRender"] = false } });
        // Two entries: a banner for this tariff, and the support_url info point the support button
        // opens.
        File.WriteAllText(app.DataPath("promo.json"), "[{\"id\":1,\"alias\":\"spring\",\"group\":\"banners\",\"tags\":[\"fortariff_pro\"]," +
            "\"image\":\"https://catalog.telromex.example/files/catalog/images/101.png\",\"url\":\"https://shop.example/spring\",\"button_title\":\"Spring sale\"}," +
            "{\"id\":2,\"alias\":\"support_url\",\"group\":\"iinfopoints\",\"url\":\"https://support.example/telromex\"}]");
        app.Run("wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
            "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 120\n" +
            "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\n" +
            "text Banner\npress BannerButton\npress BannerCloseButton\ntext Banner\npress SupportButton\n" +
            "keydown LeftShift\nkey R\nkeyup LeftShift\nwait 2\npress UserBlok/SettingsToggle\nwait 2\npress CacheBlok/About\nwait 2\n" +
            "click 20 1020\nwait 5\npress StaticBlok/AboutButton\nwait 2\n");   // Drawings, the main library's second category

        string log = app.Log;
        Assert.Contains("TEXT Banner: Spring sale", log);   // shown, with its button's caption ...
        Assert.Contains("Application.OpenURL: https://shop.example/spring", log);   // ... which opens its link
        Assert.Contains("No UI element named Banner", log);   // closed
        Assert.Contains("Application.OpenURL: https://support.example/telromex", log);
        Assert.Contains("UI: UIInvokeFunction(\"ShowBanner\",{\"alias\":\"locked.canCreateRender\"})", log);
        Assert.Contains("\"alias\":\"info.localCache\"", log);
        Assert.Contains("\"alias\":\"info.drawings\"", log);
        // Every button must ask the page without a thrown exception anywhere in the log.
        Assert.DoesNotContain("Exception", log);
    }
}
