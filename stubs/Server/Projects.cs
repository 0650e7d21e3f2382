// Projects of the product's server, kept per user (or per team, with the call's team_id): the lists and the open by id
// (/api/projects), lock info (/api/project), substrates, save with its file, specification and details (each save a
// version: the backups of /projects/history/), rename, copy (save as), and the cabinet's create, delete and folders.
// The project file is stored as the app uploads it and served back unchanged at its pathFile.
// Data: projects.json [{"id":5,"name":"My flat","user":1,"team":0,"folderId":0,"timeCreated":..,"timeLastSaved":..,
//   "versions":[{"n":1,"lastModified":..}],"fields":{"specification":..,"details":..,"state":..,...}}] ("deleted":true once deleted),
//   projects/<id>/v<n>.u3d (+ v<n>.jpg, the thumb), folders.json [{"id":1,"name":"Flats","parent":0,"user":1,"team":0}].
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    static class Projects
    {
        internal static readonly object sync = new object();

        // The text fields of a save that are kept with the project.
        static readonly string[] SavedFields =
        {
            "state", "floorsOrder", "groundLevel", "version", "source", "specification", "details", "lots",
            "time_expired", "time_expired_exportwidget", "time_expired_planing",
        };

        // POST ROOT/api/projects (the open by id: filter[id]; sent without a token) and /<lang>/api/projects/ (folder_id,
        // count, offset): the projects of the user or of the call's team, last saved first.
        [Route(RouteAttribute.Root, "/api/projects", "POST")]
        static object List(Call c)
        {
            var user = c.LocalUser;
            var team = TeamOf(c, user);
            var all = Records(c.Data).OfType<JsonObject>().Where(p => CanOpen(c.Data, p, user)).ToList();
            string id = c.Field("filter[id]");
            var list = id.Length > 0
                ? all.Where(p => p["id"].ToString() == id).ToList()
                : all.Where(p => (int)p["team"] == (team?.Id ?? 0) && (c.Field("folder_id").Length == 0 || p["folderId"].ToString() == c.Field("folder_id")))
                    .OrderByDescending(p => (long)p["timeLastSaved"]).ThenByDescending(p => (int)p["id"]).ToList();
            int offset = int.TryParse(c.Field("offset"), out int o) ? Math.Max(0, o) : 0;
            int count = int.TryParse(c.Field("count"), out int n) ? Math.Max(0, n) : list.Count;
            return new JsonObject
            {
                ["success"] = true, ["total_count_projects"] = list.Count,
                ["projects"] = new JsonArray(list.Skip(offset).Take(count).Select(p => (JsonNode)Describe(c, p)).ToArray()),
            };
        }

        // POST ROOT/api/project (project_id): the project, whether it opens for editing (lock info).
        [Route(RouteAttribute.Root, "/api/project", "POST")]
        static object Lock(Call c)
        {
            var project = Find(c.Data, c.Field("project_id"));
            if (project == null || !CanOpen(c.Data, project, c.LocalUser))
                return new { success = false, errorText = "Project not found" };
            return new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["project"] = Describe(c, project) } };
        }

        // POST /<lang>/projects/substrates/?id=: the floors' background images ({"floor_<id>": url}).
        [Route(RouteAttribute.Root, "/projects/substrates", "POST")]
        static object Substrates(Call c)
        {
            var project = Own(c, c.Field("id"));
            return new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["substrates"] = project["substrates"]?.DeepClone() ?? new JsonObject() } };
        }

        // POST /<lang>/projects/save/: file (the project), thumb, the text fields; id (or name for a new project).
        [Route(RouteAttribute.Root, "/projects/save", "POST")]
        static object Save(Call c)
        {
            var user = c.User;
            var file = c.Form?.Files.GetFile("file");
            if (file == null)
                return new { success = false, errorText = "No project file" };
            byte[] bytes = Read(file);
            string checksum = c.Field("checksum");
            if (checksum.Length > 0 && !checksum.Equals(Convert.ToHexString(MD5.HashData(bytes)), StringComparison.OrdinalIgnoreCase))
                return new { success = false, errorText = "Checksums not match" };
            lock (sync)
            {
                var records = Records(c.Data);
                string id = c.Field("id");
                JsonObject project;
                if (id.Length == 0 || id == "0")
                    records.Add(project = NewRecord(c, records, user, c.Field("name", "New project"), 0));
                else
                {
                    project = records.OfType<JsonObject>().FirstOrDefault(p => p["id"].ToString() == id);
                    if (project == null || !CanOpen(c.Data, project, user))
                        return new { success = false, errorText = "Access denied" };
                }
                var fields = new JsonObject();
                foreach (string name in SavedFields)
                    if (c.Field(name, null) is string value) fields[name] = value;
                project["fields"] = fields;
                var thumb = c.Form.Files.GetFile("thumb");
                long now = AddVersion(c.Data, project, bytes, thumb == null ? null : Read(thumb));
                c.Data.Write("projects.json", records);
                return new JsonObject
                {
                    ["success"] = true,
                    ["data"] = new JsonObject { ["projectId"] = project["id"].ToString(), ["lastModified"] = now, ["pathFile"] = PathFile(c, project) },
                };
            }
        }

        // POST /<lang>/projects/edit/ (id, name): rename.
        [Route(RouteAttribute.Root, "/projects/edit", "POST")]
        static object Rename(Call c) => Change(c, c.Field("id"), p =>
        {
            string name = c.Field("name").Trim();
            if (name.Length == 0) return "Empty name";
            p["name"] = name;
            return null;
        });

        // POST /<lang>/projects/copy2 (id[i] = p_<id>, folder_id): each project copied with its last saved file.
        [Route(RouteAttribute.Root, "/projects/copy2", "POST")]
        static object Copy(Call c)
        {
            var user = c.User;
            var answer = new JsonObject();
            lock (sync)
            {
                var records = Records(c.Data);
                foreach (string key in c.Fields("id"))
                {
                    var source = key.StartsWith("p_") ? records.OfType<JsonObject>().FirstOrDefault(p => "p_" + p["id"] == key) : null;
                    if (source == null || !CanOpen(c.Data, source, user))
                        return new { success = false, errorText = "Project not found: " + key };
                    int folder = int.TryParse(c.Field("folder_id"), out int f) ? f : (int)source["folderId"];
                    var copy = NewRecord(c, records, user, source["name"] + " (copy)", folder);
                    copy["team"] = (int)source["team"];
                    copy["fields"] = source["fields"]?.DeepClone();
                    copy["substrates"] = source["substrates"]?.DeepClone();
                    records.Add(copy);
                    if (LastVersion(source) is string last)
                    {
                        string thumb = c.Data.PathOf(last + ".jpg");
                        AddVersion(c.Data, copy, File.ReadAllBytes(c.Data.PathOf(last + ".u3d")), File.Exists(thumb) ? File.ReadAllBytes(thumb) : null);
                    }
                    answer[key] = new JsonObject
                    {
                        ["data"] = new JsonObject
                        {
                            ["id"] = copy["id"].ToString(), ["name"] = (string)copy["name"], ["url"] = $"{c.RootUrl}/projects/{copy["id"]}/", ["panoramaFile"] = "",
                        },
                    };
                }
                c.Data.Write("projects.json", records);
            }
            return new JsonObject { ["success"] = true, ["data"] = answer };
        }

        // POST /<lang>/projects/history/ (id): the saved versions, newest first.
        [Route(RouteAttribute.Root, "/projects/history", "POST")]
        static object History(Call c)
        {
            var project = Own(c, c.Field("id"));
            var backups = (project["versions"] as JsonArray ?? new JsonArray()).Reverse().Select(v =>
            {
                string file = $"{c.RootUrl}/files/projects/{project["id"]}/v{v["n"]}";
                bool thumb = File.Exists(c.Data.PathOf($"projects/{project["id"]}/v{v["n"]}.jpg"));
                return (JsonNode)new JsonObject { ["lastModified"] = (long)v["lastModified"], ["file"] = file + ".u3d", ["thumb"] = thumb ? file + ".jpg" : "" };
            });
            return new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["backups"] = new JsonArray(backups.ToArray()) } };
        }

        // GET ROOT/files/projects/<id>/v<n>.u3d (.jpg): a saved project file or its thumb, as uploaded.
        [Route(RouteAttribute.Root, "/files/projects/*", "GET")]
        static object Files(Call c)
        {
            var parts = c.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);   // files, projects, <id>, <file>
            if (parts.Length != 4 || !int.TryParse(parts[2], out _) || parts[3].StartsWith(".") || parts[3].Contains(".."))
                return Results.NotFound();
            string path = c.Data.PathOf($"projects/{parts[2]}/{parts[3]}");
            return File.Exists(path) ? Results.File(path, Catalog.ContentType(path)) : Results.NotFound();
        }

        // The cabinet's calls (the HTML interface, not the app): create (name, folder_id), delete (id), folders.
        [Route(RouteAttribute.Root, "/projects/create", "POST")]
        static object Create(Call c)
        {
            var user = c.User;
            lock (sync)
            {
                var records = Records(c.Data);
                var project = NewRecord(c, records, user, c.Field("name", "New project"), int.TryParse(c.Field("folder_id"), out int f) ? f : 0);
                project["team"] = TeamOf(c, user)?.Id ?? 0;
                records.Add(project);
                c.Data.Write("projects.json", records);
                return new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["project"] = Describe(c, project) } };
            }
        }

        [Route(RouteAttribute.Root, "/projects/delete", "POST")]
        static object Delete(Call c)
        {
            var user = c.User;
            lock (sync)
            {
                var records = Records(c.Data);
                var project = records.OfType<JsonObject>().FirstOrDefault(p => p["id"].ToString() == c.Field("id"));
                if (project == null || !CanOpen(c.Data, project, user))
                    return new { success = false, errorText = "Project not found" };
                project["deleted"] = true;   // its id is not given again
                c.Data.Write("projects.json", records);
                string dir = c.Data.PathOf("projects/" + project["id"]);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                return new { success = true, data = new { } };
            }
        }

        // POST /<lang>/projects/folders/: the folder tree of the user (or the call's team), as UFolders reads it.
        [Route(RouteAttribute.Root, "/projects/folders", "POST")]
        static object Folders(Call c)
        {
            var user = c.User;
            int team = TeamOf(c, user)?.Id ?? 0;
            var mine = Folders(c.Data).OfType<JsonObject>().Where(f => team != 0 ? (int)f["team"] == team : (int)f["user"] == user.Id && (int)f["team"] == 0).ToList();
            JsonArray Tree(int parent, int level) => new JsonArray(mine.Where(f => (int)f["parent"] == parent).Select(f => (JsonNode)new JsonObject
            {
                ["node"] = new JsonObject { ["id"] = (int)f["id"], ["parent_id"] = parent, ["users_id"] = (int)f["user"], ["name"] = (string)f["name"] },
                ["level"] = level, ["children"] = Tree((int)f["id"], level + 1),
            }).ToArray());
            return new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["tree"] = Tree(0, 0) } };
        }

        [Route(RouteAttribute.Root, "/projects/addfolder", "POST")]
        static object AddFolder(Call c)
        {
            var user = c.User;
            lock (sync)
            {
                var folders = Folders(c.Data);
                int id = folders.OfType<JsonObject>().Select(f => (int)f["id"]).DefaultIfEmpty(0).Max() + 1;
                folders.Add(new JsonObject
                {
                    ["id"] = id, ["name"] = c.Field("name", "New folder"), ["parent"] = int.TryParse(c.Field("parent_id"), out int p) ? p : 0,
                    ["user"] = user.Id, ["team"] = TeamOf(c, user)?.Id ?? 0,
                });
                c.Data.Write("folders.json", folders);
                return new { success = true, data = new { id } };
            }
        }

        // POST /<lang>/api/renameFolder/ (folder_id, name)
        [Route(RouteAttribute.Root, "/api/renameFolder", "POST")]
        static object RenameFolder(Call c)
        {
            var user = c.User;
            lock (sync)
            {
                var folders = Folders(c.Data);
                var folder = folders.OfType<JsonObject>().FirstOrDefault(f => f["id"].ToString() == c.Field("folder_id") && (int)f["user"] == user.Id);
                if (folder == null)
                    return new { success = false, errorText = "Folder not found" };
                folder["name"] = c.Field("name");
                c.Data.Write("folders.json", folders);
                return new { success = true, data = new { } };
            }
        }

        internal static JsonArray Records(DataStore data) => data.Read("projects.json") as JsonArray ?? new JsonArray();

        static JsonArray Folders(DataStore data) => data.Read("folders.json") as JsonArray ?? new JsonArray();

        static JsonObject Find(DataStore data, string id) => Records(data).OfType<JsonObject>().FirstOrDefault(p => p["id"].ToString() == id);

        // The user's own projects, and the projects of the teams the user is in (not blocked).
        internal static bool CanOpen(DataStore data, JsonObject project, User user)
        {
            if (project["deleted"] != null) return false;
            int team = (int)project["team"];
            if (team == 0) return (int)project["user"] == user.Id;
            string role = data.Teams().FirstOrDefault(t => t.Id == team)?.Role(user);
            return role != null && role != "blocked";
        }

        // The call's team (team_id) when the user is in it.
        static Team TeamOf(Call c, User user) =>
            int.TryParse(c.Field("team_id"), out int id) ? c.Data.Teams().FirstOrDefault(t => t.Id == id && t.Role(user) != null) : null;

        // A project the signed-in user may open, or the call is refused.
        static JsonObject Own(Call c, string id)
        {
            var project = Find(c.Data, id);
            if (project == null || !CanOpen(c.Data, project, c.User))
                throw new CallRefused(Results.Json(new { success = false, errorText = "Project not found" }, Routes.Json));
            return project;
        }

        internal static object Change(Call c, string id, Func<JsonObject, string> change)
        {
            var user = c.User;
            lock (sync)
            {
                var records = Records(c.Data);
                var project = records.OfType<JsonObject>().FirstOrDefault(p => p["id"].ToString() == id);
                if (project == null || !CanOpen(c.Data, project, user))
                    return new { success = false, errorText = "Project not found" };
                string error = change(project);
                if (error != null)
                    return new { success = false, errorText = error };
                c.Data.Write("projects.json", records);
                return new { success = true, data = new { } };
            }
        }

        static JsonObject NewRecord(Call c, JsonArray records, User user, string name, int folder)
        {
            int id = records.OfType<JsonObject>().Select(p => (int)p["id"]).DefaultIfEmpty(0).Max() + 1;
            return new JsonObject
            {
                ["id"] = id, ["name"] = name, ["user"] = user.Id, ["team"] = TeamOf(c, user)?.Id ?? 0, ["folderId"] = folder,
                ["timeCreated"] = DataStore.Now, ["timeLastSaved"] = 0L, ["versions"] = new JsonArray(),
            };
        }

        // Stores the file (and thumb) as the project's next version; returns its time.
        static long AddVersion(DataStore data, JsonObject project, byte[] file, byte[] thumb)
        {
            var versions = project["versions"] as JsonArray ?? (JsonArray)(project["versions"] = new JsonArray());
            int n = versions.Select(v => (int)v["n"]).DefaultIfEmpty(0).Max() + 1;
            string path = data.PathOf($"projects/{project["id"]}/v{n}");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path + ".u3d", file);
            if (thumb != null) File.WriteAllBytes(path + ".jpg", thumb);
            long now = DataStore.Now;
            versions.Add(new JsonObject { ["n"] = n, ["lastModified"] = now });
            project["timeLastSaved"] = now;
            return now;
        }

        // The project's last saved version in the data ("projects/<id>/v<n>"), null before its first save.
        static string LastVersion(JsonObject project) =>
            project["versions"] is JsonArray v && v.Count > 0 ? $"projects/{project["id"]}/v{v[^1]["n"]}" : null;

        static string PathFile(Call c, JsonObject project) =>
            LastVersion(project) is string last ? $"{c.RootUrl}/files/{last}.u3d" : "";

        // The project as UProject reads it.
        static JsonObject Describe(Call c, JsonObject p)
        {
            string last = LastVersion(p);
            return new JsonObject
            {
                ["id"] = (int)p["id"], ["name"] = (string)p["name"], ["folderId"] = (int)p["folderId"], ["galleryCount"] = 0, ["mode"] = "edit",
                ["pathFile"] = PathFile(c, p),
                ["urlPreview"] = last != null && File.Exists(c.Data.PathOf(last + ".jpg")) ? $"{c.RootUrl}/files/{last}.jpg" : "",
                ["substrates"] = p["substrates"]?.DeepClone() ?? new JsonObject(),
                ["timeCreated"] = (long)p["timeCreated"], ["timeLastSaved"] = (long)p["timeLastSaved"],
            };
        }

        static byte[] Read(IFormFile file)
        {
            using var stream = new MemoryStream();
            file.CopyTo(stream);
            return stream.ToArray();
        }
    }
}
