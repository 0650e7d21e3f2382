// The product's catalogue server (catalog.ROOT): init, the library files and side files it names, and the lot search
// (api/v2.1), from the shipped plain data in data/catalog (init.json, libraries/<id>.json, lots.json, props.json,
// brands.json, units.json, models/*.pab, images/*.png) and the lots users made in their own libraries (Libraries.cs).
// Names and captions are shipped as {"en": ..., "ru": ...} and answered in the language asked for; "{files}" in the
// data stands for the URL of data/catalog as the app reaches it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    static class Catalog
    {
        static readonly string[] Langs = { "en", "ru" };

        static JsonNode Shipped(string relative) => JsonNode.Parse(System.IO.File.ReadAllText(DataStore.Shipped("catalog/" + relative)));

        // https://catalog.ROOT/files/catalog
        static string FilesUrl(Call c) => (c.RootHost != null ? "https://catalog." + c.RootHost : c.RootUrl) + "/files/catalog";

        static string LangOf(string lang) => Langs.Contains(lang) ? lang : "en";

        // The node as the app reads it in lang: shipped names and captions in lang, "{files}" as a URL.
        static JsonNode Localize(JsonNode node, string lang, string files)
        {
            switch (node)
            {
                case JsonObject o:
                    var res = new JsonObject();
                    foreach (var (key, value) in o)
                        res[key] = (key == "name" || key == "caption") && value is JsonObject names
                            ? (JsonNode)((string)(names[lang] ?? names["en"]) ?? "")
                            : Localize(value, lang, files);
                    return res;
                case JsonArray a:
                    return new JsonArray(a.Select(n => Localize(n, lang, files)).ToArray());
                case JsonValue v when v.TryGetValue(out string s):
                    return s.Replace("{files}", files);
                default:
                    return node?.DeepClone();
            }
        }

        // POST catalog.ROOT/api/v2.1/init/ (keys[i], lang): options, the libraries' URLs, side files and filters.
        [Route(RouteAttribute.Catalog, "/api/v2.1/init", "POST")]
        static object Init(Call c)
        {
            if (c.Fields("keys").Length == 0)
                return Results.BadRequest("Access keys were not specified");
            string lang = LangOf(c.Field("lang", "en")), files = FilesUrl(c);
            var init = (JsonObject)Shipped("init.json");
            string modified = (string)init["modified"].ToString();
            var answer = (JsonObject)Localize(init, lang, files);
            answer.Remove("modified");
            answer["libraries"] = new JsonArray(init["libraries"].AsArray().Select(id => (JsonNode)$"{files}/{lang}/libraries/{id}.json?{modified}").ToArray());
            answer["props"] = $"{files}/{lang}/props.json";
            answer["brands"] = $"{files}/{lang}/brands.json";
            answer["presets"] = "";
            answer["livesearch"] = "";
            return answer;
        }

        // GET catalog.ROOT/files/catalog/<lang>/<file>.json (a library, props, brands: in that language) or /<file> (models, images).
        [Route(RouteAttribute.Catalog, "/files/catalog/*", "GET")]
        static object Files(Call c)
        {
            var parts = c.Path.Substring("/files/catalog/".Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts.Any(p => p == ".." || p.StartsWith(".")))
                return Results.NotFound();
            if (parts.Length > 1 && Langs.Contains(parts[0]) && parts[^1].EndsWith(".json"))
            {
                string json = DataStore.Shipped("catalog/" + string.Join("/", parts.Skip(1)));
                if (!System.IO.File.Exists(json))
                    return Results.NotFound();
                if (parts[1] == "libraries")
                    return Library(c, (JsonObject)JsonNode.Parse(System.IO.File.ReadAllText(json)), parts[0]);
                return Localize(JsonNode.Parse(System.IO.File.ReadAllText(json)), parts[0], FilesUrl(c));
            }
            string path = DataStore.Shipped("catalog/" + string.Join("/", parts));
            return System.IO.File.Exists(path) ? Results.File(path, ContentType(path)) : Results.NotFound();
        }

        internal static string ContentType(string path) => Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".json" => "application/json",
            _ => "application/octet-stream",
        };

        // A library file: each category with the count of its lots and the ids of the first four (its preview).
        static JsonNode Library(Call c, JsonObject library, string lang)
        {
            var lots = CatalogLots();
            void Count(JsonArray categories)
            {
                foreach (var cat in categories.OfType<JsonObject>())
                {
                    var sub = cat["categories"] as JsonArray ?? new JsonArray();
                    cat["categories"] = sub;
                    Count(sub);
                    var ids = CategoryIds(cat);
                    var inCat = lots.Where(l => Strings(l["categories"]).Any(ids.Contains)).Select(l => (string)l["id"]).ToList();
                    cat["lotsCount"] = inCat.Count;
                    cat["lotsId"] = string.Join(",", inCat.Take(4));
                }
            }
            Count(library["categories"] as JsonArray ?? new JsonArray());
            return Localize(library, lang, FilesUrl(c));
        }

        static HashSet<string> CategoryIds(JsonObject cat)
        {
            var ids = new HashSet<string> { (string)cat["id"] };
            foreach (var sub in (cat["categories"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                ids.UnionWith(CategoryIds(sub));
            return ids;
        }

        static List<JsonObject> CatalogLots() => Shipped("lots.json").AsArray().OfType<JsonObject>().ToList();

        internal static IEnumerable<string> Strings(JsonNode node) => node switch
        {
            JsonArray a => a.Select(n => n?.ToString()).Where(s => !string.IsNullOrEmpty(s)),
            JsonValue v => v.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries),
            _ => Enumerable.Empty<string>(),
        };

        // Lot sizes are "(x, y, z)" in metres.
        internal static float[] Size(JsonObject lot)
        {
            var s = ((string)lot["size"] ?? "(1, 1, 1)").Trim('(', ')').Split(',');
            return s.Length == 3 ? s.Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray() : new float[] { 1, 1, 1 };
        }

        static bool IsMaterial(JsonObject lot) => (string)lot["type"] == "material" || ((string)lot["type"] ?? "").StartsWith("Material");

        // POST catalog.ROOT/api/v2.1/search/: the lots that match every criterion sent (ids, categories, filters,
        // prefilters, brands, replacements, text, type, group, ownership, sizes), sorted and paged; with the filters,
        // brands and size range found among the lots that match the other criteria.
        [Route(RouteAttribute.Catalog, "/api/v2.1/search", "POST")]
        static object Search(Call c)
        {
            string lang = LangOf(c.Field("lang", "en"));
            var ids = Indexed(c, "id").Select(id => id.StartsWith("u3d_") ? id.Substring(4) : id.StartsWith("u_") || id.StartsWith("p_") ? id.Substring(2) : id).ToHashSet();
            var categories = Indexed(c, "categories").ToHashSet();
            var brands = Indexed(c, "brands").ToHashSet();
            var replacements = Indexed(c, "replacements").ToHashSet();
            var filters = Indexed(c, "filters").Concat(Indexed(c, "prefilters")).ToList();
            string q = c.Field("q").Trim(), type = c.Field("type"), group = c.Field("g");
            string scope = c.Field("scope"), ownership = c.Field("ownership_v2");
            bool anyOwner = c.Field("disregard_ownership") == "1";
            string own = c.Token is string t && t.Length > 0 ? "UID-" + c.User.Id : null;

            // where the lots come from: the catalogue, the caller's own lots, shared lots, any owner's (by id)
            var lots = new List<JsonObject>();
            if (scope != "ownership_search" && scope != "shared_search")
                lots.AddRange(CatalogLots());
            foreach (var (owner, lot) in Libraries.AllLots(c.Data))
            {
                bool mine = owner == own || owner == ownership;
                bool take = scope == "ownership_search" ? owner == ownership && ownership.Length > 0
                    : scope == "shared_search" ? lot["shared"]?.GetValue<bool>() == true
                    : mine || (anyOwner && ids.Count > 0);
                if (take)
                    lots.Add(lot);
            }

            var groups = FilterGroups();
            var filterSets = filters.GroupBy(f => groups.TryGetValue(f, out var g) ? g : "f" + f).Select(g => g.ToHashSet()).ToList();
            bool Base(JsonObject l) =>
                (ids.Count == 0 || ids.Contains((string)l["id"]))
                && (categories.Count == 0 || Strings(l["categories"]).Any(categories.Contains))
                && (replacements.Count == 0 || Strings(l["replacements"]).Any(replacements.Contains))
                && (q.Length == 0 || Matches(l, q))
                && (type.Length == 0 || (type == "Material" ? IsMaterial(l) : type == "Object" ? !IsMaterial(l) : (string)l["lotGroup"] == type || (string)l["type"] == type))
                && (group.Length == 0 || (string)l["lotGroup"] == group || (string)l["type"] == group);
            var found = lots.Where(Base).ToList();
            var matched = found.Where(l =>
                filterSets.All(set => Strings(l["filters"]).Any(set.Contains))
                && (brands.Count == 0 || brands.Contains(l["brandsId"]?.ToString() ?? ""))
                && InSize(c, Size(l))).ToList();

            matched = Sort(matched, c.Field("order_field"), c.Field("order_dir"));
            int offset = int.TryParse(c.Field("offset"), out int o) ? Math.Max(0, o) : 0;
            int count = int.TryParse(c.Field("count"), out int n) && n > 0 ? n : int.MaxValue;
            string files = FilesUrl(c);
            var page = matched.Skip(offset).Take(count).Select(l => (JsonObject)Localize(WithMd5(l), lang, files)).ToList();
            string asked = string.Join(" ", (c.Form ?? FormCollection.Empty).Where(f => f.Key != "lang" && !f.Key.StartsWith("keys[")).Select(f => $"{f.Key}={f.Value}"));
            Console.WriteLine($"catalogue search ({asked}): {matched.Count} lots{(page.Count > 0 ? ": " : "")}{string.Join(", ", page.Select(l => $"{l["id"]} {l["caption"]}"))}");
            var sizes = found.Select(Size).ToList();
            float Min(int i) => sizes.Count == 0 ? 0 : sizes.Min(s => s[i]);
            float Max(int i) => sizes.Count == 0 ? 0 : sizes.Max(s => s[i]);
            return new JsonObject
            {
                ["items"] = new JsonArray(page.ToArray()),
                ["total"] = matched.Count,
                ["filters"] = new JsonArray(found.SelectMany(l => Strings(l["filters"])).Distinct().Select(f => (JsonNode)f).ToArray()),
                ["brands"] = new JsonArray(found.Select(l => l["brandsId"]?.ToString()).Where(b => !string.IsNullOrEmpty(b)).Distinct().Select(b => (JsonNode)b).ToArray()),
                ["sizes"] = new JsonObject { ["min_x"] = Min(0), ["min_y"] = Min(1), ["min_z"] = Min(2), ["max_x"] = Max(0), ["max_y"] = Max(1), ["max_z"] = Max(2) },
                ["children_items"] = new JsonArray(),
            };
        }

        // GET catalog.ROOT/api/v2.1/search/units/?id[i]=...: the units (elements) of composite lots, from units.json (their
        // model is fileRender, which the app takes while the profile's config has no usePABModel). An item leaves its id out:
        // the app reads a unit's id as a float, which a JSON number does not unbox to, and takes "0".
        [Route(RouteAttribute.Catalog, "/api/v2.1/search/units", "GET")]
        static object Units(Call c)
        {
            var ids = c.Http.Request.Query.Where(q => q.Key.StartsWith("id[")).Select(q => q.Value.ToString()).ToHashSet();
            string lang = LangOf(c.Field("lang", "en")), files = FilesUrl(c);
            var items = Shipped("units.json").AsArray().OfType<JsonObject>().Where(u => ids.Contains((string)u["id"]))
                .Select(u => { var item = (JsonObject)Localize(u, lang, files); item.Remove("id"); return (JsonNode)item; });
            return new JsonObject { ["items"] = new JsonArray(items.ToArray()) };
        }

        // A shipped lot with the MD5 of its model file (fileModelMd5), as the app tells its downloads apart by it.
        static JsonObject WithMd5(JsonObject lot)
        {
            string model = (string)lot["fileModel"];
            if (model == null || !model.StartsWith("{files}/") || lot.ContainsKey("fileModelMd5"))
                return lot;
            var res = (JsonObject)lot.DeepClone();
            using (var md5 = System.Security.Cryptography.MD5.Create())
                res["fileModelMd5"] = Convert.ToHexString(md5.ComputeHash(System.IO.File.ReadAllBytes(DataStore.Shipped("catalog/" + model.Substring(8))))).ToLowerInvariant();
            return res;
        }

        // The fields name[0], name[1], ... (the app may skip indexes).
        static IEnumerable<string> Indexed(Call c, string name) =>
            (c.Form ?? FormCollection.Empty).Where(f => f.Key.StartsWith(name + "[") && f.Key.EndsWith("]") && !f.Key.Contains("]["))
                .Select(f => f.Value.ToString()).Where(v => v.Length > 0);

        // Filter id → its group, from init.json.
        static Dictionary<string, string> FilterGroups() =>
            Shipped("init.json")["filters"].AsArray().OfType<JsonObject>()
                .SelectMany(g => g["items"].AsArray().OfType<JsonObject>().Select(i => (Id: i["id"].ToString(), Group: g["id"].ToString())))
                .ToDictionary(x => x.Id, x => x.Group);

        // Text search: the id, the article or a word of the caption in any language.
        static bool Matches(JsonObject lot, string q)
        {
            if (q == (string)lot["id"] || q.Equals((string)lot["article"], StringComparison.OrdinalIgnoreCase))
                return true;
            var captions = lot["caption"] is JsonObject names ? names.Select(p => p.Value?.ToString()) : new[] { lot["caption"]?.ToString() };
            return captions.Any(s => s != null && s.Contains(q, StringComparison.OrdinalIgnoreCase));
        }

        static bool InSize(Call c, float[] size)
        {
            for (int i = 0; i < 3; i++)
            {
                string axis = "xyz"[i].ToString();
                if (float.TryParse(c.Field($"size[{axis}][min]"), NumberStyles.Float, CultureInfo.InvariantCulture, out float min) && size[i] < min) return false;
                if (float.TryParse(c.Field($"size[{axis}][max]"), NumberStyles.Float, CultureInfo.InvariantCulture, out float max) && size[i] > max) return false;
            }
            return true;
        }

        // order_field: id, data.caption.<lang>.keyword, data.size_x|y|z; order_dir asc|desc.
        static List<JsonObject> Sort(List<JsonObject> lots, string field, string dir)
        {
            Func<JsonObject, IComparable> key = null;
            if (field == "id")
                key = l => long.TryParse((string)l["id"], out long id) ? id : 0;
            else if (field.StartsWith("data.caption."))
            {
                string lang = field.Split('.')[2];
                key = l => (l["caption"] is JsonObject names ? (string)(names[lang] ?? names["en"]) : (string)l["caption"]) ?? "";
            }
            else if (field.StartsWith("data.size_") && field.Length == 11)
                key = l => Size(l)["xyz".IndexOf(field[10])];
            if (key == null)
                return lots;
            return dir == "desc" ? lots.OrderByDescending(key).ToList() : lots.OrderBy(key).ToList();
        }
    }
}
