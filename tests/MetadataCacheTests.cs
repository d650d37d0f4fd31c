/*
 * Runs the metadata cache against a library built in the constructor: one company file at the
 * root, one two folders down, an empty folder, a plain text file, and a company file inside
 * Backup. StartCache waits until exactly two company files are cached, so the Backup copy and the
 * text file must be left out. The tests then check what LibraryService reports from the cache. The
 * last test changes the library while the cache runs and polls until the cache has caught up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VALNEVIK.Huxley.Library.API;
using VALNEVIK.Huxley.Library.Utilities;
using Xunit;

namespace VALNEVIK.Huxley.Library.Services.Tests
{
    public class MetadataCacheTests : IDisposable
    {
        private readonly TestLibrary _library = new TestLibrary();
        private readonly LibraryService _service;
        private readonly string _nested = Path.Combine("Clients", "2026", "Beta.hcf");

        public MetadataCacheTests()
        {
            _service = _library.CreateService();
            _library.MakeCompanyFile("Acme.hcf", "Acme Ltd");
            _library.MakeCompanyFile(_nested, "Beta Ltd");
            Directory.CreateDirectory(Path.Combine(_library.Root, "Empty"));
            _library.Write(Path.Combine("Clients", "notes.txt"));
            _library.MakeCompanyFile(Path.Combine("Backup", "Old.hcf"));
            // The count of 2 is what StartCache polls for. A stray third entry would time the wait
            // out.
            _library.StartCache(_service, 2);
        }

        [Fact]
        public void GetLibraryContentListsFoldersAndCompanyFiles()
        {
            // Clients\2026 is listed as a folder in its own right, Backup does not appear at all,
            // and passing true drops the company files and leaves only folders.
            Assert.Equal(
                new[] { "CompanyFile:Acme.hcf", "CompanyFile:" + _nested, "Folder:Clients", "Folder:" + Path.Combine("Clients", "2026"), "Folder:Empty" },
                Items(_service.GetLibraryContent(false)));
            Assert.Equal(
                new[] { "Folder:Clients", "Folder:" + Path.Combine("Clients", "2026"), "Folder:Empty" },
                Items(_service.GetLibraryContent(true)));
        }

        [Fact]
        public void GetCompanyFilesInfoAndGetCompanyFileInfoByIdDescribeEachCompanyFile()
        {
            var infos = _service.GetCompanyFilesInfo().OrderBy(info => info.CompanyName).ToList();
            var beta = infos[1];

            Assert.Equal(new[] { "Acme Ltd", "Beta Ltd" }, infos.Select(info => info.CompanyName));
            // Cached paths are relative to the root and carry a leading backslash.
            Assert.Equal("\\" + _nested, beta.Path);
            Assert.Equal("2019.3", beta.ProductVersion);
            Assert.Equal(7, beta.ProductCode);
            Assert.Equal(CountryCode.NewZealand, beta.Country);
            Assert.Equal(beta.Path, _service.GetCompanyFileInfoById(beta.Id).Path);
            // An unknown id gives null, not a fault.
            Assert.Null(_service.GetCompanyFileInfoById(Guid.NewGuid()));
        }

        [Fact]
        public void CompanyFileExistsInCacheOnlyForCompanyFiles()
        {
            Assert.True(_service.CompanyFileExistsInCache(_nested));
            Assert.False(_service.CompanyFileExistsInCache(Path.Combine("Clients", "notes.txt")));
            // A valid company file inside Backup is not cached.
            Assert.False(_service.CompanyFileExistsInCache(Path.Combine("Backup", "Old.hcf")));
        }

        [Fact]
        public void GetCompanyFileVersionMetaDataListsTheCachedMetadata()
        {
            var metadata = XmlHelper.DeserializeFromXmlString<List<string>>(_service.GetCompanyFileVersionMetaData(_nested));

            // Each entry is a key and a value joined by "##SPLITTER##". The values are those
            // TestLibrary.MakeCompanyFile inserted into the file.
            Assert.Equal(
                new[] { "CompanyName##SPLITTER##Beta Ltd", "ProductCode##SPLITTER##7", "MajorVersion##SPLITTER##2019", "MinorVersion##SPLITTER##3", "SerialNumber##SPLITTER##SN-42", "ComplianceRegion##SPLITTER##2", "IsEducation##SPLITTER##True", "SchemaVersion##SPLITTER##1.1" },
                metadata);
            Assert.Equal("The specified Company file could not be found", TestLibrary.FaultMessage(() => _service.GetCompanyFileVersionMetaData("Missing.hcf")));
        }

        [Fact]
        public void CacheFollowsLibraryChangesAndKeepsIdsOfFilesThatStay()
        {
            var acmeId = _service.GetCompanyFilesInfo().Single(info => info.CompanyName == "Acme Ltd").Id;

            _library.MakeCompanyFile(Path.Combine("New", "Gamma.hcf"), "Gamma Ltd");
            File.Delete(Path.Combine(_library.Root, _nested));
            // The wait covers both the added file and the deleted one, since the cache may notice
            // them at different times.
            TestLibrary.WaitFor(() => _service.CompanyFileExistsInCache(Path.Combine("New", "Gamma.hcf")) && !_service.CompanyFileExistsInCache(_nested));

            Assert.Contains("Folder:New", Items(_service.GetLibraryContent(true)));
            // Acme.hcf was not touched, so its cached Id stays the same across the rescan.
            Assert.Equal(acmeId, _service.GetCompanyFilesInfo().Single(info => info.CompanyName == "Acme Ltd").Id);
        }

        private static IEnumerable<string> Items(string libraryContent)
        {
            // Each element name is the item kind. The ordinal sort makes the order independent of
            // culture, so it matches the literal expected arrays.
            return XElement.Parse(libraryContent).Elements().Select(item => item.Name + ":" + (string)item.Attribute("Path")).OrderBy(item => item, StringComparer.Ordinal);
        }

        public void Dispose()
        {
            _library.Dispose();
        }
    }
}
