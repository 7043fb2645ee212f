/*
 * Provides the same IProvider operations as the SqlClient wrapper over a single OleDbConnection
 * and an optional OleDbTransaction. Open creates the connection and OpenTransaction starts a
 * transaction on it. ExecuteNonQuery, OpenTable and UpdateTable bind their commands to that
 * transaction while it is live. CloseTransaction commits, Rollback undoes, and Close or Dispose
 * closes the connection. Only Open and OpenTransaction catch exceptions; other database errors
 * reach the caller, and nothing is logged. InitIDKey and CheckKey combine a query with a scan of
 * pending rows in a DataTable to pick the next id or detect an existing key.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Data;

namespace TalraTix.Data 
{
    [Serializable()]
    public class OleDb : IProvider, IDisposable
    {
        public string ConnectionString 
        {
            set {
                _connectionString = value;
            }
            get {
                return _connectionString;
            }
        }

        /// <summary>
        /// Setting Conn bypasses Open; the other members only check that it is non-null and Open.
        /// </summary>
        public OleDbConnection Conn
        {
            set {
                _conn = value;
            }
            get {
                return _conn;
            }
        }
        /// <summary>
        /// As in MsSql, a transaction whose Connection is null is treated as finished, so it is
        /// neither attached to commands nor committed.
        /// </summary>
        public OleDbTransaction dbTrans
        {
            set
            {
                _dbTrans = value;
            }
            get
            {
                return _dbTrans;
            }
        }
        #region (Variable)

        public bool ShowErrorMsg = true;
        private string _connectionString = "";
        private OleDbConnection _conn=null;
        private OleDbTransaction _dbTrans = null;
        #endregion

        #region (Constructor)

        /// <summary>
        /// Stores the string only; Open creates the connection.
        /// </summary>
        public OleDb(string ConnectionString) {
            this.ConnectionString = ConnectionString;
        }
        public OleDb(string ConnectionString,bool ShowErrorMsg) {
            this.ShowErrorMsg = ShowErrorMsg;
            this.ConnectionString = ConnectionString;
        }
        #endregion

        #region (Support)
        // Flag: Has Dispose already been called?
        bool disposed = false;

        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources used by this object.
            Dispose(true);

            // Tell the garbage collector not to run a finalizer for this object.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the object finalizer and should not reference
        // other objects. Only unmanaged resources can be disposed.
        internal void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    Close();
                }
                // Note disposing has been done.
                disposed = true;
            }
        }
        #endregion

        #region (Open/Close)
        /// <summary>
        /// Same flow as MsSql.Open, but a failure only returns false and nothing is logged.
        /// </summary>
        public bool Open()
        {
            if ((ConnectionString == null) || (ConnectionString == "")) return false;

            try
            {
                Close();
                Conn = new OleDbConnection(ConnectionString);
                Conn.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Closes and disposes only an Open connection; Conn keeps the disposed reference
        /// afterwards.
        /// </summary>
        public void Close()
        {
            if ((Conn != null) && (Conn.State.Equals(ConnectionState.Open)))
            {
                Conn.Close();
                Conn.Dispose();
            }
        }
        #endregion

        #region (OpenTransaction/CloseTransaction/ExecuteNonQuery)
        /// <summary>
        /// Reuses a live transaction, otherwise starts one with the provider's default isolation
        /// level. A null or closed Conn makes this throw, which returns false.
        /// </summary>
        public bool OpenTransaction()
        {
            try
            {
                if ((dbTrans == null) || (dbTrans.Connection == null))
                {
                    dbTrans = Conn.BeginTransaction();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true whenever it returns at all. A failing Commit throws to the caller, and no
        /// rollback is attempted here.
        /// </summary>
        public bool CloseTransaction()
        {
            if ((dbTrans != null) && (dbTrans.Connection != null)) dbTrans.Commit();
            return true;
        }
        /// <summary>
        /// Same shape as CloseTransaction: true unless Rollback throws, in which case the exception
        /// propagates.
        /// </summary>
        public bool Rollback()
        {
            if ((dbTrans != null) && (dbTrans.Connection != null)) dbTrans.Rollback();
            return true;
        }
        /// <summary>
        /// Runs on the open connection, inside the live transaction if there is one, with a fixed
        /// 60-second timeout. The finally block disposes the command whether or not execution
        /// throws, and the exception then reaches the caller. False comes only from a connection
        /// that is not open.
        /// </summary>
        public bool ExecuteNonQuery(string strQuery)
        {
          
            if ((Conn != null) && (Conn.State == System.Data.ConnectionState.Open))
            {
                OleDbCommand cmd = null;
                if ((dbTrans != null) && (dbTrans.Connection != null))
                    cmd = new OleDbCommand(strQuery, Conn, dbTrans);
                else
                    cmd = new OleDbCommand(strQuery, Conn);
                cmd.Connection = Conn;
                cmd.CommandTimeout = 60;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Same as the one-argument overload, using the caller's timeout in seconds instead of 60.
        /// </summary>
        public bool ExecuteNonQuery(string strQuery, int timeout)
        {
            if ((Conn != null) && (Conn.State == System.Data.ConnectionState.Open))
            {
                OleDbCommand cmd = null;
                if ((dbTrans != null) && (dbTrans.Connection != null))
                    cmd = new OleDbCommand(strQuery, Conn, dbTrans);
                else
                    cmd = new OleDbCommand(strQuery, Conn);
                cmd.Connection = Conn;
                cmd.CommandTimeout = timeout;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Fills a DataTable named dsTableName, or returns null when the connection is not open.
        /// The 60-second timeout is set only on the transaction path; otherwise the command keeps
        /// its default. Fill exceptions propagate to the caller.
        /// </summary>
        public DataTable OpenTable(string strSQL, string dsTableName)
        {
            
            if ((Conn != null) && (Conn.State == ConnectionState.Open))
            {
                DataTable tbl = new DataTable(dsTableName);
                OleDbDataAdapter dbAdapter = new OleDbDataAdapter();
                if ((dbTrans != null) && (dbTrans.Connection != null))
                {
                    dbAdapter.SelectCommand = new OleDbCommand(strSQL, Conn, dbTrans);
                    dbAdapter.SelectCommand.CommandTimeout = 60;
                }
                else
                    dbAdapter.SelectCommand = new OleDbCommand(strSQL, Conn);
                dbAdapter.Fill(tbl);

                // The returned table does not depend on the adapter, so disposing it here leaves
                // the data usable.
                if (dbAdapter != null) dbAdapter.Dispose();
                return tbl;
            }
            else return null;
        }
        /// <summary>
        /// Cập nhật lại DB
        /// </summary>
        /// -Tham số thứ 2: Dữ liệu cập nhật
        /// -Trả về giá trị trạng thái cập nhật
        public bool UpdateTable(string dbTableName, DataTable dt)
        {
            
            // Same guards as MsSql.UpdateTable: null or row-less tables give false and unchanged
            // ones true. Here Update failures propagate, and AcceptChanges runs only after Update
            // completes.
            if ((dt == null) || (dt.Rows.Count == 0)) return false;
            if (dt.GetChanges() == null) return true;
            if ((Conn != null) && (Conn.State == System.Data.ConnectionState.Open))
            {
                string strSQL = "SELECT * FROM " + dbTableName;
                OleDbDataAdapter dbAdapter = new OleDbDataAdapter();
                if ((dbTrans != null) && (dbTrans.Connection != null))
                {
                    dbAdapter.SelectCommand = new OleDbCommand(strSQL, Conn, dbTrans);
                    dbAdapter.SelectCommand.CommandTimeout = 60;
                }
                else
                {
                    dbAdapter.SelectCommand = new OleDbCommand(strSQL, Conn);
                }
                // The builder reads the SELECT * metadata to generate the INSERT, UPDATE and
                // DELETE commands that Update uses; updates and deletes need a primary key.
                OleDbCommandBuilder dbCmdBuilder = new OleDbCommandBuilder(dbAdapter);
                dbAdapter.Update(dt);
                if (dbCmdBuilder != null) dbCmdBuilder.Dispose();
                if (dbAdapter != null) dbAdapter.Dispose();
                dt.AcceptChanges();
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Same computation as MsSql.InitIDKey: one more than the larger of the column MAX and
        /// dtIn's non-deleted Field values, after cutting text at the first dot.
        /// </summary>
        public int InitIDKey(string Field, string Tables, DataTable dtIn)
        {
            string sSQL = "SELECT Max(" + Field + ") AS ID FROM " + Tables;
            DataTable tbl = OpenTable(sSQL, Tables);
            string strID = "";
            if ((tbl != null) && (tbl.Rows.Count > 0))
            {
                strID = tbl.Rows[0]["ID"].ToString();
                if (strID.IndexOf(".") > 0) strID = strID.Substring(0, strID.IndexOf("."));
            }
            else
            {
                if (tbl != null) strID = "0";
            }

            if (dtIn != null)
            {
                foreach (DataRow dr in dtIn.Rows)
                {
                    if (dr.RowState != DataRowState.Deleted)
                    {
                        string s = dr[Field].ToString();
                        if (s.IndexOf(".") > 0) s = s.Substring(0, s.IndexOf("."));
                        if (Convert.ToInt32(strID == "" ? "0" : strID) < Convert.ToInt32(s == "" ? "0" : s)) strID = s;
                    }
                }
            }
            int r=Convert.ToInt32(strID==""?"0":strID) + 1;
            // Clamps negatives to 0. A MAX of -5 gives -4 and then 0, and a MAX of Int32.MaxValue
            // wraps to Int32.MinValue on the unchecked +1 and also becomes 0.
            return r < 0 ? 0 : r;
        }
        /// <summary>
        /// Same colon-separated key check as MsSql.CheckKey. Errors from OpenTable, such as an
        /// unknown column name, propagate rather than giving false.
        /// </summary>
        public bool CheckKey(string sField, string sTable, string skeyvalue, DataTable dtIn)
        {
            string[] a1 = sField.Split(':');
            string[] a2 = skeyvalue.Split(':');
            string sSQL = "SELECT " + a1[0] + " AS ID FROM " + sTable;
            sSQL += " WHERE (" + a1[0] + " = '" + a2[0].Replace("'", "''") + "')";

            if (a1.Length > 1)
            {
                for (int i = 1; i < a1.Length; i++)
                {
                    sSQL += "AND (" + a1[i] + " = '" + a2[i].Replace("'", "''") + "')";
                }
            }
            DataTable tbl = OpenTable(sSQL, sTable);
            if ((tbl != null) && (tbl.Rows.Count > 0)) return true;
            else if (dtIn != null)
            {
                foreach (DataRow dr in dtIn.Rows)
                {
                    if (dr.RowState != DataRowState.Deleted)
                    {
                        bool found = true;
                        for (int i = 0; i < a1.Length; i++)
                        {
                            string s = dr[a1[i]].ToString();
                            if (!s.Equals(a2[i])) found = false;
                        }
                        if (found) return true;
                    }
                }
                return false;
            }
            else return false;
        }
        #endregion
    }

    
}
