/*
 * Serializes a DirectoryCache into one JSON document and writes it to the underlying stream.
 * WriteCache builds three arrays in turn, ous, then groups, then users, and all three refer to
 * each other's entries by objectGUID. A set of already written DNs is shared by the OU and group
 * passes, so each OU is emitted once, after its ancestors. The three public flags, set after
 * construction, shape only the account name and email fields of users.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text.RegularExpressions;

namespace RDS {
    class RelayWriter : StreamWriter {

        /// <summary>
        /// Defaults to true: the account name is written as Domain\SAM when the user's Domain is
        /// non-empty; it has no effect while MapUPN is set.
        /// </summary>
        public bool PrependDomain;
        /// <summary>
        /// When set, the UPN replaces sAMAccountName, and a user whose UPN is null gets no
        /// sAMAccountName key at all, because the SAM branch is an else.
        /// </summary>
        public bool MapUPN;
        /// <summary>
        /// Lets a user without Mail take the UPN as email, but only if it passes EmailRegex.
        /// </summary>
        public bool UPNEmailFallback;

        Regex EmailRegex;

        public RelayWriter(Stream stream) : base(stream) {
            PrependDomain = true;
            MapUPN = false;
            UPNEmailFallback = false;
            EmailRegex = new Regex(@"(?i)^[^@]+@[a-z0-9-]+\.[a-z0-9-.]+$");
        }

        /// <summary>
        /// Keeps the parts from DN.Parse up to the first one starting with "DC=" (any case), so
        /// "OU=Staff,OU=School,DC=corp,DC=local" gives "OU=Staff,OU=School"; any part after the
        /// first DC part is dropped too.
        /// </summary>
        string WithoutDC(string dn) {
            var path = DN.Parse(dn).Parts.TakeWhile(x => string.Compare(x, 0, "DC=", 0, 3, true) != 0);
            return string.Join(",", path);
        }

        public void WriteCache(string customerID, string authUserEmail, Directory directory, DirectoryCache cache) {
            // Holds DNs, not GUIDs, and is shared by the OU and group passes; an OU written as an
            // ancestor is skipped when the loop reaches it later.
            HashSet<string> written = new HashSet<string>();

            dynamic root = new JObject();
            root.CustomerID = customerID;
            root.authenticated_user = authUserEmail;
            root.SisType = "AD";
            root.ous = new JArray();

            foreach(var i in cache.OUs) {
                DirectoryOU ou = i.Value;
                if(written.Contains(ou.DN)) continue;
                written.Add(ou.DN);

                //Add parent OUs if not written already
                if(ou.Parent != null) {
                    var parents = new List<DirectoryObject>();
                    // Walks up to the root, then reverses, so the topmost ancestor is written
                    // first and each parent entry precedes its children in the ous array.
                    for(DirectoryObject parent = ou.Parent; parent != null; parent = parent.Parent) {
                        parents.Add(parent);
                    }
                    parents.Reverse();
                    foreach(var parent in parents) {
                        if(written.Contains(parent.DN)) continue;
                        written.Add(parent.DN);

                        dynamic oujson = new JObject();
                        oujson.objectGUID = parent.ObjectGUID.ToString();
                        oujson.dn = WithoutDC(parent.DN);
                        // The staff flag needs an OU-type staff filter whose DN equals this DN
                        // exactly; a case or spacing difference leaves it off.
                        if(directory.Filters.Any(x => x.Type == FilterType.OU && x.Staff && x.DN == parent.DN)) {
                            oujson.staff = true;
                        }
                        if(parent.Parent != null) {
                            oujson.parent = parent.Parent.ObjectGUID.ToString();
                        }

                        dynamic users = new JArray();
                        foreach(var ousers in cache.Users.Where(x => x.Value.OU == parent.DN)) {
                            users.Add(ousers.Value.ObjectGUID.ToString());
                        }
                        // An OU with no users gets no members key.
                        if(users.Count > 0) oujson.members = users;

                        root.ous.Add(oujson);
                    }
                }

                dynamic json = new JObject();
                json.objectGUID = ou.ObjectGUID.ToString();
                json.dn = WithoutDC(ou.DN);
                if(directory.Filters.Any(x => x.Type == FilterType.OU && x.Staff && x.DN == ou.DN)) {
                    json.staff = true;
                }

                if(ou.Parent != null) {
                    json.parent = ou.Parent.ObjectGUID.ToString();
                }

                // Members are the cached users whose OU DN equals this OU's DN; users in child OUs
                // are not counted.
                dynamic users2 = new JArray();
                foreach(var ousers in cache.Users.Where(x => x.Value.OU == ou.DN)) {
                    users2.Add(ousers.Value.ObjectGUID.ToString());
                }
                if(users2.Count > 0) json.members = users2;

                root.ous.Add(json);
            }

            root.groups = new JArray();

            foreach(var i in cache.Groups) {
                DirectoryGroup group = i.Value;
                if(written.Contains(group.DN)) continue;
                written.Add(group.DN);

                //Add parent OUs if not written already
                if(group.Parent != null) {
                    // A group's ancestors are written into root.ous, not root.groups, and are
                    // shaped like OU entries whatever object type they are.
                    var parents = new List<DirectoryObject>();
                    for(DirectoryObject parent = group.Parent; parent != null; parent = parent.Parent) {
                        parents.Add(parent);
                    }
                    parents.Reverse();
                    foreach(var parent in parents) {
                        if(written.Contains(parent.DN)) continue;
                        written.Add(parent.DN);

                        dynamic oujson = new JObject();
                        oujson.objectGUID = parent.ObjectGUID.ToString();
                        oujson.dn = WithoutDC(parent.DN);
                        if(directory.Filters.Any(x => x.Type == FilterType.OU && x.Staff && x.DN == parent.DN)) {
                            oujson.staff = true;
                        }
                        if(parent.Parent != null) {
                            oujson.parent = parent.Parent.ObjectGUID.ToString();
                        }

                        dynamic users = new JArray();
                        // A parent OU's members are the cached users whose OU it is, as in the OU
                        // section above; one with none gets no members key.
                        foreach(var groupuser in cache.Users) {
                            if(groupuser.Value.OU == parent.DN) {
                                users.Add(groupuser.Value.ObjectGUID.ToString());
                            }
                        }
                        if(users.Count > 0) oujson.members = users;

                        root.ous.Add(oujson);
                    }
                }

                dynamic json = new JObject();
                json.objectGUID = group.ObjectGUID.ToString();
                json.dn = WithoutDC(group.DN);
                // Unlike OUs, the staff flag here comes from a Group-type filter.
                if(directory.Filters.Any(x => x.Type == FilterType.Group && x.Staff && x.DN == group.DN)) {
                    json.staff = true;
                }

                if(group.Parent != null) {
                    json.parent = group.Parent.ObjectGUID.ToString();
                }

                dynamic users2 = new JArray();
                foreach(var groupuser in cache.Users) {
                    // Group membership is read from each user's Groups list of DNs, so it scans
                    // every cached user once per group.
                    if(groupuser.Value.Groups.Contains(group.DN)) {
                        users2.Add(groupuser.Value.ObjectGUID.ToString());
                    }
                }
                if(users2.Count > 0) json.members = users2;

                root.groups.Add(json);
            }

            root.users = new JArray();

            foreach(KeyValuePair<string, DirectoryUser> i in cache.Users) {
                DirectoryUser user = i.Value;

                dynamic json = new JObject();
                json.objectGUID = user.ObjectGUID.ToString();

                if(user.OU != null) {
                    // A user whose OU is not cached is logged and still written, just without an
                    // ou key.
                    if(!cache.OUs.ContainsKey(user.OU)) {
                        Program.Logger.Error("User {0} OU {1} not found in OU cache when writing cache", user.DN, user.OU);
                    } else {
                        DirectoryOU ou = cache.OUs[user.OU];
                        json.ou = ou.ObjectGUID.ToString();
                    }
                }

                if(MapUPN) { //Override SAM with UPN
                    if(user.UserPrincipalName != null) { //Fall back to SAM on UPN == null
                        json.sAMAccountName = user.UserPrincipalName;
                    }
                } else if(user.SAMAccountName != null) {
                    if(PrependDomain && user.Domain != null && user.Domain != "") {
                        json.sAMAccountName = user.Domain + "\\" + user.SAMAccountName;
                    } else {
                        json.sAMAccountName = user.SAMAccountName;
                    }
                }

                if(user.GivenName != null) {
                    json.givenName = user.GivenName;
                }
                if(user.SN != null) {
                    json.sn = user.SN;
                }
                // Mail always wins; the UPN is used only when Mail is null, UPNEmailFallback is
                // set and the UPN matches EmailRegex.
                if(user.Mail != null) {
                    json.email = user.Mail;
                } else if(UPNEmailFallback && user.UserPrincipalName != null && EmailRegex.IsMatch(user.UserPrincipalName)) {
                    json.email = user.UserPrincipalName;
                }

                // Users with no groups get no groups key; if every listed group is missing from
                // the cache, an empty array is still written.
                if(user.Groups.Count > 0) {
                    json.groups = new JArray();
                    foreach(string igroup in user.Groups) {
                        // Unknown group DNs are logged and skipped instead of stopping the write.
                        if(!cache.Groups.ContainsKey(igroup)) {
                            Program.Logger.Error("Group {0} not found in group cache when writing cache", igroup);
                        } else {
                            DirectoryGroup group = cache.Groups[igroup];
                            json.groups.Add(group.ObjectGUID.ToString());
                        }
                    }
                }

                root.users.Add(json);
            }

            // The whole document goes out as one string in a single Write call, after all three
            // arrays are built.
            Write(root.ToString());
        }
    }
}
