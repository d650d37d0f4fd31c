/*
 * Starts the library service after a startup check and keeps it running until Ctrl+C, then stops
 * it and exits with 0, or exits with 1 if the check fails.
 */
using System;
using System.Threading;

namespace VALNEVIK.Huxley.Library.Services
{
    /// <summary>
    /// Runs the library service until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var application = new LibraryServiceApplication();

            try
            {
                application.SanityCheckStartup();
            }
            catch (HuxleyLibraryServicesException ex)
            {
                // Only the inner exception's message is printed.
                Console.Error.WriteLine("The library service can't start: {0}", ex.InnerException.Message);
                return 1;
            }

            var stopRequested = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling stops Ctrl+C from ending the process at once, so StopApplication
                // below gets to run.
                e.Cancel = true;
                stopRequested.Set();
            };

            application.StartApplication();
            Console.WriteLine("The library service is running. Press Ctrl+C to stop it.");
            stopRequested.WaitOne();
            application.StopApplication();
            return 0;
        }
    }
}
