namespace VALNEVIK.Huxley.Library.Utilities.Interfaces
{
    /// <summary>
    /// Checks the library's folders.
    /// </summary>
    public interface IFileSystemService
    {
        /// <summary>
        /// Throws, with the reason, when the folder is missing or hidden.
        /// </summary>
        void ValidateLibraryFolderExistsAndIsNotHidden(string path);
    }
}
