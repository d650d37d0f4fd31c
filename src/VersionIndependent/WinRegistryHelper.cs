using System.Globalization;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Registry;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities
{
    /// <summary>
    /// Reads the library server's settings from the product's registry key.
    /// </summary>
    public class WinRegistryHelper
    {
        /// <summary>
        /// Gets the port that the library service listens on.
        /// </summary>
        public int GetLibraryServerPortNumber()
        {
            var port = new RegistrySettingsService().GetSetting("LibraryServerPortNumber");

            if (string.IsNullOrEmpty(port))
            {
                throw new HuxleyVersionIndependentUtilitiesException("The library server port number is not set in the registry.");
            }

            return int.Parse(port, CultureInfo.InvariantCulture);
        }
    }
}
