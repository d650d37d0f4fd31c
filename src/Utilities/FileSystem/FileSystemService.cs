/*
 * Checks a library folder path and throws a DirectoryNotFoundException when it doesn't exist or an
 * IOException when it is hidden, each message naming the path.
 */
using System.IO;
using VALNEVIK.Huxley.Library.Utilities.Interfaces;

namespace VALNEVIK.Huxley.Library.Utilities.FileSystem
{
    /// <summary>
    /// Checks the library's folders.
    /// </summary>
    public class FileSystemService : IFileSystemService
    {
        public void ValidateLibraryFolderExistsAndIsNotHidden(string path)
        {
            var folder = new DirectoryInfo(path);

            if (!folder.Exists)
            {
                throw new DirectoryNotFoundException(string.Format("The library folder {0} does not exist.", path));
            }

            // Tests only the Hidden bit, so a folder that is also read-only or a system folder
            // still counts as hidden.
            if ((folder.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                throw new IOException(string.Format("The library folder {0} is hidden.", path));
            }
        }
    }
}
