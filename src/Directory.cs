/*
 * Holds a directory's address, credentials and filters, and copies them; ShallowCopy shares the
 * Filters list with the original, while DeepCopy gives the copy its own list of copied filters.
 */
using System;
using System.Collections.Generic;

namespace RDS
{
	public class Filter
	{
		public FilterType Type;
		public String DN;
		public bool Staff;
		public Filter(FilterType type, String dn)
		{
			this.Type = type;
			this.DN = dn;
		}
		public Filter()
		{
		}
		public Filter ShallowCopy()
		{
			return (Filter) this.MemberwiseClone();
		}
	}
	public class Directory
	{
		public String Address;
		public String Username;
		public String Password;
		public List<Filter> Filters;

		/// <summary>
		/// Creating a Directory with new leaves Filters null, and DeepCopy would then fail when it
		/// reads the list.
		/// </summary>
		public static Directory Create()
		{
			Directory directory = new Directory();
			directory.Filters = new List<Filter>();
			return directory;
		}

		public String GetLDAPAddress()
		{
			return "LDAP://" + Address;
		}
		public Directory ShallowCopy()
		{
			return (Directory)this.MemberwiseClone();
		}
		public Directory DeepCopy()
		{
			Directory newDirectory = (Directory)this.MemberwiseClone();
			newDirectory.Filters = new List<Filter>();
			for (int i = 0; i < this.Filters.Count; i++)
			{
				// Each filter is cloned, so setting fields on the copy's filters leaves the
				// original's filters unchanged.
				newDirectory.Filters.Add(this.Filters[i].ShallowCopy());
			}
			return newDirectory;
		}
	}
}
