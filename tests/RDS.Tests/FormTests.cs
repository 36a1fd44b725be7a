using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using static RDS.Tests.TestEnvironment;

namespace RDS.Tests
{
    /// <summary>
    /// The windows, driven through their own controls and handlers.
    /// </summary>
    public class FormTests
    {
        /// <summary>
        /// Showing the form and pumping pending window messages once lets its load handlers fill
        /// the controls before a test reads them or types into them.
        /// </summary>
        static RecordingMainForm OpenMainForm()
        {
            RecordingMainForm form = new RecordingMainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void SaveStoresFieldsWithEncryptedPasswordsAndReloads()
        {
            Reset();
            using (RecordingMainForm form = OpenMainForm())
            {
                form.Type("txtCustomerID", SmartSyncCustomer);
                form.Type("txtEmail", "smartsync@school.test");
                form.Type("txtPassword", "SmartSync1!");
                form.Type("txtAddress", "127.0.0.1");
                form.Type("txtDirectoryPassword", "Adm1nPassw0rd!");
                // The comma-separated list is saved without the space, as the reload below expects
                // "mail,proxyAddresses".
                form.Type("txtEmailAttribute", "mail, proxyAddresses");
                Find<CheckBox>(form, "chkMapUPN").Checked = true;
                form.Click("btnSave");
            }

            // The passwords must not appear in plain text in the saved config, yet reopening the
            // form shows them again.
            string saved = File.ReadAllText(DataFile("RDS.config"));
            Assert.DoesNotContain("SmartSync1!", saved);
            Assert.DoesNotContain("Adm1nPassw0rd!", saved);
            Assert.Equal(SmartSyncCustomer, (string)JObject.Parse(saved)["RelayCustomerID"]);
            using (RecordingMainForm form = OpenMainForm())
            {
                Assert.Equal("SmartSync1!", Find<TextBox>(form, "txtPassword").Text);
                Assert.Equal("Adm1nPassw0rd!", Find<TextBox>(form, "txtDirectoryPassword").Text);
                Assert.Equal("mail,proxyAddresses", Find<TextBox>(form, "txtEmailAttribute").Text);
                Assert.True(Find<CheckBox>(form, "chkMapUPN").Checked);
            }

            // Saving the default "mail" keeps the list that was handed in, and a deep copy shares
            // nothing with its original.
            Settings settings = DirectorySettings();
            // DirectorySettings added "mail", so this list already equals the default value that
            // Save is checked against.
            List<string> attributes = settings.EmailAttribute;
            settings.Save();
            Assert.Equal(new[] { "mail" }, attributes);
            Settings copy = settings.DeepCopy();
            copy.EmailAttribute.Add("proxyAddresses");
            copy.Directory.Filters.Add(new Filter(FilterType.OU, StudentsOU));
            Assert.Equal(new[] { "mail" }, settings.EmailAttribute);
            Assert.Empty(settings.Directory.Filters);
        }

        [Fact]
        public void SaveThenSyncNowWithCustomerIdSwitchFinishesAndKeepsMail()
        {
            Reset();
            // Args is static and read in-process, so this customer ID switch supplies the ID
            // written to Directory.json without a command line.
            Program.Args.CustomerID = "XX-XXXX-XXXX";
            Program.Args.NoUpload = true;
            Settings settings = DirectorySettings();
            settings.Directory.Filters.Add(new Filter(FilterType.Group, NorthStaffGroup));
            settings.Save();

            using (RecordingMainForm form = OpenMainForm())
            {
                form.Click("btnSave");
                form.Click("btnSyncNow");
                Label operation = Find<Label>(form, "lblOperation");
                // Waits up to 60 seconds for btnStop to turn off, pumping messages meanwhile so
                // status updates can reach the labels. A timeout then shows up in the asserts
                // below.
                DateTime end = DateTime.Now.AddSeconds(60);
                while (Find<Button>(form, "btnStop").Enabled && DateTime.Now < end)
                    Application.DoEvents();

                Assert.Equal("Finished", operation.Text);
                // Each count must be at least one, with three spaces between the entries.
                Assert.Matches(@"^OUs: [1-9]\d*   Users: [1-9]\d*   Groups: [1-9]\d*$", Find<Label>(form, "lblCounts").Text);
                Assert.True(Find<Button>(form, "btnSyncNow").Enabled);
            }
            JObject json = ReadJson("Directory.json");
            Assert.Equal("XX-XXXX-XXXX", (string)json["CustomerID"]);
            // Only North Staff users are written, Ann included through the nested Helpers group,
            // with each email taken from mail.
            Assert.Equal(new[] { "ann.smith@school.test", "john.smith@school.test", "mary.jones@school.test" },
                json["users"].Select(x => (string)x["email"]).OrderBy(x => x));
        }

        [Fact]
        public void FreshInstallOpensDirectoryObjects()
        {
            Reset();
            // With no config after Reset, Load still returns settings whose directory has no
            // filters.
            Settings settings = Settings.Load();

            using (DirectoryObjectsForm form = new DirectoryObjectsForm(settings.Directory.DeepCopy()))
            {
                form.Show();
                Application.DoEvents();
                Assert.Empty(form.Directory.Filters);
            }
        }

        [Fact]
        public void OneRosterAndCSVButtonsUploadByCloudRostering()
        {
            Reset();
            string folder = Path.Combine(Path.GetTempPath(), "rds-files-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            // The 512 bytes cycle through 0 to 255 twice, so a truncated or re-encoded upload
            // would not compare equal.
            byte[] zip = Enumerable.Range(0, 512).Select(x => (byte)x).ToArray();
            // All three roster files have the same content, so the upload folder is what shows
            // which kind a click sent.
            foreach (string name in new[] { Program.OneRosterFilename, Program.v2CSVFilename, Program.v3CSVFilename })
                File.WriteAllBytes(Path.Combine(folder, name), zip);
            Settings settings = Settings.Create();
            settings.ORDirectory = settings.CSVDirectory = folder;
            settings.Save();

            using (var server = StartService())
            using (RecordingMainForm form = OpenMainForm())
            {
                // Both customers are licensed first, so the uploads below are not refused for
                // licensing.
                server.License(SmartSyncCustomer);
                server.License(PlainCustomer);
                form.Type("txtCustomerID", SmartSyncCustomer);
                form.Type("txtEmail", "smartsync@school.test");
                form.Type("txtPassword", "SmartSync1!");
                form.Click("btnSyncOneRoster");
                Assert.Equal("Information: OneRoster file uploaded.", form.LastMessage);
                Assert.Equal(zip, Uploaded(server, SmartSyncCustomer, "oneroster"));
                // A successful OneRoster upload removes the local file.
                Assert.False(File.Exists(Path.Combine(folder, Program.OneRosterFilename)));
                form.Click("btnSyncCSV");
                // For this customer the CSV button sends the v3 file.
                Assert.Equal(zip, Uploaded(server, SmartSyncCustomer, "v3csv"));

                // The same window switches to the second customer just by taking new credentials.
                form.Type("txtCustomerID", PlainCustomer);
                form.Type("txtEmail", "plain@school.test");
                form.Type("txtPassword", "PlainV2!");
                form.Click("btnSyncOneRoster");
                // OneRoster uploads are refused for this customer, and the message says so.
                Assert.Equal(Program.SettingsError + ": " + Program.OneRosterSmartSyncOnlySyncNow, form.LastMessage);
                form.Click("btnSyncCSV");
                Assert.Equal("Information: v2 CSV file uploaded.", form.LastMessage);
                Assert.Equal(zip, Uploaded(server, PlainCustomer, "v2csv"));
                // The refused OneRoster click leaves no upload folder behind.
                Assert.False(System.IO.Directory.Exists(Path.Combine(server.UploadFolder, PlainCustomer, "oneroster")));
            }
        }

        [Fact]
        public void DirectorySearchFindsOUsByPartOfName()
        {
            Settings settings = DirectorySettings();
            using (DirectorySearchForm form = new DirectorySearchForm(settings.Directory))
            {
                form.Show();
                // "stud" matches part of the Students OU name, and the only result is that OU's
                // full DN.
                Find<TextBox>(form, "txtName").Text = "stud";
                Find<Button>(form, "btnSearch").PerformClick();
                ListBox results = Find<ListBox>(form, "lbResults");
                Assert.Equal(new object[] { StudentsOU }, results.Items.Cast<object>());

                // Choosing the result with subfolders included yields a single OU filter with
                // IncludeSubs set.
                results.SelectedIndex = 0;
                Find<CheckBox>(form, "chkIncludeSubs").Checked = true;
                Find<Button>(form, "btnOK").PerformClick();

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.True(form.IncludeSubs);
                Assert.Equal(FilterType.OU, form.Filters.Single().Type);
                Assert.Equal(StudentsOU, form.Filters.Single().DN);
            }
        }
    }
}
