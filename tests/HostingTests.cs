/*
 * Starts the library service either through the full application or through a bare self-hosted
 * server, then calls it over a WCF channel on the port that TestLibrary picked. The tests check
 * three things: calls succeed both with and without the custom SOAP headers, a fault message
 * reaches a client whose binding has no compression, and startup checks fail when the registry
 * holds an empty library root. Each test gets a fresh TestLibrary, which xUnit disposes
 * afterwards.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Microsoft.Win32;
using VALNEVIK.Huxley.Library.API;
using VALNEVIK.Huxley.Library.ServiceModel;
using Xunit;

namespace VALNEVIK.Huxley.Library.Services.Tests
{
    public class HostingTests : IDisposable
    {
        private readonly TestLibrary _library = new TestLibrary();

        [Fact]
        public void StartedApplicationAnswersOverHttpWithAndWithoutHeaders()
        {
            // SanityCheckStartup runs before StartApplication, in the same order as a real start,
            // so the host only starts after the registry settings have been checked.
            var application = new LibraryServiceApplication();
            application.SanityCheckStartup();
            application.StartApplication();

            // The try/finally stops the application even when an assertion fails, so a later test
            // can start its own host.
            try
            {
                var client = CreateClient(true);
                Assert.Equal(_library.Root, client.GetServerRootpath());

                // The scope makes OperationContext.Current refer to this channel, so the headers
                // added inside it go only with calls made inside the scope. The cast works because
                // ChannelFactory channels implement IContextChannel.
                using (new OperationContextScope((IContextChannel)client))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(StringConstants.ClientVersionXmlHeaderName, LibraryService.HeaderNamespace, "2019.3"));
                    OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(StringConstants.ApplicationLicenceXmlHeaderName, LibraryService.HeaderNamespace, "<Licence />"));
                    Assert.Equal(_library.Root, client.GetServerRootpath());
                }
            }
            finally
            {
                application.StopApplication();
            }
        }

        [Fact]
        public void FaultMessageReachesClientWithoutCompression()
        {
            // The server passes false here and the client passes false in CreateClient, so both
            // bindings agree on having no compression.
            var server = new SelfHostServer("http://localhost:" + _library.Port, false, _library.Container);
            server.HostType<LibraryService>();
            server.StartServices();

            try
            {
                // ThrowsAny also accepts subclasses such as FaultException<T>, so the test passes
                // whichever fault type the service uses.
                var fault = Assert.ThrowsAny<FaultException>(() => CreateClient(false).GetCompanyFileVersionMetaData("Missing.hcf"));
                Assert.Equal("The specified Company file could not be found", fault.Message);
            }
            finally
            {
                server.StopServices();
            }
        }

        [Fact]
        public void SanityCheckStartupFailsWithoutLibraryRoot()
        {
            // An empty string overwrites the root that the TestLibrary constructor stored. Dispose
            // still deletes the temporary folder through its own Root property.
            Registry.SetValue(TestLibrary.ProductKeyName, "LibraryRoot", string.Empty);

            var ex = Assert.Throws<HuxleyLibraryServicesException>(() => new LibraryServiceApplication().SanityCheckStartup());
            // The startup check wraps the reason in HuxleyLibraryServicesException, so the reason
            // is read from InnerException.
            Assert.Equal("The library root is not set in the registry.", ex.InnerException.Message);
        }

        private ILibraryService CreateClient(bool enableCompression)
        {
            // The address adds "/LibraryService" to the base address the server was given, and the
            // binding comes from the server's own CreateBinding.
            return ChannelFactory<ILibraryService>.CreateChannel(
                SelfHostServer.CreateBinding(enableCompression),
                new EndpointAddress("http://localhost:" + _library.Port + "/LibraryService"));
        }

        public void Dispose()
        {
            _library.Dispose();
        }
    }
}
