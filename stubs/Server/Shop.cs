// The product's store, tariffs and payments, answering "unpaid": the free tariff (no tariff object: the app keeps its
// defaults and refuses every paid feature), the goods with their prices (data/store/goods.json, none bought), and every
// payment refused. Only a test's own in-process call (GivePaidTariff) gives a user a paid tariff, for this run only.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    public static class Shop
    {
        // Gives the user (by name) a paid tariff in this running server: getgoods then sends it (its options, alias,
        // name, expire, goods) and the payment calls allow. Kept in memory only: nothing in the data folder can do it.
        public static void GivePaidTariff(DataStore data, string userName, JsonObject tariff) =>
            data.PaidTariffs[data.SignIn(userName).Id] = (JsonObject)tariff.DeepClone();

        static JsonObject PaidTariff(Call c) => c.Data.PaidTariffs.TryGetValue(c.User.Id, out var t) ? t : null;

        // POST /<lang>/users/getgoods: balance, goods and, only when paid, the tariff.
        [Route(RouteAttribute.Root, "/users/getgoods", "POST")]
        static object Goods(Call c)
        {
            var goods = JsonNode.Parse(File.ReadAllText(DataStore.Shipped("store/goods.json")));
            var data = new JsonObject
            {
                ["balance"] = 0, ["currency"] = "RUB",
                ["token_balance"] = new JsonObject { ["purchased"] = 0, ["bonus"] = 0, ["subscription"] = 0, ["carried"] = 0 },
                ["goods"] = goods,
            };
            var tariff = PaidTariff(c);
            if (tariff != null)
                data["tariff"] = tariff.DeepClone();
            return new JsonObject { ["success"] = true, ["data"] = data };
        }

        // Checks before a payment: refused ("Method not allowed" = not allowed on the user's tariff) unless paid.
        [Route(RouteAttribute.Root, "/projects/checkProduct", "POST")]
        [Route(RouteAttribute.Root, "/projects/checkEstimate", "POST")]
        static object Check(Call c) => PaidTariff(c) != null
            ? new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["price"] = 0, ["deposit"] = 0 } }
            : new JsonObject { ["success"] = false, ["errorText"] = "Method not allowed", ["data"] = new JsonObject() };

        // Payments: refused unless paid; a paid one is recorded with its fields in users/<id>/orders.jsonl, and a file it carries
        // (a plan, a wall elevation) is kept in the user's gallery, its URL answered as imgUri.
        [Route(RouteAttribute.Root, "/projects/payProduct", "POST")]
        [Route(RouteAttribute.Root, "/projects/saveEstimate", "POST")]
        [Route(RouteAttribute.Root, "/projects/checkPreview")]
        static object Pay(Call c)
        {
            if (PaidTariff(c) == null)
                return new { success = false, errorText = "Method not allowed" };
            var order = new JsonObject { ["path"] = c.Path, ["time"] = DataStore.Now };
            foreach (var field in c.Form ?? FormCollection.Empty)
                order[field.Key] = field.Value.ToString();
            string imgUri = null;
            foreach (var file in c.Form?.Files ?? Enumerable.Empty<IFormFile>())
            {
                order[file.Name] = file.FileName;   // the file itself in the user's gallery: users/<id>/files/gallery/<n>/<name>
                string gallery = c.Data.PathOf(c.User.Dir + "/files/gallery");
                string dir = $"{c.User.Dir}/files/gallery/{(Directory.Exists(gallery) ? Directory.GetDirectories(gallery).Length : 0) + 1}";
                Directory.CreateDirectory(c.Data.PathOf(dir));
                using (var stream = File.Create(c.Data.PathOf(dir + "/" + Path.GetFileName(file.FileName))))
                    file.CopyTo(stream);
                imgUri = (c.RootHost != null ? "https://catalog." + c.RootHost : c.RootUrl) + "/files/" + dir.Replace("/files/", "/") + "/" + Path.GetFileName(file.FileName);
                order[file.Name + "_url"] = imgUri;   // for the project's results (a task's preview: Renders.cs)
            }
            c.Data.Append(c.User.Dir + "/orders.jsonl", order.ToJsonString(Routes.Json));
            return new { success = true, data = imgUri == null ? new JsonObject() : new JsonObject { ["imgUri"] = imgUri } };
        }
    }
}
