// Stands in for the product's update service on standalone.: the app's update check (UpdateManager) and the update
// archives it downloads. Data: updates/<version>/ in the data folder, each the folder of files that version's update
// copies over the app folder (written by hand or by a test); the latest version is the highest folder name, and its
// archive is that folder zipped.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    static class Updates
    {
        // GET standalone./api/editorCheckUpdate?version=1.0.0&file=update|windows&lang=en: up to date, or the newer version
        // and the URL of its archive (the app downloads it from the same host name).
        [Route(RouteAttribute.Standalone, "/api/editorCheckUpdate", "GET")]
        static object Check(Call c)
        {
            if (!Version.TryParse(c.Field("version"), out var asked))
                return new { success = false, errorText = "unknown version" };
            var latest = Versions(c.Data).Select(d => d.Version).DefaultIfEmpty(asked).Max();
            if (latest <= asked)
                return new { success = true };
            return new
            {
                success = false,
                errorText = "outdated",
                data = new { updFile = $"https://standalone.{c.RootHost}/updates/Telromex_{latest}.zip", lastVersion = latest.ToString() },
            };
        }

        // GET standalone./updates/Telromex_<version>.zip: the folder updates/<version>/ as a zip archive.
        [Route(RouteAttribute.Standalone, "/updates/*", "GET")]
        static object Archive(Call c)
        {
            string name = Path.GetFileName(c.Path);
            string version = name.EndsWith(".zip") && name.Contains('_') ? name.Substring(name.LastIndexOf('_') + 1)[..^4] : "";
            var folder = Version.TryParse(version, out var v) ? Versions(c.Data).FirstOrDefault(d => d.Version == v).Folder : null;
            if (folder == null)
                return Results.NotFound();
            var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(folder, zip);
            return Results.Bytes(zip.ToArray(), "application/zip", name);
        }

        // The version folders under updates/ (their names parsed as versions).
        static (Version Version, string Folder)[] Versions(DataStore data)
        {
            var dir = new DirectoryInfo(data.PathOf("updates"));
            return !dir.Exists ? new (Version, string)[0] : dir.GetDirectories()
                .Select(d => (Version: Version.TryParse(d.Name, out var v) ? v : null, Folder: d.FullName)).Where(d => d.Version != null).ToArray();
        }
    }
}
