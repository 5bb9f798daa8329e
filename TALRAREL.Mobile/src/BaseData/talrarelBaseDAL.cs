using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using SQLite;
using Xamarin.Forms;

using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.BaseData
{
    /// <summary>
    /// Data access on the app's database. Every DAL shares one static connection to a file in the
    /// folder that IFileSystem gives, encrypted with the configured key. Each DAL creates its
    /// tables when it is built.
    /// </summary>
    public class talrarelBaseDAL
    {
        private static SQLiteConnection database;
        private static bool isProviderSet;

        public static object Locker = new object();

        /// <summary>
        /// Opened on first use. The file is named after the app, or after the current profile when
        /// CreateDatabaseByProfile is set.
        /// </summary>
        public static SQLiteConnection Database
        {
            get
            {
                lock (Locker)
                {
                    if (database == null)
                    {
                        database = OpenDatabase(GetDatabasePath(talrarelSession.CurrentProfile));
                    }
                    return database;
                }
            }
        }

        /// <summary>
        /// Closes the app's database, so the next use opens it again for the current profile.
        /// </summary>
        public static void ResetConnection()
        {
            lock (Locker)
            {
                if (database != null)
                {
                    database.Close();
                    database = null;
                }
            }
        }

        public talrarelBaseDAL()
        {
            CreateTables();
        }

        /// <summary>
        /// The connection this DAL works on.
        /// </summary>
        protected virtual SQLiteConnection Connection
        {
            get { return Database; }
        }

        #region Database
        internal static string GetDatabasePath(ConnectionProfile profile)
        {
            string sFileName = talrarelConfigurations.AppName;
            if (talrarelConfigurations.CreateDatabaseByProfile && profile != null)
            {
                sFileName = sFileName + "_" + profile.ID;
            }
            return GetDatabaseFilePath(sFileName);
        }

        protected static string GetDatabaseFilePath(string fileName)
        {
            return Path.Combine(DependencyService.Get<IFileSystem>().GetApplicationFileDirectory(), fileName + talrarelConfigurations.sDatabaseExtension);
        }

        protected static SQLiteConnection OpenDatabase(string path)
        {
            lock (Locker)
            {
                if (!isProviderSet)
                {
                    // sqlite-net sets a plain SQLite provider when its connection type is first
                    // used; the SQLite3 Multiple Ciphers provider replaces it, so the key encrypts
                    // the file.
                    RuntimeHelpers.RunClassConstructor(typeof(SQLiteConnection).TypeHandle);
                    SQLitePCL.Batteries_V2.Init();
                    isProviderSet = true;
                }
            }
            return new SQLiteConnection(new SQLiteConnectionString(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex,
                talrarelConfigurations.IsDateTimeStoredAsTicks, talrarelConfigurations.SQLCipherKey));
        }
        #endregion

        #region CreateTables
        protected virtual void CreateTables()
        {
        }

        public CreateTableResult CreateTable<T>(CreateFlags createFlags = CreateFlags.None)
        {
            return Connection.CreateTable<T>(createFlags);
        }
        #endregion

        #region Read
        public TableQuery<T> Table<T>() where T : new()
        {
            return Connection.Table<T>();
        }

        /// <summary>
        /// Returns null when no row has this primary key.
        /// </summary>
        public T Load<T>(object id) where T : new()
        {
            return Connection.Find<T>(id);
        }

        public int Execute(string query, params object[] args)
        {
            return Connection.Execute(query, args);
        }
        #endregion

        #region Write
        /// <summary>
        /// A model with ID 0 is inserted and gets a new ID; any other ID is kept, replacing the row
        /// that has it.
        /// </summary>
        private long Write(talrarelBaseModel model)
        {
            if (model.ID == 0)
            {
                return Connection.Insert(model);
            }
            return Connection.InsertOrReplace(model);
        }

        public long InsertOrReplace(talrarelBaseModel model)
        {
            return Write(model);
        }

        /// <summary>
        /// Stamps ModifiedOn with the current time and stores the IsModified flag, then writes the
        /// model. Returns its ID.
        /// </summary>
        public long Save(talrarelBaseModel model, bool isModified = false)
        {
            model.IsModified = isModified;
            model.ModifiedOn = DateTime.Now;
            Write(model);
            return model.ID;
        }

        public virtual long InsertAll(IEnumerable<talrarelBaseModel> models, bool runInTransaction = true)
        {
            return WriteAll(models, runInTransaction);
        }

        public virtual long InsertOrReplaceAll(IEnumerable<talrarelBaseModel> models)
        {
            return WriteAll(models, true);
        }

        /// <summary>
        /// Not virtual, so the overrides of InsertAll and InsertOrReplaceAll can pass child rows of
        /// other types to the base versions.
        /// </summary>
        private long WriteAll(IEnumerable<talrarelBaseModel> models, bool runInTransaction)
        {
            long lRows = 0;
            Action insert = () =>
            {
                foreach (talrarelBaseModel model in models)
                {
                    lRows += Write(model);
                }
            };
            if (runInTransaction)
            {
                Connection.RunInTransaction(insert);
            }
            else
            {
                insert();
            }
            return lRows;
        }

        public int UpdateAll(IEnumerable models, bool runInTransaction = true)
        {
            return Connection.UpdateAll(models, runInTransaction);
        }

        public virtual int Delete<T>(long id)
        {
            return Connection.Delete<T>(id);
        }

        public virtual int Delete<T>(T item) where T : talrarelBaseModel
        {
            return Connection.Delete(item);
        }

        public virtual int DeleteAll<T>()
        {
            return Connection.DeleteAll<T>();
        }
        #endregion

        #region Transactions
        public bool IsInTransaction
        {
            get { return Connection.IsInTransaction; }
        }

        public void BeginTransaction()
        {
            Connection.BeginTransaction();
        }

        public void Commit()
        {
            Connection.Commit();
        }

        public void Rollback()
        {
            Connection.Rollback();
        }
        #endregion
    }
}
