/*
 * Extends the grid so that a right click on a data cell selects its row, unless that row is
 * already selected, and then calls the registered listeners with the grid as sender. The listeners
 * are held in one delegate field. The add and remove methods update that field atomically, and the
 * click handler reads it. Column and row headers are painted with a light fill and a raised border
 * instead of the default look.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace GridControls
{
    internal class SelectableDataGrid : DataGridView
    {
        public delegate void CellClickedHandler(object sender);

        private CellClickedHandler _CellContextMenuStripSelect;
        int rowHeaderWidth = 41;
        IContainer components;

        /// <summary>
        /// Builds a new combined delegate and stores it only if the field still holds the delegate
        /// it was built from. If another thread changed the field in between, the loop retries with
        /// the newer value, so no registration is lost.
        /// </summary>
        public void AddCellClickedHandler(CellClickedHandler value)
        {
            CellClickedHandler current = _CellContextMenuStripSelect;
            CellClickedHandler original;
            do
            {
                original = current;
                CellClickedHandler combined = (CellClickedHandler)System.Delegate.Combine(original, value);
                current = System.Threading.Interlocked.CompareExchange(ref _CellContextMenuStripSelect, combined, original);
            }
            while (!ReferenceEquals(current, original));
        }

        /// <summary>
        /// Uses the same retry loop as registration. If value was never added, Delegate.Remove
        /// returns the delegate unchanged and the existing listeners stay.
        /// </summary>
        public void RemoveCellClickedHandler(CellClickedHandler value)
        {
            CellClickedHandler current = _CellContextMenuStripSelect;
            CellClickedHandler original;
            do
            {
                original = current;
                CellClickedHandler remaining = (CellClickedHandler)System.Delegate.Remove(original, value);
                current = System.Threading.Interlocked.CompareExchange(ref _CellContextMenuStripSelect, remaining, original);
            }
            while (!ReferenceEquals(current, original));
        }

        public SelectableDataGrid()
        {
            CreateComponents();
            CellMouseClick += new DataGridViewCellMouseEventHandler(SelectableDataGrid_CellMouseClick);
        }

        private void SelectableDataGrid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Header cells carry index -1, so clicks on them are ignored and only data cells
                // count.
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
                {
                    DataGridView view = sender as DataGridView;
                    // Right-clicking a row outside the selection replaces the selection with that
                    // row. A row that is already part of a multi-row selection leaves the whole
                    // selection as it is.
                    if (!view.Rows[e.RowIndex].Selected)
                    {
                        view.ClearSelection();
                        view.Rows[e.RowIndex].Selected = true;
                    }
                    if (view.SelectedRows.Count == 1)
                    {
                        view.CurrentCell = view.Rows[e.RowIndex].Cells[e.ColumnIndex];
                    }
                    if (null != _CellContextMenuStripSelect)
                    {
                        _CellContextMenuStripSelect(sender);
                    }
                }
            }
        }

        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            // Index -1 covers the column headers and the top-left corner. Setting Handled to true
            // stops the grid's default painting for these cells.
            if (e.RowIndex == -1)// 列标题
            {
                PaintHeader(e);
                e.Handled = true;
            }
            else if (e.ColumnIndex == -1 && (e.RowIndex >= 0))  //row header
            {
                PaintHeader(e);

                rowHeaderWidth = e.CellBounds.Width;
                e.Handled = true;
            }
        }

        private void PaintHeader(DataGridViewCellPaintingEventArgs e)
        {
            SolidBrush hb = new SolidBrush(Color.FromArgb(248, 251, 255));
            Rectangle rc = e.CellBounds;
            rc.Width -= 1;
            e.Graphics.FillRectangle(hb, rc);
            hb.Dispose();
            e.PaintContent(e.CellBounds);
            ControlPaint.DrawBorder3D(e.Graphics, e.CellBounds, Border3DStyle.RaisedInner);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the header and row heights while initialization and layout are suspended, and
        /// ResumeLayout(false) skips an immediate layout pass.
        /// </summary>
        private void CreateComponents()
        {
            ((ISupportInitialize)this).BeginInit();
            this.SuspendLayout();
            ColumnHeadersHeight = 25;
            RowTemplate.Height = 23;
            ((ISupportInitialize)this).EndInit();
            ResumeLayout(false);
        }
    }
}
