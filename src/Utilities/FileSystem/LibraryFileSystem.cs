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
            var operationFolders = Enum.GetNames(typeof(OperationType));

            return GetFolders(RootPath, string.Empty)
                .Where(folder => !operationFolders.Contains(folder.Split(Path.DirectorySeparatorChar)[0], StringComparer.OrdinalIgnoreCase))
                .ToList();
        }

        public IEnumerable<string> GetCompanyFiles()
        {
            var rootPath = RootPath;

            return GetFolders().Prepend(string.Empty)
                .SelectMany(folder => Directory.GetFiles(Path.Combine(rootPath, folder), "*" + StringConstants.CompanyFileExtension)
                    .Select(file => Path.Combine(folder, Path.GetFileName(file))))
                .ToList();
        }

        private static IEnumerable<string> GetFolders(string rootPath, string folder)
        {
            return Directory.GetDirectories(Path.Combine(rootPath, folder))
                .Select(directory => Path.Combine(folder, Path.GetFileName(directory)))
                .SelectMany(subFolder => GetFolders(rootPath, subFolder).Prepend(subFolder));
        }
    }
}
