/*
 * Hands out loggers named after the calling class. They write debug lines through Trace.WriteLine
 * with that name as the category and errors through Trace.TraceError, so output goes to whatever
 * trace listeners are configured.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Logging
{
    /// <summary>
    /// Gives loggers that write through System.Diagnostics.Trace.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Gets a logger named after the class that calls this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger()
        {
            // Frame 1 is the caller, and NoInlining keeps this method's own frame on the stack so
            // that index holds. From a static field initializer, the caller is the class's static
            // constructor, whose declaring type is that class.
            return new TraceLogger(new StackFrame(1, false).GetMethod().DeclaringType.FullName);
        }

        private class TraceLogger : ILogger
        {
            private readonly string _name;

            public TraceLogger(string name)
            {
                _name = name;
            }

            public void Debug(string format, params object[] args)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args), _name);
            }

            public void ErrorException(string message, Exception exception)
            {
                Trace.TraceError("{0}: {1} {2}", _name, message, exception);
            }

            public void ErrorException(Exception exception)
            {
                ErrorException(string.Empty, exception);
            }
        }
    }
}
