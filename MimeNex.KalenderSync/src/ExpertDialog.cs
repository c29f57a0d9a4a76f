/*
 * Shows the summary, location and description patterns of the InterfaceConfig passed in, and on
 * Apply writes the edited text back into that same object, but only when the dialog was opened for
 * a new connection. Otherwise the text boxes are read-only and Apply just closes with OK. Callers
 * tell the two buttons apart through DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MimeNex.KalenderSync {
	internal class ExpertDialog : MimeNex.Windows.Forms.Dialog {

		private InterfaceConfig config;
		/// <summary>
		/// Fixed at construction. It decides both whether the fields can be edited and whether
		/// Apply changes config.
		/// </summary>
		private bool isNew;
		
		public ExpertDialog(InterfaceConfig config, bool isNew) {
			this.config = config;
			this.isNew = isNew;
			InitializeComponent();
			
			// This must follow InitializeComponent, because the controls are created there. It
			// replaces the designer's hint text.
			if (!isNew) {
				hintLabel.Text = "Die Feldmasken können nur beim Anlegen neuer Kalenderanbindungen geändert werden.";
				summaryTextBox.ReadOnly = true;
				locationTextBox.ReadOnly = true;
				descriptionTextBox.ReadOnly = true;
			}
			
			summaryTextBox.Text = config.SummaryPattern;
			locationTextBox.Text = config.LocationPattern;
			descriptionTextBox.Text = config.DescriptionPattern;
		}

		private void applyButton_Click(object sender, EventArgs e) {
			// For an existing connection, config stays untouched, yet the result is still OK.
			if (isNew) {
				config.SummaryPattern = summaryTextBox.Text;
				config.LocationPattern = locationTextBox.Text;
				config.DescriptionPattern = descriptionTextBox.Text;
			}

			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Cancel never writes to config, in either mode.
		/// </summary>
		private void cancelButton_Click(object sender, EventArgs e) {
			DialogResult = DialogResult.Cancel;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.exLabel1 = new MimeNex.Windows.Forms.ExLabel();
			this.exLabel2 = new MimeNex.Windows.Forms.ExLabel();
			this.exLabel3 = new MimeNex.Windows.Forms.ExLabel();
			this.summaryTextBox = new TextBox();
			this.locationTextBox = new TextBox();
			this.descriptionTextBox = new TextBox();
			this.hintLabel = new MimeNex.Windows.Forms.ExLabel();
			this.patternGroupBox = new GroupBox();
			this.flowLayoutPanel1 = new FlowLayoutPanel();
			this.cancelButton = new MimeNex.Windows.Forms.ExButton();
			this.applyButton = new MimeNex.Windows.Forms.ExButton();
			this.exLabel4 = new MimeNex.Windows.Forms.ExLabel();
			this.tableLayoutPanel1.SuspendLayout();
			this.patternGroupBox.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.exLabel1, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.exLabel2, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.exLabel3, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.summaryTextBox, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.locationTextBox, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.descriptionTextBox, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.hintLabel, 1, 0);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(6, 22);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new Size(632, 325);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// exLabel1
			// 
			this.exLabel1.Anchor = AnchorStyles.Left;
			this.exLabel1.AutoSize = true;
			this.exLabel1.Location = new Point(3, 22);
			this.exLabel1.Name = "exLabel1";
			this.exLabel1.Size = new Size(33, 15);
			this.exLabel1.TabIndex = 0;
			this.exLabel1.Text = "Titel:";
			// 
			// exLabel2
			// 
			this.exLabel2.Anchor = AnchorStyles.Left;
			this.exLabel2.AutoSize = true;
			this.exLabel2.Location = new Point(3, 51);
			this.exLabel2.Name = "exLabel2";
			this.exLabel2.Size = new Size(27, 15);
			this.exLabel2.TabIndex = 1;
			this.exLabel2.Text = "Ort:";
			// 
			// exLabel3
			// 
			this.exLabel3.AutoSize = true;
			this.exLabel3.Location = new Point(3, 79);
			this.exLabel3.Margin = new Padding(3, 6, 3, 0);
			this.exLabel3.Name = "exLabel3";
			this.exLabel3.Size = new Size(82, 15);
			this.exLabel3.TabIndex = 2;
			this.exLabel3.Text = "Beschreibung:";
			// 
			// summaryTextBox
			// 
			this.summaryTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.summaryTextBox.Location = new Point(91, 18);
			this.summaryTextBox.Name = "summaryTextBox";
			this.summaryTextBox.Size = new Size(538, 23);
			this.summaryTextBox.TabIndex = 3;
			// 
			// locationTextBox
			// 
			this.locationTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.locationTextBox.Location = new Point(91, 47);
			this.locationTextBox.Name = "locationTextBox";
			this.locationTextBox.Size = new Size(538, 23);
			this.locationTextBox.TabIndex = 4;
			// 
			// descriptionTextBox
			// 
			this.descriptionTextBox.Dock = DockStyle.Fill;
			this.descriptionTextBox.Location = new Point(91, 76);
			this.descriptionTextBox.Multiline = true;
			this.descriptionTextBox.Name = "descriptionTextBox";
			this.descriptionTextBox.ScrollBars = ScrollBars.Vertical;
			this.descriptionTextBox.Size = new Size(538, 246);
			this.descriptionTextBox.TabIndex = 5;
			// 
			// hintLabel
			// 
			this.hintLabel.AutoSize = true;
			this.hintLabel.Location = new Point(91, 0);
			this.hintLabel.Name = "hintLabel";
			this.hintLabel.Size = new Size(519, 15);
			this.hintLabel.TabIndex = 6;
			this.hintLabel.Text = "Die Feldmasken können nach dem Anlegen der Kalenderanbindung nicht mehr geändert werden.";
			// 
			// patternGroupBox
			// 
			this.patternGroupBox.Controls.Add(this.tableLayoutPanel1);
			this.patternGroupBox.Dock = DockStyle.Fill;
			this.patternGroupBox.Location = new Point(6, 31);
			this.patternGroupBox.Name = "patternGroupBox";
			this.patternGroupBox.Padding = new Padding(6);
			this.patternGroupBox.Size = new Size(644, 353);
			this.patternGroupBox.TabIndex = 1;
			this.patternGroupBox.TabStop = false;
			this.patternGroupBox.Text = "Feldmasken";
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.AutoSize = true;
			this.flowLayoutPanel1.Controls.Add(this.cancelButton);
			this.flowLayoutPanel1.Controls.Add(this.applyButton);
			this.flowLayoutPanel1.Dock = DockStyle.Bottom;
			this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
			this.flowLayoutPanel1.Location = new Point(6, 384);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Padding = new Padding(0, 6, 0, 0);
			this.flowLayoutPanel1.Size = new Size(644, 29);
			this.flowLayoutPanel1.TabIndex = 2;
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new Point(564, 6);
			this.cancelButton.Margin = new Padding(3, 0, 0, 0);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size(80, 23);
			this.cancelButton.TabIndex = 0;
			this.cancelButton.Text = "Abbrechen";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
			// 
			// applyButton
			// 
			this.applyButton.Location = new Point(469, 6);
			this.applyButton.Margin = new Padding(0);
			this.applyButton.Name = "applyButton";
			this.applyButton.Size = new Size(92, 23);
			this.applyButton.TabIndex = 1;
			this.applyButton.Text = "Übernehmen";
			this.applyButton.UseVisualStyleBackColor = true;
			this.applyButton.Click += new EventHandler(this.applyButton_Click);
			// 
			// exLabel4
			// 
			this.exLabel4.AutoSize = true;
			this.exLabel4.Dock = DockStyle.Top;
			this.exLabel4.Location = new Point(6, 6);
			this.exLabel4.Name = "exLabel4";
			this.exLabel4.Padding = new Padding(0, 0, 0, 10);
			this.exLabel4.Size = new Size(624, 25);
			this.exLabel4.TabIndex = 3;
			this.exLabel4.Text = "Ändern Sie diese Einstellungen nur, wenn Sie die Anleitung ausführlich gelesen haben und die Auswirkungen kennen.";
			// 
			// ExpertDialog
			// 
			this.AutoScaleDimensions = new SizeF(7F, 15F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(656, 419);
			this.Controls.Add(this.patternGroupBox);
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.exLabel4);
			this.Name = "ExpertDialog";
			this.Padding = new Padding(6);
			this.Text = "Experteneinstellungen";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.patternGroupBox.ResumeLayout(false);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.ComponentModel.IContainer components;
		private TableLayoutPanel tableLayoutPanel1;
		private MimeNex.Windows.Forms.ExLabel exLabel1;
		private MimeNex.Windows.Forms.ExLabel exLabel2;
		private GroupBox patternGroupBox;
		private MimeNex.Windows.Forms.ExLabel exLabel3;
		private FlowLayoutPanel flowLayoutPanel1;
		private MimeNex.Windows.Forms.ExButton cancelButton;
		private MimeNex.Windows.Forms.ExButton applyButton;
		private TextBox summaryTextBox;
		private TextBox locationTextBox;
		private TextBox descriptionTextBox;
		private MimeNex.Windows.Forms.ExLabel hintLabel;
		private MimeNex.Windows.Forms.ExLabel exLabel4;
	}
}
