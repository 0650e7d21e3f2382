// The product's notifications (events of a user or a team, which the app polls and marks read) and its promo banners
// (release notes, daily advices, info points, interface helpers). Data (written by hand, or by the replacement's other
// calls when they have news for a user):
//   users/<id>/events.json, teams/<id>/events.json   [{"id":7,"created":1700000000,"type":0,"data":{"caption":"Hi","link":"https://..."}}]
//   promo.json                                      [{"id":1,"alias":"whatsnew1.0.0","group":"whatsnew1.0.0","caption":"...","tags":[...]}]
// An event is read when its id is not above the last_id the app sends (its setting lastReadedNotis, which it raises
// when the user opens the list), so a poll lists only the events not read yet.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    static class Notifications
    {
        // POST /<lang>/users/events (count, last_id): the user's unread events, the newest `count` of them, oldest first.
        [Route(RouteAttribute.Root, "/users/events", "POST")]
        static object UserEvents(Call c) => Events(c, c.User.Dir);

        // POST /<lang>/teams/events (count, last_id, team_id): the current team's unread events.
        [Route(RouteAttribute.Root, "/teams/events", "POST")]
        static object TeamEvents(Call c) =>
            Events(c, (c.Team ?? throw new CallRefused(Results.Json(new { success = false, errorText = "Access denied" }, Routes.Json))).Dir);

        static object Events(Call c, string dir)
        {
            long lastId = long.TryParse(c.Field("last_id"), out long l) ? l : 0;
            int count = int.TryParse(c.Field("count"), out int n) && n > 0 ? n : 30;
            var unread = (c.Data.Read(dir + "/events.json") as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Where(e => (long)e["id"] > lastId).OrderBy(e => (long)e["id"]).ToList();
            var events = new JsonArray(unread.Skip(unread.Count - System.Math.Min(count, unread.Count)).Select(e => e.DeepClone()).ToArray());
            return new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["events"] = events } };
        }

        // GET https://ROOT/promo/?lang=ru|en[&alias=A][&group=G][&tags=T1,T2]: the banners of promo.json that match,
        // with caption, description and button title in the language asked for when they are given as {"en":...}.
        [Route(RouteAttribute.Root, "/promo", "GET")]
        static object Promo(Call c)
        {
            string lang = c.Field("lang", "en"), alias = c.Field("alias"), group = c.Field("group"), tags = c.Field("tags");
            var banners = (c.Data.Read("promo.json") as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Where(b => alias.Length == 0 || (string)b["alias"] == alias)
                .Where(b => group.Length == 0 || (string)b["group"] == group)
                .Where(b => tags.Length == 0 || tags.Split(',').All(t => (b["tags"] as JsonArray)?.Any(bt => (string)bt == t) == true))
                .Select(b =>
                {
                    var banner = (JsonObject)b.DeepClone();
                    foreach (var key in new[] { "caption", "description", "button_title" })
                        if (banner[key] is JsonObject texts)
                            banner[key] = ((string)(texts[lang] ?? texts["en"]) ?? "");
                    return (JsonNode)banner;
                });
            return new JsonArray(banners.ToArray());
        }
    }
}
