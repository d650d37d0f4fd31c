/*
 * Implements ILogger with empty methods, so calls write nothing. Format arguments are never
 * formatted, so a bad format string doesn't throw here.
 */
using System;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Logging
{
    /// <summary>
    /// A logger that writes nothing.
    /// </summary>
    public class NullLogWriter : ILogger
    {
        public void Debug(string format, params object[] args)
        {
        }

        public void ErrorException(string message, Exception exception)
        {
        }

        public void ErrorException(Exception exception)
        {
        }
    }
}
