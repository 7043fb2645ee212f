/*
 * Database provider used by the accessors: connection, transaction and commands, plus table load,
 * update, new-id and key-existence helpers.
 */
using System;
using System.Data;

namespace TalraTix.Data
{
    public interface IProvider : IDisposable
    {
        bool Open();
        void Close();

        bool OpenTransaction();
        bool CloseTransaction();
        bool Rollback();

        bool ExecuteNonQuery(string strQuery);
        DataTable OpenTable(string strSQL, string dsTableName);
        bool UpdateTable(string dbTableName, DataTable dt);
        int InitIDKey(string Field, string Tables,DataTable dtIn);
        bool CheckKey(string sField, string sTable, string skeyvalue, DataTable dtI);
    }
}
