/*
 * Lets controllers return an image from a stream or byte array as an action result. The extension
 * overloads wrap their input in an ImageResult, which owns the stream from then on. When executed,
 * the result sets the response content type, copies the stream to the output in 4096-byte chunks,
 * ends the response and disposes the stream.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace BrineLio.Helpers
{
    public static class ImageExtension
    {
        public static ImageResult Image(this Controller controller, Stream imageStream, string contentType, DateTime lastModified)
        {
            return new ImageResult(imageStream, contentType, lastModified);
        }

        public static ImageResult Image(this Controller controller, byte[] imageBytes, string contentType, DateTime lastModified)
        {
            // The MemoryStream built here is the stream ImageResult later disposes, so callers
            // keep no handle to it.
            return new ImageResult(new MemoryStream(imageBytes), contentType, lastModified);
        }
    }

    public class ImageResult : ActionResult
    {
        public ImageResult(Stream imageStream, string contentType, DateTime lastModifiedTIme)
        {
            // Null arguments are rejected when the result is created, before anything is written
            // to the response.
            if (imageStream == null)
            {
                throw new ArgumentNullException("imageStream");
            }
            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }

            ImageStream = imageStream;
            ContentType = contentType;
            LastModifiedTime = lastModifiedTIme;
        }

        public Stream ImageStream { get; private set; }
        public string ContentType { get; private set; }
        public DateTime LastModifiedTime { get; private set; }

        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            HttpResponseBase response = context.HttpContext.Response;

            response.ContentType = ContentType;

            const int Size = 4096;
            byte[] bytes = new byte[Size];
            int NumBytes;
            try
            {
                // Read returns 0 only at end of stream. A 10,000-byte image typically copies as
                // 4096 + 4096 + 1808 bytes.
                while ((NumBytes = this.ImageStream.Read(bytes, 0, Size)) > 0)
                {
                    response.OutputStream.Write(bytes, 0, NumBytes);
                }

                response.End();
            }
            finally
            {
                // Disposal sits in finally so the stream is released even if a read, a write or
                // ending the response throws.
                this.ImageStream.Dispose();
            }
        }
    }
}
