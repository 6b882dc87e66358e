// Stand-in for Microsoft.Owin.Security.Cookies: the signed-in identity kept in an encrypted cookie.
using System;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Newtonsoft.Json;

namespace Microsoft.Owin.Security
{
    /// <summary>Encrypts (AES) and signs (HMAC-SHA256) data with a key kept in App_Data/owin.key.</summary>
    public static class DataProtector
    {
        /// <summary>
        /// The identity is sealed as a JSON ticket, AES-encrypted and HMAC-signed with a key file
        /// that is created in App_Data on first use. The middleware reads it back on each request.
        /// Microsoft.Owin.Security has no such static class; there, tickets are protected by the
        /// host's data protection provider.
        /// </summary>
        private static byte[] key_;

        private static byte[] Key
        {
            get
            {
                if (key_ != null)
                    return key_;
                string root = HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
                string file = Path.Combine(root, "App_Data", "owin.key");
                lock (typeof(DataProtector))
                {
                    if (!File.Exists(file))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        var fresh = new byte[64];
                        using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(fresh);
                        File.WriteAllBytes(file, fresh);
                    }
                    return key_ = File.ReadAllBytes(file);
                }
            }
        }

        public static string Protect(string text)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key.Take(32).ToArray();
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] body = aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray();
                using (var hmac = new HMACSHA256(Key.Skip(32).ToArray()))
                    return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray()).Replace('+', '-').Replace('/', '_');
            }
        }

        /// <summary>Null when the data was not made here or was changed.</summary>
        public static string Unprotect(string data)
        {
            try
            {
                byte[] all = Convert.FromBase64String(data.Replace('-', '+').Replace('_', '/'));
                byte[] body = all.Take(all.Length - 32).ToArray();
                using (var hmac = new HMACSHA256(Key.Skip(32).ToArray()))
                    if (!hmac.ComputeHash(body).SequenceEqual(all.Skip(all.Length - 32)))
                        return null;
                using (var aes = Aes.Create())
                {
                    aes.Key = Key.Take(32).ToArray();
                    aes.IV = body.Take(16).ToArray();
                    return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(body, 16, body.Length - 16));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private class Ticket { public string Type; public DateTime Expires; public string[][] Claims; }

        public static string ProtectIdentity(ClaimsIdentity identity, TimeSpan lifetime) =>
            Protect(JsonConvert.SerializeObject(new Ticket
            {
                Type = identity.AuthenticationType,
                Expires = DateTime.UtcNow + lifetime,
                Claims = identity.Claims.Select(c => new[] { c.Type, c.Value }).ToArray()
            }));

        public static ClaimsIdentity UnprotectIdentity(string data)
        {
            string json = data == null ? null : Unprotect(data);
            var ticket = json == null ? null : JsonConvert.DeserializeObject<Ticket>(json);
            if (ticket == null || ticket.Expires < DateTime.UtcNow)
                return null;
            // The name claim type is fixed to "name" here, and issuers and value types are
            // dropped. The library's ticket keeps the identity's own name and role claim types.
            return new ClaimsIdentity(ticket.Claims.Select(c => new Claim(c[0], c[1])), ticket.Type, "name", ClaimTypes.Role);
        }
    }
}

namespace Microsoft.Owin.Security.Cookies
{
    public partial class CookieAuthenticationOptions
    {
        public string AuthenticationType { get; set; } = "Cookies";
        public string CookieName { get; set; }
        public string CookiePath { get; set; }
        /// <summary>
        /// The library's default is 14 days with sliding renewal, whereas tickets in this stub last
        /// 10 hours and are never renewed.
        /// </summary>
        public TimeSpan ExpireTimeSpan { get; set; } = TimeSpan.FromHours(10);
    }

    public class CookieAuthenticationMiddleware : OwinMiddleware, IAuthenticationHandler
    {
        private readonly CookieAuthenticationOptions options_;

        public CookieAuthenticationMiddleware(OwinMiddleware next, CookieAuthenticationOptions options) : base(next)
        {
            options_ = options;
            options_.CookieName = options_.CookieName ?? ".AspNet." + options_.AuthenticationType;
            AuthenticationHandlers.All.Add(this);
        }

        public string AuthenticationType => options_.AuthenticationType;

        public override Task Invoke(IOwinContext context)
        {
            var identity = DataProtector.UnprotectIdentity(ReadChunked(context));
            if (identity != null)
                context.Request.User = new ClaimsPrincipal(identity);
            return Next.Invoke(context);
        }

        /// <summary>
        /// The library defaults CookiePath to "/", whereas here an unset path falls back to the
        /// request's PathBase.
        /// </summary>
        private string CookiePath(IOwinContext context) => options_.CookiePath ?? (context.Request.PathBase.Length > 0 ? context.Request.PathBase : "/");

        public void SignIn(IOwinContext context, ClaimsIdentity identity)
        {
            string value = DataProtector.ProtectIdentity(identity, options_.ExpireTimeSpan);
            int chunks = (value.Length + ChunkSize - 1) / ChunkSize;
            if (chunks <= 1)
                context.Response.AppendCookie(options_.CookieName, value, null, CookiePath(context));
            else
            {
                context.Response.AppendCookie(options_.CookieName, "chunks-" + chunks, null, CookiePath(context));
                for (int i = 0; i < chunks; i++)
                    context.Response.AppendCookie(options_.CookieName + "C" + (i + 1), value.Substring(i * ChunkSize, Math.Min(ChunkSize, value.Length - i * ChunkSize)), null, CookiePath(context));
            }
            context.Request.User = new ClaimsPrincipal(identity);
        }

        public void SignOut(IOwinContext context)
        {
            int chunks = ChunkCount(context.Request.Cookie(options_.CookieName));
            context.Response.DeleteCookie(options_.CookieName, CookiePath(context));
            for (int i = 1; i <= chunks; i++)
                context.Response.DeleteCookie(options_.CookieName + "C" + i, CookiePath(context));
        }

        // Browsers keep cookies up to about 4 KB: a longer ticket goes in chunks, the named cookie saying "chunks-N".
        private const int ChunkSize = 3800;

        private static int ChunkCount(string value) =>
            value != null && value.StartsWith("chunks-") && int.TryParse(value.Substring(7), out int n) ? n : 0;

        private string ReadChunked(IOwinContext context)
        {
            string value = context.Request.Cookie(options_.CookieName);
            int chunks = ChunkCount(value);
            if (chunks == 0)
                return value;
            var sb = new System.Text.StringBuilder();
            for (int i = 1; i <= chunks; i++)
            {
                string part = context.Request.Cookie(options_.CookieName + "C" + i);
                if (part == null)
                    return null;
                sb.Append(part);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Challenge does nothing here, whereas the library's cookie middleware redirects a 401 to
        /// LoginPath when one is set.
        /// </summary>
        public bool Challenge(IOwinContext context) => false;
    }
}

namespace Owin
{
    public static class CookieAuthenticationExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options) =>
            app.Use(next => new CookieAuthenticationMiddleware(next, options));
    }
}
