/*
 * Checks automatic updating by writing a version file and a small .msi into the update folder of a
 * service started for the test, then calling Program.AutoUpdate. The msiexec in stubs/, placed
 * first on PATH, logs its call to the file named by MSIEXEC_LOG, and each test inspects that log.
 */
using System;
using System.IO;
using Xunit;
using static RDS.Tests.TestEnvironment;

namespace RDS.Tests
{
    /// <summary>
    /// Program.AutoUpdate against the services stand-in's update folder, installing through the
    /// msiexec stand-in in stubs/.
    /// </summary>
    public class UpdateTests
    {
        static string RunAutoUpdate(string availableVersion)
        {
            Reset();
            string record = Path.GetTempFileName();
            // Deleting the reserved file means it exists afterwards only if the installer ran, so
            // no install yields "".
            File.Delete(record);
            Environment.SetEnvironmentVariable("MSIEXEC_LOG", record);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Repo, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            using (var server = StartService())
            {
                File.WriteAllText(Path.Combine(server.UpdateFolder, "version.txt"), availableVersion + "\n");
                File.WriteAllBytes(Path.Combine(server.UpdateFolder, "RelayDirectorySync.msi"), new byte[] { 0xD0, 0xCF, 0x11, 0xE0 });

                Program.AutoUpdate();
            }
            // The check time is recorded whether or not an install happens.
            Assert.NotEqual(DateTime.MinValue, Program.GetLastUpdateCheck());
            return File.Exists(record) ? File.ReadAllText(record) : "";
        }

        [Fact]
        public void NewerVersionIsInstalled()
        {
            Assert.Contains("RelayDirectorySync.msi (4 bytes", RunAutoUpdate("99.0.0.0"));
        }

        [Fact]
        public void VersionNotNewerIsNotInstalled()
        {
            // An available version equal to the installed one is not newer.
            Assert.Equal("", RunAutoUpdate(SoftwareUpdate.GetInstalledVersion().ToString()));
        }
    }
}
