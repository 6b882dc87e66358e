/*
 * Applies gateway security edits made through the Security controller to a private copy of the
 * gateway data file, then checks the SDDL string written there.
 */
using System;
using System.IO;
using System.Web.Mvc;
using BrineLio.Controllers;
using Proxy.Common.Enums;
using Xunit;

namespace BrineLio.Tests
{
    [Collection("Console")]
    public class GatewaySecurityApplyTests
    {
        /// <summary>Entries of accounts not imported all have identity 0: editing one must still count the others that keep Edit Security.</summary>
        [Fact]
        public void EditedEntryOfAnAccountNotImportedIsAppliedWhileOthersKeepEditSecurity()
        {
            var console = new Console("sysadmin@corp.example.com");
            using (var gateway = new GatewayDataCopy())
            {
                console.SignIn();
                // Opens the entry for S-1-1-0, an account not imported, before it is edited.
                console.Request<SecurityController>("Security").GatewaySecurityACEPopup("False|S-1-1-0", null);
                // Ticks right 4096, which is 0x1000.
                console.Request<SecurityController>("Security").UpdateGatewayAce("False|S-1-1-0", "ds", true, 4096);
                var result = (JsonResult)console.Request<SecurityController>("Security").ApplyGatewaySecurity();

                Assert.DoesNotContain("Warning", result.Data.ToString());
                // The file holds WD, the SDDL alias of S-1-1-0, with mask 0x1001, and the apply
                // raised no warning about Edit Security.
                Assert.Contains("(A;;0x1001;;;WD)", File.ReadAllText(gateway.File));
            }
        }

        /// <summary>Full Control holds the standard bits (Edit Security), which the rights lists name as specific rights.</summary>
        [Fact]
        public void FullControlGrantedOnTheGatewayDataKeepsItsStandardBits()
        {
            var console = new Console("sysadmin@corp.example.com");
            using (var gateway = new GatewayDataCopy())
            {
                console.SignIn();
                console.Request<SecurityController>("Security").AddGatewayACE("False|S-1-5-21-100-1002", ProxyAccountType.User, "CORP\\bob", "CORP");
                // bob's entry is added and given 0xE3FFF before the single apply.
                console.Request<SecurityController>("Security").UpdateGatewayAce("False|S-1-5-21-100-1002", "dg", true, 0xE3FFF);
                console.Request<SecurityController>("Security").ApplyGatewaySecurity();

                // The mask is written in lower-case hex in the file's SDDL.
                Assert.Contains("(A;;0xe3fff;;;S-1-5-21-100-1002)", File.ReadAllText(gateway.File));
            }
        }
    }
}
