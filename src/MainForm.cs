/*
 * Loads the saved settings, or the defaults when Settings.Load gives null, into the window's
 * fields, and copies the fields back through ReadFields before saving, syncing or signing in. A
 * sync takes the mutex from Program.OpenSyncMutex and runs
 * DirectoryWorker.ProcessActiveDirectories on a background thread. Progress and the end of the run
 * are passed back to the UI thread with BeginInvoke. The Stop button only signals the worker's
 * control, and the buttons come back when OnSyncEnded runs after the worker returns. The OneRoster
 * and CSV buttons first sign in through Relay.Challenge, and the account's CloudRostering flag
 * decides what they allow and which upload runs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace RDS
{
    /// <summary>
    /// The settings window: edits and saves the settings, picks the directory objects, runs a sync
    /// on a background thread and uploads the OneRoster and CSV files.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Filled in MainForm_Load; the click handlers use it without checking for null because the
        /// Load event comes before any click.
        /// </summary>
        Settings Settings;
        /// <summary>
        /// Set for each sync and kept after it ends, so OnSyncEnded and btnStop_Click can still
        /// reach its Control.
        /// </summary>
        DirectoryWorker Worker;
        /// <summary>
        /// Held only while a sync runs: taken in btnSyncNow_Click and disposed and cleared in
        /// OnSyncEnded.
        /// </summary>
        Mutex SyncMutex;

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            Settings = Settings.Load() ?? Settings.Default();

            txtCustomerID.Text = Settings.RelayCustomerID;
            txtEmail.Text = Settings.RelayEmail;
            txtPassword.Text = Settings.RelayPassword;
            txtAddress.Text = Settings.Directory.Address;
            txtUsername.Text = Settings.Directory.Username;
            txtDirectoryPassword.Text = Settings.Directory.Password;
            chkPrependDomain.Checked = Settings.PrependDomain;
            chkMapUPN.Checked = Settings.MapUPN;
            chkUPNEmailFallback.Checked = Settings.UPNEmailFallback;
            chkScanEntireForest.Checked = Settings.ScanEntireForest;
            // The list is shown comma-joined, for example ["mail","proxyAddresses"] shows as
            // "mail,proxyAddresses", and ReadFields splits it back on commas.
            txtEmailAttribute.Text = String.Join(",", Settings.EmailAttribute);
            txtORDirectory.Text = Settings.ORDirectory;
            txtCSVDirectory.Text = Settings.CSVDirectory;

            // The window starts idle, with Sync Now and Save on and Stop off.
            EnableSyncButtons(false);
        }

        /// <summary>
        /// Shows a message box; everything the window tells the user goes through here.
        /// </summary>
        protected virtual void ShowMessage(string text, string caption, MessageBoxIcon icon)
        {
            MessageBox.Show(this, text, caption, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Copies the fields into the settings; no e-mail attribute means the default "mail", as
        /// Settings.Load reads it.
        /// </summary>
        void ReadFields()
        {
            // Text fields are trimmed but passwords are kept as typed, so spaces at either end of
            // a password still count.
            Settings.RelayCustomerID = txtCustomerID.Text.Trim();
            Settings.RelayEmail = txtEmail.Text.Trim();
            Settings.RelayPassword = txtPassword.Text;
            Settings.Directory.Address = txtAddress.Text.Trim();
            Settings.Directory.Username = txtUsername.Text.Trim();
            Settings.Directory.Password = txtDirectoryPassword.Text;
            Settings.PrependDomain = chkPrependDomain.Checked;
            Settings.MapUPN = chkMapUPN.Checked;
            Settings.UPNEmailFallback = chkUPNEmailFallback.Checked;
            Settings.ScanEntireForest = chkScanEntireForest.Checked;
            // Blank entries are dropped, so " mail, ,userPrincipalName " gives
            // ["mail","userPrincipalName"]; an empty or all-comma field gives an empty list, which
            // the next step turns into "mail".
            Settings.EmailAttribute = txtEmailAttribute.Text.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
            if (Settings.EmailAttribute.Count == 0)
                Settings.EmailAttribute.Add("mail");
        }

        private void btnDirectoryObjects_Click(object sender, EventArgs e)
        {
            // The dialog works on a copy holding the typed address and credentials, so Settings is
            // unchanged on Cancel; on OK only the filters are copied back, and the typed fields
            // reach Settings later through ReadFields.
            Directory directory = Settings.Directory.DeepCopy();
            directory.Address = txtAddress.Text.Trim();
            directory.Username = txtUsername.Text.Trim();
            directory.Password = txtDirectoryPassword.Text;

            using (DirectoryObjectsForm form = new DirectoryObjectsForm(directory))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                    Settings.Directory.Filters = directory.Filters;
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Folders picked with the browse buttons are already in Settings, so they are saved
            // too.
            ReadFields();
            Settings.Save();
        }

        void EnableSyncButtons(bool syncing)
        {
            btnSyncNow.Enabled = !syncing;
            btnSave.Enabled = !syncing;
            btnStop.Enabled = syncing;
        }

        private void btnSyncNow_Click(object sender, EventArgs e)
        {
            // A null mutex returns before any field is read or button changed, so the window stays
            // idle.
            SyncMutex = Program.OpenSyncMutex();
            if (SyncMutex == null)
                return;

            // The worker reads Settings on its own thread, so the fields are copied in first.
            ReadFields();
            Worker = new DirectoryWorker();
            Worker.Control = new WorkerControl();
            // OnProgress is called on the worker thread, not the UI thread.
            Worker.Progress = OnProgress;
            EnableSyncButtons(true);
            lblOperation.Text = "Starting";

            // Any exception becomes the error text, so a failed run still reaches OnSyncEnded,
            // which releases the mutex and restores the buttons; BeginInvoke runs OnSyncEnded on
            // the UI thread.
            Thread thread = new Thread(delegate ()
            {
                string error = null;
                try
                {
                    Worker.ProcessActiveDirectories(Settings);
                }
                catch (Exception ex)
                {
                    Program.Logger.Error("Failed ProcessActiveDirectories(). - " + ex.Message);
                    error = "Error: " + ex.Message;
                }
                BeginInvoke((MethodInvoker)delegate { OnSyncEnded(error); });
            });
            // A background thread does not keep the process alive, so closing the window does not
            // wait for the sync.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Runs on the worker thread; the texts are made there and shown on the UI thread.
        /// </summary>
        void OnProgress(WorkerStatus status)
        {
            // With Error and status.Error "timeout" the label reads "Error: timeout"; any other
            // step shows its enum name, such as "QueryingUsers".
            string operation = status.Operation == WorkerOperation.Error ? "Error: " + status.Error : status.Operation.ToString();
            string counts = String.Format("OUs: {0}   Users: {1}   Groups: {2}", status.OUCount, status.UserCount, status.GroupCount);
            // The texts are built before BeginInvoke, so the UI never reads the status object
            // later, and the worker does not wait for the UI.
            BeginInvoke((MethodInvoker)delegate
            {
                lblOperation.Text = operation;
                lblCounts.Text = counts;
            });
        }

        void OnSyncEnded(string error)
        {
            // An error text takes priority over "Stopped"; a normal finish leaves the text of the
            // last progress report.
            if (error != null)
                lblOperation.Text = error;
            else if (Worker.Control.IsStop())
                lblOperation.Text = "Stopped";
            // Runs only after ProcessActiveDirectories has returned, so the mutex is released once
            // the work has ended.
            SyncMutex.Dispose();
            SyncMutex = null;
            EnableSyncButtons(false);
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // Worker is null until the first sync. SignalStop only sets a flag, and the labels
            // change only when the worker returns.
            if (Worker != null)
                Worker.Control.SignalStop();
        }

        /// <summary>
        /// Signs in with the account in the fields; null after showing why it failed.
        /// </summary>
        RelayUser SignIn()
        {
            // The sign-in uses the typed values, and every field is copied into Settings as a side
            // effect, without saving.
            ReadFields();
            try
            {
                // Any failure, such as bad credentials, is shown to the user and turned into null;
                // every caller returns on null.
                return new Relay().Challenge(Settings.RelayCustomerID, Settings.RelayEmail, Settings.RelayPassword);
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, Program.SettingsError, MessageBoxIcon.Error);
                return null;
            }
        }

        string BrowseFolder(string description, string folder)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = description;
                // With no folder set, the dialog opens at its own default.
                dialog.SelectedPath = folder ?? "";
                // Cancel gives null, and callers then leave the folder unchanged.
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        void Upload(string name, Action upload)
        {
            try
            {
                // The upload runs on the UI thread, so the window does not respond until it
                // returns or throws.
                upload();
                ShowMessage(name + " file uploaded.", "Information", MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                ShowMessage("Failed to upload " + name + " file.\n\n" + ex.Message, "Error", MessageBoxIcon.Error);
            }
        }

        private void btnSetOneRoster_Click(object sender, EventArgs e)
        {
            RelayUser user = SignIn();
            if (user == null)
                return;
            // Only accounts with CloudRostering may set a OneRoster folder.
            if (!user.CloudRostering)
            {
                ShowMessage(Program.OneRosterSmartSyncOnlySetPath, Program.SettingsError, MessageBoxIcon.Information);
                return;
            }
            string folder = BrowseFolder(Program.OneRoster_Description, Settings.ORDirectory);
            if (folder != null)
                txtORDirectory.Text = Settings.ORDirectory = folder;
        }

        private void btnSyncOneRoster_Click(object sender, EventArgs e)
        {
            RelayUser user = SignIn();
            if (user == null)
                return;
            if (!user.CloudRostering)
            {
                ShowMessage(Program.OneRosterSmartSyncOnlySyncNow, Program.SettingsError, MessageBoxIcon.Error);
                return;
            }
            // Each upload uses its own DirectoryWorker, separate from the sync's Worker.
            Upload("OneRoster", delegate { new DirectoryWorker().UploadOneRosterFile(Settings); });
        }

        private void btnSetCSV_Click(object sender, EventArgs e)
        {
            RelayUser user = SignIn();
            if (user == null)
                return;
            // CloudRostering accounts get the v3 CSV description and the others get v2, matching
            // the upload that btnSyncCSV_Click chooses.
            string folder = BrowseFolder(user.CloudRostering ? Program.v3CSV_Description : Program.v2CSV_Description, Settings.CSVDirectory);
            if (folder != null)
                txtCSVDirectory.Text = Settings.CSVDirectory = folder;
        }

        private void btnSyncCSV_Click(object sender, EventArgs e)
        {
            RelayUser user = SignIn();
            if (user == null)
                return;
            if (user.CloudRostering)
                Upload("v3 CSV", delegate { new DirectoryWorker().Uploadv3CSV(Settings); });
            else
                Upload("v2 CSV", delegate { new DirectoryWorker().Uploadv2CSV(Settings); });
        }
    }
}
