// The floors of a project on the product's server (FloorsManager, FloorController): adding a floor is allowed within the
// user's tariff (the free tariff: one floor; a paid tariff: its "editor.maxFloorCount" option, none = no limit), and each
// add, delete and move keeps the project's floors order (the ids of its floors, bottom first) with its saved fields in
// projects.json, as a save does. Each answer gives the order kept.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace Telromex.Server
{
    static class Floors
    {
        // POST /<lang>/projects/addfloor (id, floorsOrder with the new floor's id): the app adds the floor on success.
        [Route(RouteAttribute.Root, "/projects/addfloor", "POST")]
        static object Add(Call c)
        {
            string order = c.Field("floorsOrder");
            int count = order.Split(',', StringSplitOptions.RemoveEmptyEntries).Length;
            return Keep(c, count > MaxFloors(c) ? null : order, "floors_count_limit");
        }

        // POST /<lang>/projects/deletefloor (id, floorIndex: the floor's id, floorsOrder: the floors left).
        [Route(RouteAttribute.Root, "/projects/deletefloor", "POST")]
        static object Delete(Call c) => Keep(c, c.Field("floorsOrder"), null);

        // POST /<lang>/projects/changefloor (id, floorIndexFrom, floorIndexTo: 1-based places, floorsOrder before the move).
        [Route(RouteAttribute.Root, "/projects/changefloor", "POST")]
        static object Move(Call c)
        {
            var floors = c.Field("floorsOrder").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (!int.TryParse(c.Field("floorIndexFrom"), out int from) || !int.TryParse(c.Field("floorIndexTo"), out int to) ||
                from < 1 || to < 1 || from > floors.Count || to > floors.Count)
                return Keep(c, null, "Wrong floor index");
            string floor = floors[from - 1];
            floors.RemoveAt(from - 1);
            floors.Insert(to - 1, floor);
            return Keep(c, string.Join(",", floors), null);
        }

        // The floors a user's tariff allows in a project.
        static int MaxFloors(Call c)
        {
            if (!c.Data.PaidTariffs.TryGetValue(c.User.Id, out var tariff))
                return 1;
            var max = tariff["options"]?["editor.maxFloorCount"];
            return max == null ? int.MaxValue : int.Parse(max.ToString());
        }

        // Keeps the order in the user's project (refused with the error when there is none) and answers it.
        static object Keep(Call c, string order, string error)
        {
            bool kept = false;
            var answer = Projects.Change(c, c.Field("id"), p =>
            {
                if (order == null) return error;
                var fields = p["fields"] as JsonObject ?? (JsonObject)(p["fields"] = new JsonObject());
                fields["floorsOrder"] = order;
                kept = true;
                return null;
            });
            return kept ? new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["floorsOrder"] = order } } : answer;
        }
    }
}
