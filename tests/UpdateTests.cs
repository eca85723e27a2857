/*
 * Tests the update logic at three levels: comparing a server file list with a local one, running
 * one polling pass that replaces the updater executable, and running the updater process so that
 * it copies a new file and restarts the tray program. The two end-to-end tests serve a temporary
 * folder with Python's http.server on a free port. They then rewrite the localhost:8000 address in
 * the lists to that port and restore or delete what they changed in finally blocks. The last test
 * needs mono and Linux /proc.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AuToUpdate;
using MainUpdate = SynAndDBTransfer.UpdateAuto.MainUpdate;
using Xunit;

namespace Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// files holds name and version in turns, and each pair becomes one File element.
        /// </summary>
        static string List(string url, params string[] files)
        {
            string xml = "<AutoUpdater><Url>" + url + "</Url><Application applicationId=\"AuToUpdate\"><Version>1</Version></Application><Files>";
            for (int i = 0; i < files.Length; i += 2)
                xml += "<File Name=\"" + files[i] + "\" Ver=\"" + files[i + 1] + "\" />";
            return xml + "</Files></AutoUpdater>";
        }

        [Fact]
        public void CheckForUpdateListsNewAndNewerFilesOnly()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "syn-tests-check")).FullName;
            // The server has a.exe at 1.0.10 and the local copy has it at 1.0.9, so the test
            // expects a part-by-part numeric comparison, because "1.0.10" sorts below "1.0.9" as a
            // string. b.dll is missing locally, c.dll is equal and d.dll is newer locally, which
            // leaves 2 files to update.
            File.WriteAllText(Path.Combine(dir, "server.xml"), List("x", "a.exe", "1.0.10", "b.dll", "1.0.0", "c.dll", "2.0.0", "d.dll", "1.0.0"));
            File.WriteAllText(Path.Combine(dir, "local.xml"), List("x", "a.exe", "1.0.9", "c.dll", "2.0.0", "d.dll", "1.1.0"));
            Hashtable files;
            int count = new AppUpdater().CheckForUpdate(Path.Combine(dir, "server.xml"), Path.Combine(dir, "local.xml"), out files);
            Assert.Equal(2, count);
            // The result is keyed by position, and each value is a string array whose first
            // element is the file name.
            Assert.Equal("a.exe", ((string[])files[0])[0]);
            Assert.Equal("b.dll", ((string[])files[1])[0]);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void APollingPassReplacesTheUpdaterWithTheServersNewerOne()
        {
            string server = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "syn-tests-server")).FullName;
            int port = Hosts.FreePort();
            string local = Path.Combine(Hosts.Bin, "UpdateAuto.xml"), updater = Path.Combine(Hosts.Bin, "AuToUpdate.exe");
            // This test changes the shared files in the build output, so their original contents
            // are saved for the finally block.
            string oldList = File.ReadAllText(local);
            byte[] oldUpdater = File.ReadAllBytes(updater);
            File.WriteAllText(Path.Combine(server, "UpdateAuto.xml"), List("localhost:" + port, "AuToUpdate.exe", "9.0.0"));
            File.WriteAllText(Path.Combine(server, "AuToUpdate.exe"), "newer updater");
            File.WriteAllText(local, oldList.Replace("localhost:8000", "localhost:" + port));
            // Seeds the download folder under Temp with a stale file longer than the new content,
            // so the check below fails if the old bytes survive.
            string download = Environment.GetEnvironmentVariable("Temp") + "\\_AuToUpdate_y_x_m_";
            Directory.CreateDirectory(download);
            File.WriteAllText(download + "\\AuToUpdate.exe", "an older, longer download left behind");
            Process http = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + server) { UseShellExecute = false });
            try
            {
                // Waits for the server to listen before the polling pass tries to reach it.
                Hosts.WaitPort(port);
                new MainUpdate().fromLoad();
                Assert.Equal("newer updater", File.ReadAllText(updater));
                Assert.Contains("9.0.0", File.ReadAllText(local));
            }
            finally
            {
                // Runs even after a failed assertion, so the server and the changed build files
                // don't outlive the test.
                http.Kill();
                File.WriteAllText(local, oldList);
                File.WriteAllBytes(updater, oldUpdater);
                Directory.Delete(server, true);
            }
        }

        [Fact]
        public void TheUpdaterCopiesNewerFilesAndStartsTheTrayProgramAgain()
        {
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "syn-tests-updater")).FullName;
            string app = Directory.CreateDirectory(Path.Combine(root, "app")).FullName, server = Directory.CreateDirectory(Path.Combine(root, "server")).FullName;
            // Copies the build output into a separate app folder, without the test and xunit
            // assemblies, so the updater can overwrite files there.
            foreach (string file in Directory.GetFiles(Hosts.Bin))
            {
                if (!Path.GetFileName(file).StartsWith("Tests") && !Path.GetFileName(file).StartsWith("xunit"))
                    File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            }
            int port = Hosts.FreePort();
            string list = File.ReadAllText(Path.Combine(app, "UpdateList.xml")).Replace("localhost:8000", "localhost:" + port);
            File.WriteAllText(Path.Combine(app, "UpdateList.xml"), list);
            // Adds notes.txt at 1.0.1 and raises the list version so that the updater finds
            // something to fetch.
            File.WriteAllText(Path.Combine(server, "UpdateList.xml"), list.Replace("<Files>", "<Files><File Ver=\"1.0.1\" Name=\"notes.txt\" />").Replace("<Version>1.0.0", "<Version>1.0.1"));
            File.WriteAllText(Path.Combine(server, "notes.txt"), "what is new");
            Process http = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + server) { UseShellExecute = false });
            try
            {
                Hosts.WaitPort(port);
                ProcessStartInfo updater = new ProcessStartInfo("mono", "AuToUpdate.exe") { UseShellExecute = false, WorkingDirectory = app };
                // Points Temp at root so that downloads land inside it and are removed along with
                // it.
                updater.EnvironmentVariables["Temp"] = root;
                Assert.True(Process.Start(updater).WaitForExit(60000));
                Assert.Equal("what is new", File.ReadAllText(Path.Combine(app, "notes.txt")));
                Assert.Contains("<Version>1.0.1", File.ReadAllText(Path.Combine(app, "UpdateList.xml")));
                // Gives the restarted tray program time to appear before the process scan.
                Thread.Sleep(3000);
                // Finds the tray process by scanning the numeric /proc entries for a command line
                // that contains the app's SynAndDBTransfer.exe. Single fails if there is no such
                // process or more than one.
                Process tray = Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d)).Where(d => d.All(char.IsDigit))
                    .Where(pid => File.Exists("/proc/" + pid + "/cmdline") && File.ReadAllText("/proc/" + pid + "/cmdline").Contains(Path.Combine(app, "SynAndDBTransfer.exe")))
                    .Select(pid => Process.GetProcessById(int.Parse(pid))).Single();
                tray.Kill();
            }
            finally
            {
                http.Kill();
                Directory.Delete(root, true);
            }
        }
    }
}
