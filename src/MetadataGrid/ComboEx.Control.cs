using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZENSANIA.Metadatas;
using ZENSANIA.Data.ORM;
using System.Collections;
using kHj9sltbEV0Grsmemd;
using ControlBindings;
using GridControls;
using Hashing;

namespace MetadataGrid
{
    internal partial class MetadataGridControl : UserControl
	{
		public BindingDescriptor SuggestionDropDown;

		private Guid selectionId;
		private ControlBinding selection;

		private EventHandler valueAccepted;
		private EventHandler selectionChanged;
		private EventHandler cancelled;
		private EventHandler actionRequested;

		public MetadataGridControl()
		{
			InitializeComponent();
		}

		public void AddValueAccepted(EventHandler c) { valueAccepted += c; }
		public void RemoveValueAccepted(EventHandler c) { valueAccepted -= c; }

		public void AddSelectionChanged(EventHandler c) { selectionChanged += c; }
		public void RemoveSelectionChanged(EventHandler c) { selectionChanged -= c; }

		public void AddCancelled(EventHandler c) { cancelled += c; }
		public void RemoveCancelled(EventHandler c) { cancelled -= c; }

		public void AddActionRequested(EventHandler c) { actionRequested += c; }
		public void RemoveActionRequested(EventHandler c) { actionRequested -= c; }

		public InputMetadata Metadata { get; set; }

		bool allowAutoSelect;
		public bool GetAllowAutoSelect() { return allowAutoSelect; }
		public void SetAllowAutoSelect(bool c) { allowAutoSelect = c; }

		object currentItem; // значение выбранного объекта 
		public object GetCurrentItem() { return currentItem; }
		public void SetCurrentItem(object c) { currentItem = c; }

		object listItem;// значение выбранного объекта в форме списка 
		object GetListItem() { return listItem; }
		void SetListItem(object c) { listItem = c; }

		Guid GetSelectionId() { return selectionId; }
		/// <summary>
		/// The label shows the identifier in upper case, and that text is what gets copied to the
		/// clipboard.
		/// </summary>
		void SetSelectionId(Guid c) { selectionId = c; idLinkLabel.Text = c.ToString().ToUpper(); }

		public ControlBinding GetSelection() { return selection; }
		public void SetSelection(ControlBinding c)
		{ 
			selection = c;
			SetSelectionId(c.GetSessionId());
		}

		public object GetDataSource() { return grid.DataSource; }
		public void BindItemsToGrid(object c)
		{
			// Clearing DataSource first makes the grid rebind even when the same list object is
			// passed again; a null list clears the grid.
			if (c != null)
				if (grid.DataSource != null)
					grid.DataSource = null;
			grid.DataSource = c;
			// The list item is reset on every rebind so a stale row from the previous list is
			// never used by the double-click fallback.
			SetListItem(null);
			if (c == null)
				return;
			// Try to put the cursor back on the row matching the current item; -1 means no match.
			int n = -1;
			if (GetCurrentItem() != null)
				n = IndexOfItem(c, GetCurrentItem() as IDataEntity);

			if (n > -1)
			{
				grid.Rows[n].Selected = true;
				grid.Rows[n].Cells[0].Selected = true;
				grid.CurrentCell = grid.Rows[n].Cells[0];
				SetListItem(grid.Rows[n].DataBoundItem);
			}
			else
				if (grid.RowCount > 0)
				{
					grid.Rows[0].Selected = true;
					grid.Rows[0].Cells[0].Selected = true;
					grid.CurrentCell = grid.Rows[0].Cells[0];
					// The first row is only highlighted; it becomes the list item only when
					// auto-select is allowed.
					if (GetAllowAutoSelect())
						SetListItem(grid.Rows[0].DataBoundItem); 
				}
		}
		/// <summary>
		/// Selects the row matching c by value field; if c is not in the list it is still kept as
		/// the current item. The selection binding's state is updated in both cases.
		/// </summary>
		public void SelectItem(object c)
		{
			int n = IndexOfItem(GetDataSource(), c as IDataEntity);
			if (n > -1)
			{
				grid.Rows[n].Selected = true;
				grid.Rows[n].Cells[0].Selected = true;
				grid.CurrentCell = grid.Rows[n].Cells[0];
				SetCurrentItem(grid.Rows[n].DataBoundItem);
			}
			else
				SetCurrentItem(c);
			GetSelection().SetState(GetCurrentItem());
		}
		/// <summary>
		/// Rows match when their value in the column whose property name equals Metadata.ValueField
		/// is equal to e's value in that column. Returns the row position in the list, or -1.
		/// </summary>
		int IndexOfItem(object c, IDataEntity e)
		{
			// Null, or an item that is not a data entity, matches no row.
			if (e == null)
				return -1;
			Column a = null;
			foreach (Column u in e.GetColumns())
				if (u.Property.Name == Metadata.ValueField)
				{
					a = u;
					break;
				}
			IList l = c as IList;
			int n = 0;
			foreach (IDataEntity u in l)
			{
				if (object.Equals(u[a], e[a]))
					return n;
				++n;
			}
			return -1;
		}

		private void MetadataGridControl_Load(object sender, EventArgs e)
		{
			grid.MouseDoubleClick += new MouseEventHandler(Grid_MouseDoubleClick);
			grid.KeyDown += new KeyEventHandler(Grid_KeyDown);
		}
	
		public void RebuildGridColumns()
		{
			if (Metadata == null)
				return;
			string fontname = (string)Metadata.FontName;
			if (string.IsNullOrEmpty(fontname))
				fontname = CryptoHelper.LookupString(454);
			// A font size of 0 in the metadata falls back to 9 points.
			decimal size = Metadata.FontSize;
			if (size == 0)
				size = 9;
			gridPanel.Font = new Font(fontname, (float)size);
			grid.Columns.Clear();
			// Only visible columns are shown, in ascending Index order.
			foreach (var i in Metadata.Columns.Where(p => p.Visible).OrderBy(p => p.Index).ToList())
			{
				DataGridViewTextBoxColumn c = new DataGridViewTextBoxColumn();
				c.ReadOnly = true;
				// Sorting is turned off so row positions stay the same as list positions, which
				// IndexOfItem relies on.
				c.SortMode = DataGridViewColumnSortMode.NotSortable;
				c.HeaderText = i.Caption;
				DataGridViewCellStyle defaultCellStyle3 = new DataGridViewCellStyle();
				if (!string.IsNullOrEmpty(i.Format))
				{
					defaultCellStyle3.Format = i.Format;
					c.DefaultCellStyle = defaultCellStyle3;
				}
				defaultCellStyle3.Font = new Font(fontname, (float)size);
				c.DataPropertyName = i.Name;
				// A width of 0 or less keeps the grid's default column width.
				if (i.Width > 0)
					c.Width = i.Width;
				grid.Columns.Add(c);
			}
			// The control takes its size from the metadata after the columns are rebuilt.
			Width = Metadata.Width;
			Height = Metadata.Height;
		}


		private void Grid_KeyDown(object sender, KeyEventArgs e)
		{
			if (!SuggestionDropDown.Visible)
				return;
			if ((e.KeyCode == Keys.Space) || (e.KeyCode == Keys.Return))
				Grid_MouseDoubleClick(sender, null);
			else
				if (e.KeyCode == Keys.Escape && cancelled != null)
					cancelled(this, new EventArgs());
		}

		/// <summary>
		/// Prefers the grid's current row; falls back to the list item kept by the last rebind.
		/// With neither, nothing is raised.
		/// </summary>
		private void Grid_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (grid.CurrentRow != null)
				SetCurrentItem(grid.CurrentRow.DataBoundItem);
			else
				if (GetListItem() != null)
					SetCurrentItem(GetListItem());
				else
					return;
			if (GetCurrentItem() != null && selectionChanged != null)
				selectionChanged(this, new EventArgs());
		}

		public void AttachTextBoxHandlers(TextBox c)
		{
			c.KeyDown += new KeyEventHandler(TextBox_KeyDown);
			c.KeyPress += new KeyPressEventHandler(TextBox_KeyPress);
		}

		public void DetachTextBoxHandlers(TextBox c)
		{
			c.KeyDown -= new KeyEventHandler(TextBox_KeyDown);
			c.KeyPress -= new KeyPressEventHandler(TextBox_KeyPress);
		}

		private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				if (SuggestionDropDown.Visible)
				{
					// A blank text box drops the current item before the grid row is picked.
					if ((sender as TextBox).Text.Trim() == string.Empty)
						SetCurrentItem(null);
					Grid_MouseDoubleClick(sender, null);
				}
				if (valueAccepted != null)
					valueAccepted(this, e);
			}
			else
				if (e.KeyChar == (char)27)
				{
					SetCurrentItem(null);
					if (cancelled != null)
						cancelled(this, new EventArgs());
				}
		}

		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (!SuggestionDropDown.Visible)
				return;
			if (e.KeyCode == Keys.Up)
			{
				MoveSelection(-1);
				if (grid.CurrentRow != null)
					SetCurrentItem(grid.CurrentRow.DataBoundItem);
				// Marking the key as handled keeps the text box from also acting on Up and Down.
				e.Handled = true;
			}
			else
				if (e.KeyCode == Keys.Down)
				{
					MoveSelection(1);
					if (grid.CurrentRow != null)
						SetCurrentItem(grid.CurrentRow.DataBoundItem);
					e.Handled = true;
				}
		}

		void MoveSelection(int c)
		{
			// Wraps around at both ends. With 5 rows, Up from row 0 gives -1, which becomes 4, and
			// Down from row 4 gives 5, which becomes 0. With no selected row, row 0 is chosen.
			int a = 0;
			// A single row has nowhere to move.
			if (grid.Rows.Count == 1)
				return;
			if (grid.SelectedRows.Count == 1)
				a = grid.SelectedRows[0].Index + c;
			if (a < 0)
				a = grid.Rows.Count - 1;

			if (a == grid.Rows.Count)
				a = 0;

			if (grid.Rows.Count == 0)
				return;
			grid.Rows[a].Selected = true;
			grid.Rows[a].Cells[0].Selected = true;
			grid.CurrentCell = grid.Rows[a].Cells[0];
		}
		private void CloseButton_Click(object sender, EventArgs e)
		{
			SuggestionDropDown.Close();
		}

		private void ActionButton_Click(object sender, EventArgs e)
		{
			if (actionRequested != null)
				actionRequested(this, e);
		}

		private void IdLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Clipboard.SetText(idLinkLabel.Text);
		}

	}	
}
