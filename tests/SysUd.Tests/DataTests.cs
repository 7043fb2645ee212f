/*
 * Exercises the OleDb provider and the CAppVersionInfo record against a SQLite file in a new
 * temporary folder for each test, since xUnit builds a new instance per test and the connection
 * field calls Host.NewDir each time. Each test opens a provider and creates its table, then drives
 * saves, loads, key generation, transactions and table updates through IProvider, and checks the
 * rows it reads back. The provider must be open before any call that touches the file; on a closed
 * one, Save, Delete and CheckKey give false.
 */
using System.Data;
using LibSysUd.Class;
using TalraTix.Class;
using TalraTix.Data;
using Xunit;

namespace SysUd.Tests
{
    // Version rows and the OleDb provider, on a fresh database file.
    public class DataTests
    {
        const string SmallTable = "CREATE TABLE t (id int PRIMARY KEY, name nvarchar(10))";
        string connection = "Data Source=" + Host.NewDir() + "/versions.db";

        /// <summary>
        /// Fails the test at once if either the open or the CREATE reports false; the caller closes
        /// the provider that is returned.
        /// </summary>
        IProvider Open(string table)
        {
            IProvider p = new OleDb(connection);
            Assert.True(p.Open());
            Assert.True(p.ExecuteNonQuery(table));
            return p;
        }

        IProvider OpenVersionTable()
        {
            return Open("CREATE TABLE tblAppVersionInfo (AppVersionInfoId int NOT NULL PRIMARY KEY, AppVersionInfoName nvarchar(255), urlSrc nvarchar(255), dirSrc nvarchar(255), fileName nvarchar(255), fileSize numeric(18, 0), resetDownload nvarchar(5), lastUpdate datetime, description nvarchar(255))");
        }

        /// <summary>
        /// The row has no id yet, and its first Save into an empty table gives it id 1, as the test
        /// below checks.
        /// </summary>
        static CAppVersionInfo NewRow(CLogin Login)
        {
            CAppVersionInfo obj = new CAppVersionInfo(Login);
            obj.AppVersionInfoName = "main";
            obj.dirSrc = "/";
            obj.fileName = "main.exe";
            obj.lastUpdate = Host.Old;
            return obj;
        }

        [Fact]
        public void VersionRowsAreSavedLoadedListedAndDeleted()
        {
            IProvider p = OpenVersionTable();
            CLogin Login = new CLogin(connection);
            string events = "";
            CAppVersionInfo obj = NewRow(Login);
            obj.EventSaving += o => events += "Saving ";
            obj.EventSaved += o => events += "Saved ";
            obj.EventDeleting += o => events += "Deleting ";
            obj.EventDeleted += o => events += "Deleted ";

            // The parameterless Save opens a provider of its own from Login while p stays open.
            // The second Save goes through p and must update the row rather than add one, because
            // the list below holds a single row.
            Assert.True(obj.Save());
            obj.fileSize = 10;
            Assert.True(obj.Save(p));

            // Loading by id reads the row back into a new object; fileSize 10 shows that the
            // second save reached the file.
            CAppVersionInfo loaded = new CAppVersionInfo(Login, obj.AppVersionInfoId);
            Assert.Equal(1, loaded.AppVersionInfoId);
            Assert.Equal("main.exe", loaded.fileName);
            Assert.Equal(10, loaded.fileSize);
            Assert.Equal(Host.Old, loaded.lastUpdate);
            CCollection list = new CCollection();
            new AccDBAppVersionInfo().GetCollection(Login, p, list);
            Assert.Equal(1, list.Count);

            Assert.True(obj.Delete(p));
            // Once the row is deleted, loading by the same id finds nothing and leaves the id at
            // -1.
            Assert.Equal(-1, new CAppVersionInfo(Login, obj.AppVersionInfoId).AppVersionInfoId);
            // Saving comes before Saved and Deleting before Deleted, and each of the two saves
            // fires the pair once.
            Assert.Equal("Saving Saved Saving Saved Deleting Deleted ", events);
            p.Close();
        }

        [Fact]
        public void SaveAndDeleteOnAClosedProviderRaiseTheirErrors()
        {
            IProvider p = OpenVersionTable();
            // The table exists but the provider is closed, so both calls fail at the connection
            // rather than at a missing table.
            p.Close();
            string events = "";
            CAppVersionInfo obj = NewRow(new CLogin(connection));
            obj.EventSaveError += o => events += "SaveError ";
            obj.EventDeleteError += o => events += "DeleteError ";

            // A failure raises the matching error event and returns false instead of throwing.
            Assert.False(obj.Save(p));
            Assert.False(obj.Delete(p));
            Assert.Equal("SaveError DeleteError ", events);
        }

        [Fact]
        public void InitIDKeyFollowsTheLargestKey()
        {
            IProvider p = Open(SmallTable);
            // On an empty table the next key is 1; once 5 is stored it is 6.
            Assert.Equal(1, p.InitIDKey("id", "t", null));

            p.ExecuteNonQuery("INSERT INTO t VALUES (5, 'a')");
            Assert.Equal(6, p.InitIDKey("id", "t", null));

            // Rows held only in the passed table count as well: adding 9 there gives 10, and a row
            // with a null id leaves the result at 10.
            DataTable dtIn = p.OpenTable("SELECT * FROM t", "t");
            dtIn.Rows.Add(9, "b");
            Assert.Equal(10, p.InitIDKey("id", "t", dtIn));
            dtIn.Rows.Add(null, "c");
            Assert.Equal(10, p.InitIDKey("id", "t", dtIn));
            p.Close();
        }

        [Fact]
        public void CheckKeyFindsRowsAndTables()
        {
            IProvider p = Open(SmallTable);
            p.ExecuteNonQuery("INSERT INTO t VALUES (5, 'a')");

            // Columns and values are joined with colons, and all of them must match one row, so
            // 5:a is found and 5:b is not.
            Assert.True(p.CheckKey("id:name", "t", "5:a", null));
            Assert.False(p.CheckKey("id:name", "t", "5:b", null));
            // sysobjects holds table names, so this asks whether table t exists.
            Assert.True(p.CheckKey("name", "sysobjects", "t", null));
            Assert.False(p.CheckKey("name", "sysobjects", "tblAppVersionInfo", null));
            DataTable dtIn = p.OpenTable("SELECT * FROM t", "t");
            dtIn.Rows.Add(6, "c");
            // Row 6 exists only in dtIn, so the lookup also searches the table that is passed in.
            Assert.True(p.CheckKey("id:name", "t", "6:c", dtIn));
            p.Close();
            Assert.False(p.CheckKey("id", "t", "5", null));
        }

        [Fact]
        public void TransactionsCommitOrLeaveNoRow()
        {
            IProvider p = Open(SmallTable);
            // Two transactions are opened and rolled back on the same provider, so a rollback
            // leaves it ready for the next one and t stays empty.
            Assert.True(p.OpenTransaction());
            p.ExecuteNonQuery("INSERT INTO t VALUES (1, 'a')");
            p.Rollback();
            Assert.True(p.OpenTransaction());
            p.ExecuteNonQuery("INSERT INTO t VALUES (1, 'a')");
            p.Rollback();
            Assert.Equal(0, p.OpenTable("SELECT * FROM t", "t").Rows.Count);
            p.Close();

            // A committed insert survives closing and reopening the provider.
            p = new OleDb(connection);
            p.Open();
            p.OpenTransaction();
            p.ExecuteNonQuery("INSERT INTO t VALUES (2, 'b')");
            p.CloseTransaction();
            p.Close();
            Assert.True(p.Open());
            Assert.Equal(1, p.OpenTable("SELECT * FROM t", "t").Rows.Count);
            p.Close();

            OleDb disposed = new OleDb(connection);
            // Disposing the provider while its transaction is still open closes its connection.
            using (disposed)
            {
                disposed.Open();
                disposed.OpenTransaction();
                disposed.ExecuteNonQuery("INSERT INTO t VALUES (3, 'c')");
            }
            Assert.Equal(ConnectionState.Closed, disposed.Conn.State);
        }

        [Fact]
        public void UpdateTableInsertsThenUpdates()
        {
            IProvider p = Open(SmallTable);
            // OpenTable on an empty table still yields its columns, so a row can be added. The
            // first UpdateTable inserts it, and after the edit the second updates it in place.
            DataTable dt = p.OpenTable("SELECT * FROM t", "t");
            dt.Rows.Add(1, "a");
            Assert.True(p.UpdateTable("t", dt));
            dt.Rows[0]["name"] = "b";
            Assert.True(p.UpdateTable("t", dt));

            DataTable saved = p.OpenTable("SELECT * FROM t", "t");
            Assert.Equal(1, saved.Rows.Count);
            Assert.Equal("b", saved.Rows[0]["name"]);
            p.Close();
        }
    }
}
