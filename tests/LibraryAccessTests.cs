/*
 * Exercises LibraryService directly, without a host, against the temporary root of a TestLibrary.
 * The areas covered are folder creation, share paths, moving migrated and imported company files,
 * zip backup and restore, removing operation files, existence and read-only checks, and validation
 * of the library root. Each test lays files out with TestLibrary.Write, calls the service, then
 * inspects the disk directly. Fault cases go through TestLibrary.FaultMessage, which expects a
 * FaultException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using VALNEVIK.Huxley.Library.Utilities;
using Xunit;

namespace VALNEVIK.Huxley.Library.Services.Tests
{
    public class LibraryAccessTests : IDisposable
    {
        private readonly TestLibrary _library = new TestLibrary();
        private readonly LibraryService _service;

        public LibraryAccessTests()
        {
            // xUnit builds a new instance for each test, so every test gets its own root, registry
            // values and service.
            _service = _library.CreateService();
        }

        [Fact]
        public void CreateFolderMakesNestedFolders()
        {
            // Neither Clients nor Clients\2026 exists beforehand, so this shows that CreateFolder
            // makes the intermediate folders too.
            _service.CreateFolder(Path.Combine("Clients", "2026"));

            Assert.True(Directory.Exists(Path.Combine(_library.Root, "Clients", "2026")));
        }

        [Fact]
        public void SharePathsAreOperationFoldersUnderLocalAndNetworkRoots()
        {
            // The network form is two backslashes, the machine name, then the last segment of Root
            // and a trailing backslash. For example, root C:\Temp\abc.xyz on machine HOST gives
            // \\HOST\abc.xyz\ and so \\HOST\abc.xyz\Backup.
            var network = string.Format(@"\\{0}\{1}\", Environment.MachineName, Path.GetFileName(_library.Root));

            Assert.Equal(Path.Combine(_library.Root, "Backup"), _service.GetBackupSharePath(true));
            Assert.Equal(Path.Combine(_library.Root, "Restore"), _service.GetRestoreSharePath(true));
            Assert.Equal(Path.Combine(_library.Root, "Migration"), _service.GetMigrationSharePath(true));
            Assert.Equal(Path.Combine(_library.Root, "Import"), _service.GetImportSharePath(true));
            // Only the Import folder is checked for existence after the local-path calls.
            Assert.True(Directory.Exists(Path.Combine(_library.Root, "Import")));
            Assert.Equal(network + "Backup", _service.GetBackupSharePath(false));
            Assert.Equal(network + "Restore", _service.GetRestoreSharePath(false));
            Assert.Equal(network + "Migration", _service.GetMigrationSharePath(false));
            Assert.Equal(network + "Import", _service.GetImportSharePath(false));
        }

        [Fact]
        public void MovedCompanyFilesTakeTheirAssociatedFilesIntoTheLibraryFolder()
        {
            _service.CreateFolder("Clients");
            _library.Write(Path.Combine("Migration", "Acme.hcf"), "company");
            // Acme.log shares the base name of Acme.hcf, so it should travel with it.
            _library.Write(Path.Combine("Migration", "Acme.log"), "log");
            // Acme2.hcf starts with "Acme" but has a different base name, so it must stay in
            // Migration. This checks that files are matched on the whole base name, not on a
            // prefix.
            _library.Write(Path.Combine("Migration", "Acme2.hcf"), "other");
            _library.Write(Path.Combine("Import", "Beta.hcf"), "company");

            _service.MoveMigratedCompanyFile("Acme.hcf", "Clients");
            _service.MoveImportedCompanyFile("Beta.hcf", "Clients");

            Assert.Equal(new[] { "Acme.hcf", "Acme.log", "Beta.hcf" }, Directory.GetFiles(Path.Combine(_library.Root, "Clients")).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal(new[] { "Acme2.hcf" }, Directory.GetFiles(Path.Combine(_library.Root, "Migration")).Select(Path.GetFileName));
            // Beta.hcf has already left Import, so a second move of it faults.
            Assert.Equal("The specified Company file could not be found", TestLibrary.FaultMessage(() => _service.MoveImportedCompanyFile("Beta.hcf", "Clients")));
        }

        [Fact]
        public void BackupZipsCompanyFilesWithTheirAssociatedFiles()
        {
            _library.Write("Acme.hcf", "acme");
            _library.Write("Acme.log", "acme log");
            _library.Write(Path.Combine("Clients", "Beta.hcf"), "beta");
            // The service takes its file list as an XML-serialized List<string> of paths relative
            // to the library root.
            var fileNames = XmlHelper.SerializeTypeToXmlString(new List<string> { "Acme.hcf", Path.Combine("Clients", "Beta.hcf") });

            _service.BackupCompanyFile(fileNames, "plain.zip");
            _service.BackupCompanyFile(fileNames, "secret.zip", "s3cret");

            using (var plain = ZipFile.Read(Path.Combine(_library.Root, "Backup", "plain.zip")))
            using (var secret = ZipFile.Read(Path.Combine(_library.Root, "Backup", "secret.zip")))
            {
                // Zip entry names use forward slashes, and folder entries end with "/", so those
                // are filtered out. Acme.log is in the zip although only Acme.hcf was listed.
                Assert.Equal(new[] { "Acme.hcf", "Acme.log", "Clients/Beta.hcf" }, plain.EntryFileNames.Where(e => !e.EndsWith("/")).OrderBy(e => e));
                Assert.False(plain["Acme.hcf"].UsesEncryption);
                // Passing a password is what turns on encryption for the entries.
                Assert.True(secret["Clients/Beta.hcf"].UsesEncryption);
            }
        }

        [Fact]
        public void RestoreTakesCompanyFileOutOfBackupUnderNewName()
        {
            _library.Write(Path.Combine("Clients", "Acme.hcf"), "acme");
            _library.Write(Path.Combine("Clients", "Acme.log"), "acme log");
            _library.Write(Path.Combine("Clients", "Acme2.hcf"), "acme 2");
            _service.BackupCompanyFile(XmlHelper.SerializeTypeToXmlString(new List<string> { Path.Combine("Clients", "Acme.hcf"), Path.Combine("Clients", "Acme2.hcf") }), "b.zip", "s3cret");
            // Restore reads from the restore share, so the zip is moved there from Backup.
            File.Move(Path.Combine(_library.Root, "Backup", "b.zip"), Path.Combine(_service.GetRestoreSharePath(true), "b.zip"));
            _service.CreateFolder("Restored");

            // A wrong password gives a fault that mentions the password, and the next line shows
            // nothing was left in the target folder.
            Assert.Contains("password", TestLibrary.FaultMessage(() => _service.RestoreCompanyFile("Clients/Acme.hcf", "Restored", "b.zip", "Acme Restored.hcf", "wrong")));
            Assert.Empty(Directory.GetFiles(Path.Combine(_library.Root, "Restored")));

            // The entry name uses the zip's forward slash. The new base name also renames the
            // associated log to "Acme Restored.log", and Acme2.hcf from the same zip is not
            // restored.
            _service.RestoreCompanyFile("Clients/Acme.hcf", "Restored", "b.zip", "Acme Restored.hcf", "s3cret");

            Assert.Equal(new[] { "Acme Restored.hcf", "Acme Restored.log" }, Directory.GetFiles(Path.Combine(_library.Root, "Restored")).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal("acme log", File.ReadAllText(Path.Combine(_library.Root, "Restored", "Acme Restored.log")));
        }

        [Fact]
        public void TryRemoveDeletesFromOperationFolderAndIgnoresMissingFiles()
        {
            var backup = _library.Write(Path.Combine("Backup", "b.zip"));
            var restore = _library.Write(Path.Combine("Restore", "r.zip"));

            _service.TryRemoveBackupFile("b.zip");
            _service.TryRemoveRestoreFile("r.zip");
            // Removing a file that is already gone, or one that never existed, must not throw.
            _service.TryRemoveBackupFile("b.zip");
            _service.TryRemoveRestoreFile("missing.zip");

            Assert.False(File.Exists(backup));
            Assert.False(File.Exists(restore));
        }

        [Fact]
        public void ExistenceAndReadOnlyChecksStayInsideTheLibrary()
        {
            _library.Write("Writable.hcf");
            // The file is made read-only. TestLibrary.Dispose clears the attribute again so the
            // root can be deleted.
            File.SetAttributes(_library.Write(Path.Combine("Clients", "ReadOnly.hcf")), FileAttributes.ReadOnly);

            Assert.True(_service.FileExists(Path.Combine("Clients", "ReadOnly.hcf")));
            Assert.False(_service.FileExists("Missing.hcf"));
            Assert.True(_service.DirectoryExists("Clients"));
            Assert.False(_service.DirectoryExists("Missing"));
            Assert.True(_service.GetFileReadOnlyAttribute(Path.Combine("Clients", "ReadOnly.hcf")));
            Assert.False(_service.GetFileReadOnlyAttribute("Writable.hcf"));
            // A relative path that climbs above the root with ".." is rejected with a fault rather
            // than answered.
            Assert.Equal("The specified path is outside the library.", TestLibrary.FaultMessage(() => _service.FileExists(Path.Combine("..", "outside.hcf"))));
        }

        [Fact]
        public void MissingOrHiddenLibraryRootIsAFaultWithTheReason()
        {
            var hidden = Path.Combine(_library.Root, ".hidden");
            Directory.CreateDirectory(hidden);
            // This points the registry root at a folder whose name starts with a dot, which the
            // service reports as hidden.
            Microsoft.Win32.Registry.SetValue(TestLibrary.ProductKeyName, "LibraryRoot", hidden);
            Assert.Contains("is hidden", TestLibrary.FaultMessage(() => _service.GetLibraryContent(false)));

            // The registry still names the folder that was just deleted, so the same call now
            // reports that it does not exist.
            Directory.Delete(hidden);
            Assert.Contains("does not exist", TestLibrary.FaultMessage(() => _service.GetLibraryContent(false)));
        }

        public void Dispose()
        {
            _library.Dispose();
        }
    }
}
