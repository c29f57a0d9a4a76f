namespace MimeNex.Windows.Forms
{
    partial class LicenseDialog
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.exLabel1 = new MimeNex.Windows.Forms.ExLabel();
            this.featureListBox = new MimeNex.Windows.Forms.StatusListBox();
            this.keyTextBox = new System.Windows.Forms.MaskedTextBox();
            this.exLabel2 = new MimeNex.Windows.Forms.ExLabel();
            this.productLabel = new MimeNex.Windows.Forms.ExLabel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.abortButton = new MimeNex.Windows.Forms.ExButton();
            this.okButton = new MimeNex.Windows.Forms.ExButton();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.exLabel1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.featureListBox, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.keyTextBox, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.exLabel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.productLabel, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(573, 161);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // exLabel1
            // 
            this.exLabel1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.exLabel1.AutoSize = true;
            this.exLabel1.Location = new System.Drawing.Point(6, 33);
            this.exLabel1.Name = "exLabel1";
            this.exLabel1.Size = new System.Drawing.Size(89, 15);
            this.exLabel1.TabIndex = 0;
            this.exLabel1.Text = "Lizenzschlüssel:";
            // 
            // featureListBox
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.featureListBox, 2);
            this.featureListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.featureListBox.FormattingEnabled = true;
            this.featureListBox.IntegralHeight = false;
            this.featureListBox.Location = new System.Drawing.Point(6, 58);
            this.featureListBox.Name = "featureListBox";
            this.featureListBox.Size = new System.Drawing.Size(561, 100);
            this.featureListBox.TabIndex = 2;
            // 
            // keyTextBox
            // 
            this.keyTextBox.AllowPromptAsInput = false;
            this.keyTextBox.AsciiOnly = true;
            this.keyTextBox.Location = new System.Drawing.Point(101, 29);
            this.keyTextBox.Mask = ">AAAAA-AAAAA-AAAA-AAAAA-AAAAA";
            this.keyTextBox.Name = "keyTextBox";
            this.keyTextBox.ResetOnPrompt = false;
            this.keyTextBox.ResetOnSpace = false;
            this.keyTextBox.Size = new System.Drawing.Size(275, 23);
            this.keyTextBox.TabIndex = 1;
            this.keyTextBox.TextMaskFormat = System.Windows.Forms.MaskFormat.ExcludePromptAndLiterals;
            this.keyTextBox.Click += new System.EventHandler(this.keyTextBox_Click);
            this.keyTextBox.TextChanged += new System.EventHandler(this.keyTextBox_TextChanged);
            this.keyTextBox.DoubleClick += new System.EventHandler(this.keyTextBox_Click);
            // 
            // exLabel2
            // 
            this.exLabel2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.exLabel2.AutoSize = true;
            this.exLabel2.Location = new System.Drawing.Point(6, 7);
            this.exLabel2.Name = "exLabel2";
            this.exLabel2.Size = new System.Drawing.Size(52, 15);
            this.exLabel2.TabIndex = 4;
            this.exLabel2.Text = "Produkt:";
            // 
            // productLabel
            // 
            this.productLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.productLabel.AutoSize = true;
            this.productLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.productLabel.Location = new System.Drawing.Point(98, 7);
            this.productLabel.Margin = new System.Windows.Forms.Padding(0, 4, 3, 4);
            this.productLabel.Name = "productLabel";
            this.productLabel.Size = new System.Drawing.Size(131, 15);
            this.productLabel.TabIndex = 5;
            this.productLabel.Text = "Produktname, Version";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.abortButton);
            this.flowLayoutPanel1.Controls.Add(this.okButton);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 161);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(573, 32);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // abortButton
            // 
            this.abortButton.Location = new System.Drawing.Point(480, 3);
            this.abortButton.Name = "abortButton";
            this.abortButton.Size = new System.Drawing.Size(84, 23);
            this.abortButton.TabIndex = 3;
            this.abortButton.Text = "Abbrechen";
            this.abortButton.UseVisualStyleBackColor = true;
            this.abortButton.Click += new System.EventHandler(this.abortButton_Click);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(382, 3);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(92, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "Übernehmen";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // LicenseDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(573, 193);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "LicenseDialog";
            this.Text = "Lizenz";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private ExLabel exLabel1;
        private StatusListBox featureListBox;
        private System.Windows.Forms.MaskedTextBox keyTextBox;
        private ExLabel exLabel2;
        private ExLabel productLabel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private ExButton abortButton;
        private ExButton okButton;
    }
}
