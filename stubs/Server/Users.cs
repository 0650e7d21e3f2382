// The user's profile (initdata), settings (stored per user and per team), disk usage, status polling and statistics
// of the product's server.
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Telromex.Server
{
    static class Users
    {
        public const long QuotaLimit = 10L * 1024 * 1024;   // the free account's disk quota, in KB as the app reads it (FUtilities.KBytesToSpace)
        static readonly object settingsSync = new object();

        // POST /<lang>/users/initdata/: the profile, read by InitData at the top level.
        [Route(RouteAttribute.Root, "/users/initdata", "POST")]
        static object InitData(Call c)
        {
            var user = c.User;
            string lang = user.Lang.Length > 0 ? user.Lang : c.Lang;
            return new JsonObject
            {
                ["userId"] = user.Id.ToString(), ["userName"] = user.Name, ["userEmail"] = user.Email, ["userAvatar"] = "",
                ["lang"] = lang,
                ["catalogAccessKeys"] = new JsonArray(user.CatalogAccessKeys.Select(k => (JsonNode)k).ToArray()),
                ["status_key"] = "user_" + user.Id,
                ["teams"] = Teams.Of(c.Data, user),
                ["type"] = "telromex", ["AppType"] = "telromex",
                ["i18nUnity"] = $"{c.RootUrl}/upload/i18n/unity3d_{lang}.xml",
                ["config"] = "",
                ["cfg"] = File.ReadAllText(DataStore.Shipped("clientconfig.json")),   // the client config, a JSON string: its links
                ["roomTypes"] = JsonNode.Parse(File.ReadAllText(DataStore.Shipped("roomtypes.json"))),   // id, alias, caption, plan colour, options (InitData.AddRoomType)
            };
        }

        [Route(RouteAttribute.Root, "/users/getsettings", "POST")]
        static object GetSettings(Call c) => GetSettings(c.Data, c.User.Dir);

        // POST /<lang>/users/settings: name[i], value[i] and the checksum the app last knew.
        [Route(RouteAttribute.Root, "/users/settings", "POST")]
        static object SaveSettings(Call c) => SaveSettings(c, c.User.Dir);

        [Route(RouteAttribute.Root, "/users/diskusage", "POST")]
        static object DiskUsage(Call c) => DiskUsage(c.Data, c.User.Dir);

        internal static object GetSettings(DataStore data, string dir)
        {
            var stored = data.Read(dir + "/settings.json") as JsonObject;
            return new JsonObject
            {
                ["success"] = true,
                ["data"] = new JsonObject
                {
                    ["unitySettings"] = stored?["settings"]?.DeepClone() ?? new JsonObject(),
                    ["unitySettingsChecksum"] = (string)stored?["checksum"] ?? "0",
                },
            };
        }

        // Stores the changed settings; a checksum other than the stored one is answered with the stored settings.
        internal static object SaveSettings(Call c, string dir)
        {
            lock (settingsSync)
            {
                var stored = c.Data.Read(dir + "/settings.json") as JsonObject ?? new JsonObject { ["checksum"] = "0", ["settings"] = new JsonObject() };
                string checksum = c.Field("checksum", null);
                if (checksum != null && checksum != (string)stored["checksum"])
                {
                    var answer = (JsonObject)GetSettings(c.Data, dir);
                    answer["success"] = false;
                    answer["errorText"] = "Invalid checksum";
                    return answer;
                }
                var settings = stored["settings"].AsObject();
                string[] names = c.Fields("name");
                for (int i = 0; i < names.Length; i++)
                    settings[names[i]] = c.Field($"value[{i}]");   // an empty value is not sent
                stored["checksum"] = (long.Parse((string)stored["checksum"]) + 1).ToString();
                c.Data.Write(dir + "/settings.json", stored);
                return new { success = true, data = new { unitySettingsChecksum = (string)stored["checksum"] } };
            }
        }

        internal static object DiskUsage(DataStore data, string dir) =>
            new { success = true, data = new { quota_limit = QuotaLimit, quota_usage = data.SizeOf(dir) / 1024 } };

        // POST /<lang>/status/ (field k): the status entries stored for the key ("project_<id>_<action>", "lot_<id>": Unix time).
        [Route(RouteAttribute.Root, "/status", "POST")]
        static object Status(Call c)
        {
            string key = c.Field("k");
            var entries = key.Length > 0 && key.All(ch => char.IsAsciiLetterOrDigit(ch) || ch == '_') ? c.Data.Read($"status/{key}.json") : null;
            return new JsonObject { ["status"] = entries ?? new JsonObject(), ["ts"] = DataStore.Now };
        }

        // Marks an entry of a status key as changed now (other calls use it: a project saved, a lot changed).
        public static void MarkStatus(DataStore data, string key, string entry)
        {
            lock (settingsSync)
            {
                var entries = data.Read($"status/{key}.json") as JsonObject ?? new JsonObject();
                entries[entry] = DataStore.Now;
                data.Write($"status/{key}.json", entries);
            }
        }

        // POST /<lang>/projects/stat/: the analytics events (a JSON array) are appended to users/<id>/stat.jsonl.
        [Route(RouteAttribute.Root, "/projects/stat", "POST")]
        static object Statistics(Call c)
        {
            var user = c.User;
            JsonArray events;
            try { events = JsonNode.Parse(c.Field("events")) as JsonArray; }
            catch (JsonException) { events = null; }
            if (events == null)
                return new { success = false, errorText = "events is not a JSON array" };
            foreach (var e in events)
                c.Data.Append(user.Dir + "/stat.jsonl", e.ToJsonString(Routes.Json));
            return new { success = true };
        }
    }
}
