// Stand-in for SQL Server Compact's engine, which doesn't run here: opens the database file through SQLite.
using System;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A connection to one database file, named by the connection string's Data Source. A missing file is
    /// not made.
    /// </summary>
    public sealed class SqlCeConnection : IDisposable
    {
        private readonly string _dataSource;

        public SqlCeConnection(string connectionString)
        {
            _dataSource = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
        }

        internal SqliteConnection Connection { get; private set; }

        public void Open()
        {
            if (!File.Exists(_dataSource))
            {
                throw new SqlCeException(string.Format("The database file cannot be found. Check the path to the database. [ Data Source = {0} ]", _dataSource));
            }

            try
            {
                // A locked file fails at once, as a file sharing violation does.
                Connection = new SqliteConnection(string.Format("Data Source={0};FailIfMissing=True;Default Timeout=0", _dataSource));
                Connection.Open();
            }
            catch (SqliteException ex)
            {
                throw SqlCeException.FromSqlite(ex);
            }
        }

        public void Dispose()
        {
            if (Connection != null)
            {
                Connection.Dispose();
            }
        }
    }
}
