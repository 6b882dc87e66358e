using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace ProxyBundleSettings.Tests
{
    /// <summary>Runs ProxyBundleSettings.exe under Mono; Mono keeps HKLM in files.</summary>
    public class BundleSettingsTests
    {
        private const string Key = @"SOFTWARE\BrisaRix, Inc.\Proxy v10\BundleSettings";

        private static int Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProxyBundleSettings.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args)) { UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        private static string Context(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        [Fact]
        public void BundleSettingsAreSavedThenRemoved()
        {
            Assert.Equal(0, Run("installorupgrade", Context("PROXY_SQLSERVER_SERVER=.\r\nPROXY_SQLSERVER_DATABASE=Db=1\r\nPROXY_SQLSERVER_DATABASE=RemoteControlGatewayDb\r\n")));
            using (var key = Registry.LocalMachine.OpenSubKey(Key))
            {
                Assert.Equal(".", key.GetValue("PROXY_SQLSERVER_SERVER"));
                Assert.Equal("RemoteControlGatewayDb", key.GetValue("PROXY_SQLSERVER_DATABASE"));
            }

            Assert.Equal(0, Run("remove"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(Key));
        }

        [Fact]
        public void ContextEntryWithoutNameValueFailsAndWritesNothing()
        {
            Run("remove");

            Assert.Equal(1, Run("installorupgrade", Context("PROXY_SQLSERVER_SERVER\n")));
            Assert.Null(Registry.LocalMachine.OpenSubKey(Key));
        }

        [Fact]
        public void UnknownCommandFails()
        {
            Assert.Equal(1, Run("Remove"));
        }
    }
}
