/*
 * Tests copy this program into a folder of their own and run it there. With no arguments it only
 * leaves a "started" file beside itself, which marks that it was launched again the way sysud.exe
 * relaunches an application. With arguments, Run opens a login on versions.db beside the program,
 * picks one LibSysUd call by the first argument, and prints the result so the test can read it
 * from standard output.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using LibSysUd.Class;
using TalraTix.Class;

namespace SysUd.Tests
{
    // The program that the tests copy into a folder of their own: it runs one job there, as an
    // application that uses LibSysUd would, with its database in versions.db beside it.
    static class Child
    {
        static void Main(string[] args)
        {
            // Started with no arguments, as sysud.exe starts the application again.
            if (args.Length == 0) File.WriteAllText(Application.StartupPath + "/started", "");
            else Run(args);
        }

        static void Run(string[] a)
        {
            CLogin Login = new CLogin("Data Source=" + Application.StartupPath + "/versions.db");
            UpdateAuto update = new UpdateAuto();
            // Printing a marker lets a test see in the output that a new version was reported.
            update.EventNewVersion += obj => Console.WriteLine("EventNewVersion");
            // An unknown job name matches no case and prints nothing, and a job given too few
            // arguments throws IndexOutOfRangeException.
            switch (a[0])
            {
                case "TestConnect": Console.WriteLine(UpdateAuto.TestConnect(a[1])); break;
                case "CheckUpdate": Console.WriteLine(UpdateAuto.CheckUpdate(Login, a[1])); break;
                case "AutoUpdate": update.AutoUpdate(a[1], a[2]); break;
                case "Update": update.Update(a[1], Login, a[2]); break;
                case "AutoUpdateLogin": update.AutoUpdate(a[1], Login, a[2]); break;
                case "AutoImport": UpdateAuto.AutoImport(a[1], a[2]); break;
                case "Imports": UpdateAuto.Imports(a[1], Login, Application.StartupPath, "/"); break;
                case "SaveXML": AccDBAppVersionInfo.SaveXML(Login); break;
                case "GetClass":
                    CAppVersionInfo obj = (CAppVersionInfo)new AccDBAppVersionInfo().GetClass(Login, a[1], a[2]);
                    Console.WriteLine(obj == null ? "null" : obj.fileName);
                    break;
                case "FillComboBox":
                    ComboBox cmb = new ComboBox();
                    // The combo box is never placed on a form, so it is given a BindingContext
                    // here so that binding can fill its Items.
                    cmb.BindingContext = new BindingContext();
                    new AccDBAppVersionInfo().FillComboBox(Login, cmb, a[1]);
                    // Each item is a DataRowView, printed as value=text by the member names that
                    // FillComboBox set.
                    foreach (DataRowView row in cmb.Items)
                        Console.WriteLine(row[cmb.ValueMember] + "=" + row[cmb.DisplayMember]);
                    break;
            }
        }
    }
}
