using System;
using System.Collections.Generic;
using System.IO;

namespace RDS {
    /// <summary>
    /// This writes the current directory objects into a file of format YAML.
    /// </summary>
    class YAMLWriter {
        // Declare our writer.
        private StreamWriter writer;

        /// <summary>
        /// Constructor
        /// </summary>
        public YAMLWriter(StreamWriter writer) {
            // Save the writer.
            this.writer = writer;
        }

        /// <summary>
        /// Writes four sections in a fixed order (objects, ous, groups, users), each led by its
        /// marker line and the first three followed by a blank line. The customer ID is never
        /// written. Values are written as they stand, without quoting or escaping.
        /// </summary>
        public void Write(string customerID, DirectoryCache cache) {
            // Write the file type marker.
            writer.WriteLine("objects:");

            // Write out each object.
            foreach (KeyValuePair<string, DirectoryObject> pair in cache.Objects) {
                // Grab the DirectoryObject.
                DirectoryObject obj = pair.Value;

                // Write the common attributes.
                writer.WriteLine("  dn: " + obj.DN);
                // Every entry writes its GUID, so a blank objectGUID line can only come from the
                // GUID itself. Each entry starts at two spaces and its attributes sit at four.
                writer.WriteLine("    objectGUID: " + obj.ObjectGUID.ToString());
            }

            // Write out an empty line.
            writer.WriteLine("");

            // Write the file type marker.
            writer.WriteLine("ous:");

            // Write out each OU.
            foreach (KeyValuePair<string, DirectoryOU> pair in cache.OUs) {
                // Grab the DirectoryOU.
                DirectoryOU ou = pair.Value;

                // Write the common attributes.
                writer.WriteLine("  dn: " + ou.DN);
                // OUs carry only the dn and GUID lines, with no SID or optional fields.
                writer.WriteLine("    objectGUID: " + ou.ObjectGUID.ToString());
            }

            // Write out an empty line.
            writer.WriteLine("");


            // Write the file type marker.
            writer.WriteLine("groups:");

            // Write out each group.
            foreach (KeyValuePair<string, DirectoryGroup> pair in cache.Groups) {
                // Grab the DirectoryGroup.
                DirectoryGroup group = pair.Value;

                // Write the common attributes.
                writer.WriteLine("  dn: " + group.DN);
                // The group GUID line is always written, but the OU and sAMAccountName lines below
                // are dropped when null, so readers must not expect them.
                writer.WriteLine("    objectGUID: " + group.ObjectGUID.ToString());
                // The SID is written even when null, which leaves an empty value after the key
                // rather than omitting the line.
                writer.WriteLine("    objectSid: " + group.SID);

                // Check for an OU.
                if (group.OU != null) {
                    // Write the OU attribute.
                    writer.WriteLine("    ou: " + group.OU);
                }

                // Check for a SAM account name.
                if (group.SAMAccountName != null) {
                    // Write the SAM account name attribute.
                    writer.WriteLine("    sAMAccountName: " + group.SAMAccountName);
                }
            }

            // Write out an empty line.
            writer.WriteLine("");


            // Write the file type marker.
            writer.WriteLine("users:");

            // Write out each user.
            foreach (KeyValuePair<string, DirectoryUser> pair in cache.Users) {
                // Grab the DirectoryUser.
                DirectoryUser user = pair.Value;

                // Write the common attributes.
                writer.WriteLine("  dn: " + user.DN);

                // Check for a given name.
                if (user.GivenName != null) {
                    // Write the given name.
                    writer.WriteLine("    givenName: " + user.GivenName);
                }

                // Check for an email address.
                if (user.Mail != null) {
                    // Write the mail attribute.
                    writer.WriteLine("    mail: " + user.Mail);
                }

                // Go through the groups.
                foreach (string group in user.Groups) {
                    // Write the membership.
                    writer.WriteLine("    memberOf: " + group);
                }

                // Write the rest of the common attributes.
                writer.WriteLine("    objectGUID: " + user.ObjectGUID.ToString());
                // A user gets one memberOf line per group above this, or none when the list is
                // empty. An empty string given name, mail, OU or surname still writes its line,
                // since only null is skipped.
                writer.WriteLine("    objectSid: " + user.SID);

                // Check for an OU.
                if (user.OU != null) {
                    // Write the OU attribute.
                    writer.WriteLine("    ou: " + user.OU);
                }

                // Check for primary group ID.
                if (user.PrimaryGroupID != 0) {
                    // Write the primary group ID.
                    writer.WriteLine("    primaryGroupID: {0}", user.PrimaryGroupID);
                }

                // Check for a SAM account name.
                if (user.SAMAccountName != null) {
                    // Write the SAM account name attribute.
                    writer.WriteLine("    sAMAccountName: " + user.SAMAccountName);
                }

                // Check for a surname.
                if (user.SN != null) {
                    // Write the surname attribute.
                    writer.WriteLine("    sn: " + user.SN);
                }
            }
        }
    }
}
