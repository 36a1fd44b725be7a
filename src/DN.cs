using System;
using System.Collections.Generic;
using System.Text;

namespace RDS
{
    /// <summary>
    /// A distinguished name split into its RDNs, leaf first; each part keeps its text as written,
    /// escapes included.
    /// </summary>
    public class DN
    {
        public List<string> Parts = new List<string>();

        /// <summary>
        /// Splits on commas that are not escaped with a backslash, so "CN=Smith\, Ann,OU=Staff"
        /// has two parts.
        /// </summary>
        public static DN Parse(string dn)
        {
            DN result = new DN();
            if (String.IsNullOrEmpty(dn))
                return result;

            StringBuilder part = new StringBuilder();
            for (int i = 0; i < dn.Length; i++)
            {
                if (dn[i] == '\\' && i + 1 < dn.Length)
                {
                    part.Append(dn[i]).Append(dn[++i]);
                }
                else if (dn[i] == ',')
                {
                    result.Parts.Add(part.ToString());
                    part.Clear();
                }
                else
                {
                    part.Append(dn[i]);
                }
            }
            result.Parts.Add(part.ToString());
            return result;
        }

        /// <summary>
        /// Joins the parts with ","; no parts give "".
        /// </summary>
        public string Format()
        {
            return String.Join(",", Parts);
        }
    }
}
