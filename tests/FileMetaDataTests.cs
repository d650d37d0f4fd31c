/*
 * Tests LibraryService's reads of company file metadata against files that TestLibrary creates on
 * disk. xUnit makes a new instance for each test, so each test gets its own library and service,
 * and the library is disposed afterwards through IDisposable. The tests cover the schema version,
 * compatible product versions from the mapping, logged-on users, the creation file id, and the
 * fault messages for locked, corrupt and missing files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using VALNEVIK.Huxley.Library.Utilities;
using Xunit;

namespace VALNEVIK.Huxley.Library.Services.Tests
{
    public class FileMetaDataTests : IDisposable
    {
        private readonly TestLibrary _library = new TestLibrary();
        private readonly LibraryService _service;

        public FileMetaDataTests()
        {
            _service = _library.CreateService();
        }

        [Fact]
        public void GetFileDbSchemaVersionReadsTheFileGivenByFullPath()
        {
            // The schema version is read here from a full path, while the other service calls in
            // these tests take paths relative to the library root.
            var path = _library.MakeCompanyFile("Acme.hcf", schemaMajor: 2, schemaMinor: 0);

            Assert.Equal(new Version(2, 0), _service.GetFileDbSchemaVersion(path));
        }

        [Fact]
        public void GetCompatibleProductVersionsFollowsTheMapping()
        {
            _library.MakeCompanyFile("Acme.hcf", schemaMajor: 1, schemaMinor: 1);
            _library.MakeCompanyFile(Path.Combine("Clients", "Beta.hcf"), schemaMajor: 9, schemaMinor: 9);

            Assert.Equal(new[] { new Version(2019, 3), new Version(2020, 1) }, _service.GetCompatibleProductVersions("Acme.hcf"));
            // A schema version with no entry in the mapping gives an empty list, not a fault.
            Assert.Empty(_service.GetCompatibleProductVersions(Path.Combine("Clients", "Beta.hcf")));
        }

        [Fact]
        public void GetCompanyFileUsersLoggedOnListsEachUserWithLogOnTime()
        {
            _library.MakeCompanyFile(Path.Combine("Clients", "Acme.hcf"));

            // The result is an XML-serialized list of strings, each one a user name and a log-on
            // time joined by the splitter.
            var users = XmlHelper.DeserializeFromXmlString<List<string>>(_service.GetCompanyFileUsersLoggedOn(Path.Combine("Clients", "Acme.hcf")));

            Assert.Equal(new[] { "alice" + "##SPLITTER##" + new DateTime(2026, 12, 13, 9, 30, 0), "bob" + "##SPLITTER##" + new DateTime(2026, 12, 13, 10, 15, 0) }, users);
        }

        [Fact]
        public void GetCreationFileIdReadsTheFileId()
        {
            _library.MakeCompanyFile("Acme.hcf");

            Assert.Equal(TestLibrary.CreationFileId, _service.GetCreationFileId("Acme.hcf"));
        }

        [Fact]
        public void LockedCorruptAndMissingFilesAreFaults()
        {
            var locked = _library.MakeCompanyFile("Locked.hcf");
            var corrupt = _library.Write("Corrupt.hcf", "this is no database");

            using (var connection = new SqliteConnection("Data Source=" + locked))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                // BEGIN EXCLUSIVE holds a lock on the file until this connection closes, so the
                // service's read inside this block meets a locked file.
                command.CommandText = "BEGIN EXCLUSIVE";
                command.ExecuteNonQuery();

                Assert.Equal("FileLocked", TestLibrary.FaultMessage(() => _service.GetFileDbSchemaVersion(locked)));
            }

            // A file that isn't a database gives the corruption fault, and a file that doesn't
            // exist gives the not-found message.
            Assert.Equal("The database file may be corrupted.", TestLibrary.FaultMessage(() => _service.GetFileDbSchemaVersion(corrupt)));
            Assert.Contains("cannot be found", TestLibrary.FaultMessage(() => _service.GetFileDbSchemaVersion(Path.Combine(_library.Root, "Missing.hcf"))));
        }

        public void Dispose()
        {
            _library.Dispose();
        }
    }
}
