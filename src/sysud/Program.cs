/*
 * Applies a staged update: it reads an application name from a "/l=name" argument and ends that
 * application's processes plus any whose name contains "uRestaurant". After a pause,
 * Updateversion_Load uses the recursive MoveData to move every file under the Temp folder beside
 * the executable into the matching place in that folder. It then removes Temp and starts the named
 * executable again. AppName, set once in Main, drives both the process matching and the relaunch.
 */
using System;
using System.IO;
using System.Net.Cache;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;


namespace sysud.sysud
{
    static class Program
    {
        /// <summary>
        /// Stays empty unless a "/l=name" argument is given, and empty turns off both the kill by
        /// name and the whole update step.
        /// </summary>
        static string AppName = "";
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {

                foreach (string s in Environment.GetCommandLineArgs())
                {
                    // Only arguments shaped "/l=name" set AppName; a bare "/l" leaves it empty.
                    if (s.Split('=')[0].ToLower().Equals("/l") && s.Split('=').Length > 1)
                    {
                        // With several "/l=" arguments the last one wins, and text after a second
                        // '=' is dropped.
                        AppName = s.Split('=')[1];
                    }
                }

                Process[] ps = Process.GetProcesses();
                for (int i = 0; i < ps.Length; i++)
                {
                    // A process that has exited or cannot be ended is passed over; the staged update stays.
                    try
                    {
                        // Only the process of AppName.exe itself is ended, whatever the case of its name.
                        if ((AppName != "") && ps[i].ProcessName.Equals(AppName, StringComparison.OrdinalIgnoreCase))
                        {
                            ps[i].Kill();
                        }

                        // Unlike the name check above, this ends any process whose name merely
                        // contains "uRestaurant", case-sensitively, even without /l.
                        if ((ps[i].ProcessName.IndexOf("uRestaurant") >= 0))
                        {
                            ps[i].Kill();
                        }
                    }
                    catch (Exception) { }
                }

            }
            catch (Exception)
            {
                // If reading arguments or listing processes throws, the staged files are thrown
                // away instead of applied.
                if (Directory.Exists(Application.StartupPath + "\\Temp"))
                {
                    Directory.Delete(Application.StartupPath + "\\Temp", true);
                }
            }
            // Kill returns before the process has exited, so this pause gives ended processes time
            // to release files that are about to be replaced.
            Thread.Sleep(5000);
            if (AppName != "")
                Updateversion_Load();
        }

        private static void MoveData(string path)
        {
            string[] file = Directory.GetFiles(path);
            // Only the staging folder is mapped onto the install folder.
            int temp = (Application.StartupPath + "\\Temp").Length;
            // Example: with StartupPath C:\App, temp is 11, so C:\App\Temp\bin maps to C:\App\bin.
            string newpath = Application.StartupPath + path.Substring(temp);
            if (!Directory.Exists(newpath))
            {
                Directory.CreateDirectory(newpath);
            }
            for (int i = 0; i < file.Length; i++)
            {
                string name = Application.StartupPath + file[i].Substring(temp);
                // File.Move does not overwrite, so an existing target is deleted first.
                if (File.Exists(name))
                    File.Delete(name);
                File.Move(file[i], name);
            }
            string[] dire = Directory.GetDirectories(path);
            // The files of each folder are moved before its subfolders are walked, depth first.
            for (int j = 0; j < dire.Length; j++)
            {
                MoveData(dire[j]);
            }
        }

        private static void Updateversion_Load()
        {
            try
            {
                if (Directory.Exists(Application.StartupPath + "\\Temp"))
                {
                    MoveData(Application.StartupPath + "\\Temp");
                    // Reached only after every file has been moved, so the tree deleted here holds
                    // only empty folders.
                    Directory.Delete(Application.StartupPath + "\\Temp", true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // Only an emptied tree is removed: staged files that were not moved stay for the next run.
                if (Directory.Exists(Application.StartupPath + "\\Temp") && Directory.GetFiles(Application.StartupPath + "\\Temp", "*", SearchOption.AllDirectories).Length == 0)
                {
                    Directory.Delete(Application.StartupPath + "\\Temp", true);
                }
            }

            try
            {
                // The relaunch runs even when the move failed, starting whatever executable is in
                // place.
                if (File.Exists(Application.StartupPath + "\\" + AppName + ".exe"))
                    Process.Start(Application.StartupPath + "\\" + AppName + ".exe");//启动程序
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            Application.Exit();
        }
    }
}
