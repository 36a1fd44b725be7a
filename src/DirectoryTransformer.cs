using System;
using System.Collections.Generic;
using System.Linq;

namespace RDS
{
    /// <summary>
    /// Applies the Directory Objects filters to an extracted cache: each filter names one
    /// container exactly, and DNs match ignoring case. Users of groups nested under a selected
    /// group become members of the selected group; then each Trim flag drops what no filter
    /// selects.
    /// </summary>
    class DirectoryTransformer
    {
        public DirectoryCache Cache;
        public HashSet<string> OUs;
        public HashSet<string> Groups;
        public bool TrimOUs;
        public bool TrimUsers;
        public bool TrimGroups;
        public WorkerControl Control;

        public DirectoryTransformer(DirectoryCache cache)
        {
            Cache = cache;
            OUs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        bool IsStop()
        {
            return Control != null && Control.IsStop();
        }

        public void Transform()
        {
            AddNestedMembers();

            if (IsStop())
                return;
            if (TrimGroups)
            {
                foreach (string dn in Cache.Groups.Keys.Where(x => !Groups.Contains(x)).ToList())
                    Cache.Groups.Remove(dn);
            }

            if (IsStop())
                return;
            if (TrimOUs)
            {
                foreach (string dn in Cache.OUs.Keys.Where(x => !OUs.Contains(x)).ToList())
                    Cache.OUs.Remove(dn);
            }

            if (IsStop())
                return;
            if (TrimUsers)
            {
                foreach (var e in Cache.Users.ToList())
                {
                    DirectoryUser user = e.Value;
                    if (!(user.OU != null && OUs.Contains(user.OU)) && !user.Groups.Any(x => Groups.Contains(x)))
                    {
                        Cache.Users.Remove(e.Key);
                        continue;
                    }
                    user.Groups.RemoveWhere(x => !Cache.Groups.ContainsKey(x));
                    if (user.OU != null && !Cache.OUs.ContainsKey(user.OU))
                        user.OU = null;
                }
            }
        }

        /// <summary>
        /// Adds each selected group's DN to the users of every group nested under it, at any depth;
        /// a group already seen is not walked again, so cycles end.
        /// </summary>
        void AddNestedMembers()
        {
            var groups = new Dictionary<string, DirectoryGroup>(Cache.Groups, StringComparer.OrdinalIgnoreCase);
            foreach (string selected in Groups)
            {
                if (IsStop())
                    return;
                DirectoryGroup group;
                if (!groups.TryGetValue(selected, out group))
                    continue;

                var nested = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { group.DN };
                var pending = new Queue<DirectoryGroup>();
                pending.Enqueue(group);
                while (pending.Count > 0)
                {
                    foreach (string member in pending.Dequeue().Members)
                    {
                        DirectoryGroup inner;
                        if (groups.TryGetValue(member, out inner) && nested.Add(inner.DN))
                            pending.Enqueue(inner);
                    }
                }
                nested.Remove(group.DN);

                foreach (DirectoryUser user in Cache.Users.Values)
                {
                    if (user.Groups.Any(x => nested.Contains(x)))
                        user.Groups.Add(group.DN);
                }
            }
        }
    }
}
