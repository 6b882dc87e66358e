/*
 * Holds one certificate error with its chosen action and reads it from a JSON object; a missing
 * key leaves a default, 0 for the codes and null for Subject.
 */
using System.Json;

namespace Proxy.Mono.Common.Host
{
    /// <summary>A certificate error a gateway test met, and the action chosen for it.</summary>
    public class ProxyCertError
    {
        public int CertErrorCode { get; set; }
        public int CertAction { get; set; }
        public string Subject { get; set; }
    }

    public static class PrxCertErrorJson
    {
        public static ProxyCertError DeserializeProxyCertError(JsonObject o)
        {
            return new ProxyCertError
            {
                CertErrorCode = o.ContainsKey("CertErrorCode") ? (int)o["CertErrorCode"] : 0,
                CertAction = o.ContainsKey("CertAction") ? (int)o["CertAction"] : 0,
                Subject = o.ContainsKey("Subject") ? (string)o["Subject"] : null,
            };
        }
    }
}
