/*
 * Keeps payment records in an embedded SQL Server Compact file. The file sits under the host's
 * data storage directory, in a subfolder named after the assembly. The constructor fixes the path
 * and connection string and creates the database when the file is missing. After that, each save
 * or lookup opens a short-lived data context on a new connection and disposes both when done.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Storages.Models;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Storages
{
    internal sealed class Storage : IStorage
    {
        private const string DbExtension = ".sdf";

        private readonly ILog _log;

        /// <summary>
        /// {0} receives the full file path. The lock timeout is in milliseconds, so 300000 means a
        /// wait of up to five minutes.
        /// </summary>
        private const string ConnectionStringFormat =
            "Persist Security Info = False; Data Source = {0}; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";

        private string _connectionString;

        private string DbName => "VerifonePaymentPlugin";

        private string DbFileName => DbName + DbExtension;

        private readonly string RootFolderName;

        private string storageFolderPath;
        private readonly IPluginContextWrapper _pluginContextWrapper;

        private string DatabaseFileFullPath { get; set; }

        /// <summary>
        /// Read from the assembly's name at run time.
        /// </summary>
        private string SubFolderName => GetType().Assembly.GetName().Name;

        /// <summary>
        /// Built once on first read and then cached. It needs RootFolderName, which the constructor
        /// sets before PrepareEnvironment runs.
        /// </summary>
        private string StorageFolderPath
        {
            get
            {
                if (string.IsNullOrEmpty(storageFolderPath))
                {
                    storageFolderPath = Path.Combine(RootFolderName, SubFolderName);
                }

                return storageFolderPath;
            }
        }

        public Storage(IPluginContextWrapper pluginContextWrapper)
        {
            // This must be read before PrepareEnvironment, because the storage folder path is
            // combined from it.
            RootFolderName = pluginContextWrapper.PluginIntegrationService.GetDataStorageDirectoryPath(); 
            _pluginContextWrapper = pluginContextWrapper;
            _log = pluginContextWrapper.Log;
            PrepareEnvironment();
        }

        /// <summary>
        /// A null connection is rejected with ArgumentNullException; the parameterless overload
        /// below always passes a new connection.
        /// </summary>
        private StorageDataContext GetDataContext(SqlCeConnection connection)
        {
            if (connection != null)
                return new StorageDataContext(_pluginContextWrapper, connection);
            throw new ArgumentNullException(Resource.ProblemConnectingDatabase);
        }
        private StorageDataContext GetDataContext()
        {
            return new StorageDataContext(_pluginContextWrapper, new SqlCeConnection(_connectionString));
        }
        /// <summary>
        /// Closes the connection, deletes any existing database and creates an empty one with the
        /// tables mapped on the context. Its only caller runs it when the file is missing.
        /// </summary>
        private void RecreateDatabaseAndTryRestoreDatabaseData()
        {
            _log.Info("Started restoring DB");
            using (var context = GetDataContext(new SqlCeConnection(_connectionString)))
            using (context.Connection)
            {
                _log.Info("Creating clean DB");
                context.Connection.Close();
                context.DeleteDatabase();
                context.CreateDatabase();
            }
        }

        private void CheckStorageFolder()
        {
            // CreateDirectory does nothing if the folder already exists, so these calls can run on
            // every start.
            Directory.CreateDirectory(RootFolderName);
            Directory.CreateDirectory(StorageFolderPath);

            // An existing file is kept as it is, and its schema is not checked.
            if (!File.Exists(DatabaseFileFullPath))
            {
                RecreateDatabaseAndTryRestoreDatabaseData();
            }
        }

        private void PrepareEnvironment()
        {
            
            // The file path has to be set first, because the connection string is formatted from
            // it.
            DatabaseFileFullPath = Path.Combine(StorageFolderPath, DbFileName);
            PluginLog.DebugInfo(_log, "Path to db: {0}", DatabaseFileFullPath);

            _connectionString = string.Format(ConnectionStringFormat, DatabaseFileFullPath);
            PluginLog.DebugInfo(_log, "Connection string: {0}", _connectionString);

            PluginLog.DebugInfo(_log, "Check and open db..");
            CheckStorageFolder();
            PluginLog.DebugInfo(_log, "Db opened");
        }

        /// <summary>
        /// Each call uses its own context, so changes are submitted within that call and nothing is
        /// held between calls.
        /// </summary>
        public void SaveOrUpdate(Payment payment)
        {
            using (var context = GetDataContext())
            using (context.Connection)
            {
                context.SaveOrUpdate(payment);
            }
        }

        /// <summary>
        /// Once the context is disposed, the returned entity is no longer tracked. Changes to it
        /// reach the database only by passing it back to SaveOrUpdate.
        /// </summary>
        public Payment GetPaymentByTransactionId(Guid transactionId)
        {
            using (var context = GetDataContext())
            using (context.Connection)
            {
                return context.GetPaymentByTransactionId(transactionId);
            }
        }
    }
}
