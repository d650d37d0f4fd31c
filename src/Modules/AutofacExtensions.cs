/*
 * Adds a registration option that shares one instance within the nearest enclosing lifetime scope
 * tagged with any of the given tags.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Autofac.Core.Lifetime;
using VALNEVIK.Huxley.VersionIndependent.Utilities;

namespace VALNEVIK.Huxley.Library.Services.Modules
{
    public static class AutofacExtensions
    {
        public static IRegistrationBuilder<TLimit, TActivatorData, TRegistrationStyle> InstancePerMatchingLifetimeScopes<TLimit, TActivatorData, TRegistrationStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TRegistrationStyle> builder,
            params object[] lifetimeScopeTags)
        {
            // A null array is rejected before the registration data is changed.
            if (lifetimeScopeTags == null)
            {
                throw new ArgumentNullException("lifetimeScopeTags");
            }
            // Shared sharing together with the matching lifetime gives one instance per matching
            // scope, reused by every resolve inside it. Autofac throws at resolve time when no
            // enclosing scope matches.
            builder.RegistrationData.Sharing = InstanceSharing.Shared;

            // Autofac compares the tags with the scope's tag using Equals, so tags need value
            // equality.
            builder.RegistrationData.Lifetime = new MatchingScopeLifetime(lifetimeScopeTags);
            return builder;
        }
    }
}
