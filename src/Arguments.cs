namespace RDS {
    /// <summary>
    /// Holds the run options. Paired switches such as Sync and NoSync are separate fields, so both
    /// can be true at once.
    /// </summary>
    public class Arguments {
        /// <summary>
        /// Set to production by the constructor.
        /// </summary>
        public RunEnvironment Environment; // Default to production.
        /// <summary>
        /// Left null by the constructor.
        /// </summary>
        public string CustomerID;
        public string NetBIOSName;
        public string ServiceURL;
        public bool Quiet; // Default to no message window.
        public bool FixPermissions; // Default to no permission fix.
        public bool Sync; // Default to full sync.
        public bool NoSync; // Default to full sync.
        public bool NoUpload; // Default to upload.
        public bool NoUpdate; // Default to update.
        public bool Update; // Default to no update.
        public bool Upload; // Default to no upload.
        public bool UploadOneRoster;
        public bool UploadCSVFile;
        public bool WriteExtract; // Default to no extract.

        /// <summary>
        /// Sets every switch to false and the environment to production. FixPermissions, CustomerID
        /// and NetBIOSName are not set here and keep their field defaults of false and null.
        /// </summary>
        public Arguments() {
            Environment = RunEnvironment.Production;
            Quiet = false;
            Sync = false;
            NoSync = false;
            NoUpload = false;
            NoUpdate = false;
            Update = false;
            Upload = false;
            UploadOneRoster = false;
            UploadCSVFile = false;
            WriteExtract = false;
        }
    }
}
