// One request to the server replacement, as the [Route] methods read it: host area, team domain, language segment,
// path, form fields (urlencoded or multipart), query and the signed-in user named by the Bearer token.
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    public sealed class Call
    {
        public Call(HttpContext http, DataStore data, string area, string domain, string root, string lang, string path, IFormCollection form)
        {
            Http = http;
            Data = data;
            Area = area;
            Domain = domain;
            RootHost = root;
            Lang = lang ?? "en";
            Path = path;
            Form = form;
        }

        public HttpContext Http { get; }
        public DataStore Data { get; }
        public string Area { get; }
        public string Domain { get; }      // a team's sub-domain, "" on the root host
        public string RootHost { get; }    // telromex.example, ...; null when reached by another name (e.g. 127.0.0.1)
        public string Lang { get; }        // the /<lang>/ segment, "en" when there is none
        public string Path { get; }
        public IFormCollection Form { get; }

        // The root URL the app knows this server by (for URLs the answers hand out).
        public string RootUrl => RootHost != null ? "https://" + RootHost : $"{Http.Request.Scheme}://{Http.Request.Host}";

        public string Field(string name, string fallback = "")
        {
            if (Form != null && Form.TryGetValue(name, out var v) && v.Count > 0) return v[0];
            if (Http.Request.Query.TryGetValue(name, out var q) && q.Count > 0) return q[0];
            return fallback;
        }

        // The fields sent as name[0], name[1], ... in their order.
        public string[] Fields(string name)
        {
            if (Form == null) return new string[0];
            return Enumerable.Range(0, int.MaxValue).Select(i => name + "[" + i + "]").TakeWhile(Form.ContainsKey).Select(k => (string)Form[k][0]).ToArray();
        }

        // The token of "Authorization: Bearer <token>", or null.
        public string Token
        {
            get
            {
                string auth = Http.Request.Headers.Authorization;
                return auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;
            }
        }

        // The user the Bearer token names (any non-empty token; the user is created on first use); without one, 403.
        public User User
        {
            get
            {
                string token = Token;
                if (string.IsNullOrEmpty(token))
                    throw new CallRefused(Results.Json(new { success = false, errorText = "Unauthorized" }, Routes.Json, statusCode: 403));
                return Data.SignIn(token);
            }
        }

        // The user of a call the app sends without a token (its GetUWR calls): the user who signed in last.
        public User LocalUser => Token is string t && t.Length > 0 ? Data.SignIn(t) : Data.LastUser ?? User;

        // The current team of a call (its team_id field), if the user is in it.
        public Team Team => int.TryParse(Field("team_id"), out int id) ? Data.Teams().FirstOrDefault(t => t.Id == id && t.Role(User) != null) : null;
    }
}
