using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using RelayService;
using Xunit;

// The program keeps its state in one data folder, the registry and static fields, so tests run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RDS.Tests
{
    /// <summary>
    /// The seeded Samba directory (stubs/ad), the program's data folder and an in-process Ralrevio
    /// services stand-in.
    /// </summary>
    static class TestEnvironment
    {
        public const string DomainDN = "DC=school,DC=test";
        public const string StudentsOU = "OU=Students,OU=North,OU=Schools," + DomainDN;
        public const string NorthStaffGroup = "CN=North Staff,OU=North,OU=Schools," + DomainDN;
        public const string HelpersGroup = "CN=Helpers,OU=South,OU=Schools," + DomainDN;
        public const string SmartSyncCustomer = "SS-1000-0001";
        public const string PlainCustomer = "V2-2000-0002";

        public static string Repo
        {
            get
            {
                string folder = Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location);
                while (!System.IO.Directory.Exists(Path.Combine(folder, "stubs")))
                    folder = Path.GetDirectoryName(folder.TrimEnd('/'));
                return folder;
            }
        }

        public static string DataFile(string name)
        {
            return Path.Combine(Program.ActiveDirectoryPath, name);
        }

        /// <summary>
        /// A data folder without settings or output files, the sync times cleared and the switches
        /// at their defaults.
        /// </summary>
        public static void Reset()
        {
            System.IO.Directory.CreateDirectory(Program.ActiveDirectoryPath);
            foreach (string name in new[] { "RDS.config", "RDS.config.default", "Directory.json", "Extract.json" })
                File.Delete(DataFile(name));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ralrevio Systems\Relay Directory Sync"))
            {
                foreach (string name in new[] { "LastSync", "LastPermissionsCheck", "LastUpdateCheck" })
                    key.DeleteValue(name, false);
            }
            Program.Args = new Arguments();
        }

        /// <summary>
        /// Settings that read the seeded directory as its administrator.
        /// </summary>
        public static Settings DirectorySettings()
        {
            Settings settings = Settings.Create();
            settings.Directory.Address = "127.0.0.1";
            settings.Directory.Username = @"SCHOOL\Administrator";
            settings.Directory.Password = "Adm1nPassw0rd!";
            settings.EmailAttribute.Add("mail");
            return settings;
        }

        /// <summary>
        /// Starts the services stand-in on a free loopback port and points the program at it.
        /// </summary>
        public static RelayServer StartService()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string folder = Path.Combine(Path.GetTempPath(), "rds-tests-" + Guid.NewGuid().ToString("N"));
            RelayServer server = new RelayServer(port, Path.Combine(Repo, "stubs", "RelayService", "accounts.json"),
                Path.Combine(folder, "uploads"), Path.Combine(folder, "updates"));
            System.IO.Directory.CreateDirectory(server.UpdateFolder);
            server.Start();
            Program.UseServiceURL(server.BaseURL);
            Program.ChallengeKey = "test-challenge-key";
            Program.PresignKey = "test-presign-key";
            return server;
        }

        /// <summary>
        /// Runs RDS.exe with the given switches and returns what it printed; one that has not ended
        /// within two minutes is killed and fails the test.
        /// </summary>
        public static string RunProgram(string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" " + arguments)
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            Task<string> output = process.StandardOutput.ReadToEndAsync();
            Task<string> error = process.StandardError.ReadToEndAsync();
            bool ended = process.WaitForExit(120000);
            if (!ended)
                process.Kill();
            Assert.True(ended, "RDS.exe " + arguments + " did not end");
            return output.Result + error.Result;
        }

        /// <summary>
        /// The one file stored for a customer and kind, as bytes.
        /// </summary>
        public static byte[] Uploaded(RelayServer server, string customerID, string kind)
        {
            string folder = Path.Combine(server.UploadFolder, customerID, kind);
            Assert.True(System.IO.Directory.Exists(folder), "nothing uploaded to " + folder);
            return File.ReadAllBytes(System.IO.Directory.GetFiles(folder).Single());
        }

        public static JObject ReadJson(string name)
        {
            return JObject.Parse(File.ReadAllText(DataFile(name)));
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }
    }

    /// <summary>
    /// The main window with its message boxes recorded instead of shown.
    /// </summary>
    class RecordingMainForm : MainForm
    {
        public string LastMessage;

        protected override void ShowMessage(string text, string caption, MessageBoxIcon icon)
        {
            LastMessage = caption + ": " + text;
        }

        public void Click(string button)
        {
            TestEnvironment.Find<Button>(this, button).PerformClick();
        }

        public void Type(string textBox, string text)
        {
            TestEnvironment.Find<TextBox>(this, textBox).Text = text;
        }
    }
}
