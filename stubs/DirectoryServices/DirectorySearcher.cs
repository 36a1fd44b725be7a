// Stand-in for System.DirectoryServices.DirectorySearcher and its results (ADSI's LDAP provider)
// where Windows is not there: one LDAP search over Novell.Directory.Ldap, read whole, so the
// results can be enumerated more than once.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    public enum SearchScope
    {
        Base = LdapConnection.SCOPE_BASE,
        OneLevel = LdapConnection.SCOPE_ONE,
        Subtree = LdapConnection.SCOPE_SUB
    }

    public class DirectorySearcher
    {
        DirectoryEntry searchRoot;

        public SearchScope SearchScope = SearchScope.Subtree;
        public string Filter = "(objectClass=*)";
        public StringCollection PropertiesToLoad = new StringCollection();
        /// <summary>
        /// Kept as set; every search reads all of its results.
        /// </summary>
        public int PageSize;

        public DirectorySearcher(DirectoryEntry searchRoot)
        {
            this.searchRoot = searchRoot;
        }

        public SearchResultCollection FindAll()
        {
            return new SearchResultCollection(Find(0));
        }

        /// <summary>
        /// The first result, or null when nothing matches.
        /// </summary>
        public SearchResult FindOne()
        {
            List<SearchResult> results = Find(1);
            return results.Count > 0 ? results[0] : null;
        }

        List<SearchResult> Find(int max)
        {
            string baseDN;
            LdapConnection connection = searchRoot.Connect(out baseDN);
            try
            {
                string[] attributes = null;
                if (PropertiesToLoad.Count > 0)
                {
                    attributes = new string[PropertiesToLoad.Count];
                    PropertiesToLoad.CopyTo(attributes, 0);
                }
                List<SearchResult> results = new List<SearchResult>();
                foreach (LdapEntry entry in DirectoryEntry.Search(connection, baseDN, (int)SearchScope, Filter, attributes, max))
                    results.Add(new SearchResult(entry));
                return results;
            }
            finally
            {
                DirectoryEntry.Disconnect(connection);
            }
        }
    }

    public class SearchResultCollection : IEnumerable, IDisposable
    {
        List<SearchResult> results;

        internal SearchResultCollection(List<SearchResult> results)
        {
            this.results = results;
        }

        public int Count
        {
            get { return results.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return results.GetEnumerator();
        }

        /// <summary>
        /// This stub's Dispose does nothing, because the results are already read into a list; the
        /// System.DirectoryServices class releases the ADSI search it holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SearchResult
    {
        public ResultPropertyCollection Properties = new ResultPropertyCollection();

        internal SearchResult(LdapEntry entry)
        {
            foreach (LdapAttribute attribute in entry.getAttributeSet())
                Properties.Add(attribute);
        }
    }

    public class ResultPropertyCollection : AttributeCollection<ResultPropertyValueCollection>
    {
    }

    public class ResultPropertyValueCollection : List<object>
    {
    }
}
