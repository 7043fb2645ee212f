/*
 * Carries the connection string that Class.Save passes to a new OleDb provider; the constructor
 * stores it through the property, which does no checks.
 */
namespace TalraTix.Class
{
    public class CLogin
    {
        private string _connectionstring = "";

        public CLogin(string Connectionstring)
        {
            this.Connectionstring = Connectionstring;
        }

        public string Connectionstring
        {
            set {
                _connectionstring = value;
            }
            get {
                return _connectionstring;
            }
        }
    }
}
