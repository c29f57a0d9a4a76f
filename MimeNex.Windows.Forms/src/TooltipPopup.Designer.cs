namespace MimeNex.Windows.Forms
{
    partial class TooltipPopup
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.infoLabel = new MimeNex.Windows.Forms.ExLabel();
            this.infoIconBox = new MimeNex.Windows.Forms.IconBox();
            this.errorIconBox = new MimeNex.Windows.Forms.IconBox();
            this.errorLabel = new MimeNex.Windows.Forms.ExLabel();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel.ColumnCount = 2;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.Controls.Add(this.infoLabel, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.infoIconBox, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.errorIconBox, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.errorLabel, 1, 0);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(4, 4);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.Size = new System.Drawing.Size(176, 79);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // infoLabel
            // 
            this.infoLabel.AutoSize = true;
            this.infoLabel.Location = new System.Drawing.Point(25, 25);
            this.infoLabel.Margin = new System.Windows.Forms.Padding(3);
            this.infoLabel.MaximumSize = new System.Drawing.Size(400, 0);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new System.Drawing.Size(28, 15);
            this.infoLabel.TabIndex = 0;
            this.infoLabel.Text = "Info";
            // 
            // infoIconBox
            // 
            this.infoIconBox.Icon = MimeNex.Windows.Drawing.FontIcon.InfoCircle;
            this.infoIconBox.Location = new System.Drawing.Point(3, 25);
            this.infoIconBox.Name = "infoIconBox";
            this.infoIconBox.Size = new System.Drawing.Size(16, 16);
            this.infoIconBox.TabIndex = 1;
            // 
            // errorIconBox
            // 
            this.errorIconBox.Icon = MimeNex.Windows.Drawing.FontIcon.TimesCircle;
            this.errorIconBox.Location = new System.Drawing.Point(3, 3);
            this.errorIconBox.Name = "errorIconBox";
            this.errorIconBox.Size = new System.Drawing.Size(16, 16);
            this.errorIconBox.TabIndex = 2;
            // 
            // errorLabel
            // 
            this.errorLabel.AutoSize = true;
            this.errorLabel.Location = new System.Drawing.Point(25, 3);
            this.errorLabel.Margin = new System.Windows.Forms.Padding(3);
            this.errorLabel.MaximumSize = new System.Drawing.Size(400, 0);
            this.errorLabel.Name = "errorLabel";
            this.errorLabel.Size = new System.Drawing.Size(39, 15);
            this.errorLabel.TabIndex = 3;
            this.errorLabel.Text = "Fehler";
            // 
            // TooltipPopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(184, 87);
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "TooltipPopup";
            this.Padding = new System.Windows.Forms.Padding(4);
            this.Text = "InfoPopup";
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private ExLabel infoLabel;
        private IconBox infoIconBox;
        private IconBox errorIconBox;
        private ExLabel errorLabel;
    }
}
