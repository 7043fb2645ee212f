using System;
using System.Data;
using System.Diagnostics;
using System.IO;

namespace SysUd.Tests
{
    // Folders and child processes for the tests: jobs that work beside their program run in a
    // folder of their own, under mono, never in the test host.
    static class Host
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly DateTime Old = new DateTime(2026, 1, 1, 10, 0, 0);
        public static readonly DateTime New = new DateTime(2026, 6, 1, 10, 0, 0);

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sysud-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A folder holding the built files named, copied from the test's own output.
        public static string App(params string[] files)
        {
            string dir = NewDir();
            foreach (string f in files) File.Copy(Path.Combine(Bin, f), Path.Combine(dir, f));
            return dir;
        }

        // A folder holding Child.cs's program and the libraries it runs on.
        public static string ChildApp()
        {
            return App("SysUd.Tests.exe", "LibSysUd.dll", "TalraTix.dll");
        }

        public static string Write(string path, string text, DateTime date)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            File.SetLastWriteTime(path, date);
            return path;
        }

        // Runs a program under mono in workDir (its own folder when null) and returns what it printed.
        public static string Run(string exe, string args, string workDir = null, bool display = false)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.WorkingDirectory = workDir ?? Path.GetDirectoryName(exe);
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (!display) psi.EnvironmentVariables.Remove("DISPLAY");
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        public static string RunChild(string app, string args, string workDir = null, bool display = false)
        {
            return Run(Path.Combine(app, "SysUd.Tests.exe"), args, workDir, display);
        }

        public static DataTable Manifest(string dir)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(Path.Combine(dir, "AppVersionInfo.XML"));
            return ds.Tables[0];
        }

        public static DataRow Row(DataTable manifest, string fileName)
        {
            return manifest.Select("fileName = '" + fileName + "'")[0];
        }
    }
}
