/*
 * Defines the message shapes and binary packing used to talk to a remote-control client, plus the
 * registry that creates and tracks its connection sessions. RCSessions builds an image-stream or
 * media-stream session per request under a fresh GUID key and keeps it in a locked dictionary
 * until DeleteSession removes it. Screen updates go through ImageEncoder, which shifts rectangles
 * into view-relative coordinates and hands them to MsgPackUtils. Those packers write a
 * little-endian int header led by the RCMSGTYPE value, then payload bytes. RCMessage subclasses
 * carry the other messages as named fields with bools turned into 0 or 1, RCKeyMaps maps
 * JavaScript keyCodes to scan codes, and RCToPrxLogAdapter routes library log calls to the RC
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web;
using System.Linq;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Newtonsoft.Json;

using System.Security.Policy;
using System.Web.UI.WebControls;

using Proxy.WebApps.ClientSDK.WebRC;
using MediaDataStream = Proxy.Mono.Common.MediaDataStream;


namespace ConnectionWindow.RCConnectionSessions
{
    public class RCSessionException : System.Exception
    {
        public RCSessionException(string Message) : base(Message)
        {
        }
    }

    public class RCSessionProtocolException : System.Exception
    {
        public RCSessionProtocolException(string Message) : base(Message)
        {
        }
    }

    internal class RCKeyMaps
    {
        // JavaScript key.keyCode to keyboard scan code table.
        static Dictionary<int, UInt16> JSKeys = GenerateJSKeys();

        /// <summary>
        /// Looks the keyCode up in the static table and returns 0 for any code it lacks, for
        /// example 229, so a 0 result means unmapped rather than a real scan code.
        /// </summary>
        public static UInt16 MapJSKeyToScanCode(int jsKey)
        {
            if (JSKeys.ContainsKey(jsKey))
                return JSKeys[jsKey];
            else
                return 0;
        }

        /// <summary>
        /// Values above 0xFF carry an extra 0x100 bit that separates keys sharing a low byte, e.g.
        /// NumPad 9 is 0x49 while Page Up is 0x149.
        /// </summary>
        private static Dictionary<int, UInt16> GenerateJSKeys()
        {
            // The collection initializer calls Add, so each keyCode must appear once; a repeated
            // key throws while the static field initializes and makes the whole RCKeyMaps type
            // unusable.
            Dictionary<int, UInt16> jsKeys = new Dictionary<int, UInt16>
            {
                {8, 0x0e}, //BACKSPACE
                {9, 0x0f}, //Tab
                {13, 0x1c}, //Enter
                {16, 0x2a}, //LShift
                {17, 0x1d}, //LCtrl
                {18, 0x38}, //LAlt
                {19, 0x45}, //Pause/Break
                {20, 0x3a}, //CAPS LOCK
                {27, 0x01}, //ESC
                {32, 0x39}, //Space
                {33, 0x149}, //Page Up
                {34, 0x151}, //Page Down
                {35, 0x14f}, //End
                {36, 0x147}, //Home
                {37, 0x14b}, //Left arrow
                {38, 0x148}, //Up arrow
                {39, 0x14d}, //Right arrow
                {40, 0x150}, //Down arrow
                {45, 0x152}, //Ins,
                {44, 0x54}, //SYsRQ
                {46, 0x153}, //Del
                {48, 0x0b}, // 0
                {49, 0x02}, // 1
                {50, 0x03}, // 2
                {51, 0x04}, // 3
                {52, 0x05}, // 4
                {53, 0x06}, // 5
                {54, 0x07}, // 6
                {55, 0x08}, // 7
                {56, 0x09}, // 8
                {57, 0x0a}, // 9
                {65, 0x1e}, // a
                {66, 0x30}, // b
                {67, 0x2e}, // c
                {68, 0x20}, // d
                {69, 0x12}, // e
                {70, 0x21}, // f
                {71, 0x22}, // g
                {72, 0x23}, // h
                {73, 0x17}, // i
                {74, 0x24}, // j
                {75, 0x25}, // k
                {76, 0x26}, // l
                {77, 0x32}, // m
                {78, 0x31}, // n
                {79, 0x18}, // o
                {80, 0x19}, // p
                {81, 0x10}, // q
                {82, 0x13}, // r
                {83, 0x1f}, // s
                {84, 0x14}, // t
                {85, 0x16}, // u
                {86, 0x2f}, // v
                {87, 0x11}, // w
                {88, 0x2d}, // x
                {89, 0x15}, // y
                {90, 0x2c}, // z
                {91, 0x15b}, // Windows key
                {92, 0x15c}, // WinApps
                {93, 0x15d}, // Select Key
                {96, 0x52}, // NumPad 0
                {97, 0x4f}, // NumPad 1
                {98, 0x50}, // NumPad 2
                {99, 0x51}, // NumPad 3
                {100, 0x4b}, // NumPad 4
                {101, 0x4c}, // NumPad 5
                {102, 0x4d}, // NumPad 6
                {103, 0x47}, // NumPad 7
                {104, 0x48}, // NumPad 8
                {105, 0x49}, // NumPad 9
                {106, 0x37}, //NumPad *
                {107, 0x4e}, //NumPad +
                {109, 0x0c}, //NumPad -
                {110, 0x53}, //NumPad Del
                {111, 0x135}, //NumPad /
                {112, 0x3b}, // F1
                {113, 0x3c}, // F2
                {114, 0x3d}, // F3
                {115, 0x3e}, // F4
                {116, 0x3f}, // F5
                {117, 0x40}, // F6
                {118, 0x41}, // F7
                {119, 0x42}, // F8
                {120, 0x43}, // F9
                {121, 0x44}, // F10
                {122, 0x57}, // F11
                {123, 0x58}, // F12
                {144, 0x145}, // NumLock
                {145, 0x46}, // ScrollLock
                {186, 0x27}, // ;:
                {187, 0x0d}, // =+
                {188, 0x33}, // ,<
                {189, 0x0c}, // -_
                {190, 0x34}, // .>
                {191, 0x35}, // /?
                {192, 0x29}, // `~
                {219, 0x1a}, // [{
                {220, 0x2b}, // \|
                {221, 0x1b}, // ]}
                {222, 0x28} // '"
            };

            return jsKeys;
        }
    }

    /// <summary>
    /// Immutable description of a recording to play back; which constructor is used decides
    /// HasAudio.
    /// </summary>
    public class RCDiskPlaybackDescription
    {
        public RCDiskPlaybackDescription(string descriptionId, string recordingPath)
        {
            DescriptionId = descriptionId;
            RecordingPath = recordingPath;
            // Without audio the URI is empty and the start position is zero, so callers should
            // test HasAudio before using either.
            HasAudio = false;
            AudioUri = "";
            AudioStartPosition = 0;
        }

        public RCDiskPlaybackDescription(string descriptionId, string recordingPath, string audioUri, double audioStartPosition)
        {
            DescriptionId = descriptionId;
            RecordingPath = recordingPath;
            HasAudio = true;
            AudioUri = audioUri;
            AudioStartPosition = audioStartPosition;
        }

        public string DescriptionId { get; private set; }
        public string RecordingPath { get; private set; }
        public bool HasAudio { get; private set; }
        public string AudioUri { get; private set; }
        public double AudioStartPosition { get; private set; }
    }

    /// <summary>
    /// Shared protocol constants; MSG_TYPE_NAME holds the same text as the msg_type field every
    /// RCMessage carries.
    /// </summary>
    internal class RCProtocol
    {
        public static string MSG_TYPE_NAME = "msg_type";

        /// <summary>
        /// Members are numbered implicitly from None = 0, and the packers write (int) of these
        /// values into binary headers, so inserting or reordering a member shifts every later
        /// value, e.g. JpegFrame is 15 and MoveRect is 38.
        /// </summary>
        public enum RCMSGTYPE
        {
            None = 0,
            FYIError,
            Start,
            Stop,
            ScreenParams,
            UpdateScreen,
            ScreenData,
            HasInput,
            GrabInput,
            ReleaseInput,
            CursorPosition,
            CursorShape,
            KeyFrame,
            KeyFrameBegin,   // RCMessageKeyFrameBegin
            KeyFrameEnd,
            JpegFrame,
            KeyEvent,
            MouseEvent,
            ManageVisualEffects,
            SuppressHostConsoleInput,
            FinishedUpdates,
            PlaybackStateChanged, // RCPlaybackStateChanged
            PlaybackSessionLength, // RCPlaybackSessionLength
            PlaybackProgress, // RCPlaybackProgress
            SeekComplete,
            Pause,
            Resume,
            Seek,
            ChangePlaybackSpeed,
            Rewind,
            GetConnectionState,
            ConnectionState,  // RCConnectionState
            SetView,
            ClipboardStateChanged,
            ClipboardOperationFinished,
            ClipboardGotString,  // RCClipboardGotString
            GetClipboardString,
            SendClipboardString,
            MoveRect,
            LastOperationFailed,
            VideoDescriptor,
            VideoData,
            SendClipboardFile,
            BlankHostScreen,
            HostServiceFeatures,
            KeyEventWithScanCode,
            Ping,
            Pong
        }
    };

    internal class RCMessage
    {
        /// <summary>
        /// The public field name matches RCProtocol.MSG_TYPE_NAME; renaming one without the other
        /// breaks that match.
        /// </summary>
        public RCProtocol.RCMSGTYPE msg_type;

        public RCMessage(RCProtocol.RCMSGTYPE _msg_type)
        {
            msg_type = _msg_type;
        }

    };

    /// <summary>
    /// Pairs a numeric connection state with a text message, tagged as ConnectionState.
    /// </summary>
    internal class RCConnectionState : RCMessage
    {
        public RCConnectionState(int state, string message)
            : base(RCProtocol.RCMSGTYPE.ConnectionState)
        {
            this.state = state;
            this.message = message;
        }

        public int state { get; private set; }
        public string message { get; private set; }
    }

    internal class RCFYIError : RCMessage {
        public string error_text;

        public RCFYIError(string errorText)
            : base(RCProtocol.RCMSGTYPE.FYIError) {
            error_text = errorText;
        }
    }

    internal class LastOperationFailed : RCMessage
    {
        public string message_text;

        public LastOperationFailed(string messageText)
            : base(RCProtocol.RCMSGTYPE.LastOperationFailed)
        {
            message_text = messageText;
        }
    }

    internal class RCPlaybackStateChanged : RCMessage {
        public int playback_state;

        public RCPlaybackStateChanged(int playbackState)
            : base(RCProtocol.RCMSGTYPE.PlaybackStateChanged) {
            playback_state = playbackState;
        }
    }

    internal class RCPlaybackSessionLength : RCMessage {
        public double playback_session_length;

        public RCPlaybackSessionLength(double length)
            : base(RCProtocol.RCMSGTYPE.PlaybackSessionLength) {
            playback_session_length = length;
        }
    }

    internal class RCPlaybackProgress : RCMessage {
        public double playback_position;

        public RCPlaybackProgress(double position)
            : base(RCProtocol.RCMSGTYPE.PlaybackProgress) {
            playback_position = position;
        }
    }

    internal class RCMessageScreenParams : RCMessage
    {
        public int width;
        public int height;
        public List<Rectangle> monitors;

        /// <summary>
        /// Width and height are copied from the screen size, while monitors keeps a reference to
        /// the caller's list, so later changes to that list show up here.
        /// </summary>
        public RCMessageScreenParams(WebRC.ScreenParams scrParams)
            : base(RCProtocol.RCMSGTYPE.ScreenParams)
        {
            this.width = scrParams.ScreenSize.Width;
            this.height = scrParams.ScreenSize.Height;
            this.monitors = scrParams.Monitors;
        }
    }

    internal class RCMessageKeyFrameBegin : RCMessage
    {
        public int current_monitor;
        public int width;
        public int height;
        public int is_mac;

        public RCMessageKeyFrameBegin(int currentMonitor,
                                      int monitorWidth, int monitorHeight,
                                      bool isMac)
            : base(RCProtocol.RCMSGTYPE.KeyFrameBegin) {
            current_monitor = currentMonitor;
            width = monitorWidth;
            height = monitorHeight;
            // Stored as an int, 1 for a Mac host and 0 otherwise, like the other bool-valued
            // message fields.
            is_mac = isMac ? 1 : 0;
        }
    }

    internal class RCClipboardGotString : RCMessage {
        public string clipboard_string;
        
        public RCClipboardGotString(string clipboardString)
            : base(RCProtocol.RCMSGTYPE.ClipboardGotString) {
            clipboard_string = clipboardString;
        }
    }

    /// <summary>
    /// Turns changed screen regions into packed JpegFrame or MoveRect byte messages using the codec
    /// settings it was built with.
    /// </summary>
    internal class ImageEncoder : IImageEncoder {
        public ImageEncoder(ICodecInfo codecInfo) {
            CodecInfo = codecInfo;
        }

        public byte[] EncodeImage(Rectangle rect, Rectangle viewRectangle, IEncodingWebSurface encoder) {
            // Encoding must use the rectangle before it is shifted, because the offset below moves
            // it into view-relative coordinates.
            var encodedImage = encoder.Encode(rect, CodecInfo);
            // Rectangle is a struct, so this changes only the local copy; e.g. a region at
            // (300,200) in a view starting at (100,50) is sent as (200,150).
            rect.Offset(-viewRectangle.Left, -viewRectangle.Top);
            var serializedUpdate = MsgPackUtils.PackImage((int)RCProtocol.RCMSGTYPE.JpegFrame,
                rect.X, rect.Y, rect.Width, rect.Height, encodedImage);
            return serializedUpdate;
        }

        /// <summary>
        /// Both the source point and the target rectangle are shifted by the view origin so the
        /// move is expressed in the same view-relative space as image updates.
        /// </summary>
        public byte[] EncodeMoveRect(Point from, Rectangle to, Rectangle viewRectangle) {
            from.Offset(-viewRectangle.Left, -viewRectangle.Top);
            to.Offset(-viewRectangle.Left, -viewRectangle.Top);
            var serializedUpdate = MsgPackUtils.PackMoveRect(from, to);
            return serializedUpdate;
        }

        ICodecInfo CodecInfo { get; set; }
    }

    internal class RCMessageVideoDescriptor : RCMessage {
        public int width;
        public int height;
        public string video_codec_mime = "";
        public int video_orientation = 1;

        public RCMessageVideoDescriptor(int frameWidth, int frameHeight, string videoCodecMIME,
            MediaDataStream.VideoOrientation videoOrientation)
            : base(RCProtocol.RCMSGTYPE.VideoDescriptor) {
            width = frameWidth;
            height = frameHeight;
            video_codec_mime = videoCodecMIME;
            // The orientation enum is sent as its integer value.
            video_orientation = (int)videoOrientation;
        }
    }

    internal class RCMessageHostServiceFeatures : RCMessage {
        public int visualeffects_supported;
        public int visualeffects_allowed;

        public int suppressinput_supported;
        public int suppressinput_allowed;

        public int blankscreen_supported;
        public int blankscreen_allowed;

        /// <summary>
        /// Each of the six feature flags becomes 1 when true and 0 when false.
        /// </summary>
        public RCMessageHostServiceFeatures(WebRC.HostServiceFeatures features)
            : base(RCProtocol.RCMSGTYPE.HostServiceFeatures) {
            visualeffects_supported = features.VisualeffectsSupported ? 1 : 0;
            visualeffects_allowed = features.VisualeffectsAllowed ? 1 : 0;
            suppressinput_supported = features.SuppressinputSupported ? 1 : 0;
            suppressinput_allowed = features.SuppressinputAllowed ? 1 : 0;
            blankscreen_supported = features.BlankscreenSupported ? 1 : 0;
            blankscreen_allowed = features.BlankscreenAllowed ? 1 : 0;
        }
    }

    /// <summary>
    /// Builds byte messages whose first four bytes are the little-endian message type, followed by
    /// more 4-byte ints and any raw payload.
    /// </summary>
    internal class MsgPackUtils
    {
        public static byte[] PackImage(int type, int x, int y, int width, int height, byte[] image)
        {
            // Header is five ints (type, x, y, width, height) taking 20 bytes, with the image
            // bytes copied from offset 20; a null image throws when its Length is read.
            var data = new byte[20 + image.Length];
            SerializeInt(type,   data,  0);
            SerializeInt(x,      data,  4);
            SerializeInt(y,      data,  8);
            SerializeInt(width,  data, 12);
            SerializeInt(height, data, 16);
            Array.Copy(image, 0, data, 20, image.Length);
            return data;
        }

        public static byte[] PackMoveRect(Point from, Rectangle to)
        {
            // Seven 4-byte ints: type, source X and Y, then target X, Y, width and height.
            var data = new byte[28];
            SerializeInt((int)RCProtocol.RCMSGTYPE.MoveRect, data, 0);
            SerializeInt(from.X, data, 4);
            SerializeInt(from.Y, data, 8);
            SerializeInt(to.X, data, 12);
            SerializeInt(to.Y, data, 16);
            SerializeInt(to.Width, data, 20);
            SerializeInt(to.Height, data, 24);
            return data;
        }

        public static byte[] PackCursorShape(Proxy.WebApps.ClientSDK.WebRC.CursorCacheEntry.CURSORSHAPE16 shape)
        {
            // Eight header ints fill 32 bytes before the cursor bitmap bits.
            var data = new byte[32 + shape.csBits.Length];
            SerializeInt((int)RCProtocol.RCMSGTYPE.CursorShape, data, 0);
            SerializeInt(shape.csHotX, data,  4);
            SerializeInt(shape.csHotY, data,  8);
            SerializeInt(shape.csWidth, data, 12);
            SerializeInt(shape.csHeight, data, 16);
            SerializeInt(shape.csMaskWidthBytes, data, 20);
            SerializeInt(shape.csPlanes, data, 24);
            SerializeInt(shape.csBitsPixel, data,  28);
            Array.Copy(shape.csBits, 0, data, 32, shape.csBits.Length);

            return data;
        }

        public static byte[] PackCursorPos(Proxy.WebApps.ClientSDK.WebRC.CursorPos pos)
        {
            // Type, X, Y and the same-as-master flag as 1 or 0, four ints in 16 bytes.
            var data = new byte[16];
            SerializeInt((int) RCProtocol.RCMSGTYPE.CursorPosition, data, 0);
            SerializeInt(pos.X, data, 4);
            SerializeInt(pos.Y, data, 8);
            SerializeInt(pos.FlagSameAsMaster ? 1 : 0, data, 12);
            return data;
        }

        public static byte[] PackMessageWithFlag(RCProtocol.RCMSGTYPE msg_type, bool flag)
        {
            // Writes the type at offset 0 and the flag as 1 or 0 at offset 4.
            var data = new byte[16];
            SerializeInt((int)msg_type, data, 0);
            SerializeInt(flag ? 1 : 0, data, 4);
            return data;
        }

        public static byte[] PackVideoData(int type, byte[] data, int offset, int size) {
            // Only the type header precedes the payload; Array.Copy throws if offset plus size
            // runs past the end of the source data.
            var message = new byte[4 + size];
            SerializeInt(type, message, 0);
            Array.Copy(data, offset, message, 4, size);
            return message;
        }

        /// <summary>
        /// Writes the value little-endian, lowest byte first, e.g. 0x01020304 becomes 04 03 02 01,
        /// and -1 becomes FF FF FF FF.
        /// </summary>
        public static void SerializeInt(int val, byte[] arr, int offset)
        {
            arr[offset] = (byte)((val) & 0xff);
            arr[offset + 1] = (byte)((val >> 8) & 0xff);
            arr[offset + 2] = (byte)((val >> 16) & 0xff);
            arr[offset + 3] = (byte)((val >> 24) & 0xff);
        }
    }


    /// <summary>
    /// Registry of live sessions keyed by connection id; every dictionary access goes through
    /// SessionSync so requests on different threads can create, find and delete sessions at the
    /// same time.
    /// </summary>
    internal class RCSessions : IRCConnectionSessionContainer
    {
        private object SessionSync = new object();
        private Dictionary<string, IConnectionSession> SessionsDict = new Dictionary<string, IConnectionSession>();

        /// <summary>
        /// WebRCCommon is set up once per registry with the workstation id; if the site cannot
        /// supply one, a random GUID is used so setup still completes.
        /// </summary>
        public RCSessions() {
            Guid workstationId;
            try {
                workstationId = RCConfig.CWSite.GetWorkstationId();
            } catch (Exception ex) {
                RCConfig.RcLog.WriteError("IConnectionWindowSite::GetWorkstationId() Error: {0}.", ex.Message);
                RCConfig.RcLog.WriteException(ex);
                workstationId = Guid.NewGuid();
            }
            WebRCCommon.Initialize(new Proxy.Mono.Windows.PrxPlatformInfoHandler_Windows.PrxPlatformInfoWindows(),
                RCConfig.PrxLogConfig, workstationId);
        }

        /// <summary>
        /// Gathers application name, client address and user agent, builds the session type asked
        /// for, then registers it before returning it to the caller.
        /// </summary>
        public IConnectionSession CreateNewSession(HttpContextBase httpContext, HttpRequestBase request, HttpSessionStateBase currentSession, ConnectionSessionType sessionType)
        {
            // A new GUID per session keeps keys distinct, so Add below is not expected to meet a
            // duplicate.
            string connectionId = Guid.NewGuid().ToString();
            // A null request gives an empty user agent rather than failing.
            string remoteUserAgent = (request != null) ? request.UserAgent : "";

            // This default stays if the site call throws; the error is logged and creation
            // continues.
            string applicationName = "HTML5rc";
            try {
                applicationName = RCConfig.CWSite.GetApplicationName();
            } catch (Exception ex) {
                RCConfig.RcLog.WriteError("IConnectionWindowSite::GetApplicationName() Error: {0}.", ex.Message);
                RCConfig.RcLog.WriteException(ex);
            }

            // Stays null when the site call fails.
            string remoteClientAddr = null;
            try {
                remoteClientAddr = RCConfig.CWSite.GetEnduserClientAddr(httpContext, currentSession);
            } catch (Exception ex) {
                RCConfig.RcLog.WriteError("IConnectionWindowSite::GetEnduserClientAddr() Error: {0}.", ex.Message);
                RCConfig.RcLog.WriteException(ex);
            }

            IConnectionSession newSession = null;

            switch (sessionType)
            {
                case ConnectionSessionType.ImageStream:
                    newSession = new RCConnectionSession(connectionId, applicationName, remoteClientAddr, this);
                    break;
                case ConnectionSessionType.MediaStream:
                    newSession = new RCConnectionMediaSession(connectionId, applicationName, remoteClientAddr, remoteUserAgent, this);
                    break;
                // Unknown session types throw before anything is added to the dictionary.
                default:
                    throw new System.Exception("Wrong ConnectionSessionType");
            }

            // The session is registered only after construction succeeds, so a failing constructor
            // leaves no entry behind.
            lock (SessionSync)
            {
                SessionsDict.Add(connectionId, newSession);
            }
            RCConfig.RcLog.WriteInfo("RCSessions New Session: {0}", connectionId);

            return newSession;
        }

        /// <summary>
        /// Returns null for an unknown id rather than throwing.
        /// </summary>
        public IConnectionSession GetSession(string connectionId)
        {
            lock (SessionSync)
            {
                if (SessionsDict.ContainsKey(connectionId))
                    return SessionsDict[connectionId];
            }
            return null;
        }

        /// <summary>
        /// Deleting an id that is not present does nothing beyond the log line.
        /// </summary>
        public void DeleteSession(string connectionId)
        {
            RCConfig.RcLog.WriteInfo("RCSessions Deleting Session: {0}", connectionId);
            lock (SessionSync)
            {
                if (SessionsDict.ContainsKey(connectionId))
                    SessionsDict.Remove(connectionId);
            }
        }
    }

    /// <summary>
    /// Adapter class converting IRCConnectionLogging to IPrxLog
    /// </summary>
    public class RCToPrxLogAdapter : Proxy.Mono.Utility.PrxLog.IPrxLog
    {
        public RCToPrxLogAdapter(IRCConnectionLogging rcLog)
        {
            RcLog = rcLog;
        }

        /// <summary>
        /// Maps the RC log level onto the library level; any value outside the listed ones falls
        /// back to Debug.
        /// </summary>
        public static Proxy.Mono.Utility.PrxLog.LogLevel RCToPrxLogLevel(RCLogLevel rcLevel)
        {
            switch (rcLevel)
            {
                case RCLogLevel.None    : return Proxy.Mono.Utility.PrxLog.LogLevel.None;
                case RCLogLevel.Error   : return Proxy.Mono.Utility.PrxLog.LogLevel.Error;
                case RCLogLevel.Warning : return Proxy.Mono.Utility.PrxLog.LogLevel.Warning;
                case RCLogLevel.Info    : return Proxy.Mono.Utility.PrxLog.LogLevel.Info;
                case RCLogLevel.Debug   : return Proxy.Mono.Utility.PrxLog.LogLevel.Debug;
                default                 : return Proxy.Mono.Utility.PrxLog.LogLevel.Debug;
            }
        }

        /// <summary>
        /// Each write method puts the module and thread prefix in front of the format string before
        /// passing it and the arguments on.
        /// </summary>
        public void WriteDebug(string module, int threadId, string format, params object[] arguments)
        {
            RcLog.WriteDebug(Prefix(module,threadId) + format, arguments);
        }

        public void WriteError(string module, int threadId, string format, params object[] arguments)
        {
            RcLog.WriteError(Prefix(module, threadId) + format, arguments);
        }

        /// <summary>
        /// Writes a prefixed error header first, then hands the exception to the RC logger.
        /// </summary>
        public void WriteException(string module, int threadId, Exception ex)
        {
            WriteError(module, threadId, "Exception log:");
            RcLog.WriteException(ex);
        }

        public void WriteInfo(string module, int threadId, string format, params object[] arguments)
        {
            RcLog.WriteInfo(Prefix(module, threadId) + format, arguments);
        }

        public void WriteWarning(string module, int threadId, string format, params object[] arguments)
        {
            RcLog.WriteWarning(Prefix(module, threadId) + format, arguments);
        }

        /// <summary>
        /// Both getting and setting throw NotSupportedException, so callers must not touch this
        /// property through the adapter.
        /// </summary>
        public IntPtr LoggerContext {
            get { 
                throw new System.NotSupportedException();
            }
            set { 
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Produces text such as "Net::12:: " for module "Net" on thread 12.
        /// </summary>
        string Prefix(string module, int threadId)
        {
            return string.Format("{0}::{1}:: ", module, threadId);
        }

        IRCConnectionLogging RcLog {get; set; }
    };
}
