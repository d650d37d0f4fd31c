/*
 * Reads the library root from the registry's LibraryRoot setting and throws
 * HuxleyVersionIndependentUtilitiesException when the setting is null or empty, so a returned root
 * is never empty.
 */
using VALNEVIK.Huxley.VersionIndependent.Utilities.Registry;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Library
{
    /// <summary>
    /// Takes the library's settings from the registry.
    /// </summary>
    public class LibraryUtilities : ILibraryUtilities
    {
        private readonly IRegistrySettingsService _registrySettingsService;

        public LibraryUtilities(IRegistrySettingsService registrySettingsService)
        {
            _registrySettingsService = registrySettingsService;
        }

        public string GetLibraryRootPath()
        {
            // The setting is read on every call, so a changed registry value is picked up by the
            // next call.
            var libraryRoot = _registrySettingsService.GetSetting("LibraryRoot");

            if (string.IsNullOrEmpty(libraryRoot))
            {
                throw new HuxleyVersionIndependentUtilitiesException("The library root is not set in the registry.");
            }

            return libraryRoot;
        }
    }
}
