/*
 * Tests for PrxNetClient's ProtocolAndPort parsing and printing, and for the error logging of
 * NetSessionMgrException. A Sink logger collects only error lines, and it is installed through the
 * static Logger.Config so that the exception's constructor logs into it.
 */
using System;
using System.Collections.Generic;

using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.NetSessionMgrDef;
using Proxy.Mono.Utility.PrxLog;
using Xunit;

namespace ProxyMonoTransportPrxNetClient.Tests
{
    public class PrxNetClientTests
    {
        private class Sink : IPrxLog
        {
            /// <summary>
            /// Only WriteError records anything, as the module name, a space and the formatted
            /// text.
            /// </summary>
            public readonly List<string> Lines = new List<string>();
            public void WriteDebug(string module, int threadId, string format, params object[] arguments) { }
            public void WriteError(string module, int threadId, string format, params object[] arguments) { Lines.Add(module + " " + string.Format(format, arguments)); }
            public void WriteException(string module, int threadId, Exception ex) { }
            public void WriteInfo(string module, int threadId, string format, params object[] arguments) { }
            public void WriteWarning(string module, int threadId, string format, params object[] arguments) { }
            public IntPtr LoggerContext { get; set; }
        }

        [Fact]
        public void ProtocolAndPortStringsParseAndPrint()
        {
            var parsed = new ProtocolAndPort("tcp|443");
            Assert.Equal("tcp", parsed.Protocol);
            Assert.Equal(443, parsed.Port);
            Assert.Equal("tcp|443", parsed.ToString());

            // A port above 65535 parses as 0. A port of 0 prints as the protocol alone, without
            // the separator.
            Assert.Equal(0, new ProtocolAndPort("udp|70000").Port);
            Assert.Equal("udp", new ProtocolAndPort("udp", 0).ToString());
        }

        [Fact]
        public void NetSessionMgrExceptionKeepsTheCodeAndLogsItsText()
        {
            var sink = new Sink();
            // Logger.Config is static, so this sink replaces whatever logger an earlier test
            // installed.
            Logger.Config = new LogConfig { logger = sink, level = LogLevel.Error };

            var e = new NetSessionMgrException(unchecked((int)0x80072EE2));

            Assert.Equal(unchecked((int)0x80072EE2), e.ErrorCode);
            Assert.Equal("Error_NetSessionMgr", e.Message);
            // The constructor writes exactly one error line under module PrxNetClient. It holds
            // the formatted text key, the code in lowercase hex and the looked-up message.
            Assert.Equal(new[] { "PrxNetClient Error_NetSessionMgr_Formatted 0x80072ee2 Unknown error 0x80072ee2" }, sink.Lines);
        }
    }
}
