using System;
using System.ComponentModel;
using System.Windows.Forms;
using GridControls;
using Hashing;
#pragma warning disable 1591

namespace MetadataGrid
{
	internal partial class MetadataGridControl : UserControl
	{
		private IContainer components;
		private BindingSource bindingSource;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			buttonPanel = new Panel();
			closeButton = new Button();
			actionButton = new Button();
			idLinkLabel = new LinkLabel();
            bindingSource = new BindingSource(components);
			grid = new SelectableDataGrid();
			gridPanel = new Panel();
			buttonPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(bindingSource)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(grid)).BeginInit();
			gridPanel.SuspendLayout();
			SuspendLayout();
			// buttonPanel
			buttonPanel.BorderStyle = BorderStyle.FixedSingle;
			buttonPanel.Controls.Add(closeButton);
			buttonPanel.Controls.Add(actionButton);
			buttonPanel.Controls.Add(idLinkLabel);
			buttonPanel.Dock = DockStyle.Bottom;
			buttonPanel.Location = new System.Drawing.Point(0, 194);
			buttonPanel.Name = CryptoHelper.LookupString(2018);
			buttonPanel.Size = new System.Drawing.Size(400, 26);
			buttonPanel.TabIndex = 2;
            // closeButton
            closeButton.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			closeButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
			closeButton.CausesValidation = false;
			closeButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(200)))), ((int)(((byte)(242)))));
			closeButton.FlatStyle = FlatStyle.Flat;
			closeButton.Font = new System.Drawing.Font(CryptoHelper.LookupString(454), 8.75F);
			closeButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			closeButton.Location = new System.Drawing.Point(318, 0);
			closeButton.Name = CryptoHelper.LookupString(486);
			closeButton.Size = new System.Drawing.Size(80, 23);
			closeButton.TabIndex = 5;
			closeButton.Text = CryptoHelper.LookupString(504);
			closeButton.UseVisualStyleBackColor = false;
			closeButton.Click += new EventHandler(CloseButton_Click);
			// actionButton
			actionButton.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			actionButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
			actionButton.CausesValidation = false;
			actionButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(200)))), ((int)(((byte)(242)))));
			actionButton.FlatStyle = FlatStyle.Flat;
			actionButton.Font = new System.Drawing.Font(CryptoHelper.LookupString(454), 8.75F);
			actionButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			actionButton.Location = new System.Drawing.Point(236, 0);
			actionButton.Name = CryptoHelper.LookupString(2032);
			actionButton.Size = new System.Drawing.Size(80, 23);
			actionButton.TabIndex = 5;
			actionButton.Text = CryptoHelper.LookupString(2056);
			actionButton.UseVisualStyleBackColor = false;
			actionButton.Click += new EventHandler(ActionButton_Click);
			// idLinkLabel
			idLinkLabel.AutoSize = true;
			idLinkLabel.Location = new System.Drawing.Point(3, 5);
			idLinkLabel.Name = CryptoHelper.LookupString(542);
			idLinkLabel.Size = new System.Drawing.Size(221, 12);
			idLinkLabel.TabIndex = 6;
			idLinkLabel.TabStop = true;
			idLinkLabel.Text = CryptoHelper.LookupString(554);
            idLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(IdLinkLabel_LinkClicked);
			// grid
			grid.AllowUserToAddRows = false;
			grid.AllowUserToResizeRows = false;
			grid.AutoGenerateColumns = false;
			grid.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
			grid.BorderStyle = BorderStyle.Fixed3D;
			grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			grid.DataSource = bindingSource;
			grid.Dock = DockStyle.Fill;
			grid.GridColor = System.Drawing.SystemColors.ControlLightLight;
			grid.Location = new System.Drawing.Point(0, 0);
			grid.MultiSelect = false;
			grid.Name = CryptoHelper.LookupString(514);
            grid.RowHeadersWidth = 30;
            grid.RowTemplate.Height = 20;
            grid.RowTemplate.ReadOnly = true;
			grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			grid.Size = new System.Drawing.Size(400, 194);
			grid.TabIndex = 3;
			// gridPanel
			gridPanel.Controls.Add(grid);
			gridPanel.Dock = DockStyle.Fill;
			gridPanel.Location = new System.Drawing.Point(0, 0);
			gridPanel.Name = CryptoHelper.LookupString(2066);
			gridPanel.Size = new System.Drawing.Size(400, 194);
			gridPanel.TabIndex = 4;
			// MetadataGridControl
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
			this.Controls.Add(gridPanel);
			this.Controls.Add(buttonPanel);
			this.Name = CryptoHelper.LookupString(2084);
			this.Size = new System.Drawing.Size(400, 220);
			this.Load += new EventHandler(MetadataGridControl_Load);
			buttonPanel.ResumeLayout(false);
			buttonPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(bindingSource)).EndInit();
			((System.ComponentModel.ISupportInitialize)(grid)).EndInit();
            gridPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private Button closeButton;
		private Button actionButton;
		private SelectableDataGrid grid;
		private Panel gridPanel;
		private Panel buttonPanel;
		private LinkLabel idLinkLabel;

    }
	#pragma warning restore 1591
}
