/*
 * Drives native screen capture for a session. OnConstruction is called first with the screen
 * buffer size, then BeginDisplayCapture creates the single RCMacNativeCapturing instance in
 * capture_. The calls that follow, such as ActualProtocol, ProcessMessage, ReadScreenData and the
 * refreshes, act on that instance and fall back to fixed results when none exists.
 * StopDisplayCapture stops and drops it, so a later BeginDisplayCapture starts afresh.
 * TerminateConnection works in the other direction, asking the remote PhdService over
 * host_.Channel to end the connection.
 */
using System;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Proxy;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Utility.PrxPlatformInfo;
using Debug = Proxy.Debug;
using Converter = Phs.Converter;
using Phd;

namespace Phs
{
    public class PhsHostedService
    {
        ServiceHost host_;
        /// <summary>
        /// Set only by OnConstruction and read when a capture is created, so it stays 0 if
        /// OnConstruction has not run first.
        /// </summary>
        int screenBufferSize_;
        RCMacNativeCapturing capture_;
        public PhsHostedService(ServiceHost Host)
        {
            host_ = Host;
        }
        public async Task<HResult> TerminateConnection(int Reason)
        {
            // The remote call has a 10-second deadline. This value is returned unchanged when the
            // call fails, so a caller sees Scode -1 for any timeout, shutdown or transport error.
            HResult replyTerminate = new HResult{ Scode = -1 };
            try
            {
                replyTerminate = await new PhdService.PhdServiceClient(host_.Channel).TerminateConnectionAsync(new HResult { Scode = Reason }, null, DateTime.UtcNow.AddSeconds(10), host_.Channel.ShutdownToken);
                string Message = string.Format("PhsHostedService[{0}] TerminateConnection({1}", host_.Id, Reason);
                Debug.Log.WriteInfo(Message);
            }
            catch (System.Exception except)
            {
                string Message = string.Format("PhsHostedService[{0}] TerminateConnection({1}): caught exception {2}", host_.Id, Reason, except.Message);
                Debug.Log.WriteInfo("{0}", Message);
            }
            return replyTerminate;
        }
        public Task<Empty> OnConstruction(int ScreenBufferSize)
        {
            screenBufferSize_ = ScreenBufferSize;
            Debug.Log.WriteInfo("PhsHostedService.OnConstruction(ScreenBufferSize:{0}) [indicates new gRPC client constructed in Phd]", ScreenBufferSize);
            return Task.FromResult(new Empty());
        }
        public Task<HResult> BeginDisplayCapture(CapturingProfile Profile, bool WakeScreen)
        {
            Debug.Log.WriteInfo("PhsHostedService.BeginDisplayCapture({0}, {1})", Profile, WakeScreen);
            try
            {
                if (capture_ == null)
                {
                    // consoleSession is true when there is no user name or when it matches the
                    // platform's SystemUserName.
                    bool consoleSession = (Environment.UserName.Length == 0 || Environment.UserName == PrxPlatformInfo.Global.Handler.SystemUserName);
                    capture_ = new RCMacNativeCapturing(screenBufferSize_);
                    bool ret = capture_.Start(Profile, WakeScreen, consoleSession);
                    // Returns 0 when Start succeeds, otherwise the capture's own LastError. The
                    // new instance is kept either way, so a repeat call takes the
                    // already-capturing path below.
                    return Task.FromResult(new HResult { Scode = (ret ? 0 : LastError) });
                }
            }
            catch (System.Exception e)
            {
                Debug.Log.WriteException(e);
                LastError = e.HResult;
                return Task.FromResult(new HResult { Scode = LastError });
            }
            // Reached when capture_ already exists: replies 1 while the host is sharing, otherwise
            // the current LastError.
            return Task.FromResult(new HResult { Scode = host_.Sharing ? 1 : LastError });
        }
        public int ActualProtocol()
        {
            int result = 0;
            if (capture_ != null)
            {
                result = capture_.ActualProtocol;
            }
            Debug.Log.WriteInfo("PhsHostedService.ActualProtocol {0}", result);
            return result;
        }
        public prxcap_opcode_t ProcessMessage(byte[] buffer, int shift, int size, int header_size)
        {
            Debug.Log.WriteInfo("PhsHostedService.ProcessMessage size {0}", size);
            // Never reassigned, so the method returns PRXCAP_OP_NONE whether or not a capture
            // exists and whether or not it throws.
            prxcap_opcode_t result = prxcap_opcode_t.PRXCAP_OP_NONE;
            try
            {
                if (capture_ != null)
                {
                    capture_.ProcessMessage(buffer, shift, size, header_size);
                }
            }
            catch (System.Exception e)
            {
                Debug.Log.WriteException(e);
            }
            return result;
        }
        public void RefreshDisplayCapture()
        {
            Debug.Log.WriteInfo("PhsHostedService.RefreshDisplayCapture");
            try
            {
                if (capture_ != null)
                {
                    capture_.Refresh();
                }
            }
            catch (System.Exception e)
            {
                Debug.Log.WriteException(e);
            }
        }
        public CapturingProfile CurrentCapturingProfile
        {
            get
            {
                return capture_?.CurrentCapturingProfile;
            }
            private set { }
        }
        public void RefreshCapturingProfile(CapturingProfile profile)
        {
            // The log line reads profile.Profile before the try block, so a null profile or
            // Profile throws to the caller instead of being logged.
            Debug.Log.WriteInfo("PhsHostedService.RefreshCapturingProfile {0}", profile.Profile.Description);
            try
            {
                if (capture_ != null)
                {
                    bool consoleSession = (Environment.UserName.Length == 0 || Environment.UserName == PrxPlatformInfo.Global.Handler.SystemUserName);
                    capture_.RefreshCapturingProfile(profile, consoleSession);
                }
            }
            catch (System.Exception e)
            {
                Debug.Log.WriteException(e);
            }
        }
        public prxcap_opcode_t ReadScreenData(byte[] buffer, int offset, int space_avail, ref int data_read)
        {
            // Stays PRXCAP_OP_ERROR when there is no capture or the capture throws; with no
            // capture, data_read is left as the caller passed it.
            prxcap_opcode_t result = prxcap_opcode_t.PRXCAP_OP_ERROR;
            try
            {
                if (capture_ != null)
                {
                    result = capture_.ReadScreenData(buffer, offset, space_avail, ref data_read);
                }
                if (result == prxcap_opcode_t.PRXCAP_OP_ERROR)
                {
                    Debug.Log.WriteError("PhsHostedService.ReadScreenData space_avail {0}, data_read {1}, error {2}", space_avail, data_read, result);
                }
            }
            catch (System.Exception e)
            {
                Debug.Log.WriteException(e);
            }
            return result;
        }
        public int LastError
        {
            get
            {
                // With no capture this reports a fixed 1003 rather than asking the capture object.
                return (capture_ == null) ? 1003 : capture_.LastError;
            }
            private set { }
        }
        public Task<Empty> StopDisplayCapture()
        {
            Debug.Log.WriteInfo("PhsHostedService.StopDisplayCapture");
            try
            {
                if (capture_ != null)
                {
                    capture_.Stop();
                    // Cleared only after Stop returns; if Stop throws, the exception is logged and
                    // capture_ keeps the old instance.
                    capture_ = null;
                }
            }
            catch (System.Exception e)
            {
                Debug.Log.WriteException(e);
            }
            return Task.FromResult(new Empty());
        }
    } // class PhsHostedService
} // namespace Phs
