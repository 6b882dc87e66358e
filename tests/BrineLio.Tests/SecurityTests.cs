using System;
using System.IO;
using System.Web.Mvc;
using BrineLio.Controllers;
using BrineLio.Models;
using Proxy.Common.Enums;
using Xunit;

namespace BrineLio.Tests
{
    [Collection("Console")]
    public class SecurityTests
    {
        private const string Bob = "S-1-5-21-100-1002";

        [Fact]
        public void GatewayEntryAddedEditedAndAppliedReachesTheGatewayDescriptor()
        {
            var console = new Console("alice@corp.example.com");
            string original = ProxyGWLib.ProxyGWClass.DataFile;
            string copy = Path.Combine(Path.GetTempPath(), "ProxyGW-security-" + Guid.NewGuid() + ".xml");
            File.WriteAllText(copy, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../012_ProxyGWCSvc/ProxyGW.xml"))
                .Replace("operationSecurity=\"O:BAG:BAD:(A;;0xE000F;;;BA)", "operationSecurity=\"O:BAG:BAD:(A;;0xE000F;;;BA)(A;;0xE000F;;;S-1-5-21-100-2001)"));
            ProxyGWLib.ProxyGWClass.DataFile = copy;
            try
            {
                console.SignIn();
                Assert.Null(SessionConfigurationRepository.GetGatewaySecurity(Bob, "en-US"));

                console.Request<SecurityController>("Security").AddGatewayACE("False|" + Bob, ProxyAccountType.User, "CORP\\bob", "CORP");
                console.Request<SecurityController>("Security").UpdateGatewayAce("False|" + Bob, "ds", true, 0x1);
                console.Request<SecurityController>("Security").ApplyGatewaySecurity();

                var entry = SessionConfigurationRepository.GetGatewaySecurity(Bob, "en-US");
                Assert.Equal(0x1, entry.DataMaxAccess);
                Assert.Equal(0, entry.SettingMaxAccess);
                Assert.Contains(";;;" + Bob + ")", File.ReadAllText(copy));
            }
            finally
            {
                ProxyGWLib.ProxyGWClass.DataFile = original;
                File.Delete(copy);
            }
        }
    }
}
