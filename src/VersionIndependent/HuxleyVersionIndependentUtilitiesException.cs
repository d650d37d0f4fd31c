using System;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities
{
    /// <summary>
    /// Thrown when a setting that the library needs is missing.
    /// </summary>
    public class HuxleyVersionIndependentUtilitiesException : Exception
    {
        public HuxleyVersionIndependentUtilitiesException(string message)
            : base(message)
        {
        }
    }
}
