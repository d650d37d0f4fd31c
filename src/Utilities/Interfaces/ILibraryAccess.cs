using System.Collections.Generic;

namespace VALNEVIK.Huxley.Library.Utilities.Interfaces
{
    /// <summary>
    /// The library's folders and files. Library paths are relative to the library root.
    /// </summary>
    public interface ILibraryAccess
    {
        /// <summary>
        /// Gets the library root: its local path, or its network path \\machine\folder.
        /// </summary>
        string GetLibraryRoot(bool local);

        void CreateFolder(string name);

        /// <summary>
        /// Gets the operation's folder under the local library root, made when missing.
        /// </summary>
        string GetOperationLocalPath(OperationType operationType);

        /// <summary>
        /// Gets the operation's folder under the library root's network path.
        /// </summary>
        string GetOperationSharePath(OperationType operationType);

        /// <summary>
        /// Moves a company file with its associated files from the operation's folder into a library folder.
        /// </summary>
        void MoveCompanyFile(OperationType operationType, string sourceFileName, string folderName, bool externalMove);

        /// <summary>
        /// Zips library company files with their associated files into the Backup folder, encrypted when a
        /// password is given.
        /// </summary>
        void BackupCompanyAndAssociatedFiles(List<string> companyFiles, string backupFileName, string password);

        /// <summary>
        /// Takes a company file with its associated files out of a backup in the Restore folder into a library
        /// folder, under a new name.
        /// </summary>
        void RestoreCompanyAndAssociatedFiles(string restoreFile, string folderPath, string backupFileName, string restoreFileName, string password);

        /// <summary>
        /// Deletes a file from the operation's folder; a failure is thrown only when throwOnFailure is set.
        /// </summary>
        void RemoveFile(OperationType operationType, string fileName, bool throwOnFailure);

        bool FileExists(string path);

        bool DirectoryExists(string path);

        bool GetFileReadOnlyAttribute(string path);
    }
}
