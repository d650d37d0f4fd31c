/*
 * Serves as WCF's instance provider for service type T. Each call gets its own Autofac Owned
 * instance built from the request's headers, and the instance is disposed when WCF releases it.
 * ApplyDispatchBehavior installs the provider on every endpoint of the host, and a concurrent
 * dictionary links each handed-out service object to its Owned wrapper until ReleaseInstance.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Autofac;
using Autofac.Features.OwnedInstances;

namespace VALNEVIK.Huxley.Library.ServiceModel
{
    /// <summary>
    /// Resolves an owned instance of T for each call, with the values of the headers that
    /// ServiceInstanceProviderInfo names for T, and disposes it when the call ends.
    /// </summary>
    internal class ServiceInstanceProvider<T> : IInstanceProvider, IServiceBehavior
    {
        private readonly IContainer _container;
        /// <summary>
        /// Keyed by the service object itself, because ReleaseInstance gets only that object back
        /// from WCF.
        /// </summary>
        private readonly ConcurrentDictionary<object, Owned<T>> _ownedInstances = new ConcurrentDictionary<object, Owned<T>>();

        public ServiceInstanceProvider(IContainer container)
        {
            _container = container;
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            // With no message there are no headers to read, so the instance is resolved with an
            // empty argument dictionary.
            return GetInstance(instanceContext, null);
        }

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            var args = new Dictionary<string, string>();

            foreach (var header in ServiceInstanceProviderInfo.HeaderArgumentsToAcquire(typeof(T)))
            {
                // Each pair holds a header name and its namespace. FindHeader gives -1 for an
                // absent header, so that argument is simply left out of args.
                var index = message == null ? -1 : message.Headers.FindHeader(header.Key, header.Value);

                if (index >= 0)
                {
                    args[header.Key] = message.Headers.GetHeader<string>(index);
                }
            }

            // The TypedParameter supplies args to any constructor parameter of type
            // IDictionary<string, string>. Owned gives the instance its own lifetime scope, which
            // is disposed together with its dependencies.
            var owned = _container.Resolve<Owned<T>>(new TypedParameter(typeof(IDictionary<string, string>), args));
            _ownedInstances[owned.Value] = owned;
            return owned.Value;
        }

        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            Owned<T> owned;

            // TryRemove makes a second release, or the release of an unknown instance, do nothing.
            if (_ownedInstances.TryRemove(instance, out owned))
            {
                owned.Dispose();
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                {
                    endpointDispatcher.DispatchRuntime.InstanceProvider = this;
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
