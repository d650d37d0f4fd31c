using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    /// <summary>
    /// The metadata of a company file, given its full path.
    /// </summary>
    public interface IFileMetaDataService
    {
        Version GetFileDbSchemaVersion(string companyFilePath);

        /// <summary>
        /// Gets each user logged on to the file with the log-on time.
        /// </summary>
        IEnumerable<KeyValuePair<string, DateTime>> GetUsersLoggedOn(string companyFilePath);

        Guid GetCreationFileId(string companyFilePath);

        /// <summary>
        /// Gets the file's information: CompanyName, SerialNumber, ProductCode, MajorVersion, MinorVersion,
        /// ComplianceRegion and IsEducation.
        /// </summary>
        IDictionary<string, object> GetDataFileInformation(string companyFilePath);
    }
}
