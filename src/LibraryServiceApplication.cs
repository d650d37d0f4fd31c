/*
 * Boots the library service: builds an Autofac container, can probe the library root before
 * starting, then starts a metadata cache, asks it for a full library scan, and self-hosts
 * LibraryService over HTTP on localhost at a port read from the registry. StartApplication and
 * StopApplication must alternate, which _started tracks. The owned cache manager and the self-host
 * server are held in fields between those two calls. Failures in the startup probe come out as
 * HuxleyLibraryServicesException, which is defined here.
 */
using System;
using System.Configuration;
using Autofac;
using Autofac.Features.OwnedInstances;
using VALNEVIK.Huxley.Library.API;
using VALNEVIK.Huxley.Library.MetadataCache;
using VALNEVIK.Huxley.Library.ServiceModel;
using VALNEVIK.Huxley.Library.Services.Modules;
using VALNEVIK.Huxley.VersionIndependent.Utilities;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.Library.Services
{
    /// <summary>
    /// Raised for startup failures of the library service; SanityCheckStartup uses it to wrap
    /// utility-layer exceptions.
    /// </summary>
    public class HuxleyLibraryServicesException : Exception
    {
        public HuxleyLibraryServicesException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Uses an empty message, so the useful text is only on InnerException.
        /// </summary>
        public HuxleyLibraryServicesException(Exception inner)
            : base(string.Empty, inner)
        {
        }

        public HuxleyLibraryServicesException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class LibraryServiceApplication
    {
        /// <summary>
        /// Taken from LogManager, not the container, so the NullLogWriter registered for ILogger
        /// does not affect this logger.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IContainer _container;
        private SelfHostServer _selfHostServer;

        /// <summary>
        /// Owned&lt;T&gt; gives the cache manager its own lifetime scope, and disposing it releases
        /// the manager and everything resolved with it.
        /// </summary>
        private Owned<IMetadataCacheManager> _ownedMetadataCacheManager;

        /// <summary>
        /// StartApplication runs only while this is false, and StopApplication only while it is
        /// true.
        /// </summary>
        private bool _started;

        public LibraryServiceApplication()
            : this(new IocBootstrapper())
        {
        }

        public LibraryServiceApplication(IocBootstrapper bootstrapper)
        {
            // All resolution in this class goes through this one container, built once per
            // instance.
            _container = bootstrapper.BuildContainer();
        }
        
        public void SanityCheckStartup()
        {
            Logger.Debug("Entering - SanityCheckStartup()");

            try
            {
                // The scope is short-lived, so the library access object and its dependencies are
                // disposed when the check ends.
                using (var lifetimeScope = _container.BeginLifetimeScope())
                {
                    var libAccess = lifetimeScope.Resolve<Utilities.Interfaces.ILibraryAccess>();
                    libAccess.GetLibraryRoot(true);
                }
            }
            catch (HuxleyVersionIndependentUtilitiesException ex)
            {
                // Only utility-layer exceptions are logged and wrapped; any other exception leaves
                // this method unchanged.
                Logger.ErrorException("Error getting Library root", ex);
                throw new HuxleyLibraryServicesException(ex);
            }
            finally
            {
                Logger.Debug("Leaving - SanityCheckStartup()");
            }
        }

        /// <summary>
        /// _started is set only after every step succeeds, so a failure partway through leaves the
        /// application counted as not started, with the metadata cache stopped again.
        /// </summary>
        public void StartApplication()
        {
            if (_started)
            {
                throw new InvalidOperationException("The application has already been started");
            }

            // The cache is resolved and started, and a full scan is requested, before the HTTP
            // services are hosted.
            _ownedMetadataCacheManager = _container.Resolve<Owned<IMetadataCacheManager>>();
            _ownedMetadataCacheManager.Value.Start();
            _ownedMetadataCacheManager.Value.RequestFullLibraryScan();

            try
            {
                _selfHostServer = HostLibraryServices();
                _selfHostServer.StartServices();
            }
            catch
            {
                // Not counted as started, so StopApplication won't run: the cache is stopped here.
                _ownedMetadataCacheManager.Value.Stop();
                _ownedMetadataCacheManager.Dispose();
                throw;
            }

            // Any exception above leaves the flag false, so StopApplication refuses and
            // StartApplication may be called again.
            _started = true;
        }

        public void StopApplication()
        {
            if (!_started)
            {
                throw new InvalidOperationException("The application has not been started");
            }

            // The cache is stopped and its owned scope released before the HTTP services stop.
            _ownedMetadataCacheManager.Value.Stop();
            _ownedMetadataCacheManager.Dispose();

            _selfHostServer.StopServices();
            _started = false;
        }

        private SelfHostServer HostLibraryServices()
        {
            Logger.Debug("Entering - HostLibraryServices()");

            try
            {
                var winRegistryHelper = new WinRegistryHelper();
                var libSvcUri = string.Format("http://localhost:{0}", winRegistryHelper.GetLibraryServerPortNumber());

                bool enableCompression;
                // A missing or unparseable setting means compression is on. "False" or "false"
                // turns it off, but "no" or an absent key leaves it true.
                if (!bool.TryParse(ConfigurationManager.AppSettings[StringConstants.EnableCompression], out enableCompression))
                {
                    enableCompression = true;
                }
                
                var selfHostServer = new SelfHostServer(libSvcUri, enableCompression, _container);

                StartHostingILibraryServiceV1(selfHostServer);

                return selfHostServer;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Caught Exception while attempting to host the Library Service", ex);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
            finally
            {
                Logger.Debug("Leaving - HostLibraryServices()");
            }
        }

        private void StartHostingILibraryServiceV1(SelfHostServer selfHostServer)
        {
            Logger.Debug("Entering - StartHostingILibraryServiceV1()");

            try
            {
                var type = typeof(LibraryService);
                // The two message-header names are registered for LibraryService before HostType
                // is called, so they are already in place when the type is hosted.
                ServiceInstanceProviderInfo.HeaderArgumentsToAcquire(type).Add("ClientVersion", "http://schemas.valnevik.com/huxley/servicemessageheaders/2010/06/");
                ServiceInstanceProviderInfo.HeaderArgumentsToAcquire(type).Add("ApplicationLicenceXml", "http://schemas.valnevik.com/huxley/servicemessageheaders/2010/06/");

                selfHostServer.HostType<LibraryService>();
            }
            catch (Exception ex)
            {
                Logger.ErrorException(string.Format(
                    "Caught Exception while attempting to start hosting Library Service type {0}",
                    typeof(LibraryService).FullName), ex);
                throw;
            }
            finally
            {
                Logger.Debug("Leaving - StartHostingILibraryServiceV1()");
            }
        }
    }

}
