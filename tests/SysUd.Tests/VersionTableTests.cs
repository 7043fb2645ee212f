/*
 * Runs child jobs on a program folder whose table lives in versions.db beside the program, then
 * reads that table directly through the OleDb provider. The first GetClass builds the table from
 * the folder's files, copies them to D: under the program's name as .jpg files and writes the
 * manifest. Later jobs import changed files, rewrite the manifest from the table and fill a combo
 * box.
 */
using System;
using System.Data;
using System.IO;
using LibSysUd.Class;
using TalraTix.Class;
using TalraTix.Data;
using Xunit;

namespace SysUd.Tests
{
    // The version table of a program, kept in versions.db beside it.
    public class VersionTableTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own program folder and
        /// working folder.
        /// </summary>
        string app = Host.ChildApp();
        string work = Host.NewDir();

        // The program's folder, and its first GetClass, which creates and fills the table.
        string FirstGetClass()
        {
            Host.Write(app + "/a.txt", "a", Host.Old);
            Host.Write(app + "/sub/b.txt", "b", Host.Old);
            Host.Write(app + "/ErrorLog.txt", "log", Host.Old);
            // GetClass takes a folder and a file name and prints the fileName of the row it finds.
            return Host.RunChild(app, "GetClass /sub/ b.txt", work).Trim();
        }

        DataTable Rows(string where)
        {
            IProvider p = new OleDb("Data Source=" + app + "/versions.db");
            Assert.True(p.Open());
            // where goes into the SQL as written; 1 = 1 selects every row.
            DataTable dt = p.OpenTable("SELECT * FROM tblAppVersionInfo WHERE " + where, "tblAppVersionInfo");
            p.Close();
            return dt;
        }

        [Fact]
        public void GetClassOnAnEmptyDatabaseImportsTheProgramFolder()
        {
            Assert.Equal("b.txt", FirstGetClass());

            Assert.Equal("b", File.ReadAllText(work + "/D:/SysUd.Tests/sub/b.jpg"));
            DataRow row = Rows("fileName = 'a.txt'").Rows[0];
            Assert.Equal("/", row["dirSrc"]);
            Assert.Equal("/SysUd.Tests/a.jpg", row["urlSrc"]);
            Assert.Equal(Host.Old, Convert.ToDateTime(row["lastUpdate"]));
            // ErrorLog.txt is kept out of the table.
            Assert.Equal(0, Rows("fileName = 'ErrorLog.txt'").Rows.Count);
            Assert.Equal("/sub/", Host.Row(Host.Manifest(app), "b.txt")["dirSrc"]);
        }

        [Fact]
        public void ImportsSavesAndCopiesOnlyTheChangedFile()
        {
            FirstGetClass();
            Host.Write(app + "/a.txt", "a2", Host.New);
            // An older copy sits at D:/day2/a.jpg; Imports day2 must overwrite it with a2 and
            // leave the unchanged b.txt uncopied.
            Host.Write(work + "/D:/day2/a.jpg", "a", Host.Old);

            Host.RunChild(app, "Imports day2", work);

            Assert.Equal("a2", File.ReadAllText(work + "/D:/day2/a.jpg"));
            Assert.False(File.Exists(work + "/D:/day2/sub/b.jpg"));
            DataRow row = Rows("fileName = 'a.txt'").Rows[0];
            Assert.Equal("/day2/a.jpg", row["urlSrc"]);
            Assert.Equal(Host.New, Convert.ToDateTime(row["lastUpdate"]));
        }

        [Fact]
        public void SaveXMLWritesEveryRow()
        {
            FirstGetClass();
            File.Delete(app + "/AppVersionInfo.XML");

            Host.RunChild(app, "SaveXML");

            Assert.Equal(Rows("1 = 1").Rows.Count, Host.Manifest(app).Rows.Count);
            Assert.Equal("/SysUd.Tests/a.jpg", Host.Row(Host.Manifest(app), "a.txt")["urlSrc"]);
        }

        [Fact]
        public void FillComboBoxAddsTheExtraItemOnlyWhenNamed()
        {
            FirstGetClass();
            int count = Rows("1 = 1").Rows.Count;

            // Naming an extra item adds one more line, -1=all, and an empty name adds none.
            string[] items = Host.RunChild(app, "FillComboBox all", null, true).Trim().Split('\n');
            Assert.Equal(count + 1, items.Length);
            Assert.Contains("-1=all", items);

            items = Host.RunChild(app, "FillComboBox \"\"", null, true).Trim().Split('\n');
            Assert.Equal(count, items.Length);
        }
    }
}
