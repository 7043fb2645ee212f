/*
 * Serves as the base for stored records. The parameterless Save opens an OleDb provider from
 * Login's connection string, runs the subclass's Save on it and closes it again, and returns false
 * without calling the subclass when the provider will not open.
 */
using TalraTix.Data;

namespace TalraTix.Class
{
    public abstract class Class
    {
        private CLogin _login = null;

        public CLogin Login
        {
            set {
                _login = value;
            }
            get {
                return _login;
            }
        }

        public bool Save()
        {
            IProvider p = new OleDb(Login.Connectionstring);
            if (p.Open())
            {
                bool res = Save(p);
                p.Close();
                return res;
            }
            return false;
        }
        public abstract bool Save(IProvider p);
        public abstract bool Delete(IProvider p);
    }
}
