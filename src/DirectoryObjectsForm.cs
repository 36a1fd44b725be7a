/*
 * Shows the directory's filters in a virtual, owner-drawn list view and lets the user add, remove
 * and flag them. Rows are read from Directory.Filters by index, so every change to that list is
 * followed by resetting VirtualListSize. Column 1 is painted as a check box for the Staff flag,
 * which a press and release on the same cell toggles. Adding goes through DirectorySearchForm and,
 * when subcontainers are requested, an LDAP subtree search. Edits apply to Directory.Filters in
 * place; OK and Cancel only set DialogResult and close.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Drawing;

namespace RDS
{
    public partial class DirectoryObjectsForm : Form
    {
        public Directory Directory;

        public DirectoryObjectsForm(Directory directory)
        {
            Directory = directory;

            DownIndex = -1;

            InitializeComponent();
        }

        /// <summary>
        /// Index of the row whose Staff cell received the last mouse press, or -1. MouseUp toggles
        /// only when the release matches this row.
        /// </summary>
        public int DownIndex;

        private void DirectoryObjectsForm_Load(object sender, EventArgs e)
        {
            lvContainers.Columns.Add("Type", 75);
            lvContainers.Columns.Add("Staff", 75);
            lvContainers.Columns.Add("Name", 250);

            // Virtual mode requests rows 0 to VirtualListSize-1 through RetrieveVirtualItem, which
            // indexes Filters directly, so the two counts must match.
            lvContainers.VirtualListSize = Directory.Filters.Count;

            if (Directory.Filters.Count > 0)
            {
                lvContainers.SelectedIndices.Add(0);
                // Sizes the Name column to its longest DN; this is done only when rows exist.
                lvContainers.AutoResizeColumn(2, ColumnHeaderAutoResizeStyle.ColumnContent);
            }
        }

        private bool Save()
        {
            return true;
        }

        private void EnableListButtons()
        {
            bool enabled = Directory.Filters.Count > 0;
            if (enabled && lvContainers.SelectedIndices.Count == 0)
                enabled = false;

            btnEdit.Enabled = enabled;
            btnRemove.Enabled = enabled;
        }

        private void lvContainers_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            Filter filter = Directory.Filters[e.ItemIndex];

            // Column 1 text stays empty because DrawSubItem paints a check box there instead.
            e.Item = new ListViewItem(new string[] { filter.Type.ToString(), "", filter.DN });
        }

        private void lvContainers_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void lvContainers_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
        }

        private void lvContainers_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            if (e.ColumnIndex != 1)
            {
                e.DrawDefault = true;
                return;
            }

            Filter filter = Directory.Filters[e.ItemIndex];

            if (e.Item.Selected)
            {
                // A selected row uses the highlight colour while the list has focus, and the plain
                // control colour otherwise.
                using (SolidBrush brush = new SolidBrush(lvContainers.Focused ? SystemColors.Highlight : SystemColors.Control))
                    e.Graphics.FillRectangle(brush, e.Bounds);
            }
            else
                e.DrawBackground();

            CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(e.Bounds.Left + 6, e.Bounds.Top + 2), filter.Staff ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal);
        }

        private void lvContainers_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Sorting replaces Directory.Filters with a new list. Clicking column 1 changes
            // nothing.
            if (e.Column == 0)
                Directory.Filters = Directory.Filters.OrderBy(x => x.Type.ToString()).ToList();
            else if (e.Column == 2)
                Directory.Filters = Directory.Filters.OrderBy(x => x.DN).ToList();

            if (Directory.Filters.Count == 0)
                return;

            // Virtual rows already on screen are cached, so the visible range is redrawn to show
            // the new order. Example: a height of 300, offset 0 and row height 25 give 12 rows, so
            // items first through first+12 are redrawn, capped at the last index.
            int firstItem = lvContainers.TopItem.Index;
            int height = lvContainers.ClientRectangle.Height;
            int offset = lvContainers.GetItemRect(firstItem).Y;
            int itemHeight = lvContainers.GetItemRect(0).Height;
            int itemCount = (height - offset) / itemHeight;
            int lastItem = Math.Min(lvContainers.Items.Count - 1, firstItem + itemCount);
            lvContainers.RedrawItems(firstItem, lastItem, true);
        }

        private void lvContainers_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        private void lvContainers_MouseDown(object sender, MouseEventArgs e)
        {
            DownIndex = -1;

            ListViewItem item = lvContainers.GetItemAt(e.X, e.Y);

            // Records the row only when the press lands on its Staff cell.
            if (item != null && item.GetSubItemAt(e.X, e.Y) == item.SubItems[1])
                DownIndex = item.Index;
        }

        private void lvContainers_MouseUp(object sender, MouseEventArgs e)
        {
            ListViewItem item = lvContainers.GetItemAt(e.X, e.Y);
            // The release must land on the same row's Staff cell as the press, so dragging off the
            // cell cancels the toggle.
            if (item != null && item.GetSubItemAt(e.X, e.Y) == item.SubItems[1] && DownIndex == item.Index)
            {
                Filter filter = Directory.Filters[item.Index];
                filter.Staff = !filter.Staff;
                lvContainers.RedrawItems(item.Index, item.Index, true);
            }

            // Runs after every release so the buttons follow selection changes made with the
            // mouse.
            EnableListButtons();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            DirectorySearchForm directorySearchForm = new DirectorySearchForm(Directory);

            if (directorySearchForm.ShowDialog(this) == DialogResult.Cancel)
                return;

            foreach (Filter filter in directorySearchForm.Filters)
            {
                // Without subcontainers, each chosen filter is added unless its DN is already
                // listed, compared case-insensitively.
                if (!directorySearchForm.IncludeSubs)
                {
                    if (Directory.Filters.Find(x => string.Compare(filter.DN, x.DN, true) == 0) == null)
                        Directory.Filters.Add(filter);
                }
                else
                {
                    // Binds to the chosen container using the directory's LDAP address and stored
                    // credentials.
                    DirectoryEntry entry = new DirectoryEntry(Directory.GetLDAPAddress() + "/" + filter.DN, Directory.Username, Directory.Password);

                    DirectorySearcher searcher = new DirectorySearcher(entry);
                    // A subtree search includes the base object, so the chosen container is added
                    // itself when it has the searched class.
                    searcher.SearchScope = SearchScope.Subtree;
                    if (filter.Type == FilterType.Group)
                        searcher.Filter = "(objectClass=group)";
                    else
                        searcher.Filter = "(objectClass=organizationalUnit)";

                    searcher.PropertiesToLoad.Add("distinguishedName");

                    try
                    {
                        using (SearchResultCollection results = searcher.FindAll())
                        foreach (SearchResult result in results)
                        {
                            // Each DN not yet listed becomes a new filter of the chosen filter's
                            // type.
                            string dn = result.Properties["distinguishedName"][0].ToString();

                            if (Directory.Filters.Find(x => string.Compare(dn, x.DN, true) == 0) == null)
                                Directory.Filters.Add(new Filter(filter.Type, dn));
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        // The message is shown and the remaining chosen filters are skipped.
                        // Filters added before the error stay in the list.
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        break;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        break;
                    }
                    finally
                    {
                        // Runs even when break leaves the loop, so each bound entry is disposed.
                        entry.Dispose();
                    }
                }
            }

            lvContainers.VirtualListSize = Directory.Filters.Count;
            // The first row is selected only when the list holds exactly one entry after adding.
            if (Directory.Filters.Count == 1)
                lvContainers.SelectedIndices.Add(0);

            EnableListButtons();
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (Directory.Filters.Count == 0)
                return;
            else if (lvContainers.SelectedIndices.Count == 0)
                return;

            int index = lvContainers.SelectedIndices[0];

            Directory.Filters.RemoveAt(index);

            lvContainers.VirtualListSize = Directory.Filters.Count;
            // If removal cleared the selection, the same position is reselected, or the previous
            // one when the last row went. Example: removing index 2 of 3 leaves 2 rows and selects
            // index 1.
            if (lvContainers.VirtualListSize > 0 && lvContainers.SelectedIndices.Count == 0)
            {
                if (index >= lvContainers.VirtualListSize)
                    index--;

                lvContainers.SelectedIndices.Add(index);
            }

            EnableListButtons();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Save returns true in every case, so OK always closes with DialogResult.OK.
            if (!Save())
                return;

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
