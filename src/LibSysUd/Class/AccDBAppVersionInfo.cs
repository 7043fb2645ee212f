/*
 * Stores the file-version manifest in the tblAppVersionInfo table through an OleDb provider and
 * copies it to AppVersionInfo.XML in the application folder. Most public methods open their own
 * connection from the login's connection string. Save, Delete and the collection loader work on a
 * provider the caller already opened. The lookup by folder and file name also builds the table
 * when it is missing: it creates the table, fills it by scanning the application folder with
 * UpdateAuto.Imports, exports it with SaveXML, and then repeats the lookup. Save matches rows by
 * the dirSrc and fileName pair, while GetClass and Delete match them by AppVersionInfoId.
 */
namespace LibSysUd.Class
{
    using System;
    using TalraTix.Class;
    using TalraTix.Data;
    using System.Windows.Forms;
    using System.Data;

    public class AccDBAppVersionInfo : AccDB
    {
        /// <summary>
        /// Binds the combo box to every row whose id is zero or more, sorted by name. A non-empty
        /// extName adds one extra row with id -1 after the sorted rows, so it shows last. The query
        /// filters out negative ids, so the -1 row cannot clash with a stored one.
        /// </summary>
        public override void FillComboBox(CLogin Login, ComboBox cmb, string extName)
        {
            IProvider p = new OleDb(Login.Connectionstring);
            if (p.Open())
            {
                string strQuery = "SELECT AppVersionInfoId, AppVersionInfoName";
                strQuery += " FROM  tblAppVersionInfo";
                strQuery += " WHERE (AppVersionInfoId >= 0)";
                strQuery += " ORDER BY AppVersionInfoName";
                DataTable dt = p.OpenTable(strQuery, "tblAppVersionInfo");
                if (dt != null)
                {
                    // An empty string means no extra entry; the caller passes "" rather than null
                    // to skip it.
                    if (extName != "")
                    {
                        DataRow dtrow = dt.NewRow();
                        dtrow["AppVersionInfoName"] = extName;
                        dtrow["AppVersionInfoId"] = "-1";
                        dt.Rows.Add(dtrow);
                    }
                    cmb.DataSource = dt;
                    cmb.DisplayMember = "AppVersionInfoName";
                    cmb.ValueMember = "AppVersionInfoId";
                    p.Close();
                }
            }
        }

        /// <summary>
        /// Writes the same filtered, name-ordered rows to AppVersionInfo.XML in the startup folder.
        /// UpdateAuto later reads this file as the local manifest.
        /// </summary>
        public static void SaveXML(CLogin Login)
        {
            IProvider p = new OleDb(Login.Connectionstring);
            if (p.Open())
            {
                string strQuery = "SELECT * ";
                strQuery += " FROM  tblAppVersionInfo";
                strQuery += " WHERE (AppVersionInfoId >= 0)";
                strQuery += " ORDER BY AppVersionInfoName";
                DataTable dt = p.OpenTable(strQuery, "tblAppVersionInfo");
                if (dt != null)
                {
                    DataSet ds = new DataSet();
                    ds.Tables.Add(dt);
                    // The DataSet supplies the XML wrapper. The table keeps the name
                    // tblAppVersionInfo as its element name.
                    ds.WriteXml(Application.StartupPath + "\\AppVersionInfo.XML");
                    p.Close();
                }
            }
        }

        ////** GetClass by ObjId */
        public override Class GetClass(CLogin Login, IProvider p, object ObjId)
        {
            string strsql = string.Empty;
            try
            {
                // Convert.ToInt32 turns ObjId into a number before it is joined into the SQL. An
                // id that cannot be converted throws here, the empty catch swallows it, and the
                // method returns null.
                strsql = "SELECT * FROM tblAppVersionInfo WHERE (AppVersionInfoId = " + Convert.ToInt32(ObjId) + ")";
                DataTable dt = p.OpenTable(strsql, "tblAppVersionInfo");
                if (dt != null)
                {
                    if (dt.Rows.Count > 0) return new CAppVersionInfo(Login, p, dt.Rows[0]);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns true when the table already exists or the CREATE succeeds, and false only when
        /// the CREATE fails. The column types and collation are SQL Server syntax.
        /// </summary>
        private static bool InitTable(IProvider p)
        {
            // Existence is tested by the table name's presence in the sysobjects catalog.
            if (!p.CheckKey("name", "sysobjects", "tblAppVersionInfo", null))
            {
                string strQuery = "CREATE TABLE [tblAppVersionInfo] (";
                strQuery += "[AppVersionInfoId][int] NOT NULL, ";
                strQuery += "[AppVersionInfoName][nvarchar] (255) COLLATE SQL_Latin1_General_CP1_CI_AS NULL, ";
                strQuery += "[urlSrc][nvarchar] (255) COLLATE SQL_Latin1_General_CP1_CI_AS NULL, ";
                strQuery += "[dirSrc][nvarchar] (255) COLLATE SQL_Latin1_General_CP1_CI_AS NULL, ";
                strQuery += "[fileName][nvarchar] (255) COLLATE SQL_Latin1_General_CP1_CI_AS NULL, ";
                strQuery += "[fileSize][numeric](18, 0) NULL, ";
                strQuery += "[resetDownload][nvarchar] (5) COLLATE SQL_Latin1_General_CP1_CI_AS NULL, ";
                strQuery += "[lastUpdate][datetime] NULL, ";
                strQuery += "[description][nvarchar] (255) COLLATE SQL_Latin1_General_CP1_CI_AS NULL";
                strQuery += " CONSTRAINT PK_tblAppVersionInfo PRIMARY KEY (AppVersionInfoId)) ON [PRIMARY]";
                if (!p.ExecuteNonQuery(strQuery))
                    return false;
            }
            return true;
        }

        ////** GetClass by dirSrc and FileName */
        public Class GetClass(CLogin Login, string dirSrc, string FileName)
        {
            try
            {
                IProvider p = new OleDb(Login.Connectionstring);
                if (p.Open())
                {
                    // First use against a fresh database: the table is created inside a
                    // transaction, committed, and the connection is closed before seeding.
                    if (!p.CheckKey("name", "sysobjects", "tblAppVersionInfo", null))
                    {
                        p.OpenTransaction();
                        if (InitTable(p))
                        {
                            p.CloseTransaction();
                            p.Close();

                            // Seeds the table by scanning the startup folder recursively.
                            // Application.ProductName is the dirDay part of every urlSrc, and "/"
                            // is the root dirSrc. SaveXML then exports the seeded rows.
                            UpdateAuto.Imports(Application.ProductName, Login, Application.StartupPath, "/");
                            SaveXML(Login);
                            // The table now exists, so this recursive call skips the creation
                            // branch and goes straight to the lookup.
                            return GetClass(Login, dirSrc, FileName);
                        }
                        else
                        {
                            p.Rollback();
                            p.Close();
                        }
                    }
                    // Single quotes are doubled so that names containing an apostrophe stay inside
                    // the SQL literal. A null name is treated as an empty string.
                    string strsql = "SELECT * FROM tblAppVersionInfo WHERE (dirSrc ='" + (dirSrc ?? "").Replace("'", "''") + "')";
                    strsql = strsql + "AND (FileName ='" + (FileName ?? "").Replace("'", "''") + "')";
                    DataTable dt = p.OpenTable(strsql, "tblAppVersionInfo");
                    if (dt != null)
                    {
                        if (dt.Rows.Count > 0) return new CAppVersionInfo(Login, p, dt.Rows[0]);
                    }
                    p.Close();
                }
            }
            catch { }
            return null;
        }
        ////** Save */
        public override bool Save(IProvider p, Class obj)
        {
            CAppVersionInfo info = (CAppVersionInfo)obj;
            string strsql = "SELECT * FROM tblAppVersionInfo WHERE (dirSrc ='" + (info.dirSrc ?? "").Replace("'", "''") + "')";
            strsql = strsql + "AND (FileName ='" + (info.fileName ?? "").Replace("'", "''") + "')";
            DataTable dt = p.OpenTable(strsql, "tblAppVersionInfo");
            if (dt != null)
            {
                DataRow dr = null;
                // Only exactly one match is updated in place. Zero matches, and also duplicates,
                // take the else branch and add a new row.
                if (dt.Rows.Count == 1)
                {
                    dr = dt.Rows[0];
                }
                else
                {
                    // A new id is taken from InitIDKey before the row is added, and it is also
                    // written back to the object so the caller sees it.
                    info.AppVersionInfoId = Convert.ToInt32(p.InitIDKey("AppVersionInfoId", "tblAppVersionInfo", null));
                    dr = dt.NewRow();
                    dt.Rows.Add(dr);
                }

                dr["AppVersionInfoId"] = info.AppVersionInfoId;
                dr["AppVersionInfoName"] = info.AppVersionInfoName;
                dr["urlSrc"] = info.urlSrc;
                dr["dirSrc"] = info.dirSrc;
                dr["fileName"] = info.fileName;
                dr["fileSize"] = info.fileSize;
                dr["resetDownload"] = info.resetDownload;
                dr["lastUpdate"] = info.lastUpdate;
                dr["description"] = info.description;
                // UpdateTable decides between insert and update from each row's state, so the new
                // row and the edited row go through the same call.
                if (!p.UpdateTable("tblAppVersionInfo", dt))
                    return false;
                else
                    return true;
            }
            else return false;
        }

        ////** Delete */
        public override bool Delete(IProvider p, Class obj)
        {
            // Deletes by id only; dirSrc and fileName play no part here.
            return p.ExecuteNonQuery("DELETE FROM tblAppVersionInfo WHERE AppVersionInfoId =" + ((CAppVersionInfo)obj).AppVersionInfoId);
        }

        ////** GetCollection */
        public override void GetCollection(CLogin Login, IProvider p, CCollection Collection)
        {
            string strsql = string.Empty;
            // Unlike FillComboBox and SaveXML, this query has no id filter, so negative ids are
            // included.
            strsql = "SELECT * FROM tblAppVersionInfo ORDER BY AppVersionInfoName";
            DataTable dt = p.OpenTable(strsql, "tblAppVersionInfo");
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    CAppVersionInfo obj = new CAppVersionInfo(Login, p, dr);
                    obj.Login = Login;
                    Collection.Add(obj);
                }
            }
        }

        /// <summary>
        /// Loading children of a parent object has no meaning for this table, so the override does
        /// nothing.
        /// </summary>
        public override void GetCollection(IProvider p, Class obj, CCollection Collection)
        {
        }
    }
}
