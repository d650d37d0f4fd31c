namespace VALNEVIK.Huxley.Library.Utilities
{
    /// <summary>
    /// The library operations, each with its own folder under the library root.
    /// </summary>
    public enum OperationType
    {
        Backup,
        Restore,
        Migration,
        Import
    }
}
