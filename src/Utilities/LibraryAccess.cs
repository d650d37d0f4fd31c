/*
 * Works on the library's folders and files on disk and takes the root path from ILibraryUtilities
 * on every call. A company file is moved, backed up and restored together with its associated
 * files, and GetCompanyAndAssociatedFiles finds that set. Backup writes into the Backup operation
 * folder and restore reads from the Restore folder; GetOperationLocalPath creates these through
 * IFolderSetCreator when they are missing. Each public operation logs its entry and writes its
 * exit log in a finally block, so the exit is logged even when the operation throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using VALNEVIK.Huxley.Library.Utilities.Interfaces;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Library;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.Library.Utilities
{
    /// <summary>
    /// The library's folders and files on the disk. A company file's associated files are the files beside it
    /// that share its name.
    /// </summary>
    public class LibraryAccess : ILibraryAccess
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly ILibraryUtilities _libraryUtilities;
        private readonly IEnvironment _environment;
        private readonly IFolderSetCreator _folderSetCreator;

        public LibraryAccess(ILibraryUtilities libraryUtilities, IEnvironment environment, IFolderSetCreator folderSetCreator)
        {
            _libraryUtilities = libraryUtilities;
            _environment = environment;
            _folderSetCreator = folderSetCreator;
        }

        /// <summary>
        /// Trims a trailing separator first so that Path.GetFileName doesn't return empty. For
        /// example, root D:\Data\Library\ on machine SRV gives \\SRV\Library.
        /// </summary>
        public string GetLibraryRoot(bool local)
        {
            var libraryRoot = _libraryUtilities.GetLibraryRootPath();

            return local
                ? libraryRoot
                : string.Format(@"\\{0}\{1}", _environment.MachineName, Path.GetFileName(libraryRoot.TrimEnd(Path.DirectorySeparatorChar)));
        }

        public void CreateFolder(string name)
        {
            Logger.Debug("Entering - CreateFolder(name={0})", name);

            try
            {
                Directory.CreateDirectory(Path.Combine(GetLibraryRoot(true), name));
            }
            finally
            {
                Logger.Debug("Leaving - CreateFolder()");
            }
        }

        /// <summary>
        /// Checks only the requested operation's folder. When that folder is missing, the whole
        /// folder set is created, which also adds any other missing operation folders.
        /// </summary>
        public string GetOperationLocalPath(OperationType operationType)
        {
            var libraryRoot = GetLibraryRoot(true);
            var operationPath = Path.Combine(libraryRoot, operationType.ToString());

            if (!Directory.Exists(operationPath))
            {
                _folderSetCreator.CreateFolderSet(libraryRoot);
            }

            return operationPath;
        }

        public string GetOperationSharePath(OperationType operationType)
        {
            // Builds the path from the network root without checking for the folder or creating
            // it, e.g. \\SRV\Library\Backup.
            return string.Format(@"{0}\{1}", GetLibraryRoot(false), operationType);
        }

        public void MoveCompanyFile(OperationType operationType, string sourceFileName, string folderName, bool externalMove)
        {
            Logger.Debug("Entering - MoveCompanyFile(operationType={0}, sourceFileName={1}, folderName={2})", operationType, sourceFileName, folderName);

            try
            {
                var destination = Path.Combine(GetLibraryRoot(true), folderName);

                // GetCompanyAndAssociatedFiles throws before anything moves if the source file is
                // absent. File.Move throws when a file of the same name is already at the
                // destination, and files moved before that throw stay moved.
                foreach (var file in GetCompanyAndAssociatedFiles(Path.Combine(GetOperationLocalPath(operationType), sourceFileName)))
                {
                    File.Move(file, Path.Combine(destination, Path.GetFileName(file)));
                }
            }
            finally
            {
                Logger.Debug("Leaving - MoveCompanyFile()");
            }
        }

        public void BackupCompanyAndAssociatedFiles(List<string> companyFiles, string backupFileName, string password)
        {
            Logger.Debug("Entering - BackupCompanyAndAssociatedFiles(companyFiles={0}, backupFileName={1})", string.Join(";", companyFiles), backupFileName);

            try
            {
                using (var zipFile = new ZipFile())
                {
                    // An empty password is treated as no password, so the archive is written
                    // unencrypted.
                    zipFile.Password = string.IsNullOrEmpty(password) ? null : password;

                    foreach (var companyFile in companyFiles)
                    {
                        foreach (var file in GetCompanyAndAssociatedFiles(Path.Combine(GetLibraryRoot(true), companyFile)))
                        {
                            // Entries go under the company file's relative folder, e.g.
                            // Clients\Books and its associated files go under Clients. That is the
                            // entry path restore later looks for.
                            zipFile.AddFile(file, Path.GetDirectoryName(companyFile));
                        }
                    }

                    // Saving happens only after every file has been added, so a missing company
                    // file throws before any archive is written.
                    zipFile.Save(Path.Combine(GetOperationLocalPath(OperationType.Backup), backupFileName));
                }
            }
            finally
            {
                Logger.Debug("Leaving - BackupCompanyAndAssociatedFiles()");
            }
        }

        public void RestoreCompanyAndAssociatedFiles(string restoreFile, string folderPath, string backupFileName, string restoreFileName, string password)
        {
            Logger.Debug("Entering - RestoreCompanyAndAssociatedFiles(restoreFile={0}, folderPath={1}, backupFileName={2}, restoreFileName={3})", restoreFile, folderPath, backupFileName, restoreFileName);

            try
            {
                var destination = Path.Combine(GetLibraryRoot(true), folderPath);
                // Entries are named with '/', and share the company file's name but for the extension.
                var entryName = restoreFile.Replace('\\', '/');

                using (var zipFile = ZipFile.Read(Path.Combine(GetOperationLocalPath(OperationType.Restore), backupFileName)))
                {
                    // Checked before extraction, so a wrong name fails before anything reaches the
                    // destination folder.
                    if (!zipFile.ContainsEntry(entryName))
                    {
                        throw new FileNotFoundException("The company file is not in the backup.", restoreFile);
                    }

                    // Matches entries whose path without its extension equals the requested one,
                    // e.g. Clients/Books.a and Clients/Books.b for Clients/Books.c, so all
                    // associated files are brought back together.
                    foreach (var entry in zipFile.Entries.Where(e => Path.ChangeExtension(e.FileName, null) == Path.ChangeExtension(entryName, null)))
                    {
                        var content = new MemoryStream();
                        entry.ExtractWithPassword(content, password);
                        // Each entry is written under the restore name's base plus the entry's own
                        // extension, e.g. restore name New.c gives New.a and New.b.
                        // File.WriteAllBytes overwrites files already there.
                        File.WriteAllBytes(
                            Path.Combine(destination, Path.GetFileNameWithoutExtension(restoreFileName) + Path.GetExtension(entry.FileName)),
                            content.ToArray());
                    }
                }
            }
            finally
            {
                Logger.Debug("Leaving - RestoreCompanyAndAssociatedFiles()");
            }
        }

        public void RemoveFile(OperationType operationType, string fileName, bool throwOnFailure)
        {
            Logger.Debug("Entering - RemoveFile(operationType={0}, fileName={1})", operationType, fileName);

            try
            {
                // File.Delete doesn't throw for a file that is absent, so only failures such as a
                // file in use or access denied reach the catch.
                File.Delete(Path.Combine(GetOperationLocalPath(operationType), fileName));
            }
            catch (Exception ex)
            {
                // Every failure is logged. It is rethrown with its stack only when throwOnFailure
                // is set; otherwise the caller sees the call as having succeeded.
                Logger.ErrorException("Could not remove " + fileName, ex);

                if (throwOnFailure)
                {
                    throw;
                }
            }
            finally
            {
                Logger.Debug("Leaving - RemoveFile()");
            }
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool GetFileReadOnlyAttribute(string path)
        {
            return new FileInfo(path).IsReadOnly;
        }

        /// <summary>
        /// Throws when the company file itself is missing. Otherwise it returns every file in that
        /// folder with the same base name, including the company file. The pattern name.* also
        /// matches names such as Books.old.a, so the Where keeps only exact base-name matches. The
        /// query is lazy and is listed when enumerated.
        /// </summary>
        private static IEnumerable<string> GetCompanyAndAssociatedFiles(string companyFilePath)
        {
            if (!File.Exists(companyFilePath))
            {
                throw new FileNotFoundException("The company file could not be found.", companyFilePath);
            }

            var name = Path.GetFileNameWithoutExtension(companyFilePath);

            return Directory.GetFiles(Path.GetDirectoryName(companyFilePath), name + ".*")
                .Where(file => Path.GetFileNameWithoutExtension(file) == name);
        }
    }
}
