using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Autofac;
using VALNEVIK.Huxley.Library.Services;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.Library.ServiceModel
{
    /// <summary>
    /// Hosts service types over HTTP under one base address, with their instances resolved from the
    /// container.
    /// </summary>
    public class SelfHostServer
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly string _baseUri;
        private readonly bool _enableCompression;
        private readonly IContainer _container;
        private readonly List<ServiceHost> _serviceHosts = new List<ServiceHost>();

        public SelfHostServer(string baseUri, bool enableCompression, IContainer container)
        {
            _baseUri = baseUri;
            _enableCompression = enableCompression;
            _container = container;
        }

        /// <summary>
        /// The binding that the service and its clients use: binary messages over HTTP, inside GZip when
        /// compression is enabled.
        /// </summary>
        public static Binding CreateBinding(bool enableCompression)
        {
            var encoding = new BinaryMessageEncodingBindingElement();

            return new CustomBinding(
                enableCompression ? new GZipMessageEncodingBindingElement(encoding) : (BindingElement)encoding,
                new HttpTransportBindingElement());
        }

        /// <summary>
        /// Hosts T's service contract at {base address}/{T's name}.
        /// </summary>
        public void HostType<T>()
        {
            Logger.Debug("Entering - HostType({0})", typeof(T).Name);

            try
            {
                var contract = typeof(T).GetInterfaces().First(type => type.IsDefined(typeof(ServiceContractAttribute), false));
                var serviceHost = new ServiceHost(typeof(T));

                serviceHost.AddServiceEndpoint(
                    contract,
                    CreateBinding(_enableCompression),
                    string.Format(StringConstants.EndpointUriFormat, _baseUri, typeof(T).Name));
                serviceHost.Description.Behaviors.Add(new ServiceInstanceProvider<T>(_container));
                // Mono's WCF sends a FaultException's message to the client only with this set.
                serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>().IncludeExceptionDetailInFaults = true;

                _serviceHosts.Add(serviceHost);
            }
            finally
            {
                Logger.Debug("Leaving - HostType()");
            }
        }

        public void StartServices()
        {
            _serviceHosts.ForEach(serviceHost => serviceHost.Open());
        }

        public void StopServices()
        {
            _serviceHosts.ForEach(serviceHost => serviceHost.Close());
        }
    }
}
