/*
 * Checks that the event multicaster forwards a COM-side event call to the ActiveX wrapper's .NET
 * event, with the wrapper as sender and the call's arguments carried into the event args.
 */
using AxPM32PRNLib;
using PM32PRNLib;
using Xunit;

namespace AxPM32PRNLib.Tests
{
    public class RemotePrinterEventTests
    {
        [Fact]
        public void AnEventRaisedThroughTheMulticasterReachesTheControlsHandler()
        {
            using var control = new AxProxyRemotePrinter();
            object sender = null;
            _ProxyRemotePrinterEvents_onTransportErrorEvent received = null;
            control.onTransportError += (s, e) => { sender = s; received = e; };

            _ProxyRemotePrinterEvents sink = new AxProxyRemotePrinterEventMulticaster(control);
            sink.onTransportError(7, "link lost");
            // No handler is attached for onConnectProgress, so this call must complete on its own
            // without disturbing what was captured.
            sink.onConnectProgress(50);

            Assert.Same(control, sender);
            Assert.Equal(7, received.nID);
            Assert.Equal("link lost", received.strMessage);
        }
    }
}
