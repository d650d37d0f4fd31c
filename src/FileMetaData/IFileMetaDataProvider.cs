using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    /// <summary>
    /// Reads the tables of one open company file.
    /// </summary>
    public interface IFileMetaDataProvider : IDisposable
    {
        /// <summary>
        /// Runs the query and gives each row as column name to value.
        /// </summary>
        IList<IDictionary<string, object>> Query(string sql);
    }
}
