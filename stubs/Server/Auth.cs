// Stand-in for the service's sign-in: issues tokens for a known user and hands them to the plug-in's listener.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    // Id tokens (JWT-shaped) and refresh tokens ("hex(user id).nonce.signature") are signed with HMAC-SHA256
    // under tokenSecret, so they outlive a restart. Refresh tokens stay valid while id and access tokens rotate.
    internal static class Auth
    {
        public static string Hex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        // The JSON is padded to 3n bytes, so its base64 needs no padding, as a JWT segment has none.
        static string Segment(string json)
        {
            while (Encoding.UTF8.GetByteCount(json) % 3 != 0)
                json = json.Insert(json.Length - 1, " ");
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
        }

        static string Sign(Store store, string data) =>
            Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(store.Secret), Encoding.UTF8.GetBytes(data))).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        static (string Id, string Access, string Refresh) Issue(Store store, JObject user, string refresh = null)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new JObject
            {
                ["sub"] = user["id"],
                ["cognito:username"] = user["username"],
                ["email"] = user["email"],
                ["iat"] = now,
                ["exp"] = now + store.TokenLifetime,
                ["jti"] = Hex(6),
            };
            var unsigned = Segment("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + Segment(claims.ToString(Formatting.None));
            if (refresh == null)
            {
                refresh = Convert.ToHexString(Encoding.UTF8.GetBytes((string)user["id"])).ToLowerInvariant() + "." + Hex(16);
                refresh += "." + Sign(store, refresh);
            }
            return (unsigned + "." + Sign(store, unsigned), Hex(24), refresh);
        }

        // The user of the id token in Authorization (Bearer or bare) or the idToken cookie; with fresh, not expired.
        public static JObject User(Store store, Request request, bool fresh)
        {
            var token = request.Header("Authorization") ?? "";
            token = token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? token.Substring(7).Trim() : token;
            var parts = (token.Split('.').Length == 3 ? token : request.Cookie("idToken") ?? "").Split('.');
            if (parts.Length != 3 || Sign(store, parts[0] + "." + parts[1]) != parts[2])
                return null;
            var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(parts[1])));
            if (fresh && claims.Value<long>("exp") <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                return null;
            return store.Obj("users")[claims.Value<string>("sub")] as JObject;
        }

        // GET /login?infraredCode=P&redirectUrl=R[&email=] signs in the (first) user and redirects to
        // R?code=C&vector=IV&cookies=AES-256-CBC/PKCS7(key SHA-256(P + C), cookie JSON), all hex.
        public static Reply Login(Store store, Request request)
        {
            var pluginCode = request.Query["infraredCode"];
            var redirect = request.Query["redirectUrl"];
            if (string.IsNullOrEmpty(pluginCode) || string.IsNullOrEmpty(redirect))
                return Reply.Error(400, "infraredCode and redirectUrl are required");
            var email = request.Query["email"];
            var user = store.Obj("users").Properties().Select(p => (JObject)p.Value)
                .FirstOrDefault(u => email == null || string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));
            if (user == null)
                return Reply.Error(404, "user does not exist");
            var (id, access, refresh) = Issue(store, user);
            var cookies = new JObject();
            foreach (var (name, value) in new[] { ("accessToken", access), ("idToken", id), ("refreshToken", refresh) })
                cookies[name] = new JObject { ["name"] = name, ["value"] = value };
            var code = Hex(16);
            var iv = RandomNumberGenerator.GetBytes(16);
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(pluginCode + code));
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(cookies.ToString(Formatting.None)), iv, PaddingMode.PKCS7);
            var location = redirect + (redirect.Contains('?') ? "&" : "?")
                + $"code={code}&vector={Convert.ToHexString(iv).ToLowerInvariant()}&cookies={Convert.ToHexString(cipher).ToLowerInvariant()}";
            return new Reply { Status = 302, Location = location, Type = "text/plain", Body = "Redirecting to " + location };
        }

        // GET /api/verify: new tokens via x-infrared-auth-updated and bare Set-Cookies, or 403 invalid_refresh_token.
        public static Reply Verify(Store store, Request request)
        {
            var refresh = request.Cookie("refreshToken") ?? "";
            var parts = refresh.Split('.');
            if (parts.Length != 3 || Sign(store, parts[0] + "." + parts[1]) != parts[2]
                || store.Obj("users")[Encoding.UTF8.GetString(Convert.FromHexString(parts[0]))] is not JObject user)
                return Reply.Error(403, "invalid_refresh_token");
            var (id, access, _) = Issue(store, user, refresh);
            var reply = Reply.Json(new JObject { ["success"] = true });
            reply.Headers.Add(("x-infrared-auth-updated", "true"));
            reply.Headers.AddRange(new[] { ("Set-Cookie", "accessToken=" + access), ("Set-Cookie", "idToken=" + id), ("Set-Cookie", "refreshToken=" + refresh) });
            return reply;
        }
    }
}
