using System;
using System.Runtime.Serialization;

namespace VALNEVIK.Huxley.Library.API
{
    /// <summary>
    /// Information about a company file in the library.
    /// </summary>
    [DataContract]
    public class CompanyFileInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string CompanyName { get; set; }

        /// <summary>
        /// The file's path relative to the library root.
        /// </summary>
        [DataMember]
        public string Path { get; set; }

        /// <summary>
        /// Major.Minor, or null when the file's version is unknown.
        /// </summary>
        [DataMember]
        public string ProductVersion { get; set; }

        [DataMember]
        public int ProductCode { get; set; }

        [DataMember]
        public CountryCode Country { get; set; }
    }
}
