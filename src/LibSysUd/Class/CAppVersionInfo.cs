/*
 * Holds one version record (id, name, URL part, subfolder, file name, size, reset text,
 * last-update time and description) and moves it between data rows, the AccDBAppVersionInfo
 * data-access class and the local disk. Constructors either copy a DataRow directly or ask
 * AccDBAppVersionInfo for a filled instance and copy that through Populate. Save and Delete pass
 * the object to AccDBAppVersionInfo and raise before, after and error events around that call.
 * Download fetches a file into a Download folder under the startup path and refuses paths that
 * resolve outside it. CheckNew reports a change when the local file is missing or a compared time
 * differs from lastUpdate to the minute.
 */
using System;
using System.Data;

using TalraTix.Class;
using TalraTix.Data;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;

namespace LibSysUd.Class
{
    /// <summary>
    /// Every constructor except the parameterless one assigns Login before anything else, so it is
    /// already set when AccDBAppVersionInfo is asked for data; Save and Delete override the base
    /// versions and take the provider explicitly.
    /// </summary>
    public class CAppVersionInfo : TalraTix.Class.Class
    {
        #region Enum

        #endregion

        #region (Delegate Event)
        //Event
        //EventSaveError
        public delegate void OnEventSaveError(CAppVersionInfo obj);
        /// <summary>
        /// Raised by Save only after AccDBAppVersionInfo.Save returns false; the handler sees the
        /// object holding the values that failed to save.
        /// </summary>
        public event OnEventSaveError EventSaveError;
        //EventSaving
        public delegate void OnEventSaving(CAppVersionInfo AppVersionInfo);
        /// <summary>
        /// Raised before the data-access Save call, on the same instance, so field changes made by
        /// a handler are the ones that get written.
        /// </summary>
        public event OnEventSaving EventSaving;
        //EventSaved
        public delegate void OnEventSaved(CAppVersionInfo AppVersionInfo);
        public event OnEventSaved EventSaved;
        //EventDeleting
        public delegate void OnEventDeleting(CAppVersionInfo AppVersionInfo);
        /// <summary>
        /// Typed with the OnEventSaving delegate rather than OnEventDeleting; both take one
        /// CAppVersionInfo, so subscribers see no difference. Delete raises it before calling the
        /// data-access layer.
        /// </summary>
        public event OnEventSaving EventDeleting;
        //EventDeleted
        public delegate void OnEventDeleted(CAppVersionInfo AppVersionInfo);
        public event OnEventDeleted EventDeleted;
        //EventDeleteError
        public delegate void OnEventDeleteError(CAppVersionInfo obj);
        /// <summary>
        /// Raised when AccDBAppVersionInfo.Delete returns false, just before Delete itself returns
        /// false.
        /// </summary>
        public event OnEventDeleteError EventDeleteError;
        

        /// <summary>
        /// Hàm delegate dùng khi phát sinh sự kiện theo dõi quá trình down nội dung từ trình chủ.
        /// </summary>
        /// <param name="e"></param>
        public delegate void OnDownloadProgressChanged(CAppVersionInfo obj ,DownloadProgressChangedEventArgs e);

        /// <summary>
        /// Phát sinh khi cần theo dõi quá trình Download nội dung từ trình chủ.
        /// </summary>
        public event OnDownloadProgressChanged DownloadProgressChanged;

        #endregion

        #region Private variable
        /// <summary>
        /// -1 means the object holds no stored record yet; Populate writes -1 again when the id
        /// column is DBNull.
        /// </summary>
        private int _AppVersionInfoId = -1;

        private string _AppVersionInfoName = "";

        private string _urlSrc = "";

        private string _dirSrc = "";

        private string _fileName = "";

        private double _fileSize = 0;

        private string _resetDownload = "";

        /// <summary>
        /// Starts at construction time, and a DBNull lastUpdate column also becomes the current
        /// time, so CheckNew then compares the disk file with the moment of loading.
        /// </summary>
        private DateTime _lastUpdate = DateTime.Now;

        private string _description = "";

        /// <summary>
        /// Lưu dòng dữ liệu cũ lại
        /// </summary>
        public DataRow drOld = null;
        #endregion
        #region Contructor

        public CAppVersionInfo()
        {
        }

        public CAppVersionInfo(TalraTix.Class.CLogin Login)
        {
            this.Login = Login;
        }
        /// <summary>
        /// Loads by id through GetClass and copies the result in with Populate(CAppVersionInfo). A
        /// null result leaves every default in place, while a result of another type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public CAppVersionInfo(TalraTix.Class.CLogin Login, object ObjId)
        {
            this.Login = Login;
            // The data-access object lives only for the lookup; the using block disposes it even
            // when GetClass or the cast throws.
            using(AccDBAppVersionInfo dbAppVersionInfo = new AccDBAppVersionInfo())
            {
                Populate((CAppVersionInfo)dbAppVersionInfo.GetClass(Login,ObjId));
            }
        }

        /// <summary>
        /// Same pattern as the id constructor, but the record is looked up by its subfolder and
        /// file name pair.
        /// </summary>
        public CAppVersionInfo(TalraTix.Class.CLogin Login, string dirSrc, string FileName)
        {
            this.Login = Login;
            using (AccDBAppVersionInfo dbAppVersionInfo = new AccDBAppVersionInfo())
            {
                Populate((CAppVersionInfo)dbAppVersionInfo.GetClass(Login, dirSrc, FileName));
            }
        }
        public CAppVersionInfo(TalraTix.Class.CLogin Login, TalraTix.Data.IProvider p, DataRow dr)
        {
            this.Login = Login;
            this.Populate(p, dr);
        }
        public CAppVersionInfo(TalraTix.Class.CLogin Login, TalraTix.Data.IProvider p, object ObjId)
        {
            this.Login = Login;
            using (AccDBAppVersionInfo dbAppVersionInfo = new AccDBAppVersionInfo())
            {
                Populate((CAppVersionInfo)dbAppVersionInfo.GetClass(Login, p, ObjId));
            }
        }
        #endregion

        #region Populate

        public void Populate(TalraTix.Data.IProvider p, DataRow dr)
        {
            // A null row changes nothing and raises no error.
            if (dr != null)
            {
                try
                {
                    // AppVersionInfoId
                    if (dr.Table.Columns.IndexOf("AppVersionInfoId") >= 0)
                    {
                        // Convert.ToInt32 accepts any numeric column type and rounds a fractional
                        // value to the nearest even integer on ties, so 4.5 becomes 4 and 5.5
                        // becomes 6.
                        _AppVersionInfoId = (dr["AppVersionInfoId"] != DBNull.Value ? Convert.ToInt32(dr["AppVersionInfoId"]) : -1);
                    }

                    // AppVersionInfoName
                    if (dr.Table.Columns.IndexOf("AppVersionInfoName") >= 0)
                    {
                        _AppVersionInfoName = (dr["AppVersionInfoName"] != DBNull.Value ? Convert.ToString(dr["AppVersionInfoName"]) : "");
                    }

                    // urlSrc
                    if (dr.Table.Columns.IndexOf("urlSrc") >= 0)
                    {
                        _urlSrc = (dr["urlSrc"] != DBNull.Value ? Convert.ToString(dr["urlSrc"]) : "");
                    }

                    // dirSrc
                    if (dr.Table.Columns.IndexOf("dirSrc") >= 0)
                    {
                        _dirSrc = (dr["dirSrc"] != DBNull.Value ? Convert.ToString(dr["dirSrc"]) : "");
                    }

                    // fileName
                    if (dr.Table.Columns.IndexOf("fileName") >= 0)
                    {
                        _fileName = (dr["fileName"] != DBNull.Value ? Convert.ToString(dr["fileName"]) : "");
                    }

                    // fileSize
                    if (dr.Table.Columns.IndexOf("fileSize") >= 0)
                    {
                        _fileSize = (dr["fileSize"] != DBNull.Value ? Convert.ToDouble(dr["fileSize"]) : 0);
                    }

                    // resetDownload
                    if (dr.Table.Columns.IndexOf("resetDownload") >= 0)
                    {
                        _resetDownload = (dr["resetDownload"] != DBNull.Value ? Convert.ToString(dr["resetDownload"]) : "");
                    }

                    // lastUpdate
                    if (dr.Table.Columns.IndexOf("lastUpdate") >= 0)
                    {
                        _lastUpdate = (dr["lastUpdate"] != DBNull.Value ? Convert.ToDateTime(dr["lastUpdate"]) : DateTime.Now);
                    }

                    // description
                    if (dr.Table.Columns.IndexOf("description") >= 0)
                    {
                        _description = (dr["description"] != DBNull.Value ? Convert.ToString(dr["description"]) : "");
                    }


                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Copies the nine data fields from another instance. Login, drOld and this instance's
        /// event subscribers are left untouched, and a null argument changes nothing.
        /// </summary>
        public void Populate(CAppVersionInfo Obj)
        {
            if (Obj != null)
            {
                try
                {
                    // AppVersionInfoId
                    _AppVersionInfoId = Obj.AppVersionInfoId;


                    // AppVersionInfoName
                    _AppVersionInfoName = Obj.AppVersionInfoName;


                    // urlSrc
                    _urlSrc = Obj.urlSrc;


                    // dirSrc
                    _dirSrc = Obj.dirSrc;


                    // fileName
                    _fileName = Obj.fileName;


                    // fileSize
                    _fileSize = Obj.fileSize;


                    // resetDownload
                    _resetDownload = Obj.resetDownload;


                    // lastUpdate
                    _lastUpdate = Obj.lastUpdate;


                    // description
                    _description = Obj.description;

                }
                catch
                {
                }
            }
        }


        #endregion

        #region Save/Delete
        //Save/Delete
        /// <summary>
        /// Lưu lại 1 AppVersionInfo
        /// </summary>
        /// <returns></returns>
        public override bool Save(TalraTix.Data.IProvider p)
        {
            // Runs EventSaving, then the data-access Save, then exactly one of EventSaved or
            // EventSaveError. The return value matches the data-access result. Exceptions from a
            // handler or from AccDBAppVersionInfo.Save are not caught here; they propagate after
            // the using block disposes the data-access object.
            using (AccDBAppVersionInfo dbAppVersionInfo = new AccDBAppVersionInfo())
            {
                if (EventSaving != null) EventSaving(this);
                if (dbAppVersionInfo.Save(p,this))
                {
                    if (EventSaved != null) EventSaved(this);
                    return true;
                }
                else
                {
                    if (EventSaveError != null) EventSaveError(this);
                    return false;
                }
            }
        }

        /// <summary>
        /// Xóa
        /// </summary>
        /// <returns></returns>
        public override bool Delete(TalraTix.Data.IProvider p)
        {
            // Same sequence as Save: EventDeleting, the data-access Delete, then EventDeleted or
            // EventDeleteError, with exceptions likewise propagating.
            using (AccDBAppVersionInfo dbAppVersionInfo = new AccDBAppVersionInfo())
            {
                if (EventDeleting != null) EventDeleting(this);
                if (dbAppVersionInfo.Delete(p,this))
                {
                    if (EventDeleted != null) EventDeleted(this);
                    return true;
                }
                else
                {
                    if (EventDeleteError != null) EventDeleteError(this);
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes to StartupPath\Download\ + dirSrc + fileName and returns true only when the
        /// synchronous DownloadFile finishes. The parts are joined as plain strings, so dirSrc
        /// needs a trailing separator: dirSrc "bin\" with "a.dll" gives Download\bin\a.dll, while
        /// "bin" gives Download\bina.dll. An empty fileName still creates the folder but returns
        /// false, and any exception yields false.
        /// </summary>
        public bool Download(string url)
        {
            try
            {
                WebClient fw = new WebClient();
                string downloadRoot = Application.StartupPath + @"\Download\";
                string dirPath = downloadRoot + dirSrc;
                // Stops before any directory is created when dirSrc resolves outside the Download
                // folder, for example "..\".
                if (!IsInFolder(downloadRoot, dirPath)) return false;
                if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);
                if (fileName != "")
                {
                    string filepath = downloadRoot + dirSrc + fileName;
                    // Checked again with the file name included, since the name can carry its own
                    // .. segments even after dirSrc has passed.
                    if (!IsInFolder(downloadRoot, filepath)) return false;
                    // The remote address is the base url, a slash and urlSrc, so base plus
                    // "v/a.dll" gives base/v/a.dll. An existing local file is overwritten.
                    fw.DownloadFile(url + "/" + urlSrc, filepath);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Normalises both paths with Path.GetFullPath, which resolves .. segments, and gives each
        /// a trailing separator before a case-insensitive prefix test. The separator keeps a
        /// sibling such as Download2 from matching Download, and the folder itself counts as
        /// inside. Example: C:\App\Download\..\x.dll becomes C:\App\x.dll\, which does not start
        /// with C:\App\Download\, so the result is false.
        /// </summary>
        private static bool IsInFolder(string folder, string path)
        {
            string sep = Path.DirectorySeparatorChar.ToString();
            string fullFolder = Path.GetFullPath(folder);
            if (!fullFolder.EndsWith(sep)) fullFolder += sep;
            string fullPath = Path.GetFullPath(path);
            if (!fullPath.EndsWith(sep)) fullPath += sep;
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        void fw_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        void fw_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        void fw_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Passes a WebClient progress notification on to DownloadProgressChanged subscribers,
        /// adding this object as the first argument.
        /// </summary>
        void fw_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (DownloadProgressChanged != null) DownloadProgressChanged(this,e);
        }

        /// <summary>
        /// Looks at StartupPath\ + dirSrc + fileName, and a missing file counts as new. Otherwise
        /// the file's last write time is compared with lastUpdate field by field down to the
        /// minute. 10:15:05 against 10:15:59 therefore counts as equal and gives false, while 10:15
        /// against 10:16 gives true.
        /// </summary>
        public bool CheckNew(DateTime t)
        {
            string filepath = Application.StartupPath + @"\" + dirSrc + fileName;
            if (!System.IO.File.Exists(filepath)) return true;
            DateTime t1 = System.IO.File.GetLastWriteTime(filepath);
            if ((t1.Year != lastUpdate.Year) || (t1.Month != lastUpdate.Month) || 
                (t1.Day != lastUpdate.Day) || (t1.Hour != lastUpdate.Hour) || 
                (t1.Minute != lastUpdate.Minute))
                    return true;
            return false;
             
        }

        /// <summary>
        /// A missing local file counts as new. Otherwise each element whose dirSrc and fileName
        /// equal this object's (case-sensitive) is compared with lastUpdate to the minute, and the
        /// first difference returns true. No match, or only equal matches, returns false. An
        /// element that is not a CAppVersionInfo makes the cast throw.
        /// </summary>
        public bool CheckNew(CCollection Collection)
        {
            string filepath = Application.StartupPath + @"\" + dirSrc + fileName;
            if (!System.IO.File.Exists(filepath)) return true;
            for (int i = 0; i < Collection.Count; i++)
            {
                CAppVersionInfo item = (CAppVersionInfo)Collection[i];
                if (item.dirSrc==dirSrc && item.fileName==fileName)
                {
                    DateTime t1 = item.lastUpdate;
                    if ((t1.Year != lastUpdate.Year) || (t1.Month != lastUpdate.Month) ||
                        (t1.Day != lastUpdate.Day) || (t1.Hour != lastUpdate.Hour) ||
                        (t1.Minute != lastUpdate.Minute))
                        return true;
                }
            }
            return false;

        }


        #region Properties
        #region AppVersionInfoId
        /// <summary>
        /// Each property setter returns early when the new value equals the stored one; no
        /// notification follows either way, so the check only skips a redundant write.
        /// </summary>
        public int AppVersionInfoId
        {
            get
            {
                return _AppVersionInfoId;
            }
            set
            {
                if (_AppVersionInfoId == value)
                    return;

                _AppVersionInfoId = value;
            }
        }
        #endregion
        #region AppVersionInfoName
        public string AppVersionInfoName
        {
            get
            {
                return _AppVersionInfoName;
            }
            set
            {
                if (_AppVersionInfoName == value)
                    return;

                _AppVersionInfoName = value;
            }
        }
        #endregion
        #region UrlSrc
        public string urlSrc
        {
            get
            {
                return _urlSrc;
            }
            set
            {
                if (_urlSrc == value)
                    return;

                _urlSrc = value;
            }
        }
        #endregion
        #region DirSrc
        public string dirSrc
        {
            get
            {
                return _dirSrc;
            }
            set
            {
                if (_dirSrc == value)
                    return;

                _dirSrc = value;
            }
        }
        #endregion
        #region FileName
        public string fileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                if (_fileName == value)
                    return;

                _fileName = value;
            }
        }
        #endregion
        #region FileSize
        public double fileSize
        {
            get
            {
                return _fileSize;
            }
            set
            {
                if (_fileSize == value)
                    return;

                _fileSize = value;
            }
        }
        #endregion
        #region ResetDownload
        public string resetDownload
        {
            get
            {
                return _resetDownload;
            }
            set
            {
                if (_resetDownload == value)
                    return;

                _resetDownload = value;
            }
        }
        #endregion
        #region LastUpdate
        /// <summary>
        /// DateTime equality compares ticks, so this setter treats values a millisecond apart as a
        /// change, unlike the minute-level test in CheckNew.
        /// </summary>
        public DateTime lastUpdate
        {
            get
            {
                return _lastUpdate;
            }
            set
            {
                if (_lastUpdate == value)
                    return;

                _lastUpdate = value;
            }
        }
        #endregion
        #region Description
        public string description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description == value)
                    return;

                _description = value;
            }
        }
        #endregion

        #endregion
    }
}
