/*
 * Lets the user choose which columns of an InputMetadata are visible and set its Top value.
 * Setting Metadata binds the grid, through the binding source, to the metadata's Columns list and
 * loads Top into the spin box. Confirming requires at least one visible column. The OK check
 * records its outcome in closeState, and OnClosing cancels the close when that outcome is -1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ZENSANIA.Metadatas; using Hashing;

namespace MetadataEditor {
	internal class ColumnMappingForm : Form
	{
		/// <summary>
		/// Outcome of the OK check: 0 means not yet checked, 1 means accepted and -1 means
		/// rejected.
		/// </summary>
		private int closeState;
		private ZENSANIA.Metadatas.InputMetadata metadata;
		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.Button okButton;
		public System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
		private System.Windows.Forms.BindingSource columnsBindingSource;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
		private System.Windows.Forms.Button clearAllButton;
		private System.Windows.Forms.Button selectAllButton;
		private System.Windows.Forms.NumericUpDown topNumericUpDown;
		private System.Windows.Forms.Label topLabel;
		private System.Windows.Forms.DataGridViewTextBoxColumn widthColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn typeColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn nameColumn;
		private System.Windows.Forms.DataGridViewCheckBoxColumn visibleColumn;
		private System.Windows.Forms.DataGridView columnsGridView;

		public ColumnMappingForm()
		{
			this.InitializeComponent();
		}
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			// Mono raises the closing events as soon as the OK button sets DialogResult, before
			// the button's Click handler runs; the confirm is then made here.
			if (this.closeState == 0 && this.DialogResult == System.Windows.Forms.DialogResult.OK)
				this.okButton_Click(this, e);
			// A rejected confirm keeps the form open. Resetting closeState to 0 lets the next OK
			// press be checked again. A Cancel close leaves closeState at 0, so it is never
			// validated.
			e.Cancel = this.closeState == (-1);
			if (this.closeState == (-1))
				{
					this.closeState = 0;
				}
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.TopMost = true;
		}
		public ZENSANIA.Metadatas.InputMetadata Metadata
		{
			get { return this.metadata; }
			// Assigning null stores it, but OnMetadataChanged then skips rebinding, so the grid
			// keeps its earlier rows.
			set { this.metadata = value; this.OnMetadataChanged(new EventArgs()); }
		}
		private void OnMetadataChanged(EventArgs e)
		{
			if (this.Metadata != null) {
				this.columnsGridView.DataSource = this.columnsBindingSource;
				this.columnsBindingSource.DataSource = this.metadata.Columns;
				// The spin box allows 0 to 500, so a Top outside that range throws here.
				this.topNumericUpDown.Value = this.metadata.Top;
			}
		}
		private bool ValidateColumns()
		{
			// For example, three columns that are all unchecked count as 0, so the message is
			// shown and the grid gets focus.
			if (this.metadata.Columns.Count(p => p.Visible) != 0)
				{
					return true;
				}
			System.Windows.Forms.MessageBox.Show(this, CryptoHelper.LookupString(944), CryptoHelper.LookupString(972), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			this.columnsGridView.Focus();
			return false;
		}
		private void okButton_Click(object sender, EventArgs e)
		{
			// A confirm that OnClosing refused has reset DialogResult; it is not made twice.
			if (this.DialogResult != System.Windows.Forms.DialogResult.OK)
				return;
			if (this.ValidateColumns())
				{
					this.metadata.Top = (int) this.topNumericUpDown.Value;
					this.closeState = 1;
					return;
				}
			this.closeState = -1;
		}
		private void selectAllButton_Click(object sender, EventArgs e)
		{
			foreach (System.Windows.Forms.DataGridViewRow row in this.columnsGridView.Rows)
				{
					// Cells[0] is the Visible checkbox because visibleColumn is the first column
					// added to the grid.
					row.Cells[0].Value = true;
				}
		}
		private void clearAllButton_Click(object sender, EventArgs e)
		{
			foreach (System.Windows.Forms.DataGridViewRow row in this.columnsGridView.Rows)
				{
					row.Cells[0].Value = false;
				}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// AutoGenerateColumns is false, so the grid shows only the four columns passed to
		/// AddRange, in that order.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle nullValueCellStyle, centerCellStyle;
			System.ComponentModel.ComponentResourceManager resources;
			this.components = new System.ComponentModel.Container();
			nullValueCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
			centerCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
			resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnMappingForm));
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.columnsBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.clearAllButton = new System.Windows.Forms.Button();
			this.selectAllButton = new System.Windows.Forms.Button();
			this.topNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.topLabel = new System.Windows.Forms.Label();
			this.widthColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.typeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.visibleColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.columnsGridView = new System.Windows.Forms.DataGridView();
			((System.ComponentModel.ISupportInitialize) this.columnsBindingSource).BeginInit();
			((System.ComponentModel.ISupportInitialize) this.topNumericUpDown).BeginInit();
			((System.ComponentModel.ISupportInitialize) this.columnsGridView).BeginInit();
			this.SuspendLayout();
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.BackColor = System.Drawing.SystemColors.Control;
			this.okButton.Cursor = System.Windows.Forms.Cursors.Default;
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.okButton.Location = new System.Drawing.Point(311, 383);
			this.okButton.Margin = new System.Windows.Forms.Padding(1);
			this.okButton.Name = CryptoHelper.LookupString(462);
			this.okButton.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.okButton.Size = new System.Drawing.Size(90, 25);
			this.okButton.TabIndex = 1;
			this.okButton.Text = CryptoHelper.LookupString(980);
			this.okButton.UseVisualStyleBackColor = false;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.BackColor =
				System.Drawing.SystemColors.Control;
			this.cancelButton.Cursor = System.Windows.Forms.Cursors.Default;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cancelButton.Location = new System.Drawing.Point(433, 383);
			this.cancelButton.Margin = new System.Windows.Forms.Padding(1);
			this.cancelButton.Name = CryptoHelper.LookupString(996);
			this.cancelButton.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.cancelButton.Size = new System.Drawing.Size(90, 25);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = CryptoHelper.LookupString(1016);
			this.cancelButton.UseVisualStyleBackColor = false;
			this.columnsBindingSource.DataSource = typeof(ZENSANIA.Metadatas.InputMetadata.InputColumn);
			this.dataGridViewTextBoxColumn1.DataPropertyName = CryptoHelper.LookupString(1032);
			this.dataGridViewTextBoxColumn1.HeaderText = CryptoHelper.LookupString(1044);
			this.dataGridViewTextBoxColumn1.Name = CryptoHelper.LookupString(1052);
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			this.dataGridViewTextBoxColumn1.Width = 120;
			this.dataGridViewTextBoxColumn2.DataPropertyName = CryptoHelper.LookupString(1108);
			this.dataGridViewTextBoxColumn2.HeaderText = CryptoHelper.LookupString(1126);
			this.dataGridViewTextBoxColumn2.Name = CryptoHelper.LookupString(1134);
			this.dataGridViewTextBoxColumn2.ReadOnly = true;
			this.dataGridViewTextBoxColumn2.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.dataGridViewTextBoxColumn2.Width = 160;
			this.dataGridViewTextBoxColumn3.DataPropertyName = CryptoHelper.LookupString(1190);
			this.dataGridViewTextBoxColumn3.HeaderText = CryptoHelper.LookupString(1126);
			this.dataGridViewTextBoxColumn3.Name = CryptoHelper.LookupString(1204);
			this.dataGridViewTextBoxColumn3.ReadOnly = true;
			this.dataGridViewTextBoxColumn3.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridViewTextBoxColumn3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.dataGridViewTextBoxColumn3.Width = 80;
			this.dataGridViewTextBoxColumn4.DataPropertyName = CryptoHelper.LookupString(1260);
			nullValueCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			nullValueCellStyle.NullValue = CryptoHelper.LookupString(1274);
			this.dataGridViewTextBoxColumn4.DefaultCellStyle = nullValueCellStyle;
			this.dataGridViewTextBoxColumn4.HeaderText = CryptoHelper.LookupString(1280);
			this.dataGridViewTextBoxColumn4.Name = CryptoHelper.LookupString(1288);
			this.dataGridViewTextBoxColumn4.ReadOnly = true;
			this.dataGridViewTextBoxColumn4.Width = 60;
			this.dataGridViewTextBoxColumn5.DataPropertyName = CryptoHelper.LookupString(1344);
			this.dataGridViewTextBoxColumn5.HeaderText = CryptoHelper.LookupString(1358);
			this.dataGridViewTextBoxColumn5.Name = CryptoHelper.LookupString(1368);
			this.dataGridViewTextBoxColumn5.Width = 150;
			this.dataGridViewTextBoxColumn6.DataPropertyName = CryptoHelper.LookupString(1032);
			this.dataGridViewTextBoxColumn6.HeaderText = CryptoHelper.LookupString(1424);
			this.dataGridViewTextBoxColumn6.Name = CryptoHelper.LookupString(1432);
			this.dataGridViewTextBoxColumn6.ReadOnly = true;
			this.dataGridViewTextBoxColumn6.Width = 120;
			this.clearAllButton.Location = new System.Drawing.Point(107, 385);
			this.clearAllButton.Name = CryptoHelper.LookupString(1488);
			this.clearAllButton.Size = new System.Drawing.Size(90, 25);
			this.clearAllButton.TabIndex = 7;
			this.clearAllButton.Text = CryptoHelper.LookupString(1506);
			this.clearAllButton.UseVisualStyleBackColor = true;
			this.clearAllButton.Click += new System.EventHandler(this.clearAllButton_Click);
			this.selectAllButton.Location = new System.Drawing.Point(12, 385);
			this.selectAllButton.Name = CryptoHelper.LookupString(1524);
			this.selectAllButton.Size = new System.Drawing.Size(90, 25);
			this.selectAllButton.TabIndex = 6;
			this.selectAllButton.Text = CryptoHelper.LookupString(1552);
			this.selectAllButton.UseVisualStyleBackColor = true;
			this.selectAllButton.Click += new System.EventHandler(this.selectAllButton_Click);
			this.topNumericUpDown.Font =
				new System.Drawing.Font(CryptoHelper.LookupString(454), 9.5F, System.Drawing.FontStyle.Bold,
		                        System.Drawing.GraphicsUnit.Point, ((byte) (134)));
			this.topNumericUpDown.Location = new System.Drawing.Point(74, 11);
			this.topNumericUpDown.Maximum = new decimal(new int[] {
				500,
				0,
				0,
				0});
			this.topNumericUpDown.Name = CryptoHelper.LookupString(1568);
			this.topNumericUpDown.Size = new System.Drawing.Size(50, 22);
			this.topNumericUpDown.TabIndex = 14;
			this.topNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.topNumericUpDown.Value = new decimal(new int[] {
				20,
				0,
				0,
				0});
			this.topLabel.AutoSize = true;
			this.topLabel.Location = new System.Drawing.Point(12, 16);
			this.topLabel.Margin = new System.Windows.Forms.Padding(1);
			this.topLabel.Name = CryptoHelper.LookupString(1584);
			this.topLabel.Size = new System.Drawing.Size(65, 12);
			this.topLabel.TabIndex = 13;
			this.topLabel.Text = CryptoHelper.LookupString(1600);
			this.topLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.widthColumn.DataPropertyName = CryptoHelper.LookupString(1260);
			centerCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			this.widthColumn.DefaultCellStyle = centerCellStyle;
			this.widthColumn.HeaderText = CryptoHelper.LookupString(1614);
			this.widthColumn.Name = CryptoHelper.LookupString(1626);
			this.widthColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.widthColumn.Width = 80;
			this.typeColumn.DataPropertyName = CryptoHelper.LookupString(1190);
			this.typeColumn.HeaderText = CryptoHelper.LookupString(1690);
			this.typeColumn.Name = CryptoHelper.LookupString(1702);
			this.typeColumn.Width = 80;
			this.nameColumn.DataPropertyName = CryptoHelper.LookupString(1108);
			this.nameColumn.HeaderText = CryptoHelper.LookupString(1766);
			this.nameColumn.Name = CryptoHelper.LookupString(1778);
			this.nameColumn.Width = 200;
			this.visibleColumn.DataPropertyName = CryptoHelper.LookupString(1846);
			this.visibleColumn.HeaderText = CryptoHelper.LookupString(1864);
			this.visibleColumn.Name = CryptoHelper.LookupString(1876);
			this.visibleColumn.Width = 80;
			this.columnsGridView.AllowUserToAddRows = false;
			this.columnsGridView.AllowUserToDeleteRows = false;
			this.columnsGridView.AutoGenerateColumns = false;
			this.columnsGridView.ColumnHeadersHeightSizeMode =
				System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.columnsGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.visibleColumn,
				this.nameColumn,
				this.typeColumn,
				this.widthColumn});
			this.columnsGridView.DataSource = this.columnsBindingSource;
			this.columnsGridView.Location = new System.Drawing.Point(12, 40);
			this.columnsGridView.Name = CryptoHelper.LookupString(1946);
			this.columnsGridView.RowTemplate.Height = 23;
			this.columnsGridView.Size = new System.Drawing.Size(511, 332);
			this.columnsGridView.TabIndex = 0;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(535, 418);
			this.Controls.Add(this.topNumericUpDown);
			this.Controls.Add(this.topLabel);
			this.Controls.Add(this.clearAllButton);
			this.Controls.Add(this.selectAllButton);
			this.Controls.Add(this.columnsGridView);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon) (resources.GetObject(CryptoHelper.LookupString(630))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = CryptoHelper.LookupString(1976);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = CryptoHelper.LookupString(2002);
			((System.ComponentModel.ISupportInitialize) this.columnsBindingSource).EndInit();
			((System.ComponentModel.ISupportInitialize) this.topNumericUpDown).EndInit();
			((System.ComponentModel.ISupportInitialize) this.columnsGridView).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
