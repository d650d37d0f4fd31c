// Stand-in for SQL Server Compact's engine, which doesn't run here: the error it reports.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A database error.
    /// </summary>
    public class SqlCeException : DbException
    {
        public SqlCeException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// SQLite's errors for a locked file and for a file that is no database, as SQL Server Compact words
        /// them.
        /// </summary>
        internal static SqlCeException FromSqlite(SqliteException ex)
        {
            switch (ex.ErrorCode)
            {
                case SQLiteErrorCode.Busy:
                case SQLiteErrorCode.Locked:
                    return new SqlCeException("There is a file sharing violation. A different process might be using the file.", ex);
                case SQLiteErrorCode.NotADatabase:
                case SQLiteErrorCode.Corrupt:
                    return new SqlCeException("The database file may be corrupted. Run the repair utility to check the database file.", ex);
                default:
                    return new SqlCeException(ex.Message, ex);
            }
        }
    }
}
