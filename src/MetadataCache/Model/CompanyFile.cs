using System;

namespace VALNEVIK.Huxley.Library.MetadataCache.Model
{
    /// <summary>
    /// A company file in the library, as the cache last read it.
    /// </summary>
    public class CompanyFile
    {
        /// <summary>
        /// The file's id, kept while the file stays where it is.
        /// </summary>
        public Guid ApiId { get; set; }

        public string CompanyName { get; set; }

        /// <summary>
        /// The file's folder relative to the library root, empty at the root.
        /// </summary>
        public string RelativeFilePath { get; set; }

        public string FileName { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }

        public int ProductCode { get; set; }

        public int ComplianceRegion { get; set; }

        public string SerialNumber { get; set; }

        public bool IsEducation { get; set; }

        public int SchemaVersionMajor { get; set; }

        public int SchemaVersionMinor { get; set; }
    }
}
