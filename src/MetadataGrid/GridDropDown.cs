using System.Drawing;
using System.Windows.Forms;

namespace MetadataGrid
{
    /// <summary>
    /// The drop-down window that hosts a MetadataGridControl under (or above) its text box.
    /// </summary>
    internal class GridDropDown : ToolStripDropDown
    {
        private MetadataGridControl control;
        private ToolStripControlHost host;

        public GridDropDown(MetadataGridControl control)
        {
            this.control = control;
            host = new ToolStripControlHost(control);
            host.AutoSize = false;
            host.Margin = Padding.Empty;
            host.Padding = Padding.Empty;
            Padding = Padding.Empty;
            Items.Add(host);
        }

        /// <summary>
        /// Screen point of the window's top-left corner: under the text box, or above it when
        /// above is true.
        /// </summary>
        public Point GetDropDownLocation(TextBox textBox, bool above)
        {
            Point p = textBox.PointToScreen(Point.Empty);
            if (above)
                return new Point(p.X, p.Y - Height);
            return new Point(p.X, p.Y + textBox.Height);
        }

        /// <summary>
        /// Sizes the host to the grid control and shows the window at its text box. Location and
        /// Visible are set instead of calling Show, which would take the keyboard from the box; the
        /// sizes follow once it is visible, when the control has been scaled to its font.
        /// </summary>
        public void SetDropDownVisible(bool above)
        {
            Location = GetDropDownLocation(control.GetBinding().GetTextBox(), above);
            Visible = true;
            host.Size = control.Size;
            Size = control.Size;
        }
    }
}
