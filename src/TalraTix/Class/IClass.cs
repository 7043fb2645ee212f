/*
 * Operations that a business object provides on itself: saving, deleting, printing and print
 * preview.
 */
using TalraTix.Data;
using System.Windows.Forms;

namespace TalraTix.Class
{
    public interface IClass
    {
        bool Save();
        bool Save(IProvider p);
        bool Delete();
        bool Delete(IProvider p);
        bool Print();
        Form PrintPreview();
    }
}
