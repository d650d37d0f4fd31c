using System;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    /// <summary>
    /// Reads a company file's database schema version.
    /// </summary>
    public interface IFileVersionProvider
    {
        Version GetFileDbSchemaVersion(string companyFilePath);
    }
}
