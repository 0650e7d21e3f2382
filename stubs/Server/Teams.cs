// Teams of the product's server (teams.json in the data): the list, team settings and disk usage, and the team seat
// licences, which this replacement always refuses.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    static class Teams
    {
        // The user's teams as TeamObject.UpdateFrom reads them.
        internal static JsonArray Of(DataStore data, User user)
        {
            var list = new JsonArray();
            foreach (var team in data.Teams())
            {
                string role = team.Role(user);
                if (role == null) continue;
                int ownerId = team.Owner == null ? 0 : data.FindUser(team.Owner)?.Id ?? 0;
                list.Add(new JsonObject
                {
                    ["id"] = team.Id, ["caption"] = team.Caption, ["logo"] = "",
                    ["license_count"] = 0, ["users_id"] = ownerId.ToString(), ["role"] = role,
                    ["catalog_access_keys"] = team.Record["catalog_access_keys"]?.DeepClone() ?? new JsonArray(),
                    ["status_key"] = "team_" + team.Id,
                });
            }
            return list;
        }

        [Route(RouteAttribute.Root, "/teams", "POST")]
        static object List(Call c) => new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["teams"] = Of(c.Data, c.User) } };

        [Route(RouteAttribute.Root, "/teams/getsettings", "POST")]
        static object GetSettings(Call c) => Users.GetSettings(c.Data, CurrentTeam(c).Dir);

        [Route(RouteAttribute.Root, "/teams/settings", "POST")]
        static object SaveSettings(Call c) => Users.SaveSettings(c, CurrentTeam(c).Dir);

        [Route(RouteAttribute.Root, "/teams/diskusage", "POST")]
        static object DiskUsage(Call c) => Users.DiskUsage(c.Data, CurrentTeam(c).Dir);

        // Licences: no seat is ever issued.
        [Route(RouteAttribute.Root, "/teams/licenseissue", "POST")]
        static object LicenseIssue(Call c) { CurrentTeam(c); return new { success = false, errorText = "Method not allowed" }; }

        [Route(RouteAttribute.Root, "/teams/licenserenewal", "POST")]
        static object LicenseRenewal(Call c) { CurrentTeam(c); return new { success = false, errorText = "Invalid license" }; }

        [Route(RouteAttribute.Root, "/teams/licenserevoke", "POST")]
        static object LicenseRevoke(Call c) { CurrentTeam(c); return new { success = true }; }

        // The team of the call's team_id, which the user must be a member of.
        static Team CurrentTeam(Call c) =>
            c.Team ?? throw new CallRefused(Results.Json(new { success = false, errorText = "Access denied" }, Routes.Json));
    }
}
