/*
 * Shows a customer box served by a TextBoxAutoComplete component, plus a note box and a label. The
 * designer code binds the box to a lookup ID, turns on its automatic drop-down and sends focus to
 * the note box after a pick. The InputComplete handler then reads the pick back through the
 * component, keyed by the box.
 */
using System;
using System.Windows.Forms;
using ZENSANIA.Windows.UI.Controls;

namespace Example
{
    /// <summary>
    /// A customer box with quick entry, the box that takes the focus after a pick, and a label
    /// that shows the picked customer.
    /// </summary>
    public class CustomerForm : Form
    {
        private TextBoxAutoComplete textBoxAutoComplete1;
        private Label customerLabel;
        private TextBox customerTextBox;
        private Label noteLabel;
        private TextBox noteTextBox;
        private Label pickedLabel;

        public CustomerForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.textBoxAutoComplete1 = new TextBoxAutoComplete();
            this.customerLabel = new Label();
            this.customerTextBox = new TextBox();
            this.noteLabel = new Label();
            this.noteTextBox = new TextBox();
            this.pickedLabel = new Label();
            this.SuspendLayout();
            // textBoxAutoComplete1
            this.textBoxAutoComplete1.Enabled = true;
            this.textBoxAutoComplete1.InputComplete += new EventHandler<TextBoxInputEventAgrs>(this.textBoxAutoComplete1_InputComplete);
            // customerLabel
            this.customerLabel.AutoSize = true;
            this.customerLabel.Location = new System.Drawing.Point(12, 15);
            this.customerLabel.Name = "customerLabel";
            this.customerLabel.Text = "Customer";
            // customerTextBox
            this.textBoxAutoComplete1.SetAutoDropDown(this.customerTextBox, true);
            this.customerTextBox.Location = new System.Drawing.Point(90, 12);
            this.textBoxAutoComplete1.SetMetadataID(this.customerTextBox, new Guid("e4e71fe1-b6b5-439f-b252-c101d8563e39"));
            this.customerTextBox.Name = "customerTextBox";
            this.textBoxAutoComplete1.SetNextControl(this.customerTextBox, this.noteTextBox);
            this.customerTextBox.Size = new System.Drawing.Size(250, 21);
            this.customerTextBox.TabIndex = 0;
            // noteLabel
            this.noteLabel.AutoSize = true;
            this.noteLabel.Location = new System.Drawing.Point(12, 45);
            this.noteLabel.Name = "noteLabel";
            this.noteLabel.Text = "Note";
            // noteTextBox
            this.noteTextBox.Location = new System.Drawing.Point(90, 42);
            this.noteTextBox.Name = "noteTextBox";
            this.noteTextBox.Size = new System.Drawing.Size(250, 21);
            this.noteTextBox.TabIndex = 1;
            // pickedLabel
            this.pickedLabel.AutoSize = true;
            this.pickedLabel.Location = new System.Drawing.Point(12, 80);
            this.pickedLabel.Name = "pickedLabel";
            this.pickedLabel.Text = "No customer picked";
            // CustomerForm
            this.ClientSize = new System.Drawing.Size(460, 330);
            this.Controls.Add(this.customerLabel);
            this.Controls.Add(this.customerTextBox);
            this.Controls.Add(this.noteLabel);
            this.Controls.Add(this.noteTextBox);
            this.Controls.Add(this.pickedLabel);
            this.Name = "CustomerForm";
            this.Text = "Customers";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void textBoxAutoComplete1_InputComplete(object sender, TextBoxInputEventAgrs e)
        {
            this.pickedLabel.Text = string.Format("Picked {0}: {1}",
                this.textBoxAutoComplete1.GetSelectedValue(e.TextBox), this.textBoxAutoComplete1.GetSelectedText(e.TextBox));
        }
    }
}
