// The product's bug report service: POST https://ROOT/api/bugreport (multipart: message, email, subject, ts, sign and the
// logs as file[0..2]: log.txt, log_prev.txt, render_log.txt), sent by the app's feedback form (ErrorManager.SendBugReport).
// Each report is stored in the data as bugreports/<n>/report.json (its fields, its user, the time and the
// names of its files) with the attached files beside it under their own names.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Telromex.Server
{
    static class BugReports
    {
        static readonly object sync = new object();

        [Route(RouteAttribute.Root, "/api/bugreport", "POST")]
        static object Send(Call c)
        {
            if (c.Form == null)
                return new { success = false, errorText = "no report" };
            string user = c.Token is string t && t.Length > 0 ? c.User.Name : c.Data.LastUser?.Name ?? "";   // sent without a token: the user signed in last
            var report = new JsonObject { ["user"] = user, ["time"] = DataStore.Now };
            foreach (var name in new[] { "subject", "message", "email", "ts", "sign" })
                report[name] = c.Field(name);
            string dir;
            lock (sync)
            {
                int n = Directory.Exists(c.Data.PathOf("bugreports"))
                    ? Directory.GetDirectories(c.Data.PathOf("bugreports")).Select(d => int.TryParse(Path.GetFileName(d), out int i) ? i : 0).DefaultIfEmpty(0).Max() + 1 : 1;
                dir = "bugreports/" + n;
                Directory.CreateDirectory(c.Data.PathOf(dir));
            }
            var files = new JsonArray();
            foreach (var file in c.Form.Files)
            {
                string name = Path.GetFileName(file.FileName);
                if (name.Length == 0 || name == "report.json") continue;
                using (var stream = File.Create(c.Data.PathOf(dir + "/" + name)))
                    file.CopyTo(stream);
                files.Add(name);
            }
            report["files"] = files;
            c.Data.Write(dir + "/report.json", report);
            return new { success = true };
        }
    }
}
