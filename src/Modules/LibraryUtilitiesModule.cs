/*
 * Registers the library's file system, directory and environment helpers. EnvironmentAdapter is a
 * single instance for the whole container.
 */
using Autofac;
using Autofac.Core;
using VALNEVIK.Huxley.Library.MetadataCache;
using VALNEVIK.Huxley.Library.Utilities;
using VALNEVIK.Huxley.Library.Utilities.FileSystem;
using VALNEVIK.Huxley.Library.Utilities.Interfaces;

namespace VALNEVIK.Huxley.Library.Services.Modules
{
    public class LibraryUtilitiesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<DirectoryServicesService>().As<IDirectoryServicesService>();
            builder.RegisterType<FileSystemService>().As<IFileSystemService>();
            builder.RegisterType<FolderSetCreator>().As<IFolderSetCreator>();
            builder.RegisterType<Utilities.LibraryAccess>().As<ILibraryAccess>();
            builder.RegisterType<EnvironmentAdapter>().As<IEnvironment>().SingleInstance();
            // Autofac tags the scope an Owned<T> opens with the TypedService for T, and these tags
            // match it by equality. One LibraryFileSystem is therefore shared within each owned
            // IMetadataCacheManager or LibraryService scope, and resolving it outside any such
            // scope fails.
            builder.RegisterType<LibraryFileSystem>()
                .As<ILibraryFileSystem>()
                .InstancePerMatchingLifetimeScopes(new TypedService(typeof (IMetadataCacheManager)), new TypedService(typeof (LibraryService)));
        }
    }
}
