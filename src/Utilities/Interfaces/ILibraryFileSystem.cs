using System.Collections.Generic;

namespace VALNEVIK.Huxley.Library.Utilities.Interfaces
{
    /// <summary>
    /// The library's folders and company files, outside the operation folders.
    /// </summary>
    public interface ILibraryFileSystem
    {
        string RootPath { get; }

        /// <summary>
        /// Gets each library folder, relative to the root.
        /// </summary>
        IEnumerable<string> GetFolders();

        /// <summary>
        /// Gets the names of the company files in a library folder, given relative to the root.
        /// </summary>
        IEnumerable<string> GetCompanyFiles(string folder);
    }
}
