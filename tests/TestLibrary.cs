/*
 * Gives each test its own temporary library folder, a free loopback port, and registry values that
 * point the program at both. It then builds the program's Autofac container after those values are
 * set. Tests resolve LibraryService or the metadata cache from that container, lay out files with
 * Write and MakeCompanyFile, and poll with WaitFor. Dispose stops the cache if it was started,
 * disposes the container, clears file attributes and deletes the folder. Parallel runs are turned
 * off for the assembly because every instance writes the same registry key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Autofac;
using Autofac.Features.OwnedInstances;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using VALNEVIK.Huxley.Library.MetadataCache;
using VALNEVIK.Huxley.Library.Services;
using VALNEVIK.Huxley.Library.Services.Modules;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALNEVIK.Huxley.Library.Services.Tests
{
    /// <summary>
    /// A library root of its own, set in a registry of its own, and the program's container.
    /// </summary>
    public class TestLibrary : IDisposable
    {
        public const string ProductKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\VALNEVIK\Huxley";
        public static readonly Guid CreationFileId = new Guid("6f1c2d9a-1b2c-4d5e-8f90-0a1b2c3d4e5f");

        static TestLibrary()
        {
            // Under Mono, MONO_REGISTRY_PATH moves the registry store to the given folder. Setting
            // it in the static constructor makes it take effect before any instance writes a
            // value.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        }

        public TestLibrary()
        {
            Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Root);
            // Binding to port 0 makes the system choose a free port. The listener is stopped right
            // away so the service host can bind that port later.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Registry.SetValue(ProductKeyName, "LibraryRoot", Root);
            Registry.SetValue(ProductKeyName, "LibraryServerPortNumber", Port);
            // The container is built last, after the registry already holds this instance's root
            // and port.
            Container = new IocBootstrapper().BuildContainer();
        }

        public string Root { get; private set; }

        public int Port { get; private set; }

        public IContainer Container { get; private set; }

        private IMetadataCacheManager _cacheManager;

        public LibraryService CreateService()
        {
            // An empty dictionary fills the service's IDictionary<string, string> constructor
            // parameter. Resolving through Owned leaves the instance's disposal to the container,
            // which Dispose disposes.
            return Container.Resolve<Owned<LibraryService>>(new TypedParameter(typeof(IDictionary<string, string>), new Dictionary<string, string>())).Value;
        }

        /// <summary>
        /// Starts the metadata cache as the program does, and waits for its first scan.
        /// </summary>
        public void StartCache(LibraryService service, int companyFiles)
        {
            // The manager is kept in a field so that Dispose can stop it.
            _cacheManager = Container.Resolve<Owned<IMetadataCacheManager>>().Value;
            _cacheManager.Start();
            _cacheManager.RequestFullLibraryScan();
            // The scan runs in the background, so this polls the service until the cached count
            // matches.
            WaitFor(() => service.GetCompanyFilesInfo().Length == companyFiles);
        }

        public string Write(string relativePath, string content = "")
        {
            var path = Path.Combine(Root, relativePath);
            // Missing parent folders are created, so nested relative paths can be written in one
            // call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Makes a company file with the stand-in's script, and fills it.
        /// </summary>
        public string MakeCompanyFile(string relativePath, string companyName = "Acme Ltd", int schemaMajor = 1, int schemaMinor = 1)
        {
            var path = Write(relativePath);

            using (var connection = new SqliteConnection("Data Source=" + path))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                // The schema script is read from the test output folder and followed by inserts:
                // one version row, one information row and two session rows.
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompanyFile.sql")) +
                    "INSERT INTO DatabaseVersion VALUES (@schemaMajor, @schemaMinor);" +
                    "INSERT INTO DataFileInformation VALUES (@id, @companyName, 'SN-42', 7, 2019, 3, 2, 1);" +
                    "INSERT INTO UserSessions VALUES ('alice', '2026-12-13 09:30:00');" +
                    "INSERT INTO UserSessions VALUES ('bob', '2026-12-13 10:15:00');";
                command.Parameters.AddWithValue("@schemaMajor", schemaMajor);
                command.Parameters.AddWithValue("@schemaMinor", schemaMinor);
                // Every company file made here gets the same id value.
                command.Parameters.AddWithValue("@id", CreationFileId.ToString());
                command.Parameters.AddWithValue("@companyName", companyName);
                command.ExecuteNonQuery();
            }

            return path;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // The condition is checked before each 100 ms sleep, and the wait fails on the
            // hundredth try, so the timeout is about ten seconds.
            for (var tries = 0; !condition(); tries++)
            {
                Assert.True(tries < 100, "timed out");
                Thread.Sleep(100);
            }
        }

        public static string FaultMessage(Action call)
        {
            // Assert.Throws wants exactly FaultException, not a subclass, unlike the ThrowsAny in
            // HostingTests.
            return Assert.Throws<FaultException>(call).Message;
        }

        public void Dispose()
        {
            // The field is only set when StartCache was called.
            if (_cacheManager != null)
            {
                _cacheManager.Stop();
            }

            Container.Dispose();
            // Read-only files would stop the recursive delete, so all attributes are reset first.
            foreach (var file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }

            Directory.Delete(Root, true);
        }
    }
}
