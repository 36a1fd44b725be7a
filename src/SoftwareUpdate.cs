using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;

namespace RDS
{
    /// <summary>
    /// Compares the version offered at UpdateURL with the running RDS.exe and installs the offered
    /// package with the Windows Installer.
    /// </summary>
    class SoftwareUpdate
    {
        public const string VersionFilename = "version.txt";
        public const string InstallerFilename = "RelayDirectorySync.msi";

        /// <summary>
        /// The version in version.txt, such as 1.2.0.0; null on any failure.
        /// </summary>
        public static Version GetAvailableVersion()
        {
            string url = Program.UpdateURL + "/" + VersionFilename;
            try
            {
                using (WebClient client = new WebClient())
                {
                    return Version.Parse(client.DownloadString(url).Trim());
                }
            }
            catch (Exception ex)
            {
                Program.Logger.Error("Failed to get available update version from {0}: {1}", url, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The file version of the running RDS.exe; null on failure.
        /// </summary>
        public static Version GetInstalledVersion()
        {
            try
            {
                return Version.Parse(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            }
            catch (Exception ex)
            {
                Program.Logger.Error("Failed to get installed version: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Downloads the installer to a temporary file and runs it quietly; true when msiexec exits
        /// with 0.
        /// </summary>
        public bool InstallUpdate()
        {
            string url = Program.UpdateURL + "/" + InstallerFilename;
            string filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-" + InstallerFilename);
            try
            {
                Program.Logger.Info("Downloading update {0} to {1}", url, filename);
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, filename);
                }
                Program.Logger.Info("Installing update {0}", filename);
                using (Process process = Process.Start(new ProcessStartInfo("msiexec", "/i \"" + filename + "\" /quiet /norestart") { UseShellExecute = false }))
                {
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        Program.Logger.Error("Update installer exited with code {0}", process.ExitCode);
                        return false;
                    }
                }
                Program.Logger.Info("Update installed");
                return true;
            }
            catch (Exception ex)
            {
                Program.Logger.Error("Failed to install update from {0}: {1}", url, ex.Message);
                return false;
            }
        }
    }
}
