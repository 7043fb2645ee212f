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
        private static string AppVersionInfo = "AppVersionInfo.XML";
        private long total = 0;
        private long num = 0;
        public delegate void OnEventDownloading(string msg);
        public event OnEventDownloading EventDownloading;
        public delegate void OnEventNewVersion(object obj);
        public event OnEventNewVersion EventNewVersion;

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

        public static bool CheckUpdate(CLogin Login, string url)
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
                for (int i = 0; i < CollectionSRC.Count; i++)
                {
                    CAppVersionInfo json = (CAppVersionInfo)CollectionSRC[i];
                    if (json.CheckNew(CollectionOld))
                    {
                        return true;
                    }
                           
                }
            }
            catch { }
            return false;
        }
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
                double total1 = 0;
                double total = 0;
                for (int i = 0; i < CollectionSRC.Count; i++)
                {
                    CAppVersionInfo json = (CAppVersionInfo)CollectionSRC[i];
                    if (json.CheckNew(json.lastUpdate))
                    {
                        total += json.fileSize;
                        CollectionOut.Add(json);
                    }
                }
                for (int i = 0; i < CollectionOut.Count; i++)
                {
                    double percent = (double)(100 * total1) / (double)total;
                    CAppVersionInfo json = (CAppVersionInfo)CollectionOut[i];
                    if (EventDownloading != null) EventDownloading("Đang cập nhật ... (" + Math.Round(percent) + " %)");
                    if (json.Download(url))
                    {
                    }
                    else return false;
                    total1+=json.fileSize;
                }
                if (Directory.Exists(Application.StartupPath + "\\Temp"))
                    Directory.Delete(Application.StartupPath + "\\Temp", true);
                System.IO.Directory.Move(Application.StartupPath + "\\Download", Application.StartupPath + "\\Temp");
                if (MessageBox.Show("Đã có phiên bản cập nhật mới của phần mềm, bạn có muốn cập nhật ngay hay không?", "Thông báo", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
                {
                    Process p = new Process();
                    p.StartInfo.FileName = "sysud.exe";
                    p.StartInfo.Arguments = "/L=" + ApplicationName;
                    p.Start();
                }
                return true;
            }
            catch { }
            return false;
        }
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
                num = 0;
                total = 0;
                for (int i = 0; i < CollectionSRC.Count; i++)
                {
                    CAppVersionInfo json = (CAppVersionInfo)CollectionSRC[i];
                    if (json.CheckNew(CollectionOld))
                    {
                        total += (long)json.fileSize;
                        CollectionOut.Add(json);
                    }
                }
                for (int i = 0; i < CollectionOut.Count; i++)
                {
                    double percent = 100 * num / total;
                    CAppVersionInfo json = (CAppVersionInfo)CollectionOut[i];
                    json.DownloadProgressChanged += new CAppVersionInfo.OnDownloadProgressChanged(o_DownloadProgressChanged);
                    if (EventDownloading != null) EventDownloading("Đang cập nhật ... (" + Math.Round(percent) + " %)");
                    if (json.Download(url))
                    {
                        num += (long)json.fileSize;
                    }
                    else
                    {
                        return;
                    }
                }
                if (num > 0)
                {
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
                    CAppVersionInfo json = (CAppVersionInfo)CollectionSRC[i];
                    if (json.CheckNew(json.lastUpdate))
                    {
                        total += (long)json.fileSize;
                        CollectionOut.Add(json);
                    }
                }
                bool flag = true;
                for (int i = 0; i < CollectionOut.Count; i++)
                {
                    CAppVersionInfo json = (CAppVersionInfo)CollectionOut[i];
                    json.DownloadProgressChanged += new CAppVersionInfo.OnDownloadProgressChanged(o_DownloadProgressChanged);
                    if (json.Download(url))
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
                        Application.Exit();
                    }
                }
            }
            catch { }
        }
        private void o_DownloadProgressChanged(CAppVersionInfo obj, System.Net.DownloadProgressChangedEventArgs e)
        {
            if (total > 0)
            {
                double percent = 100 * num / total;
                if (EventDownloading != null) EventDownloading("Đang cập nhật ... (" + Math.Round(percent) + " %)");
            }
        }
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
                        Item.drOld = dr;
                    }
                    for (int i = 0; i < CollectionSRC.Count; i++)
                    {
                        CAppVersionInfo json = (CAppVersionInfo)CollectionSRC[i];
                        if (json.CheckNew(json.lastUpdate))
                        {
                            string url = dirOld + json.dirSrc + json.fileName;
                            json.drOld["AppVersionInfoId"] = json.AppVersionInfoId;
                            json.drOld["AppVersionInfoName"] = json.AppVersionInfoName;
                            json.drOld["urlSrc"] = json.urlSrc;
                            json.drOld["dirSrc"] = json.dirSrc;
                            json.drOld["fileName"] = json.fileName;
                            json.drOld["fileSize"] = json.fileSize;
                            json.drOld["resetDownload"] = json.resetDownload;
                            json.drOld["lastUpdate"] = System.IO.File.GetLastWriteTime(url);
                            json.drOld["description"] = json.description;
                            CollectionOut.Add(json);
                        }
                    }
                    for (int i = 0; i < CollectionOut.Count; i++)
                    {
                        CAppVersionInfo json = (CAppVersionInfo)CollectionOut[i];
                        if (!System.IO.Directory.Exists(dirOut + json.dirSrc))
                            System.IO.Directory.CreateDirectory(dirOut + json.dirSrc);
                        if (System.IO.File.Exists(dirOld + json.dirSrc + json.fileName))
                            System.IO.File.Copy(dirOld + json.dirSrc + json.fileName, dirOut + json.dirSrc + json.fileName.Substring(0, json.fileName.LastIndexOf(".")) + ".jpg", true);
                    }
                    if (CollectionOut.Count > 0)
                        ds.WriteXml(dirOut + AppVersionInfo);
                }
                else
                {
                    DataSet ds = new DataSet();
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

        public static void Import(ref DataTable dt, string path, string dirOut, string dirSrc)
        {
            string[] dirs = Directory.GetFiles(path);
            for (int i = 0; i < dirs.Length; i++)
            {
                try
                {
                    DateTime LastWrite = File.GetLastWriteTime(dirs[i]);
                    FileInfo fi = new FileInfo(dirs[i]);
                    FileVersionInfo FileVersion = FileVersionInfo.GetVersionInfo(dirs[i]);
                    string name = Path.GetFileName(dirs[i]);
                    string namejpg = name.Substring(0, name.LastIndexOf("."));
                    CAppVersionInfo json = new CAppVersionInfo();
                    json.fileName = name;
                    json.urlSrc = dirSrc + namejpg + ".jpg";
                    json.dirSrc = dirSrc;
                    json.lastUpdate = LastWrite;
                    json.fileSize = fi.Length;
                    if (json.fileName.IndexOf("AppVersionInfo") < 0 && json.fileName.IndexOf("Test") < 0 && json.fileName.IndexOf("Import") < 0 && json.fileName.IndexOf("sysud") < 0 && json.fileName.IndexOf("ErrorLog") < 0)
                    {
                        if (!Directory.Exists(dirOut + dirSrc))
                            Directory.CreateDirectory(dirOut + dirSrc);
                        File.Copy(dirs[i], dirOut + json.urlSrc, true);
                        DataRow dr = dt.NewRow();
                        dr["AppVersionInfoId"] = json.AppVersionInfoId;
                        dr["AppVersionInfoName"] = json.AppVersionInfoName;
                        dr["urlSrc"] = json.urlSrc;
                        dr["dirSrc"] = json.dirSrc;
                        dr["fileName"] = json.fileName;
                        dr["fileSize"] = json.fileSize;
                        dr["resetDownload"] = json.resetDownload;
                        dr["lastUpdate"] = LastWrite;
                        dr["description"] = json.description;
                        dt.Rows.Add(dr);
                        
                    }
                    
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            string[] dirs2 = Directory.GetDirectories(path);
            for (int i = 0; i < dirs2.Length; i++)
                Import(ref dt, dirs2[i], dirOut, dirSrc + Path.GetFileName(dirs2[i]) + "/");
        }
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
                    CAppVersionInfo json = (CAppVersionInfo)CollectionSRC[i];
                    if (json.CheckNew(json.lastUpdate))
                    {
                        CollectionOut.Add(json);
                    }
                }
                for (int i = 0; i < CollectionOut.Count; i++)
                {
                    CAppVersionInfo json = (CAppVersionInfo)CollectionOut[i];
                    if (!System.IO.Directory.Exists(@"D:/" + dirDay + json.dirSrc))
                        System.IO.Directory.CreateDirectory(@"D:/" + dirDay + json.dirSrc);
                    if (System.IO.File.Exists(Application.StartupPath + @"\" + json.dirSrc + json.fileName))
                        System.IO.File.Copy(Application.StartupPath + @"\" + json.dirSrc + json.fileName, "D:/" + json.urlSrc, true);
                }
            }
            catch { }
        }
        public static void Imports(string dirDay, CLogin Login, string path, string dirSrc)
        {
            string[] dirs = Directory.GetFiles(path);
            for (int i = 0; i < dirs.Length; i++)
            {
                try
                {
                    FileInfo fi = new FileInfo(dirs[i]);
                    FileVersionInfo FileVersion = FileVersionInfo.GetVersionInfo(dirs[i]);
                    string name = Path.GetFileName(dirs[i]);
                    string namejpg = name.Substring(0, name.LastIndexOf("."));
                    CAppVersionInfo json = new CAppVersionInfo(Login, dirSrc, name);
                    DateTime LastWrite = File.GetLastWriteTime(dirs[i]);
                    if (LastWrite.Year != json.lastUpdate.Year || LastWrite.Month != json.lastUpdate.Month || LastWrite.Day != json.lastUpdate.Day || LastWrite.Hour != json.lastUpdate.Hour || LastWrite.Minute != json.lastUpdate.Minute)
                    {
                        json.fileName = name;
                        json.urlSrc = "/" + dirDay + dirSrc + namejpg + ".jpg";
                        json.dirSrc = dirSrc;
                        json.lastUpdate = LastWrite;
                        json.fileSize = fi.Length;
                        if (json.fileName.IndexOf("AppVersionInfo") < 0 && json.fileName.IndexOf("Import") < 0 && json.fileName.IndexOf("sysud") < 0 && json.fileName.IndexOf("ErrorLog") < 0 && json.Save())
                        {
                            if (!Directory.Exists(@"D:/" + dirDay + dirSrc))
                                Directory.CreateDirectory(@"D:/" + dirDay + dirSrc);
                            File.Copy(dirs[i], "D:/" + json.urlSrc, true);
                        }
                    }
                }
                catch (Exception E)
                {
                    MessageBox.Show(E.Message, "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            string[] dirs2 = Directory.GetDirectories(path);
            for (int i = 0; i < dirs2.Length; i++)
                Imports(dirDay, Login, dirs2[i], dirSrc + Path.GetFileName(dirs2[i]) + "/");
        }
    }
}
