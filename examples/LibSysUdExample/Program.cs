/*
 * Depending on its arguments, Main either publishes an update site from an application folder into
 * a site folder, or checks the given URL for an update and applies it, or prints usage when
 * neither argument shape matches.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using LibSysUd.Class;

namespace LibSysUdExample
{
    // An application that updates itself with LibSysUd.
    static class Program
    {
        static void Main(string[] args)
        {
            UpdateAuto update = new UpdateAuto();
            if (args.Length == 3 && args[0] == "publish")
            {
                update.InitXMLConfig(args[1], args[2]);
            }
            else if (args.Length == 1)
            {
                update.EventDownloading += Console.WriteLine;
                // sysud.exe, given /l=LibSysUdExample, ends that process, moves the files staged
                // under Temp over the install folder and starts LibSysUdExample.exe again.
                update.EventNewVersion += obj => Process.Start(Application.StartupPath + "\\sysud.exe", "/l=LibSysUdExample");
                update.AutoUpdate("LibSysUdExample", args[0]);
            }
            else
            {
                Console.WriteLine("LibSysUdExample publish <appDir>/ <siteDir>/   publish an update site");
                Console.WriteLine("LibSysUdExample <url>                         stage an update from it and apply it");
            }
        }
    }
}
