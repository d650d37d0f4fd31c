/*
 * Gets a company file's schema version by opening the file through the factory, reading its single
 * DatabaseVersion row and closing it again.
 */
using System;
using System.Linq;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    /// <summary>
    /// Reads a company file's database schema version from its DatabaseVersion table.
    /// </summary>
    public class FileVersionProvider : IFileVersionProvider
    {
        private readonly IFileMetaDataProviderFactory _fileMetaDataProviderFactory;

        public FileVersionProvider(IFileMetaDataProviderFactory fileMetaDataProviderFactory)
        {
            _fileMetaDataProviderFactory = fileMetaDataProviderFactory;
        }

        public Version GetFileDbSchemaVersion(string companyFilePath)
        {
            using (var provider = _fileMetaDataProviderFactory.Create(companyFilePath))
            {
                // Single throws unless DatabaseVersion has exactly one row.
                var version = provider.Query("SELECT MajorVersion, MinorVersion FROM DatabaseVersion").Single();
                // Convert.ToInt32 accepts whatever numeric type the columns hold. For example, 3
                // and 1 give Version 3.1, with Build and Revision left at -1.
                return new Version(Convert.ToInt32(version["MajorVersion"]), Convert.ToInt32(version["MinorVersion"]));
            }
        }
    }
}
