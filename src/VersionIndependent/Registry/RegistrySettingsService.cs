/*
 * Reads one named value from the product key under HKEY_LOCAL_MACHINE and returns it as a string,
 * or null.
 */
using System;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Registry
{
    /// <summary>
    /// Reads the product's key under HKEY_LOCAL_MACHINE.
    /// </summary>
    public class RegistrySettingsService : IRegistrySettingsService
    {
        private const string ProductKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\VALNEVIK\Huxley";

        public string GetSetting(string name)
        {
            // Gives null both when the key is missing and when the value is missing. A value that
            // isn't a string, such as a DWORD, is converted with Convert.ToString.
            var value = Microsoft.Win32.Registry.GetValue(ProductKeyName, name, null);
            return value == null ? null : Convert.ToString(value);
        }
    }
}
