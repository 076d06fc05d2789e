// Stands in for SQL Server Compact's SqlCeTransaction. SQL Server Compact is a Windows-only engine that
// can't be had here, so this class hands the work to a SQLite transaction from Mono.Data.Sqlite. Its
// Connection is the SqlCeConnection itself, which LINQ to SQL checks before SubmitChanges.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;
        private readonly SqliteTransaction _inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            _inner = inner;
        }

        internal SqliteTransaction Inner => _inner;

        public new SqlCeConnection Connection => _connection;

        protected override DbConnection DbConnection => _connection;

        public override IsolationLevel IsolationLevel => _inner.IsolationLevel;

        public override void Commit() => _inner.Commit();

        public override void Rollback() => _inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
