// The floors' background images (substrates) of the product's server and its plan recognition service, which can't be
// had: the image a floor's substrate window uploads is kept with its project (projects/<id>/bg_<floor>.jpg, its URL in the
// project's "substrates" as floor_<floor>), served back and deleted; a recognition is answered once the user has paid
// for it (an order with act "planrecognition" for the project and floor, see Shop), as walls found in that image:
// long straight dark strokes, horizontal and vertical, in the layout SDImporter reads (the image's top-left corner the
// origin, y downwards, lengths as fractions of the image's diagonal).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using StbImageSharp;

namespace Telromex.Server
{
    static class Substrates
    {
        // POST ROOT/projects/uploadBG/?id=&floorId= (file qqfile): the floor's new image.
        [Route(RouteAttribute.Root, "/projects/uploadBG", "POST")]
        static object Upload(Call c)
        {
            var file = c.Form?.Files.GetFile("qqfile");
            if (file == null)
                return new { success = false, errorText = "No image" };
            string floor = c.Field("floorId");
            if (!int.TryParse(floor, out _))
                return new { success = false, errorText = "Wrong floor" };
            string url = null;
            var answer = Change(c, project =>
            {
                string path = $"projects/{project["id"]}/bg_{floor}.jpg";
                Directory.CreateDirectory(Path.GetDirectoryName(c.Data.PathOf(path)));
                using (var stream = File.Create(c.Data.PathOf(path)))
                    file.CopyTo(stream);
                url = $"{c.RootUrl}/files/{path}?v={DataStore.Now}";
                var substrates = project["substrates"] as JsonObject ?? (JsonObject)(project["substrates"] = new JsonObject());
                substrates["floor_" + floor] = url;
            });
            return url == null ? answer : new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["url"] = url, ["floorId"] = int.Parse(floor) } };
        }

        // GET ROOT/projects/deletebg/?id=&floorId=
        [Route(RouteAttribute.Root, "/projects/deletebg")]
        static object Delete(Call c) => Change(c, project =>
        {
            (project["substrates"] as JsonObject)?.Remove("floor_" + c.Field("floorId"));
            File.Delete(c.Data.PathOf($"projects/{project["id"]}/bg_{c.Field("floorId")}.jpg"));
        });

        // POST ROOT/projects/getPlanRecognition/ (id, floorId): the plan recognised in the floor's image, once paid for.
        [Route(RouteAttribute.Root, "/projects/getPlanRecognition", "POST")]
        static object Recognition(Call c)
        {
            var user = c.LocalUser;
            string id = c.Field("id"), floor = c.Field("floorId");
            string orders = c.Data.PathOf(user.Dir + "/orders.jsonl");
            bool ordered = File.Exists(orders) && File.ReadAllLines(orders).Select(l => JsonNode.Parse(l)).Any(o =>
                (string)o["act"] == "planrecognition" && (string)o["id"] == id && (string)o["floorId"] == floor);
            string image = c.Data.PathOf($"projects/{id}/bg_{floor}.jpg");
            if (!ordered || !File.Exists(image))
                return new { success = false, errorText = "No recognition ordered" };
            var plan = Recognize(File.ReadAllBytes(image));
            Console.WriteLine($"plan recognition of project {id}, floor {floor}: {plan["walls"].AsArray().Count} walls");
            return new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["planrecognition"] = plan } };
        }

        // The walls of a plan image: each band of dark pixel runs (rows for horizontal walls, columns for vertical ones)
        // at least a tenth of the image's smaller side long, its thickness the wall's width, its ends drawn in by half of it.
        internal static JsonObject Recognize(byte[] bytes)
        {
            var image = ImageResult.FromMemory(bytes, ColorComponents.Grey);
            int w = image.Width, h = image.Height;
            bool Dark(int x, int y) => image.Data[y * w + x] < 128;
            float diagonal = MathF.Sqrt(w * w + h * h);
            int min = Math.Max(4, Math.Min(w, h) / 10);
            var walls = new JsonArray();
            foreach (bool horizontal in new[] { true, false })
            {
                int lines = horizontal ? h : w, along = horizontal ? w : h;
                var open = new List<int[]>();   // bands: start, end, first line, last line
                var bands = new List<int[]>();
                for (int line = 0; line < lines; line++)
                {
                    for (int i = 0; i < along; i++)
                    {
                        if (!(horizontal ? Dark(i, line) : Dark(line, i))) continue;
                        int start = i;
                        while (i < along && (horizontal ? Dark(i, line) : Dark(line, i))) i++;
                        if (i - start < min) continue;
                        var band = open.FirstOrDefault(b => b[3] == line - 1 && Math.Abs(b[0] - start) <= 2 && Math.Abs(b[1] - i) <= 2);
                        if (band == null) open.Add(band = new[] { start, i, line, line });
                        band[3] = line;
                    }
                    bands.AddRange(open.Where(b => b[3] < line));
                    open.RemoveAll(b => b[3] < line);
                }
                bands.AddRange(open);
                foreach (var b in bands)
                {
                    float thick = b[3] - b[2] + 1, middle = (b[2] + b[3] + 1) / 2f;
                    if (thick * 4 > b[1] - b[0]) continue;   // a blot, not a stroke
                    float s = b[0] + thick / 2, e = b[1] - thick / 2;
                    JsonObject Point(float a, float m) => new JsonObject
                    {
                        ["x"] = (horizontal ? a : m) / diagonal, ["y"] = (horizontal ? m : a) / diagonal,
                    };
                    walls.Add(new JsonObject { ["start"] = Point(s, middle), ["end"] = Point(e, middle), ["width"] = thick / diagonal });
                }
            }
            return new JsonObject { ["walls"] = walls, ["doors"] = new JsonArray(), ["windows"] = new JsonArray() };
        }

        // Changes the project of the call (id) that the signed-in user may open, as Projects keeps it.
        static object Change(Call c, Action<JsonObject> change)
        {
            var user = c.LocalUser;
            lock (Projects.sync)
            {
                var records = Projects.Records(c.Data);
                var project = records.OfType<JsonObject>().FirstOrDefault(p => p["id"].ToString() == c.Field("id"));
                if (project == null || !Projects.CanOpen(c.Data, project, user))
                    return new { success = false, errorText = "Project not found" };
                change(project);
                c.Data.Write("projects.json", records);
                return new { success = true, data = new { } };
            }
        }
    }
}
