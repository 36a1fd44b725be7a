namespace RDS
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.grpAccount = new System.Windows.Forms.GroupBox();
            this.lblCustomerID = new System.Windows.Forms.Label();
            this.txtCustomerID = new System.Windows.Forms.TextBox();
            this.lblEmail = new System.Windows.Forms.Label();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.grpDirectory = new System.Windows.Forms.GroupBox();
            this.lblAddress = new System.Windows.Forms.Label();
            this.txtAddress = new System.Windows.Forms.TextBox();
            this.lblUsername = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.lblDirectoryPassword = new System.Windows.Forms.Label();
            this.txtDirectoryPassword = new System.Windows.Forms.TextBox();
            this.lblEmailAttribute = new System.Windows.Forms.Label();
            this.txtEmailAttribute = new System.Windows.Forms.TextBox();
            this.chkPrependDomain = new System.Windows.Forms.CheckBox();
            this.chkMapUPN = new System.Windows.Forms.CheckBox();
            this.chkUPNEmailFallback = new System.Windows.Forms.CheckBox();
            this.chkScanEntireForest = new System.Windows.Forms.CheckBox();
            this.btnDirectoryObjects = new System.Windows.Forms.Button();
            this.lblOperation = new System.Windows.Forms.Label();
            this.lblCounts = new System.Windows.Forms.Label();
            this.btnSyncNow = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.grpFiles = new System.Windows.Forms.GroupBox();
            this.txtORDirectory = new System.Windows.Forms.TextBox();
            this.btnSetOneRoster = new System.Windows.Forms.Button();
            this.btnSyncOneRoster = new System.Windows.Forms.Button();
            this.txtCSVDirectory = new System.Windows.Forms.TextBox();
            this.btnSetCSV = new System.Windows.Forms.Button();
            this.btnSyncCSV = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.grpAccount.SuspendLayout();
            this.grpDirectory.SuspendLayout();
            this.grpFiles.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpAccount
            // 
            this.grpAccount.Controls.Add(this.lblCustomerID);
            this.grpAccount.Controls.Add(this.txtCustomerID);
            this.grpAccount.Controls.Add(this.lblEmail);
            this.grpAccount.Controls.Add(this.txtEmail);
            this.grpAccount.Controls.Add(this.lblPassword);
            this.grpAccount.Controls.Add(this.txtPassword);
            this.grpAccount.Location = new System.Drawing.Point(12, 12);
            this.grpAccount.Name = "grpAccount";
            this.grpAccount.Size = new System.Drawing.Size(460, 105);
            this.grpAccount.TabIndex = 0;
            this.grpAccount.TabStop = false;
            this.grpAccount.Text = "Ralrevio Account";
            // 
            // lblCustomerID
            // 
            this.lblCustomerID.Location = new System.Drawing.Point(10, 22);
            this.lblCustomerID.Name = "lblCustomerID";
            this.lblCustomerID.Size = new System.Drawing.Size(120, 20);
            this.lblCustomerID.TabIndex = 0;
            this.lblCustomerID.Text = "Customer ID:";
            // 
            // txtCustomerID
            // 
            this.txtCustomerID.Location = new System.Drawing.Point(135, 19);
            this.txtCustomerID.Name = "txtCustomerID";
            this.txtCustomerID.Size = new System.Drawing.Size(310, 20);
            this.txtCustomerID.TabIndex = 1;
            // 
            // lblEmail
            // 
            this.lblEmail.Location = new System.Drawing.Point(10, 48);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new System.Drawing.Size(120, 20);
            this.lblEmail.TabIndex = 2;
            this.lblEmail.Text = "E-mail:";
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new System.Drawing.Point(135, 45);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(310, 20);
            this.txtEmail.TabIndex = 3;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(10, 74);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(120, 20);
            this.lblPassword.TabIndex = 4;
            this.lblPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(135, 71);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(310, 20);
            this.txtPassword.TabIndex = 5;
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // grpDirectory
            // 
            this.grpDirectory.Controls.Add(this.lblAddress);
            this.grpDirectory.Controls.Add(this.txtAddress);
            this.grpDirectory.Controls.Add(this.lblUsername);
            this.grpDirectory.Controls.Add(this.txtUsername);
            this.grpDirectory.Controls.Add(this.lblDirectoryPassword);
            this.grpDirectory.Controls.Add(this.txtDirectoryPassword);
            this.grpDirectory.Controls.Add(this.lblEmailAttribute);
            this.grpDirectory.Controls.Add(this.txtEmailAttribute);
            this.grpDirectory.Controls.Add(this.chkPrependDomain);
            this.grpDirectory.Controls.Add(this.chkMapUPN);
            this.grpDirectory.Controls.Add(this.chkUPNEmailFallback);
            this.grpDirectory.Controls.Add(this.chkScanEntireForest);
            this.grpDirectory.Controls.Add(this.btnDirectoryObjects);
            this.grpDirectory.Controls.Add(this.lblOperation);
            this.grpDirectory.Controls.Add(this.lblCounts);
            this.grpDirectory.Controls.Add(this.btnSyncNow);
            this.grpDirectory.Controls.Add(this.btnStop);
            this.grpDirectory.Location = new System.Drawing.Point(12, 123);
            this.grpDirectory.Name = "grpDirectory";
            this.grpDirectory.Size = new System.Drawing.Size(460, 282);
            this.grpDirectory.TabIndex = 1;
            this.grpDirectory.TabStop = false;
            this.grpDirectory.Text = "Active Directory";
            // 
            // lblAddress
            // 
            this.lblAddress.Location = new System.Drawing.Point(10, 22);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new System.Drawing.Size(120, 20);
            this.lblAddress.TabIndex = 0;
            this.lblAddress.Text = "Server address:";
            // 
            // txtAddress
            // 
            this.txtAddress.Location = new System.Drawing.Point(135, 19);
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new System.Drawing.Size(310, 20);
            this.txtAddress.TabIndex = 1;
            // 
            // lblUsername
            // 
            this.lblUsername.Location = new System.Drawing.Point(10, 48);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(120, 20);
            this.lblUsername.TabIndex = 2;
            this.lblUsername.Text = "Username:";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(135, 45);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(310, 20);
            this.txtUsername.TabIndex = 3;
            // 
            // lblDirectoryPassword
            // 
            this.lblDirectoryPassword.Location = new System.Drawing.Point(10, 74);
            this.lblDirectoryPassword.Name = "lblDirectoryPassword";
            this.lblDirectoryPassword.Size = new System.Drawing.Size(120, 20);
            this.lblDirectoryPassword.TabIndex = 4;
            this.lblDirectoryPassword.Text = "Password:";
            // 
            // txtDirectoryPassword
            // 
            this.txtDirectoryPassword.Location = new System.Drawing.Point(135, 71);
            this.txtDirectoryPassword.Name = "txtDirectoryPassword";
            this.txtDirectoryPassword.Size = new System.Drawing.Size(310, 20);
            this.txtDirectoryPassword.TabIndex = 5;
            this.txtDirectoryPassword.UseSystemPasswordChar = true;
            // 
            // lblEmailAttribute
            // 
            this.lblEmailAttribute.Location = new System.Drawing.Point(10, 100);
            this.lblEmailAttribute.Name = "lblEmailAttribute";
            this.lblEmailAttribute.Size = new System.Drawing.Size(120, 20);
            this.lblEmailAttribute.TabIndex = 6;
            this.lblEmailAttribute.Text = "E-mail attributes:";
            // 
            // txtEmailAttribute
            // 
            this.txtEmailAttribute.Location = new System.Drawing.Point(135, 97);
            this.txtEmailAttribute.Name = "txtEmailAttribute";
            this.txtEmailAttribute.Size = new System.Drawing.Size(310, 20);
            this.txtEmailAttribute.TabIndex = 7;
            // 
            // chkPrependDomain
            // 
            this.chkPrependDomain.Location = new System.Drawing.Point(135, 126);
            this.chkPrependDomain.Name = "chkPrependDomain";
            this.chkPrependDomain.Size = new System.Drawing.Size(155, 20);
            this.chkPrependDomain.TabIndex = 8;
            this.chkPrependDomain.Text = "Prepend domain";
            this.chkPrependDomain.UseVisualStyleBackColor = true;
            // 
            // chkMapUPN
            // 
            this.chkMapUPN.Location = new System.Drawing.Point(295, 126);
            this.chkMapUPN.Name = "chkMapUPN";
            this.chkMapUPN.Size = new System.Drawing.Size(155, 20);
            this.chkMapUPN.TabIndex = 9;
            this.chkMapUPN.Text = "Map UPN";
            this.chkMapUPN.UseVisualStyleBackColor = true;
            // 
            // chkUPNEmailFallback
            // 
            this.chkUPNEmailFallback.Location = new System.Drawing.Point(135, 150);
            this.chkUPNEmailFallback.Name = "chkUPNEmailFallback";
            this.chkUPNEmailFallback.Size = new System.Drawing.Size(155, 20);
            this.chkUPNEmailFallback.TabIndex = 10;
            this.chkUPNEmailFallback.Text = "UPN e-mail fallback";
            this.chkUPNEmailFallback.UseVisualStyleBackColor = true;
            // 
            // chkScanEntireForest
            // 
            this.chkScanEntireForest.Location = new System.Drawing.Point(295, 150);
            this.chkScanEntireForest.Name = "chkScanEntireForest";
            this.chkScanEntireForest.Size = new System.Drawing.Size(155, 20);
            this.chkScanEntireForest.TabIndex = 11;
            this.chkScanEntireForest.Text = "Scan entire forest";
            this.chkScanEntireForest.UseVisualStyleBackColor = true;
            // 
            // btnDirectoryObjects
            // 
            this.btnDirectoryObjects.Location = new System.Drawing.Point(135, 182);
            this.btnDirectoryObjects.Name = "btnDirectoryObjects";
            this.btnDirectoryObjects.Size = new System.Drawing.Size(150, 23);
            this.btnDirectoryObjects.TabIndex = 12;
            this.btnDirectoryObjects.Text = "Directory Objects...";
            this.btnDirectoryObjects.UseVisualStyleBackColor = true;
            this.btnDirectoryObjects.Click += new System.EventHandler(this.btnDirectoryObjects_Click);
            // 
            // lblOperation
            // 
            this.lblOperation.Location = new System.Drawing.Point(10, 212);
            this.lblOperation.Name = "lblOperation";
            this.lblOperation.Size = new System.Drawing.Size(440, 44);
            this.lblOperation.TabIndex = 13;
            this.lblOperation.Text = "";
            // 
            // lblCounts
            // 
            this.lblCounts.Location = new System.Drawing.Point(10, 258);
            this.lblCounts.Name = "lblCounts";
            this.lblCounts.Size = new System.Drawing.Size(440, 16);
            this.lblCounts.TabIndex = 14;
            this.lblCounts.Text = "";
            // 
            // btnSyncNow
            // 
            this.btnSyncNow.Location = new System.Drawing.Point(295, 182);
            this.btnSyncNow.Name = "btnSyncNow";
            this.btnSyncNow.Size = new System.Drawing.Size(75, 23);
            this.btnSyncNow.TabIndex = 15;
            this.btnSyncNow.Text = "Sync Now";
            this.btnSyncNow.UseVisualStyleBackColor = true;
            this.btnSyncNow.Click += new System.EventHandler(this.btnSyncNow_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(375, 182);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(75, 23);
            this.btnStop.TabIndex = 16;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // grpFiles
            // 
            this.grpFiles.Controls.Add(this.txtORDirectory);
            this.grpFiles.Controls.Add(this.btnSetOneRoster);
            this.grpFiles.Controls.Add(this.btnSyncOneRoster);
            this.grpFiles.Controls.Add(this.txtCSVDirectory);
            this.grpFiles.Controls.Add(this.btnSetCSV);
            this.grpFiles.Controls.Add(this.btnSyncCSV);
            this.grpFiles.Location = new System.Drawing.Point(12, 411);
            this.grpFiles.Name = "grpFiles";
            this.grpFiles.Size = new System.Drawing.Size(460, 135);
            this.grpFiles.TabIndex = 2;
            this.grpFiles.TabStop = false;
            this.grpFiles.Text = "OneRoster and CSV Files";
            // 
            // txtORDirectory
            // 
            this.txtORDirectory.Location = new System.Drawing.Point(10, 20);
            this.txtORDirectory.Name = "txtORDirectory";
            this.txtORDirectory.ReadOnly = true;
            this.txtORDirectory.Size = new System.Drawing.Size(440, 20);
            this.txtORDirectory.TabIndex = 0;
            // 
            // btnSetOneRoster
            // 
            this.btnSetOneRoster.Location = new System.Drawing.Point(10, 44);
            this.btnSetOneRoster.Name = "btnSetOneRoster";
            this.btnSetOneRoster.Size = new System.Drawing.Size(215, 23);
            this.btnSetOneRoster.TabIndex = 1;
            this.btnSetOneRoster.Text = "Set OneRoster File Location...";
            this.btnSetOneRoster.UseVisualStyleBackColor = true;
            this.btnSetOneRoster.Click += new System.EventHandler(this.btnSetOneRoster_Click);
            // 
            // btnSyncOneRoster
            // 
            this.btnSyncOneRoster.Location = new System.Drawing.Point(235, 44);
            this.btnSyncOneRoster.Name = "btnSyncOneRoster";
            this.btnSyncOneRoster.Size = new System.Drawing.Size(215, 23);
            this.btnSyncOneRoster.TabIndex = 2;
            this.btnSyncOneRoster.Text = "Sync OneRoster Now";
            this.btnSyncOneRoster.UseVisualStyleBackColor = true;
            this.btnSyncOneRoster.Click += new System.EventHandler(this.btnSyncOneRoster_Click);
            // 
            // txtCSVDirectory
            // 
            this.txtCSVDirectory.Location = new System.Drawing.Point(10, 76);
            this.txtCSVDirectory.Name = "txtCSVDirectory";
            this.txtCSVDirectory.ReadOnly = true;
            this.txtCSVDirectory.Size = new System.Drawing.Size(440, 20);
            this.txtCSVDirectory.TabIndex = 3;
            // 
            // btnSetCSV
            // 
            this.btnSetCSV.Location = new System.Drawing.Point(10, 100);
            this.btnSetCSV.Name = "btnSetCSV";
            this.btnSetCSV.Size = new System.Drawing.Size(215, 23);
            this.btnSetCSV.TabIndex = 4;
            this.btnSetCSV.Text = "Set CSV File Location...";
            this.btnSetCSV.UseVisualStyleBackColor = true;
            this.btnSetCSV.Click += new System.EventHandler(this.btnSetCSV_Click);
            // 
            // btnSyncCSV
            // 
            this.btnSyncCSV.Location = new System.Drawing.Point(235, 100);
            this.btnSyncCSV.Name = "btnSyncCSV";
            this.btnSyncCSV.Size = new System.Drawing.Size(215, 23);
            this.btnSyncCSV.TabIndex = 5;
            this.btnSyncCSV.Text = "Sync CSV File Now";
            this.btnSyncCSV.UseVisualStyleBackColor = true;
            this.btnSyncCSV.Click += new System.EventHandler(this.btnSyncCSV_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(397, 554);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 589);
            this.Controls.Add(this.grpAccount);
            this.Controls.Add(this.grpDirectory);
            this.Controls.Add(this.grpFiles);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "Relay Directory Sync";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.grpAccount.ResumeLayout(false);
            this.grpAccount.PerformLayout();
            this.grpDirectory.ResumeLayout(false);
            this.grpDirectory.PerformLayout();
            this.grpFiles.ResumeLayout(false);
            this.grpFiles.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox grpAccount;
        private System.Windows.Forms.Label lblCustomerID;
        private System.Windows.Forms.TextBox txtCustomerID;
        private System.Windows.Forms.Label lblEmail;
        private System.Windows.Forms.TextBox txtEmail;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.GroupBox grpDirectory;
        private System.Windows.Forms.Label lblAddress;
        private System.Windows.Forms.TextBox txtAddress;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.Label lblDirectoryPassword;
        private System.Windows.Forms.TextBox txtDirectoryPassword;
        private System.Windows.Forms.Label lblEmailAttribute;
        private System.Windows.Forms.TextBox txtEmailAttribute;
        private System.Windows.Forms.CheckBox chkPrependDomain;
        private System.Windows.Forms.CheckBox chkMapUPN;
        private System.Windows.Forms.CheckBox chkUPNEmailFallback;
        private System.Windows.Forms.CheckBox chkScanEntireForest;
        private System.Windows.Forms.Button btnDirectoryObjects;
        private System.Windows.Forms.Label lblOperation;
        private System.Windows.Forms.Label lblCounts;
        private System.Windows.Forms.Button btnSyncNow;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.GroupBox grpFiles;
        private System.Windows.Forms.TextBox txtORDirectory;
        private System.Windows.Forms.Button btnSetOneRoster;
        private System.Windows.Forms.Button btnSyncOneRoster;
        private System.Windows.Forms.TextBox txtCSVDirectory;
        private System.Windows.Forms.Button btnSetCSV;
        private System.Windows.Forms.Button btnSyncCSV;
        private System.Windows.Forms.Button btnSave;
    }
}
