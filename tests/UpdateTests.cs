using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using AuToUpdate;
using MainUpdate = SynAndDBTransfer.UpdateAuto.MainUpdate;
using Xunit;

namespace Tests
{
    public class UpdateTests
    {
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
            File.WriteAllText(Path.Combine(dir, "server.xml"), List("x", "a.exe", "1.0.10", "b.dll", "1.0.0", "c.dll", "2.0.0", "d.dll", "1.0.0"));
            File.WriteAllText(Path.Combine(dir, "local.xml"), List("x", "a.exe", "1.0.9", "c.dll", "2.0.0", "d.dll", "1.1.0"));
            Hashtable files;
            int count = new AppUpdater().CheckForUpdate(Path.Combine(dir, "server.xml"), Path.Combine(dir, "local.xml"), out files);
            Assert.Equal(2, count);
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
            string oldList = File.ReadAllText(local);
            byte[] oldUpdater = File.ReadAllBytes(updater);
            File.WriteAllText(Path.Combine(server, "UpdateAuto.xml"), List("localhost:" + port, "AuToUpdate.exe", "9.0.0"));
            File.WriteAllText(Path.Combine(server, "AuToUpdate.exe"), "newer updater");
            File.WriteAllText(local, oldList.Replace("localhost:8000", "localhost:" + port));
            string download = Environment.GetEnvironmentVariable("Temp") + "\\_AuToUpdate_y_x_m_";
            Directory.CreateDirectory(download);
            File.WriteAllText(download + "\\AuToUpdate.exe", "an older, longer download left behind");
            Process http = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + server) { UseShellExecute = false });
            try
            {
                Hosts.WaitPort(port);
                new MainUpdate().fromLoad();
                Assert.Equal("newer updater", File.ReadAllText(updater));
                Assert.Contains("9.0.0", File.ReadAllText(local));
            }
            finally
            {
                http.Kill();
                File.WriteAllText(local, oldList);
                File.WriteAllBytes(updater, oldUpdater);
                Directory.Delete(server, true);
            }
        }
    }
}
