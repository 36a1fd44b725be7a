// Stand-in for System.DirectoryServices.DirectoryEntry (ADSI's LDAP provider) where Windows is not
// there: a path "LDAP://host[:port][/DN]" names the server's defaultNamingContext, that DN, or the
// root DSE ("/rootDSE"); it binds simply with the name as given and reads over Novell.Directory.Ldap.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        string path;
        string username;
        string password;
        PropertyCollection properties;

        public DirectoryEntry(string path, string username, string password)
        {
            this.path = path;
            this.username = username;
            this.password = password;
        }

        public string Path
        {
            get { return path; }
            set { path = value; properties = null; }
        }

        /// <summary>
        /// The attributes of the object the path names, read on first use.
        /// </summary>
        public PropertyCollection Properties
        {
            get
            {
                if (properties == null)
                {
                    string baseDN;
                    LdapConnection connection = Connect(out baseDN);
                    try
                    {
                        LdapEntry entry = Search(connection, baseDN, LdapConnection.SCOPE_BASE, "(objectClass=*)", null, 1)[0];
                        properties = new PropertyCollection();
                        foreach (LdapAttribute attribute in entry.getAttributeSet())
                            properties.Add(attribute);
                    }
                    finally
                    {
                        Disconnect(connection);
                    }
                }
                return properties;
            }
        }

        public object NativeObject
        {
            get { return Properties != null ? this : null; }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Connects and binds; baseDN is the DN the path names ("" for the root DSE).
        /// </summary>
        internal LdapConnection Connect(out string baseDN)
        {
            string rest = path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path.Substring(7) : path;
            int slash = rest.IndexOf('/');
            string host = slash < 0 ? rest : rest.Substring(0, slash);
            baseDN = slash < 0 ? null : rest.Substring(slash + 1);
            int port = 389;
            int colon = host.LastIndexOf(':');
            if (colon >= 0)
            {
                port = int.Parse(host.Substring(colon + 1));
                host = host.Substring(0, colon);
            }

            LdapConnection connection = new LdapConnection();
            try
            {
                connection.Connect(host, port);
                if (!string.IsNullOrEmpty(username))
                    connection.Bind(LdapConnection.Ldap_V3, username, password);
                if (string.Equals(baseDN, "rootDSE", StringComparison.OrdinalIgnoreCase))
                    baseDN = "";
                else if (string.IsNullOrEmpty(baseDN))
                    baseDN = Search(connection, "", LdapConnection.SCOPE_BASE, "(objectClass=*)", new[] { "defaultNamingContext" }, 1)[0]
                        .getAttribute("defaultNamingContext").StringValue;
                return connection;
            }
            catch (Exception ex)
            {
                Disconnect(connection);
                if (ex is LdapException)
                    throw Failure((LdapException)ex);
                throw;
            }
        }

        /// <summary>
        /// Novell's Disconnect now and then throws from its own shutdown (a race in it, or a
        /// connection the server has closed), after the work is done; that is not a failure of the
        /// call.
        /// </summary>
        internal static void Disconnect(LdapConnection connection)
        {
            try
            {
                connection.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An LDAP failure as ADSI reports it, with the server's own message.
        /// </summary>
        static COMException Failure(LdapException ex)
        {
            return new COMException(ex.LdapErrorMessage == null ? ex.Message : ex.Message + ": " + ex.LdapErrorMessage, ex);
        }

        /// <summary>
        /// Runs one search and reads all of it; referrals are skipped and LDAP failures come out as
        /// COMException, as from ADSI.
        /// </summary>
        internal static List<LdapEntry> Search(LdapConnection connection, string baseDN, int scope, string filter, string[] attributes, int max)
        {
            List<LdapEntry> entries = new List<LdapEntry>();
            try
            {
                LdapSearchConstraints constraints = new LdapSearchConstraints();
                constraints.MaxResults = max;
                LdapSearchResults results = connection.Search(baseDN, scope, filter, attributes, false, constraints);
                while ((max == 0 || entries.Count < max) && results.hasMore())
                {
                    try
                    {
                        entries.Add(results.next());
                    }
                    catch (LdapReferralException)
                    {
                    }
                }
            }
            catch (LdapException ex)
            {
                throw Failure(ex);
            }
            if (entries.Count == 0 && scope == LdapConnection.SCOPE_BASE)
                throw new COMException("There is no such object on the server.");
            return entries;
        }

        /// <summary>
        /// objectGUID and objectSid come back as byte[], every other value as a string.
        /// </summary>
        internal static object[] Values(LdapAttribute attribute)
        {
            if (string.Equals(attribute.Name, "objectGUID", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(attribute.Name, "objectSid", StringComparison.OrdinalIgnoreCase))
            {
                sbyte[][] values = attribute.ByteValueArray;
                object[] bytes = new object[values.Length];
                for (int i = 0; i < values.Length; i++)
                    bytes[i] = (byte[])(Array)values[i];
                return bytes;
            }
            return attribute.StringValueArray;
        }
    }

    /// <summary>
    /// Attribute values by name, ignoring case; an attribute that is not there reads as an empty
    /// collection, never null.
    /// </summary>
    public class AttributeCollection<T> : Dictionary<string, T> where T : List<object>, new()
    {
        public AttributeCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public new T this[string name]
        {
            get
            {
                T values;
                return TryGetValue(name, out values) ? values : new T();
            }
        }

        internal void Add(LdapAttribute attribute)
        {
            T values = new T();
            values.AddRange(DirectoryEntry.Values(attribute));
            Add(attribute.Name, values);
        }
    }

    public class PropertyCollection : AttributeCollection<PropertyValueCollection>
    {
    }

    public class PropertyValueCollection : List<object>
    {

        /// <summary>
        /// Null for no value, the value itself for one, all of them as object[] for more.
        /// </summary>
        public object Value
        {
            get { return Count == 0 ? null : Count == 1 ? this[0] : ToArray(); }
        }
    }
}
