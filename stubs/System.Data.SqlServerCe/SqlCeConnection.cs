// Stands in for SQL Server Compact's SqlCeConnection. SQL Server Compact is a Windows-only engine that
// can't be had here, so this class hands the work to SQLite through Mono.Data.Sqlite: it keeps the
// SQL Compact connection string as given and opens the file named by its Data Source with SQLite.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private readonly SqliteConnection _inner = new SqliteConnection();
        private string _connectionString = string.Empty;

        public SqlCeConnection()
        {
            _inner.StateChange += (sender, e) => OnStateChange(e);
        }

        public SqlCeConnection(string connectionString) : this()
        {
            ConnectionString = connectionString;
        }

        internal SqliteConnection Inner => _inner;

        /// <summary>
        /// Returns the SQL Compact string unchanged (LINQ to SQL reads Data Source from it); SQLite
        /// gets only the file path.
        /// </summary>
        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value ?? string.Empty;
                _inner.ConnectionString = ToSqliteConnectionString(_connectionString);
            }
        }

        public override string Database => string.Empty;

        public override string DataSource => GetDataSource(_connectionString);

        public override string ServerVersion => "SQLite " + _inner.ServerVersion;

        public override ConnectionState State => _inner.State;

        public override void Open() => _inner.Open();

        public override void Close() => _inner.Close();

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("SQL Server Compact has no databases to change to.");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlCeTransaction(this, _inner.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads Data Source (the .sdf path) out of a SQL Compact connection string; other keys are
        /// ignored.
        /// </summary>
        internal static string GetDataSource(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString ?? string.Empty };
            object value;
            return builder.TryGetValue("Data Source", out value) ? Convert.ToString(value) : string.Empty;
        }

        private static string ToSqliteConnectionString(string connectionString)
        {
            var dataSource = GetDataSource(connectionString);
            if (dataSource.Length == 0)
                return string.Empty;
            return new SqliteConnectionStringBuilder { DataSource = dataSource }.ConnectionString;
        }
    }
}
