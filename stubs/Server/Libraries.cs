// The product's user libraries ("my catalogue" of a user, or of a team with team_id): POST /<lang>/libraries/<action>/
// (categories, uploaded textures and models, lot groups, designs; upload, edit, move, delete; the quota the tariff
// allows) and the saved objects (POST /<lang>/favorites/catalog, catalogedit, catalogdelete). Stored per owner in the
// data folder: users/<id>/library.json (teams/<id>/ for a team)
//   {"checksum":"3","categories":[{"id":"c1","name":"My","icon":"","hidden":false,"lotsId":"1000001","shared":false,"categories":[]}],
//    "lots":[lot objects as the search answers them, "ownership":"UID-<id>"]}, the saved objects in users/<id>/saved.json
// and the uploaded files in users/<id>/files/, served as https://catalog.ROOT/files/users/<id>/<file>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    static class Libraries
    {
        static readonly object sync = new object();

        // What the free tariff holds in a user library, by lot type: some textures, no models, groups or designs
        // (the app's own defaults without a tariff). A paid tariff's options (editor.maxModelCount, ...) set the others.
        static readonly Dictionary<string, int> FreeQuota = new Dictionary<string, int> { ["textures"] = 20, ["models"] = 0, ["lot_groups"] = 0, ["designs"] = 0 };
        static readonly Dictionary<string, string> QuotaOption = new Dictionary<string, string>
        {
            ["textures"] = "editor.maxTexturesLimit", ["models"] = "editor.maxModelCount", ["lot_groups"] = "editor.maxGroupCount", ["designs"] = "editor.maxDesignCount",
        };

        // The owner of the library a call works on: the team of its team_id, else its user.
        sealed class Owner
        {
            public string Ownership, Dir;
            public int UserId;
        }

        static Owner OwnerOf(Call c)
        {
            var team = c.Field("team_id").Length > 0 ? c.Team : null;
            return team != null
                ? new Owner { Ownership = "TID-" + team.Id, Dir = "teams/" + team.Id, UserId = c.User.Id }
                : new Owner { Ownership = "UID-" + c.User.Id, Dir = c.User.Dir, UserId = c.User.Id };
        }

        static JsonObject Load(DataStore data, string dir) =>
            data.Read(dir + "/library.json") as JsonObject
            ?? new JsonObject { ["checksum"] = "1", ["categories"] = new JsonArray(), ["lots"] = new JsonArray() };

        // Every lot of every user and team library, with its ownership (for the catalogue search).
        internal static IEnumerable<(string Owner, JsonObject Lot)> AllLots(DataStore data)
        {
            foreach (var area in new[] { "users", "teams" })
            {
                var root = new DirectoryInfo(data.PathOf(area));
                if (!root.Exists) continue;
                foreach (var dir in root.GetDirectories())
                    foreach (var lot in ((data.Read($"{area}/{dir.Name}/library.json") as JsonObject)?["lots"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                        yield return ((string)lot["ownership"], lot);
            }
        }

        static JsonObject Fail(string error, JsonObject lib = null) => new JsonObject
        {
            ["success"] = false, ["errorText"] = error, ["data"] = lib == null ? new JsonObject() : new JsonObject { ["checksum"] = (string)lib["checksum"] },
        };

        static JsonObject Ok(JsonObject lib, JsonObject data = null)
        {
            data ??= new JsonObject();
            data["checksum"] = (string)lib["checksum"];
            return new JsonObject { ["success"] = true, ["data"] = data };
        }

        // Runs an edit of the owner's library under the lock: refused with "Invalid checksum" when the app's checksum is
        // not the stored one; a change (edit returns true in changed) is stored with a new checksum.
        static object Edit(Call c, Func<Owner, JsonObject, (object Answer, bool Changed)> edit)
        {
            lock (sync)
            {
                var owner = OwnerOf(c);
                var lib = Load(c.Data, owner.Dir);
                string checksum = c.Field("checksum");
                if (checksum.Length > 0 && checksum != (string)lib["checksum"])
                    return Fail("Invalid checksum", lib);
                var (answer, changed) = edit(owner, lib);
                if (changed)
                {
                    lib["checksum"] = (long.Parse((string)lib["checksum"]) + 1).ToString();
                    c.Data.Write(owner.Dir + "/library.json", lib);
                    if (answer is JsonObject a && a["data"] is JsonObject d && d.ContainsKey("checksum"))
                        d["checksum"] = (string)lib["checksum"];
                }
                return answer;
            }
        }

        static string Kind(JsonObject lot) =>
            (string)lot["type"] == "material" ? "textures"
            : (string)lot["lotGroup"] == "GroupFurniture" ? "lot_groups"
            : (string)lot["lotGroup"] == "TypalRoom" ? "designs" : "models";

        // POST /<lang>/libraries/: the categories, the ids of the lots by type, the shared lots.
        [Route(RouteAttribute.Root, "/libraries", "POST")]
        static object Init(Call c) => Edit(c, (owner, lib) =>
        {
            var lots = lib["lots"].AsArray().OfType<JsonObject>().ToList();
            JsonArray Ids(string kind) => new JsonArray(lots.Where(l => Kind(l) == kind).Select(l => (JsonNode)(string)l["id"]).ToArray());
            return (Ok(lib, new JsonObject
            {
                ["categories"] = lib["categories"].DeepClone(),
                ["textures"] = Ids("textures"), ["lotGroups"] = Ids("lot_groups"), ["models"] = Ids("models"), ["designs"] = Ids("designs"),
                ["shared_lots"] = new JsonArray(lots.Where(l => l["shared"]?.GetValue<bool>() == true).Select(l => (JsonNode)(string)l["id"]).ToArray()),
            }), false);
        });

        static IEnumerable<JsonObject> AllCategories(JsonArray cats) =>
            cats.OfType<JsonObject>().SelectMany(cat => new[] { cat }.Concat(AllCategories(cat["categories"].AsArray())));

        static JsonObject FindCategory(JsonObject lib, string id) => AllCategories(lib["categories"].AsArray()).FirstOrDefault(cat => (string)cat["id"] == id);

        static JsonArray ParentList(JsonObject lib, string parentId) =>
            parentId == "0" || parentId.Length == 0 ? lib["categories"].AsArray() : FindCategory(lib, parentId)?["categories"].AsArray();

        [Route(RouteAttribute.Root, "/libraries/addcategory", "POST")]
        static object AddCategory(Call c) => Edit(c, (owner, lib) =>
        {
            var list = ParentList(lib, c.Field("parent_id", "0"));
            if (list == null)
                return (Fail("Category not found", lib), false);
            int next = AllCategories(lib["categories"].AsArray()).Select(cat => int.TryParse(((string)cat["id"]).TrimStart('c'), out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
            var cat = new JsonObject
            {
                ["id"] = "c" + next, ["name"] = c.Field("name", "New category"), ["icon"] = c.Field("icon"), ["options"] = c.Field("options"),
                ["hidden"] = false, ["lotsId"] = "", ["shared"] = false, ["categories"] = new JsonArray(),
            };
            list.Add(cat);
            return (Ok(lib, new JsonObject { ["category_id"] = "c" + next, ["options"] = (string)cat["options"], ["icon"] = (string)cat["icon"] }), true);
        });

        static JsonObject Detach(JsonObject lib, string id)
        {
            foreach (var list in new[] { lib["categories"].AsArray() }.Concat(AllCategories(lib["categories"].AsArray()).Select(cat => cat["categories"].AsArray())))
                foreach (var cat in list.OfType<JsonObject>().ToList())
                    if ((string)cat["id"] == id)
                    {
                        list.Remove(cat);
                        return cat;
                    }
            return null;
        }

        [Route(RouteAttribute.Root, "/libraries/removecategory", "POST")]
        static object RemoveCategory(Call c) => Edit(c, (owner, lib) =>
        {
            var cat = Detach(lib, c.Field("category_id"));
            if (cat == null)
                return (Fail("Category not found", lib), false);
            if (c.Field("with_content") == "1")
                DeleteLots(c, owner, lib, AllCategories(new JsonArray(cat)).SelectMany(x => Catalog.Strings(x["lotsId"])).ToHashSet());
            return (Ok(lib), true);
        });

        [Route(RouteAttribute.Root, "/libraries/editcategory", "POST")]
        static object EditCategory(Call c) => Edit(c, (owner, lib) =>
        {
            var cat = FindCategory(lib, c.Field("category_id"));
            if (cat == null)
                return (Fail("Category not found", lib), false);
            foreach (var field in new[] { "name", "icon", "options" })
                if (c.Form?.ContainsKey(field) == true)
                    cat[field] = c.Field(field);
            return (Ok(lib), true);
        });

        [Route(RouteAttribute.Root, "/libraries/movecategory", "POST")]
        static object MoveCategory(Call c) => Edit(c, (owner, lib) =>
        {
            string id = c.Field("category_id"), parent = c.Field("parent_id", "0");
            var cat = FindCategory(lib, id);
            if (cat == null || (parent != "0" && AllCategories(new JsonArray(cat.DeepClone())).Any(x => (string)x["id"] == parent)))
                return (Fail("Category not found", lib), false);
            Detach(lib, id);
            var list = ParentList(lib, parent);
            int order = int.TryParse(c.Field("order"), out int o) ? Math.Clamp(o, 0, list.Count) : list.Count;
            list.Insert(order, cat);
            return (Ok(lib), true);
        });

        [Route(RouteAttribute.Root, "/libraries/movelot", "POST")]
        static object MoveLot(Call c) => Edit(c, (owner, lib) =>
        {
            var ids = c.Fields("id").Select(Plain).ToList();
            var target = FindCategory(lib, c.Field("category_id"));
            foreach (var cat in AllCategories(lib["categories"].AsArray()))
                cat["lotsId"] = string.Join(",", Catalog.Strings(cat["lotsId"]).Where(id => !ids.Contains(id)));
            if (target != null)
                target["lotsId"] = string.Join(",", Catalog.Strings(target["lotsId"]).Concat(ids));
            return (Ok(lib), true);
        });

        [Route(RouteAttribute.Root, "/libraries/deletelot", "POST")]
        static object DeleteLot(Call c) => Edit(c, (owner, lib) =>
        {
            DeleteLots(c, owner, lib, c.Fields("id").Select(Plain).ToHashSet());
            return (Ok(lib), true);
        });

        static string Plain(string id) => id.StartsWith("u_") ? id.Substring(2) : id;

        static void DeleteLots(Call c, Owner owner, JsonObject lib, HashSet<string> ids)
        {
            var lots = lib["lots"].AsArray();
            foreach (var lot in lots.OfType<JsonObject>().Where(l => ids.Contains((string)l["id"])).ToList())
            {
                lots.Remove(lot);
                var dir = new DirectoryInfo(c.Data.PathOf($"{owner.Dir}/files/{(string)lot["id"]}"));
                if (dir.Exists) dir.Delete(true);
            }
            foreach (var cat in AllCategories(lib["categories"].AsArray()))
                cat["lotsId"] = string.Join(",", Catalog.Strings(cat["lotsId"]).Where(id => !ids.Contains(id)));
        }

        // Sharing is a paid switch (editor.shareLot, editor.shareCatalog): refused on the free tariff.
        [Route(RouteAttribute.Root, "/libraries/share", "POST")]
        [Route(RouteAttribute.Root, "/libraries/unshare", "POST")]
        static object Share(Call c) => Edit(c, (owner, lib) =>
        {
            if (!TariffOption(c, "editor.shareLot"))
                return (Fail("Method not allowed", lib), false);
            bool share = c.Path.EndsWith("/share");
            var lotIds = c.Fields("lot_id").Select(Plain).ToHashSet();
            foreach (var cat in AllCategories(lib["categories"].AsArray()).Where(cat => c.Fields("category_id").Contains((string)cat["id"])))
            {
                cat["shared"] = share;
                lotIds.UnionWith(Catalog.Strings(cat["lotsId"]));
            }
            var lots = lib["lots"].AsArray().OfType<JsonObject>().ToList();
            foreach (var lot in lots.Where(l => lotIds.Contains((string)l["id"])))
                lot["shared"] = share;
            return (Ok(lib, new JsonObject { ["shared_lots"] = new JsonArray(lots.Where(l => l["shared"]?.GetValue<bool>() == true).Select(l => (JsonNode)(string)l["id"]).ToArray()) }), true);
        });

        static JsonObject PaidTariff(Call c) => c.Data.PaidTariffs.TryGetValue(c.User.Id, out var t) ? t : null;

        static bool TariffOption(Call c, string option) =>
            PaidTariff(c)?["options"]?[option] is JsonNode v && (v.ToString() == "true" || v.ToString() == "1" || v.ToString() == "True");

        // How many lots of a type the user's tariff holds.
        static int Quota(Call c, string lotType)
        {
            var paid = PaidTariff(c);
            if (paid == null)
                return FreeQuota.TryGetValue(lotType, out int q) ? q : 0;
            string value = QuotaOption.TryGetValue(lotType, out var option) ? paid["options"]?[option]?.ToString() : null;
            return int.TryParse(value, out int limit) ? limit : 10000;
        }

        // POST /<lang>/libraries/checklimitlot/ (lot_type): allowed while the library holds fewer lots of that type than the quota.
        [Route(RouteAttribute.Root, "/libraries/checklimitlot", "POST")]
        static object CheckLimit(Call c) => Edit(c, (owner, lib) =>
        {
            string lotType = c.Field("lot_type", "models");
            int count = lib["lots"].AsArray().OfType<JsonObject>().Count(l => Kind(l) == lotType);
            return (count < Quota(c, lotType) ? Ok(lib) : Fail("Out of limit", lib), false);
        });

        // POST /<lang>/libraries/editlot/: creates (no id) or updates one of the owner's lots from form_fields and the
        // uploaded files (file_texture, preview, file_model, file_render, file_source), and files it in category_id.
        [Route(RouteAttribute.Root, "/libraries/editlot", "POST")]
        static object EditLot(Call c) => Edit(c, (owner, lib) =>
        {
            JsonObject fields;
            try { fields = JsonNode.Parse(c.Field("form_fields", "{}")) as JsonObject ?? new JsonObject(); }
            catch (JsonException) { return (Fail("form_fields is not a JSON object", lib), false); }
            string lotType = c.Field("lot_type", "models");
            var lots = lib["lots"].AsArray();
            string id = Plain(c.Field("id"));
            var lot = lots.OfType<JsonObject>().FirstOrDefault(l => (string)l["id"] == id);
            if (lot == null && id.Length > 0)
                return (Fail("Lot not found", lib), false);
            if (lot == null)
            {
                if (lib["lots"].AsArray().OfType<JsonObject>().Count(l => Kind(l) == lotType) >= Quota(c, lotType))
                    return (Fail("Out of limit", lib), false);
                id = NewLotId(c.Data).ToString();
                lot = new JsonObject
                {
                    ["id"] = id, ["ownership"] = owner.Ownership, ["categories"] = new JsonArray(), ["filters"] = new JsonArray(),
                    ["modifiers"] = "", ["tags"] = "", ["props"] = "type=Mate", ["preview"] = "", ["planImageURL"] = "", ["sourceImageURL"] = "", ["fileModel"] = "",
                };
                lots.Add(lot);
            }
            Fill(lot, fields, lotType, c.Field("name", (string)lot["caption"] ?? ""), c.Lang);
            string files = (c.RootHost != null ? "https://catalog." + c.RootHost : c.RootUrl) + $"/files/{owner.Dir}/{id}/";
            foreach (var file in c.Form?.Files ?? (IReadOnlyList<IFormFile>)new List<IFormFile>())
            {
                string name = file.Name + Path.GetExtension(file.FileName).ToLowerInvariant();
                string path = c.Data.PathOf($"{owner.Dir}/files/{id}/{name}");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = System.IO.File.Create(path))
                    file.CopyTo(stream);
                string url = files + name;
                switch (file.Name)
                {
                    case "file_texture": lot["planImageURL"] = url; if ((string)lot["preview"] == "") lot["preview"] = url; break;
                    case "preview": lot["preview"] = url; break;
                    case "file_model": lot["fileModel"] = url; lot["fileModelMd5"] = Md5(path); break;
                    case "file_render": lot["fileRender"] = url; break;
                    case "file_source":
                        // a model comes in as .pab, alone or in the zip the app packs it in with its textures
                        // (UIAPI.ImportModelIE): the archive's files are kept beside it; no other format is converted
                        lot["fileSource"] = url;
                        string pab = name.EndsWith(".zip") ? Unzip(path) : name.EndsWith(".pab") ? path : null;
                        if (pab != null) { lot["fileModel"] = files + Path.GetFileName(pab); lot["fileModelMd5"] = Md5(pab); }
                        lot["import_status"] = pab != null ? "complete" : "fail";   // the app's names (Lot.TaskStatus)
                        lot["import_error"] = pab != null ? "" : "Only .pab models can be imported";
                        break;
                }
            }
            lot["lastModified"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var cat = FindCategory(lib, c.Field("category_id"));
            if (cat != null && !Catalog.Strings(cat["lotsId"]).Contains(id))
                cat["lotsId"] = string.Join(",", Catalog.Strings(cat["lotsId"]).Append(id));
            return (Ok(lib, new JsonObject
            {
                ["lot"] = lot.DeepClone(),
                ["shared_lots"] = new JsonArray(lots.OfType<JsonObject>().Where(l => l["shared"]?.GetValue<bool>() == true).Select(l => (JsonNode)(string)l["id"]).ToArray()),
            }), true);
        });

        // The lot's fields from the form (names as APITelromexCatalog.LotToFields sends them).
        static void Fill(JsonObject lot, JsonObject f, string lotType, string name, string lang)
        {
            string F(string key) => f[key]?.ToString();
            lot["caption"] = F($"name[{lang}]") ?? F("name[en]") ?? name;
            bool material = lotType == "textures" || F("type") == "material";
            lot["type"] = material ? "material" : "object";
            lot["lotGroup"] = material ? "Material" : lotType == "lot_groups" ? "GroupFurniture" : lotType == "designs" ? "TypalRoom" : F("catalog_lots_groups_id") switch
            {
                "1" => "Doors", "2" => "Windows", "6" => "Walls", "31" => "GroupFurniture", "14" => "TypalRoom", "241" => "WallTemplate", _ => "Furniture",
            };
            lot["typeOnPlan"] = F("types_on_plan_id") switch { "12" => "SimpleDoor", "13" => "SimpleWindow", _ => "None" };
            string N(string key, string fallback) => float.TryParse(F(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v.ToString(CultureInfo.InvariantCulture) : fallback;
            var size = Catalog.Size(lot).Select(v => v.ToString(CultureInfo.InvariantCulture)).ToArray();
            lot["size"] = $"({N("size_x", size[0])}, {N("size_y", size[1])}, {N("size_z", size[2])})";
            if (F("color") != null) lot["color"] = F("color");
            if (int.TryParse(F("opacity"), out int alpha)) lot["alpha"] = alpha;
            if (F("article") != null) lot["article"] = F("article");
            if (F("formula") != null) lot["formula"] = F("formula");
            if (f["modifiers[]"] != null) lot["modifiers"] = string.Join(";", Catalog.Strings(f["modifiers[]"]));
            var all = new JsonObject();   // the lot's params with their texts (a window editor's ParametricHole, CutContourData), as allModifiers
            foreach (var field in f.Where(p => p.Key.StartsWith("params[")).ToList())
            {
                string text = F("params_text" + field.Key.Substring("params".Length));
                all[field.Value.ToString()] = text != null ? new JsonArray(text) : new JsonArray();
            }
            if (all.Count > 0) lot["allModifiers"] = all;
            if (F("source_id") != null) lot["parent_id"] = F("source_id");
        }

        // Unpacks the archive's files (by their names) beside it; the path of its .pab model, or null.
        static string Unzip(string zip)
        {
            string model = null;
            try
            {
                using var archive = System.IO.Compression.ZipFile.OpenRead(zip);
                foreach (var entry in archive.Entries.Where(e => e.Name.Length > 0 && !e.Name.StartsWith(".")))
                {
                    string path = Path.Combine(Path.GetDirectoryName(zip), entry.Name);
                    System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, path, true);
                    if (model == null && entry.Name.ToLowerInvariant().EndsWith(".pab")) model = path;
                }
            }
            catch (InvalidDataException) { }
            return model;
        }

        static string Md5(string path)
        {
            using var md5 = System.Security.Cryptography.MD5.Create();
            return Convert.ToHexString(md5.ComputeHash(System.IO.File.ReadAllBytes(path))).ToLowerInvariant();
        }

        // Ids of the users' lots: above the catalogue's, one counter for the whole server.
        static long NewLotId(DataStore data)
        {
            var counter = data.Read("catalog/next_lot_id.json") as JsonObject ?? new JsonObject { ["next"] = 1000001 };
            long id = long.Parse(counter["next"].ToString());
            counter["next"] = id + 1;
            data.Write("catalog/next_lot_id.json", counter);
            return id;
        }

        // POST /<lang>/libraries/getownerinfo/ (ownership UID-<id> or TID-<id>): the owner's name and picture.
        [Route(RouteAttribute.Root, "/libraries/getownerinfo", "POST")]
        static object OwnerInfo(Call c)
        {
            var parts = c.Field("ownership").Split('-', 2);
            string name = null;
            if (parts.Length == 2 && parts[0] == "UID")
                name = (string)(c.Data.Read("users.json") as JsonArray)?.OfType<JsonObject>().FirstOrDefault(u => u["id"]?.ToString() == parts[1])?["name"];
            else if (parts.Length == 2 && parts[0] == "TID")
                name = (string)(c.Data.Read("teams.json") as JsonArray)?.OfType<JsonObject>().FirstOrDefault(t => t["id"]?.ToString() == parts[1])?["caption"];
            return name == null
                ? new JsonObject { ["success"] = false, ["errorText"] = "Owner not found", ["data"] = new JsonObject() }
                : new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["name"] = name, ["picture"] = "" } };
        }

        // GET catalog.ROOT/files/users/<id>/... (teams/<id>/...): the files uploaded to a library.
        [Route(RouteAttribute.Catalog, "/files/users/*", "GET")]
        [Route(RouteAttribute.Catalog, "/files/teams/*", "GET")]
        static object Files(Call c)
        {
            var parts = c.Path.Split('/', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();   // users, <id>, <lot>, <file>
            if (parts.Length != 4 || parts.Any(p => p == ".." || p.StartsWith(".")))
                return Results.NotFound();
            string path = c.Data.PathOf($"{parts[0]}/{parts[1]}/files/{parts[2]}/{parts[3]}");
            return System.IO.File.Exists(path) ? Results.File(path, Catalog.ContentType(path)) : Results.NotFound();
        }

        // The owner's saved objects (users/<id>/saved.json), changed under the lock.
        static object EditSaved(Call c, Func<Owner, JsonArray, (JsonObject Answer, bool Changed)> edit)
        {
            lock (sync)
            {
                var owner = OwnerOf(c);
                var saved = c.Data.Read(owner.Dir + "/saved.json") as JsonArray ?? new JsonArray();
                var (answer, changed) = edit(owner, saved);
                if (changed)
                    c.Data.Write(owner.Dir + "/saved.json", saved);
                return answer;
            }
        }

        // POST /<lang>/favorites/catalog: the saved objects ("data" is the object's state as a JSON string).
        [Route(RouteAttribute.Root, "/favorites/catalog", "POST")]
        static object Saved(Call c) => EditSaved(c, (owner, saved) =>
            (new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["items"] = saved.DeepClone() } }, false));

        // POST /<lang>/favorites/catalogedit: per object i, id[i] ("0": new), caption[i], lot_id[i], category_id[i],
        // library_id[i], data[i] and the file preview[i].
        [Route(RouteAttribute.Root, "/favorites/catalogedit", "POST")]
        static object SaveObjects(Call c) => EditSaved(c, (owner, saved) =>
        {
            var answers = new JsonArray();
            for (int i = 0; c.Form?.ContainsKey($"data[{i}]") == true; i++)
            {
                string id = c.Field($"id[{i}]", "0");
                var item = saved.OfType<JsonObject>().FirstOrDefault(s => (string)s["id"] == id);
                if (item == null)
                {
                    id = NewLotId(c.Data).ToString();
                    item = new JsonObject { ["id"] = id, ["preview"] = "" };
                    saved.Add(item);
                }
                foreach (var field in new[] { "caption", "lot_id", "category_id", "library_id", "data" })
                    item[field] = c.Field($"{field}[{i}]", (string)item[field] ?? (field == "category_id" || field == "library_id" ? "0" : ""));
                item["modified"] = DataStore.Now;
                var preview = c.Form.Files.GetFile($"preview[{i}]");
                if (preview != null)
                {
                    string path = c.Data.PathOf($"{owner.Dir}/files/p{id}/preview.png");
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var stream = System.IO.File.Create(path))
                        preview.CopyTo(stream);
                    item["preview"] = (c.RootHost != null ? "https://catalog." + c.RootHost : c.RootUrl) + $"/files/{owner.Dir}/p{id}/preview.png";
                }
                answers.Add(new JsonObject
                {
                    ["data"] = new JsonObject { ["index"] = i, ["id"] = id, ["modified"] = item["modified"].DeepClone(), ["caption"] = (string)item["caption"], ["preview"] = (string)item["preview"] },
                });
            }
            return (new JsonObject { ["success"] = true, ["data"] = answers }, answers.Count > 0);
        });

        // POST /<lang>/favorites/catalogdelete: id[i].
        [Route(RouteAttribute.Root, "/favorites/catalogdelete", "POST")]
        static object DeleteSaved(Call c) => EditSaved(c, (owner, saved) =>
        {
            var ids = c.Fields("id").ToHashSet();
            foreach (var item in saved.OfType<JsonObject>().Where(s => ids.Contains((string)s["id"])).ToList())
            {
                saved.Remove(item);
                var dir = new DirectoryInfo(c.Data.PathOf($"{owner.Dir}/files/p{(string)item["id"]}"));
                if (dir.Exists) dir.Delete(true);
            }
            return (new JsonObject { ["success"] = true }, true);
        });
    }
}
