/*
 * Serves the clipboard side of a hosted session in both directions. Going out, it calls the remote
 * PhClsService over host_.Channel to announce local clipboard changes and to fetch delay-rendered
 * format data. Coming in, its Task-returning methods back the PhClaService handlers and reach the
 * local clipboard through host_.ClipboardServices. It also lends local files to the peer through
 * numbered read streams: GetReadStreamForFile opens one and returns its Id, ReadFromFileStream is
 * then called repeatedly with that Id, and CloseFileStream releases it. The stream table and the
 * Id counter are shared between calls and are only touched inside a SimpleLock on crit_.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Grpc.Core;
using Google.Protobuf.WellKnownTypes;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Common.PrxDataObject;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxLog;
using Proxy.Mono.Utility.PrxPlatformInfo;
using Debug = Proxy.Debug;
using Phd;

namespace Phs
{
    public class PhClaHostedService
    {
        /// <summary>
        /// Passed as the mask to every call on the instance logger, but not to the Debug.Log calls.
        /// </summary>
        const ulong LogMask = 0x80000000UL;
        ServiceHost host_;
        PrxCriticalSection crit_;
        /// <summary>
        /// Holds the open read streams, keyed by stream Id, each paired with the file name it was
        /// opened from; the first GetReadStreamForFile creates the table.
        /// </summary>
        Dictionary<uint, Tuple<string, FileStream>> fileStreams_;
        /// <summary>
        /// Holds the last Id handed out. It is pre-incremented before use, so the first stream gets
        /// 1 and 0 is left free to mean that opening failed.
        /// </summary>
        uint streamIds_;
        InstanceLogger instanceLogger; // set in Log property
        public PhClaHostedService(ServiceHost Host)
        {
            host_ = Host;
            crit_ = new PrxCriticalSection();
            streamIds_ = 0;
        }
        public async Task ClipboardContentsChanged()
        {
            try
            {
                // Notifies the peer with a five-second deadline and gives up early if the channel
                // shuts down; any failure is logged and swallowed, so callers never see an
                // exception.
                await new PhClsService.PhClsServiceClient(host_.Channel).ClipboardContentsChangedAsync(new Empty(), null, DateTime.UtcNow.AddSeconds(5), host_.Channel.ShutdownToken);
                string Message = string.Format("PhClaHostedService[{0}] ClipboardContentsChanged()", host_.Id);
                Debug.Log.WriteInfo(Message);
            }
            catch (System.Exception except)
            {
                string Message = string.Format("PhClaHostedService[{0}] ClipboardContentsChanged(): caught exception {1}", host_.Id, except.Message);
                Debug.Log.WriteInfo("{0}", Message);
            }
            return;
        }
        /// <summary>
        /// Fetches the bytes for one format from the peer and stores them in fmt.data_. The
        /// returned int is always 0, so callers must read fmt.data_ instead.
        /// </summary>
        public async Task<int> RenderData(FormatEtc fmt)
        {
            try
            {
                var client = new PhClsService.PhClsServiceClient(host_.Channel);
                string Message = string.Format("PhClaHostedService[{0}] RenderData({1})", host_.Id, fmt.name_);
                Debug.Log.WriteInfo(Message);
                // The deadline is 600 seconds, and the call also ends when the channel's shutdown
                // token fires.
                var reply = await client.RenderDataAsync(Converter.gRPCFormatEtc(fmt), null, DateTime.UtcNow.AddSeconds(600), host_.Channel.ShutdownToken);
                // A missing or empty reply leaves fmt.data_ null rather than an empty array; if
                // the call throws, fmt.data_ keeps whatever it held before.
                fmt.data_ = (reply.Data != null && !reply.Data.IsEmpty) ? reply.Data.ToByteArray() : null;
                Message = string.Format("PhClaHostedService[{0}] RenderData({1}) retrieved {2} bytes", host_.Id, fmt.name_, (fmt.data_ != null) ? fmt.data_.Length : 0);
                Debug.Log.WriteInfo(Message);
            }
            catch (System.Exception except)
            {
                string Message = string.Format("PhClaHostedService[{0}] RenderData({1}): caught exception {2}", host_.Id, fmt.name_, except.Message);
                Debug.Log.WriteInfo("{0}", Message);
            }
            return 0;
        }
        public Task<Empty> EnableContentsChangedEvents(bool Enable)
        {
            Log.WriteInfo(LogMask, "PhClaHostedService.EnableContentsChangedEvents({0})", Enable);
            try
            {
                // Clipboard events are only toggled for a named, non-system user. An empty
                // Environment.UserName, or one equal to the platform's SystemUserName, skips the
                // call, and the method still replies with Empty.
                bool useClipboard = (Environment.UserName.Length == 0 || Environment.UserName == PrxPlatformInfo.Global.Handler.SystemUserName) ? false : true;
                if (useClipboard)
                {
                    host_.ClipboardServices.EnableContentsChangedEvents(Enable);
                }
            }
            catch (System.Exception e)
            {
                Debug.Log.WriteException(e);
            }
            return Task.FromResult(new Empty());
        }
        public async Task<gRPCDataObject> CaptureLocalClipboard()
        {
            Log.WriteInfo(LogMask, "PhClaHostedService.CaptureLocalClipboard()");
            // Starts as an empty object so the caller always receives a non-null reply, even when
            // conversion yields null or the capture throws.
            gRPCDataObject gray = new gRPCDataObject();
            try
            {
                gRPCDataObject gobj = Converter.gRPCDataObject(await host_.ClipboardServices.CaptureLocalClipboard());
                if (gobj != null)
                {
                    gray = gobj;
                }
            }
            catch (Exception e)
            {
                Debug.Log.WriteException(e);
            }
            return gray;
        }
        public async Task<Empty> DelayRenderDataObject(gRPCDataObject gobj)
        {
            Log.WriteInfo(LogMask, "PhClaHostedService.DelayRenderDataObject()");
            try
            {
                // The incoming gRPC object is copied into a fresh ProxyDataObject from the
                // clipboard services before being handed back to them for delayed rendering;
                // errors are only logged.
                ProxyDataObject pobj = host_.ClipboardServices.CreateDataObject();
                Converter.CopyTo(gobj, pobj);
                await host_.ClipboardServices.DelayRenderDataObject(pobj);
            }
            catch (System.Exception ex)
            {
                Debug.Log.WriteException(ex);
            }
            return new Empty();
        }
        public Task<gRPCFileSystemInfo> GetFileSystemInfo(string filename)
        {
            // This fallback length of 4 GiB (4,294,967,296 bytes) is reported whenever the file
            // cannot be inspected, for example when it does not exist and FileInfo.Length throws.
            long length = 4L * 1024 * 1024 * 1024;
            try
            {
                FileInfo fi = new FileInfo(filename);
                length = fi.Length;
            }
            catch (System.Exception e)
            {
                Log.WriteError(LogMask, "PhClaHostedService.GetFileSystemInfo({0}): caught exception", filename);
                Log.WriteException(LogMask, e);
            }
            Log.WriteInfo(LogMask, "PhClaHostedService.GetFileSystemInfo({0}) returning length {1}", filename, length);
            return Task.FromResult(new gRPCFileSystemInfo
            {
                Length = length,
                Name = filename,
            });
        }
        public Task<gRPCFileStream> GetReadStreamForFile(string filename)
        {
            // Stays 0 if File.OpenRead throws; the counter is only advanced after the open
            // succeeds, so a failed open consumes no Id.
            uint id = 0;
            try
            {
                using (new SimpleLock(ref crit_, true))
                {
                    if (fileStreams_ == null)
                    {
                        fileStreams_ = new Dictionary<uint, Tuple<string, FileStream>>();
                    }
                    FileStream fs = File.OpenRead(filename);
                    // The Id is assigned and the counter advanced in one step, under the same lock
                    // as every other access to the table.
                    fileStreams_[id = ++streamIds_] = new Tuple<string, FileStream>(filename, fs);
                }
            }
            catch (System.Exception e)
            {
                Log.WriteError(LogMask, "PhClaHostedService.GetReadStreamForFile({0}): caught exception", filename);
                Log.WriteException(LogMask, e);
            }
            Log.WriteInfo(LogMask, "PhClaHostedService.GetReadStreamForFile({0}) returning stream Id {1}", filename, id);
            return Task.FromResult(new gRPCFileStream
            {
                Id = id,
            });
        }
        public Task<FileDataMessage> ReadFromFileStream(uint id, uint bufferSize)
        {
            Log.WriteInfo(LogMask, "PhClaHostedService.ReadFromFileStream({0}, {1})", id, bufferSize);
            // The whole buffer of bufferSize bytes is always returned, zero-filled past the bytes
            // read. Size tells the caller how many bytes are valid, and it is 0 when the Id is
            // unknown.
            byte[] buffer = new byte[bufferSize];
            int avail = 0;
            using (new SimpleLock(ref crit_, true))
            {
                if (fileStreams_ != null)
                {
                    Tuple<string, FileStream> fileStream;
                    if (fileStreams_.TryGetValue(id, out fileStream))
                    {
                        try
                        {
                            // Read may return fewer bytes than requested, and 0 at end of file;
                            // the stream stays open until CloseFileStream.
                            avail = fileStream.Item2.Read(buffer, 0, (int)bufferSize);
                        }
                        catch (System.Exception e)
                        {
                            Log.WriteError(LogMask, "PhClaHostedService.ReadFromFileStream: caught exception");
                            Log.WriteException(LogMask, e);
                            // On a read failure the stream is closed and forgotten before
                            // rethrowing, so the Id becomes invalid and later reads with it just
                            // log stream not found.
                            fileStream.Item2.Close();
                            fileStreams_.Remove(id);
                            throw;
                        }
                        Log.WriteInfo(LogMask, "PhClaHostedService.ReadFromFileStream({0}) read {1} bytes", id, avail);
                    }
                    else
                    {
                        Log.WriteError(LogMask, "PhClaHostedService.ReadFromFileStream({0}) Error: stream not found", id);
                    }
                }
                else
                {
                    Log.WriteError(LogMask, "PhClaHostedService.ReadFromFileStream({0}) Error: stream not found", id);
                }
            }
            return Task.FromResult(new FileDataMessage
            {
                Data = Google.Protobuf.ByteString.CopyFrom(buffer),
                Size = avail,
            });
        }
        /// <summary>
        /// Closing an unknown Id, or one already closed, only logs an error; the reply is still
        /// Empty.
        /// </summary>
        public Task<Empty> CloseFileStream(uint id)
        {
            using (new SimpleLock(ref crit_, true))
            {
                if (fileStreams_ != null)
                {
                    Tuple<string, FileStream> fileStream;
                    if (fileStreams_.TryGetValue(id, out fileStream))
                    {
                        fileStream.Item2.Close();
                        fileStreams_.Remove(id);
                        Log.WriteInfo(LogMask, "PhClaHostedService.CloseFileStream({0}) closed stream for {1}", id, fileStream.Item1);
                    }
                    else
                    {
                        Log.WriteError(LogMask, "PhClaHostedService.CloseFileStream({0}) Error: stream not found", id);
                    }
                }
                else
                {
                    Log.WriteError(LogMask, "PhClaHostedService.CloseFileStream({0}) Error: stream not found", id);
                }
            }
            return Task.FromResult(new Empty());
        }
        /// <summary>
        /// Created on first use and reused afterwards; it wraps Debug.Log together with this
        /// instance.
        /// </summary>
        InstanceLogger Log { get { if (instanceLogger == null) instanceLogger = new InstanceLogger(Debug.Log, this); return instanceLogger; } }
    } // class PhClaHostedService
} // namespace Phs
