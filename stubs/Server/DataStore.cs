// The server replacement's data: plain files in its data folder (JSON, one line a record for logs), and its shipped
// data under stubs/Server/data (copied beside the program). Layout of the data folder:
//   users.json                   [{"id":1,"name":"anna","email":"","lang":"","catalogAccessKeys":["local"]}, ...] (made on sign-in)
//   users/<id>/settings.json     {"checksum":"3","settings":{name: value}}   users/<id>/stat.jsonl (statistics events)
//   teams.json                   [{"id":7,"caption":"Studio","members":{"anna":"owner"},"catalog_access_keys":[]}] (written by hand)
//   teams/<id>/settings.json     as the user's          status/<key>.json  {"project_5_save":1700000000, ...}
//   hashes.json                  {"<hash>":{"user":"anna","unityParams":{"projectId":"5","projName":"My flat","pathFile":""}}}
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Telromex.Server
{
    public sealed class DataStore
    {
        readonly object sync = new object();

        public DataStore(string dir)
        {
            Dir = dir;
            Directory.CreateDirectory(dir);
        }

        public string Dir { get; }

        // stubs/Server/data as copied beside the program
        public static string Shipped(string relative) =>
            Path.Combine(Path.GetDirectoryName(typeof(DataStore).Assembly.Location), "data", relative);

        // Seamless authentication tokens issued and not used yet (token → user name); paid tariffs given in-process (Shop).
        internal readonly ConcurrentDictionary<string, string> Sats = new ConcurrentDictionary<string, string>();
        internal readonly ConcurrentDictionary<int, JsonObject> PaidTariffs = new ConcurrentDictionary<int, JsonObject>();

        public string PathOf(string relative) => Path.Combine(Dir, relative);

        public JsonNode Read(string relative)
        {
            lock (sync)
            {
                string path = PathOf(relative);
                return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
            }
        }

        public void Write(string relative, JsonNode node)
        {
            lock (sync)
            {
                string path = PathOf(relative);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, node.ToJsonString(Routes.Json));
            }
        }

        public void Append(string relative, string line)
        {
            lock (sync)
            {
                string path = PathOf(relative);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, line + "\n");
            }
        }

        // Bytes stored under a folder of the data.
        public long SizeOf(string relative)
        {
            var dir = new DirectoryInfo(PathOf(relative));
            return dir.Exists ? dir.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0;
        }

        // The user a token names, created on first use; the last user signed in serves the calls sent without a token.
        public User SignIn(string name)
        {
            lock (sync)
            {
                var users = Read("users.json") as JsonArray ?? new JsonArray();
                var record = users.OfType<JsonObject>().FirstOrDefault(u => (string)u["name"] == name);
                if (record == null)
                {
                    int id = users.OfType<JsonObject>().Select(u => (int)u["id"]).DefaultIfEmpty(0).Max() + 1;
                    record = new JsonObject
                    {
                        ["id"] = id, ["name"] = name, ["email"] = name.Contains('@') ? name : "", ["lang"] = "",
                        ["catalogAccessKeys"] = new JsonArray("local"),
                    };
                    users.Add(record);
                    Write("users.json", users);
                }
                LastUser = new User(record.DeepClone().AsObject());
                return LastUser;
            }
        }

        public User LastUser { get; private set; }

        public User FindUser(string name)
        {
            var record = (Read("users.json") as JsonArray)?.OfType<JsonObject>().FirstOrDefault(u => (string)u["name"] == name);
            return record == null ? null : new User(record.DeepClone().AsObject());
        }

        public IEnumerable<Team> Teams() =>
            (Read("teams.json") as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(t => new Team(t.DeepClone().AsObject())).ToList();

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
