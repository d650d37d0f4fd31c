/*
 * Declares the WCF contract of the library service, which is folder and company-file management,
 * backup and restore, moves of migrated and imported files, share-path lookups, existence checks
 * and reads of a company file's metadata. Every method carries OperationContract, so each one is
 * exposed as an operation on whatever endpoint hosts this contract. Company files are named to
 * callers by path strings or described by CompanyFileInfo records, which are data contracts and so
 * are serialized across the wire.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace VALNEVIK.Huxley.Library.API
{
    /// <summary>
    /// The library service: the content and structure of the file library, and its file management.
    /// Paths are relative to the library root unless they say otherwise.
    /// </summary>
    [ServiceContract]
    public interface ILibraryService
    {
        [OperationContract]
        void CreateFolder(string name);

        [OperationContract]
        string CreateNewCompanyFile(string newCompanyFileSettings);

        [OperationContract]
        string GetLibraryContent(bool foldersOnly);

        [OperationContract]
        CompanyFileInfo[] GetCompanyFilesInfo();

        [OperationContract]
        CompanyFileInfo GetCompanyFileInfoById(Guid id);

        [OperationContract]
        bool CompanyFileExistsInCache(string path);

        [OperationContract]
        void MoveMigratedCompanyFile(string sourceFileName, string folderName);

        [OperationContract]
        void MoveImportedCompanyFile(string sourceFileName, string folderName);

        /// <summary>
        /// The password parameter has a C# default, so a caller may leave it out and send null.
        /// </summary>
        [OperationContract]
        void BackupCompanyFile(string fileNames, string filename, string password = null);

        /// <summary>
        /// All five parameters are strings with no defaults, so callers must keep restoreFile,
        /// folderPath, backupFileName, restoreFileName and password in this order; the compiler
        /// cannot catch a swap.
        /// </summary>
        [OperationContract]
        void RestoreCompanyFile(string restoreFile, string folderPath, string backupFileName, string restoreFileName, string password);

        /// <summary>
        /// The four share-path lookups have the same shape and each takes a bool named local.
        /// </summary>
        [OperationContract]
        string GetBackupSharePath(bool local);

        [OperationContract]
        string GetRestoreSharePath(bool local);

        [OperationContract]
        string GetMigrationSharePath(bool local);

        [OperationContract]
        string GetImportSharePath(bool local);

        [OperationContract]
        void TryRemoveBackupFile(string fileName);

        [OperationContract]
        void TryRemoveRestoreFile(string fileName);

        [OperationContract]
        bool FileExists(string fileName);

        [OperationContract]
        bool DirectoryExists(string directoryName);

        [OperationContract]
        string GetServerRootpath();

        [OperationContract]
        void UpgradeCompanyFile(string companyFilePath, string userName, string password);

        [OperationContract]
        string GetCompanyFileVersionMetaData(string companyFilePath);

        /// <summary>
        /// Takes the company file's full path.
        /// </summary>
        [OperationContract]
        Version GetFileDbSchemaVersion(string companyFilePath);

        [OperationContract]
        string GetCompanyFileUsersLoggedOn(string companyFilePath);

        [OperationContract]
        string GetDataFileGuid(string filePath);

        /// <summary>
        /// Unlike GetDataFileGuid, which gives a string, this returns the id as a Guid.
        /// </summary>
        [OperationContract]
        Guid GetCreationFileId(string companyFilePath);

        [OperationContract]
        IEnumerable<Version> GetCompatibleProductVersions(string companyFilePath);

        [OperationContract]
        bool GetFileReadOnlyAttribute(string companyFilePath);
    }
}
