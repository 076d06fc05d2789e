// Stands in for SQL Server Compact's SqlCeCommand. SQL Server Compact is a Windows-only engine that
// can't be had here, so this class hands the work to a SQLite command from Mono.Data.Sqlite. SQLite
// takes the SQL Compact text LINQ to SQL sends except a leading SELECT TOP (n), sent as LIMIT n.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private static readonly Regex LeadingTop =
            new Regex(@"^\s*SELECT\s+TOP\s*\(\s*([^()\s]+)\s*\)", RegexOptions.IgnoreCase);

        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;
        private string _commandText = string.Empty;

        /// <summary>
        /// Returns the text as given; SQLite gets it with a leading TOP (n) moved to a trailing LIMIT n.
        /// </summary>
        public override string CommandText
        {
            get { return _commandText; }
            set
            {
                _commandText = value ?? string.Empty;
                _inner.CommandText = ToSqlite(_commandText);
            }
        }

        public override int CommandTimeout
        {
            get { return _inner.CommandTimeout; }
            set { _inner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return _inner.CommandType; }
            set { _inner.CommandType = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return _inner.UpdatedRowSource; }
            set { _inner.UpdatedRowSource = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        public new SqlCeConnection Connection
        {
            get { return _connection; }
            set
            {
                _connection = value;
                _inner.Connection = value?.Inner;
            }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { Connection = (SqlCeConnection)value; }
        }

        public new SqlCeTransaction Transaction
        {
            get { return _transaction; }
            set
            {
                _transaction = value;
                _inner.Transaction = value?.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { Transaction = (SqlCeTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        public override void Cancel() => _inner.Cancel();

        public override void Prepare() => _inner.Prepare();

        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

        public override int ExecuteNonQuery() => _inner.ExecuteNonQuery();

        public override object ExecuteScalar() => _inner.ExecuteScalar();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new SqlCeDataReader(_inner.ExecuteReader(behavior));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// "SELECT TOP (1) a FROM t WHERE x" becomes "SELECT a FROM t WHERE x LIMIT 1". Only a TOP
        /// at the very start is moved; any other text passes unchanged.
        /// </summary>
        private static string ToSqlite(string text)
        {
            var match = LeadingTop.Match(text);
            if (!match.Success)
                return text;
            var rest = text.Substring(match.Length).TrimEnd().TrimEnd(';');
            return "SELECT" + rest + " LIMIT " + match.Groups[1].Value;
        }
    }
}
