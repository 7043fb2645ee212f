/*
 * Keeps the application folder in step with a published manifest named AppVersionInfo.XML. The
 * publishing side walks a folder tree, copies each file under a .jpg name and records its path,
 * size and last write time. The client side reads the manifest from a URL, picks the entries that
 * CheckNew reports, downloads them, and then moves the Download folder under the startup path to
 * Temp. CheckUpdate and the two-argument AutoUpdate compare against the local manifest copy, while
 * the other paths call CheckNew with each entry's own lastUpdate. The fields total and num hold
 * planned and finished byte counts that AutoUpdate sets and the progress handler reads, so one
 * instance runs one update at a time.
 */
namespace LibSysUd.Class
{
    using System;
    using System.Windows.Forms;
    using System.Data;
    using TalraTix.Class;
    using System.Net;
    using System.IO;
    using System.Diagnostics;
    public class UpdateAuto
    {
        public bool stop = false;
        /// <summary>
        /// Manifest file name. It is joined with "/" for URLs and with a backslash for local
        /// folders.
        /// </summary>
        private static string AppVersionInfo = "AppVersionInfo.XML";
        /// <summary>
        /// Sum of fileSize over the entries AutoUpdate chose. It is the denominator of every
        /// progress percentage.
        /// </summary>
        private long total = 0;
        /// <summary>
        /// Bytes of files already downloaded completely in the current AutoUpdate run.
        /// </summary>
        private long num = 0;
        public delegate void OnEventDownloading(string msg);
        public event OnEventDownloading EventDownloading;
        public delegate void OnEventNewVersion(object obj);
        public event OnEventNewVersion EventNewVersion;

        /// <summary>
        /// Reachability probe: the URL counts as reachable only if its manifest downloads and
        /// parses as XML. Any exception gives false.
        /// </summary>
        public static bool TestConnect(string url)
        {
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml(url + "/" + AppVersionInfo);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns true as soon as any remote entry is new compared with the local manifest. With
        /// no local manifest, CollectionOld stays empty and each entry is checked against an empty
        /// list. A missing or unreadable remote manifest, or one with no table, gives false through
        /// the catch.
        /// </summary>
        public static bool CheckUpdate(CLogin Login, string url)
        {
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml(url + "/" + AppVersionInfo);
                CCollection CollectionSRC = new CCollection();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    CAppVersionInfo Item = new CAppVersionInfo(null, null, dr);
                    CollectionSRC.Add(Item);
                }
               
                DataSet ds1 = new DataSet();
                if (System.IO.File.Exists(Application.StartupPath + "\\" + AppVersionInfo))
                    ds1.ReadXml(Application.StartupPath + "\\" + AppVersionInfo);
                CCollection CollectionOld = new CCollection();

                // ReadXml is skipped when the local file is absent, which leaves ds1 with no
                // tables. This guard keeps Tables[0] from throwing in that case.
                if (ds1.Tables.Count > 0)
                    foreach (DataRow dr in ds1.Tables[0].Rows)
                    {
                        CAppVersionInfo Item = new CAppVersionInfo(null, null, dr);
                        CollectionOld.Add(Item);
                    }
                for (int i = 0; i < CollectionSRC.Count; i++)
                {
                    CAppVersionInfo info = (CAppVersionInfo)CollectionSRC[i];
                    if (info.CheckNew(CollectionOld))
                    {
                        return true;
                    }
                           
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Downloads every remote entry for which CheckNew(lastUpdate) holds, stages the result in
        /// Temp and offers to start sysud.exe. It returns false on the first failed download or on
        /// any exception. It returns true once Temp is in place, whatever the user answers.
        /// </summary>
        public bool Update(string ApplicationName, CLogin Login, string url)
        {
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml(url + "/" + AppVersionInfo);
                CCollection CollectionSRC = new CCollection();
                CCollection CollectionOut = new CCollection();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    CAppVersionInfo Item = new CAppVersionInfo(Login, null, dr);
                    CollectionSRC.Add(Item);
                }
                // total1 counts bytes already downloaded and total counts bytes to download. Both
                // are doubles here, so the percentage keeps fractions until Math.Round.
                double total1 = 0;
                double total = 0;
                for (int i = 0; i < CollectionSRC.Count; i++)
                {
                    CAppVersionInfo info = (CAppVersionInfo)CollectionSRC[i];
                    if (info.CheckNew(info.lastUpdate))
                    {
                        total += info.fileSize;
                        CollectionOut.Add(info);
                    }
                }
                for (int i = 0; i < CollectionOut.Count; i++)
                {
                    // This is the share finished before the current file starts. Example: with
                    // sizes 300 and 100, total is 400, so the messages read 0 % and then 75 %; 100
                    // % is never reported.
                    double percent = (double)(100 * total1) / (double)total;
                    CAppVersionInfo info = (CAppVersionInfo)CollectionOut[i];
                    if (EventDownloading != null) EventDownloading("Đang cập nhật ... (" + Math.Round(percent) + " %)");
                    if (info.Download(url))
                    {
                    }
                    else return false;
                    total1+=info.fileSize;
                }
                // Temp is cleared first because Directory.Move throws when the destination already
                // exists.
                if (Directory.Exists(Application.StartupPath + "\\Temp"))
                    Directory.Delete(Application.StartupPath + "\\Temp", true);
                // Directory.Move also throws when Download is missing. The catch then turns that
                // into a false result.
                System.IO.Directory.Move(Application.StartupPath + "\\Download", Application.StartupPath + "\\Temp");
                if (MessageBox.Show("Đã có phiên bản cập nhật mới của phần mềm, bạn có muốn cập nhật ngay hay không?", "Thông báo", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
                {
                    Process p = new Process();
                    p.StartInfo.FileName = "sysud.exe";
                    // The helper receives the application name as /L=name, so it knows which
                    // program to update from Temp.
                    p.StartInfo.Arguments = "/L=" + ApplicationName;
                    p.Start();
                }
                return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Unattended variant: it compares against the local manifest, reports progress through
        /// EventDownloading, and on success overwrites the local manifest and raises
        /// EventNewVersion rather than asking the user. ApplicationName is not read here.
        /// </summary>
        public void AutoUpdate(string ApplicationName, string url)
        {
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml(url + "/" + AppVersionInfo);
                CCollection CollectionSRC = new CCollection();
                CCollection CollectionOut = new CCollection();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    CAppVersionInfo Item = new CAppVersionInfo(null, null, dr);
                    CollectionSRC.Add(Item);
                }
               
                DataSet ds1 = new DataSet();
                if (System.IO.File.Exists(Application.StartupPath + "\\" + AppVersionInfo))
                    ds1.ReadXml(Application.StartupPath + "\\" + AppVersionInfo);
                CCollection CollectionOld = new CCollection();

                if (ds1.Tables.Count > 0)
                    foreach (DataRow dr in ds1.Tables[0].Rows)
                    {
                        CAppVersionInfo Item = new CAppVersionInfo(null, null, dr);
                        CollectionOld.Add(Item);
                    }
                // The counters are reset because they are instance fields shared with
                // o_DownloadProgressChanged and survive between runs.
                num = 0;
                total = 0;
                for (int i = 0; i < CollectionSRC.Count; i++)
                {
                    CAppVersionInfo info = (CAppVersionInfo)CollectionSRC[i];
                    if (info.CheckNew(CollectionOld))
                    {
                        total += (long)info.fileSize;
                        CollectionOut.Add(info);
                    }
                }
                for (int i = 0; i < CollectionOut.Count; i++)
                {
                    // num and total are long, so this is integer division before the double
                    // conversion. Example: num 300 and total 400 give 30000 / 400 = 75.
                    double percent = 100 * num / total;
                    CAppVersionInfo info = (CAppVersionInfo)CollectionOut[i];
                    // Each entry gets its own subscription, so the handler fires during that
                    // entry's download.
                    info.DownloadProgressChanged += new CAppVersionInfo.OnDownloadProgressChanged(o_DownloadProgressChanged);
                    if (EventDownloading != null) EventDownloading("Đang cập nhật ... (" + Math.Round(percent) + " %)");
                    if (info.Download(url))
                    {
                        num += (long)info.fileSize;
                    }
                    else
                    {
                        // On the first failure the method returns before the manifest, Temp or the
                        // event are touched, so the next run selects the same files again.
                        return;
                    }
                }
                // num is greater than zero only when at least one file with a non-zero size
                // downloaded. A run with nothing new changes nothing.
                if (num > 0)
                {
                    // Saving the remote manifest locally is what makes these entries count as
                    // current in the next comparison.
                    ds.WriteXml(Application.StartupPath + "\\" + AppVersionInfo);
                    if (Directory.Exists(Application.StartupPath + "\\Temp"))
                    {
                        Directory.Delete(Application.StartupPath + "\\Temp",true);
                    }
                    System.IO.Directory.Move(Application.StartupPath + "\\Download", Application.StartupPath + "\\Temp");
                    if (EventNewVersion != null)
                    {
                        EventNewVersion(this);
                    }
                }
            }
            catch (Exception)
            {  }
        }

        /// <summary>
        /// Interactive variant: it selects entries with CheckNew(lastUpdate) and tries every
        /// download even after one fails. It stages Temp only if all succeed. If the user agrees,
        /// it starts sysud.exe and exits this application.
        /// </summary>
        public void AutoUpdate(string ApplicationName, CLogin Login, string url)
        {
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml(url + "/" + AppVersionInfo);
                CCollection CollectionSRC = new CCollection();
                CCollection CollectionOut = new CCollection();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    CAppVersionInfo Item = new CAppVersionInfo(Login, null, dr);
                    CollectionSRC.Add(Item);
                }
                num = 0;
                total = 0;
                for (int i = 0; i < CollectionSRC.Count; i++)
                {
                    CAppVersionInfo info = (CAppVersionInfo)CollectionSRC[i];
                    if (info.CheckNew(info.lastUpdate))
                    {
                        total += (long)info.fileSize;
                        CollectionOut.Add(info);
                    }
                }
                // flag records whether any download failed. The loop does not stop early, unlike
                // the other overloads.
                bool flag = true;
                for (int i = 0; i < CollectionOut.Count; i++)
                {
                    CAppVersionInfo info = (CAppVersionInfo)CollectionOut[i];
                    info.DownloadProgressChanged += new CAppVersionInfo.OnDownloadProgressChanged(o_DownloadProgressChanged);
                    if (info.Download(url))
                    {
                    }
                    else flag = false;
                }
                if (flag)
                {
                    if (Directory.Exists(Application.StartupPath + "\\Temp"))
                        Directory.Delete(Application.StartupPath + "\\Temp", true);
                    System.IO.Directory.Move(Application.StartupPath + "\\Download", Application.StartupPath + "\\Temp");
                    if (MessageBox.Show("Đã có sự thay đổi về phiên bản phần mềm, bạn có muốn khởi động lại hệ thống để được cập nhật hay không?", "Thông báo", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
                    {
                        Process p = new Process();
                        p.StartInfo.FileName = "sysud.exe";
                        p.StartInfo.Arguments = "/L=" + ApplicationName;
                        p.Start();
                        // The application exits right after starting sysud.exe, but only when the
                        // user answered yes.
                        Application.Exit();
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// The event arguments are ignored. The percentage comes from whole finished files (num /
        /// total), so within one file the value repeats. The total &gt; 0 guard avoids a division
        /// by zero when nothing was selected.
        /// </summary>
        private void o_DownloadProgressChanged(CAppVersionInfo obj, System.Net.DownloadProgressChangedEventArgs e)
        {
            if (total > 0)
            {
                double percent = 100 * num / total;
                if (EventDownloading != null) EventDownloading("Đang cập nhật ... (" + Math.Round(percent) + " %)");
            }
        }
        /// <summary>
        /// Builds or refreshes the publish folder dirOut from the source tree dirOld. If dirOut
        /// already holds a manifest, entries that pass CheckNew(lastUpdate) get their lastUpdate
        /// reset from the source file and are copied again under the .jpg name. Otherwise a new
        /// manifest is built by scanning dirOld with Import. Any exception silently abandons the
        /// rest.
        /// </summary>
        public void InitXMLConfig(string dirOld, string dirOut)
        {
            try
            {
                if (System.IO.File.Exists(dirOut + "\\" + AppVersionInfo))
                {
                    DataSet ds = new DataSet();
                    ds.ReadXml(dirOut + "\\" + AppVersionInfo);

                    CCollection CollectionSRC = new CCollection();
                    CCollection CollectionOut = new CCollection();

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        CAppVersionInfo Item = new CAppVersionInfo(null, null, dr);
                        CollectionSRC.Add(Item);
                        // Keeping the source row lets the loop below write changes straight back
                        // into ds, which is then saved.
                        Item.drOld = dr;
                    }
                    for (int i = 0; i < CollectionSRC.Count; i++)
                    {
                        CAppVersionInfo info = (CAppVersionInfo)CollectionSRC[i];
                        if (info.CheckNew(info.lastUpdate))
                        {
                            string url = dirOld + info.dirSrc + info.fileName;
                            info.drOld["AppVersionInfoId"] = info.AppVersionInfoId;
                            info.drOld["AppVersionInfoName"] = info.AppVersionInfoName;
                            info.drOld["urlSrc"] = info.urlSrc;
                            info.drOld["dirSrc"] = info.dirSrc;
                            info.drOld["fileName"] = info.fileName;
                            info.drOld["fileSize"] = info.fileSize;
                            info.drOld["resetDownload"] = info.resetDownload;
                            // The time comes from the source file in dirOld, not from the
                            // manifest. If that file is missing, GetLastWriteTime returns its
                            // fixed placeholder time rather than throwing.
                            info.drOld["lastUpdate"] = System.IO.File.GetLastWriteTime(url);
                            info.drOld["description"] = info.description;
                            CollectionOut.Add(info);
                        }
                    }
                    for (int i = 0; i < CollectionOut.Count; i++)
                    {
                        CAppVersionInfo info = (CAppVersionInfo)CollectionOut[i];
                        if (!System.IO.Directory.Exists(dirOut + info.dirSrc))
                            System.IO.Directory.CreateDirectory(dirOut + info.dirSrc);
                        if (System.IO.File.Exists(dirOld + info.dirSrc + info.fileName))
                            System.IO.File.Copy(dirOld + info.dirSrc + info.fileName, dirOut + info.dirSrc + info.fileName.Substring(0, info.fileName.LastIndexOf(".")) + ".jpg", true);
                    }
                    // The manifest is rewritten only when at least one entry changed.
                    if (CollectionOut.Count > 0)
                        ds.WriteXml(dirOut + AppVersionInfo);
                }
                else
                {
                    DataSet ds = new DataSet();
                    // The columns match the database table, so the XML can be read back through
                    // the same CAppVersionInfo row constructor.
                    DataTable dt = new DataTable("AppVersionInfo");
                    dt.Columns.Add("AppVersionInfoId", Type.GetType("System.Int32"));
                    dt.Columns.Add("AppVersionInfoName", Type.GetType("System.String"));
                    dt.Columns.Add("urlSrc", Type.GetType("System.String"));
                    dt.Columns.Add("dirSrc", Type.GetType("System.String"));
                    dt.Columns.Add("fileName", Type.GetType("System.String"));
                    dt.Columns.Add("fileSize", Type.GetType("System.Double"));
                    dt.Columns.Add("resetDownload", Type.GetType("System.String"));
                    dt.Columns.Add("lastUpdate", Type.GetType("System.DateTime"));
                    dt.Columns.Add("description", Type.GetType("System.String"));
                    Import(ref dt, dirOld, dirOut, "");
                    ds.Tables.Add(dt);
                    ds.WriteXml(dirOut + "\\" + AppVersionInfo);
                }
            }
            catch { }
        }

        /// <summary>
        /// Walks path recursively, copies each kept file into dirOut under its relative folder with
        /// a .jpg extension, and adds one manifest row per file. dirSrc is the relative folder with
        /// a trailing "/"; it starts as "" at the root. Example: root/bin/x.dll gives dirSrc "bin/"
        /// and urlSrc "bin/x.jpg".
        /// </summary>
        public static void Import(ref DataTable dt, string path, string dirOut, string dirSrc)
        {
            string[] files = Directory.GetFiles(path);
            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    DateTime LastWrite = File.GetLastWriteTime(files[i]);
                    FileInfo fi = new FileInfo(files[i]);
                    FileVersionInfo FileVersion = FileVersionInfo.GetVersionInfo(files[i]);
                    string name = Path.GetFileName(files[i]);
                    // A file name without a dot makes Substring(0, -1) throw. The per-file catch
                    // shows a warning and moves on to the next file.
                    string namejpg = name.Substring(0, name.LastIndexOf("."));
                    CAppVersionInfo info = new CAppVersionInfo();
                    info.fileName = name;
                    info.urlSrc = dirSrc + namejpg + ".jpg";
                    info.dirSrc = dirSrc;
                    info.lastUpdate = LastWrite;
                    info.fileSize = fi.Length;
                    // Files whose names contain any of these substrings are left out: the manifest
                    // itself, test, import, sysud and error-log files. The match is
                    // case-sensitive.
                    if (info.fileName.IndexOf("AppVersionInfo") < 0 && info.fileName.IndexOf("Test") < 0 && info.fileName.IndexOf("Import") < 0 && info.fileName.IndexOf("sysud") < 0 && info.fileName.IndexOf("ErrorLog") < 0)
                    {
                        if (!Directory.Exists(dirOut + dirSrc))
                            Directory.CreateDirectory(dirOut + dirSrc);
                        File.Copy(files[i], dirOut + info.urlSrc, true);
                        DataRow dr = dt.NewRow();
                        // Id, name, resetDownload and description come from the defaults of the
                        // parameterless CAppVersionInfo, since only path, size and time are set
                        // above.
                        dr["AppVersionInfoId"] = info.AppVersionInfoId;
                        dr["AppVersionInfoName"] = info.AppVersionInfoName;
                        dr["urlSrc"] = info.urlSrc;
                        dr["dirSrc"] = info.dirSrc;
                        dr["fileName"] = info.fileName;
                        dr["fileSize"] = info.fileSize;
                        dr["resetDownload"] = info.resetDownload;
                        dr["lastUpdate"] = LastWrite;
                        dr["description"] = info.description;
                        dt.Rows.Add(dr);
                        
                    }
                    
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            string[] dirs = Directory.GetDirectories(path);
            for (int i = 0; i < dirs.Length; i++)
                Import(ref dt, dirs[i], dirOut, dirSrc + Path.GetFileName(dirs[i]) + "/");
        }
        /// <summary>
        /// Copies the local copies of remotely new entries from the startup folder onto drive D:.
        /// The target is "D:/" plus each entry's urlSrc, which Imports builds with a leading "/"
        /// and the dirDay folder. Every exception is swallowed.
        /// </summary>
        public static void AutoImport(string dirDay, string url)
        {
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml(url + "/" + AppVersionInfo);
                CCollection CollectionSRC = new CCollection();
                CCollection CollectionOut = new CCollection();
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    CAppVersionInfo Item = new CAppVersionInfo(null, null, dr);
                    CollectionSRC.Add(Item);
                }
                for (int i = 0; i < CollectionSRC.Count; i++)
                {
                    CAppVersionInfo info = (CAppVersionInfo)CollectionSRC[i];
                    if (info.CheckNew(info.lastUpdate))
                    {
                        CollectionOut.Add(info);
                    }
                }
                for (int i = 0; i < CollectionOut.Count; i++)
                {
                    CAppVersionInfo info = (CAppVersionInfo)CollectionOut[i];
                    if (!System.IO.Directory.Exists(@"D:/" + dirDay + info.dirSrc))
                        System.IO.Directory.CreateDirectory(@"D:/" + dirDay + info.dirSrc);
                    if (System.IO.File.Exists(Application.StartupPath + @"\" + info.dirSrc + info.fileName))
                        System.IO.File.Copy(Application.StartupPath + @"\" + info.dirSrc + info.fileName, "D:/" + info.urlSrc, true);
                }
            }
            catch { }
        }
        /// <summary>
        /// Database-backed counterpart of Import. It saves a record through info.Save and copies
        /// the file to D:/dirDay/... with a .jpg extension, but only when the file's last write
        /// time differs from the stored lastUpdate. Called from AccDBAppVersionInfo with the
        /// product name as dirDay and "/" as the root dirSrc.
        /// </summary>
        public static void Imports(string dirDay, CLogin Login, string path, string dirSrc)
        {
            string[] files = Directory.GetFiles(path);
            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    FileInfo fi = new FileInfo(files[i]);
                    FileVersionInfo FileVersion = FileVersionInfo.GetVersionInfo(files[i]);
                    string name = Path.GetFileName(files[i]);
                    string namejpg = name.Substring(0, name.LastIndexOf("."));
                    CAppVersionInfo info = new CAppVersionInfo(Login, dirSrc, name);
                    DateTime LastWrite = File.GetLastWriteTime(files[i]);
                    // The comparison ignores seconds. Example: stored 10:15:59 and file 10:15:02
                    // count as equal, so the file is skipped.
                    if (LastWrite.Year != info.lastUpdate.Year || LastWrite.Month != info.lastUpdate.Month || LastWrite.Day != info.lastUpdate.Day || LastWrite.Hour != info.lastUpdate.Hour || LastWrite.Minute != info.lastUpdate.Minute)
                    {
                        info.fileName = name;
                        info.urlSrc = "/" + dirDay + dirSrc + namejpg + ".jpg";
                        info.dirSrc = dirSrc;
                        info.lastUpdate = LastWrite;
                        info.fileSize = fi.Length;
                        // Unlike Import, names containing "Test" are not excluded. Because &&
                        // short-circuits, Save runs only for files that pass the name checks, and
                        // the file is copied only if Save succeeds.
                        if (info.fileName.IndexOf("AppVersionInfo") < 0 && info.fileName.IndexOf("Import") < 0 && info.fileName.IndexOf("sysud") < 0 && info.fileName.IndexOf("ErrorLog") < 0 && info.Save())
                        {
                            if (!Directory.Exists(@"D:/" + dirDay + dirSrc))
                                Directory.CreateDirectory(@"D:/" + dirDay + dirSrc);
                            File.Copy(files[i], "D:/" + info.urlSrc, true);
                        }
                    }
                }
                catch (Exception E)
                {
                    MessageBox.Show(E.Message, "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            string[] dirs = Directory.GetDirectories(path);
            for (int i = 0; i < dirs.Length; i++)
                Imports(dirDay, Login, dirs[i], dirSrc + Path.GetFileName(dirs[i]) + "/");
        }
    }
}
