/*
 * Searches the directory for OUs or groups whose name contains the typed text and lists their DNs.
 * The radio buttons pick the object class. OK turns the selected rows into Filters and copies the
 * check box into IncludeSubs. Cancel leaves Filters as the empty list made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Windows.Forms;

namespace RDS
{
    /// <summary>
    /// Finds OUs or groups in the directory by part of their name; OK hands the selected rows back
    /// as Filters.
    /// </summary>
    public partial class DirectorySearchForm : Form
    {
        public Directory Directory;
        public List<Filter> Filters;
        public bool IncludeSubs;

        public DirectorySearchForm(Directory directory)
        {
            Directory = directory;
            Filters = new List<Filter>();

            InitializeComponent();
        }

        FilterType SelectedType
        {
            get { return rbGroup.Checked ? FilterType.Group : FilterType.OU; }
        }

        /// <summary>
        /// Lists the DNs of the chosen kind whose name contains the text; an empty box lists them
        /// all.
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            lbResults.Items.Clear();

            DirectoryEntry entry = new DirectoryEntry(Directory.GetLDAPAddress(), Directory.Username, Directory.Password);

            DirectorySearcher searcher = new DirectorySearcher(entry);
            searcher.SearchScope = SearchScope.Subtree;
            // Blank text gives "*", which matches every object of the class. Otherwise the escaped
            // text is wrapped in wildcards, so "Staff" becomes "*Staff*".
            string name = txtName.Text.Trim().Length == 0 ? "*" : "*" + DirectoryExtractor.EscapeFilterValue(txtName.Text.Trim()) + "*";
            if (SelectedType == FilterType.Group)
                searcher.Filter = "(&(objectClass=group)(name=" + name + "))";
            else
                searcher.Filter = "(&(objectClass=organizationalUnit)(name=" + name + "))";
            searcher.PropertiesToLoad.Add("distinguishedName");
            // A nonzero PageSize makes the search paged, so more rows than one server page can
            // come back.
            searcher.PageSize = 1000;

            try
            {
                using (SearchResultCollection results = searcher.FindAll())
                {
                    foreach (SearchResult result in results)
                        lbResults.Items.Add(result.Properties["distinguishedName"][0].ToString());
                }
            }
            catch (Exception ex)
            {
                // Any bind or search failure shows its message. The list stays as far as it got,
                // since it was cleared first.
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Filters.Clear();
            // The filter type is read from the radio buttons as they are when OK is clicked, not
            // when the search ran.
            foreach (object dn in lbResults.SelectedItems)
                Filters.Add(new Filter(SelectedType, dn.ToString()));
            IncludeSubs = chkIncludeSubs.Checked;

            // Setting DialogResult lets the caller of ShowDialog tell OK from Cancel before
            // reading Filters.
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
