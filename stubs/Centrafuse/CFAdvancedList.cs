/*
 * Stand-in for the front end SDK's list controls (centrafuse.Plugins.CFControls and
 * CFControlsExtender.Listview): only what the plug-in calls. CFAdvancedList shows, a page at a
 * time, the rows of the BindingSource in DataBinding, in the skin's columns, with the skin's link
 * as the last column of each row; a click on it raises LinkedItemClick.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CFControlsExtender.Listview;

namespace centrafuse.Plugins.CFControls
{
    public class CFListViewItem { }

    public class CFAdvancedList : ListView
    {
        private readonly string[] columns;
        private readonly string link;
        private readonly int pageSize;
        private int pageStart;

        public CFAdvancedList(string[] columns, string link, int pageSize)
        {
            this.columns = columns;
            this.link = link;
            this.pageSize = pageSize;
            View = View.Details;
            FullRowSelect = true;
            MultiSelect = false;
            foreach (string column in columns) Columns.Add(column, 150);
            if (link != "") Columns.Add("", 60);
        }

        public BindingSource DataBinding { get; set; }

        public event EventHandler<LinkedItemArgs> LinkedItemClick;

        /// <summary>Indexes of the selected rows in the whole list.</summary>
        public new List<int> SelectedItems
        {
            get { return SelectedIndices.Cast<int>().Select(i => pageStart + i).ToList(); }
        }

        public override void Refresh()
        {
            List<DataRowView> rows = DataBinding == null ? new List<DataRowView>() : DataBinding.List.Cast<DataRowView>().ToList();
            pageStart = Math.Min(pageStart, Math.Max(0, rows.Count - 1) / pageSize * pageSize);
            Items.Clear();
            foreach (DataRowView row in rows.Skip(pageStart).Take(pageSize))
            {
                ListViewItem item = new ListViewItem(columns.Select(c => Convert.ToString(row[c])).ToArray());
                if (link != "") item.SubItems.Add(link);
                Items.Add(item);
            }
            base.Refresh();
        }

        public void PageUp() { pageStart = Math.Max(0, pageStart - pageSize); Refresh(); }
        public void PageDown() { pageStart += pageSize; Refresh(); }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (link != "" && hit.Item != null && hit.SubItem == hit.Item.SubItems[columns.Length] && LinkedItemClick != null)
                LinkedItemClick(this, new LinkedItemArgs { LinkId = link });
        }
    }
}

namespace CFControlsExtender.Listview
{
    public class LinkedItemArgs : EventArgs { public string LinkId; }

    public class CFListView { public enum PagingDirection { forward } }
}
