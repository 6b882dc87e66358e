using System;
using System.IO;
using System.Linq;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Phd;
using PhdStandIn;
using Phs;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Common.PrxDataObject;
using Xunit;

public class PhsTests : IDisposable
{
    class TestUI : IHostUIEx
    {
        public string Asked;
        public event EventHandler<PermissionGrantedEventArgs> PermissionGrantedEvent;
        public void RequestPermissionToConnectEx(string Application, int Permission, int Timeoutsecs, object Owner, string Gateway)
        {
            Asked = Application + "@" + Gateway;
            PermissionGrantedEvent(this, new PermissionGrantedEventArgs(Permission == 2));
        }
        public void UserNotification(string Title, string Text) { }
        public void ViewerEnteredJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway) { }
        public void ViewerLeftJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway) { }
        public void FyiMedControlId(WireProtocolFyiControlIdEventArgs ev) { }
        public void ClientApplicationDisconnected() { }
        public void SettingsContextAdded(string Context, string WorkstationID, string HostPIN) { }
        public void SettingsContextDeleted(string Context) { }
    }

    readonly PhdDaemon daemon = new PhdDaemon();
    readonly PhClsStandIn cls = new PhClsStandIn();
    readonly Server phd;
    readonly TestUI ui = new TestUI();
    readonly ServiceHost host;
    readonly Channel channel;

    public PhsTests()
    {
        phd = PhdDaemon.Serve(0, daemon, cls);
        host = new ServiceHost(ui);
        host.Start("127.0.0.1:" + phd.Ports.First().BoundPort, 0).Wait();
        channel = new Channel(host.Socket, ChannelCredentials.Insecure);
    }

    public void Dispose()
    {
        channel.ShutdownAsync().Wait();
        host.Stop().Wait();
        phd.ShutdownAsync().Wait();
    }

    static gRPCCapturingProfile Profile(int quality)
    {
        return new gRPCCapturingProfile { Key = "k", ImageType = gRPCUserModeImageType.ImagetypeJpeg, Profile = new gRPCUserModeProfile { Description = "LAN", ImageQuality = quality } };
    }

    [Fact]
    public void CaptureReturnsTheScreenInChunksOfTheBufferSize()
    {
        Assert.Equal(host.Socket, daemon.ActiveAgent.Socket);
        var phs = new PhsService.PhsServiceClient(channel);
        phs.OnConstruction(new PhsServiceConstructMessage { ScreenBufferSize = 1000 });
        Assert.Equal(0, phs.BeginDisplayCapture(new BeginDisplayCaptureMessage { Profile = Profile(70) }).Scode);
        Assert.Equal("LAN", phs.CurrentCapturingProfile(new Empty()).Profile.Description);

        ScreenDataMessage first = phs.ReadScreenData(new ScreenDataRequest { BufferSize = 8 });
        Assert.Equal(gRPCprxcap_opcode_t.PrxcapOpScreenData, first.Opcode);
        Assert.Equal(new byte[] { (byte)'P', (byte)'X', 32, 0, 24, 0, 1, 70 }, first.Data.ToByteArray());
        int total = first.Size, reads = 0;
        ScreenDataMessage m;
        while ((m = phs.ReadScreenData(new ScreenDataRequest { BufferSize = 4096 })).Opcode == gRPCprxcap_opcode_t.PrxcapOpScreenData)
        {
            Assert.True(m.Size <= 1000);
            total += m.Size;
            reads++;
        }
        Assert.Equal(gRPCprxcap_opcode_t.PrxcapOpScreenCompleted, m.Opcode);
        Assert.Equal(8 + 32 * 24 * 4, total);
        Assert.Equal(4, reads);

        phs.StopDisplayCapture(new Empty());
        Assert.Equal(gRPCprxcap_errors.PrxcapErrClosed, phs.LastError(new Empty()).Result);
    }

    [Fact]
    public void CaptureWithoutScreenBufferIsRefused()
    {
        var phs = new PhsService.PhsServiceClient(channel);
        Assert.Equal(1004, phs.BeginDisplayCapture(new BeginDisplayCaptureMessage { Profile = Profile(70) }).Scode);
    }

    [Fact]
    public void SecondBeginWhileSharingAnswersOne()
    {
        new PhaService.PhaServiceClient(channel).StatusUpdate(new StatusUpdateMessage { Sharing = gRPCSharingState.Sharing });
        var phs = new PhsService.PhsServiceClient(channel);
        phs.OnConstruction(new PhsServiceConstructMessage { ScreenBufferSize = 64 });
        phs.BeginDisplayCapture(new BeginDisplayCaptureMessage { Profile = Profile(50) });
        Assert.Equal(1, phs.BeginDisplayCapture(new BeginDisplayCaptureMessage { Profile = Profile(50) }).Scode);
        phs.StopDisplayCapture(new Empty());
    }

    [Fact]
    public void PermissionRequestReachesTheUIAndTheGrantReachesPhd()
    {
        new PhaService.PhaServiceClient(channel).RequestPermissionToConnect(new PermissionToConnectMessage { Application = "mstsc.exe", Gateway = "gw1", Permission = 2, Timeoutsecs = 30 });
        Assert.Equal("mstsc.exe@gw1", ui.Asked);
        PermissionToConnectMessage grant;
        Assert.True(daemon.Grants.TryTake(out grant, 5000));
        Assert.True(grant.Granted);
        Assert.Equal("gw1", grant.Gateway);
        Assert.Equal("mstsc.exe", grant.Application);
    }

    [Fact]
    public void FileIsStreamedInChunks()
    {
        string path = Path.GetTempFileName();
        byte[] content = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(path, content);
        var cla = new PhClaService.PhClaServiceClient(channel);
        Assert.Equal(2500, cla.GetFileSystemInfo(new StringValue { Value = path }).Length);
        gRPCFileStream stream = cla.GetReadStreamForFile(new StringValue { Value = path });
        var read = new MemoryStream();
        FileDataMessage chunk;
        while ((chunk = cla.ReadFromFileStream(new FileStreamReadMessage { Stream = stream, BufferSize = 1000 })).Size > 0)
            read.Write(chunk.Data.ToByteArray(), 0, chunk.Size);
        Assert.Equal(content, read.ToArray());
        cla.CloseFileStream(stream);
        Assert.Equal(0, cla.ReadFromFileStream(new FileStreamReadMessage { Stream = stream, BufferSize = 10 }).Size);
        File.Delete(path);
    }

    [Fact]
    public void MissingFileGivesNoStreamAndTheDefaultLength()
    {
        var cla = new PhClaService.PhClaServiceClient(channel);
        var name = new StringValue { Value = "/nonexistent/phs-test" };
        Assert.Equal(0u, cla.GetReadStreamForFile(name).Id);
        Assert.Equal(4L << 30, cla.GetFileSystemInfo(name).Length);
    }

    [Fact]
    public void DelayRenderedClipboardIsRenderedFromTheClipboardService()
    {
        cls.Clipboard["public.utf8-plain-text"] = new byte[] { 104, 105 };
        var cla = new PhClaService.PhClaServiceClient(channel);
        var offered = new gRPCDataObject();
        offered.Formats.Add(new gRPCFormatEtc { Name = "public.utf8-plain-text", Format = 13 });
        cla.DelayRenderDataObject(offered);
        gRPCFormatEtc f = cla.CaptureLocalClipboard(new Empty()).Formats.Single();
        Assert.Equal(13, f.Format);
        Assert.Equal(2, f.Size);
        Assert.Equal("hi", f.Data.ToStringUtf8());
    }

    [Fact]
    public void ConverterMapsProfilesGuidsAndUnrenderedFormats()
    {
        CapturingProfile c = Converter.CapturingProfile(Profile(80));
        Assert.Equal(UserModeImageType.JPEG, c.ImageType);
        Assert.Equal(80, Converter.gRPCCapturingProfile(c).Profile.ImageQuality);
        Assert.Equal(new gRPCCapturingProfile(), Converter.gRPCCapturingProfile(null));

        Guid g = Guid.NewGuid();
        WireProtocolViewerEnteredJointArgs v = Converter.WireProtocolViewerEnteredJointArgs(new ViewerJointMessage { WksId = ByteString.CopyFrom(g.ToByteArray()), ProcessId = ByteString.CopyFrom(1, 2), DisplayName = "Ann" });
        Assert.Equal(g, v.WksId);
        Assert.Equal(Guid.Empty, v.ProcessId);

        var o = new ProxyDataObject();
        var d = new gRPCDataObject();
        d.Formats.Add(new gRPCFormatEtc { Name = "a" });
        d.Formats.Add(new gRPCFormatEtc { Name = "b", Size = 1, Data = ByteString.CopyFrom(9) });
        Converter.CopyTo(d, o);
        Assert.Null(o.Formats[0].data_);
        Assert.Equal(new byte[] { 9 }, o.Formats[1].data_);
    }
}
