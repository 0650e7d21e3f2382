// The product's translation files: upload/i18n/languages.json and upload/i18n/unity3d_<lang>.xml, made of the shipped
// files data/i18n/<lang>/*.xml (each <words><w key="...">word</w></words>; each part of the app adds its own file of keys).
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    static class Translations
    {
        [Route(RouteAttribute.Root, "/upload/i18n/languages.json", "GET")]
        static object Languages(Call c) =>
            Results.Text(File.ReadAllText(DataStore.Shipped("i18n/languages.json")), "application/json; charset=utf-8");

        [Route(RouteAttribute.Root, "/upload/i18n/unity3d_*", "GET")]
        static object Words(Call c)
        {
            string name = Path.GetFileName(c.Path);
            string lang = name.Substring("unity3d_".Length).Replace(".xml", "");
            string dir = DataStore.Shipped("i18n/" + lang);
            if (!name.EndsWith(".xml") || lang.Length == 0 || !lang.All(char.IsAsciiLetterLower) || !Directory.Exists(dir))
                return Results.NotFound();
            var words = new XElement("words");
            foreach (var file in Directory.GetFiles(dir, "*.xml").OrderBy(f => f))
                words.Add(XDocument.Load(file).Root.Elements());
            return Results.Text(new XDocument(new XDeclaration("1.0", "utf-8", null), words).ToString(), "text/xml; charset=utf-8");
        }
    }
}
