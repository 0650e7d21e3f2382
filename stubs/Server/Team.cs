// A team of the server replacement: its record in teams.json (members by user name with their role) and its folder teams/<id>/.
using System.Linq;
using System.Text.Json.Nodes;

namespace Telromex.Server
{
    public sealed class Team
    {
        public Team(JsonObject record) { Record = record; }

        public JsonObject Record { get; }
        public int Id => (int)Record["id"];
        public string Caption => (string)Record["caption"] ?? "";
        public string Dir => "teams/" + Id;

        // owner, administrator, member or blocked; null when the user is not in the team.
        public string Role(User user) => (string)(Record["members"] as JsonObject)?[user.Name];

        public string Owner => (Record["members"] as JsonObject)?.FirstOrDefault(m => (string)m.Value == "owner").Key;
    }
}
