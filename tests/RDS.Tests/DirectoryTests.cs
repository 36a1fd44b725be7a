using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static RDS.Tests.TestEnvironment;

namespace RDS.Tests
{
    /// <summary>
    /// Reading the seeded Samba directory and turning it into Directory.json.
    /// </summary>
    public class DirectoryTests
    {
        /// <summary>
        /// The backslash escapes the comma inside the name, so a plain split on commas would cut
        /// this DN into seven parts instead of six.
        /// </summary>
        const string AnnSmith = @"CN=Smith\, Ann,OU=Staff,OU=South,OU=Schools," + DomainDN;

        [Fact]
        public void DNParseKeepsEscapedCommaInOnePart()
        {
            DN dn = DN.Parse(AnnSmith);

            // Six parts: the CN, three OUs and the two DC parts of the domain.
            Assert.Equal(6, dn.Parts.Count);
            Assert.Equal(@"CN=Smith\, Ann", dn.Parts[0]);
            Assert.Equal(AnnSmith, dn.Format());
            // Parts is a live list, so removing the first entry and formatting again yields the
            // parent container's DN.
            dn.Parts.RemoveAt(0);
            Assert.Equal("OU=Staff,OU=South,OU=Schools," + DomainDN, dn.Format());
            Assert.Equal("", DN.Parse("").Format());
        }

        [Fact]
        public void ExtractorReadsSeededDirectory()
        {
            Reset();
            DirectoryCache cache = new DirectoryCache();

            new DirectoryExtractor(DirectorySettings(), cache).Extract();

            Assert.Equal("SCHOOL", cache.NetBIOSName);
            DirectoryUser ann = cache.Users[AnnSmith];
            Assert.Equal("OU=Staff,OU=South,OU=Schools," + DomainDN, ann.OU);
            Assert.Equal("SCHOOL", ann.Domain);
            Assert.Equal("asmith", ann.SAMAccountName);
            Assert.Equal("ann.smith@school.test", ann.Mail);
            Assert.NotEqual(Guid.Empty, ann.ObjectGUID);
            Assert.StartsWith("S-1-5-21-", ann.SID);
            // Groups holds group DNs, and Domain Users appears alongside the directly assigned
            // Helpers group.
            Assert.Contains(HelpersGroup, ann.Groups);
            Assert.Contains("CN=Domain Users,CN=Users," + DomainDN, ann.Groups);

            DirectoryUser lucy = cache.Users["CN=Lucy Green," + StudentsOU];
            Assert.Null(lucy.Mail);
            Assert.Equal("lgreen@school.test", lucy.UserPrincipalName);

            Assert.Equal("OU=South,OU=Schools," + DomainDN, cache.OUs["OU=Staff,OU=South,OU=Schools," + DomainDN].Parent.DN);
            Assert.Equal("OU=North,OU=Schools," + DomainDN, cache.Groups[NorthStaffGroup].OU);
            Assert.Contains(HelpersGroup, cache.Groups[NorthStaffGroup].Members);
            // Parent is the containing object's DN even when that container is a CN rather than an
            // OU.
            Assert.Equal("CN=Users," + DomainDN, cache.Groups["CN=Domain Users,CN=Users," + DomainDN].Parent.DN);
        }

        [Fact]
        public void SyncWritesOnlySelectedOUAndGroupWithNestedMembers()
        {
            Reset();
            Program.Args.NoUpload = true;
            Settings settings = DirectorySettings();
            settings.CustomerID = "XX-XXXX-XXXX";
            // The lowercased DN still selects the Students OU, so filter matching ignores case.
            settings.Directory.Filters.Add(new Filter(FilterType.OU, StudentsOU.ToLowerInvariant()));
            settings.Directory.Filters.Add(new Filter(FilterType.Group, NorthStaffGroup));
            DirectoryWorker worker = new DirectoryWorker();
            worker.Control = new WorkerControl();

            worker.ProcessActiveDirectories(settings);

            Assert.Equal(WorkerOperation.Finished, worker.Status.Operation);
            JObject json = ReadJson("Directory.json");
            Assert.Equal("XX-XXXX-XXXX", (string)json["CustomerID"]);
            // lgreen and tbrown come from the Students OU, and asmith is reached only through
            // Helpers nested in North Staff. Each name carries the NetBIOS domain prefix.
            Assert.Equal(new[] { @"SCHOOL\asmith", @"SCHOOL\jsmith", @"SCHOOL\lgreen", @"SCHOOL\mjones", @"SCHOOL\tbrown" },
                json["users"].Select(x => (string)x["sAMAccountName"]).OrderBy(x => x));
            // Output DNs drop the domain's DC parts, and only the selected group is written.
            Assert.Equal(new[] { "CN=North Staff,OU=North,OU=Schools" }, json["groups"].Select(x => (string)x["dn"]));
            // The selected Students OU is written along with its ancestors North and Schools, and
            // North also holds the selected group.
            Assert.Equal(new[] { "OU=North,OU=Schools", "OU=Schools", "OU=Students,OU=North,OU=Schools" },
                json["ous"].Select(x => (string)x["dn"]).OrderBy(x => x));
            JToken group = json["groups"][0];
            JToken ann = json["users"].Single(x => (string)x["sAMAccountName"] == @"SCHOOL\asmith");
            // Ann's groups are reduced to the one written group, referenced by objectGUID, so
            // Helpers and Domain Users are dropped.
            Assert.Equal(new[] { (string)group["objectGUID"] }, ann["groups"].Select(x => (string)x));
            // Ann's own OU was not selected, so no ou is written for her.
            Assert.Null(ann["ou"]);
            Assert.Contains((string)ann["objectGUID"], group["members"].Select(x => (string)x));
        }

        [Fact]
        public void TransformerFollowsNestedGroupsThroughCycles()
        {
            // A contains B, B contains C and C contains A. Following nested members must therefore
            // stop at groups already seen.
            DirectoryCache cache = new DirectoryCache();
            foreach (string name in new[] { "A", "B", "C", "D" })
                cache.Groups.Add("CN=" + name + ",DC=x", new DirectoryGroup { DN = "CN=" + name + ",DC=x" });
            cache.Groups["CN=A,DC=x"].Members.Add("CN=B,DC=x");
            cache.Groups["CN=B,DC=x"].Members.Add("CN=C,DC=x");
            cache.Groups["CN=C,DC=x"].Members.Add("CN=A,DC=x");
            cache.OUs.Add("OU=Kept,DC=x", new DirectoryOU { DN = "OU=Kept,DC=x" });
            DirectoryUser deep = new DirectoryUser { DN = "CN=deep,DC=x" };
            deep.Groups.Add("CN=C,DC=x");
            // other sits in an OU that is in the cache, but no OU is selected, so it is trimmed
            // just like outside.
            DirectoryUser other = new DirectoryUser { DN = "CN=other,DC=x", OU = "OU=Kept,DC=x" };
            other.Groups.Add("CN=D,DC=x");
            DirectoryUser outside = new DirectoryUser { DN = "CN=outside,DC=x" };
            outside.Groups.Add("CN=D,DC=x");
            foreach (DirectoryUser user in new[] { deep, other, outside })
                cache.Users.Add(user.DN, user);

            DirectoryTransformer transformer = new DirectoryTransformer(cache);
            transformer.Groups.Add("cn=a,dc=x");
            transformer.TrimGroups = true;
            transformer.TrimUsers = true;
            transformer.Transform();

            // With TrimGroups only the selected group survives, and B and C are removed even
            // though the cycle reaches them.
            Assert.Equal(new[] { "CN=A,DC=x" }, cache.Groups.Keys);
            Assert.Equal(new[] { "CN=deep,DC=x" }, cache.Users.Keys);
            // deep's membership in C is rewritten to A, the selected group that C sits under.
            Assert.Equal(new[] { "CN=A,DC=x" }, deep.Groups);
            Assert.Single(cache.OUs);
        }

        [Fact]
        public void SyncCommandWithCustomerIdAndNoEmailWritesExtractAndDirectory()
        {
            Reset();
            Settings settings = DirectorySettings();
            settings.Directory.Filters.Add(new Filter(FilterType.OU, StudentsOU));
            // The program runs as a separate process and reads these saved settings from the data
            // folder.
            settings.Save();
            File.Delete(DataFile("RDS.log"));

            using (var server = StartService())
            {
                string output = RunProgram("/sync /customer-id XX-XXXX-XXXX /noupload /writeextract /service-url " + server.BaseURL);
                Assert.True(File.Exists(DataFile("Directory.json")), output);
            }

            JObject directory = ReadJson("Directory.json");
            Assert.Equal("XX-XXXX-XXXX", (string)directory["CustomerID"]);
            Assert.Equal(new[] { "lucy", "tom" }, directory["users"].Select(x => ((string)x["givenName"]).ToLowerInvariant()).OrderBy(x => x));
            Assert.Equal("tom.brown@school.test", (string)directory["users"].Single(x => (string)x["givenName"] == "Tom")["email"]);
            // Extract.json holds unfiltered users, so Administrator appears there although
            // Directory.json has only Lucy and Tom.
            Assert.Contains(ReadJson("Extract.json")["users"], x => (string)x["sAMAccountName"] == @"SCHOOL\Administrator");
            string log = File.ReadAllText(DataFile("RDS.log"));
            Assert.Contains("Recursively updating file and directory permissions in " + Program.ActiveDirectoryPath, log);
            // The failed update-version check is logged and the sync still produces
            // Directory.json.
            Assert.Contains("Failed to get available update version", log);
        }
    }
}
