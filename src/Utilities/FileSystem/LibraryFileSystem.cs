/*
 * Lists the library's folders and company files under the local library root, which it asks
 * ILibraryAccess for on every call. GetFolders walks the root depth-first, skips the top-level
 * folders named after OperationType members along with everything inside them, and returns each
 * folder relative to the root with a parent before its children. GetCompanyFiles lists the names
 * of files with the company file extension in one such folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.Library.Services;
using VALNEVIK.Huxley.Library.Utilities.Interfaces;

namespace VALNEVIK.Huxley.Library.Utilities.FileSystem
{
    /// <summary>
    /// Reads the library's folders and company files from the disk.
    /// </summary>
    public class LibraryFileSystem : ILibraryFileSystem
    {
        private readonly ILibraryAccess _libraryAccess;

        public LibraryFileSystem(ILibraryAccess libraryAccess)
        {
            _libraryAccess = libraryAccess;
        }

        public string RootPath
        {
            get { return _libraryAccess.GetLibraryRoot(true); }
        }

        public IEnumerable<string> GetFolders()
        {
            var rootPath = RootPath;
            // Enum.GetNames gives the member names, such as Backup and Restore, which are then
            // compared with the folder names ignoring case.
            var operationFolders = Enum.GetNames(typeof(OperationType));

            // The operation folders are left out with all that they hold.
            return Directory.GetDirectories(rootPath).Select(Path.GetFileName)
                .Where(folder => !operationFolders.Contains(folder, StringComparer.OrdinalIgnoreCase))
                .SelectMany(folder => GetFolders(rootPath, folder).Prepend(folder))
                .ToList();
        }

        public IEnumerable<string> GetCompanyFiles(string folder)
        {
            return Directory.GetFiles(Path.Combine(RootPath, folder), "*" + StringConstants.CompanyFileExtension)
                .Select(Path.GetFileName)
                .ToList();
        }

        /// <summary>
        /// Recurses through every subfolder and builds root-relative paths, e.g. Clients, then
        /// Clients\Archive, then its children. The result is lazy, so the disk is read when
        /// GetFolders calls ToList.
        /// </summary>
        private static IEnumerable<string> GetFolders(string rootPath, string folder)
        {
            return Directory.GetDirectories(Path.Combine(rootPath, folder))
                .Select(directory => Path.Combine(folder, Path.GetFileName(directory)))
                .SelectMany(subFolder => GetFolders(rootPath, subFolder).Prepend(subFolder));
        }
    }
}
