using VALNEVIK.Huxley.Library.Utilities.Interfaces;

namespace VALNEVIK.Huxley.Library.Utilities
{
    /// <summary>
    /// Directory services. No library job uses them yet.
    /// </summary>
    public class DirectoryServicesService : IDirectoryServicesService
    {
    }
}
