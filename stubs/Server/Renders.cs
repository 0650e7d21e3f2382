// The product's render service's part on the server: the tasks the app sends (renders, panoramas, widgets, tours) are the
// paid orders Shop.Pay keeps in users/<id>/orders.jsonl with their task string and preview image (its URL); here the project's
// results list them (getResults: the newest task of each widget kind, waiting, its preview as original and preview, as
// the render service has not rendered it), and the user deletes, cancels or restarts them. Rendering itself is not done.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Telromex.Server
{
    public static class Renders
    {
        // the task's act (the payment's) → the results' key the app reads
        static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            ["plan"] = "plan", ["eplan"] = "plan", ["uploadTopView"] = "top", ["upload3DView"] = "ddd", ["uploadWidget"] = "video",
            ["uploadTour"] = "virtual_tour", ["exportvrbuild"] = "vr", ["exportprojectwebgl"] = "webgl",
            ["uploadRender"] = "renders", ["uploadAIRender"] = "renders", ["uploadPanorama"] = "panoramas",
        };
        const int Waiting = 0, Cancelled = 4;

        static string Orders(Call c) => c.User.Dir + "/orders.jsonl";

        static List<JsonObject> Tasks(Call c)
        {
            string path = c.Data.PathOf(Orders(c));
            return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Length > 0).Select(l => (JsonObject)JsonNode.Parse(l)).ToList() : new List<JsonObject>();
        }

        static void Save(Call c, List<JsonObject> tasks) =>
            File.WriteAllLines(c.Data.PathOf(Orders(c)), tasks.Select(t => t.ToJsonString(Routes.Json)));

        static IEnumerable<JsonObject> OfProject(Call c, List<JsonObject> tasks) =>
            tasks.Where(t => (string)t["id"] == c.Field("id") && t["act"] is JsonNode act && Kinds.ContainsKey((string)act) && t["deleted"] == null);

        // POST /<lang>/projects/getResults (id, floorIndex, floorId): each kind's tasks of the project; tours and the
        // render service's renders and panoramas as lists, the widgets as their newest task.
        [Route(RouteAttribute.Root, "/projects/getResults", "POST")]
        static object Results(Call c)
        {
            var data = new JsonObject();
            int n = 0;
            foreach (var task in OfProject(c, Tasks(c)))
            {
                n++;
                string kind = Kinds[(string)task["act"]];
                var result = new JsonObject
                {
                    ["id"] = n, ["original"] = (string)task["render_preview_image_url"], ["preview"] = (string)task["render_preview_image_url"],
                    ["task_status"] = (int?)task["task_status"] ?? Waiting, ["task"] = (string)(task["data"] ?? task["task"]),
                };
                if (kind == "virtual_tour" || kind == "renders" || kind == "panoramas")
                    ((data[kind] ??= new JsonArray()) as JsonArray).Add(result);
                else
                    data[kind] = result;
            }
            return new JsonObject { ["success"] = true, ["data"] = data };
        }

        // POST /<lang>/projects/deleteResults/ (id, floorIndex, floorId, mode[i]): the project's results of those kinds go.
        [Route(RouteAttribute.Root, "/projects/deleteResults", "POST")]
        static object Delete(Call c)
        {
            var tasks = Tasks(c);
            var modes = c.Fields("mode");
            foreach (var task in OfProject(c, tasks).Where(t => modes.Contains(Kinds[(string)t["act"]])))
                task["deleted"] = DataStore.Now;
            Save(c, tasks);
            return new { success = true };
        }

        // POST /<lang>/projects/widgetCancelTask/ and widgetRestartTask/ (id, floor, action, cam_id[i]): the project's
        // tasks of that act are cancelled, or waiting again.
        [Route(RouteAttribute.Root, "/projects/widgetCancelTask", "POST")]
        [Route(RouteAttribute.Root, "/projects/widgetRestartTask", "POST")]
        static object Control(Call c)
        {
            var tasks = Tasks(c);
            foreach (var task in OfProject(c, tasks).Where(t => string.Equals((string)t["act"], c.Field("action"), System.StringComparison.OrdinalIgnoreCase)))
                task["task_status"] = c.Path.Contains("Cancel") ? Cancelled : Waiting;
            Save(c, tasks);
            return new { success = true };
        }
    }
}
