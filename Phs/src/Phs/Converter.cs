/*
 * Translates between the gRPC messages exchanged with the host daemon and the host's own types in
 * both directions: capture profiles, viewer events and data objects. Incoming converters copy
 * message fields straight across, turning 16-byte GUID fields into Guid values and enums by their
 * numeric value. Outgoing converters replace null strings with empty ones, since protobuf string
 * fields don't accept null. Data objects go out as one gRPCFormatEtc per format and come back
 * through CopyTo, where a zero Size marks a format that has no data.
 */
using System;
using System.Linq;
using Google.Protobuf;
using Phd;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Common.PrxDataObject;

namespace Phs
{
    /// <summary>
    /// Maps the gRPC messages to the host's own types and back.
    /// </summary>
    public static class Converter
    {
        public static CapturingProfile CapturingProfile(gRPCCapturingProfile g)
        {
            // A missing message yields null, so callers see no profile rather than an empty one.
            if (g == null)
                return null;
            // The nested profile is optional; when it is absent, the result's Profile stays null.
            gRPCUserModeProfile p = g.Profile;
            // ImageType converts by numeric value, so the two enums must keep matching numbers.
            return new CapturingProfile
            {
                Key = g.Key,
                ImageType = (UserModeImageType)g.ImageType,
                Compression = g.Compression,
                Profile = p == null ? null : new UserModeProfile
                {
                    Key = p.Key,
                    Description = p.Description,
                    ImageType = p.ImageType,
                    ImageQuality = p.ImageQuality,
                    ForegroundPollingFrequency = p.ForegroundPollingFrequency,
                    BackgroundPollingFrequency = p.BackgroundPollingFrequency,
                    CaptureFrequency = p.CaptureFrequency,
                    BandwidthLimit = p.BandwidthLimit,
                },
            };
        }

        /// <summary>No profile (no capture running) goes out as an empty message.</summary>
        public static gRPCCapturingProfile gRPCCapturingProfile(CapturingProfile c)
        {
            var g = new gRPCCapturingProfile();
            if (c == null)
                return g;
            // Protobuf string setters throw on null, hence the empty-string fallback here and in
            // the nested profile.
            g.Key = c.Key ?? "";
            g.ImageType = (gRPCUserModeImageType)c.ImageType;
            g.Compression = c.Compression;
            UserModeProfile p = c.Profile;
            // Without a profile, the message's Profile field stays unset.
            if (p != null)
                g.Profile = new gRPCUserModeProfile
                {
                    Key = p.Key ?? "",
                    Description = p.Description ?? "",
                    ImageType = p.ImageType,
                    ImageQuality = p.ImageQuality,
                    ForegroundPollingFrequency = p.ForegroundPollingFrequency,
                    BackgroundPollingFrequency = p.BackgroundPollingFrequency,
                    CaptureFrequency = p.CaptureFrequency,
                    BandwidthLimit = p.BandwidthLimit,
                };
            return g;
        }

        /// <summary>GUIDs travel as their 16 bytes; any other length reads as Guid.Empty.</summary>
        static Guid ToGuid(ByteString b) { return b.Length == 16 ? new Guid(b.ToByteArray()) : Guid.Empty; }

        public static WireProtocolViewerEnteredJointArgs WireProtocolViewerEnteredJointArgs(ViewerJointMessage m)
        {
            // The application ID arrives in two fields and both are always copied; AppIdIsGuid
            // tells the receiver which of AppId and AppIdGuid to read.
            return new WireProtocolViewerEnteredJointArgs
            {
                AppIdIsGuid = m.AppIdIsGuid,
                AppId = m.AppIdI64,
                AppIdGuid = ToGuid(m.AppIdGuid),
                TypeFlags = m.TypeFlags,
                WksId = ToGuid(m.WksId),
                ProcessId = ToGuid(m.ProcessId),
                DisplayName = m.DisplayName,
                AuthenticatedName = m.AuthenticatedName,
                Protocol = m.Protocol,
                Address = m.Address,
            };
        }

        public static WireProtocolFyiControlIdEventArgs WireProtocolFyiControlIdEventArgs(FyiMedControlIdMessage m)
        {
            return new WireProtocolFyiControlIdEventArgs { ControlId = m.ControlId, ControlIdGuid = ToGuid(m.ControlIdGuid), IsGuid = m.IsGuid };
        }

        public static gRPCFormatEtc gRPCFormatEtc(FormatEtc f)
        {
            // Size carries the data length so the receiving side can tell which formats have no
            // data; a null data_ and a zero-length data_ both give Size 0 and an empty ByteString.
            return new gRPCFormatEtc
            {
                Format = f.format_,
                Name = f.name_ ?? "",
                Aspect = f.aspect_,
                Tymed = f.tymed_,
                Index = f.index_,
                Local = f.local_,
                Size = f.data_?.Length ?? 0,
                Data = f.data_ == null ? ByteString.Empty : ByteString.CopyFrom(f.data_),
            };
        }

        public static gRPCDataObject gRPCDataObject(ProxyDataObject o)
        {
            if (o == null)
                return null;
            var g = new gRPCDataObject();
            // Each format goes through gRPCFormatEtc. A null data object stays null here, unlike
            // the capture profile, which goes out as an empty message.
            g.Formats.AddRange(o.Formats.Select(gRPCFormatEtc));
            return g;
        }

        /// <summary>Formats sent without data (Size 0) stay unrendered (data_ null).</summary>
        public static void CopyTo(gRPCDataObject g, ProxyDataObject o)
        {
            // Formats are appended to whatever o already holds. A zero-length array that was sent
            // comes back as null, because Size 0 is read as unrendered.
            foreach (gRPCFormatEtc f in g.Formats)
                o.Formats.Add(new FormatEtc
                {
                    format_ = f.Format,
                    name_ = f.Name,
                    aspect_ = f.Aspect,
                    tymed_ = f.Tymed,
                    index_ = f.Index,
                    local_ = f.Local,
                    data_ = f.Size == 0 ? null : f.Data.ToByteArray(),
                });
        }
    }
}
