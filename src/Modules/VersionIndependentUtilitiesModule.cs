/*
 * Registers the version-independent utilities. ILogger resolves to NullLogWriter, so components
 * that take their logger from the container get that writer.
 */
using Autofac;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Library;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Registry;

namespace VALNEVIK.Huxley.Library.Services.Modules
{
    public class VersionIndependentUtilitiesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<NullLogWriter>().As<ILogger>();
            builder.RegisterType<RegistrySettingsService>().As<IRegistrySettingsService>();
            builder.RegisterType<LibraryUtilities>().As<ILibraryUtilities>();
        }
    }
}
