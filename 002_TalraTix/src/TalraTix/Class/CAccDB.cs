using TalraTix.Connect;
using TalraTix.Controls;
using TalraTix.Data;
using TalraTix.Forms;
using TalraTix.Function;
using System.Windows.Forms;

namespace TalraTix.Class
{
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
}
