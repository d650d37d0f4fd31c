/*
 * Reads a company file's metadata by its full path: the schema version through the file version
 * provider, and the user sessions, creation id and data-file information through queries. Each
 * query opens the file through the provider factory and closes it again, so every read here is a
 * separate open of the file. The Debug calls trace entry and exit even when a read throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    /// <summary>
    /// Reads the metadata of a company file.
    /// </summary>
    public class FileMetaDataService : IFileMetaDataService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IFileVersionProvider _fileVersionProvider;
        private readonly IFileMetaDataProviderFactory _fileMetaDataProviderFactory;

        public FileMetaDataService(IFileVersionProvider fileVersionProvider, IFileMetaDataProviderFactory fileMetaDataProviderFactory)
        {
            _fileVersionProvider = fileVersionProvider;
            _fileMetaDataProviderFactory = fileMetaDataProviderFactory;
        }

        public Version GetFileDbSchemaVersion(string companyFilePath)
        {
            Logger.Debug("Entering - GetFileDbSchemaVersion(companyFilePath={0})", companyFilePath);

            try
            {
                return _fileVersionProvider.GetFileDbSchemaVersion(companyFilePath);
            }
            finally
            {
                Logger.Debug("Leaving - GetFileDbSchemaVersion()");
            }
        }

        public IEnumerable<KeyValuePair<string, DateTime>> GetUsersLoggedOn(string companyFilePath)
        {
            Logger.Debug("Entering - GetUsersLoggedOn(companyFilePath={0})", companyFilePath);

            try
            {
                // Query has already built the rows as a list; ToList here also runs the casts and
                // conversions before the method returns, so a bad value throws inside this try
                // rather than later in the caller.
                return Query(companyFilePath, "SELECT UserName, LogonTime FROM UserSessions")
                    .Select(session => new KeyValuePair<string, DateTime>((string)session["UserName"], Convert.ToDateTime(session["LogonTime"])))
                    .ToList();
            }
            finally
            {
                Logger.Debug("Leaving - GetUsersLoggedOn()");
            }
        }

        public Guid GetCreationFileId(string companyFilePath)
        {
            Logger.Debug("Entering - GetCreationFileId(companyFilePath={0})", companyFilePath);

            try
            {
                // Convert.ToString then new Guid accepts the column whether it is stored as a Guid
                // or as its text; text that is not a Guid throws FormatException.
                return new Guid(Convert.ToString(GetDataFileInformation(companyFilePath)["CreationFileId"]));
            }
            finally
            {
                Logger.Debug("Leaving - GetCreationFileId()");
            }
        }

        public IDictionary<string, object> GetDataFileInformation(string companyFilePath)
        {
            // Single throws InvalidOperationException unless the table has exactly one row.
            return Query(companyFilePath, "SELECT * FROM DataFileInformation").Single();
        }

        private IList<IDictionary<string, object>> Query(string companyFilePath, string sql)
        {
            // The provider is disposed as soon as the query returns, which is safe because Query
            // hands back rows it has already copied out.
            using (var provider = _fileMetaDataProviderFactory.Create(companyFilePath))
            {
                return provider.Query(sql);
            }
        }
    }
}
