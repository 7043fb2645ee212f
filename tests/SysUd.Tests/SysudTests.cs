/*
 * Runs sysud.exe with /l inside a copy of its own folder and checks what it leaves on disk. Files
 * staged under Temp replace the installed ones, Temp is removed, and the named application is
 * ended and started again. Staged files stay in place when a move fails or when no name follows
 * /l. sysud's output is never read, so every check looks at files or processes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SysUd.Tests
{
    // sysud.exe started as the updater starts it, in an install folder of its own.
    public class SysudTests
    {
        // A process name that nothing else on the machine carries (short enough for /proc's 15).
        static string UniqueName()
        {
            // Ten characters in all: sd followed by eight hex digits of a new GUID.
            return "sd" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Fact]
        public void AppliesTheStagedUpdateAndStartsTheApplicationAgain()
        {
            string name = UniqueName();
            string dir = Host.App("sysud.exe");
            // This copy of the test program, under the unique name, is what /l points sysud at.
            File.Copy(Path.Combine(Host.Bin, "SysUd.Tests.exe"), Path.Combine(dir, name + ".exe"));
            File.WriteAllText(dir + "/data.txt", "old");
            Host.Write(dir + "/Temp/data.txt", "new", Host.New);
            Host.Write(dir + "/Temp/sub/lib.txt", "lib", Host.New);

            Host.Run(dir + "/sysud.exe", "/l=" + name, null, true);

            Assert.Equal("new", File.ReadAllText(dir + "/data.txt"));
            Assert.Equal("lib", File.ReadAllText(dir + "/sub/lib.txt"));
            Assert.False(Directory.Exists(dir + "/Temp"));
            // Waits up to 20 seconds (100 tries of 200 ms) for the started file that marks the
            // restart.
            for (int i = 0; i < 100 && !File.Exists(dir + "/started"); i++) Thread.Sleep(200);
            Assert.True(File.Exists(dir + "/started"));
        }

        [Fact]
        public void AFailedMoveKeepsTheStagedFilesNotYetMoved()
        {
            string dir = Host.App("sysud.exe");
            // A folder standing where data.txt must go makes the move of that file fail.
            Directory.CreateDirectory(dir + "/data.txt");
            Host.Write(dir + "/Temp/data.txt", "new", Host.New);
            Host.Write(dir + "/Temp/sub/lib.txt", "lib", Host.New);

            // Answers the MessageBox that reports the failed move.
            using (Process ok = Process.Start("xdotool", "search --sync --onlyvisible --name ^OK$ mousemove --window %1 5 5 click 1"))
            {
                Host.Run(dir + "/sysud.exe", "/l=" + UniqueName(), null, true);
                // xdotool waits for a visible window named OK and clicks it; if no box ever
                // appeared it is still waiting, so it is killed.
                if (!ok.HasExited) ok.Kill();
            }

            Assert.Equal("lib", File.ReadAllText(dir + "/Temp/sub/lib.txt"));
        }

        [Fact]
        public void BareLLeavesTheStagedUpdateAsItWas()
        {
            string dir = Host.App("sysud.exe");
            File.WriteAllText(dir + "/data.txt", "old");
            Host.Write(dir + "/Temp/data.txt", "new", Host.New);

            // With /l and no =name, nothing under Temp is moved.
            Host.Run(dir + "/sysud.exe", "/l", null, true);

            Assert.Equal("old", File.ReadAllText(dir + "/data.txt"));
            Assert.Equal("new", File.ReadAllText(dir + "/Temp/data.txt"));
        }

        [Fact]
        public void EndsOnlyTheProcessNamedAsTheApplication()
        {
            string name = UniqueName();
            string dir = Host.App("sysud.exe");
            // Two copies of sleep are started, one under the exact name and one with an extra x,
            // so a name that merely begins the same way must not match.
            File.Copy("/bin/sleep", dir + "/" + name);
            File.Copy("/bin/sleep", dir + "/" + name + "x");
            Process exact = Process.Start(dir + "/" + name, "60");
            Process longer = Process.Start(dir + "/" + name + "x", "60");
            try
            {
                Host.Run(dir + "/sysud.exe", "/l=" + name, null, true);

                // The exact one has to end within 5 seconds while the longer name keeps running.
                Assert.True(exact.WaitForExit(5000));
                Assert.False(longer.HasExited);
            }
            finally
            {
                // Whatever is still running is killed so that no sleep outlives the test.
                if (!exact.HasExited) exact.Kill();
                if (!longer.HasExited) longer.Kill();
            }
        }
    }
}
