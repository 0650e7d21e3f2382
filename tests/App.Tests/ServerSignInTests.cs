using System.IO;
using Xunit;

// Job 4, sign-in, teams and profile, from the start: the host with the server replacement, the page's calls as input lines.
public class ServerSignInTests
{
    [Fact]
    public void PageSignsInTeamLicenceIsRefusedAndUserSignsOut()
    {
        using var server = ServerAndHost.Start();
        File.WriteAllText(server.DataPath("teams.json"), "[{\"id\":7,\"caption\":\"Studio\",\"members\":{\"anna\":\"owner\"}}]");

        string output = server.RunHost(string.Join("\n",
            "wait 120",
            "web TokensUpdate {\"access_token\":\"\",\"refresh_token\":\"\",\"expires_in\":86400}",
            "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}",
            "web ScreenEntrySuccess",
            "web ScreenEntryClose true",
            "wait 60",
            "web SetUser {\"team_id\":7}",
            "wait 5",
            "web IssueLicense",
            "wait 30",
            "web ApplicationLogout",
            "wait 30", ""));
        string log = server.Log;

        Assert.Contains("Auth data error!", output);                                      // the empty token is refused by the app
        Assert.Contains("POST telromex.example/en/users/initdata/ -> 200", log);           // the profile, with the Bearer token
        Assert.Contains("POST telromex.example/en/teams/ -> 200", log);
        Assert.Contains("POST telromex.example/en/users/getsettings -> 200", log);         // InitParamsIE (ProjectInicializator)
        Assert.Contains("POST telromex.example/en/users/getgoods -> 200", log);            // StoreManager
        Assert.Contains("GET telromex.example/upload/i18n/unity3d_en.xml -> 200", log);    // the translation of initdata's i18nUnity
        Assert.Contains("Process init done", output);                                     // InitOtherProgramComponents ended: the user is initialised
        Assert.Contains("\"errorText\":\"Method not allowed\"", output);                  // the team's licence is refused ...
        Assert.Contains("UI: UIInvokeFunction(\"LicenseUpdate\",null)", output);          // ... and the page is told there is none
        Assert.Contains("POST telromex.example/en/logout/ -> 200", log);                   // signed out
        Assert.Contains("\"name\":\"anna\"", File.ReadAllText(server.DataPath("users.json")));   // the token named its user
        Assert.Contains("user.startsession", File.ReadAllText(server.DataPath("users/1/stat.jsonl")));   // the statistics kept
    }
}
