// Stand-in for VK: sign-in (oauth.vk.com, granting at once), registration (m.vk.com/join) and the
// audio search API (api.vk.com/method/audio.search.xml), answers made from the request.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Services
{
    internal static class VKServer
    {
        /// <summary>
        /// Tokens given out, with the user each belongs to.
        /// </summary>
        private static readonly ConcurrentDictionary<string, int> Tokens = new ConcurrentDictionary<string, int>();

        internal static void Register()
        {
            ServicesProxy.Register("oauth.vk.com", SignIn);
            ServicesProxy.Register("m.vk.com", Join);
            ServicesProxy.Register("api.vk.com", Api);
        }

        /// <summary>
        /// authorize grants at once: it redirects to redirect_uri with a new token in the fragment.
        /// </summary>
        private static ServiceResponse SignIn(ServiceRequest request)
        {
            if (request.Url.AbsolutePath != "/authorize")
            {
                return ServiceResponse.Html("<html><body></body></html>");
            }

            var redirectUri = request.Query("redirect_uri") ?? "http://oauth.vk.com/blank.html";
            if (string.IsNullOrEmpty(request.Query("client_id")) || request.Query("response_type") != "token")
            {
                return ServiceResponse.Redirect(redirectUri + "#error=invalid_request&error_description=client_id+and+response_type=token+are+required");
            }

            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            var userId = 1 + MediaServer.Number(request.Query("client_id")) % 99999999;
            Tokens[token] = userId;
            return ServiceResponse.Redirect(redirectUri + "#access_token=" + token + "&expires_in=86400&user_id=" + userId);
        }

        /// <summary>
        /// join hands out a join code and hash; the address carrying them leads to the start page.
        /// </summary>
        private static ServiceResponse Join(ServiceRequest request)
        {
            if (request.Url.AbsolutePath == "/join")
            {
                return request.Query("join_code") == null
                           ? ServiceResponse.Redirect("http://m.vk.com/join?join_code=" + RandomNumberGenerator.GetInt32(100000, 999999)
                                                      + "&join_hash=" + Convert.ToHexString(RandomNumberGenerator.GetBytes(9)).ToLowerInvariant())
                           : ServiceResponse.Redirect("http://m.vk.com/");
            }
            return ServiceResponse.Html("<html><body>VK</body></html>");
        }

        /// <summary>
        /// audio.search.xml: q, count (up to 300) and offset (from 0) with a token given out above.
        /// </summary>
        private static ServiceResponse Api(ServiceRequest request)
        {
            if (request.Url.AbsolutePath != "/method/audio.search.xml")
            {
                return Error(request, 3, "Unknown method passed");
            }

            if (!Tokens.ContainsKey(request.Query("access_token") ?? string.Empty))
            {
                return Error(request, 5, "User authorization failed: invalid access_token (5).");
            }

            var query = request.Query("q");
            int count, offset;
            if (string.IsNullOrWhiteSpace(query))
            {
                return Error(request, 100, "One of the parameters specified was missing or invalid: q is undefined");
            }
            if (!int.TryParse(request.Query("count") ?? "30", out count) || count < 0 || count > 300)
            {
                return Error(request, 100, "One of the parameters specified was missing or invalid: count should be between 0 and 300");
            }
            if (!int.TryParse(request.Query("offset") ?? "0", out offset) || offset < 0)
            {
                return Error(request, 100, "One of the parameters specified was missing or invalid: offset should be positive");
            }

            // Each query finds between 30 and 429 audio; every fifth one is the previous file
            // added by another user, so it has the same address.
            var total = 30 + MediaServer.Number(query) % 400;
            var response = new XElement("response", new XAttribute("list", "true"), new XElement("count", total));
            for (var position = offset; position < offset + count && position < total; position++)
            {
                var file = position % 5 == 4 ? position - 1 : position;
                var number = MediaServer.Number(query + "/" + position);
                response.Add(new XElement("audio",
                                          new XElement("aid", 100000000 + number % 100000000),
                                          new XElement("owner_id", 1 + number % 99999999),
                                          new XElement("artist", Escape(query)),
                                          new XElement("title", Escape("Song " + (position + 1) + " of " + query)),
                                          new XElement("duration", 60 + number % 360),
                                          new XElement("url", "http://cs" + (1 + file % 9) + ".vk.me/u" + (1 + MediaServer.Number(query + "/" + file) % 99999999) + "/audios/" + MediaServer.Id(query + "/" + file, 12) + ".mp3")));
            }
            return ServiceResponse.Xml(response.ToString());
        }

        /// <summary>
        /// VK escapes text for HTML before the XML escaping.
        /// </summary>
        private static string Escape(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        private static ServiceResponse Error(ServiceRequest request, int code, string message)
        {
            var parameters = request.Url.Query.TrimStart('?').Split('&').Where(p => p.Length > 0).Select(p => p.Split('=')[0])
                .Select(name => new XElement("param", new XElement("key", name), new XElement("value", request.Query(name))));
            return ServiceResponse.Xml(new XElement("error", new XElement("error_code", code), new XElement("error_msg", message),
                                                    new XElement("request_params", new XAttribute("list", "true"), parameters)).ToString());
        }
    }
}
