using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// Sign-in, teams and profile, from the start: the host with the server replacement, the page's calls as input lines.
public class ServerSignInTests
{
    // A user signs in, sets URGui's own settings, switches to a team (its licence refused; its goods panel shown, the store
    // opened from it, closed), goes back to her own projects, opens one and signs out (the project uploaded before it); the
    // app loads its start scene again once (the settings read back) and another user signs in there, opens a project and
    // sets the floor's height in the floors window, whose field shows it; switched to the team, whose disk is nearly full,
    // she is shown the low disk space modal, and its button opens the store.
    [Fact]
    public void PageSignsInTeamLicenceIsRefusedUserSignsOutAndAnotherSignsIn()
    {
        using var server = ServerAndHost.Start();
        // CreateProject also makes the user: anna first, as user 1, and zoe as user 2.
        server.CreateProject();   // anna's project 1
        server.CreateProject("Flat", "zoe");   // zoe's project 2
        // Team 7: zoe its owner and anna a member.
        File.WriteAllText(server.DataPath("teams.json"), "[{\"id\":7,\"caption\":\"Studio\",\"members\":{\"zoe\":\"owner\",\"anna\":\"member\"}}]");
        Directory.CreateDirectory(server.DataPath("teams/7"));
        // 37 << 28 = 37 · 2^28 bytes = 9.25 GiB, which leaves 0.75 of 10 GiB, 7.5%, under the
        // modal's 10%.
        using (var big = File.Create(server.DataPath("teams/7/big.bin"))) big.SetLength(37L << 28);   // 9.25 of the team's 10 GiB, sparse

        // The first token is empty and the app refuses it. Sign-in happens with the second.
        string output = server.RunHost(string.Join("\n",
            "wait 120",
            "web TokensUpdate {\"access_token\":\"\",\"refresh_token\":\"\",\"expires_in\":86400}",
            "web TokensUpdate {\"access_token\":\"zoe\",\"refresh_token\":\"zoe\",\"expires_in\":86400}",
            "web ScreenEntrySuccess",
            "web ScreenEntryClose true",
            "wait 60",
            "press InfoButton",                                                            // URGui's own controls
            "press SizeTextInput", "type 30", "key Return",
            "press DownFloorAlphaInput", "type 0.4", "key Return", "text DownFloorAlphaInput",
            "press SSAOToggle",
            "web SetUser {\"team_id\":7}",
            "wait 5",
            "web IssueLicense",
            "wait 30",
            "text StoreGoods",                                                             // the team's goods, shown by the switch
            "press BuyMoreButton",
            "press UpTariffButton",
            "wait 10",
            "press StoreGoodsClose",
            "text StoreGoods",
            "web SetUser {\"team_id\":0}",                                                 // back to her own projects, one opened:
            "wait 5",
            "web OpenProject \"2\"",
            "wait 15",                                                                    // not saved yet at the sign-out
            "web ApplicationLogout",
            "wait 120",
            "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}",
            "web ScreenEntrySuccess",
            "web ScreenEntryClose true",
            "wait 60",
            "web OpenProject \"1\"",
            "wait 120",
            "web ProjectAction \"scratch\"",
            "web CloseProjects true",
            "wait 10",
            "press FloorsSettingsButton",
            "wait 2",
            "press Height", "type 2.5", "key Return",
            "text Height",
            "web SetUser {\"team_id\":7}",                                                 // the team's disk nearly full
            "wait 30",
            "text DiskUsageModal",
            "press IncreaseDiskSpace",
            "wait 5", ""));
        string log = server.Log;

        Assert.Contains("Auth data error!", output);                                      // the empty token is refused by the app
        // One initdata each, zoe's and then anna's.
        Assert.Equal(2, Regex.Matches(log, Regex.Escape("POST telromex.example/en/users/initdata/ -> 200")).Count);   // the profile of each, with the Bearer token
        Assert.Contains("POST telromex.example/en/teams/ -> 200", log);
        Assert.Contains("POST telromex.example/en/users/getsettings -> 200", log);         // InitParamsIE (ProjectInicializator)
        Assert.Contains("POST telromex.example/en/users/getgoods -> 200", log);            // StoreManager
        Assert.Contains("GET telromex.example/upload/i18n/unity3d_en.xml -> 200", log);    // the translation of initdata's i18nUnity
        // Two inits mean the sign-out led to a second full init for anna.
        Assert.Equal(2, Regex.Matches(output, "Process init done").Count);                // InitOtherProgramComponents ended: each user is initialised
        Assert.Contains("\"errorText\":\"Method not allowed\"", output);                  // the team's licence is refused ...
        Assert.Contains("UI: UIInvokeFunction(\"LicenseUpdate\",null)", output);          // ... and the page is told there is none
        Assert.DoesNotContain("[Exception]", output);                                     // the switch opens the goods panel ...
        // The warning right after the empty StoreGoods text shows that there is no buy-more button
        // in a team.
        Assert.Contains("TEXT StoreGoods: \n[Warning] No UI element named BuyMoreButton", output);   // ... without buy-more in a team
        Assert.Matches("UI: UIInvokeFunction\\(\"StoreOpen\",\\{.*\"cartTariff\":null", output);   // the tariff's up button: the store
        Assert.Contains("No UI element named StoreGoods", output);                         // closed
        // users/2 is zoe, created second by CreateProject.
        string settings = File.ReadAllText(server.DataPath("users/2/settings.json"));        // zoe's, sent at the switch:
        Assert.Contains("`sizeText`=`30`", settings);                                     // the wall sizes' text ...
        Assert.Contains("`downFloorAlpha`=0.4", settings);                                // ... the lower floor's transparency
        // The field shows two decimals.
        Assert.Contains("TEXT DownFloorAlphaInput: 0.40", output);                          // ... shown in its field
        Assert.Contains("\"currentInfoVersion\":\"0\"", settings);                        // the info button: the info read
        // The SSAO setting goes to the host's local prefs under home, not to the server.
        Assert.Contains("unitySSAOEffect\":1", File.ReadAllText(Path.Combine(server.Dir, "home/config/Telromex/Telromex/prefs.dat")));   // the SSAO toggle
        Assert.Contains("POST telromex.example/en/logout/ -> 200", log);                   // signed out
        Assert.Contains("\"userName\":\"anna\"", output);                                 // the second sign-in's profile (anna made by CreateProject)
        Assert.Contains("\"name\":\"zoe\"", File.ReadAllText(server.DataPath("users.json")));   // the token named its user
        Assert.Contains("user.startsession", File.ReadAllText(server.DataPath("users/2/stat.jsonl")));   // zoe's statistics kept
        Assert.Contains("TEXT Height: 2.5", output);                                      // the loaded scene's floors window, its field's text
        Assert.Matches(@"TEXT DiskUsageModal: Disk space is running out \| Less than 10% .* \| Cache used: 9.2 gb of 10.0 gb\n" +
            @".*\nUI: UIInvokeFunction\(""StoreOpen"",", output);                            // the low disk modal, its button: the store
        // Both indexes must exist: a missing save gives -1, below the range, and a missing logout
        // makes the range empty.
        Assert.InRange(log.IndexOf("POST telromex.example/en/projects/save/ -> 200"), 0, log.IndexOf("POST telromex.example/en/logout/ -> 200"));   // zoe's project uploaded before the sign-out ...
        // Once at start and once after the sign-out.
        Assert.Equal(2, Regex.Matches(output, "Url loaded\\.").Count);                       // ... which loads the scene once
    }
}
