/*
 * Holds the service configuration and moves it to and from a JSON file. Load reads the file,
 * decrypts both passwords with Crypto and fills in defaults. Save encrypts the passwords, drops
 * the default e-mail attribute, omits CustomerID through SaveContractResolver, and then restores
 * the in-memory values. The parameterless Load picks the config file, else the default file, else
 * built-in defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;


namespace RDS
{
    public class Settings
    {
        public int Version = 1;
        public string RelayCustomerID;
        public string RelayEmail;
        public string RelayPassword;
        public string ORDirectory;
        public string CSVDirectory;
        public string CustomerID;
        public bool PrependDomain;
        public bool MapUPN;
        public bool UPNEmailFallback;
        public bool ScanEntireForest;
        public List<string> EmailAttribute;
        public Directory Directory;

        static string CryptoPassword = Obfuscator.Reveal("h1xWvMmohvs2jwQ+izHbfvzcnvdtqbN+rx65rZbHpg+vvcjr9rnlgxjI6tBw6q4V3p7G0pDmP+atG+96+FdhWC");
        static string CryptoSalt = Obfuscator.Reveal("XVZZR2h2anCNj5qomJVukqOHhq2jkam+zp6mprOuy6M");

        /// <summary>
        /// Save writes only to FileName, while DefaultFileName is only read as a fallback.
        /// </summary>
        public static string FileName { get { return Path.Combine(Program.ActiveDirectoryPath, "RDS.config"); } }
        public static string DefaultFileName { get { return Path.Combine(Program.ActiveDirectoryPath, "RDS.config.default"); } }

        /// <summary>
        /// Sets defaults for new settings; Directory stays null until Create fills it.
        /// </summary>
        public Settings()
        {
            PrependDomain = true;
            MapUPN = false;
            UPNEmailFallback = false;
            ScanEntireForest = false;
            EmailAttribute = new List<string>();
        }

        public static Settings Create()
        {
            Settings settings = new Settings();
            settings.Directory = Directory.Create();
            return settings;
        }

        public static Settings Default()
        {
            return Create();
        }

        /// <summary>
        /// Returns null when the file is missing or anything fails while reading or fixing it up.
        /// For example, a file without a Directory object makes the Directory.Password check throw,
        /// which is caught.
        /// </summary>
        public static Settings Load(string filename)
        {
            if (!File.Exists(filename))
            {
                Program.Logger.Info("Settings file {0} does not exist", filename);
                return null;
            }
            try
            {
                using (StreamReader sr = File.OpenText(filename))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    Settings settings = (Settings)serializer.Deserialize(sr, typeof(Settings));
                    Crypto crypto = new Crypto(CryptoPassword, CryptoSalt);
                    if (settings.RelayPassword != null)
                    {
                        // Decrypt returns null on failure, so a password that can't be decrypted
                        // is loaded as null rather than stopping the load.
                        settings.RelayPassword = crypto.Decrypt(settings.RelayPassword);
                    }
                    if (settings.Directory.Password != null)
                    {
                        settings.Directory.Password = crypto.Decrypt(settings.Directory.Password);
                    }
                    if (settings.ORDirectory == null)
                    {
                        settings.ORDirectory = Program.Default_OneRosterDirectory;
                    }
                    if (settings.CSVDirectory == null)
                    {
                        settings.CSVDirectory = Program.Default_CSVDirectory;
                    }
                    // An empty list stands for the default e-mail attribute "mail", which Save
                    // strips again.
                    if (settings.EmailAttribute.Count == 0)
                    {
                        settings.EmailAttribute.Add("mail");
                    }
                    return settings;
                }
            }
            catch (Exception e)
            {
                Program.Logger.Error("Failed to load settings file {0}: {1}", filename, e.Message);
                return null;
            }
        }

        /// <summary>
        /// A fallback is used only when the config file does not exist. If the file exists but
        /// fails to load, the result is null.
        /// </summary>
        public static Settings Load()
        {
            Settings settings;
            if (File.Exists(FileName))
            {
                settings = Load(FileName);
            }
            else
            if (File.Exists(DefaultFileName))
            {
                settings = Load(DefaultFileName);
            }
            else
            {
                settings = Default();
            }
            // The /customer-id switch names the customer that a sync without a Ralrevio e-mail
            // uses.
            if (settings != null && Program.Args.CustomerID != null)
            {
                settings.CustomerID = Program.Args.CustomerID;
            }
            return settings;
        }

        /// <summary>
        /// The passwords are encrypted into the fields only for the write and restored afterwards,
        /// even when the write fails. A null password is encrypted as empty text, so it loads back
        /// as an empty string.
        /// </summary>
        public void Save()
        {
            string saveRelayPassword = RelayPassword;
            string saveDirectoryPassword = Directory.Password;
            Crypto crypto = new Crypto(CryptoPassword, CryptoSalt);
            RelayPassword = crypto.Encrypt(RelayPassword);
            Directory.Password = crypto.Encrypt(Directory.Password);
            List<string> saveEmailAttribute = EmailAttribute;
            // A list holding just "mail" is saved as empty, matching the default that Load fills
            // back in.
            if (EmailAttribute.Count == 1 && String.Compare(EmailAttribute[0], "mail") == 0)
            {
                EmailAttribute = new List<string>();
            }
            try
            {
                using (StreamWriter sw = File.CreateText(FileName))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Formatting = Formatting.Indented;
                    serializer.ContractResolver = SaveContractResolver.Instance;
                    serializer.Serialize(sw, this);
                }
            }
            catch (Exception e)
            {
                Program.Logger.Error("Failed to save settings file: {0}", e.Message);
            }
            RelayPassword = saveRelayPassword;
            Directory.Password = saveDirectoryPassword;
            EmailAttribute = saveEmailAttribute;
        }

        /// <summary>
        /// The copy shares the Directory object and the EmailAttribute list with the original.
        /// </summary>
        public Settings ShallowCopy()
        {
            return (Settings)MemberwiseClone();
        }

        /// <summary>
        /// Gives the copy its own EmailAttribute list and a Directory from Directory.DeepCopy, so
        /// list edits on the copy don't affect the original.
        /// </summary>
        public Settings DeepCopy()
        {
            Settings settings = (Settings)MemberwiseClone();
            settings.EmailAttribute = new List<string>(EmailAttribute);
            settings.Directory = Directory.DeepCopy();
            return settings;
        }
    }
}
