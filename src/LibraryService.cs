namespace VALNEVIK.Huxley.Library.Services
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlServerCe;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Autofac;
    using VALNEVIK.Huxley.Library.API;
    using VALNEVIK.Huxley.Library.FileMetaData;
    using VALNEVIK.Huxley.Library.MetadataCache;
    using VALNEVIK.Huxley.Library.Services.ServiceContracts;
    using VALNEVIK.Huxley.Library.Utilities;
    using VALNEVIK.Huxley.Library.Utilities.Interfaces;
    using VALNEVIK.Huxley.VersionIndependent.Utilities;
    using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

    /// <summary>
    /// The class that implmenents Library Service to be used by client proxy.
    /// This service is contacted to obtain information about the content and structure of the file library.
    /// This service helps in file management functions like backup,restore,remove etc.
    /// </summary>
    public class LibraryService : ILibraryService
    {
        /// <summary>
        /// The event source.
        /// </summary>
        private const string EventSource = "HuxleyLibraryService";

        #region Content Header Constants
        /// <summary>
        /// Message Header namespace.
        /// </summary>
        public const string HeaderNamespace = "http://schemas.valnevik.com/huxley/servicemessageheaders/2010/06/";
        #endregion

        /// <summary>
        /// Representation for the logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This field is part of the named-pipe address built in GetVersionedLibraryAccessProxy.
        /// </summary>
        private readonly string _versionNo;
        /// <summary>
        /// This field is sent as an address header on each versioned library access call.
        /// </summary>
        private readonly string _licenceXml;
        private readonly ILibraryAccess _libraryAccess;
        private readonly IFileSystemService _fileSystemService;
        private readonly IFileMetaDataService _fileMetadataService;
        private readonly IMetadataCacheService _metadataCacheService;

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryService"/> class.
        /// New instance of Library Service class is the proxy object through which we can query the content and structure of File Library and also get its File Management Capability.
        /// File Management capability is querying library service for all backup/Restore/Remove server folder paths.
        /// </summary>
        /// <param name="args"> light weight serialization of clientlib version and application license Xml args.</param>
        /// <param name="libraryAccess">The library access.</param>
        /// <param name="fileSystemService">The file system service.</param>
        /// <param name="fileMetadataService">The file metadata service.</param>
        /// <param name="metadataCacheService">The metadata cache service.</param>
        public LibraryService(
            IDictionary<string, string> args,
            ILibraryAccess libraryAccess,
            IFileSystemService fileSystemService,
            IFileMetaDataService fileMetadataService,
            IMetadataCacheService metadataCacheService)
        {
            Logger.Debug("Entering - LibraryService()");
            _libraryAccess = libraryAccess;
            _fileSystemService = fileSystemService;
            _fileMetadataService = fileMetadataService;
            _metadataCacheService = metadataCacheService;

            // TryGetValue leaves the field null when the key is absent. A null args dictionary
            // throws here, before any call can be served. Both values are read once per service
            // instance and reused for every proxy this instance builds.
            args.TryGetValue(StringConstants.ClientVersionXmlHeaderName, out _versionNo);
            args.TryGetValue(StringConstants.ApplicationLicenceXmlHeaderName, out _licenceXml);

            Logger.Debug("Leaving - LibraryService()");
        }

        /// <summary>
        /// this method is used to create a folder in the library. User response must be validated for invalid characters before calling this method.
        /// If user response is not properly validated there are chances for file system exceptions.
        /// </summary>
        /// <param name="name">folder name to be created.</param>
        public void CreateFolder(string name)
        {
            Logger.Debug("Entering - CreateFolder(name={0})", name);

            try
            {
                HandleServerUtilitiesException(() => _libraryAccess.CreateFolder(name));
            }
            finally
            {
                Logger.Debug("Leaving - CreateFolder()");
            }
        }

        /// <summary>
        /// Creates the new company file.
        /// </summary>
        /// <returns>Absolute Path of the created Company file</returns>
        public string CreateNewCompanyFile(string newCompanyFileSettings)
        {
            Logger.Debug("Entering - CreateNewCompanyFile(newCompanyFileSettings={0})", newCompanyFileSettings);

            ILibraryAccessService communicator = null;

            try
            {
                // A new channel and factory are built per call and released in the finally block.
                // The variable starts as null so that the release is skipped if building the proxy
                // throws.
                communicator = GetVersionedLibraryAccessProxy();

                // Exceptions from the proxy or from GetLibraryRoot are logged and re-thrown as
                // they are, not converted to FaultException. The proxy is closed or aborted in the
                // finally block either way.
                return communicator.CreateNewCompanyFile(_libraryAccess.GetLibraryRoot(true), newCompanyFileSettings);
            }
            catch (Exception exception)
            {
                Logger.ErrorException("Caught Exception while creating a new company file", exception);
                throw;
            }
            finally
            {
                CloseVersionedLibraryAccessProxy(communicator);
                Logger.Debug("Leaving - CreateNewCompanyFile()");
            }
        }

        /// <summary>
        /// This method is used to get the file system structure/library structure in serialized Xml format.
        /// This library structure consists of the folders and files which are present in the server/library.
        /// </summary>
        /// <param name="foldersOnly">TRUE: Return only directory content/structure.</param>
        /// <returns>serialized Xml String</returns>
        public string GetLibraryContent(bool foldersOnly)
        {
            Logger.Debug("Entering - GetLibraryContent(foldersOnly={0})", foldersOnly);

            try
            {
                var libraryItems = HandleServerUtilitiesException(() =>
                {
                    // The library root is validated before the cache is queried. Any exception
                    // from either step reaches the client as a FaultException.
                    _fileSystemService.ValidateLibraryFolderExistsAndIsNotHidden(_libraryAccess.GetLibraryRoot(true));
                    return _metadataCacheService.GetAllLibraryItems(foldersOnly);
                });

                // This conversion runs outside the wrapper, so a failure here is not turned into a
                // FaultException.
                return XmlHelper.ConvertLibraryItemsListToXml(libraryItems);
            }
            finally
            {
                Logger.Debug("Leaving - GetLibraryContent(foldersOnly={0})", foldersOnly);
            }
        }

        /// <summary>
        /// Gets information about all company files in the library.
        /// </summary>
        /// <returns>An array of CompanyFileInfo</returns>
        public CompanyFileInfo[] GetCompanyFilesInfo()
        {
            Logger.Debug("Entering - GetCompanyFilesInfo()");

            try
            {
                var companyFiles = HandleServerUtilitiesException(() =>
                {
                    _fileSystemService.ValidateLibraryFolderExistsAndIsNotHidden(_libraryAccess.GetLibraryRoot(true));
                    return _metadataCacheService.GetAllCompanyFiles();
                });

                // A null entry in the cache result maps to a null element in the returned array.
                return companyFiles.Select(MapToCompanyFileInfo).ToArray();
            }
            finally
            {
                Logger.Debug("Leaving - GetCompanyFilesInfo()");
            }
        }

        private static CompanyFileInfo MapToCompanyFileInfo(MetadataCache.Model.CompanyFile c)
        {
            if (c == null) return null;

            return new CompanyFileInfo
            {
                Id = c.ApiId,
                CompanyName = c.CompanyName,
                Path = "\\" + Path.Combine(c.RelativeFilePath, c.FileName),
                ProductVersion =
                    c.MajorVersion == 0 ? null : string.Format("{0}.{1}", c.MajorVersion, c.MinorVersion),
                ProductCode = c.ProductCode,
                Country = (CountryCode) c.ComplianceRegion
            };
        }

        /// <summary>
        /// Gets information about a company file in the library.
        /// </summary>
        /// <param name="id">The API identifier of the company file.</param>
        /// <returns>The Company File Info for the specified Company File</returns>
        public CompanyFileInfo GetCompanyFileInfoById(Guid id)
        {
            Logger.Debug("Entering - GetCompanyFileInfoById({0})", id);

            try
            {
                var companyFile = HandleServerUtilitiesException(() =>
                {
                    _fileSystemService.ValidateLibraryFolderExistsAndIsNotHidden(_libraryAccess.GetLibraryRoot(true));
                    return _metadataCacheService.GetCompanyFileByApiId(id);
                });

                // An unknown id returns null rather than a fault.
                return companyFile == null ? null : MapToCompanyFileInfo(companyFile);
            }
            finally
            {
                Logger.Debug("Leaving - GetCompanyFileInfoById({0})", id);
            }
        }

        /// <summary>
        /// Checks whether the company file exists in the library
        /// </summary>
        /// <param name="path">The company file path relative to the library root.</param>
        /// <returns>True if the company file is present in the cache, otherwise false</returns>
        public bool CompanyFileExistsInCache(string path)
        {
            Logger.Debug("Entering - CompanyFileExistsInCache({0})", path);

            try
            {
                var result = HandleServerUtilitiesException(() =>
                {
                    _fileSystemService.ValidateLibraryFolderExistsAndIsNotHidden(_libraryAccess.GetLibraryRoot(true));

                    var fileName = Path.GetFileName(path);
                    // This derives the cache key from a library path. "\Clients\A.hcf" gives
                    // folder "Clients" and name "A.hcf". "\A.hcf" gives "\", which trims to an
                    // empty folder. The ?? covers GetDirectoryName returning null for a root or
                    // null path. The folder form mirrors what MapToCompanyFileInfo produces in
                    // reverse.
                    var folder = (Path.GetDirectoryName(path) ?? string.Empty).Trim('\\');

                    return _metadataCacheService.GetCompanyFileByPathAndName(folder, fileName);
                });

                // This only reports whether the metadata cache has an entry. The file on disk is
                // not checked.
                return (result != null);
            }
            finally
            {
                Logger.Debug("Leaving - CompanyFileExistsInCache({0})", path);
            }
        }

        /// <summary>
        /// Moves a migrated Company File into the provided folder.
        /// </summary>
        /// <param name="sourceFileName">The source company file to be moved <br/>
        /// SrcFileName = MigratedFileSharePath\File\File.CompanyFile</param>
        /// <param name="folderName">Source folder name in the library</param>
        public void MoveMigratedCompanyFile(string sourceFileName, string folderName)
        {
            Logger.Debug("Entering - MoveMigratedCompanyFile(sourceFileName={0}, folderName={1})", sourceFileName,
                folderName);

            try
            {
                HandleServerUtilitiesException(() => _libraryAccess.MoveCompanyFile(
                    OperationType.Migration /*Migration Subfolder*/,
                    sourceFileName /*the file to be moved*/,
                    folderName /* the destination folder path*/,
                    false /*ExternalMove*/));
            }
            finally
            {
                Logger.Debug("Leaving - MoveMigratedCompanyFile()");
            }
        }

        /// <summary>
        /// Moves an imported Company File into the provided folder.
        /// </summary>
        /// <param name="sourceFileName">The source company file to be moved <br/>
        /// SrcFileName = SourceFileSharePath\Folder\AssocatedFiles</param>
        /// <param name="folderName">Source file path in the library.</param>
        public void MoveImportedCompanyFile(string sourceFileName, string folderName)
        {
            Logger.Debug("Entering - MoveImportedCompanyFile(sourceFileName={0}, folderName={1})", sourceFileName,
                folderName);

            try
            {
                HandleServerUtilitiesException(() => _libraryAccess.MoveCompanyFile(
                    OperationType.Import /*Import Subfolder*/,
                    sourceFileName /*the file to be moved*/,
                    folderName /* the destination folder path*/,
                    false /*ExternalMove*/));
            }
            finally
            {
                Logger.Debug("Leaving - MoveImportedCompanyFile()");
            }
        }

        /// <summary>
        /// Backs up company files in the Library to the Backup sub-folder under the library.
        /// </summary>
        /// <param name="fileNames">The serialized list of company file library paths to be backed up.</param>
        /// <param name="filename">Back up folder name in the library.</param>
        /// <param name="password">The encryption password.</param>
        public void BackupCompanyFile(string fileNames, string filename, string password = null)
        {
            Logger.Debug("Entering - BackupCompanyFile(fileNames={0}, fileName={1})", fileNames, filename);

            try
            {
                // The list is deserialized outside the wrapper, so malformed XML is not converted
                // to a FaultException. The password is left out of the log line above.
                var companyFiles = XmlHelper.DeserializeFromXmlString<List<string>>(fileNames);

                HandleServerUtilitiesException(
                    () => _libraryAccess.BackupCompanyAndAssociatedFiles(companyFiles, filename, password));
            }
            finally
            {
                Logger.Debug("Leaving - BackupCompanyFile()");
            }
        }

        /// <summary>
        /// Restores a company file from the Restore sub-folder under the library.
        /// </summary>
        /// <param name="restoreFile">The company file to restored.</param>
        /// <param name="folderPath">Restore folder name in the library.</param>
        /// <param name="backupFileName">Name of the backup file.</param>
        /// <param name="restoreFileName">Name of the restored file</param>
        /// <param name="password">The encryption password.</param>
        public void RestoreCompanyFile(
            string restoreFile,
            string folderPath,
            string backupFileName,
            string restoreFileName,
            string password)
        {
            Logger.Debug("Entering - RestoreCompanyFile(restoreFile={0}, folderPath={1}, backupFileName={2}, restoreFileName={3}",
                restoreFile, folderPath, backupFileName, restoreFileName);

            try
            {
                // The password is passed on but not logged.
                HandleServerUtilitiesException(
                    () => _libraryAccess.RestoreCompanyAndAssociatedFiles(restoreFile, folderPath, backupFileName, restoreFileName, password));
            }
            finally
            {
                Logger.Debug("Leaving - RestoreCompanyFile()");
            }
        }

        /// <summary>
        /// This method can be used to dynamically get the Backup sub folder server path which is always obtained at runtime. 
        /// It can be used to get the Network path allowing the Backup to proceed, 
        /// or the local server path to just load the Backup Drive Busy page swiftly.
        /// This library operation can be performed by invoking this library service method with Backup operation type.
        /// </summary>
        /// <param name="local">Boolean passed to indicate whether you need local server path or network server path.</param>
        /// <returns>This method returns backup folder local or network server path from the library service capability.</returns>
        public string GetBackupSharePath(bool local)
        {
            Logger.Debug("Entering - GetBackupSharePath(local={0})", local);

            try
            {
                // The local flag chooses between the server-local path and the network share path
                // for the same Backup folder.
                return
                    HandleServerUtilitiesException(
                        () =>
                            (local
                                ? _libraryAccess.GetOperationLocalPath(OperationType.Backup)
                                : _libraryAccess.GetOperationSharePath(OperationType.Backup)));
            }
            finally
            {
                Logger.Debug("Leaving - GetBackupSharePath()");
            }
        }

        /// <summary>
        /// This method can be used to dynamically get the Restore sub folder server path which is always obtained at run time. 
        /// It can be used to get the Network path allowing the Restore to proceed, 
        /// or the local server path to just load the Restore Drive Busy page swiftly.
        /// This library operation can be performed by invoking this library service method with Restore operation type.
        /// </summary>
        /// <param name="local">Boolean passed to indicate whether you need local server path or network server path.</param>
        /// <returns>This method returns restore folder local or network server path from the library service capability.</returns>
        public string GetRestoreSharePath(bool local)
        {
            Logger.Debug("Entering - GetRestoreSharePath(local={0})", local);

            try
            {
                return
                    HandleServerUtilitiesException(
                        () =>
                            (local
                                ? _libraryAccess.GetOperationLocalPath(OperationType.Restore)
                                : _libraryAccess.GetOperationSharePath(OperationType.Restore)));
            }
            finally
            {
                Logger.Debug("Leaving - GetRestoreSharePath()");
            }
        }

        /// <summary>
        /// This method can be used to dynamically get the Migration sub folder server path which is always obtained at runtime. 
        /// It can be used to just load the Migration Drive Busy page swiftly with the local server path for the migration folder.
        /// This library operation can be performed by invoking this library service method with Migration operation type.
        /// </summary>
        /// <param name="local">Boolean passed to indicate whether you need local server path or network server path.</param>
        /// <returns>This method returns migration folder local or network server path from the library service capability.</returns>
        public string GetMigrationSharePath(bool local)
        {
            Logger.Debug("Entering - GetMigrationSharePath(local={0})", local);

            try
            {
                return
                    HandleServerUtilitiesException(
                        () =>
                            (local
                                ? _libraryAccess.GetOperationLocalPath(OperationType.Migration)
                                : _libraryAccess.GetOperationSharePath(OperationType.Migration)));
            }
            finally
            {
                Logger.Debug("Leaving - GetMigrationSharePath()");

            }
        }

        /// <summary>
        /// This method can be used to dynamically get the Import sub folder server path which is always obtained at run time. 
        /// It can be used to get the Network path allowing the Import to proceed, 
        /// or the local server path to just load the Import Drive Busy page swiftly.
        /// This library operation can be performed by invoking this library service method with Import operation type.
        /// </summary>
        /// <param name="local">Boolean passed to indicate whether you need local server path or network server path.</param>
        /// <returns>This method returns Import folder local or network server path from the library service capability.</returns>
        public string GetImportSharePath(bool local)
        {
            Logger.Debug("Entering - GetImportSharePath(local={0})", local);

            try
            {
                return
                    HandleServerUtilitiesException(
                        () => (local
                            ? _libraryAccess.GetOperationLocalPath(OperationType.Import)
                            : _libraryAccess.GetOperationSharePath(OperationType.Import)));
            }
            finally
            {
                Logger.Debug("Leaving - GetImportSharePath()");

            }
        }

        /// <summary>
        /// This method can be used to dynamically remove the backup file from the backup folder under the library.
        /// </summary>
        /// <param name="fileName">File name which needs to be removed from backup folder in the library.</param>
        public void TryRemoveBackupFile(string fileName)
        {
            Logger.Debug("Entering - TryRemoveBackupFile(fileName={0})", fileName);

            try
            {
                // A failure in removal is converted to a FaultException rather than suppressed.
                HandleServerUtilitiesException(() => _libraryAccess.RemoveFile(OperationType.Backup, fileName, false));
            }
            finally
            {
                Logger.Debug("Leaving - TryRemoveBackupFile()");
            }
        }

        /// <summary>
        /// This method can be used to dynamically remove the restore file from the restore folder under the library.
        /// </summary>
        /// <param name="fileName">File name which needs to be removed from restore folder in the library.</param>
        public void TryRemoveRestoreFile(string fileName)
        {
            Logger.Debug("Entering - TryRemoveRestoreFile(fileName={0})", fileName);

            try
            {
                HandleServerUtilitiesException(() => _libraryAccess.RemoveFile(OperationType.Restore, fileName, false));
            }
            finally
            {
                Logger.Debug("Leaving - TryRemoveRestoreFile()");
            }
        }

        /// <summary>
        /// This method is used to verify whether the given company file is existing in the file share.
        /// </summary>
        /// <param name="fileName">Destination company file name</param>
        /// <returns>Returns True if the file exists, otherwise False</returns>
        public bool FileExists(string fileName)
        {
            Logger.Debug("Entering - FileExists(fileName={0})", fileName);

            try
            {
                return
                    HandleServerUtilitiesException(
                        () =>
                            _libraryAccess.FileExists(
                                CombineWithinRoot(_libraryAccess.GetLibraryRoot(true), fileName.Trim('\\'))));
            }
            finally
            {
                Logger.Debug("Leaving - FileExists()");
            }
        }

        /// <summary>
        /// This method is used to verify whether the given directory is existing in the file share.
        /// </summary>
        /// <param name="directoryName">Directory name</param>
        /// <returns>Returns True if the directory exists, otherwise False</returns>
        public bool DirectoryExists(string directoryName)
        {
            Logger.Debug("Entering - DirectoryExists(directoryName={0})", directoryName);

            try
            {
                return
                    HandleServerUtilitiesException(
                        () =>
                            _libraryAccess.DirectoryExists(
                                CombineWithinRoot(_libraryAccess.GetLibraryRoot(true), directoryName.Trim('\\'))));
            }
            finally
            {
                Logger.Debug("Leaving - DirectoryExists()");
            }
        }

        /// <summary>
        /// This method is used to get the library root path.
        /// </summary>
        /// <returns>Library root path.</returns>
        public string GetServerRootpath()
        {
            Logger.Debug("Entering - GetServerRootpath()");

            try
            {
                return HandleServerUtilitiesException(() => _libraryAccess.GetLibraryRoot(true));
            }
            finally
            {
                Logger.Debug("Leaving - GetServerRootpath()");
            }
        }

        /// <summary>
        /// Upgrades the given company file through the versioned library access service.
        /// </summary>
        /// <param name="companyFilePath">Company file path in the library.</param>
        /// <param name="userName">Company file user name.</param>
        /// <param name="password">Company file password.</param>
        public void UpgradeCompanyFile(string companyFilePath, string userName, string password)
        {
            Logger.Debug("Entering - UpgradeCompanyFile(companyFilePath={0}, userName={1})", companyFilePath, userName);

            ILibraryAccessService communicator = null;

            try
            {
                communicator = GetVersionedLibraryAccessProxy();

                // The password is passed through but left out of the log line above. As in
                // CreateNewCompanyFile, failures are not converted to FaultException.
                communicator.UpgradeCompanyFile(_libraryAccess.GetLibraryRoot(true), companyFilePath, userName, password);
            }
            catch (Exception exception)
            {
                Logger.ErrorException("Caught Exception while upgrading a company file", exception);
                throw;
            }
            finally
            {
                CloseVersionedLibraryAccessProxy(communicator);
                Logger.Debug("Leaving - UpgradeCompanyFile()");
            }
        }

        /// <summary>
        /// This method is used to get the version metadata of a company file in the library
        /// </summary>
        /// <param name="companyFilePath">Company file path in the library.</param>
        /// <returns>Returns the serialized list of company file metadata entries</returns>
        public string GetCompanyFileVersionMetaData(string companyFilePath)
        {
            Logger.Debug("Entering - GetCompanyFileVersionMetaData(companyFilePath={0})", companyFilePath);

            try
            {
                return HandleServerUtilitiesException(() =>
                {
                    // Only the leading separator is trimmed here, unlike CompanyFileExistsInCache,
                    // so "\Clients\A.hcf" queries folder "Clients". A file at the root queries an
                    // empty folder.
                    companyFilePath = companyFilePath.TrimStart('\\');
                    var companyFile = _metadataCacheService.GetCompanyFileByPathAndName(Path.GetDirectoryName(companyFilePath), Path.GetFileName(companyFilePath));

                    // This fault is raised inside the wrapper and is re-thrown there as a new
                    // FaultException with the same text.
                    if (companyFile == null)
                        throw new FaultException("The specified Company file could not be found");

                    // There are eight entries in fixed order. Each is "Name##SPLITTER##Value", for
                    // example "MajorVersion##SPLITTER##3". The schema entry joins major and minor
                    // with a dot, for example "SchemaVersion##SPLITTER##2.0". Numbers and the bool
                    // use the invariant culture, so "True" and "False" read the same on any server
                    // locale.
                    var metadata = new List<string>
                {
                    string.Format("{0}{2}{1}", "CompanyName", companyFile.CompanyName, "##SPLITTER##"),
                    string.Format("{0}{2}{1}", "ProductCode", companyFile.ProductCode.ToString(CultureInfo.InvariantCulture), "##SPLITTER##"),
                    string.Format("{0}{2}{1}", "MajorVersion", companyFile.MajorVersion.ToString(CultureInfo.InvariantCulture), "##SPLITTER##"),
                    string.Format("{0}{2}{1}", "MinorVersion", companyFile.MinorVersion.ToString(CultureInfo.InvariantCulture), "##SPLITTER##"),
                    string.Format("{0}{2}{1}", "SerialNumber", companyFile.SerialNumber, "##SPLITTER##"),
                    string.Format("{0}{2}{1}", "ComplianceRegion", companyFile.ComplianceRegion.ToString(CultureInfo.InvariantCulture), "##SPLITTER##"),
                    string.Format("{0}{2}{1}", "IsEducation", companyFile.IsEducation.ToString(CultureInfo.InvariantCulture), "##SPLITTER##"),
                    string.Format("{0}{3}{1}.{2}", "SchemaVersion", companyFile.SchemaVersionMajor, companyFile.SchemaVersionMinor, "##SPLITTER##")
                };

                    return XmlHelper.SerializeTypeToXmlString(metadata);
                });
            }
            finally
            {
                Logger.Debug("Leaving - GetCompanyFileVersionMetaData()");
            }
        }

        /// <summary>
        /// This method is used to get the file data base schema version for the given file path.
        /// </summary>
        /// <param name="companyFilePath">Company file path</param>
        /// <returns>The database schema version</returns>
        public Version GetFileDbSchemaVersion(string companyFilePath)
        {
            Logger.Debug("Entering - GetFileDbSchemaVersion(companyFilePath={0})", companyFilePath);

            try
            {
                return HandleServerUtilitiesException(() => _fileMetadataService.GetFileDbSchemaVersion(companyFilePath));
            }
            finally
            {
                Logger.Debug("Leaving - GetFileDbSchemaVersion()");
            }
        }

        /// <summary>
        /// This service methods is used to get the user login list of the given company file path in serialized Xml format.
        /// </summary>
        /// <param name="companyFilePath">Company file path in the library</param>
        /// <returns>serialized Xml String</returns>
        public string GetCompanyFileUsersLoggedOn(string companyFilePath)
        {
            Logger.Debug("Entering - GetCompanyFileUsersLoggedOn(companyFilePath={0})", companyFilePath);

            try
            {
                // The library root is resolved outside any wrapper, so a failure here is logged by
                // the catch below and re-thrown unchanged.
                var fullCompanyPathName = GetFullCompanyPathName(_libraryAccess.GetLibraryRoot(true), companyFilePath);

                // Each entry is "key##SPLITTER##value". This method is not wrapped in
                // HandleServerUtilitiesException, so exceptions are logged and re-thrown as they
                // are.
                var serializableTimes = _fileMetadataService.GetUsersLoggedOn(fullCompanyPathName)
                    .Select(kvp => string.Format("{0}##SPLITTER##{1}", kvp.Key, kvp.Value)).ToList();

                // Serialize company file Users logged on to Xml
                return XmlHelper.SerializeTypeToXmlString(serializableTimes);
            }
            catch (Exception exception)
            {
                Logger.ErrorException("Caught Exception while getting a company file's logged on user list", exception);
                throw;
            }
            finally
            {
                Logger.Debug("Leaving - GetCompanyFileUsersLoggedOn()");
            }
        }

        /// <summary>
        /// This service method is used to get the file data identifier of the given company file in the library. 
        /// </summary>
        /// <param name="filePath">Company file path in the library</param>
        /// <returns>Data File identifier</returns>
        public string GetDataFileGuid(string filePath)
        {
            Logger.Debug("Entering - GetDataFileGuid(filePath={0})", filePath);

            ILibraryAccessService communicator = null;

            try
            {
                communicator = GetVersionedLibraryAccessProxy();
                // The path goes to the versioned service exactly as received, without being
                // combined with the library root.
                return communicator.GetDataFileGuid(filePath);
            }
            catch (Exception exception)
            {
                Logger.ErrorException("Caught Exception while getting a company file's Data File Id", exception);
                throw;
            }
            finally
            {
                CloseVersionedLibraryAccessProxy(communicator);
                Logger.Debug("Leaving - GetDataFileGuid()");
            }
        }

        /// <summary>
        /// Gets the creation version of the file (Creation File ID).
        /// </summary>
        /// <param name="companyFilePath">The company file path, relative to the library root.</param>
        /// <returns>
        /// The creation version of the file.
        /// </returns>
        /// <exception cref="System.Exception">Thrown when unable to fetch the creation version of the file.</exception>
        public Guid GetCreationFileId(string companyFilePath)
        {
            Logger.Debug("Entering - GetCreationFileId(companyFilePath={0})", companyFilePath);

            try
            {
                // As in GetCompanyFileUsersLoggedOn, failures are not converted to FaultException.
                var fullCompanyPathName = GetFullCompanyPathName(_libraryAccess.GetLibraryRoot(true), companyFilePath);
                return _fileMetadataService.GetCreationFileId(fullCompanyPathName);
            }
            catch (Exception exception)
            {
                Logger.ErrorException("Caught Exception while fetching creation file id for company file " + companyFilePath, exception);
                throw;
            }
            finally
            {
                Logger.Debug("Leaving - GetCreationFileId()");
            }
        }

        /// <summary>
        /// Gets the compatible product versions.
        /// </summary>
        /// <param name="companyFilePath">The company file path.</param>
        /// <returns>
        /// Compatible product versions for the library
        /// </returns>
        public IEnumerable<Version> GetCompatibleProductVersions(string companyFilePath)
        {
            Logger.Debug("Entering - GetCompatibleProductVersions(companyFilePath={0})", companyFilePath);

            try
            {
                return HandleServerUtilitiesException(() =>
                {
                    var fullCompanyPathName = GetFullCompanyPathName(_libraryAccess.GetLibraryRoot(true), companyFilePath);
                    // This goes through the public GetFileDbSchemaVersion, which wraps its own
                    // call. An inner failure is therefore converted and logged there first, and
                    // then again by the outer wrapper.
                    var schemaVersion = GetFileDbSchemaVersion(fullCompanyPathName);
                    return new SchemaMapper(XmlHelper.GetSchemaMappingXml()).GetProductVersion(schemaVersion);
                });
            }
            finally
            {
                Logger.Debug("Leaving - GetCompatibleProductVersions()");
            }
        }

        /// <summary>
        /// This service method is used to get whether the given company file is locked or not.
        /// </summary>
        /// <param name="companyFilePath">Company file path in the library</param>
        /// <returns>
        /// True if the file is read only, otherwise false
        /// </returns>
        public bool GetFileReadOnlyAttribute(string companyFilePath)
        {
            Logger.Debug("Entering - GetFileReadOnlyAttribute(companyFilePath={0})", companyFilePath);

            try
            {
                return
                    HandleServerUtilitiesException(
                        () =>
                            _libraryAccess.GetFileReadOnlyAttribute(
                                CombineWithinRoot(_libraryAccess.GetLibraryRoot(true), companyFilePath.Trim('\\'))));
            }
            finally
            {
                Logger.Debug("Leaving - GetFileReadOnlyAttribute()");
            }
        }

        /// <summary>
        /// Gets the versioned library access proxy.
        /// </summary>
        /// <returns>ILibraryAccessService</returns>
        private ILibraryAccessService GetVersionedLibraryAccessProxy()
        {
            // The licence XML travels as an address header on every call through this proxy. The
            // receiving side must look it up under the same name and HeaderNamespace. The header
            // value is null when the constructor found no licence entry.
            var addressHeader = AddressHeader.CreateAddressHeader(StringConstants.ApplicationLicenceXmlHeaderName, HeaderNamespace, _licenceXml);
            var serverUri = new Uri(string.Format(StringConstants.LibraryAccessNamePipeUri, _versionNo));
            var endpointUri = new Uri(string.Format(CultureInfo.InvariantCulture, StringConstants.EndpointUriFormat, serverUri.OriginalString, StringConstants.LibraryAccessNamedPipeName));

            var factory = new ChannelFactory<ILibraryAccessService>(new NetNamedPipeBinding(), new EndpointAddress(endpointUri, addressHeader));
            // The channel is not opened here. It opens on the first operation call, and each
            // operation then has up to three minutes before a TimeoutException.
            var result = factory.CreateChannel();

            // The factory serves this one channel, so it is closed when the channel is closed or aborted.
            ((ICommunicationObject)result).Closed += (sender, e) => factory.Close();

            ((IContextChannel)result).OperationTimeout = TimeSpan.FromMinutes(3);
            return result;
        }

        /// <summary>
        /// Closes the versioned library access proxy, or aborts it when it is faulted or can't be closed.
        /// </summary>
        /// <param name="proxy">The proxy, or null when none was made.</param>
        private static void CloseVersionedLibraryAccessProxy(ILibraryAccessService proxy)
        {
            // This cast fails only if a non-null proxy is not a channel. Proxies from
            // GetVersionedLibraryAccessProxy always are.
            var channel = (ICommunicationObject)proxy;

            if (channel == null)
            {
                return;
            }

            try
            {
                // Close on a faulted channel throws, so a faulted channel goes straight to Abort.
                // If Close fails with a communication error or a timeout, the empty catches let
                // control fall through to Abort. Exceptions of any other type escape to the
                // caller.
                if (channel.State != CommunicationState.Faulted)
                {
                    channel.Close();
                    return;
                }
            }
            catch (CommunicationException)
            {
            }
            catch (TimeoutException)
            {
            }

            // Abort also raises Closed, so the handler attached in GetVersionedLibraryAccessProxy
            // closes the factory on this path as well.
            channel.Abort();
        }

        /// <summary>
        /// Gets the full path of the company file or directory
        /// </summary>
        /// <param name="rootFolder">Root folder</param>
        /// <param name="fileName">File Name</param>
        /// <returns>Full path of given file</returns>
        private string GetFullCompanyPathName(string rootFolder, string fileName)
        {
            // Only leading backslashes are removed, which is enough to keep Path.Combine from
            // discarding the root. Trailing ones are kept.
            return CombineWithinRoot(rootFolder, fileName.TrimStart('\\'));
        }

        /// <summary>
        /// Combines a library relative path with the root folder and ensures the result stays inside the root folder.
        /// </summary>
        /// <param name="rootFolder">Root folder</param>
        /// <param name="relativePath">Path relative to the root folder</param>
        /// <returns>Combined path</returns>
        private static string CombineWithinRoot(string rootFolder, string relativePath)
        {
            // The returned path is the plain combination, not the normalised one, so it may still
            // hold ".." segments; the check below only proves that those segments resolve inside
            // the root. If relativePath is itself rooted, Path.Combine returns it unchanged, and
            // the check then rejects it unless it already lies under the root.
            var combined = Path.Combine(rootFolder, relativePath);
            // An empty or null root resolves to the process's current directory, so the
            // containment check is then made against that directory. Trailing separators are
            // trimmed so that "D:\Lib\" and "D:\Lib" compare the same.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(rootFolder) ? "." : rootFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined);

            // Equality allows the root itself. The prefix test appends a separator so that a
            // sibling sharing the root's leading text is refused. For example, with root "D:\Lib",
            // "D:\Lib\Clients\A.hcf" passes but "D:\Library\A.hcf" and "..\Other" (which resolves
            // to "D:\Other") do not. The comparison ignores case.
            if (!fullPath.Equals(basePath, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("The specified path is outside the library.");
            }

            return combined;
        }

        /// <summary>
        /// This method handles all exceptions other than FaultException
        /// and throws them as a FaultException
        /// </summary>
        /// <param name="executeInTryBlock">executeInTryBlock</param>
        private static void HandleServerUtilitiesException(Action executeInTryBlock)
        {
            // This overload reuses the generic one. The dummy true result is discarded.
            HandleServerUtilitiesException(() =>
            {
                executeInTryBlock();
                return true;
            });
        }

        /// <summary>
        /// This method handles all exceptions other than FaultException
        /// and throws them as a FaultException
        /// </summary>
        /// <typeparam name="T">Type of the response</typeparam> 
        /// <param name="executeInTryBlock">method delegate</param>
        /// <returns>Given method result object</returns>
        private static T HandleServerUtilitiesException<T>(Func<T> executeInTryBlock)
        {
            // This is left null on success, so the finally block logs only when the delegate
            // failed. It is assigned in each catch before the throw, because the finally runs
            // after the new FaultException has been raised.
            Exception exception = null;

            try
            {
                return executeInTryBlock();
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                // Every FileNotFoundException becomes the same company-file message, whichever
                // file was missing. The original exception survives only in the logs written
                // below.
                exception = fileNotFoundException;
                throw new FaultException("The specified Company file could not be found");
            }
            catch (SqlCeException sqlCeException)
            {
                // Return error since the specified database file is possibly corrupted
                exception = sqlCeException;

                var message = exception.Message;

                // Both substring tests are ordinal and case-sensitive. A sharing violation is
                // reduced to the bare token "FileLocked". Any other SqlCe message is sent
                // unchanged.
                if (!string.IsNullOrEmpty(message) && message.Contains("file sharing violation"))
                {
                    message = "FileLocked";
                }
                else if (!string.IsNullOrEmpty(message) && message.Contains("file may be corrupted"))
                {
                    message = "The database file may be corrupted.";
                }

                throw new FaultException(message);
            }
            catch (Exception exp)
            {
                // Return error since the specified database file is possibly corrupted
                exception = exp;

                var message = exception.Message;

                // The check is ordinal and case-sensitive. Any message without this exact
                // substring passes through to the client unchanged.
                if (!string.IsNullOrEmpty(message) && message.Contains("invalid data"))
                {
                    message = "The database file may be corrupted.";
                }

                throw new FaultException(message);
            }
            finally
            {
                // The full exception is written both to the Windows "Application" event log and to
                // the class logger. When wrapped calls are nested, as in
                // GetCompatibleProductVersions, the failure is logged at each level.
                if (exception != null)
                {
                    EventLogger.LogError(EventSource, string.Format("HandleServerUtilitiesException<T>(): {0}", exception), "Application");
                    Logger.ErrorException(exception);
                }
            }
        }
    }
}
