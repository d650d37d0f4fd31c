/*
 * Holds the folders and company files of the last scan, which the manager replaces as a whole
 * through Update, and answers lookups from them. Fields are volatile reference swaps, so a reader
 * sees either the old list or the new one, not a list being built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.Library.MetadataCache.Model;

namespace VALNEVIK.Huxley.Library.MetadataCache
{
    /// <summary>
    /// Holds what the metadata cache manager last scanned.
    /// </summary>
    public class MetadataCacheService : IMetadataCacheService
    {
        private volatile IList<string> _folders = new List<string>();
        private volatile IList<CompanyFile> _companyFiles = new List<CompanyFile>();

        public IEnumerable<string> GetAllLibraryItems(bool foldersOnly)
        {
            // Each folder gets a trailing separator, for example Archive becomes Archive\ on
            // Windows, so callers can tell folders from files.
            var folders = _folders.Select(folder => folder + Path.DirectorySeparatorChar);

            // A root file combines to its bare name, since its RelativeFilePath is empty. ToList
            // makes the result a fixed snapshot even if Update runs later.
            return (foldersOnly
                ? folders
                : folders.Concat(_companyFiles.Select(companyFile => Path.Combine(companyFile.RelativeFilePath, companyFile.FileName)))).ToList();
        }

        public IEnumerable<CompanyFile> GetAllCompanyFiles()
        {
            // Returns the list itself, not a copy.
            return _companyFiles;
        }

        public CompanyFile GetCompanyFileByApiId(Guid apiId)
        {
            return _companyFiles.FirstOrDefault(companyFile => companyFile.ApiId == apiId);
        }

        public CompanyFile GetCompanyFileByPathAndName(string folder, string fileName)
        {
            // A null folder is treated as the root; names match ordinally and without case, so
            // Data.myo and DATA.MYO are the same file.
            return _companyFiles.FirstOrDefault(companyFile =>
                string.Equals(companyFile.RelativeFilePath, folder ?? string.Empty, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(companyFile.FileName, fileName, StringComparison.OrdinalIgnoreCase));
        }

        internal void Update(IList<string> folders, IList<CompanyFile> companyFiles)
        {
            _folders = folders;
            _companyFiles = companyFiles;
        }
    }
}
