// Stand-in for Lib.Web.Mvc's RangeFilePathResult (the library is not served), written from its one
// caller (RCConnectionWindowController.GetAudio): a file's bytes with its content type and
// last-modified time; the whole file (200) or, for a "Range: bytes=first-last" header, that part
// (206 with Content-Range), or 416 when the range lies outside the file.
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace Lib.Web.Mvc
{
    /// <summary>
    /// Sends the file at FileName, either whole or as one byte range, with Accept-Ranges and
    /// Last-Modified headers. Unlike Lib.Web.Mvc, it reads no conditional headers such as If-Range
    /// or If-None-Match and sends no ETag. A header that lists several ranges gets 416 here, where
    /// the library answers with a multipart/byteranges body.
    /// </summary>
    public class RangeFilePathResult : ActionResult
    {
        public RangeFilePathResult(string contentType, string fileName, DateTime modificationDate, long fileLength)
        {
            ContentType = contentType;
            FileName = fileName;
            ModificationDate = modificationDate;
            FileLength = fileLength;
        }

        public string ContentType { get; private set; }
        public string FileName { get; private set; }
        public DateTime ModificationDate { get; private set; }
        public long FileLength { get; private set; }

        public override void ExecuteResult(ControllerContext context)
        {
            HttpResponseBase response = context.HttpContext.Response;
            response.ContentType = ContentType;
            response.AddHeader("Accept-Ranges", "bytes");
            response.AddHeader("Last-Modified", ModificationDate.ToUniversalTime().ToString("R"));

            long first = 0, last = FileLength - 1;
            string range = context.HttpContext.Request.Headers["Range"];
            if (!string.IsNullOrEmpty(range))
            {
                if (!TryParseRange(range, ref first, ref last))
                {
                    response.StatusCode = 416;
                    response.AddHeader("Content-Range", "bytes */" + FileLength);
                    return;
                }
                response.StatusCode = 206;
                response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", first, last, FileLength));
            }
            response.AddHeader("Content-Length", (last - first + 1).ToString());
            if (last >= first)
                response.TransmitFile(FileName, first, last - first + 1);
        }

        /// <summary>"bytes=a-b", "bytes=a-" or "bytes=-n" (the last n bytes), one range only.</summary>
        private bool TryParseRange(string header, ref long first, ref long last)
        {
            if (!header.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase) || header.Contains(","))
                return false;
            string[] parts = header.Substring(6).Trim().Split('-');
            if (parts.Length != 2)
                return false;
            long a, b;
            if (parts[0].Length == 0)
            {
                if (!long.TryParse(parts[1], out b) || b <= 0)
                    return false;
                first = Math.Max(FileLength - b, 0);
                return FileLength > 0;
            }
            if (!long.TryParse(parts[0], out a) || a >= FileLength)
                return false;
            first = a;
            if (parts[1].Length > 0)
            {
                if (!long.TryParse(parts[1], out b) || b < a)
                    return false;
                last = Math.Min(b, FileLength - 1);
            }
            return true;
        }
    }
}
