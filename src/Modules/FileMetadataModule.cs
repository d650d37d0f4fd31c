/*
 * Registers the file metadata service, its provider factory and the file version provider under
 * their interfaces, each with Autofac's default of a new instance per resolve.
 */
using Autofac;
using VALNEVIK.Huxley.Library.FileMetaData;

namespace VALNEVIK.Huxley.Library.Services.Modules
{
    public class FileMetadataModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<FileMetaDataService>().As<IFileMetaDataService>();
            builder.RegisterType<FileMetaDataProviderFactory>().As<IFileMetaDataProviderFactory>();
            builder.RegisterType<FileVersionProvider>().As<IFileVersionProvider>();
        }
    }
}
