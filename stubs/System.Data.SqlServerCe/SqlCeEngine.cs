// Stands in for SQL Server Compact's SqlCeEngine. SQL Server Compact is a Windows-only engine that
// can't be had here, so the database is a SQLite file used through Mono.Data.Sqlite. LINQ to SQL's
// CreateDatabase builds this class by reflection and calls CreateDatabase before creating tables.
using System.IO;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Creates an empty file at the Data Source path, which SQLite opens as an empty database.
        /// Fails if the file already exists, as SQL Compact does.
        /// </summary>
        public void CreateDatabase()
        {
            var path = SqlCeConnection.GetDataSource(_connectionString);
            if (path.Length == 0)
                throw new InvalidOperationException("The connection string has no Data Source.");
            using (new FileStream(path, FileMode.CreateNew, FileAccess.Write))
            {
            }
        }
    }
}
