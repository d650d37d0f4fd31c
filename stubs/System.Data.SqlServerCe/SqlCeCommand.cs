// Stand-in for SQL Server Compact's engine, which doesn't run here: runs the command through SQLite.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A command on an open connection.
    /// </summary>
    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand _command;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            _command = new SqliteCommand(commandText, connection.Connection);
        }

        public DbDataReader ExecuteReader()
        {
            try
            {
                return _command.ExecuteReader();
            }
            catch (SqliteException ex)
            {
                throw SqlCeException.FromSqlite(ex);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
