namespace VALNEVIK.Huxley.Library.Utilities.Interfaces
{
    /// <summary>
    /// Makes the library's operation folders.
    /// </summary>
    public interface IFolderSetCreator
    {
        /// <summary>
        /// Makes each operation's folder under the library root that is missing.
        /// </summary>
        void CreateFolderSet(string libraryRoot);
    }
}
