// A user of the server replacement: its record in users.json and its folder users/<id>/ in the data.
using System.Linq;
using System.Text.Json.Nodes;

namespace Telromex.Server
{
    public sealed class User
    {
        public User(JsonObject record) { Record = record; }

        public JsonObject Record { get; }
        public int Id => (int)Record["id"];
        public string Name => (string)Record["name"];
        public string Email => (string)Record["email"] ?? "";
        public string Lang => (string)Record["lang"] ?? "";
        public string[] CatalogAccessKeys => (Record["catalogAccessKeys"] as JsonArray)?.Select(k => (string)k).ToArray() ?? new string[0];

        // The user's folder in the data (relative).
        public string Dir => "users/" + Id;
    }
}
