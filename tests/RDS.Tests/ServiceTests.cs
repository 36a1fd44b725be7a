using System;
using System.IO;
using System.Text;
using Xunit;
using static RDS.Tests.TestEnvironment;

namespace RDS.Tests
{
    /// <summary>
    /// Signing in and uploading against the Ralrevio services stand-in; a customer is licensed
    /// only by the test's own call.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void ChallengeRefusesWrongPasswordUnlicensedAndMismatchedCustomer()
        {
            Reset();
            using (var server = StartService())
            {
                Relay relay = new Relay();

                // A wrong password fails before licensing is checked, with the message below.
                Exception wrongPassword = Assert.Throws<Exception>(() => relay.Challenge(SmartSyncCustomer, "smartsync@school.test", "wrong"));
                Assert.Equal("Failed Email: & Password: authentication.", wrongPassword.Message);

                Exception unlicensed = Assert.Throws<Exception>(() => relay.Challenge(SmartSyncCustomer, "smartsync@school.test", "SmartSync1!"));
                Assert.Equal(string.Format(Program.LicenseError, SmartSyncCustomer), unlicensed.Message);

                server.License("ZZ-9999-9999");
                // ZZ-9999-9999 is licensed, but the account belongs to another customer, so the
                // two IDs disagree.
                Exception mismatch = Assert.Throws<Exception>(() => relay.Challenge("ZZ-9999-9999", "smartsync@school.test", "SmartSync1!"));
                Assert.Contains("does not match the customer ID returned", mismatch.Message);

                server.License(SmartSyncCustomer);
                // A lowercased customer ID is accepted, and the uppercase ID comes back.
                RelayUser user = relay.Challenge(SmartSyncCustomer.ToLowerInvariant(), "smartsync@school.test", "SmartSync1!");
                Assert.Equal(SmartSyncCustomer, user.CustomerID);
                Assert.True(user.CloudRostering);
            }
        }

        [Fact]
        public void DirectoryFileUploadsAsBase64OnlyForLicensedCustomer()
        {
            Reset();
            string filename = Path.GetTempFileName();
            // The non-ASCII é gives UTF-8 bytes that an ASCII reading would change, so the base64
            // comparison covers the raw file bytes.
            File.WriteAllText(filename, "{\"users\": [\"é\"]}", Encoding.UTF8);
            using (var server = StartService())
            {
                DirectoryWorker worker = new DirectoryWorker();

                Exception unlicensed = Assert.Throws<Exception>(() => worker.UploadActiveDirectoryFile(PlainCustomer, filename));
                Assert.Contains("is not licensed", unlicensed.Message);

                server.License(PlainCustomer);
                worker.UploadActiveDirectoryFile(PlainCustomer, filename);

                Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(filename)), Encoding.ASCII.GetString(Uploaded(server, PlainCustomer, "directory")));
            }
        }

        [Fact]
        public void QuietCommandLinesLogTheirMessagesInsteadOfWaitingOnABox()
        {
            Reset();
            Settings settings = Settings.Create();
            settings.RelayCustomerID = PlainCustomer;
            settings.RelayEmail = "plain@school.test";
            settings.RelayPassword = "PlainV2!";
            settings.Save();
            // Deleting the log leaves only the messages from the two runs below.
            File.Delete(DataFile("RDS.log"));

            using (var server = StartService())
            {
                // PlainCustomer is not licensed on this server, so the upload logs the license
                // error instead of showing a box.
                RunProgram("/upload /quiet /service-url " + server.BaseURL);
            }
            // No server runs here, and the malformed ID is rejected with the error checked below.
            RunProgram("/sync /customer-id BAD /quiet");

            string log = File.ReadAllText(DataFile("RDS.log"));
            Assert.Contains("ERROR " + Program.SettingsError + ": " + string.Format(Program.LicenseError, PlainCustomer), log);
            Assert.Contains("ERROR Error: Invalid customer ID format with /customer-id switch", log);
        }
    }
}
