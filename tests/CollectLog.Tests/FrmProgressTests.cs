/*
 * Runs the collection form end to end against seeded input. The constructor writes files under the
 * machine-wide application-data folder and values under HKEY_LOCAL_MACHINE. Each test opens
 * FrmProgress as a dialog that must close with OK, then reads the zip it produced with Ionic.Zip
 * to check entry names and contents.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ionic.Zip;
using Microsoft.Win32;
using SC.Common;
using Xunit;

namespace SC.Client.Tools.CollectLog.Tests
{
    /// <summary>
    /// The collection job as Program runs it: seeds what FrmProgress reads, then checks the zip.
    /// </summary>
    public class FrmProgressTests : IDisposable
    {
        private static readonly string data = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty output and
        /// uninstall folders, and Dispose deletes both.
        /// </summary>
        private readonly string dest = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string uninstallDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// On a 64-bit OS, Is32OS is false and the key sits under Wow6432Node. Seeding and Dispose
        /// both use this one path.
        /// </summary>
        private readonly string mbaeKey = Utility.Is32OS() ? @"SOFTWARE\Draberia Anti-Exploit" : @"SOFTWARE\Wow6432Node\Draberia Anti-Exploit";

        public FrmProgressTests()
        {
            Seed("sccomm/sccomm.log");
            Seed("Draberia/Draberia' Anti-Malware/Configuration/config.xml");
            Seed("Draberia/Draberia' Anti-Malware/Logs/client.log");
            Seed("Draberia/Draberia Anti-Exploit/mbae-service.log");
            Seed("Draberia/Draberia Anti-Exploit/mbae-alert.log");
            Seed("Draberia/Draberia Anti-Exploit/Logs/detail.log");
            Seed("Draberia Anti-Exploit/settings.dat");
            Seed("Draberia Anti-Exploit/Sub/inner.dat");
            // Must stay out of the zip, since the test asserts that no entry name contains
            // Quarantine.
            Seed("Draberia Anti-Exploit/Quarantine/bad.bin");
            Directory.CreateDirectory(dest);
            Directory.CreateDirectory(uninstallDir);
            // The test expects this file under MBAELogs, reached through the path value seeded
            // below.
            File.WriteAllText(Path.Combine(uninstallDir, "mbae-uninstall.log"), "uninstall");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Draberia' Anti-Malware"))
            {
                key.SetValue("Version", "1.2.3");
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(mbaeKey))
            {
                key.SetValue("path", uninstallDir);
            }
        }

        private static void Seed(string relativePath)
        {
            string path = Path.Combine(data, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each file holds its own relative path, so no seeded file is empty unless a test
            // overwrites it.
            File.WriteAllText(path, relativePath);
        }

        public void Dispose()
        {
            foreach (string dir in new[] { "sccomm", "Draberia", "Draberia Anti-Exploit" })
            {
                // Deletes recursively the three top-level folders the constructor created.
                // Directory.Delete throws if one is missing, which the constructor rules out.
                Directory.Delete(Path.Combine(data, dir), true);
            }
            Directory.Delete(dest, true);
            Directory.Delete(uninstallDir, true);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Draberia' Anti-Malware", false);
            Registry.LocalMachine.DeleteSubKeyTree(mbaeKey, false);
        }

        [Fact]
        public void CollectsLogsConfigurationAndRegistryIntoZip()
        {
            string name = "collect_test.zip";
            // With false, the zip must hold no mbam.dmp. CollectsDumpOfMbamProcess passes true and
            // expects one.
            Assert.Equal(DialogResult.OK, new FrmProgress(dest, false, name).ShowDialog());

            using (ZipFile zip = ZipFile.Read(Path.Combine(dest, name)))
            {
                string[] entries = zip.Entries.Select(e => e.FileName).ToArray();
                // These are the source-to-entry mappings the job must produce. For example,
                // Configuration/config.xml becomes MBAMFiles/config.xml and the seeded registry
                // key becomes client.reg.
                foreach (string expected in new[] { "sccomm/sccomm.log", "MBAMFiles/config.xml", "MBAMLogs/client.log", "client.reg",
                    "MBAEFiles/settings.dat", "MBAEFiles/Sub/inner.dat", "MBAELogs/mbae-service.log", "MBAELogs/mbae-alert.log",
                    "MBAELogs/mbae-uninstall.log", "MBAELogs/detail.log" })
                {
                    Assert.Contains(expected, entries);
                }
                Assert.DoesNotContain(entries, e => e.Contains("Quarantine"));
                Assert.DoesNotContain(entries, e => e.StartsWith("mbam.dmp"));
                using (StreamReader reader = new StreamReader(zip["client.reg"].OpenReader()))
                {
                    // ExportReg writes string values as quoted name=value pairs, so the seeded
                    // Version appears as this text.
                    Assert.Contains("\"Version\"=\"1.2.3\"", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void CollectsSccommLogsThatAreEmpty()
        {
            // Overwrites the seeded log with zero bytes, to check that empty files are still
            // zipped.
            File.WriteAllText(Path.Combine(data, "sccomm/sccomm.log"), string.Empty);
            string name = "empty_test.zip";
            Assert.Equal(DialogResult.OK, new FrmProgress(dest, false, name).ShowDialog());
            using (ZipFile zip = ZipFile.Read(Path.Combine(dest, name)))
            {
                Assert.Contains("sccomm/sccomm.log", zip.Entries.Select(e => e.FileName));
            }
        }

        [Fact]
        public void CollectsDumpOfMbamProcess()
        {
            string mbam = Path.Combine(dest, "mbam");
            // The process name comes from the file name, so this copy of sleep runs as mbam for 60
            // seconds.
            File.Copy("/bin/sleep", mbam);
            Process process = Process.Start(mbam, "60");
            try
            {
                string name = "dump_test.zip";
                Assert.Equal(DialogResult.OK, new FrmProgress(dest, true, name).ShowDialog());
                using (ZipFile zip = ZipFile.Read(Path.Combine(dest, name)))
                using (StreamReader reader = new StreamReader(zip["mbam.dmp"].OpenReader()))
                {
                    // MDMP is the signature at the start of every minidump file.
                    Assert.StartsWith("MDMP", reader.ReadToEnd());
                }
            }
            finally
            {
                // Kill and wait run in finally because the executable lives in dest, which Dispose
                // deletes, and a running process would keep it open.
                process.Kill();
                process.WaitForExit();
            }
        }
    }
}
