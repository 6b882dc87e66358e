// Plain stand-in for the remote-control client engine (Proxy.WebApps.ClientSDK.WebRC), which speaks
// the host's remote-control protocol through the gateway and decodes the host's screen: only the
// members the web console's connection window calls. It "connects" through the gateway stand-in's
// data file (app setting ProxyGWDataFile, as stubs/ProxyGW): a host key that the file holds (or,
// for a recording, a session key) connects and raises what a connection raises (connected, the
// screen parameters, then on request a key frame of a made-up 32x24 screen, drawn as
// stubs/libprxcapturing draws one; a recording's length is the session's duration and it plays at
// the chosen speed); an unknown key raises the connection error; Close ends it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Proxy.Mono.Utility.PrxLog;
using Proxy.Mono.Utility.PrxPlatformInfo;

namespace Proxy.WebApps.ClientSDK.WebRC
{
    public static class WebRCCommon
    {
        public static Guid WorkstationId { get; private set; }

        /// <summary>Installs the platform handler and the log configuration for the engine's modules.</summary>
        public static void Initialize(PrxPlatformInfoHandler platformInfo, LogConfig logConfig, Guid workstationId)
        {
            PrxPlatformInfo.Global.Handler = platformInfo;
            Logger.Config = logConfig;
            WorkstationId = workstationId;
        }
    }

    public enum ConnectionState { Disconnected, Connecting, Authorizing, Connected, ConnectionError, Disconnecting, DisconnectedError }

    public enum PlaybackState { Idle, Playing, Paused, Seeking, Stopped }

    public class EventErrorArgs : EventArgs
    {
        public EventErrorArgs(Exception innerException, int? errorCode)
        {
            InnerException = innerException;
            ErrorCode = errorCode;
        }

        public Exception InnerException { get; private set; }
        public int? ErrorCode { get; private set; }
        public string ErrorMessage => InnerException?.Message;
    }

    public interface ICodecInfo
    {
        string MimeType { get; }
    }

    public class WebCodecInfoJpeg : ICodecInfo
    {
        public WebCodecInfoJpeg(int quality)
        {
            Quality = quality;
        }

        public int Quality { get; private set; }
        public string MimeType => "image/jpeg";
    }

    /// <summary>The decoded screen, which encodes a part of itself with a codec.</summary>
    public interface IEncodingWebSurface
    {
        byte[] Encode(Rectangle rect, ICodecInfo codecInfo);
    }

    /// <summary>Turns a screen update into the message the browser receives.</summary>
    public interface IImageEncoder
    {
        byte[] EncodeImage(Rectangle rect, Rectangle viewRectangle, IEncodingWebSurface encoder);
        byte[] EncodeMoveRect(Point from, Rectangle to, Rectangle viewRectangle);
    }

    public struct CursorPos
    {
        public int X;
        public int Y;
        public bool FlagSameAsMaster;
    }

    public class CursorCacheEntry
    {
        public struct CURSORSHAPE16
        {
            public short csHotX, csHotY, csWidth, csHeight, csMaskWidthBytes;
            public byte csPlanes, csBitsPixel;
            public byte[] csBits;
        }

        public CURSORSHAPE16 CursorShape;
    }

    public class WebRC
    {
        public static string DataFile = ConfigurationManager.AppSettings["ProxyGWDataFile"];
        private const int Width = 32, Height = 24;
        private const int NotFound = unchecked((int)0x80070490);

        public enum KeyboardEventType { KeyDown, KeyUp }
        public enum MouseEventType { Move, Down, Up, Wheel, DoubleClick }
        public enum MouseButton { None, Left, Right, Middle }

        public class ScreenParams
        {
            public static readonly ScreenParams Empty = new ScreenParams();
            public Size ScreenSize { get; set; }
            public List<Rectangle> Monitors { get; set; } = new List<Rectangle>();

            public override bool Equals(object obj) => obj is ScreenParams p && p.ScreenSize == ScreenSize && p.Monitors.SequenceEqual(Monitors);
            public override int GetHashCode() => ScreenSize.GetHashCode();
        }

        public class HostServiceFeatures
        {
            public bool VisualeffectsSupported, VisualeffectsAllowed, SuppressinputSupported, SuppressinputAllowed, BlankscreenSupported, BlankscreenAllowed;
        }

        public class EncodedUpdates
        {
            public bool KeyFrame;
            public int CurrentMonitor;
            public Rectangle CurrentRectangle;
            public List<byte[]> Updates = new List<byte[]>();
        }

        public event EventHandler ConnectSucceeded;
        public event EventHandler<EventErrorArgs> ConnectionError;
        public event EventHandler<EventErrorArgs> Disconnected;
        public event EventHandler<EventErrorArgs> GeneralFailureError;
        public event EventHandler<ScreenParams> ScreenParametersChanged;
        public event EventHandler<int> CursorShapeEvent;
        public event EventHandler MoveCursorEvent;
        public event EventHandler<bool> InputControlChanged;
        public event EventHandler<bool> ClipboardStateChanged;
        public event EventHandler ClipboardOperationFinished;
        public event EventHandler<string> ClipboardGotString;
        public event EventHandler<bool> ManagedVisualEffectsChanged;
        public event EventHandler<bool> SuppressHostConsoleInputChanged;
        public event EventHandler<bool> BlankHostScreenChanged;
        public event EventHandler<HostServiceFeatures> HostServiceFeaturesChanged;
        public event EventHandler<PlaybackState> PlaybackStateChanged;
        public event EventHandler<double> PlaybackSessionLength;
        public event EventHandler<double> PlaybackProgress;
        public event EventHandler SeekComplete;

        private readonly object m_Sync = new object();
        private bool m_ViewOnly, m_HasInput, m_KeyFramePending, m_IsRecording;
        private int m_Frames, m_Input;
        private CursorPos? m_Cursor;
        private string m_HostClipboard = "";
        private double m_Length, m_Position, m_Speed = 1;
        private PlaybackState m_Playback = PlaybackState.Idle;
        private Timer m_Player;

        public WebRC(string programName, string enduserClientAddr, Guid appSpecificProcessId)
        {
            ProgramName = programName;
            EnduserClientAddr = enduserClientAddr;
            ProcessId = appSpecificProcessId;
        }

        public string ProgramName { get; private set; }
        public string EnduserClientAddr { get; private set; }
        public Guid ProcessId { get; private set; }
        public ConnectionState State { get; private set; }
        public bool IsMac { get; private set; }

        public void ConnectToHostViaGateway(string protocol, string gateway, int port, string hostkey, string username, string password, bool encrypted, bool? viewonly, string sdkRuntimeLicensekey, string displayName)
        {
            m_ViewOnly = viewonly ?? false;
            Connect(data => data.Elements("host").FirstOrDefault(h => (string)h.Attribute("key") == hostkey), "Host " + hostkey, host =>
            {
                IsMac = ((string)host.Attribute("platform") ?? "").StartsWith("Mac", StringComparison.OrdinalIgnoreCase);
                ClipboardStateChanged?.Invoke(this, HasClipboard());
            });
        }

        public void ConnectToRecordingSessionViaGateway(string protocol, string gateway, int port, string sessionkey, string username, string password, bool encrypted, string sdkRuntimeLicensekey, string displayName)
        {
            Guid.TryParse(sessionkey, out Guid key);
            Connect(data => data.Descendants("session").FirstOrDefault(s => Guid.TryParse((string)s.Attribute("key"), out Guid k) && k == key), "Recording " + sessionkey,
                session => StartPlayback((double?)session.Attribute("duration") ?? 0));
        }

        public void ConnectToRecordingSessionOnDisk(string recordingSessionPath)
        {
            State = ConnectionState.Connecting;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (!File.Exists(recordingSessionPath))
                {
                    Fail(new FileNotFoundException("Recording not found: " + recordingSessionPath), unchecked((int)0x80070002));
                    return;
                }
                Connected();
                StartPlayback(0);
            });
        }

        private void Connect(Func<XElement, XElement> find, string what, Action<XElement> connected)
        {
            State = ConnectionState.Connecting;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                string path = DataFile == null ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataFile);
                XElement item = path != null && File.Exists(path) ? find(XElement.Load(path)) : null;
                if (item == null)
                {
                    Fail(new KeyNotFoundException(what + " is not known to the gateway."), NotFound);
                    return;
                }
                Connected();
                connected(item);
            });
        }

        private void Fail(Exception ex, int code)
        {
            State = ConnectionState.ConnectionError;
            ConnectionError?.Invoke(this, new EventErrorArgs(ex, code));
        }

        private void Connected()
        {
            State = ConnectionState.Connected;
            ConnectSucceeded?.Invoke(this, EventArgs.Empty);
            var screen = new ScreenParams { ScreenSize = new Size(Width, Height) };
            screen.Monitors.Add(new Rectangle(0, 0, Width, Height));
            ScreenParametersChanged?.Invoke(this, screen);
        }

        public void Close()
        {
            lock (m_Sync)
            {
                m_Player?.Dispose();
                m_Player = null;
                State = ConnectionState.Disconnected;
            }
        }

        // Screen
        public void RequestKeyFrame()
        {
            m_KeyFramePending = true;
        }

        /// <summary>The updates since the last call: the whole screen after a key frame request, else none.</summary>
        public EncodedUpdates GetEncodedUpdates(IImageEncoder encoder)
        {
            if (State != ConnectionState.Connected)
                return null;
            var screen = new Rectangle(0, 0, Width, Height);
            var updates = new EncodedUpdates { CurrentRectangle = screen };
            if (m_KeyFramePending)
            {
                m_KeyFramePending = false;
                updates.KeyFrame = true;
                updates.Updates.Add(encoder.EncodeImage(screen, screen, new Surface(Render())));
            }
            return updates;
        }

        /// <summary>As libprxcapturing: blue follows x, green y, red the frame count and the input received.</summary>
        private Bitmap Render()
        {
            var bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            int red = (m_Frames++ * 16 + m_Input) & 0xff;
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    bitmap.SetPixel(x, y, Color.FromArgb(255, red, y * 8 & 0xff, x * 8 & 0xff));
            return bitmap;
        }

        private sealed class Surface : IEncodingWebSurface
        {
            private readonly Bitmap m_Bitmap;

            public Surface(Bitmap bitmap)
            {
                m_Bitmap = bitmap;
            }

            public byte[] Encode(Rectangle rect, ICodecInfo codecInfo)
            {
                using (Bitmap part = m_Bitmap.Clone(rect, m_Bitmap.PixelFormat))
                using (var stream = new MemoryStream())
                {
                    var jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.MimeType == codecInfo.MimeType);
                    var parameters = new EncoderParameters(1);
                    parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)((codecInfo as WebCodecInfoJpeg)?.Quality ?? 85));
                    part.Save(stream, jpeg, parameters);
                    return stream.ToArray();
                }
            }
        }

        public void SetView(int monitor)
        {
            if (monitor == 0)
                m_KeyFramePending = true;
        }

        public CursorPos? GetCursorPosition() => m_Cursor;

        public CursorCacheEntry GetCursorShape() => null; // the made-up host sends no cursor shape

        // Input
        public bool HasInputControl() => m_HasInput;

        public void TakeInputControl(bool takeSilently)
        {
            if (m_ViewOnly || State != ConnectionState.Connected)
                return;
            m_HasInput = true;
            InputControlChanged?.Invoke(this, true);
        }

        public void ReleaseInputControl()
        {
            m_HasInput = false;
            InputControlChanged?.Invoke(this, false);
        }

        public void OnKeyboardEvent(KeyboardEventType type, byte key, ushort scanCode)
        {
            if (m_HasInput)
                m_Input++;
        }

        public void OnMouseEvent(MouseEventType type, MouseButton button, int x, int y, int delta, int flags)
        {
            if (!m_HasInput)
                return;
            m_Input++;
            m_Cursor = new CursorPos { X = x, Y = y };
            MoveCursorEvent?.Invoke(this, EventArgs.Empty);
        }

        public void SetManageVisualEffects(bool manage) => ManagedVisualEffectsChanged?.Invoke(this, manage);

        public void RequestSuppressHostConsoleInput(bool suppress) => SuppressHostConsoleInputChanged?.Invoke(this, suppress);

        public void RequestBlankHostScreen(bool blank) => BlankHostScreenChanged?.Invoke(this, blank);

        // Clipboard: the host's clipboard is kept here.
        public bool HasClipboard() => State == ConnectionState.Connected && !m_ViewOnly && !m_IsRecording;

        public Task GetClipboardString()
        {
            ClipboardGotString?.Invoke(this, m_HostClipboard);
            ClipboardOperationFinished?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task SendClipboardString(string text)
        {
            m_HostClipboard = text ?? "";
            ClipboardOperationFinished?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public async Task SendClipboardFile(Stream content, string fileName, uint attributes)
        {
            var copy = new MemoryStream();
            await content.CopyToAsync(copy);
            m_HostClipboard = fileName;
            ClipboardOperationFinished?.Invoke(this, EventArgs.Empty);
        }

        // Playback: the position moves by the speed each second while playing.
        private void StartPlayback(double length)
        {
            m_IsRecording = true;
            m_Length = length;
            PlaybackSessionLength?.Invoke(this, length);
            lock (m_Sync)
                m_Player = new Timer(_ => Tick(), null, 1000, 1000);
            SetPlayback(PlaybackState.Playing);
        }

        private void Tick()
        {
            lock (m_Sync)
            {
                if (m_Playback != PlaybackState.Playing)
                    return;
                m_Position = Math.Min(m_Position + m_Speed, m_Length);
            }
            PlaybackProgress?.Invoke(this, m_Position);
            if (m_Position >= m_Length)
                SetPlayback(PlaybackState.Stopped);
        }

        private void SetPlayback(PlaybackState state)
        {
            m_Playback = state;
            PlaybackStateChanged?.Invoke(this, state);
        }

        public void Pause() => SetPlayback(PlaybackState.Paused);

        public void Resume()
        {
            if (m_Playback == PlaybackState.Stopped)
                m_Position = 0;
            SetPlayback(PlaybackState.Playing);
        }

        public void ChangePlaybackSpeed(double speed)
        {
            m_Speed = speed;
        }

        public void Seek(double position)
        {
            SetPlayback(PlaybackState.Seeking);
            m_Position = Math.Max(0, Math.Min(position, m_Length));
            m_KeyFramePending = true;
            SeekComplete?.Invoke(this, EventArgs.Empty);
            PlaybackProgress?.Invoke(this, m_Position);
            SetPlayback(PlaybackState.Paused);
        }
    }
}
