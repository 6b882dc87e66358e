/*
 * Wraps the native capturing library. A session is opened with Start, fed with ProcessMessage,
 * drained with ReadScreenData and closed with Stop. Managed buffers are pinned for each native
 * call, and offsets are checked against the buffer length first. The only managed state is the
 * buffer size given at construction and the profile last applied; the protocol and last error are
 * asked of the library on every read.
 */
using System;
using System.Runtime.InteropServices;

namespace Proxy.Mono.Common.Host
{
    /// <summary>
    /// Results of a native read, matched by the numeric value the library returns.
    /// </summary>
    public enum prxcap_opcode_t
    {
        PRXCAP_OP_NONE = 0,
        PRXCAP_OP_ERROR = 1,
        PRXCAP_OP_CHECKPOINT = 2,
        PRXCAP_OP_SCREEN_DATA = 3,
        PRXCAP_OP_SCREEN_COMPLETED = 4,
    }

    /// <summary>
    /// Screen capture through the native capture library (libprxcapturing). Errors are the
    /// library's prxcap codes (1001..1004).
    /// </summary>
    public class RCMacNativeCapturing
    {
        const string Lib = "libprxcapturing";
        [DllImport(Lib)] static extern int prxcap_begin(int screenBufferSize, int imageType, int quality, bool wakeScreen, bool consoleSession);
        [DllImport(Lib)] static extern int prxcap_profile(int imageType, int quality, bool consoleSession);
        [DllImport(Lib)] static extern int prxcap_read(IntPtr buffer, int spaceAvail, out int dataRead);
        [DllImport(Lib)] static extern int prxcap_process(IntPtr message, int size, int headerSize);
        [DllImport(Lib)] static extern void prxcap_refresh();
        [DllImport(Lib)] static extern int prxcap_protocol();
        [DllImport(Lib)] static extern int prxcap_lasterror();
        [DllImport(Lib)] static extern void prxcap_end();

        readonly int screenBufferSize_;

        public RCMacNativeCapturing(int ScreenBufferSize)
        {
            screenBufferSize_ = ScreenBufferSize;
        }

        public CapturingProfile CurrentCapturingProfile { get; private set; }
        public int ActualProtocol { get { return prxcap_protocol(); } }
        public int LastError { get { return prxcap_lasterror(); } }

        public bool Start(CapturingProfile Profile, bool WakeScreen, bool ConsoleSession)
        {
            CurrentCapturingProfile = Profile;
            // The profile is recorded before the native call, whatever the result; a zero return
            // means success.
            return prxcap_begin(screenBufferSize_, (int)Profile.ImageType, Profile.Profile.ImageQuality, WakeScreen, ConsoleSession) == 0;
        }

        public void RefreshCapturingProfile(CapturingProfile Profile, bool ConsoleSession)
        {
            // Unlike Start, the current profile changes only when the library accepts the new one
            // with a zero result.
            if (prxcap_profile((int)Profile.ImageType, Profile.Profile.ImageQuality, ConsoleSession) == 0)
                CurrentCapturingProfile = Profile;
        }

        public int ProcessMessage(byte[] buffer, int shift, int size, int header_size)
        {
            // Rejects ranges outside the buffer; e.g. a length of 100 with shift 90 and size 20
            // gives 110 and throws.
            if (shift < 0 || size < 0 || shift + size > buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(size));
            // The array is pinned so the garbage collector can't move it while native code holds
            // its address; the handle is freed in finally even when the call throws.
            GCHandle h = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try { return prxcap_process(h.AddrOfPinnedObject() + shift, size, header_size); }
            finally { h.Free(); }
        }

        public prxcap_opcode_t ReadScreenData(byte[] buffer, int offset, int space_avail, ref int data_read)
        {
            if (offset < 0 || space_avail < 0 || offset + space_avail > buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(space_avail));
            GCHandle h = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            // The native read sets data_read, and its int result is taken as a prxcap_opcode_t.
            try { return (prxcap_opcode_t)prxcap_read(h.AddrOfPinnedObject() + offset, space_avail, out data_read); }
            finally { h.Free(); }
        }

        public void Refresh() { prxcap_refresh(); }
        public void Stop() { prxcap_end(); }
    }
}
