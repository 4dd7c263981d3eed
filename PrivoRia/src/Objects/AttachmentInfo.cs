/*
 * Describes one attachment: its content stream, MIME type and content ID, plus a settable display
 * name and URI. The MIME type and content ID are fixed by the constructor, while the stream, name
 * and URI can change later, and IsLocalFile recomputes its answer from the URI on every read.
 */
using System;
using System.IO;

namespace PrivoRia.Objects
{
    public class AttachmentInfo
    {
        private Stream stream;
        private string mimeType;
        private string contentId;

        public AttachmentInfo(Stream stream, string mimeType, string contentId)
        {
            this.stream = stream;
            this.mimeType = mimeType;
            this.contentId = contentId;
        }

        public string ImageName { get; set; }

        /// <summary>
        /// True when the Uri points to a local file.
        /// </summary>
        public bool IsLocalFile
        {
            get
            {
                if (string.IsNullOrEmpty(Uri))
                    return false;

                System.Uri parsedUri = null;
                try
                {
                    parsedUri = new System.Uri(Uri);
                }
                catch (Exception)
                {
                }

                if (parsedUri == null)
                    return false;

                return parsedUri.IsFile;
            }
        }

        public Stream Stream
        {
            get { return stream; }
            set { stream = value; }
        }

        public string MimeType
        {
            get { return mimeType; }
        }

        public string ContentId
        {
            get { return contentId; }
        }

        public string Uri { get; set; }

        public override string ToString()
        {
            // Example: name "logo", content ID "cid1" and URI "x" give "logo (cid1: x)".
            return ImageName + " (" + ContentId + ": " + Uri + ")";
        }
    }
}
