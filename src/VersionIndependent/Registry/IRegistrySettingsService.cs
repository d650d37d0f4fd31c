namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Registry
{
    /// <summary>
    /// Reads the product's settings from the registry.
    /// </summary>
    public interface IRegistrySettingsService
    {
        /// <summary>
        /// Gets the named value of the product's key, or null when it isn't set.
        /// </summary>
        string GetSetting(string name);
    }
}
