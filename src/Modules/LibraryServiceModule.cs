/*
 * Registers LibraryService twice, once as its concrete type and once as ILibraryService. These are
 * separate registrations, so each one hands out a new instance per resolve.
 */
using Autofac;

namespace VALNEVIK.Huxley.Library.Services.Modules
{
    public class LibraryServiceModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<LibraryService>().As<LibraryService>();

            builder.RegisterType<LibraryService>().As<API.ILibraryService>();
        }
    }
}
