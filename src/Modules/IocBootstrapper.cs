/*
 * Builds the application container in three steps: register modules, build, then run a post-build
 * hook. Both steps are virtual. Because Autofac lets the last registration for a service win, a
 * subclass can add or replace registrations, or configure the built container.
 */
using Autofac;
using VALNEVIK.Huxley.Library.MetadataCache.Modules;

namespace VALNEVIK.Huxley.Library.Services.Modules
{
    public class IocBootstrapper
    {
        public IContainer BuildContainer()
        {
            var containerBuilder = new ContainerBuilder();

            BuildContainer(containerBuilder);

            var container = containerBuilder.Build();

            ConfigureContainer(container);

            return container;
        }

        protected virtual void BuildContainer(ContainerBuilder containerBuilder)
        {
            // Module order matters only where two modules register the same service; the later
            // module's registration becomes the default.
            containerBuilder.RegisterModule(new VersionIndependentUtilitiesModule());
            containerBuilder.RegisterModule(new LibraryUtilitiesModule());
            containerBuilder.RegisterModule(new LibraryServiceModule());
            containerBuilder.RegisterModule(new MetadataCacheModule());
            containerBuilder.RegisterModule(new FileMetadataModule());
        }

        protected virtual void ConfigureContainer(IContainer container)
        {
        }
    }
}
