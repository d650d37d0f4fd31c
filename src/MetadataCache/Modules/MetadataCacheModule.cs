using Autofac;

namespace VALNEVIK.Huxley.Library.MetadataCache.Modules
{
    public class MetadataCacheModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<MetadataCacheManager>().As<IMetadataCacheManager>();
            // The manager fills the cache in its own scope and each LibraryService reads it in another, so
            // the container holds one.
            builder.RegisterType<MetadataCacheService>().AsSelf().As<IMetadataCacheService>().SingleInstance();
        }
    }
}
