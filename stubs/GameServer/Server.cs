// Stand-in for the game's servers (config, level results, subscription validation): answers in process from its own data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GameServer
{
    public static class Server
    {
        // Set by the host from the game's settings: the secret that results are signed with.
        public static string SignSecret;
        public static string MinimumVersion = "1.0.0";
        static readonly string[] ResultFields = { "date", "content", "level", "difficulty", "time", "moves", "minmoves", "excludes", "hints", "retries", "first", "expert" };

        // Answer codes of the subscription validation.
        const int Valid = 0, Malformed = 1, Expired = 2, Tampered = 3;

        // The HTTP status (0: no such host) and the answer's text.
        public static long Answer(string method, string url, IDictionary<string, string> form, out string text)
        {
            text = null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Scheme != "https") return 0;
            var path = uri.AbsolutePath;
            if (method == "GET" && path.EndsWith("/config")) { text = "{\"minimumVersion\":\"" + MinimumVersion + "\"}"; return 200; }
            if (method == "POST" && path == "/game/result")
            {
                bool signed = ResultFields.All(form.ContainsKey) && form.TryGetValue("signature", out var s) && s == Sign(ResultFields.Select(f => form[f]));
                text = signed ? "{\"status\":\"ok\"}" : "{\"error\":\"bad signature\"}";
                return signed ? 200 : 403;
            }
            if (method == "POST" && path == "/subscription/validate")
            {
                text = "{\"status\":" + Validate(form.TryGetValue("receipts", out var r) ? r : null) + "}";
                return 200;
            }
            text = "{\"error\":\"not found\"}";
            return 404;
        }

        static string Sign(IEnumerable<string> values)
        {
            if (SignSecret == null) return null;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SignSecret)))
                return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", values)))).ToLowerInvariant();
        }

        // Receipts: a JSON array of the store's receipts {"Store":"GooglePlay","TransactionID":..,"productId":..,"state":0}.
        static int Validate(string receipts)
        {
            bool active = false;
            try
            {
                foreach (var item in JsonDocument.Parse(receipts).RootElement.EnumerateArray())
                {
                    using (var doc = JsonDocument.Parse(item.GetString()))
                    {
                        var e = doc.RootElement;
                        if (e.GetProperty("Store").GetString() != "GooglePlay" || string.IsNullOrEmpty(e.GetProperty("TransactionID").GetString())) return Tampered;
                        if (e.GetProperty("productId").GetString().Contains("subscription") && e.GetProperty("state").GetInt32() == 0) active = true;
                    }
                }
            }
            catch (Exception) { return Malformed; }
            return active ? Valid : Expired;
        }
    }
}
