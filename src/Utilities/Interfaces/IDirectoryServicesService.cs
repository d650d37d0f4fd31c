namespace VALNEVIK.Huxley.Library.Utilities.Interfaces
{
    /// <summary>
    /// Directory services. No library job uses them yet.
    /// </summary>
    public interface IDirectoryServicesService
    {
    }
}
