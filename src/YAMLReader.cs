/*
 * Builds a DirectoryCache from line-oriented, indentation-based text read from the supplied
 * StreamReader. A line with no leading space selects the current section, a two-space "dn: " line
 * creates a new entry in that section's dictionary and makes it the current one, and a four-space
 * line sets one attribute on the section's current entry. Read keeps the section and one current
 * entry per section as local state, so attribute lines only work after a dn line of the same
 * section.
 */
using System;
using System.IO;

namespace RDS {
    class YAMLReader {
        enum Section {
            None,
            Objects,
            OUs,
            Groups,
            Users
        }

        StreamReader reader;

        /// <summary>
        /// The reader is kept as given. Read consumes it to the end and neither closes nor rewinds
        /// it, so a second call on the same reader finds no lines.
        /// </summary>
        public YAMLReader(StreamReader reader ) {
            this.reader = reader;
        }

        public DirectoryCache Read() {
            var result = new DirectoryCache();
            Section section = Section.None;

            string line;

            // Each holds the entry most recently created in its section. An attribute line that
            // comes before any dn line in its section dereferences null and throws
            // NullReferenceException.
            DirectoryObject o = null;
            DirectoryOU ou = null;
            DirectoryGroup g = null;
            DirectoryUser u = null;

            while ((line = reader.ReadLine()) != null) {
                if ( line.Length == 0 ) continue;

                // A top-level line that matches no header leaves the section unchanged, so the
                // lines under it still go into the previous section.
                if ( line[ 0 ] != ' ' ) {
                    if ( line == "objects:" ) {
                        section = Section.Objects;
                    } else if ( line == "ous:" ) {
                        section = Section.OUs;
                    } else if ( line == "groups:" ) {
                        section = Section.Groups;
                    } else if ( line == "users:" ) {
                        section = Section.Users;
                    }
                } else if (line.StartsWith("    ")) {
                    line = line.Substring( 4 );

                    if ( section == Section.Objects ) {
                        if ( line.StartsWith( "objectGUID: " ) ) {
                            // Guid.Parse throws FormatException on a malformed value, which aborts
                            // the whole read.
                            o.ObjectGUID = Guid.Parse( line.Substring( 12 ) );
                        }
                    } else if ( section == Section.OUs ) {
                        if ( line.StartsWith( "objectGUID: " ) ) {
                            ou.ObjectGUID = Guid.Parse( line.Substring( 12 ) );
                        }
                    } else if (section == Section.Groups) {
                        if (line.StartsWith("objectGUID: ")) {
                            g.ObjectGUID = Guid.Parse(line.Substring(12));
                        } else if (line.StartsWith("objectSid: ")) {
                            g.SID = line.Substring(11);
                        } else if (line.StartsWith("ou: ")) {
                            g.OU = line.Substring(4);
                        } else if (line.StartsWith("sAMAccountName: ")) {
                            g.SAMAccountName = line.Substring(16);
                        }
                    } else if (section == Section.Users) {
                        if (line.StartsWith("givenName: ")) {
                            u.GivenName = line.Substring(11);
                        } else if (line.StartsWith("mail: ")) {
                            u.Mail = line.Substring(6);
                        } else if (line.StartsWith("memberOf: ")) {
                            // memberOf may repeat, and each occurrence appends one entry, in file
                            // order.
                            u.Groups.Add(line.Substring(10));
                        } else if (line.StartsWith("objectGUID: ")) {
                            u.ObjectGUID = Guid.Parse(line.Substring(12));
                        } else if (line.StartsWith("objectSid: ")) {
                            u.SID = line.Substring(11);
                        } else if (line.StartsWith("ou: ")) {
                            u.OU = line.Substring(4);
                        } else if (line.StartsWith("primaryGroupID: ")) {
                            // If parsing fails, TryParse leaves PrimaryGroupID at 0 and the line
                            // is otherwise ignored.
                            int.TryParse(line.Substring(16), out u.PrimaryGroupID);
                        } else if (line.StartsWith("sAMAccountName: ")) {
                            u.SAMAccountName = line.Substring(16);
                        } else if (line.StartsWith("sn: ")) {
                            u.SN = line.Substring(4);
                        }
                    }
                } else if (line.StartsWith("  ")) {
                    line = line.Substring(2);

                    if (line.StartsWith("dn: ")) {
                        string dn = line.Substring(4);

                        // In Section.None, a dn line creates nothing and the current entries stay
                        // as they were.
                        if (section == Section.Objects) {
                            o = new DirectoryObject();
                            o.DN = dn;
                            // The DN is the cache key; a duplicate DN within a section makes the
                            // dictionary's Add throw.
                            result.Objects.Add(dn, o);
                        } else if (section == Section.OUs) {
                            ou = new DirectoryOU();
                            ou.DN = dn;
                            result.OUs.Add(dn, ou);
                        } else if (section == Section.Groups) {
                            g = new DirectoryGroup();
                            g.DN = dn;
                            result.Groups.Add(dn, g);
                        } else if (section == Section.Users) {
                            u = new DirectoryUser();
                            u.DN = dn;
                            result.Users.Add(dn, u);
                        }
                    }
                }
            }

            return result;
        }
    }
}
