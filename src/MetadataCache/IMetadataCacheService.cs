using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.Library.MetadataCache.Model;

namespace VALNEVIK.Huxley.Library.MetadataCache
{
    /// <summary>
    /// The library's content as the cache last scanned it.
    /// </summary>
    public interface IMetadataCacheService
    {
        /// <summary>
        /// Gets the library's folders, each ending with a directory separator, and unless foldersOnly its
        /// company files; each relative to the library root.
        /// </summary>
        IEnumerable<string> GetAllLibraryItems(bool foldersOnly);

        IEnumerable<CompanyFile> GetAllCompanyFiles();

        /// <summary>
        /// Gets the company file with that id, or null.
        /// </summary>
        CompanyFile GetCompanyFileByApiId(Guid apiId);

        /// <summary>
        /// Gets the company file in that folder, relative to the library root, or null.
        /// </summary>
        CompanyFile GetCompanyFileByPathAndName(string folder, string fileName);
    }
}
