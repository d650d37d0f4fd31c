using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Library.ServiceModel
{
    /// <summary>
    /// What the instance provider of each hosted service type takes from an incoming message.
    /// </summary>
    public static class ServiceInstanceProviderInfo
    {
        private static readonly ConcurrentDictionary<Type, IDictionary<string, string>> HeaderArguments =
            new ConcurrentDictionary<Type, IDictionary<string, string>>();

        /// <summary>
        /// The message headers, name to namespace, whose values are handed to a new instance of the service
        /// type.
        /// </summary>
        public static IDictionary<string, string> HeaderArgumentsToAcquire(Type serviceType)
        {
            return HeaderArguments.GetOrAdd(serviceType, type => new Dictionary<string, string>());
        }
    }
}
