// Stand-in for the gateway SDK's ProxyGW COM object: a plain managed class (no COM under Mono).
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace ProxySDKv10
{
    [ComImport, Guid("F632313C-2910-11E2-A0AC-005056C00008"), CoClass(typeof(ProxyGWClass))]
    public interface ProxyGW
    {
        string workstationID { get; }
    }

    public class ProxyGWClass : ProxyGW
    {
        /// <summary>"w=" + the gateway's id: PROXY_WORKSTATION_ID when set, else one derived from the machine name.</summary>
        public string workstationID
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("PROXY_WORKSTATION_ID");
                if (!string.IsNullOrEmpty(id))
                    return id;
                using (var md5 = MD5.Create())
                    return "w=" + new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString();
            }
        }
    }
}
