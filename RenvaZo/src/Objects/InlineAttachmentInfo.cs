/*
 * Holds one inline image for a message: its source Uri, content ID, MIME type, extension and raw
 * bytes. The name and source-type properties are computed from Uri on each read, and StoreStream
 * fills the bytes from a stream.
 */
using System;
using System.IO;
using TracerX;

namespace RenvaZo.Objects
{
    public class InlineAttachmentInfo
    {
        static readonly Logger Log = Logger.GetLogger("RenvaZo.Objects.InlineAttachmentInfo");

        public InlineAttachmentInfo() { }

        public byte[] ByteStream { get; set; }

        public string ContentIdName { get; set; }

        public string FileExtension { get; set; }

        /// <summary>
        /// Path.GetFileName keeps the part after the last directory separator, so C:\img\logo.png
        /// gives logo.png. An empty Uri, or one that makes GetFileName throw, gives an empty
        /// string.
        /// </summary>
        public string ImageName
        {
            get
            {
                if (string.IsNullOrEmpty(Uri))
                    return "";
                else
                {
                    try
                    {
                        return System.IO.Path.GetFileName(Uri);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        return "";
                    }
                }
            }
        }

        public bool IsInternetImage
        {
            get
            {
                try
                {
                    // A case-sensitive substring test anywhere in Uri. A null Uri throws here, and
                    // the catch returns false.
                    if (Uri.Contains("http://") || Uri.Contains("https://"))
                        return true;
                }
                catch (Exception)
                {
                    return false;
                }

                return false;
            }
        }

        public bool IsLocalFile
        {
            get
            {
                if (string.IsNullOrEmpty(Uri))
                    return false;

                Uri uri = null;
                try
                {
                    // A relative path makes the Uri constructor throw, which is logged and gives
                    // false. An absolute path such as C:\img\logo.png parses as a file URI and
                    // gives true.
                    uri = new Uri(Uri);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                if (uri == null)
                    return false;

                return uri.IsFile;
            }
        }

        public string MimeType { get; set; }

        public string Uri { get; set; }

        public void StoreStream(Stream imageStream)
        {
            try
            {
                // Copies from the stream's current position to its end. On failure the error is
                // logged and ByteStream keeps its earlier value.
                using (MemoryStream ms = new MemoryStream())
                {
                    imageStream.CopyTo(ms);
                    ByteStream = ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public override string ToString()
        {
            return ImageName + " (" + ContentIdName + ": " + Uri;
        }
    }
}
