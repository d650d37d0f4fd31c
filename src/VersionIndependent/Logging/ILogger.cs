/*
 * Logging contract: formatted debug messages, and error entries that carry an exception, with or
 * without a message.
 */
using System;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Logging
{
    /// <summary>
    /// Writes diagnostic messages.
    /// </summary>
    public interface ILogger
    {
        void Debug(string format, params object[] args);

        void ErrorException(string message, Exception exception);

        void ErrorException(Exception exception);
    }
}
