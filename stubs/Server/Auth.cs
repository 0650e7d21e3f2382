// Sign-in, a plain stand-in of the product's sign-in service: any non-empty token names its user (created on first
// use); the tokens it issues are the user's name. Token endpoint (api.), logout, seamless tokens (SAT) and the
// open-by-hash sign-in (standalone.).
using System;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    static class Auth
    {
        const int ExpiresIn = 86400;

        // POST api./v2/auth/token: grant_type password (username), refresh_token (refresh_token) or authorization_code (code).
        [Route(RouteAttribute.Api, "/v2/auth/token", "POST")]
        static object Token(Call c)
        {
            string grant = c.Field("grant_type");
            string name = grant switch
            {
                "password" => c.Field("username"),
                "refresh_token" => c.Field("refresh_token"),
                "authorization_code" => c.Field("code"),
                _ => null,
            };
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '=', ';', ',', '&' }) >= 0)
                return Results.Json(new { error = "invalid_grant", error_description = "No user for grant " + grant }, Routes.Json, statusCode: 400);
            var user = c.Data.SignIn(name);
            return new { access_token = name, refresh_token = name, expires_in = ExpiresIn, id = user.Id.ToString() };
        }

        // POST /<lang>/logout/ (field rt): the user's seamless tokens are forgotten.
        [Route(RouteAttribute.Root, "/logout", "POST")]
        static object Logout(Call c)
        {
            var user = c.User;
            foreach (var sat in c.Data.Sats)
                if (sat.Value == user.Name) c.Data.Sats.TryRemove(sat.Key, out _);
            return new { success = true };
        }

        // POST /<lang>/users/getseamlessauthenticationtoken: a one-time token that signs the user in on a site page.
        [Route(RouteAttribute.Root, "/users/getseamlessauthenticationtoken", "POST")]
        static object SeamlessToken(Call c)
        {
            var user = c.User;
            string sat = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            c.Data.Sats[sat] = user.Name;
            return new { success = true, data = new { token = sat } };
        }

        // GET /<lang>/users/getgoods/?sat=...: the SAT sign-in answers with the tokens as cookies at and rt.
        [Route(RouteAttribute.Root, "/users/getgoods", "GET")]
        static object SatSignIn(Call c)
        {
            string sat = c.Field("sat");
            if (string.IsNullOrEmpty(sat))
                return Results.Json(new { success = false, errorText = "invalid_sat" }, Routes.Json, statusCode: 400);
            string name = c.Data.Sats.TryRemove(sat, out string known) ? known : sat;
            c.Data.SignIn(name);
            string expires = DateTime.UtcNow.AddSeconds(ExpiresIn).ToString("R");
            c.Http.Response.Headers.Append("Set-Cookie", $"at={name}; expires={expires}; path=/");
            c.Http.Response.Headers.Append("Set-Cookie", $"rt={name}; expires={expires}; path=/");
            return new { success = true };
        }

        // POST standalone./api/editor/?id=<hash>: a hash of hashes.json signs its user in and names the project to open.
        [Route(RouteAttribute.Standalone, "/api/editor", "POST")]
        static object OpenByHash(Call c)
        {
            var entry = (c.Data.Read("hashes.json") as JsonObject)?[c.Field("id")] as JsonObject;
            string name = (string)entry?["user"];
            if (string.IsNullOrEmpty(name))
                return new { success = false, errorText = "Hash not found" };
            c.Data.SignIn(name);
            return new JsonObject
            {
                ["success"] = true,
                ["data"] = new JsonObject
                {
                    ["host"] = "telromex", ["token"] = name, ["refresh_token"] = name, ["token_expired"] = ExpiresIn,
                    ["unityParams"] = entry["unityParams"]?.DeepClone() ?? new JsonObject(),
                },
            };
        }
    }
}
