/*
 * Builds update sites with UpdateAuto.InitXMLConfig and checks the jobs that read them, each run
 * by Host.RunChild as a separate mono process working from a folder of copied binaries. A site is
 * a folder holding each published file under a .jpg name, plus AppVersionInfo.XML, whose rows give
 * each file's name, folder, site path, size and last write time. An installed program compares its
 * own manifest, or the lack of one, with the site's to choose what is new and stages those files
 * under Temp; AutoUpdate then moves its manifest rows to the site's dates.
 */
using System;
using System.Data;
using System.IO;
using LibSysUd.Class;
using Xunit;

namespace SysUd.Tests
{
    // An update site published from a folder, and the programs that update from it.
    public class UpdateTests
    {
        // Publishes dir as a new site; the first publish does not depend on the program's folder.
        static string Site(string dir)
        {
            // Every site gets a fresh temporary folder, so a publish never finds an earlier
            // manifest there.
            string site = Host.NewDir();
            new UpdateAuto().InitXMLConfig(dir + "/", site + "/");
            return site;
        }

        // The new version on the site: a.txt changed, sub/b.txt added.
        static string NewVersionSite()
        {
            string dir = Host.NewDir();
            Host.Write(dir + "/a.txt", "v2", Host.New);
            Host.Write(dir + "/sub/b.txt", "b", Host.New);
            return Site(dir);
        }

        // The installed version, with its manifest beside the program.
        static string InstalledApp()
        {
            string app = Host.ChildApp();
            Host.Write(app + "/a.txt", "v1", Host.Old);
            // Publishing the app folder to a throwaway site gives a manifest that lists a.txt with
            // date Old; only that manifest is kept.
            File.Copy(Site(app) + "/AppVersionInfo.XML", app + "/AppVersionInfo.XML");
            return app;
        }

        [Fact]
        public void PublishesTheFolderAndRefreshesAChangedFile()
        {
            string app = Host.App("LibSysUdExample.exe", "LibSysUd.dll", "TalraTix.dll");
            string site = Host.NewDir();
            Host.Write(app + "/main.dat", "v1", Host.Old);
            Host.Write(app + "/sub/lib.dat", "lib", Host.Old);
            string publish = "publish " + app + "/ " + site + "/";

            Host.Run(app + "/LibSysUdExample.exe", publish);

            // lib.dat is stored as sub/lib.jpg, dirSrc keeps its folder relative to the source,
            // and fileSize reads back from the XML as the text 3, the length of lib.
            Assert.Equal("lib", File.ReadAllText(site + "/sub/lib.jpg"));
            DataRow row = Host.Row(Host.Manifest(site), "lib.dat");
            Assert.Equal("sub/", row["dirSrc"]);
            Assert.Equal("sub/lib.jpg", row["urlSrc"]);
            Assert.Equal("3", row["fileSize"]);
            Assert.Equal(Host.Old, Convert.ToDateTime(row["lastUpdate"]));

            // A later write time on main.dat makes the second publish copy it again and set its
            // manifest date to New.
            Host.Write(app + "/main.dat", "v2", Host.New);
            Host.Run(app + "/LibSysUdExample.exe", publish);

            Assert.Equal("v2", File.ReadAllText(site + "/main.jpg"));
            Assert.Equal(Host.New, Convert.ToDateTime(Host.Row(Host.Manifest(site), "main.dat")["lastUpdate"]));
        }

        [Fact]
        public void TestConnectAnswersOnlyForASite()
        {
            string app = Host.ChildApp();
            // A folder with a manifest answers True and an empty folder answers False; Trim drops
            // the newline the child prints.
            Assert.Equal("True", Host.RunChild(app, "TestConnect " + NewVersionSite()).Trim());
            Assert.Equal("False", Host.RunChild(app, "TestConnect " + Host.NewDir()).Trim());
        }

        [Fact]
        public void CheckUpdateFindsANewerFileOnTheSite()
        {
            string app = InstalledApp();
            Assert.Equal("True", Host.RunChild(app, "CheckUpdate " + NewVersionSite()).Trim());
            // The site published from app itself holds nothing newer, so the answer is False.
            Assert.Equal("False", Host.RunChild(app, "CheckUpdate " + Site(app)).Trim());
            // No manifest yet beside the program: what it lacks is new.
            Assert.Equal("True", Host.RunChild(Host.ChildApp(), "CheckUpdate " + NewVersionSite()).Trim());
        }

        [Fact]
        public void AutoUpdateStagesTheNewFilesAndRaisesEventNewVersion()
        {
            string app = InstalledApp();
            string site = NewVersionSite();

            // The child's printed output must name EventNewVersion for the first two runs.
            string output = Host.RunChild(app, "AutoUpdate Child " + site);

            Assert.Contains("EventNewVersion", output);
            Assert.Equal("v2", File.ReadAllText(app + "/Temp/a.txt"));
            Assert.Equal("b", File.ReadAllText(app + "/Temp/sub/b.txt"));
            // a.txt's manifest row takes the site's date, New.
            Assert.Equal(Host.New, Convert.ToDateTime(Host.Row(Host.Manifest(app), "a.txt")["lastUpdate"]));

            // No manifest yet beside the program: what it lacks is fetched.
            string fresh = Host.ChildApp();
            Assert.Contains("EventNewVersion", Host.RunChild(fresh, "AutoUpdate Child " + site));
            Assert.Equal("b", File.ReadAllText(fresh + "/Temp/sub/b.txt"));

            // A file that fails to download leaves the manifest as it was, so it is fetched again.
            string failed = InstalledApp();
            // b.jpg is the site's copy of sub/b.txt, so deleting it makes that one download fail.
            File.Delete(site + "/sub/b.jpg");
            Assert.DoesNotContain("EventNewVersion", Host.RunChild(failed, "AutoUpdate Child " + site));
            Assert.Equal(Host.Old, Convert.ToDateTime(Host.Row(Host.Manifest(failed), "a.txt")["lastUpdate"]));
        }

        [Fact]
        public void UpdateByFileDatesStagesWhatDiffers()
        {
            string site = NewVersionSite();
            // Both jobs compare file dates and must stage the same two files; each runs on a fresh
            // program folder whose Temp already holds old.txt.
            foreach (string job in new[] { "Update", "AutoUpdateLogin" })
            {
                string app = Host.ChildApp();
                Host.Write(app + "/a.txt", "v1", Host.Old);
                Host.Write(app + "/Temp/old.txt", "old", Host.Old);

                // Without a display the question's MessageBox throws, once Temp/ is staged.
                Host.RunChild(app, job + " Child " + site);

                Assert.Equal("v2", File.ReadAllText(app + "/Temp/a.txt"));
                Assert.Equal("b", File.ReadAllText(app + "/Temp/sub/b.txt"));
            }

            // A file that fails to download stages nothing.
            File.Delete(site + "/sub/b.jpg");
            string failed = Host.ChildApp();
            Host.RunChild(failed, "Update Child " + site);
            // Unlike the loop's folders, failed has no Temp before the run, so this shows that
            // none is created.
            Assert.False(Directory.Exists(failed + "/Temp"));
        }

        [Fact]
        public void AutoImportCopiesTheChangedInstalledFiles()
        {
            string app = Host.ChildApp();
            Host.Write(app + "/a.txt", "v2", Host.New);
            Host.Write(app + "/b.txt", "b", Host.Old);
            Host.Write(app + "/c.txt", "c", Host.New);
            // The manifest is built by hand: a.txt has been written since Old, b.txt is unchanged,
            // and c.txt has changed and has an empty dirSrc.
            DataTable dt = new DataTable("tblAppVersionInfo");
            foreach (string column in new[] { "fileName", "dirSrc", "urlSrc", "lastUpdate" }) dt.Columns.Add(column);
            dt.Rows.Add("a.txt", "/", "/day/a.jpg", Host.Old);
            dt.Rows.Add("b.txt", "/", "/day/b.jpg", Host.Old);
            dt.Rows.Add("c.txt", "", "c.jpg", Host.Old);
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            string site = Host.NewDir();
            ds.WriteXml(site + "/AppVersionInfo.XML");
            string work = Host.NewDir();
            // The child runs in work, so copies land under work/D: joined with each row's urlSrc;
            // /day/a.jpg becomes work/D:/day/a.jpg.
            Host.Write(work + "/D:/day/a.jpg", "v1", Host.Old);

            Host.RunChild(app, "AutoImport day " + site, work);

            // a.txt is newer than its row, so it overwrites the copy; b.txt's date matches, so
            // nothing is written; c.txt lands at D:/c.jpg.
            Assert.Equal("v2", File.ReadAllText(work + "/D:/day/a.jpg"));
            Assert.False(File.Exists(work + "/D:/day/b.jpg"));
            Assert.Equal("c", File.ReadAllText(work + "/D:/c.jpg"));
        }
    }
}
