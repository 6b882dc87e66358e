/*
 * Builds the reflection descriptor for the Phd.proto schema once, from an embedded base64 string,
 * and exposes it through the read-only Descriptor property. The static constructor decodes that
 * text to bytes. It passes them, together with the descriptors of the protobuf Empty and Wrappers
 * well-known types, to FileDescriptor.FromGeneratedCode, and binds the schema to CLR types: six
 * enums and thirty message classes, each with its parser and property names. The first read of
 * Descriptor triggers this setup, and it runs at most once per app domain. The encoded bytes, the
 * enum list, the message list and each property-name list must stay in step, because the library
 * pairs them by position. Warnings 1591, 0612 and 3021 (missing XML docs, use of obsolete members,
 * and CLS attributes) are silenced for the whole file.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Phd {

  /// <summary>Holder for reflection information generated from Phd.proto</summary>
  public static partial class PhdReflection {

    #region Descriptor
    /// <summary>File descriptor for Phd.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field that the static constructor filled, so the first read pays the whole
      // parse and binding cost and later reads are a plain field load; if that construction threw,
      // every access here raises TypeInitializationException instead of returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Written only by the static constructor below and never reassigned, so once type
    /// initialization succeeds it holds one shared descriptor instance for the lifetime of the app
    /// domain.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// A static constructor, so the runtime runs it at most once and blocks other threads that
    /// touch the class until it finishes; concurrent first readers of Descriptor therefore all see
    /// the same fully built instance rather than racing to build their own.
    /// </summary>
    static PhdReflection() {
      // The chunks are joined with string.Concat before decoding, so only the combined text
      // matters and the split points carry no meaning; Convert.FromBase64String throws
      // FormatException if the joined text is not valid base64, and any hand edit that stays valid
      // would still make the bytes disagree with the type lists passed below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CglQaGQucHJvdG8SA3BoZBobZ29vZ2xlL3Byb3RvYnVmL2VtcHR5LnByb3Rv",
            "Gh5nb29nbGUvcHJvdG9idWYvd3JhcHBlcnMucHJvdG8iGAoHSFJlc3VsdBIN",
            "CgVzY29kZRgBIAEoESJhChFBZ2VudFJlZ2lzdHJhdGlvbhIOCgZzb2NrZXQY",
            "ASABKAkSCwoDcGlkGAIgASgFEgwKBHVzZXIYAyABKAkSEAoIaXNhY3RpdmUY",
            "BCABKAgSDwoHY29udGV4dBgFIAEoCSJ8ChpQZXJtaXNzaW9uVG9Db25uZWN0",
            "TWVzc2FnZRIPCgdncmFudGVkGAEgASgIEhMKC2FwcGxpY2F0aW9uGAIgASgJ",
            "Eg8KB2dhdGV3YXkYAyABKAkSEgoKcGVybWlzc2lvbhgEIAEoBRITCgt0aW1l",
            "b3V0c2VjcxgFIAEoBSJvChFTZXNzaW9uUGFyYW1ldGVycxIQCghwcm90b2Nv",
            "bBgBIAEoCRIPCgdzdGF0aW9uGAIgASgJEg8KB2dhdGV3YXkYAyABKAkSFQoN",
            "d29ya3N0YXRpb25JRBgEIAEoCRIPCgdob3N0UElOGAUgASgJIiAKDFNldHRp",
            "bmdzSnNvbhIQCghzZXR0aW5ncxgBIAEoCSJRChxTZXR0aW5nc0NvbnRleHRD",
            "bGllbnRNZXNzYWdlEg8KB2NvbnRleHQYASABKAkSEAoIc2V0dGluZ3MYAiAB",
            "KAkSDgoGc29ja2V0GAMgASgJIlcKHFNldHRpbmdzQ29udGV4dFNlcnZlck1l",
            "c3NhZ2USDwoHY29udGV4dBgBIAEoCRIVCg13b3Jrc3RhdGlvbklEGAIgASgJ",
            "Eg8KB2hvc3RQSU4YAyABKAkigAEKElRlc3RHYXRld2F5TWVzc2FnZRIQCghw",
            "cm90b2NvbBgBIAEoCRIPCgdnYXRld2F5GAIgASgJEg8KB2hSZXN1bHQYAyAB",
            "KAUSDwoHbWVzc2FnZRgEIAEoCRIVCg1jZXJ0RXJyb3JKc29uGAUgASgJEg4K",
            "BnNvY2tldBgGIAEoCSI5ChZTdGF0dXNSZXBvcnRpbmdNZXNzYWdlEhEKCWV2",
            "ZW50Q29kZRgBIAEoBRIMCgRpbmZvGAIgASgJItoBChNnUlBDVXNlck1vZGVQ",
            "cm9maWxlEgsKA2tleRgBIAEoCRITCgtkZXNjcmlwdGlvbhgCIAEoCRIRCglp",
            "bWFnZVR5cGUYAyABKAUSFAoMaW1hZ2VRdWFsaXR5GAQgASgFEiIKGmZvcmVn",
            "cm91bmRQb2xsaW5nRnJlcXVlbmN5GAUgASgFEiIKGmJhY2tncm91bmRQb2xs",
            "aW5nRnJlcXVlbmN5GAYgASgFEhgKEGNhcHR1cmVGcmVxdWVuY3kYByABKAUS",
            "FgoOYmFuZHdpZHRoTGltaXQYCCABKAUikgEKFGdSUENDYXB0dXJpbmdQcm9m",
            "aWxlEgsKA2tleRgBIAEoCRIpCgdwcm9maWxlGAIgASgLMhgucGhkLmdSUENV",
            "c2VyTW9kZVByb2ZpbGUSLQoJaW1hZ2VUeXBlGAMgASgOMhoucGhkLmdSUENV",
            "c2VyTW9kZUltYWdlVHlwZRITCgtjb21wcmVzc2lvbhgEIAEoBSJCChhnUlBD",
            "UHJvY2Vzc01lc3NhZ2VSZXN1bHQSJgoGcmVzdWx0GAEgASgOMhYucGhkLmdS",
            "UENwcnhjYXBfZXJyb3JzIiYKEmdSUENBY3R1YWxQcm90b2NvbBIQCghwcm90",
            "b2NvbBgBIAEoBSI4ChpQaHNTZXJ2aWNlQ29uc3RydWN0TWVzc2FnZRIaChJz",
            "Y3JlZW5fYnVmZmVyX3NpemUYASABKAUiXQoaQmVnaW5EaXNwbGF5Q2FwdHVy",
            "ZU1lc3NhZ2USKgoHcHJvZmlsZRgBIAEoCzIZLnBoZC5nUlBDQ2FwdHVyaW5n",
            "UHJvZmlsZRITCgt3YWtlX3NjcmVlbhgCIAEoCCJgChxQcm9jZXNzRGlzcGxh",
            "eUNhcHR1cmVNZXNzYWdlEg4KBmJ1ZmZlchgBIAEoDBINCgVzaGlmdBgCIAEo",
            "BRIMCgRzaXplGAMgASgFEhMKC2hlYWRlcl9zaXplGAQgASgFIigKEVNjcmVl",
            "bkRhdGFSZXF1ZXN0EhMKC2J1ZmZlcl9zaXplGAEgASgFIlkKEVNjcmVlbkRh",
            "dGFNZXNzYWdlEigKBm9wY29kZRgBIAEoDjIYLnBoZC5nUlBDcHJ4Y2FwX29w",
            "Y29kZV90EgwKBHNpemUYAiABKAUSDAoEZGF0YRgDIAEoDCKjAQoTU3RhdHVz",
            "VXBkYXRlTWVzc2FnZRIhCgVzdGF0ZRgBIAEoDjISLnBoZC5nUlBDSG9zdFN0",
            "YXRlEiYKB3NoYXJpbmcYAiABKA4yFS5waGQuZ1JQQ1NoYXJpbmdTdGF0ZRIw",
            "CglyZXBvcnRpbmcYAyABKA4yHS5waGQuZ1JQQ1N0YXR1c1JlcG9ydGluZ1N0",
            "YXRlEg8KB3dhaXRpbmcYBCABKAgiNgoXVXNlck5vdGlmaWNhdGlvbk1lc3Nh",
            "Z2USDQoFdGl0bGUYASABKAkSDAoEdGV4dBgCIAEoCSLpAQoSVmlld2VySm9p",
            "bnRNZXNzYWdlEg8KB2dhdGV3YXkYASABKAkSEwoLYXBwSWRJc0d1aWQYAiAB",
            "KAgSEQoJYXBwSWRfSTY0GAMgASgDEhIKCmFwcElkX0d1aWQYBCABKAwSEQoJ",
            "dHlwZUZsYWdzGAUgASgFEg0KBXdrc0lkGAYgASgMEhEKCXByb2Nlc3NJZBgH",
            "IAEoDBITCgtkaXNwbGF5TmFtZRgIIAEoCRIZChFhdXRoZW50aWNhdGVkTmFt",
            "ZRgJIAEoCRIQCghwcm90b2NvbBgKIAEoCRIPCgdhZGRyZXNzGAsgASgJIlIK",
            "FkZ5aU1lZENvbnRyb2xJZE1lc3NhZ2USEQoJY29udHJvbElkGAEgASgDEhUK",
            "DWNvbnRyb2xJZEd1aWQYAiABKAwSDgoGaXNHdWlkGAMgASgIIigKFlNldHRp",
            "bmdzQ2hhbmdlZE1lc3NhZ2USDgoGZGlzcElEGAEgASgFImoKE1BsYXRmb3Jt",
            "SW5mb01lc3NhZ2USEQoJb1NWZXJzaW9uGAEgASgJEhQKDGhvc3RWZXJNYWpv",
            "chgCIAEoBRIUCgxob3N0VmVyTWlub3IYAyABKAUSFAoMaG9zdFZlckJ1aWxk",
            "GAQgASgFIoYBCg1nUlBDRm9ybWF0RXRjEg4KBmZvcm1hdBgBIAEoBRIMCgRu",
            "YW1lGAIgASgJEg4KBmFzcGVjdBgDIAEoBRINCgV0eW1lZBgEIAEoBRIMCgRz",
            "aXplGAUgASgFEgwKBGRhdGEYBiABKAwSDQoFaW5kZXgYByABKAUSDQoFbG9j",
            "YWwYCCABKAgiNQoOZ1JQQ0RhdGFPYmplY3QSIwoHZm9ybWF0cxgBIAMoCzIS",
            "LnBoZC5nUlBDRm9ybWF0RXRjIjIKEmdSUENGaWxlU3lzdGVtSW5mbxIMCgRu",
            "YW1lGAEgASgJEg4KBmxlbmd0aBgCIAEoAyIcCg5nUlBDRmlsZVN0cmVhbRIK",
            "CgJpZBgBIAEoDSJQChVGaWxlU3RyZWFtUmVhZE1lc3NhZ2USIwoGc3RyZWFt",
            "GAEgASgLMhMucGhkLmdSUENGaWxlU3RyZWFtEhIKCmJ1ZmZlclNpemUYAiAB",
            "KA0iLQoPRmlsZURhdGFNZXNzYWdlEgwKBHNpemUYASABKAUSDAoEZGF0YRgC",
            "IAEoDCquAQoVZ1JQQ1VzZXJNb2RlSW1hZ2VUeXBlEhgKFGltYWdldHlwZVVO",
            "U1BFQ0lGSUVEEAASEQoNaW1hZ2V0eXBlSlBFRxABEhQKEGltYWdldHlwZUhE",
            "UGhvdG8QAhIVChFpbWFnZXR5cGVKUEVHMjAwMBADEhQKEGltYWdldHlwZUhl",
            "eHRpbGUQBBIQCgxpbWFnZXR5cGVCTVAQBRITCg9pbWFnZXR5cGVCTVBYT1IQ",
            "BiqTAQoTZ1JQQ3ByeGNhcF9vcGNvZGVfdBISCg5QUlhDQVBfT1BfTk9ORRAA",
            "EhMKD1BSWENBUF9PUF9FUlJPUhABEhgKFFBSWENBUF9PUF9DSEVDS1BPSU5U",
            "EAISGQoVUFJYQ0FQX09QX1NDUkVFTl9EQVRBEAMSHgoaUFJYQ0FQX09QX1ND",
            "UkVFTl9DT01QTEVURUQQBCqLAQoRZ1JQQ3ByeGNhcF9lcnJvcnMSEwoPUFJY",
            "Q1BBX0VSUl9OT05FEAASFgoRUFJYQ0FQX0VSUl9TWVNURU0Q6QcSGQoUUFJY",
            "Q0FQX0VSUl9DQVBUVVJJTkcQ6gcSFgoRUFJYQ0FQX0VSUl9DTE9TRUQQ6wcS",
            "FgoRUFJYQ0FQX0JBRF9QQVJBTVMQ7AcqdwoNZ1JQQ0hvc3RTdGF0ZRITCg9z",
            "dGF0ZU5vdFJ1bm5pbmcQABIYChRzdGF0ZVJ1bm5pbmdEaXNhYmxlZBABEhwK",
            "GHN0YXRlUnVubmluZ05vdENvbm5lY3RlZBACEhkKFXN0YXRlUnVubmluZ0Nv",
            "bm5lY3RlZBADKi8KEGdSUENTaGFyaW5nU3RhdGUSDgoKTm90U2hhcmluZxAA",
            "EgsKB1NoYXJpbmcQASpIChhnUlBDU3RhdHVzUmVwb3J0aW5nU3RhdGUSEAoM",
            "aW5pdGlhbGl6aW5nEAASEgoFZXJyb3IQ////////////ARIGCgJvaxABMpgK",
            "CgpQaGRTZXJ2aWNlEjUKDVJlZ2lzdGVyQWdlbnQSFi5waGQuQWdlbnRSZWdp",
            "c3RyYXRpb24aDC5waGQuSFJlc3VsdBI2Cg5TZXRBY3RpdmVBZ2VudBIWLnBo",
            "ZC5BZ2VudFJlZ2lzdHJhdGlvbhoMLnBoZC5IUmVzdWx0EjcKD1VucmVnaXN0",
            "ZXJBZ2VudBIWLnBoZC5BZ2VudFJlZ2lzdHJhdGlvbhoMLnBoZC5IUmVzdWx0",
            "ElEKFEdldFNlc3Npb25QYXJhbWV0ZXJzEiEucGhkLlNldHRpbmdzQ29udGV4",
            "dENsaWVudE1lc3NhZ2UaFi5waGQuU2Vzc2lvblBhcmFtZXRlcnMSMQoTVGVy",
            "bWluYXRlQ29ubmVjdGlvbhIMLnBoZC5IUmVzdWx0GgwucGhkLkhSZXN1bHQS",
            "VQoaUGVybWlzc2lvblRvQ29ubmVjdEdyYW50ZWQSHy5waGQuUGVybWlzc2lv",
            "blRvQ29ubmVjdE1lc3NhZ2UaFi5nb29nbGUucHJvdG9idWYuRW1wdHkSRwoP",
            "R2V0U2V0dGluZ3NKc29uEiEucGhkLlNldHRpbmdzQ29udGV4dENsaWVudE1l",
            "c3NhZ2UaES5waGQuU2V0dGluZ3NKc29uEkwKD1B1dFNldHRpbmdzSnNvbhIh",
            "LnBoZC5TZXR0aW5nc0NvbnRleHRDbGllbnRNZXNzYWdlGhYuZ29vZ2xlLnBy",
            "b3RvYnVmLkVtcHR5ElQKE0xvYWRTZXR0aW5nc0NvbnRleHQSIS5waGQuU2V0",
            "dGluZ3NDb250ZXh0Q2xpZW50TWVzc2FnZRoaLmdvb2dsZS5wcm90b2J1Zi5C",
            "b29sVmFsdWUSUgoVVW5sb2FkU2V0dGluZ3NDb250ZXh0EiEucGhkLlNldHRp",
            "bmdzQ29udGV4dENsaWVudE1lc3NhZ2UaFi5nb29nbGUucHJvdG9idWYuRW1w",
            "dHkSVQoXR2V0U3RhdGlvbk5hbWVFdmFsdWF0ZWQSHC5nb29nbGUucHJvdG9i",
            "dWYuU3RyaW5nVmFsdWUaHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUS",
            "TAoaUmVzZW5kSG9zdFN0YXR1c1RvR2F0ZXdheXMSFi5nb29nbGUucHJvdG9i",
            "dWYuRW1wdHkaFi5nb29nbGUucHJvdG9idWYuRW1wdHkSPwoNU3lzdGVtU3Vz",
            "cGVuZBIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRoWLmdvb2dsZS5wcm90b2J1",
            "Zi5FbXB0eRI+CgxTeXN0ZW1SZXN1bWUSFi5nb29nbGUucHJvdG9idWYuRW1w",
            "dHkaFi5nb29nbGUucHJvdG9idWYuRW1wdHkSPgoLVGVzdEdhdGV3YXkSFy5w",
            "aGQuVGVzdEdhdGV3YXlNZXNzYWdlGhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5",
            "EkMKEUNhbmNlbFRlc3RHYXRld2F5EhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5",
            "GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5El0KG0xhc3RTdGF0dXNSZXBvcnRp",
            "bmdQcm9ncmVzcxIhLnBoZC5TZXR0aW5nc0NvbnRleHRDbGllbnRNZXNzYWdl",
            "GhsucGhkLlN0YXR1c1JlcG9ydGluZ01lc3NhZ2USOgoIRXhpdEhvc3QSFi5n",
            "b29nbGUucHJvdG9idWYuRW1wdHkaFi5nb29nbGUucHJvdG9idWYuRW1wdHky",
            "5QUKClBoc1NlcnZpY2USSQoOT25Db25zdHJ1Y3Rpb24SHy5waGQuUGhzU2Vy",
            "dmljZUNvbnN0cnVjdE1lc3NhZ2UaFi5nb29nbGUucHJvdG9idWYuRW1wdHkS",
            "RAoTQmVnaW5EaXNwbGF5Q2FwdHVyZRIfLnBoZC5CZWdpbkRpc3BsYXlDYXB0",
            "dXJlTWVzc2FnZRoMLnBoZC5IUmVzdWx0EkEKDkFjdHVhbFByb3RvY29sEhYu",
            "Z29vZ2xlLnByb3RvYnVmLkVtcHR5GhcucGhkLmdSUENBY3R1YWxQcm90b2Nv",
            "bBJSCg5Qcm9jZXNzTWVzc2FnZRIhLnBoZC5Qcm9jZXNzRGlzcGxheUNhcHR1",
            "cmVNZXNzYWdlGh0ucGhkLmdSUENQcm9jZXNzTWVzc2FnZVJlc3VsdBJHChVS",
            "ZWZyZXNoRGlzcGxheUNhcHR1cmUSFi5nb29nbGUucHJvdG9idWYuRW1wdHka",
            "Fi5nb29nbGUucHJvdG9idWYuRW1wdHkSTAoXQ3VycmVudENhcHR1cmluZ1By",
            "b2ZpbGUSFi5nb29nbGUucHJvdG9idWYuRW1wdHkaGS5waGQuZ1JQQ0NhcHR1",
            "cmluZ1Byb2ZpbGUSTAoXUmVmcmVzaENhcHR1cmluZ1Byb2ZpbGUSGS5waGQu",
            "Z1JQQ0NhcHR1cmluZ1Byb2ZpbGUaFi5nb29nbGUucHJvdG9idWYuRW1wdHkS",
            "QAoOUmVhZFNjcmVlbkRhdGESFi5waGQuU2NyZWVuRGF0YVJlcXVlc3QaFi5w",
            "aGQuU2NyZWVuRGF0YU1lc3NhZ2USQgoJTGFzdEVycm9yEhYuZ29vZ2xlLnBy",
            "b3RvYnVmLkVtcHR5Gh0ucGhkLmdSUENQcm9jZXNzTWVzc2FnZVJlc3VsdBJE",
            "ChJTdG9wRGlzcGxheUNhcHR1cmUSFi5nb29nbGUucHJvdG9idWYuRW1wdHka",
            "Fi5nb29nbGUucHJvdG9idWYuRW1wdHkyoQgKClBoYVNlcnZpY2USQAoMU3Rh",
            "dHVzVXBkYXRlEhgucGhkLlN0YXR1c1VwZGF0ZU1lc3NhZ2UaFi5nb29nbGUu",
            "cHJvdG9idWYuRW1wdHkSVQoaUmVxdWVzdFBlcm1pc3Npb25Ub0Nvbm5lY3QS",
            "Hy5waGQuUGVybWlzc2lvblRvQ29ubmVjdE1lc3NhZ2UaFi5nb29nbGUucHJv",
            "dG9idWYuRW1wdHkSSAoQVXNlck5vdGlmaWNhdGlvbhIcLnBoZC5Vc2VyTm90",
            "aWZpY2F0aW9uTWVzc2FnZRoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRJECg5J",
            "c1NjcmVlbkFzbGVlcBIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRoaLmdvb2ds",
            "ZS5wcm90b2J1Zi5Cb29sVmFsdWUSRQoSVmlld2VyRW50ZXJlZEpvaW50Ehcu",
            "cGhkLlZpZXdlckpvaW50TWVzc2FnZRoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0",
            "eRJCCg9WaWV3ZXJMZWZ0Sm9pbnQSFy5waGQuVmlld2VySm9pbnRNZXNzYWdl",
            "GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5EkYKD0Z5aU1lZENvbnRyb2xJZBIb",
            "LnBoZC5GeWlNZWRDb250cm9sSWRNZXNzYWdlGhYuZ29vZ2xlLnByb3RvYnVm",
            "LkVtcHR5Ek8KHUNsaWVudEFwcGxpY2F0aW9uRGlzY29ubmVjdGVkEhYuZ29v",
            "Z2xlLnByb3RvYnVmLkVtcHR5GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5EkYK",
            "D1NldHRpbmdzQ2hhbmdlZBIbLnBoZC5TZXR0aW5nc0NoYW5nZWRNZXNzYWdl",
            "GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5EkQKEVRlc3RHYXRld2F5UmVzdWx0",
            "EhcucGhkLlRlc3RHYXRld2F5TWVzc2FnZRoWLmdvb2dsZS5wcm90b2J1Zi5F",
            "bXB0eRJOChdTdGF0dXNSZXBvcnRpbmdQcm9ncmVzcxIbLnBoZC5TdGF0dXNS",
            "ZXBvcnRpbmdNZXNzYWdlGhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5EkAKDFBs",
            "YXRmb3JtSW5mbxIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRoYLnBoZC5QbGF0",
            "Zm9ybUluZm9NZXNzYWdlElEKFFNldHRpbmdzQ29udGV4dEFkZGVkEiEucGhk",
            "LlNldHRpbmdzQ29udGV4dFNlcnZlck1lc3NhZ2UaFi5nb29nbGUucHJvdG9i",
            "dWYuRW1wdHkSUwoWU2V0dGluZ3NDb250ZXh0RGVsZXRlZBIhLnBoZC5TZXR0",
            "aW5nc0NvbnRleHRTZXJ2ZXJNZXNzYWdlGhYuZ29vZ2xlLnByb3RvYnVmLkVt",
            "cHR5MowECgxQaENsYVNlcnZpY2USUQobRW5hYmxlQ29udGVudHNDaGFuZ2Vk",
            "RXZlbnRzEhouZ29vZ2xlLnByb3RvYnVmLkJvb2xWYWx1ZRoWLmdvb2dsZS5w",
            "cm90b2J1Zi5FbXB0eRJEChVDYXB0dXJlTG9jYWxDbGlwYm9hcmQSFi5nb29n",
            "bGUucHJvdG9idWYuRW1wdHkaEy5waGQuZ1JQQ0RhdGFPYmplY3QSRAoVRGVs",
            "YXlSZW5kZXJEYXRhT2JqZWN0EhMucGhkLmdSUENEYXRhT2JqZWN0GhYuZ29v",
            "Z2xlLnByb3RvYnVmLkVtcHR5EkoKEUdldEZpbGVTeXN0ZW1JbmZvEhwuZ29v",
            "Z2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlGhcucGhkLmdSUENGaWxlU3lzdGVt",
            "SW5mbxJJChRHZXRSZWFkU3RyZWFtRm9yRmlsZRIcLmdvb2dsZS5wcm90b2J1",
            "Zi5TdHJpbmdWYWx1ZRoTLnBoZC5nUlBDRmlsZVN0cmVhbRJGChJSZWFkRnJv",
            "bUZpbGVTdHJlYW0SGi5waGQuRmlsZVN0cmVhbVJlYWRNZXNzYWdlGhQucGhk",
            "LkZpbGVEYXRhTWVzc2FnZRI+Cg9DbG9zZUZpbGVTdHJlYW0SEy5waGQuZ1JQ",
            "Q0ZpbGVTdHJlYW0aFi5nb29nbGUucHJvdG9idWYuRW1wdHkykAEKDFBoQ2xz",
            "U2VydmljZRJKChhDbGlwYm9hcmRDb250ZW50c0NoYW5nZWQSFi5nb29nbGUu",
            "cHJvdG9idWYuRW1wdHkaFi5nb29nbGUucHJvdG9idWYuRW1wdHkSNAoKUmVu",
            "ZGVyRGF0YRISLnBoZC5nUlBDRm9ybWF0RXRjGhIucGhkLmdSUENGb3JtYXRF",
            "dGNCBqoCA1BoZGIGcHJvdG8z"));
      // FromGeneratedCode parses the bytes as a serialized file descriptor and resolves the
      // imports it names against the dependency array, which here holds the Empty and Wrappers
      // descriptors, so an import missing from that array makes the build fail. The enum array
      // must follow the schema's declaration order of its top-level enums, and the null after it
      // means no extensions are registered. Each message entry gives the CLR type, its static
      // Parser, and the C# property names in field order, followed by four nulls for oneofs,
      // nested enums, extensions and nested messages, none of which these messages declare.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Phd.gRPCUserModeImageType), typeof(global::Phd.gRPCprxcap_opcode_t), typeof(global::Phd.gRPCprxcap_errors), typeof(global::Phd.gRPCHostState), typeof(global::Phd.gRPCSharingState), typeof(global::Phd.gRPCStatusReportingState), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.HResult), global::Phd.HResult.Parser, new[]{ "Scode" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.AgentRegistration), global::Phd.AgentRegistration.Parser, new[]{ "Socket", "Pid", "User", "Isactive", "Context" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.PermissionToConnectMessage), global::Phd.PermissionToConnectMessage.Parser, new[]{ "Granted", "Application", "Gateway", "Permission", "Timeoutsecs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.SessionParameters), global::Phd.SessionParameters.Parser, new[]{ "Protocol", "Station", "Gateway", "WorkstationID", "HostPIN" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.SettingsJson), global::Phd.SettingsJson.Parser, new[]{ "Settings" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.SettingsContextClientMessage), global::Phd.SettingsContextClientMessage.Parser, new[]{ "Context", "Settings", "Socket" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.SettingsContextServerMessage), global::Phd.SettingsContextServerMessage.Parser, new[]{ "Context", "WorkstationID", "HostPIN" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.TestGatewayMessage), global::Phd.TestGatewayMessage.Parser, new[]{ "Protocol", "Gateway", "HResult", "Message", "CertErrorJson", "Socket" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.StatusReportingMessage), global::Phd.StatusReportingMessage.Parser, new[]{ "EventCode", "Info" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCUserModeProfile), global::Phd.gRPCUserModeProfile.Parser, new[]{ "Key", "Description", "ImageType", "ImageQuality", "ForegroundPollingFrequency", "BackgroundPollingFrequency", "CaptureFrequency", "BandwidthLimit" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCCapturingProfile), global::Phd.gRPCCapturingProfile.Parser, new[]{ "Key", "Profile", "ImageType", "Compression" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCProcessMessageResult), global::Phd.gRPCProcessMessageResult.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCActualProtocol), global::Phd.gRPCActualProtocol.Parser, new[]{ "Protocol" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.PhsServiceConstructMessage), global::Phd.PhsServiceConstructMessage.Parser, new[]{ "ScreenBufferSize" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.BeginDisplayCaptureMessage), global::Phd.BeginDisplayCaptureMessage.Parser, new[]{ "Profile", "WakeScreen" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.ProcessDisplayCaptureMessage), global::Phd.ProcessDisplayCaptureMessage.Parser, new[]{ "Buffer", "Shift", "Size", "HeaderSize" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.ScreenDataRequest), global::Phd.ScreenDataRequest.Parser, new[]{ "BufferSize" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.ScreenDataMessage), global::Phd.ScreenDataMessage.Parser, new[]{ "Opcode", "Size", "Data" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.StatusUpdateMessage), global::Phd.StatusUpdateMessage.Parser, new[]{ "State", "Sharing", "Reporting", "Waiting" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.UserNotificationMessage), global::Phd.UserNotificationMessage.Parser, new[]{ "Title", "Text" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.ViewerJointMessage), global::Phd.ViewerJointMessage.Parser, new[]{ "Gateway", "AppIdIsGuid", "AppIdI64", "AppIdGuid", "TypeFlags", "WksId", "ProcessId", "DisplayName", "AuthenticatedName", "Protocol", "Address" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.FyiMedControlIdMessage), global::Phd.FyiMedControlIdMessage.Parser, new[]{ "ControlId", "ControlIdGuid", "IsGuid" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.SettingsChangedMessage), global::Phd.SettingsChangedMessage.Parser, new[]{ "DispID" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.PlatformInfoMessage), global::Phd.PlatformInfoMessage.Parser, new[]{ "OSVersion", "HostVerMajor", "HostVerMinor", "HostVerBuild" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCFormatEtc), global::Phd.gRPCFormatEtc.Parser, new[]{ "Format", "Name", "Aspect", "Tymed", "Size", "Data", "Index", "Local" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCDataObject), global::Phd.gRPCDataObject.Parser, new[]{ "Formats" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCFileSystemInfo), global::Phd.gRPCFileSystemInfo.Parser, new[]{ "Name", "Length" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCFileStream), global::Phd.gRPCFileStream.Parser, new[]{ "Id" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.FileStreamReadMessage), global::Phd.FileStreamReadMessage.Parser, new[]{ "Stream", "BufferSize" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Phd.FileDataMessage), global::Phd.FileDataMessage.Parser, new[]{ "Size", "Data" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
