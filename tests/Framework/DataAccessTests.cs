/*
 * Checks the two SQLite databases behind the DALs. App tables and system tables each go to their
 * own file in the application directory. Neither file starts with the plain SQLite header. The
 * second test covers Save: an ID of zero gets a new positive id, an existing id replaces its row,
 * and a negative id is stored as given. Handles are reported as existing only for positive ids.
 */
using System.IO;
using System.Text;
using FacilityManager.DAL;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using Xunit;

namespace FacilityManager.Tests.Framework
{
    public class DataAccessTests
    {
        private static bool HasTable(SQLite.SQLiteConnection db, string table)
        {
            // Counts sqlite_master rows of type table with this name; 1 means the table exists.
            return db.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", table) == 1;
        }

        [Fact]
        public void AppAndSystemDALs_CreateTheirTablesInTheirOwnEncryptedFile()
        {
            Support.Platform.Init();
            // Creating each DAL creates its tables; the instances are not kept.
            new SyncQueueDAL();
            new talrarelWebServiceCallsDAL();

            string app = talrarelBaseDAL.Database.DatabasePath, system = talrarelSystemDAL.Database.DatabasePath;
            string folder = Xamarin.Forms.DependencyService.Get<TALRAREL.Mobile.Interfaces.IFileSystem>().GetApplicationFileDirectory();
            Assert.StartsWith(Support.Platform.AppDirectory, folder);
            Assert.Equal(Path.Combine(folder, "FacilityManager.db4"), app);
            Assert.Equal(Path.Combine(folder, "talrarelSystem.db4"), system);
            Assert.True(HasTable(talrarelBaseDAL.Database, "SyncQueueItem"));
            // Each table is in exactly one of the two files.
            Assert.False(HasTable(talrarelBaseDAL.Database, "WebServiceCalls"));
            Assert.True(HasTable(talrarelSystemDAL.Database, "WebServiceCalls"));
            Assert.False(HasTable(talrarelSystemDAL.Database, "SyncQueueItem"));

            foreach (string file in new[] { app, system })
            {
                using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var header = new byte[16];
                // A plain SQLite file starts with the 16 bytes "SQLite format 3" and a NUL. A
                // different header shows the file is not stored as plain SQLite.
                stream.ReadExactly(header);
                Assert.NotEqual("SQLite format 3\0", Encoding.ASCII.GetString(header));
            }
        }

        [Fact]
        public void Save_NewIdForZero_KeepsOrReplacesOthers_AndKeepsTheCallHandle()
        {
            Support.Platform.Init();
            var dal = new talrarelWebServiceCallsDAL();

            var call = new WebServiceCalls { Description = "first" };
            // ID zero gets a new id, which is returned and written back into the object. With true
            // the row reads back as modified; the save below without it reads back unmodified.
            long id = dal.Save(call, true);
            Assert.True(id > 0);
            Assert.Equal(id, call.ID);
            Assert.True(dal.Load<WebServiceCalls>(id).IsModified);
            Assert.True(dal.HandleExists(dal.GetHandle(id)));
            // An id with no row yields a handle of 1 January 1900.
            Assert.Equal(new System.DateTime(1900, 1, 1), dal.GetHandle(id + 1000));

            int rows = dal.Table<WebServiceCalls>().Count();
            // Saving with an existing id returns that id and replaces the row in place, so the row
            // count does not change.
            Assert.Equal(id, dal.Save(new WebServiceCalls { ID = id, Description = "second" }));
            Assert.Equal(rows, dal.Table<WebServiceCalls>().Count());
            Assert.Equal("second", dal.Load<WebServiceCalls>(id).Description);
            Assert.False(dal.Load<WebServiceCalls>(id).IsModified);

            var local = new WebServiceCalls { ID = -7 };
            // A negative ID is stored as given instead of being replaced with a new one.
            dal.Save(local);
            Assert.NotNull(dal.Load<WebServiceCalls>(-7L));
            // A handle only counts for a row with a positive ID.
            Assert.False(dal.HandleExists(dal.GetHandle(-7)));
            // Removes the local row so the shared system database does not keep it.
            dal.Delete<WebServiceCalls>(-7L);
        }
    }
}
