/*
 * Opens a SQL Server Compact company file when it is constructed and keeps that connection until
 * Dispose. Query runs any SQL against it and turns each row into a name-to-value dictionary.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    /// <summary>
    /// Reads the tables of a company file, a SQL Server Compact database.
    /// </summary>
    public class FileMetaDataProvider : IFileMetaDataProvider
    {
        private readonly SqlCeConnection _connection;

        public FileMetaDataProvider(string companyFilePath)
        {
            // The path goes straight into the connection string's Data Source.
            _connection = new SqlCeConnection(string.Format("Data Source={0}", companyFilePath));

            try
            {
                _connection.Open();
            }
            catch
            {
                // The caller never gets an object to dispose when the constructor throws, so the
                // connection is released here before the error is passed on.
                _connection.Dispose();
                throw;
            }
        }

        public IList<IDictionary<string, object>> Query(string sql)
        {
            using (var command = new SqlCeCommand(sql, _connection))
            using (var reader = command.ExecuteReader())
            {
                var rows = new List<IDictionary<string, object>>();

                while (reader.Read())
                {
                    // ToDictionary keys each value by its column name, so a result with two
                    // columns of the same name throws ArgumentException. A query with no rows
                    // gives an empty list.
                    rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue));
                }

                // The whole list is built before the reader and command are disposed, so the
                // caller doesn't need the connection to read the rows.
                return rows;
            }
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
