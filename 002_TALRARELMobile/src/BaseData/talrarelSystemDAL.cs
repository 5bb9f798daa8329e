using SQLite;

namespace TALRAREL.Mobile.BaseData
{
    /// <summary>
    /// Data access on the framework's own database (profiles, logins, settings, logs), which stays
    /// open across logins and profiles. Same API as talrarelBaseDAL, on a second static connection.
    /// </summary>
    public class talrarelSystemDAL : talrarelBaseDAL
    {
        private static SQLiteConnection database;

        public static new SQLiteConnection Database
        {
            get
            {
                lock (Locker)
                {
                    if (database == null)
                    {
                        database = OpenDatabase(GetDatabaseFilePath("talrarelSystem"));
                    }
                    return database;
                }
            }
        }

        protected override SQLiteConnection Connection
        {
            get { return Database; }
        }
    }
}
