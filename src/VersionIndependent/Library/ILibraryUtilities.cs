namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Library
{
    /// <summary>
    /// Gives the library's settings.
    /// </summary>
    public interface ILibraryUtilities
    {
        /// <summary>
        /// Gets the local path of the library root.
        /// </summary>
        /// <exception cref="HuxleyVersionIndependentUtilitiesException">The library root isn't set.</exception>
        string GetLibraryRootPath();
    }
}
