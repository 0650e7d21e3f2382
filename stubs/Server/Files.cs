// The user's drive of the product's server: POST /<lang>/projects/sendFile (name, id: the project, file) stores a file
// the app sends (the hidden panel's project XML, ProjectSaverStatic.SendFileToUserDrive) and answers its URL, which the
// app opens; GET ROOT/files/drive/<user>/<file> serves it back.
// Data: users/<id>/drive/<name> (a later file of the same name replaces it).
using System.IO;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    static class Files
    {
        [Route(RouteAttribute.Root, "/projects/sendFile", "POST")]
        static object Send(Call c)
        {
            var user = c.LocalUser;
            var file = c.Form?.Files.GetFile("file");
            string name = Path.GetFileName(c.Field("name"));
            if (file == null || name.Length == 0 || name.StartsWith("."))
                return new { success = false, errorText = "No file" };
            string relative = $"{user.Dir}/drive/{name}";
            Directory.CreateDirectory(Path.GetDirectoryName(c.Data.PathOf(relative)));
            using (var stream = File.Create(c.Data.PathOf(relative)))
                file.CopyTo(stream);
            return new { success = true, url = $"{c.RootUrl}/files/drive/{user.Id}/{name}" };
        }

        [Route(RouteAttribute.Root, "/files/drive/*", "GET")]
        static object Get(Call c)
        {
            var parts = c.Path.Split('/', System.StringSplitOptions.RemoveEmptyEntries);   // files, drive, <user>, <file>
            if (parts.Length != 4 || !int.TryParse(parts[2], out _) || parts[3].StartsWith("."))
                return Results.NotFound();
            string path = c.Data.PathOf($"users/{parts[2]}/drive/{parts[3]}");
            return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
        }
    }
}
