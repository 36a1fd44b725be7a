/*
 * Pulls organizational units, users and groups out of an LDAP directory through
 * System.DirectoryServices and files them in a shared DirectoryCache. Extract drives a fixed
 * order: it binds to the configured address, reads the rootDSE naming contexts, and reads the
 * partitions crossRef entries to learn NetBIOS names and other domains. It then pulls OUs, users
 * and groups, and lets the cache link parents through a DN search callback. With forest scanning
 * on, the OU, user, group and link steps repeat for the recorded subdirectories before the cache
 * adds primary groups to users. Progress goes to an optional callback with the cache counts, and
 * an optional worker control is polled between steps and records so a stop request ends the run
 * early.
 */
using NLog;
using System;
using System.DirectoryServices;
using System.Security.Principal;
using System.Text;

namespace RDS
{
    /// <summary>
    /// Holds no state of its own beyond the settings, the cache it fills and the two optional
    /// hooks, so one instance writes into whatever cache it was given; running Extract twice on the
    /// same cache adds the same objects again.
    /// </summary>
    class DirectoryExtractor
    {
        /// <summary>
        /// The first argument is a phase code (1 directory info and partitions, 2 OUs, 3 users, 4
        /// groups); the other three are the current OU, user and group counts read straight from
        /// the cache.
        /// </summary>
        public delegate void ProgressDelegate(int status, int ous, int users, int groups);
        /// <summary>
        /// Optional; when null, UpdateProgress does nothing and extraction runs without reporting.
        /// </summary>
        public ProgressDelegate Progress;
        public Settings Settings;
        public DirectoryCache Cache;
        /// <summary>
        /// Not set by the constructor; while it stays null every stop check is skipped and the run
        /// always goes to the end unless an exception ends it.
        /// </summary>
        public WorkerControl Control;

        /// <summary>
        /// Constructs an instance of the class.
        /// </summary>
        public DirectoryExtractor(Settings settings, DirectoryCache cache)
        {
            // Settings supplies the connection address, credentials and options such as
            // PrependDomain, ScanEntireForest and EmailAttribute; the cache receives every
            // extracted object.
            Settings = settings;
            Cache = cache;
        }

        /// <summary>
        /// Extracts the data from the directory.
        /// </summary>
        public void Extract()
        {
            // Credentials from these settings are reused for the root connection and, in forest
            // mode, for every subdirectory connection.
            var directory = Settings.Directory;
            var settingsLdapAddress = directory.GetLDAPAddress();

            Program.Logger.Info("Connecting to directory {0}", settingsLdapAddress);

            // The entry stays open for the whole root pass, including the link callbacks below,
            // which capture it; they must finish before the using block disposes it.
            using (DirectoryEntry entry = new DirectoryEntry(settingsLdapAddress, directory.Username, directory.Password))
            {
                try
                {
                    // DirectoryEntry binds lazily, so reading Properties and then NativeObject
                    // forces the bind here; a bad address or bad credentials fail at this point
                    // and are logged with the address before being rethrown.
                    if (entry.Properties.Count > 0)
                        _ = entry.NativeObject;
                }
                catch (Exception e)
                {
                    Program.Logger.Error("Failed to connect to directory {0}: {1}", settingsLdapAddress, e.Message);
                    throw e;
                }

                // Each step below has its own catch that logs which step failed and rethrows, and
                // this outer catch logs again, so one failure leaves two error lines.
                try
                {
                    // If the user specified the NetBIOS name, use it.
                    if (Program.Args.NetBIOSName != null &&
                        Program.Args.NetBIOSName != "")
                    {
                        // Setting the name before ExtractPartitionsConfig matters: that method
                        // only fills Cache.NetBIOSName when it is still null or empty, so a name
                        // given on the command line wins over the one read from the directory.
                        Cache.NetBIOSName = Program.Args.NetBIOSName;

                        Program.Logger.Info("Using specified NetBIOS name {0}", Cache.NetBIOSName);
                    }
                    try
                    {
                        // Must run first: it fills RootDN and DNSHostname, which
                        // ExtractPartitionsConfig needs to build its search path and pick out the
                        // root domain.
                        ExtractDirectoryInfo(entry);
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("ExtractDirectoryInfo(entry); - Exception: {0}", e.Message);
                        throw e;
                    }

                    try
                    {
                        // Also fills Cache.SubDirectories, which the forest pass below walks;
                        // after this call Cache.NetBIOSName holds either the argument value or the
                        // root domain's name.
                        ExtractPartitionsConfig(entry);
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("ExtractPartitionsConfig(entry); -  Exception: {0}", e.Message);
                        throw e;
                    }

                    // A stop here returns from Extract altogether, so the forest pass and
                    // AddPrimaryGroups are skipped as well and the cache is left partly filled.
                    if (Control != null &&
                        Control.IsStop())
                        return;
                    try
                    {
                        Program.Logger.Info("Extracting directory OUs");
                        // OUs go before users and groups because those two steps set an object's
                        // OU only when its parent path is already a key in Cache.OUs.
                        ExtractAllOUs(entry);
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("ExtractAllOUs(entry); -  Exception: {0}", e.Message);
                        throw e;
                    }

                    if (Control != null &&
                        Control.IsStop())
                        return;
                    try
                    {
                        Program.Logger.Info("Extracting directory users");

                        // With PrependDomain off, domain stays null and ExtractAllUsers leaves
                        // each user's Domain unset.
                        string domain = null;

                        if (Settings.PrependDomain)
                            domain = Cache.NetBIOSName;

                        ExtractAllUsers(entry, domain);
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("ExtractAllUsers(entry, domain); -  Exception: {0}", e.Message);
                        throw e;
                    }

                    if (Control != null &&
                        Control.IsStop())
                        return;
                    try
                    {
                        Program.Logger.Info("Extracting directory groups");
                        // Groups come after users; the cache therefore already holds every user
                        // when the group step and the linking below run.
                        ExtractAllGroups(entry);
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("ExtractAllGroups(entry); -  Exception: {0}", e.Message);
                        throw e;
                    }

                    if (Control != null &&
                        Control.IsStop())
                        return;

                }
                catch (Exception e)
                {
                    Program.Logger.Error("Failed to extract directory - Exception: {0}", e.Message);
                    throw e;
                }

                // Linking runs only after every extraction step above has finished, so the cache
                // holds the full set of OUs, users and groups for this directory when parents are
                // resolved.
                try
                {
                    try
                    {
                        Program.Logger.Info("Linking directory OU parents");

                        // The callback ignores its first argument and runs Search for the given
                        // distinguished name on this connection, returning null when nothing
                        // matches.
                        Cache.LinkOUParents(delegate (DirectoryObject ou, string dn) { return Search(entry, dn); });
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Linking directory OU parents -  Exception: {0}", e.Message);

                        throw e;
                    }

                    if (Control != null &&
                        Control.IsStop())
                        return;
                    try
                    {

                        Program.Logger.Info("Linking directory group parents");

                        // Same lookup callback as for OUs, handed to the group linking step.
                        Cache.LinkGroupParents(delegate (DirectoryObject group, string dn) { return Search(entry, dn); });

                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Linking directory group parents -  Exception: {0}", e.Message);

                        throw e;
                    }

                    if (Control != null &&
                        Control.IsStop())
                        return;
                }
                catch (Exception e)
                {
                    Program.Logger.Error("Failed to link directory objects: Exception: {0}", e.Message);

                    throw e;
                }
            }

            // Subdirectories come from the crossRef entries whose dnsRoot differed from the root
            // DNS domain; when the list is empty this block does nothing.
            if (Settings.ScanEntireForest)
            {
                foreach (var subDirectory in Cache.SubDirectories)
                {
                    string url = "LDAP://" + subDirectory.DNSName;

                    Program.Logger.Info("Connecting to directory {0}", url);

                    // ExtractDirectoryInfo and ExtractPartitionsConfig are not repeated for
                    // subdirectories, so RootDN, DefaultDN, ConfigDN, DNSHostname and the cache's
                    // NetBIOS name keep the root directory's values.
                    using (DirectoryEntry entry = new DirectoryEntry(url, directory.Username, directory.Password))
                    {
                        try
                        {
                            if (entry.Properties.Count > 0)
                                _ = entry.NativeObject;
                        }
                        catch (Exception e)
                        {
                            Program.Logger.Error("Failed to connect to subdirectory {0}: Exception: {1}", url, e.Message);
                            throw e;
                        }

                        try
                        {
                            try
                            {
                                // Results go into the same cache collections as the root pass, so
                                // the counts reported to Progress keep growing across directories.
                                Program.Logger.Info("ScanEntireForest Extracting subdirectory {0} OUs", subDirectory.DN);
                                ExtractAllOUs(entry);
                            }
                            catch (Exception e)
                            {
                                Program.Logger.Error("ScanEntireForest  ExtractAllOUs(entry); -  Exception: {0}", e.Message);
                                throw e;
                            }

                            if (Control != null &&
                                Control.IsStop())
                                return;
                            try
                            {
                                Program.Logger.Info("ScanEntireForest Extracting subdirectory {0} users", subDirectory.DN);

                                string domain = null;

                                // Each subdirectory's users get that subdirectory's own NetBIOS
                                // name, not the root one, when PrependDomain is on.
                                if (Settings.PrependDomain)
                                    domain = subDirectory.NetBIOSName;

                                ExtractAllUsers(entry, domain);
                            }
                            catch (Exception e)
                            {
                                Program.Logger.Error("ScanEntireForest ExtractAllUsers(entry, domain); -  Exception: {0}", e.Message);
                                throw e;
                            }

                            if (Control != null &&
                                Control.IsStop())
                                return;
                            try
                            {
                                Program.Logger.Info("ScanEntireForest Extracting subdirectory {0} groups", subDirectory.DN);
                                ExtractAllGroups(entry);
                            }
                            catch (Exception e)
                            {
                                Program.Logger.Error("ScanEntireForest ExtractAllGroups(entry); -  Exception: {0}", e.Message);
                                throw e;
                            }

                            if (Control != null &&
                                Control.IsStop())
                                return;
                        }
                        catch (Exception e)
                        {
                            Program.Logger.Error("Failed to extract subdirectory {0}: Exception: {1}", subDirectory.DN, e.Message);

                            throw e;
                        }

                        try
                        {
                            try
                            {
                                Program.Logger.Info("ScanEntireForest Linking directory OU parents");

                                // This callback searches the subdirectory connection, so lookups
                                // made during this link step run against that directory rather
                                // than the root one.
                                Cache.LinkOUParents(delegate (DirectoryObject ou, string dn) { return Search(entry, dn); });
                            }
                            catch (Exception e)
                            {
                                Program.Logger.Error("ScanEntireForest Linking directory OU parents -  Exception: {0}", e.Message);

                                throw e;
                            }

                            if (Control != null &&
                                Control.IsStop())
                                return;
                            try
                            {
                                Program.Logger.Info("ScanEntireForest Linking directory group parents");

                                Cache.LinkGroupParents(delegate (DirectoryObject group, string dn) { return Search(entry, dn); });
                            }
                            catch (Exception e)
                            {
                                Program.Logger.Error("ScanEntireForest Linking directory group parents -  Exception: {0}", e.Message);

                                throw e;
                            }

                            if (Control != null &&
                                Control.IsStop())
                                return;
                        }
                        catch (Exception e)
                        {
                            Program.Logger.Error("Failed to link subdirectory {0} objects: Exception: {1}", subDirectory.DN, e.Message);

                            throw e;
                        }
                    }
                }
            }

            // Runs last, after the root pass and any forest pass, so every user and group gathered
            // from all directories is in the cache when primary groups are assigned.
            Program.Logger.Info("Adding primary group to users");

            Cache.AddPrimaryGroups();
        }

        /// <summary>
        /// Reads the three counts at call time, so a report reflects whatever the cache holds at
        /// that moment, across all directories scanned so far.
        /// </summary>
        void UpdateProgress(int status)
        {
            if (Progress != null)
                Progress(status, Cache.OUs.Count, Cache.Users.Count, Cache.Groups.Count);
        }

        /// <summary>
        /// Extracts directory information.
        /// </summary>
        /// <param name="entry">Directory entry.</param>
        void ExtractDirectoryInfo(DirectoryEntry entry)
        {
            // Both the start and the end of this step report phase 1; the counts stay unchanged
            // because nothing is added to the cache here.
            UpdateProgress(1);

            // Save the current entry path to revert at the end.
            var revert = entry.Path;

            // The naming-context attributes below are read from the entry at this rootDSE path;
            // the original path is put back once all four values are read.
            entry.Path += "/rootDSE";

            // rootDomainNamingContext is the forest root's naming context; RootDN is later used to
            // build the partitions path.
            object value = entry.Properties["rootDomainNamingContext"].Value;

            if (value == null)
                throw new Exception("Failed to find root DN (rootDomainNamingContext)");

            Cache.RootDN = value.ToString();

            Program.Logger.Info("Found root DN (rootDomainNamingContext) {0}", Cache.RootDN);

            // defaultNamingContext is the naming context of the domain the bound server belongs
            // to.
            value = entry.Properties["defaultNamingContext"].Value;

            if (value == null)
                throw new Exception("Failed to find default DN (defaultNamingContext)");

            Cache.DefaultDN = value.ToString();

            Program.Logger.Info("Found default DN (defaultNamingContext) {0}", Cache.DefaultDN);

            value = entry.Properties["configurationNamingContext"].Value;

            if (value == null)
                throw new Exception("Failed to find configuration DN (configurationNamingContext)");

            Cache.ConfigDN = value.ToString();

            Program.Logger.Info("Found configuration DN (configurationNamingContext) {0}", Cache.ConfigDN);

            // dnsHostName is the bound server's host name; ExtractPartitionsConfig cuts the DNS
            // domain out of it. Any of these four attributes missing ends the run with an
            // exception.
            value = entry.Properties["dnsHostName"].Value;

            if (value == null)
                throw new Exception("Failed to find DNS hostname (dnsHostname)");

            Cache.DNSHostname = value.ToString();

            Program.Logger.Info("Found DNS hostname (dnsHostname) {0}", Cache.DNSHostname);

            // Revert the entry to the original path.
            entry.Path = revert;

            UpdateProgress(1);
        }

        /// <summary>
        /// Extracts partition configuration from the directory. This configuration holds the
        /// NetBIOS name of the domain(s).
        /// </summary>
        void ExtractPartitionsConfig(DirectoryEntry entry)
        {
            // Needs Cache.DNSHostname and Cache.RootDN from ExtractDirectoryInfo; calling it first
            // would fail on the null hostname.
            UpdateProgress(1);

            // Parse the DNS domain from the hostname
            var index = Cache.DNSHostname.IndexOf('.');

            if (index == -1)
                throw new Exception("Failed to parse DNS domain from DNS hostname");

            // Drops the host label and keeps the rest, for example "dc1.corp.local" gives
            // "corp.local"; a hostname with no dot throws above instead.
            var domain = Cache.DNSHostname.Substring(index + 1);

            Program.Logger.Info("Parsed DNS domain {0} from DNS hostname {1}",
                domain, Cache.DNSHostname);

            // Save the current entry path to revert at the end.
            var revert = entry.Path;

            // For a RootDN of "DC=corp,DC=local" this is
            // "CN=Partitions,CN=Configuration,DC=corp,DC=local", the container holding the
            // crossRef entries.
            var ldapPath = "CN=Partitions,CN=Configuration," + Cache.RootDN;

            entry.Path = entry.Path + "/" + ldapPath;

            Program.Logger.Info("Retrieving partitions configuration from LDAP path {0}",
                entry.Path);

            // No PageSize is set here, unlike the OU, user and group searches.
            DirectorySearcher searcher = new DirectorySearcher(entry);
            searcher.SearchScope = SearchScope.Subtree;
            // Each crossRef object describes one partition; only those carrying a NetBIOS name, a
            // dnsRoot and an nCName are kept below.
            searcher.Filter = "(objectCategory=crossRef)";
            searcher.PropertiesToLoad.Add("cn");
            searcher.PropertiesToLoad.Add("distinguishedName");
            searcher.PropertiesToLoad.Add("dnsRoot");
            searcher.PropertiesToLoad.Add("nCName");
            searcher.PropertiesToLoad.Add("nETBIOSName");

            if (Control != null &&
                Control.IsStop())
                return;

            using (SearchResultCollection results = searcher.FindAll())
            {
                foreach (SearchResult result in results)
                {
                    if (Control != null &&
                        Control.IsStop())
                        return;

                    // Keeps only entries whose distinguishedName ends with
                    // ",CN=Partitions,CN=Configuration,<root DN>", compared without case; any
                    // result that does not match is skipped.
                    if (result.Properties["distinguishedName"] != null &&
                        !result.Properties["distinguishedName"][0].ToString().EndsWith("," + ldapPath, StringComparison.OrdinalIgnoreCase))
                        continue;

                    object value = null;

                    string NetBIOSName = null;
                    ResultPropertyValueCollection values = result.Properties["nETBIOSName"];

                    if (values != null && values.Count > 0)
                    {
                        value = values[0];

                        if (value != null)
                            NetBIOSName = value.ToString();
                    }

                    // crossRefs with no NetBIOS name are skipped before any other attribute is
                    // read.
                    if (NetBIOSName == null)
                        continue;

                    string DNSRoot = null;
                    values = result.Properties["dnsRoot"];

                    if (values != null && values.Count > 0)
                    {
                        value = values[0];

                        if (value != null)
                            DNSRoot = value.ToString();
                    }

                    string DN = null;
                    values = result.Properties["nCName"];

                    if (values != null && values.Count > 0)
                    {
                        value = values[0];

                        if (value != null)
                            DN = value.ToString();
                    }

                    // Both the DNS root and the naming context are needed to record a directory,
                    // so an entry missing either is dropped.
                    if (DNSRoot == null ||
                        DN == null)
                        continue;

                    // Case-insensitive match of dnsRoot against the parsed domain; "CORP.local"
                    // matches "corp.local" and marks the root directory, every other crossRef
                    // becomes a subdirectory.
                    if (String.Compare(DNSRoot, domain, true) == 0)
                    {
                        // Record the NetBIOS name and DN of the root directory.
                        Program.Logger.Info("Found root directory {0} ({1}) having NETBIOS name {2}",
                            DN,
                            DNSRoot, 
                            NetBIOSName);

                        if (Cache.NetBIOSName == null ||
                            Cache.NetBIOSName == "")
                        {
                            Cache.NetBIOSName = NetBIOSName;
                        }
                    }
                    else
                    {
                        // Add the NetBIOS name of the subdirectory.
                        Program.Logger.Info("Found subdirectory {0} ({1}) having NETBIOS name {2}",
                            DN,
                            DNSRoot,
                            NetBIOSName);

                        // These records are what the forest pass in Extract connects to, each by
                        // DNSName, with NetBIOSName used for PrependDomain.
                        Cache.SubDirectories.Add(
                            new DirectoryConfig()
                            {
                                DN = DN,
                                NetBIOSName = NetBIOSName,
                                DNSName = DNSRoot
                            });
                    }

                }
            }

            // Revert the entry to the original path.
            entry.Path = revert;

            try
            {
                // Throws only when the name is the empty string; the throw is caught at once,
                // logged with the method name and rethrown to Extract.
                if (Cache.NetBIOSName != null &&
                    Cache.NetBIOSName.Length == 0)
                    throw new Exception("Failed to find NetBIOS name");
            }
            catch (Exception e)
            {
                Program.Logger.Error("ExtractPartitionsConfig -  Invalid  Cache.NetBIOSName: {0}", e.Message);
                throw e;
            }
            UpdateProgress(1);
        }

        /// <summary>
        /// Escapes a value for use inside an LDAP search filter.
        /// </summary>
        internal static string EscapeFilterValue(string value)
        {
            // Null and empty input come back unchanged, so callers get null back for null.
            if (string.IsNullOrEmpty(value))
                return value;

            var builder = new StringBuilder(value.Length);

            // Replaces each LDAP filter special character with a backslash and its two-digit hex
            // code and copies other characters as they are, for example "a(b)*" becomes
            // "a\28b\29\2a".
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': builder.Append("\\5c"); break;
                    case '*': builder.Append("\\2a"); break;
                    case '(': builder.Append("\\28"); break;
                    case ')': builder.Append("\\29"); break;
                    case '\0': builder.Append("\\00"); break;
                    default: builder.Append(c); break;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Search for an object by their DN.
        /// </summary>
        DirectoryObject Search(DirectoryEntry entry, string dn)
        {
            // Searches the whole subtree under the entry's current path, so a distinguished name
            // outside that subtree is not found and null is returned.
            DirectorySearcher searcher = new DirectorySearcher(entry);
            searcher.SearchScope = SearchScope.Subtree;
            // The value is escaped first so brackets, asterisks or backslashes in a distinguished
            // name cannot change the filter's structure.
            searcher.Filter = "(distinguishedName=" + EscapeFilterValue(dn) + ")";
            searcher.PropertiesToLoad.Add("distinguishedName");
            searcher.PropertiesToLoad.Add("objectGUID");

            SearchResult result = searcher.FindOne();

            if (result == null)
                return null;

            // The returned object carries only the distinguished name and, when present, the GUID;
            // it is a fresh object, not one taken from the cache.
            DirectoryObject o = new DirectoryObject();

            o.DN = result.Properties["distinguishedName"][0].ToString();

            object value = result.Properties["objectGUID"][0];

            // objectGUID arrives as a 16-byte array, which the Guid constructor takes as it is.
            if (value != null)
                o.ObjectGUID = new Guid((byte[])value);

            return o;
        }

        /// <summary>
        /// Extracts all OUs from the directory.
        /// </summary>
        void ExtractAllOUs(DirectoryEntry entry)
        {
            // Phase 2 is reported at the start, every tenth OU and at the end.
            UpdateProgress(2);

            DirectorySearcher searcher = new DirectorySearcher(entry);
            searcher.SearchScope = SearchScope.Subtree;
            searcher.Filter = "(objectClass=OrganizationalUnit)";
            searcher.PropertiesToLoad.Add("distinguishedName");
            searcher.PropertiesToLoad.Add("objectGUID");
            // Setting a page size makes FindAll fetch results in pages of 1000, so directories
            // with more objects than a single server response allows are still read in full.
            searcher.PageSize = 1000;

            if (Control != null &&
                Control.IsStop())
                return;

            using (SearchResultCollection results = searcher.FindAll())
            {
                foreach (SearchResult result in results)
                {
                    if (Control != null &&
                        Control.IsStop())
                        return;

                    // An OU whose distinguishedName cannot be read ends the whole extraction; the
                    // bare throw rethrows the original exception with its stack intact.
                    DirectoryOU o = new DirectoryOU();

                    try
                    {
                        o.DN = result.Properties["distinguishedName"][0].ToString();

                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting distinguishedName for OU; {0}", e.Message);
                        throw;
                    }
                    ResultPropertyValueCollection values = null;

                    try
                    {
                        values = result.Properties["objectGUID"];

                        // When objectGUID is absent the OU keeps its default GUID.
                        if (values.Count > 0)
                            o.ObjectGUID = new Guid((byte[])values[0]);
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting objectGUID for OU {0}; {1}", o.DN, e.Message);
                        throw;
                    }

                    Program.Logger.Info("Adding OU {0}", o.DN);

                    // The cache is keyed by distinguishedName, which is also how users and groups
                    // later look up their parent OU.
                    Cache.OUs.Add(o.DN, o);

                    // The modulo uses the total OU count, so in the forest pass reports fire on
                    // the running total, not on this directory's own count.
                    if (Cache.OUs.Count % 10 == 0)
                        UpdateProgress(2);
                }
            }

            UpdateProgress(2);
        }

        /// <summary>
        /// Extracts all groups from the directory.
        /// </summary>
        void ExtractAllGroups(DirectoryEntry entry)
        {
            // Phase 4 covers both passes over the group results below.
            UpdateProgress(4);

            DirectorySearcher searcher = new DirectorySearcher(entry);
            searcher.SearchScope = SearchScope.Subtree;
            searcher.Filter = "(objectClass=group)";
            searcher.PropertiesToLoad.Add("distinguishedName");
            searcher.PropertiesToLoad.Add("memberOf");
            searcher.PropertiesToLoad.Add("objectGUID");
            searcher.PropertiesToLoad.Add("objectSid");
            searcher.PropertiesToLoad.Add("sAMAccountName");
            searcher.PageSize = 1000;

            if (Control != null &&
                Control.IsStop())
                return;

            // Iterate through the top-level groups and extract them.
            using (SearchResultCollection results = searcher.FindAll())
            {
                // First pass: record every group with its parent OU, GUID, SID and account name;
                // memberships wait for the second pass.
                foreach (SearchResult result in results)
                {
                    if (Control != null &&
                        Control.IsStop())
                        return;

                    DirectoryGroup o = new DirectoryGroup();
                    try
                    {
                        o.DN = result.Properties["distinguishedName"][0].ToString();
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting distinguishedName for group; {0}", e.Message);
                        throw;
                    }
                    // The first element of Parts is removed and the rest formatted back into a
                    // string, which is then looked up as a key in Cache.OUs.
                    DN dn = DN.Parse(o.DN);
                    dn.Parts.RemoveAt(0);

                    var parentDN = dn.Format();

                    // The OU is set only when that string is non-empty and names an OU already in
                    // the cache; otherwise OU stays unset.
                    if (parentDN.Length > 0 &&
                        Cache.OUs.ContainsKey(parentDN))
                        o.OU = parentDN;
                    ResultPropertyValueCollection values = null;
                    try
                    {
                        values = result.Properties["objectGUID"];
                        if (values.Count > 0)
                            o.ObjectGUID = new Guid((byte[])values[0]);

                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting objectGUID for group {0}; {1}", o.DN, e.Message);
                        throw;
                    }
                    try
                    {
                        values = result.Properties["objectSid"];
                        if (values.Count > 0)
                        {
                            // The binary objectSid is read from offset 0, and ToString gives the
                            // familiar "S-1-5-..." text form.
                            SecurityIdentifier sid =
                                    new SecurityIdentifier(
                                        (byte[])values[0],
                                        0
                                    );

                            o.SID = sid.ToString();
                        }
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting objectSid for group {0}; {1}", o.DN, e.Message);
                        throw;
                    }
                    try
                    {
                        values = result.Properties["sAMAccountName"];

                        if (values.Count > 0)
                            o.SAMAccountName = values[0].ToString();
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting sAMAccountName for group {0}; {1}", o.DN, e.Message);
                        throw;
                    }

                    Program.Logger.Info("Adding group {0}", o.DN);

                    Cache.Groups.Add(o.DN, o);

                    if (Cache.Groups.Count % 10 == 0)
                        UpdateProgress(4);
                }

                // Second pass over the same results: with all groups now in the cache, each
                // group's distinguishedName is added to the Members of every parent group listed
                // in its memberOf.
                foreach (SearchResult result in results)
                {
                    if (Control != null &&
                        Control.IsStop())
                        return;

                    // Add members to the group.
                    var dn = result.Properties["distinguishedName"][0].ToString();

                    foreach (object value in result.Properties["memberOf"])
                    {
                        var parentDN = value.ToString();

                        // Parent groups not in the cache, for example ones in another domain not
                        // yet scanned, are skipped, so those memberships are not recorded.
                        if (Cache.Groups.ContainsKey(parentDN))
                        {
                            Cache.Groups[parentDN].Members.Add(dn);
                        }
                    }
                }
            }

            UpdateProgress(4);
        }

        /// <summary>
        /// Extracts all users from the directory.
        /// </summary>
        void ExtractAllUsers(DirectoryEntry entry, string domain)
        {
            // Phase 3 is reported at the start, every tenth user and at the end.
            UpdateProgress(3);

            DirectorySearcher searcher = new DirectorySearcher(entry);
            searcher.SearchScope = SearchScope.Subtree;
            // Requiring objectCategory Person as well as objectClass User keeps computer accounts,
            // whose class also includes user, out of the results.
            searcher.Filter = "(&(objectCategory=Person)(objectClass=User))";
            searcher.PropertiesToLoad.Add("distinguishedName");
            searcher.PropertiesToLoad.Add("givenName");

            // Every configured email attribute is requested so the lookup below can try them in
            // order.
            foreach (string attributeName in Settings.EmailAttribute)
                searcher.PropertiesToLoad.Add(attributeName);

            searcher.PropertiesToLoad.Add("memberOf");
            searcher.PropertiesToLoad.Add("objectGUID");
            searcher.PropertiesToLoad.Add("objectSid");
            searcher.PropertiesToLoad.Add("primaryGroupID");
            searcher.PropertiesToLoad.Add("sAMAccountName");
            searcher.PropertiesToLoad.Add("sn");
            searcher.PropertiesToLoad.Add("userPrincipalName");
            searcher.PageSize = 1000;
            if (Control != null &&
                Control.IsStop())
                return;
            // The filled user objects go into Cache.Users keyed by distinguishedName, with group
            // memberships kept as distinguished names in o.Groups.
            using (SearchResultCollection results = searcher.FindAll())
            {
                foreach (SearchResult result in results)
                {
                    if (Control != null &&
                        Control.IsStop())
                        return;

                    DirectoryUser o = new DirectoryUser();
                    try
                    {
                        o.DN = result.Properties["distinguishedName"][0].ToString();
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting distinguishedName for user; {0}", e.Message);
                        throw;
                    }
                    // The parent is found the same way as for groups: first element of Parts
                    // removed, result looked up in Cache.OUs.
                    DN dn = DN.Parse(o.DN);
                    dn.Parts.RemoveAt(0);

                    var parentDN = dn.Format();

                    if (parentDN.Length > 0 &&
                        Cache.OUs.ContainsKey(parentDN))
                        o.OU = parentDN;
                    ResultPropertyValueCollection values = null;
                    try
                    {
                        values = result.Properties["givenName"];

                        if (values.Count > 0)
                            o.GivenName = values[0].ToString();
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting givenName for user {0}; {1}", o.DN, e.Message);
                        throw;
                    }
                    try
                    {
                        // Attributes are tried in configured order and the first with a value
                        // wins, for example with "mail" then "proxyAddresses" a user lacking mail
                        // takes its first proxyAddresses value; with none set, Mail stays unset.
                        foreach (string attributeName in Settings.EmailAttribute)
                        {
                            values = result.Properties[attributeName];

                            if (values.Count > 0)
                            {
                                o.Mail = values[0].ToString();
                                break;
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting mail for user {0}; {1}", o.DN, e.Message);
                        throw;
                    }

                    try
                    {
                        // Each memberOf value is kept as a distinguished name string; users with
                        // no memberOf values get no groups from this loop.
                        foreach (object value in result.Properties["memberOf"])
                        {
                            o.Groups.Add(value.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting memberOf for user {0}; {1}", o.DN, e.Message);
                        throw;
                    }

                    try
                    {
                        values = result.Properties["objectGUID"];

                        if (values.Count > 0)
                            o.ObjectGUID = new Guid((byte[])values[0]);

                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting objectGUID for user {0}; {1}", o.DN, e.Message);
                        throw;

                    }

                    try
                    {
                        values = result.Properties["objectSid"];
                        if (values.Count > 0)
                        {
                            SecurityIdentifier sid =
                                    new SecurityIdentifier(
                                        (byte[])values[0],
                                        0
                                    );

                            o.SID = sid.ToString();
                        }
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting objectSid for user {0}; {1}", o.DN, e.Message);
                        throw;
                    }

                    try
                    {
                        values = result.Properties["primaryGroupID"];

                        // The value goes through a string and Convert.ToInt32, so a non-numeric
                        // value raises a FormatException that is logged and ends the run.
                        if (values.Count > 0)
                            o.PrimaryGroupID = Convert.ToInt32(values[0].ToString());
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting primaryGroupID for user {0}; {1}", o.DN, e.Message);
                        throw;
                    }

                    try
                    {
                        values = result.Properties["sAMAccountName"];

                        if (values.Count > 0)
                        {
                            // Domain is set only for a non-empty domain and only when the user has
                            // an sAMAccountName, so users without one never get a Domain.
                            if (domain != null && domain != "")
                                o.Domain = domain;

                            o.SAMAccountName = values[0].ToString();
                        }
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting sAMAccountName for user {0}; {1}", o.DN, e.Message);
                        throw;
                    }

                    try
                    {
                        values = result.Properties["sn"];

                        if (values.Count > 0)
                            o.SN = values[0].ToString();
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting sn for user {0}; {1}", o.DN, e.Message);
                        throw;
                    }

                    try
                    {
                        values = result.Properties["userPrincipalName"];

                        if (values.Count > 0)
                            o.UserPrincipalName = values[0].ToString();
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Exception caught getting userPrincipalName for user {0}; {1}", o.DN, e.Message);
                        throw;
                    }

                    Program.Logger.Info("Adding user {0}", o.DN);

                    Cache.Users.Add(o.DN, o);

                    // As with OUs and groups, the progress report fires on every tenth user in the
                    // running total across all directories scanned.
                    if (Cache.Users.Count % 10 == 0)
                        UpdateProgress(3);
                }
            }

            // Final phase 3 report so the caller sees the end count even when it is not a multiple
            // of ten.
            UpdateProgress(3);
        }
    }
}
