namespace Tellstick.OAuth
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;

    /// <summary>
    /// OAuth 1.0a client with HMAC-SHA1 signatures. Its values are set and read by name:
    /// consumer_key, consumer_secret, token and token_secret.
    /// </summary>
    public class Manager
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string this[string name]
        {
            get
            {
                string value;
                return this.values.TryGetValue(name, out value) ? value : null;
            }
            set
            {
                this.values[name] = value;
            }
        }

        /// <summary>
        /// Gets an unauthorised request token for the consumer and keeps it as token and token_secret.
        /// </summary>
        public void AcquireRequestToken(string uri, string method)
        {
            this.AcquireToken(uri, method, new Dictionary<string, string> { { "oauth_callback", "oob" } });
        }

        /// <summary>
        /// Exchanges the authorised request token (with the verifier, when given) for an access token
        /// and keeps it as token and token_secret.
        /// </summary>
        public void AcquireAccessToken(string uri, string method, string pin)
        {
            var extra = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(pin))
            {
                extra["oauth_verifier"] = pin;
            }
            this.AcquireToken(uri, method, extra);
        }

        /// <summary>
        /// The Authorization header value for a request to the uri (its query included in the signature).
        /// </summary>
        public string GenerateAuthzHeader(string uri, string method)
        {
            return this.GenerateAuthzHeader(uri, method, new Dictionary<string, string>());
        }

        private void AcquireToken(string uri, string method, Dictionary<string, string> extra)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Headers.Add("Authorization", this.GenerateAuthzHeader(uri, method, extra));
            if (method == "POST")
            {
                request.ContentLength = 0;
            }
            string body;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                body = reader.ReadToEnd();
            }
            var reply = HttpUtility.ParseQueryString(body);
            this["token"] = reply["oauth_token"];
            this["token_secret"] = reply["oauth_token_secret"];
        }

        private string GenerateAuthzHeader(string uri, string method, Dictionary<string, string> extra)
        {
            var oauth = new Dictionary<string, string>(extra);
            oauth["oauth_consumer_key"] = this["consumer_key"];
            oauth["oauth_nonce"] = Guid.NewGuid().ToString("N");
            oauth["oauth_signature_method"] = "HMAC-SHA1";
            oauth["oauth_timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            oauth["oauth_version"] = "1.0";
            if (!string.IsNullOrEmpty(this["token"]))
            {
                oauth["oauth_token"] = this["token"];
            }

            // The signature base: the method, the address without its query, and every oauth and
            // query parameter, encoded and sorted by name, then value.
            var target = new Uri(uri);
            var parameters = oauth.Select(p => new[] { Encode(p.Key), Encode(p.Value) }).ToList();
            foreach (var part in target.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = part.Split(new[] { '=' }, 2);
                parameters.Add(new[] { Encode(Uri.UnescapeDataString(pair[0])), Encode(pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "") });
            }
            var normalized = string.Join("&", parameters.OrderBy(p => p[0], StringComparer.Ordinal).ThenBy(p => p[1], StringComparer.Ordinal).Select(p => p[0] + "=" + p[1]));
            var signatureBase = method.ToUpperInvariant() + "&" + Encode(target.Scheme + "://" + target.Authority + target.AbsolutePath) + "&" + Encode(normalized);

            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(this["consumer_secret"]) + "&" + Encode(this["token_secret"]))))
            {
                oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
            }
            return "OAuth " + string.Join(", ", oauth.Select(p => Encode(p.Key) + "=\"" + Encode(p.Value) + "\""));
        }

        /// <summary>
        /// Percent-encoding of RFC 3986: all but letters, digits and "-._~", as UTF-8 bytes.
        /// </summary>
        private static string Encode(string value)
        {
            var builder = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') || b == '-' || b == '.' || b == '_' || b == '~')
                {
                    builder.Append((char)b);
                }
                else
                {
                    builder.Append('%').Append(b.ToString("X2"));
                }
            }
            return builder.ToString();
        }
    }
}
