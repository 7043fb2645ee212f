/*
 * Declares the database-type enum, a data-access interface, and the abstract AccDB base for table
 * accessors. Subclasses implement the provider-taking operations. AccDB adds a GetClass overload
 * that opens its own OleDb connection from the login, delegates to the subclass, and closes the
 * connection again.
 */
using System;
using TalraTix.Data;
using System.Windows.Forms;

namespace TalraTix.Class
{
    /// <summary>
    /// Numeric values run from 0 to 4 in declaration order.
    /// </summary>
    public enum DbTools
    {
        MsExel = 0,
        MsMdb = 1,
        MsSql = 2,
        MsOleDb = 3,
        MsOracle = 4
    }
    public interface IAccDB
    {
        void FillComboBox(CLogin Login, ComboBox cmb, string extName);
        Class GetClass(CLogin Login, object ObjId);
        Class GetClass(IProvider p, object ObjId);
        bool Save(Class obj);
        bool Save(IProvider p, Class obj);
        bool Delete(Class obj);
        bool Delete(IProvider p, Class obj);
        CCollection GetCollection(CLogin Login, IProvider p);
        CCollection GetCollection(CLogin Login);
        
        void GetCollection(CLogin Login, IProvider p, CCollection Collection);
        void GetCollection(CLogin Login, CCollection Collection);
        void GetCollection(Class obj,CCollection Collection);
        void GetCollection(IProvider p, Class obj, CCollection Collection);
    }

    public abstract class AccDB : IDisposable
    {
        public abstract void FillComboBox(CLogin Login, ComboBox cmb, string extName);
        public abstract Class GetClass(CLogin Login, IProvider p, object ObjId);
        public abstract bool Save(IProvider p, Class obj);
        public abstract bool Delete(IProvider p, Class obj);
        public abstract void GetCollection(CLogin Login, IProvider p, CCollection Collection);
        public abstract void GetCollection(IProvider p, Class obj, CCollection Collection);

        /// <summary>
        /// Returns null when the connection cannot be opened. It otherwise returns whatever the
        /// subclass overload returns, which may also be null.
        /// </summary>
        public Class GetClass(CLogin Login, object ObjId)
        {
            IProvider p = new OleDb(Login.Connectionstring);
            if (p.Open())
            {
                Class obj = GetClass(Login, p, ObjId);
                p.Close();
                return obj;
            }
            return null;
        }

        /// <summary>
        /// Empty: connections are opened and closed inside each call, so no resources are held
        /// between calls.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
