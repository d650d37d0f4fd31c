namespace VALNEVIK.Huxley.Library.MetadataCache
{
    /// <summary>
    /// Keeps the metadata cache in step with the library.
    /// </summary>
    public interface IMetadataCacheManager
    {
        /// <summary>
        /// Starts the worker that scans the library.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the worker and waits for it to end.
        /// </summary>
        void Stop();

        /// <summary>
        /// Asks the worker to scan the whole library again.
        /// </summary>
        void RequestFullLibraryScan();
    }
}
