/*
 * Shows a list of data entities in a grid inside a drop-down and lets the user pick one with the
 * mouse or with keys typed into an attached text box. The chosen value lives in currentItem, while
 * listItem holds the row picked when a list is bound, which serves as a fallback when no grid row
 * is current. Choices are reported through the valueAccepted, selectionChanged, cancelled and
 * actionRequested handler lists, which callers join through the Add and Remove methods. Metadata
 * must be set before columns are rebuilt or items are matched, a binding must be set before
 * SelectItem runs, and SuggestionDropDown must be assigned before any key handler or the close
 * button fires.
 */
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
using ControlBindings;
using GridControls;
using Hashing;

namespace MetadataGrid
{
    internal partial class MetadataGridControl : UserControl
	{
		/// <summary>
		/// Assigned by the owner; the key handlers read its Visible flag and the close button calls
		/// Close on it, without null checks.
		/// </summary>
		public GridDropDown SuggestionDropDown;

		private Guid metadataId;
		private ControlBinding binding;

		private EventHandler valueAccepted;
		private EventHandler selectionChanged;
		private EventHandler cancelled;
		private EventHandler actionRequested;

		public MetadataGridControl()
		{
			InitializeComponent();
		}

		public void AddValueAccepted(EventHandler handler) { valueAccepted += handler; }
		public void RemoveValueAccepted(EventHandler handler) { valueAccepted -= handler; }

		public void AddSelectionChanged(EventHandler handler) { selectionChanged += handler; }
		public void RemoveSelectionChanged(EventHandler handler) { selectionChanged -= handler; }

		public void AddCancelled(EventHandler handler) { cancelled += handler; }
		public void RemoveCancelled(EventHandler handler) { cancelled -= handler; }

		public void AddActionRequested(EventHandler handler) { actionRequested += handler; }
		public void RemoveActionRequested(EventHandler handler) { actionRequested -= handler; }

		public InputMetadata Metadata { get; set; }

		bool allowAutoSelect;
		public bool GetAllowAutoSelect() { return allowAutoSelect; }
		public void SetAllowAutoSelect(bool value) { allowAutoSelect = value; }

		object currentItem; // значение выбранного объекта 
		public object GetCurrentItem() { return currentItem; }
		public void SetCurrentItem(object value) { currentItem = value; }

		object listItem;// значение выбранного объекта в форме списка 
		object GetListItem() { return listItem; }
		void SetListItem(object value) { listItem = value; }

		Guid GetMetadataId() { return metadataId; }
		/// <summary>
		/// The upper-cased id shown here is the text that the link label copies to the clipboard.
		/// </summary>
		void SetMetadataId(Guid value) { metadataId = value; idLinkLabel.Text = value.ToString().ToUpper(); }

		public ControlBinding GetBinding() { return binding; }
		public void SetBinding(ControlBinding value)
		{ 
			binding = value;
			// The binding must be non-null, since its metadata id is read straight away.
			SetMetadataId(value.GetMetadataId());
		}

		public object GetDataSource() { return grid.DataSource; }
		/// <summary>
		/// Restores the selection after binding: the row matching the current item is selected and
		/// recorded as listItem; otherwise the first row is highlighted but recorded only when
		/// auto-select is on. For example, with three rows and a current item not among them, row 0
		/// is highlighted and listItem stays null unless auto-select is on.
		/// </summary>
		public void BindItemsToGrid(object dataSource)
		{
			if (dataSource != null)
				if (grid.DataSource != null)
					grid.DataSource = null;
			grid.DataSource = dataSource;
			SetListItem(null);
			// A null source leaves the grid empty and listItem null.
			if (dataSource == null)
				return;
			int index = -1;
			if (GetCurrentItem() != null)
				index = IndexOfItem(dataSource, GetCurrentItem() as IDataEntity);

			if (index > -1)
			{
				grid.Rows[index].Selected = true;
				grid.Rows[index].Cells[0].Selected = true;
				grid.CurrentCell = grid.Rows[index].Cells[0];
				SetListItem(grid.Rows[index].DataBoundItem);
			}
			else
				if (grid.RowCount > 0)
				{
					grid.Rows[0].Selected = true;
					grid.Rows[0].Cells[0].Selected = true;
					grid.CurrentCell = grid.Rows[0].Cells[0];
					if (GetAllowAutoSelect())
						SetListItem(grid.Rows[0].DataBoundItem); 
				}
		}
		/// <summary>
		/// Selects the row matching item by value field; if item is not in the list it is still kept
		/// as the current item. The binding's selected item is updated in both cases.
		/// </summary>
		public void SelectItem(object item)
		{
			int index = IndexOfItem(GetDataSource(), item as IDataEntity);
			if (index > -1)
			{
				grid.Rows[index].Selected = true;
				grid.Rows[index].Cells[0].Selected = true;
				grid.CurrentCell = grid.Rows[index].Cells[0];
				SetCurrentItem(grid.Rows[index].DataBoundItem);
			}
			else
				SetCurrentItem(item);
			// The binding gets the current item even when no row matched, so GetBinding must not
			// return null here.
			GetBinding().SetSelectedItem(GetCurrentItem());
		}
		/// <summary>
		/// Rows match when their value in the column whose property name equals Metadata.ValueField
		/// is equal to item's value in that column. Returns the row position in the list, or -1.
		/// </summary>
		int IndexOfItem(object items, IDataEntity item)
		{
			// Null, or an item that is not a data entity, matches no row.
			if (item == null)
				return -1;
			Column valueColumn = null;
			foreach (Column column in item.GetColumns())
				if (column.Property.Name == Metadata.ValueField)
				{
					valueColumn = column;
					break;
				}
			// Items must be an IList of data entities; rows are compared with object.Equals on the
			// value column, so the first match wins when values repeat.
			IList list = items as IList;
			int index = 0;
			foreach (IDataEntity row in list)
			{
				if (object.Equals(row[valueColumn], item[valueColumn]))
					return index;
				++index;
			}
			return -1;
		}

		/// <summary>
		/// Grid mouse and key handlers are attached when the control loads, not in
		/// InitializeComponent.
		/// </summary>
		private void MetadataGridControl_Load(object sender, EventArgs e)
		{
			grid.MouseDoubleClick += new MouseEventHandler(Grid_MouseDoubleClick);
			grid.KeyDown += new KeyEventHandler(Grid_KeyDown);
		}
	
		/// <summary>
		/// Does nothing without Metadata; an empty font name falls back to the looked-up default
		/// and a zero size falls back to 9 points.
		/// </summary>
		public void RebuildGridColumns()
		{
			if (Metadata == null)
				return;
			string fontname = (string)Metadata.FontName;
			if (string.IsNullOrEmpty(fontname))
				fontname = CryptoHelper.LookupString(454);
			decimal size = Metadata.FontSize;
			if (size == 0)
				size = 9;
			gridPanel.Font = new Font(fontname, (float)size);
			grid.Columns.Clear();
			// Only visible columns are built, in ascending Index order, each read-only and not
			// sortable, and bound to the entity property named by the column's Name.
			foreach (var inputColumn in Metadata.Columns.Where(p => p.Visible).OrderBy(p => p.Index).ToList())
			{
				DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
				column.ReadOnly = true;
				column.SortMode = DataGridViewColumnSortMode.NotSortable;
				column.HeaderText = inputColumn.Caption;
				DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
				if (!string.IsNullOrEmpty(inputColumn.Format))
				{
					cellStyle.Format = inputColumn.Format;
					column.DefaultCellStyle = cellStyle;
				}
				cellStyle.Font = new Font(fontname, (float)size);
				column.DataPropertyName = inputColumn.Name;
				// A width of zero or less keeps the grid's default column width.
				if (inputColumn.Width > 0)
					column.Width = inputColumn.Width;
				grid.Columns.Add(column);
			}
			// The whole control takes the size stored in the metadata.
			Width = Metadata.Width;
			Height = Metadata.Height;
		}


		/// <summary>
		/// Acts only while the drop-down is shown: Space or Return picks the current row as a
		/// double-click would, and Escape raises cancelled.
		/// </summary>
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
		/// Takes the current row's item, or else listItem; with neither it returns without raising
		/// selectionChanged. The event args may be null, because the key handlers call this
		/// directly.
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

		public void AttachTextBoxHandlers(TextBox textBox)
		{
			textBox.KeyDown += new KeyEventHandler(TextBox_KeyDown);
			textBox.KeyPress += new KeyPressEventHandler(TextBox_KeyPress);
		}

		/// <summary>
		/// Removal with fresh delegate instances works because delegates compare equal by target
		/// and method.
		/// </summary>
		public void DetachTextBoxHandlers(TextBox textBox)
		{
			textBox.KeyDown -= new KeyEventHandler(TextBox_KeyDown);
			textBox.KeyPress -= new KeyPressEventHandler(TextBox_KeyPress);
		}

		/// <summary>
		/// Enter raises valueAccepted whether or not the drop-down is shown, passing on the key
		/// event args; while it is shown, the row choice runs first.
		/// </summary>
		private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				if (SuggestionDropDown.Visible)
				{
					if ((sender as TextBox).Text.Trim() == string.Empty)
						SetCurrentItem(null);
					Grid_MouseDoubleClick(sender, null);
				}
				if (valueAccepted != null)
					valueAccepted(this, e);
			}
			else
				if (e.KeyChar == (char)Keys.Escape)
				{
					// Escape clears the chosen value before cancelled is raised.
					SetCurrentItem(null);
					if (cancelled != null)
						cancelled(this, new EventArgs());
				}
		}

		/// <summary>
		/// While the drop-down is shown, Up and Down move the grid selection and copy the new row
		/// into the current item; the key is marked handled so the text box does not process it
		/// further.
		/// </summary>
		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (!SuggestionDropDown.Visible)
				return;
			if (e.KeyCode == Keys.Up)
			{
				MoveSelection(-1);
				if (grid.CurrentRow != null)
					SetCurrentItem(grid.CurrentRow.DataBoundItem);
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

		/// <summary>
		/// Wraps around: with five rows, moving down from index 4 gives 5, which equals the row
		/// count and becomes 0; moving up from 0 gives -1, which becomes 4. With no selected row,
		/// row 0 is chosen; with one row nothing changes.
		/// </summary>
		void MoveSelection(int step)
		{
			int row = 0;
			if (grid.Rows.Count == 1)
				return;
			if (grid.SelectedRows.Count == 1)
				row = grid.SelectedRows[0].Index + step;
			if (row < 0)
				row = grid.Rows.Count - 1;

			if (row == grid.Rows.Count)
				row = 0;

			// With an empty grid, row has already become 0, so this check stops the indexing
			// below.
			if (grid.Rows.Count == 0)
				return;
			grid.Rows[row].Selected = true;
			grid.Rows[row].Cells[0].Selected = true;
			grid.CurrentCell = grid.Rows[row].Cells[0];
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

		/// <summary>
		/// Copies the metadata id shown in the label.
		/// </summary>
		private void IdLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Clipboard.SetText(idLinkLabel.Text);
		}

	}	
}
