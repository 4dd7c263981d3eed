/*
 * Describes one file attachment by its path. Size, extension and name are read from the file
 * system once, at construction, and the size is formatted as a short text such as "1.5 KB".
 */
using System;

namespace RenvaZo.Objects
{
    public class CMAttachment
    {
        public string _fileName;
        private string _filePath;

        /// <summary>
        /// FileInfo.Length throws FileNotFoundException when the file is missing. Later changes to
        /// FilePath do not update Size, Extension or FileName.
        /// </summary>
        public CMAttachment(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) { throw new ArgumentNullException(); }

            this.FilePath = filePath;

            var fi = new System.IO.FileInfo(filePath);
            Size = fi.Length;
            Extension = fi.Extension;

            this._fileName = fi.Name;
        }


        private static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        private static string SizeSuffix(Int64 value)
        {
            if (value < 0) { return "-" + SizeSuffix(-value); }
            if (value == 0) { return "0.0 bytes"; }

            // Worked example: 1536 bytes give a base-1024 logarithm of about 1.06, so mag is 1 and
            // the result is "1.5 KB". Zero is handled above because its logarithm is negative
            // infinity.
            int mag = (int)Math.Log(value, 1024);
            decimal adjustedSize = (decimal)value / (1L << (mag * 10));

            return string.Format("{0:n1} {1}", adjustedSize, SizeSuffixes[mag]);
        }

        public Guid ControlID { get; set; }
        public string Extension { get; set; }

        public string FileName { get { return _fileName; } }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public string FileSize { get { return SizeSuffix(this.Size); } }

        public long Size { get; set; }
    }
}
