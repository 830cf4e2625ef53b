// Stand-in for the media hosts behind search results (VK's audio links, the debug audio search's
// 203.0.113.10): the bytes of a file are made from its path.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Services
{
    public static class MediaServer
    {
        internal static void Register()
        {
            ServicesProxy.Register("*.vk.me", Serve);
            ServicesProxy.Register("203.0.113.10", Serve);
        }

        /// <summary>
        /// Answers a file of 32 to 160 KB whose bytes follow from its path; usable as the server of
        /// any media host.
        /// </summary>
        public static ServiceResponse Serve(ServiceRequest request)
        {
            var path = request.Url.AbsolutePath;
            var body = new byte[32 * 1024 + Number(path) % (128 * 1024)];
            for (var block = 0; block * 32 < body.Length; block++)
            {
                var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(path + "#" + block));
                Array.Copy(bytes, 0, body, block * 32, Math.Min(32, body.Length - block * 32));
            }
            return ServiceResponse.Bytes(body, path.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase) ? "audio/mpeg" : "application/octet-stream");
        }

        /// <summary>
        /// A number that follows from the text, the same in every run.
        /// </summary>
        internal static int Number(string text)
        {
            return BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(text)), 0) & int.MaxValue;
        }

        /// <summary>
        /// An identifier of the given length made from the text (letters, digits, '-' and '_').
        /// </summary>
        internal static string Id(string text, int length)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text))).Replace('+', '-').Replace('/', '_').Substring(0, length);
        }
    }
}
