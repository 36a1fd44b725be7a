/*
 * Holds an in-memory snapshot of directory OUs, groups and users, and links it together after
 * loading. LinkOUParents and LinkGroupParents walk each object's distinguished name upward,
 * setting Parent references to OUs already in the cache or to objects kept in Objects. When an
 * ancestor is not found, they ask a caller-supplied callback for it. AddPrimaryGroups derives each
 * user's primary group SID from the user's own SID and PrimaryGroupID, then adds that group's DN
 * to the user's Groups set. All three methods read the public dictionaries, so those must be
 * filled before any of them is called.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Linq;
using System.DirectoryServices;
using System.Collections;

using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace RDS
{
    class DirectoryConfig
    {
        public string DN;
        public string NetBIOSName;
        public string DNSName;
    }

    class DirectoryObject
    {
        public string DN;
        public Guid ObjectGUID;
        public DirectoryObject Parent;
    }

    class DirectoryOU : DirectoryObject
    {
    }

    class DirectoryGroup : DirectoryObject
    {
        public string OU;
        public string SAMAccountName;
        public string SID;
        public HashSet<string> Members; // DirectoryUser and/or DirectoryGroup

        public DirectoryGroup() : base()
        {
            Members = new HashSet<string>();
        }
    }

    class DirectoryUser
    {
        public string DN;
        public string OU;
        public string Domain;
        public string SAMAccountName;
        public string UserPrincipalName;
        public string GivenName;
        public string SN;
        public string Mail;
        public int PrimaryGroupID;
        public Guid ObjectGUID;
        public string SID;
        public HashSet<string> Groups; // DirectoryGroup

        public DirectoryUser()
        {
            Groups = new HashSet<string>();
        }
    }

    class MissingOUParentException : Exception
    {
        public MissingOUParentException(string dn, string parentDN) :
            base(String.Format("Missing parent OU object {0} for {1}", parentDN, dn))
        {
        }
    }

    class MissingGroupParentException : Exception
    {
        public MissingGroupParentException(string dn, string parentDN) :
            base(String.Format("Missing parent group object {0} for {1}", parentDN, dn))
        {
        }
    }

    class DirectoryCache
    {
        public string RootDN;
        public string DefaultDN;
        public string ConfigDN;
        public string DNSHostname;
        public string NetBIOSName;

        public List<DirectoryConfig> SubDirectories;
        public Dictionary<string, DirectoryOU> OUs;
        public Dictionary<string, DirectoryGroup> Groups;
        public Dictionary<string, DirectoryUser> Users;
        /// <summary>
        /// Ancestors that are not in OUs, keyed by DN. Objects returned by the missing callback are
        /// stored here, so a later walk that reaches the same DN reuses them.
        /// </summary>
        public Dictionary<string, DirectoryObject> Objects;

        public DirectoryCache()
        {
            SubDirectories = new List<DirectoryConfig>();
            OUs = new Dictionary<string, DirectoryOU>();
            Groups = new Dictionary<string, DirectoryGroup>();
            Users = new Dictionary<string, DirectoryUser>();
            Objects = new Dictionary<string, DirectoryObject>();
        }

        /// <summary>
        /// Builds a parent chain for every OU that has no Parent yet, stopping before the first DC=
        /// component. Each step drops the leading RDN and looks the rest up in OUs, then in
        /// Objects. Failing both, it calls missing(child, parentDN), and a null result throws
        /// MissingOUParentException. Example: OU=A,OU=B,DC=x,DC=y links A to OU=B,DC=x,DC=y, then
        /// stops because the next candidate starts with DC=x.
        /// </summary>
        public void LinkOUParents(Func<DirectoryObject, string, DirectoryObject> missing)
        {
            foreach (var e in OUs)
            {
                DirectoryOU ou = e.Value;

                if (ou.Parent != null)
                    continue;

                DN dn = DN.Parse(ou.DN);
                DirectoryObject p = ou;
                while (dn.Parts.Count > 1)
                {
                    // An ancestor that already has a Parent was linked by an earlier walk, so the
                    // chain above it is not repeated.
                    if (p.Parent != null)
                        break;

                    dn.Parts.RemoveAt(0);
                    string parentDN = dn.Format();
                    // Domain components are never linked as parents. The check compares only the
                    // first three characters of the leading part and ignores case.
                    if (String.Compare(dn.Parts[0], 0, "DC=", 0, 3, true) == 0)
                        break;

                    DirectoryObject po = null;
                    if (OUs.ContainsKey(parentDN))
                        po = OUs[parentDN];
                    else if (Objects.ContainsKey(parentDN))
                        po = Objects[parentDN];
                    else
                    {
                        po = missing(p, parentDN);
                        if (po == null)
                            throw new MissingOUParentException(p.DN, parentDN);

                        Objects.Add(po.DN, po);
                    }

                    p.Parent = po;
                    // Continue from the new parent so that its own ancestors get linked as well.
                    p = po;
                }
            }
        }

        /// <summary>
        /// Same walk as LinkOUParents, but starting from each unlinked group. Parents are still
        /// looked up among OUs and Objects, not Groups, and a null from missing throws
        /// MissingGroupParentException.
        /// </summary>
        public void LinkGroupParents(Func<DirectoryObject, string, DirectoryObject> missing)
        {
            foreach (var e in Groups)
            {
                DirectoryGroup group = e.Value;

                if (group.Parent != null)
                    continue;

                DN dn = DN.Parse(group.DN);
                DirectoryObject p = group;
                while (dn.Parts.Count > 1)
                {
                    if (p.Parent != null)
                        break;

                    dn.Parts.RemoveAt(0);
                    string parentDN = dn.Format();
                    if (String.Compare(dn.Parts[0], 0, "DC=", 0, 3, true) == 0)
                        break;

                    DirectoryObject po = null;
                    if (OUs.ContainsKey(parentDN))
                        po = OUs[parentDN];
                    else if (Objects.ContainsKey(parentDN))
                        po = Objects[parentDN];
                    else
                    {
                        po = missing(p, parentDN);
                        if (po == null)
                            throw new MissingGroupParentException(p.DN, parentDN);

                        Objects.Add(po.DN, po);
                    }

                    p.Parent = po;
                    p = po;
                }
            }
        }

        /// <summary>
        /// Replaces the last sub-authority of each user's SID with PrimaryGroupID and adds the DN
        /// of the group carrying that SID to user.Groups. For example, S-1-5-21-1-2-3-1105 with
        /// PrimaryGroupID 513 gives S-1-5-21-1-2-3-513. Users without a SID are skipped, and a
        /// group that is not found is only logged.
        /// </summary>
        public void AddPrimaryGroups()
        {
            // Remembers SID-to-group matches so the linear search over Groups runs once per
            // distinct primary SID that is found.
            Dictionary<string, DirectoryGroup> domainSIDGroups = new Dictionary<string, DirectoryGroup>();
            foreach (var e in Users)
            {
                DirectoryUser user = e.Value;
                if (user.SID == null)
                    continue;

                SecurityIdentifier sid = new SecurityIdentifier(user.SID);
                if (sid.BinaryLength < 2)
                    continue;

                byte[] sidBytes = new byte[sid.BinaryLength];
                sid.GetBinaryForm(sidBytes, 0);
                // Byte 1 of a binary SID is its sub-authority count, and the full form is 8 header
                // bytes plus 4 per sub-authority. This check ensures the last four bytes form a
                // whole sub-authority.
                if (sidBytes[1] * 4 + 8 > sidBytes.Length)
                    continue;

                // BitConverter uses host byte order; these four bytes overwrite the final
                // sub-authority in place.
                byte[] ridBytes = BitConverter.GetBytes(user.PrimaryGroupID);
                int ridOffset = sidBytes.Length - 4;
                Buffer.BlockCopy(ridBytes, 0, sidBytes, ridOffset, 4);
                SecurityIdentifier primarySid = new SecurityIdentifier(sidBytes, 0);
                string primarySidName = primarySid.ToString();

                DirectoryGroup group;
                if (domainSIDGroups.ContainsKey(primarySidName))
                    group = domainSIDGroups[primarySidName];
                else
                {
                    // On no match, FirstOrDefault returns a default KeyValuePair, so .Value is
                    // null rather than an exception being thrown.
                    group = Groups.FirstOrDefault(x => (x.Value.SID == primarySidName)).Value;

                    if (group == null)
                        Program.Logger.Info("User {0} SID {1} primary group {2} ({3}) not found in groups list", user.DN, user.SID, user.PrimaryGroupID, primarySidName);
                    else
                        domainSIDGroups.Add(primarySidName, group);
                }
                if (group != null)
                    user.Groups.Add(group.DN);
            }
        }
    }
}
